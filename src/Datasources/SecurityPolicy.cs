/*
 * Identifies an OPC UA security policy by its URI and persists it as a storage object. Four
 * well-known policies are shared instances listed in All. Equality uses only the URI, so a policy
 * restored from storage matches the shared instance with the same URI. The class also decides
 * which policies fit a message security mode and whether a URI is one of the four listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.Objects;

namespace ELREVIA.OpcUaClientEditor.Datasources {
    [TypeGuid("{29C1BF65-0E72-443C-AF48-D8C26C7CB4F4}")]
    [StorageVersion("4.0.0.0")]
    public sealed class SecurityPolicy : _3S.ElreVia.Core.Objects.GenericObject2, IEquatable<SecurityPolicy> {
        //we need a public parameterless constructor so storage can instantiate.
        public SecurityPolicy() { }
        public SecurityPolicy(string uri) => this.Uri = uri;

        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization(nameof(Uri))]
        [StorageVersion("4.0.0.0")]
        public string Uri { get; set; }

        public override bool Equals(object obj) => this.Equals(obj as SecurityPolicy);
        public bool Equals(SecurityPolicy other) => !(other is null) && other.Uri == this.Uri;
        /// <summary>
        /// Requires a non-null Uri, which the parameterless constructor does not set.
        /// </summary>
        public override int GetHashCode() => this.Uri.GetHashCode();

        public static SecurityPolicy None { get; } = new SecurityPolicy("http://opcfoundation.org/UA/SecurityPolicy#None");
        public static SecurityPolicy Basic256Sha256 { get; } = new SecurityPolicy("http://opcfoundation.org/UA/SecurityPolicy#Basic256Sha256");
        public static SecurityPolicy Aes256Sha256RsaPss { get; } = new SecurityPolicy("http://opcfoundation.org/UA/SecurityPolicy#Aes256_Sha256_RsaPss");
        public static SecurityPolicy Aes128Sha256RsaOaep { get; } = new SecurityPolicy("http://opcfoundation.org/UA/SecurityPolicy#Aes128_Sha256_RsaOaep");

        /// <summary>
        /// The listed order differs from the declaration order: the Aes128 policy comes before the
        /// Aes256 one.
        /// </summary>
        public static IEnumerable<SecurityPolicy> All { get; } =
            new List<SecurityPolicy> { None, Basic256Sha256, Aes128Sha256RsaOaep, Aes256Sha256RsaPss }.AsReadOnly();

        /// <summary>
        /// Mode None requires policy None, and any other mode requires a policy other than None;
        /// for example, Basic256Sha256 with mode None gives false.
        /// </summary>
        public bool CanBeUsedForSecurityMode(MessageSecurityMode mode) =>
            MessageSecurityMode.None.Equals(mode) ? this.Equals(None) : !this.Equals(None);

        /// <summary>
        /// Returns true only on an exact, case-sensitive match against one of the four URIs in All.
        /// </summary>
        internal static bool IsSupportedSecurityPolicy(string stPolicyUri) =>
            SecurityPolicy.All.Select(secPol => secPol.Uri).Any(uri => uri == stPolicyUri);

        /// <summary>
        /// Returns the text after the last '#', for example "Basic256Sha256". A URI without '#' is
        /// returned whole, because LastIndexOf gives -1 and the substring starts at 0.
        /// </summary>
        public override string ToString() => Uri.Substring(Uri.LastIndexOf('#') + 1);
    };
}
