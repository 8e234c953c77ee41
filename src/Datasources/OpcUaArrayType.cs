/*
 * Models an OPC UA array as a base type plus one or more dimensions, with an IEC-style declaration
 * name, an element count and structural equality. Equality and hashing combine the base type's own
 * equality and hash with the dimensions, whose equality looks only at size. Two separately built
 * arrays with the same element type and the same sizes can therefore serve as the same dictionary
 * key.
 */
using System;
using System.Linq;
using _3S.ElreVia.DataSourcesObject.Provider;
using ELREVIA.OpcUaClientEditor.Utilities;

namespace ELREVIA.OpcUaClientEditor.Datasources {
    public sealed class OpcUaArrayType : IOpcUaType, IArrayType, IEquatable<OpcUaArrayType> {
        public OpcUaArrayType(IOpcUaType @base, OpcUaArrayDimension[] dimensions) {
            if (@base is null) {
                throw new ArgumentNullException(nameof(@base));
            }

            if (dimensions is null) {
                throw new ArgumentNullException(nameof(dimensions));
            }

            this.Base = @base;
            this.Dimensions = dimensions;
            // An array with no dimensions is rejected, but a single dimension may still have size
            // 0.
            if (this.Dimensions.Length == 0) {
                throw new ArgumentException("Array without dimensions", nameof(dimensions));
            }
        }

        public IOpcUaType Base { get; private set; }
        IDataType IArrayType.Base => this.Base;

        public OpcUaArrayDimension[] Dimensions { get; }
        IArrayDimension[] IArrayType.Dimensions => this.Dimensions;

        public int MemberCount {
            get {
                // Product of all dimension sizes: sizes 3 and 4 give 12, and any size-0 dimension
                // gives 0.
                int count = 1;
                foreach (OpcUaArrayDimension dimension in this.Dimensions) {
                    count *= dimension.Size;
                }

                return count;
            }
        }

        /// <summary>
        /// For a T_DINT base with sizes 3 and 4 this yields "ARRAY[0..2,0..3] OF T_DINT".
        /// </summary>
        public string Name =>
            "ARRAY[" + string.Join(",", Dimensions.Select(d => d.ToIecRangeString())) + "] OF " + this.Base.Name;

        /// <summary>
        /// Reports -1, as the scalar and structured types of this namespace do.
        /// </summary>
        public int Size => -1;

        public override bool Equals(object obj) => Equals(obj as OpcUaArrayType);
        public bool Equals(IOpcUaType other) => Equals(other as OpcUaArrayType);
        /// <summary>
        /// Dimensions are compared with Helpers.EqualArray, and the base type through its own
        /// Equals, so nested arrays and structures compare recursively.
        /// </summary>
        public bool Equals(OpcUaArrayType other) => other != null
                                                    && other.Base.Equals(this.Base)
                                                    && Helpers.EqualArray(other.Dimensions, this.Dimensions);

        public override int GetHashCode() =>
            HashCodeCombiner.Combine(this.Base.GetHashCode(), HashCodeCombiner.GetHashMany(this.Dimensions));
        public override string ToString() => this.Name;
    }
}
