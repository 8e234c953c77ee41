/*
 * Represents login by user name, with token id 1; only the user name is stored in this object.
 * Equality and hashing use the user name alone, so two instances with the same name are
 * interchangeable. An anonymous authentication never equals one of these.
 */
using System;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.Objects;
using ELREVIA.OpcUaClientEditor.Utilities;

namespace ELREVIA.OpcUaClientEditor.Datasources {
    [TypeGuid("{C7A712FF-A11C-4C4D-8003-373D22B29E42}")]
    [StorageVersion("4.0.0.0")]
    public sealed class UserAuthentificationNameAndRuntimePassword : _3S.ElreVia.Core.Objects.GenericObject2, IUserAuthentification, IEquatable<IUserAuthentification>, IEquatable<UserAuthentificationNameAndRuntimePassword> {
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization(nameof(UserName))]
        [StorageVersion("4.2.0.0")]
        [StorageDefaultValue("")]
        public string UserName { get; set; } = "";

        public UserAuthentificationNameAndRuntimePassword() { }
        public UserAuthentificationNameAndRuntimePassword(string userName) => this.UserName = userName;

        public int CmpOpcUaUserTokenId => 1;

        public override bool Equals(object obj) => this.Equals(obj as UserAuthentificationNameAndRuntimePassword);
        public bool Equals(IUserAuthentification other) => this.Equals(other as UserAuthentificationNameAndRuntimePassword);
        /// <summary>
        /// The == comparison is ordinal and case-sensitive, so "Admin" and "admin" count as
        /// different users.
        /// </summary>
        public bool Equals(UserAuthentificationNameAndRuntimePassword other) => !(other is null)
            && this.UserName == other.UserName;
        /// <summary>
        /// Requires a non-null UserName, because its hash is taken directly.
        /// </summary>
        public override int GetHashCode() => HashCodeCombiner.Combine(UserName.GetHashCode());
    }
}
