/*
 * Starts the WPF application and decides whether it may continue. The constructor sends unhandled
 * exceptions from the AppDomain, the dispatcher and the task scheduler to crash tracking, keeps
 * menus and popups dropping in the standard direction, and limits ServicePointManager connections
 * to TLS 1.1 and 1.2. OnStartup then runs a fixed sequence: configuration check, language, legacy
 * password import, launch animation, startup window, single-instance mutex, working directory
 * setup and app settings. When the configuration check, the startup window, the mutex or the
 * working directory fails, it shuts down and points StartupUri at about:blank so no main window is
 * loaded. The named mutex is the state that OnStartup, SetAppRunning and CheckAppRunning share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.OAM;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using lanlaLia.View;
using Mivatix.Utility.Model.Utility;


namespace lanlaLia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Full path of the running assembly; OnStartup quotes it for the startup registry entry,
        /// and ExecuteDirectory derives from it.
        /// </summary>
        public static string ExecuteLocation
        {
            get
            {
                return Assembly.GetExecutingAssembly().Location;
            }
        }
        /// <summary>
        /// Directory of the running assembly; SetWorkingDirectory moves data from here into the
        /// chosen working directory.
        /// </summary>
        public static string ExecuteDirectory
        {
            get
            {
                return Path.GetDirectoryName(ExecuteLocation);
            }
        }

        /// <summary>
        /// Becomes true only when the command line contains "-recovery"; nothing in this class sets
        /// it back to false.
        /// </summary>
        public static bool IsRunRecovery { get; set; }

        /// <summary>
        /// Creates the named mutex as initial owner and keeps it in the static _mutex field, so it
        /// stays referenced for the process lifetime; returns true when this process is the first
        /// to create it.
        /// </summary>
        public static bool SetAppRunning()
        {
            _mutex = new Mutex(true, _mutexAppName, out bool FirstInstance);
            return FirstInstance;
        }

        /// <summary>
        /// 檢查應用程式是否已經有另一個執行個體執行。
        /// </summary>
        /// <returns>
        /// 表回應用程式是否已經有另一個執行個體執行。
        /// </returns>
        public static bool CheckAppRunning()
        {
            // Returns true when another instance holds the mutex, the opposite sense of
            // SetAppRunning. It tries up to 11 times, 300 ms apart, so it waits about 3 s at most;
            // for example, if the other holder lets go after 700 ms, the attempt at about 900 ms
            // succeeds and the loop breaks.
            Mutex mutex = new Mutex(true, _mutexAppName, out bool FirstInstance);
            // mutex 回收很慢（約需 1 秒）
            // 如果 mutex 尚未回收，則應用程式會被鎖定
            // 目前解決方法是，等待某個時間讓 mutex 回收
            for (int i = 0; i < 10; i++)
            {
                if (FirstInstance) break;
                // The handle from the failed attempt is closed before waiting, so this process
                // does not keep an extra reference to the mutex between attempts.
                mutex.Close();
                SpinWait.SpinUntil(() => false, 300);
                mutex = new Mutex(true, _mutexAppName, out FirstInstance);
            }
            if (!FirstInstance)
            {
                MessageBox.Show("Mivatix Management Suite is already running", "Mivatix Management Suite", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // The handle is closed whatever the result, so this check leaves no mutex handle open
            // in the caller.
            mutex.Close();
            return !FirstInstance;
        }
        public App()
        {
            // The three handlers forward to LogUnhandledException; the dispatcher handler does not
            // set Handled, so after logging the exception continues on WPF's normal unhandled
            // path.
            AppDomain.CurrentDomain.UnhandledException += (s, e) => LogUnhandledException((Exception)e.ExceptionObject, "AppDomain.CurrentDomain.UnhandledException");
            DispatcherUnhandledException += (s, e) => LogUnhandledException(e.Exception, "Application.Current.DispatcherUnhandledException");
            TaskScheduler.UnobservedTaskException += (s, e) => LogUnhandledException(e.Exception, "TaskScheduler.UnobservedTaskException");

            // Reference: https://social.msdn.microsoft.com/Forums/vstudio/en-US/7f624620-2cc0-4fde-a568-1e5a1d7e0821/menudropalignment-doesnt-reset-back-to-false?forum=wpf
            _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
            // Reflection reaches a private static field of SystemParameters. Resetting it now and
            // on every static property change keeps menus dropping in the standard direction even
            // when the tablet handedness setting turns MenuDropAlignment on.
            EnsureStandardPopupAlignment();
            SystemParameters.StaticPropertyChanged += On_SystemParameters_StaticPropertyChanged;
        #region 設定 TLS1.1、TLS1.2
            // The assignment replaces the protocol set rather than adding to it, so only TLS 1.2
            // and 1.1 are offered on connections made afterwards.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
        #endregion
        }
        // 沒接到在 DispatcherUnhandledException 的 exception 一律記錄，避免沒觀察過的 exception 以後會閃退
        private void LogUnhandledException(Exception e, string evstr)
        {
            Crashes.TrackError(e);
        }
        // Exception捕獲除理程序
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Unlike the constructor's handler, this one sets Handled, so the dispatcher keeps
            // running after the exception is tracked.
            Crashes.TrackError(e.Exception);

            e.Handled = true;
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            // The path is wrapped in quotes so that a path containing spaces still works as a
            // single command.
            RegistryHelper.SetRunStartup("OMSL", "\"" + App.ExecuteLocation + "\"", false);

            // The uploader starts before any exit path, which is why the shutdown branches below
            // call StopUploader.
            Analytics.StartUploader();

            if (e.Args.Contains("-recovery"))
            {
                IsRunRecovery = true;
            }

            // Fails when the per-user configuration cannot be opened; the message shows the
            // LocalApplicationData and ApplicationData folders as format arguments {0} and {1} of
            // the resource string.
            if (!CheckConfiguration())
            {
                string localappdatapath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string appdatapath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                string message = string.Format((string)Current.FindResource("str_LoadConfigurationError"), localappdatapath, appdatapath);

                System.Windows.MessageBox.Show(message, "Mivatix Management Suite");

                Analytics.StopUploader();

                Current.Shutdown();
                // Shutdown alone does not stop WPF from loading the StartupUri window once
                // OnStartup returns, so the URI is replaced with about:blank; base.OnStartup is
                // skipped on every exit path.
                this.StartupUri = new System.Uri("about:blank", UriKind.Absolute);
                return;
            }

            Dictionary<string, string> eventdata = new Dictionary<string, string>();
            eventdata.Add("Data", Win32Helper.GetWindowsProductName() + " " + Win32Helper.GetWindowsBuildNumber());
            Analytics.WriteEvent(AnalyticsEvents.App_Start, eventdata);

            // The culture is loaded before any dialog appears, so the startup windows use the
            // saved language.
            LoadLanguageSetting();
            WriteLog("OnStartup", $"Version:{FindResource("str_VersionCode")}, environment:{OAMCtrl.EnvironmentType}");

            ImportLegacyAppPassword();

            // Blocks this thread for LaunchAnimationDurationMs before the startup window opens.
            ShowLaunchAnimation();

            bool? showStartupResult = ShowStartupWindow();
            // A null result is treated as cancel as well as false.
            if (!showStartupResult.GetValueOrDefault())
            {
                Analytics.StopUploader();
                Current.Shutdown();
                this.StartupUri = new System.Uri("about:blank", UriKind.Absolute);
                return;
            }

            // 確保程式只執行一份
            _mutex = new Mutex(true, _mutexAppName, out bool isFirstInstance);
            for (int i = 0; i < 10; i++)
            {
                if (isFirstInstance) break;
                _mutex.Close();
                SpinWait.SpinUntil(() => false, 300);
                _mutex = new Mutex(true, _mutexAppName, out isFirstInstance);
            }
            if (!isFirstInstance)
            {
                // The loading dialog is closed first so the message box is not left behind it.
                lanlaLia.UIClass.ScreenHelper.CloseLoadingDialog();

                Analytics.WriteEvent(AnalyticsEvents.App_AlreadyRunning, null);

                MessageBox.Show("Mivatix Management Suite is already running", "Mivatix Management Suite", MessageBoxButton.OK, MessageBoxImage.Hand);

                Current.Shutdown();
                this.StartupUri = new System.Uri("about:blank", UriKind.Absolute);
                return;
            }

            // Runs after the mutex is held, so only one instance moves data into the working
            // directory.
            if (!SetWorkingDirectory())
            {
                Analytics.StopUploader();

                Current.Shutdown();
                this.StartupUri = new System.Uri("about:blank", UriKind.Absolute);
                return;
            }

            // Runs only after the settings data has been moved into the working directory.
            LoadAppSetting();

            base.OnStartup(e);
        }

        /// <summary>
        /// Shows the dialog modally with no owner and returns its DialogResult.
        /// </summary>
        private bool? ShowCreateAccount()
        {
            CreateAccountDialog dialog = new CreateAccountDialog();
            dialog.Owner = null;
            return dialog.ShowDialog();
        }

        /// <summary>
        /// Shows the dialog modally with no owner and returns its DialogResult.
        /// </summary>
        private bool? ShowLoginAccount()
        {
            LoginAccountDialog dialog = new LoginAccountDialog();
            dialog.Owner = null;
            return dialog.ShowDialog();
        }

        private void LoadLanguageSetting()
        {
            // 語言設定
            CultureInfo culture = lanlaLia.Properties.Settings.Default.DefaultCulture;
            // Falls back to en-US when no culture has been saved.
            lanlaLia.UIClass.CulturesHelper.LoadCultureByString(culture == null ? "en-US" : culture.Name);
        }

        /// <summary>
        /// 顯示啟動時的視窗動畫。
        /// </summary>
        private static void ShowLaunchAnimation()
        {
            WriteLog(nameof(ShowLaunchAnimation), $"Show the launch animation for {LaunchAnimationDurationMs} ms.");
            LaunchAnimateWindow.ShowAnimationDialog();

            // The predicate is always false, so SpinUntil simply waits the full timeout, 2000 ms.
            SpinWait.SpinUntil(() => false, LaunchAnimationDurationMs);

            LaunchAnimateWindow.CloseAnimationDialog();
        }

        private static void ImportLegacyAppPassword()
        {
            // An app password that is already set is never overwritten, and when no legacy account
            // exists nothing is imported.
            if (AppPasswordManager.Instance.IsSet)
            {
                return;
            }

            AccountModel legacyAccount = AccountManager.Instance.LoadLegacyAccount();
            if (legacyAccount == null)
            {
                return;
            }

            WriteLog(nameof(ImportLegacyAppPassword), "Found a 2.x local account, import it as the app password.");
            // The stored encrypted password and hint are passed on as they are; nothing is
            // decrypted here.
            AppPasswordManager.Instance.ImportFromLegacyAccount(legacyAccount.PasswordEncrypt, legacyAccount.PasswordHint);
        }

        /// <summary>
        /// 顯示啟動視窗（啟動視窗流程分支起點）。
        /// </summary>
        /// <returns>使用者是否同意啟動。</returns>
        private bool? ShowStartupWindow()
        {
            StartupWindow window = new StartupWindow();
            // False means the user closed the window. In local mode the local login happens here;
            // otherwise the OAM login is left for later.
            bool chooseOk = window.ShowAndWaitForChoice();
            if (!chooseOk)
            {
                WriteLog(nameof(ShowStartupWindow), "User closed the startup window, cancel the launch.");
                return false;
            }

            if (window.IsLocalMode)
            {
                WriteLog(nameof(ShowStartupWindow), "Skip the OAM login.");
                AccountManager.Instance.LoginByLocalMode();
            }
            else
            {
                WriteLog(nameof(ShowStartupWindow), "Continue the launch with the OAM login.");
            }

            return true;
        }

        /// <summary>
        /// Produces lines such as "&lt;MONITOR&gt; &lt;App&gt; [ShowStartupWindow]:Skip the OAM
        /// login."
        /// </summary>
        private static void WriteLog(string method, string log) => SingletonCmd.Instance.BroadcastMsg("<MONITOR> <App> [" + method + "]:" + log);

        private void LoadAccountSetting()
        {
            // 載入OAM連線資訊
            AccountManager.Instance.LoadAccountList();
            // _loginSettings is read by LoginByAuto, so this must run before LoginByAuto.
            _loginSettings = LoginSettingsFileHelper.LoadData("");
        }
        private void LoadAppSetting()
        {
            // 載入App設定
            SettingsManager.Instance.LoadSettingFile();
        }
        private void OnNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Any navigation failure becomes an exception with a fixed message; the details in e
            // are not included.
            throw new Exception("Failed to load Page...");
        }

        /// <summary>
        /// Returns true once the time from GetCurrentTime passes the fixed cutoff. Using that time
        /// rather than DateTime.Now alone means that recent file or registry writes also count.
        /// </summary>
        private bool CheckExpirationTime()
        {
            DateTime StartTime = new DateTime(2024, 12, 31, 23, 59, 59);
            DateTime EndTime = GetCurrentTime();
            if (EndTime > StartTime) //當目前時間大於設定時間則為true
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private bool CheckConfiguration()
        {
            try
            {
                // Opening the user-level configuration is itself the check; a malformed
                // user.config makes it throw, and the method then returns false.
                string assemblyFolder = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            }
            catch (Exception ex)
            {
                SingletonCmd.Instance.BroadcastMsg("[CheckConfiguration] " + ex.Message);

                return false;
            }

            return true;
        }
        private DateTime GetCurrentTime()
        {
            // Returns the latest of the current time, the temp files' last write times and the
            // registry key's last write time. For example, with Now at 10:00, a temp file written
            // at 10:05 and the key at 10:02, it returns 10:05; the result is never earlier than
            // Now.
            string path = Path.GetTempPath();

            List<string> files = Directory.GetFiles(path).ToList();
            DateTime lastModified = DateTime.Now;
            string lastModifiedFilename = "";
            foreach (string file in files)
            {
                DateTime lastWriteTime = File.GetLastWriteTime(file);
                if (lastWriteTime > lastModified)
                {
                    lastModified = lastWriteTime;
                    lastModifiedFilename = file;
                }
            }

            DateTime lastKeyModified = Win32Helper.GetRegistryKeyLastWritTime();

            if (lastKeyModified > lastModified)
            {
                lastModified = lastKeyModified;
            }

            return lastModified;
        }

        /// <summary>
        /// Any exception is ignored and no result is returned, so the caller gets no sign of
        /// failure.
        /// </summary>
        private void SetWorkingDirectory(string path)
        {
            try
            {
                WorkingDirectoryHelper.Instance.SetWorkingDirectory(path);
            }
            catch (Exception)
            {

            }
        }
        private bool SetWorkingDirectory()
        {
            // Legacy data is copied into the first path only, not into a folder the user picks
            // below.
            string path = WorkingDirectoryHelper.Instance.GetWorkingDirectory();

            WorkingDirectoryHelper.Instance.CopyLegacyData(path);

            // When the default folder fails the check, the user picks a parent folder and a fixed
            // subfolder name is appended; cancelling, an empty selection or a second failed check
            // ends the launch.
            if (!WorkingDirectoryHelper.Instance.CheckFolder(path))
            {
                lanlaLia.UIClass.ScreenHelper.CloseLoadingDialog();

                string message = (string)Current.FindResource("str_CanNotSetTheDataFolder");

                MessageBox.Show(message);

                using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
                {
                    System.Windows.Forms.DialogResult result = dlg.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK
                        && !string.IsNullOrWhiteSpace(dlg.SelectedPath))
                    {
                        path = Path.Combine(dlg.SelectedPath, "Mivatix Management Suite Hybrid");

                        if (!WorkingDirectoryHelper.Instance.CheckFolder(path))
                        {
                            MessageBox.Show(message);
                            return false;
                        }
                    }
                    else
                        return false;
                }
            }

            // Data moves happen only after the new working directory has been accepted.
            bool isSuccess = WorkingDirectoryHelper.Instance.SetWorkingDirectory(path);

            if (!isSuccess)
            {
                return false;
            }

            string fromPath = ExecuteDirectory;

            // Each move goes from the executable's directory into the working directory; their
            // results are not checked here, so the launch continues either way.
            WorkingDirectoryHelper.Instance.MoveBinFile(fromPath, path);
            WorkingDirectoryHelper.Instance.MoveSettingsData(fromPath, path);                       //搬移mcsSettings.xml
            WorkingDirectoryHelper.Instance.MoveAccountDataFile(fromPath, path);                    //搬移mcsSignUp.tmp
            WorkingDirectoryHelper.Instance.MoveMapFolder(fromPath, path);                          //搬移/map = /data/map
            WorkingDirectoryHelper.Instance.MoveMapDataFile(fromPath, path);
            WorkingDirectoryHelper.Instance.MoveOSDFolder(fromPath, path);
            WorkingDirectoryHelper.Instance.MoveSmartCalibrationFolder(fromPath, path);             //搬移SmartCalibration內之檔案

            return true;
        }

        private void On_SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            EnsureStandardPopupAlignment();
        }

        private void EnsureStandardPopupAlignment()
        {
            // Writes only when the value is on and the private field was found; if reflection
            // returned null, nothing is changed.
            if (SystemParameters.MenuDropAlignment && _menuDropAlignmentField != null)
            {
                _menuDropAlignmentField.SetValue(null, false);
            }
        }

        /// <summary>
        /// Fills the OAM control with fixed user, license and role data, then logs in with an empty
        /// password and switches the culture to en-US.
        /// </summary>
        private void LoginByDebug()
        {
            string password = "";

            UserInfo userInfo = new UserInfo();
            userInfo.data = new UserData();
            userInfo.data.name = "Test";
            userInfo.data.accountId = "<OAM_ACCOUNT_ID>";
            userInfo.data.email = "test@test.com";
            userInfo.data.createdDatetime = DateTime.Now;
            userInfo.data.organization = new Organization();

            AccountManager.OAMControl.CurrentUserInformation = userInfo;

            LicenseInfo licenseInfo = new LicenseInfo();
            licenseInfo.data = new LicenseData();
            licenseInfo.data.organizationName = "com.example.testing";
            licenseInfo.data.plan = "plan2024_oms_advancedTrial";
            licenseInfo.data.planDesc = "Advanced Trial";
            licenseInfo.data.role = "admin";
            licenseInfo.data.users = new LicenseUsers();
            licenseInfo.data.users.admin = 1;
            licenseInfo.data.storage = new LicenseStorage();
            // The cast to long comes before the multiplications, so 15 GiB = 16,106,127,360 is
            // computed in 64 bits; in int it would overflow past 2,147,483,647.
            licenseInfo.data.storage.limit = ((long)15*1024*1024*1024).ToString();
            licenseInfo.data.userLimit = 5;
            licenseInfo.data.deviceLimit = 5;
            licenseInfo.data.startDate = "2024-01-31T23:59:59Z";
            licenseInfo.data.expiryDate = "2025-01-31T23:59:59Z";
            licenseInfo.data.isActive = true;
            licenseInfo.version = "v1.0.0";

            AccountManager.OAMControl.CurrentLicenseInformation = licenseInfo;

            var roleIdInfo = new UserRoleIDData
            {
                omsRoleId = 2,
                oamAccountId = userInfo.data.accountId,
            };

            AccountManager.OAMControl.CurrentRoleIDData = roleIdInfo;

            GlobalControl.OmscCtrl.OmscToken = "<OMSC_TOKEN>";

            AccountManager.Instance.LoginByOAM(password, userInfo, licenseInfo, roleIdInfo);

            lanlaLia.UIClass.CulturesHelper.LoadCultureByString("en-US");
        }

        private bool LoginByAuto()
        {
            // Gives up if another instance still holds the mutex after CheckAppRunning's retries.
            bool IsMultiRunning = CheckAppRunning();
            if (IsMultiRunning)
            {
                return false;
            }
            // Needs _loginSettings from LoadAccountSetting.
            bool isSuccess = AccountManager.Instance.AutoLogin(_loginSettings.Username, _loginSettings.AutoLoginKey);
            if (isSuccess)
            {
                // On success the animation dialog is shown and left open for the caller, after a
                // 300 ms wait.
                LaunchAnimateWindow.ShowAnimationDialog();

                SpinWait.SpinUntil(() => false, 300);

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Set once in the constructor; it is null when SystemParameters has no such private field.
        /// </summary>
        private readonly FieldInfo _menuDropAlignmentField;

        /// <summary>
        /// The single name that every mutex call in this class uses.
        /// </summary>
        private const string _mutexAppName = "MivatixManagementSuite";

        /// <summary>
        /// Static so that the mutex held after OnStartup stays referenced for the life of the
        /// process.
        /// </summary>
        private static Mutex _mutex;

        private LoginSettingsModel _loginSettings;

        private const int LaunchAnimationDurationMs = 2000;
    }
}
