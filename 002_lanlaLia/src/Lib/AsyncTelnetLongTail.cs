using lanlaLia.Tool;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;


namespace lanlaLia.Lib
{
    /// <summary>
    /// Queues text commands for one device over a single TCP socket. One background loop sends them
    /// one at a time and waits for each reply, so Read and ReadInfo callers never use the socket
    /// concurrently.
    /// </summary>
    public class AsyncTelnetLongTail
    {
        // State object for receiving data from remote device.
        public class StateObject
        {
            /// <summary>
            /// Holds one receive in flight. Each callback refills buffer with up to 256 bytes, and
            /// sb collects the pieces until TestResponse accepts the whole text.
            /// </summary>
            public Socket workSocket = null;
            public const int BufferSize = 256;
            public byte[] buffer = new byte[BufferSize];
            public StringBuilder sb = new StringBuilder();
        }



        // Task object for caller who wait for return response in specified timeout

        public class TaskObject
        {
            /// <summary>
            /// Set by the queue loop when the command finishes, times out or fails, and by
            /// CloseClient. Callers wait on it for at most 4000 ms, or 7000 ms in Read for a
            /// command containing "0012 ".
            /// </summary>
            public ManualResetEvent TaskDone = new ManualResetEvent(false);
            public string CommandString = "";
            public string ResponseString = "";
            /// <summary>
            /// Read uses 1 and ReadInfo uses 2. It is copied to _testmode when the task is
            /// dequeued, and TestResponse only logs it.
            /// </summary>
            public int TestMode = 0;
        }



        #region private member

        private ConcurrentQueue<TaskObject> _cmdQueue = new ConcurrentQueue<TaskObject>();
        private Task _mainTask = null;
        private CancellationTokenSource _mainTaskCancelTS = null;
        /// <summary>
        /// Wakes the queue loop when a command is enqueued or the client closes.
        /// </summary>
        private AutoResetEvent _evStatus = new AutoResetEvent(false);
        private TaskObject _currentTask = null;
        private Socket _client;

        /// <summary>
        /// Counts receive timeouts in a row. A good reply or a new connection
        /// resets it to 0.
        /// </summary>
        private int _timeoutCount = 0;
        /// <summary>
        /// True while a receive chain is posted on the current socket.
        /// </summary>
        private volatile bool _receivePending = false;
        /// <summary>
        /// Set on a receive timeout. ReceiveCallback then drops the text it has gathered once.
        /// </summary>
        private volatile bool _discardGathered = false;



        #endregion


        /// <summary>
        ///  ManualResetEvent instances signal completion.
        ///  
        /// </summary>
        private ManualResetEvent connectDone = new ManualResetEvent(false);
        private ManualResetEvent sendinitDone = new ManualResetEvent(false);        
        private ManualResetEvent sendDone = new ManualResetEvent(false);
        private ManualResetEvent receiveDone = new ManualResetEvent(false);

        // The response from the remote device.
        private String response = String.Empty;
        private string _ip = string.Empty;
        private int _port = 23;
        private bool WriteInitPacket = false;
        private int _testmode = 1;
        /// <summary>
        /// Gathers every received chunk containing "INFO" that is not already a substring of it. It
        /// is never cleared here, so it grows across commands.
        /// </summary>
        public string response_info = "";

