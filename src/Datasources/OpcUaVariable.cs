/*
 * Describes one named, typed variable together with its maximal access. Structured types hold
 * these as members, and because equality uses name and type, whole type trees can be compared
 * structurally.
 */
using System;
using _3S.ElreVia.DataSourcesObject.Provider;
using ELREVIA.OpcUaClientEditor.Utilities;

namespace ELREVIA.OpcUaClientEditor.Datasources {
    public sealed class OpcUaVariable : IVariable, IEquatable<OpcUaVariable> {
        public OpcUaVariable(string name, IOpcUaType type, BrowseAccess access) {
            if (name is null) {
                throw new ArgumentNullException(nameof(name));
            }

            if (type is null) {
                throw new ArgumentNullException(nameof(type));
            }

            this.Name = name;
            this.Type = type;
            // The access is stored as given and is not part of equality or the hash, so two
            // variables that differ only in access are equal.
            this.MaximalAccess = access;
        }

        public string Name { get; }
        public IOpcUaType Type { get; }
        IDataType IVariable.Type => this.Type;
        public BrowseAccess MaximalAccess { get; }
        public bool ImplicitlyAdded => false;

        public override bool Equals(object obj) => this.Equals(obj as OpcUaVariable);
        public bool Equals(OpcUaVariable other) =>
            other != null && this.Name.Equals(other.Name) && this.Type.Equals(other.Type);

        public override int GetHashCode() =>
            HashCodeCombiner.Combine(this.Name.GetHashCode(), this.Type.GetHashCode());

        /// <summary>
        /// A REAL variable named Speed prints as "Speed : T_REAL", because the type's ToString is
        /// used.
        /// </summary>
        public override string ToString() => $"{this.Name} : {this.Type}";
    }
}
