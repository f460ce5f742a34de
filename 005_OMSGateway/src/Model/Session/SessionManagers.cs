/*
 * Routes messages between the cloud and local endpoints. Cloud messages are drained from C2G,
 * parsed and turned into per-local-IP packs, which are relayed through G2L under a tracking item
 * keyed by the message id. Replies drained from L2G are either queued directly as gateway commands
 * or recorded against that tracking item. Once every expected IP has a result, such as an answer,
 * an error or a timeout, CompleteC2LHandler checks the results. It then sends one combined
 * response to G2C, or an error report instead. The reply, error and timeout paths share
 * TheMessageHandler under MessageLocker, and interval GM0 requests reuse the same relay path with
 * isFromCloud false.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using OMSGateway.View.ViewModel;
using Mivatix.Utility.Model.Azure.IoTMessages;
using Mivatix.Utility.Model.Gateway;
using Mivatix.Utility.Model.Gateway.Message;
using Mivatix.Utility.Model.gRPC.Utilities;
using Mivatix.Utility.Model.RelayItem;
using Mivatix.Utility.Model.Utility;
using Mivatix.GRPC;
using Newtonsoft.Json;
using Serilog;

namespace OMSGateway.Model.Session
{
    /// <summary>
    /// 所有對外溝通的 Session 管理員
    /// </summary>
    public class SessionManagers
    {
        #region == 設定區 ==

        /// <summary>
        /// Held by L2GConvertAll, SetErrorG2LMessage and C2LMessageTimeout, so that recording a
        /// result, testing completeness and completing or removing an item run as one step, and two
        /// threads cannot both complete the same id.
        /// </summary>
        private readonly object MessageLocker = new object();
        public ILogger Logger { get; set; }

        public RegistryVM TheRegistryVM { get; set; }

        public C2GSessionManager C2G { get; set; }

        public G2LSessionManager G2L { get; set; }

        public L2GSessionManager L2G { get; set; }

        public G2CSessionManager G2C { get; set; }

        /// <summary>
        /// Holds each pending fan-out by its message id: creation time, the expected local IPs with
        /// their results, the message number and whether it came from the cloud.
        /// </summary>
        private SessionMessageHandler<C2LMessageHandlerItem> TheMessageHandler { get; set; }

        /// <summary>
        /// Gateway-level commands (rename, unpair) taken from cloud messages; this class only
        /// enqueues them.
        /// </summary>
        public ConcurrentQueue<C2GCommandItem> C2GCommandQueue { get; set; }

        /// <summary>
        /// Receives per-IP GM0 result lists, ExchangeInfo_R packs and accepted license info taken
        /// from local replies; this class only enqueues them.
        /// </summary>
        public ConcurrentQueue<L2GCommandItem> L2GCommandQueue { get; set; }

        /// <summary>
        /// Set to local time when a GC1 is dequeued, before conversion, so a GC1 that then fails to
        /// convert still updates it.
        /// </summary>
        public DateTime LastTimeOfC2L_GC_Command { get; set; } = DateTime.MinValue;

        public bool IsSendGM0Immediately { get; set; }

        /// <summary>
        /// The default accepts every (local IP, device IP) pair. It is handed to the converters as
        /// the device filter in both directions.
        /// </summary>
        public Func<string, string, bool> ConvertIsDeviceUseGateway = (_, __) => true;

        #endregion

        #region == 各種出入口Queue之靜態方法 ==

        /// <summary>
        /// Queues and the message handler are created fresh here, so each instance starts with no
        /// pending items.
        /// </summary>
        public SessionManagers(ILogger logger, RegistryVM registryVM,
            C2GSessionManager c2G, G2LSessionManager g2L, L2GSessionManager l2G, G2CSessionManager g2C)
        {
            this.Logger = logger;
            this.TheRegistryVM = registryVM;
            this.C2G = c2G;
            this.G2L = g2L;
            this.L2G = l2G;
            this.G2C = g2C;

            this.TheMessageHandler = new SessionMessageHandler<C2LMessageHandlerItem>();

            this.C2GCommandQueue = new ConcurrentQueue<C2GCommandItem>();
            this.L2GCommandQueue = new ConcurrentQueue<L2GCommandItem>();

            this.IsSendGM0Immediately = false;
        }

        /// <summary>將單一來自Cloud的訊息做轉換，並Relay Queue至下一站 </summary>
        /// <returns>轉換成G2L封包的個數</returns>
        public static int C2GConvertSingle(
            string azureMsgID, string itemJson,
            Func<string, string, bool> isDeviceUseGateway,
            List<string> localIPs,
            Action<string, List<C2LConvertedSfgPack>> enqueueG2L,
            Action<C2GCommand, string> enqueueC2GCommand)
        {
            // The JSON is parsed twice: once generically for message_no and sn, and again into the
            // specific request type inside each case.
            IoTMsgRequestGeneral iotMsgGM = JsonHelper.CusDeserialize<IoTMsgRequestGeneral>(itemJson);
            // Any request type without a case below skips the switch and reaches the final throw.
            IoTMsgNo_ReqType msgEnum = IoTMsgNoTypeHelper.ToReq(iotMsgGM.message_no);

            // 轉換 C2L:IotMessage >> G2L:SessionGatewayMessage
            switch (msgEnum)
            {
                case IoTMsgNo_ReqType.T0_GM0:
                    // GM0 packs are built only from the message id and the local IP list; nothing
                    // in the body beyond message_no is read.
                    IEnumerable<C2LConvertedSfgPack> sfgGM0 = C2LMsgConverter.IoTMsgToGM0Sfg(azureMsgID, localIPs.ToList());
                    enqueueG2L.Invoke(iotMsgGM.message_no, sfgGM0.ToList());
                    // The return value is the number of packs created, which the caller only logs.
                    return sfgGM0.Count();

                case IoTMsgNo_ReqType.T1_GC1:
                    IoTMsgRequest_T1_GC1 iotMsgGC1 = JsonHelper.CusDeserialize<IoTMsgRequest_T1_GC1>(itemJson);
                    IEnumerable<C2LConvertedSfgPack> sfgGC1 = C2LMsgConverter.IoTMsgToSfg(azureMsgID, iotMsgGC1, isDeviceUseGateway);
                    // Re-Place Queue G2L
                    enqueueG2L.Invoke(iotMsgGM.message_no, sfgGC1.ToList());
                    return sfgGC1.Count();

                case IoTMsgNo_ReqType.T2_GW99:
                    // One request type covers two message numbers, told apart by exact string; any
                    // other number of this type throws at the next check.
                    if (iotMsgGM.message_no == "GW01")
                    {
                        IoTMsgRequest_T2_GW99 iotMsgGW01 = JsonHelper.CusDeserialize<IoTMsgRequest_T2_GW99>(itemJson);
                        // Returns 1 because a single gateway command is queued instead of any
                        // packs.
                        enqueueC2GCommand.Invoke(C2GCommand.GW01_Rename, iotMsgGW01.exec.rename);
                        return 1;
                    }
                    else if (iotMsgGM.message_no == "GW99")
                    {
                        IoTMsgRequest_T2_GW99 iotMsgGW99 = JsonHelper.CusDeserialize<IoTMsgRequest_T2_GW99>(itemJson);
                        enqueueC2GCommand.Invoke(C2GCommand.GW99_Unpair, iotMsgGW99.exec.unpair);
                        return 1;
                    }
                    throw new ArgumentException($"sn: '{iotMsgGM.sn}', message no: '{iotMsgGM.message_no}' not found");

                case IoTMsgNo_ReqType.T3_GB08:
                    IoTMsgRequest_T3_GB08 iotMsgGB08 = JsonHelper.CusDeserialize<IoTMsgRequest_T3_GB08>(itemJson);
                    IEnumerable<C2LConvertedSfgPack> sfgGB08 = C2LMsgConverter.IoTMsgToSfg(azureMsgID, iotMsgGB08, isDeviceUseGateway);
                    // Re-Place Queue G2L
                    enqueueG2L.Invoke(iotMsgGM.message_no, sfgGB08.ToList());
                    return sfgGB08.Count();
            }

            throw new ArgumentException($"sn: '{iotMsgGM.sn}', message no: '{iotMsgGM.message_no}' not found");
        }

        /// <summary>
        /// 所有訊息轉換
        /// </summary>
        internal void C2GConvertAll(ILogger logger, LocalInfoManager lim)
        {
            // Drains the queue until it is empty. Each item is handled on its own, so an exception
            // in one is reported and the loop goes on.
            while (this.C2G.TryDequeue(out var c2gItem))
            {
                try
                {
                    // Parsed here only to detect GC1 and stamp LastTimeOfC2L_GC_Command;
                    // C2GConvertSingle parses the same JSON again.
                    string messageNo = JsonHelper.CusDeserialize<IoTMsgRequestGeneral>(c2gItem.Json).message_no;

                    if (IoTMsgNoTypeHelper.ToReq(messageNo) == IoTMsgNo_ReqType.T1_GC1)
                        LastTimeOfC2L_GC_Command = DateTime.Now;

                    // Local IPs are the keys of lim.LocalIPToInfoArr. Packs go to HandleG2LMessage
                    // with isFromCloud true, so the tracking item is keyed by AzureMsgID.
                    int convertedCount = C2GConvertSingle(
                        c2gItem.AzureMsgID, c2gItem.Json,
                        ConvertIsDeviceUseGateway,
                        lim.LocalIPToInfoArr.Select(o => o.Key).ToList(),
                        (msgNo, sfgPacks) =>
                            HandleG2LMessage(logger, c2gItem.AzureMsgID, msgNo, sfgPacks, true, c2gItem.Json),
                        (command, arg) => C2GCommandQueue.Enqueue(C2GCommandItem.Factory(command, arg)));

                    logger.Information($"Converted: {c2gItem.AzureMsgID}, Count: {convertedCount}");
                    logger.Debug("Converted " + c2gItem.Json);
                }
                catch (Exception e)
                {
                    SeriLogHelper.StaticLogError(logger, $"C2L ConvertAll error {c2gItem.AzureMsgID}", e);
                    // A conversion failure is reported to the cloud as GF01 with code "1",
                    // carrying the original JSON and the exception text.
                    G2CSessionManager.EnqueueT3_GF01(this.G2C, "1",
                        c2gItem.Json, $"Convert error {c2gItem.AzureMsgID} :{e}");
                }
            }
        }

        /// <summary>將單一來自C2L的訊息做轉換，並Relay Queue至下一站 </summary>
        public void L2GConvertSingle(string gwGuid, string msgNo,
            ToGatewayCommand targetCmd,
            List<(string LocalIP, StreamToGateway Stg)> localIPToValidStg,
            Action<string> enqueueG2C, Action<string, List<StgRsltInfo>> enqueueL2GCmd)
        {
            // Only GM0_Response and Exec_Response produce output; any other command leaves both
            // callbacks unused.
            switch (targetCmd)
            {
                case ToGatewayCommand.GM0_Response:

                    // Builds one gateway entry per valid IP with status Connect, whose results are
                    // filtered by ConvertIsDeviceUseGateway for that IP.
                    var gm0T0Array = localIPToValidStg.Select(item =>
                    {
                        List<object> gm0InfoJsons = L2CMsgConverter.Create(
                            item.Stg.Gm0Pack.JsonRslts,
                            isDeviceIPValid: deviceIP => ConvertIsDeviceUseGateway(item.LocalIP, deviceIP));
                        return new IoTMsgResponse_T0_Gateway(item.LocalIP, GatewayLocalStatus.Connect, gm0InfoJsons);
                    }).ToList();
                    // All IPs are combined into a single GM0 response under gwGuid, so the cloud
                    // gets one message per request, not one per IP.
                    string resp = Mivatix.Utility.Model.Utility.JsonHelper.CusSerialize(
                        IoTMsgResponse_T0_GM0.CreateBasic(gwGuid, gm0T0Array));
                    // Send To Cloud
                    enqueueG2C.Invoke(resp);

                    // After the cloud response, each IP's full JsonRslts list is also queued to
                    // L2G commands; the device filter above applies only to the cloud copy.
                    foreach (var entry in localIPToValidStg)
                        enqueueL2GCmd.Invoke(entry.LocalIP, entry.Stg.Gm0Pack.JsonRslts.ToList());
                    break;

                case ToGatewayCommand.Exec_Response:

                    // Same shape as GM0 but without a status field, again filtered per IP by
                    // ConvertIsDeviceUseGateway.
                    var gc1t1Array = localIPToValidStg.Select(o => new IoTMsgResponse_T1_Gateway()
                    {
                        local_ip = o.LocalIP,
                        rslt = L2CMsgConverter.Create(o.Stg.ExecPack.JsonRslts,
                            isDeviceIPValid: deviceIP => ConvertIsDeviceUseGateway(o.LocalIP, deviceIP))
                    }).ToList();
                    // The response message number is derived from the request's msgNo through
                    // MsgNoConvert.
                    string iotMsg = Mivatix.Utility.Model.Utility.JsonHelper.CusSerialize(
                        IoTMsgResponse_T1_GM1.CreateBasic(
                            gwGuid, IoTMsgResponse_T1_GM1.MsgNoConvert(msgNo), gc1t1Array));

                    enqueueG2C.Invoke(iotMsg);
                    break;
            }
        }

        /// <summary>
        /// 是否同時滿足Stg.DataCase 與 實際使用Commnad之條件
        /// </summary>
        private static bool IsStgValid(StreamToGateway stg, ToGatewayCommand target, out string outErrMsg)
        {
            // Three checks in order: the payload itself, the command against the expected one,
            // then the command against its oneof case. The first failure sets outErrMsg and
            // returns.
            bool isValid = GRpcMessageHelper.IsValid(stg, out string errMsg);
            if (!isValid)
            {
                outErrMsg = $"Data not valid, '{errMsg}'";
                return false;
            }

            // Conver Strig to Command Enum
            ToGatewayCommand gMsgCmd = GRpcMessageHelper.StrToEnum<ToGatewayCommand>(stg.Command);
            // target comes from the tracked message number, so a reply carrying another command is
            // rejected even if its payload is well formed.
            bool isMatch = gMsgCmd == target;
            if (!isMatch)
            {
                outErrMsg = $"Command not match, '{gMsgCmd}', '{target}'";
                return false;
            }

            // Is stg OneOf 誰 ?
            bool isGm0Response = gMsgCmd == ToGatewayCommand.GM0_Response && stg.DataCase == StreamToGateway.DataOneofCase.Gm0Pack;
            bool isExecResponse = gMsgCmd == ToGatewayCommand.Exec_Response && stg.DataCase == StreamToGateway.DataOneofCase.ExecPack;

            // ExchangeInfo_R with ExchangeInfoRPack is also accepted here, besides the GM0 and GC1
            // pairs.
            bool isExchangeInfoResponse = gMsgCmd == ToGatewayCommand.ExchangeInfo_R && stg.DataCase == StreamToGateway.DataOneofCase.ExchangeInfoRPack;

            // Example: command GM0_Response carrying an ExecPack. isGm0Response is false because
            // of the payload, isExecResponse is false because of the command, and
            // isExchangeInfoResponse is false, giving "Not valid (False,False,False)".
            bool isValidated = isGm0Response || isExecResponse || isExchangeInfoResponse;

            if (!isValidated)
            {
                outErrMsg = $"Not valid ({isGm0Response},{isExecResponse},{isExchangeInfoResponse})";
                return false;
            }

            outErrMsg = string.Empty;
            return true;
        }

        /// <summary>
        /// 所有訊息轉換
        /// </summary>
        public void L2GConvertAll(
            ILogger logger, string gwGuid)
        {
            // 將獲得訊息，進行轉換成CIoT訊息。
            while (this.L2G.TryDequeue(out var l2gItem))
            {
                // Declared outside the try so the catch can log which reply failed.
                string logMsg = string.Empty;
                try
                {
                    string localIP = l2gItem.LocalIP;
                    StreamToGateway stg = l2gItem.Data; // GM0Pack.JsonRslt
                    string gMsgId = stg.GMsgId;
                    logMsg = $"Convert localIP '{localIP}', '{gMsgId}', " + GRpcMessageHelper.ToString(stg);
                    logger.Information(logMsg);

                    // The command string picks the routing group: HG replies become commands,
                    // Cloud replies complete a fan-out.
                    ToGatewayCommand target = GRpcMessageHelper.StrToEnum<ToGatewayCommand>(stg.Command);

                    switch (target.GetTarget())
                    {
                        case ToGatewayCommandTarget.HG:
                            // HG-target replies are not tied to a pending gMsgId. They are
                            // queued directly as L2G commands, but only when the command and its
                            // oneof payload agree.
                            bool isGL = target == ToGatewayCommand.ExchangeInfo_R && stg.DataCase == StreamToGateway.DataOneofCase.ExchangeInfoRPack;
                            bool isG = target == ToGatewayCommand.GetLicenese_R && stg.DataCase == StreamToGateway.DataOneofCase.LicenseInfo;
                            if (!isGL && !isG)
                            {
                                logger.Error($"EnqueueL2GCommand not valid {stg.DataCase}");
                                break;
                            }

                            if (isGL)
                            {
                                logger.Information("EnqueueL2GCommand ExchangeInfo_R");
                                L2GCommandQueue.Enqueue(new L2GCommandItem(localIP, stg.ExchangeInfoRPack));
                            }
                            else if (isG)
                            {
                                logger.Information("EnqueueL2GCommand GetLicenese_R");
                                // A license reply is queued only if IsLicenseInfoValid passes;
                                // otherwise it is logged and dropped.
                                if (IsLicenseInfoValid(logger, stg.LicenseInfo))
                                {
                                    L2GCommandQueue.Enqueue(new L2GCommandItem(localIP, stg.LicenseInfo));
                                }
                                else
                                {
                                    logger.Error("EnqueueL2GCommand GetLicenese_R not valid.");
                                }
                            }
                            break;

                        case ToGatewayCommandTarget.Cloud:
                            // A Cloud-target reply is one piece of a fan-out. It is stored under its
                            // gMsgId, and the item is completed only after every expected local IP
                            // has either answered or been marked as an error.
                            lock (this.MessageLocker)
                            {
                                // An unknown id, for example one already completed or removed by
                                // timeout, is logged and the reply is discarded. The break leaves
                                // the switch and releases the lock.
                                if (!this.TheMessageHandler.Exist(gMsgId))
                                {
                                    SeriLogHelper.StaticLogError(logger, "GMsgId not found: " + gMsgId);
                                    break;
                                }

                                this.TheMessageHandler.Set(gMsgId, localIP, stg);

                                // Example: an item expects IPs A and B. A's reply is set and
                                // IsAllResult is false, so nothing happens yet. B's reply
                                // completes the set, and completion runs during B's dequeue.
                                // Failures are reported with code "5".
                                if (this.TheMessageHandler.IsAllResult(gMsgId))
                                    this.CompleteC2LHandler(logger, gMsgId, gwGuid,
                                        (errMsg) =>
                                            G2CSessionManager.EnqueueT3_GF01(this.G2C, "5", "L2G err " + gMsgId, errMsg));
                            }
                            break;

                        default:
                            logger.Error(logMsg + ": Target None");
                            break;
                    }
                }
                catch (Exception e)
                {
                    SeriLogHelper.StaticLogError(logger, "L2C ConvertAll error, " + logMsg, e);
                }
            }
        }

        /// <summary>
        /// Needs non-null info, JsonRaw and OmscToken, plus JSON whose data.deviceLimit is
        /// non-null. Any exception from parsing or from the dynamic member access is logged, and
        /// the result stays false.
        /// </summary>
        private bool IsLicenseInfoValid(ILogger logger, StgLicenseInfo licenseInfo)
        {
            bool isValidLicense = false;
            if (licenseInfo == null || licenseInfo.JsonRaw == null || licenseInfo.OmscToken == null)
                return isValidLicense;

            try
            {
                dynamic jsonObj = JsonConvert.DeserializeObject(licenseInfo.JsonRaw);
                if (jsonObj.data.deviceLimit != null)
                {
                    isValidLicense = true;
                }
                else
                {
                    isValidLicense = false;
                    logger.Information("IsLicenseInfoValid: " + licenseInfo.JsonRaw);
                }
            }
            catch (Exception e)
            {
                logger.Information("IsLicenseInfoValid fail: " + e.Message);
            }

            return isValidLicense;
        }


        /// <summary>
        /// 當 G2L 錯誤時，設定結果
        /// </summary>
        public void SetErrorG2LMessage(string gwGuid, string gMsgId, string currLocalIP, string errMsg)
        {
            // Records a failed IP, for example one that could not be sent to. If that was the last
            // outstanding IP, the item is completed here, which takes its error path.
            lock (this.MessageLocker)
            {
                this.TheMessageHandler.SetError(gMsgId, currLocalIP, errMsg);
                if (this.TheMessageHandler.IsAllResult(gMsgId))
                    this.CompleteC2LHandler(this.Logger, gMsgId, gwGuid,
                        (oErrMsg) => G2CSessionManager.EnqueueT3_GF01(this.G2C, "5", "G2L err " + gMsgId, oErrMsg));
            }
        }

        /// <summary>
        /// 透過過時機制，處理沒有回應的C2L訊息項目
        /// </summary>
        public void C2LMessageTimeout(ILogger logger)
        {
            lock (this.MessageLocker)
            {
                // Items older than this many seconds are returned whether or not some IPs have
                // already answered.
                int timeoutSec = GlobalVariable.MessageHandleTimeoutSecond;
                foreach (var timeoutItem in this.TheMessageHandler.GetTimeoutItems(TimeSpan.FromSeconds(timeoutSec)))
                {
                    string errMsg = $"GMsgId/AzureMsgID: '{timeoutItem.MainMsgID}' response timeout ({timeoutSec})";
                    // Cloud-originated items are completed, so IPs that never answered show up as
                    // "no answer" and the cloud gets a combined error. Local items, such as
                    // interval GM0, are only removed and logged.
                    if (timeoutItem.IsFromCloud) // Err 之訊息要送給Cloud
                    {
                        this.CompleteC2LHandler(logger, timeoutItem.MainMsgID, this.TheRegistryVM.GatewayGuid,
                            (oErrMsg) =>
                                G2CSessionManager.EnqueueT3_GF01(this.G2C, "5",
                                "Timeout err " + timeoutItem.MainMsgID, errMsg + " ### " + oErrMsg));
                    }
                    else
                    {
                        this.TheMessageHandler.Remove(timeoutItem.MainMsgID);
                        SeriLogHelper.StaticLogError(logger, "G2L handle err: " + errMsg);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the tracking item before relaying any pack, so a reply can always find it. An id
        /// already tracked is not relayed again.
        /// </summary>
        public void HandleG2LMessage(ILogger logger,
            string azureMsgID, string msgNo, List<C2LConvertedSfgPack> sfgPacks,
            bool isFromCloud, string azureMsgJson)
        {
            if (!this.TheMessageHandler.Exist(azureMsgID))
            {
                // Create Item
                this.TheMessageHandler.Create(new C2LMessageHandlerItem(azureMsgID, DateTime.Now,
                    SessionMessageHandler.IPsToDict(sfgPacks.Select(o => o.LocalIP).ToList()), msgNo, isFromCloud));

                // Relay To G2L
                foreach (var sfgPack in sfgPacks)
                    G2L.Enqueue(logger, sfgPack.LocalIP,
                        new SessionG2LRelayItem(sfgPack.Sfg, azureMsgID));
            }
            else
            {
                string eMsg = "Message Id exist: " + azureMsgID;
                SeriLogHelper.StaticLogError(logger, eMsg);
                // Duplicates are reported to the cloud with code "1" only when the message came
                // from the cloud; local duplicates are only logged.
                if (isFromCloud)
                    G2CSessionManager.EnqueueT3_GF01(this.G2C, "1", azureMsgJson, azureMsgID + ", " + eMsg);
            }
        }

        public void CompleteC2LHandler(ILogger logger,
            string gMsgId, string gwGuid, Action<string> triggerErrAction)
        {
            // Assumes the id exists: callers check IsAllResult on a known id or iterate the
            // timeout items.
            C2LMessageHandlerItem item = TheMessageHandler.Get(gMsgId);
            string msgNo = item.MessageNo;
            // The message number gives the reply command every IP must return; IsStgValid checks
            // against it.
            ToGatewayCommand targetCmd = IoTMsgNoTypeHelper.Convert(msgNo);

            // The results are copied to an array first, so the loops below work on a fixed
            // snapshot.
            var localIPResults = item.LocalIPToResult.ToArray().Select(o => new
            {
                LocalIP = o.Key,
                Result = o.Value,
            });

            // not success
            List<string> notSuccessMsgs = new List<string>();
            // Example: IPs A, B and C, where A answered validly, B answered with the wrong command
            // and C never answered. C is added here and B below, so notSuccessMsgs holds 2 entries
            // and only the error action runs.
            foreach (var entry in localIPResults)
            {
                // When any IP failed, gave an invalid payload or (on a timeout) never answered, only
                // the error action runs. Nothing is converted for the cloud, not even the IPs that
                // succeeded.
                if (entry.Result?.IsSuccess != true)
                    notSuccessMsgs.Add($"('{entry.LocalIP}' failed: {entry.Result?.ErrorMessage ?? "no answer"})");
            }

            // 且取出其內含值轉為 StreamToGateway型態
            var valids = localIPResults.Where(o => o?.Result?.IsSuccess ?? false);

            // Only successful results reach IsStgValid; a result that fails it also counts as an
            // error.
            var localIPToValidStg = new List<(string LocalIP, StreamToGateway Stg)>();
            foreach (var o in valids)
            {
                if (IsStgValid(o.Result.Stg, targetCmd, out string errMsg))
                    localIPToValidStg.Add((o.LocalIP, o.Result.Stg));
                else
                    notSuccessMsgs.Add($"('{o.LocalIP}' not valid: {errMsg})");
            }

            string displayMsg = $"gMsgId: '{gMsgId}', MsgNo: {msgNo}, TargetCommand: {targetCmd}";
            logger.Information($"{displayMsg}, Total Count: '{localIPResults.Count()}, Valid Count: '{localIPToValidStg.Count()}");

            // 回覆廣域訊息內容
            if (notSuccessMsgs.Count > 0)
            {
                string errMsg = $"Handle GMsgId/AzureMsgID: '{gMsgId}' {notSuccessMsgs.Count} error , '{string.Join(", ", notSuccessMsgs)}'";
                SeriLogHelper.StaticLogError(logger, $"Handler gather {notSuccessMsgs.Count} error , '{string.Join(", ", notSuccessMsgs)}'");
                triggerErrAction.Invoke(errMsg);
            }
            else
            {
                // Runs only when every IP succeeded and passed validation, sending the combined
                // response through G2C under displayMsg and gMsgId.
                L2GConvertSingle(gwGuid, msgNo, targetCmd, localIPToValidStg,
                    (json) => this.G2C.Enqueue(new SessionG2CRelayItem(json, displayMsg, DateTime.UtcNow, gMsgId)),
                    (_localIP, gm0Infos) => this.L2GCommandQueue.Enqueue(new L2GCommandItem(_localIP, gm0Infos)));
            }

            // 清除
            TheMessageHandler.Remove(gMsgId);
            logger.Information($"IsComplete: {localIPResults.Count()}, vcount: {localIPToValidStg.Count()}, ecount {notSuccessMsgs.Count}");
        }

        /// <summary>
        /// 產生並發送 定時GM0 訊息
        /// </summary>
        internal void CreateG2LIntervalGM0(ILogger logger, List<string> localIPs)
        {
            // The id is "M-" followed by the full UTC time string and "0". Two calls that format
            // the same time get the same id, and HandleG2LMessage rejects the second as a
            // duplicate.
            string timeStr = DateTimeHelper.ToStringFull(DateTimeHelper.GetUtcNow());
            string fakeAzureMsgId = "M-" + timeStr + "0";
            logger.Information("IntervalGM0: " + fakeAzureMsgId + " => " + string.Join(",", localIPs));
            IEnumerable<C2LConvertedSfgPack> gm0Sfgs = C2LMsgConverter.IoTMsgToGM0Sfg(fakeAzureMsgId, localIPs);

            // isFromCloud is false, so duplicates and timeouts are not reported to the cloud. A
            // completed result still goes through CompleteC2LHandler to G2C like any other.
            HandleG2LMessage(logger, fakeAzureMsgId, "GM0", gm0Sfgs.ToList(), false, string.Empty);
        }
        #endregion
    }
}
