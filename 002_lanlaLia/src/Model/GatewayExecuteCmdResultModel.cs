/*
 * Holds one device's reply to a gateway command as Newtonsoft JSON fields (device IP, sent and
 * received text, timeout and protocol). The constructor that takes a GatewayExecuteCmdModel links
 * the reply to that request through ExecuteModel.
 */
using Newtonsoft.Json;

namespace lanlaLia.Model
{
    public class GatewayExecuteCmdResultModel
    {
        private GatewayExecuteCmdModel _executeModel;
        
        public GatewayExecuteCmdResultModel()
        {
            _executeModel = new GatewayExecuteCmdModel();
        }

        public GatewayExecuteCmdResultModel(GatewayExecuteCmdModel executeModel)
        {
            _executeModel = executeModel;
            ExecuteModel = executeModel;
        }

        /// <summary>
        /// Kept out of JSON, so only the reply fields are read or written.
        /// </summary>
        [JsonIgnore]
        public GatewayExecuteCmdModel ExecuteModel { get; set; }

        [JsonProperty("device_ip")]
        public string DeviceIP { get; set; }

        [JsonProperty("send")]
        public string Send { get; set; }

        [JsonProperty("recv")]
        public string Recv { get; set; }

        /// <summary>
        /// The JSON timeout value is an int, not a bool, so callers test it numerically.
        /// </summary>
        [JsonProperty("timeout")]
        public int IsTimeout { get; set; }

        [JsonProperty("protocol")]
        public string Protocol { get; set; }


    }
}
