using _3S.ElreVia.DataSourcesObject.Provider;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    /// <summary>
    /// The host asks nothing of the code generation object.
    /// </summary>
    public sealed class CodeGeneration : IProviderCodegeneration
    {
    }
}
