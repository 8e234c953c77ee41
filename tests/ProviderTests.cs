/*
 * Checks the provider's fixed answers to the host: whether the factory offers the data source,
 * decided by a device setting per application; which text each runtime error code gets; which
 * libraries and placeholder the project must reference and how the placeholder resolves; and how
 * the three message security modes are named and mapped from their OPC UA values. Device settings
 * are registered with TargetSettingsManager before the factory is asked.
 */
using System;
using System.Linq;
using _3S.ElreVia.Core.TargetSettings;
using _3S.ElreVia.DataSourcesObject.Provider;
using _3S.ElreVia.LibManObject;
using ELREVIA.OpcUaClientEditor.Datasources;
using ELREVIA.OpcUaClientEditor.Infrastructure;
using Xunit;

// Windows Forms and the host's stand-ins hold process-wide state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELREVIA.OpcUaClientEditor.Tests
{
    public class ProviderTests
    {
        /// <summary>
        /// Vendor text that recurs in every library name and resolution below.
        /// </summary>
        private const string Company = "PELTELOR - Smart Software Solutions GmbH";

        [Fact]
        public void FactoryOffersTheDataSourceOnlyWhereTheDeviceSupportsAClient()
        {
            var factory = new DatasourcesProviderFactory();
            // Three applications: one whose device reports the client feature as "true", one as
            // "false", and one with no device registered at all.
            Guid supported = Guid.NewGuid(), unsupported = Guid.NewGuid(), withoutDevice = Guid.NewGuid();
            foreach (var (application, value) in new[] { (supported, "true"), (unsupported, "false") })
            {
                var device = new DeviceTargetSettings();
                device.Values["runtime_features\\opcua_client_supported"] = value;
                // The same device number is used here and in the queries below.
                TargetSettingsManager.SetDeviceOfApplication(7, application, device);
            }

            Assert.True(factory.IsSupported(7, supported));
            Assert.False(factory.IsSupported(7, unsupported));
            // An application with no device counts as unsupported, not as an error.
            Assert.False(factory.IsSupported(7, withoutDevice));
            Assert.Equal("Datasource OpcUa Client", factory.Name);
            Assert.Equal(16, factory.SmallIcon.Width);
            Assert.IsType<DatasourcesProvider>(factory.Create());
            Assert.True(factory.AcceptsProviderSettings(new ProviderSettings()));
            // Only this data source's own ProviderSettings are accepted.
            Assert.False(factory.AcceptsProviderSettings(new OtherSettings()));
        }

        private sealed class OtherSettings : IProviderSettings
        {
        }

        /// <summary>
        /// Each row gives a code and the parts of its expected text; a part is a resource name or,
        /// when no resource has that name, literal text, e.g. 0x1000801A expects
        /// Error_GenericOpcUa's text, then ": ", then Error_CertificateUntrusted's text. 0x10000000
        /// and 0x1000FFFF get the generic text ending in "." while 0x0FFFFFFF and 0x10010000, just
        /// outside that span, are unknown.
        /// </summary>
        [Theory]
        [InlineData(5u, "Error_Timeout")]
        [InlineData(7001u, "Error_GenericInOpcUaLibrary")]
        [InlineData(7002u, "Error_UnknownHostname")]
        [InlineData(7003u, "Error_NoEndpoint")]
        [InlineData(7008u, "Error_SubscriptionFailed")]
        [InlineData(7009u, "Error_OutOfMemory")]
        [InlineData(7011u, "Error_UnsupportedUserCredentials")]
        [InlineData(7012u, "Error_UnexpectedUsername")]
        [InlineData(0x10008005u, "Error_GenericOpcUa", ": ", "Error_Communication")]
        [InlineData(0x1000801Au, "Error_GenericOpcUa", ": ", "Error_CertificateUntrusted")]
        [InlineData(0x10008034u, "Error_GenericOpcUa", ": ", "Error_BadNodeId")]
        [InlineData(0x100080DBu, "Error_GenericOpcUa", ": ", "Error_BadTooManyMonitoredItems")]
        [InlineData(0x10000000u, "Error_GenericOpcUa", ".")]
        [InlineData(0x1000FFFFu, "Error_GenericOpcUa", ".")]
        [InlineData(0x0FFFFFFFu)]
        [InlineData(0x10010000u)]
        [InlineData(6u)]
        public void ErrorCodesAreExplained(uint code, params string[] expectedParts)
        {
            var known = new DatasourcesProvider().GetErrorInformation(code, out var text);

            // Parts are joined with nothing between them; a row without parts expects the code to
            // be unknown and the text null.
            var expected = expectedParts.Length == 0
                ? null
                : string.Concat(expectedParts.Select(p => Strings.ResourceManager.GetString(p) ?? p));
            // The boolean result must agree with whether any text is expected.
            Assert.Equal(expected != null, known);
            Assert.Equal(expected, text);
        }

        [Fact]
        public void LibrariesNameTheStackInterfacesAndTheServerPlaceholder()
        {
            var libraries = new RequiredLibraryConsumer().RequiredLibraries.ToArray();
            // Order matters: the stack interfaces library comes first, the placeholder library
            // second.
            Assert.Equal("CmpOPCUAStack Interfaces, * (System)", Assert.IsAssignableFrom<IRequiredInterfaceLibrary>(libraries[0]).DisplayName);
            var placeholder = Assert.IsAssignableFrom<IRequiredPlaceholderLibrary>(libraries[1]);
            Assert.Equal("DatasourceOpcUaServer", placeholder.Placeholder);
            Assert.Equal($"Datasource OpcUa, 4.4.0.0 ({Company})", placeholder.DefaultResolution);

            var info = Assert.IsType<PlaceholderLibraryInfo>(new DatasourcesProvider().NecessaryLibraryInfos.Single());
            Assert.Equal($"Datasource OpcUa, * ({Company})", info.DisplayName);
            Assert.Equal($"Datasource OpcUa, 4.4.0.0 ({Company})", info.DefaultResolution);
            Assert.Equal("DatasourceOpcUaServer", info.Placeholder);

            // The placeholder name resolves to the same default library and to the placeholder as
            // namespace; an unknown name resolves to null with both outputs null.
            var resolution = new IecVarAccessSecondLevelResolution();
            Assert.Equal($"Datasource OpcUa, 4.4.0.0 ({Company})",
                resolution.ResolvePlaceholder(null, Guid.Empty, "DatasourceOpcUaServer", null, out var defaultNamespace, out var resolutionInfo));
            Assert.Equal("DatasourceOpcUaServer", defaultNamespace);
            Assert.StartsWith("OpcUa Datasource", resolutionInfo);
            Assert.Null(resolution.ResolvePlaceholder(null, Guid.Empty, "Unknown", null, out defaultNamespace, out resolutionInfo));
            Assert.Null(defaultNamespace);
            Assert.Null(resolutionInfo);
        }

        [Fact]
        public void SecurityModesAreNamedAfterTheirOpcUaNumbers()
        {
            // All lists the modes in order None, Sign, SignAndEncrypt, and each prints its own
            // name.
            Assert.Equal(new[] { "None", "Sign", "SignAndEncrypt" }, MessageSecurityMode.All.Select(m => m.ToString()));
            // Casting a mode's Id to the OPC UA enum and back through FromOpcUa yields the same
            // mode.
            Assert.Equal(MessageSecurityMode.Sign, MessageSecurityMode.FromOpcUa((Opc.Ua.MessageSecurityMode)MessageSecurityMode.Sign.Id));
        }
    }
}