        #region public method
        /// <summary>
        /// When already connected, this only restarts the queue loop if that loop was cancelled or
        /// has finished. Otherwise it closes any old socket, connects, optionally sends the init
        /// packet and starts a new loop. It returns false on a bad address, a connect timeout or an
        /// exception.
        /// </summary>
        public bool OpenPort()
        {
            
            if(_client != null && _client.Connected)
            {
                if (_mainTaskCancelTS == null || _mainTaskCancelTS.IsCancellationRequested)
                {
                    _mainTaskCancelTS = new CancellationTokenSource();
                }

                if (_mainTask == null || _mainTask.IsCanceled == true || _mainTask.IsCompleted == true)
                {
                    _mainTask = Task.Factory.StartNew(() => ProcessCommandQueue(), _mainTaskCancelTS.Token);
                }
                return true;
            }

            if (_client != null)
            {
                CloseClient();
            }

            _timeoutCount = 0;
            _receivePending = false;

            // Reset the event.
            connectDone.Reset();
            sendinitDone.Reset();


            // Establish the remote endpoint for the socket.
            try
            {
                // Create a TCP/IP socket.        
                IPAddress ipv4Address = System.Net.IPAddress.Parse(_ip);
                IPEndPoint remoteEP = new IPEndPoint(ipv4Address, _port);

                _client = new Socket(ipv4Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                // Connect to the remote endpoint.
                _client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), _client);
                // The connect may still be pending after 1500 ms. Connected decides the result,
                // not the return value of the wait.
                connectDone.WaitOne(1500);
                if (!_client.Connected)
                {
                    return false;
                }
                
                if(WriteInitPacket)
                {
                    LogWriteLine("SendInit");
                    SendInit(_client);
                    sendinitDone.WaitOne(500);
                }


                // Each connection gets a new token source, because CloseClient cancels the old one
                // and a cancelled source cannot be reset.
                _mainTaskCancelTS = new CancellationTokenSource();
                _mainTask = Task.Factory.StartNew(() => ProcessCommandQueue(), _mainTaskCancelTS.Token);
                

                return true;
            }
            catch (Exception e)
            {
                LogWriteLine("OpenPort exception:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Stores the endpoint and init flag. Every later OpenPort uses them, including the one the
        /// queue loop calls before each command.
        /// </summary>
        public bool OpenClient(string ip, int port, bool InitAIO)
        {
            _ip = ip;
            _port = port;
            WriteInitPacket = InitAIO;
            return OpenPort();
        }


        /// <summary>
        /// Releases the current caller and every queued caller, so none waits out its full timeout.
        /// Queued callers get an empty ResponseString.
        /// </summary>
        public void CloseClient()
        {
            try
            {

                // Cancel comes before Set so the woken loop sees the cancellation and exits.
                _mainTaskCancelTS?.Cancel();
                _evStatus?.Set();

                _client?.Close();
                _currentTask?.TaskDone.Set();

                // Clear queue.
                while (_cmdQueue.Count != 0)
                {
                    TaskObject t;
                    _cmdQueue.TryDequeue(out t);
                    t.TaskDone.Set();
                }
            }
            catch (Exception e)
            {
                LogWriteLine("Close exception:" + e.Message);
            }
        }

        public bool Alive()
        {
            return _client.Connected;
        }

        /// <summary>
        /// Bypasses the queue and blocks on the socket directly. Each Receive may block up to 3000
        /// ms. Returns once the text contains "OK1\r" in any letter case, or when zero bytes
        /// arrive. Returns "" on timeout or error.
        /// </summary>
        public string ReadSync(string cmd)
        {
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(cmd);            
            byte[] RecBuffer = new byte[1024];

            try
            {
                _client.SendTimeout = 500;
                _client.ReceiveTimeout = 3000;
                _client.Send(buffer);

                var response = "";
                int ret = 0;

                bool testRet = false;
                do
                {
                    // A stream read returns whatever bytes have arrived, up to the buffer size.
                    ret = _client.Receive(RecBuffer, SocketFlags.None);
                    if (ret == 0)
                    {
                        break;
                    }
                    response += Encoding.ASCII.GetString(RecBuffer, 0, ret);

                    if (response.ToUpper().Contains("OK1\r"))
                    {
                        testRet = true;
                    }
                }
                while (testRet == false);
                
                return response;
            }
            catch(Exception e)
            {
                LogWriteLine("ReadSync exception:" + e.Message);
                return "";
            }            
           

        }
        /// <summary>
        /// add command to queue
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        /// 
        public string Read(string cmd)
        {
            try
            {
                // Test command
                TaskObject task = new TaskObject();
                task.TestMode = 1;
                task.CommandString = cmd;
                _cmdQueue.Enqueue(task);
                _evStatus.Set();

                // A command containing "0012 " may take 6000 ms in the loop, so the caller waits
                // 7000 ms for it instead of 4000 ms.
                task.TaskDone.WaitOne(cmd.IndexOf("0012 ") >= 0 ? 7000 : 4000);

                return task.ResponseString;
            }
            catch (Exception e)
            {
                LogWriteLine("Read exception:" + e.Message);
                return "";
            }            
        }

        /// <summary>
        /// Same as Read, except the task is tagged with TestMode 2.
        /// </summary>
        public string ReadInfo(string cmd)
        {
            try
            {
                // Test command
                TaskObject task = new TaskObject();
                task.TestMode = 2;
                task.CommandString = cmd;
                _cmdQueue.Enqueue(task);
                _evStatus.Set();

                task.TaskDone.WaitOne(4000);

                return task.ResponseString;
            }
            catch (Exception e)
            {
                LogWriteLine("ReadInfo exception:" + e.Message);
                return "";
            }
        }
        #endregion
        #region callback

        private void ConnectCallback(IAsyncResult ar)
        {
            // Complete the connection.
            try
            {
                Socket client = (Socket)ar.AsyncState;
                client.EndConnect(ar);

                ConsoleWriteLine("Socket connected to " + client.RemoteEndPoint.ToString());

                // Signal that the connection has been made.
                connectDone.Set();
            }
            catch (Exception e)
            {
                LogWriteLine("ConnectCallback exception:" + e.Message);
            }
        }

        /// <summary>
        /// Decides whether the gathered text is a complete reply. On any port except 4023 it must
        /// contain a carriage return.
        /// </summary>
        private bool TestResponse(string s)
        {
            // Test response
            if (_port != 4023)
            {
                if (s.Contains('\r') == false)
                {
                    return false;
                }
            }

            // Text up to the last '>' on a line is cut, then everything from the first CR or LF.
            // Any P, F, OK or INFO that remains counts as a reply. Example: "x>OK\r\n" becomes
            // "OK", which is accepted. "abc" on port 23 has no '\r', so it is rejected.
            s = Regex.Replace(s, @".*>", "");
            s = Regex.Replace(s, @"\r.*", "");
            s = Regex.Replace(s, @"\n.*", "");
            s = s.Trim().ToUpper();
            ConsoleWriteLine($"_testmode {_testmode}");
            if (s.Contains("P") || s.Contains("F") || s.Contains("OK") || s.Contains("INFO"))
            {
                return true;
            }

            return false;
        }

        private void Receive(Socket client)
        {
            try
            {
                // Create the state object.
                StateObject state = new StateObject();
                state.workSocket = client;

                // Begin receiving the data from the remote device.
                _receivePending = true;
                client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e)
            {
                _receivePending = false;
                LogWriteLine("Receive exception:" + e.Message);
            }
        }

        /// <summary>
        /// Appends each chunk and either sets receiveDone or posts another receive on the same
        /// state. The chain stays pending across commands until TestResponse accepts a reply.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            bool receivePosted = false;
            try
            {                

                // Retrieve the state object and the client socket 
                // from the asynchronous state object.
                StateObject state = (StateObject)ar.AsyncState;
                Socket client = state.workSocket;

                // Read data from the remote device.

                if (_discardGathered)
                {
                    // discard unexpected data.
                    _discardGathered = false;
                    state.sb.Clear();
                }
                if (!client.Connected)
                {
                    receiveDone.Set();
                    return;
                }

                int bytesRead = client.EndReceive(ar);
                // Zero bytes means the peer closed. The socket is shut down and receiveDone is
                // left unset, so the loop waits out its timeout.
                if(bytesRead == 0)
                {
                    LogWriteLine("Read zero byte");
                    client.Shutdown(SocketShutdown.Both);
                    return;
                }
                string receive_info = Encoding.ASCII.GetString(state.buffer, 0, bytesRead);


                if (receive_info.Contains("INFO") && !response_info.Contains(receive_info))
                    response_info += receive_info;

                ConsoleWriteLine($"bytesRead {bytesRead} {receive_info}");
                if (bytesRead > 0)
                {
                    // There might be more data, so store the data received so far.
                    state.sb.Append(receive_info);
                }
                else
                {
                    if (state.sb.Length > 1)
                    {
                        response = state.sb.ToString();
                    }
                    receiveDone.Set();
                }

                // Overwritten with the whole gathered text on every chunk, so the loop returns the
                // latest partial reply even on a timeout.
                response = state.sb.ToString();

                // Make Go to Android AIO return correctly.
                if(WriteInitPacket == true)
                {
                    // After an init packet, the "successfu lconnection" banner and all line breaks
                    // are removed. A single '\r' is then appended so TestResponse can accept the
                    // text.
                    if(response.IndexOf("successfu lconnection") >= 0)
                    {
                        response = response.Replace("successfu lconnection", "");
                        response = response.Replace("\n", "");
                        response = response.Replace("\r", "");
                        response += "\r";
                    }
                }

                // Check we've reached the end of the data packet.
                if (TestResponse(response))
                {
                    // All the data has arrived; put it in response.
                    state.sb.Clear();

                    // Signal that all bytes have been received.
                    receiveDone.Set();
                }
                else
                {
                    // Get the rest of the data.
                    LogWriteLine($"Read:{receive_info} Response:{response}");
                    // Reuses the same state so sb keeps the earlier pieces.
                    client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);
                    receivePosted = true;
                }
            }
            catch (Exception e)
            {
                LogWriteLine("ReceiveCallback exception:" + e.Message);
            }
            finally
            {
                // The chain ends here unless another receive was posted.
                if (!receivePosted && ((StateObject)ar.AsyncState).workSocket == _client)
                {
                    _receivePending = false;
                }
            }
        }

