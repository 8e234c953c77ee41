/*
 * Models an OPC UA structure as a name plus an ordered array of member variables. Equality and
 * hashing combine the name with the members, which themselves compare by name and type. Because
 * member types may again be structures or arrays, comparison reaches through nested types.
 */
using System;
using System.Collections.Generic;
using _3S.ElreVia.DataSourcesObject.Provider;
using ELREVIA.OpcUaClientEditor.Utilities;

namespace ELREVIA.OpcUaClientEditor.Datasources {
    public sealed class OpcUaStructuredType : IOpcUaType, IStructuredType, IEquatable<OpcUaStructuredType> {
        public OpcUaStructuredType(string name, OpcUaVariable[] members) {
            if (name is null) {
                throw new ArgumentNullException(nameof(name));
            }

            this.Name = name;
            this.Members = members;
            // A structure needs at least one member.
            if (this.Members.Length < 1) {
                throw new ArgumentException("StructuredType must have at least one member.", nameof(members));
            }
        }

        IEnumerable<IVariable> IStructuredType.Members => this.Members;
        public OpcUaVariable[] Members { get; }
        /// <summary>
        /// Counts direct members only, unlike OpcUaArrayType.MemberCount, which multiplies the
        /// dimension sizes.
        /// </summary>
        public int MemberCount => this.Members.Length;
        /// <summary>
        /// Equals and GetHashCode read Name, so renaming through this internal setter changes the
        /// hash of an instance that may already sit in a hashed collection.
        /// </summary>
        public string Name { get; internal set; }
        public int Size => -1;

        public override string ToString() => "STRUCT " + this.Name;

        public override bool Equals(object obj) => this.Equals(obj as OpcUaStructuredType);
        public bool Equals(IOpcUaType other) => this.Equals(other as OpcUaStructuredType);
        /// <summary>
        /// The name comparison is ordinal and case-sensitive.
        /// </summary>
        public bool Equals(OpcUaStructuredType other) => other != null
                                                      && this.Name.Equals(other.Name)
                                                      && Helpers.EqualArray(this.Members, other.Members);
        public override int GetHashCode() =>
            HashCodeCombiner.Combine(this.Name.GetHashCode(), HashCodeCombiner.GetHashMany(this.Members));
    }
}
