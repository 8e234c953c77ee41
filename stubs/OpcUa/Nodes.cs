// Stand-in for the OPC UA client stack (Opc.Ua): replaces its node classes (Node, ObjectNode, VariableNode, ...),
// NodeClass, AccessLevels and the Browse service types. The stand-in server keeps its address space in these
// same classes, each node carrying its references.
using System.Collections.Generic;

namespace Opc.Ua
{
    /// <summary>
    /// The published node class flag values.
    /// </summary>
    public enum NodeClass
    {
        Unspecified = 0,
        Object = 1,
        Variable = 2,
        Method = 4,
        ObjectType = 8,
        VariableType = 16,
        ReferenceType = 32,
        DataType = 64,
        View = 128
    }

    public enum BrowseDirection
    {
        Forward = 0,
        Inverse = 1,
        Both = 2
    }

    public static class AccessLevels
    {
        public const byte CurrentRead = 1;
        public const byte CurrentWrite = 2;
    }

    public class Node
    {
        protected Node(NodeClass nodeClass)
        {
            NodeClass = nodeClass;
        }

        public NodeId NodeId { get; set; }

        public NodeClass NodeClass { get; }

        public QualifiedName BrowseName { get; set; }

        public LocalizedText DisplayName { get; set; }

        /// <summary>
        /// The node's references, forward and inverse, as the stand-in server holds them.
        /// </summary>
        public List<NodeReference> References { get; } = new List<NodeReference>();

        public override string ToString()
        {
            return DisplayName?.Text ?? NodeId?.ToString();
        }
    }

    public class ObjectNode : Node
    {
        public ObjectNode() : base(NodeClass.Object)
        {
        }
    }

    public class VariableNode : Node
    {
        public VariableNode() : base(NodeClass.Variable)
        {
        }

        public NodeId DataType { get; set; }

        public int ValueRank { get; set; } = -1;

        public List<uint> ArrayDimensions { get; set; } = new List<uint>();

        public byte AccessLevel { get; set; } = AccessLevels.CurrentRead;

        /// <summary>
        /// The value; Value null and TypeInfo null when the variable has none.
        /// </summary>
        public Variant Value { get; set; }
    }

    public class DataTypeNode : Node
    {
        public DataTypeNode() : base(NodeClass.DataType)
        {
        }
    }

    public class ReferenceTypeNode : Node
    {
        public ReferenceTypeNode() : base(NodeClass.ReferenceType)
        {
        }
    }

    public class ObjectTypeNode : Node
    {
        public ObjectTypeNode() : base(NodeClass.ObjectType)
        {
        }
    }

    public class VariableTypeNode : Node
    {
        public VariableTypeNode() : base(NodeClass.VariableType)
        {
        }
    }

    /// <summary>
    /// One reference held by its source node: its type, its direction seen from the source, and its target.
    /// </summary>
    public class NodeReference
    {
        public NodeReference(NodeId referenceTypeId, bool isForward, NodeId targetId)
        {
            ReferenceTypeId = referenceTypeId;
            IsForward = isForward;
            TargetId = targetId;
        }

        public NodeId ReferenceTypeId { get; }

        public bool IsForward { get; }

        public NodeId TargetId { get; }
    }

    public class ReferenceDescription
    {
        public NodeId ReferenceTypeId { get; set; }

        public bool IsForward { get; set; }

        public ExpandedNodeId NodeId { get; set; }

        public QualifiedName BrowseName { get; set; }

        public LocalizedText DisplayName { get; set; }

        public NodeClass NodeClass { get; set; }
    }

    public class ReferenceDescriptionCollection : List<ReferenceDescription>
    {
    }

    public class RequestHeader
    {
    }

    public class ViewDescription
    {
    }

    public class ResponseHeader
    {
    }
}
