/*
 * Drives an OAM web login and the account loading that follows it, for a WPF view. RedirectWebURL
 * is fed each navigated URI. When it finds a callback code, it trades the code for a token, trades
 * that token for a second code and logs in with it. On any failure it resets state and returns the
 * login page URL for the browser. GetInformation runs after IsLoginSuccess is true: on a worker
 * task it fetches user, license and announcement data, sets the bindable flags in order and
 * persists the identity through AccountManager. LoadLanguageSetting applies a saved culture, while
 * ShowLoadError, ShowBrowserError and HideLoadError drive one shared error panel.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows;
using System.Threading.Tasks;
using System.Xml.Serialization;
using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.OAM;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using lanlaLia.Properties;
using AccountManager = lanlaLia.Tool.AccountManager;

namespace lanlaLia.ViewModel
{
    public class LoginOamVM : ViewModelBase
    {
        #region Constant
        /// <summary>
        /// Read from the working directory by LoadLanguageSetting; when the file is absent the UI
        /// falls back to en-US.
        /// </summary>
        private const string LangSettingsFileName = "mcsSettings.Lang.xml";
        #endregion

        #region Variables
        private bool _isLoginSuccess;
        private bool _isGetUserInfoSuccess;
        private bool _isAdminUser;
        private bool _isGetLicenseSuccess;
        private bool _isLicenseExpired;
        private bool _isGetAnnouncement;
        private string _oamToken;
        private string _oamCode;
        private Visibility _loadingTextVisibility;

        /// <summary>
        /// The error panel starts hidden and the retry button starts shown; their setters are
        /// private, so only ShowLoadError, ShowBrowserError and HideLoadError change them.
        /// </summary>
        private Visibility _loadErrorVisibility = Visibility.Collapsed;
        private Visibility _retryVisibility = Visibility.Visible;
        private string _loadErrorTitle = "";
        private string _loadErrorMessage = "";

        private string _expiredDateTimeText;
        private string _loginErrorMessage;
        /// <summary>
        /// Three states: true for a network failure, false for a server failure, and null when the
        /// panel shows a browser error rather than a load error.
        /// </summary>
        private bool? _isNetworkError;
        #endregion

        #region Constructor
        public LoginOamVM()
        {
            // Hidden rather than Collapsed keeps the loading text's layout space reserved;
            // GetInformation makes it Visible once user info has arrived.
            _loadingTextVisibility = Visibility.Hidden;
        }
        #endregion

        #region Public method
        /// <summary>
        /// Returns the URL the browser should go to next. Anything OAMCtrl.RedirectWebURL maps to a
        /// page other than about:blank is passed straight back. Otherwise the URI is checked for a
        /// login code. With no code, or after a fully successful login, the result is about:blank.
        /// A failed step returns the login page URL through SetLoginFail.
        /// </summary>
        public string RedirectWebURL(string uri)
        {
            string RetCode = OAMCtrl.RedirectWebURL(uri);
            if (RetCode != "about:blank")
            {
                return RetCode;
            }

            // 解析是否有code，辨別 callback 轉址
            string code = OAMCtrl.ParseLoginCode(uri);
            if (string.IsNullOrEmpty(code))
            {
                return RetCode;
            }

            // The steps must run in this order: Init with the code, exchange it for a token, read
            // the token back from OAMControl, exchange that token for a fresh code, then log in
            // with the fresh code; IsLoginSuccess becomes true only after the last call, and
            // GetInformation depends on it.
            try
            {
                // Cleared first so a message from an earlier failed attempt does not linger on a
                // new try.
                LoginErrorMessage = "";
                AccountManager.OAMControl.Init(code);
                OAMCode = code;

                var resp1 = AccountManager.OAMControl.ExchangeCode2Token(code);
                // A null response, data that is not TokenInfo, or an empty token all count as
                // failure; ?. turns a null response into a failed type test rather than an
                // exception.
                if (!(resp1?.ResponseData is TokenInfo tokenInfo) || string.IsNullOrEmpty(tokenInfo.data?.token))
                {
                    return SetLoginFail(resp1, "Exchange code to token fail.");
                }
                // The token is taken from OAMControl, which holds it after the exchange, not from
                // tokenInfo.
                OAMToken = AccountManager.OAMControl.OAMToken;

                var resp2 = AccountManager.OAMControl.ExchangeToken2Code(OAMToken);
                if (!(resp2?.ResponseData is CodeInfo codeInfo) || string.IsNullOrEmpty(codeInfo.data?.code))
                {
                    return SetLoginFail(resp2, "Exchange token to code fail.");
                }

                GlobalControl.OmscCtrl.LoginByOAMCode(codeInfo.data.code);
                IsLoginSuccess = true;
            }
            catch (Exception ex)
            {
                // An exception passes a null response, so the shown message falls back to the
                // generic str_OAMTokenError4 text.
                return SetLoginFail(null, "Exception:" + ex.Message);
            }
            return RetCode;
        }

        public void LoadLanguageSetting()
        {
            // Queued on the UI thread with BeginInvoke, so the method returns at once; callers
            // such as GetInformation do not wait for the culture to be applied.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The default culture is applied first, so some culture is in place before the
                // saved file is read or replaced by en-US.
                CulturesHelper.LoadCultureByString(Settings.Default.DefaultCulture.Name);

                string filePath = Path.Combine(WorkingDirectoryHelper.Instance.GetWorkingDirectory(), LangSettingsFileName);
                if (File.Exists(filePath))
                {
                    // The file holds a single serialized string, the culture name. A malformed
                    // file is logged and treated like a missing file.
                    try
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(string));
                        using (XmlReader reader = XmlReader.Create(filePath))
                        {
                            string cultureString = (string)xmlSerializer.Deserialize(reader);
                            CulturesHelper.LoadCultureByString(cultureString);
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(nameof(LoadLanguageSetting), ex.Message);
                        CulturesHelper.LoadCultureByString("en-US");
                    }
                }
                else
                {
                    CulturesHelper.LoadCultureByString("en-US");
                }
            }));
        }

        /// <summary>
        /// Resets every result flag on the calling thread, then does the network work on a pool
        /// thread. The returned task completes without faulting even when a call throws, because
        /// the lambda catches and logs. The flags are set in order, so an early return leaves the
        /// later ones false. With no user info nothing else is set. With no license,
        /// IsGetUserInforSuccess is true but the identity is never persisted.
        /// </summary>
        public Task GetInformation()
        {
            IsGetUserInforSuccess = false;
            IsGetLicenseSuccess = false;
            IsAdminUser = false;
            IsLicenseExpired = false;
            ExpiredDateTimeText = "";
            Task ret = Task.Run(() =>
            {
                // Checked when the task runs, not when GetInformation is called, so RedirectWebURL
                // must have finished successfully before then.
                if (!IsLoginSuccess)
                {
                    return;
                }

                try
                {
                    var resp1 = AccountManager.OAMControl.GetUserInfo();
                    var respUser = resp1.ResponseData as UserInfo;
                    if (respUser == null) return;

                    // 確定是否為 Administrator
                    if (string.Equals(respUser.data.omsRole, "admin", StringComparison.OrdinalIgnoreCase))
                    {
                        // The comparison ignores case, so a role of Admin or ADMIN also marks the
                        // user as administrator.
                        IsAdminUser = true;
                    }
                    IsGetUserInforSuccess = true;

                    // Load language setting
                    LoadLanguageSetting();

                    // Shown once user info has succeeded, while the license, announcement and role
                    // steps are still pending.
                    LoadingTextVisibility = Visibility.Visible;

                    var resp2 = AccountManager.OAMControl.GetLicenseInfo2();
                    var respLicense = resp2.ResponseData as LicenseInfo;
                    if (respLicense == null) return;
                    // 確定 License 是否過期
                    if (DateTimeOffset.TryParse(respLicense.data?.expiryDate, out var expiryDate) &&
                        expiryDate.UtcDateTime < DateTime.UtcNow)
                    {
                        // An expiry date that fails to parse is treated as not expired. A parsed
                        // date earlier than the current UTC time marks the license expired and
                        // stores the local date as yyyy/MM/dd for display.
                        IsLicenseExpired = true;
                        ExpiredDateTimeText = expiryDate.LocalDateTime.ToString("yyyy/MM/dd");
                        WriteLog(nameof(GetInformation), "License expired:" + respLicense.data?.expiryDate);
                    }
                    // 確認取得 License 回應結果
                    IsGetLicenseSuccess = true;

                    var announcementRes = AccountManager.OAMControl.GetUserAnnouncementStatus();
                    if (announcementRes != null && announcementRes.ResponseData != null)
                    {
                        // Set true when the call returned a response carrying data; the status
                        // value itself is not inspected here.
                        IsGetAnnouncement = true;
                    }

                    // Get OMSTrialExtension status silently
                    AccountManager.OAMControl.GetNotificationFlagOmsTrialExtension();

                    // Map OAM role string to a numeric omsRoleId
                    var roleId = new UserRoleIDData(respUser.data.omsRole);
                    roleId.oamAccountId = respUser.data.accountId;
                    if (roleId.omsRoleId == -1)
                    {
                        // OAM role not recognized - continue login without a role rather than failing login.
                        WriteLog(nameof(GetInformation), "Unrecognized omsRole:" + respUser.data.omsRole + ", continue login without a role.");
                    }
                    // Preserve the ID data for later use (what ID is actually being used).
                    AccountManager.OAMControl.CurrentRoleIDData = roleId;

                    // Persist the authenticated identity.
                    AccountManager.Instance.LoginByOAM(OAMToken, respUser, respLicense, roleId);
                }
                catch (Exception ex)
                {
                    WriteLog(nameof(GetInformation), ex.Message);
                }
            });

            return ret;
        }

        /// <summary>
        /// Show load error UI with specific message.
        /// </summary>
        public void ShowLoadError(bool isNetworkError)
        {
            // A network error shows the no-internet title with the check-network message, and any
            // other error shows the server-error pair; both keep retry visible.
            IsNetworkError = isNetworkError;
            LoadErrorTitle = FindString(isNetworkError ? "str_NoInternet" : "str_ServerError");
            LoadErrorMessage = FindString(isNetworkError ? "str_CheckNetworkAndTryAgain" : "str_TryAgainLater");
            RetryVisibility = Visibility.Visible;
            LoadErrorVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Show browser error UI (no retry - need restart).
        /// </summary>
        public void ShowBrowserError()
        {
            IsNetworkError = null;  // Not a load error
            LoadErrorTitle = FindString("str_BrowserError");
            LoadErrorMessage = FindString("str_RestartOrReinstallOms");
            RetryVisibility = Visibility.Collapsed;
            LoadErrorVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Hide load error UI.
        /// </summary>
        public void HideLoadError() => LoadErrorVisibility = Visibility.Collapsed;
        
        #endregion

        #region Property
        /// <summary>
        /// Each setter in this region compares with the stored value and raises change notification
        /// only on a real change, so repeated assignments do not refresh bindings. Properties
        /// assigned inside GetInformation raise their notifications from the worker thread.
        /// </summary>
        public bool IsLoginSuccess
        {
            get { return _isLoginSuccess; }
            set 
            {
                if (_isLoginSuccess != value)
                {
                    _isLoginSuccess = value;
                    RaisePropertyChanged(nameof(IsLoginSuccess));
                }
            }
        }

        /// <summary>
        /// The property is spelled IsGetUserInforSuccess, and bindings must use that name even
        /// though the field is _isGetUserInfoSuccess.
        /// </summary>
        public bool IsGetUserInforSuccess
        {
            get { return _isGetUserInfoSuccess; }
            set 
            {
                if (_isGetUserInfoSuccess != value)
                {
                    _isGetUserInfoSuccess = value;
                    RaisePropertyChanged(nameof(IsGetUserInforSuccess));
                }
            }
        }

        public bool IsAdminUser
        {
            get { return _isAdminUser; }
            set
            {
                if (_isAdminUser != value)
                {
                    _isAdminUser = value;
                    RaisePropertyChanged(nameof(IsAdminUser));
                }
            }
        }

        public bool IsGetLicenseSuccess
        {
            get { return _isGetLicenseSuccess; }
            set
            {
                if (_isGetLicenseSuccess != value)
                {
                    _isGetLicenseSuccess = value;
                    RaisePropertyChanged(nameof(IsGetLicenseSuccess));
                }
            }
        }

        public bool IsLicenseExpired
        {
            get { return _isLicenseExpired; }
            set 
            {
                if (_isLicenseExpired != value)
                {
                    _isLicenseExpired = value;
                    RaisePropertyChanged(nameof(IsLicenseExpired));
                }
            }
        }

        public string ExpiredDateTimeText
        {
            get { return _expiredDateTimeText; }
            set
            {
                if (_expiredDateTimeText != value)
                {
                    _expiredDateTimeText = value;
                    RaisePropertyChanged(nameof(ExpiredDateTimeText));
                }
            }
        }

        public bool IsGetAnnouncement
        {
            get { return _isGetAnnouncement; }
            set 
            {
                if (_isGetAnnouncement != value)
                {
                    _isGetAnnouncement = value;
                    RaisePropertyChanged(nameof(IsGetAnnouncement));
                }
            }
        }

        public string OAMToken
        {
            get { return _oamToken; }
            set
            {
                if (_oamToken != value)
                {
                    _oamToken = value;
                    RaisePropertyChanged(nameof(OAMToken));
                }
            }
        }

        public string OAMCode
        {
            get { return _oamCode; }
            set
            {
                if (_oamCode != value)
                {
                    _oamCode = value;
                    RaisePropertyChanged(nameof(OAMCode));
                }
            }
        }

        public string LoginErrorMessage
        {
            get { return _loginErrorMessage; }
            set
            {
                if (_loginErrorMessage != value)
                {
                    _loginErrorMessage = value;
                    RaisePropertyChanged(nameof(LoginErrorMessage));
                }
            }
        }

        public Visibility LoadingTextVisibility
        {
            get { return _loadingTextVisibility; }
            set
            {
                if (_loadingTextVisibility != value)
                {
                    _loadingTextVisibility = value;
                    RaisePropertyChanged(nameof(LoadingTextVisibility));
                }
            }
        }

        /// <summary>
        /// The error-panel properties have private setters, which keeps every change inside the
        /// Show and Hide methods.
        /// </summary>
        public Visibility LoadErrorVisibility
        {
            get => _loadErrorVisibility;
            private set
            {
                if (_loadErrorVisibility == value) return;
                _loadErrorVisibility = value;
                RaisePropertyChanged(nameof(LoadErrorVisibility));
            }
        }

        public string LoadErrorTitle
        {
            get => _loadErrorTitle;
            private set
            {
                if (_loadErrorTitle == value) return;
                _loadErrorTitle = value;
                RaisePropertyChanged(nameof(LoadErrorTitle));
            }
        }

        public Visibility RetryVisibility
        {
            get => _retryVisibility;
            private set
            {
                if (_retryVisibility == value) return;
                _retryVisibility = value;
                RaisePropertyChanged(nameof(RetryVisibility));
            }
        }

        public string LoadErrorMessage
        {
            get => _loadErrorMessage;
            private set
            {
                if (_loadErrorMessage == value) return;
                _loadErrorMessage = value;
                RaisePropertyChanged(nameof(LoadErrorMessage));
            }
        }

        public bool? IsNetworkError
        {
            get => _isNetworkError;
            private set
            {
                if (_isNetworkError == value) return;
                _isNetworkError = value;
                RaisePropertyChanged(nameof(IsNetworkError));
            }
        }
        #endregion
        #region Private Method
        /// <summary>
        /// Resets login state and returns the login page URL, which RedirectWebURL hands back so
        /// the browser restarts the login. The log line carries the RedirectWebURL method name
        /// whichever step failed.
        /// </summary>
        private string SetLoginFail(OAMResponseModel resp, string log)
        {
            IsLoginSuccess = false;
            OAMToken = "";
            LoginErrorMessage = CreateLoginErrorMessage(resp);
            WriteLog(nameof(RedirectWebURL), log + " Back to the login page.");
            return OAMCtrl.OAM_Login_Web_URL;
        }

        /// <summary>
        /// Picks a localized message from the first matching flag, checked as network error, then
        /// HTTP error, then content error. A null response, or one with no flag set, keeps
        /// str_OAMTokenError4. For an HTTP error with status 401 the result is the
        /// str_OAMTokenError3 text followed by (401).
        /// </summary>
        private string CreateLoginErrorMessage(OAMResponseModel resp)
        {
            string text = Convert.ToString(Application.Current.FindResource("str_OAMTokenError4"));

            if (resp == null)
            {
                return text;
            }

            if (resp.IsNetworkError)
            {
                text = Convert.ToString(Application.Current.FindResource("str_OAMTokenError2"));
            }
            else if (resp.IsHttpError)
            {
                text = Convert.ToString(Application.Current.FindResource("str_OAMTokenError3"));
                if (resp.HttpResponseMsg != null)
                {
                    text += string.Format("({0})", (int)resp.HttpResponseMsg.StatusCode);
                }
            }
            else if (resp.IsContentError)
            {
                text = Convert.ToString(Application.Current.FindResource("str_OAMTokenError4"));
            }

            return text;
        }

        /// <summary>
        /// FindResource throws when the key is not found, so every key passed here must exist in
        /// the application resources.
        /// </summary>
        private static string FindString(string key)
            => Convert.ToString(Application.Current.FindResource(key));

        private void WriteLog(string method, string log)
        {
            // Each message gets the <MONITOR> <LoginOamVM> [method]: prefix before it is
            // broadcast, giving for example [GetInformation]:License expired: followed by the raw
            // expiry string.
            string msg = $"<MONITOR> <LoginOamVM> [{method}]:{log}";
            SingletonCmd.Instance.BroadcastMsg(msg);
        }
        #endregion
    }
}
