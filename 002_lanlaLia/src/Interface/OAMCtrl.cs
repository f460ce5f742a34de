/*
 * Wraps a sign-in web service: it picks environment-specific sign-in, sign-up and API base
 * addresses, maps browser navigation addresses to where the embedded page should go next, and
 * pulls a login token or code out of a successful callback. An instance keeps the bearer token,
 * the login code and the last fetched user, license, announcement and notification data.
 * ExchangeCode2Token stores the token that CreateBaseRequest attaches to every later authenticated
 * call, so it (or setting OAMToken) must come first. Every request method blocks on its call and
 * reports failure through an OAMResponseModel flag rather than throwing, logging through
 * SingletonCmd.
 */
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;

namespace lanlaLia.Interface
{
    public class OAMCtrl
    {
        public const string OAM_Login_Success_URL = @"http://localhost/oam/login?status=success&token=";
        public const string OAM_Regist_Success_URL = @"http://localhost/oam/registration?status=success";
        /// <summary>
        /// Used by RedirectWebURL both as an input it recognises and as the target it returns once
        /// a login callback carrying a code has been seen.
        /// </summary>
        public const string Empty_Web_URL = @"about:blank";

        /// <summary>
        /// Sent as the x-api-key header on every request, both from CreateBaseRequest and from the
        /// two exchange calls that build their headers inline.
        /// </summary>
        public const string OAM_Header = @"YOUR_API_KEY";

        public enum EnvironmentEnums
        {
            Staging,
            QA,
            Production
        }
        /// <summary>
        /// Fixed to Production, so the three address properties below always take their Production
        /// branch and read the application settings first.
        /// </summary>
        public static EnvironmentEnums EnvironmentType { get { return EnvironmentEnums.Production; } }
        /// <summary>
        /// The Production branch looks up an appSettings entry keyed by this property's name and
        /// uses the built-in address only when that key is absent (the lookup yields null).
        /// </summary>
        public static string OAM_Login_Web_URL
        {
            get
            {
                var h = @"";
                switch (EnvironmentType)
                {
                    case EnvironmentEnums.Staging:
                        h = @"https://rd-oam.account.example/auth/signIn?type=OMSL_LOGIN&state=staging";
                        break;
                    case EnvironmentEnums.QA:
                        h = @"https://qa-oam.account.example/auth/signIn?type=OMSL_LOGIN&state=qa";
                        break;
                    case EnvironmentEnums.Production:
                        h = System.Configuration.ConfigurationManager.AppSettings[nameof(OAM_Login_Web_URL)] ?? @"https://myaccount.account.example/auth/signIn?type=OMSL_LOGIN&state=prod";
                        break;
                    default:
                        h = @"https://rd-oam.account.example/auth/signIn?type=OMSL_LOGIN&state=staging";
                        break;
                }
                return h;
            }
        }
        /// <summary>
        /// Unlike the login and API addresses, the Production sign-up address is not overridable
        /// from application settings.
        /// </summary>
        public static string OAM_Regist_Web_URL
        {
            get
            {
                var h = @"";
                switch (EnvironmentType)
                {
                    case EnvironmentEnums.Staging:
                        h = @"https://staging-oam.account.example/auth/signUp?type=OMSL_SIGNUP&state=staging";
                        break;
                    case EnvironmentEnums.QA:
                        h = @"https://qa-oam.account.example/auth/signUp?type=OMSL_SIGNUP&state=qa";
                        break;
                    case EnvironmentEnums.Production:
                        h = @"https://myaccount.account.example/auth/signUp?type=OMSL_SIGNUP&state=prod";
                        break;
                    default:
                        h = @"https://staging-oam.account.example/auth/signUp?type=OMSL_SIGNUP&state=staging";
                        break;
                }
                return h;
            }
        }
        /// <summary>
        /// Has no default branch, so an enum value outside the three cases would return the empty
        /// string and every request address built from it would be relative.
        /// </summary>
        public static string OAM_Base_URL
        {
            get
            {
                var h = @"";
                switch (EnvironmentType)
                {
                    case EnvironmentEnums.Staging:
                        h = @"https://rd-api-oam.account.example";
                        break;
                    case EnvironmentEnums.QA:
                        h = @"https://qa-api-oam.account.example";
                        break;
                    case EnvironmentEnums.Production:
                        // The appSettings key is the property name, matching how OAM_Login_Web_URL
                        // reads its override.
                        h = System.Configuration.ConfigurationManager.AppSettings[nameof(OAM_Base_URL)] ?? @"https://myaccount-api.account.example";
                        break;
                }
                return h;
            }
        }

