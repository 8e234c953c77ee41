/*
 * Registers the OPC UA client as a data source type: it supplies the name, icons and ordinal shown
 * for it, accepts only ProviderSettings instances, creates a new DatasourcesProvider on each call,
 * and asks the target settings service whether the device behind a project and application
 * supports an OPC UA client.
 */
using System;

using System.Collections.Generic;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.DataSourcesObject;
using _3S.ElreVia.DataSourcesObject.Provider;
using ELREVIA.OpcUaClientEditor.Infrastructure;
using System.Drawing;
using System.Linq;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    [TypeGuid("{A37D8873-10FF-4354-AEF9-073D60533CBC}")]
    public class DatasourcesProviderFactory : IProviderFactory
    {
        public Icon SmallIcon => Icons.OpcUaClient;

        public Icon LargeIcon => SmallIcon;

        public string Name => Strings.DatasourceOpcUaClient;

        public IEnumerable<string> AssociatedLibraryNamespaces => System.Linq.Enumerable.Empty<string>();

        public int Ordinal => 3000;

        public bool AcceptsProviderSettings(IProviderSettings settings)
        {
            return settings is ProviderSettings;
        }

        public IProvider Create()
        {
            return new DatasourcesProvider();
        }

        public bool IsSupported(int projectHandle, Guid applicationGuid)
        {
            return TargetSettingsAccessService.Instance.IsOpcUaClientSupportedByDevice(projectHandle, applicationGuid);
        }
    }
}
