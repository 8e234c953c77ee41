/*
 * A Windows Forms dialog that collects the entries for a new client certificate and hands each
 * edit to CreateCertificateModel, which holds the entries and checks them. The model reports back
 * through ICreateCertificateModelListener, and the dialog maps each EEditorPosition onto a
 * control: it shows error marks, enables or disables OK, and displays the subject and file name.
 * The dialog builds the model with itself as the listener. The constructor calls Initialize only
 * after the controls and handlers exist, so the first values and error marks land on real
 * controls. Clicking OK asks the model for the certificate and closes the dialog only when it
 * succeeds.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface.CreateCertificate
{
    /// <summary>
    /// Asks for the password and file name of a new client certificate; once OK has created it,
    /// Thumbprint names the certificate and the dialog closes with DialogResult.OK.
    /// </summary>
    internal sealed class CreateCertificateDialog : Form, ICreateCertificateModelListener
    {
        /// <summary>
        /// Layout grid: the rows are 28 pixels apart, starting 12 pixels down. Row 4, the button
        /// row, therefore starts at 12 + 4 * 28 = 124.
        /// </summary>
        const int ROW_TOP = 12;
        const int ROW_HEIGHT = 28;
        /// <summary>
        /// Left edge of every field, which leaves room for the longest label, "Repeat password:".
        /// </summary>
        const int FIELD_LEFT = 130;

        readonly CreateCertificateModel _model;
        /// <summary>
        /// Wraps the TextChanged handlers, so that ShowFilename can set the text inside BlockEvents
        /// while the model is the one changing the value.
        /// </summary>
        readonly EventHelper _eventHelper = new EventHelper();
        readonly ErrorProvider _errorProvider;
        readonly TextBox _subjectTextBox = new TextBox { ReadOnly = true };
        readonly TextBox _passwordTextBox = new TextBox { UseSystemPasswordChar = true };
        readonly TextBox _passwordRepeatedTextBox = new TextBox { UseSystemPasswordChar = true };
        readonly TextBox _filenameTextBox = new TextBox();
        readonly Button _okButton = new Button { Text = "OK", AutoSize = true };
        /// <summary>
        /// Cancel carries its own DialogResult, so clicking it closes the dialog with no code. OK
        /// has none, so it closes the dialog only when CreateCertificate sets DialogResult.
        /// </summary>
        readonly Button _cancelButton = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };

        public CreateCertificateDialog()
        {
            _errorProvider = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };
            _model = new CreateCertificateModel(this);

            Text = "Create certificate";
            Icon = Icons.CreateCertificate;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // Four field rows plus the button row, with an 8 pixel bottom margin: 12 + 5 * 28 + 8
            // = 160 pixels high.
            ClientSize = new Size(480, ROW_TOP + 5 * ROW_HEIGHT + 8);
            AcceptButton = _okButton;
            CancelButton = _cancelButton;

            // Placed by position rather than in a TableLayoutPanel: ErrorProvider adds its marks to the
            // fields' parent, where a table would lay them out as cells. The right margin leaves room
            // for the marks.
            AddRow(0, "Subject:", _subjectTextBox);
            AddRow(1, "Password:", _passwordTextBox);
            AddRow(2, "Repeat password:", _passwordRepeatedTextBox);
            AddRow(3, "File name:", _filenameTextBox);
            // Cancel sits 40 pixels from the right edge, which lines up with the right end of the
            // fields. OK sits 8 pixels to its left on the same row.
            _cancelButton.Location = new Point(ClientSize.Width - 40 - _cancelButton.Width, ROW_TOP + 4 * ROW_HEIGHT);
            _okButton.Location = new Point(_cancelButton.Left - 8 - _okButton.Width, _cancelButton.Top);
            Controls.Add(_okButton);
            Controls.Add(_cancelButton);
            // Left of OK, as Cancel sits on its right.
            _errorProvider.SetIconAlignment(_okButton, ErrorIconAlignment.MiddleLeft);

            _passwordTextBox.TextChanged += _eventHelper.TextChanged(_model.PasswordChanged);
            _passwordRepeatedTextBox.TextChanged += _eventHelper.TextChanged(_model.PasswordRepeatedChanged);
            _filenameTextBox.TextChanged += _eventHelper.TextChanged(_model.FilenameChanged);
            _okButton.Click += (s, e) => CreateCertificate();

            // Fills the subject and the default file name and runs the first check, which disables
            // OK while the passwords are still empty.
            _model.Initialize();
        }

        public string Thumbprint { get; private set; }

        public void SetEnabled(EEditorPosition eEditorPosition, bool bEnable)
        {
            GetControl(eEditorPosition).Enabled = bEnable;
        }

        public void ShowError(EEditorPosition eEditorPosition, string stErrMsg)
        {
            // An empty message removes the mark, which is how the model clears an error.
            _errorProvider.SetError(GetControl(eEditorPosition), stErrMsg);
        }

        public void ShowSubject(string stSubject)
        {
            _subjectTextBox.Text = stSubject;
        }

        public void ShowFilename(string stFilename)
        {
            using (_eventHelper.BlockEvents())
            {
                _filenameTextBox.Text = stFilename;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _errorProvider.Dispose();
            }
            base.Dispose(disposing);
        }

        void CreateCertificate()
        {
            // On failure the model has shown the error at OK and the dialog stays open.
            string stThumbprint = _model.CreateCertificate();
            if (stThumbprint == null)
            {
                return;
            }

            Thumbprint = stThumbprint;
            MessageBox.Show(this, Strings.CertificateCreatedSuccessfully, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Setting DialogResult on a modal form closes it, so a caller of ShowDialog sees OK
            // and can then read Thumbprint.
            DialogResult = DialogResult.OK;
        }

        Control GetControl(EEditorPosition eEditorPosition)
        {
            switch (eEditorPosition)
            {
                case EEditorPosition.Password:
                    return _passwordTextBox;
                case EEditorPosition.PasswordRepeated:
                    return _passwordRepeatedTextBox;
                case EEditorPosition.Filename:
                    return _filenameTextBox;
                default:
                    // The Ok position, and any other position without a case here, maps to the OK
                    // button. The model's save error therefore appears beside OK.
                    return _okButton;
            }
        }

        void AddRow(int iRow, string stLabel, Control control)
        {
            int iTop = ROW_TOP + iRow * ROW_HEIGHT;
            // Moved down 3 pixels so the label text lines up with the text inside the box.
            Controls.Add(new Label { Text = stLabel, AutoSize = true, Location = new Point(12, iTop + 3) });
            // The field width leaves a 40 pixel right margin for the error marks: 480 - 130 - 40 =
            // 310 pixels. The control keeps its default height.
            control.Bounds = new Rectangle(FIELD_LEFT, iTop, ClientSize.Width - FIELD_LEFT - 40, control.Height);
            Controls.Add(control);
        }
    }
}
