/*
 * Runs a DatasourcesProvider's Browse against an in-process StandInServer loaded from
 * Sample.NodeSet2.xml and registered under Url. xUnit builds a new class instance per test, so
 * each test gets its own server and provider, and Dispose unregisters the server afterwards.
 * Changes a test makes to _server.Users, Endpoints or Certificate therefore stay within that test.
 * BrowseFails expects each failure wrapped in an AggregateException and hands back its inner
 * exception for the assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using _3S.ElreVia.DataSourcesObject.Provider;
using ELREVIA.OpcUaClientEditor.Datasources;
using ELREVIA.OpcUaClientEditor.Domain;
using ELREVIA.OpcUaInformationModelRepository;
using Opc.Ua;
using Opc.Ua.Server;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;
using MessageSecurityMode = ELREVIA.OpcUaClientEditor.Datasources.MessageSecurityMode;

namespace ELREVIA.OpcUaClientEditor.Tests
{
    public class BrowseTests : IDisposable
    {
        private const string Url = "opc.tcp://localhost:4840/browse-tests";
        /// <summary>
        /// Registering replaces any server still held under Url. Dispose removes the entry only
        /// while it is still this instance.
        /// </summary>
        private readonly StandInServer _server = new StandInServer(Url, "Sample.NodeSet2.xml");
        private readonly DatasourcesProvider _provider = new DatasourcesProvider();

        public void Dispose() => _server.Dispose();

        private ProviderSettings Settings(string url = Url)
        {
            var settings = (ProviderSettings)_provider.CreateSettings();
            settings.ServerURI = url;
            return settings;
        }

        /// <summary>
        /// The default Credentials(null, null) answers any password prompt with bCancel set. When
        /// the settings name a user, Browse then returns null, as the user name test shows.
        /// </summary>
        private DataModelInformation Browse(ProviderSettings settings, Credentials credentials = null) =>
            (DataModelInformation)_provider.Browse(settings, credentials ?? new Credentials(null, null), 0, Guid.Empty);

        /// <summary>
        /// Assert.Throws demands exactly AggregateException, not a subclass.
        /// </summary>
        private Exception BrowseFails(ProviderSettings settings, Credentials credentials = null) =>
            Assert.Throws<AggregateException>(() => Browse(settings, credentials)).InnerException;

        /// <summary>
        /// Builds the expected text from the Strings resources with string.Format, so assertions
        /// don't hard-code the wording.
        /// </summary>
        private static string Text(string name, params object[] args) => string.Format(Strings.ResourceManager.GetString(name), args);

        /// <summary>
        /// Starts at the single top-level variable named Machine and steps through structured-type
        /// members by name. For example, Member(model, "Motor", "Current") takes Machine's member
        /// Motor, then Motor's member Current. With no path it returns Machine itself, and a
        /// missing or repeated name makes Single throw.
        /// </summary>
        internal static OpcUaVariable Member(DataModelInformation model, params string[] path) =>
            path.Aggregate(model.ToplevelVariables.Cast<OpcUaVariable>().Single(v => v.Name == "Machine"),
                (v, name) => ((OpcUaStructuredType)v.Type).Members.Single(m => m.Name == name));

        [Fact]
        public void AnonymousBrowseMapsTheServersVariablesAndTypes()
        {
            // A fresh temp directory is passed through the debug variable, and the browse log is
            // read back from it at the end of the test.
            var log = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Environment.SetEnvironmentVariable("ELREVIA_DATASOURCE_OPCUA_DEBUG", log);
            DataModelInformation model;
            try
            {
                model = Browse(Settings());
            }
            finally
            {
                // The variable is process-wide, so it is cleared in finally even if Browse throws.
                Environment.SetEnvironmentVariable("ELREVIA_DATASOURCE_OPCUA_DEBUG", null);
            }

            Assert.Equal(OpcUaScalarTypeBuiltIn.LReal, Member(model, "CycleTime").Type);
            Assert.Equal(OpcUaScalarTypeBuiltIn.String, Member(model, "Description").Type);
            Assert.Equal(BrowseAccess.Read, Member(model, "Pressure").MaximalAccess);
            // The expected name means Matrix has two dimensions, of 2 and 3 elements, each indexed
            // from 0.
            Assert.Equal("ARRAY[0..1,0..2] OF T_DINT", Member(model, "Matrix").Type.Name);
            Assert.Equal(OpcUaScalarTypeBuiltIn.Real, Member(model, "Motor", "Current").Type);
            Assert.Equal("Tool", Member(model, "Tool").Type.Name);
            var mode = (IEnumerationType)Member(model, "Mode").Type;
            Assert.Equal(new[] { "Stopped", "Running", "Maintenance" }, mode.Enumerations.Select(v => v.Name));
            var alarm = (IEnumerationType)Member(model, "Alarm").Type;
            Assert.Equal(new long[] { 0, 10, 20 }, alarm.Enumerations.Select(v => v.Value));
            Assert.Contains(model.DataTypes, t => t.Name == "Motor");
            // Setpoint and History are left out of Machine's members; the loop below expects a
            // mapping error message for each instead.
            Assert.DoesNotContain(((OpcUaStructuredType)Member(model).Type).Members, m => m.Name == "Setpoint" || m.Name == "History");

            var problems = model.Messages.Select(m => m.Text).ToArray();
            foreach (var node in new[] { "Setpoint", "History", "SessionsDiagnosticsSummary", "ServerDiagnostics", "Server" })
            {
                // The null argument fills a second placeholder, if the resource has one, with an
                // empty string.
                Assert.Contains(Text("Error_FailedToMapVariableMessage", node, null), problems);
            }

            // Expects exactly one log line per message the model reports.
            Assert.Equal(problems.Length, File.ReadAllLines(Path.Combine(log, "ELREVIA_DATASOURCE_OPCUA_DEBUG_BROWSE.log")).Length);
            // Single fails unless exactly one additional browse info was kept.
            var kept = (OpcUaInstanceInformation)_provider.AdditionalBrowseInfo.Single();
            Assert.Equal(model.TopLevelNodes, kept.RootInstances);
        }

        [Fact]
        public void UserNameComesFromTheSettingsAndThePasswordFromTheHost()
        {
            // CheckSession consults Users only for UserName tokens and needs the password to match
            // exactly.
            _server.Users["operator"] = "secret";
            var settings = Settings();
            settings.UserAuthentification = new UserAuthentificationNameAndRuntimePassword("operator");

            Assert.NotEmpty(Browse(settings, new Credentials("operator", "secret")).ToplevelVariables);

            // The server's BadUserAccessDenied arrives wrapped in a ClientException whose message
            // embeds the localized service result.
            var refused = Assert.IsType<ClientException>(BrowseFails(settings, new Credentials("operator", "wrong")));
            var refusal = Assert.IsType<ServiceResultException>(refused.InnerException);
            Assert.Equal(StatusCodes.BadUserAccessDenied, refusal.StatusCode);
            Assert.Equal(Text("Error_FailedToConnectToServer_ServiceResult", ClientException.LocalicateServiceResult(refusal)), refused.Message);

            // A user name other than the one in the settings gets the configuration-mismatch
            // message, not a server refusal.
            var otherUser = Assert.IsType<ClientException>(BrowseFails(settings, new Credentials("guest", "secret")));
            Assert.Equal(Text("Error_UsernameDoesNotFitConfiguration"), otherUser.Message);

            // A cancelled password prompt makes Browse return null instead of throwing.
            Assert.Null(Browse(settings, new Credentials(null, null)));
        }

        [Fact]
        public void SecureEndpointsNeedAClientCertificateAndAPolicyOfTheServer()
        {
            var settings = Settings();
            settings.MessageSecurityMode = MessageSecurityMode.Sign;
            settings.SecurityPolicy = SecurityPolicy.Basic256Sha256;
            // No client certificate is configured yet, so CheckSession refuses the Sign endpoint
            // with BadCertificateInvalid.
            Assert.Equal(StatusCodes.BadCertificateInvalid, ((ServiceResultException)BrowseFails(settings).InnerException).StatusCode);

            var file = "BrowseTests_" + new string(Guid.NewGuid().ToString("N").Where(char.IsLetter).ToArray());
            var certificate = X509CertificateGenerator.CreateCertificate(X509CertificateGenerator.Subject, "secret", file);
            try
            {
                settings.ClientCertificateThumbprint = certificate.Thumbprint;
                Assert.NotEmpty(Browse(settings).ToplevelVariables);

                _server.Certificate = ExpiredCertificate();
                Assert.Equal(StatusCodes.BadCertificateTimeInvalid, ((ServiceResultException)BrowseFails(settings).InnerException).StatusCode);

                // The server offers Sign only with Basic256Sha256, so this policy is rejected
                // before any certificate check.
                settings.SecurityPolicy = SecurityPolicy.Aes256Sha256RsaPss;
                Assert.Equal(StatusCodes.BadSecurityPolicyRejected, ((ServiceResultException)BrowseFails(settings).InnerException).StatusCode);
            }
            finally
            {
                // Removes the generated certificate from the current user's personal store and
                // deletes its file, even when an assertion failed.
                using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(certificate);
                }

                File.Delete(X509CertificateGenerator.GetFilePath(file));
            }
        }

        private static X509Certificate2 ExpiredCertificate()
        {
            // Self-signed with CN=Server as issuer and subject, and valid from two years ago until
            // one year ago, so it is expired on any run.
            var keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            var keyPair = keys.GenerateKeyPair();
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(new X509Name("CN=Server"));
            generator.SetSubjectDN(new X509Name("CN=Server"));
            generator.SetNotBefore(DateTime.UtcNow.AddYears(-2));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(-1));
            generator.SetPublicKey(keyPair.Public);
            return new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private)).GetEncoded());
        }

        [Fact]
        public void ModeNoneReadBackFromTheProjectConnectsWithoutSecurity()
        {
            // Without Anonymous on the Sign and SignAndEncrypt endpoints, an anonymous browse
            // succeeds only through the None endpoint.
            foreach (var endpoint in _server.Endpoints.Where(e => e.SecurityMode != Opc.Ua.MessageSecurityMode.None))
            {
                endpoint.UserIdentityTokens.RemoveAll(t => t.TokenType == UserTokenType.Anonymous);
            }

            // The host reads the mode back by its Id into a new object.
            var settings = Settings();
            // The test passes only if a separate instance carrying None's Id is treated as None,
            // which rules out comparison by reference.
            settings.MessageSecurityMode = new MessageSecurityMode { Id = MessageSecurityMode.None.Id };
            Assert.NotEmpty(Browse(settings).ToplevelVariables);
        }

        [Fact]
        public void ConnectionFailuresAreReportedAsClientExceptions()
        {
            Assert.Equal(Text("Error_InvalidServerAddress"), BrowseFails(Settings("no address")).Message);

            // A well-formed URL with no registered server fails in StandInServer.Find with
            // BadNotConnected, and that exception is kept as the InnerException.
            var noServer = Assert.IsType<ClientException>(BrowseFails(Settings("opc.tcp://localhost:4840/none")));
            Assert.IsType<ServiceResultException>(noServer.InnerException);

            // With UserName tokens dropped from every endpoint, a user name in the settings leaves
            // no endpoint that fits.
            foreach (var endpoint in _server.Endpoints)
            {
                endpoint.UserIdentityTokens.RemoveAll(t => t.TokenType == UserTokenType.UserName);
            }

            var settings = Settings();
            settings.UserAuthentification = new UserAuthentificationNameAndRuntimePassword("operator");
            Assert.Equal(Text("Error_NoFittingEndpointAvailable", "UserIdentity: UserName"), BrowseFails(settings).Message);
        }

        [Fact]
        public void OfflineBrowseReadsAnInstalledModelWithoutOptionalComponents()
        {
            var settings = Settings();
            // The installed model comes from the same NodeSet2 file, yet offline Camera and Tool
            // are expected to be missing, while the online browse maps Tool.
            settings.UseOnlineAddressSpace = false;
            settings.OfflineModelIdentification = InformationModelRepository.Install("Sample.NodeSet2.xml");

            var model = Browse(settings);
            var machine = ((OpcUaStructuredType)Member(model).Type).Members.Select(m => m.Name).ToArray();
            Assert.Contains("Motor", machine);
            Assert.DoesNotContain("Camera", machine);
            Assert.DoesNotContain("Tool", machine);
            Assert.Equal(new[] { "None", "Warning", "Error" }, ((IEnumerationType)Member(model, "Alarm").Type).Enumerations.Select(v => v.Name));
            Assert.Equal(new long[] { 0, 1, 2 }, ((IEnumerationType)Member(model, "Mode").Type).Enumerations.Select(v => v.Value));

            // An identification that was never installed throws ClientException directly rather
            // than inside an AggregateException, and it keeps the cause as InnerException.
            settings.OfflineModelIdentification = new InformationModelIdentification("Missing", "urn:missing");
            var failure = Assert.Throws<ClientException>(() => Browse(settings));
            Assert.Equal(Text("Error_FailedToLoadTheOfflineInformationModel"), failure.Message);
            Assert.NotNull(failure.InnerException);
        }

        internal sealed class Credentials : IProviderCredentialsProvider2, IProviderCredentialsUserPassword
        {
            public Credentials(string username, string password)
            {
                Username = username;
                Password = password;
            }

            public string Username { get; }
            public string Password { get; }

            /// <summary>
            /// Forwards with no user name or hint, so both overloads answer alike.
            /// </summary>
            public IProviderCredentialsUserPassword GetUsernameAndPassword(string stMessage, ref bool bCancel) =>
                GetUsernameAndPassword(stMessage, null, null, ref bCancel);

            public IProviderCredentialsUserPassword GetUsernameAndPassword(string stMessage, string stUsername, string stHint, ref bool bCancel)
            {
                // A null Username stands for the host's password prompt being cancelled; the same
                // object is returned either way.
                bCancel = Username == null;
                return this;
            }
        }
    }
}
