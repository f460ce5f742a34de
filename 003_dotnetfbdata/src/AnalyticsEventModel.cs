/*
 * Holds one analytics event parsed from a JSON input line; the JSON "params" object maps to
 * ev_param, and lang_name picks the telemetry site.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace dotnet_fbdata
{
        public class AnalyticsEventModel
        {
            public string name { get; set; }
            [JsonProperty(PropertyName = "params")]
            public Dictionary<string, string> ev_param { get; set; }
            public string lang_name { get; set; }
            public long timestamp_utc { get; set; }

        }
    
}