        /// <summary>
        /// Maps an address the embedded browser is navigating to onto the address it should load
        /// instead; anything unmatched comes back unchanged. All comparisons ignore case and the
        /// checks run in order, so the first match wins.
        /// </summary>
        public static string RedirectWebURL(string strUri)
        {
            var target = new Url(strUri);
            var outUri = strUri;
            // Compares the whole string, not just the path, because the blank page has no
            // meaningful path for the later checks.
            if (string.Compare(strUri, Empty_Web_URL, true) == 0)
            {
                outUri = Empty_Web_URL;
            }
            else if (string.Compare(target.Path, "/auth/signin", true) == 0)
            {
                outUri = OAM_Login_Web_URL;
            }
            else if (string.Compare(target.Path, "/auth/signup", true) == 0)
            {
                outUri = OAM_Regist_Web_URL;
            }
            else if (string.Compare(target.Path, "/oam/login", true) == 0 &&
                     string.Compare(target.QueryParams.FirstOrDefault("status")?.ToString(), "success", true) == 0 &&
                     target.QueryParams.FirstOrDefault("code") != null)
            {
                outUri = Empty_Web_URL;
            }
            else if (string.Compare(target.Path, "/oam/login", true) == 0 &&
                     string.Compare(target.QueryParams.FirstOrDefault("status")?.ToString(), "success", true) == 0 &&
                     target.QueryParams.FirstOrDefault("token") == null)
            {
                outUri = OAM_Login_Web_URL;
            }
            else if (string.Compare(target.Path, "/oam/registration", true) == 0 &&
                     string.Compare(target.QueryParams.FirstOrDefault("status")?.ToString(), "success", true) == 0)
            {
                outUri = OAM_Login_Web_URL;
            }
            return outUri;
        }

        /// <summary>
        /// Returns the token query value only for a successful login callback; any other address,
        /// or one without a token, gives the empty string rather than null. For example, a path of
        /// /oam/login with status=SUCCESS and token=abc gives "abc", since status is compared
        /// without regard to case.
        /// </summary>
        public static string ParseLoginToken(string strUri)
        {
            var target = new Url(strUri);
            if (string.Compare(target.Path, "/oam/login", true) == 0 &&
                string.Compare(target.QueryParams.FirstOrDefault("status")?.ToString(), "success", true) == 0 &&
                target.QueryParams.FirstOrDefault("token") != null)
            {
                return target.QueryParams.FirstOrDefault("token").ToString();
            }
            return "";
        }

        /// <summary>
        /// Same rules as ParseLoginToken but for the code query value.
        /// </summary>
        public static string ParseLoginCode(string strUri)
        {
            var target = new Url(strUri);
            if (string.Compare(target.Path, "/oam/login", true) == 0 &&
                string.Compare(target.QueryParams.FirstOrDefault("status")?.ToString(), "success", true) == 0 &&
                target.QueryParams.FirstOrDefault("code") != null)
            {
                return target.QueryParams.FirstOrDefault("code").ToString();
            }
            return "";
        }



        /// <summary>
        /// Both fields start empty, so CreateBaseRequest sends an empty bearer token until
        /// ExchangeCode2Token or the OAMToken setter stores one.
        /// </summary>
        public OAMCtrl()
        {
            _oamToken = "";
            _oamCode = "";  
        }

        public OAM.UserInfo CurrentUserInformation { get; set; }

        public string CurrentUserDateFormat { get; set; }

        public OAM.LicenseInfo CurrentLicenseInformation { get; set; }

        /// <summary>
        /// Parses the license expiry string with the invariant culture; a missing license, missing
        /// data or unparseable text all give null instead of throwing.
        /// </summary>
        public DateTimeOffset? LicenseExpiryDate
        {
            get
            {
                var str = CurrentLicenseInformation?.data?.expiryDate;
                if (!DateTimeOffset.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.None, out var offset))
                {
                    return null;
                }
                else
                {
                    return offset;
                }
            }
        }

        /// <summary>
        /// False when there is no parseable expiry date, so an unknown expiry never counts as
        /// expired. Both sides are compared in UTC, so the time-zone offset in the parsed string is
        /// taken into account.
        /// </summary>
        public bool IsLicenseExpired
        {
            get
            {
                var currentUtcTime = DateTime.UtcNow;
                var expiryUtcTime = LicenseExpiryDate?.UtcDateTime;
                return expiryUtcTime.HasValue && (expiryUtcTime < currentUtcTime);
            }
        }

