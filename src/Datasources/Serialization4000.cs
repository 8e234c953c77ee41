using System.Collections.Generic;
using System.Linq;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.DataSourcesObject.Provider;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    /// <summary>
    /// The browse result as old projects keep it under "Roots": a list of variables with their node
    /// ids and components. Only read; types and node ids convert as in <see cref="Serialization4100"/>.
    /// </summary>
    public static class Serialization4000
    {
        [TypeGuid("{6DD81221-7A52-4947-BB2E-414927A21ECF}"), StorageVersion("4.0.0.0")]
        public sealed class OpcUaVariable : GenericObject2
        {
            [DefaultSerialization(nameof(Name)), StorageVersion("4.0.0.0")]
            public string Name { get; set; }

            [DefaultSerialization(nameof(NodeId)), StorageVersion("4.0.0.0")]
            public string NodeId { get; set; }

            [DefaultSerialization(nameof(Access)), StorageVersion("4.0.0.0")]
            public BrowseAccess Access { get; set; }

            [DefaultSerialization(nameof(Type)), StorageVersion("4.0.0.0")]
            public Serialization4100.DataType Type { get; set; }

            [DefaultSerialization(nameof(Children)), StorageVersion("4.0.0.0")]
            public List<OpcUaVariable> Children { get; set; } = new List<OpcUaVariable>();
        }

        public static ServerNodeDescription[] ToDomain(object value)
        {
            return ((IEnumerable<OpcUaVariable>)value).Select(v => new ServerNodeDescription(
                Serialization4100.ToNodeId(v.NodeId),
                new Datasources.OpcUaVariable(v.Name, Serialization4100.ToDomain(v.Type), v.Access),
                ToDomain(v.Children))).ToArray();
        }
    }
}
