/*
 * Wraps the server's endpoint descriptions as rows for the endpoints dialog and decides for each
 * row whether it can be chosen. A row counts as supported when its security mode is one FromOpcUa
 * maps and its policy URI passes SecurityPolicy.IsSupportedSecurityPolicy.
 */
using System.Collections.Generic;
using System.Linq;
using Opc.Ua;

namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface.Endpoints
{
    /// <summary>
    /// One row per endpoint of the server, in the server's order.
    /// </summary>
    public sealed class EndpointDescriptionTreeTableModel
    {
        public EndpointDescriptionTreeTableModel(EndpointDescriptionCollection endpoints)
        {
            // ToList takes a fixed snapshot of the collection. An empty collection gives no rows,
            // and a null one throws in Select.
            Nodes = endpoints.Select(endpoint => new Node(endpoint)).ToList().AsReadOnly();
        }

        public IReadOnlyList<Node> Nodes { get; }

        public sealed class Node : ITreeTableNodeSupportedFeature
        {
            internal Node(EndpointDescription endpoint)
            {
                Endpoint = endpoint;
            }

            public EndpointDescription Endpoint { get; }

            /// <summary>
            /// Whether the mode is one that MessageSecurityMode.FromOpcUa maps.
            /// </summary>
            internal bool HasSupportedSecurityMode =>
                Endpoint.SecurityMode == Opc.Ua.MessageSecurityMode.None
                || Endpoint.SecurityMode == Opc.Ua.MessageSecurityMode.Sign
                || Endpoint.SecurityMode == Opc.Ua.MessageSecurityMode.SignAndEncrypt;

            /// <summary>
            /// Both conditions must hold: a Sign endpoint with an unknown policy URI is still
            /// greyed and blocks Apply.
            /// </summary>
            public bool IsSupported =>
                HasSupportedSecurityMode && SecurityPolicy.IsSupportedSecurityPolicy(Endpoint.SecurityPolicyUri);
        }
    }
}
