/*
 * Talks JSON to devices on port 1688 in two ways. A static UDP search broadcasts a request on
 * every local subnet and reports each device that answers. A per-instance TCP link runs a
 * challenge-and-hash login and then carries one JSON request and reply at a time. Public request
 * methods only build an unstarted task and put it on _taskQueue. The single worker started after a
 * successful login in ConnectAsync runs each task to the end before taking the next, so SendCore
 * and ReceiveCore never overlap on the shared stream. Close cancels that worker, closes the link
 * and drains the queue, and ConnectAsync calls it before reconnecting.
 */
using Newtonsoft.Json;
using lanlaLia.Model;
using lanlaLia.Tool;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace lanlaLia.Interface {
    /// <summary>
    /// One instance holds one device link; the search members are static and shared by every
    /// instance.
    /// </summary>
    public class JsonRpcCtrl {
        public delegate void JsonRpcCtrlResponseEventDelegate(JsonRpcCtrl sender, JsonRpcResponseModel resp);
        public delegate void JsonRpcCtrlConnectEventDelegate(JsonRpcCtrl sender, JsonRpcEnumConnectionCode code);
        public delegate void JsonRpcCtrlSearchFoundEventDelegate(DeviceModel foundDevice);
        public delegate void JsonRpcCtrlSearchCompletedEventDelegate();

        //========For Search========
        private static Socket _searchReceiveSocket = null;
        /// <summary>
        /// Non-null and not canceled means a search is running. BegingSearch checks this to refuse
        /// a second start, and ReceiveBroadcast compares its own copy with it to tell whether it is
        /// still the current search.
        /// </summary>
        private static CancellationTokenSource _searchTaskCancelTS = null;
        /// <summary>
        /// Maps an IP address to the raw reply text of the current search, so each device is
        /// reported once; replaced on each new search and cleared by StopSearch.
        /// </summary>
        private static Dictionary<string, string> _searchResultTable = null;

        //========For Instance========
        private TcpClient _client = null;
        /// <summary>
        /// Stream of _client; every request write and reply read goes through it, and once
        /// connected only the queue worker touches it.
        /// </summary>
        private NetworkStream _streamer = null;
        private string _ip;
        private int _port;
        /// <summary>
        /// Kept after login so SendRS232RawCommand can reconnect with the same password.
        /// </summary>
        private string _password;
        /// <summary>
        /// Id taken from the device greeting; SendCore stamps it on every request.
        /// </summary>
        private string _id;
        /// <summary>
        /// Unstarted request tasks in call order; ProcessTaskQueue starts them one by one, and
        /// Close runs whatever is left.
        /// </summary>
        private ConcurrentQueue<Task<JsonRpcResponseModel>> _taskQueue = new ConcurrentQueue<Task<JsonRpcResponseModel>>();
        private Task _mainTask = null;
        /// <summary>
        /// Cancels the worker of the current connection; each ConnectAsync creates a new source and
        /// the worker holds its own reference to it.
        /// </summary>
        private CancellationTokenSource _mainTaskCancelTS = null;
        /// <summary>
        /// Auto-reset signal that wakes the worker when a task is queued or Close runs. A Set while
        /// the worker is busy stays pending, so its next wait returns at once and it checks the
        /// queue again.
        /// </summary>
        private AutoResetEvent _evStatus = new AutoResetEvent(false);

        /// <summary>
        /// Raised from ReceiveCore on the worker thread for every outcome, with Code set to
        /// Success, Timeout or Unknown.
        /// </summary>
        public event JsonRpcCtrlResponseEventDelegate ResponseReceived = null;
        /// <summary>
        /// Raised on ConnectAsync's background thread; some failure paths return a code without
        /// raising it, so the returned task carries the full answer.
        /// </summary>
        public event JsonRpcCtrlConnectEventDelegate Connected = null;
        public event JsonRpcCtrlConnectEventDelegate Disconnected = null;
        public static event JsonRpcCtrlSearchFoundEventDelegate SearchFoundDevice = null;
        public static event JsonRpcCtrlSearchCompletedEventDelegate SearchCompleted = null;

        //=======================================================================================
        public JsonRpcCtrl() {
            // Gives both function lists empty values so CheckFunctionSupport and ConnectAsync can
            // use them before any connection.
            Init();
        }

        private void RaiseConnected(JsonRpcEnumConnectionCode code) {
            Connected?.Invoke(this, code);
        }

        private void RaiseDisconnected(JsonRpcEnumConnectionCode code) {
            Disconnected?.Invoke(this, code);
        }

        private void RaiseResponseReceived(JsonRpcResponseModel resp) {
            ResponseReceived?.Invoke(this, resp);
        }

        private static void RaiseSearchFoundDevice(DeviceModel foundDevice) {
            SearchFoundDevice?.Invoke(foundDevice);
        }

        private static void RaiseSearchCompleted() {
            SearchCompleted?.Invoke();
        }

        //========For Search
        public static void BegingSearch() {
            //Avoid restart
            if (_searchTaskCancelTS != null) {
                // A source that is not canceled belongs to a running search (StopSearch is what
                // cancels it), so a second call returns and leaves that search running.
                if (!_searchTaskCancelTS.IsCancellationRequested) {
                    return;
                }
            }

            // New source and table for this search; the listener copies both when it starts, so a
            // later search replacing them does not affect it.
            _searchTaskCancelTS = new CancellationTokenSource();
            _searchResultTable = new Dictionary<string, string>();

            Task.Run(() => {
                // The listener runs for 30 seconds from its start unless StopSearch cancels it
                // earlier.
                DateTime endTime = DateTime.Now.AddSeconds(30);
                ReceiveBroadcast(endTime);
            });

            // The sender runs alongside the listener and sends one datagram per local address, to
            // the broadcast address GetBroadcastAddress gives for it, on port 1688.
            Task.Run(() => {
                using (Socket sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
                    // Broadcast permission must be on before SendTo can target a broadcast
                    // address; both lines set that same flag.
                    sendSocket.EnableBroadcast = true;
                    sendSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);

                    var ipList = IPAddressExtensions.GetAllAddressList();
                    foreach (var ip in ipList) {
                        var broadcastEndPoint = new IPEndPoint(ip.GetBroadcastAddress(), 1688);
                        JsonRpcSearchModel data;
                        data = new JsonRpcSearchModel();
                        // The request carries only the sender's app name and the version string
                        // read from the WPF application resource str_VersionCode.
                        data.Sender = new JsonRpcSearchSenderModel() {
                            AppName = "OMSL",
                            Version = System.Windows.Application.Current.FindResource("str_VersionCode") as string
                        };
                        string jsonString = JsonConvert.SerializeObject(data);
                        // ASCII bytes; the listener decodes replies the same way.
                        byte[] sendData = Encoding.ASCII.GetBytes(jsonString);
                        sendSocket.SendTo(sendData, broadcastEndPoint);
                    }
                }
            });
        }

        public static void StopSearch() {
            // Cancel comes first, so the listener, woken when the socket closes below, sees the
            // request and leaves its loop instead of reading.
            _searchTaskCancelTS?.Cancel();

            // Closing the socket completes any pending BeginReceiveFrom, which releases the
            // listener's wait before its 30 seconds are up.
            _searchReceiveSocket?.Close();
            _searchReceiveSocket = null;

            _searchResultTable?.Clear();
        }

        /// <summary>
        /// Listens until endTime or cancellation and reports each newly answering IP through
        /// SearchFoundDevice. It then ends its search and raises SearchCompleted once per call,
        /// whether it stopped by timeout, cancellation or error.
        /// </summary>
        private static void ReceiveBroadcast(DateTime endTime) {
            // Local copies tie this listener to the search that started it; StopOwnSearch compares
            // them with the static fields.
            var searchCancelTS = _searchTaskCancelTS;
            var searchResultTable = _searchResultTable;
            var receiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Published so StopSearch can close it from another thread.
            _searchReceiveSocket = receiveSocket;
            EndPoint endPoint = null;
            try {
                endPoint = new IPEndPoint(IPAddress.Any, 1688);
                receiveSocket.Bind(endPoint);
            }
            catch(Exception e) {
                SingletonCmd.Instance.BroadcastMsg("Listen JsonRpc port(1688) fail. <MONITOR> <JsonRpcCtrl> [ReceiveBroadcast]:" + e.Message + ".");
                // If this is still the current search, its source is now canceled and the loop
                // below does not run. If a newer search owns the statics, only this socket is
                // closed and the first receive throws into the outer catch.
                StopOwnSearch();
            }

            try {
                while (endTime > DateTime.Now && !searchCancelTS.IsCancellationRequested) {
                    //如果使用 BeginReceiveFrom 接收：null 必须是 AsyncCallback。若要使用 Nothing，需重新修改。
                    //如果使用 ReceiveFrom 会有兩個問題：查詢完成後無法Close socket(查到一半與查詢完成都需要Close)、無法使用CancellationToken
                    byte[] buffer = new byte[256];

                    // An asynchronous receive exposes a wait handle, so the wait can be bounded by
                    // the time left and cut short by closing the socket.
                    var asyncResult = receiveSocket.BeginReceiveFrom(buffer, 0, 256, SocketFlags.None, ref endPoint, null, null);
                    // Waits only for what remains of the window: 12 seconds into a 30-second
                    // search, it waits at most 18 seconds.
                    TimeSpan tsTimeout = endTime - DateTime.Now;
                    // False means the window ran out with nothing received, and the loop condition
                    // then ends the search.
                    if (asyncResult.AsyncWaitHandle.WaitOne((tsTimeout))) {
                        // A close by StopSearch also completes the receive; this check leaves
                        // without calling EndReceiveFrom on the closed socket.
                        if (searchCancelTS.IsCancellationRequested) {
                            break;
                        }

                        // After this call, endPoint holds the sender's address, which becomes the
                        // device IP.
                        int receiveLength = receiveSocket.EndReceiveFrom(asyncResult, ref endPoint);

                        string content = Encoding.ASCII.GetString(buffer, 0, receiveLength);
                        string ipAddress = ((IPEndPoint)endPoint).Address.ToString();

                        try {
                            JsonRpcResponseModel responseData = JsonConvert.DeserializeObject<JsonRpcResponseModel>(content);
                            responseData.RawString = content;
                            responseData.Code = JsonRpcEnumConnectionCode.Success;

                            // Only replies with a result object describe a device; others are
                            // skipped.
                            if (responseData.result == null) {
                                continue;
                            }

                            // The first reply from an IP is reported, and later replies from that
                            // IP in the same search are ignored.
                            if (!searchResultTable.ContainsKey(ipAddress)) {
                                searchResultTable[ipAddress] = content;

                                DeviceModel newDevice = new DeviceModel();
                                newDevice.IpAddress = ipAddress;
                                // The result must hold rs232_port as numeric text, plus mac and
                                // regName; a missing or bad value throws, and the catch below logs
                                // it.
                                newDevice.RS232_Port = Convert.ToInt32(responseData.result["rs232_port"]);
                                newDevice.MacAddressList.Add(responseData.result["mac"]);
                                newDevice.RegulatoryModelName = responseData.result["regName"];
                                RaiseSearchFoundDevice(newDevice);
                            }
                        }
                        catch(Exception e) {
                            SingletonCmd.Instance.BroadcastMsg(ipAddress + " <MONITOR> <JsonRpcCtrl> [ReceiveBroadcast]:" + e.Message + ". RawString:" + content);
                        }
                    }
                }
            }
            catch(Exception e) {
                SingletonCmd.Instance.BroadcastMsg("Search receive socket fail. <MONITOR> <JsonRpcCtrl> [ReceiveBroadcast]:" + e.Message + ".");
            }

            //Avoid duplicate close(to finish) by distinct one time close
            StopOwnSearch();

            // SearchCompleted fires after every exit from the loop, including exits caused by
            // errors.
            RaiseSearchCompleted();

            // While this is still the current search, StopSearch ends it; a newer search keeps its
            // own socket and table, and only this listener's socket is closed.
            void StopOwnSearch() {
                if (_searchTaskCancelTS == searchCancelTS)
                    StopSearch();
                else
                    receiveSocket.Close();
            }
        }

        //========For Instance
        public List<string> FuncTable { get; set; }
        /// <summary>
        /// Filled from funcOsdImportNameTable in the greeting; CheckOsdImportSupport searches it.
        /// </summary>
        public List<string> FuncOsdImportNameList { get; set; }
        /// <summary>
        /// True when the greeting's NoPassword value is the text "1".
        /// </summary>
        public bool IsNoPassword { get; set; }

        /// <summary>
        /// Runs the login on a background task and returns its code. Steps: TCP connect to ip on
        /// port 1688, read the greeting, send an Authentication request carrying the MD5 hash of
        /// the greeting's Value followed by the password, read the reply, and on success start the
        /// queue worker. Each step waits at most timeout milliseconds.
        /// </summary>
        public Task<JsonRpcEnumConnectionCode> ConnectAsync(string ip, string pw, int timeout = 3000) {
            // Reconnecting first tears down the old link, which also cancels its worker and resets
            // the function lists.
            if (_client != null) {
                Close();
            }

            _client = new TcpClient();
            _ip = ip;
            _port = 1688;
            _password = pw;
            // The worker started below keeps this source, so Close cancels exactly this
            // connection's worker through _mainTaskCancelTS.
            var cancelTS = new CancellationTokenSource();
            _mainTaskCancelTS = cancelTS;

            var connTimeout = timeout;
            var connectTask = Task.Factory.StartNew<JsonRpcEnumConnectionCode>(() => {
                try {
                    // Wait returns false when the connect has not finished in time; a connect
                    // error instead surfaces as an exception, caught by the outer catch.
                    if (!_client.ConnectAsync(ip, _port).Wait(connTimeout)) {
                        RaiseConnected(JsonRpcEnumConnectionCode.Timeout);
                        LogWriteLine("ConnectAsync", "Connect timeout");
                        return JsonRpcEnumConnectionCode.Timeout;
                    }

                    if (!_client.Connected) {
                        _client = null;
                        LogWriteLine("ConnectAsync", "Connect fail");
                        return JsonRpcEnumConnectionCode.Unknown;
                    }

                    //receive connection response
                    var buffer = new byte[256];
                    var content = string.Empty;
                    try {
                        _streamer = _client.GetStream();
                        // The greeting may arrive in pieces; ReadJsonReply keeps reading until the
                        // text parses.
                        content = ReadJsonReply(buffer, connTimeout);
                        if (content == null) {
                            RaiseConnected(JsonRpcEnumConnectionCode.Timeout);
                            LogWriteLine("ConnectAsync Response", "Read timeout");
                            return JsonRpcEnumConnectionCode.Timeout;
                        }
                        LogWriteLine("ConnectAsync Response", content);
                    }
                    catch(Exception e) {
                        LogWriteLine("ConnectAsync Response", e.Message);
                        return JsonRpcEnumConnectionCode.Unknown;
                    }

                    var value = "";
                    var hash = "";
                    try {
                        var responseData = JsonConvert.DeserializeObject<JsonRpcRexponseExModel>(content);
                        // Example: with Value "abc" and password "pw", the hash sent is
                        // ToMD5("abcpw").
                        if (responseData.result.TryGetValue("Value", out value)) hash = ToMD5(value + pw);
                        if (responseData.funcTable != null) {
                            // Entries are appended, not replaced; Close is what empties the lists.
                            FuncTable.AddRange(responseData.funcTable.ToList());
                        }
                        if (responseData.funcOsdImportNameTable != null) {
                            FuncOsdImportNameList.AddRange(responseData.funcOsdImportNameTable.ToList());
                        }
                        responseData.result.TryGetValue("NoPassword", out var noPassword);
                        IsNoPassword = noPassword == "1";
                        // Sent as id on the Authentication request and, through SendCore, on every
                        // later request.
                        _id = responseData.id;
                    }
                    catch(Exception e) {
                        LogWriteLine("Connect Parse Response", e.Message);
                        LogWriteLine("Connect Parse Response", content);
                        RaiseConnected(JsonRpcEnumConnectionCode.Unknown);
                        return JsonRpcEnumConnectionCode.Unknown;
                    }

                    try {
                        //send auth
                        var connData = new JsonRpcRequestModel();
                        //Auth_request data
                        connData.id = _id;
                        connData.method = JsonRpcEnumRequestMethod.Authentication.GetString();
                        connData.parameters.Add("Value", hash);
                        connData.parameters.Add("AppName", "OMSL");
                        connData.parameters.Add("Version", System.Windows.Application.Current.FindResource("str_VersionCode") as string);

                        // Each request is one JSON text ended by a carriage return.
                        var connMsg = JsonConvert.SerializeObject(connData) + "\r";
                        byte[] msg = Encoding.ASCII.GetBytes(connMsg);
                        var task = _streamer.WriteAsync(msg, 0, msg.Length);
                        // A write that does not finish in time is reported as Timeout.
                        if (!task.Wait((connTimeout))) {
                            RaiseConnected(JsonRpcEnumConnectionCode.Timeout);
                            LogWriteLine("ConnectAsync Auth", "Send timeout");
                            return JsonRpcEnumConnectionCode.Timeout;
                        }
                    }
                    catch(Exception e) {
                        LogWriteLine("ConnectAsync Auth", e.Message);
                        return JsonRpcEnumConnectionCode.Unknown;
                    }

                    try {
                        //receive auth
                        content = ReadJsonReply(buffer, connTimeout);
                        if (content == null) {
                            RaiseConnected(JsonRpcEnumConnectionCode.Timeout);
                            LogWriteLine("ConnectAsync Auth", "Read timeout");
                            return JsonRpcEnumConnectionCode.Timeout;
                        }
                        var responseData = JsonConvert.DeserializeObject<JsonRpcResponseModel>(content);
                        LogWriteLine("ConnectAsync Auth", "Raw response:" + content);
                        if (responseData.result != null) {
                            responseData.result.TryGetValue("method", out var method);
                            responseData.result.TryGetValue("Status", out var status);
                            // Login succeeds only when the reply's result echoes the
                            // Authentication method name and has Status "Success"; any other
                            // result counts as a password error.
                            if (method == JsonRpcEnumRequestMethod.Authentication.GetString()  &&  status == "Success") {
                                // The worker starts only here, so requests queued before a
                                // successful login wait in the queue until then.
                                _mainTask = Task.Factory.StartNew(() => ProcessTaskQueue(cancelTS), cancelTS.Token);
                                RaiseConnected(JsonRpcEnumConnectionCode.Success);
                                return JsonRpcEnumConnectionCode.Success;
                            }
                            else {
                                RaiseConnected(JsonRpcEnumConnectionCode.PasswordError);
                                LogWriteLine("ConnectAsync Auth", "Password error. Raw response:" + content);
                                return JsonRpcEnumConnectionCode.PasswordError;
                            }
                        }

                        // Reached when the reply has no result object.
                        RaiseConnected(JsonRpcEnumConnectionCode.Unknown);
                        LogWriteLine("ConnectAsync Auth", "Unknown");
                        return JsonRpcEnumConnectionCode.Unknown;
                    }
                    catch(Exception e) {
                        LogWriteLine("ConnectAsync Auth", e.Message);
                        return JsonRpcEnumConnectionCode.Unknown;
                    }
                }
                catch(Exception e) {
                    LogWriteLine("ConnectAsync", e.Message);
                    return JsonRpcEnumConnectionCode.Unknown;
                }
            });
            // The task is already running; callers await it or read Result.
            return connectTask;
        }

        /// <summary>
        /// Ends the link: cancels and wakes the worker, closes the stream and client, runs out the
        /// queue and resets the function lists. _ip, _password and _id keep their values, which
        /// SendRS232RawCommand's reconnect uses for address and password.
        /// </summary>
        public void Close() {
            _mainTaskCancelTS?.Cancel();
            // Set comes after Cancel, so a worker waiting on _evStatus wakes and then sees the
            // cancellation in its loop test.
            _evStatus.Set();

            // Closing the stream makes a read or write in progress end with an error, which frees
            // the worker.
            _streamer?.Close();
            _client?.Close();

            // Queued requests run at once on the closed stream and answer without reaching the
            // device, so no caller is left waiting.
            while (_taskQueue.TryDequeue(out var task)) {
                task.RunSynchronously();
            }
            // FuncTable and FuncOsdImportNameList get fresh empty lists, so support checks return
            // null until the next login.
            Init();
        }

        /// <summary>
        /// Every request method follows this shape: build an unstarted task that sends the request
        /// and reads its reply, queue it, and return it. The task gives null when the send fails,
        /// otherwise whatever ReceiveCore returns.
        /// </summary>
        public Task<JsonRpcResponseModel> CameraAutoTuneAsync(int threshold) {
            var task = new Task<JsonRpcResponseModel>(() => {
                var sendData = new JsonRpcRequestModel();
                sendData.method = JsonRpcEnumRequestMethod.doCameraAutoTuneShutterGain.GetString();
                sendData.parameters.Add("Threshold", threshold);
                // 20000 ms bounds both the write and the reply window for this command.
                sendData.Timeout = 20000;
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> SetCameraResolutionAsync(string value) {
            var task = new Task<JsonRpcResponseModel>(() => {
                var sendData = new JsonRpcRequestModel();
                sendData.method = JsonRpcEnumRequestMethod.setCameraFeature.GetString();
                sendData.parameters.Add("Cmd", "Resolution");
                sendData.parameters.Add("Value", value);
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> GetCameraResolutionAsync() {
            var task = new Task<JsonRpcResponseModel>(() => {
                var sendData = new JsonRpcRequestModel();
                sendData.method = JsonRpcEnumRequestMethod.getCameraFeature.GetString();
                sendData.parameters.Add("Cmd", "Resolution");
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> TakePictureAsync() {
            var task = new Task<JsonRpcResponseModel>(() => {
                var sendData = new JsonRpcRequestModel();
                sendData.method = JsonRpcEnumRequestMethod.getCameraFeature.GetString();
                sendData.parameters.Add("Cmd", "TakeFrame");
                // Each read takes up to 1,024,000 bytes (1024 × 1000) for the frame data;
                // ReceiveCore still appends reads until the text parses.
                sendData.ResponseBufferSize = 1024 * 1000;
                // 30000 ms for the write and the whole reply.
                sendData.Timeout = 30000;
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> GetPictureAsync(bool isBefore) {
            var task = new Task<JsonRpcResponseModel>(() => {
                var sendData = new JsonRpcRequestModel();
                sendData.method = JsonRpcEnumRequestMethod.getPicture.GetString();
                sendData.Timeout = 30000;
                // isBefore selects beforeAF, otherwise afterAF.
                if (isBefore) {
                    sendData.parameters.Add("Cmd", "beforeAF");
                } else {
                    sendData.parameters.Add("Cmd", "afterAF");
                }
                sendData.ResponseBufferSize = 1024 * 1000;
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> GetOSDCloneAsync() {
            var task = new Task<JsonRpcResponseModel>(() => {
                var sendData = new JsonRpcRequestModel();
                sendData.method = JsonRpcEnumRequestMethod.TransferOSD.GetString();
                sendData.parameters.Add("Direction", "FromDevice");
                // Reads of up to 102,400 bytes within a 60000 ms window.
                sendData.ResponseBufferSize = 1024 * 100;
                sendData.Timeout = 60000;
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> SetOSDCloneAsync(string osdData, string model, string version) {
            var task = new Task<JsonRpcResponseModel>(() => {
                var sendData = new JsonRpcRequestModel();
                sendData.Timeout = 60000;
                sendData.method = JsonRpcEnumRequestMethod.TransferOSD.GetString();
                sendData.parameters.Add("Direction", "ToDevice");
                // The OSD data travels in a parameter named result, next to model and version.
                sendData.parameters.Add("result", osdData);
                sendData.parameters.Add("model", model);
                sendData.parameters.Add("version", version);
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> SetACUTargetAsync(int x, int y) {
            var task = new Task<JsonRpcResponseModel>(() => {
                var sendData = new JsonRpcRequestModel();
                sendData.method = JsonRpcEnumRequestMethod.setACUTarget.GetString();
                sendData.parameters.Add("targetX", x);
                sendData.parameters.Add("targetY", y);
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> GetACUTargetAsync() {
            var task = new Task<JsonRpcResponseModel>(() => {
                var sendData = new JsonRpcRequestModel();
                sendData.method = JsonRpcEnumRequestMethod.getACUTarget.GetString();
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> ShowACUTarget(int x, int y) {
            var task = new Task<JsonRpcResponseModel>(() => {
                var sendData = new JsonRpcRequestModel();
                sendData.method = JsonRpcEnumRequestMethod.showACUTestPattern.GetString();
                // This request always sends show as 0 together with the target point.
                sendData.parameters.Add("show", 0);
                sendData.parameters.Add("targetX", x);
                sendData.parameters.Add("targetY", y);
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> StartACUAsync() {
            var task = new Task<JsonRpcResponseModel>(() => {
                var sendData = new JsonRpcRequestModel();
                sendData.method = JsonRpcEnumRequestMethod.doACUFunction.GetString();
                // 330000 ms, that is 5.5 minutes, for the write and the whole reply window.
                sendData.Timeout = 330000;
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> ResetACUAsync() {
            var task = new Task<JsonRpcResponseModel>(() => {
                var sendData = new JsonRpcRequestModel();
                sendData.method = JsonRpcEnumRequestMethod.resetCUFunction.GetString();
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> ApplyACUResultAsync(bool isBefore) {
            var task = new Task<JsonRpcResponseModel>(() => {
                var str = isBefore ? "before" : "after";
                var sendData = new JsonRpcRequestModel();
                sendData.method = JsonRpcEnumRequestMethod.applyACUResult.GetString();
                sendData.parameters.Add("Cmd", str);
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        /// <summary>
        /// Uses the caller's model itself; its Timeout and ByteEncoding are overwritten when the
        /// task runs.
        /// </summary>
        public Task<JsonRpcResponseModel> SendAdvBroadcastAsync(BroadcastRequestModel sendData) {
            var task = new Task<JsonRpcResponseModel>(() => {
                sendData.Timeout = 30000;
                // SendCore encodes the request with this, while ReceiveCore still decodes replies
                // as ASCII.
                sendData.ByteEncoding = Encoding.UTF8;
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }


        /// <summary>
        /// Builds the shared setProjectorCtrl request as an unstarted task and does not queue it.
        /// The wrappers below queue it; a direct caller must pass the task to EnqueuTask or it is
        /// never sent.
        /// </summary>
        public Task<JsonRpcResponseModel> LensSettingCore(string methodKey, string eventName, int hold) {
            var task = new Task<JsonRpcResponseModel>(() => {
                JsonRpcRequestModel sendData = new JsonRpcRequestModel();
                sendData.method = JsonRpcEnumRequestMethod.setProjectorCtrl.GetString();
                sendData.parameters.Add("event", eventName);
                // hold is sent unchanged; key picks lenshift, focus or zoom.
                sendData.parameters.Add("hold", hold);
                sendData.parameters.Add("key", methodKey);
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            return task;
        }
        public Task<JsonRpcResponseModel> LensShiftUp(int hold) {
            var task = LensSettingCore("lenshift", "up", hold);
            EnqueuTask(task);
            return task;
        }
        public Task<JsonRpcResponseModel> LensShiftDown(int hold) {
            var task = LensSettingCore("lenshift", "down", hold);
            EnqueuTask(task);
            return task;
        }
        public Task<JsonRpcResponseModel> LensShiftLeft(int hold) {
            var task = LensSettingCore("lenshift", "left", hold);
            EnqueuTask(task);
            return task;
        }
        public Task<JsonRpcResponseModel> LensShiftRight(int hold) {
            var task = LensSettingCore("lenshift", "right", hold);
            EnqueuTask(task);
            return task;
        }
        public Task<JsonRpcResponseModel> LensShiftCenter(int hold) {
            var task = LensSettingCore("lenshift", "center", hold);
            EnqueuTask(task);
            return task;
        }

        /// <summary>
        /// Focus in sends event up and focus out sends down.
        /// </summary>
        public Task<JsonRpcResponseModel> LensFocusIn(int hold) {
            var task = LensSettingCore("focus", "up", hold);
            EnqueuTask(task);
            return task;
        }
        public Task<JsonRpcResponseModel> LensFocusOut(int hold) {
            var task = LensSettingCore("focus", "down", hold);
            EnqueuTask(task);
            return task;
        }
        /// <summary>
        /// Zoom in sends event down and zoom out sends up.
        /// </summary>
        public Task<JsonRpcResponseModel> LensZoomIn(int hold) {
            var task = LensSettingCore("zoom", "down", hold);
            EnqueuTask(task);
            return task;
        }
        public Task<JsonRpcResponseModel> LensZoomOut(int hold) {
            var task = LensSettingCore("zoom", "up", hold);
            EnqueuTask(task);
            return task;
        }


        //====================================
        public Task<JsonRpcResponseModel> GetPortStatus() {
            // The requests below build their model when called, not when the task runs; SendCore
            // fills in only the id later.
            var sendData = new OCHubRequestModel();
            sendData.method = JsonRpcEnumRequestMethod.PortStatus.GetString();
            var task = new Task<JsonRpcResponseModel>(() => {
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> GetIsConnected() {
            var sendData = new OCHubRequestModel {
                method = JsonRpcEnumRequestMethod.IsConnected.GetString(),
                parameters = null
            };
            var task = new Task<JsonRpcResponseModel>(() => SendCore(sendData) == JsonRpcEnumConnectionCode.Success ? ReceiveCore(sendData) : null);
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> GetBaudRate() {
            var sendData = new OCHubRequestModel {
                method = JsonRpcEnumRequestMethod.BaudRate.GetString(),
                parameters = null
            };
            var task = new Task<JsonRpcResponseModel>(() => SendCore(sendData) == JsonRpcEnumConnectionCode.Success ? ReceiveCore(sendData) : null);
            EnqueuTask(task);
            return task;
        }

        /// <summary>
        /// One reconnect and resend is tried when the first send fails.
        /// </summary>
        public Task<JsonRpcResponseModel> SendRS232RawCommand(string command, string isLinkage) {
            var sendData = new OCHubRequestModel();
            sendData.Timeout = 5000;
            sendData.method = JsonRpcEnumRequestMethod.RawCommand.GetString();
            sendData.RS232 = new OCHubRS232Model();
            sendData.RS232.cmd = command;
            sendData.RS232.overridelink = isLinkage;
            var task = new Task<JsonRpcResponseModel>(() => {
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                else {
                    LogWriteLine("SendRS232RawCommand", "Send fail, retry again.");
                    // ConnectAsync with the stored address and password first runs Close on this
                    // worker thread, which cancels this connection's worker and runs any queued
                    // tasks here. The resend then goes over the new stream.
                    var conn = ConnectAsync(_ip, _password, 3000);
                    // Blocks this task until the new login finishes.
                    var result = conn.Result;
                    if (result == JsonRpcEnumConnectionCode.Success) {
                        if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                            return ReceiveCore(sendData);
                        }
                    }
                    else {
                        LogWriteLine("SendRS232RawCommand", "Connect fail:" + result);
                    }
                    return null;
                }
            });
            EnqueuTask(task);
            return task;            
        }

        public Task<JsonRpcResponseModel> SendPortAutoCommand(int mode) {
            var sendData = new OCHubRequestModel();
            sendData.Timeout = 20000;
            sendData.method = JsonRpcEnumRequestMethod.PortAuto.GetString();
            sendData.PortAuto = new OCHubPortAutoModel();
            // mode is sent as text, so 2 becomes "2".
            sendData.PortAuto.Mode = $"{mode}";
            var task = new Task<JsonRpcResponseModel>(() => {
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;            
        }

        public Task<JsonRpcResponseModel> SendPortManualCommand(OCHubPortManualModel manualModel) {
            var sendData = new OCHubRequestModel();
            sendData.method = JsonRpcEnumRequestMethod.PortManual.GetString();
            sendData.Timeout = 20000;
            sendData.PortManual = manualModel;
            var task = new Task<JsonRpcResponseModel>(() => {
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;            
        }

        public Task<JsonRpcResponseModel> GetPortraitModeStatusAsync() {
            var sendData = new OCHubRequestModel();
            sendData.method = JsonRpcEnumRequestMethod.GetPortraitMode.GetString();
            var task = new Task<JsonRpcResponseModel>(() => {
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        public Task<JsonRpcResponseModel> SetPortraitModeStatusAsync(string orientation) {
            var sendData = new OCHubRequestModel();
            sendData.method = JsonRpcEnumRequestMethod.SetPortraitMode.GetString();
            sendData.parameters.Add("Orientation", orientation);
            var task = new Task<JsonRpcResponseModel>(() => {
                if (SendCore(sendData) == JsonRpcEnumConnectionCode.Success) {
                    return ReceiveCore(sendData);
                }
                return null;
            });
            EnqueuTask(task);
            return task;
        }

        /// <summary>
        /// Public so callers can queue tasks built by LensSettingCore. The task must not be started
        /// yet, because the worker calls Start on it.
        /// </summary>
        public void EnqueuTask(Task<JsonRpcResponseModel> task) {
            _taskQueue.Enqueue(task);
            _evStatus.Set();
        }

        /// <summary>
        /// Three-way answer: null when no function list is known (before login, after Close, or
        /// none sent by the device); otherwise whether the exact name from GetString is listed.
        /// </summary>
        public bool? CheckFunctionSupport(JsonRpcEnumFunction func) {
            if (FuncTable == null || FuncTable.Count == 0) {
                return null;
            }

            var found = FuncTable.FirstOrDefault(x => x == func.GetString());
            return found != null;
        }

        public bool? CheckOsdImportSupport(string regName) {
            if (FuncOsdImportNameList == null || FuncOsdImportNameList.Count == 0) {
                return null;
            }

            // Exact, case-sensitive match on regName.
            var found = FuncOsdImportNameList.FirstOrDefault(x => x == regName);
            return found != null;
        }
        /// <summary>
        /// Called by the constructor and by Close.
        /// </summary>
        private void Init() {
            FuncTable = new List<string>();
            FuncOsdImportNameList = new List<string>();
        }

        /// <summary>
        /// Sends one request. It stamps the connection id, serializes with a trailing carriage
        /// return, encodes with the request's ByteEncoding and writes, waiting at most the
        /// request's Timeout. Returns Timeout for a slow write and Unknown for any exception, such
        /// as a closed stream.
        /// </summary>
        private JsonRpcEnumConnectionCode SendCore(JsonRpcRequestModel requestData) {
            try {
                requestData.id = _id;
                var sendMsg = JsonConvert.SerializeObject(requestData) + "\r";
                LogWriteLine("SendCore", "Send json:" + sendMsg);
                var buffer = requestData.ByteEncoding.GetBytes(sendMsg);
                var task = _streamer.WriteAsync(buffer, 0, buffer.Length);
                if (!task.Wait(requestData.Timeout)) {
                    LogWriteLine("SendCore", "Send timeout");
                    return JsonRpcEnumConnectionCode.Timeout;
                }
            }
            catch(Exception e) {
                LogWriteLine("SendCore", e.Message);
                return JsonRpcEnumConnectionCode.Unknown;
            }
            return JsonRpcEnumConnectionCode.Success;
        }

        /// <summary>
        /// Reads until the appended text parses as a JsonRpcResponseModel and raises
        /// ResponseReceived with the outcome. Example: a reply split so the first read gives
        /// {"id":"1","res and the second gives ult":{...}} fails to parse after the first read and
        /// parses after the second.
        /// </summary>
        private JsonRpcResponseModel ReceiveCore(JsonRpcRequestModel requestData) {
            JsonRpcResponseModel resp = null;
            var content = string.Empty;
            var isReceiveSucrss = false;
            // Read errors may repeat up to 10 times; zero also marks a link closed by the device.
            var retry = 10;
            DateTime timeST = DateTime.Now;
            do {
                //retry and avoid override first packet
                var buffer = new byte[requestData.ResponseBufferSize];
                // Total time since the first read is checked on each pass. A run of partial reads
                // can therefore exceed Timeout by at most one read's wait.
                if(((DateTime.Now - timeST).TotalMilliseconds > requestData.Timeout)) {
                    var respInner = new JsonRpcResponseModel();
                    respInner.Code = JsonRpcEnumConnectionCode.Timeout;
                    RaiseResponseReceived(respInner);
                    resp = respInner;
                    LogWriteLine("ReceiveCore", "Recv timeout.");
                    break;
                }
                try {
                    var task = _streamer.ReadAsync(buffer, 0, buffer.Length);
                    // A single read that waits longer than Timeout ends the receive with a Timeout
                    // response.
                    if (!task.Wait(requestData.Timeout)) {
                        var respInner = new JsonRpcResponseModel();
                        respInner.Code = JsonRpcEnumConnectionCode.Timeout;
                        RaiseResponseReceived(respInner);
                        resp = respInner;
                        LogWriteLine("ReceiveCore", "Recv timeout.");
                        break;
                    }
                    var lenth = task.Result;
                    // Zero bytes means the device closed the link; setting retry to 0 turns this
                    // into the Unknown result below, whatever was gathered.
                    if (lenth == 0) {
                        retry = 0;
                        break;
                    }
                    // Decoded as ASCII whatever ByteEncoding the request used.
                    content += Encoding.ASCII.GetString(buffer, 0, lenth);
                    //need recv more
                    try {
                        resp = JsonConvert.DeserializeObject<JsonRpcResponseModel>(content);
                        resp.RawString = content;
                        resp.Code = JsonRpcEnumConnectionCode.Success;
                        isReceiveSucrss = true;
                        LogWriteLine("ReceiveCore", "Recv json:" + resp.RawString);
                        RaiseResponseReceived(resp);
                    }
                    catch(Exception e) {
                        LogWriteLine("ReceiveCore", "Parse json exception:" + e.Message);
                        LogWriteLine("ReceiveCore", "Json data:" + content);
                        // A parse failure means the reply is not complete yet, so the next read
                        // appends to content.
                        continue;
                    }
                }
                catch(Exception e) {
                    LogWriteLine("ReceiveCore", "ReadAsync exception:" + e.Message);
                    --retry;
                    if (retry == 0) break;
                    continue;
                }
            } while (isReceiveSucrss == false);
            // Reached after 10 read exceptions or a closed link; returns an Unknown response
            // instead of any partial text.
            if (retry == 0) {
                LogWriteLine("ReceiveCore", "Retry max");
                var respInner = new JsonRpcResponseModel();
                respInner.Code = JsonRpcEnumConnectionCode.Unknown;
                RaiseResponseReceived(respInner);
                resp = respInner;
            }
            return resp;
        }

        /// <summary>
        /// Worker loop for one connection. It sleeps on _evStatus while the queue is empty;
        /// otherwise it starts the oldest task and waits for it before the next. Each request's
        /// reply is therefore read before the next request is written. The loop ends when its own
        /// source is canceled.
        /// </summary>
        private void ProcessTaskQueue(CancellationTokenSource cancelTS) {
            LogWriteLine("ProcessTaskQueue", "Queue enter");
            while (cancelTS.IsCancellationRequested == false) {
                int count = _taskQueue.Count();
                if (count == 0) {
                    _evStatus.WaitOne();
                }
                else {
                    if (_taskQueue.TryDequeue(out Task<JsonRpcResponseModel> task)) {
                        task.Start();
                        // Waiting with the token lets Close stop the wait on a long request
                        // instead of blocking for that request's full Timeout.
                        task.Wait(cancelTS.Token);
                    }
                }
            }
            LogWriteLine("ProcessTaskQueue", "Queue exit");
        }

        /// <summary>
        /// Uppercase hex MD5 of the ASCII bytes: hash bytes 0x0A and 0xFF become "0A-FF" from
        /// BitConverter, then "0AFF". The result is always 32 characters.
        /// </summary>
        private string ToMD5(string str) {
            using (var hash = System.Security.Cryptography.MD5.Create()) {
                var sourceBytes = Encoding.ASCII.GetBytes(str);
                var hashBytes = hash.ComputeHash(sourceBytes);
                var hashStr = BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToUpper();
                return hashStr;
            }
        }

        /// <summary>
        /// Reads until the text gathered is whole JSON or the device closes the link, since a reply
        /// can come in several pieces. Returns null when a read times out.
        /// </summary>
        private string ReadJsonReply(byte[] buffer, int timeout) {
            var content = string.Empty;
            int length;
            do {
                var task = _streamer.ReadAsync(buffer, 0, buffer.Length);
                if (!task.Wait(timeout)) {
                    return null;
                }
                length = task.Result;
                // The buffer is reused, so each piece is decoded before the next read overwrites
                // it.
                content += Encoding.ASCII.GetString(buffer, 0, length);
            } while (length > 0 && !IsCompleteJson(content));
            return content;
        }

        /// <summary>
        /// Any text Json.NET can parse counts as complete; only a JsonException means more text is
        /// needed.
        /// </summary>
        private static bool IsCompleteJson(string content) {
            try {
                JsonConvert.DeserializeObject(content);
                return true;
            }
            catch (JsonException) {
                return false;
            }
        }

        /// <summary>
        /// Each line reads ip, port, the tags and the method, e.g. for SendCore: "… 1688
        /// &lt;MONITOR&gt; &lt;JsonRpcCtrl&gt; [SendCore]:Send timeout".
        /// </summary>
        private void LogWriteLine(string method, string str) {
            SingletonCmd.Instance.BroadcastMsg($"{_ip} {_port} <MONITOR> <JsonRpcCtrl> [{method}]:{str}");
        }
    }
}
