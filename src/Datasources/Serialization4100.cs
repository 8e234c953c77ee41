using System;
using System.Collections.Generic;
using System.Linq;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.DataSourcesObject.Provider;
using Opc.Ua;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    /// <summary>
    /// The browse result as the project keeps it under "Roots2", and the conversion of node ids and
    /// types that the old format (<see cref="Serialization4000"/>) shares.
    /// </summary>
    public static class Serialization4100
    {
        /// <summary>
        /// Stored data refers to each record type by its TypeGuid, so these guids must stay the
        /// same for existing projects to load.
        /// </summary>
        [TypeGuid("{94E0746E-AF2C-4267-98EB-36F60D775EA7}"), StorageVersion("4.1.0.0")]
        public sealed class InstanceInformation : GenericObject2
        {
            /// <summary>
            /// Starts as an empty list rather than null, so a record made empty can have roots
            /// added straight away, as KeepInProject in the example does.
            /// </summary>
            [DefaultSerialization(nameof(Roots)), StorageVersion("4.1.0.0")]
            public List<Node> Roots { get; set; } = new List<Node>();
        }

        [TypeGuid("{92F3892D-09D2-4567-9130-3A9505C52219}"), StorageVersion("4.1.0.0")]
        public sealed class Node : GenericObject2
        {
            [DefaultSerialization(nameof(NodeId)), StorageVersion("4.1.0.0")]
            public string NodeId { get; set; }

            [DefaultSerialization(nameof(Variable)), StorageVersion("4.1.0.0")]
            public Variable Variable { get; set; }

            [DefaultSerialization(nameof(Children)), StorageVersion("4.1.0.0")]
            public List<Node> Children { get; set; } = new List<Node>();
        }

        [TypeGuid("{843D63D2-2984-420A-9FD3-2AF64FEB9D2E}"), StorageVersion("4.1.0.0")]
        public sealed class Variable : GenericObject2
        {
            [DefaultSerialization(nameof(Name)), StorageVersion("4.1.0.0")]
            public string Name { get; set; }

            [DefaultSerialization(nameof(Access)), StorageVersion("4.1.0.0")]
            public BrowseAccess Access { get; set; }

            [DefaultSerialization(nameof(Type)), StorageVersion("4.1.0.0")]
            public DataType Type { get; set; }
        }

        public enum TypeKind
        {
            Scalar,
            Array,
            Structure,
            Enumeration
        }

        /// <summary>
        /// One record for the four kinds of type; each kind fills only its own properties.
        /// </summary>
        [TypeGuid("{0BBD0018-F225-46E4-AD7C-464EEE547A1D}"), StorageVersion("4.1.0.0")]
        public sealed class DataType : GenericObject2
        {
            /// <summary>
            /// Decides which other properties count. Scalar uses TypeClass, Array uses Base and
            /// Dimensions, Structure uses Name and Members, and Enumeration uses Name and Values.
            /// </summary>
            [DefaultSerialization(nameof(Kind)), StorageVersion("4.1.0.0")]
            public TypeKind Kind { get; set; }

            [DefaultSerialization(nameof(Name)), StorageVersion("4.1.0.0")]
            public string Name { get; set; }

            [DefaultSerialization(nameof(TypeClass)), StorageVersion("4.1.0.0")]
            public TypeClass TypeClass { get; set; }

            /// <summary>
            /// For arrays only. It holds the element type, which is itself a DataType, so an array
            /// of structures stores the whole structure record here.
            /// </summary>
            [DefaultSerialization(nameof(Base)), StorageVersion("4.1.0.0")]
            public DataType Base { get; set; }

            [DefaultSerialization(nameof(Dimensions)), StorageVersion("4.1.0.0")]
            public List<uint> Dimensions { get; set; } = new List<uint>();

            [DefaultSerialization(nameof(Members)), StorageVersion("4.1.0.0")]
            public List<Variable> Members { get; set; } = new List<Variable>();

            [DefaultSerialization(nameof(Values)), StorageVersion("4.1.0.0")]
            public List<EnumerationValue> Values { get; set; } = new List<EnumerationValue>();
        }

        [TypeGuid("{2B575F69-1DD7-4725-8BD6-EF9160BB6734}"), StorageVersion("4.1.0.0")]
        public sealed class EnumerationValue : GenericObject2
        {
            [DefaultSerialization(nameof(Name)), StorageVersion("4.1.0.0")]
            public string Name { get; set; }

            [DefaultSerialization(nameof(Value)), StorageVersion("4.1.0.0")]
            public long Value { get; set; }
        }

        public static InstanceInformation FromDomain(ServerNodeDescription[] roots)
        {
            // Roots keep their order, and each root carries its whole subtree.
            return new InstanceInformation { Roots = roots.Select(FromDomain).ToList() };
        }

        public static ServerNodeDescription[] ToDomain(object value)
        {
            // The value must be an InstanceInformation; any other object fails the cast with
            // InvalidCastException.
            return ToDomain(((InstanceInformation)value).Roots);
        }

        private static Node FromDomain(ServerNodeDescription node)
        {
            return new Node
            {
                NodeId = node.NodeId.ToString(),
                Variable = FromDomain(node.Variable),
                Children = node.Children.Select(FromDomain).ToList()
            };
        }

        private static ServerNodeDescription[] ToDomain(List<Node> nodes)
        {
            // Rebuilds each node and then its children recursively, so the returned arrays have
            // the same order and nesting as the stored lists.
            return nodes.Select(n => new ServerNodeDescription(ToNodeId(n.NodeId), ToDomain(n.Variable),
                ToDomain(n.Children))).ToArray();
        }

        private static Variable FromDomain(OpcUaVariable variable)
        {
            // The variable's MaximalAccess is stored under the property named Access.
            return new Variable { Name = variable.Name, Access = variable.MaximalAccess, Type = FromDomain(variable.Type) };
        }

        private static OpcUaVariable ToDomain(Variable variable)
        {
            return new OpcUaVariable(variable.Name, ToDomain(variable.Type), variable.Access);
        }

        /// <summary>
        /// Node ids are kept in their text form, with the namespace URI where they have one.
        /// </summary>
        internal static ExpandedNodeId ToNodeId(string nodeId)
        {
            return ExpandedNodeId.Parse(nodeId);
        }

        internal static DataType FromDomain(IOpcUaType type)
        {
            switch (type)
            {
                case OpcUaScalarTypeBuiltIn scalar:
                    return new DataType { Kind = TypeKind.Scalar, TypeClass = scalar.TypeClass };
                case OpcUaArrayType array:
                    return new DataType
                    {
                        Kind = TypeKind.Array,
                        Base = FromDomain(array.Base),
                        Dimensions = array.Dimensions.Select(d => (uint)d.Size).ToList()
                    };
                case OpcUaStructuredType structure:
                    return new DataType
                    {
                        Kind = TypeKind.Structure,
                        Name = structure.Name,
                        Members = structure.Members.Select(FromDomain).ToList()
                    };
                case OpcUaEnumerationType enumeration:
                    return new DataType
                    {
                        Kind = TypeKind.Enumeration,
                        Name = enumeration.Name,
                        Values = ((IEnumerationType)enumeration).Enumerations
                            .Select(v => new EnumerationValue { Name = v.Name, Value = v.Value }).ToList()
                    };
                default:
                    throw new ArgumentException($"Unknown type: {type}", nameof(type));
            }
        }

        internal static IOpcUaType ToDomain(DataType type)
        {
            switch (type.Kind)
            {
                case TypeKind.Scalar:
                    return new OpcUaScalarTypeBuiltIn(type.TypeClass);
                case TypeKind.Array:
                    return new OpcUaArrayType(ToDomain(type.Base), type.Dimensions.Select(d => new OpcUaArrayDimension(d)).ToArray());
                case TypeKind.Structure:
                    return new OpcUaStructuredType(type.Name, type.Members.Select(ToDomain).ToArray());
                default:
                    // Everything that is not Scalar, Array or Structure lands here. The record
                    // stores no underlying type for enumerations, so every enumeration read back
                    // gets Int32 as its base.
                    return new OpcUaEnumerationType(type.Name, type.Values.Select(v => new EnumValue(v.Value, v.Name)).ToArray(),
                        OpcUaScalarTypeBuiltIn.Int32);
            }
        }
    }
}