        private const string AdvancedTrialPlan = "plan2024_oms_advancedTrial";
        private const string AdvancedTrialExtensionPlan = "plan2024_oms_trialExtension";

        /// <summary>
        /// True when no license data has been fetched yet, or when the license is not explicitly
        /// inactive, provided the plan is neither trial plan. With data null the first clause holds
        /// and both plan comparisons see null, so the result is true.
        /// </summary>
        public bool HasLicense
        {
            get
            {
                var licenseData = CurrentLicenseInformation?.data;
                return (licenseData == null || licenseData.isActive != false)
                       && licenseData?.plan != AdvancedTrialPlan
                       && licenseData?.plan != AdvancedTrialExtensionPlan;
            }
        }

        /// <summary>
        /// True only when license data exists, is explicitly inactive, is on one of the two trial
        /// plans and its expiry has passed; any missing piece gives false. This can be true exactly
        /// when HasLicense is false for a trial plan.
        /// </summary>
        public bool IsTrialExpired
        {
            get
            {
                var licenseData = CurrentLicenseInformation?.data;
                return licenseData != null
                       && licenseData.isActive == false
                       && (licenseData?.plan == AdvancedTrialPlan || licenseData?.plan == AdvancedTrialExtensionPlan)
                       && IsLicenseExpired;
            }
        }



        public OAM.UserRoleIDData CurrentRoleIDData { get; set; }

        public bool CurrentAnnouncementStatus { get; set; }

        public OAM.GetNotificationFlagOmsTrialExtensionData CurrentNotificationFlagOmsTrialExtensionData { get; set; }

        private string _oamToken;
        private string _oamCode;

        public string OAMCode { get { return _oamCode; } set { _oamCode = value; } }
        public string OAMToken { get { return _oamToken; } set { _oamToken = value; } }



        /// <summary>
        /// Stores the code only; no request is made and the token is left as it was.
        /// </summary>
        public void Init(string code)
        {
            _oamCode = code;
        }

        /// <summary>
        /// Posts the code as a JSON body and, on success, keeps the returned token for all later
        /// authenticated requests. The token is cleared before the call, so any failure leaves it
        /// empty instead of holding a stale value.
        /// </summary>
        public OAMResponseModel ExchangeCode2Token(string code)
        {
            var resp = new OAMResponseModel();
            // Frame 1 is the caller of GetMethodName, which is this method, so log lines are
            // tagged with its name.
            var loc = GetMethodName(1);
            var reqUrl = new Url(OAM_Base_URL).AppendPathSegment("auth").AppendPathSegment("exchange-token");

            _oamToken = "";
            try
            {
                var sendData = new
                {
                    code,
                };
                WriteLog(loc, $"{reqUrl}");
                // AllowAnyHttpStatus stops non-success statuses from throwing, so the status is
                // checked below; timeouts and connection failures still throw, and because .Result
                // wraps them in an AggregateException they reach the outer catch.
                var response = reqUrl
                    .WithTimeout(5000)
                    .WithHeader("x-api-key", OAM_Header)
                    .WithHeader("User-Agent", "OMSC Web API")
                    .AllowAnyHttpStatus()
                    .PostJsonAsync(sendData, default, HttpCompletionOption.ResponseContentRead)
                    .Result;
                if (response.ResponseMessage.IsSuccessStatusCode)
                {
                    resp.HttpResponseMsg = response.ResponseMessage;
                    resp.RequestUrl = reqUrl;

                    try
                    {
                        var jsonString = response.GetStringAsync().Result;
                        resp.RawJson = jsonString;
                        var tokenInfo = JsonConvert.DeserializeObject<OAM.TokenInfo>(jsonString);
                        resp.ResponseData = tokenInfo;
                        // A body that deserialises to null or lacks data throws here and is
                        // reported as a content error; the token then stays empty from the reset
                        // above.
                        _oamToken = tokenInfo.data.token;
                        WriteLog(loc, response.ResponseMessage.ReasonPhrase ?? "");
                    }
                    catch (Exception ex)
                    {
                        resp = CreateContentErrorResp(reqUrl, ex, response.ResponseMessage);
                    }
                }
                else
                {
                    resp = CreateHttpErrorResp(reqUrl, response.ResponseMessage);
                }
            }
            catch (Exception ex)
            {
                resp = CreateNetworkErrorResp(reqUrl, ex);
            }
            return resp;
        }

