/*
 * Starts the gateway process and runs its one-time startup sequence. The constructor resolves the
 * working directory, creates the logger, records the start time and hooks the exception and exit
 * handlers. OnStartup then copies command-line arguments into the shared TheArgSettings and runs
 * StartupInit as ordered, short-circuiting checks: single-instance mutex, working directory,
 * machine GUID, and account id. It then switches into a per-account folder, loads or resets two
 * settings files, hands the resulting view models to GlobalInstance and starts the server. Any
 * failure yields a localized message that CusShutdown shows before shutting down, and every exit
 * path funnels into ExitDoSomething.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using OMSGateway.Model;
using OMSGateway.Model.Data;
using OMSGateway.Model.SharedTools;
using OMSGateway.Model.Utility;
using OMSGateway.View.ViewModel;

using Mivatix.Utility.Model;
using Mivatix.Utility.Model.GAUpload;
using Mivatix.Utility.Model.Utility;

using Serilog;

using static OMSGateway.Model.Utility.LangRescTagSuffix;
using static OMSGateway.Model.Utility.LangRescTagWithOneExtensions;
using static OMSGateway.Model.Utility.LangRescTag;

namespace OMSGateway
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        #region Properties and const

        /// <summary>
        /// Assigned in the constructor, so the static handlers and helpers below depend on the
        /// constructor having run first.
        /// </summary>
        private static ILogger Logger { get; set; }
        /// <summary>
        /// Kept in a static field so the named mutex stays held for the whole process lifetime once
        /// StartupInit creates it.
        /// </summary>
        private static Mutex? _mutex = null;

        /// <summary>
        /// Result of the constructor's working-directory step; it is only acted on later in
        /// StartupInit, so the failure reaches the user through the normal shutdown message.
        /// </summary>
        private static bool isSetWorkingDirectory = false;
        private static string WorkingDirectoryPath = string.Empty;
        private static DateTime ProgramStartTime { get; set; }
        /// <summary>
        /// Elapsed time since the constructor ran; e.g. a start at 10:00:00 read at 10:05:30 gives
        /// 00:05:30.
        /// </summary>
        public static TimeSpan ProgramDuration => DateTime.Now - ProgramStartTime;

        #endregion


        #region Init and Close

        /// <summary>
        /// The working directory is set before Logger exists, which is why the error callback logs
        /// through its own separately created logger.
        /// </summary>
        public App()
        {
            isSetWorkingDirectory = WorkingDirectoryHelper_N.SetWorkingDirectory(
                (log) =>
                {
                    GlobalInstance.CreateNewLogger("WorkingDirectory").Error(log);
                },
                GlobalVariable.REG_Key_Base, GlobalVariable.REG_Name_WkDir,
                out WorkingDirectoryPath);

            Logger = GlobalInstance.I.CreateLogger(nameof(App));
            Logger.Information("Program init");

            ProgramStartTime = DateTime.Now;

            // Handlers are attached in the constructor so that they already cover exceptions and
            // exits raised during OnStartup.
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
            this.Exit += App_Exit;
            AppDomain.CurrentDomain.UnhandledException += App_Domain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        /// <summary>
        /// Both a failed result and a thrown exception end in CusShutdown followed by return, so
        /// "finished" is logged only when startup fully succeeded.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Logger.Information("Program OnStartup");

            try
            {
                // Must run before StartupInit, which reads the account id and email from
                // TheArgSettings.
                ParseStartupArgs(e.Args);

                var initResult = StartupInit();
                if (!initResult.IsSuccess)
                {
                    SeriLogHelper.StaticLogError(Logger, nameof(StartupInit) + ": " + initResult.Result);
                    CusShutdown(initResult.Result);
                    return;
                }

                GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.AppInit,
                    $"{Win32Helper.GetWindowsProductName()} {Win32Helper.GetWindowsBuildNumber()}");
            }
            catch (Exception ex)
            {
                SeriLogHelper.StaticLogError(Logger, nameof(OnStartup), ex);
                CusShutdown(lang_msg_1_end_with_retry.CusConcatBy(lang_MsgPart_app_init_error));
                return;
            }

            Logger.Information("Program OnStartup finished");
        }

        /// <summary>
        /// Every parsed pair is logged, including keys the switch ignores; the four handled keys
        /// write straight into the shared argument settings.
        /// </summary>
        private static void ParseStartupArgs(string[] args)
        {
            var argResult = HybridGatewayCommandLineHelper.TryParse(args);
            foreach (var item in argResult)
            {
                var key = item.Key;
                var v = item.Value;
                Logger.Information($"{nameof(ParseStartupArgs)}: {key}, {v}");

                switch (key)
                {
                    case HybridGatewayCommandLineEnum.CmdKey_Visibility:
                        // Only the exact hide string turns taskbar mode on; any other visibility
                        // value leaves the setting untouched.
                        if (v == HybridGatewayCommandLineHelper.GetString(HybridGatewayCommandLineEnum.Arg_Hide))
                        {
                            GlobalInstance.I.TheArgSettings.InitTaskbarMode = true;
                        }
                        break;
                    case HybridGatewayCommandLineEnum.CmdKey_Language:
                        GlobalInstance.I.TheArgSettings.InitLang = v;
                        break;
                    case HybridGatewayCommandLineEnum.CmdKey_AcctID:
                        GlobalInstance.I.TheArgSettings.InitAccountId = v;
                        break;
                    case HybridGatewayCommandLineEnum.CmdKey_AcctEmail:
                        GlobalInstance.I.TheArgSettings.InitAccountEmail = v;
                        break;
                }
            }
        }

        /// <summary>
        /// Each check returns at the first failure, so later steps never run with an unmet
        /// precondition.
        /// </summary>
        private static TryFuncResultStr StartupInit()
        {
            // The mutex is created already owned; if another process holds the same name,
            // isNewMutex is false and this instance stops.
            _mutex = new Mutex(true, GlobalVariable.MutexAppName, out var isNewMutex);
            if (!isNewMutex)
            {
                return TryFuncResultStr.Fail(lang_msg_1_is_already_running.CusConcatBy(lang_main_hybrid_gateway));
            }

            if (!isSetWorkingDirectory)
            {
                return TryFuncResultStr.Fail(lang_msg_1_end_with_retry.CusConcatBy(lang_MsgPart_AppInit_set_working_directory_error));
            }

            if (!TryGetAppGuid(out var gatewayGuid))
            {
                return TryFuncResultStr.Fail(lang_msg_1_end_with_retry.CusConcatBy(lang_MsgPart_AppInit_guid_generation_error));
            }

            #region Setting

            // Without an account id, startup stops before any per-account folder is created.
            if (!GlobalInstance.I.TheArgSettings.HasAccountId)
            {
                return TryFuncResultStr.Fail(lang_MsgPart_AppInit_argument_error_should_open_from_omsl.GetCustomStr());
            }
            var accountFolderPath = Directory.GetCurrentDirectory();
            // The folder name is an HMAC-SHA256 of the account id, keyed with a constant string
            // plus the machine GUID, so the raw id never appears in the path and the name changes
            // when the GUID changes.
            var accountHashId = CryptographyUtility.HashByHMACSHA256(GlobalInstance.I.TheArgSettings.InitAccountId, "HMAC_KEY_PREFIX_PLACEHOLDER" + gatewayGuid);
            var accountWorkPath = Path.Combine(accountFolderPath, accountHashId);
            DirectoryUtility.CreateDirectory(accountWorkPath);

            // Settings file names are relative, so the current directory must be switched before
            // they are read or written.
            Directory.SetCurrentDirectory(accountWorkPath);
            // The first pass uses isReset false: missing files are created with defaults, while
            // existing files are left as they are.
            var us = StartupInit_SetAndGetSettings<UserSettings>(GlobalVariable.UserSettingsFileName, false);
            var ls = StartupInit_SetAndGetSettings<LocalDeviceSettings>(GlobalVariable.LocalDeviceSettingsFileName, false);
            if (!us.IsSuccess || !ls.IsSuccess)
            {
                Logger.Log($"User setting error, us ({us.IsSuccess}, {us.IsFailedByGet}), " +
                    $"ls ({ls.IsSuccess}, {ls.IsFailedByGet})");

                // The prompt names whichever settings failed: both, user settings only, or device
                // settings only.
                var reply = MessageBox.Show(
                    LangRescHelper.Get(!us.IsSuccess && !ls.IsSuccess ? lang_MsgPart_AppInit_all_settings_error_reset :
                        !us.IsSuccess ? lang_MsgPart_AppInit_user_setting_error_reset : lang_MsgPart_AppInit_gateway_settings_error_reset),
                    LangRescHelper.Get(lang_Msg_title), MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (reply != MessageBoxResult.Yes)
                {
                    // A null message makes CusShutdown skip the error box, since the user has just
                    // declined the reset.
                    return TryFuncResultStr.Fail(null);
                }

                Logger.Log("User reset");
                // Only the settings that failed are reset; one that loaded successfully keeps its
                // data.
                bool isReset = true;
                if (!us.IsSuccess)
                {
                    us = StartupInit_SetAndGetSettings<UserSettings>(GlobalVariable.UserSettingsFileName, isReset);
                    if (!us.IsSuccess)
                    {
                        return TryFuncResultStr.Fail(lang_msg_1_end_with_retry.CusConcatBy(lang_MsgPart_AppInit_user_setting_error));
                    }
                }

                if (!ls.IsSuccess)
                {
                    ls = StartupInit_SetAndGetSettings<LocalDeviceSettings>(GlobalVariable.LocalDeviceSettingsFileName, isReset);
                    if (!ls.IsSuccess)
                    {
                        return TryFuncResultStr.Fail(lang_msg_1_end_with_retry.CusConcatBy(lang_MsgPart_AppInit_gateway_settings_error));
                    }
                }
            }

            #endregion


            // The view models are built only after both settings loaded. AppInit must precede
            // AppInit_StartServer.
            var registryVM = new RegistryVM(
                WorkingDirectoryPath, gatewayGuid,
                GlobalInstance.I.TheArgSettings.InitAccountId, GlobalInstance.I.TheArgSettings.InitAccountEmail);
            var userSetting = new UserSettingsVM(us.IsSuccessData, Logger);
            var localDeviceSetting = new LocalDeviceSettingVM(ls.IsSuccessData);
            GlobalInstance.I.AppInit(registryVM, userSetting, localDeviceSetting);


            if (!GlobalInstance.I.AppInit_StartServer())
            {
                return TryFuncResultStr.Fail(lang_msg_1_end_with_retry.CusConcatBy(lang_MsgPart_AppInit_grpc_error));
            }

            return TryFuncResultStr.Success();
        }

        /// <summary>
        /// Runs in two phases: ensure the file exists (or reset it), then load it. IsFailedByGet
        /// tells a load failure apart from a create or move failure, and is logged by the caller.
        /// </summary>
        private static StartupInit_SettingsResult<T> StartupInit_SetAndGetSettings<T>(string fileName, bool isReset)
            where T : class, new()
        {
            var result = new StartupInit_SettingsResult<T>();

            if (!SetUserSetting(GlobalInstance.I.Dfh, fileName, new T(), isReset))
            {
                result.IsSuccess = false;
                result.IsFailedByGet = false;
                return result;
            }

            if (!TryGetUserSetting(GlobalInstance.I.Dfh, fileName, out T? setting) ||
                setting is null)
            {
                result.IsSuccess = false;
                result.IsFailedByGet = true;
                return result;
            }

            result.IsSuccess = true;
            result.IsSuccessData = setting;
            return result;
        }

        /// <summary>
        /// Reuses the GUID stored in the registry and generates a new one when none exists. The
        /// value is written back on every run; any exception gives false with a null GUID.
        /// </summary>
        private static bool TryGetAppGuid(out string gatewayGuid)
        {
            try
            {
                var key = GlobalVariable.REG_Key_Base;
                var name = GlobalVariable.REG_Name_Guid;

                if (!RegistryHelper_N.TryGetRegistryValue(key, name, out gatewayGuid, false))
                {
                    gatewayGuid = Guid.NewGuid().ToString();
                }

                RegistryHelper_N.SetRegistryValue(key, name, gatewayGuid, false);

                return true;
            }
            catch (Exception ex)
            {
                SeriLogHelper.StaticLogError(Logger, nameof(TryGetAppGuid), ex);
                gatewayGuid = null;
                return false;
            }
        }

        /// <summary>
        /// A missing file is saved with defaults and returns true whether or not reset is set. An
        /// existing file is renamed only when resetting, e.g. settings.json becomes a
        /// timestamp-prefixed copy, before a fresh default is saved. Exceptions return false.
        /// </summary>
        private static bool SetUserSetting<T>(DataFileHelper dfh, string settingFileName, T defaultVal, bool reset)
        {
            try
            {
                if (!File.Exists(settingFileName))
                {
                    dfh.Save(settingFileName, defaultVal);
                    return true;
                }

                if (reset)
                {
                    var dest = $"{DateTimeHelper.ToStringShort(DateTime.Now)}_{settingFileName}";
                    Logger.Information($"Try reset user setting, and move original file to {dest}");
                    dfh.Move(settingFileName, dest);
                    dfh.Save(settingFileName, defaultVal);
                }

                return true;
            }
            catch (Exception ex)
            {
                SeriLogHelper.StaticLogError(Logger, nameof(SetUserSetting), ex);
                return false;
            }
        }

        /// <summary>
        /// Any exception from LoadJson gives false. A null result still returns true here, and is
        /// rejected by the caller's null check.
        /// </summary>
        private static bool TryGetUserSetting<T>(DataFileHelper dfh, string fileName, out T? us)
            where T : class
        {
            try
            {
                us = dfh.LoadJson<T>(fileName);
                return true;
            }
            catch (Exception ex)
            {
                SeriLogHelper.StaticLogError(Logger, nameof(TryGetUserSetting), ex);
                us = null;
                return false;
            }
        }

        /// <summary>
        /// e.Handled is left unchanged, so the exception is only logged and reported here, not
        /// suppressed.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            SeriLogHelper.StaticLogError(Logger, "DispatcherUnhandledException", e.Exception);
            GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.UnhandledException, $"Dispatch:{e.Exception}");
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            Logger.Information($"{nameof(App_Exit)}");
            ExitDoSomething("Exit");
        }

        /// <summary>
        /// This may run while the process is terminating, so the IsTerminating flag is logged and
        /// exit cleanup runs immediately.
        /// </summary>
        private static void App_Domain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            Logger.Error($"{nameof(App_Domain_UnhandledException)}: {args.IsTerminating}");
            SeriLogHelper.StaticLogError(Logger, nameof(App_Domain_UnhandledException), e);
            GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.UnhandledException, $"Domain:{e}");

            ExitDoSomething("UnhandledException");
        }

        /// <summary>
        /// SetObserved is not called; the handler only logs the exception and reports it to
        /// analytics.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            SeriLogHelper.StaticLogError(Logger, nameof(TaskScheduler_UnobservedTaskException), e.Exception);
            GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.UnhandledException, $"Task:{e.Exception}");
        }


        /// <summary>
        /// Null or empty messages skip the dialog. StartupUri is replaced before Shutdown so the
        /// configured startup window is not loaded after startup fails.
        /// </summary>
        private void CusShutdown(string errMsg)
        {
            if (!string.IsNullOrEmpty(errMsg))
            {
                MessageBox.Show(
                    errMsg,
                    LangRescHelper.Get(lang_Msg_title),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }

            StartupUri = new Uri("about:blank");
            ExitDoSomething("Shutdown");
            Current.Shutdown();
        }

        /// <summary>
        /// Reached from CusShutdown, App_Exit and the domain handler, so a failed startup runs it
        /// both from CusShutdown and again from the Exit event. The uploader is stopped one second
        /// later on an unawaited task, after the two events above are written.
        /// </summary>
        private static void ExitDoSomething(string msg)
        {
            GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.AppClose_EnterAppExit, msg);
            GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.AppClose_ExitAppForProgramDuration, TimeSpanHelper.ToString(ProgramDuration));
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(1000);
                GlobalInstance.I.TheAnalytics?.StopUploader();
            });

            if (GlobalInstance.I.TheNotifyIcon != null)
            {
                // Hiding the tray icon before disposing it removes it from the notification area.
                GlobalInstance.I.TheNotifyIcon.Visible = false;
                GlobalInstance.I.TheNotifyIcon.Dispose();
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds one startup step delegate; the constructor's isShowFailedMsg argument is stored in
    /// IsFailedReturn.
    /// </summary>
    internal class InitFlowItem
    {
        internal Func<bool> Exec { get; set; }
        internal bool IsFailedReturn { get; set; }
        internal string? FailedRetrunMsg { get; set; }
        public InitFlowItem(Func<bool> exec) : this(exec, false, null) { }
        public InitFlowItem(Func<bool> exec, bool isShowFailedMsg, string? failedMsg)
        {
            Exec = exec;
            IsFailedReturn = isShowFailedMsg;
            FailedRetrunMsg = failedMsg;
        }
    }

    /// <summary>
    /// Pairs a success flag with an optional payload of a reference type.
    /// </summary>
    internal class TryFuncResult<T> where T : class
    {
        internal bool IsSuccess { get; set; } = false;
        internal T? Result { get; set; } = null;
        public TryFuncResult(bool isSuccess, T? result)
        {
            IsSuccess = isSuccess;
            Result = result;
        }
    }

    /// <summary>
    /// Result carries the localized failure message; Fail(null) means the failure has no message to
    /// show.
    /// </summary>
    internal class TryFuncResultStr : TryFuncResult<string>
    {
        public TryFuncResultStr(bool isSuccess, string? result) : base(isSuccess, result) { }
        internal static TryFuncResultStr Success(string? data = null) => new TryFuncResultStr(true, data);
        internal static TryFuncResultStr Fail(string? data = null) => new TryFuncResultStr(false, data);
    }

    /// <summary>
    /// IsSuccessData is set only on success, and IsFailedByGet is meaningful only when IsSuccess is
    /// false.
    /// </summary>
    internal class StartupInit_SettingsResult<T> where T : class
    {
        internal bool IsSuccess { get; set; } = false;
        internal T? IsSuccessData { get; set; } = null;
        internal bool IsFailedByGet { get; set; } = false;
    }
}
