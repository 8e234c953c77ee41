/*
 * Receives password, repeated password and file name edits from the certificate view and exposes
 * the collected certificate configuration.
 */
namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface.CreateCertificate
{
    interface ICreateCertificateViewListener
    {
        void Initialize();
        void PasswordChanged(string stPassword);
        void PasswordRepeatedChanged(string stPassword);
        void FilenameChanged(string stFilename);
        CertificateCreationConfiguration CertificateCreationConfiguration { get; }
    }
}