        /// <summary>
        /// Mirror of ExchangeCode2Token: posts a token and returns the parsed code in ResponseData,
        /// without changing the stored token or code.
        /// </summary>
        public OAMResponseModel ExchangeToken2Code(string token)
        {
            var resp = new OAMResponseModel();
            var loc = GetMethodName(1);
            var reqUrl = new Url(OAM_Base_URL).AppendPathSegment("auth").AppendPathSegment("exchange-code");

            try
            {
                var sendData = new
                {
                    token
                };
                WriteLog(loc, $"{reqUrl}");
                var response = reqUrl
                    .WithTimeout(5000)
                    .WithHeader("x-api-key", OAM_Header)
                    .WithHeader("User-Agent", "OMSC Web API")
                    .AllowAnyHttpStatus()
                    .PostJsonAsync(sendData, default, HttpCompletionOption.ResponseContentRead)
                    .Result;
                if (response.ResponseMessage.IsSuccessStatusCode)
                {
                    resp.HttpResponseMsg = response.ResponseMessage;
                    resp.RequestUrl = reqUrl;

                    try
                    {
                        var jsonString = response.GetStringAsync().Result;
                        resp.RawJson = jsonString;
                        var codeInfo = JsonConvert.DeserializeObject<OAM.CodeInfo>(jsonString);
                        resp.ResponseData = codeInfo;
                        WriteLog(loc, response.ResponseMessage.ReasonPhrase ?? "");
                    }
                    catch (Exception ex)
                    {
                        resp = CreateContentErrorResp(reqUrl, ex, response.ResponseMessage);
                    }
                }
                else
                {
                    resp = CreateHttpErrorResp(reqUrl, response.ResponseMessage);
                }
            }
            catch (Exception ex)
            {
                resp = CreateNetworkErrorResp(reqUrl, ex);
            }
            return resp;
        }

        /// <summary>
        /// Makes two sequential calls with the stored bearer token, the user record and the
        /// web-user record, and succeeds only if both return a success status. The user record
        /// becomes CurrentUserInformation and the web record supplies CurrentUserDateFormat.
        /// </summary>
        public OAMResponseModel GetUserInfo()
        {
            var resp = new OAMResponseModel();
            var loc = GetMethodName(1);
            var reqUrl = new Url(OAM_Base_URL).AppendPathSegment("user");
            var reqWebUrl = new Url(OAM_Base_URL).AppendPathSegment("web/user");

            try
            {
                WriteLog(loc, $"{reqUrl}, {reqWebUrl}");
                var response = CreateBaseRequest(reqUrl, 5000).GetAsync(default, HttpCompletionOption.ResponseContentRead).Result;
                var webResponse = CreateBaseRequest(reqWebUrl, 5000).GetAsync(default, HttpCompletionOption.ResponseContentRead).Result;
                if (response.ResponseMessage.IsSuccessStatusCode && webResponse.ResponseMessage.IsSuccessStatusCode)
                {
                    resp.HttpResponseMsg = response.ResponseMessage;
                    resp.RequestUrl = reqUrl;

                    try
                    {
                        // The web-user body is parsed first; if it is null or has no data the
                        // date-format line throws after CurrentUserInformation is already set, and
                        // the result becomes a content error.
                        var jsonWebString = webResponse.GetStringAsync().Result;
                        var webUserData = JsonConvert.DeserializeObject<OAM.UserInfoOfWebUser>(jsonWebString);

                        var jsonString = response.GetStringAsync().Result;
                        resp.RawJson = jsonString;
                        var userInfo = JsonConvert.DeserializeObject<OAM.UserInfo>(jsonString);
                        resp.ResponseData = userInfo;
                        CurrentUserInformation = userInfo;
                        CurrentUserDateFormat = webUserData.data.formatDate;
                        WriteLog(loc, response.ResponseMessage.ReasonPhrase + " " + jsonString);
                    }
                    catch (Exception ex)
                    {
                        resp = CreateContentErrorResp(reqUrl, ex, response.ResponseMessage);
                    }
                }
                else
                {
                    // The error result is built from the first response even when only the
                    // web-user call failed.
                    resp = CreateHttpErrorResp(reqUrl, response.ResponseMessage);
                }
            }
            catch (Exception ex)
            {
                resp = CreateNetworkErrorResp(reqUrl, ex);
            }
            return resp;
        }

