// Stand-in for the host's OPC UA information-model services (ELREVIA development environment): a loaded
// model over the stand-in server's address space, its nodes, and the node type and node expansion services.
using System.Collections.Generic;
using System.Linq;
using _3S.ElreVia.Core.Components;
using Opc.Ua;
using Opc.Ua.Server;

namespace ELREVIA.OpcUaDataModel.Domain.OpcUaInformationModel
{
    public sealed class InformationModel : IInformationModel
    {
        public InformationModel(AddressSpace addressSpace) => AddressSpace = addressSpace;

        public AddressSpace AddressSpace { get; }

        public IAddressSpaceNode NodeForId(string nodeId) => Wrap(AddressSpace.Find(Opc.Ua.NodeId.Parse(nodeId)));

        internal AddressSpaceNode Wrap(Node node) => node == null ? null : new AddressSpaceNode(this, node);
    }

    internal sealed class AddressSpaceNode : IExpandedNode, IDimensionality
    {
        public AddressSpaceNode(InformationModel model, Node node)
        {
            Model = model;
            Node = node;
        }

        public InformationModel Model { get; }
        public Node Node { get; }

        public string DisplayName => Node.DisplayName?.Text;
        public string BrowseNameFormatted => Node.BrowseName?.ToString();
        public byte AccessLevel => (Node as VariableNode)?.AccessLevel ?? 0;
        public IDimensionality Dimensionality => this;
        public int ValueRank => (Node as VariableNode)?.ValueRank ?? -1;
        public IEnumerable<uint> Dimensions => (Node as VariableNode)?.ArrayDimensions ?? new List<uint>();

        public bool IsOptional => Model.AddressSpace.GetModellingRule(Node) == ObjectIds.ModellingRule_Optional;

        public bool IsPlaceholder
        {
            get
            {
                var rule = Model.AddressSpace.GetModellingRule(Node);
                return rule == ObjectIds.ModellingRule_OptionalPlaceholder || rule == ObjectIds.ModellingRule_MandatoryPlaceholder;
            }
        }

        public override string ToString() => DisplayName;
    }

    public static class AddressSpaceNodeExtensions
    {
        public static IDictionary<ushort, string> NamespaceTable(this IInformationModel model)
        {
            var table = ((InformationModel)model).AddressSpace.NamespaceUris;
            return Enumerable.Range(0, table.Count).ToDictionary(i => (ushort)i, i => table.GetString((ushort)i));
        }

        public static NodeClass NodeClass(this IAddressSpaceNode node) => ((AddressSpaceNode)node).Node.NodeClass;

        public static NodeId NodeId(this IAddressSpaceNode node) => ((AddressSpaceNode)node).Node.NodeId;

        public static ExpandedNodeId NodeId(this IAddressSpaceNode node, IDictionary<ushort, string> namespaceTable)
        {
            var nodeId = node.NodeId();
            return new ExpandedNodeId(nodeId, namespaceTable[nodeId.NamespaceIndex]);
        }
    }

    /// <summary>
    /// A variable's type is its data type, a type's type its supertype.
    /// </summary>
    [TypeGuid("{A3F52E82-1D62-4EB8-9594-5DBFBE3B38E3}")]
    public sealed class NodeTypeService : INodeTypeService
    {
        public IAddressSpaceNode TypeOfNode(IInformationModel model, IAddressSpaceNode node)
        {
            var informationModel = (InformationModel)model;
            var opcNode = ((AddressSpaceNode)node).Node;
            if (opcNode is VariableNode variable)
            {
                return informationModel.Wrap(informationModel.AddressSpace.Find(variable.DataType));
            }

            return informationModel.Wrap(informationModel.AddressSpace.Find(informationModel.AddressSpace.SupertypeOf(opcNode.NodeId)));
        }

        public IEnumerable<IAddressSpaceNode> BaseTypesOfNode(IInformationModel model, IAddressSpaceNode typeNode)
        {
            for (var type = TypeOfNode(model, typeNode); type != null; type = TypeOfNode(model, type))
            {
                yield return type;
            }
        }
    }

    [TypeGuid("{FE9F0571-9978-46FE-858E-BF176289F44B}")]
    public sealed class NodeExpansionService : INodeExpansionService3
    {
        /// <summary>
        /// The children reached by Organizes, HasComponent or HasProperty, or a subtype of them.
        /// </summary>
        public IEnumerable<IExpandedNode> ComponentsOfObjectNodeFlat(IInformationModel model, IAddressSpaceNode node)
        {
            var informationModel = (InformationModel)model;
            var addressSpace = informationModel.AddressSpace;
            return addressSpace.GetReferences(((AddressSpaceNode)node).Node, BrowseDirection.Forward, null, false)
                .Where(r => addressSpace.IsSubtypeOf(r.ReferenceTypeId, ReferenceTypeIds.Organizes)
                            || addressSpace.IsSubtypeOf(r.ReferenceTypeId, ReferenceTypeIds.HasComponent)
                            || addressSpace.IsSubtypeOf(r.ReferenceTypeId, ReferenceTypeIds.HasProperty))
                .Select(r => informationModel.Wrap(addressSpace.Find(r.TargetId)))
                .Where(n => n != null)
                .ToList();
        }

        /// <summary>
        /// From the type's EnumValues property, else from its EnumStrings (numbered from 0).
        /// </summary>
        public IEnumerable<EnumerationValue> ValuesOfEnum(IInformationModel model, IAddressSpaceNode enumTypeNode)
        {
            var properties = ComponentsOfObjectNodeFlat(model, enumTypeNode).Cast<AddressSpaceNode>().ToList();
            var enumValues = properties.FirstOrDefault(p => p.BrowseNameFormatted == "EnumValues")?.Node as VariableNode;
            if (enumValues?.Value.Value is ExtensionObject[] values)
            {
                return values.Select(v => (EnumValueType)v.Body).Select(v => new EnumerationValue(v.Value, v.DisplayName.Text)).ToList();
            }

            var enumStrings = properties.FirstOrDefault(p => p.BrowseNameFormatted == "EnumStrings")?.Node as VariableNode;
            var strings = enumStrings?.Value.Value as LocalizedText[] ?? new LocalizedText[0];
            return strings.Select((s, i) => new EnumerationValue(i, s.Text)).ToList();
        }
    }
}
