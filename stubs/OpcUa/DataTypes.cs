// Stand-in for the OPC UA client stack (Opc.Ua): replaces its built-in value types (QualifiedName, LocalizedText,
// Variant, DataValue, ExtensionObject, EnumValueType) and the BuiltInType enumeration.
using System;

namespace Opc.Ua
{
    /// <summary>
    /// The published built-in type numbers.
    /// </summary>
    public enum BuiltInType
    {
        Null = 0,
        Boolean = 1,
        SByte = 2,
        Byte = 3,
        Int16 = 4,
        UInt16 = 5,
        Int32 = 6,
        UInt32 = 7,
        Int64 = 8,
        UInt64 = 9,
        Float = 10,
        Double = 11,
        String = 12,
        DateTime = 13,
        Guid = 14,
        ByteString = 15,
        XmlElement = 16,
        NodeId = 17,
        ExpandedNodeId = 18,
        StatusCode = 19,
        QualifiedName = 20,
        LocalizedText = 21,
        ExtensionObject = 22,
        DataValue = 23,
        Variant = 24,
        DiagnosticInfo = 25,
        Number = 26,
        Integer = 27,
        UInteger = 28,
        Enumeration = 29
    }

    public class QualifiedName
    {
        public QualifiedName(string name) : this(name, 0)
        {
        }

        public QualifiedName(string name, ushort namespaceIndex)
        {
            Name = name;
            NamespaceIndex = namespaceIndex;
        }

        public string Name { get; }

        public ushort NamespaceIndex { get; }

        public static implicit operator QualifiedName(string name)
        {
            return name == null ? null : new QualifiedName(name);
        }

        public override bool Equals(object obj)
        {
            return obj is QualifiedName other && other.Name == Name && other.NamespaceIndex == NamespaceIndex;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode() ^ NamespaceIndex;
        }

        public static bool operator ==(QualifiedName a, QualifiedName b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(QualifiedName a, QualifiedName b)
        {
            return !(a == b);
        }

        /// <summary>
        /// "Name" in namespace 0, else "index:Name".
        /// </summary>
        public override string ToString()
        {
            return NamespaceIndex == 0 ? Name : NamespaceIndex + ":" + Name;
        }
    }

    public class LocalizedText
    {
        public LocalizedText(string text) : this(null, text)
        {
        }

        public LocalizedText(string locale, string text)
        {
            Locale = locale;
            Text = text;
        }

        public string Locale { get; }

        public string Text { get; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// The real TypeInfo also carries a value rank; this stub keeps only the built-in type.
    /// </summary>
    public class TypeInfo
    {
        public TypeInfo(BuiltInType builtInType)
        {
            BuiltInType = builtInType;
        }

        public BuiltInType BuiltInType { get; }
    }

    /// <summary>
    /// A value with its built-in type; an array value carries the type of its elements.
    /// </summary>
    public struct Variant
    {
        public Variant(object value, TypeInfo typeInfo)
        {
            Value = value;
            TypeInfo = typeInfo;
        }

        public object Value { get; }

        /// <summary>
        /// Null when there is no value.
        /// </summary>
        public TypeInfo TypeInfo { get; }
    }

    /// <summary>
    /// The real DataValue also has source and server timestamps, which this stub leaves out.
    /// </summary>
    public class DataValue
    {
        public Variant WrappedValue { get; set; }

        public object Value => WrappedValue.Value;

        public StatusCode StatusCode { get; set; }
    }

    /// <summary>
    /// The real ExtensionObject also carries a type id and an encoding; this stub keeps only the
    /// body.
    /// </summary>
    public class ExtensionObject
    {
        public ExtensionObject(object body)
        {
            Body = body;
        }

        public object Body { get; }
    }

    public class EnumValueType
    {
        public long Value { get; set; }

        public LocalizedText DisplayName { get; set; }

        public LocalizedText Description { get; set; }
    }
}
