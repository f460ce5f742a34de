/*
 * Relay item that wraps a StreamFromGateway message with a message ID; logging formats it through
 * GRpcMessageHelper.
 */
using Mivatix.GRPC;
using Mivatix.Utility.Model.gRPC.Utilities;

namespace Mivatix.Utility.Model.RelayItem
{
    public class SessionG2LRelayItem : SessionRelayItem<StreamFromGateway>
    {
        public string AzureMsgID { get; private set; }

        public SessionG2LRelayItem(StreamFromGateway data, string azureMsgID) : base(data)
        {
            // The lambda ignores its argument and formats the constructor's data. That is the same
            // object as Data, because Data is set only here.
            CustomDataToString = (d) => GRpcMessageHelper.ToString(data);
            AzureMsgID = azureMsgID;
        }
    }
}
