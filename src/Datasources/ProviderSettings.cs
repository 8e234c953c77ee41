/*
 * Holds the persisted connection settings of an OPC UA data source and browses its data model.
 * Each settable property carries attributes for duplication, serialization and the storage version
 * that introduced it. Browse either connects to a live server or loads a stored offline model,
 * maps the result through InstanceMapper and returns the top-level nodes as additional browse
 * info.
 */
using System;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.DataSourcesObject;
using _3S.ElreVia.DataSourcesObject.Provider;
using ELREVIA.OpcUaClientEditor.Utilities;
using ELREVIA.OpcUaDataModel.Domain.OpcUaInformationModel;
using ELREVIA.OpcUaInformationModelRepository;
using IProgressCallback = _3S.ElreVia.Core.IProgressCallback;

namespace ELREVIA.OpcUaClientEditor.Datasources {
    [TypeGuid("{F2719859-D734-43F3-86B7-12E9EFFA1CB2}")]
    [StorageVersion("4.0.0.0")]
    public sealed class ProviderSettings : _3S.ElreVia.Core.Objects.GenericObject2, IProviderSettings3 {
        /// <summary>
        /// Serialized under the literal key "ServerUri" rather than the property name, so renaming
        /// the property leaves that key unchanged.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("ServerUri")]
        [StorageVersion("4.0.0.0")]
        [StorageDefaultValue("")]
        public string ServerURI { get; set; } = "";

        /// <summary>
        /// When non-empty, Browse connects to this URI instead of ServerURI.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization(nameof(InformationModelSourceUri))]
        [StorageVersion("4.1.0.0")]
        [StorageDefaultValue("")]
        public string InformationModelSourceUri { get; set; } = "";

        /// <summary>
        /// Defaults to the shared anonymous instance.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization(nameof(UserAuthentification))]
        [StorageVersion("4.0.0.0")]
        public IUserAuthentification UserAuthentification { get; set; } = UserAuthentificationAnonymous.Instance;

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization(nameof(MessageSecurityMode))]
        [StorageVersion("4.0.0.0")]
        public MessageSecurityMode MessageSecurityMode { get; set; } = MessageSecurityMode.None;

        /// <summary>
        /// Defaults to None, matching the None security mode;
        /// SecurityPolicy.CanBeUsedForSecurityMode accepts only the None policy for that mode.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization(nameof(SecurityPolicy))]
        [StorageVersion("4.0.0.0")]
        public SecurityPolicy SecurityPolicy { get; set; } = SecurityPolicy.None;

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization(nameof(ClientCertificateThumbprint))]
        [StorageVersion("4.2.0.0")]
        [StorageDefaultValue("")]
        public string ClientCertificateThumbprint { get; set; } = "";

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization(nameof(ApplicationUri))]
        [StorageVersion("4.2.0.0")]
        [StorageDefaultValue("")]
        public string ApplicationUri { get; set; } = "";

        /// <summary>
        /// Serialized under "OfflineModeIdentification", which is spelled differently from the
        /// property. Browse passes it to the information-model service when UseOnlineAddressSpace
        /// is false.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("OfflineModeIdentification")]
        [StorageVersion("4.0.0.0")]
        [StorageDefaultValue(null)]
        public IOpcUaInformationModelIdentification OfflineModelIdentification { get; set; }

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization(nameof(DynamicConfigVariable))]
        [StorageVersion("4.1.0.0")]
        [StorageDefaultValue(null)]
        public string DynamicConfigVariable { get; set; }

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization(nameof(UseDynamicConfiguration))]
        [StorageVersion("4.1.0.0")]
        [StorageDefaultValue(false)]
        public bool UseDynamicConfiguration { get; set; }

        /// <summary>
        /// Chooses the branch in Browse: true connects to a server, and false loads the offline
        /// model.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization(nameof(UseOnlineAddressSpace))]
        [StorageVersion("4.1.0.0")]
        [StorageDefaultValue(true)]
        public bool UseOnlineAddressSpace { get; set; } = true;

        /// <summary>
        /// Reports every optional feature as unsupported.
        /// </summary>
        public bool SupportsFeature(EFeatures eFeature) => false;

        public IDataModelInformation Browse(
            IProviderCredentialsProvider credentialsProvider,
            IProgressCallback progress,
            out System.Collections.Generic.IEnumerable<IAdditionalBrowseInfo> additionalBrowseInfo) {
            DataModelInformation dataModelInformation;
            if (this.UseOnlineAddressSpace) {

                string uri = this.InformationModelSourceUri;
                // A null or empty source URI falls back to ServerURI.
                if (string.IsNullOrEmpty(uri)) uri = this.ServerURI;

                // .Result blocks until the connection task completes, so a failed connection
                // surfaces here as an AggregateException. The client is disposed at the end of
                // this block, so InstanceMapper.FromClient must finish reading before then.
                using (Domain.Client client = Domain.Client.ConnectTo(credentialsProvider, uri, this).Result) {

                    // A null client ends the browse with a null result and null additional info,
                    // without throwing.
                    if (client == null) {
                        additionalBrowseInfo = null;
                        return null;
                    }

                    dataModelInformation = InstanceMapper.FromClient(progress, client);
                }
            } else {
                // Any failure, whether loading the model or mapping it, is rethrown as
                // Domain.ClientException with the original exception inside.
                try {
                    //this will Load the Model from the APEnvironment
                    IInformationModel informationModel =
                        APEnvironment.InformationModelService.LoadForUri(this.OfflineModelIdentification);
                    //no exception -> successful
                    dataModelInformation = InstanceMapper.FromModel(progress, informationModel);
                } catch (Exception e) {
                    throw new Domain.ClientException(Strings.Error_FailedToLoadTheOfflineInformationModel, e);
                }
            }

            //always create an instance of OpcUaInstanceInformation
            additionalBrowseInfo =
                Helpers.Singleton(new OpcUaInstanceInformation(dataModelInformation.TopLevelNodes));

            return dataModelInformation;
        }
        /// <summary>
        /// These are fixed provider answers: top-level variables are not global-scope expressions,
        /// updates default to always active, the source counts for the OPC UA tag metric, and the
        /// tag count is 0.
        /// </summary>
        public bool TopLevelVariablesAsGlobalScopeExpression => false;
        public bool UpdateAlwaysActiveByDefault => true;
        public bool IsRelevantForOpcUaTagMetric => true;
        public ulong TagCount => 0;
    }
}