        /// <summary>
        /// Fetches the announcement flag and keeps its oms value in CurrentAnnouncementStatus.
        /// </summary>
        public OAMResponseModel GetUserAnnouncementStatus()
        {
            var resp = new OAMResponseModel();
            var loc = GetMethodName(1);
            var reqUrl = new Url(OAM_Base_URL).AppendPathSegment("user").AppendPathSegment("announcement");

            try
            {
                WriteLog(loc, $"{reqUrl}");
                var response = CreateBaseRequest(reqUrl, 5000).GetAsync(default, HttpCompletionOption.ResponseContentRead).Result;
                if (response.ResponseMessage.IsSuccessStatusCode)
                {
                    resp.HttpResponseMsg = response.ResponseMessage;
                    resp.RequestUrl = reqUrl;

                    try
                    {
                        var jsonString = response.GetStringAsync().Result;
                        resp.RawJson = jsonString;
                        var userAnnouncementInfo = JsonConvert.DeserializeObject<OAM.UserAnnouncementInfo>(jsonString);
                        resp.ResponseData = userAnnouncementInfo;
                        // A null body (for example the JSON literal null) leaves the previous
                        // status unchanged; a body without data still throws on the next line and
                        // becomes a content error.
                        if (userAnnouncementInfo != null)
                        {
                            CurrentAnnouncementStatus = userAnnouncementInfo.data.oms;
                        }

                        WriteLog(loc, response.ResponseMessage.ReasonPhrase ?? "");
                    }
                    catch (Exception ex)
                    {
                        resp = CreateContentErrorResp(reqUrl, ex, response.ResponseMessage);
                    }
                }
                else
                {
                    resp = CreateHttpErrorResp(reqUrl, response.ResponseMessage);
                }
            }
            catch (Exception ex)
            {
                resp = CreateNetworkErrorResp(reqUrl, ex);
            }
            return resp;
        }

        /// <summary>
        /// Reads the trial-extension notification flag and caches its data payload, keeping the
        /// previous value when the body deserialises to null.
        /// </summary>
        public OAMResponseModel GetNotificationFlagOmsTrialExtension()
        {
            var resp = new OAMResponseModel();
            var loc = GetMethodName(1);
            var reqUrl = new Url(OAM_Base_URL).AppendPathSegment("notification").AppendPathSegment("notificationFlag-oms-trial-extension");

            try
            {
                WriteLog(loc, $"{reqUrl}");
                var response = CreateBaseRequest(reqUrl, 5000).GetAsync(default, HttpCompletionOption.ResponseContentRead).Result;
                if (response.ResponseMessage.IsSuccessStatusCode)
                {
                    resp.HttpResponseMsg = response.ResponseMessage;
                    resp.RequestUrl = reqUrl;

                    try
                    {
                        var jsonString = response.GetStringAsync().Result;
                        resp.RawJson = jsonString;
                        var getNotificationFlagOmsTrialExtensionInfo = JsonConvert.DeserializeObject<OAM.GetNotificationFlagOmsTrialExtensionInfo>(jsonString);
                        resp.ResponseData = getNotificationFlagOmsTrialExtensionInfo;
                        if (getNotificationFlagOmsTrialExtensionInfo != null)
                        {
                            CurrentNotificationFlagOmsTrialExtensionData = getNotificationFlagOmsTrialExtensionInfo.data;
                        }

                        WriteLog(loc, response.ResponseMessage.ReasonPhrase ?? "");
                    }
                    catch (Exception ex)
                    {
                        resp = CreateContentErrorResp(reqUrl, ex, response.ResponseMessage);
                    }
                }
                else
                {
                    resp = CreateHttpErrorResp(reqUrl, response.ResponseMessage);
                }
            }
            catch (Exception ex)
            {
                resp = CreateNetworkErrorResp(reqUrl, ex);
            }
            return resp;
        }

