// Stand-in for the OPC UA client stack (Opc.Ua): replaces its node identifiers NodeId, ExpandedNodeId,
// IdType and the NamespaceTable.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Opc.Ua
{
    public enum IdType
    {
        Numeric = 0,
        String = 1,
        Guid = 2,
        Opaque = 3
    }

    /// <summary>
    /// An immutable node id with value equality; text form "i=85", "ns=2;s=Name", "ns=1;g=...", "ns=1;b=base64".
    /// </summary>
    public class NodeId
    {
        /// <summary>
        /// Unlike the library's NodeId, this stub has no NodeId.Null and no implicit conversions
        /// from uint, string, Guid or byte[]; an id must be built with one of these constructors or
        /// with Parse.
        /// </summary>
        public NodeId(uint id) : this(id, 0)
        {
        }

        public NodeId(uint id, ushort ns) : this(IdType.Numeric, id, ns)
        {
        }

        public NodeId(string id, ushort ns) : this(IdType.String, id, ns)
        {
        }

        public NodeId(Guid id, ushort ns) : this(IdType.Guid, id, ns)
        {
        }

        public NodeId(byte[] id, ushort ns) : this(IdType.Opaque, id, ns)
        {
        }

        internal NodeId(IdType idType, object identifier, ushort ns)
        {
            IdType = idType;
            Identifier = identifier;
            NamespaceIndex = ns;
        }

        public ushort NamespaceIndex { get; }

        public IdType IdType { get; }

        public object Identifier { get; }

        /// <summary>
        /// Parses the text form written by <see cref="ToString"/>.
        /// </summary>
        public static NodeId Parse(string text)
        {
            ushort ns = 0;
            if (text.StartsWith("ns=", StringComparison.Ordinal))
            {
                int semicolon = text.IndexOf(';');
                ns = ushort.Parse(text.Substring(3, semicolon - 3), CultureInfo.InvariantCulture);
                text = text.Substring(semicolon + 1);
            }

            string value = text.Substring(2);
            switch (text.Substring(0, 2))
            {
                case "i=":
                    return new NodeId(uint.Parse(value, CultureInfo.InvariantCulture), ns);
                case "s=":
                    return new NodeId(value, ns);
                case "g=":
                    return new NodeId(Guid.Parse(value), ns);
                case "b=":
                    return new NodeId(Convert.FromBase64String(value), ns);
                default:
                    throw new FormatException("Not a node id: " + text);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is ExpandedNodeId expanded)
            {
                return expanded.Equals(this);
            }

            return obj is NodeId other && other.NamespaceIndex == NamespaceIndex
                && IdentifierEquals(IdType, Identifier, other.IdType, other.Identifier);
        }

        public override int GetHashCode()
        {
            return IdentifierHash(IdType, Identifier);
        }

        public static bool operator ==(NodeId a, NodeId b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(NodeId a, NodeId b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return (NamespaceIndex == 0 ? string.Empty : "ns=" + NamespaceIndex + ";") + FormatIdentifier(IdType, Identifier);
        }

        internal static string FormatIdentifier(IdType idType, object identifier)
        {
            switch (idType)
            {
                case IdType.Numeric:
                    return "i=" + ((uint)identifier).ToString(CultureInfo.InvariantCulture);
                case IdType.String:
                    return "s=" + identifier;
                case IdType.Guid:
                    return "g=" + identifier;
                default:
                    return "b=" + Convert.ToBase64String((byte[])identifier);
            }
        }

        internal static bool IdentifierEquals(IdType typeA, object idA, IdType typeB, object idB)
        {
            if (typeA != typeB)
            {
                return false;
            }

            return typeA == IdType.Opaque ? ((byte[])idA).SequenceEqual((byte[])idB) : idA.Equals(idB);
        }

        internal static int IdentifierHash(IdType idType, object identifier)
        {
            if (idType != IdType.Opaque)
            {
                return identifier.GetHashCode();
            }

            int hash = 17;
            foreach (byte b in (byte[])identifier)
            {
                hash = hash * 31 + b;
            }

            return hash;
        }
    }

    /// <summary>
    /// A node id that may name its namespace by URI instead of by index.
    /// </summary>
    public class ExpandedNodeId
    {
        /// <summary>
        /// Unlike the library's ExpandedNodeId, this stub keeps no server index, so an id here can
        /// only name its namespace by index or URI and can never point to another server.
        /// </summary>
        private readonly NodeId _nodeId;

        public ExpandedNodeId(NodeId nodeId, string namespaceUri)
        {
            _nodeId = nodeId;
            NamespaceUri = string.IsNullOrEmpty(namespaceUri) ? null : namespaceUri;
        }

        public IdType IdType => _nodeId.IdType;

        public ushort NamespaceIndex => _nodeId.NamespaceIndex;

        public object Identifier => _nodeId.Identifier;

        public string NamespaceUri { get; }

        public static implicit operator ExpandedNodeId(NodeId nodeId)
        {
            return nodeId is null ? null : new ExpandedNodeId(nodeId, null);
        }

        /// <summary>
        /// The local node id; the index comes from the table when a URI is set (null if the table lacks it).
        /// </summary>
        public static NodeId ToNodeId(ExpandedNodeId nodeId, NamespaceTable namespaceTable)
        {
            if (nodeId is null)
            {
                return null;
            }

            if (nodeId.NamespaceUri == null)
            {
                return nodeId._nodeId;
            }

            int index = namespaceTable.GetIndex(nodeId.NamespaceUri);
            return index < 0 ? null : new NodeId(nodeId.IdType, nodeId.Identifier, (ushort)index);
        }

        /// <summary>
        /// Parses the text form written by <see cref="ToString"/>.
        /// </summary>
        public static ExpandedNodeId Parse(string text)
        {
            if (!text.StartsWith("nsu=", StringComparison.Ordinal))
            {
                return new ExpandedNodeId(NodeId.Parse(text), null);
            }

            int semicolon = text.IndexOf(';');
            return new ExpandedNodeId(NodeId.Parse(text.Substring(semicolon + 1)), text.Substring(4, semicolon - 4));
        }

        public override bool Equals(object obj)
        {
            ExpandedNodeId other = obj is NodeId nodeId ? nodeId : obj as ExpandedNodeId;
            if (other is null || !NodeId.IdentifierEquals(IdType, Identifier, other.IdType, other.Identifier))
            {
                return false;
            }

            if (NamespaceUri != null && other.NamespaceUri != null)
            {
                return NamespaceUri == other.NamespaceUri;
            }

            return EffectiveIndex() == other.EffectiveIndex();
        }

        public override int GetHashCode()
        {
            return NodeId.IdentifierHash(IdType, Identifier);
        }

        public static bool operator ==(ExpandedNodeId a, ExpandedNodeId b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(ExpandedNodeId a, ExpandedNodeId b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return NamespaceUri == null
                ? _nodeId.ToString()
                : "nsu=" + NamespaceUri + ";" + NodeId.FormatIdentifier(IdType, Identifier);
        }

        private int EffectiveIndex()
        {
            return NamespaceUri == NamespaceTable.OpcUaUri ? 0 : NamespaceIndex;
        }
    }

    /// <summary>
    /// The namespace URIs by index; index 0 is always the OPC UA namespace.
    /// </summary>
    public class NamespaceTable
    {
        internal const string OpcUaUri = "http://opcfoundation.org/UA/";

        private readonly List<string> _uris = new List<string> { OpcUaUri };

        public int Count => _uris.Count;

        public string GetString(ushort index)
        {
            return index < _uris.Count ? _uris[index] : null;
        }

        public int GetIndex(string uri)
        {
            return _uris.IndexOf(uri);
        }

        public void Append(string uri)
        {
            _uris.Add(uri);
        }
    }
}
