/*
 * Shows a modal dialog that hands the endpoint list to an EndpointsModel and acts as that model's
 * listener: the model passes back table models to fill the two lists and tells it when to enable
 * Apply. Selection changes in either list go to the model with the row's node taken from the
 * item's Tag, or null when nothing is selected. Apply asks the model to fill its
 * EndpointConfiguration and closes with OK only when that succeeds; the caller reads
 * EndpointConfiguration afterwards.
 */
using System.Drawing;
using System.Windows.Forms;
using Opc.Ua;

namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface.Endpoints
{
    /// <summary>
    /// Lists the server's endpoints and the user tokens of the selected one; unsupported rows are
    /// greyed. Apply takes the selection over into EndpointConfiguration and closes with OK.
    /// </summary>
    internal sealed class EndpointsDialog : Form, IEndpointsModelListener
    {
        private readonly EventHelper _events = new EventHelper();
        private readonly ListView _endpointsList = CreateList("Security mode", "Security policy");
        private readonly ListView _userTokensList = CreateList("User token type", "Policy id");
        private readonly Button _applyButton = new Button { Text = "Apply", AutoSize = true };
        /// <summary>
        /// A button with a DialogResult closes the modal dialog by itself, so Cancel needs no
        /// handler. Apply has no DialogResult and sets the result in its Click handler instead.
        /// </summary>
        private readonly Button _cancelButton = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
        private readonly EndpointsModel _model;

        public EndpointsDialog(EndpointDescriptionCollection endpoints)
        {
            Text = "Endpoints";
            Icon = Icons.OpcUaClient;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(500, 400);
            CancelButton = _cancelButton;

            var buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                FlowDirection = FlowDirection.RightToLeft
            };
            // With right-to-left flow the control added first sits rightmost, so Cancel ends up at
            // the right edge and Apply to its left.
            buttons.Controls.Add(_cancelButton);
            buttons.Controls.Add(_applyButton);

            // The label and button rows size to their content, and the two lists share the
            // remaining height half and half.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5 };
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.Controls.Add(new Label { Text = "Endpoints:", AutoSize = true }, 0, 0);
            layout.Controls.Add(_endpointsList, 0, 1);
            layout.Controls.Add(new Label { Text = "User tokens:", AutoSize = true }, 0, 2);
            layout.Controls.Add(_userTokensList, 0, 3);
            layout.Controls.Add(buttons, 0, 4);
            Controls.Add(layout);

            // Created before the handlers are wired and before Initialize, since both call into
            // it.
            _model = new EndpointsModel(this);
            _endpointsList.SelectedIndexChanged += _events.Changed(() =>
                _model.EndpointSelected(SelectedNode<EndpointDescriptionTreeTableModel.Node>(_endpointsList)));
            _userTokensList.SelectedIndexChanged += _events.Changed(() =>
                _model.UserTokenSelected(SelectedNode<UserTokenDescriptionTreeTableModel.Node>(_userTokensList)));
            _applyButton.Click += (s, e) =>
            {
                // Returns false while the selection cannot be applied, and the dialog then stays
                // open.
                if (_model.Apply())
                {
                    DialogResult = DialogResult.OK;
                }
            };
            // Runs last, once the lists and handlers exist. It fills the endpoints list, then
            // empties the user token list and disables Apply through EndpointSelected(null).
            _model.Initialize(endpoints);
        }

        /// <summary>
        /// Stays empty until an Apply succeeds; a cancelled dialog leaves it untouched.
        /// </summary>
        public EndpointConfiguration EndpointConfiguration => _model.EndpointConfiguration;

        public void SetTableModel(EndpointDescriptionTreeTableModel tableModel)
        {
            using (_events.BlockEvents())
            {
                _endpointsList.Items.Clear();
                foreach (var node in tableModel.Nodes)
                {
                    // FromOpcUa is called only for the three modes it maps; any other mode shows
                    // its OPC UA enum name.
                    var mode = node.HasSupportedSecurityMode
                        ? MessageSecurityMode.FromOpcUa(node.Endpoint.SecurityMode).ToString()
                        : node.Endpoint.SecurityMode.ToString();
                    var policy = new SecurityPolicy(node.Endpoint.SecurityPolicyUri).ToString();
                    _endpointsList.Items.Add(CreateItem(node, node.IsSupported, mode, policy));
                }
            }
        }

        public void SetTableModel(UserTokenDescriptionTreeTableModel tableModel)
        {
            using (_events.BlockEvents())
            {
                _userTokensList.Items.Clear();
                foreach (var node in tableModel.Nodes)
                {
                    // A null PolicyId shows as an empty cell.
                    _userTokensList.Items.Add(CreateItem(node, node.IsSupported,
                        node.UserToken.TokenType.ToString(), node.UserToken.PolicyId ?? ""));
                }
            }
        }

        /// <summary>
        /// Apply is the only position this dialog has a control for, so other positions are
        /// ignored.
        /// </summary>
        public void SetEnabled(EEditorPosition eEditorPosition, bool bEnable)
        {
            if (eEditorPosition == EEditorPosition.Apply)
            {
                _applyButton.Enabled = bEnable;
            }
        }

        /// <summary>
        /// Single selection lets SelectedNode read just the first selected item. HideSelection off
        /// keeps the endpoint row highlighted while focus is in the user token list.
        /// </summary>
        private static ListView CreateList(string firstColumn, string secondColumn)
        {
            var list = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false
            };
            list.Columns.Add(firstColumn, 150);
            list.Columns.Add(secondColumn, 300);
            return list;
        }

        /// <summary>
        /// The node goes into Tag so selection events can hand it back to the model. Unsupported
        /// rows are greyed but can still be selected.
        /// </summary>
        private static ListViewItem CreateItem(object node, bool isSupported, string first, string second)
        {
            var item = new ListViewItem(new[] { first, second }) { Tag = node };
            if (!isSupported)
            {
                item.ForeColor = SystemColors.GrayText;
            }
            return item;
        }

        /// <summary>
        /// Returns null when nothing is selected, which the model treats as no choice. The cast
        /// throws if the Tag holds a different node type.
        /// </summary>
        private static T SelectedNode<T>(ListView list) where T : class =>
            list.SelectedItems.Count == 0 ? null : (T)list.SelectedItems[0].Tag;
    }
}
