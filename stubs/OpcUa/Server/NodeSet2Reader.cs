// Stand-in server for the OPC UA client stack: replaces a real server's NodeSet2 import. Reads the subset of a
// NodeSet2 XML file that the stand-in address space needs (namespaces, aliases, objects, variables, types,
// references and simple values).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Opc.Ua.Server
{
    internal static class NodeSet2Reader
    {
        private static readonly XNamespace _nodeSetNs = "http://opcfoundation.org/UA/2011/03/UANodeSet.xsd";
        private static readonly XNamespace _typesNs = "http://opcfoundation.org/UA/2008/02/Types.xsd";

        /// <summary>
        /// The supported value types: the .NET type of an element and how to read one.
        /// </summary>
        private static readonly Dictionary<BuiltInType, (Type ClrType, Func<XElement, object> Read)> _valueReaders =
            new Dictionary<BuiltInType, (Type, Func<XElement, object>)>
            {
                [BuiltInType.Boolean] = (typeof(bool), e => XmlConvert.ToBoolean(e.Value.Trim())),
                [BuiltInType.SByte] = (typeof(sbyte), e => XmlConvert.ToSByte(e.Value.Trim())),
                [BuiltInType.Byte] = (typeof(byte), e => XmlConvert.ToByte(e.Value.Trim())),
                [BuiltInType.Int16] = (typeof(short), e => XmlConvert.ToInt16(e.Value.Trim())),
                [BuiltInType.UInt16] = (typeof(ushort), e => XmlConvert.ToUInt16(e.Value.Trim())),
                [BuiltInType.Int32] = (typeof(int), e => XmlConvert.ToInt32(e.Value.Trim())),
                [BuiltInType.UInt32] = (typeof(uint), e => XmlConvert.ToUInt32(e.Value.Trim())),
                [BuiltInType.Int64] = (typeof(long), e => XmlConvert.ToInt64(e.Value.Trim())),
                [BuiltInType.UInt64] = (typeof(ulong), e => XmlConvert.ToUInt64(e.Value.Trim())),
                [BuiltInType.Float] = (typeof(float), e => XmlConvert.ToSingle(e.Value.Trim())),
                [BuiltInType.Double] = (typeof(double), e => XmlConvert.ToDouble(e.Value.Trim())),
                [BuiltInType.String] = (typeof(string), e => e.Value),
                [BuiltInType.DateTime] = (typeof(DateTime),
                    e => XmlConvert.ToDateTime(e.Value.Trim(), XmlDateTimeSerializationMode.Utc)),
                [BuiltInType.LocalizedText] = (typeof(LocalizedText), ReadLocalizedText),
                [BuiltInType.ExtensionObject] = (typeof(ExtensionObject), ReadExtensionObject)
            };

        internal static void Read(AddressSpace space, string nodeSet2File)
        {
            XElement root = XDocument.Load(nodeSet2File).Root;
            foreach (XElement uri in root.Elements(_nodeSetNs + "NamespaceUris").Elements(_nodeSetNs + "Uri"))
            {
                // Namespace indexes in the file's NodeIds and browse names are used exactly as
                // written. An OPC UA stack NodeSet2 import maps each file index to the server's
                // own namespace table; no index is remapped here.
                space.NamespaceUris.Append(uri.Value.Trim());
            }

            Dictionary<string, string> aliases = root.Elements(_nodeSetNs + "Aliases").Elements(_nodeSetNs + "Alias")
                .ToDictionary(a => (string)a.Attribute("Alias"), a => a.Value.Trim());

            NodeId ParseId(string text)
            {
                return NodeId.Parse(aliases.TryGetValue(text, out string id) ? id : text);
            }

            var loaded = new List<(Node Node, XElement Element)>();
            foreach (XElement element in root.Elements())
            {
                Node node = CreateNode(element, ParseId);
                if (node != null)
                {
                    space.Add(node);
                    loaded.Add((node, element));
                }
            }

            foreach ((Node node, XElement element) in loaded)
            {
                foreach (XElement reference in element.Elements(_nodeSetNs + "References").Elements(_nodeSetNs + "Reference"))
                {
                    NodeId referenceTypeId = ParseId((string)reference.Attribute("ReferenceType"));
                    NodeId targetId = ParseId(reference.Value.Trim());
                    if ((bool?)reference.Attribute("IsForward") ?? true)
                    {
                        space.AddReference(node.NodeId, referenceTypeId, targetId);
                    }
                    else
                    {
                        space.AddReference(targetId, referenceTypeId, node.NodeId);
                    }
                }
            }
        }

        private static Node CreateNode(XElement element, Func<string, NodeId> parseId)
        {
            if (element.Name.Namespace != _nodeSetNs)
            {
                return null;
            }

            Node node;
            switch (element.Name.LocalName)
            {
                case "UAObject":
                    node = new ObjectNode();
                    break;
                case "UAVariable":
                    node = CreateVariable(element, parseId);
                    break;
                case "UADataType":
                    node = new DataTypeNode();
                    break;
                case "UAReferenceType":
                    node = new ReferenceTypeNode();
                    break;
                case "UAObjectType":
                    node = new ObjectTypeNode();
                    break;
                case "UAVariableType":
                    node = new VariableTypeNode();
                    break;
                default:
                    // UAMethod, UAView and any other element kinds are neither created nor have
                    // their References read. A full NodeSet2 import in the OPC UA stack creates
                    // methods and views as well.
                    return null;
            }

            node.NodeId = parseId((string)element.Attribute("NodeId"));
            node.BrowseName = ParseBrowseName((string)element.Attribute("BrowseName"));
            XElement displayName = element.Element(_nodeSetNs + "DisplayName");
            // Only the first DisplayName element is read, though NodeSet2 allows one per locale.
            node.DisplayName = new LocalizedText((string)displayName?.Attribute("Locale"),
                displayName?.Value ?? node.BrowseName.Name);
            return node;
        }

        private static VariableNode CreateVariable(XElement element, Func<string, NodeId> parseId)
        {
            string arrayDimensions = (string)element.Attribute("ArrayDimensions");
            return new VariableNode
            {
                DataType = parseId((string)element.Attribute("DataType") ?? "i=24"),
                ValueRank = (int?)element.Attribute("ValueRank") ?? -1,
                ArrayDimensions = string.IsNullOrEmpty(arrayDimensions)
                    ? new List<uint>()
                    : arrayDimensions.Split(',').Select(d => XmlConvert.ToUInt32(d.Trim())).ToList(),
                AccessLevel = (byte)((int?)element.Attribute("AccessLevel") ?? AccessLevels.CurrentRead),
                Value = ReadValue(element.Element(_nodeSetNs + "Value")?.Elements().FirstOrDefault())
            };
        }

        /// <summary>
        /// "1:Name" is Name in namespace 1; a name without an index prefix is in namespace 0.
        /// </summary>
        private static QualifiedName ParseBrowseName(string text)
        {
            int colon = text.IndexOf(':');
            return colon > 0 && ushort.TryParse(text.Substring(0, colon), out ushort ns)
                ? new QualifiedName(text.Substring(colon + 1), ns)
                : new QualifiedName(text);
        }

        /// <summary>
        /// A scalar such as &lt;Int32&gt; or a list such as &lt;ListOfLocalizedText&gt;; anything else is read as no value.
        /// </summary>
        private static Variant ReadValue(XElement value)
        {
            if (value == null)
            {
                return default;
            }

            string name = value.Name.LocalName;
            bool isList = name.StartsWith("ListOf", StringComparison.Ordinal);
            if (!Enum.TryParse(isList ? name.Substring(6) : name, out BuiltInType type)
                || !_valueReaders.TryGetValue(type, out var reader))
            {
                return default;
            }

            if (!isList)
            {
                return new Variant(reader.Read(value), new TypeInfo(type));
            }

            XElement[] items = value.Elements().ToArray();
            Array array = Array.CreateInstance(reader.ClrType, items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                array.SetValue(reader.Read(items[i]), i);
            }

            return new Variant(array, new TypeInfo(type));
        }

        private static object ReadLocalizedText(XElement element)
        {
            return element == null
                ? null
                : new LocalizedText((string)element.Element(_typesNs + "Locale"), (string)element.Element(_typesNs + "Text"));
        }

        /// <summary>
        /// An EnumValueType body becomes an <see cref="EnumValueType"/>; any other body is kept as its XML element.
        /// </summary>
        private static object ReadExtensionObject(XElement element)
        {
            XElement body = element.Element(_typesNs + "Body")?.Elements().FirstOrDefault();
            if (body == null || body.Name != _typesNs + "EnumValueType")
            {
                return new ExtensionObject(body);
            }

            return new ExtensionObject(new EnumValueType
            {
                Value = XmlConvert.ToInt64(body.Element(_typesNs + "Value").Value.Trim()),
                DisplayName = (LocalizedText)ReadLocalizedText(body.Element(_typesNs + "DisplayName")),
                Description = (LocalizedText)ReadLocalizedText(body.Element(_typesNs + "Description"))
            });
        }
    }
}
