/*
 * An analytics event shaped for Newtonsoft JSON: a name, string parameters written under the key
 * "params", a language name and a UTC timestamp stored as a long.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace lanlaLia.Model
{
    public class AnalyticsEventModel
    {
        public string name { get; set; }

        [JsonProperty("params")]
        public Dictionary<string, string> ev_param { get; set; }
        public string lang_name { get; set; }
        public long timestamp_utc { get; set; }
    }
}
