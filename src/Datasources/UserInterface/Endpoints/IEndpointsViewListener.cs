/*
 * Starts from a server's endpoint list, is told which endpoint and user token rows are picked, and
 * yields the chosen configuration; rows report whether they are supported.
 */
using Opc.Ua;

namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface.Endpoints
{
    internal interface IEndpointsViewListener
    {
        void Initialize(EndpointDescriptionCollection endpoints);
        void EndpointSelected(EndpointDescriptionTreeTableModel.Node node);
        void UserTokenSelected(UserTokenDescriptionTreeTableModel.Node node);
        EndpointConfiguration EndpointConfiguration { get; }
        bool Apply();
    }
    interface ITreeTableNodeSupportedFeature
    {
        bool IsSupported { get; }
    }
}
