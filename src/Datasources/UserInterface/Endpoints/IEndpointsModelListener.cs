/*
 * Callbacks that hand the view separate table models for endpoints and user tokens, and enable or
 * disable the Apply control.
 */
using Opc.Ua;

namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface.Endpoints
{
    public enum EEditorPosition
    {
        Undefined = 0,
        Apply
    }

    public interface IEndpointsModelListener
    {
        void SetTableModel(EndpointDescriptionTreeTableModel tableModel);
        void SetTableModel(UserTokenDescriptionTreeTableModel tableModel);
        void SetEnabled(EEditorPosition eEditorPosition, bool bEnable);
    }
}
