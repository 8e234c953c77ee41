/*
 * Represents an IEC scalar type by its TypeClass and maps it to and from OPC UA built-in types.
 * ByOpcUaType turns a server's built-in type into one of the shared static instances, and
 * OpcUaBuiltInType maps back for the classes those instances use. Equality depends only on
 * TypeClass, so an instance made through the public constructor compares equal to the shared one
 * with the same class.
 */
using System;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.DataSourcesObject.Provider;
using Opc.Ua;

namespace ELREVIA.OpcUaClientEditor.Datasources {
    public sealed class OpcUaScalarTypeBuiltIn : IOpcUaType, IEquatable<OpcUaScalarTypeBuiltIn> {
        /// <summary>
        /// Returns null for any built-in type without a case below, such as Guid or ByteString, so
        /// callers must handle an unmapped result.
        /// </summary>
        public static OpcUaScalarTypeBuiltIn ByOpcUaType(BuiltInType builtInType) {
            switch (builtInType) {
                case BuiltInType.DateTime:
                    return DateTime;
                case BuiltInType.Byte:
                    return Byte;
                case BuiltInType.SByte:
                    // SByte maps to the instance named SInt, which carries T_SINT.
                    return SInt;
                case BuiltInType.Int16:
                    return Int16;
                case BuiltInType.UInt16:
                    return UInt16;
                case BuiltInType.Int32:
                    return Int32;
                case BuiltInType.UInt32:
                    return UInt32;
                case BuiltInType.Int64:
                    return Int64;
                case BuiltInType.UInt64:
                    return UInt64;
                case BuiltInType.Boolean:
                    return Boolean;
                case BuiltInType.String:
                    return String;
                case BuiltInType.Float:
                    return Real;
                case BuiltInType.Double:
                    return LReal;
                // Enumerations appear as T_DINT through the Int32 instance, so mapping back
                // through OpcUaBuiltInType yields Int32, not Enumeration. Every other case below
                // returns to the same built-in type when mapped back.
                case BuiltInType.Enumeration:
                    return Int32;
                default:
                    return null;
            }
        }

        public OpcUaScalarTypeBuiltIn(TypeClass typeClass) => this.TypeClass = typeClass;
        
        public TypeClass TypeClass { get; }

        /// <summary>
        /// Inverse of ByOpcUaType for the thirteen classes that the static instances use; any other
        /// TypeClass yields BuiltInType.Null.
        /// </summary>
        public BuiltInType OpcUaBuiltInType {
            get {
                switch (this.TypeClass) {
                    case TypeClass.T_DATE_AND_TIME:
                        return BuiltInType.DateTime;
                    case TypeClass.T_BYTE:
                        return BuiltInType.Byte;
                    case TypeClass.T_SINT:
                        return BuiltInType.SByte;
                    case TypeClass.T_INT:
                        return BuiltInType.Int16;
                    case TypeClass.T_UINT:
                        return BuiltInType.UInt16;
                    case TypeClass.T_DINT:
                        return BuiltInType.Int32;
                    case TypeClass.T_UDINT:
                        return BuiltInType.UInt32;
                    case TypeClass.T_LINT:
                        return BuiltInType.Int64;
                    case TypeClass.T_ULINT:
                        return BuiltInType.UInt64;
                    case TypeClass.T_BOOL:
                        return BuiltInType.Boolean;
                    case TypeClass.T_STRING:
                        return BuiltInType.String;
                    case TypeClass.T_REAL:
                        return BuiltInType.Float;
                    case TypeClass.T_LREAL:
                        return BuiltInType.Double;
                    default:
                        return BuiltInType.Null;
                }
            }
        }

        /// <summary>
        /// Both Name and ToString come from the TypeClass member name, but only Name is upper-cased
        /// with the invariant culture.
        /// </summary>
        public string Name => this.TypeClass.ToString().ToUpperInvariant();
        public int Size => -1;
        
        /// <summary>
        /// Inside this class, the simple names DateTime, Byte, String and Boolean resolve to these
        /// properties rather than to the System types. The instances are named after OPC UA types
        /// but hold IEC classes: Int16 holds T_INT, Int32 holds T_DINT and Int64 holds T_LINT.
        /// </summary>
        public static OpcUaScalarTypeBuiltIn DateTime { get; } = new OpcUaScalarTypeBuiltIn(TypeClass.T_DATE_AND_TIME);
        
        public static OpcUaScalarTypeBuiltIn Byte { get; } = new OpcUaScalarTypeBuiltIn(TypeClass.T_BYTE);
        
        public static OpcUaScalarTypeBuiltIn SInt { get; } = new OpcUaScalarTypeBuiltIn(TypeClass.T_SINT);
        
        public static OpcUaScalarTypeBuiltIn Int16 { get; } = new OpcUaScalarTypeBuiltIn(TypeClass.T_INT);
        
        public static OpcUaScalarTypeBuiltIn UInt16 { get; } = new OpcUaScalarTypeBuiltIn(TypeClass.T_UINT);
        
        public static OpcUaScalarTypeBuiltIn Int32 { get; } = new OpcUaScalarTypeBuiltIn(TypeClass.T_DINT);
        
        public static OpcUaScalarTypeBuiltIn UInt32 { get; } = new OpcUaScalarTypeBuiltIn(TypeClass.T_UDINT);
        
        public static OpcUaScalarTypeBuiltIn Int64 { get; } = new OpcUaScalarTypeBuiltIn(TypeClass.T_LINT);
        
        public static OpcUaScalarTypeBuiltIn UInt64 { get; } = new OpcUaScalarTypeBuiltIn(TypeClass.T_ULINT);
        
        public static OpcUaScalarTypeBuiltIn Boolean { get; } = new OpcUaScalarTypeBuiltIn(TypeClass.T_BOOL);
        
        public static OpcUaScalarTypeBuiltIn String { get; } = new OpcUaScalarTypeBuiltIn(TypeClass.T_STRING);
        
        public static OpcUaScalarTypeBuiltIn Real { get; } = new OpcUaScalarTypeBuiltIn(TypeClass.T_REAL);
        
        public static OpcUaScalarTypeBuiltIn LReal { get; } = new OpcUaScalarTypeBuiltIn(TypeClass.T_LREAL);
        
        public override string ToString() => this.TypeClass.ToString();

        public override bool Equals(object obj) => this.Equals(obj as OpcUaScalarTypeBuiltIn);
        /// <summary>
        /// A non-scalar IOpcUaType becomes null through the as cast and compares unequal.
        /// </summary>
        public bool Equals(IOpcUaType other) => this.Equals(other as OpcUaScalarTypeBuiltIn);
        public bool Equals(OpcUaScalarTypeBuiltIn other) => !(other is null) && this.TypeClass == other.TypeClass;
        public override int GetHashCode() => this.TypeClass.GetHashCode();
    }
}
