/*
 * Wraps the user token policies of one endpoint as rows and marks which token types the editor can
 * use.
 */
using System.Collections.Generic;
using System.Linq;
using Opc.Ua;

namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface.Endpoints
{
    /// <summary>
    /// One row per user token of one endpoint, in the endpoint's order.
    /// </summary>
    public sealed class UserTokenDescriptionTreeTableModel
    {
        public UserTokenDescriptionTreeTableModel(IEnumerable<UserTokenPolicy> userTokens)
        {
            Nodes = userTokens.Select(userToken => new Node(userToken)).ToList().AsReadOnly();
        }

        public IReadOnlyList<Node> Nodes { get; }

        public sealed class Node : ITreeTableNodeSupportedFeature
        {
            internal Node(UserTokenPolicy userToken)
            {
                UserToken = userToken;
            }

            public UserTokenPolicy UserToken { get; }

            /// <summary>
            /// Anonymous and UserName are the two usable types. Any other token type gives a greyed
            /// row that EndpointsModel will not apply.
            /// </summary>
            public bool IsSupported =>
                UserToken.TokenType == UserTokenType.Anonymous || UserToken.TokenType == UserTokenType.UserName;
        }
    }
}
