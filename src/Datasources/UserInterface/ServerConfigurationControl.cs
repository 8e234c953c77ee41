/*
 * Builds the server settings editor in code as five stacked group boxes and connects it to a
 * ServerConfigurationPresenter created with this control as its view. User edits go through
 * handlers to presenter methods, which write into the loaded ProviderSettings. In turn, the
 * presenter calls the Set, Enable, Refresh and Error methods to fill the fields, and the Set and
 * Enable methods do their filling inside _events.BlockEvents. The Settings setter must run before
 * edits reach the presenter, because its change methods write into the settings it loaded.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using _3S.ElreVia.DataSourcesObject.Provider;
using ELREVIA.OpcUaClientEditor.Datasources.UserInterface.CreateCertificate;
using ELREVIA.OpcUaClientEditor.Datasources.UserInterface.Endpoints;
using ELREVIA.OpcUaInformationModelRepository;

namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface
{
    /// <summary>
    /// The settings editor: one field group per view member, filled and read back by a
    /// ServerConfigurationPresenter, which edits the ProviderSettings given as Settings.
    /// </summary>
    public sealed class ServerConfigurationControl : UserControl, IServerConfigurationView, IProviderSettingsControl
    {
        /// <summary>
        /// Wraps the handlers that report edits to the presenter. The Set and Enable methods open
        /// its BlockEvents scope while they write field values.
        /// </summary>
        private readonly EventHelper _events = new EventHelper();
        private readonly ServerConfigurationPresenter _presenter;

        /// <summary>
        /// Error marks stay steady beside a field until Check clears them.
        /// </summary>
        internal readonly ErrorProvider Errors = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };

        internal readonly TextBox EndpointUri = new TextBox();
        internal readonly Button GetEndpointsButton = new Button { Text = "Get Endpoints" };
        internal readonly RadioButton AnonymousAccess = new RadioButton { Text = "Anonymous" };
        internal readonly RadioButton UserNameAccess = new RadioButton { Text = "User name:" };
        internal readonly TextBox UserName = new TextBox();
        internal readonly ComboBox MessageSecurityModeBox = new ComboBox();
        internal readonly ComboBox SecurityPolicyBox = new ComboBox();
        internal readonly ComboBox ClientCertificate = new ComboBox();
        internal readonly Button CreateCertificateButton = new Button { Text = "Create certificate" };
        internal readonly CheckBox DynamicConfiguration = new CheckBox { Text = "Use dynamic configuration" };
        internal readonly TextBox DynamicConfigVariable = new TextBox();
        internal readonly RadioButton OnlineAddressSpace = new RadioButton { Text = "Online address space" };
        internal readonly RadioButton InformationModelSource = new RadioButton { Text = "Information model:" };
        internal readonly ComboBox InformationModel = new ComboBox();

        /// <summary>
        /// Holds the Server, Authentication and Security groups. EnableCommunicationSettings
        /// toggles only these, so dynamic configuration and layout source stay editable.
        /// </summary>
        private readonly GroupBox[] _communicationSettings;

        public ServerConfigurationControl()
        {
            // The presenter holds no settings yet; Load runs when Settings is set.
            _presenter = new ServerConfigurationPresenter(this);

            SuspendLayout();
            // The size is set first, so the anchored groups keep their distance to the right edge.
            Size = new Size(DesignWidth, DesignWidth);
            _communicationSettings = new[]
            {
                Group("Server",
                    new Control[] { Label("Endpoint URI:"), EndpointUri, GetEndpointsButton }),
                Group("Authentication",
                    new Control[] { AnonymousAccess },
                    new Control[] { UserNameAccess, UserName }),
                Group("Security",
                    new Control[] { Label("Message security mode:"), MessageSecurityModeBox },
                    new Control[] { Label("Security policy:"), SecurityPolicyBox },
                    new Control[] { Label("Client certificate:"), ClientCertificate, CreateCertificateButton }),
            };
            // Only the first three groups go into _communicationSettings, but all five are placed.
            var groups = _communicationSettings.Concat(new[]
            {
                Group("Dynamic configuration",
                    new Control[] { DynamicConfiguration },
                    new Control[] { Label(Strings.DynamicConfigVariable), DynamicConfigVariable }),
                Group("Layout source",
                    new Control[] { OnlineAddressSpace },
                    new Control[] { InformationModelSource, InformationModel }),
            });
            int top = Spacing;
            // Groups are stacked in this order, each one Spacing below the previous one.
            foreach (var group in groups)
            {
                group.Top = top;
                top = group.Bottom + Spacing;
                Controls.Add(group);
            }
            // When the host is smaller, the scroll bars reach the lower groups.
            AutoScroll = true;
            // The height is the bottom of the stack plus Spacing. For example, group heights of
            // 56, 86, 116, 86 and 86 with 6 between them give 466.
            Height = top;
            ResumeLayout();

            // The detail fields follow their choice, also while the presenter fills the fields.
            UserName.Enabled = false;
            // Matches the unchecked state these choices start in.
            DynamicConfigVariable.Enabled = false;
            InformationModel.Enabled = false;
            // Unlike the handlers below, these are not wrapped by _events.
            UserNameAccess.CheckedChanged += (s, e) => UserName.Enabled = UserNameAccess.Checked;
            DynamicConfiguration.CheckedChanged += (s, e) => DynamicConfigVariable.Enabled = DynamicConfiguration.Checked;
            InformationModelSource.CheckedChanged += (s, e) => InformationModel.Enabled = InformationModelSource.Checked;

            // From here on, the handlers are wrapped by _events and forward to the presenter.
            EndpointUri.TextChanged += _events.TextChanged(_presenter.EndpointUriChanged);
            GetEndpointsButton.Click += (s, e) => GetEndpoints();
            // Both radios forward the same call with the access kind as a flag. UserName.Text is
            // passed along so a typed name is kept when switching.
            AnonymousAccess.CheckedChanged += _events.RadioChecked(() => _presenter.AuthentificationChanged(true, UserName.Text));
            UserNameAccess.CheckedChanged += _events.RadioChecked(() => _presenter.AuthentificationChanged(false, UserName.Text));
            // Typing keeps the current access kind, read from AnonymousAccess.
            UserName.TextChanged += _events.TextChanged(text => _presenter.AuthentificationChanged(AnonymousAccess.Checked, text));
            MessageSecurityModeBox.SelectedValueChanged +=
                _events.SelectedValueChanged<MessageSecurityMode>(_presenter.MessageSecurityModeChanged);
            SecurityPolicyBox.SelectedValueChanged += _events.SelectedValueChanged<SecurityPolicy>(_presenter.SecurityPolicyChanged);
            ClientCertificate.SelectedValueChanged += _events.SelectedValueChanged<string>(_presenter.ClientCertificateChanged);
            CreateCertificateButton.Click += (s, e) => CreateClientCertificate();
            // Both dynamic configuration controls send the checkbox state and the variable text
            // together.
            DynamicConfiguration.CheckedChanged +=
                _events.CheckChecked(use => _presenter.DynamicConfigSourceChanged(use, DynamicConfigVariable.Text));
            DynamicConfigVariable.TextChanged +=
                _events.TextChanged(text => _presenter.DynamicConfigSourceChanged(DynamicConfiguration.Checked, text));
            // SelectedInformationModel is null when the list is empty or nothing is selected.
            OnlineAddressSpace.CheckedChanged +=
                _events.RadioChecked(() => _presenter.LayoutSourceChanged(true, SelectedInformationModel));
            InformationModelSource.CheckedChanged +=
                _events.RadioChecked(() => _presenter.LayoutSourceChanged(false, SelectedInformationModel));
            // A model picked while Online address space is checked is passed with true, and the
            // presenter then leaves the stored model alone.
            InformationModel.SelectedValueChanged +=
                _events.Changed(() => _presenter.LayoutSourceChanged(OnlineAddressSpace.Checked, SelectedInformationModel));
        }

        public static IProviderSettingsControl CreateProviderSettingsControl() => new ServerConfigurationControl();

        public Control Control => this;

        /// <summary>
        /// Setting loads the given ProviderSettings; every change in the fields is written into it.
        /// </summary>
        public IProviderSettings Settings
        {
            get => _presenter.Settings;
            // The cast throws for any IProviderSettings that is not a ProviderSettings, and Load
            // rejects null.
            set => _presenter.Load((ProviderSettings) value);
        }

        /// <summary>
        /// The ?. gives null when no item is selected.
        /// </summary>
        private IOpcUaInformationModelIdentification SelectedInformationModel =>
            ((InformationModelIdListBoxItem) InformationModel.SelectedItem)?.ModelId;

        private void GetEndpoints()
        {
            // The presenter fetches the endpoints first and then calls back. The dialog runs
            // inside that callback, and a cancelled dialog returns null so nothing changes.
            _presenter.GetEndpoints(endpoints =>
            {
                using (var dialog = new EndpointsDialog(endpoints))
                {
                    // EndpointConfiguration is read before the using block disposes the dialog.
                    return dialog.ShowDialog(this) == DialogResult.OK ? dialog.EndpointConfiguration : null;
                }
            });
        }

        private void CreateClientCertificate()
        {
            using (var dialog = new CreateCertificateDialog())
            {
                // Only a dialog closed with OK passes its thumbprint on; Cancel changes nothing.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _presenter.CertificateCreated(dialog.Thumbprint);
                }
            }
        }

        public void SetAuthentification(bool useAnonymousAccess, string userName)
        {
            using (_events.BlockEvents())
            {
                // Both radios are set, so exactly one of them is checked for either flag.
                AnonymousAccess.Checked = useAnonymousAccess;
                UserNameAccess.Checked = !useAnonymousAccess;
                UserName.Text = userName;
            }
        }

        public void SetDynamicConfigSource(bool useDynamicConfiguration, string dynamicConfigVariable)
        {
            using (_events.BlockEvents())
            {
                DynamicConfiguration.Checked = useDynamicConfiguration;
                DynamicConfigVariable.Text = dynamicConfigVariable;
            }
        }

        public void SetLayoutSource(bool useOnlineAddressSpace, IOpcUaInformationModelIdentification informationModelIdentification)
        {
            using (_events.BlockEvents())
            {
                OnlineAddressSpace.Checked = useOnlineAddressSpace;
                InformationModelSource.Checked = !useOnlineAddressSpace;
                // ComboBox looks the value up in its Items by Equals, so the fresh wrapper selects
                // a listed entry only as far as wrappers compare equal. A null value clears the
                // selection.
                InformationModel.SelectedItem = informationModelIdentification == null
                    ? null
                    : new InformationModelIdListBoxItem(informationModelIdentification);
            }
        }

        /// <summary>
        /// With no model installed the list is emptied, as UpdateItems needs a default item.
        /// </summary>
        public void RefreshInformationModelList(IOpcUaInformationModelIdentification[] options, IOpcUaInformationModelIdentification defaultSelected)
        {
            using (_events.BlockEvents())
            {
                if (options.Length == 0)
                {
                    InformationModel.Items.Clear();
                }
                else
                {
                    // The default is wrapped the same way as the options.
                    InformationModel.UpdateItems(
                        options.Select(x => new InformationModelIdListBoxItem(x)).ToArray(),
                        new InformationModelIdListBoxItem(defaultSelected));
                }
            }
        }

        public void EnableMessageSecurityMode(MessageSecurityMode[] possibleModes, MessageSecurityMode defaultMode)
        {
            using (_events.BlockEvents())
            {
                MessageSecurityModeBox.UpdateItems(possibleModes, defaultMode);
            }
        }

        public void SetMessageSecurityMode(MessageSecurityMode messageSecurityMode)
        {
            using (_events.BlockEvents())
            {
                MessageSecurityModeBox.SelectedItem = messageSecurityMode;
            }
        }

        public void EnableSecurityPolicy(bool enabled, SecurityPolicy[] possiblePolicies, SecurityPolicy defaultPolicy)
        {
            using (_events.BlockEvents())
            {
                // The items and default are set even when the box is disabled, so it still shows
                // the policy in force.
                SecurityPolicyBox.UpdateItems(possiblePolicies, defaultPolicy);
                SecurityPolicyBox.Enabled = enabled;
            }
        }

        public void SetSecurityPolicy(SecurityPolicy securityPolicy)
        {
            using (_events.BlockEvents())
            {
                SecurityPolicyBox.SelectedItem = securityPolicy;
            }
        }

        public void EnableClientCertificate(bool enabled, string[] possibleCertificates, string defaultCertificate)
        {
            using (_events.BlockEvents())
            {
                ClientCertificate.UpdateItems(possibleCertificates, defaultCertificate);
                ClientCertificate.Enabled = enabled;
                // The create button is enabled and disabled together with the certificate box.
                CreateCertificateButton.Enabled = enabled;
            }
        }

        public void SetClientCertificate(string stCertificateDisplayName)
        {
            using (_events.BlockEvents())
            {
                ClientCertificate.SelectedItem = stCertificateDisplayName;
            }
        }

        public void SetEndpointUri(string serverURI)
        {
            using (_events.BlockEvents())
            {
                EndpointUri.Text = serverURI;
            }
        }

        /// <summary>
        /// Disabling a group disables its fields without changing their own Enabled state, so the
        /// policy and certificate fields come back as the mode allows.
        /// </summary>
        public void EnableCommunicationSettings(bool enabled)
        {
            // Unlike the Set methods, this changes no values and opens no BlockEvents scope.
            foreach (var group in _communicationSettings)
            {
                group.Enabled = enabled;
            }
        }

        /// <summary>
        /// An empty message clears the mark, which is how Check removes errors once they are fixed.
        /// </summary>
        public void ErrorDynamicConfigSource(string message) => Errors.SetError(DynamicConfigVariable, message);
        public void ErrorUsername(string message) => Errors.SetError(UserName, message);
        public void ErrorServerUri(string message) => Errors.SetError(EndpointUri, message);
        public void ErrorClientCertificate(string message) => Errors.SetError(ClientCertificate, message);

        /// <summary>
        /// The offset is an Int16, so offsets above 32767 cannot be passed.
        /// </summary>
        public void SelectDynamicConfigSource(Int16 positionOffset, int length) => DynamicConfigVariable.Select(positionOffset, length);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The ErrorProvider is a component outside Controls, so it is disposed here
                // together with the control.
                Errors.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Also serves as the initial height; the real height is set after the groups are stacked.
        /// </summary>
        private const int DesignWidth = 600;
        private const int Spacing = 6;
        /// <summary>
        /// The vertical step between rows inside a group; choices and fields are 24 high within it.
        /// </summary>
        private const int RowHeight = 30;
        private const int LabelWidth = 170;
        private const int ButtonWidth = 130;
        /// <summary>
        /// Room at the right of each field for its error mark.
        /// </summary>
        private const int ErrorMarkWidth = 24;

        private static Label Label(string text) => new Label { Text = text };

        /// <summary>
        /// Lays the rows out in three columns: label or choice, field, button. The fields stretch
        /// with the control; the buttons stay at the right.
        /// </summary>
        private GroupBox Group(string text, params Control[][] rows)
        {
            // The height is a 20-pixel caption area, then the rows, then Spacing. For example,
            // three rows give 20 + 90 + 6 = 116. The width is 600 - 12 = 588.
            var group = new GroupBox
            {
                Text = text,
                Left = Spacing,
                Width = DesignWidth - 2 * Spacing,
                Height = 20 + rows.Length * RowHeight + Spacing,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            };
            for (int row = 0; row < rows.Length; row++)
            {
                // Row 0 starts 20 below the group's top edge, and row 2 starts at 80.
                int top = 20 + row * RowHeight;
                var choice = rows[row][0];
                // A choice alone in its row spans the group at 588 - 20 = 568. With a field beside
                // it, the choice gets LabelWidth - 10 = 160.
                choice.SetBounds(10, top, rows[row].Length > 1 ? LabelWidth - 10 : group.Width - 20, 24);
                if (choice is Label label)
                {
                    label.TextAlign = ContentAlignment.MiddleLeft;
                }
                group.Controls.Add(choice);
                if (rows[row].Length > 1)
                {
                    var field = rows[row][1];
                    if (field is ComboBox box)
                    {
                        // DropDownList lets the user pick only listed items, with no free text.
                        box.DropDownStyle = ComboBoxStyle.DropDownList;
                    }
                    // At design width the field starts at 170 and is 588 - 170 - 24 - 130 - 10 =
                    // 254 wide, so it ends at 424. That leaves 24 pixels for the error mark before
                    // the button at 448.
                    field.SetBounds(LabelWidth, top, group.Width - LabelWidth - ErrorMarkWidth - ButtonWidth - 10, 24);
                    field.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    group.Controls.Add(field);
                }
                if (rows[row].Length > 2)
                {
                    var button = rows[row][2];
                    // The button is one pixel higher and two pixels taller than the field, so the
                    // 26-high button centres on the 24-high field. Right anchoring keeps it at the
                    // right edge as the group widens.
                    button.SetBounds(group.Width - ButtonWidth - 10, top - 1, ButtonWidth, 26);
                    button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                    group.Controls.Add(button);
                }
            }
            return group;
        }
    }
}
