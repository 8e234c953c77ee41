// Stand-in server for the OPC UA client stack: replaces the standard namespace-0 nodes of a real server, built
// here with their published ids: the built-in data types, and only the folders, reference types, other data types,
// types and modelling rules the client and the sample file use.
namespace Opc.Ua.Server
{
    internal static class Namespace0
    {
        private static readonly (uint Id, string Name, uint SupertypeId)[] _referenceTypes =
        {
            (31, "References", 0),
            (33, "HierarchicalReferences", 31),
            (34, "HasChild", 33),
            (44, "Aggregates", 34),
            (46, "HasProperty", 44),
            (47, "HasComponent", 44),
            (49, "HasOrderedComponent", 47),
            (45, "HasSubtype", 34),
            (35, "Organizes", 33),
            (36, "HasEventSource", 33),
            (48, "HasNotifier", 36),
            (32, "NonHierarchicalReferences", 31),
            (40, "HasTypeDefinition", 32),
            (37, "HasModellingRule", 32)
        };

        /// <summary>
        /// These data type nodes carry only an id, a name and a supertype. In the library, a data
        /// type node also has an IsAbstract attribute, which is set for BaseDataType, Number,
        /// Integer, UInteger, Enumeration and Structure, but this stub's DataTypeNode has no such
        /// attribute.
        /// </summary>
        private static readonly (uint Id, string Name, uint SupertypeId)[] _dataTypes =
        {
            (24, "BaseDataType", 0),
            (1, "Boolean", 24),
            (26, "Number", 24),
            (27, "Integer", 26),
            (2, "SByte", 27),
            (4, "Int16", 27),
            (6, "Int32", 27),
            (8, "Int64", 27),
            (28, "UInteger", 26),
            (3, "Byte", 28),
            (5, "UInt16", 28),
            (7, "UInt32", 28),
            (9, "UInt64", 28),
            (10, "Float", 26),
            (11, "Double", 26),
            (290, "Duration", 11),
            (12, "String", 24),
            (13, "DateTime", 24),
            (294, "UtcTime", 13),
            (14, "Guid", 24),
            (15, "ByteString", 24),
            (16, "XmlElement", 24),
            (17, "NodeId", 24),
            (18, "ExpandedNodeId", 24),
            (19, "StatusCode", 24),
            (20, "QualifiedName", 24),
            (21, "LocalizedText", 24),
            (23, "DataValue", 24),
            (25, "DiagnosticInfo", 24),
            (29, "Enumeration", 24),
            (22, "Structure", 24),
            (874, "SubscriptionDiagnosticsDataType", 22),
            (7594, "EnumValueType", 22)
        };

        private static readonly (uint Id, string Name, uint SupertypeId)[] _objectTypes =
        {
            (58, "BaseObjectType", 0),
            (61, "FolderType", 58),
            (77, "ModellingRuleType", 58)
        };

        private static readonly (uint Id, string Name, uint SupertypeId)[] _variableTypes =
        {
            (62, "BaseVariableType", 0),
            (63, "BaseDataVariableType", 62),
            (68, "PropertyType", 62)
        };

        internal static void AddTo(AddressSpace space)
        {
            foreach (var type in _referenceTypes)
            {
                AddType(space, new ReferenceTypeNode(), type);
            }

            foreach (var type in _dataTypes)
            {
                AddType(space, new DataTypeNode(), type);
            }

            foreach (var type in _objectTypes)
            {
                AddType(space, new ObjectTypeNode(), type);
            }

            foreach (var type in _variableTypes)
            {
                AddType(space, new VariableTypeNode(), type);
            }

            AddObject(space, 85, "Objects", 61);
            // A type definition id of 0 adds no HasTypeDefinition reference, so Server,
            // ServerDiagnostics and SessionsDiagnosticsSummary have no type here, whereas every
            // object on a real server has one.
            AddObject(space, 2253, "Server", 0);
            AddObject(space, 2274, "ServerDiagnostics", 0);
            AddObject(space, 3707, "SessionsDiagnosticsSummary", 0);
            space.AddReference(ObjectIds.ObjectsFolder, ReferenceTypeIds.Organizes, ObjectIds.Server);
            space.AddReference(ObjectIds.Server, ReferenceTypeIds.HasComponent, ObjectIds.Server_ServerDiagnostics);
            space.AddReference(ObjectIds.Server_ServerDiagnostics, ReferenceTypeIds.HasComponent,
                ObjectIds.Server_ServerDiagnostics_SessionsDiagnosticsSummary);

            AddObject(space, 78, "Mandatory", 77);
            AddObject(space, 80, "Optional", 77);
            AddObject(space, 11508, "OptionalPlaceholder", 77);
            AddObject(space, 11510, "MandatoryPlaceholder", 77);
        }

        private static void AddType(AddressSpace space, Node node, (uint Id, string Name, uint SupertypeId) type)
        {
            Add(space, node, type.Id, type.Name);
            if (type.SupertypeId != 0)
            {
                space.AddReference(new NodeId(type.SupertypeId), ReferenceTypeIds.HasSubtype, node.NodeId);
            }
        }

        private static void AddObject(AddressSpace space, uint id, string name, uint typeDefinitionId)
        {
            Node node = Add(space, new ObjectNode(), id, name);
            if (typeDefinitionId != 0)
            {
                space.AddReference(node.NodeId, ReferenceTypeIds.HasTypeDefinition, new NodeId(typeDefinitionId));
            }
        }

        private static Node Add(AddressSpace space, Node node, uint id, string name)
        {
            node.NodeId = new NodeId(id);
            node.BrowseName = new QualifiedName(name);
            node.DisplayName = new LocalizedText(name);
            space.Add(node);
            return node;
        }
    }
}
