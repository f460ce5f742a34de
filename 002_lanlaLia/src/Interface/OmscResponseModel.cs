/*
 * Holds one API call's outcome: URL, raw JSON and parsed data, or an error flag with its response
 * or exception.
 */
using System;
using System.Net.Http;

namespace lanlaLia.Interface
{
    public class OmscResponseModel
    {
        public OmscResponseModel()
        {

        }

        public string RequestUrl { get; set; }
        public string RawJson { get; set; }
        /// <summary>
        /// Holds OmscLoginInfo, OmscGetCustomCommandListInfo or DateTime, depending on the call.
        /// </summary>
        public dynamic ResponseData { get; set; }

        public bool IsNetworkError { get; set; }
        public bool IsHttpError { get; set; }
        public bool IsContentError { get; set; }

        public HttpResponseMessage HttpResponseMsg { get; set; }
        public Exception InnerException { get; set; }
    }
}
