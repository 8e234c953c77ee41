/*
 * Keeps the dialog's entries in a CertificateCreationConfiguration and checks every field again
 * after each change. It reports each field's error, and whether OK is enabled, to the listener.
 * Initialize must be called first: it takes the subject and the default file name from
 * X509CertificateGenerator, shows both, and runs the first check. CreateCertificate passes the
 * entries to the generator and turns any failure into an error at OK instead of throwing.
 */
using System;
using System.Linq;

namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface.CreateCertificate
{
    /// <summary>
    /// Checks the entries of the certificate creation dialog, marks each field with its error (an
    /// empty message clears it), enables OK only when all entries hold, and creates the
    /// certificate.
    /// </summary>
    internal sealed class CreateCertificateModel : ICreateCertificateViewListener
    {
        readonly ICreateCertificateModelListener _listener;

        public CreateCertificateModel(ICreateCertificateModelListener listener)
        {
            _listener = listener;
        }

        /// <summary>
        /// The passwords start as empty strings, so the checks fail until the user types them.
        /// </summary>
        public CertificateCreationConfiguration CertificateCreationConfiguration { get; } = new CertificateCreationConfiguration
        {
            Password = string.Empty,
            PasswordRepeated = string.Empty
        };

        public void Initialize()
        {
            CertificateCreationConfiguration.Subject = X509CertificateGenerator.Subject;
            CertificateCreationConfiguration.Filename = X509CertificateGenerator.DefaultFilename;
            _listener.ShowSubject(CertificateCreationConfiguration.Subject);
            _listener.ShowFilename(CertificateCreationConfiguration.Filename);
            Check();
        }

        public void PasswordChanged(string stPassword)
        {
            CertificateCreationConfiguration.Password = stPassword;
            Check();
        }

        public void PasswordRepeatedChanged(string stPassword)
        {
            CertificateCreationConfiguration.PasswordRepeated = stPassword;
            Check();
        }

        public void FilenameChanged(string stFilename)
        {
            CertificateCreationConfiguration.Filename = stFilename;
            Check();
        }

        /// <summary>
        /// Returns the thumbprint of the created certificate, or null after showing
        /// Error_SavingCertificate at OK when creating or saving it failed.
        /// </summary>
        internal string CreateCertificate()
        {
            try
            {
                var config = CertificateCreationConfiguration;
                return X509CertificateGenerator.CreateCertificate(config.Subject, config.Password, config.Filename).Thumbprint;
            }
            catch (Exception)
            {
                _listener.ShowError(EEditorPosition.Ok, Strings.Error_SavingCertificate);
                return null;
            }
        }

        void Check()
        {
            // All three checks run on every change. Editing Password therefore also updates the
            // mismatch mark on the repeated field, for example when "abc" and "abc" become "abcd"
            // and "abc".
            string stPasswordError = CheckPassword();
            string stPasswordRepeatedError = CheckPasswordRepeated();
            string stFilenameError = CheckFilename();

            _listener.ShowError(EEditorPosition.Password, stPasswordError);
            _listener.ShowError(EEditorPosition.PasswordRepeated, stPasswordRepeatedError);
            _listener.ShowError(EEditorPosition.Filename, stFilenameError);
            // Clears any earlier save error at OK as soon as the user edits anything.
            _listener.ShowError(EEditorPosition.Ok, string.Empty);
            _listener.SetEnabled(EEditorPosition.Ok,
                stPasswordError.Length == 0 && stPasswordRepeatedError.Length == 0 && stFilenameError.Length == 0);
        }

        string CheckPassword()
        {
            if (string.IsNullOrEmpty(CertificateCreationConfiguration.Password))
            {
                return Strings.Error_NoPassword;
            }

            return string.Empty;
        }

        string CheckPasswordRepeated()
        {
            if (string.IsNullOrEmpty(CertificateCreationConfiguration.PasswordRepeated))
            {
                return Strings.Error_NoPasswordRepeated;
            }

            // An ordinal, case-sensitive comparison, so "Secret" and "secret" count as a mismatch.
            if (CertificateCreationConfiguration.PasswordRepeated != CertificateCreationConfiguration.Password)
            {
                return Strings.Error_PasswordsDontMatch;
            }

            return string.Empty;
        }

        string CheckFilename()
        {
            if (string.IsNullOrEmpty(CertificateCreationConfiguration.Filename))
            {
                return Strings.Error_NoFilename;
            }

            // An empty name is reported before this point, because All would be true for an empty
            // string.
            if (!CertificateCreationConfiguration.Filename.All(IsValidFilenameChar))
            {
                return Strings.Error_InvalidFilenameChar;
            }

            return string.Empty;
        }

        static bool IsValidFilenameChar(char c)
        {
            // Only ASCII letters and underscores are accepted. "client_cert" passes, but "cert1"
            // and "cert.pfx" fail because of the digit and the dot.
            return ('A' <= c && c <= 'Z') || ('a' <= c && c <= 'z') || c == '_';
        }
    }
}
