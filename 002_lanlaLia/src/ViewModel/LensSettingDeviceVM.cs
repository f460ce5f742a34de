/*
 * Wraps one DeviceVM for the lens panel: it checks whether the device supports lens control, holds
 * its check state, and feeds lens actions to the device one at a time. CheckSupport connects over
 * JSON-RPC, reads the regulatory model name and looks it up in a built-in list extended from the
 * registry; only a match makes the device checkable. PostAction adds actions to a concurrent
 * queue, and a background loop started in Init drains it into SetLensSetting, sleeping on an
 * AutoResetEvent while the queue is empty. Dispose cancels that loop and wakes it so it can exit.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json;
using lanlaLia.Common;
using lanlaLia.Interface;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using lanlaLia.Tool;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using System.Windows;

namespace lanlaLia.ViewModel
{
    public class LensSettingDeviceVM : ViewModelBase
    {
        #region Constructors

        public LensSettingDeviceVM()
        {
            Init();
        }

        public LensSettingDeviceVM(DeviceVM orig)
        {
            _origDevice = orig;
            Init();
        }

        #endregion

        #region Properties

        private DeviceVM _origDevice;
        public DeviceVM OrigDevice
        {
            get
            {
                return _origDevice;
            }
            set
            {
                if (_origDevice != value)
                {
                    _origDevice = value;
                    RaisePropertyChanged("OrigDevice");
                }
            }
        }

        /// <summary>
        /// Value that IsChecked takes once CheckSupport finds the device supported.
        /// </summary>
        private bool _isCheckedInit;
        public bool IsCheckedInit
        {
            get
            {
                return _isCheckedInit;
            }
            set
            {
                if (_isCheckedInit != value)
                {
                    _isCheckedInit = value;
                    RaisePropertyChanged("IsCheckedInit");
                }
            }
        }


        private bool _isChecked;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // While the device is not check-enabled any assignment forces false and still
                // calls SetIsChecked, so the parent is notified even when the value was already
                // false. When enabled, only a real change is passed on, with updateParent true.
                if (_isCheckEnabled == false)
                {
                    SetIsChecked(false, true);
                }
                else
                {
                    if (_isChecked != value)
                    {
                        SetIsChecked(value, true);
                    }
                }
            }
        }

        private bool _isCheckEnabled;
        public bool IsCheckEnabled
        {
            get
            {
                return _isCheckEnabled;
            }
            set
            {
                if (_isCheckEnabled != value)
                {
                    _isCheckEnabled = value;
                    RaisePropertyChanged("IsCheckEnabled");
                }

                // Runs whether or not the value changed: disabling always unchecks through the
                // IsChecked setter, which raises IsCheckedChanged.
                if(_isCheckEnabled == false)
                {
                    IsChecked = false;
                }
            }
        }

        private bool _isSupport;
        public bool IsSupport
        {
            get
            {
                return _isSupport;
            }
            set
            {
                if (_isSupport != value)
                {
                    _isSupport = value;
                    RaisePropertyChanged("IsSupport");
                }
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    RaisePropertyChanged("IsLoading");
                }
            }
        }

        /// <summary>
        /// Pending actions, filled by PostAction on pool threads and drained by ProcessActionQueue.
        /// </summary>
        private ConcurrentQueue<LensSettingActionVM> _actQueue;
        private Task _actTask;
        /// <summary>
        /// Wakes ProcessActionQueue while it waits on an empty queue; being auto-reset, each Set
        /// releases one wait.
        /// </summary>
        private AutoResetEvent _actTaskStatus = new AutoResetEvent(false);
        private CancellationTokenSource _actCancelTS;

        private const string PrivoraPAD = "wLp6MVNVNOeXwQAAUnYf4A==";

        #endregion

        #region Events

        /// <summary>
        /// Raised with the new state when SetIsChecked runs with updateParent true; the panel uses
        /// it to keep its checked set.
        /// </summary>
        public event IsCheckedChangedEventDelegate IsCheckedChanged;
        public delegate void IsCheckedChangedEventDelegate(LensSettingDeviceVM sender, bool changedState);

        #endregion

        #region Function

        /// <summary>
        /// updateParent false is used when the parent itself drives the change, so no event loops
        /// back to it. PropertyChanged is raised even if the value did not change.
        /// </summary>
        public void SetIsChecked(bool value, bool updateParent)
        {
            _isChecked = value;
            if (updateParent && IsCheckedChanged != null)
            {
                IsCheckedChanged(this, value);
            }
            RaisePropertyChanged("IsChecked");
        }

        public Task<bool> CheckSupport()
        {
            // Decoded from Base64 as ASCII on the calling thread before the task starts, then
            // passed to ConnectJsonRpcAsync.
            string pad = Encoding.ASCII.GetString(Convert.FromBase64String(PrivoraPAD));

            // Created unstarted and started below, so the caller gets a running task; inside it
            // the async device calls are waited on with .Result on a pool thread. Every return
            // path clears IsLoading.
            Task<bool> checkTask = new Task<bool>(() =>
            {
                IsLoading = true;

                // A device not powered on is reported unsupported without any connection attempt.
                if (OrigDevice.WorkingStatus != StateEnum.WorkingStates.PowerON)
                {
                    LogWriteLine(string.Format("Device status:{0}. Skip check.", OrigDevice.WorkingStatus));
                    IsLoading = false;
                    return false;
                }

                // The lens key is not the device's password: the device keeps its own.
                JsonRpcEnumConnectionCode JRet = OrigDevice.ConnectJsonRpcAsync(pad, false).Result;
                bool IsConnected = (JRet == JsonRpcEnumConnectionCode.Success);
                if (IsConnected)
                {
                    string reMdlName = OrigDevice.GetRegulatoryModelNameAsync().Result;
                    LogWriteLine("GetRegulatoryModelNameAsync:" + reMdlName);
                    HashSet<string> boardStrSet = GetSupportedRegulatoryModelNameSet();
                    // A failed connection or a model name outside the set falls through to return
                    // false, leaving IsSupport and IsCheckEnabled as Init set them.
                    if (boardStrSet.Contains(reMdlName))
                    {
                        IsSupport = true;
                        // IsCheckEnabled must be true first, or the IsChecked setter would force
                        // false and ignore IsCheckedInit.
                        IsCheckEnabled = true;
                        IsChecked = IsCheckedInit;
                        IsLoading = false;
                        return true;
                    }
                }
                IsLoading = false;
                return false;
            });

            checkTask.Start();
            return checkTask;
        }

        public void PostAction(LensSettingActionVM act)
        {
            // The count check and enqueue run on a pool thread; when five or more actions are
            // already waiting the new one is dropped rather than queued.
            Task.Run(()=> {
                int queueCount = _actQueue.Count();
                if (queueCount < 5)
                {
                    _actQueue.Enqueue(act);
                    _actTaskStatus.Set();
                }
            });
           
        }

        /// <summary>
        /// Only forwards to the wrapped device; does nothing without one.
        /// </summary>
        public void StopMonitor()
        {
            if (OrigDevice != null)
            {
                OrigDevice.StopMonitor();
            }
        }

        public void Dispose()
        {
            // Clearing subscribers first means the panel gets no further check notifications.
            IsCheckedChanged = null;
            if (OrigDevice != null)
            {
                OrigDevice.CloseJsonRpc();
                OrigDevice.StartMonitor(false);
            }
            _actCancelTS.Cancel();
            // Cancel alone would leave the worker blocked in WaitOne on an empty queue; this Set
            // wakes it so the loop condition sees the cancellation and exits.
            _actTaskStatus.Set();
        }

        #endregion

        #region private function

        private void Init()
        {
            _actQueue = new ConcurrentQueue<LensSettingActionVM>();
            _actCancelTS = new CancellationTokenSource();
            IsCheckedInit = false;
            IsChecked = false;
            IsCheckEnabled = false;
            IsSupport = false;
            IsLoading = true;

            // The token only stops the start if already cancelled; after that the loop polls
            // IsCancellationRequested itself.
            _actTask = Task.Factory.StartNew(ProcessActionQueue, _actCancelTS.Token);

        }

        /// <summary>
        /// Sole consumer of _actQueue, so lens commands reach the device one at a time in posting
        /// order. On an empty queue it blocks until PostAction or Dispose signals; several signals
        /// while busy merge into one, but the loop empties the queue before waiting again, so
        /// nothing is stranded.
        /// </summary>
        private void ProcessActionQueue()
        {
            LogWriteLine("ProcessActionQueue enter");
            while (!_actCancelTS.IsCancellationRequested)
            {
                int queueCount = _actQueue.Count();
                if (queueCount == 0)
                {
                    _actTaskStatus.WaitOne();
                }
                else
                {
                    LensSettingActionVM actVM;
                    _actQueue.TryDequeue(out actVM);
                    if(OrigDevice != null)
                    {
                        OrigDevice.SetLensSetting(actVM.ActionType, actVM.HoldMode);
                    }
                }
            }
            LogWriteLine("ProcessActionQueue exit");
            return;
        }

        /// <summary>
        /// Rebuilt on each call from the fixed model names plus a comma-separated registry value;
        /// e.g. a value "X1,X2" adds two entries. Entries are not trimmed, so "X1, X2" adds " X2"
        /// with its leading space. A null or empty value adds nothing.
        /// </summary>
        private HashSet<string> GetSupportedRegulatoryModelNameSet()
        {
            HashSet<string> hs = new HashSet<string>();
            hs.Add("DAZUGTZZ");
            hs.Add("DAZUGKZZ");
            hs.Add("DAZUNNZZ");
            hs.Add("DAZUKNZT");
            hs.Add("DAZUKNZTST");
            hs.Add("DAZUBNZT");
            hs.Add("DAZUBNZTST");
            hs.Add("DAZUGGZZ");
            hs.Add("DAZUGSZZ");
            hs.Add("DAZKBGZT");
            hs.Add("DAZKBGZTST");
            hs.Add("DAZKGSNZ");
            hs.Add("DAZKGGNZ");

            string reg_str = RegistryHelper.GetRegistryValue(REG_SupportLensRegulatory_RD, false);
            if (reg_str != "" && reg_str != null)
            {
                string[] strArr = reg_str.Split(',');
                foreach (var str in strArr)
                {
                    hs.Add(str);
                }
            }

            return hs;
        }
        private const string REG_SupportLensRegulatory_RD = "OMS_Regulatory_RD";
        /// <summary>
        /// Prefixes each message with the device's address and name, which come out empty when
        /// there is no device, then broadcasts it through SingletonCmd.
        /// </summary>
        private void LogWriteLine(string str)
        {
            string mns = OrigDevice?.IpAddress + " " + OrigDevice?.Name + " " + "<MONITOR> " + "<LensSettingDevice>:" + str;
            SingletonCmd.Instance.BroadcastMsg(mns);
        }

        #endregion
    }
}
