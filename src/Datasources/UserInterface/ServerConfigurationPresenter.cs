/*
 * Holds the ProviderSettings passed to Load and keeps it in step with the view. Load fills the
 * fields from it, and the change methods write each edited value back into the same object, most
 * of them then rerunning Check. The security mode drives which policies are offered and whether
 * the policy and certificate fields are enabled, through ShowSecurity. ShowSecurity may also
 * replace a policy the mode does not allow. GetEndpoints and CertificateCreated set several
 * settings at once, from a chosen endpoint or a new certificate.
 */
using System;
using System.Linq;
using ELREVIA.OpcUaClientEditor.Datasources.UserInterface.Endpoints;
using ELREVIA.OpcUaClientEditor.Domain;
using ELREVIA.OpcUaInformationModelRepository;

namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface
{
    /// <summary>
    /// Loads a ProviderSettings into the view and writes every change made in the view back into
    /// that same object, then checks the settings and shows each problem at its field.
    /// </summary>
    internal sealed class ServerConfigurationPresenter
    {
        private readonly IServerConfigurationView _view;
        /// <summary>
        /// Null until Load runs; the change methods need Load to have run first.
        /// </summary>
        private ProviderSettings _settings;
        /// <summary>
        /// The user name typed last, kept while anonymous access is chosen.
        /// </summary>
        private string _userName;
        /// <summary>
        /// Certificate_None first, then the display names of the available certificates.
        /// </summary>
        private string[] _certificates;

        public ServerConfigurationPresenter(IServerConfigurationView view)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));
        }

        public ProviderSettings Settings => _settings;

        /// <summary>
        /// _userName and _certificates are set before the view calls, since SetAuthentification and
        /// ShowSecurity read them.
        /// </summary>
        public void Load(ProviderSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _userName = settings.UserAuthentification.UserName ?? "";
            _certificates = ReadCertificates();

            _view.SetEndpointUri(settings.ServerURI);
            _view.SetAuthentification(settings.UserAuthentification is UserAuthentificationAnonymous, _userName);
            // Every mode is offered, and the box's default is the stored mode.
            _view.EnableMessageSecurityMode(MessageSecurityMode.All.ToArray(), settings.MessageSecurityMode);
            _view.SetMessageSecurityMode(settings.MessageSecurityMode);
            // ShowSecurity may overwrite SecurityPolicy in the settings when the stored mode does
            // not allow it, so loading can change the object.
            ShowSecurity();
            _view.SetDynamicConfigSource(settings.UseDynamicConfiguration, settings.DynamicConfigVariable ?? "");
            _view.EnableCommunicationSettings(!settings.UseDynamicConfiguration);

            var models = APEnvironment.OpcUaInformationModelRepository.InstalledModels.ToArray();
            // Uses the stored offline model if it is installed, otherwise the first installed
            // model, or null when none is installed.
            var model = models.FirstOrDefault(x => Equals(x, settings.OfflineModelIdentification)) ?? models.FirstOrDefault();
            _view.RefreshInformationModelList(models, model);
            _view.SetLayoutSource(settings.UseOnlineAddressSpace, model);

            Check();
        }

        public void EndpointUriChanged(string uri)
        {
            _settings.ServerURI = uri;
            Check();
        }

        public void AuthentificationChanged(bool useAnonymousAccess, string userName)
        {
            // The name is kept even for anonymous access, so switching back restores the typed
            // name.
            _userName = userName;
            // Each call creates a new authentication object carrying the name typed at that
            // moment.
            _settings.UserAuthentification = useAnonymousAccess
                ? (IUserAuthentification) UserAuthentificationAnonymous.Instance
                : new UserAuthentificationNameAndRuntimePassword(userName);
            Check();
        }

        public void MessageSecurityModeChanged(MessageSecurityMode mode)
        {
            _settings.MessageSecurityMode = mode;
            // A new mode can change the allowed policies and whether a certificate is needed, so
            // both fields are redone before Check.
            ShowSecurity();
            Check();
        }

        public void SecurityPolicyChanged(SecurityPolicy policy)
        {
            // No Check follows, as none of the checks depends on the policy.
            _settings.SecurityPolicy = policy;
        }

        public void ClientCertificateChanged(string displayName)
        {
            _settings.ClientCertificateThumbprint = X509CertificateHelper.GetThumbprint(displayName);
            _settings.ApplicationUri = X509CertificateHelper.GetApplicationUri(displayName);
            Check();
        }

        /// <summary>
        /// Turning dynamic configuration on disables the server, authentication and security groups
        /// in the view.
        /// </summary>
        public void DynamicConfigSourceChanged(bool useDynamicConfiguration, string dynamicConfigVariable)
        {
            _settings.UseDynamicConfiguration = useDynamicConfiguration;
            _settings.DynamicConfigVariable = dynamicConfigVariable;
            _view.EnableCommunicationSettings(!useDynamicConfiguration);
            Check();
        }

        /// <summary>
        /// The information model is taken only when it is chosen as the layout source.
        /// </summary>
        public void LayoutSourceChanged(bool useOnlineAddressSpace, IOpcUaInformationModelIdentification informationModel)
        {
            _settings.UseOnlineAddressSpace = useOnlineAddressSpace;
            if (!useOnlineAddressSpace)
            {
                _settings.OfflineModelIdentification = informationModel;
            }
        }

        /// <summary>
        /// Asks the server at the endpoint URI for its endpoints and lets chooseEndpoint pick one;
        /// null means nothing was chosen. A failure is shown at the endpoint URI.
        /// </summary>
        public void GetEndpoints(Func<Opc.Ua.EndpointDescriptionCollection, EndpointConfiguration> chooseEndpoint)
        {
            EndpointConfiguration configuration;
            try
            {
                // Any exception ends up in the catch and shows at the endpoint URI, whether it
                // comes from an invalid or null ServerURI, the endpoint query or chooseEndpoint
                // itself.
                configuration = chooseEndpoint(Client.GetAvailableEndpoints(new Uri(_settings.ServerURI)));
            }
            catch (Exception e)
            {
                _view.ErrorServerUri(e.Message);
                return;
            }
            // A cancelled choice changes nothing in the settings or the view.
            if (configuration == null)
            {
                return;
            }

            _settings.MessageSecurityMode = configuration.MessageSecurityMode;
            _settings.SecurityPolicy = configuration.SecurityPolicy;
            // The endpoint gives only the kind of authentication; a user name already entered is
            // kept.
            var authentification = configuration.UserAuthentification;
            // For example, with "operator" typed and a UserName endpoint chosen, the settings get
            // a new authentication with "operator". With no typed name, the endpoint's nameless
            // object is used as it is.
            if (authentification is UserAuthentificationNameAndRuntimePassword && !string.IsNullOrEmpty(_userName))
            {
                authentification = new UserAuthentificationNameAndRuntimePassword(_userName);
            }
            _settings.UserAuthentification = authentification;
            // For anonymous access _userName stays as it was, so the name field keeps its text.
            if (!(authentification is UserAuthentificationAnonymous))
            {
                _userName = authentification.UserName;
            }

            // The view is refilled from the settings once they are complete, so the radios, mode
            // and security fields match the chosen endpoint.
            _view.SetAuthentification(_settings.UserAuthentification is UserAuthentificationAnonymous, _userName);
            _view.SetMessageSecurityMode(_settings.MessageSecurityMode);
            // If the endpoint's policy is not one that CanBeUsedForSecurityMode allows for its
            // mode, ShowSecurity replaces it with the mode's default.
            ShowSecurity();
            Check();
        }

        /// <summary>
        /// Reads the certificate list again and chooses the certificate with the given thumbprint.
        /// </summary>
        public void CertificateCreated(string thumbprint)
        {
            // Read again so the new certificate appears among the choices.
            _certificates = ReadCertificates();
            var displayName = X509CertificateHelper.GetDisplayName(thumbprint, _certificates);
            // The display name is turned back into a thumbprint and an application URI the same
            // way a manual choice is.
            _settings.ClientCertificateThumbprint = X509CertificateHelper.GetThumbprint(displayName);
            _settings.ApplicationUri = X509CertificateHelper.GetApplicationUri(displayName);
            ShowSecurity();
            Check();
        }

        /// <summary>
        /// Certificate_None heads the list, followed by the helper's certificates in the order it
        /// returns them. Check compares against that first entry.
        /// </summary>
        private static string[] ReadCertificates() =>
            new[] { Strings.Certificate_None }
                .Concat(X509CertificateHelper.DetermineAvailableCertificates().Select(X509CertificateHelper.GetDisplayName))
                .ToArray();

        private string CertificateDisplayName =>
            X509CertificateHelper.GetDisplayName(_settings.ClientCertificateThumbprint, _certificates);

        /// <summary>
        /// Offers the policies the mode allows, keeping the current one if allowed, and enables the
        /// policy and certificate fields as the mode requires.
        /// </summary>
        private void ShowSecurity()
        {
            var mode = _settings.MessageSecurityMode;
            var policies = SecurityPolicy.All.Where(x => x.CanBeUsedForSecurityMode(mode)).ToArray();
            // For example, after a switch to a mode whose allowed policies lack the stored one,
            // the stored policy becomes mode.DefaultPolicy, and the settings keep that value.
            if (!policies.Contains(_settings.SecurityPolicy))
            {
                _settings.SecurityPolicy = mode.DefaultPolicy;
            }
            // The box is filled even when the mode does not require a policy; it is only disabled.
            _view.EnableSecurityPolicy(mode.RequiresPolicy, policies, _settings.SecurityPolicy);
            _view.SetSecurityPolicy(_settings.SecurityPolicy);

            var certificate = CertificateDisplayName;
            // Certificates are listed for every mode but enabled only when the mode requires one.
            _view.EnableClientCertificate(mode.RequiresClientCertificate, _certificates, certificate);
            _view.SetClientCertificate(certificate);
        }

        private void Check()
        {
            // Each call sets or clears all four marks, and an empty text clears a mark. A relative
            // address such as a bare host name fails the absolute check.
            _view.ErrorServerUri(Uri.TryCreate(_settings.ServerURI, UriKind.Absolute, out _)
                ? ""
                : Strings.Error_InvalidServerAddress);
            _view.ErrorUsername(_settings.UserAuthentification is UserAuthentificationNameAndRuntimePassword
                && string.IsNullOrEmpty(_settings.UserAuthentification.UserName)
                ? Strings.Error_MissingUsername
                : "");
            // Certificate_None is an error only for modes that require a client certificate.
            _view.ErrorClientCertificate(_settings.MessageSecurityMode.RequiresClientCertificate
                && CertificateDisplayName == Strings.Certificate_None
                ? Strings.Error_CertificateNone
                : "");
            // The variable is required only while dynamic configuration is on.
            _view.ErrorDynamicConfigSource(_settings.UseDynamicConfiguration
                && string.IsNullOrEmpty(_settings.DynamicConfigVariable)
                ? Strings.Error_MissingDynamicConfigVariable
                : "");
        }
    }
}
