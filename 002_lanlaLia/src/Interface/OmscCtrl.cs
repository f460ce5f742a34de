/*
 * Calls a remote web API over HTTP with Flurl, and converts custom command lists between the local
 * model and the API's model. LoginByOAMCode posts an OAM code anonymously and keeps the returned
 * login info and token on the instance. GetCustomCommandList and EditCustomCommandList then send
 * that token in an X-CSRF-TOKEN header with a Referer, so login has to succeed first for them to
 * carry a token. Each API call blocks on its request, waits at most 5 seconds and returns an
 * OmscResponseModel. The private helpers build that model on failure, and its flags tell network,
 * HTTP and content failures apart. Each step writes a tagged line to a shared broadcast channel.
 */
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Net.Http;
using System.Windows;
using lanlaLia.Model;
using lanlaLia.OMSC;
using lanlaLia.Tool;

namespace lanlaLia.Interface
{
    public class OmscCtrl
    {        
        /// <summary>
        /// Holds the OAM code of the last login whose response parsed. It is written only in
        /// LoginByOAMCode.
        /// </summary>
        private string _oamCode;
        private JsonSerializerSettings _jsonSettings;

        public OmscCtrl()
        {
            // These settings are shared by every deserialize call below. Null JSON values leave
            // the target member at its default, and JSON properties with no matching member are
            // skipped instead of raising an error.
            _jsonSettings = new JsonSerializerSettings()
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
        }

        #region # Enumerations

        public enum EnvironmentEnums
        {
            Staging = 0,
            QA = 1,
            Production = 2,
        }

        #endregion

        #region # Functions

        /// <summary>
        /// Fixed to Production, so both URL properties below resolve through their Production
        /// branch.
        /// </summary>
        public static OmscCtrl.EnvironmentEnums EnvironmentType
        {
            get
            {
                return OmscCtrl.EnvironmentEnums.Production;
            }
        }

        public string OMSC_Base_URL
        {
            get
            {
                switch (EnvironmentType)
                {
                    case OmscCtrl.EnvironmentEnums.Staging:
                        return "https://webapi-staging.example";
                    case OmscCtrl.EnvironmentEnums.QA:
                        return "https://webapi-qa.example";
                    case OmscCtrl.EnvironmentEnums.Production:
                        // nameof yields "OMSC_Base_URL", so the app settings key of that name
                        // overrides the base URL. The literal is used when the key is absent.
                        return System.Configuration.ConfigurationManager.AppSettings[nameof(OMSC_Base_URL)] ?? "https://webapi.example";
                    default:
                        return "https://webapi-staging.example";
                }
            }
        }

        /// <summary>
        /// Sent as the Referer header on the two token-bearing calls. Unlike the base URL, the
        /// Production value cannot be set from configuration.
        /// </summary>
        public string OMSC_Referer_URL
        {
            get
            {
                switch (EnvironmentType)
                {
                    case OmscCtrl.EnvironmentEnums.Staging:
                        return "https://portal-staging.example";
                    case OmscCtrl.EnvironmentEnums.QA:
                        return "https://portal-qa.example";
                    case OmscCtrl.EnvironmentEnums.Production:
                        return "https://portal.example";
                    default:
                        return "https://portal-staging.example";
                }
            }
        }

        public OmscLoginInfo CurrentLoginInfo { get; set; }
        /// <summary>
        /// Set by a successful login, and read into the X-CSRF-TOKEN header by the get and edit
        /// calls.
        /// </summary>
        public string OmscToken { get; set; }

        #endregion

        #region # 資料轉換

        /// <summary>
        /// Maps API items to local commands one to one, in the same order. LastUpdateTime takes the
        /// local clock at conversion, while LastUpdateUTCTime copies the server's updatedTime. A
        /// null model or null list returns the new model without setting either timestamp.
        /// </summary>
        public static CustomCommandListModel ConvertCustomCommandListModel(OmscGetCustomCommandListModel model)
        {
            var cmds = new CustomCommandListModel();

            if (model == null || model.customCommandList == null) { return cmds; }

            foreach (var item in model.customCommandList)
            {
                var command = new CustomCommandModel();
                command.Name = item.name;
                command.CommandStr = item.command;
                cmds.Items.Add(command);
            }
            cmds.LastUpdateTime = DateTime.Now;
            cmds.LastUpdateUTCTime = model.updatedTime;

            return cmds;
        }

        /// <summary>
        /// Reverse of the overload above: local commands become API entries tagged with the given
        /// type. On a null model or null Items, the returned info has no Type set.
        /// </summary>
        public static OmscSetCustomCommandListInfo ConvertCustomCommandListModel(string type, CustomCommandListModel model)
        {
            var info = new OmscSetCustomCommandListInfo();

            if (model == null || model.Items == null) { return info; }

            foreach (var item in model.Items)
            {
                var apiCmd = new OmscCustomCommandModel();
                apiCmd.name = item.Name;
                apiCmd.command = item.CommandStr;
                info.Data.Add(apiCmd);
            }
            info.Type = type;

            return info;
        }

