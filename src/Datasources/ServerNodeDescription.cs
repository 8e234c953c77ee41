/*
 * A browsed node held as a value: an optional server node id, the OpcUaVariable it maps to, and
 * its child descriptions. Two descriptions are equal when their ids, their variables and their
 * child arrays match element by element, which recurses through the whole subtree. The hash leaves
 * out the node id; because equality includes every hashed part, equal descriptions still get equal
 * hashes.
 */
using System;
using ELREVIA.OpcUaClientEditor.Utilities;
using Opc.Ua;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    /// <summary>
    /// A browsed node: its id on the server, the variable it maps to and the descriptions of its
    /// components.
    /// </summary>
    public sealed class ServerNodeDescription : IEquatable<ServerNodeDescription>
    {
        public ServerNodeDescription(ExpandedNodeId nodeId, OpcUaVariable variable, ServerNodeDescription[] children)
        {
            NodeId = nodeId;
            // Variable and children are required, but the node id may be null; the static Equals
            // call in Equals handles a null id on either side.
            Variable = variable ?? throw new ArgumentNullException(nameof(variable));
            Children = children ?? throw new ArgumentNullException(nameof(children));
        }

        public ExpandedNodeId NodeId { get; }
        public OpcUaVariable Variable { get; }
        public ServerNodeDescription[] Children { get; }

        public override bool Equals(object obj)
        {
            return Equals(obj as ServerNodeDescription);
        }

        public bool Equals(ServerNodeDescription other)
        {
            return other != null && Equals(NodeId, other.NodeId) && Variable.Equals(other.Variable)
                   && Helpers.EqualArray(Children, other.Children);
        }

        public override int GetHashCode()
        {
            // Leaving NodeId out only means two nodes that differ in id alone share a hash; it
            // never makes equal objects hash differently.
            return HashCodeCombiner.Combine(Variable.GetHashCode(), HashCodeCombiner.GetHashMany(Children));
        }
    }
}
