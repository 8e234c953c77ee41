// Stand-in for the OPC UA client stack (Opc.Ua.Client): replaces DiscoveryClient and CoreClientUtils, which ask
// a server for its endpoints; here they ask the in-process stand-in server registered under the URL.
using System;
using System.Linq;
using Opc.Ua.Server;

namespace Opc.Ua.Client
{
    public class DiscoveryClient : IDisposable
    {
        private readonly StandInServer _server;

        private DiscoveryClient(StandInServer server)
        {
            _server = server;
        }

        public static DiscoveryClient Create(Uri discoveryUrl)
        {
            return new DiscoveryClient(StandInServer.Find(discoveryUrl.AbsoluteUri));
        }

        /// <summary>
        /// Copies of the server's endpoints; profileUris is ignored.
        /// </summary>
        public EndpointDescriptionCollection GetEndpoints(StringCollection profileUris)
        {
            var endpoints = new EndpointDescriptionCollection();
            endpoints.AddRange(_server.Endpoints.Select(e => e.Copy()));
            return endpoints;
        }

        public void Dispose()
        {
        }
    }

    public static class CoreClientUtils
    {
        public const int DefaultDiscoverTimeout = 15000;

        /// <summary>
        /// With security the most secure endpoint (SignAndEncrypt before Sign), else one with mode None; the first
        /// endpoint if none fits.
        /// </summary>
        public static EndpointDescription SelectEndpoint(string discoveryUrl, bool useSecurity, int operationTimeout)
        {
            EndpointDescriptionCollection endpoints;
            using (DiscoveryClient client = DiscoveryClient.Create(new Uri(discoveryUrl)))
            {
                endpoints = client.GetEndpoints(null);
            }

            if (endpoints.Count == 0)
            {
                throw new ServiceResultException(StatusCodes.BadNotFound, "The server at " + discoveryUrl + " offers no endpoints.");
            }

            EndpointDescription selected = useSecurity
                ? endpoints.Where(e => e.SecurityMode >= MessageSecurityMode.Sign)
                    .OrderByDescending(e => e.SecurityMode)
                    .FirstOrDefault()
                : endpoints.FirstOrDefault(e => e.SecurityMode == MessageSecurityMode.None);
            return selected ?? endpoints[0];
        }
    }
}