        #endregion

        #region # IOT API

        public OmscResponseModel LoginByOAMCode(string oamCode)
        {
            var rst = new OmscResponseModel();
            var url = OMSC_Base_URL
                .AppendPathSegment("Anonymous")
                .AppendPathSegment("OAMLogin");
            var method = GlobalControl.GetMethodName();
            // Serialized to {"OAMCode":<code>,"isFormat":false}.
            var body = new { OAMCode = oamCode, isFormat = false };
            try
            {
                this.WriteLog(method, $"{url}");

                string jsonStr = JsonConvert.SerializeObject(body);
                // AllowAnyHttpStatus makes non-2xx replies come back as responses instead of
                // exceptions, so they reach the else branch. Timeouts and connection failures
                // still throw, and .Result wraps them in an AggregateException that lands in the
                // outer catch.
                var resp = url
                    .WithTimeout(5 * 1000)
                    .WithHeader("accept", "text/plain")
                    .WithHeader("Content-Type", "application/json")
                    .AllowAnyHttpStatus()
                    .PostStringAsync(jsonStr)
                    .Result;
                // RequestUrl and HttpResponseMsg are filled here only. On failure, the helpers
                // return a new model instead.
                if (resp.ResponseMessage.IsSuccessStatusCode)
                {
                    rst.HttpResponseMsg = resp.ResponseMessage;
                    rst.RequestUrl = url;
                    try
                    {
                        var json = resp.GetStringAsync().Result;
                        rst.RawJson = json;

                        var apiResp = JsonConvert.DeserializeObject<OmscLoginInfo>(json, _jsonSettings);
                        rst.ResponseData = apiResp;

                        // If the body lacks data, the next line throws into the catch below after
                        // CurrentLoginInfo has already been replaced. OmscToken and _oamCode then
                        // keep their earlier values.
                        this.CurrentLoginInfo = apiResp;
                        this.OmscToken = apiResp.data.token;
                        _oamCode = oamCode;                        

                        // Only the status reason goes to the broadcast log; the response JSON holds the token.
                        this.WriteLog(method, resp.ResponseMessage.ReasonPhrase);
                    }
                    catch (Exception ex)
                    {
                        // Replaces rst entirely, so RawJson captured before the parse failure is
                        // not returned.
                        rst = this.CreateContentErrorResp(url, ex, resp.ResponseMessage);
                    }
                }
                else
                {                    
                    rst = this.CreateHttpErrorResp(url, resp.ResponseMessage);
                }
            }
            catch (Exception ex)
            {
                rst = this.CreateNetworkErrorResp(url, ex);
            }

            return rst;
        }

        /// <summary>
        /// Plain GET with no body. On success, ResponseData holds an OmscGetCustomCommandListInfo,
        /// and the full JSON is logged along with the reason phrase.
        /// </summary>
        public OmscResponseModel GetCustomCommandList()
        {
            var rst = new OmscResponseModel();
            var url = OMSC_Base_URL
                .AppendPathSegment("Account")
                .AppendPathSegment("GetCustomizedCommand");
            var method = GlobalControl.GetMethodName();
            try
            {
                this.WriteLog(method, $"{url}");

                var resp = url
                    .WithTimeout(5 * 1000)
                    .WithHeader("Referer", OMSC_Referer_URL)
                    .WithHeader("X-CSRF-TOKEN", OmscToken)
                    .WithHeader("Content-Type", "application/json")
                    .AllowAnyHttpStatus()
                    .GetAsync()
                    .Result;
                if (resp.ResponseMessage.IsSuccessStatusCode)
                {
                    rst.HttpResponseMsg = resp.ResponseMessage;
                    rst.RequestUrl = url;
                    try
                    {
                        var json = resp.GetStringAsync().Result;
                        rst.RawJson = json;

                        // With the shared settings, unknown fields in the reply are ignored rather
                        // than failing the parse.
                        var apiResp = JsonConvert.DeserializeObject<OmscGetCustomCommandListInfo>(json, _jsonSettings);
                        rst.ResponseData = apiResp;

                        this.WriteLog(method, resp.ResponseMessage.ReasonPhrase + ", " + json);
                    }
                    catch (Exception ex)
                    {
                        rst = this.CreateContentErrorResp(url, ex, resp.ResponseMessage);
                    }
                }
                else
                {
                    rst = this.CreateHttpErrorResp(url, resp.ResponseMessage);
                }
            }
            catch (Exception ex)
            {
                rst = this.CreateNetworkErrorResp(url, ex);
            }

            return rst;
        }

