/*
 * Sends commands to a device's HTTP endpoints one at a time. Each public method wraps a request in
 * a cold Task<CgiResponseModel>, queues it and hands it to the caller to await. A background loop
 * started by Init takes tasks off the queue, starts each one and waits for it to finish before the
 * next. When the queue is empty, the loop sleeps on an AutoResetEvent. The requests post form
 * fields to the rpc_call URL, or a file to file_upload, and block on the reply. Failures come back
 * as a response code in CgiResponseModel. Close cancels the loop and drains the queue, and Init
 * calls Close before it starts a new loop.
 */
using Flurl.Http;
using Flurl;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace lanlaLia.Interface
{
    public class CgiCtrl
    {
        /// <summary>
        /// The queue holds cold tasks. ProcessTaskQueue starts them one at a time; Close starts the
        /// ones left over, which then answer Unknown without sending anything.
        /// </summary>
        private ConcurrentQueue<Task<CgiResponseModel>> _taskQueue = new ConcurrentQueue<Task<CgiResponseModel>>();
        /// <summary>
        /// Both URLs are fixed by the constructor from the given ipAddress.
        /// </summary>
        private string _baseUrl;
        private string _uploadFileUrl;
        private Task _mainTask;
        /// <summary>
        /// PostCore and UploadLogoImage also read this token source to refuse to send once it is
        /// cancelled.
        /// </summary>
        private CancellationTokenSource _mainTaskCancelTS;
        /// <summary>
        /// Set by EnqueuTask and Close to wake the loop. As an AutoResetEvent it stays signalled
        /// until one wait takes it, so a Set that comes before the loop waits is not lost.
        /// </summary>
        private AutoResetEvent _evStatus = new AutoResetEvent(false);
        /// <summary>
        /// Loop status: -1 after Init, 1 while the loop runs and 0 once it has left.
        /// </summary>
        private int _isExited;

        public CgiCtrl(string ipAddress)
        {
            string baseUrl = string.Format("http://" + ipAddress + "/rpc_call");
            string uploadFileUrl = string.Format("http://" + ipAddress + "/file_upload");
            _baseUrl = baseUrl;
            _uploadFileUrl = uploadFileUrl;
            Init();
        }

        #region properties
        public string BaseUrl
        {
            get 
            {
                return _baseUrl;
            }
            private set
            {
                _baseUrl = value;
            }
        }

        public int IsExited
        {
            get 
            {
                return _isExited;
            }
            private set
            {
                // Written with Interlocked.Exchange so the value set on the loop thread is stored
                // atomically.
                System.Threading.Interlocked.Exchange(ref _isExited, value);
            }
        }
        #endregion properties

        public void Init()
        {
            //Queue Proccess thread
            Close();
            _mainTaskCancelTS = new CancellationTokenSource();
            _mainTask = Task.Factory.StartNew(() => ProcessTaskQueue(), _mainTaskCancelTS.Token);
            IsExited = -1;
        }
        /// <summary>
        /// Cancels the loop and sets the event so a loop blocked in WaitOne wakes up and sees the
        /// cancellation. Tasks still in the queue are started as they are removed and answer
        /// Unknown without sending, so anyone awaiting them still gets a result.
        /// </summary>
        public void Close()
        {
            // On the first Init the token source is null and the queue is empty, so Close only
            // leaves the event set. The new loop's first wait then returns at once, and the loop
            // just checks the queue again.
            _mainTaskCancelTS?.Cancel();
            _evStatus.Set();
            while (_taskQueue.Count != 0)
            {
                Task<CgiResponseModel> task;
                if (_taskQueue.TryDequeue(out task))
                    task.Start();

            }
        }

        //Public Impletment

        public Task<CgiResponseModel> GetSoftwareVersionAsync()
        {
            // Each method below builds its form fields as an anonymous object and posts them with
            // a 5000 ms timeout. The task stays cold until the loop starts it.
            Task<CgiResponseModel> task = new Task<CgiResponseModel>(() => 
            {
                var data = new { cmd = "get_text", device_cmd_name = "info__software_version_get_function", value = "" };
                var result = PostCore(data, 5000);
                return result;
            });
            EnqueuTask(task);
            return task;
        }
        public Task<CgiResponseModel> GetMuteStatus()
        {
            Task<CgiResponseModel> task = new Task<CgiResponseModel>(() =>
            {
                var data = new { cmd = "get_switch", device_cmd_name = "remote_blank_key_get_function" };
                var result = PostCore(data, 5000);
                return result;
            });
            EnqueuTask(task);
            return task;
        }
        public Task<CgiResponseModel> SetAVMute()
        {
            Task<CgiResponseModel> task = new Task<CgiResponseModel>(() =>
            {
                var data = new { cmd = "function", switch_id = "func_blank0" };
                var result = PostCore(data, 5000);
                return result;
            });
            EnqueuTask(task);
            return task;
        }
        public Task<CgiResponseModel> GetAmbientTemperature()
        {
            Task<CgiResponseModel> task = new Task<CgiResponseModel>(() =>
            {
                var data = new { cmd = "get_text", device_cmd_name = "info__ambient_temperature_get_function", value = "" };
                var result = PostCore(data, 5000);
                return result;
            });
            EnqueuTask(task);
            return task;
        }
        public Task<CgiResponseModel> GetFpgaTemperature()
        {
            Task<CgiResponseModel> task = new Task<CgiResponseModel>(() =>
            {
                var data = new { cmd = "get_text", device_cmd_name = "info__fpga_temperature_get_function", value = "" };
                var result = PostCore(data, 5000);
                return result;
            });
            EnqueuTask(task);
            return task;
        }
        public Task<CgiResponseModel> GetFanSpeed(int idx)
        {
            Task<CgiResponseModel> task = new Task<CgiResponseModel>(() =>
            {
                // idx 2 asks for "info__fan_2_speed_get_function".
                var data = new { cmd = "get_text", device_cmd_name = "info__fan_" + idx.ToString() + "_speed_get_function", value = "" };
                var result = PostCore(data, 5000);
                return result;
            });
            EnqueuTask(task);
            return task;
        }
        public Task<CgiResponseModel> GetRegulatoryModelName()
        {
            Task<CgiResponseModel> task = new Task<CgiResponseModel>(() =>
            {
                var data = new { cmd = "get_text", device_cmd_name = "unit_rename_get_function", value = "" };
                var result = PostCore(data, 5000);
                return result;
            });
            EnqueuTask(task);
            return task;
        }
        public Task<CgiResponseModel> GetMacAddress()
        {
            Task<CgiResponseModel> task = new Task<CgiResponseModel>(() =>
            {
                var data = new { cmd = "get_text", device_cmd_name = "info__mac_address_get_function", value = "" };
                LogWriteLine("GetMacAddress", "info__mac_address_get_function", $"PostCore before");
                var result = PostCore(data, 5000);
                LogWriteLine("GetMacAddress", "info__mac_address_get_function", $"PostCore after");
                return result;
            });
            EnqueuTask(task);
            // The count is read just after this task was added, so it includes this task unless
            // the loop has already taken it.
            var count = this._taskQueue.Count;
            LogWriteLine("GetMacAddress", "info__mac_address_get_function", $"queue count:{count}");
            LogWriteLine("GetMacAddress", "info__mac_address_get_function", $"enqueue");
            return task;
        }
        public Task<CgiResponseModel> SetPreset(string idx)
        {
            Task<CgiResponseModel> task = new Task<CgiResponseModel>(() =>
            {
                // idx "3" becomes "preset_3_recall_function"; the string is used as given.
                var data = new { cmd = "function", switch_id = "preset_" + idx + "_recall_function" };
                var result = PostCore(data, 5000);
                return result;
            });
            EnqueuTask(task);
            return task;
        }
        public Task<CgiResponseModel> GetPresetIndex()
        {
            Task<CgiResponseModel> task = new Task<CgiResponseModel>(() =>
            {
                var data = new { cmd = "get_switch", device_cmd_name = "preset_key_get_function", col_name = "", filter_col_name = "" };
                var result = PostCore(data, 5000);
                return result;
            });
            EnqueuTask(task);
            return task;
        }
        public Task<CgiResponseModel> GetLogoState()
        {
            Task<CgiResponseModel> task = new Task<CgiResponseModel>(() =>
            {
                var data = new { cmd = "get_switch", device_cmd_name = "remote_logo_key_get_function"};
                var result = PostCore(data, 5000);
                return result;
            });
            EnqueuTask(task);
            return task;
        }
        public Task<CgiResponseModel> SetLogoState()
        {
            Task<CgiResponseModel> task = new Task<CgiResponseModel>(() =>
            {
                var data = new { cmd = "function", switch_id = "func_logo" };
                var result = PostCore(data, 5000);
                return result;
            });
            EnqueuTask(task);
            return task;
        }
        public Task<CgiResponseModel> SetLogoState(bool isOn)
        {
            Task<CgiResponseModel> task = new Task<CgiResponseModel>(() =>
            {
                // Reads the logo switch and posts func_logo only when the current state differs.
                // Both requests run inside one queued task, so no other request runs between the
                // read and the post.
                var ret = new CgiResponseModel();
                var data = new { cmd = "get_switch", device_cmd_name = "remote_logo_key_get_function" };
                var result = PostCore(data, 5000);
                bool? currentState = null;
                if (result.ResponseCode == CgiEnumResponseCode.Success)
                {
                    // The state counts as on when the raw reply contains "val=1&avl=3".
                    currentState = result.RawString.IndexOf("val=1&avl=3") >= 0 ? true : false;
                    if (isOn != currentState)
                    {
                        var cmd = new { cmd = "function", switch_id = "func_logo" };
                        ret = PostCore(cmd, 5000);
                    }
                }
                else
                {
                    ret = result;
                }
                // If the state already matched, the fresh model comes back with RawString "" and
                // ResponseCode at the enum's default, and nothing was sent. A failed read returns
                // that read's own result.
                return ret;
            });
            EnqueuTask(task);
            return task;
        }
        public Task<CgiResponseModel> UploadLogoImage(string fileName)
        {
            // Uploads in two posts. The file goes to file_upload as multipart form data with a
            // save-as-filename field of "ovlimage4.tmp". Then upload_complete names that same
            // temporary file on rpc_call. RawString ends up holding only the second reply.
            Task<CgiResponseModel> task = new Task<CgiResponseModel>(() =>
            {
                var ret = new CgiResponseModel();
                // Same stop check as PostCore, so a task drained by Close answers Unknown.
                if (_mainTaskCancelTS.IsCancellationRequested)
                {
                    ret.ResponseCode = CgiEnumResponseCode.Unknown;
                    return ret;
                }
                try
                {
                    ret.RequsetUrl = _uploadFileUrl;
                    var content = new MultipartContent();
                    var _dataRawContent = new StringContent("ovlimage4.tmp");
                    _dataRawContent.Headers.Add("Content-Disposition", "form-data; name=\"save-as-filename\"");
                    content.Add(_dataRawContent);
                    // File.OpenRead throws directly, for example on a missing file. That exception
                    // has no InnerException, so the catch maps it to Unknown.
                    var file = File.OpenRead(fileName);
                    var _channelCtxtContent = new StreamContent(file);
                    _channelCtxtContent.Headers.Add("Content-Disposition", "form-data; name=\"File\"; filename=\"abc.png\"");
                    _channelCtxtContent.Headers.Add("Content-Type", "image/png");
                    content.Add(_channelCtxtContent);
                    ret.RawString = _uploadFileUrl.WithTimeout(10000).PostAsync(content).ReceiveString().Result;
                    file.Close();

                    var data = new { cmd = "upload_complete", value = "ovlimage4.tmp" };
                    ret.RequsetUrl = _baseUrl;
                    ret.RequestData = data;
                    ret.RawString = _baseUrl.WithTimeout(TimeSpan.FromSeconds(5)).PostUrlEncodedAsync(data).ReceiveString().Result;
                    ret.ResponseCode = CgiEnumResponseCode.Success;
                }
                catch (Exception exp)
                {
                    // Blocking on .Result wraps Flurl's exception in an AggregateException, so the
                    // type test looks at InnerException. Types are compared exactly, so any other
                    // FlurlHttpException subclass falls to Unknown.
                    var innerExceptionType = exp.InnerException?.GetType();
                    if (innerExceptionType == typeof(FlurlHttpTimeoutException))
                    {
                        var e = exp.InnerException as FlurlHttpTimeoutException;
                        ret.InnerException = e;
                        ret.ResponseCode = CgiEnumResponseCode.Timeout;
                    }
                    else if (innerExceptionType == typeof(FlurlHttpException))
                    {
                        var e = exp.InnerException as FlurlHttpException;
                        ret.InnerException = e;
                        ret.ResponseCode = CgiEnumResponseCode.HttpError;
                    }
                    else
                    {
                        ret.InnerException = exp;
                        ret.ResponseCode = CgiEnumResponseCode.Unknown;
                    }
                }

                return ret;

            });
            EnqueuTask(task);
            return task;
        }

        //Queue Center
        public void EnqueuTask(Task<CgiResponseModel> task)
        {
            // Tasks passed in must not be started yet, since the loop calls Start on each one.
            // Setting the event after the enqueue wakes a waiting loop.
            _taskQueue.Enqueue(task);
            _evStatus.Set();
        }

        //Private Function


        private CgiResponseModel GetStringCore(Url request, int timeout = 5000)
        {
            // GET form of PostCore: the timeout is in milliseconds and errors are mapped the same
            // way.
            var ret = new CgiResponseModel();
            try
            {
                ret.RequsetUrl = request;
                ret.RawString = request.WithTimeout(TimeSpan.FromMilliseconds(timeout)).GetStringAsync().Result;
                ret.ResponseCode = CgiEnumResponseCode.Success;
            }
            catch (Exception exp)
            {
                var innerExceptionType = exp.InnerException.GetType();
                if (innerExceptionType == typeof(FlurlHttpTimeoutException))
                {
                    var e = exp.InnerException as FlurlHttpTimeoutException;
                    ret.InnerException = e;
                    ret.ResponseCode = CgiEnumResponseCode.Timeout;
                }
                else if (innerExceptionType == typeof(FlurlHttpException))
                {
                    var e = exp.InnerException as FlurlHttpException;
                    ret.InnerException = e;
                    ret.ResponseCode = CgiEnumResponseCode.HttpError;
                }
                else
                {
                    ret.InnerException = exp;
                    ret.ResponseCode = CgiEnumResponseCode.Unknown;
                }
            }
            return ret;
        }
        /// <summary>
        /// Posts data as form fields. For example, { cmd = "get_switch", device_cmd_name =
        /// "remote_logo_key_get_function" } becomes
        /// cmd=get_switch&amp;device_cmd_name=remote_logo_key_get_function. .Result blocks the
        /// running task, and so the loop, until the reply arrives or the timeout in milliseconds
        /// runs out.
        /// </summary>
        private CgiResponseModel PostCore(object data, int timeout = 5000)
        {
            var ret = new CgiResponseModel();
            // After Close, a request still queued answers Unknown and is not sent.
            if (_mainTaskCancelTS.IsCancellationRequested)
            {
                ret.ResponseCode = CgiEnumResponseCode.Unknown;
                return ret;
            }
            try
            {
                ret.RequsetUrl = _baseUrl;
                ret.RequestData = data;
                LogWriteLine("PostCore", _baseUrl, $"RequestData:{data}");
                CancellationTokenSource tokenSource = new CancellationTokenSource();
                ret.RawString = _baseUrl.WithTimeout(TimeSpan.FromMilliseconds(timeout)).PostUrlEncodedAsync(data, tokenSource.Token).ReceiveString().Result;
                LogWriteLine("PostCore", _baseUrl, $"RawString:" + ret.RawString);
                ret.ResponseCode = CgiEnumResponseCode.Success;
            }
            catch (Exception exp)
            {
                LogWriteLine("PostCore", _baseUrl, $"Exception:{exp}");
                // As in UploadLogoImage, the real cause sits in InnerException because .Result
                // wraps it.
                var innerExceptionType = exp.InnerException.GetType();
                if (innerExceptionType == typeof(FlurlHttpTimeoutException))
                {
                    var e = exp.InnerException as FlurlHttpTimeoutException;
                    ret.InnerException = e;
                    ret.ResponseCode = CgiEnumResponseCode.Timeout;
                }
                else if (innerExceptionType == typeof(FlurlHttpException))
                {
                    var e = exp.InnerException as FlurlHttpException;
                    ret.InnerException = e;
                    ret.ResponseCode = CgiEnumResponseCode.HttpError;
                }
                else
                {
                    ret.InnerException = exp;
                    ret.ResponseCode = CgiEnumResponseCode.Unknown;
                }
            }
            return ret;
        }
        private void ProcessTaskQueue()
        {
            // Captured once, so this loop stops on its own cancellation even after Init has
            // replaced the field.
            var cancelTS = _mainTaskCancelTS;
            LogWriteLine("ProcessTaskQueue",_baseUrl, $"Queue Enter");
            while (!cancelTS.IsCancellationRequested)
            {
                IsExited = 1;
                var queueCount = this._taskQueue.Count();
                LogWriteLine("ProcessTaskQueue", _baseUrl, $"queue count:{queueCount}");
                if (queueCount == 0)
                {
                    LogWriteLine("ProcessTaskQueue", _baseUrl, $"Wait for event since the queue is empty");
                    // An Enqueue between the count check and this wait leaves the event set, so
                    // the wait returns at once instead of missing the new task.
                    _evStatus.WaitOne();
                }
                else
                {
                    Task<CgiResponseModel> task;
                    if (_taskQueue.TryDequeue(out task))
                    {
                        task.Start();
                        LogWriteLine("ProcessTaskQueue", _baseUrl, $"current task start");
                        // Waiting here keeps the requests strictly one at a time. The token lets
                        // Close end the wait, which Task.Wait reports by throwing
                        // OperationCanceledException.
                        task.Wait(cancelTS.Token);
                        LogWriteLine("ProcessTaskQueue", _baseUrl, $"current task finished");
                    }
                }
            }
            LogWriteLine("ProcessTaskQueue", _baseUrl, $"Queue Exit");
            IsExited = 0;
        }

        private void LogWriteLine(string method,string requestUrl,string str)
        {
            // Each log line goes out through SingletonCmd's broadcast as "url <MONITOR> <CgiCtrl>
            // [method]:text".
            SingletonCmd.Instance.BroadcastMsg(requestUrl + " <MONITOR> <CgiCtrl> [" + method + "]:" + str);
        }
    }
    /// <summary>
    /// Result of one request: ResponseCode tells Success from Timeout, HttpError or Unknown, and
    /// InnerException holds the cause.
    /// </summary>
    public class CgiResponseModel
    {
        public CgiResponseModel()
        {
            // RawString starts as "" so it can be searched, as SetLogoState does, even when the
            // request failed.
            RawString = "";
        }
        public string RequsetUrl { get; set; }
        public string RawString { get; set; }
        public object RequestData { get; set; }
        public CgiEnumResponseCode ResponseCode { get; set; }
        public Exception InnerException { get; set; }

    }
}
