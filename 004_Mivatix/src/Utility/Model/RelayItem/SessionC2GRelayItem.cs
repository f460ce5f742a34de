/*
 * Immutable record of one client-to-gateway message: when the client created it, when the cloud
 * queue took it in, its message ID and its JSON body.
 */
using System;
using Mivatix.Utility.Model.Utility;

namespace Mivatix.Utility.Model.RelayItem
{
    public class SessionC2GRelayItem
    {
        /// <summary>
        /// Client 建立這筆 request 的時間
        /// </summary>
        public DateTime ClientCreationTime { get; private set; }

        /// <summary>
        /// 雲端收到這個 message 的時間
        /// </summary>
        public DateTime AzureMsgEnqueueTime { get; private set; }

        public string AzureMsgID { get; private set; }
        public string Json { get; private set; }

        public SessionC2GRelayItem(DateTime clientCreationTime, DateTime msgEnqueueTime, string msgID, string json)
        {
            ClientCreationTime = clientCreationTime;
            AzureMsgEnqueueTime = msgEnqueueTime;
            AzureMsgID = msgID;
            Json = json;
        }

        public override string ToString()
        {
            // Both times are formatted with the yyyy-MM-dd HH:mm:ss pattern exactly as given, with
            // no time-zone conversion. The ID and the raw JSON follow, separated by commas.
            return
                "Client creation time: " + DateTimeHelper.ToString(ClientCreationTime) + ", " +
                "Enqueue time: " + DateTimeHelper.ToString(AzureMsgEnqueueTime) + ", " +
                AzureMsgID + ", " +
                Json;
        }
    }
}