        /// <summary>
        /// Posts the user's choice to the same address as the GET above, under the JSON name
        /// isAgree, and returns the parsed reply without updating
        /// CurrentNotificationFlagOmsTrialExtensionData.
        /// </summary>
        public OAMResponseModel PostNotificationFlagOmsTrialExtension(bool isAgreed)
        {
            var resp = new OAMResponseModel();
            var loc = GetMethodName(1);
            var reqUrl = new Url(OAM_Base_URL).AppendPathSegment("notification").AppendPathSegment("notificationFlag-oms-trial-extension");

            try
            {
                var sendData = new
                {
                    isAgree = isAgreed
                };
                WriteLog(loc, $"{reqUrl}");
                var response = CreateBaseRequest(reqUrl, 5000).PostJsonAsync(sendData, default, HttpCompletionOption.ResponseContentRead).Result;
                if (response.ResponseMessage.IsSuccessStatusCode)
                {
                    resp.HttpResponseMsg = response.ResponseMessage;
                    resp.RequestUrl = reqUrl;

                    try
                    {
                        var jsonString = response.GetStringAsync().Result;
                        resp.RawJson = jsonString;
                        var postNotificationFlagOmsTrialExtensionInfo = JsonConvert.DeserializeObject<OAM.PostNotificationFlagOmsTrialExtensionInfo>(jsonString);
                        resp.ResponseData = postNotificationFlagOmsTrialExtensionInfo;
                        WriteLog(loc, response.ResponseMessage.ReasonPhrase ?? "");
                    }
                    catch (Exception ex)
                    {
                        resp = CreateContentErrorResp(reqUrl, ex, response.ResponseMessage);
                    }
                }
                else
                {
                    resp = CreateHttpErrorResp(reqUrl, response.ResponseMessage);
                }

            }
            catch (Exception ex)
            {
                resp = CreateNetworkErrorResp(reqUrl, ex);
            }
            return resp;
        }


        /// <summary>
        /// Fetches the license and replaces CurrentLicenseInformation, which feeds
        /// LicenseExpiryDate, IsLicenseExpired, HasLicense and IsTrialExpired.
        /// </summary>
        public OAMResponseModel GetLicenseInfo()
        {
            var resp = new OAMResponseModel();
            var loc = GetMethodName(1);
            var reqUrl = new Url(OAM_Base_URL).AppendPathSegment("user").AppendPathSegment("license").AppendPathSegment("oms-infoV2");

            try
            {
                WriteLog(loc, $"{reqUrl}");
                var response = CreateBaseRequest(reqUrl, 5000).GetAsync(default, HttpCompletionOption.ResponseContentRead).Result;
                if (response.ResponseMessage.IsSuccessStatusCode)
                {
                    resp.HttpResponseMsg = response.ResponseMessage;
                    resp.RequestUrl = reqUrl;

                    try
                    {
                        var jsonString = response.GetStringAsync().Result;
                        resp.RawJson = jsonString;
                        var licenseInfo = JsonConvert.DeserializeObject<OAM.LicenseInfo>(jsonString);
                        resp.ResponseData = licenseInfo;
                        CurrentLicenseInformation = licenseInfo;
                        WriteLog(loc, response.ResponseMessage.ReasonPhrase ?? "");
                    }
                    catch (Exception ex)
                    {
                        resp = CreateContentErrorResp(reqUrl, ex, response.ResponseMessage);
                    }
                }
                else
                {
                    resp = CreateHttpErrorResp(reqUrl, response.ResponseMessage);
                }
            }
            catch (Exception ex)
            {
                resp = CreateNetworkErrorResp(reqUrl, ex);
            }
            return resp;
        }


        /// <summary>
        /// Same request and caching as GetLicenseInfo; it differs only in also logging the raw JSON
        /// body.
        /// </summary>
        public OAMResponseModel GetLicenseInfo2()
        {
            var resp = new OAMResponseModel();
            var loc = GetMethodName(1);
            var reqUrl = new Url(OAM_Base_URL).AppendPathSegment("user").AppendPathSegment("license").AppendPathSegment("oms-infoV2");

            try
            {
                WriteLog(loc, $"{reqUrl}");
                var response = CreateBaseRequest(reqUrl, 5000).GetAsync(default, HttpCompletionOption.ResponseContentRead).Result;
                if (response.ResponseMessage.IsSuccessStatusCode)
                {
                    resp.HttpResponseMsg = response.ResponseMessage;
                    resp.RequestUrl = reqUrl;

                    try
                    {
                        var jsonString = response.GetStringAsync().Result;
                        resp.RawJson = jsonString;
                        var licenseInfo = JsonConvert.DeserializeObject<OAM.LicenseInfo>(jsonString);
                        resp.ResponseData = licenseInfo;
                        CurrentLicenseInformation = licenseInfo;
                        WriteLog(loc, response.ResponseMessage.ReasonPhrase + " " + jsonString);
                    }
                    catch (Exception ex)
                    {
                        resp = CreateContentErrorResp(reqUrl, ex, response.ResponseMessage);
                    }
                }
                else
                {
                    resp = CreateHttpErrorResp(reqUrl, response.ResponseMessage);
                }
            }
            catch (Exception ex)
            {
                resp = CreateNetworkErrorResp(reqUrl, ex);
            }
            return resp;
        }



