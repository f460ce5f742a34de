/*
 * Shared response base that adds success, error code and error info to each OMSC response.
 * JsonProperty pins the JSON key names, so renaming the C# properties keeps the wire format.
 * OmscLoginInfo adds the login data.
 */
using Newtonsoft.Json;

namespace lanlaLia.OMSC
{
    public class OmscLoginInfo : OmscResponseBase
    {
        public OmscLoginDataModel data { get; set; }
    }

    public class OmscResponseBase
    {
        public OmscResponseBase() { }

        [JsonProperty("isSuccess")]
        public bool isSuccess { get; set; }

        [JsonProperty("errorCode")]
        public int errorCode { get; set; }

        [JsonProperty("errorInfo")]
        public string errorInfo { get; set; }
    }
}
