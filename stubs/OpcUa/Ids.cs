// Stand-in for the OPC UA client stack (Opc.Ua): replaces the well-known namespace-0 node ids (ObjectIds,
// ReferenceTypeIds, DataTypeIds) with their published numeric values.
namespace Opc.Ua
{
    /// <summary>
    /// Only these object ids exist in this stub, while the library's ObjectIds class has a field
    /// for every standard object; these use the same numeric namespace-0 ids.
    /// </summary>
    public static class ObjectIds
    {
        public static readonly NodeId ModellingRule_Mandatory = new NodeId(78);
        public static readonly NodeId ModellingRule_Optional = new NodeId(80);
        public static readonly NodeId ObjectsFolder = new NodeId(85);
        public static readonly NodeId Server = new NodeId(2253);
        public static readonly NodeId Server_ServerDiagnostics = new NodeId(2274);
        public static readonly NodeId Server_ServerDiagnostics_SessionsDiagnosticsSummary = new NodeId(3707);
        public static readonly NodeId ModellingRule_OptionalPlaceholder = new NodeId(11508);
        public static readonly NodeId ModellingRule_MandatoryPlaceholder = new NodeId(11510);
    }

    /// <summary>
    /// As with ObjectIds, only a subset of the library's reference type ids is defined here.
    /// </summary>
    public static class ReferenceTypeIds
    {
        public static readonly NodeId References = new NodeId(31);
        public static readonly NodeId NonHierarchicalReferences = new NodeId(32);
        public static readonly NodeId HierarchicalReferences = new NodeId(33);
        public static readonly NodeId HasChild = new NodeId(34);
        public static readonly NodeId Organizes = new NodeId(35);
        public static readonly NodeId HasEventSource = new NodeId(36);
        public static readonly NodeId HasModellingRule = new NodeId(37);
        public static readonly NodeId HasTypeDefinition = new NodeId(40);
        public static readonly NodeId Aggregates = new NodeId(44);
        public static readonly NodeId HasSubtype = new NodeId(45);
        public static readonly NodeId HasProperty = new NodeId(46);
        public static readonly NodeId HasComponent = new NodeId(47);
        public static readonly NodeId HasNotifier = new NodeId(48);
        public static readonly NodeId HasOrderedComponent = new NodeId(49);
    }

    /// <summary>
    /// Only these data type ids exist here, a small part of the library's DataTypeIds.
    /// </summary>
    public static class DataTypeIds
    {
        public static readonly NodeId Boolean = new NodeId(1);
        public static readonly NodeId SByte = new NodeId(2);
        public static readonly NodeId Byte = new NodeId(3);
        public static readonly NodeId Int16 = new NodeId(4);
        public static readonly NodeId UInt16 = new NodeId(5);
        public static readonly NodeId Int32 = new NodeId(6);
        public static readonly NodeId UInt32 = new NodeId(7);
        public static readonly NodeId Int64 = new NodeId(8);
        public static readonly NodeId UInt64 = new NodeId(9);
        public static readonly NodeId Float = new NodeId(10);
        public static readonly NodeId Double = new NodeId(11);
        public static readonly NodeId String = new NodeId(12);
        public static readonly NodeId DateTime = new NodeId(13);
        public static readonly NodeId Guid = new NodeId(14);
        public static readonly NodeId ByteString = new NodeId(15);
        public static readonly NodeId LocalizedText = new NodeId(21);
        public static readonly NodeId Structure = new NodeId(22);
        public static readonly NodeId BaseDataType = new NodeId(24);
        public static readonly NodeId Number = new NodeId(26);
        public static readonly NodeId Integer = new NodeId(27);
        public static readonly NodeId UInteger = new NodeId(28);
        public static readonly NodeId Enumeration = new NodeId(29);
        public static readonly NodeId Duration = new NodeId(290);
        public static readonly NodeId UtcTime = new NodeId(294);
        public static readonly NodeId SubscriptionDiagnosticsDataType = new NodeId(874);
        public static readonly NodeId EnumValueType = new NodeId(7594);
    }
}
