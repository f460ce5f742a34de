/*
 * Wraps one DeviceVM as a row in the OSD clone device list, mirroring its clone support, JSON-RPC
 * connection state and password as bindable properties. The first constructor links the device
 * back to this row and copies its current state; the second builds a detached device from only a
 * name, an IP and a protocol. ConnectAsync, OSDCloneAsync and OSDImportAsync each hand the work to
 * the device, then copy the outcome back into properties in a continuation. Export and import each
 * save one OSDLogVM through OSDFileHelper twice: once with an in-progress result before the device
 * call, and again with the final result and finish time.
 */
using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace lanlaLia.ViewModel
{
    public class OSDCloneDeviceVM : ViewModelBase
    {
        /// <summary>
        /// The wrapped device. DeviceName, IpAddress, ProtocolText, RegulatoryModelName,
        /// SystemVersion and Password all read through it, so replacing it via OrigDevice changes
        /// those values without raising change notices for them.
        /// </summary>
        private DeviceVM _deviceVM;
        private bool _isSupport;
        private bool _isSelected;
        /// <summary>
        /// Nullable so an unknown connection state differs from false; the second constructor
        /// leaves it null.
        /// </summary>
        private bool? _isConnected;
        private string _aliasName;
        private bool _isShowPasswordError;
        private Visibility _showPasswordErrorVisibility;
        private Visibility _noPasswordErrorVisibility;
        private OSDDataVM _lastImportData;

        public OSDCloneDeviceVM(DeviceVM orig)
        {
            _deviceVM = orig;
            // Back-reference from the device to its clone row; only this constructor sets it.
            _deviceVM.BindingOSDCloneDevice = this;

            IsSupport = _deviceVM.IsOSDCloneSupport;
            IsConnected = _deviceVM.IsJsonRpcConnected;
            // The Password setter writes to the same device's JsonRpcPassword, so this assignment
            // finds the value already equal and raises nothing.
            Password = orig.JsonRpcPassword;
            // Fields are set directly, not through the properties, so no change notices fire and
            // the two password-error properties don't start setting each other.
            _isShowPasswordError = false;
            _showPasswordErrorVisibility = Visibility.Collapsed;
            // The no-password notice shows from the start when the device already reports that no
            // password is set.
            _noPasswordErrorVisibility = _deviceVM.IsJsonRpcNoPassword ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Builds a detached device: no back-reference is set, IsSupport stays false, IsConnected
        /// stays null, and Password reads "" while the device's password is null.
        /// </summary>
        public OSDCloneDeviceVM(string deviceName, string ip, string protocol)
        {
            _deviceVM = new DeviceVM();
            _deviceVM.Name = deviceName;
            _deviceVM.IpAddress = ip;
            _deviceVM.ProtocolText = protocol;
            // A fixed version string, so SystemVersion shows it rather than "--".
            _deviceVM.SystemVersion = "O03.19";
        }

        #region Properties
        public DeviceVM OrigDevice
        {
            get { return _deviceVM; }
            set
            {
                if (_deviceVM != value)
                {
                    _deviceVM = value;
                    RaisePropertyChanged("OrigDevice");
                }
            }
        }

        public bool IsSupport
        {
            get { return _isSupport; }
            set
            {
                if (_isSupport != value)
                {
                    _isSupport = value;
                    RaisePropertyChanged("IsSupport");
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
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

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

        public string DeviceName
        {
            get { return _deviceVM.Name; }
        }

        public string IpAddress
        {
            get { return _deviceVM.IpAddress; }
        }

        public string ProtocolText
        {
            get { return _deviceVM.ProtocolText; }
        }

        public string RegulatoryModelName
        {
            // A null or empty value shows "--"; for example, RegulatoryModelName "" gives "--".
            get { return _deviceVM.RegulatoryModelName == "" || _deviceVM.RegulatoryModelName == null ? "--" : _deviceVM.RegulatoryModelName; }
        }

        public string SystemVersion
        {
            get { return _deviceVM.SystemVersion == "" || _deviceVM.SystemVersion == null ? "--" : _deviceVM.SystemVersion; }
        }

        public string AliasName
        {
            get { return _aliasName; }
            set
            {
                if (_aliasName != value)
                {
                    _aliasName = value;
                    RaisePropertyChanged("AliasName");
                }
            }
        }

        public string Password
        {
            // A null stored password reads as "", so bindings and OSDImportAsync always get a
            // string.
            get { return _deviceVM.JsonRpcPassword ?? ""; }
            set
            {
                if (_deviceVM.JsonRpcPassword != value)
                {
                    _deviceVM.JsonRpcPassword = value;
                    // Editing the password clears an earlier wrong-password flag, which also
                    // collapses its visibility.
                    IsShowPasswordError = false;
                    RaisePropertyChanged("Password");
                }
            }
        }

        public bool IsShowPasswordError
        {
            get { return _isShowPasswordError; }
            set
            {
                if (_isShowPasswordError != value)
                {
                    _isShowPasswordError = value;
                    // IsShowPasswordError and ShowPasswordErrorVisibility set each other. The
                    // recursion stops because the inner setter finds its value already matching:
                    // true sets Visible, whose setter sets true again, which is a no-op.
                    ShowPasswordErrorVisibility = _isShowPasswordError ? Visibility.Visible : Visibility.Collapsed;
                    RaisePropertyChanged("IsShowPasswordError");
                }
            }
        }

        public Visibility ShowPasswordErrorVisibility
        {
            get { return _showPasswordErrorVisibility; }
            set
            {
                if (_showPasswordErrorVisibility != value)
                {
                    _showPasswordErrorVisibility = value;
                    // Hidden and Collapsed both map to false; only Visible maps to true.
                    IsShowPasswordError = _showPasswordErrorVisibility == Visibility.Visible;
                    RaisePropertyChanged("ShowPasswordErrorVisibility");
                }
            }
        }

        public Visibility NoPasswordVisibility
        {
            get { return _noPasswordErrorVisibility; }
            set
            {
                if (_noPasswordErrorVisibility != value)
                {
                    _noPasswordErrorVisibility = value;
                    RaisePropertyChanged("NoPasswordVisibility");
                }
            }
        }

        public OSDDataVM LastImportData
        {
            get { return _lastImportData; }
            set
            {
                if (_lastImportData != value)
                {
                    _lastImportData = value;
                    RaisePropertyChanged("LastImportData");
                }
            }
        }
        #endregion

        #region Commands

        private CommandBase _cmdRetryConnect;
        public CommandBase CmdRetryConnect
        {
            get
            {
                // Created once on first read. A retry reconnects with whatever Password currently
                // holds.
                return _cmdRetryConnect ?? (_cmdRetryConnect = new CommandBase(x => RetryConnect(), null));
            }
        }

        #endregion

        #region Delegate Function

        /// <summary>
        /// Callback that receives a command key and this row; ExecuteCommand calls it only when it
        /// is set and ignores its return value.
        /// </summary>
        public Func<string, OSDCloneDeviceVM, bool> CommandAction { get; set; }

        private void ExecuteCommand(string cmdKey)
        {
            if (CommandAction != null)
                CommandAction(cmdKey, this);
        }

        #endregion

        #region Public Method

        public Task<JsonRpcEnumConnectionCode> ConnectAsync(string pw)
        {
            // The password is stored before connecting, so Password and RetryConnect use it
            // afterwards.
            _deviceVM.JsonRpcPassword = pw;
            return _deviceVM.ConnectJsonRpcAsync(pw)
              .ContinueWith(x =>
              {
                  // Runs once the connect task ends, whatever its outcome; x.Result rethrows,
                  // wrapped in an AggregateException, if the connect task faulted.
                  IsShowPasswordError = _deviceVM.IsJsonRpcPasswordError;
                  IsConnected = _deviceVM.IsJsonRpcConnected;
                  IsSupport = _deviceVM.IsOSDCloneSupport;
                  // Only ever switched to Visible here; nothing in this class collapses it again.
                  if (_deviceVM.IsJsonRpcNoPassword)
                  {
                      NoPasswordVisibility = Visibility.Visible;
                  }
                  return x.Result;
              });
        }

        public Task<OSDDataVM> OSDCloneAsync(string aliasName)
        {
            AliasName = aliasName;

            //建立LOG Model
            OSDLogVM exportLog = CreateExportLog(aliasName);
            // The first save records the Exporting state before the device call, so a log entry
            // exists even if the export never finishes.
            OSDFileHelper.Instance.SaveLog(exportLog);

            Task<OSDDataVM> task = _deviceVM.OSDCloneAsync().ContinueWith(x =>
            {
                OSDDataVM osdData = x.Result;
                // FinishTime is set on both success and failure.
                exportLog.FinishTime = DateTime.Now;
                if (osdData.ExportResult == OSDCloneResult.Success)
                {
                    osdData.DeviceName = _deviceVM.Name;
                    osdData.IP = _deviceVM.IpAddress;
                    osdData.AliasName = aliasName;
                    // On success the snapshot gets its identity fields. Its FileName comes from
                    // osdData.ExportTime, so it can differ from the start-time name that
                    // CreateExportLog gave the log; the log's name is overwritten with it just
                    // below.
                    osdData.Creator = AccountManager.Instance.CurrentAccount.Username;
                    osdData.FileName = CulturesHelper.GetLocalDateTimeFileNameFormat(osdData.ExportTime, true, true, true, false, "");

                    exportLog.Result = OSDCloneResult.Success;
                    exportLog.ModelName = osdData.ModelName;
                    exportLog.SystemVersion = osdData.SystemVersion;
                    exportLog.FileName = osdData.FileName;
                }
                else
                {
                    // On failure only the result code is copied; the log keeps its start values
                    // for the other fields.
                    exportLog.Result = osdData.ExportResult;
                }

                // The same log object is saved a second time, now carrying its final state.
                OSDFileHelper.Instance.SaveLog(exportLog);

                return osdData;
            });

            return task;
        }

        public Task<OSDCloneResult> OSDImportAsync(OSDDataVM selData)
        {
            // Recorded before the import starts, whatever its outcome.
            LastImportData = selData;

            //建立LOG Model
            OSDLogVM importLog = CreateImportLog(selData);
            OSDFileHelper.Instance.SaveLog(importLog);

            // Sends the current password, never null, together with the payload, model name and
            // version from the selected snapshot.
            Task<OSDCloneResult> task = _deviceVM.OSDImportAsync(Password, selData.Base64Data, selData.ModelName, selData.SystemVersion)
                .ContinueWith(x =>
                {
                    importLog.FinishTime = DateTime.Now;
                    // Both branches leave importLog.Result equal to x.Result.
                    if (x.Result == OSDCloneResult.Success)
                    {
                        importLog.Result = OSDCloneResult.Success;
                    }
                    else
                    {
                        importLog.Result = x.Result;
                    }

                    OSDFileHelper.Instance.SaveLog(importLog);

                    return x.Result;
                });

            return task;
        }
        #endregion

        #region Private Method

        private OSDLogVM CreateExportLog(string aliasName)
        {
            DateTime now = DateTime.Now;
            // The file name comes from the start time. Import logs instead take their file name
            // from the imported snapshot.
            string fileName = CulturesHelper.GetLocalDateTimeFileNameFormat(now, true, true, true, false, "");

            OSDLogVM logVM = new OSDLogVM();
            logVM.AliasName = aliasName;
            logVM.DeviceName = DeviceName;
            logVM.FileName = fileName;
            logVM.IsExport = true;
            logVM.StartTime = now;
            logVM.Result = OSDCloneResult.Exporting;
            logVM.CreatorName = AccountManager.Instance.CurrentAccount.Username;

            return logVM;
        }

        private OSDLogVM CreateImportLog(OSDDataVM importData)
        {
            DateTime now = DateTime.Now;

            OSDLogVM logVM = new OSDLogVM();
            logVM.AliasName = importData.AliasName;
            logVM.DeviceName = DeviceName;
            logVM.ModelName = importData.ModelName;
            logVM.SystemVersion = importData.SystemVersion;
            logVM.FileName = importData.FileName;
            logVM.IsExport = false;
            logVM.StartTime = now;
            logVM.Result = OSDCloneResult.Importing;
            logVM.CreatorName = AccountManager.Instance.CurrentAccount.Username;

            return logVM;
        }

        private void RetryConnect()
        {
            // The returned task is not awaited; the status properties update when it completes.
            ConnectAsync(Password);
        }
        #endregion
    }
}