        /// <summary>
        /// Sends the old and new passwords in a PATCH. On success ResponseData holds the boolean
        /// true instead of parsed JSON, and the body is never read, so this method cannot produce a
        /// content error.
        /// </summary>
        public OAMResponseModel ChangePassword(string oldPw, string newPw)
        {
            var resp = new OAMResponseModel();
            var loc = GetMethodName(1);
            var reqUrl = new Url(OAM_Base_URL).AppendPathSegment("user").AppendPathSegment("change-password");
            var sendData = new
            {
                oldPassword = oldPw,
                newPassword = newPw
            };
            try
            {
                WriteLog(loc, $"{reqUrl}");
                var jsonData = JsonConvert.SerializeObject(sendData);
                var response = CreateBaseRequest(reqUrl, 5000).PatchJsonAsync(sendData, default, HttpCompletionOption.ResponseContentRead).Result;
                if (response.ResponseMessage.IsSuccessStatusCode)
                {
                    resp.HttpResponseMsg = response.ResponseMessage;
                    resp.RequestUrl = reqUrl;
                    resp.ResponseData = response.ResponseMessage.IsSuccessStatusCode;
                    WriteLog(loc, response.ResponseMessage.ReasonPhrase ?? "");
                }
                else
                {
                    resp.ResponseData = response.ResponseMessage.IsSuccessStatusCode;
                    // The result is replaced by a fresh HTTP-error model, so the ResponseData set
                    // just above does not reach the caller.
                    resp = CreateHttpErrorResp(reqUrl, response.ResponseMessage);
                }
            }
            catch (Exception ex)
            {
                resp = CreateNetworkErrorResp(reqUrl, ex);
            }
            return resp;
        }



        /// <summary>
        /// Posts with no body and the current bearer token and returns whether the status was a
        /// success; a thrown exception is logged with its message and gives false.
        /// </summary>
        public bool Logout()
        {
            var reqUrl = new Url(OAM_Base_URL).AppendPathSegment("auth").AppendPathSegment("logout");
            try
            {
                var response = CreateBaseRequest(reqUrl, 5000).PostAsync(null, default, HttpCompletionOption.ResponseContentRead).Result;
                return response.ResponseMessage.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                WriteLog(nameof(Logout), ex.Message);
            }
            return false;
        }



        /// <summary>
        /// Only the log text goes into the broadcast line; the message is prefixed with the class
        /// tag and sent through SingletonCmd.Instance.
        /// </summary>
        public static void WriteLog(string from, string method, string log)
        {
            string output = "<MONITOR> <OAMCtrl>:" + log;
            SingletonCmd.Instance.BroadcastMsg(output);
        }

        /// <summary>
        /// Builds the common authenticated request: the API key, a catch-all accept header, a fixed
        /// user agent and the stored token as an OAuth bearer header. Because AllowAnyHttpStatus is
        /// set, callers must check IsSuccessStatusCode themselves.
        /// </summary>
        private IFlurlRequest CreateBaseRequest(Url reqUrl, int timeout)
        {
            var reqData = reqUrl
                .WithTimeout(timeout)
                .WithHeader("accept", "*/*")
                .WithHeader("x-api-key", OAM_Header)
                .WithOAuthBearerToken(_oamToken)
                .WithHeader("User-Agent", "OMSC Web API")
                .AllowAnyHttpStatus();
            return reqData;
        }

