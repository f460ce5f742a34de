/*
 * Calls a remote web API over HTTP with Flurl, blocking on each request, and wraps every outcome
 * in an OmscResponseModel that holds either the parsed data or one of three error flags (network,
 * HTTP, content). The base and referer URLs depend on EnvironmentType, and every request sends
 * OmscToken as a CSRF header, so the token must be set before any call. GetAllDeviceData posts a
 * paged query and recurses page by page, merging later pages into the first page's list;
 * GetCompanyOverviewData is a single GET. Each failure is turned into a result by one of the
 * Create...Resp helpers, which also log through WriteLog.
 */
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;

namespace OMSGateway.Model.OMSC
{
    public class OmscCtrl
    {
        public enum EnvironmentEnums
        {
            Staging,
            QA,
            Production
        }

        private ILogger _logger;
        private JsonSerializerSettings _jsonSettings;

        public OmscCtrl()
        {
            this._logger = GlobalInstance.I.CreateLogger("OmscCtrl");
            // Both deserializations use these settings, so JSON members with no matching property
            // are skipped instead of throwing.
            this._jsonSettings = new JsonSerializerSettings()
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
            };

        }


        /// <summary>
        /// Always returns Production, so the URL switches below only ever take their Production
        /// branch.
        /// </summary>
        public static EnvironmentEnums EnvironmentType
        {
            get
            {
                return EnvironmentEnums.Production;
            }
        }

        public string OMSC_Base_URL
        {
            get
            {
                switch (OmscCtrl.EnvironmentType)
                {
                    case EnvironmentEnums.Staging:
                        return "https://webapi-staging.example";
                    case EnvironmentEnums.QA:
                        return "https://webapi-qa.example";
                    case EnvironmentEnums.Production:
                        // Only the Production base URL goes through GlobalVariable.Setting,
                        // passing the literal and the property name; every other branch returns a
                        // fixed literal.
                        return GlobalVariable.Setting("https://webapi.example", nameof(OMSC_Base_URL));
                    default:
                        return "https://webapi-staging.example";

                }
            }
        }


        public string OMSC_Referer_URL
        {
            get
            {
                switch (OmscCtrl.EnvironmentType)
                {
                    case EnvironmentEnums.Staging:
                        return "https://portal-staging.example";
                    case EnvironmentEnums.QA:
                        return "https://portal-qa.example";
                    case EnvironmentEnums.Production:
                        return "https://portal.example";
                    default:
                        return "https://portal-staging.example";
                }
            }
        }


        /// <summary>
        /// Sent as the X-CSRF-TOKEN header on every request; this class never assigns it.
        /// </summary>
        public string OmscToken { get; set; }

