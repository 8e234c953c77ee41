/*
 * Checks that ServerConfigurationControl writes each user change straight into the
 * ProviderSettings it was given, keeps mode, policy and certificate choices consistent, shows
 * validation errors at the offending field and clears them, and takes over an endpoint picked in
 * the Endpoints dialog. Every test gets a shown form holding the control, loaded with fixed
 * settings and an installed Sample.NodeSet2.xml model; fields are changed through the control's
 * public members and results read from the settings object and the control's error provider. A
 * timer drives the modal Endpoints dialog while a StandInServer supplies endpoints.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ELREVIA.OpcUaClientEditor.Datasources;
using ELREVIA.OpcUaClientEditor.Datasources.UserInterface;
using ELREVIA.OpcUaInformationModelRepository;
using Opc.Ua.Server;
using Xunit;

namespace ELREVIA.OpcUaClientEditor.Tests
{
    /// <summary>
    /// The control edits the ProviderSettings it is given, as a user changes its fields.
    /// </summary>
    public sealed class ServerConfigurationControlTests : IDisposable
    {
        /// <summary>
        /// Installed so the offline model list has an entry to select.
        /// </summary>
        private readonly IOpcUaInformationModelIdentification _model = InformationModelRepository.Install("Sample.NodeSet2.xml");
        private readonly Form _form = new Form();
        private readonly ServerConfigurationControl _control = new ServerConfigurationControl();
        /// <summary>
        /// Starts on user name login with Sign and Basic256Sha256, so the policy and certificate
        /// fields are active at load.
        /// </summary>
        private readonly ProviderSettings _settings = new ProviderSettings
        {
            ServerURI = "opc.tcp://settings:4840/",
            UserAuthentification = new UserAuthentificationNameAndRuntimePassword("operator"),
            MessageSecurityMode = MessageSecurityMode.Sign,
            SecurityPolicy = SecurityPolicy.Basic256Sha256,
            DynamicConfigVariable = "",
        };

        public ServerConfigurationControlTests()
        {
            // Offline addressing with the installed model is set before the settings are handed
            // over, so loading shows it selected.
            _settings.UseOnlineAddressSpace = false;
            _settings.OfflineModelIdentification = _model;
            _form.Controls.Add(_control);
            _form.Show();
            // Assigned last, after the form is shown, so the control loads these values into its
            // fields.
            _control.Settings = _settings;
        }

        /// <summary>
        /// Disposing the form also disposes the control it holds.
        /// </summary>
        public void Dispose() => _form.Dispose();

        /// <summary>
        /// Reads the error text the control shows at a field; an empty string means no error.
        /// </summary>
        private string Error(Control field) => _control.Errors.GetError(field);

        [Fact]
        public void Loading_FillsEveryField()
        {
            Assert.Same(_settings, _control.Settings);
            Assert.Equal("opc.tcp://settings:4840/", _control.EndpointUri.Text);
            Assert.True(_control.UserNameAccess.Checked);
            Assert.Equal("operator", _control.UserName.Text);
            Assert.Equal(MessageSecurityMode.Sign, _control.MessageSecurityModeBox.SelectedItem);
            Assert.Equal(SecurityPolicy.Basic256Sha256, _control.SecurityPolicyBox.SelectedItem);
            // Entry 0 of the certificate list is the "none" entry; real certificates follow it.
            Assert.Equal(Strings.Certificate_None, _control.ClientCertificate.Items[0]);
            Assert.False(_control.DynamicConfiguration.Checked);
            Assert.True(_control.InformationModelSource.Checked);
            // The selected list item wraps the model identification, so it is compared through
            // ModelId.
            Assert.Equal(_model, ((InformationModelIdListBoxItem) _control.InformationModel.SelectedItem).ModelId);
            Assert.Equal("", Error(_control.EndpointUri));
            Assert.Equal("", Error(_control.UserName));
        }

        [Fact]
        public void Changes_LandInTheSettings()
        {
            _control.EndpointUri.Text = "opc.tcp://other:4841/";
            Assert.Equal("opc.tcp://other:4841/", _settings.ServerURI);
            // Anonymous login is the shared Instance; switching back and typing a name builds a
            // new login that equals one made from the same name.
            _control.AnonymousAccess.Checked = true;
            Assert.Same(UserAuthentificationAnonymous.Instance, _settings.UserAuthentification);
            _control.UserNameAccess.Checked = true;
            _control.UserName.Text = "guest";
            Assert.Equal(new UserAuthentificationNameAndRuntimePassword("guest"), _settings.UserAuthentification);

            // Each mode offers the policies allowed for it; the current one stays while allowed.
            _control.MessageSecurityModeBox.SelectedItem = MessageSecurityMode.SignAndEncrypt;
            Assert.Equal(MessageSecurityMode.SignAndEncrypt, _settings.MessageSecurityMode);
            Assert.Equal(SecurityPolicy.Basic256Sha256, _settings.SecurityPolicy);
            // SignAndEncrypt offers every policy but the first, None; Basic256Sha256 is among
            // them, so it stays.
            Assert.Equal(SecurityPolicy.All.Skip(1), _control.SecurityPolicyBox.Items.Cast<SecurityPolicy>());
            // Mode None allows only policy None, which is then forced into the settings, and no
            // certificate can be chosen.
            _control.MessageSecurityModeBox.SelectedItem = MessageSecurityMode.None;
            Assert.Equal(new[] { SecurityPolicy.None }, _control.SecurityPolicyBox.Items.Cast<SecurityPolicy>());
            Assert.Equal(SecurityPolicy.None, _settings.SecurityPolicy);
            Assert.False(_control.SecurityPolicyBox.Enabled);
            Assert.False(_control.ClientCertificate.Enabled);
            // Back on Sign, None is no longer allowed, so the policy is reset to Sign's default
            // and the list shows it selected.
            _control.MessageSecurityModeBox.SelectedItem = MessageSecurityMode.Sign;
            Assert.Equal(MessageSecurityMode.Sign.DefaultPolicy, _settings.SecurityPolicy);
            Assert.Equal(_settings.SecurityPolicy, _control.SecurityPolicyBox.SelectedItem);
            Assert.True(_control.SecurityPolicyBox.Enabled);
            Assert.True(_control.ClientCertificate.Enabled);
            _control.SecurityPolicyBox.SelectedItem = SecurityPolicy.Aes128Sha256RsaOaep;
            Assert.Equal(SecurityPolicy.Aes128Sha256RsaOaep, _settings.SecurityPolicy);

            // Depends on the machine's certificate store: index 1 is the first real certificate,
            // index 0 being the "none" entry, and the step is skipped when there is none.
            var certificate = X509CertificateHelper.DetermineAvailableCertificates().FirstOrDefault();
            if (certificate != null)
            {
                _control.ClientCertificate.SelectedIndex = 1;
                Assert.Equal(certificate.Thumbprint, _settings.ClientCertificateThumbprint);
                // Choosing a certificate also copies its alternative subject name into
                // ApplicationUri.
                Assert.Equal(X509CertificateHelper.GetAlternativeSubjectName(certificate), _settings.ApplicationUri);
            }

            // While dynamic configuration is on, the endpoint, login and mode fields are disabled;
            // turning it off enables them again, and the policy box too since the mode is not
            // None.
            _control.DynamicConfiguration.Checked = true;
            _control.DynamicConfigVariable.Text = "GVL.config";
            Assert.True(_settings.UseDynamicConfiguration);
            Assert.Equal("GVL.config", _settings.DynamicConfigVariable);
            Assert.False(_control.EndpointUri.Enabled);
            Assert.False(_control.AnonymousAccess.Enabled);
            Assert.False(_control.MessageSecurityModeBox.Enabled);
            _control.DynamicConfiguration.Checked = false;
            Assert.True(_control.EndpointUri.Enabled);
            Assert.True(_control.SecurityPolicyBox.Enabled);

            // Choosing the information model source switches back to offline and keeps the
            // installed model.
            _control.OnlineAddressSpace.Checked = true;
            Assert.True(_settings.UseOnlineAddressSpace);
            _control.InformationModelSource.Checked = true;
            Assert.False(_settings.UseOnlineAddressSpace);
            Assert.Equal(_model, _settings.OfflineModelIdentification);
        }

        [Fact]
        public void Loading_ModeNoneReadBackFromTheProject_KeepsPolicyNone()
        {
            // The host reads the mode back by its Id into a new object.
            _settings.MessageSecurityMode = new MessageSecurityMode { Id = MessageSecurityMode.None.Id };
            _settings.SecurityPolicy = SecurityPolicy.None;
            // Reloading with a mode that equals None only by Id must still keep the policy at None
            // and offer only None.
            _control.Settings = _settings;

            Assert.Equal(SecurityPolicy.None, _settings.SecurityPolicy);
            Assert.Equal(new[] { SecurityPolicy.None }, _control.SecurityPolicyBox.Items.Cast<SecurityPolicy>());
        }

        [Fact]
        public void Checks_ShowTheirErrorAtTheirField_AndClearWhenMended()
        {
            // Text that is no server address gets the address error; a valid address clears it.
            _control.EndpointUri.Text = "no address";
            Assert.Equal(Strings.Error_InvalidServerAddress, Error(_control.EndpointUri));
            _control.EndpointUri.Text = "opc.tcp://settings:4840/";
            Assert.Equal("", Error(_control.EndpointUri));

            // An empty user name is an error only for user name login, so switching to anonymous
            // clears it.
            _control.UserName.Text = "";
            Assert.Equal(Strings.Error_MissingUsername, Error(_control.UserName));
            _control.AnonymousAccess.Checked = true;
            Assert.Equal("", Error(_control.UserName));

            // The "none" entry empties the thumbprint and is an error while the mode signs; with
            // mode None no certificate is needed and the error clears.
            _control.ClientCertificate.SelectedIndex = 0;
            Assert.Equal("", _settings.ClientCertificateThumbprint);
            Assert.Equal(Strings.Error_CertificateNone, Error(_control.ClientCertificate));
            _control.MessageSecurityModeBox.SelectedItem = MessageSecurityMode.None;
            Assert.Equal("", Error(_control.ClientCertificate));

            // The variable was loaded empty, so turning dynamic configuration on marks its field
            // until a name is entered.
            _control.DynamicConfiguration.Checked = true;
            Assert.Equal(Strings.Error_MissingDynamicConfigVariable, Error(_control.DynamicConfigVariable));
            _control.DynamicConfigVariable.Text = "GVL.config";
            Assert.Equal("", Error(_control.DynamicConfigVariable));
        }

        [Fact]
        public void GetEndpoints_TakesTheChosenEndpoint_KeepingTheUserName_AndShowsAFailure()
        {
            // Before any server is started, fetching endpoints fails and the failure shows at the
            // address field.
            _control.GetEndpointsButton.PerformClick();
            Assert.NotEqual("", Error(_control.EndpointUri));

            // The server is started at the very address the settings hold.
            using (new StandInServer(_settings.ServerURI, "Sample.NodeSet2.xml"))
            using (var timer = new Timer { Interval = 50 })
            {
                // Runs once: in the dialog found by its title it picks endpoint row 2 and token
                // row 1, applies, and closes the dialog if Apply left it open so the click below
                // returns.
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    var dialog = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Endpoints");
                    try
                    {
                        var lists = Find<ListView>(dialog).ToArray();
                        lists[0].Items[2].Selected = true;
                        lists[1].Items[1].Selected = true;
                        Find<Button>(dialog).Single(b => b.Text == "Apply").PerformClick();
                    }
                    finally
                    {
                        if (dialog.Visible) dialog.Close();
                    }
                };
                timer.Start();
                // Shows the Endpoints dialog modally and returns after the timer handler has
                // closed it.
                _control.GetEndpointsButton.PerformClick();
            }

            // Success clears the earlier error; the chosen endpoint's mode and policy are applied,
            // while the login keeps the user name it had before.
            Assert.Equal("", Error(_control.EndpointUri));
            Assert.Equal(MessageSecurityMode.SignAndEncrypt, _settings.MessageSecurityMode);
            Assert.Equal(SecurityPolicy.Basic256Sha256, _settings.SecurityPolicy);
            Assert.Equal(new UserAuthentificationNameAndRuntimePassword("operator"), _settings.UserAuthentification);
            Assert.Equal(MessageSecurityMode.SignAndEncrypt, _control.MessageSecurityModeBox.SelectedItem);
        }

        /// <summary>
        /// Depth-first search for controls of type T, each before its own children, so list and
        /// button order follow the dialog's control tree.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<T> Find<T>(Control parent) where T : Control =>
            parent.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(Find<T>(c)));
    }
}
