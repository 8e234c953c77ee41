/*
 * Exercises certificate creation from two sides: through the settings control, where a timer fills
 * in and confirms the modal creation dialog and closes the extra form that follows, and through
 * the dialog's model, driven directly with a recording listener. The UI test then checks that the
 * written .pfx opens with the password and holds a private key, that its thumbprint lands in the
 * settings and in the certificate list, and its finally block removes the certificate from the
 * user's store and disk. The model tests check that each bad entry is reported at its own field
 * and that a failed save is reported at OK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.Security;
using ELREVIA.OpcUaClientEditor.Datasources;
using ELREVIA.OpcUaClientEditor.Datasources.UserInterface;
using ELREVIA.OpcUaClientEditor.Datasources.UserInterface.CreateCertificate;
using Xunit;

namespace ELREVIA.OpcUaClientEditor.Tests
{
    public class CreateCertificateTests
    {
        /// <summary>
        /// Typed into both password boxes, then used again to open the written .pfx and to remove
        /// it from the store; all three uses must agree.
        /// </summary>
        const string PASSWORD = "secret";

        /// <summary>
        /// Records what the model reports: the last message per field, and OK's enabled state;
        /// enabling calls for any other field leave OkEnabled as it was, so it tracks OK alone.
        /// </summary>
        class Listener : ICreateCertificateModelListener
        {
            public readonly Dictionary<EEditorPosition, string> Errors = new Dictionary<EEditorPosition, string>();
            public bool OkEnabled;
            public void SetEnabled(EEditorPosition position, bool enable) => OkEnabled = position == EEditorPosition.Ok ? enable : OkEnabled;
            public void ShowError(EEditorPosition position, string message) => Errors[position] = message;
            public void ShowSubject(string subject) { }
            public void ShowFilename(string filename) { }
        }

        /// <summary>
        /// The host's security manager for the whole test run; it is no ISecurityManager2, so the certificates
        /// are listed without a revocation check.
        /// </summary>
        [TypeGuid("{632943D6-3224-4026-827E-34BF57080222}")]
        class SecurityManager : ISecurityManager5
        {
        }

        /// <summary>
        /// Builds a fresh name per run so a test is unlikely to meet an earlier file: each of the
        /// GUID's 16 bytes becomes a lowercase letter, e.g. byte 27 gives 27 % 26 = 1, so 'b',
        /// giving 'Test_' plus 16 letters.
        /// </summary>
        static string UniqueFilename() =>
            "Test_" + string.Concat(Guid.NewGuid().ToByteArray().Select(b => (char)('a' + b % 26)));

        /// <summary>
        /// Walks the control tree depth first, yielding each control before its descendants, so
        /// dialog fields are found however deeply they are nested.
        /// </summary>
        static IEnumerable<Control> AllControls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));

        [Fact]
        public void SettingsControlCreatesACertificateThatIsStoredListedAndChosen()
        {
            string filename = UniqueFilename();
            string path = X509CertificateGenerator.GetFilePath(filename);
            var settings = new ProviderSettings { MessageSecurityMode = MessageSecurityMode.Sign, SecurityPolicy = SecurityPolicy.Basic256Sha256 };
            // Set by the timer handler and checked once the click returns; ticks counts handler
            // runs while the dialog is open and no other form is visible.
            bool okEnabled = false, messageShown = false;
            int ticks = 0;
            try
            {
                using (var control = new ServerConfigurationControl { Settings = settings })
                using (var host = new Form())
                using (var timer = new Timer { Interval = 100 })
                {
                    host.Controls.Add(control);
                    host.Show();
                    // Each tick first closes any other visible form, such as the message expected
                    // after creating, then on the first tick with the dialog fills it in, and
                    // after 300 more ticks with the dialog still open (about 30 seconds at 100 ms)
                    // closes it so the test does not wait forever.
                    timer.Tick += (s, e) =>
                    {
                        var dialog = Application.OpenForms.OfType<CreateCertificateDialog>().FirstOrDefault();
                        var other = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != dialog && f != host && f.Visible);
                        if (other != null)
                        {
                            messageShown = true;
                            other.Close();
                        }
                        else if (dialog != null && ++ticks == 1)
                        {
                            // The ++ runs only while a dialog is open, so ticks stays 0 until it
                            // appears; boxes are taken by their order in the tree, and box 0 is
                            // left as the dialog set it.
                            var boxes = AllControls(dialog).OfType<TextBox>().ToList();
                            boxes[1].Text = PASSWORD;
                            boxes[2].Text = PASSWORD;
                            boxes[3].Text = filename;
                            var ok = AllControls(dialog).OfType<Button>().Single(b => b.Text == "OK");
                            // Read before the click: filling the three boxes must already have
                            // enabled OK.
                            okEnabled = ok.Enabled;
                            // Clicked after this handler returns, so the timer can close the message box.
                            dialog.BeginInvoke((Action)ok.PerformClick);
                        }
                        else if (ticks > 300)
                        {
                            dialog?.Close();
                        }
                    };
                    timer.Start();
                    // The dialog shows while this click is in progress and the timer drives it;
                    // the flags are read only after the click has returned.
                    control.CreateCertificateButton.PerformClick();
                    Assert.True(okEnabled);
                    Assert.True(messageShown);

                    // Opening the file with the password proves it was written with that password;
                    // the matching thumbprint in the settings shows the new certificate was
                    // chosen.
                    using (var file = new X509Certificate2(path, PASSWORD))
                    {
                        Assert.True(file.HasPrivateKey);
                        Assert.Equal(file.Thumbprint, settings.ClientCertificateThumbprint);
                    }
                    Assert.Contains(X509CertificateHelper.DetermineAvailableCertificates(), c => c.Thumbprint == settings.ClientCertificateThumbprint);
                    // The list entry's text ends with the thumbprint, so EndsWith ties the
                    // selected row to the new certificate; no error may remain on the field.
                    Assert.EndsWith(settings.ClientCertificateThumbprint, (string)control.ClientCertificate.SelectedItem);
                    Assert.Equal("", control.Errors.GetError(control.ClientCertificate));
                }
            }
            finally
            {
                // Runs even when an assert fails, so neither the store entry nor the file outlives
                // the test.
                RemoveFromStore(path);
            }
        }

        /// <summary>
        /// Each row gives the password, its repetition and the filename, fed in that order, plus
        /// the field expected to carry the error and the resource name of its text; e.g. 'pw'
        /// against 'px' is marked at PasswordRepeated, and an empty filename at Filename.
        /// </summary>
        [Theory]
        [InlineData("", "pw", "Name", EEditorPosition.Password, nameof(Strings.Error_NoPassword))]
        [InlineData("pw", "", "Name", EEditorPosition.PasswordRepeated, nameof(Strings.Error_NoPasswordRepeated))]
        [InlineData("pw", "px", "Name", EEditorPosition.PasswordRepeated, nameof(Strings.Error_PasswordsDontMatch))]
        [InlineData("pw", "pw", "", EEditorPosition.Filename, nameof(Strings.Error_NoFilename))]
        [InlineData("pw", "pw", "Cert_1", EEditorPosition.Filename, nameof(Strings.Error_InvalidFilenameChar))]
        public void InvalidEntryIsMarkedAtItsFieldAndKeepsOkDisabled(string password, string repeated, string filename,
            EEditorPosition position, string messageName)
        {
            var listener = new Listener();
            var model = new CreateCertificateModel(listener);
            model.Initialize();
            model.PasswordChanged(password);
            model.PasswordRepeatedChanged(repeated);
            model.FilenameChanged(filename);

            // The text is looked up by resource name in Strings.Culture, so a row can name its
            // message with nameof.
            Assert.Equal(Strings.ResourceManager.GetString(messageName, Strings.Culture), listener.Errors[position]);
            Assert.False(listener.OkEnabled);
        }

        [Fact]
        public void FailedSavingIsShownAtOk()
        {
            string filename = UniqueFilename();
            string path = X509CertificateGenerator.GetFilePath(filename);
            // A folder where the .pfx file should go makes writing it fail.
            Directory.CreateDirectory(path);
            try
            {
                var listener = new Listener();
                var model = new CreateCertificateModel(listener);
                model.Initialize();
                model.PasswordChanged(PASSWORD);
                model.PasswordRepeatedChanged(PASSWORD);
                model.FilenameChanged(filename);
                // OK is enabled here, so the null below comes from saving, not from a refused
                // entry.
                Assert.True(listener.OkEnabled);

                Assert.Null(model.CreateCertificate());
                Assert.Equal(Strings.Error_SavingCertificate, listener.Errors[EEditorPosition.Ok]);
            }
            finally
            {
                // Removes the folder that blocked the file.
                Directory.Delete(path);
            }
        }

        /// <summary>
        /// Undoes what the UI test created: it loads the .pfx with the shared password, removes the
        /// matching certificate from the current user's personal store, then deletes the file; when
        /// no file exists there is nothing to undo and the store is not opened.
        /// </summary>
        static void RemoveFromStore(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            using (var cert = new X509Certificate2(path, PASSWORD))
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(cert);
            }
            File.Delete(path);
        }
    }
}
