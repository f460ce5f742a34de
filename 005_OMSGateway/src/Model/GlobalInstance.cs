/*
 * Holds the gateway's single, lazily created instance, which builds and wires the logging,
 * settings, session queues, local gRPC server, Azure client and periodic task loops. The
 * constructor creates only the parts that need no settings. AppInit must run next, because it
 * creates Ctm, Lim, Sms, Lsh and Ach, and AppInit_StartServer and MainWindowInit both use them.
 * Device traffic enters through the gRPC server's events into the L2G queue, and G2L items go out
 * when the server asks for them. Cloud traffic flows through the Azure client's callbacks into C2G
 * and out of G2C. Task loops registered on TheTaskManager move items between these queues on
 * timers. When IsSaveMessage is true, every relayed message is also dumped to a folder named after
 * StartUpTick.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Windows.Media.TextFormatting;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.SystemConsole.Themes;
using OMSGateway.View.ViewModel;
using OMSGateway.Model.Session;
using OMSGateway.Model.Data;
using OMSGateway.Model.gRPC;
using OMSGateway.Model.Azure;
using Mivatix.Utility.Model.Utility;
using Mivatix.Utility.Model.gRPC.Utilities;
using Mivatix.Utility.Model.Azure;
using Mivatix.Utility.Model;
using Mivatix.Utility.Model.RelayItem;
using Mivatix.Utility.Model.GAUpload;
using Mivatix.Utility.Model.Gateway;
using Mivatix.GRPC;
using OMSGateway.Model.Utility;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace OMSGateway.Model
{
    public sealed class GlobalInstance
    {
        private static readonly Lazy<GlobalInstance> _lazy
            = new(() => new GlobalInstance());
        internal static GlobalInstance I => _lazy.Value;
        /// <summary>
        /// Built through LogInit, so it owns its own console, file and error sinks. CreateLogger
        /// derives tagged children from it that share those sinks.
        /// </summary>
        private readonly ILogger _logger = CreateNewLogger("Main");
        /// <summary>
        /// Captured once at static initialisation from UTC ticks. It names both the log file and
        /// the message dump folder, so all output of one run is grouped together.
        /// </summary>
        private static readonly string StartUpTick = $"{DateTimeOffset.Now.UtcTicks}";
        /// <summary>
        /// Read by every relay callback below; when true, each dequeued or received message is
        /// saved through Dfh before being passed on.
        /// </summary>
        internal static bool IsSaveMessage { get; set; } = false;
        /// <summary>
        /// Each call runs LogInit again and so creates a separate logger pipeline with its own
        /// sinks, all writing to the same StartUpTick file path.
        /// </summary>
        internal static ILogger CreateNewLogger(string tagName)
        {
            return LogInit().ForContext("Tag", tagName);
        }
        /// <summary>
        /// Only adds the Tag property, which fills the {Tag} slot in both output templates; the
        /// sinks are those of _logger.
        /// </summary>
        internal ILogger CreateLogger(string tagName) => _logger.ForContext("Tag", tagName);
        internal Action<string> OnErrorLog { get; set; } //Log Error
        internal ArgSettings TheArgSettings { get; set; }
        internal System.Windows.Forms.NotifyIcon TheNotifyIcon { get; set; }
        internal Mivatix.Utility.Model.CultureHelper CultHelper { get; set; }
        internal DataFileHelper Dfh { get; set; }
        internal TaskManager TheTaskManager { get; set; }
        internal AzureInfoVM TheAzureInfoVM { get; set; }
        public UserSettingsVM TheUserSettingsVM { get; set; }
        internal AnalyticsModel TheAnalytics { get; set; }
        public LocalDeviceSettingVM LdsVM { get; set; }
        public RegistryVM TheRegistryVM { get; set; }
        /// <summary>
        /// These five have private setters and stay null until AppInit assigns them.
        /// </summary>
        internal CurrentTimeManager Ctm { get; private set; }
        internal LangRescHelper LangHelper { get; set; }
        internal LocalInfoManager Lim { get; private set; }
        internal SessionManagers Sms { get; private set; }
        internal LocalServerHelper Lsh { get; private set; }
        internal AzureClientHelper Ach { get; private set; }
        public MainWindowVM TheMainWindowVM { get; set; }

        /// <summary>
        /// Creates only the parts that need neither the WPF resources nor the settings view models;
        /// the rest waits for AppInit.
        /// </summary>
        private GlobalInstance()
        {
            TheArgSettings = new ArgSettings();
            CultHelper = new CultureHelper();
            Dfh = new(CreateLogger("DataFileHelper"));
            TheTaskManager = new(CreateLogger("TheTaskManager"));
            TheAzureInfoVM = new();
        }

        /// <summary>
        /// The global minimum level is Debug, so Verbose events are dropped before they reach any
        /// sink, whatever the sinks' own restrictions allow. Error messages go to errorEvent
        /// through LogErrorSink. CreateNewLogger passes no callback, so for those loggers the
        /// null-conditional call does nothing.
        /// </summary>
        private static ILogger LogInit(Action<string>? errorEvent = null)
        {
            // The file sits directly in LogFolder with a leading dot in its name. A new run gets a
            // new name because StartUpTick differs.
            var logPath = Path.Combine(GlobalVariable.LogFolder, $".log-gateway-{StartUpTick}.txt");
            var logger = new LoggerConfiguration()
                 .MinimumLevel.Debug()
                 .WriteTo.Console(
                     restrictedToMinimumLevel: LogEventLevel.Verbose,
                     outputTemplate: "[{Timestamp:yyyy-MM-dd HH:mm:ss}][{Level:u5}] {Tag} > {Message:lj}{NewLine}{Exception}"
                 )
                 .WriteTo.File(
                     logPath,
                     restrictedToMinimumLevel: LogEventLevel.Verbose,
                     outputTemplate: "[{Timestamp:yyyy-MM-dd HH:mm:ss}][{Level:u5}] {Tag} > {Message:lj}{NewLine}{Exception}",
                     fileSizeLimitBytes: 1073741824, // 1 GB
                     retainedFileCountLimit: 31
                 )
                 .WriteTo.Sink(new LogErrorSink(msg =>
                 {
                     errorEvent?.Invoke(msg);
                 }))
                 .CreateLogger();
            return logger;
        }

        /// <summary>
        /// The order matters. The culture is set before LangHelper reads CurrentCultureName. Ctm
        /// gets its NTP offset before Sms, whose drop predicates read that offset. Sms must exist
        /// before Lsh and Ach, which capture it.
        /// </summary>
        internal void AppInit(RegistryVM registryVM, UserSettingsVM usVM, LocalDeviceSettingVM ldsVM)
        {
            TheUserSettingsVM = usVM;
            TheAnalytics = new AnalyticsModel(CreateLogger("DataFileHelper"), GlobalVariable.AssemblyExeDirectory);
            LdsVM = ldsVM;
            TheRegistryVM = registryVM;
            // Passes the command-line language first and the saved culture tag second;
            // SetCurrentCulture picks from that list.
            usVM.SetCurrentCulture(new List<string> { TheArgSettings.InitLang, usVM.CultureTag });//set culture

            Ctm = new(CreateLogger("CurrentTimeManager"));
            Ctm.SetTimeByNtp(TheUserSettingsVM.NtpServer);

            LangHelper = new(System.Windows.Application.Current.Resources.MergedDictionaries.ToList());
            LangHelper.ResetCulture(System.Windows.Application.Current.Resources.MergedDictionaries, usVM.CurrentCultureName);

            Lim = new LocalInfoManager(CreateLogger("LocalInfoManager"), ldsVM);
            Sms = CreateSessionManagers(CreateLogger("SessionManagers"), ldsVM, registryVM, Ctm,
                                        (relayItem, dropMsg) =>
                                        {
                                            // The lambda reads the Sms property only when a C2G
                                            // item is dropped, which is after the assignment
                                            // completes, so it sees the built managers. The drop
                                            // is reported back to the cloud as a G2C item carrying
                                            // the original JSON, the Azure message id and the drop
                                            // reason.
                                            G2CSessionManager.EnqueueT3_GF01(Sms.G2C, "1", relayItem.Json, $"{relayItem.AzureMsgID}, {dropMsg}");
                                        });
            Lsh = CreateGRpcServer(registryVM, Dfh, Lim, Sms);
            Ach = CreateAzureHelper(Dfh, TheAzureInfoVM, Sms, ConvertToString);
        }

        public void WriteAnalyticsEvent(Mivatix.Utility.Model.GAUpload.AnalyticsEvents ev, string? data = null)
        {
            // When data is given, it is wrapped as the single entry "Data"; otherwise null is
            // passed.
            var values = data is not null ? new Dictionary<string, string>() { { "Data", data } } : null;
            var mc = new AnalyticsModelConfig()
            {
                LangName = TheArgSettings.InitLang,
            };
            // TheAnalytics exists only after AppInit; an exit before that has no uploader to write to.
            TheAnalytics?.WriteEvent(ev, values, mc);
        }

        /// <summary>
        /// Needs AppInit to have created Lsh. Only an IOException is turned into false; any other
        /// exception propagates to the caller.
        /// </summary>
        public bool AppInit_StartServer()
        {
            try
            {
                Lsh.StartServer(GlobalVariable.GRpcInitPort, CreateLogger("LocalServerHelper"), TheTaskManager, TheArgSettings.HasAccountId);
                return true;
            }
            catch (IOException e)
            {
                _logger.StaticLogError(nameof(AppInit_StartServer), e);
                return false;
            }
        }



        /// <summary>
        /// Runs after AppInit. Lim gets the device grid view model before the task loops are
        /// registered, so the loops never start against a Lim without it.
        /// </summary>
        public void MainWindowInit(MainWindow mw)
        {
            TheMainWindowVM = new MainWindowVM(CreateLogger("MainWindowVM"), mw, TheAzureInfoVM, TheUserSettingsVM);
            Lim.SetMainWindowVM(TheMainWindowVM.TheMainPageDeviceGridVM);
            CreateTasks(TheTaskManager, LdsVM, TheUserSettingsVM, TheRegistryVM, Lim, Sms, Ach);
        }

        /// <summary>
        /// Builds one manager per direction. C2G, G2L and G2C get drop predicates; L2G has none.
        /// The C2G drop handler and the NTP state in ctm are captured for later calls.
        /// </summary>
        private static SessionManagers CreateSessionManagers(ILogger logger, LocalDeviceSettingVM ldsVM, RegistryVM registryVM, CurrentTimeManager ctm, Action<SessionC2GRelayItem, string> c2gDropedEvent)
        {
            var c2gManager = new C2GSessionManager(logger)
            {
                EnqueueIsDrop = (relayItem) =>
                {
                    // A default DateTime means the item carries no Azure enqueue time, and such an
                    // item is never dropped here.
                    var msgEnqueueTime = relayItem.AzureMsgEnqueueTime;
                    if (msgEnqueueTime == new DateTime()) return false; //不判斷
                    // The age check runs only once the NTP offset is known; before that, every
                    // item with an enqueue time is kept.
                    if (ctm.IsSetOffset)
                    {
                        var offset = ctm.NtpServerOffset;
                        // Example, with AzureDropBeforeSecond at 5 and an offset of +2 s: a client
                        // creation time of 12:00:10 gives 12:00:07. An Azure enqueue time of
                        // 12:00:06 is at or before that and is dropped, while 12:00:08 is kept.
                        var _c2gCmdTime = relayItem.ClientCreationTime.AddSeconds(-GlobalVariable.AzureDropBeforeSecond) + offset;
                        if (_c2gCmdTime >= relayItem.AzureMsgEnqueueTime)
                        {
                            var dropStr = $"Drop before client creation ({DateTimeHelper.ToString(_c2gCmdTime)}, offset: {offset}), {relayItem}";
                            logger.Information(dropStr);
                            c2gDropedEvent?.Invoke(relayItem, dropStr);
                            return true;
                        }
                    }
                    return false;
                }
            };
            var g2lManager = new G2LSessionManager(logger)
            {
                IsDrop = (_logger, dropType, localIP, relayItem) => //判斷是否丟棄
                {
                    // Converts the minute setting to seconds, so a setting of 5 gives 300. Older
                    // items are logged with the drop type and discarded.
                    if (relayItem.IsCreationTimeout(GlobalVariable.MsgTimeoutDropMinute * 60))
                    {
                        _logger.Information($"Timeout, type: {dropType}, drop {relayItem}");
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            };
            // Device-to-gateway items are never filtered by age here.
            var l2gManager = new L2GSessionManager();

            var g2cMananger = new G2CSessionManager(logger)
            {
                EnqueueIsDrop = (_logger, relayItem) => //判斷是否丟棄
                {
                    if (relayItem.IsCreationTimeout(GlobalVariable.MsgTimeoutDropMinute * 60))
                    {
                        _logger.Information($"Timeout, Enqueue drop {relayItem}");
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                },
                DequeueIsDrop = (_logger, relayItem, cloudCreationTime) => //判斷是否丟棄
                {
                    // Checks the timeout first, so an expired item is logged as a timeout even if
                    // the creation-time rule would also drop it.
                    if (relayItem.IsCreationTimeout(GlobalVariable.MsgTimeoutDropMinute * 60))
                    {
                        _logger.Information($"Timeout, Dequeue drop {relayItem}");
                        return true;
                    }
                    else if (ctm.IsSetOffset && (cloudCreationTime.AddSeconds(-GlobalVariable.AzureDropBeforeSecond) >= relayItem.MsgEnqueueTime))
                    {
                        _logger.Information($"Drop before client creation, {relayItem}");
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            };
            var mgr = new SessionManagers(logger, registryVM, c2gManager, g2lManager, l2gManager, g2cMananger)
            {
                ConvertIsDeviceUseGateway = (localIP, deviceIP) => ldsVM.GetDeviceUseGateway(localIP, deviceIP)
            };
            return mgr;
        }

        /// <summary>
        /// Only subscribes the server's events to the session queues and Lim; the server is started
        /// later by AppInit_StartServer.
        /// </summary>
        private static LocalServerHelper CreateGRpcServer(RegistryVM registryVM, DataFileHelper dfh, LocalInfoManager lim, SessionManagers sms)
        {
            var retVal = new LocalServerHelper();
            retVal.StatusChangedEvent += (_logger, ip, status) => { lim.SetStatus(ip, status); };
            retVal.TryDequeueG2L += (_logger, localIP) =>
            {
                // Returns null when the queue for that local IP has nothing to send.
                var deqSucc = sms.G2L.TryDequeue(localIP, out var item);
                if (deqSucc)
                {
                    if (IsSaveMessage)
                    {
                        DirectoryUtility.CreateDirectory(Path.Combine(GlobalVariable.LogFolder, StartUpTick));
                        // Files are named by message id and local IP, so the same message sent to
                        // two devices gets two files.
                        var filePath = Path.Combine(GlobalVariable.LogFolder, StartUpTick, $"{item.Data.GMsgId}_{localIP}.g2l");
                        dfh.Save(filePath, item);
                    }
                    return item;
                }
                else
                {
                    return null;
                }
            };
            retVal.SendG2LErrMsg += (localIP, relayItem, errMsg) => //G2L Error GT84
            {
                // Records the device's error against the original Azure message id, together with
                // this gateway's GUID.
                sms.SetErrorG2LMessage(registryVM.GatewayGuid, relayItem.AzureMsgID, localIP, errMsg);
            };
            retVal.SentG2LMsg += (localIP, data) => //message sent to a device.
            {
                // Only an ExchangeInfo command refreshes the device's exchange time, which is
                // stored as local time.
                if (data.Command == GRpcMessageHelper.EnumToStr(FromGatewayCommand.ExchangeInfo))
                {
                    lim.SetExchangeTime(localIP, DateTime.Now);
                }
            };
            // The message is saved before it is handed to L2G, so the dump exists even if Receive
            // throws.
            retVal.ReceiveL2G += (item) => //message from device
            {
                if (IsSaveMessage)
                {
                    DirectoryUtility.CreateDirectory(Path.Combine(GlobalVariable.LogFolder, StartUpTick));
                    dfh.Save(Path.Combine(GlobalVariable.LogFolder, StartUpTick, $"{item.Data.GMsgId}_{item.LocalIP}.l2g"), item);
                }
                sms.L2G.Receive(item);
            };
            return retVal;
        }

        private static AzureClientHelper CreateAzureHelper(DataFileHelper dfh, AzureInfoVM azureInfoVM, SessionManagers sms, Func<DateTime, string> convertToString)
        {
            // The factory gets four callbacks: take the next G2C item for a cloud creation time,
            // stamp the last update time, receive a C2G item, and mirror the connection status.
            Func<ICustomAzureClientSetting, CustomAzureDeviceClient> getAzureDeviceClient = AzureClientHelper.CreateGetAzureDeviceClient(
                cloudCreationTime =>
                {
                    // Returns null when G2C yields nothing, just as the G2L dequeue does.
                    var deqSucc = sms.G2C.TryDequeue(cloudCreationTime, out var item);
                    if (deqSucc)
                    {
                        if (IsSaveMessage)
                        {
                            DirectoryUtility.CreateDirectory(Path.Combine(GlobalVariable.LogFolder, StartUpTick));
                            dfh.Save(Path.Combine(GlobalVariable.LogFolder, StartUpTick, $"{item.CloudMessageID}.g2c"), item);
                        }
                        return item;
                    }
                    else
                    {
                        return null;
                    }
                },
                () => azureInfoVM.LastUpdateTime = convertToString.Invoke(DateTime.Now),
                item =>
                {
                    if (IsSaveMessage)
                    {
                        // The JSON is deserialized so that the parsed object is saved instead of
                        // the relay item. The file name uses only the Azure message id.
                        var jsonObj = item.Json.CusDeserialize<dynamic>();
                        DirectoryUtility.CreateDirectory(Path.Combine(GlobalVariable.LogFolder, StartUpTick));
                        dfh.Save(Path.Combine(GlobalVariable.LogFolder, StartUpTick, $"{item.AzureMsgID}.c2g"), jsonObj);
                    }
                    sms.C2G.Receive(item);
                },
                status => azureInfoVM.ConnectionStatus = status
            );
            var retVal = new AzureClientHelper(
                () =>
                {
                    // This reset callback shows the disconnected state and clears the last update
                    // time to "--".
                    AzureInfoVM vm = azureInfoVM;
                    vm.ConnectionStatus = CusAzureConnectionStatus.Disconnected;
                    vm.LastUpdateTime = "--";
                },
                getAzureDeviceClient
            );
            return retVal;
        }

        /// <summary>
        /// Frame 0 is this method and frame 1 its caller, so the default index 2 names the caller's
        /// caller. An empty string is returned when the stack is too shallow.
        /// </summary>
        public static string GetMethodName(int stackFrameIdx = 2)
        {
            var st = new StackTrace();
            if (st.FrameCount <= stackFrameIdx)
            {
                return string.Empty;
            }
            return st.GetFrame(stackFrameIdx).GetMethod().Name;
        }

        /// <summary>
        /// Each loop gets a name, a predicate over elapsed that decides whether the action runs,
        /// and the action itself. Some loops also get a delegate returning a fixed number.
        /// </summary>
        private void CreateTasks(TaskManager taskManager, LocalDeviceSettingVM ldsVM, UserSettingsVM usVM, RegistryVM registryVM,
                                          LocalInfoManager lim, SessionManagers sms, AzureClientHelper ach)
        {
            taskManager.AddTaskLoop("Info",
                elapsed => true,
                logger => logger.Information($"L2GCount: {sms.L2G.Count}, G2CCount: {sms.G2C.Count} | C2GCount: {sms.C2G.Count}, G2LCount: {sms.G2L.Count}"),
                () => 60000
            );
            // This loop and the next have opposite conditions: it connects only outside
            // maintenance mode while no connection is in progress, and the next cancels only
            // inside maintenance mode while one is.
            taskManager.AddTaskLoop("AzureConnection",
                elapsed => !usVM.IsMaintenanceMode && !Ach.AzureConnecting,
                async (logger) => await Ach.ConnectAzure(_logger, TheUserSettingsVM),
                () => 3000
            );
            taskManager.AddTaskLoop("AzureCancelConnection",
                elapsed => usVM.IsMaintenanceMode && Ach.AzureConnecting,
                logger => ach.CancelConnection(),
                () => 3000
            );
            taskManager.AddTaskLoop("C2LMessageTimeout",
                elapsed => elapsed > TimeSpan.FromSeconds(1),
                logger => sms.C2LMessageTimeout(logger)
            );
            taskManager.AddTaskLoop("L2CConvert",
                elapsed => elapsed > TimeSpan.FromSeconds(GlobalVariable.L2C_SessionConvertItervalSecond),
                logger => sms.L2GConvertAll(logger, registryVM.GatewayGuid)
            );
            // The predicate is delegated to TaskHelper. Every local IP currently known to Lim
            // receives an interval GM0.
            taskManager.AddTaskLoop("G2CGM0Interval",
                elapsed => TaskHelper.G2CGM0IntervalTime(elapsed, sms, usVM),
                logger => sms.CreateG2LIntervalGM0(logger, lim.LocalIPToInfoArr.Select(o => o.Key).ToList())
            );
            taskManager.AddTaskLoop("C2LConvert",
                elapsed => elapsed > TimeSpan.FromSeconds(GlobalVariable.C2L_SessionConvertItervalSecond),
                logger => sms.C2GConvertAll(logger, lim)
            );
            // Repeats the request for every device not yet licensed, sending the token that was
            // last rejected, until the license is recorded.
            taskManager.AddTaskLoop("G2LGetLicenseInterval",
                elapsed => elapsed > TimeSpan.FromSeconds(5),
                logger =>
                {
                    foreach (var info in lim.LocalIPToInfoArr.Select(e => e.Value))
                    {
                        if (!info.IsGetLicense)
                        {
                            sms.G2L.EnqueueGetLicenseCmd(logger, info.LocalIP, info.RejectedOmscToken); 
                        }
                    }
                }
            );
            // Every known local IP gets an exchange command with the device infos configured for
            // it.
            taskManager.AddTaskLoop("G2LExchangeInterval",
                elapsed => elapsed > TimeSpan.FromSeconds(GlobalVariable.G2L_GM0_SendIntervalSecond),
                logger =>
                {
                    var localIPs = lim.LocalIPToInfoArr.Select(e => e.Key);
                    foreach (var localIP in localIPs)
                    {
                        var ids = ldsVM.GetDeviceInfos(localIP);
                        sms.G2L.EnqueueExchangeCmd(logger, localIP, ids);
                    }
                }
            );
            // Runs at most one command per firing. The command's result goes into G2C as the reply
            // to the cloud.
            taskManager.AddTaskLoop("C2GCommand",
                elapsed => elapsed > TimeSpan.FromSeconds(GlobalVariable.ToG_ExecuteItervalSecond),
                logger =>
                {
                    var isOk = sms.C2GCommandQueue.TryDequeue(out var item);
                    if (isOk)
                    {
                        //log exec.
                        logger.Information($"C2G command exec: {item}");
                        var c2gRelayItem = TaskHelper.ExecuteC2GCommand(usVM, ach, taskManager, item, registryVM.GatewayGuid);
                        sms.G2C.Enqueue(c2gRelayItem);
                    }
                }
            );
            taskManager.AddTaskLoop("L2GCommand",
                elapsed => elapsed > TimeSpan.FromSeconds(GlobalVariable.ToG_ExecuteItervalSecond),
                logger =>
                {
                    // Runs at most one item per firing. Types other than the three cases fall
                    // through the switch with no effect.
                    var isOk = sms.L2GCommandQueue.TryDequeue(out var item);
                    if (isOk)
                    {
                        switch (item.Type)
                        {
                            case L2GCommandType.ExchangePack:
                                lim.ReplacePack(item.LocalIP, item.StgGM0Pack);
                                break;
                            case L2GCommandType.GM0Infos:
                                lim.ReplaceGM0Info(item.LocalIP, item.GM0Infos);
                                break;
                            case L2GCommandType.GetLicense:
                                lim.UpdateLicenseInfo(item.LocalIP, item.StgLicensePack);
                                // This log line writes the raw license JSON and the token in plain
                                // text.
                                logger.Information($"l2GItem.LocalIP: {item.LocalIP}" +
                                                         $", l2GItem.StgLicensePack.JsonRaw: {item.StgLicensePack.JsonRaw}" +
                                                         $", l2GItem.StgLicensePack.OmscToken: {item.StgLicensePack.OmscToken}");
                                break;
                        };
                    }
                }
            );
        }
#region public function

        /// <summary>
        /// Formats with the user's current culture, so it needs TheUserSettingsVM from AppInit.
        /// This overload is the delegate CreateAzureHelper uses for the last update time.
        /// </summary>
        public string ConvertToString(DateTime dt)
        {
            return DateTimeCultureHelper.GetLocalDateTimeFormat(TheUserSettingsVM.CurrentCulture, dt);
        }
        /// <summary>
        /// A null value returns defaultStr unchanged.
        /// </summary>
        public string ConvertToString(DateTime? dt, string defaultStr)
        {
            if (dt.HasValue) return ConvertToString(dt.Value);
            return defaultStr;
        }
#endregion
        #region Debug
        /// <summary>
        /// Conditional("DEBUG") removes every call to these methods from builds without the DEBUG
        /// symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private static void Debug_ConnectInitGM0(CusAzureConnectionStatus status, SessionManagers sms)
        {
            if (status == CusAzureConnectionStatus.Connected)
            {
                sms.IsSendGM0Immediately = true; //連線成功強制託播第一筆.
            }
        }
        [Conditional("DEBUG")]
        private static void Debug_SaveMessage() => IsSaveMessage = true;
        [Conditional("DEBUG")]
        private static void Debug_CheckLangHelperIsValid()
        {
            // The out result is discarded, so the call has effect only through whatever IsValid
            // does itself.
            LangRescHelper.IsValid(out _);
        }
        #endregion
    }
}