        /// <summary>
        /// pageIdx is zero-based, and each call asks for 100 items. Callers pass nothing and get
        /// all pages merged into one DeviceAllQueryData, or the first error met on any page.
        /// </summary>
        public OmscResponseModel GetAllDeviceData(int pageIdx = 0)
        {
            var result = new OmscResponseModel();

            Url currentMethodUrl = new Url(OMSC_Base_URL)
                .AppendPathSegment("OAM", false)
                .AppendPathSegment("PostAll_OAMByQuery", false);

            string methodName = GlobalInstance.GetMethodName(1);
            // Also used below to count how many items the pages so far have covered.
            int pageItemCount = 100;

            #region
            var paramObj = new
            {
                searchText = "",
                addFrom = "",
                isASC = true,
                pageIndex = pageIdx,
                itemCount = pageItemCount,
            };
            #endregion
            try
            {
                WriteLog(methodName, $"pageIdx:{pageIdx} {currentMethodUrl}");
                var post = JsonConvert.SerializeObject(paramObj);
                // The timeout is 5000 ms. AllowAnyHttpStatus keeps non-2xx replies from throwing,
                // so they reach the status check. Timeouts and connection failures still throw out
                // of .Result and land in the outer catch as network errors.
                IFlurlResponse response = currentMethodUrl
                    .WithTimeout(5000)
                    .WithHeader("Referer", this.OMSC_Referer_URL)
                    .WithHeader("X-CSRF-TOKEN", this.OmscToken)
                    .WithHeader("Content-Type", "application/json")
                    .AllowAnyHttpStatus()
                    .PostStringAsync(post, cancellationToken: new CancellationToken(), completionOption: HttpCompletionOption.ResponseContentRead)
                    .Result;

                // HttpResponseMsg and RequestUrl are filled in only on this success path.
                if (response.ResponseMessage.IsSuccessStatusCode)
                {
                    result.HttpResponseMsg = response.ResponseMessage;
                    result.RequestUrl = currentMethodUrl;
                    try
                    {
                        string rb = response.GetStringAsync().Result;
                        result.RawJson = rb;
                        var data = JsonConvert.DeserializeObject<DeviceAllQueryData>(rb, _jsonSettings);
                        result.ResponseData = data;
                        WriteLog(methodName, response.ResponseMessage.ReasonPhrase + ", " + rb);

                        // Example: totalCount 250. Page 0 gives currCount 100 and fetches page 1;
                        // page 1 gives 200 and fetches page 2; page 2 gives 300 and stops. Page
                        // 2's items are appended to page 1's list, then that list to page 0's, so
                        // all 250 items end up in page order.
                        int currCount = (pageIdx + 1) * pageItemCount;
                        if (data.totalCount > currCount)
                        {
                            var getAllResp = GetAllDeviceData(pageIdx + 1);
                            // If any later page fails, that page's error result is returned in
                            // place of this one. Pages already fetched are dropped, and the error
                            // passes up through every level of the recursion.
                            if (getAllResp.IsNetworkError || getAllResp.IsHttpError || getAllResp.IsContentError)
                                return getAllResp;
                            var getAllData = getAllResp.ResponseData as DeviceAllQueryData;
                            if (getAllData != null &&
                                getAllData.data != null)
                            {
                                data.data.AddRange(getAllData.data);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Reached when reading the body, parsing it, reading totalCount on a null
                        // parse result, or merging throws. The new result replaces the old one, so
                        // the RawJson and ResponseData already set are lost.
                        result = CreateContentErrorResp(currentMethodUrl, ex, response.ResponseMessage);
                    }
                }
                else
                {
                    // The body is never read for a non-success status. Only the response message
                    // and URL are kept.
                    result = CreateHttpErrorResp(currentMethodUrl, response.ResponseMessage);
                }
            }
            catch (Exception ex)
            {
                result = this.CreateNetworkErrorResp(currentMethodUrl, ex);
            }
            return result;
        }


        /// <summary>
        /// Sends one GET with no body and no paging. It uses the same headers, timeout and
        /// three-way error handling as GetAllDeviceData.
        /// </summary>
        public OmscResponseModel GetCompanyOverviewData()
        {
            var result = new OmscResponseModel();
            Url currentMethodUrl = new Url(OMSC_Base_URL)
                .AppendPathSegment("Company")
                .AppendPathSegment("GetCompanyOverviewData");

            string methodName = GlobalInstance.GetMethodName(1);
            try
            {
                WriteLog(methodName, $"{currentMethodUrl}");
                IFlurlResponse response = currentMethodUrl
                    .WithTimeout(5000)
                    .WithHeader("Referer", this.OMSC_Referer_URL)
                    .WithHeader("X-CSRF-TOKEN", this.OmscToken)
                    .WithHeader("Content-Type", "application/json")
                    .AllowAnyHttpStatus()
                    .GetAsync(cancellationToken: new CancellationToken(), completionOption: HttpCompletionOption.ResponseContentRead)
                    .Result;

                if (response.ResponseMessage.IsSuccessStatusCode)
                {
                    result.HttpResponseMsg = response.ResponseMessage;
                    result.RequestUrl = currentMethodUrl;
                    try
                    {
                        string rb = response.GetStringAsync().Result;
                        result.RawJson = rb;
                        var data = JsonConvert.DeserializeObject<CompanyOverviewInfo>(rb, _jsonSettings);
                        result.ResponseData = data;
                        WriteLog(methodName, response.ResponseMessage.ReasonPhrase + ", " + rb);
                    }
                    catch (Exception ex)
                    {
                        result = CreateContentErrorResp(currentMethodUrl, ex, response.ResponseMessage);
                    }
                }
                else
                {
                    result = CreateHttpErrorResp(currentMethodUrl, response.ResponseMessage);
                }
            }
            catch (Exception ex)
            {
                result = this.CreateNetworkErrorResp(currentMethodUrl, ex);
            }
            return result;
        }



        /// <summary>
        /// Unlike the other two helpers, it never stores reqUrl on the result. The log message
        /// combines the exception message with the response's ToString.
        /// </summary>
        private OmscResponseModel CreateContentErrorResp(string reqUrl, Exception innEx, HttpResponseMessage resp)
        {
            string methodName = GlobalInstance.GetMethodName(2);
            var result = new OmscResponseModel();
            result.IsContentError = true;
            result.InnerException = innEx;
            result.HttpResponseMsg = resp;
            string msg = "Exception:" + innEx?.Message + ", HttpResponse:" + resp.ToString();
            WriteLog(methodName, msg);
            return result;
        }


        /// <summary>
        /// Logs only the response's ToString; the response content is not read.
        /// </summary>
        private OmscResponseModel CreateHttpErrorResp(string reqUrl, HttpResponseMessage resp)
        {
            string methodName = GlobalInstance.GetMethodName(2);
            var result = new OmscResponseModel();
            result.IsHttpError = true;
            result.HttpResponseMsg = resp;
            result.RequestUrl = reqUrl;
            WriteLog(methodName, resp.ToString());
            return result;
        }

        /// <summary>
        /// innEx must not be null, because the do-while uses it before any check; both callers pass
        /// a caught exception. The loop logs every message from the outermost exception inward.
        /// This records the actual cause that .Result wraps inside an AggregateException.
        /// </summary>
        private OmscResponseModel CreateNetworkErrorResp(string reqUrl, Exception innEx)
        {
            string methodName = GlobalInstance.GetMethodName(2);
            var result = new OmscResponseModel();
            result.RequestUrl = reqUrl;
            result.IsNetworkError = true;
            result.InnerException = innEx;
            var tmp = innEx;
            do
            {
                WriteLog(methodName, tmp.Message);
                tmp = tmp.InnerException;
            } while (tmp != null);
            return result;
        }

        /// <summary>
        /// Every entry is logged at Information level, errors included, as the method name, a
        /// colon, then the message.
        /// </summary>
        private void WriteLog(string methodName, string msg)
        {
            string allMsg = methodName + ":" + msg;
            _logger.Information(allMsg);
        }
    }
}
