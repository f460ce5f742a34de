/*
 * Builds an OCHub JSON-RPC request on top of JsonRpcRequestModel. It uses UTF-8 and the same two
 * default parameters as BroadcastRequestModel, and has optional payloads for automatic port mode,
 * manual serial settings and RS232 data.
 */
using lanlaLia.Interface;
using System.Collections.Generic;
using System.Text;

namespace lanlaLia.Model
{
    public class OCHubRequestModel : JsonRpcRequestModel
    {
        public OCHubRequestModel()
        {
            // Sets the inherited ByteEncoding to UTF-8, replacing whatever the base constructor
            // chose.
            this.ByteEncoding = Encoding.UTF8;

            // This new dictionary replaces any that the base constructor set, leaving only the two
            // entries below.
            parameters = new Dictionary<string, object>();
            parameters.Add("Value", "value");
            parameters.Add("Status", "status");
        }

        public OCHubPortAutoModel PortAuto { get; set; }
        public OCHubPortManualModel PortManual { get; set; }
        public OCHubRS232Model RS232 { get; set; }
    }

    public class OCHubPortAutoModel
    {
        public string Mode { get; set; }
    }

    public class OCHubPortManualModel
    {
        public int BauRate { get; set; }
        public int Data { get; set; }
        public string Flow { get; set; }
        public int Stop { get; set;  }

        public override string ToString()
        {
            // For example, values 9600, 8, "none" and 1 give "BauRate:9600, Data:8, Flow:none,
            // Stop:1".
            string text = string.Format($"{"BauRate"}:{BauRate}, {"Data"}:{Data}, {"Flow"}:{Flow}, {"Stop"}:{Stop}");
            return text;
        }
    }
}
