/*
 * Hosts the schedule page: it lists the schedules of the selected device, group or group tag in a
 * calendar and a data grid, and turns clicks there into changes on the schedule view models. The
 * constructor wires two command callbacks, so calendar and page commands such as add, edit,
 * delete, history and paging land in On_Calendar_CommandAction and On_Schedule_CommandAction.
 * OnApplyTemplate and On_IsVisibleChanged can run in either order, and two flags make sure the
 * calendar is refreshed once the parent window is known. Add and edit read the dialog's controls
 * into a ScheduleVM and its ScheduleModel through the two ApplyCommands overloads, then save
 * through the data-context view model. A 30-second timer hides the loading mask if nothing else
 * hides it first.
 */
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using lanlaLia.View.Component;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace lanlaLia.View
{
    /// <summary>
    /// ScheduleView.xaml 的互動邏輯
    /// </summary>
    public partial class ScheduleView : UserControl
    {
        /// <summary>
        /// Set in OnApplyTemplate. A non-null value tells On_IsVisibleChanged that the visual tree
        /// is ready, and the value is the owner passed to ScreenHelper.ShowLoadingDialog.
        /// </summary>
        private Window _parentWnd;
        /// <summary>
        /// Becomes true only when OnApplyTemplate runs before any visibility change. Once it is
        /// true, On_IsVisibleChanged no longer sets _isVisibleChangedFirst.
        /// </summary>
        private bool _isApplyTemplateFirst = false;

        // 保存ApplyTemplate還沒被做之前，就被叫到的OnIsVisibleChanged()
        private bool _isVisibleChangedFirst = false;

        /// <summary>
        /// Shared page view model, taken from GlobalControl.MainViewModel when the view is
        /// constructed. It supplies the projector list, the groups and group tags, the source
        /// selector index, and Save.
        /// </summary>
        private ScheduleViewDataContextVM _dataContextVM;

        /// <summary>
        /// Calendar view model. It holds the schedule rows shown in the grid (ScheduleColle), the
        /// selected owner (SelectObject), the time format and the mask visibility.
        /// </summary>
        private CalendarVM _vm;

        /// <summary>
        /// Null whenever no mask timeout is pending. StartMaskTimeoutToClose creates it and
        /// EndMaskTimeoutToClose clears it.
        /// </summary>
        private DispatcherTimer _closeMaskTimer;

        /// <summary>
        /// The callbacks and the 24-hour flag are set before InitializeComponent, so the view
        /// models already point at this view's handlers when the XAML is built.
        /// </summary>
        public ScheduleView()
        {
            _dataContextVM = GlobalControl.MainViewModel.ScheduleViewDataContext;
            _dataContextVM.CommandAction = On_Schedule_CommandAction;
            _vm = _dataContextVM.ScheduleCalendarVM;
            _vm.CommandAction = On_Calendar_CommandAction;
            _vm.IsUse24HoreTimeFormat = SettingsManager.Instance.IsTwentyFourFormat;
            InitializeComponent();
        }

        /// <summary>
        /// Runs once the template exists. From here on the child controls and the hosting window
        /// can be reached, so it fills the combo boxes and picks the default selection.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Window.GetWindow returns null if the control is not yet inside a window, and in that
            // case On_IsVisibleChanged keeps skipping its refresh.
            _parentWnd = Window.GetWindow(this);
            CMB_Device.ItemsSource = _dataContextVM.ProjectorList;
            CMB_Group.ItemsSource = _dataContextVM.ParentVM.GroupTagColle;
            // Resets the source selector to index 0 and selects the first group.
            // ElementAtOrDefault gives null when Groups is empty, so SelectObject can be null
            // here.
            _dataContextVM.SelectComeFromIndex = 0;
            _dataContextVM.ScheduleCalendarVM.SelectObject = _dataContextVM.Groups.ElementAtOrDefault(0);

            // ApplyTemplate先被做了
            if (_isVisibleChangedFirst == false)
            {
                // Visibility has not changed yet, so no refresh is owed. On_IsVisibleChanged will
                // do it when the control becomes visible.
                _isApplyTemplateFirst = true;
            }
            else
            {
                // 已經做過OnIsVisibleChanged，但因當時控制項還未做ApplyTemplate, 子控制項還找不到 (_parentWnd之類的)
                // 故需補call OnIsVisibleChanged。
                if (_dataContextVM.IsVisible)
                {
                    // A visibility change came earlier and was skipped because _parentWnd was
                    // still null. This repeats that refresh, reading the 24-hour setting again in
                    // case it changed since construction.
                    _vm.IsUse24HoreTimeFormat = SettingsManager.Instance.IsTwentyFourFormat;
                    _vm.UpdateItem(DateTime.Now, _vm.ViewType);
                }
            }
        }

        /// <summary>
        /// Called on every visibility change. It refreshes the calendar to today with the current
        /// view type each time the page becomes visible and the template has been applied.
        /// </summary>
        private void On_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // OnIsVisibleChanged先被做了
            if (_isApplyTemplateFirst == false)
            {
                _isVisibleChangedFirst = true;
            }

            // Requires _parentWnd, so a change that arrives before OnApplyTemplate only records
            // the flag. OnApplyTemplate then makes up the refresh.
            if (IsVisible && _vm != null && _parentWnd != null)
            {
                _vm.IsUse24HoreTimeFormat = SettingsManager.Instance.IsTwentyFourFormat;
                _vm.UpdateItem(DateTime.Now, _vm.ViewType);
            }
        }

        /// <summary>
        /// Header check box of the grid. A click that leaves it true checks every row, and any
        /// other result (false or indeterminate) clears every row.
        /// </summary>
        private void On_chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            bool? isCheck = chk.IsChecked;
            if (isCheck == true)
            {
                // ToList takes a snapshot, so the rows changed are the ones present at the moment
                // of the click.
                _vm.ScheduleColle.ToList().ForEach(p => p.IsChecked = true);
                // Writing the value back pins the header to a plain true or false, replacing any
                // indeterminate state left from updatcheckAll.
                chk.IsChecked = true;
            }

            else
            {
                _vm.ScheduleColle.ToList().ForEach(p => p.IsChecked = false);
                chk.IsChecked = false;
            }
        }

        /// <summary>
        /// Syncs the header check box and the Delete and Edit buttons with how many rows are
        /// checked. It finds the header box by walking the visual tree under the grid's column
        /// header presenter.
        /// </summary>
        private void updatcheckAll()
        {
            // If the header presenter or the check box has not been built yet, nothing is updated,
            // and that includes the two buttons.
            var visual1 = LayoutTreeHelper.GetVisualChild2<DataGridColumnHeadersPresenter>(DG_Schedule, v => v.Name == "PART_ColumnHeadersPresenter");
            if (visual1 != null)
            {
                var visual2 = LayoutTreeHelper.GetVisualChild2<CheckBox>(visual1, v => v.Name == "chkSelectAll");
                if (visual2 != null)
                {
                    // Example with 3 rows: 0 checked gives header false, Delete off and Edit off.
                    // 1 checked gives header null (indeterminate), Delete on and Edit on. 2
                    // checked gives null, Delete on and Edit off. 3 checked gives true, Delete on
                    // and Edit off.
                    int cc = _vm.ScheduleColle.ToList().FindAll(p => p.IsChecked).Count();
                    int all = _vm.ScheduleColle.ToList().Count();
                    // An empty grid counts as unchecked, not as all checked.
                    if (cc == 0 || all == 0)
                        visual2.IsChecked = false;
                    else if (cc == all)
                        visual2.IsChecked = true;
                    else
                        visual2.IsChecked = null;

                    if (cc > 0)
                    {
                        BTN_Delete.IsEnabled = true;
                    }
                    else
                    {
                        BTN_Delete.IsEnabled = false;
                    }

                    // Edit works on exactly one schedule, because EditSchedule takes the first
                    // checked row.
                    if (cc == 1)
                    {
                        BTN_Edit.IsEnabled = true;
                    }
                    else
                    {
                        BTN_Edit.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Row check box handler. It copies the state to the row's ScheduleVM, if the DataContext
        /// is one, and then recomputes the header and the buttons.
        /// </summary>
        private void On_chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            ScheduleVM ScheduleColleVM = (sender as CheckBox)?.DataContext as ScheduleVM;
            if (ScheduleColleVM != null) ScheduleColleVM.IsChecked = true;
            updatcheckAll();
        }

        /// <summary>
        /// Mirror of On_chkSelect_Checked for unchecking. The header and buttons are recomputed
        /// even when the DataContext is not a ScheduleVM.
        /// </summary>
        private void On_chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            ScheduleVM ScheduleColleVM = (sender as CheckBox)?.DataContext as ScheduleVM;
            if (ScheduleColleVM != null) ScheduleColleVM.IsChecked = false;
            updatcheckAll();
        }

        /// <summary>
        /// Toggles one schedule's Enable flag and pushes the change to the owner that holds it. The
        /// check box is disabled while this runs and enabled again at the end.
        /// </summary>
        private void On_chkEnable_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chkEnable = (sender as CheckBox)!;

            chkEnable!.IsEnabled = false;
            ScheduleVM ScheduleColleVM = chkEnable.DataContext as ScheduleVM;

            // With selector index 0 the parent is the row's own ComeFrom, so the ownership test
            // below always passes for rows that have an owner. With any other index it is the
            // object picked in the calendar, and only rows that belong to it can be toggled.
            object ParentObj
                = (_dataContextVM.SelectComeFromIndex != 0) ? _vm.SelectObject : ScheduleColleVM?.ComeFrom;
            if (ScheduleColleVM != null && ParentObj != null)
            {
                // This is a reference comparison. For a row owned by another object, the click is
                // undone by writing the stored Enable back into the box.
                if (ScheduleColleVM.ComeFrom == ParentObj)
                {
                    // 更新data
                    ScheduleColleVM.Enable = chkEnable.IsChecked!.Value;

                    // 更新上層的schedule
                    if (ParentObj.GetType() == typeof(GroupVM))
                    {
                        GroupVM group = ParentObj as GroupVM;

                        group!.SetScheduleEnabled(ScheduleColleVM, chkEnable.IsChecked!.Value);
                    }
                    else if (ParentObj.GetType() == typeof(DeviceVM))
                    {
                        DeviceVM device = ParentObj as DeviceVM;

                        device!.SetScheduleEnabled(ScheduleColleVM, chkEnable.IsChecked!.Value);
                    }
                    else if (ParentObj.GetType() == typeof(GroupTagVM))
                    {
                        GroupTagVM tag = ParentObj as GroupTagVM;

                        tag!.SetScheduleEnabled(ScheduleColleVM, chkEnable.IsChecked!.Value);
                    }

                    // 從上層算出顯示的icon
                    ScheduleColleVM.UpdateStatus(ParentObj);
                }
                else
                {
                    // 不變
                    chkEnable.IsChecked = ScheduleColleVM!.Enable;
                }
            }



            // Runs on every path, including when the row or the parent is null.
            chkEnable.IsEnabled = true;
        }

        /// <summary>
        /// Dispatcher for calendar commands. Paging calls go back to the calendar that raised them,
        /// and add, edit and delete call this view's dialogs. Every key, including an unknown one,
        /// returns true.
        /// </summary>
        private bool On_Calendar_CommandAction(string cmdKey, CalendarVM sender)
        {
            switch (cmdKey)
            {
                case "CmdPrev":
                    sender.GoPrev();
                    break;

                case "CmdToday":
                    sender.GoToday();
                    break;

                case "CmdNext":
                    sender.GoNext();
                    break;

                case "CmdAddSchedule":
                    AddSchedule();
                    break;

                case "CmdEditSchedule":
                    EditSchedule();
                    break;

                case "CmdDeleteSchedule":
                    DeleteSchedule();
                    break;
            }
            return true;
        }

        /// <summary>
        /// Dispatcher for page-level commands. Add shares AddSchedule with the calendar, and
        /// history is passed to the data-context view model. The result is always true.
        /// </summary>
        private bool On_Schedule_CommandAction(string cmdKey, ScheduleViewDataContextVM sender)
        {
            switch (cmdKey)
            {
                case "CmdAddSchedule":
                    AddSchedule();
                    break;

                case "CmdHistory":
                    _dataContextVM.ShowHistory();
                    break;
            }
            return true;
        }

        /// <summary>
        /// Reads _vm.WindowMaskVisibility, not the event arguments. When it is Visible, the loading
        /// dialog opens and a 30-second timeout starts. Any other value stops the timeout and
        /// closes the dialog.
        /// </summary>
        private void On_GD_Mask_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_vm.WindowMaskVisibility == Visibility.Visible)
            {
                ScreenHelper.ShowLoadingDialog(_parentWnd);

                StartMaskTimeoutToClose();
            }
            else
            {
                EndMaskTimeoutToClose();

                ScreenHelper.CloseLoadingDialog();
            }
        }

        /// <summary>
        /// True only if the schedule is enabled and the group reports, through
        /// FindAllGroupsContainsMe, that it holds the schedule for the given object.
        /// </summary>
        private bool IsFatherScheduleEnabled(ScheduleVM s, GroupVM father, object me)
        {
            return s.Enable && father.FindAllGroupsContainsMe(me, s);
        }

        /// <summary>
        /// Overload picked when the parent's static type is GroupTagVM. It requires the schedule to
        /// be enabled and to be enabled on the tag.
        /// </summary>
        private bool IsFatherScheduleEnabled(ScheduleVM s, GroupTagVM father, object me)
        {
            return s.Enable && father.IsScheduleEnabled(s);
        }

        /// <summary>
        /// Opens the add dialog and builds a new ScheduleVM from its controls: title, owner, event,
        /// interval, display time text and five command slots. It then hands the schedule to the
        /// calendar and saves.
        /// </summary>
        private void AddSchedule()
        {
            var dialog = new AddScheduleDialog();

            dialog.Owner = _dataContextVM.ParentVM.MainOwner;
            dialog.CMB_Device.ItemsSource = _dataContextVM.ProjectorList;
            dialog.CMB_GroupTag.ItemsSource = _dataContextVM.GroupTagColle;
            dialog.ComeFrom = _vm.SelectObject;
            dialog.TimeBox.IsTwentyFourFormat = _vm.IsUse24HoreTimeFormat;
            dialog.TBOX_FinishTime.IsTwentyFourFormat = _vm.IsUse24HoreTimeFormat;
            dialog.ShowDialog();
            // Cancelling, or closing without a scheduled event, creates nothing and saves nothing.
            if (!dialog.IsOkCancle || dialog.scheduledEvent == null)
            {
                return;
            }
            object comeFrom = dialog.GetSelectedComeFrom();
            // 5 seconds is used only when none of the three command-type radio buttons is checked.
            // Otherwise the selected interval label's text must parse as an integer.
            int seconds = 5;
            if (dialog.RB_PredefinedCmd.IsChecked == true)
                seconds = int.Parse((string)((Label)dialog.Command_Interval.SelectedItem).Content);
            if (dialog.RB_CustomCmd.IsChecked == true)
                seconds = int.Parse((string)((Label)dialog.CustomCmd_Interval.SelectedItem).Content);
            if (dialog.RB_RS232Cmd.IsChecked == true)
                seconds = int.Parse((string)((Label)dialog.RS232Cmd_Interval.SelectedItem).Content);

            // 為了避免函式多載，故先newScheduleVM，設定完再傳(很弔詭，直接傳ScheduleVM會被傳ScheduleModel的那個函式機制。)
            ScheduleVM sp = new ScheduleVM()
            {
                Title = dialog.TXTBOX_Title.Text,
                Enable = true,
                CalendarEventEnable = true,
                ComeFrom = comeFrom,
                ScheduledEvent = dialog.scheduledEvent,
                CommandTab = (dialog.RB_PredefinedCmd.IsChecked == true) ? 0 : 1,
                CommandInterval = seconds,
                IsShowTwentyFourFormat = _vm.IsUse24HoreTimeFormat,
                IsRepeat = (dialog.CKB_Repeat.IsChecked == true) ? true : false,
                CreateTime = DateTime.Now,
                ScheduleStatus = 1
            };

            // 撈出剛創的ScheduleVM和其底下的Model
            ScheduleVM newschedule = sp;
            // ApplyCommands later gets the model again through GetModel and indexes this
            // CommandList by slot, so the list has to be filled before those calls.
            ScheduleModel newscheduleModel = newschedule.GetModel();

            // 初始command
            newscheduleModel.CommandList = new List<ScheduleCommandData>();
            // Creates exactly five empty slots, indexes 0 to 4, to match Command1..Command5 and
            // the five command rows in the dialog. Both ApplyCommands overloads write into these
            // slots by position.
            for (int i = 0; i < 5; i++)
            {
                ScheduleCommandData cmd = new ScheduleCommandData();
                cmd.CommandIndex = i;
                newscheduleModel.CommandList.Add(cmd);
            }


            // 儲存日期時間
            if (newschedule.IsRepeat)
            {
                // FinishTime is stored only for repeating schedules here, while EditSchedule
                // always overwrites it.
                newschedule.FinishTime = new TimeSpan(dialog.TBOX_FinishTime.HoursValue, dialog.TBOX_FinishTime.MinutesValue, 0);
            }

            // DateSetting index 0 means a one-time event and 2 means weekly. Any other index is
            // treated as every-day. Each cast relies on the dialog having produced the event type
            // that matches the selected index.
            if (dialog.DateSetting.SelectedIndex == 0)
            {
                OneTimeEvent onetime = dialog.scheduledEvent as OneTimeEvent;
                newschedule.CheckedTime = onetime!.Date.GetLocalDateTimeFormat(longTimeFormat: true,
                        isTwentyFour: newschedule.IsShowTwentyFourFormat);
            }
            else if (dialog.DateSetting.SelectedIndex == 2)
            {
                WeeklyEvent weekly = dialog.scheduledEvent as WeeklyEvent;
                var weekTitle = (string)Application.Current.FindResource("str_Weekly");
                string wStr = "";
                // Days is indexed 0 = Sunday through 6 = Saturday. Example: Days[1] and Days[3]
                // set gives the localized Monday and Wednesday names, each followed by a comma, so
                // the text keeps a trailing comma.
                for (int i = 0; i < 7; i++)
                {
                    if (weekly!.Days[i])
                    {
                        switch (i)
                        {
                            case 0:
                                wStr += (string)Application.Current.FindResource("str_Sunday")!;
                                wStr += ",";
                                break;

                            case 1:
                                wStr += (string)Application.Current.FindResource("str_Monday")!;
                                wStr += ",";
                                break;

                            case 2:
                                wStr += (string)Application.Current.FindResource("str_Tuesday")!;
                                wStr += ",";
                                break;

                            case 3:
                                wStr += (string)Application.Current.FindResource("str_Wednesday")!;
                                wStr += ",";
                                break;

                            case 4:
                                wStr += (string)Application.Current.FindResource("str_Thursday")!;
                                wStr += ",";
                                break;

                            case 5:
                                wStr += (string)Application.Current.FindResource("str_Friday")!;
                                wStr += ",";
                                break;

                            case 6:
                                wStr += (string)Application.Current.FindResource("str_Saturday")!;
                                wStr += ",";
                                break;
                        }
                    }
                }
                // The final text is the weekly title, a space, the day list, a space and then the
                // time. With Monday and Wednesday at 08:30 it reads as the title, then
                // "Monday,Wednesday," and then 08:30 in the chosen 12- or 24-hour format.
                weekTitle += (" " + wStr + " ");
                // Only the hours and minutes matter here. Today's date is a carrier so that
                // GetLocalTimeFormat can format the time.
                var d3 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, weekly!.Hours, weekly.Minutes, 0);
                newschedule.CheckedTime = weekTitle + d3.GetLocalTimeFormat(isTwentyFour: newschedule.IsShowTwentyFourFormat);
            }
            else
            {
                EveryDayEvent everyday = dialog.scheduledEvent as EveryDayEvent;

                var everyDayTitle = (string)Application.Current.FindResource("str_EveryDay");
                // Same pattern as weekly but without a day list: the every-day title, a space and
                // then the formatted time.
                var d4 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, everyday!.Hours, everyday.Minutes, 0);
                newschedule.CheckedTime = everyDayTitle + " " + d4.GetLocalTimeFormat(isTwentyFour: newschedule.IsShowTwentyFourFormat);
            }

            #region Commands
            // Command 1~5
            if (dialog.RB_PredefinedCmd.IsChecked == true)
            {
                // 不是自定義指令
                newschedule.CustomCommand = false;
                // Both flags must be set before ApplyCommands, because the custom-command overload
                // copies them into each slot.
                newschedule.IsOCHubRS232Command = false;

                // 指定電源模式開、關的控制項
                Dictionary<ComboBox, List<ComboBox>> schCommandBox = new Dictionary<ComboBox, List<ComboBox>>();
                // Each command type combo is mapped to its three option combos. Index [0] is the
                // on/off choice shared by power, AV mute and mute, [1] is the input source and [2]
                // is the preset. ApplyCommands reads entries by position, so the order of these
                // Add calls fixes which slot each row fills.
                schCommandBox.Add(dialog.Command1_Type, new List<ComboBox> { dialog.Command1_CmdSet1, dialog.Command1_CmdSet2, dialog.Command1_CmdSet3 });
                schCommandBox.Add(dialog.Command2_Type, new List<ComboBox> { dialog.Command2_CmdSet1, dialog.Command2_CmdSet2, dialog.Command2_CmdSet3 });
                schCommandBox.Add(dialog.Command3_Type, new List<ComboBox> { dialog.Command3_CmdSet1, dialog.Command3_CmdSet2, dialog.Command3_CmdSet3 });
                schCommandBox.Add(dialog.Command4_Type, new List<ComboBox> { dialog.Command4_CmdSet1, dialog.Command4_CmdSet2, dialog.Command4_CmdSet3 });
                schCommandBox.Add(dialog.Command5_Type, new List<ComboBox> { dialog.Command5_CmdSet1, dialog.Command5_CmdSet2, dialog.Command5_CmdSet3 });

                //儲存指令、圖片
                ApplyCommands(schCommandBox, newschedule);
            }
            else if (dialog.RB_RS232Cmd.IsChecked == true)
            {
                // 不是自定義指令
                newschedule.CustomCommand = false;
                // grid上的某些控制項,垃圾桶按鈕用別塊顯示
                newschedule.IsOCHubRS232Command = true;

                // The dialog's result view model holds one item per command row, and each item's
                // selected custom command becomes one slot in order.
                ScheduleDialogVM resultVM = dialog.ResultViewModel;
                List<CustomCommandVM> commands = new List<CustomCommandVM>();
                foreach (ScheduleCommandItemVM i in resultVM.RS232CommandColle )
                {
                    commands.Add(i.SelectedCustomCommandItem);
                }
                //儲存指令、圖片
                ApplyCommands(commands, newschedule);
            }
            else
            {
                // 是自定義指令
                newschedule.CustomCommand = true;
                // grid上的某些控制項,垃圾桶按鈕用別塊顯示
                newschedule.IsOCHubRS232Command = false;

                ScheduleDialogVM resultVM = dialog.ResultViewModel;
                List<CustomCommandVM> commands = new List<CustomCommandVM>();
                foreach (ScheduleCommandItemVM i in resultVM.CustomCommandColle)
                {
                    commands.Add(i.SelectedCustomCommandItem);
                }
                //儲存指令、圖片
                ApplyCommands(commands, newschedule);
            }
            #endregion

            // The calendar adds the schedule under the owner returned by the dialog, and only then
            // is the whole state saved.
            _vm.AddSchedule(comeFrom, newschedule);
            _dataContextVM.Save();
        }

        /// <summary>
        /// Edits the first checked row in place with a modal dialog. If the owner changed, the
        /// schedule is moved from the old owner to the new one. Status, calendar events and storage
        /// are refreshed at the end.
        /// </summary>
        private void EditSchedule()
        {
            // If several rows are checked, only the first one in ScheduleColle order is edited.
            ScheduleVM schedule = _vm.ScheduleColle.ToList().FirstOrDefault(x => x.IsChecked);
            if (schedule != null)
            {
                var dialog = new EditScheduleDialog(schedule);
                dialog.Owner = _dataContextVM.ParentVM.MainOwner;
                dialog.TimeBox.IsTwentyFourFormat = _vm.IsUse24HoreTimeFormat;
                dialog.CMB_Device.ItemsSource = _dataContextVM.ProjectorList;
                dialog.CMB_GroupTag.ItemsSource = _dataContextVM.GroupTagColle;

                dialog.ShowDialog();
                if (!dialog.IsOkCancle || dialog.scheduledEvent == null)
                {
                    // On cancel the Edit button is re-enabled and nothing is written or saved.
                    BTN_Edit.IsEnabled = true;
                    return;
                }
                schedule.Title = dialog.TXTBOX_Title.Text;
                schedule.ScheduledEvent = dialog.scheduledEvent;
                schedule.CommandTab = (dialog.RB_PredefinedCmd.IsChecked == true) ? 0 : 1;
                schedule.IsShowTwentyFourFormat = _vm.IsUse24HoreTimeFormat;
                // CreateTime is reset to now on every accepted edit.
                schedule.CreateTime = DateTime.Now;
                schedule.IsRepeat = (dialog.CKB_Repeat.IsChecked == true) ? true : false;
                // FinishTime is written even when Repeat is unchecked, unlike in AddSchedule.
                schedule.FinishTime = new TimeSpan(dialog.TBOX_FinishTime.HoursValue, dialog.TBOX_FinishTime.MinutesValue, 0);

                // Source device changed
                if (schedule.ComeFrom != dialog.GetSelectedComeFrom())
                {
                    // Delete Old
                    if (schedule.ComeFrom.GetType() == typeof(GroupTagVM))
                    {
                        GroupTagVM g = schedule.ComeFrom as GroupTagVM;
                        g!.DeleteSchedule(schedule);
                    }
                    else if (schedule.ComeFrom.GetType() == typeof(DeviceVM))
                    {
                        DeviceVM d = schedule.ComeFrom as DeviceVM;
                        d!.DeleteSchedule(schedule);
                    }
                    else if (schedule.ComeFrom.GetType() == typeof(GroupVM))
                    {
                        GroupVM g = schedule.ComeFrom as GroupVM;
                        g!.DeleteSchedule(schedule);
                    }

                    // Add New
                    object comeFrom = dialog.GetSelectedComeFrom();
                    if (comeFrom.GetType() == typeof(GroupTagVM))
                    {
                        GroupTagVM g = comeFrom as GroupTagVM;
                        schedule.ComeFrom = g;
                        g!.AddSchedule(schedule);
                    }
                    else if (comeFrom.GetType() == typeof(DeviceVM))
                    {
                        DeviceVM d = comeFrom as DeviceVM;
                        schedule.ComeFrom = d;
                        d!.AddSchedule(schedule);
                    }
                    else if (comeFrom.GetType() == typeof(GroupVM))
                    {
                        GroupVM g = comeFrom as GroupVM;
                        schedule.ComeFrom = g;
                        g!.AddSchedule(schedule);
                    }
                }
                // Increased on every accepted edit, whether or not any field really changed.
                schedule.TaskToken++;
                // seconds
                if (dialog.RB_PredefinedCmd.IsChecked == true)
                    schedule.CommandInterval = int.Parse((string)((Label)dialog.Command_Interval.SelectedItem).Content);
                if (dialog.RB_CustomCmd.IsChecked == true)
                    schedule.CommandInterval = int.Parse((string)((Label)dialog.CustomCmd_Interval.SelectedItem).Content);
                if (dialog.RB_RS232Cmd.IsChecked == true)
                    schedule.CommandInterval = int.Parse((string)((Label)dialog.RS232Cmd_Interval.SelectedItem).Content);
                // The display text is rebuilt exactly as in AddSchedule, from the edited event and
                // the current time format.
                if (dialog.DateSetting.SelectedIndex == 0)
                {
                    OneTimeEvent onetime = dialog.scheduledEvent as OneTimeEvent;
                    schedule.CheckedTime = onetime!.Date.GetLocalDateTimeFormat(longTimeFormat: true,
                         isTwentyFour: schedule.IsShowTwentyFourFormat);
                }
                else if (dialog.DateSetting.SelectedIndex == 2)
                {
                    var weekly = dialog.scheduledEvent as WeeklyEvent;
                    var weekTitle = (string)Application.Current.FindResource("str_Weekly");
                    string wStr = "";
                    for (int i = 0; i < 7; i++)
                    {
                        if (weekly!.Days[i])
                        {
                            switch (i)
                            {
                                case 0:
                                    wStr += (string)Application.Current.FindResource("str_Sunday")!;
                                    wStr += ",";
                                    break;

                                case 1:
                                    wStr += (string)Application.Current.FindResource("str_Monday")!;
                                    wStr += ",";
                                    break;

                                case 2:
                                    wStr += (string)Application.Current.FindResource("str_Tuesday")!;
                                    wStr += ",";
                                    break;

                                case 3:
                                    wStr += (string)Application.Current.FindResource("str_Wednesday")!;
                                    wStr += ",";
                                    break;

                                case 4:
                                    wStr += (string)Application.Current.FindResource("str_Thursday")!;
                                    wStr += ",";
                                    break;

                                case 5:
                                    wStr += (string)Application.Current.FindResource("str_Friday")!;
                                    wStr += ",";
                                    break;

                                case 6:
                                    wStr += (string)Application.Current.FindResource("str_Saturday")!;
                                    wStr += ",";
                                    break;
                            }
                        }
                    }
                    weekTitle += (" " + wStr + " ");
                    var d3 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, weekly!.Hours, weekly.Minutes, 0);
                    schedule.CheckedTime = weekTitle + d3.GetLocalTimeFormat(isTwentyFour: schedule.IsShowTwentyFourFormat);
                }
                else
                {
                    var everyday = dialog.scheduledEvent as EveryDayEvent;

                    var everyDayTitle = (string)Application.Current.FindResource("str_EveryDay");
                    var d4 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, everyday!.Hours, everyday.Minutes, 0);
                    schedule.CheckedTime = everyDayTitle + " " + d4.GetLocalTimeFormat(isTwentyFour: schedule.IsShowTwentyFourFormat);
                }

                #region Commands

                // Command0~4
                if (dialog.RB_PredefinedCmd.IsChecked == true)
                {
                    // 不是自定義指令
                    schedule.CustomCommand = false;

                    // The flags are set before ApplyCommands so that the right type is used for
                    // the slots.
                    schedule.IsOCHubRS232Command = false;

                    // 指定電源模式開、關的控制項
                    Dictionary<ComboBox, List<ComboBox>> schCommandBox = new Dictionary<ComboBox, List<ComboBox>>();
                    // Same row mapping as in AddSchedule. Slot types and parameters that were
                    // there before are overwritten slot by slot.
                    schCommandBox.Add(dialog.Command1_Type, new List<ComboBox> { dialog.Command1_CmdSet1, dialog.Command1_CmdSet2, dialog.Command1_CmdSet3 });
                    schCommandBox.Add(dialog.Command2_Type, new List<ComboBox> { dialog.Command2_CmdSet1, dialog.Command2_CmdSet2, dialog.Command2_CmdSet3 });
                    schCommandBox.Add(dialog.Command3_Type, new List<ComboBox> { dialog.Command3_CmdSet1, dialog.Command3_CmdSet2, dialog.Command3_CmdSet3 });
                    schCommandBox.Add(dialog.Command4_Type, new List<ComboBox> { dialog.Command4_CmdSet1, dialog.Command4_CmdSet2, dialog.Command4_CmdSet3 });
                    schCommandBox.Add(dialog.Command5_Type, new List<ComboBox> { dialog.Command5_CmdSet1, dialog.Command5_CmdSet2, dialog.Command5_CmdSet3 });

                    // 儲存指令、圖片
                    ApplyCommands(schCommandBox, schedule);
                }
                else if (dialog.RB_RS232Cmd.IsChecked == true)
                {
                    // The commands are collected before the flags are set, but both flags are
                    // written before ApplyCommands reads them.
                    ScheduleDialogVM resultVM = dialog.ResultViewModel;
                    List<CustomCommandVM> commands = new List<CustomCommandVM>();
                    foreach (ScheduleCommandItemVM i in resultVM.RS232CommandColle)
                    {
                        commands.Add(i.SelectedCustomCommandItem);
                    }
                    // 不是自定義指令
                    schedule.CustomCommand = false;
                    //grid上的某些控制項,垃圾桶按鈕用別塊顯示
                    schedule.IsOCHubRS232Command = true;
                    //儲存指令、圖片
                    ApplyCommands(commands, schedule);
                }
                else
                {
                    // 是自定義指令
                    schedule.CustomCommand = true;

                    // Custom commands are neither RS232 nor predefined. The overload copies these
                    // flags into every non-empty slot.
                    schedule.IsOCHubRS232Command = false;

                    ScheduleDialogVM resultVM = dialog.ResultViewModel;
                    List<CustomCommandVM> commands = new List<CustomCommandVM>();
                    foreach (ScheduleCommandItemVM i in resultVM.CustomCommandColle)
                    {
                        commands.Add(i.SelectedCustomCommandItem);
                    }


                    // 儲存指令、圖片
                    ApplyCommands(commands, schedule);
                }

                #endregion Commands
            }
            else
            {
                // With no checked row the user is warned, and the method returns before
                // UpdateStatus, UpdateEvent or Save.
                string str = (string)Application.Current.FindResource("str_WarningSelectSchedule");
                MessageDialog.Show(str, "", false, null);
                return;
            }

            // Runs after any move between owners, so the status is computed against the schedule's
            // current owner.
            schedule.UpdateStatus(schedule.ComeFrom);
            _vm.UpdateEvent();
            _dataContextVM.Save();
        }

        /// <summary>
        /// Deletes every checked schedule after one confirmation. Each one is removed from its
        /// owner and from the grid, and the page is saved after each removal.
        /// </summary>
        private void DeleteSchedule()
        {
            var collection = new List<ScheduleVM>();
            // Copies the checked rows into a separate list, so removing them from ScheduleColle
            // inside the loop does not change what is being enumerated.
            collection.AddRange(_vm.ScheduleColle.ToList().FindAll(x => x.IsChecked));
            if (collection.Count != 0)
            {
                string str = (string)Application.Current.FindResource("str_WarningDeleteSchedule") + "?";
                // A null dialog result is treated as No. The Delete button is enabled again and
                // nothing is removed.
                if (!MessageDialog.Show(str, "", true, null).GetValueOrDefault())
                {
                    BTN_Delete.IsEnabled = true;
                    return;
                }
                foreach (ScheduleVM schedule in collection)
                {
                    // The three owner checks are independent as casts. A schedule is removed from
                    // whichever of GroupVM, DeviceVM or GroupTagVM its ComeFrom matches.
                    GroupVM groupParent = schedule.ComeFrom as GroupVM;
                    if (groupParent != null)
                    {
                        groupParent.DeleteSchedule(schedule);
                        // A group or device that has no schedules left hides its schedule marker.
                        // A group tag has no such marker here.
                        if (groupParent.ScheduleColle.Count == 0) groupParent.IsScheduled = Visibility.Hidden;
                    }
                    DeviceVM deviceParent = schedule.ComeFrom as DeviceVM;
                    if (deviceParent != null)
                    {
                        deviceParent.DeleteSchedule(schedule);
                        if (deviceParent.ScheduleColle.Count == 0) deviceParent.IsScheduled = Visibility.Hidden;
                    }

                    GroupTagVM groupTagParent = schedule.ComeFrom as GroupTagVM;
                    if (groupTagParent != null)
                    {
                        groupTagParent.DeleteSchedule(schedule);
                    }

                    _vm.ScheduleColle.Remove(schedule);

                    // Calendar events are refreshed and the page is saved once per deleted
                    // schedule, so deleting N rows saves N times.
                    _vm.UpdateEvent();
                    _dataContextVM.Save();
                }

                // Called once after the loop, so the header box and the buttons reflect the
                // emptied selection.
                updatcheckAll();
            }
            else
            {
                string str = (string)Application.Current.FindResource("str_WarningSelectSchedule");
                MessageDialog.Show(str, "", false, null);
            }
        }

        /// <summary>
        /// Fills the five predefined slots from the dialog's combos. Each type combo's
        /// SelectedIndex picks the command kind, and the option combos give its parameter and the
        /// label and icon shown in the grid.
        /// </summary>
        internal static void ApplyCommands(Dictionary<ComboBox, List<ComboBox>> schCommandBox, ScheduleVM newschedule)
        {
            // 取出裡面的scheduleModel，存殊裡面的command
            ScheduleModel newscheduleModel = newschedule.GetModel();
            // Runs once per dictionary entry, which is five in both callers, so CommandList needs
            // at least that many slots.
            for (int index = 0; index < schCommandBox.Keys.Count; index++)
            {
                ScheduleCommandData cmd = newscheduleModel.CommandList[index];
                cmd.CommandIndex = index;
                // A custom or RS232 command the slot held before an edit is neither sent nor kept.
                cmd.IsCustomCommand = cmd.IsOCHubRS232Command = false;
                cmd.CommandName = cmd.CommandStr = null;
                // Source Set
                if (schCommandBox.Keys.ElementAt(index).SelectedIndex == 2 + (index == 0 ? 0 : 1))
                {
                    // Command Data
                    cmd.CommandType = ScheduleVM.CommandType.InputSource.ToString();
                    // The parameter is the Tag of the selected label in the input-source combo,
                    // turned into a string.
                    cmd.CommandParameter = Convert.ToString(((Label)schCommandBox.Values.ElementAt(index)[1].SelectedItem).Tag);

                    // Command List
                    string str = (string)Application.Current.FindResource("str_InputSource");
                    string input = InputSourceEnumerator.GetString(InputSourceEnumerator.ConvertWriteNumber(cmd.CommandParameter));

                    // The property is found by name: slot index 0 writes CommandImage1 and
                    // Command1, up to index 4, which writes CommandImage5 and Command5. ScheduleVM
                    // must expose all ten properties with these names.
                    newschedule.GetType().GetProperty("CommandImage" + (index + 1)).SetValue(newschedule, "/LAN_icon_23/ic_input_01.svg");
                    newschedule.GetType().GetProperty("Command" + (index + 1)).SetValue(newschedule, str + ":" + input);
                }
                // Preset Set
                else if (schCommandBox.Keys.ElementAt(index).SelectedIndex == 4 + (index == 0 ? 0 : 1))
                {
                    // Command Data
                    cmd.CommandType = ScheduleVM.CommandType.Preset.ToString();
                    // For presets, the selected label's Tag is both the stored parameter and the
                    // text after the colon in the grid.
                    cmd.CommandParameter = Convert.ToString(((Label)schCommandBox.Values.ElementAt(index)[2].SelectedItem).Tag);

                    // Command List
                    string str = (string)Application.Current.FindResource("str_Preset");
                    var p = cmd.CommandParameter;
                    newschedule.GetType().GetProperty("CommandImage" + (index + 1)).SetValue(newschedule, "/LAN_icon_23/ic_preset_01.svg");
                    newschedule.GetType().GetProperty("Command" + (index + 1)).SetValue(newschedule, str + ":" + p);
                }
                // None Enable
                else if (schCommandBox.Keys.ElementAt(index).SelectedIndex == -1 + (index == 0 ? 0 : 1))
                {
                    // Command Data
                    cmd.CommandType = ScheduleVM.CommandType.None.ToString();
                    // A None slot stores an empty parameter and shows N/A in both the icon and the
                    // text properties.
                    cmd.CommandParameter = "";

                    // Command List
                    newschedule.GetType().GetProperty("CommandImage" + (index + 1)).SetValue(newschedule, "N/A");
                    newschedule.GetType().GetProperty("Command" + (index + 1)).SetValue(newschedule, "N/A");
                }
                // Power Set
                else if (schCommandBox.Keys.ElementAt(index).SelectedIndex == 0 + (index == 0 ? 0 : 1))
                {
                    // Command Data
                    cmd.CommandType = ScheduleVM.CommandType.Power.ToString();
                    // On/off kinds store "1" when the first option (on) is selected and "0" for
                    // any other option. The icon and label follow the same test.
                    cmd.CommandParameter = schCommandBox.Values.ElementAt(index)[0].SelectedIndex == 0 ? "1" : "0";

                    // Command List
                    var imagePath = schCommandBox.Values.ElementAt(index)[0].SelectedIndex == 0 ? "/LAN_icon_23/ic_poweron_01.svg" : "/LAN_icon_23/ic_poweroff_01.svg";
                    string str = schCommandBox.Values.ElementAt(index)[0].SelectedIndex == 0 ? (string)Application.Current.FindResource("str_PowerOn") : (string)Application.Current.FindResource("str_PowerOff");
                    newschedule.GetType().GetProperty("CommandImage" + (index + 1)).SetValue(newschedule, imagePath);
                    newschedule.GetType().GetProperty("Command" + (index + 1)).SetValue(newschedule, str);
                }
                // AV Mute Set
                else if (schCommandBox.Keys.ElementAt(index).SelectedIndex == 1 + (index == 0 ? 0 : 1))
                {
                    // Command Data
                    cmd.CommandType = ScheduleVM.CommandType.AVMute.ToString();
                    cmd.CommandParameter = schCommandBox.Values.ElementAt(index)[0].SelectedIndex == 0 ? "1" : "0";

                    // Command List
                    var imagePath = schCommandBox.Values.ElementAt(index)[0].SelectedIndex == 0 ? "/LAN_icon_23/ic_AVmute_01.svg" : "/LAN_icon_23/ic_AVunmute_01.svg";
                    string str = schCommandBox.Values.ElementAt(index)[0].SelectedIndex == 0 ? (string)Application.Current.FindResource("str_AVMuteOn") : (string)Application.Current.FindResource("str_AVMuteOff");
                    newschedule.GetType().GetProperty("CommandImage" + (index + 1)).SetValue(newschedule, imagePath);
                    newschedule.GetType().GetProperty("Command" + (index + 1)).SetValue(newschedule, str);
                }
                // Mute Set
                else if (schCommandBox.Keys.ElementAt(index).SelectedIndex == 3 + (index == 0 ? 0 : 1))
                {
                    // Command Data
                    cmd.CommandType = ScheduleVM.CommandType.Mute.ToString();
                    cmd.CommandParameter = schCommandBox.Values.ElementAt(index)[0].SelectedIndex == 0 ? "1" : "0";

                    // Command List
                    var imagePath = schCommandBox.Values.ElementAt(index)[0].SelectedIndex == 0 ? "/LAN_icon_23/ic_mute_01.svg" : "/LAN_icon_23/ic_unmute_01.svg";
                    string str = schCommandBox.Values.ElementAt(index)[0].SelectedIndex == 0 ? (string)Application.Current.FindResource("str_MuteOn") : (string)Application.Current.FindResource("str_MuteOff");
                    newschedule.GetType().GetProperty("CommandImage" + (index + 1)).SetValue(newschedule, imagePath);
                    newschedule.GetType().GetProperty("Command" + (index + 1)).SetValue(newschedule, str);
                }
            }
        }

        /// <summary>
        /// Copies the dialog's custom or RS232 commands into CommandList by position. An item with
        /// empty CommandText leaves its slot blank, as AddSchedule creates it, so on edit a command
        /// that used to be in that slot is dropped. A disabled item is stored with type None but
        /// keeps its name and text.
        /// cmdList must not be longer than CommandList.
        /// </summary>
        internal static void ApplyCommands(List<CustomCommandVM> cmdList, ScheduleVM newschedule)
        {
            // 取出裡面的scheduleModel，存殊裡面的command
            ScheduleModel newscheduleModel = newschedule.GetModel();

            for (int index = 0; index < cmdList.Count; index++)
            {
                CustomCommandVM cmdVM = cmdList[index];

                // Only the empty string takes this path. A null CommandText falls through and is
                // stored as a command. A replaced slot also leaves its CommandImage property
                // untouched.
                if (cmdVM.CommandText == "")
                {
                    newscheduleModel.CommandList[index] = new ScheduleCommandData() { CommandIndex = index };
                    newschedule.GetType().GetProperty("Command" + (index + 1)).SetValue(newschedule, null);
                    continue;
                }

                ScheduleCommandData cmdModel = newscheduleModel.CommandList[index];
                cmdModel.CommandIndex = index;

                cmdModel.CommandType = cmdVM.IsEnable ?
                    ScheduleVM.CommandType.Custom.ToString() : ScheduleVM.CommandType.None.ToString();

                cmdModel.CommandParameter = "";

                cmdModel.CommandName = cmdVM.Name;
                cmdModel.CommandStr = cmdVM.CommandText;
                // Both flags come from the schedule, so callers must set CustomCommand and
                // IsOCHubRS232Command before calling this.
                cmdModel.IsCustomCommand = newschedule.CustomCommand;
                cmdModel.IsOCHubRS232Command = newschedule.IsOCHubRS232Command;

                newschedule.GetType().GetProperty("CommandImage" + (index + 1)).SetValue(newschedule, "N/A");
                // The grid shows "Name:CommandText", and the icon is always N/A for custom and
                // RS232 commands.
                newschedule.GetType().GetProperty("Command" + (index + 1)).SetValue(newschedule, cmdVM.Name + ":" + cmdVM.CommandText);
            }
        }

        /// <summary>
        /// Hides the mask through the view model and does not stop the timer itself.
        /// EndMaskTimeoutToClose does that when On_GD_Mask_IsVisibleChanged sees the mask is no
        /// longer visible.
        /// </summary>
        private void On_CloseMaskTimer_Tick(object sender, EventArgs e)
        {
            _vm.WindowMaskVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Any pending timer is stopped and dropped first, so at most one timeout runs. 30 * 1000
        /// ms gives a 30-second limit before the mask is forced off.
        /// </summary>
        private void StartMaskTimeoutToClose()
        {
            if (_closeMaskTimer != null)
            {
                EndMaskTimeoutToClose();
            }

            _closeMaskTimer = new DispatcherTimer();
            _closeMaskTimer.Tick += On_CloseMaskTimer_Tick;
            _closeMaskTimer.Interval = TimeSpan.FromMilliseconds(30 * 1000);
            _closeMaskTimer.Start();
        }

        /// <summary>
        /// Does nothing when no timer is pending, so it can be called more than once. The timer is
        /// stopped and its field cleared, but its Tick handler stays attached to the discarded
        /// instance.
        /// </summary>
        private void EndMaskTimeoutToClose()
        {
            if (_closeMaskTimer == null)
            {
                return;
            }

            _closeMaskTimer.IsEnabled = false;
            _closeMaskTimer.Stop();
            _closeMaskTimer = null;
        }
        /// <summary>
        /// Column sorting is handed to DataGridHelper.SwitchSorting, which receives the grid and
        /// the event arguments unchanged.
        /// </summary>
        private void On_DG_Schedule_Sorting(object sender, DataGridSortingEventArgs e)
        {
            DataGridHelper.SwitchSorting(sender, e);
        }
    }
}
