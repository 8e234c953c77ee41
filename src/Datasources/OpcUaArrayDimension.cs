/*
 * Describes one zero-based array dimension by its element count. It exposes inclusive IEC-style
 * bounds and equality on size alone, so array types built from these dimensions can compare by
 * shape.
 */
using System;
using _3S.ElreVia.DataSourcesObject.Provider;

namespace ELREVIA.OpcUaClientEditor.Datasources {
    public sealed class OpcUaArrayDimension : IArrayDimension, IEquatable<OpcUaArrayDimension> {
        public OpcUaArrayDimension(uint size) {
            if (size < 0) {
                throw new ArgumentException($"{nameof(size)} must be greater or equal than zero", nameof(size));
            }

            // checked makes a size above int.MaxValue throw OverflowException instead of wrapping
            // to a negative Size.
            this.Size = checked((int) size);
        }

        public int Size { get; }
        public int LowerBound => 0;
        public int UpperBound => this.Size - 1;

        public override bool Equals(object obj) => this.Equals(obj as OpcUaArrayDimension);
        public bool Equals(OpcUaArrayDimension other) => other != null && other.Size == this.Size;
        public override int GetHashCode() => this.Size.GetHashCode();

        /// <summary>
        /// Bounds are inclusive: Size 3 gives "0..2", and Size 0 gives "0..-1".
        /// </summary>
        public string ToIecRangeString() => $"{this.LowerBound}..{this.UpperBound}";
        public override string ToString() => this.ToIecRangeString();
    }
}
