using System.Collections.Generic;
using Newtonsoft.Json;
namespace dotnet_fbdata
{
    /// <summary>
    /// Sent with app_instance_id; MPCollectByClientId is the same payload keyed by client_id instead.
    /// </summary>
    public class MPCollectByAppInstance
    {
        public string app_instance_id { get; set; }
        public List<MPCollectEvent> events { get; set; }
    }
    public class MPCollectByClientId
    {
        public string client_id { get; set; }
        public List<MPCollectEvent> events { get; set; }
    }



    public class MPCollectEvent
    {
        public string name { get; set; }
        /// <summary>
        /// Serialized as "params" to match the collection service field name.
        /// </summary>
        [JsonProperty(PropertyName = "params")]
        public Dictionary<string, string> ev_param { get; set; }

    }
}
