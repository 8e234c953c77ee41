/*
 * Maps OPC UA data type node ids to built-in scalar types; several ids share a target, so String
 * and LocalizedText both map to String, Double and Duration to LReal, and DateTime and UtcTime to
 * DateTime.
 */
using Opc.Ua;
using System.Collections.Generic;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    public static class MappingHelper
    {
        private static readonly Dictionary<NodeId, OpcUaScalarTypeBuiltIn> ScalarTypMap = new Dictionary<NodeId, OpcUaScalarTypeBuiltIn>()
        {
            { DataTypeIds.Int16, OpcUaScalarTypeBuiltIn.Int16 },
            { DataTypeIds.Byte, OpcUaScalarTypeBuiltIn.Byte },
            { DataTypeIds.SByte, OpcUaScalarTypeBuiltIn.SInt },
            { DataTypeIds.UInt16, OpcUaScalarTypeBuiltIn.UInt16 },
            { DataTypeIds.Int32, OpcUaScalarTypeBuiltIn.Int32 },
            { DataTypeIds.UInt32, OpcUaScalarTypeBuiltIn.UInt32 },
            { DataTypeIds.Int64, OpcUaScalarTypeBuiltIn.Int64 },
            { DataTypeIds.UInt64, OpcUaScalarTypeBuiltIn.UInt64 },
            { DataTypeIds.Boolean, OpcUaScalarTypeBuiltIn.Boolean },
            { DataTypeIds.String, OpcUaScalarTypeBuiltIn.String },
            { DataTypeIds.LocalizedText, OpcUaScalarTypeBuiltIn.String },
            { DataTypeIds.Float, OpcUaScalarTypeBuiltIn.Real },
            { DataTypeIds.Double, OpcUaScalarTypeBuiltIn.LReal },
            { DataTypeIds.Duration, OpcUaScalarTypeBuiltIn.LReal },
            { DataTypeIds.DateTime, OpcUaScalarTypeBuiltIn.DateTime },
            { DataTypeIds.UtcTime, OpcUaScalarTypeBuiltIn.DateTime }
        };

        /// <summary>
        /// Returns the mapping of the first id in the sequence that has one, so the caller's order
        /// decides; e.g. [an unmapped id, Float, Double] gives Real. Returns null when nothing
        /// matches, including for an empty sequence.
        /// </summary>
        public static OpcUaScalarTypeBuiltIn TryMapBuiltInType(IEnumerable<NodeId> type)
        {
            foreach (var mappedType in type)
            {
                if(ScalarTypMap.TryGetValue(mappedType, out var res))
                {
                    return res;
                }
            }

            return null;
        }
    }
}
