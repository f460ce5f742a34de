/*
 * Drives a schedule screen where the user picks whose schedule the calendar shows: the first entry
 * of Groups, one projector device, or one projector group tag. Setting SelectComeFromIndex shows
 * the matching dropdown, hands the chosen object to ScheduleCalendarVM.SelectObject and refreshes
 * the calendar list for its current date and view type. The device and group-tag setters repeat
 * that hand-off only while their mode is active. The lists, the owner window and setting saving
 * come from ParentVM, so ParentVM and ScheduleCalendarVM must be assigned before any selection
 * changes. Button commands go out as string keys to the CommandAction callback.
 */
namespace lanlaLia.ViewModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using lanlaLia.Common;
    using lanlaLia.View;

    public class ScheduleViewDataContextVM : ViewModelBase
    {
        public ScheduleViewDataContextVM()
        {
            // Set through the field, so no IsVisible change notification is raised during
            // construction.
            this._isVisible = false;

            // Both dropdowns start hidden, which matches the default index of 0 (Group mode).
            this.SelectComeFromDeviceVisibility = Visibility.Collapsed;
            this.SelectComeFromGroupVisibility = Visibility.Collapsed;
        }

        #region ===== 綁定參數區 =====

        /// <summary>
        /// 綁定ParentVM (ViewModel結構)
        /// </summary>
        public MainVM ParentVM { get; set; }

        /// <summary>
        /// 排程行事曆核心VM
        /// </summary>
        public CalendarVM ScheduleCalendarVM { get; set; }

        /// <summary>
        /// 投影機清單集合
        /// </summary>
        public ObservableCollection<DeviceVM> ProjectorList => this.ParentVM?.ProjectorList;

        /// <summary>
        /// Group 清單集合
        /// </summary>
        public ViewableCollection<Object> Groups => this.ParentVM?.Groups;

        /// <summary>
        /// 投影機群組清單集合
        /// </summary>
        public ObservableCollection<GroupTagVM> GroupTagColle => this.ParentVM?.GroupTagColle;

        /// <summary>
        /// 當前選擇來源項目索引值
        /// </summary>
        private int _selectComeFromIndex;

        /// <summary>
        /// 當前選擇來源項目索引值
        /// </summary>
        public int SelectComeFromIndex
        {
            get => _selectComeFromIndex;
            set
            {
                // Setting the mode that is already active returns here, so it neither raises a
                // notification nor refreshes the calendar. This also means the initial 0 never
                // runs the switch, and this class does not set the calendar's SelectObject at
                // startup.
                if (this._selectComeFromIndex == value)
                {
                    return;
                }

                this._selectComeFromIndex = value;
                // Notification goes out before the switch, so bindings see the new index before
                // the visibility and calendar selection change.
                this.RaisePropertyChanged("SelectComeFromIndex");

                // Switch顯示來源模式
                switch (value)
                {
                    case 0: // Group
                        this.SelectComeFromDeviceVisibility = Visibility.Collapsed;
                        this.SelectComeFromGroupVisibility = Visibility.Collapsed;
                        // Groups must be non-null and hold at least one item here, because index 0
                        // is read directly without a check.
                        this.ScheduleCalendarVM.SelectObject = this.Groups[0];
                        break;
                    case 1: // Device
                        this.SelectComeFromDeviceVisibility = Visibility.Visible;
                        this.SelectComeFromGroupVisibility = Visibility.Collapsed;
                        // Uses the device that was last remembered, even if it was picked earlier
                        // in another session of this mode. If none was picked yet it is null, and
                        // UpdateScheduleColle then clears the list.
                        this.ScheduleCalendarVM.SelectObject = this.SelectComeFromDeviceItem;
                        break;
                    case 2: // GroupTag
                        this.SelectComeFromDeviceVisibility = Visibility.Collapsed;
                        this.SelectComeFromGroupVisibility = Visibility.Visible;
                        this.ScheduleCalendarVM.SelectObject = this.SelectComeFromGroupTagItem;
                        break;
                    // Any index other than 1 or 2 behaves exactly like Group mode, for example -1
                    // when a ComboBox has no selection.
                    default:
                        this.SelectComeFromDeviceVisibility = Visibility.Collapsed;
                        this.SelectComeFromGroupVisibility = Visibility.Collapsed;
                        this.ScheduleCalendarVM.SelectObject = this.Groups[0];
                        break;
                }

                // 更新日曆VM目前選擇項目,更新顯示清單
                this.UpdateScheduleColle();
            }
        }

        /// <summary>
        /// 當前投影機設備項目
        /// </summary>
        private DeviceVM _selectComeFromDeviceItem;

        /// <summary>
        /// 顯示來源選擇Device目前選擇項目
        /// </summary>
        public DeviceVM SelectComeFromDeviceItem
        {
            get => _selectComeFromDeviceItem;
            set
            {
                // There is no equality check, so assigning the same device again still notifies
                // and, in Device mode, reloads the calendar.
                this._selectComeFromDeviceItem = value;
                this.RaisePropertyChanged("SelectComeFromDeviceItem");

                // The choice is always stored, but the calendar only follows it while Device mode
                // (index 1) is active. Otherwise it is kept for the next switch to that mode.
                if (this.SelectComeFromIndex == 1)
                {
                    // 更新日曆VM目前選擇項目
                    this.ScheduleCalendarVM.SelectObject = this._selectComeFromDeviceItem;

                    // 更新日曆VM目前選擇項目,更新顯示清單
                    this.UpdateScheduleColle();
                }
            }
        }

        /// <summary>
        /// 當前投影設備群組項目
        /// </summary>
        private GroupTagVM _selectComeFromGroupTagItem;

        /// <summary>
        /// 顯示來源選擇GroupTag目前選擇項目
        /// </summary>
        public GroupTagVM SelectComeFromGroupTagItem
        {
            get => _selectComeFromGroupTagItem;
            set
            {
                this._selectComeFromGroupTagItem = value;
                this.RaisePropertyChanged("SelectComeFromGroupTagItem");

                // Same rule as the device setter, but tied to GroupTag mode (index 2).
                if (this.SelectComeFromIndex == 2)
                {
                    // 更新日曆VM目前選擇項目
                    this.ScheduleCalendarVM.SelectObject = this._selectComeFromGroupTagItem;

                    // 更新日曆VM目前選擇項目,更新顯示清單
                    this.UpdateScheduleColle();
                }
            }
        }

        /// <summary>
        /// 顯示來源下拉選單Device顯示狀態
        /// </summary>
        private Visibility _selectComeFromDeviceVisibility;

        /// <summary>
        /// 顯示來源下拉選單Device顯示狀態
        /// </summary>
        public Visibility SelectComeFromDeviceVisibility
        {
            get => this._selectComeFromDeviceVisibility;
            set
            {
                this._selectComeFromDeviceVisibility = value;
                this.RaisePropertyChanged("SelectComeFromDeviceVisibility");
            }
        }

        /// <summary>
        /// 顯示來源下拉選單Group顯示狀態
        /// </summary>
        private Visibility _selectComeFromGroupVisibility;

        /// <summary>
        /// 顯示來源下拉選單Group顯示狀態
        /// </summary>
        public Visibility SelectComeFromGroupVisibility
        {
            get => this._selectComeFromGroupVisibility;
            set
            {
                this._selectComeFromGroupVisibility = value;
                this.RaisePropertyChanged("SelectComeFromGroupVisibility");
            }
        }

        /// <summary>
        /// 此介面是否目前使用狀態
        /// </summary>
        private bool _isVisible;

        /// <summary>
        /// 此介面是否目前使用狀態
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Notifies only on a real change, unlike the dropdown visibility setters, which
                // notify on every assignment.
                if (this._isVisible != value)
                {
                    this._isVisible = value;
                    this.RaisePropertyChanged("IsVisible");
                }
            }
        }

        #endregion

        #region ===== 命令綁定區 =====

        /// <summary>
        /// CmdAddSchedule 命令
        /// </summary>
        private CommandBase _cmdAddSchedule;

        /// <summary>
        /// 增加排程CMD事件
        /// </summary>
        public CommandBase CmdAddSchedule
        {
            // Created once on first access and then cached, so every binding shares the same
            // command instance.
            get { return this._cmdAddSchedule ?? (this._cmdAddSchedule = new CommandBase(x => this.ExecuteCommand("CmdAddSchedule"), null)); }
        }

        /// <summary>
        /// CmdHistory 命令
        /// </summary>
        private CommandBase _cmdHistory;

        /// <summary>
        /// 歷史紀錄CMD事件
        /// </summary>
        public CommandBase CmdHistory
        {
            get { return this._cmdHistory ?? (this._cmdHistory = new CommandBase(x => this.ExecuteCommand("CmdHistory"), null)); }
        }

        /// <summary>
        /// command 事件通知
        /// </summary>
        public Func<string, ScheduleViewDataContextVM, bool> CommandAction { get; set; }

        /// <summary>
        /// command 事件通知
        /// </summary>
        /// <param name="cmdKey">命令名稱</param>
        private void ExecuteCommand(string cmdKey)
        {
            // With no callback assigned, the button press does nothing. The bool returned by the
            // callback is not used.
            if (this.CommandAction != null)
            {
                // Passes this instance so the handler can call back into it, for example
                // ShowHistory for the "CmdHistory" key.
                this.CommandAction.Invoke(cmdKey, this);
            }
        }

        /// <summary>
        /// 顯示歷史紀錄
        /// </summary>
        public void ShowHistory()
        {
            // 實例化
            ScheduleViewHistoryDialog dialog = new ScheduleViewHistoryDialog();

            // 設置父視窗
            dialog.Owner = this.ParentVM.MainOwner;

            // 顯示對話框,主視窗禁止操作,直到對話框關閉
            dialog.ShowDialog();
        }

        #endregion

        #region ===== Function 區 =====

        /// <summary>
        /// 初始化語系相關Header及Message
        /// </summary>
        public void UpdateMultiLanguage()
        {
            // Skips the header refresh while the screen is not in use. The header is therefore
            // only rebuilt for a visible schedule screen.
            if (this.IsVisible == false)
            {
                return;
            }

            // Calendar當前Header
            this.ScheduleCalendarVM.UpdateCurrentHeader();
        }

        /// <summary>
        /// 保存Setting檔案
        /// </summary>
        public void Save()
        {
            // Does nothing when ParentVM is not assigned.
            this.ParentVM?.SaveSetting();
        }

        /// <summary>
        /// 更新顯示清單
        /// </summary>
        private void UpdateScheduleColle()
        {
            // With no source object selected, the existing entries are removed first so that stale
            // schedules from the previous source do not stay visible.
            if (this.ScheduleCalendarVM.SelectObject == null)
            {
                this.ScheduleCalendarVM.ScheduleColle.Clear();
            }

            // Reloads for the calendar's own current date and view type. Changing the source
            // therefore keeps the month or week the user is viewing.
            this.ScheduleCalendarVM.UpdateItem(this.ScheduleCalendarVM.CurrentDateTime, this.ScheduleCalendarVM.ViewType);
        }

        #endregion
    }
}
