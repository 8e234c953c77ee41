/*
 * Serves as the OPC UA client data source provider: it hands out settings, the settings control
 * and code generation objects, runs a server browse through ProviderSettings, and turns numeric
 * connection error codes into readable messages. Browse keeps the extra browse information of its
 * latest run in AdditionalBrowseInfo, so a caller reads that property after Browse returns on the
 * same instance. Error text comes first from a fixed table of known codes and then from a range of
 * codes that carry an OPC UA status code, which PrettyPrint formats.
 */
using System.Collections.Generic;
using ELREVIA.OpcUaClientEditor.Infrastructure;
using ELREVIA.OpcUaClientEditor.Utilities;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.DataSourcesObject;
using _3S.ElreVia.DataSourcesObject.Provider;
using Opc.Ua;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    [TypeGuid("{B00A3AD5-AED9-4F1C-9481-22E5C017DA26}")]
    public class DatasourcesProvider : IProvider, IOnlineConnectionErrorInfoProvider, IProviderWithLengthyBrowse
    {
        /// <summary>
        /// Set only by Browse and replaced on every call; null until the first browse on this
        /// instance.
        /// </summary>
        public IEnumerable<IAdditionalBrowseInfo> AdditionalBrowseInfo { get; private set; }

        public IEnumerable<IAlarmConfigTextListInfo> TextListsInfo => System.Linq.Enumerable.Empty<IAlarmConfigTextListInfo>();

        public IEnumerable<IImagePoolInfo> ReferencedImages => System.Linq.Enumerable.Empty<IImagePoolInfo>();

        public IEnumerable<ILibraryInfo> NecessaryLibraryInfos
        {
            get
            {
                // Lazily yields one placeholder library per namespace URI in the resolution table,
                // building a 'LibName, * (Company)' reference string with the URI attached; the
                // table is read again on every enumeration.
                foreach (var mapping in IecVarAccessSecondLevelResolution.Resolutions)
                {
                    var namespaceUri = mapping.Key;
                    var resInfo = mapping.Value;

                    yield return new PlaceholderLibraryInfo(resInfo.ToDisplayName(), $"{resInfo.LibName}, * ({resInfo.Company})", namespaceUri);
                }
            }
        }

        public IDataModelInformation Browse(IProviderSettings settings, IProviderCredentialsProvider credentialsProvider, int projectHandleDatasources, System.Guid objectGuidContext, _3S.ElreVia.Core.IProgressCallback progressCallback)
        {
            // Marks the operation as abortable before the lengthy browse starts.
            progressCallback.Abortable = true;
            // Settings must be a ProviderSettings, the only type the factory accepts, or the cast
            // throws InvalidCastException.
            var result = ((ProviderSettings)settings).Browse(credentialsProvider, progressCallback, out var additionalBrowseInfo);
            AdditionalBrowseInfo = additionalBrowseInfo;
            return result;
        }

        public IDataModelInformation Browse(IProviderSettings settings, IProviderCredentialsProvider credentialsProvider, int projectHandleDatasources, System.Guid objectGuidContext)
        {
            // Runs the same browse without progress reporting; the dummy callback never reports an
            // abort request.
            return Browse(settings, credentialsProvider, projectHandleDatasources, objectGuidContext, new DummyProgressCallback());
        }

        /// <summary>
        /// No-op progress sink: every report is ignored and Aborting is always false, so a browse
        /// driven by it is never aborted through the callback.
        /// </summary>
        private sealed class DummyProgressCallback : _3S.ElreVia.Core.IProgressCallback
        {
            public bool Abortable { get; set; }

            public bool Aborting => false;

            public void Finish()
            {
            }

            public void NextTask(string stTask, int nItemsTotal, string stItemsUnit)
            {
            }

            public void TaskProgress(string stItem)
            {
            }

            public void TaskProgress(string stItem, int nItemsCompletedIncrement)
            {
            }
        }

        public IProviderCodegeneration CreateCodegeneration()
        {
            return new CodeGeneration();
        }

        public IProviderSettings CreateSettings()
        {
            return new ProviderSettings();
        }

        public IProviderSettingsControl CreateSettingsControl()
        {
            return ELREVIA.OpcUaClientEditor.Datasources.UserInterface.ServerConfigurationControl.CreateProviderSettingsControl();
        }

        public bool GetErrorInformation(uint uiErrorCode, out string stMoreAccurateErrorInformation)
        {
            stMoreAccurateErrorInformation = GetErrorInformationPretty(uiErrorCode);
            // True exactly when GetErrorInformationPretty recognised the code, because unknown
            // codes give null.
            return null != stMoreAccurateErrorInformation;
        }

        public string GetErrorInformationPretty(uint uiErrorCode)
        {
            // The fixed codes are checked before the status code range; none of them lies inside
            // that range, so the order does not change the result.
            if (5 == uiErrorCode)
            {
                return Strings.Error_Timeout;
            }

            if (7001 == uiErrorCode)
            {
                return Strings.Error_GenericInOpcUaLibrary;
            }

            if (7002 == uiErrorCode)
            {
                return Strings.Error_UnknownHostname;
            }

            if (7003 == uiErrorCode)
            {
                return Strings.Error_NoEndpoint;
            }

            if (7008 == uiErrorCode)
            {
                return Strings.Error_SubscriptionFailed;
            }

            if (7009 == uiErrorCode)
            {
                return Strings.Error_OutOfMemory;
            }

            if (7011 == uiErrorCode)
            {
                return Strings.Error_UnsupportedUserCredentials;
            }

            if (7012 == uiErrorCode)
            {
                return Strings.Error_UnexpectedUsername;
            }

            // Codes that are neither in the fixed list nor in the status range fall through to
            // null.
            if (MapOpcUaStatusCode(uiErrorCode, out StatusCode status))
            {
                return PrettyPrint(status);
            }

            return null;
        }

        bool MapOpcUaStatusCode(uint uiErrorCode, out StatusCode status)
        {
            // Accepts 65536 codes, 268435456 through 268500991, and moves the offset from the
            // lower bound into the upper 16 bits of the status code; e.g. 268435456 + 0x80DB
            // yields 0x80DB0000.
            if (268435456 <= uiErrorCode && 268500991 >= uiErrorCode)
            {
                status = new StatusCode((uiErrorCode - 268435456) << 16);
                return true;
            }

            status = default(StatusCode);
            return false;
        }

        static string PrettyPrint(StatusCode status)
        {
            // Starts with the generic message formatted with the status, then appends ': ' and a
            // specific text for a handful of codes, or a plain '.' otherwise; e.g. 0x80DB0000 gets
            // the too-many-monitored-items text.
            string stMsg = string.Format(Strings.Error_GenericOpcUa, status);

            switch (status.Code)
            {
                case 0x80050000:
                    stMsg += ": " + Strings.Error_Communication;
                    break;

                case StatusCodes.BadNodeIdInvalid:
                case StatusCodes.BadNodeIdUnknown:
                case 0x805D0000:
                    stMsg += ": " + Strings.Error_BadNodeId;
                    break;

                case StatusCodes.BadCertificateUntrusted:
                    stMsg += ": " + Strings.Error_CertificateUntrusted;
                    break;

                case 0x80DB0000:
                    stMsg += ": " + Strings.Error_BadTooManyMonitoredItems;
                    break;

                default:
                    stMsg += ".";
                    break;
            }

            return stMsg;
        }
    }
}
