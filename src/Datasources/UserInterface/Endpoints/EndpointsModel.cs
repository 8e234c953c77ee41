/*
 * Tracks the endpoint and user token chosen in the dialog and rebuilds the token table whenever
 * the endpoint changes. After each selection it reports whether Apply may be enabled. Apply turns
 * the chosen pair into a security mode, a security policy and the kind of user authentication.
 */
using System.Linq;
using Opc.Ua;

namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface.Endpoints
{
    /// <summary>
    /// Keeps the selected endpoint and user token, and enables Apply only while both are
    /// supported.
    /// </summary>
    internal sealed class EndpointsModel : IEndpointsViewListener
    {
        private readonly IEndpointsModelListener _listener;
        private EndpointDescriptionTreeTableModel.Node _endpoint;
        private UserTokenDescriptionTreeTableModel.Node _userToken;

        public EndpointsModel(IEndpointsModelListener listener)
        {
            _listener = listener;
        }

        /// <summary>
        /// One instance lasts for the model's lifetime, and Apply overwrites its properties.
        /// </summary>
        public EndpointConfiguration EndpointConfiguration { get; } = new EndpointConfiguration();

        public void Initialize(EndpointDescriptionCollection endpoints)
        {
            _listener.SetTableModel(new EndpointDescriptionTreeTableModel(endpoints));
            EndpointSelected(null);
        }

        /// <summary>
        /// A new endpoint shows its own user tokens, none of them selected.
        /// </summary>
        public void EndpointSelected(EndpointDescriptionTreeTableModel.Node node)
        {
            _endpoint = node;
            // A token belongs to the previous endpoint, so that selection is dropped.
            _userToken = null;
            // A null node, as from Initialize or a cleared list, gives an empty token table.
            _listener.SetTableModel(new UserTokenDescriptionTreeTableModel(
                node?.Endpoint.UserIdentityTokens ?? Enumerable.Empty<UserTokenPolicy>()));
            _listener.SetEnabled(EEditorPosition.Apply, CanApply);
        }

        public void UserTokenSelected(UserTokenDescriptionTreeTableModel.Node node)
        {
            _userToken = node;
            _listener.SetEnabled(EEditorPosition.Apply, CanApply);
        }

        public bool Apply()
        {
            if (!CanApply)
            {
                return false;
            }

            // CanApply has already required a mode that FromOpcUa maps and a supported policy URI.
            EndpointConfiguration.MessageSecurityMode = MessageSecurityMode.FromOpcUa(_endpoint.Endpoint.SecurityMode);
            EndpointConfiguration.SecurityPolicy =
                SecurityPolicy.All.First(policy => policy.Uri == _endpoint.Endpoint.SecurityPolicyUri);
            // Given CanApply, any non-anonymous token reaching this point is UserName. The
            // authentication is created without a user name, and the presenter adds the name the
            // user entered.
            EndpointConfiguration.UserAuthentification = _userToken.UserToken.TokenType == UserTokenType.Anonymous
                ? (IUserAuthentification)UserAuthentificationAnonymous.Instance
                : new UserAuthentificationNameAndRuntimePassword();
            return true;
        }

        private bool CanApply => _endpoint != null && _endpoint.IsSupported && _userToken != null && _userToken.IsSupported;
    }
}