        /// <summary>
        /// Frame 2 here is the public request method, since frame 0 is GetMethodName and frame 1 is
        /// this helper; the log line therefore names the method that failed. It marks a success
        /// status whose body could not be read or parsed.
        /// </summary>
        private OAMResponseModel CreateContentErrorResp(string reqUrl, Exception innEx, HttpResponseMessage resp)
        {
            var loc = GetMethodName(2);
            var result = new OAMResponseModel();
            result.IsContentError = true;
            result.InnerException = innEx;
            result.HttpResponseMsg = resp;
            var log = "Exception:" + innEx?.Message + ", HttpResponse:" + resp.ToString();
            WriteLog(loc, log);
            return result;
        }
        /// <summary>
        /// Marks a reply with a non-success status, keeping the response so callers can inspect the
        /// status code.
        /// </summary>
        private OAMResponseModel CreateHttpErrorResp(string reqUrl, HttpResponseMessage resp)
        {
            var loc = GetMethodName(2);
            var result = new OAMResponseModel();
            result.IsHttpError = true;
            result.HttpResponseMsg = resp;
            result.RequestUrl = reqUrl;
            WriteLog(loc, resp.ToString());
            return result;
        }
        /// <summary>
        /// Logs the exception and then each nested InnerException in turn, so an AggregateException
        /// from .Result also shows the real network cause. The do-while reads ex.Message before any
        /// null check, so innEx must not be null; every caller passes a caught exception.
        /// </summary>
        private OAMResponseModel CreateNetworkErrorResp(string reqUrl, Exception innEx)
        {
            var loc = GetMethodName(2);
            var result = new OAMResponseModel();
            result.RequestUrl = reqUrl;
            result.IsNetworkError = true;
            result.InnerException = innEx;
            var ex = innEx;
            do
            {
                WriteLog(loc, ex.Message);
                ex = ex.InnerException;
            } while (ex != null);
            return result;
        }



        /// <summary>
        /// Returns the name of the method a given number of frames up the stack, or an empty string
        /// when the stack is not that deep. With index 1 it names the direct caller of this method.
        /// </summary>
        private string GetMethodName(int stackFrameIdx = 2)
        {
            var callStack = new System.Diagnostics.StackTrace();
            if (callStack.FrameCount <= stackFrameIdx)
                return string.Empty;

            var fram = callStack.GetFrame(stackFrameIdx);
            var methodName = fram.GetMethod().Name;
            return methodName;
        }

        /// <summary>
        /// Instance overload used by all request methods; the method name goes in brackets so log
        /// lines show which call produced them.
        /// </summary>
        private void WriteLog(string method, string log)
        {
            string output = "<MONITOR> <OAMCtrl> [" + method + "]:" + log;
            SingletonCmd.Instance.BroadcastMsg(output);
        }

        /// <summary>
        /// Builds a LicenseInfo from embedded sample JSON describing an active standard plan;
        /// stored as CurrentLicenseInformation, it would make HasLicense true and IsTrialExpired
        /// false.
        /// </summary>
        private OAM.LicenseInfo CreateTestLicenseInfo()
        {
            string sampleJson = @"{
  ""data"": {
    ""organizationName"": ""sampleOrg"",
    ""plan"": ""plan2024_oms_standard"",
    ""planDesc"": ""Standard"",
    ""role"": ""admin"",
    ""autoRenew"": false,
    ""users"": {
      ""admin"": 1,
      ""power"": 0,
      ""user"": 0
    },
    ""storage"": {
      ""limit"": ""1073741824""
    },
    ""userLimit"": 1,
    ""deviceLimit"": 5,
    ""expiryDate"": ""2025-08-28T00:00:00.000Z"",
    ""startDate"": ""2024-08-28T00:00:00.000Z"",
    ""isActive"": true
  },
  ""version"": ""staging-v1.4.7""
}";
            var madeInfo = JsonConvert.DeserializeObject<OAM.LicenseInfo>(sampleJson);
            return madeInfo;
        }
    }

    /// <summary>
    /// Result of every request method. On success none of the three flags is set and ResponseData
    /// holds the parsed reply, or a boolean for ChangePassword; on failure exactly one flag is set
    /// by the error helper that built it.
    /// </summary>
    public class OAMResponseModel
    {
        public OAMResponseModel()
        {
        }

        public string RequestUrl { get; set; }

        public string RawJson { get; set; }

        /// <summary>
        /// Typed as dynamic because each method stores a different parsed type, so callers must
        /// know which type their call returns.
        /// </summary>
        public dynamic ResponseData { get; set; }

        public bool IsNetworkError { get; set; }

        public bool IsHttpError { get; set; }

        public bool IsContentError { get; set; }

        /// <summary>
        /// Null on network errors, since no response arrived.
        /// </summary>
        public HttpResponseMessage HttpResponseMsg { get; set; }

        /// <summary>
        /// Set for network and content errors; HTTP errors have a response but no exception.
        /// </summary>
        public Exception InnerException { get; set; }
    }
}
