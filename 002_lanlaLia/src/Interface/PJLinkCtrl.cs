/*
 * Controls projectors over the PJLink protocol on port 4352. A static UDP search broadcasts a
 * Class 2 search command on every local subnet and reports each new replying address, while each
 * instance holds one TCP connection and a command queue. BeginConnect opens the socket on a
 * background task, reads the device's greeting, keeps any authentication key it carries, and on
 * success starts ProcessCommandQueue, which takes queued commands one at a time and runs each
 * through SendCommand. Callers enqueue with BeginSendCommand and watch the returned command's
 * IsCompleted and Response, or use the SendCommandAsync wrappers, which spin on that flag;
 * _evStatus wakes the worker on every enqueue and on Close. If the socket has dropped, the worker
 * calls Reconnect before sending and ends its loop if that fails.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using lanlaLia.Tool;

namespace lanlaLia.Interface
{
    /// <summary>
    /// Each instance drives one device connection, while the search members are static and shared
    /// by all instances.
    /// </summary>
    public class PJLinkCtrl
    {
        #region Constructor

        /// <summary>
        /// IsExited starts at -1 before any worker has run; ProcessCommandQueue sets it to 1 while
        /// looping and to 0 when it leaves. A token source exists from the start so that Close can
        /// cancel it even before BeginConnect.
        /// </summary>
        public PJLinkCtrl()
        {
            _taskLockObj = new object();
            _isConnected = false;
            _mainTaskCancelTS = new System.Threading.CancellationTokenSource();
            _mainTask = null;
            IsExited = -1;
        }
        #endregion

        #region Delegate Function Define

        public delegate void PJLinkCtrlConnectionEvent(PJLinkCtrl sender, PJLinkEnumConnectionCode code);
        public delegate void PJLinkCtrlCommandEventDelegate(PJLinkCtrl sender, PJLinkResponse resp);
        public delegate void PJLinkCtrlPrevSendCommandEventDelegate(PJLinkCtrl sender, PJLinkCommand cmd);
        public delegate void PJLinkCtrlCommandQueueEventDelegate(PJLinkCtrl sender);
        public delegate void PJLinkCtrlSearchFoundEventDelegate(Model.DeviceModel foundDevice);
        public delegate void PJLinkCtrlSearchCompletedEventDelegate();
        #endregion

        #region Event

        public event PJLinkCtrlConnectionEvent Connected;
        public event PJLinkCtrlConnectionEvent Disconnected;
        public event PJLinkCtrlPrevSendCommandEventDelegate PreviewSendCommand;
        public event PJLinkCtrlCommandEventDelegate CommandResponseReceived;
        public event PJLinkCtrlCommandQueueEventDelegate CommandQueueWaitting;
        public event PJLinkCtrlCommandQueueEventDelegate CommandQueueWakup;
        /// <summary>
        /// Both static search events are raised on the listener's pool thread, not on the thread
        /// that called BeginSearch.
        /// </summary>
        public static event PJLinkCtrlSearchFoundEventDelegate SearchFoundDevice;
        public static event PJLinkCtrlSearchCompletedEventDelegate SearchCompleted;
        #endregion

        #region Static Function

        /// <summary>
        /// Starts two pool tasks, a listener that collects replies for 30 seconds and a sender that
        /// broadcasts once per local address, then returns at once; results arrive only through
        /// SearchFoundDevice and SearchCompleted.
        /// </summary>
        public static void BeginSearch()
        {
            // A token source that exists and is not cancelled marks a running search, so a second
            // call returns here and only one listener binds the port at a time; StopSearch or the
            // listener's own exit cancels it and reopens the way.
            if (_searchTaskCancelTS != null && !_searchTaskCancelTS.IsCancellationRequested)
            {
                return;
            }

            // 創建搜索任務的取消標誌
            _searchTaskCancelTS = new System.Threading.CancellationTokenSource();
            // 創建搜索結果表
            _searchResultTable = new System.Collections.Generic.Dictionary<string, string>();

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // The deadline is fixed here, 30 seconds from the call, and the listener's waits
                // are measured against it.
                ReceiveBroadcast(DateTime.Now.AddSeconds(30));
            });

            // 創建搜索任務
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // 創建用於廣播的 Socket 對象
                using (System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    // 啟用廣播
                    socket.EnableBroadcast = true;
                    socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Broadcast, true);

                    // 獲取本機所有 IP 地址
                    System.Collections.Generic.List<System.Net.IPAddress> localIPs = Tool.IPAddressExtensions.GetAllAddressList();

                    // 將構建的命令發送到廣播地址
                    foreach (var localIP in localIPs)
                    {
                        // 計算每個網段的廣播地址
                        IPEndPoint broadcastEndPoint = new IPEndPoint(localIP.GetBroadcastAddress(), 4352);
                        // The search command is built with an empty separator and parameter; its
                        // CommandLine text is what goes out as ASCII bytes.
                        PJLinkCommand cmd = new PJLinkCommand()
                        {
                            HeaderClass = PJLinkEnumHeaderClass.Class2,
                            CommandBody = PJLinkEnumCommandBody.Search,
                            Separator = PJLinkEnumSeparator.Empty,
                            Parameter = "",
                        };
                        byte[] data = Encoding.ASCII.GetBytes(cmd.CommandLine);
                        // One datagram goes to each local address's broadcast address as computed
                        // by GetBroadcastAddress, on port 4352, so every subnet the machine sits
                        // on is queried.
                        socket.SendTo(data, broadcastEndPoint); // 使用 SendTo 方法手動指定目標 IPEndPoint
                    }
                }
            });
        }

        /// <summary>
        /// Cancelling lets the listener loop end at its next check, and closing the socket ends its
        /// pending receive. Nulling the statics does not affect a running listener, which holds its
        /// own references.
        /// </summary>
        public static void StopSearch()
        {
            _searchTaskCancelTS?.Cancel();
            _searchReceiveSocket?.Close();
            _searchReceiveSocket = null;
            _searchResultTable?.Clear();
            _searchResultTable = null;
        }

        /// <summary>
        /// The token source and result table are copied into locals so that a StopSearch followed
        /// by a new BeginSearch, which replace the statics, cannot swap them under this loop.
        /// </summary>
        private static void ReceiveBroadcast(DateTime endTime)
        {
            var searchCancelTS = _searchTaskCancelTS;
            var searchResultTable = _searchResultTable;
            var receiveSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _searchReceiveSocket = receiveSocket;
            EndPoint localEndPoint = new IPEndPoint(IPAddress.Any, 4352);
            // The receive socket binds to all IPv4 addresses on port 4352; localEndPoint is passed
            // by ref to each receive and comes back holding the sender's address.
            receiveSocket.Bind(localEndPoint);

            while (endTime > DateTime.Now && searchCancelTS.IsCancellationRequested == false)
            {
                byte[] buffer = new byte[256];
                // Each pass posts one receive into a fresh 256-byte buffer and waits on its handle
                // instead of blocking, so cancellation and the deadline are both checked between
                // datagrams.
                var ar = receiveSocket.BeginReceiveFrom(buffer, 0, 256, SocketFlags.None, ref localEndPoint, null, null);
                // The wait is the time left until the deadline, so the total listening time stays
                // near 30 seconds however many replies arrive; for example, a reply at 12 seconds
                // leaves an 18-second wait for the next one.
                var timeout = endTime - DateTime.Now;
                if (ar.AsyncWaitHandle.WaitOne(timeout))
                {
                    // When StopSearch cancels during the wait, the loop leaves here without
                    // calling EndReceiveFrom.
                    if (searchCancelTS.IsCancellationRequested)
                        break;

                    // EndReceiveFrom writes the replying device's endpoint into localEndPoint,
                    // which is why the IP is read from it next.
                    int byteRead = receiveSocket.EndReceiveFrom(ar, ref localEndPoint);
                    string message = Encoding.ASCII.GetString(buffer, 0, byteRead);
                    string ip = ((IPEndPoint)localEndPoint).Address.ToString();

                    // Assigning ResponseLine is what makes ResponseParameter available; the code
                    // is set to Success directly because search replies are not classified
                    // further.
                    PJLinkResponse resp = new PJLinkResponse();
                    resp.ResponseLine = message;
                    resp.ResponseCode = PJLinkEnumResponseCode.Success;
                    // Datagrams with an empty parameter carry nothing to record and are skipped.
                    if (resp.ResponseParameter == "")
                        continue;

                    // The first reply from an IP is kept and reported; later replies from the same
                    // IP during this search are ignored, so each device is raised once per search.
                    if (searchResultTable.ContainsKey(ip) == false &&
                        resp.ResponseParameter != "")
                    {
                        // The reply parameter is stored both in the table and as the device's
                        // first MAC address entry.
                        searchResultTable[ip] = resp.ResponseParameter;
                        Model.DeviceModel foundDevice = new Model.DeviceModel();
                        foundDevice.IpAddress = ip;
                        foundDevice.MacAddressList.Add(resp.ResponseParameter);
                        foundDevice.DeviceType = DeviceTypeEnum.DeviceType.PJLinkV2;
                        RaiseSearchFoundDevice(foundDevice);
                    }
                }
            }
            // While this is still the current search, StopSearch closes its socket and clears its
            // table so the next BeginSearch can proceed; a newer search is left alone and only this
            // listener's own socket is closed.
            if (_searchTaskCancelTS == searchCancelTS)
                StopSearch();
            else
                receiveSocket.Close();
            // Raised on every way out of the loop, whether the deadline passed or the search was
            // cancelled.
            RaiseSearchCompleted();
        }
        /// <summary>
        /// Invoked on the listener thread, so a slow handler delays receiving the next reply.
        /// </summary>
        private static void RaiseSearchFoundDevice(Model.DeviceModel foundDevice)
        {
            if (SearchFoundDevice != null)
            {
                SearchFoundDevice(foundDevice);
            }
        }
        /// <summary>
        /// Called once per listener, after its socket has been closed.
        /// </summary>
        private static void RaiseSearchCompleted()
        {
            if (SearchCompleted != null)
            {
                SearchCompleted();
            }
        }

        #endregion

        #region Property

        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        public int Port
        {
            get { return _port; }
            private set { _port = value; }
        }
        public bool IsConnected
        {
            get { return _isConnected; }
            private set { _isConnected = value; }
        }
        /// <summary>
        /// Written with Interlocked.Exchange so the worker's state change is visible to other
        /// threads: -1 never started, 1 looping, 0 exited.
        /// </summary>
        public int IsExited
        {
            get { return _isExited; }
            private set { System.Threading.Interlocked.Exchange(ref _isExited, value); }
        }
        #endregion

        #region Connection function

        /// <summary>
        /// Returns at once; the result comes only through the Connected event, with Success,
        /// Timeout, PasswordError or Unknown. It does nothing while IsConnected is true.
        /// </summary>
        public void BeginConnect(string address, string password, int port = 4352, int timeout = DEFAULT_TIMEOUT)
        {
            if (IsConnected)
                return;

            Address = address;
            Port = port;
            Password = password;
            // The serial counter restarts, so the first command queued after this call gets number
            // 1.
            _cmdSerialNumber = 0;
            // An empty key means no authentication; SendCommand adds the hash prefix only when the
            // key is not empty.
            _pjKey = "";
            IsConnected = false;

            // Close cancels the previous source, so a fresh one is needed for the worker started
            // below.
            this._mainTaskCancelTS = new System.Threading.CancellationTokenSource();
            // clear previous queue
            PJLinkCommand cmdparam;
            // Leftover commands are marked completed without a response, so callers waiting on
            // them are released instead of having them sent on the new connection.
            while (_cmdQueue.TryDequeue(out cmdparam))
            {
                cmdparam.IsCompleted = true;
            }
            Task.Factory.StartNew(() =>
            {
                /// create client
                try
                {
                    WriteDebugLog("Connect start.");
                    // A new socket is made on each connect. IPAddress.Parse needs a literal IP
                    // address; anything else throws and ends in the outer catch, which reports
                    // Unknown.
                    _client = new System.Net.Sockets.Socket(SocketType.Stream, ProtocolType.Tcp);

                    // 使用 BeginConnect 進行非同步連接
                    var ar = _client.BeginConnect(IPAddress.Parse(address), port, null, null);

                    // 等待連接完成或超時
                    bool success = ar.AsyncWaitHandle.WaitOne(timeout);

                    if (success)
                    {
                        WriteDebugLog("Connect begin receive.");

                        // The device speaks first after the connection opens, so this reads its
                        // greeting before any command is sent.
                        byte[] recvData = new byte[256];
                        _client.ReceiveTimeout = timeout;
                        var arRecv = _client.BeginReceive(recvData, 0, 256, SocketFlags.None, null, null);
                        // No greeting within the timeout is reported as Timeout and the socket is
                        // closed.
                        if (!arRecv.AsyncWaitHandle.WaitOne(timeout))
                        {
                            WriteDebugLog("Connect receive timeout");
                            RaiseConnected(PJLinkEnumConnectionCode.Timeout);
                            Close();
                            return;
                        }

                        try
                        {
                            int byteRecvLength = _client.EndReceive(arRecv);
                            string recvResp = Encoding.ASCII.GetString(recvData, 0, byteRecvLength);
                            if (byteRecvLength > 0)
                            {
                                WriteDebugLog("Connect response:" + recvResp);
                            }

                            // A greeting starting "PJLINK 1 " asks for authentication; removing
                            // that prefix and trimming leaves the random key, so "PJLINK 1
                            // a1b2c3d4\r" gives the key "a1b2c3d4".
                            if (recvResp.IndexOf("PJLINK 1 ", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                _pjKey = Regex.Replace(recvResp, "PJLINK 1 ", "", RegexOptions.IgnoreCase).Trim();

                                // A power query is the first authenticated command, and its answer
                                // shows whether the hash of key and password was accepted.
                                PJLinkCommand testCmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.Power, "?");
                                PJLinkResponse resp = new PJLinkResponse();
                                try
                                {
                                    // SendCommand runs directly on this task because the queue
                                    // worker has not started yet.
                                    resp = this.SendCommand(testCmd);
                                }
                                catch (Exception)
                                {
                                    Close();
                                    // After an exception the connection is rebuilt once; Reconnect
                                    // repeats the greeting and test query itself, so its Success
                                    // stands in for a successful test response, and a new token
                                    // source replaces the one Close cancelled.
                                    var result = Reconnect();
                                    if (result != PJLinkEnumConnectionCode.Success)
                                    {
                                        RaiseConnected(result);
                                        Close();
                                        return;
                                    }
                                    resp.ResponseCode = PJLinkEnumResponseCode.Success;
                                    this._mainTaskCancelTS = new System.Threading.CancellationTokenSource();
                                }

                                // The test response code is translated into the connection code
                                // reported through Connected; every result other than Success
                                // closes the socket.
                                if (resp.ResponseCode == PJLinkEnumResponseCode.Success)
                                {
                                    // Success and create command process task
                                    _mainTask = Task.Factory.StartNew(() => ProcessCommandQueue(), this._mainTaskCancelTS.Token);
                                    // The worker is already running when IsConnected becomes true,
                                    // and the Connected event follows.
                                    IsConnected = true;
                                    RaiseConnected(PJLinkEnumConnectionCode.Success);
                                }
                                else if (resp.ResponseCode == PJLinkEnumResponseCode.Timeout)
                                {
                                    RaiseConnected(PJLinkEnumConnectionCode.Timeout);
                                    Close();
                                }
                                else if (resp.ResponseCode == PJLinkEnumResponseCode.PasswordError)
                                {
                                    RaiseConnected(PJLinkEnumConnectionCode.PasswordError);
                                    Close();
                                }
                                else
                                {
                                    RaiseConnected(PJLinkEnumConnectionCode.Unknown);
                                    Close();
                                }
                            }
                            else if (recvResp.IndexOf("PJLINK 0", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                // A greeting with "PJLINK 0" means no authentication; the key
                                // stays empty and the connection is accepted without a test
                                // command.
                                _mainTask = Task.Factory.StartNew(() => ProcessCommandQueue(), this._mainTaskCancelTS.Token);
                                IsConnected = true;
                                RaiseConnected(PJLinkEnumConnectionCode.Success);
                            }
                            else
                            {
                                // Error response
                                RaiseConnected(PJLinkEnumConnectionCode.Unknown);
                                Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors while reading or decoding the greeting are reported as
                            // Unknown and the socket is closed.
                            WriteDebugLog("Connect recive failed:" + ex.Message);
                            RaiseConnected(PJLinkEnumConnectionCode.Unknown);
                            Close();
                        }
                    }
                    else
                    {
                        RaiseConnected(PJLinkEnumConnectionCode.Timeout);
                        Close();
                    }
                }
                catch (Exception ex)
                {
                    WriteDebugLog("Connection is failed:" + ex.Message);
                    RaiseConnected(PJLinkEnumConnectionCode.Unknown);
                    Close();
                }
            });
        }

        /// <summary>
        /// Cancels the worker's token and then sets _evStatus, so a worker waiting for commands
        /// wakes, sees the cancellation and leaves; without the Set it would stay blocked.
        /// Exceptions, such as _client being null before any connect, are logged and swallowed.
        /// </summary>
        public void Close()
        {
            try
            {
                WriteDebugLog($"Close client");
                IsConnected = false;
                _mainTaskCancelTS.Cancel();
                _evStatus.Set();
                _client.Close();
            }
            catch (Exception ex)
            {
                WriteDebugLog($"Close exception:" + ex.Message);
            }

        }
        #endregion

        #region Command function with async
        /// <summary>
        /// Each request method below builds a Class 1 command, sets its timeout and tag, and queues
        /// it; the returned command gets its Response and IsCompleted from the worker.
        /// </summary>
        public PJLinkCommand GetPowerStatus(string tag = "", int timeout = DEFAULT_TIMEOUT)
        {
            PJLinkCommand cmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.Power, "?");
            cmd.Timeout = timeout;
            cmd.Tag = tag;
            return BeginSendCommand(cmd);
        }

        /// <summary>
        /// status is sent as decimal text, so 1 becomes the parameter "1".
        /// </summary>
        public PJLinkCommand SetPowerStatus(int status, string tag = "", int timeout = DEFAULT_TIMEOUT)
        {
            PJLinkCommand cmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.Power, status.ToString());
            cmd.Timeout = timeout;
            cmd.Tag = tag;
            return BeginSendCommand(cmd);
        }

        public PJLinkCommand GetMute(string tag = "", int timeout = DEFAULT_TIMEOUT)
        {
            PJLinkCommand cmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.Mute, "?");
            cmd.Timeout = timeout;
            cmd.Tag = tag;
            return BeginSendCommand(cmd);
        }

        public PJLinkCommand SetMute(int status, string tag = "", int timeout = DEFAULT_TIMEOUT)
        {
            PJLinkCommand cmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.Mute, status.ToString());
            cmd.Timeout = timeout;
            cmd.Tag = tag;
            return BeginSendCommand(cmd);
        }

        /// <summary>
        /// AVMT takes 11/10 (video), 21/20 (audio) and 31/30 (audio and video) for mute on/off;
        /// the array follows MuteStates' order: AmuteOn, AmuteOff, AVmuteOn, AVmuteOff, VmuteOn,
        /// VmuteOff.
        /// </summary>
        public PJLinkCommand SetMute(StateEnum.MuteStates state, string tag = "", int timeout = DEFAULT_TIMEOUT)
        {
            // The enum value is the index, so AVmuteOff (3) sends 30 and VmuteOn (4) sends 11; a
            // value outside 0..5 throws IndexOutOfRangeException.
            int[] avmt = { 21, 20, 31, 30, 11, 10 };
            return SetMute(avmt[(int)state], tag, timeout);
        }

        public PJLinkCommand GetDeviceName(string tag = "", int timeout = DEFAULT_TIMEOUT)
        {
            PJLinkCommand cmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.DeviceName, "?");
            cmd.Timeout = timeout;
            cmd.Tag = tag;
            return BeginSendCommand(cmd);
        }

        public PJLinkCommand GetManufactureName(string tag = "", int timeout = DEFAULT_TIMEOUT)
        {
            PJLinkCommand cmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.ManufactureName, "?");
            cmd.Timeout = timeout;
            cmd.Tag = tag;
            return BeginSendCommand(cmd);
        }

        public PJLinkCommand GetLampStatus(string tag = "", int timeout = DEFAULT_TIMEOUT)
        {
            // Lamp status is read with the lamp lighting hour command body.
            PJLinkCommand cmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.LampLightingHour, "?");
            cmd.Timeout = timeout;
            cmd.Tag = tag;
            return BeginSendCommand(cmd);
        }

        public PJLinkCommand GetProductName(string tag = "", int timeout = DEFAULT_TIMEOUT)
        {
            PJLinkCommand cmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.ProductName, "?");
            cmd.Timeout = timeout;
            cmd.Tag = tag;
            return BeginSendCommand(cmd);
        }

        public PJLinkCommand GetOtherInformation(string tag = "", int timeout = DEFAULT_TIMEOUT)
        {
            PJLinkCommand cmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.OtherInformation, "?");
            cmd.Timeout = timeout;
            cmd.Tag = tag;
            return BeginSendCommand(cmd);
        }

        public PJLinkCommand GetClassInformation(string tag = "", int timeout = DEFAULT_TIMEOUT)
        {
            PJLinkCommand cmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.ClassInformation, "?");
            cmd.Timeout = timeout;
            cmd.Tag = tag;
            return BeginSendCommand(cmd);
        }

        public PJLinkCommand GetErrorStatus(string tag = "", int timeout = DEFAULT_TIMEOUT)
        {
            PJLinkCommand cmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.ErrorStatus, "?");
            cmd.Timeout = timeout;
            cmd.Tag = tag;
            return BeginSendCommand(cmd);
        }


        /// <summary>
        /// Sets the serial number, appends to the queue and signals the worker, so commands go out
        /// in the order they are queued. The connection is not checked here; with no worker
        /// running, the command waits until a later BeginConnect clears the queue.
        /// </summary>
        public PJLinkCommand BeginSendCommand(PJLinkCommand cmd)
        {
            int serialNo = GetCommandSerialNumber();
            cmd.SerialNumber = serialNo;
            // Put command to queue
            _cmdQueue.Enqueue(cmd);
            // Weakup control task to process command in queue
            _evStatus.Set();
            return cmd;
        }

        /// <summary>
        /// An unparsable line returns null and nothing is queued, but a serial number has already
        /// been used up.
        /// </summary>
        public PJLinkCommand BeginSendCommand(string cmdLine, string tag = "")
        {
            int serialNo = GetCommandSerialNumber();
            var parseCmd = PJLinkCommand.TryParseCommandLine(cmdLine);
            if (parseCmd == null)
                return parseCmd;
            parseCmd.Tag = tag;
            parseCmd.SerialNumber = serialNo;
            // Put command to queue
            _cmdQueue.Enqueue(parseCmd);
            // Weakup control task to process command in queue
            _evStatus.Set();
            return parseCmd;
        }


        /// <summary>
        /// Same command as SetPowerStatus, but the returned task resolves to the response instead
        /// of handing back the queued command.
        /// </summary>
        public Task<PJLinkResponse> SetPowerStatusAsync(int status, string tag = "", int timeout = DEFAULT_TIMEOUT)
        {
            PJLinkCommand cmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.Power, status.ToString());
            cmd.Timeout = timeout;
            cmd.Tag = tag;
            return SendCommandAsync(cmd);
        }

        public Task<PJLinkResponse> SetMuteStatusAsync(int status, string tag = "", int timeout = DEFAULT_TIMEOUT)
        {
            PJLinkCommand cmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.Mute, status.ToString());
            cmd.Timeout = timeout;
            cmd.Tag = tag;
            return SendCommandAsync(cmd);
        }

        /// <summary>
        /// Runs on a pool thread that queues the command and spins until IsCompleted; the worker
        /// sets it after a response, after retries run out, or when a reconnect fails, and
        /// BeginConnect sets it when clearing the queue. In those last cases Response is not filled
        /// in.
        /// </summary>
        public Task<PJLinkResponse> SendCommandAsync(PJLinkCommand cmd)
        {
            Task<PJLinkResponse> task = Task.Run(() =>
            {
                PJLinkResponse resp = new PJLinkResponse();
                BeginSendCommand(cmd);
                System.Threading.SpinWait.SpinUntil(() => cmd.IsCompleted);
                resp = cmd.Response;
                return resp;
            });
            return task;
        }

        public Task<PJLinkResponse> SendCommandAsync(string cmdLine)
        {
            Task<PJLinkResponse> task = Task.Run(() =>
            {
                PJLinkResponse resp = new PJLinkResponse();
                // An unparsable line returns an empty response without queueing anything.
                PJLinkCommand cmd = PJLinkCommand.TryParseCommandLine(cmdLine);
                if (cmd == null)
                    return resp;
                BeginSendCommand(cmd);
                System.Threading.SpinWait.SpinUntil(() => cmd.IsCompleted);
                resp = cmd.Response;
                return resp;
            });
            return task;
        }

        #endregion

        #region main task function
        /// <summary>
        /// The queue worker; it is the only sender once connected, so each command's request and
        /// reply stay paired on the one socket.
        /// </summary>
        void ProcessCommandQueue()
        {
            WriteDebugLog($"ProcessCommandQueue enter");
            // BeginConnect replaces the field, so this worker holds its own source and stops only
            // when that one is cancelled.
            var mainTaskCancelTS = _mainTaskCancelTS;
            while (mainTaskCancelTS.IsCancellationRequested == false)
            {
                IsExited = 1;
                // The count is re-read on each pass after any wake-up.
                int queueCount = _cmdQueue.Count<PJLinkCommand>();
                if (queueCount == 0)
                {
                    // if not command in queue, wait
                    RaiseCommandQueueEvent(true);
                    // AutoResetEvent keeps one pending Set, so a command queued while the worker
                    // is busy makes the next wait return at once and the count is checked again.
                    _evStatus.WaitOne();
                    RaiseCommandQueueEvent(false);
                }
                else
                {
                    PJLinkCommand cmd;
                    if (_cmdQueue.TryDequeue(out cmd))
                    {
                        // The socket is tested before each send, and a dropped connection is
                        // rebuilt by Reconnect, which replaces _client.
                        if (CheckSocketConnected() == false)
                        {
                            WriteDebugLog("Connection is closed. Current command:" + cmd.CommandLine);
                            var result = Reconnect();
                            if (result != PJLinkEnumConnectionCode.Success)
                            {
                                // If the reconnect fails, the dequeued command completes without a
                                // response, the worker closes, raises Disconnected and leaves;
                                // commands still queued stay there until the next BeginConnect.
                                cmd.IsCompleted = true;
                                Close();
                                RaiseDisconnected(result);
                                break;
                            }
                        }
                        // send command
                        try
                        {
                            RaisePreviewSendCommand(cmd);
                            // Timeouts and error replies come back as response codes and complete
                            // the command; only thrown socket errors reach the retry branch below.
                            PJLinkResponse resp = SendCommand(cmd);
                            cmd.Response = resp;
                            cmd.IsCompleted = true;
                            RaiseCommandResponseReceived(resp);
                        }
                        catch (Exception ex)
                        {
                            WriteDebugLog("SendCommand exception:" + ex.Message);
                            // A retried command goes to the back of the queue, so other waiting
                            // commands are sent first; a RetryCount of 2 allows up to three
                            // attempts.
                            if (cmd.RetryCount > 0)
                            {
                                --cmd.RetryCount;
                                _cmdQueue.Enqueue(cmd);
                                WriteDebugLog(string.Format("Enqueue command, Retry count:{0}, {1}", cmd.RetryCount, cmd.CommandLine));
                            }
                            else
                            {
                                cmd.IsCompleted = true;
                            }
                        }
                    }
                }
            }
            WriteDebugLog($"ProcessCommandQueue exit");
            // Reached after cancellation or a failed reconnect.
            IsExited = 0;
        }

        /// <summary>
        /// Sends one command and reads one reply synchronously on the caller's thread. With a key
        /// from the greeting, the command is prefixed by the lowercase MD5 hex of key plus
        /// password. The send waits up to cmd.Timeout, the reply up to 5000 ms; timeouts become
        /// response codes, while socket errors throw.
        /// </summary>
        PJLinkResponse SendCommand(PJLinkCommand cmd)
        {
            PJLinkResponse resp = new PJLinkResponse();
            _client.SendTimeout = cmd.Timeout;
            _client.ReceiveTimeout = cmd.Timeout;
            cmd.SendDateTime = DateTime.Now;
            resp.RequestCommand = cmd;

            string sendCmd = cmd.CommandLine;
            // First send command
            if (_pjKey != "")
            {
                // Security
                sendCmd = GetMD5Hash(_pjKey + _password) + sendCmd;
            }
            // Otherwise do nothing

            // 使用 Begin 和 End 方法進行非同步發送，使用增強的超時機制

            try
            {
                // Bytes still pending, such as a late reply to an earlier command, are read off
                // first so they are not taken as this command's answer; errors while doing so are
                // ignored.
                TryReceiveRemainingData();
            }
            catch (Exception)
            {
            }
            byte[] sendData = System.Text.Encoding.ASCII.GetBytes(sendCmd);
            var arSend = _client.BeginSend(sendData, 0, sendData.Length, SocketFlags.None, null, null);
            if (arSend.AsyncWaitHandle.WaitOne(cmd.Timeout))
            {
                // wait reponse
                byte[] recvData = new byte[256];
                var arRecv = _client.BeginReceive(recvData, 0, 256, SocketFlags.None, null, null);
                // The reply wait is a fixed 5000 ms whatever cmd.Timeout is.
                if (arRecv.AsyncWaitHandle.WaitOne(5000))
                {
                    int recvLength = _client.EndReceive(arRecv);
                    string recvResp = System.Text.Encoding.ASCII.GetString(recvData, 0, recvLength);
                    // The reply is uppercased before parsing; the response code is taken from its
                    // parameter part.
                    resp.ResponseLine = recvResp.ToUpper();
                    resp.ResponseCode = PJLinkEnumParser.ParseResponseCode(resp.ResponseParameter);
                    resp.RecvDateTime = DateTime.Now;

                    // Password Error
                    if (resp.ResponseCode == PJLinkEnumResponseCode.PasswordError)
                        return resp;

                    // Response command verification
                    if (resp.CommandBodyString != cmd.CommandBody.GetString())
                    {
                        // A reply whose command body differs from the one sent, such as an answer
                        // meant for another command, is marked Unknown.
                        resp.ResponseCode = PJLinkEnumResponseCode.Unknown;
                    }
                }
                else
                {
                    resp.ResponseCode = PJLinkEnumResponseCode.Timeout;
                }
            }
            else
            {
                resp.ResponseCode = PJLinkEnumResponseCode.Timeout;
            }
            return resp;
        }

        /// <summary>
        /// Peeks with a 100 ms wait; when data is there it reads up to 256 bytes and loops,
        /// stopping after a peek that gets nothing within 100 ms or a read that returns 0 bytes.
        /// The parsed responses are discarded.
        /// </summary>
        void TryReceiveRemainingData()
        {
            PJLinkResponse resp = new PJLinkResponse();
            byte[] recvData = new byte[256];
            bool proc = true;
            while (proc)
            {
                var arRecv = _client.BeginReceive(recvData, 0, 256, SocketFlags.Peek, null, null);
                if (arRecv.AsyncWaitHandle.WaitOne(100))
                {
                    var arRead = _client.BeginReceive(recvData, 0, 256, SocketFlags.None, null, null);
                    if (arRead.AsyncWaitHandle.WaitOne(100))
                    {
                        int recvLength = _client.EndReceive(arRead);
                        if (recvLength <= 0)
                            break;
                        string recvResp = System.Text.Encoding.ASCII.GetString(recvData, 0, recvLength);
                        resp.ResponseLine = recvResp.ToUpper();
                        resp.ResponseCode = PJLinkEnumParser.ParseResponseCode(resp.ResponseParameter);
                    }
                }
                else
                {
                    proc = false;
                }
            }
        }

        /// <summary>
        /// A socket that polls readable yet has no bytes available has been closed by the peer, so
        /// it counts as disconnected; any exception does too. Poll takes microseconds, so
        /// DEFAULT_TIMEOUT makes this a 2 ms check.
        /// </summary>
        bool CheckSocketConnected()
        {
            try
            {
                // 主動檢查 Socket 狀態
                bool part1 = _client.Poll(PJLinkCtrl.DEFAULT_TIMEOUT, SelectMode.SelectRead);
                bool part2 = (_client.Available == 0);
                if ((part1 && part2))
                    return false;
                else
                    return true;
            }
            // if Error
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Repeats the BeginConnect handshake with DEFAULT_TIMEOUT on the calling thread and
        /// returns a code instead of raising events; it does not start a worker. Any exception,
        /// including one from the test SendCommand, becomes Unknown.
        /// </summary>
        PJLinkEnumConnectionCode Reconnect()
        {
            try
            {
                WriteDebugLog("Reconnect start.");
                _client = new System.Net.Sockets.Socket(SocketType.Stream, ProtocolType.Tcp);

                // 使用 BeginConnect 進行非同步連接
                var ar = _client.BeginConnect(IPAddress.Parse(Address), Port, null, null);

                // 等待連接完成或超時
                bool success = ar.AsyncWaitHandle.WaitOne(PJLinkCtrl.DEFAULT_TIMEOUT);

                if (success)
                {
                    WriteDebugLog("Reconnect begin receive.");
                    byte[] recvData = new byte[256];
                    _client.ReceiveTimeout = PJLinkCtrl.DEFAULT_TIMEOUT;
                    var arRecv = _client.BeginReceive(recvData, 0, 256, SocketFlags.None, null, null);
                    if (!arRecv.AsyncWaitHandle.WaitOne(PJLinkCtrl.DEFAULT_TIMEOUT))
                    {
                        WriteDebugLog("Reconnect receive timeout");
                        // A greeting timeout returns Timeout and leaves the caller to close the
                        // socket.
                        return PJLinkEnumConnectionCode.Timeout;
                    }
                    int byteRecvLength = _client.EndReceive(arRecv);
                    string recvResp = Encoding.ASCII.GetString(recvData, 0, byteRecvLength);
                    if (byteRecvLength > 0)
                    {
                        WriteDebugLog("Reconnect response:" + recvResp);
                    }

                    if (recvResp.IndexOf("PJLINK 1 ", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // The key is refreshed because each new connection's greeting carries its
                        // own.
                        _pjKey = Regex.Replace(recvResp, "PJLINK 1 ", "", RegexOptions.IgnoreCase).Trim();

                        WriteDebugLog("Reconnect test Security");
                        PJLinkCommand testCmd = new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.Power, "?");
                        PJLinkResponse resp = this.SendCommand(testCmd);

                        if (resp.ResponseCode == PJLinkEnumResponseCode.Success)
                        {
                            WriteDebugLog("Reconnect test Security Success");
                            IsConnected = true;
                            return PJLinkEnumConnectionCode.Success;
                        }
                        else if (resp.ResponseCode == PJLinkEnumResponseCode.Timeout)
                        {
                            WriteDebugLog("Reconnect test Security Timeout");
                            return PJLinkEnumConnectionCode.Timeout;
                        }
                        else if (resp.ResponseCode == PJLinkEnumResponseCode.PasswordError)
                        {
                            WriteDebugLog("Reconnect test Security error");
                            return PJLinkEnumConnectionCode.PasswordError;
                        }
                        else
                        {
                            WriteDebugLog("Reconnect test Security Unkown fail");
                            return PJLinkEnumConnectionCode.Unknown;
                        }
                    }
                    else if (recvResp.IndexOf("PJLINK 0", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        WriteDebugLog("Reconnect Success");
                        IsConnected = true;
                        return PJLinkEnumConnectionCode.Success;
                    }
                    else
                    {
                        // Error response
                        WriteDebugLog("Reconnect Unknown response");
                        return PJLinkEnumConnectionCode.Unknown;
                    }
                }
                else
                {
                    WriteDebugLog("Reconnect Timeout");
                    return PJLinkEnumConnectionCode.Timeout;
                }
            }
            catch (Exception ex)
            {
                WriteDebugLog("Reconnect exception:" + ex.Message);
                return PJLinkEnumConnectionCode.Unknown;
            }

        }

        /// <summary>
        /// Returns the MD5 as lowercase hex, two characters per byte, so 16 bytes give 32
        /// characters. Encoding.ASCII turns non-ASCII characters in the key or password into '?'.
        /// </summary>
        string GetMD5Hash(string input)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] data = Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(data);

            var temp = "";
            foreach (byte b in hash)
            {
                temp += b.ToString("x2");
            }

            return temp;
        }
        /// <summary>
        /// Pre-increment, so after a reset to 0 the first number handed out is 1.
        /// </summary>
        int GetCommandSerialNumber()
        {
            return ++this._cmdSerialNumber;
        }
        /// <summary>
        /// Raised on the connect task's thread, or on the caller's thread when Close is reached
        /// through other paths.
        /// </summary>
        void RaiseConnected(PJLinkEnumConnectionCode code)
        {
            if (Connected != null)
            {
                Connected(this, code);
            }
        }
        /// <summary>
        /// Raised only by the worker after a failed reconnect, with the code Reconnect returned.
        /// </summary>
        void RaiseDisconnected(PJLinkEnumConnectionCode code)
        {
            if (Disconnected != null)
            {
                Disconnected(this, code);
            }
        }
        /// <summary>
        /// Raised on the worker thread just before the command is sent.
        /// </summary>
        void RaisePreviewSendCommand(PJLinkCommand cmd)
        {
            if (PreviewSendCommand != null)
            {
                PreviewSendCommand(this, cmd);
            }
        }
        /// <summary>
        /// Runs on the worker thread, so a slow handler delays the next queued command.
        /// </summary>
        void RaiseCommandResponseReceived(PJLinkResponse resp)
        {
            if (CommandResponseReceived != null)
            {
                CommandResponseReceived(this, resp);
            }
        }


        /// <summary>
        /// The two events bracket the worker's wait: Waitting before it blocks on _evStatus, Wakup
        /// after it is signalled.
        /// </summary>
        void RaiseCommandQueueEvent(bool isWaitting)
        {
            if (isWaitting)
            {
                if (CommandQueueWaitting != null)
                {
                    CommandQueueWaitting(this);
                }
            }
            else
            {
                if (CommandQueueWakup != null)
                {
                    CommandQueueWakup(this);
                }
            }
        }

        /// <summary>
        /// Each line is prefixed with the device address and passed to the shared SingletonCmd
        /// broadcaster.
        /// </summary>
        void WriteDebugLog(string log)
        {
            string logMsg = Address + " <MONITOR> [PJLinkCtrl]: " + log;
            SingletonCmd.Instance.BroadcastMsg(logMsg);
        }
        #endregion

        #region Data Fields
        /// <summary>
        /// Milliseconds for connect, greeting and command timeouts, but CheckSocketConnected passes
        /// it to Poll, which reads it as microseconds.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 2000;
        /// <summary>
        /// Shared by caller threads, which enqueue, and the worker, which dequeues; ConcurrentQueue
        /// allows both without a lock.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentQueue<PJLinkCommand> _cmdQueue = new ConcurrentQueue<PJLinkCommand>();
        private object _taskLockObj;
        private string _address, _password;
        private int _port;
        /// <summary>
        /// The random key from a "PJLINK 1" greeting; it is empty when the device needs no
        /// authentication.
        /// </summary>
        private string _pjKey;
        private volatile bool _isConnected;
        private volatile int _cmdSerialNumber;
        private System.Net.Sockets.Socket _client;
        /// <summary>
        /// Starts unsignalled, so the worker's first wait on an empty queue blocks until an enqueue
        /// or Close.
        /// </summary>
        private System.Threading.AutoResetEvent _evStatus = new System.Threading.AutoResetEvent(false);
        private static System.Net.Sockets.Socket _searchReceiveSocket;

        System.Threading.Tasks.Task _mainTask;
        /// <summary>
        /// Replaced on each connect; the worker keeps the one that was current when it started.
        /// </summary>
        System.Threading.CancellationTokenSource _mainTaskCancelTS;
        int _isExited;

        static System.Threading.CancellationTokenSource _searchTaskCancelTS;
        /// <summary>
        /// Maps a replying IP to the parameter from its search reply; an IP is raised to
        /// SearchFoundDevice only when it is not yet in the table.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, string> _searchResultTable;
        #endregion
    }

    /// <summary>
    /// Gives each protocol enum value its wire text from its Description attribute; SendCommand
    /// compares the response's command body against this text.
    /// </summary>
    public static class PJLinkEnumExtensions
    {
        public static string GetString(this PJLinkEnumCommandBody val)
        {
            return GetDescriptionAttribute(val);
        }

        public static string GetString(this PJLinkEnumResponseCode val)
        {
            return GetDescriptionAttribute(val);
        }

        public static string GetString(this PJLinkEnumHeaderClass val)
        {
            return GetDescriptionAttribute(val);
        }

        public static string GetString(this PJLinkEnumSeparator val)
        {
            return GetDescriptionAttribute(val);
        }

        private static string GetDescriptionAttribute(Enum val)
        {
            // Reads the attributes of the enum field named by the value, so the value must be a
            // named member; a member without a Description attribute yields an empty string.
            System.ComponentModel.DescriptionAttribute[] attributes = (System.ComponentModel.DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            string temp = "";
            if (attributes.Length > 0)
            {
                temp = attributes[0].Description;
            }
            return temp;
        }
    }
}
