/*
 * Pairs a StreamToGateway message with a local IP string.
 */
using Mivatix.GRPC;

namespace Mivatix.Utility.Model.RelayItem
{
    public class SessionL2GRelayItem
    {
        public string LocalIP { get; set; }
        public StreamToGateway Data { get; set; }

        public SessionL2GRelayItem(string localIP, StreamToGateway data)
        {
            LocalIP = localIP;
            Data = data;
        }
    }
}
