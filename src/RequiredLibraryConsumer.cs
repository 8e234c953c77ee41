/*
 * Declares the libraries that data source objects need: a stack interfaces library and a
 * placeholder library resolved through IecVarAccessSecondLevelResolution's table.
 */
using System;
using System.Collections.Generic;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.DataSourcesObject;
using _3S.ElreVia.LibManObject;

namespace ELREVIA.OpcUaClientEditor
{
    [TypeGuid("{BF627A60-34CC-4FA9-A123-4E787E96BC30}")]
    public class RequiredLibraryConsumer : IRequiredLibraryConsumer
    {
        public string Consumer => "OPC UA Datasource";

        public Type ManagedObjectType => typeof(IDataSourceObject);


        /// <summary>
        /// Each read builds a new array with freshly created library objects.
        /// </summary>
        public IEnumerable<IRequiredLibrary> RequiredLibraries => new IRequiredLibrary[]
        {
            OPCUAStackInterfaces(),
            DatasourceOpcUaServer()
        };

        private IRequiredInterfaceLibrary OPCUAStackInterfaces()
        {
            var requiredStackInterfaces = APEnvironment.CreateRequiredInterfaceLibrary();
            // The "*" stands in the version position of the display name.
            requiredStackInterfaces.DisplayName = "CmpOPCUAStack Interfaces, * (System)";

            return requiredStackInterfaces;
        }

        private IRequiredPlaceholderLibrary DatasourceOpcUaServer()
        {
            return IecVarAccessSecondLevelResolution.ResolvePlaceholder("DatasourceOpcUaServer");
        }
    }
}
