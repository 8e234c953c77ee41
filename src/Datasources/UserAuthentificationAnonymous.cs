/*
 * Represents anonymous login for the OPC UA connection, with token id 0 and no user name. All
 * instances are equal and share one constant hash, so the shared Instance and any other instance
 * are interchangeable.
 */
using System;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Components;

namespace ELREVIA.OpcUaClientEditor.Datasources {
    [TypeGuid("{70DC5ED0-76DD-4D47-8164-6522468EEA70}")]
    [StorageVersion("4.0.0.0")]
    public sealed class UserAuthentificationAnonymous : _3S.ElreVia.Core.Objects.GenericObject2, IUserAuthentification, IEquatable<IUserAuthentification>, IEquatable<UserAuthentificationAnonymous> {

        public static UserAuthentificationAnonymous Instance { get;  } =  new UserAuthentificationAnonymous();

        public int CmpOpcUaUserTokenId => 0;
        public string UserName => null;

        public override bool Equals(object obj) => this.Equals(obj as UserAuthentificationAnonymous);
        /// <summary>
        /// Any other kind of authentication, such as name and password, casts to null and compares
        /// unequal.
        /// </summary>
        public bool Equals(IUserAuthentification other) => this.Equals(other as UserAuthentificationAnonymous);
        public bool Equals(UserAuthentificationAnonymous other) => !(other is null);
        public override int GetHashCode() => 0x12345678;

        public UserAuthentificationAnonymous() { }
    }
}
