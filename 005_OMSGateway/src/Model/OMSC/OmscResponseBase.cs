/*
 * Declares the status fields shared by OMSC JSON replies (isSuccess, errorCode, errorInfo), which
 * typed replies such as CompanyOverviewInfo extend. OmscResponseModel carries one request's URL,
 * raw body and parsed object, with separate flags for network, HTTP and content failures plus the
 * HTTP response and exception.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;

namespace OMSGateway.Model.OMSC
{
    public class OmscResponseBase
    {
        [JsonProperty("isSuccess")]
        public bool isSuccess { get; set; }
        [JsonProperty("errorCode")]
        public int errorCode { get; set; }
        [JsonProperty("errorInfo")]
        public string errorInfo { get; set; }
    }

    public class OmscResponseModel
    {
        public string RequestUrl { get; set; }
        public string RawJson { get; set; }
        public object ResponseData { get; set; }
        public bool IsNetworkError { get; set; }
        public bool IsHttpError { get; set; }
        public bool IsContentError { get; set; }
        public HttpResponseMessage HttpResponseMsg { get; set; }
        public Exception InnerException { get; set; }
    }
}