        private void Send(Socket client, String data)
        {
            // Convert the string data to byte data using ASCII encoding.
            byte[] byteData = Encoding.ASCII.GetBytes(data);
            ConsoleWriteLine("Sent " + data + " to server. ");
            // Begin sending the data to the remote device.
            client.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), client);
        }

        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                Socket client = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.
                int bytesSent = client.EndSend(ar);
                ConsoleWriteLine(String.Format("Sent {0} bytes to server. ", bytesSent));

                // Signal that all bytes have been sent.
                sendDone.Set();
            }
            catch (Exception e)
            {
                LogWriteLine("SendCallback exception:" + e.Message);
            }
        }

        /// <summary>
        /// Sent only when OpenClient was given InitAIO true. It sleeps 500 ms first, and the
        /// callback sleeps another 500 ms after sending.
        /// </summary>
        private void SendInit(Socket client)
        {
            System.Threading.Thread.Sleep(500); //issue "successfu lconnection"
            byte[] byteData = new byte[] { 0xff, 0xfb, 0x1f, 0xff, 0xfb, 0x20, 0xff, 0xfb, 0x18, 0xff, 0xfb, 0x27, 0xff, 0xfd, 0x01, 0xff, 0xfb, 0x03, 0xff, 0xfd, 0x03 };
            
            client.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendInitCallback), client);
        }
        private void SendInitCallback(IAsyncResult ar)
        {
            try
            {                
                // Retrieve the socket from the state object.
                Socket client = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.
                int bytesSent = client.EndSend(ar);
                ConsoleWriteLine(String.Format("Sent {0} bytes to server.", bytesSent));
                System.Threading.Thread.Sleep(500);
                // Signal that all bytes have been sent.
                sendinitDone.Set();
                LogWriteLine("sendinitDone");
            }
            catch (Exception e)
            {
                LogWriteLine("SendInitCallback exception:" + e.Message);
            }
        }
        #endregion




        void ConsoleWriteLine(string str)
        {
            Console.WriteLine(DateTime.Now + " AsyncTelnetLongTail " + _ip + " " + _port + " " + str);
        }


        void LogWriteLine(string str)
        {
            SingletonCmd.Instance.BroadcastMsg($"{_ip} {_port} <MONITOR> <AsyncTelnetLong>:{str}");
        }



        #region Internal Data

        /// <summary>
        /// Runs until cancelled. For each command it reconnects if needed, sends, waits up to 500
        /// ms for the send and then waits for a reply. It always hands response to the caller.
        /// </summary>
        private void ProcessCommandQueue()
        {
            LogWriteLine("ProcessCommandQueue enter");
            // This loop stops on its own token source, not on one a later OpenPort creates.
            CancellationTokenSource cancelTS = _mainTaskCancelTS;

            while (!cancelTS.IsCancellationRequested)
            {
                int WaitQty = _cmdQueue.Count();
                if (WaitQty == 0)
                {
                    // AutoResetEvent clears itself when it wakes the loop. The queue count is
                    // rechecked on every pass, so several enqueues before one wake are not lost.
                    _evStatus.WaitOne();
                }
                else
                {
                    TaskObject t;


                    if (_cmdQueue.TryDequeue(out t))
                    {
                        _currentTask = t;
                        _testmode = t.TestMode;
                        // Cleared before sending so the previous command's reply is never
                        // returned.
                        response = "";
                        // Reset the response.
                        sendDone.Reset();
                        receiveDone.Reset();

                        try
                        {
                            // Returns at once while connected, and reconnects when the socket has
                            // dropped.
                            bool opened = OpenPort();
                            // A reconnect cancels this loop and starts another one, which takes over.
                            // The command that found the link down is handed to that loop, so it
                            // still reaches the device.
                            if (cancelTS.IsCancellationRequested)
                            {
                                if (opened)
                                {
                                    _cmdQueue.Enqueue(t);
                                    _evStatus.Set();
                                }
                                break;
                            }
                            Send(_client, t.CommandString);
                            sendDone.WaitOne(500);

                            // After a timeout, the earlier receive may still be pending. A second one
                            // would split the incoming data between two buffers.
                            if(!_receivePending)
                            {
                                Receive(_client);
                            }

                            int t_mtimeout = 3000;
                            // Commands containing "0012 " get 6000 ms instead of 3000 ms.
                            if (t.CommandString.IndexOf("0012 ")>=0)
                            {
                                t_mtimeout = 6000;

                            }
                            if (!receiveDone.WaitOne(t_mtimeout))
                            {

                                LogWriteLine("Recv timeout");
                                _timeoutCount++;
                                _discardGathered = true;

                                // Too many timeouts in a row close the client, which also cancels
                                // this loop.
                                if (_timeoutCount > SettingsManager.Instance.TimeoutCountForReconnect)
                                {
                                    CloseClient();
                                    LogWriteLine("Recv timeout close client.");
                                }
                            }
                            else
                            {
                                _timeoutCount = 0;
                            }
                        }
                        catch(Exception e)
                        {
                            LogWriteLine("ProcessCommandQueue exception:" + e.Message);
                            CloseClient();
                            
                        }
                        


                        // Set even on timeout or error so the caller is released. The string may
                        // be partial or empty.
                        t.ResponseString = response;
                        t.TaskDone.Set();
                    }
                }

            }// while

            LogWriteLine("ProcessCommandQueue exit");


        }// ProcessCommandQueue
        #endregion
    }
}
