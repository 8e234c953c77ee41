// Stand-in for the OPC UA client stack (Opc.Ua): replaces the endpoint and user identity types
// (EndpointDescription, UserTokenPolicy, ConfiguredEndpoint, UserIdentity, ...).
using System.Collections.Generic;

namespace Opc.Ua
{
    public enum MessageSecurityMode
    {
        Invalid = 0,
        None = 1,
        Sign = 2,
        SignAndEncrypt = 3
    }

    public enum UserTokenType
    {
        Anonymous = 0,
        UserName = 1,
        Certificate = 2,
        IssuedToken = 3
    }

    public class UserTokenPolicy
    {
        public string PolicyId { get; set; }

        public UserTokenType TokenType { get; set; }
    }

    public class UserTokenPolicyCollection : List<UserTokenPolicy>
    {
    }

    public class StringCollection : List<string>
    {
    }

    public class ApplicationDescription
    {
        public string ApplicationUri { get; set; }

        public LocalizedText ApplicationName { get; set; }
    }

    public class EndpointDescription
    {
        public string EndpointUrl { get; set; }

        public ApplicationDescription Server { get; set; }

        public MessageSecurityMode SecurityMode { get; set; }

        public string SecurityPolicyUri { get; set; }

        public UserTokenPolicyCollection UserIdentityTokens { get; set; } = new UserTokenPolicyCollection();

        /// <summary>
        /// A copy with its own token list, so changes to it leave this description alone.
        /// </summary>
        internal EndpointDescription Copy()
        {
            var copy = (EndpointDescription)MemberwiseClone();
            copy.UserIdentityTokens = new UserTokenPolicyCollection();
            copy.UserIdentityTokens.AddRange(UserIdentityTokens);
            return copy;
        }
    }

    public class EndpointDescriptionCollection : List<EndpointDescription>
    {
    }

    public class EndpointConfiguration
    {
        public static EndpointConfiguration Create(ApplicationConfiguration applicationConfiguration)
        {
            return new EndpointConfiguration();
        }
    }

    public class ConfiguredEndpoint
    {
        public ConfiguredEndpoint(ApplicationDescription server, EndpointConfiguration configuration)
        {
            Description = new EndpointDescription { Server = server };
        }

        public EndpointDescription Description { get; private set; }

        public int SelectedUserTokenPolicyIndex { get; set; }

        /// <summary>
        /// The description's token policy at <see cref="SelectedUserTokenPolicyIndex"/>, null if out of range.
        /// </summary>
        public UserTokenPolicy SelectedUserTokenPolicy =>
            SelectedUserTokenPolicyIndex >= 0 && SelectedUserTokenPolicyIndex < Description.UserIdentityTokens.Count
                ? Description.UserIdentityTokens[SelectedUserTokenPolicyIndex]
                : null;

        /// <summary>
        /// Takes a copy of the description, so later changes to Description do not reach the server's endpoint list.
        /// </summary>
        public void Update(EndpointDescription description)
        {
            Description = description.Copy();
        }
    }

    public interface IUserIdentity
    {
        UserTokenType TokenType { get; }
    }

    public class UserIdentity : IUserIdentity
    {
        /// <summary>
        /// An anonymous identity.
        /// </summary>
        public UserIdentity()
        {
            TokenType = UserTokenType.Anonymous;
        }

        public UserIdentity(string userName, string password)
        {
            TokenType = UserTokenType.UserName;
            UserName = userName;
            Password = password;
        }

        public UserTokenType TokenType { get; }

        internal string UserName { get; }

        internal string Password { get; }
    }
}
