/*
 * Backs the OSD lock view. Init turns each projector of the parent MainVM into an OSDLockDeviceVM
 * row, puts lock-capable rows first, and subscribes to each row's selection event.
 * _selectedDeviceSet is the shared state: row selection events and SetIsChecked add rows to it or
 * remove them. Each change recomputes the tri-state IsSelectAll and the Lock and Unlock flags. The
 * three commands only pass a key string to CommandAction, and SetOSDLock and ShowHistory do the
 * lock and history work. ParentVM must be assigned before Init, SetOSDLock or ShowHistory run.
 */
using lanlaLia.Common;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using lanlaLia.View;
using lanlaLia.View.Component;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace lanlaLia.ViewModel
{
    public class OSDLockViewDataContextVM : ViewModelBase
    {
        #region Private Fields
        private bool? _isSelectAll;
        private bool _isLockEnabled;
        private bool _isUnlockEnabled;
        private bool _isVisible;
        /// <summary>
        /// Selected rows, kept in step with each row's selection. The Lock and Unlock flags are
        /// computed only from this set.
        /// </summary>
        private HashSet<OSDLockDeviceVM> _selectedDeviceSet;
        #endregion
        #region Public Properties
        /// <summary>
        /// Tri-state select-all: true when the set holds as many rows as DeviceColle, false when it
        /// is empty, null otherwise, as set by VerifyCheckState.
        /// </summary>
        public bool? IsSelectAll
        {
            get => _isSelectAll;
            set
            {
                if (_isSelectAll != value)
                {
                    // A null from the UI is stored as false and pushed to the selectable rows, so
                    // this setter never leaves the checkbox in the partial state.
                    _isSelectAll = value ?? false;
                    SetIsChecked(_isSelectAll, true);
                }
            }
        }
        public bool IsLockEnabled
        {
            get => _isLockEnabled;
            set
            {
                if (_isLockEnabled != value)
                {
                    _isLockEnabled = value;
                    RaisePropertyChanged(nameof(IsLockEnabled));
                }
            }
        }
        public bool IsUnlockEnabled
        {
            get => _isUnlockEnabled;
            set
            {
                if (_isUnlockEnabled != value)
                {
                    _isUnlockEnabled = value;
                    RaisePropertyChanged(nameof(IsUnlockEnabled));
                }
            }
        }

        /// <summary>
        /// Read through ParentVM on each access, and null while ParentVM is unset.
        /// </summary>
        public ObservableCollection<DeviceVM> ProjectorList => ParentVM?.ProjectorList;
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged(nameof(IsVisible));
                }
            }
        }
        #endregion


        #region Constructor
        public OSDLockViewDataContextVM()
        {
            this._isVisible = false;
            _selectedDeviceSet = new HashSet<OSDLockDeviceVM>();
            DeviceColle = new ObservableCollection<OSDLockDeviceVM>();
        }
        #endregion
        public MainVM ParentVM { get; set; } = null;

        public ObservableCollection<OSDLockDeviceVM> DeviceColle { get; set; }

        #region Commands
        #region CmdHistory
        private CommandBase _cmdHistory = null;
        public CommandBase CmdHistory
        {
            get
            {
                // Built once on first read. The command only hands its key to CommandAction.
                return this._cmdHistory ?? (this._cmdHistory = new CommandBase(x => this.ExecuteCommand("CmdHistory"), null));
            }
        }
        #endregion

        #region CmdLock
        private CommandBase _cmdLock = null;
        public CommandBase CmdLock
        {
            get
            {
                return this._cmdLock ?? (this._cmdLock = new CommandBase(x => this.ExecuteCommand("CmdLock"), null));
            }
        }
        #endregion

        #region CmdUnlock
        private CommandBase _cmdUnlock = null;
        public CommandBase CmdUnlock
        {
            get
            {
                return this._cmdUnlock ?? (this._cmdUnlock = new CommandBase(x => this.ExecuteCommand("CmdUnlock"), null));
            }
        }
        #endregion

        /// <summary>
        /// Receives the key ("CmdHistory", "CmdLock" or "CmdUnlock") and this view model. Its bool
        /// result is ignored, and while it is null the commands do nothing.
        /// </summary>
        public Func<string, OSDLockViewDataContextVM, bool> CommandAction { get; set; }
        private void ExecuteCommand(string cmdKey)
        {
            CommandAction?.Invoke(cmdKey, this);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// 初始化設備列表與選取狀態
        /// </summary>
        public void Init()
        {
            _selectedDeviceSet.Clear();
            DeviceColle.Clear();
            IsSelectAll = false;

            // Next insert position for a lock-capable row, so those rows stay at the top in
            // ProjectorList order. Example: projectors A (no lock), B (lock), C (lock) give B at
            // 0, C at 1, then A appended at 2.
            int canLockNumber = 0;
            for (int i = 0; i < ProjectorList.Count; i++)
            {
                var item = new OSDLockDeviceVM(ProjectorList[i]);

                if (item.IsSupportLock == true)
                {
                    DeviceColle.Insert(canLockNumber++, item);
                }
                else
                {
                    DeviceColle.Add(item);
                }
                // Each new row reports selection changes to On_Device_IsSelectedChanged, which
                // keeps _selectedDeviceSet current.
                item.IsSelectedChanged += On_Device_IsSelectedChanged;
            }
        }

        /// <summary>
        /// Starts every row's password check from a pool thread and waits for all of them. The
        /// returned task completes once every check has finished, and faults with an
        /// AggregateException if any check fails.
        /// </summary>
        public Task CheckAllPasswordStatus()
        {
            var task = Task.Run(() => {
                
                var taskList = new List<Task>();
                foreach(var item in DeviceColle)
                {
                    taskList.Add(item.CheckPasswordStatus());
                }
                Task.WaitAll(taskList.ToArray());
            });
            return task;
        }

        public void SetIsChecked(bool? value, bool updateChildren)
        {
            _isSelectAll = value;
            // A null value, or updateChildren false, leaves rows and the set untouched. Only the
            // checkbox notification and the button flags are refreshed.
            if (updateChildren && _isSelectAll.HasValue)
            {
                if (DeviceColle.Count > 0)
                {
                    foreach (OSDLockDeviceVM vItem in DeviceColle)
                    {
                        // Rows that cannot be selected keep their state and are neither added to
                        // nor removed from the set.
                        if (!vItem.IsSelectEnabled)
                        {
                            continue;
                        }
                        // Each row is updated with false as its second argument, and the set is
                        // adjusted here in the same loop.
                        vItem.SetIsChecked(_isSelectAll.Value, false);

                        //當全部選取按鈕被按下後,更新_selectedDeviceSet使裡面包含了所有按鈕也
                        if (_isSelectAll == true)
                        {
                            _ = _selectedDeviceSet.Add(vItem);
                        }
                        else
                            _ = _selectedDeviceSet.Remove(vItem);
                    }
                }
            }
            RaisePropertyChanged(nameof(IsSelectAll));

            // Runs after every checkbox change so the button flags follow the current set.
            UpdateOperationEnable();
        }

        /// <summary>
        /// 驗證可選設備的選中狀態，以及全選按鈕的狀態。
        /// </summary>
        void VerifyCheckState()
        {
            bool? result;
            result = null;

            // Compared with every row in DeviceColle, including rows whose IsSelectEnabled is
            // false. Example: three rows with two selected gives null.
            if (_selectedDeviceSet.Count == DeviceColle.Count)
            {
                result = true;
            }
            else if (_selectedDeviceSet.Count == 0)
            {
                result = false;
            }
            else
            {
                result = null;
            }

            this.SetIsChecked(result, false);
        }

        /// <summary>
        /// 更新操作按鈕的是否可執行狀態。
        /// </summary>
        void UpdateOperationEnable()
        {
            if (_selectedDeviceSet.Count == 0)
            {
                IsLockEnabled = false;
                IsUnlockEnabled = false;
            }
            else
            {
                bool hasLocked = false;
                bool hasUnlock = false;
                for (int i = 0; i < _selectedDeviceSet.Count; i++)
                {
                    var vItem = _selectedDeviceSet.ElementAt(i);
                    // Only lock-capable rows count. A selected locked row enables Unlock and a
                    // selected unlocked row enables Lock, so a mixed selection enables both. A row
                    // whose IsLocked is neither true nor false counts for neither.
                    if (vItem.IsLocked == true && vItem.IsSupportLock == true)
                    {
                        hasLocked = true;
                    }
                    else if (vItem.IsLocked == false && vItem.IsSupportLock == true)
                    {
                        hasUnlock = true;
                    }
                }
                IsLockEnabled = hasUnlock;
                IsUnlockEnabled = hasLocked;
            }
        }
        public void SetOSDLock(bool isLock)
        {
            if (isLock)
                Analytics.WriteEvent(AnalyticsEvents.OSDLock_Lock);
            else
                Analytics.WriteEvent(AnalyticsEvents.OSDLock_Unlock);

            LoadingWindow waitWnd = new LoadingWindow(30000);
            // ParentVM must be set, because its MainOwner owns the modal
            // dialog.
            waitWnd.Owner = ParentVM.MainOwner;
            List<Task> taskList = new List<Task>();
            // The lock or unlock of every selected row starts before the dialog opens. Rows not in
            // the set are not sent anything.
            foreach (var item in _selectedDeviceSet)
            {
                var task = item.SetOSDLock(isLock);
                taskList.Add(task);
            }
            // A pool thread waits for all device tasks, then closes the wait dialog. ShowDialog
            // below blocks the calling thread until the dialog is closed. With an empty selection,
            // WaitAll returns at once.
            Task.Run(() =>
            {
                Task.WaitAll(taskList.ToArray());

                waitWnd.CloseDialog();
            });
            waitWnd.ShowDialog();
        }
        public void ShowHistory()
        {
            Analytics.WriteEvent(AnalyticsEvents.OSDLock_History);

            // Opens the history dialog modally over the main window, so ParentVM must be set.
            OSDLockViewHistoryDialog wnd = new OSDLockViewHistoryDialog();
            wnd.Owner = ParentVM.MainOwner;
            wnd.ShowDialog();
        }

        public void UpdateMultiLanguage()
        {

        }

        public void Dispose()
        {
            // Disposes each row, then empties the list.
            foreach(var item in DeviceColle)
            {
                item.Dispose();
            }
            DeviceColle.Clear();
        }
        #endregion

        #region Events Handlers
        /// <summary>
        /// Keeps _selectedDeviceSet in step with one row's selection, then recomputes the
        /// select-all state and the button flags. A null sender is ignored.
        /// </summary>
        private void On_Device_IsSelectedChanged(OSDLockDeviceVM sender, bool changedState)
        {
            if (sender == null) return;

            if (changedState)
            {
                _ = _selectedDeviceSet.Add(sender);
            }
            else
            {
                _ = _selectedDeviceSet.Remove(sender);
            }

            VerifyCheckState();
            UpdateOperationEnable();
        }
        #endregion
    }
}
