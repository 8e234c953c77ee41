// Stand-in for the OPC UA client stack (Opc.Ua.Client): replaces Session, the client's connection to a server.
// It opens sessions on the in-process stand-in server and answers Read and Browse from its address space.
using System.Collections.Generic;
using System.Threading.Tasks;
using Opc.Ua.Server;

namespace Opc.Ua.Client
{
    public class Session
    {
        private AddressSpace _addressSpace;

        private Session(AddressSpace addressSpace)
        {
            _addressSpace = addressSpace;
            NamespaceUris = addressSpace.NamespaceUris;
        }

        public NamespaceTable NamespaceUris { get; }

        private AddressSpace AddressSpace =>
            _addressSpace ?? throw new ServiceResultException(StatusCodes.BadSessionClosed, "The session is closed.");

        /// <summary>
        /// Opens a session on the server at endpoint.Description.EndpointUrl with its security mode and policy;
        /// a refusal throws a ServiceResultException.
        /// </summary>
        public static Task<Session> Create(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint,
            bool updateBeforeConnect, string sessionName, uint sessionTimeout, IUserIdentity identity,
            IList<string> preferredLocales)
        {
            StandInServer server = StandInServer.Find(endpoint.Description.EndpointUrl);
            server.CheckSession(configuration, endpoint.Description, identity);
            return Task.FromResult(new Session(server.AddressSpace));
        }

        public void Close()
        {
            _addressSpace = null;
        }

        public Node ReadNode(NodeId nodeId)
        {
            return AddressSpace.Find(nodeId)
                ?? throw new ServiceResultException(StatusCodes.BadNodeIdUnknown, "Node " + nodeId + " is unknown.");
        }

        public DataValue ReadValue(NodeId nodeId)
        {
            if (!(ReadNode(nodeId) is VariableNode variable))
            {
                throw new ServiceResultException(StatusCodes.BadAttributeIdInvalid, "Node " + nodeId + " has no value.");
            }

            if ((variable.AccessLevel & AccessLevels.CurrentRead) == 0)
            {
                throw new ServiceResultException(StatusCodes.BadNotReadable, "Node " + nodeId + " is not readable.");
            }

            return new DataValue { WrappedValue = variable.Value, StatusCode = StatusCodes.Good };
        }

        /// <summary>
        /// Answers every matching reference at once, so the continuation point is always null.
        /// </summary>
        public ResponseHeader Browse(RequestHeader requestHeader, ViewDescription view, NodeId nodeToBrowse,
            uint maxResultsToReturn, BrowseDirection browseDirection, NodeId referenceTypeId, bool includeSubtypes,
            uint nodeClassMask, out byte[] continuationPoint, out ReferenceDescriptionCollection references)
        {
            Node node = ReadNode(nodeToBrowse);
            references = new ReferenceDescriptionCollection();
            // maxResultsToReturn, view and requestHeader are ignored here; in the real stack the
            // server may cap the results and return a continuation point.
            foreach (NodeReference reference in AddressSpace.GetReferences(node, browseDirection, referenceTypeId,
                         includeSubtypes))
            {
                Node target = AddressSpace.Find(reference.TargetId);
                NodeClass nodeClass = target?.NodeClass ?? NodeClass.Unspecified;
                if (nodeClassMask != 0 && ((uint)nodeClass & nodeClassMask) == 0)
                {
                    continue;
                }

                references.Add(new ReferenceDescription
                {
                    ReferenceTypeId = reference.ReferenceTypeId,
                    IsForward = reference.IsForward,
                    NodeId = reference.TargetId,
                    BrowseName = target?.BrowseName,
                    DisplayName = target?.DisplayName,
                    NodeClass = nodeClass
                });
            }

            continuationPoint = null;
            return new ResponseHeader();
        }

        /// <summary>
        /// Always refused: <see cref="Browse"/> never hands out continuation points.
        /// </summary>
        public ResponseHeader BrowseNext(RequestHeader requestHeader, bool releaseContinuationPoint,
            byte[] continuationPoint, out byte[] revisedContinuationPoint, out ReferenceDescriptionCollection references)
        {
            throw new ServiceResultException(StatusCodes.BadContinuationPointInvalid,
                "The server hands out no continuation points.");
        }
    }
}