        /// <summary>
        /// Posts the given info as JSON, then reads the reply without a typed model. Only its
        /// successData field is used.
        /// </summary>
        public OmscResponseModel EditCustomCommandList(OmscSetCustomCommandListInfo info)
        {
            var rst = new OmscResponseModel();
            var url = OMSC_Base_URL
                .AppendPathSegment("Account")
                .AppendPathSegment("EditCustomizedCommand");
            var method = GlobalControl.GetMethodName();
            var body = info;
            try
            {
                this.WriteLog(method, $"{url}");

                string jsonStr = JsonConvert.SerializeObject(body);
                var resp = url
                    .WithTimeout(5 * 1000)
                    .WithHeader("Referer", OMSC_Referer_URL)
                    .WithHeader("X-CSRF-TOKEN", OmscToken)
                    .WithHeader("Content-Type", "application/json")
                    .AllowAnyHttpStatus()
                    .PostStringAsync(jsonStr)
                    .Result;
                if (resp.ResponseMessage.IsSuccessStatusCode)
                {
                    rst.HttpResponseMsg = resp.ResponseMessage;
                    rst.RequestUrl = url;
                    try
                    {
                        var json = resp.GetStringAsync().Result;
                        rst.RawJson = json;

                        var apiResp = JsonConvert.DeserializeObject<dynamic>(json, _jsonSettings);
                        string successData = apiResp.successData;
                        // ResponseData becomes a DateTime parsed with the current culture. A
                        // missing or unparsable successData throws here and turns into a content
                        // error.
                        rst.ResponseData = DateTime.Parse(successData);

                        this.WriteLog(method, resp.ResponseMessage.ReasonPhrase + ", " + json);
                    }
                    catch (Exception ex)
                    {
                        rst = this.CreateContentErrorResp(url, ex, resp.ResponseMessage);
                    }
                }
                else
                {
                    rst = this.CreateHttpErrorResp(url, resp.ResponseMessage);
                }
            }
            catch (Exception ex)
            {
                rst = this.CreateNetworkErrorResp(url, ex);
            }

            return rst;
        }

        #endregion

        #region # 錯誤處理

        /// <summary>
        /// Used when the status was a success but reading or parsing the body failed. It sets
        /// IsContentError and keeps both the exception and the response.
        /// </summary>
        private OmscResponseModel CreateContentErrorResp(string reqUrl, Exception innEx, HttpResponseMessage resp)
        {
            var funcName = GlobalControl.GetMethodName(2);
            var rst = new OmscResponseModel();
            rst.IsContentError = true;
            rst.InnerException = innEx;
            rst.HttpResponseMsg = resp;

            // innEx is null-guarded, but resp is not, so callers must pass the received response
            // message. Its ToString gives the status line and headers.
            string msg = $"Exception:{innEx?.Message}, HttpResponse:{resp.ToString()}";
            this.WriteLog(funcName, msg);

            return rst;
        }

        /// <summary>
        /// Used for non-success status codes. The body is not read; only the response summary is
        /// logged.
        /// </summary>
        private OmscResponseModel CreateHttpErrorResp(string reqUrl, HttpResponseMessage resp)
        {
            var funcName = GlobalControl.GetMethodName(2);
            var rst = new OmscResponseModel();
            rst.IsHttpError = true;
            rst.HttpResponseMsg = resp;
            rst.RequestUrl = reqUrl;

            string msg = resp.ToString();
            this.WriteLog(funcName, msg);

            return rst;
        }

        /// <summary>
        /// Used when the request itself threw, so there is no response to keep.
        /// </summary>
        private OmscResponseModel CreateNetworkErrorResp(string reqUrl, Exception innEx)
        {
            var funcName = GlobalControl.GetMethodName(2);
            var rst = new OmscResponseModel();
            rst.RequestUrl = reqUrl;
            rst.IsNetworkError = true;
            rst.InnerException = innEx;

            Exception currEx = innEx;
            // Logs the outer message and then each inner one. With .Result the outer exception is
            // an AggregateException, so the real cause sits one or more levels down. innEx must be
            // non-null for the first pass.
            do
            {
                this.WriteLog(funcName, $"{currEx.Message}");
                currEx = currEx.InnerException;
            } while (currEx != null);

            return rst;
        }

        #endregion

        #region # Logging

        /// <summary>
        /// For example, a method of "Foo" and a log of "OK" broadcast "&lt;MONITOR&gt;
        /// &lt;OmscCtrl&gt; [Foo]:OK".
        /// </summary>
        private void WriteLog(string method, string log)
        {
            var msg = $"<MONITOR> <OmscCtrl> [{method}]:{log}";
            SingletonCmd.Instance.BroadcastMsg(msg);
        }

        #endregion
    }
}
