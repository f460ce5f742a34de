/*
 * Hosts the OAM web login page in a WebView2 control and closes the dialog once login, license and
 * user information all succeed. OnContentRendered creates the browser environment, the
 * initialization handler hooks the core events, and NavigateTo starts a page-load watch. The
 * watch's timer polls the page with PageReadyScript until the body has text and then reveals the
 * hidden browser, or reports a timeout after 30 seconds. NavigationStarting asks the view model
 * whether to rewrite or cancel each navigation and fetches account information after login
 * succeeds, while NavigationCompleted routes failures to the in-dialog error screens and sets
 * DialogResult. The watch fields are shared state that StartPageLoadWatch resets and the event
 * handlers read, and continuations from background tasks go back through the Dispatcher before
 * they touch them.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.OMSC;
using lanlaLia.Properties;
using lanlaLia.Tool;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
    /// <summary>
    /// LoginOamDialog.xaml 的互動邏輯
    /// </summary>
    public partial class LoginOamDialog : Window
    {
        // 記錄網頁資源載入耗時；網頁本文出現內容後才顯示網頁，超過 PageLoadTimeout 視為載入失敗
        // 網頁就緒 = 文件本文已有非空白文字內容
        private const string PageReadyScript = "!!document.body && document.body.innerText.trim().length > 0";

        /// <summary>
        /// Measured from the stopwatch Restart in StartPageLoadWatch; at 30 s HandlePageLoadTimeout
        /// stops the load and shows an error. With the 250 ms check interval that is up to 120
        /// ticks per navigation.
        /// </summary>
        private static readonly TimeSpan PageLoadTimeout = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan PageLoadCheckInterval = TimeSpan.FromMilliseconds(250);
        /// <summary>
        /// A response is logged only when the page is already shown and at least 1 s passed since
        /// the previous one; e.g. previous at 2000 ms and next at 3200 ms gives a 1200 ms gap
        /// entry.
        /// </summary>
        private static readonly TimeSpan ResourceGapLogThreshold = TimeSpan.FromSeconds(1);

        private LoginOamVM _vm;
        /// <summary>
        /// Set by Retry so that the NavigationCompleted of the about:blank page starts the real
        /// navigation to the login URL instead of going through normal handling.
        /// </summary>
        private bool _isClearingForRetry = false;

        /// <summary>
        /// Created on the first watched navigation and reused; its enabled state is what
        /// IsPageLoadWatching reports, so stopping it ends the watch for every check.
        /// </summary>
        private DispatcherTimer _pageLoadTimer;
        private readonly Stopwatch _pageLoadWatch = new Stopwatch();
        /// <summary>
        /// _isContentStarted holds CheckPageReady back until non-error content begins loading;
        /// _isDocumentCompleted decides on timeout whether the network or the server error screen
        /// is shown.
        /// </summary>
        private bool _isContentStarted = false;
        private bool _isDocumentCompleted = false;
        /// <summary>
        /// Keeps script checks from overlapping, since timer ticks and WebView2 events can all call
        /// CheckPageReady while an ExecuteScriptAsync is still pending.
        /// </summary>
        private bool _isCheckingPageReady = false;
        private int _resourceCount = 0;
        private string _pageLoadUri = "";
        private string _lastResourceUri = "";
        private TimeSpan _lastResourceElapsed = TimeSpan.Zero;
        /// <summary>
        /// True only between a page becoming ready and the next StopPageLoadWatch; it enables the
        /// resource gap log and the one-time summary.
        /// </summary>
        private bool _isPageShown = false;

        private string PageLoadElapsedLog
        {
            // Appended to log lines; empty once the timer has stopped, so events after the watch
            // ends carry no elapsed time.
            get { return this.IsPageLoadWatching ? $", {_pageLoadWatch.ElapsedMilliseconds}ms" : ""; }
        }

        private bool IsPageLoadWatching
        {
            get { return (_pageLoadTimer != null) && (_pageLoadTimer.IsEnabled); }
        }

        private Window MessageDialogOwner
        {
            // MessageDialog gets a null owner while this window is not yet visible, so a hidden
            // window is never passed as owner.
            get { return this.IsVisible ? this : null; }
        }

        public LoginOamDialog()
        {
            InitializeComponent();
            _vm = new LoginOamVM();
            this.DataContext = _vm;
            // Kept collapsed until CheckPageReady finds body text, so the user does not see a
            // blank or half-rendered page.
            WV_OamBrowser.Visibility = Visibility.Collapsed; // 網頁就緒前先不顯示
        }

        /// <summary>
        /// Set by the caller before showing. In relogin mode the app-running check and the 300 ms
        /// wait are skipped, and the custom command lists are downloaded once the info fetch
        /// starts.
        /// </summary>
        public bool IsReloginMode { get; set; }

        protected override async void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            string browserDataPath = WorkingDirectoryHelper.Instance.GetRootDataDirectory();
            // 若無法產生對應的 WebView2 使用者資料夹则会产生错误
            try
            {
                // The environment is awaited without blocking the UI thread. A failure from a user data folder
                // that cannot be created lands in the catch below.
                var cenv = await CoreWebView2Environment.CreateAsync(null, browserDataPath);
                // The continuation has no scheduler and may run off the UI thread, so all control
                // access goes back through BeginInvoke. A fault or a null CoreWebView2 shows the
                // browser error screen instead of navigating.
                WV_OamBrowser.EnsureCoreWebView2Async(cenv).ContinueWith((x) =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (x.IsFaulted || WV_OamBrowser.CoreWebView2 == null)
                        {
                            this.ShowBrowserError(Convert.ToString(x.Exception?.GetBaseException()?.Message));
                            return;
                        }
                        WV_OamBrowser.CoreWebView2.Settings.IsPasswordAutosaveEnabled = true;
                        // First watched navigation; NavigateTo starts the load timer before it
                        // sets Source.
                        this.NavigateTo(OAMCtrl.OAM_Login_Web_URL);
                    }));
                });
            }
            catch (Exception exception)
            {
                this.ShowBrowserError(exception.GetBaseException().Message);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Stops the timer so that no Tick runs against a closed window, and writes the summary
            // if a page was shown.
            this.StopPageLoadWatch("close");
        }

        /// <summary>
        /// On failure only a log line is written here; the error screen comes from the continuation
        /// in OnContentRendered.
        /// </summary>
        private void On_WV_OamBrowser_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (!e.IsSuccess || WV_OamBrowser.CoreWebView2 == null)
            {
                this.WriteLog("InitializationCompleted", $"Failed, " + Convert.ToString(e.InitializationException?.GetBaseException()?.Message));
                return;
            }
            WV_OamBrowser.CoreWebView2.ContentLoading += On_CoreWebView2_ContentLoading;
            WV_OamBrowser.CoreWebView2.DOMContentLoaded += On_CoreWebView2_DOMContentLoaded;
            WV_OamBrowser.CoreWebView2.ProcessFailed += On_CoreWebView2_ProcessFailed;
            WV_OamBrowser.CoreWebView2.WebResourceResponseReceived += On_CoreWebView2_WebResourceResponseReceived;
            // Clears local storage left in the persistent user data folder from an earlier
            // session; the task is not awaited.
            WV_OamBrowser.CoreWebView2.Profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.LocalStorage);
        }

        private void On_CoreWebView2_ContentLoading(object sender, CoreWebView2ContentLoadingEventArgs e)
        {
            this.WriteLog("ContentLoading", $"id:{e.NavigationId}, isErrorPage:{e.IsErrorPage}{this.PageLoadElapsedLog}");
            // Error pages do not count as the start of content, so an error page never passes the
            // ready check and the watch runs on to an error or a timeout.
            if (e.IsErrorPage)
            {
                return;
            }
            _isContentStarted = true;
            this.CheckPageReady();
        }

        private void On_CoreWebView2_DOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            this.WriteLog("DOMContentLoaded", $"id:{e.NavigationId}{this.PageLoadElapsedLog}");
            this.CheckPageReady();
        }

        private void On_CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            this.WriteLog("ProcessFailed", $"{e.ProcessFailedKind}, reason:{e.Reason}, exitCode:{e.ExitCode}, process:{e.ProcessDescription}");
        }

        private void On_CoreWebView2_WebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            // Elapsed comes from the page-load stopwatch, so after a Restart the gap to the first
            // resource equals its time since the navigation began.
            TimeSpan elapsed = _pageLoadWatch.Elapsed;
            TimeSpan gap = elapsed - _lastResourceElapsed;
            if (_isPageShown && gap >= ResourceGapLogThreshold)
            {
                this.WriteLog("ResourceGap", $"{(int)gap.TotalMilliseconds}ms since the previous one, at {(int)elapsed.TotalMilliseconds}ms, " +
                    $"http:{e.Response?.StatusCode}, {TrimUri(e.Request.Uri)}");
            }
            // Counters update for every response, including those before the page is shown, so
            // summaries and timeout logs include them.
            _resourceCount++;
            _lastResourceElapsed = elapsed;
            _lastResourceUri = TrimUri(e.Request.Uri);
        }

        private void On_WV_OamBrowser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            this.WriteLog("NavigationStarting", $"URL:{e.Uri}, id:{e.NavigationId}, redirected:{e.IsRedirected}");
            // The view model maps the URL. A different result cancels the navigation and redirects
            // below, and in the login-success branch it is the completed page shown after the
            // information loads.
            var redirecUri = _vm.RedirectWebURL(e.Uri);
            // Once login has succeeded, any real navigation is cancelled and replaced by fetching
            // license and user information; about:blank is let through so Retry still works.
            if (_vm.IsLoginSuccess && e.Uri != "about:blank")
            {
                WV_OamBrowser.Visibility = Visibility.Hidden; // 隱藏 OAM 網頁畫面
                e.Cancel = true;
                //清掉 LocalStorage
                WV_OamBrowser.CoreWebView2.Profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.LocalStorage);
                // The continuation of GetInformation runs off the UI thread, hence
                // Dispatcher.Invoke. The dialog moves to the completed page only when both fetches
                // succeed; otherwise ShowGetInfoError clears IsLoginSuccess before the user is
                // sent back to login.
                var task = _vm.GetInformation()
                    .ContinueWith(x =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            if (_vm.IsGetLicenseSuccess && _vm.IsGetUserInforSuccess)
                            {
                                this.WriteLog("NavigationStarting", $"All success, redirect to completed page" + redirecUri);
                                WV_OamBrowser.Source = new Uri(redirecUri); //跳轉到結束頁面.
                            }
                            else
                            {
                                this.WriteLog("NavigationStarting", $"Show error dialog and navigate to login page.");
                                this.ShowGetInfoError();
                                this.NavigateTo(OAMCtrl.OAM_Login_Web_URL); //跳轉到登入頁面.
                            }
                        });
                    });
                // At start the data folder is not set nor the settings loaded yet: the main window
                // runs the download once they are (MainWindow2.Window_Loaded).
                if (this.IsReloginMode)
                {
                    // Not awaited; it runs alongside GetInformation without waiting for it.
                    DownloadCustomCommandLists();
                }
                return;
            }
            if (redirecUri != e.Uri) //若網址轉換後與原網址不同, 則取消原本跳轉, 並跳轉到指徎另外網頁
            {
                e.Cancel = true;
                // An empty LoginErrorMessage means a plain redirect; otherwise the error is shown
                // and cookies and local storage are cleared before redirecting.
                if (string.IsNullOrEmpty(_vm.LoginErrorMessage))
                {
                    this.NavigateTo(redirecUri);
                }
                else
                {
                    this.ShowLoginErrorAndBackToLogin(redirecUri);
                }
            }
        }

        /// <summary>
        /// The custom command list refresh runs independently of the info fetch and is not
        /// awaited. A stored list is replaced only when the fetched one has a strictly later
        /// LastUpdateUTCTime, so the user's settings (in the data folder) must be loaded first.
        /// </summary>
        public static void DownloadCustomCommandLists()
        {
            // Runs on the thread pool so the blocking GetCustomCommandList call does not hold up
            // the UI; the returned task is not kept.
            Task.Run(() =>
            {
                OmscResponseModel result = GlobalControl.OmscCtrl.GetCustomCommandList();
                OmscGetCustomCommandListInfo successPackage = result.ResponseData as OmscGetCustomCommandListInfo;
                // A response of another type, or one without successData, leaves both stored lists
                // unchanged.
                if (successPackage != null && successPackage.successData != null)
                {
                    CustomCommandListModel newOCHubCityList = OmscCtrl.ConvertCustomCommandListModel(successPackage.successData.ochubData);
                    CustomCommandListModel newGatewayCityList = OmscCtrl.ConvertCustomCommandListModel(successPackage.successData.gatewayData);
                    if (newOCHubCityList != null && newOCHubCityList.Items != null)
                    {
                        // Only a strictly later time replaces the stored list; if both carry the
                        // same UTC time, nothing is saved.
                        if (newOCHubCityList.LastUpdateUTCTime > SettingsManager.Instance.GetOCHubCustomCommandList().LastUpdateUTCTime)
                        {
                            SettingsManager.Instance.SaveOCHubCustomCommandList(newOCHubCityList);
                        }
                    }
                    if (newGatewayCityList != null && newGatewayCityList.Items != null)
                    {
                        if (newGatewayCityList.LastUpdateUTCTime > SettingsManager.Instance.GetGeneralCustomCommandList().LastUpdateUTCTime)
                        {
                            // The gateway list is the general one (MainVM.CustomCommandColle).
                            SettingsManager.Instance.SaveGeneralCustomCommandList(newGatewayCityList);
                        }
                    }

                }
            });
        }

        private void On_WV_OamBrowser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            this.WriteLog("NavigationCompleted", $"URL:{WV_OamBrowser.Source.ToString()}, id:{e.NavigationId}, success:{e.IsSuccess}, " +
                $"status:{e.WebErrorStatus}, http:{e.HttpStatusCode}{this.PageLoadElapsedLog}");
            // Recorded before any early return, so a later timeout can tell a stalled document
            // (network error) from one that completed but never showed text (server error).
            _isDocumentCompleted = e.IsSuccess;
            if (_isClearingForRetry)
            {
                _isClearingForRetry = false;
                //清除網頁後的跳轉動作
                this.Dispatcher.BeginInvoke(new Action(() => this.NavigateTo(OAMCtrl.OAM_Login_Web_URL)));
                return;
            }
            if (!e.IsSuccess)
            {
                // Cancelled navigations come from e.Cancel in NavigationStarting and from stopped
                // loads, and they do not show an error screen.
                if (e.WebErrorStatus == CoreWebView2WebErrorStatus.OperationCanceled)
                {
                    return;
                }
                this.ShowLoadError(IsNetworkError(e.WebErrorStatus), Convert.ToString(e.WebErrorStatus));
                return;
            }
            // A completed load with a 5xx status goes to the server error screen; other statuses
            // such as 4xx still go through the ready check.
            if (e.HttpStatusCode >= 500)
            {
                this.ShowLoadError(false, $"HTTP {e.HttpStatusCode}");
                return;
            }
            // The DialogResult != true test keeps a later completion from closing the dialog again
            // after it has already succeeded.
            if (_vm.IsLoginSuccess && _vm.IsGetLicenseSuccess && _vm.IsGetUserInforSuccess && (this.DialogResult != true))
            {
                this.Cursor = Cursors.Wait;
                var isAllSuccess = false;
                if (!this.IsReloginMode)
                {
                    // Outside relogin mode, when App.CheckAppRunning returns true, the dialog
                    // closes with false.
                    isAllSuccess = App.CheckAppRunning();
                    if (isAllSuccess)
                    {
                        this.WriteLog("NavigationCompleted", $"The app is already running, close the login dialog.");
                        this.Cursor = Cursors.Arrow;
                        this.DialogResult = false; //程式已在執行, 自動關閉登入畫面
                        return;
                    }
                }
                isAllSuccess = _vm.IsLoginSuccess;
                if (isAllSuccess)
                {
                    if (!this.IsReloginMode)
                    {
                        // Blocks the UI thread for 300 ms before closing; SpinUntil with a
                        // predicate that never holds just waits out the timeout.
                        System.Threading.SpinWait.SpinUntil(() => false, 300);
                    }
                    this.DialogResult = true; //啟動成功, 自動關閉登入畫面
                }
                this.Cursor = Cursors.Arrow;
            }
            else if (_vm.IsLoginSuccess)
            {
                // Login succeeded but the information is still pending or failed, so the OAM page
                // stays hidden.
                WV_OamBrowser.Visibility = Visibility.Hidden; // 隱藏 OAM 網頁畫面
            }
            else
            {
                // Normal pages go to the ready check; DOMContentLoaded or the timer may already
                // have started one, which the pending flag absorbs.
                this.CheckPageReady();
            }
        }

        private void On_Retry_Click(object sender, RoutedEventArgs e)
        {
            this.WriteLog("Retry", OAMCtrl.OAM_Login_Web_URL);
            // The error screen is hidden first, and the browser is revealed again only after the
            // new load passes the ready check.
            _vm.HideLoadError();
            _isClearingForRetry = true;
            // 導向空白頁完成後會觸發NavigationCompleted事件
            this.NavigateTo("about:blank");
        }

        private void NavigateTo(string uri)
        {
            // about:blank is used only to clear the page for Retry, so no timer runs for it.
            if (!string.Equals(uri, "about:blank", StringComparison.OrdinalIgnoreCase))
            {
                this.StartPageLoadWatch(uri); // 空白頁不監看載入
            }
            // A case-insensitive match with the current Source reloads the page instead of
            // assigning the same URL again, e.g. when retrying the login URL after a failure.
            if (WV_OamBrowser.Source != null && string.Compare(WV_OamBrowser.Source.ToString(), uri, true) == 0)
            {
                WV_OamBrowser.Reload();
            }
            else
            {
                WV_OamBrowser.Source = new Uri(uri); //跳轉到登入頁面.
            }
        }

        private void ShowLoginErrorAndBackToLogin(string redirecUri)
        {
            var errMsg = _vm.LoginErrorMessage;
            // Cleared before the message shows, so the next redirect to this URL takes the plain
            // navigation path instead of showing the error again.
            _vm.LoginErrorMessage = "";
            this.WriteLog("ShowLoginErrorAndBackToLogin", errMsg ?? "");
            //清掉 Cookie 及 LocalStorage, 這個動作是非同步的
            var clearTask = WV_OamBrowser.CoreWebView2.Profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.Cookies |
                                                                                      CoreWebView2BrowsingDataKinds.LocalStorage);
            // The message is shown from a queued dispatcher call outside the NavigationStarting
            // handler, and the redirect is chained after the clearing task and marshalled back to
            // the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageDialog.Show(errMsg, "", false, this.MessageDialogOwner);
                clearTask.ContinueWith(x =>
                {
                    //清除後的跳轉動作
                    this.Dispatcher.BeginInvoke(new Action(() => this.NavigateTo(redirecUri)));
                });
            }));
        }

        private void ShowBrowser()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The browser is repainted only when it goes from hidden to visible; calling
                // ShowBrowser on an already visible browser only logs.
                var browserWasHidden = WV_OamBrowser.Visibility != Visibility.Visible;
                WV_OamBrowser.Visibility = Visibility.Visible; // 顯示 OAM 網頁畫面
                this.WriteLog("ShowBrowser", $"title:{WV_OamBrowser.CoreWebView2?.DocumentTitle}, wasHidden:{browserWasHidden}");
                if (browserWasHidden)
                {
                    this.ForceBrowserRepaint();
                }
            }));
        }

        // HwndHost 子視窗在可視（Show）時只收到一次最初的視窗區域（較小時會固定裁切部分內容），
        // 暫時加一像素底部 Margin 使 ActualWidth/ActualHeight 改變、驅動 HwndHost.Measure 重算子視窗區域再重繪；
        // 下一個版面週期再清除（非同步），若即時清除兩次 Margin 改變合併於同一週期而無感但子視窗仍未重算
        private void ForceBrowserRepaint()
        {
            WV_OamBrowser.Margin = new Thickness(0, 0, 0, 1);
            this.Dispatcher.BeginInvoke(new Action(() =>
                WV_OamBrowser.Margin = new Thickness(0)), DispatcherPriority.Loaded);
        }

        // 網路異常顯示網路忙碌畫面；其他載入錯誤顯示伺服器錯誤畫面
        private void ShowLoadError(bool isNetworkError, string log)
        {
            this.WriteLog("ShowLoadError", (isNetworkError ? "NoInternet" : "ServerError") + " " + log);
            // Stopping the watch first means no later tick or pending ready check can reveal the
            // browser over the error screen, because CompletePageLoadWatch checks
            // IsPageLoadWatching.
            this.StopPageLoadWatch("loadError");
            WV_OamBrowser.Visibility = Visibility.Hidden; // 隱藏 OAM 網頁畫面, 顯示登入頁面內的錯誤畫面.
            _vm.ShowLoadError(isNetworkError);
        }

        // 瀏覽器初始化失敗時顯示初始化錯誤畫面
        private void ShowBrowserError(string log)
        {
            this.WriteLog("ShowBrowserError", log);
            this.StopPageLoadWatch("browserError");
            WV_OamBrowser.Visibility = Visibility.Hidden; // 隱藏 OAM 網頁畫面, 顯示登入頁面內的錯誤畫面.
            _vm.ShowBrowserError();
        }

        // 開始監看網頁載入：內容開始後定時檢查網頁本文是否已有內容, 超過 PageLoadTimeout 視為載入失敗
        private void StartPageLoadWatch(string uri)
        {
            // Stopping first writes the previous page's summary if one was shown; then every
            // counter is reset for the new URL.
            this.StopPageLoadWatch("navigate");
            _pageLoadUri = uri;
            _isContentStarted = false;
            _isDocumentCompleted = false;
            _isCheckingPageReady = false;
            _lastResourceUri = "";
            _lastResourceElapsed = TimeSpan.Zero;
            _resourceCount = 0;
            _pageLoadWatch.Restart();
            // Tick is attached only when the timer is created, so repeated navigations do not
            // stack handlers.
            if (_pageLoadTimer == null)
            {
                _pageLoadTimer = new DispatcherTimer();
                _pageLoadTimer.Interval = PageLoadCheckInterval;
                _pageLoadTimer.Tick += On_PageLoadTimer_Tick;
            }
            _pageLoadTimer.Start();
        }

        private void StopPageLoadWatch(string reason)
        {
            this.WriteResourceSummary(reason);
            // Null-conditional because Close can come before any watched navigation has created
            // the timer.
            _pageLoadTimer?.Stop();
            _pageLoadWatch.Stop();
        }

        private void WriteResourceSummary(string reason)
        {
            if (!_isPageShown)
            {
                return;
            }
            // Reset so that a summary is written once per shown page, even when several stop paths
            // run.
            _isPageShown = false;
            this.WriteLog("ResourceSummary", $"{reason}, {_pageLoadWatch.ElapsedMilliseconds}ms, resources:{_resourceCount}, " +
                $"lastResource:{(int)_lastResourceElapsed.TotalMilliseconds}ms {_lastResourceUri}, url:{_pageLoadUri}");
        }

        private void On_PageLoadTimer_Tick(object sender, EventArgs e)
        {
            // A tick that was already queued when the timer stopped is ignored.
            if (!this.IsPageLoadWatching)
            {
                return;
            }
            // The timeout is checked before readiness; at 30 000 ms the page fails even if text
            // arrived during the same tick.
            if (_pageLoadWatch.Elapsed >= PageLoadTimeout)
            {
                this.HandlePageLoadTimeout();
                return;
            }
            this.CheckPageReady();
        }

        private void CheckPageReady()
        {
            // No script runs before non-error content starts, while another check is pending,
            // before the core exists, or after the watch ends.
            if (!this.IsPageLoadWatching || !_isContentStarted || _isCheckingPageReady || WV_OamBrowser.CoreWebView2 == null)
            {
                return;
            }
            _isCheckingPageReady = true;
            WV_OamBrowser.CoreWebView2.ExecuteScriptAsync(PageReadyScript).ContinueWith(x =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _isCheckingPageReady = false;
                    var isError = x.IsFaulted || x.IsCanceled;
                    // ExecuteScriptAsync returns the result as JSON, so a ready page yields the
                    // string true, and any other value waits for the next tick or event. A faulted
                    // or cancelled script is also treated as complete, and the page is shown.
                    if (!isError && !string.Equals(x.Result, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                    this.CompletePageLoadWatch(isError ? Convert.ToString(x.Exception?.GetBaseException()?.Message) : "ready");
                }));
            });
        }

        private void CompletePageLoadWatch(string log)
        {
            // The watch may have ended while the script ran, e.g. through a timeout or a load
            // error; in that case the browser is not revealed.
            if (!this.IsPageLoadWatching)
            {
                return;
            }
            this.WriteLog("PageReady", $"{log}, {_pageLoadWatch.ElapsedMilliseconds}ms, resources:{_resourceCount}, url:{_pageLoadUri}");
            // Only the timer stops; the stopwatch keeps running, so resource gaps and the summary
            // use times counted from the start of navigation.
            _pageLoadTimer.Stop();
            _isPageShown = true;  // 網頁顯示後才記錄資源間隔與摘要
            this.ShowBrowser();
        }

        // 超時時文件尚未完成視為網路異常, 否則視為伺服器錯誤
        private void HandlePageLoadTimeout()
        {
            // If no successful NavigationCompleted has arrived yet, the network screen is shown; a
            // document that completed but has no text gets the server error screen.
            var isDocumentError = !_isDocumentCompleted;
            this.WriteLog("PageLoadTimeout", $"{_pageLoadWatch.ElapsedMilliseconds}ms, documentCompleted:{_isDocumentCompleted}, contentStarted:{_isContentStarted}, " +
                $"resources:{_resourceCount}, lastResource:{(int)_lastResourceElapsed.TotalMilliseconds}ms {_lastResourceUri}, url:{_pageLoadUri}");
            this.StopPageLoadWatch("timeout");
            // Any NavigationCompleted that reports OperationCanceled is ignored, so the error
            // screen from this timeout is the one that stays.
            WV_OamBrowser.Stop(); // 中斷停滯中的網頁載入
            this.ShowLoadError(isDocumentError, $"Timeout {PageLoadTimeout.TotalSeconds}s");
        }

        private static string TrimUri(string uri)
        {
            // Keeps log lines bounded: a 200-character URI becomes its first 120 characters plus
            // three dots, while null or empty values pass through unchanged.
            if (string.IsNullOrEmpty(uri) || (uri.Length <= 120))
            {
                return uri;
            }
            return uri.Substring(0, 120) + "...";
        }

        // 視為網路異常的 CoreWebView2WebErrorStatus
        private static bool IsNetworkError(CoreWebView2WebErrorStatus status)
        {
            // Only these seven statuses count as network errors; every other status shows the
            // server error screen.
            switch (status)
            {
                case CoreWebView2WebErrorStatus.ServerUnreachable:
                case CoreWebView2WebErrorStatus.Timeout:
                case CoreWebView2WebErrorStatus.ConnectionAborted:
                case CoreWebView2WebErrorStatus.ConnectionReset:
                case CoreWebView2WebErrorStatus.Disconnected:
                case CoreWebView2WebErrorStatus.CannotConnect:
                case CoreWebView2WebErrorStatus.HostNameNotResolved:
                    return true;
            }
            return false;
        }

        private void ShowGetInfoError()
        {
            // User information failure comes first; if both fetches failed, only that message is
            // shown.
            if (!_vm.IsGetUserInforSuccess)
            {
                var errMsg = Convert.ToString(Application.Current.FindResource("str_OAMGetUserInformationFail"));
                MessageDialog.Show(errMsg, "", false, this.MessageDialogOwner);
            }
            else if (!_vm.IsGetLicenseSuccess)
            {
                var errMsg = Convert.ToString(Application.Current.FindResource("str_OAMGetLicenseInformationFail"));
                MessageDialog.Show(errMsg, "", false, this.MessageDialogOwner);
            }
            // Cleared so that later navigations, including the one back to login, are not
            // cancelled by the login-success branch of NavigationStarting.
            _vm.IsLoginSuccess = false;
        }

        private void WriteLog(string method, string log)
        {
            // Each message carries the MONITOR tag, the class name and the step in brackets, and
            // is sent out through the broadcast of SingletonCmd.
            var s = $"<MONITOR> <LoginOamDialog> [{method}]:{log}";
            SingletonCmd.Instance.BroadcastMsg(s);
        }
    }
}
