/*
 * Describes an enumeration data type. EnumValue pairs a numeric value with a name.
 * OpcUaEnumerationType holds a non-empty array of these values under a type name, and its base
 * type is the built-in Int32 scalar. Both classes compare by content: name plus value, or name
 * plus value array. Their hash codes come from the same fields, so equal instances hash alike.
 */
using System;
using System.Collections.Generic;
using _3S.ElreVia.DataSourcesObject.Provider;
using ELREVIA.OpcUaClientEditor.Utilities;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    public sealed class EnumValue : IEnumerationValue, IEquatable<EnumValue>
    {
        public EnumValue(long value, string name)
        {
            Value = value;
            Name = name;
        }

        public long Value { get; private set; }
        public string Name { get; private set; }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal values give equal hashes;
            // a null Name throws here.
            return HashCodeCombiner.Combine(Name.GetHashCode(), Value.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EnumValue);
        }

        public bool Equals(EnumValue other)
        {
            // string.Equals(string) compares ordinally and is case-sensitive, so names that differ
            // only in case are unequal.
            return other != null && Name.Equals(other.Name) && Value == other.Value;
        }
    }

    public sealed class OpcUaEnumerationType : IOpcUaType, IEnumerationType, IEquatable<OpcUaEnumerationType>
    {
        private readonly IOpcUaType _opcUaType;

        public OpcUaEnumerationType(string name, EnumValue[] enumValues, IOpcUaType opcUaType)
        {
            if (name == null) throw new ArgumentNullException("name");
            Name = name;
            EnumValues = enumValues;
            // Rejects an empty member list, so ValueCount is at least one for every constructed
            // instance.
            if (EnumValues.Length < 1)
                throw new ArgumentException("Enumerationtype must have at least one member.", "enumValues");
            // BaseType always reports the built-in Int32 scalar.
            _opcUaType = OpcUaScalarTypeBuiltIn.Int32;
        }

        #region IEnumerationType Member

        IEnumerable<IEnumerationValue> IEnumerationType.Enumerations
        {
            get { return EnumValues; }
        }

        public int ValueCount
        {
            get { return EnumValues.Length; }
        }

        private EnumValue[] EnumValues { get; set; }

        #endregion

        #region IDataType Member

        public IDataType BaseType
        {
            get { return _opcUaType; }
        }

        public string Name { get; internal set; }

        public int Size
        {
            get { return -1; }
        }

        #endregion

        public override string ToString()
        {
            // For example, an enumeration named Color prints as "TYPE Color".
            return "TYPE " + Name;
        }

        #region IEquatable members

        public override bool Equals(Object obj)
        {
            var test = obj as OpcUaEnumerationType;
            return Equals(test);
        }

        /// <summary>
        /// Any IOpcUaType that is not an OpcUaEnumerationType, including null, compares unequal
        /// because the cast yields null.
        /// </summary>
        public bool Equals(IOpcUaType other)
        {
            return Equals(other as OpcUaEnumerationType);
        }

        public bool Equals(OpcUaEnumerationType other)
        {
            // The base type takes no part in equality; only the names and the value arrays, as
            // judged by Helpers.EqualArray, are compared.
            return other != null && Name.Equals(other.Name) &&
                   Helpers.EqualArray(EnumValues, other.EnumValues);
        }

        public override int GetHashCode()
        {
            var hname = Name.GetHashCode();
            // Combines the name hash with a hash over all members, matching the fields Equals
            // checks.
            var hvalues = HashCodeCombiner.GetHashMany(EnumValues);
            return HashCodeCombiner.Combine(hname, hvalues);
        }

        #endregion
    }
}
