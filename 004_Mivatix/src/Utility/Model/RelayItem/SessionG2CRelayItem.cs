/*
 * Relay item that carries a serialized JSON string from gateway to client, along with a cloud
 * enqueue time, a message ID and an optional callback. Factor builds one from a response message
 * by serializing it and stamping a generated ID. The base class records local creation time and
 * uses the supplied display text for logging.
 */
using Mivatix.Utility.Model.Azure.IoTMessages;
using Mivatix.Utility.Model.Utility;
using System;

namespace Mivatix.Utility.Model.RelayItem
{
    public class SessionG2CRelayItem : SessionRelayItem<string>
    {
        public DateTime MsgEnqueueTime { get; private set; }
        public string CloudMessageID { get; set; }

        /// <summary>
        /// Excluded from JSON serialization, so the callback never travels with the item.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Action DoneExecution { get; set; }

        public SessionG2CRelayItem(string msg, string display, DateTime msgEnqueueTime, string cloudMessageID, Action doneExecution = null) : base(msg)
        {
            // Logging shows the display text, not the JSON body.
            CustomDataToString = _ => display;
            MsgEnqueueTime = msgEnqueueTime;
            CloudMessageID = cloudMessageID;
            DoneExecution = doneExecution;
        }

        public static SessionG2CRelayItem Factor<T>(T msg, string tag = null, Action doneExecution = null) where T : IoTMsgResponseGeneral
        {
            string json = JsonHelper.CusSerialize<T>(msg);
            string now = DateTimeHelper.ToStringFull(DateTimeHelper.GetUtcNow());
            // The ID is "M-", then the 17-digit yyyyMMddHHmmssfff UTC stamp, then a literal "0".
            // Two calls in the same millisecond therefore get the same ID.
            string cloudMessageID = "M-" + now + "0";
            string deviceTime = msg.device_time != null
                                ? DateTimeHelper.ToString((DateTime)msg.device_time)
                                : "";

            // The enqueue time is a second read of DateTime.UtcNow, so it can differ slightly from
            // the stamp in the ID.
            return new SessionG2CRelayItem(json, "regular g2c '" + tag + "', " + deviceTime +", "+ msg.message_no, 
                                                DateTime.UtcNow, cloudMessageID, doneExecution);
        }
    }
}
