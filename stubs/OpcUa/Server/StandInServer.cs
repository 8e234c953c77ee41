// Stand-in server for the OPC UA client stack: replaces a real OPC UA server reached over the network. It runs
// in-process, registered under its endpoint URL, and the stand-in Session, DiscoveryClient and CoreClientUtils
// talk to it through that registry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Opc.Ua.Server
{
    public sealed class StandInServer : IDisposable
    {
        private const string SecurityPolicyNone = "http://opcfoundation.org/UA/SecurityPolicy#None";
        private const string SecurityPolicyBasic256Sha256 = "http://opcfoundation.org/UA/SecurityPolicy#Basic256Sha256";

        private static readonly Dictionary<string, StandInServer> _registry =
            new Dictionary<string, StandInServer>(StringComparer.OrdinalIgnoreCase);

        private readonly string _key;

        /// <summary>
        /// Loads the address space from the NodeSet2 file and registers the server under the URL.
        /// </summary>
        public StandInServer(string endpointUrl, string nodeSet2File)
        {
            AddressSpace = AddressSpace.Load(nodeSet2File);
            var server = new ApplicationDescription
            {
                ApplicationUri = "urn:" + new Uri(endpointUrl).Host + ":OpcUaStandInServer",
                ApplicationName = new LocalizedText("OPC UA Stand-in Server")
            };
            Endpoints.Add(CreateEndpoint(endpointUrl, server, MessageSecurityMode.None, SecurityPolicyNone));
            Endpoints.Add(CreateEndpoint(endpointUrl, server, MessageSecurityMode.Sign, SecurityPolicyBasic256Sha256));
            Endpoints.Add(CreateEndpoint(endpointUrl, server, MessageSecurityMode.SignAndEncrypt,
                SecurityPolicyBasic256Sha256));

            _key = Key(endpointUrl);
            lock (_registry)
            {
                _registry[_key] = this;
            }
        }

        /// <summary>
        /// By default None/None, Sign/Basic256Sha256 and SignAndEncrypt/Basic256Sha256, each allowing Anonymous and
        /// UserName tokens.
        /// </summary>
        public EndpointDescriptionCollection Endpoints { get; } = new EndpointDescriptionCollection();

        /// <summary>
        /// User name to password; empty by default.
        /// </summary>
        public IDictionary<string, string> Users { get; } = new Dictionary<string, string>();

        public AddressSpace AddressSpace { get; }

        /// <summary>
        /// The certificate the secure endpoints present; none by default, which the client sees as untrusted only.
        /// </summary>
        public X509Certificate2 Certificate { get; set; }

        public void Dispose()
        {
            lock (_registry)
            {
                if (_registry.TryGetValue(_key, out StandInServer registered) && registered == this)
                {
                    _registry.Remove(_key);
                }
            }
        }

        /// <summary>
        /// The server registered under the URL (ignoring case and a trailing slash).
        /// </summary>
        internal static StandInServer Find(string endpointUrl)
        {
            lock (_registry)
            {
                // There is no network here: a URL reaches a server only if a StandInServer in the
                // same process registered it. Any other URL, or null, fails with BadNotConnected.
                if (endpointUrl != null && _registry.TryGetValue(Key(endpointUrl), out StandInServer server))
                {
                    return server;
                }
            }

            throw new ServiceResultException(StatusCodes.BadNotConnected, "No server is reachable at " + endpointUrl + ".");
        }

        /// <summary>
        /// Throws the ServiceResultException a real server would answer when it refuses the session.
        /// </summary>
        internal void CheckSession(ApplicationConfiguration configuration, EndpointDescription requested,
            IUserIdentity identity)
        {
            EndpointDescription[] sameMode = Endpoints.Where(e => e.SecurityMode == requested.SecurityMode).ToArray();
            if (sameMode.Length == 0)
            {
                throw new ServiceResultException(StatusCodes.BadSecurityModeRejected,
                    "The server offers no endpoint with security mode " + requested.SecurityMode + ".");
            }

            EndpointDescription endpoint = sameMode.FirstOrDefault(e => e.SecurityPolicyUri == requested.SecurityPolicyUri);
            if (endpoint == null)
            {
                throw new ServiceResultException(StatusCodes.BadSecurityPolicyRejected,
                    "The server offers no endpoint with security mode " + requested.SecurityMode + " and policy "
                    + requested.SecurityPolicyUri + ".");
            }

            if (endpoint.SecurityMode != MessageSecurityMode.None)
            {
                // A real server validates the client certificate against its trust list. This code
                // checks only that the client has one, then passes the server's own Certificate to
                // the client's CertificateValidator, as a client would when opening a secure
                // channel.
                if (configuration.SecurityConfiguration?.ApplicationCertificate?.Certificate == null)
                {
                    throw new ServiceResultException(StatusCodes.BadCertificateInvalid,
                        "A secure endpoint needs a client certificate.");
                }

                ServiceResult refusal = configuration.CertificateValidator.Validate(Certificate);
                if (refusal != null)
                {
                    throw new ServiceResultException(refusal.StatusCode.Code, refusal.LocalizedText.Text);
                }
            }

            UserTokenType tokenType = identity?.TokenType ?? UserTokenType.Anonymous;
            if (!endpoint.UserIdentityTokens.Any(p => p.TokenType == tokenType))
            {
                throw new ServiceResultException(StatusCodes.BadIdentityTokenInvalid,
                    "The endpoint does not accept " + tokenType + " user tokens.");
            }

            if (tokenType == UserTokenType.UserName
                && !(identity is UserIdentity user && user.UserName != null
                    && Users.TryGetValue(user.UserName, out string password) && password == user.Password))
            {
                throw new ServiceResultException(StatusCodes.BadUserAccessDenied, "Unknown user or wrong password.");
            }
        }

        private static EndpointDescription CreateEndpoint(string endpointUrl, ApplicationDescription server,
            MessageSecurityMode securityMode, string securityPolicyUri)
        {
            var endpoint = new EndpointDescription
            {
                EndpointUrl = endpointUrl,
                Server = server,
                SecurityMode = securityMode,
                SecurityPolicyUri = securityPolicyUri
            };
            endpoint.UserIdentityTokens.Add(new UserTokenPolicy { PolicyId = "anonymous", TokenType = UserTokenType.Anonymous });
            endpoint.UserIdentityTokens.Add(new UserTokenPolicy { PolicyId = "username", TokenType = UserTokenType.UserName });
            return endpoint;
        }

        private static string Key(string endpointUrl)
        {
            return endpointUrl.Trim().TrimEnd('/');
        }
    }
}
