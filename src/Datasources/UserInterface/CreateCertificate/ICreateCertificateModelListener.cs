/*
 * Callbacks through which the certificate creation logic drives its view: enabling or flagging an
 * error on a field chosen by position, and showing the subject and file name.
 */
namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface.CreateCertificate
{
    public enum EEditorPosition
    {
        Undefined = 0,
        Password,
        PasswordRepeated,
        Filename,
        Ok
    }

    public interface ICreateCertificateModelListener
    {
        void SetEnabled(EEditorPosition eEditorPosition, bool bEnable);
        void ShowError(EEditorPosition eEditorPosition, string stErrMsg);
        void ShowSubject(string stSubject);
        void ShowFilename(string stFilename);
    }
}
