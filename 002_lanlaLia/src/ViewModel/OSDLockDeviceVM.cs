/*
 * Row model for one device on the OSD lock page. It mirrors a DeviceVM's lock support and lock
 * state and follows the device's PropertyChanged events until Dispose. Selection changes reach a
 * parent through IsSelectedChanged, while SetIsChecked with updateParent false lets the parent set
 * the check without an echo. SetOSDLock and CheckPasswordStatus make the device calls on the
 * thread pool and update status properties from there. SetOSDLock also records each command in
 * HistoryManager.
 */
using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace lanlaLia.ViewModel
{
    public class OSDLockDeviceVM : ViewModelBase, IDisposable
    {
        #region Event

        /// <summary>
        /// Gives the row and its current selection state.
        /// </summary>
        public delegate void IsSelectedChangedEventDelegate(OSDLockDeviceVM sender, bool changedState);
        public event IsSelectedChangedEventDelegate IsSelectedChanged;

        #endregion
        private string _name;
        private bool _isSelected;
        private bool _isSelectEnabled;
        private bool? _isConnected;
        /// <summary>
        /// Nullable so "not yet known" differs from false; Init and the not-supported path set it
        /// explicitly.
        /// </summary>
        private bool? _isSupportLock;
        private bool? _isLocked;
        private string _password;
        private OSDLockStatusEnum _status;
        private bool _isNoPasswordError;
        private Visibility _noPasswordVisibility;

        public OSDLockDeviceVM(DeviceVM orig)
        {
            OrigDevice = orig;
            Init();
        }

        public DeviceVM OrigDevice { get; }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    // Goes through SetIsChecked with updateParent true, so a check made in the UI
                    // raises IsSelectedChanged.
                    SetIsChecked(value, true);
                }
            }
        }

        public bool IsSelectEnabled
        {
            get { return _isSelectEnabled; }
            set
            {
                if (_isSelectEnabled != value)
                {
                    _isSelectEnabled = value;
                    RaisePropertyChanged("IsSelectEnabled");
                }
            }
        }

        /// <summary>
        /// 是否已連線
        /// </summary>
        public bool? IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    RaisePropertyChanged("IsConnected");
                }
            }
        }

        public bool? IsSupportLock
        {
            get { return _isSupportLock; }
            set
            {
                if (_isSupportLock != value)
                {
                    _isSupportLock = value;
                    RaisePropertyChanged("IsSupportLock");
                }
            }
        }

        public bool? IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (_isLocked != value)
                {
                    _isLocked = value;
                    RaisePropertyChanged("IsLocked");
                    // A lock-state change also fires IsSelectedChanged with the current selection,
                    // so the parent re-evaluates even when the selection itself did not change.
                    if (IsSelectedChanged != null)
                    {
                        IsSelectedChanged?.Invoke(this, IsSelected);
                    }
                }
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    RaisePropertyChanged("Password");
                }
            }
        }

        public OSDLockStatusEnum Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged("Status");
                }
            }
        }

        public bool IsNoPasswordError
        {
            get { return _isNoPasswordError; }
            set
            {
                if (_isNoPasswordError != value)
                {
                    _isNoPasswordError = value;
                    RaisePropertyChanged("IsNoPasswordError");
                }
            }
        }

        public Visibility NoPasswordVisibility
        {
            get { return _noPasswordVisibility; }
            set
            {
                if (_noPasswordVisibility != value)
                {
                    _noPasswordVisibility = value;
                    RaisePropertyChanged("NoPasswordVisibility");
                }
            }
        }

        #region Public Method
        public void SetIsChecked(bool value, bool updateParent)
        {
            // There is no equality check here, so a direct call always raises the notice, and also
            // the event when updateParent is true, even if the value is unchanged.
            _isSelected = value;
            if (updateParent) IsSelectedChanged?.Invoke(this, value);
            RaisePropertyChanged("IsSelected");
        }

        public Task SetOSDLock(bool isLock)
        {
            Task task = Task.Run(() =>
            {
                // Built before the device call, so SendTime is the time before the request.
                OSDLockCommandHistoryModel historyModel = CreateHistoryModel(isLock);

                //執行
                string result = OrigDevice.SetOSDLock(Password, isLock);
                // "P" counts as success and "F" as a refused command. Any other reply, including
                // null, is logged as a timeout, though its status shows the same failure as "F".
                if (result == "P")
                {
                    IsLocked = isLock;
                    //避免在離開此頁面之後回來再判斷有不正確的狀態
                    OrigDevice.IsOSDLocked = IsLocked;

                    Status = isLock ? OSDLockStatusEnum.LockSuccess : OSDLockStatusEnum.UnlockSuccess;
                    // 延遲5秒之後改為顯示None狀態
                    Task.Run(() =>
                    {
                        // The condition is always false, so this just waits 5000 ms on a pool
                        // thread before resetting the status. The outer task does not wait for it.
                        SpinWait.SpinUntil(() => false, 5000);
                        ShowNoneStatus();
                    });
                    historyModel.IsSuccess = true;
                }
                else if (result == "F")
                {
                    Status = isLock ? OSDLockStatusEnum.LockFailed : OSDLockStatusEnum.UnlockFailed;
                    historyModel.IsFail = true;
                }
                else
                {
                    Status = isLock ? OSDLockStatusEnum.LockFailed : OSDLockStatusEnum.UnlockFailed;
                    historyModel.IsTimeout = true;
                }

                // The response time is set in all three branches before the entry is stored.
                historyModel.ResponseTime = DateTime.Now;
                HistoryManager.OSDLockCommandHistory.InsertHistory(historyModel);
            });

            return task;
        }


        public Task CheckPasswordStatus()
        {
            Task task = Task.Run(() =>
            {
                // A disconnected device is skipped entirely.
                if (OrigDevice.WorkingStatus == StateEnum.WorkingStates.Disconnected)
                { 
                }
                else
                {
                    // The empty probe is not the device's password, so a refusal is no password error.
                    Task<JsonRpcEnumConnectionCode> connectTask = OrigDevice.ConnectJsonRpcAsync("", false);
                    // Waits at most 3000 ms, but reading Result on the next line blocks until the
                    // task completes anyway.
                    connectTask.Wait(3000);
                    JsonRpcEnumConnectionCode connectCode = connectTask.Result;
                    if (OrigDevice.IsJsonRpcNoPassword)
                    {
                        ShowNoPassword();
                    }
                    // The second check runs only when the device is powered on; either check may
                    // call ShowNoPassword.
                    if (OrigDevice.WorkingStatus == StateEnum.WorkingStates.PowerON)
                    {
                        //用取得 Security 狀態來判斷 wake on lan 沒密碼的狀況
                        string msg = OrigDevice.GetSecurityPasswordStatus();
                        // The upper-cased reply is compared, so the match ignores letter case.
                        if (msg.ToUpper() == "OK0")
                        {
                            ShowNoPassword();
                        }
                    }
                }
            });

            return task;
        }

        public void ShowNoneStatus()
        {
            Status = OSDLockStatusEnum.None;
            IsSelectEnabled = true;
            IsNoPasswordError = false;
            NoPasswordVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Disables and unchecks the row. Setting IsSelected through its setter raises
        /// IsSelectedChanged if the row was checked.
        /// </summary>
        public void ShowNotSupport()
        {
            Status = OSDLockStatusEnum.NotSupport;
            IsSupportLock = false;
            IsSelectEnabled = false;
            IsSelected = false;
            IsNoPasswordError = false;
            NoPasswordVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Like ShowNotSupport, except that Status returns to None and the no-password flag and
        /// notice are shown.
        /// </summary>
        public void ShowNoPassword()
        {
            Status = OSDLockStatusEnum.None;
            IsSupportLock = false;
            IsSelectEnabled = false;
            IsSelected = false;
            IsNoPasswordError = true;
            NoPasswordVisibility = Visibility.Visible;
        }

        public void Dispose()
        {
            // Clears all subscribers and drops the device subscription, so the device's event no
            // longer refers to this row.
            IsSelectedChanged = null;
            OrigDevice.PropertyChanged -= On_OrigDevice_PropertyChanged;
        }
        #endregion

        #region Private Method

        private void Init()
        {
            // This subscription is undone only by Dispose.
            OrigDevice.PropertyChanged += On_OrigDevice_PropertyChanged;
            Name = OrigDevice.Name;
            Password = OrigDevice.JsonRpcPassword;
            // The field already starts false, so this is a no-op; the same holds for the two null
            // assignments below.
            IsSelected = false;
            IsSupportLock = null;
            IsLocked = null;
            ShowNoneStatus();

            // A device Status of 5, or a lock support flag equal to false, marks the row as
            // unavailable. On_OrigDevice_PropertyChanged repeats this rule.
            if (OrigDevice.Status == 5 ||
                OrigDevice.IsOSDLockSupport == false)
            {
                IsConnected = false;
                ShowNotSupport();
            }
            else
            {
                IsConnected = true;
                // The lock state is copied only when the device can be locked.
                IsSupportLock = OrigDevice.IsOSDLockSupport;
                IsLocked = OrigDevice.IsOSDLocked;
            }
        }

        private OSDLockCommandHistoryModel CreateHistoryModel(bool isLock)
        {
            OSDLockCommandHistoryModel historyModel = new OSDLockCommandHistoryModel();
            historyModel.DeviceName = OrigDevice.Name;
            historyModel.IP = OrigDevice.IpAddress;
            historyModel.RawCommand = "~00239 ";
            // Lock sends "1" and unlock sends "2" with the fixed command text above.
            historyModel.CommandParameter = isLock ? "1" : "2";
            historyModel.IsLock = isLock;
            historyModel.SendTime = DateTime.Now;
            historyModel.CreatorName = AccountManager.Instance.CurrentAccount.Username;

            return historyModel;
        }

        private void On_OrigDevice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DeviceVM vm = sender as DeviceVM;
            if (vm == null)
                return;

            // Only these three device properties trigger a re-check; all others are ignored.
            if (e.PropertyName == "Status" || e.PropertyName == "IsOSDLockSupport" || e.PropertyName == "IsOSDLocked")
            {
                if (OrigDevice.Status == 5 ||
                   OrigDevice.IsOSDLockSupport == false)
                {
                    IsConnected = false;
                    ShowNotSupport();
                }
                else
                {
                    // The supported branch also clears any shown result, such as LockSuccess,
                    // before copying the device's flags.
                    ShowNoneStatus();
                    IsConnected = true;
                    IsSupportLock = OrigDevice.IsOSDLockSupport;
                    IsLocked = OrigDevice.IsOSDLocked;
                }
            }
        }
        #endregion

    }
}
