// Stand-in server for the OPC UA client stack: replaces a real server's address space. Holds the namespace-0
// nodes the client walks plus the nodes of one NodeSet2 file; each node carries its forward and inverse references.
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua.Server
{
    public sealed class AddressSpace
    {
        private readonly Dictionary<NodeId, Node> _nodes = new Dictionary<NodeId, Node>();

        private AddressSpace()
        {
        }

        /// <summary>
        /// Index 0 is "http://opcfoundation.org/UA/"; the file's namespace i has index i.
        /// </summary>
        public NamespaceTable NamespaceUris { get; } = new NamespaceTable();

        /// <summary>
        /// All nodes, namespace 0 first, then the file's in file order.
        /// </summary>
        public IEnumerable<Node> Nodes => _nodes.Values;

        /// <summary>
        /// Builds the namespace-0 nodes and then loads the file's nodes on top.
        /// </summary>
        public static AddressSpace Load(string nodeSet2File)
        {
            var addressSpace = new AddressSpace();
            Namespace0.AddTo(addressSpace);
            NodeSet2Reader.Read(addressSpace, nodeSet2File);
            return addressSpace;
        }

        /// <summary>
        /// The node with this id, null if unknown.
        /// </summary>
        public Node Find(NodeId nodeId)
        {
            return nodeId != null && _nodes.TryGetValue(nodeId, out Node node) ? node : null;
        }

        /// <summary>
        /// The node's references in the direction, of the reference type (all when null) and, if asked, its subtypes.
        /// </summary>
        public IEnumerable<NodeReference> GetReferences(Node node, BrowseDirection direction, NodeId referenceTypeId,
            bool includeSubtypes)
        {
            return node.References.Where(r =>
                (direction == BrowseDirection.Both || r.IsForward == (direction == BrowseDirection.Forward))
                && (referenceTypeId == null || r.ReferenceTypeId == referenceTypeId
                    || (includeSubtypes && IsSubtypeOf(r.ReferenceTypeId, referenceTypeId))));
        }

        /// <summary>
        /// True when the type (a reference, data, object or variable type) is the base type or derives from it.
        /// </summary>
        public bool IsSubtypeOf(NodeId typeId, NodeId baseTypeId)
        {
            for (NodeId current = typeId; current != null; current = SupertypeOf(current))
            {
                if (current == baseTypeId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The target of the node's HasModellingRule reference (e.g. ObjectIds.ModellingRule_Optional), null if none.
        /// </summary>
        public NodeId GetModellingRule(Node node)
        {
            return GetReferences(node, BrowseDirection.Forward, ReferenceTypeIds.HasModellingRule, false)
                .FirstOrDefault()?.TargetId;
        }

        internal void Add(Node node)
        {
            _nodes[node.NodeId] = node;
        }

        /// <summary>
        /// Adds the reference on the source and its reverse on the target, on those of them that exist, once only.
        /// </summary>
        internal void AddReference(NodeId sourceId, NodeId referenceTypeId, NodeId targetId)
        {
            AddOneWay(Find(sourceId), referenceTypeId, true, targetId);
            AddOneWay(Find(targetId), referenceTypeId, false, sourceId);
        }

        private static void AddOneWay(Node node, NodeId referenceTypeId, bool isForward, NodeId targetId)
        {
            if (node != null && !node.References.Any(r =>
                    r.IsForward == isForward && r.ReferenceTypeId == referenceTypeId && r.TargetId == targetId))
            {
                node.References.Add(new NodeReference(referenceTypeId, isForward, targetId));
            }
        }

        /// <summary>
        /// The type's supertype (inverse HasSubtype), null if it has none or is unknown.
        /// </summary>
        public NodeId SupertypeOf(NodeId typeId)
        {
            Node node = Find(typeId);
            return node == null ? null : GetReferences(node, BrowseDirection.Inverse, ReferenceTypeIds.HasSubtype, false)
                .FirstOrDefault()?.TargetId;
        }
    }
}
