/*
 * Tests the endpoint picker against a StandInServer built per test with four endpoints, one using
 * a policy the editor marks unsupported and one offering a certificate token it marks unsupported.
 * The endpoint list is fetched once in the constructor and fed both to EndpointsModel, watched
 * through RecordingView, and to the real EndpointsDialog, driven by a timer while shown modally.
 * The tests check which rows are marked supported, that Apply stays disabled until a supported
 * endpoint and a supported token are both chosen, and what endpoint configuration Apply produces.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ELREVIA.OpcUaClientEditor.Datasources;
using ELREVIA.OpcUaClientEditor.Datasources.UserInterface.Endpoints;
using ELREVIA.OpcUaClientEditor.Domain;
using Opc.Ua;
using Opc.Ua.Server;
using Xunit;
using MessageSecurityMode = ELREVIA.OpcUaClientEditor.Datasources.MessageSecurityMode;

namespace ELREVIA.OpcUaClientEditor.Tests
{
    public sealed class EndpointsDialogTests : IDisposable
    {
        private readonly StandInServer _server;
        private readonly EndpointDescriptionCollection _endpoints;

        // Endpoints: None/None, Sign/Basic256Sha256, SignAndEncrypt/Basic256Sha256 (tokens Anonymous, UserName,
        // Certificate), Sign/Basic128Rsa15.
        public EndpointsDialogTests()
        {
            // A GUID in the host name gives each test instance its own server address.
            var url = $"opc.tcp://endpoints-{Guid.NewGuid():N}:4840/";
            _server = new StandInServer(url, "Sample.NodeSet2.xml");
            // Endpoint 2 gets a certificate token as its third, later expected to be unsupported.
            _server.Endpoints[2].UserIdentityTokens.Add(new UserTokenPolicy { PolicyId = "cert", TokenType = UserTokenType.Certificate });
            // A fourth endpoint whose policy the model should list but mark unsupported.
            var unsupported = new EndpointDescription
            {
                EndpointUrl = url,
                SecurityMode = Opc.Ua.MessageSecurityMode.Sign,
                SecurityPolicyUri = "http://opcfoundation.org/UA/SecurityPolicy#Basic128Rsa15"
            };
            unsupported.UserIdentityTokens.Add(new UserTokenPolicy { PolicyId = "anonymous", TokenType = UserTokenType.Anonymous });
            _server.Endpoints.Add(unsupported);
            // Fetched once per test and shared by the model and dialog tests as the expected rows.
            _endpoints = Client.GetAvailableEndpoints(new Uri(url));
        }

        /// <summary>
        /// xUnit builds a new instance for every test, so each test's server is stopped here.
        /// </summary>
        public void Dispose() => _server.Dispose();

        [Fact]
        public void Model_ListsServerEndpointsAndTokens_AndAppliesSupportedChoice()
        {
            var view = new RecordingView();
            var model = new EndpointsModel(view);
            model.Initialize(_endpoints);
            // Rows keep the server's order, which the index-based selections below rely on.
            Assert.Equal(_endpoints, view.Endpoints.Nodes.Select(n => n.Endpoint));
            Assert.Equal(new[] { true, true, true, false }, view.Endpoints.Nodes.Select(n => n.IsSupported));
            // No endpoint is selected yet, so there are no token rows and Apply is off.
            Assert.Empty(view.UserTokens.Nodes);
            Assert.False(view.ApplyEnabled);

            // Selecting endpoint 2 swaps in its token table: Anonymous, UserName and Certificate,
            // the last unsupported.
            model.EndpointSelected(view.Endpoints.Nodes[2]);
            Assert.Equal(_endpoints[2].UserIdentityTokens, view.UserTokens.Nodes.Select(n => n.UserToken));
            Assert.Equal(new[] { true, true, false }, view.UserTokens.Nodes.Select(n => n.IsSupported));
            Assert.False(view.ApplyEnabled);

            // UserName on SignAndEncrypt/Basic256Sha256 is a supported pair, so Apply is enabled
            // and the configuration gets the mode, the policy and a name-and-runtime-password
            // login.
            model.UserTokenSelected(view.UserTokens.Nodes[1]);
            Assert.True(view.ApplyEnabled);
            Assert.True(model.Apply());
            Assert.Equal(MessageSecurityMode.SignAndEncrypt, model.EndpointConfiguration.MessageSecurityMode);
            Assert.Equal(SecurityPolicy.Basic256Sha256, model.EndpointConfiguration.SecurityPolicy);
            Assert.IsType<UserAuthentificationNameAndRuntimePassword>(model.EndpointConfiguration.UserAuthentification);
        }

        [Fact]
        public void Model_RefusesApply_UnlessSupportedEndpointAndTokenAreSelected()
        {
            var view = new RecordingView();
            var model = new EndpointsModel(view);
            model.Initialize(_endpoints);
            // With nothing selected, Apply refuses.
            Assert.False(model.Apply());

            // Endpoint 3 is unsupported, so even a supported token leaves Apply off.
            model.EndpointSelected(view.Endpoints.Nodes[3]);
            model.UserTokenSelected(view.UserTokens.Nodes[0]);
            Assert.False(view.ApplyEnabled);
            Assert.False(model.Apply());

            // Endpoint 2 is supported but its certificate token is not.
            model.EndpointSelected(view.Endpoints.Nodes[2]);
            model.UserTokenSelected(view.UserTokens.Nodes[2]);
            Assert.False(view.ApplyEnabled);
            Assert.False(model.Apply());

            // A new endpoint drops the token chosen for the previous one.
            model.UserTokenSelected(view.UserTokens.Nodes[0]);
            model.EndpointSelected(view.Endpoints.Nodes[0]);
            Assert.False(view.ApplyEnabled);
            Assert.False(model.Apply());
            // A null mode shows the refused Apply left the configuration unset.
            Assert.Null(model.EndpointConfiguration.MessageSecurityMode);
        }

        [Fact]
        public void Dialog_GreysUnsupportedRows_AndAppliesSelectionWithOk()
        {
            // Shown modally below; the timer handler runs inside that modal loop.
            using var dialog = new EndpointsDialog(_endpoints);
            var timer = new Timer { Interval = 50 };
            bool applyEnabledBeforeToken = true;
            bool[] greyed = null;
            timer.Tick += (s, e) =>
            {
                // Stopped at once so the handler runs a single time.
                timer.Stop();
                try
                {
                    var lists = Find<ListView>(dialog).ToArray();
                    var apply = Find<Button>(dialog).Single(b => b.Text == "Apply");
                    // A row counts as greyed when its text colour is GrayText; only the fourth
                    // endpoint should be.
                    greyed = lists[0].Items.Cast<ListViewItem>().Select(i => i.ForeColor == System.Drawing.SystemColors.GrayText).ToArray();
                    // Row 0 is None/None; with no token chosen yet Apply must still be disabled.
                    lists[0].Items[0].Selected = true;
                    applyEnabledBeforeToken = apply.Enabled;
                    lists[1].Items[0].Selected = true;
                    apply.PerformClick();
                }
                finally
                {
                    // If Apply did not close the dialog or the handler threw, closing it here ends
                    // ShowDialog so the test does not block; the result is then Cancel and the OK
                    // assert fails.
                    if (dialog.Visible)
                    {
                        dialog.Close();
                    }
                }
            };
            timer.Start();
            Assert.Equal(DialogResult.OK, dialog.ShowDialog());
            Assert.Equal(new[] { false, false, false, true }, greyed);
            Assert.False(applyEnabledBeforeToken);
            Assert.Equal(MessageSecurityMode.None, dialog.EndpointConfiguration.MessageSecurityMode);
            Assert.Equal(SecurityPolicy.None, dialog.EndpointConfiguration.SecurityPolicy);
            Assert.Same(UserAuthentificationAnonymous.Instance, dialog.EndpointConfiguration.UserAuthentification);
        }

        /// <summary>
        /// Collects every control of type T below parent, depth first, each before its own
        /// children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<T> Find<T>(Control parent) where T : Control =>
            parent.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(Find<T>(c)));

        /// <summary>
        /// Keeps the last table models and enabled state the model pushes; SetEnabled ignores the
        /// position, so ApplyEnabled is whatever was reported last.
        /// </summary>
        private sealed class RecordingView : IEndpointsModelListener
        {
            public EndpointDescriptionTreeTableModel Endpoints;
            public UserTokenDescriptionTreeTableModel UserTokens;
            public bool ApplyEnabled;

            public void SetTableModel(EndpointDescriptionTreeTableModel tableModel) => Endpoints = tableModel;
            public void SetTableModel(UserTokenDescriptionTreeTableModel tableModel) => UserTokens = tableModel;
            public void SetEnabled(EEditorPosition eEditorPosition, bool bEnable) => ApplyEnabled = bEnable;
        }
    }
}
