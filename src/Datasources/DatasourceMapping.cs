using _3S.ElreVia;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Messages;
using _3S.ElreVia.DataSourcesObject.Provider;
using _3S.ElreVia.Utilities;
using Opc.Ua;
using ELREVIA.OpcUaClientEditor.Domain;
using ELREVIA.OpcUaClientEditor.Utilities;



namespace ELREVIA.OpcUaClientEditor.Datasources
{
}
