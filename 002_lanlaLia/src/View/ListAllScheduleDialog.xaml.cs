/*
 * Shows the schedules that belong to whichever group or device is selected in a tree, and lets the
 * user add, edit, delete and enable or disable them, with a custom title bar, maximize handling
 * and a timed mask. Window_Loaded creates the CalendarVM, routes its commands to On_CommandAction,
 * and after a short delay binds the tree and the DataContext on the UI thread. Selecting a tree
 * node copies that owner's schedules into _vm.ScheduleColle. The row check boxes set IsChecked,
 * and updatcheckAll derives the header check box and the Edit and Delete buttons from those flags.
 * Add and Edit read a modal dialog and turn its settings into display text and command lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Reflection;

using lanlaLia.UIClass;
using lanlaLia.Tool;
using lanlaLia.Model;
using lanlaLia.ViewModel;
using lanlaLia.View.Component;
using System.Threading.Tasks;

namespace lanlaLia.View
{
    /// <summary>
    /// ListAllScheduleDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ListAllScheduleDialog : Window
    {
        /// <summary>
        /// Stays null until Window_Loaded creates it; only the hour-format handler guards against
        /// that, and the other handlers rely on the window having loaded first.
        /// </summary>
        private CalendarVM _vm;
        public ICollectionView RootGroupColleView { get; set; }
        /// <summary>
        /// Tree roots handed in by the caller; they reach ItemTree only in Window_Loaded, not in
        /// the constructor.
        /// </summary>
        private ViewableCollection<object> _rootGroup;

        /// <summary>
        /// Non-null only between StartMaskTimeoutToClose and EndMaskTimeoutToClose.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _closeMaskTimer;

        public ListAllScheduleDialog(ViewableCollection<object> rootGroup)
        {
            InitializeComponent();
            // Tag holds the maximized or normal state as this window tracks it. The Max button
            // sizes the window through ScreenHelper rather than through WindowState, so Tag and
            // not WindowState says whether the window counts as maximized. It starts as Normal, so
            // the first Max click maximizes.
            Tag = WindowState.Normal;
            // Captured before any maximize or mask switches ResizeMode to NoResize, so those paths
            // have the original mode to restore.
            OldResizeMode = this.ResizeMode;
            this._rootGroup = rootGroup;
        }

        #region 窗口信息变量
        /// <summary>
        /// 窗口原矩形
        /// </summary>
        public Rect OldBound { get; set; }
        /// <summary>
        /// 窗口原缩放模式
        /// </summary>
        public ResizeMode OldResizeMode { get; set; }

        #endregion

        #region 按钮响应事件

        /// <summary>
        /// Handler that CalendarVM calls with a command key. The navigation keys call back into the
        /// same view model, and the schedule keys open this window's dialogs. Unknown keys do
        /// nothing, and the result is true in every case.
        /// </summary>
        private bool On_CommandAction(string cmdKey, CalendarVM sender)
        {
            switch (cmdKey)
            {
                case "CmdPrev":
                    {
                        sender.GoPrev();
                        break;
                    }
                case "CmdToday":
                    {
                        sender.GoToday();
                        break;
                    }
                case "CmdNext":
                    {
                        sender.GoNext();
                        break;
                    }
                case "CmdAddSchedule":
                    {
                        AddSchedule();
                        break;
                    }
                case "CmdEditSchedule":
                    {
                        EditSchedule();
                        break;
                    }
                case "CmdDeleteSchedule":
                    {
                        DeleteSchedule();
                        break;
                    }
            }
            return true;
        }

        // 标题栏鼠标事件，用于拖动窗口
        private bool _isMouseDownOnMove = false;
        /// <summary>
        /// The first move with the left button down only arms the flag, and DragMove starts on the
        /// next move, so a single stray move event does not begin a drag. Releasing the button
        /// disarms it. DragMove throws if the left button is not pressed, and the Pressed check
        /// keeps it from being called then.
        /// </summary>
        private void On_GD_TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (_isMouseDownOnMove)
                    DragMove();
                else
                    _isMouseDownOnMove = true;
            }
            else
            {
                _isMouseDownOnMove = false;
            }
        }
        /// <summary>
        /// True only after WindowState itself became Maximized, for example through a system
        /// maximize. The Max button path changes Tag but never sets this flag, so the Normal branch
        /// below reacts only to a restore that follows a state-driven maximize.
        /// </summary>
        private bool _isSystemMaximized = false;
        // 窗口状态变更事件
        private void On_Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                // Takes RestoreBounds only when not already maximized by Tag. After a Max-button
                // maximize, OldBound already holds the pre-maximize rectangle and must not be
                // overwritten with the maximized one.
                if ((WindowState)Tag != WindowState.Maximized)
                    OldBound = RestoreBounds;
                _isSystemMaximized = true;
                Tag = WindowState.Maximized;
            }
            else if (WindowState == WindowState.Normal && _isSystemMaximized)
            {
                _isSystemMaximized = false;
                Tag = WindowState.Normal;
                // A mask shown while maximized left NoResize; resizing comes back unless the mask is still up.
                if (GD_Mask.Visibility != Visibility.Visible)
                    ResizeMode = OldResizeMode;
            }
        }
        // 系统按钮事件
        private void On_WinButton_Click(object sender, RoutedEventArgs e)
        {
            // The cast throws for a sender that is not a Button; this handler serves the close,
            // maximize and minimize buttons, and it identifies each by reference.
            Button btn = (Button)sender;
            if (btn == BTN_WinClose)
            {
                // 关闭
                Close();
            }
            else if (btn == BTN_WinMax)
            {
                // 最大化，还原
                if ((WindowState)Tag != WindowState.Maximized)
                {
                    // Saves the normal rectangle before ScreenHelper resizes the window. NoResize
                    // stops edge-dragging while the window fills the screen, and Tag records the
                    // maximized state because WindowState is not used on this path.
                    OldBound = RestoreBounds;
                    ScreenHelper.SetWindowMaxSize(this);
                    ResizeMode = ResizeMode.NoResize;
                    Tag = WindowState.Maximized;
                }
                else
                {
                    // Puts back the saved rectangle and resize mode. Setting WindowState to Normal
                    // also leaves any system maximize, so both kinds of maximize restore through
                    // the same button.
                    ScreenHelper.SetWindowRect(this, new Rect(OldBound.Left, OldBound.Top, OldBound.Width, OldBound.Height));
                    ResizeMode = OldResizeMode;
                    WindowState = WindowState.Normal;
                    Tag = WindowState.Normal;
                }
            }
            else if (btn == BTN_WinMin)
            {
                WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// SelectionChanged can fire while the XAML is still loading, before CMB_HourFormat is
        /// assigned or _vm exists, so both are checked. Index 0 selects 24-hour time and index 1
        /// selects 12-hour time. Any other index, such as -1 for no selection, leaves the setting
        /// as it is.
        /// </summary>
        private void On_CMB_HourFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_vm != null && CMB_HourFormat != null && CMB_HourFormat.SelectedIndex == 0)
            {
                // 使用24小时
                _vm.IsUse24HoreTimeFormat = true;
            }
            else if (_vm != null && CMB_HourFormat != null && CMB_HourFormat.SelectedIndex == 1)
            {
                // 使用12小时
                _vm.IsUse24HoreTimeFormat = false;
            }
        }
        #endregion
        /// <summary>
        /// Given to the Add and Edit dialogs as IsUsePJLink; it starts false and this file never
        /// changes it.
        /// </summary>
        private bool _isUsePJLink = false;
        private readonly List<int> item_indexs = new List<int>();
        private readonly List<int> disable_indexs = new List<int>();

        #region 筛选相关

        /// <summary>
        /// Click handler for the select-all box in the column header. A click that lands on the
        /// checked state checks every schedule. A click that lands on the indeterminate state is
        /// forced back to unchecked and clears every schedule, so repeated clicks alternate between
        /// all and none. ToList takes a snapshot, so the loop does not enumerate the bound
        /// collection while the items change.
        /// </summary>
        private void On_chkSelectAll_Click(object sender,RoutedEventArgs e)
        {
            CheckBox CB=sender as CheckBox;
            switch(CB.IsChecked)
            {
                case true:
                    _vm.ScheduleColle.ToList().ForEach(p=>p.IsChecked=true);
                    CB.IsChecked = true;
                    break;
                case null:
                    _vm.ScheduleColle.ToList().ForEach(p => p.IsChecked = false);
                    CB.IsChecked = false;
                    break;
                case false:
                    _vm.ScheduleColle.ToList().ForEach(p => p.IsChecked = false);
                    break;
            }
        }

        /// <summary>
        /// Finds the header check box by walking the DataGrid's visual tree to the column-header
        /// presenter, then to the box named chkSelectAll. If the template is not built yet, it
        /// returns without touching anything, including the buttons. Example: with 5 rows and 2
        /// checked, the header becomes indeterminate, Delete is enabled and Edit is disabled. With
        /// exactly 1 checked, Edit is enabled as well.
        /// </summary>
        private void updatcheckAll()
        {
            var a = LayoutTreeHelper.GetVisualChild2<DataGridColumnHeadersPresenter>(DG_Schedule, v => v.Name == "PART_ColumnHeadersPresenter");
            if (a != null)
            {
                var b = LayoutTreeHelper.GetVisualChild2<CheckBox>(a, v => v.Name == "chkSelectAll");
                if(b!=null)
                {
                    var selectedNum = _vm.ScheduleColle.ToList().FindAll(p=>p.IsChecked).Count();
                    var totalNum = _vm.ScheduleColle.ToList().Count();
                    // An empty list counts as nothing selected, so the header shows unchecked
                    // rather than all selected when there are 0 of 0 rows.
                    if (selectedNum == 0 || totalNum == 0)
                        b.IsChecked = false;
                    else if (selectedNum == totalNum)
                        b.IsChecked = true;
                    else
                        b.IsChecked = null;

                    if(selectedNum >0)
                    {
                        BTN_Delete.IsEnabled = true;
                        
                    }
                    else
                    {
                        BTN_Delete.IsEnabled = false;
                    }

                    if (selectedNum == 1)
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
        /// The row box writes its state into the ScheduleVM behind the row and then refreshes the
        /// header and buttons. If the DataContext is not a ScheduleVM, only the refresh runs.
        /// </summary>
        private void On_chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            ScheduleVM item = (sender as CheckBox)?.DataContext as ScheduleVM;
            if (item != null) item.IsChecked = true;
            updatcheckAll();
        }

        private void On_chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            ScheduleVM item = (sender as CheckBox)?.DataContext as ScheduleVM;
            if (item != null) item.IsChecked = false;
            updatcheckAll();
        }
        #endregion

        #region Schedule,Enable相关

        /// <summary>
        /// Toggles a schedule's Enable box. The box is disabled while the change is processed. If
        /// the schedule belongs directly to the selected object, the schedule's own Enable changes
        /// and the owner is told through SetScheduleEnabled. Otherwise the schedule is inherited
        /// from a parent group or group tag. The change is then refused, and the box flipped back,
        /// when the parent's copy is off. If allowed, only the selected object's SetScheduleEnabled
        /// is called, and the inherited ScheduleVM.Enable is left as it was.
        /// </summary>
        private void On_chkEnable_Click(object sender, RoutedEventArgs e)
        {
            CheckBox CK=sender as CheckBox;
            CK.IsEnabled = false;
            Console.WriteLine(CK.IsChecked);
            var selectedItem = (sender as CheckBox).DataContext as ScheduleVM;
            if (selectedItem != null)
            {
                if(selectedItem.ComeFrom == _vm.SelectObject)
                {
                    selectedItem.Enable = CK.IsChecked.Value;
                    // An exact type match picks GroupVM, and any other selected object is handled
                    // as a DeviceVM.
                    if (_vm.SelectObject.GetType() == typeof(GroupVM))
                    {
                        var temp = _vm.SelectObject as GroupVM;
                        temp.SetScheduleEnabled(selectedItem, CK.IsChecked.Value);
                    }
                    else
                    {
                        var temp = _vm.SelectObject as DeviceVM;
                        temp.SetScheduleEnabled(selectedItem, CK.IsChecked.Value);
                    }
                }
                else
                {
                    //如果点击的设备或者组排程的父节点被关了,则无法更改它.恢复原状
                    var tag = selectedItem.ComeFrom as GroupTagVM;
                    // A GroupTagVM parent is checked with the tag overload, and every other parent
                    // is passed as a GroupVM. The click has already flipped IsChecked, so negating
                    // it restores the state from before the click.
                    if (!(tag != null ? IsFatherScheduleEnabled(selectedItem, tag, _vm.SelectObject) : IsFatherScheduleEnabled(selectedItem,selectedItem.ComeFrom as GroupVM,_vm.SelectObject)))
                        CK.IsChecked = !CK.IsChecked;
                    else
                    {
                        Console.WriteLine(CK.IsChecked);
                        if (_vm.SelectObject.GetType() == typeof(GroupVM))
                        {
                            var temp = _vm.SelectObject as GroupVM;
                            temp.SetScheduleEnabled(selectedItem, CK.IsChecked.Value);
                        }
                        else
                        {
                            var temp = _vm.SelectObject as DeviceVM;
                            temp.SetScheduleEnabled(selectedItem, CK.IsChecked.Value);
                        }
                    }
                        
                }
            }
            // The box is re-enabled on every path, including the path where the schedule is not a
            // ScheduleVM.
            CK.IsEnabled = true;
        }

        private void On_chkEnable_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void On_chkEnable_Unchecked(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Device&Group

        /// <summary>
        /// SelectObject is updated before the null check, so losing the selection clears
        /// SelectObject but leaves the shown list as it was. The owner's schedules are copied into
        /// the existing _vm.ScheduleColle, with a clear followed by adds, rather than replacing the
        /// collection, so bindings to that collection keep working. ScanEventEnable then receives a
        /// snapshot of the new list together with its owner.
        /// </summary>
        private void On_ItemTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var item = ItemTree.SelectedItem;
            _vm.SelectObject = item;
            if (item == null) return;
            // An exact GroupVM type match reads the group's schedules, and any other node type is
            // read as a DeviceVM.
            if(item.GetType() == typeof(GroupVM))
            {
                GroupVM temp = item as GroupVM;
                _vm.ScheduleColle.Clear();
                foreach (var s in temp.ScheduleColle)
                {
                    _vm.ScheduleColle.Add(s);
                }
            }
            else
            {
                DeviceVM temp = item as DeviceVM;
                _vm.ScheduleColle.Clear();
                foreach (var s in temp.ScheduleColle)
                {
                    _vm.ScheduleColle.Add(s);
                }
            }
            _vm.ScanEventEnable(_vm.ScheduleColle.ToList(),_vm.SelectObject);
        }

        /// <summary>
        /// Returns true only when the schedule itself is enabled and father.FindAllGroupsContainsMe
        /// accepts the selected object for that schedule. Either check failing makes the inherited
        /// schedule read-only for the Enable box.
        /// </summary>
        private bool IsFatherScheduleEnabled(ScheduleVM s,GroupVM father,Object me)
        {
            if (s.Enable == false)
                return false;
            if (father.FindAllGroupsContainsMe(me,s) == false)
                return false;
            return true;
        }

        /// <summary>
        /// Group-tag variant: it needs both the schedule's own Enable and the tag's
        /// IsScheduleEnabled for that schedule; the third argument is not used.
        /// </summary>
        private bool IsFatherScheduleEnabled(ScheduleVM s, GroupTagVM father, object me)
        {
            return s.Enable && father.IsScheduleEnabled(s);
        }
        #endregion

        #region 添加、编辑、删除排程
        /// <summary>
        /// Opens the add dialog modally, preset with the device and group-tag lists, the selected
        /// owner and the current time format. On cancel, or when the dialog produced no scheduled
        /// event, it re-enables BTN_Add and stops. Otherwise it builds a new ScheduleVM owned by
        /// the selected object, fills its display time and commands, and hands it to the view
        /// model.
        /// </summary>
        private void AddSchedule()
        {
            AddScheduleDialog dialog = new AddScheduleDialog();
            dialog.Owner = this;
            dialog.IsUsePJLink = _isUsePJLink;
            dialog.CMB_Device.ItemsSource = GlobalControl.MainViewModel.ProjectorList;
            dialog.CMB_GroupTag.ItemsSource = GlobalControl.MainViewModel.GroupTagColle;
            dialog.ComeFrom = _vm.SelectObject;
            dialog.TimeBox.IsTwentyFourFormat = _vm.IsUse24HoreTimeFormat;
            dialog.TBOX_FinishTime.IsTwentyFourFormat = _vm.IsUse24HoreTimeFormat;
            dialog.ShowDialog();
            if (dialog.IsOkCancle == false || dialog.scheduledEvent == null)
            {
                BTN_Add.IsEnabled = true;
                return;
            }
            var owner = _vm.SelectObject;
            // Defaults to 5 when no command tab is checked. Otherwise the checked tab's selected
            // Label supplies the number: Content "10" gives 10. Int32.Parse needs that Content to
            // be a numeric string.
            int commandInterval = 5;
            if (dialog.RB_PredefinedCmd.IsChecked == true)
                commandInterval = Int32.Parse(((dialog.Command_Interval.SelectedItem as Label).Content as string));
            if (dialog.RB_CustomCmd.IsChecked == true)
                commandInterval = Int32.Parse(((dialog.CustomCmd_Interval.SelectedItem as Label).Content as string));
            if (dialog.RB_RS232Cmd.IsChecked == true)
                commandInterval = Int32.Parse(((dialog.RS232Cmd_Interval.SelectedItem as Label).Content as string));
            // CommandTab is 0 for predefined commands and 1 for both the custom and RS232 tabs.
            // New schedules start enabled, with CreateTime set to the moment of adding.
            ScheduleVM newschedule = new ScheduleVM
            {
                Title = dialog.TXTBOX_Title.Text,
                Enable = true,
                CalendarEventEnable = true,
                ComeFrom = owner,
                ScheduledEvent = dialog.scheduledEvent,
                CommandTab = dialog.RB_PredefinedCmd.IsChecked == true ? 0 : 1,
                CommandInterval = commandInterval,
                IsShowTwentyFourFormat = _vm.IsUse24HoreTimeFormat,
                IsRepeat = dialog.CKB_Repeat.IsChecked == true ? true : false,
                CreateTime = DateTime.Now
            };
            // FinishTime is filled only for repeating schedules, built from the finish box's hours
            // and minutes with 0 seconds.
            if (newschedule.IsRepeat)
            {
                newschedule.FinishTime = new TimeSpan(dialog.TBOX_FinishTime.HoursValue, dialog.TBOX_FinishTime.MinutesValue, 0);
            }

            // DateSetting index 0 is a one-time date, index 2 is a weekly pattern, and any other
            // index is read as every day. The cast to the matching event type must agree with what
            // the dialog put in scheduledEvent. CheckedTime is the human-readable text of when the
            // schedule runs.
            if (dialog.DateSetting.SelectedIndex == 0)
            {
                OneTimeEvent ott = dialog.scheduledEvent as OneTimeEvent;
                newschedule.CheckedTime = CulturesHelper.GetLocalDateTimeFormat(ott.Date, true, newschedule.IsShowTwentyFourFormat, false, false);
            }
            else if (dialog.DateSetting.SelectedIndex == 2)
            {
                WeeklyEvent we = dialog.scheduledEvent as WeeklyEvent;
                string dw = (string)Application.Current.FindResource("str_Weekly");
                string dayofweek = "";
                // Days[0] is Sunday through Days[6] Saturday. Each set day adds its localized name
                // and a comma. For example, Monday and Wednesday give "<Weekly> <Mon>,<Wed>, "
                // followed by the time, and the last comma is kept.
                for (int i = 0; i < 7; i++)
                {
                    if (we.Days[i] == true)
                    {
                        switch (i)
                        {
                            case 0:
                                dayofweek += (string)Application.Current.FindResource("str_Sunday") + ",";
                                break;
                            case 1:
                                dayofweek += (string)Application.Current.FindResource("str_Monday") + ",";
                                break;
                            case 2:
                                dayofweek += (string)Application.Current.FindResource("str_Tuesday") + ",";
                                break;
                            case 3:
                                dayofweek += (string)Application.Current.FindResource("str_Wednesday") + ",";
                                break;
                            case 4:
                                dayofweek += (string)Application.Current.FindResource("str_Thursday") + ",";
                                break;
                            case 5:
                                dayofweek += (string)Application.Current.FindResource("str_Friday") + ",";
                                break;
                            case 6:
                                dayofweek += (string)Application.Current.FindResource("str_Saturday") + ",";
                                break;
                        }
                    }
                }
                dw = dw + " " + dayofweek + " ";
                // Today's date only carries the hours and minutes for formatting. Hours must be 0
                // to 23 and minutes 0 to 59, or the DateTime constructor throws
                // ArgumentOutOfRangeException.
                DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, we.Hours, we.Minutes, 0);
                newschedule.CheckedTime = dw + CulturesHelper.GetLocalTimeFormat(dt, newschedule.IsShowTwentyFourFormat, false, false);
            }
            else
            {
                EveryDayEvent ed = dialog.scheduledEvent as EveryDayEvent;
                string de = (string)Application.Current.FindResource("str_EveryDay");
                DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, ed.Hours, ed.Minutes, 0);
                newschedule.CheckedTime = de + " " + CulturesHelper.GetLocalTimeFormat(dt, newschedule.IsShowTwentyFourFormat, false, false);
            }
            // CommandList holds what Worker sends, five entries as ScheduleView makes them; the
            // active tab fills it with the command text and icons.
            newschedule.GetModel().CommandList = new List<ScheduleCommandData>();
            for (int i = 0; i < 5; i++)
                newschedule.GetModel().CommandList.Add(new ScheduleCommandData() { CommandIndex = i });
            if (dialog.RB_PredefinedCmd.IsChecked == true)
            {
                newschedule.CustomCommand = false;
                // Each key is a command row's type combo, and its list holds that row's three
                // parameter combos in order, so position [0], [1] and [2] means set 1, 2 and 3.
                // Rows are added in command order 1 to 5.
                Dictionary<ComboBox, List<ComboBox>> schCommandBox = new Dictionary<ComboBox, List<ComboBox>>();
                schCommandBox.Add(dialog.Command1_Type, new List<ComboBox> { dialog.Command1_CmdSet1, dialog.Command1_CmdSet2, dialog.Command1_CmdSet3 });
                schCommandBox.Add(dialog.Command2_Type, new List<ComboBox> { dialog.Command2_CmdSet1, dialog.Command2_CmdSet2, dialog.Command2_CmdSet3 });
                schCommandBox.Add(dialog.Command3_Type, new List<ComboBox> { dialog.Command3_CmdSet1, dialog.Command3_CmdSet2, dialog.Command3_CmdSet3 });
                schCommandBox.Add(dialog.Command4_Type, new List<ComboBox> { dialog.Command4_CmdSet1, dialog.Command4_CmdSet2, dialog.Command4_CmdSet3 });
                schCommandBox.Add(dialog.Command5_Type, new List<ComboBox> { dialog.Command5_CmdSet1, dialog.Command5_CmdSet2, dialog.Command5_CmdSet3 });
                ScheduleView.ApplyCommands(schCommandBox, newschedule);
            }
            else
            {
                ApplyCustomCommands(dialog.RB_RS232Cmd.IsChecked == true, dialog.ResultViewModel, newschedule);
            }
            // Only after the display text and commands are complete is the schedule handed to the
            // view model under its owner.
            _vm.AddSchedule(owner, newschedule);


        }

        /// <summary>
        /// Edits the first checked schedule in list order. The Edit button is enabled only when
        /// exactly one is checked, but CmdEditSchedule can arrive regardless. The dialog is built
        /// from the existing schedule. On confirm, the schedule's fields are overwritten in place,
        /// and ComeFrom is not changed. With no checked schedule, a warning is shown instead.
        /// </summary>
        private void EditSchedule()
        {
            var selectSchedule  = _vm.ScheduleColle.ToList().FirstOrDefault(x => x.IsChecked == true);
            if (selectSchedule != null)
            {
                EditScheduleDialog dialog = new EditScheduleDialog(selectSchedule);
                dialog.Owner = this;
                dialog.IsUsePJLink = this._isUsePJLink;
                dialog.TimeBox.IsTwentyFourFormat = _vm.IsUse24HoreTimeFormat;
                dialog.CMB_Device.ItemsSource = GlobalControl.MainViewModel.ProjectorList;
                dialog.CMB_GroupTag.ItemsSource = GlobalControl.MainViewModel.GroupTagColle;



                dialog.ShowDialog();
                // Cancel re-enables BTN_Edit and returns before UpdateEvent.
                if (dialog.IsOkCancle == false || dialog.scheduledEvent == null)
                {
                    BTN_Edit.IsEnabled = true;
                    return;
                }

                selectSchedule.Title = dialog.TXTBOX_Title.Text;
                selectSchedule.ScheduledEvent = dialog.scheduledEvent;
                selectSchedule.CommandTab = (dialog.RB_PredefinedCmd.IsChecked == true) ? 0 : 1;
                selectSchedule.IsShowTwentyFourFormat = _vm.IsUse24HoreTimeFormat;
                // CreateTime is reset to now on every confirmed edit, and TaskToken goes up by one
                // each time.
                selectSchedule.CreateTime = DateTime.Now;
                selectSchedule.IsRepeat = dialog.CKB_Repeat.IsChecked == true?true:false;
                // Unlike AddSchedule, FinishTime is written here even when Repeat is unchecked.
                selectSchedule.FinishTime = new TimeSpan(dialog.TBOX_FinishTime.HoursValue, dialog.TBOX_FinishTime.MinutesValue, 0);
                selectSchedule.TaskToken ++;

                // If no tab radio is checked, CommandInterval keeps its previous value; there is
                // no default here.
                if (dialog.RB_PredefinedCmd.IsChecked == true)
                    selectSchedule.CommandInterval = Int32.Parse(((dialog.Command_Interval.SelectedItem as Label).Content as string));
                if (dialog.RB_CustomCmd.IsChecked == true)
                    selectSchedule.CommandInterval = Int32.Parse(((dialog.CustomCmd_Interval.SelectedItem as Label).Content as string));
                if (dialog.RB_RS232Cmd.IsChecked == true)
                    selectSchedule.CommandInterval = Int32.Parse(((dialog.RS232Cmd_Interval.SelectedItem as Label).Content as string));

                // Same day-of-week and time text rules as in AddSchedule: index 0 is one-time, 2
                // is weekly, and anything else is every day.
                if (dialog.DateSetting.SelectedIndex == 0)
                {
                    OneTimeEvent ott = dialog.scheduledEvent as OneTimeEvent;
                    selectSchedule.CheckedTime = CulturesHelper.GetLocalDateTimeFormat(ott.Date, true, selectSchedule.IsShowTwentyFourFormat, false, false);
                }
                else if (dialog.DateSetting.SelectedIndex == 2)
                {
                    WeeklyEvent we = dialog.scheduledEvent as WeeklyEvent;
                    string dw = (string)Application.Current.FindResource("str_Weekly");
                    string dayofweek = "";
                    for (int i = 0; i < 7; i++)
                    {
                        if (we.Days[i] == true)
                        {
                            switch (i)
                            {
                                case 0:
                                    dayofweek += (string)Application.Current.FindResource("str_Sunday") + ",";
                                    break;
                                case 1:
                                    dayofweek += (string)Application.Current.FindResource("str_Monday") + ",";
                                    break;
                                case 2:
                                    dayofweek += (string)Application.Current.FindResource("str_Tuesday") + ",";
                                    break;
                                case 3:
                                    dayofweek += (string)Application.Current.FindResource("str_Wednesday") + ",";
                                    break;
                                case 4:
                                    dayofweek += (string)Application.Current.FindResource("str_Thursday") + ",";
                                    break;
                                case 5:
                                    dayofweek += (string)Application.Current.FindResource("str_Friday") + ",";
                                    break;
                                case 6:
                                    dayofweek += (string)Application.Current.FindResource("str_Saturday") + ",";
                                    break;
                            }
                        }
                    }
                    dw = dw + " " + dayofweek + " ";
                    DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, we.Hours, we.Minutes, 0);
                    selectSchedule.CheckedTime = dw + CulturesHelper.GetLocalTimeFormat(dt, selectSchedule.IsShowTwentyFourFormat, false, false);
                }
                else
                {
                    EveryDayEvent ed = dialog.scheduledEvent as EveryDayEvent;
                    string de = (string)Application.Current.FindResource("str_EveryDay");
                    DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, ed.Hours, ed.Minutes, 0);
                    selectSchedule.CheckedTime = de + " " + CulturesHelper.GetLocalTimeFormat(dt, selectSchedule.IsShowTwentyFourFormat, false, false);
                }

                if (dialog.RB_PredefinedCmd.IsChecked == true)
                {
                    selectSchedule.CustomCommand = false;
                    // Both flags are cleared for predefined commands, mirroring
                    // ApplyCustomCommands, which always sets them as an opposite pair.
                    selectSchedule.IsOCHubRS232Command = false;
                    Dictionary<ComboBox, List<ComboBox>> schCommandBox = new Dictionary<ComboBox, List<ComboBox>>();
                    schCommandBox.Add(dialog.Command1_Type, new List<ComboBox> { dialog.Command1_CmdSet1, dialog.Command1_CmdSet2, dialog.Command1_CmdSet3 });
                    schCommandBox.Add(dialog.Command2_Type, new List<ComboBox> { dialog.Command2_CmdSet1, dialog.Command2_CmdSet2, dialog.Command2_CmdSet3 });
                    schCommandBox.Add(dialog.Command3_Type, new List<ComboBox> { dialog.Command3_CmdSet1, dialog.Command3_CmdSet2, dialog.Command3_CmdSet3 });
                    schCommandBox.Add(dialog.Command4_Type, new List<ComboBox> { dialog.Command4_CmdSet1, dialog.Command4_CmdSet2, dialog.Command4_CmdSet3 });
                    schCommandBox.Add(dialog.Command5_Type, new List<ComboBox> { dialog.Command5_CmdSet1, dialog.Command5_CmdSet2, dialog.Command5_CmdSet3 });
                    ScheduleView.ApplyCommands(schCommandBox, selectSchedule);
                }
                else
                {
                    ApplyCustomCommands(dialog.RB_RS232Cmd.IsChecked == true, dialog.ResultViewModel, selectSchedule);
                }
            }
            else
            {
                var s = (string)Application.Current.FindResource("str_WarningSelectSchedule");
                MessageDialog.Show(s, "", false);
            }
            // Also runs after the no-selection warning, but not after a cancelled dialog, which
            // returned earlier.
            _vm.UpdateEvent();
        }

        /// <summary>
        /// Takes a snapshot of the checked schedules first, because the loop removes items from
        /// _vm.ScheduleColle and could not enumerate it at the same time. Deletion waits for
        /// confirmation, and a null or false result counts as cancel. Each schedule is removed from
        /// its owner by the owner's type, and a group or device with no schedules left has its
        /// IsScheduled marker hidden. A group tag only has the schedule deleted. UpdateEvent runs
        /// once per removed schedule.
        /// </summary>
        private void DeleteSchedule()
        {
            List<ScheduleVM> selectedSchedule = new List<ScheduleVM>();
            selectedSchedule.AddRange(_vm.ScheduleColle.ToList().FindAll(x => x.IsChecked == true));
            if (selectedSchedule.Count!=0)
            {
                var warningmessage = (string)Application.Current.FindResource("str_WarningDeleteSchedule") + "?";
                bool? result = MessageDialog.Show(warningmessage, "", true);
                if (result != true)
                {
                    BTN_Delete.IsEnabled = true;
                    return;
                }

                foreach(var schedule in selectedSchedule)
                {
                    GroupVM groupVM = schedule.ComeFrom as GroupVM;
                    if (groupVM != null)
                    {
                        groupVM.DeleteSchedule(schedule);
                        if (groupVM.ScheduleColle.Count == 0)
                            groupVM.IsScheduled = Visibility.Hidden;
                    }
                    DeviceVM deviceVM = schedule.ComeFrom as DeviceVM;
                    if (deviceVM != null)
                    {
                        deviceVM.DeleteSchedule(schedule);
                        if (deviceVM.ScheduleColle.Count == 0)
                            deviceVM.IsScheduled = Visibility.Hidden;
                    }
                    (schedule.ComeFrom as GroupTagVM)?.DeleteSchedule(schedule);
                    _vm.ScheduleColle.Remove(schedule);
                    _vm.UpdateEvent();
                }
                // Refreshes the header box and the Edit and Delete buttons now that the checked
                // rows are gone.
                updatcheckAll(); //删除后 ,把 SelectAll checkbox改一下
            }
            else
            {
                var s = (string)Application.Current.FindResource("str_WarningSelectSchedule");
                MessageDialog.Show(s, "", false);
            }
        }
        #endregion

        #region InputTV & ProjectorLan
        /// <summary>
        /// The custom or OC hub RS232 tab's commands go into the schedule as ScheduleView puts them.
        /// </summary>
        private void ApplyCustomCommands(bool isRS232, ScheduleDialogVM dialogVM, ScheduleVM schedule)
        {
            // The two flags are always opposite: RS232 sets IsOCHubRS232Command and clears
            // CustomCommand, and custom does the reverse. The matching collection supplies one
            // SelectedCustomCommandItem per row, in row order.
            schedule.CustomCommand = !isRS232;
            schedule.IsOCHubRS232Command = isRS232;
            var items = isRS232 ? dialogVM.RS232CommandColle : dialogVM.CustomCommandColle;
            ScheduleView.ApplyCommands(items.Select(x => x.SelectedCustomCommandItem).ToList(), schedule);
        }

        /// <summary>
        /// Fills CommandN and CommandImageN through reflection for each row i, using N = i + 1. Row
        /// 1's type list has no "N/A" entry, so the type indices of later rows are shifted up by
        /// one. An input-source type is index 2 on row 1 and 3 elsewhere, and it reads parameter
        /// set [1]. A preset type is index 4 or 5 and reads set [2]. Any other type reads set [0].
        /// Example: row 2 with type index 3 takes CmdSet2's selection.
        /// </summary>
        private void ApplyCommands(Dictionary<ComboBox, List<ComboBox>> schCommandBox, ScheduleVM newschedule)
        {
            for (int i=0;i<schCommandBox.Keys.Count;i++)
            {
                if (schCommandBox.Keys.ElementAt(i).SelectedIndex == 2 + ((i == 0) ? 0 : 1))
                {
                    // GetProperty looks the properties up by name, so ScheduleVM needs Command1
                    // and CommandImage1 up to the number of rows.
                    newschedule.GetType().GetProperty(string.Format("Command{0}", i + 1)).SetValue(newschedule, FindPredefinedCommand(schCommandBox.Keys.ElementAt(i).SelectedIndex, schCommandBox.Values.ElementAt(i)[1].SelectedIndex, (i == 0)));
                    newschedule.GetType().GetProperty(string.Format("CommandImage{0}", i + 1)).SetValue(newschedule, FindPredefinedImage(schCommandBox.Keys.ElementAt(i).SelectedIndex, schCommandBox.Values.ElementAt(i)[1].SelectedIndex, (i == 0)));

                }
                else if (schCommandBox.Keys.ElementAt(i).SelectedIndex == 4 + ((i == 0) ? 0 : 1))
                {
                        newschedule.GetType().GetProperty(string.Format("Command{0}", i + 1)).SetValue(newschedule, FindPredefinedCommand(schCommandBox.Keys.ElementAt(i).SelectedIndex, schCommandBox.Values.ElementAt(i)[2].SelectedIndex, (i == 0)));
                        newschedule.GetType().GetProperty(string.Format("CommandImage{0}", i + 1)).SetValue(newschedule, FindPredefinedImage(schCommandBox.Keys.ElementAt(i).SelectedIndex, schCommandBox.Values.ElementAt(i)[2].SelectedIndex, (i == 0)));
                }
                else
                {
                        newschedule.GetType().GetProperty(string.Format("Command{0}", i + 1)).SetValue(newschedule, FindPredefinedCommand(schCommandBox.Keys.ElementAt(i).SelectedIndex, schCommandBox.Values.ElementAt(i)[0].SelectedIndex, (i == 0)));
                        newschedule.GetType().GetProperty(string.Format("CommandImage{0}", i + 1)).SetValue(newschedule, FindPredefinedImage(schCommandBox.Keys.ElementAt(i).SelectedIndex, schCommandBox.Values.ElementAt(i)[0].SelectedIndex, (i == 0)));
                }     
            }


        }

        /// <summary>
        /// Maps a type index and a parameter index to display text. On the first row, 0 is power, 1
        /// is AV mute, 2 is input, 3 is mute and 4 is preset. Other rows use the same order shifted
        /// by one, with 0 meaning "N/A". For two-state commands, parameter 0 means on and anything
        /// else means off. Preset appends the raw number, so parameter 3 gives "&lt;Preset&gt;:3".
        /// An unmatched type gives "".
        /// </summary>
        private string FindPredefinedCommand(int inx, int cmd, bool Isfirst)
        {
            // FindResource throws when a key is missing, so all eight strings must exist in the
            // application resources even when only one is used.
            string Power_On = (string)Application.Current.FindResource("str_PowerOn");
            string Power_Off = (string)Application.Current.FindResource("str_PowerOff");
            string Mute_On = (string)Application.Current.FindResource("str_MuteOn");
            string Mute_Off = (string)Application.Current.FindResource("str_MuteOff");
            string AVMute_On = (string)Application.Current.FindResource("str_AVMuteOn");
            string AVMute_Off = (string)Application.Current.FindResource("str_AVMuteOff");
            string InputSource = (string)Application.Current.FindResource("str_InputSource");
            string Preset = (string)Application.Current.FindResource("str_Preset");
            string ret = "";
            if (Isfirst)
            {
                switch (inx)
                {
                    case 0:
                        if (cmd == 0)
                            ret = Power_On;
                        else
                            ret = Power_Off;
                        break;
                    case 1:
                        if (cmd == 0)
                            ret = AVMute_On;
                        else
                            ret = AVMute_Off;
                        break;
                    case 2:
                        // The input name comes from LanControlConstant by the position of the
                        // parameter selection.
                        ret = InputSource + ":" + LanControlConstant.getSchInputStringByOrder(cmd);   //Ex: InputSource:HDMI 2
                        break;
                    case 3:
                        if (cmd == 0)
                            ret = Mute_On;
                        else
                            ret = Mute_Off;
                        break;
                    case 4:
                        ret = Preset + ":" + cmd.ToString();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (inx)
                {
                    case 0:
                        ret = "N/A";
                        break;
                    case 1:
                        if (cmd == 0)
                            ret = Power_On;
                        else
                            ret = Power_Off;
                        break;
                    case 2:
                        if (cmd == 0)
                            ret = AVMute_On;
                        else
                            ret = AVMute_Off;
                        break;
                    case 3:
                        ret = InputSource + ":" + LanControlConstant.getSchInputStringByOrder(cmd);   //Ex: InputSource:HDMI 2
                        break;
                    case 4:
                        if (cmd == 0)
                            ret = Mute_On;
                        else
                            ret = Mute_Off;
                        break;
                    case 5:
                        ret = Preset + ":" + cmd.ToString();
                        break;
                    default:
                        break;
                }
            }

            return ret;

        }


        /// <summary>
        /// Returns the icon path for the same type and parameter layout as FindPredefinedCommand,
        /// with the same first-row shift. A later row with type 0 yields the text "N/A" rather than
        /// a path, and an unmatched type yields "".
        /// </summary>
        private string FindPredefinedImage(int inx, int cmd, bool Isfirst)
        {
            string ret = "";
            if (Isfirst)
            {
                switch (inx)
                {
                    case 0:
                        if (cmd == 0)
                            ret = "/LAN_icon_23/ic_poweron_01.svg";
                        else
                            ret = "/LAN_icon_23/ic_poweroff_01.svg";
                        break;
                    case 1:
                        if (cmd == 0)
                            ret = "/LAN_icon_23/ic_AVmute_01.svg";
                        else
                            ret = "/LAN_icon_23/ic_AVunmute_01.svg";
                        break;
                    case 2:
                        ret = "/LAN_icon_23/ic_input_01.svg";
                        break;
                    case 3:
                        if (cmd == 0)
                            ret = "/LAN_icon_23/ic_mute_01.svg";
                        else
                            ret = "/LAN_icon_23/ic_unmute_01.svg";
                        break;
                    case 4:
                        ret = "/LAN_icon_23/ic_preset_01.svg";
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (inx)
                {
                    case 0:
                        ret = "N/A";
                        break;
                    case 1:
                        if (cmd == 0)
                            ret = "/LAN_icon_23/ic_poweron_01.svg";
                        else
                            ret = "/LAN_icon_23/ic_poweroff_01.svg";
                        break;
                    case 2:
                        if (cmd == 0)
                            ret = "/LAN_icon_23/ic_AVmute_01.svg";
                        else
                            ret = "/LAN_icon_23/ic_AVunmute_01.svg";
                        break;
                    case 3:
                        ret = "/LAN_icon_23/ic_input_01.svg";
                        break;
                    case 4:
                        if (cmd == 0)
                            ret = "/LAN_icon_23/ic_mute_01.svg";
                        else
                            ret = "/LAN_icon_23/ic_unmute_01.svg";
                        break;
                    case 5:
                        ret = "/LAN_icon_23/ic_preset_01.svg";
                        break;
                    default:
                        break;
                }
            }

            return ret;

        }
        #endregion

        #region 窗口管理

        /// <summary>
        /// Offsets the window by 20,20 through ScreenHelper, creates the view model and connects
        /// its command callback. The tree source and DataContext are set from a background task
        /// through the dispatcher, so they are bound only after Loaded has returned and about 10 ms
        /// have passed. Handlers that run before then see a _vm with no bindings to it yet.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ScreenHelper.SetWindowPositionOffset(this, 20, 20);
            _vm = new CalendarVM();
            _vm.CommandAction = On_CommandAction;
            Task.Factory.StartNew(() =>
            {
                // The condition is never true, so SpinUntil just waits out its 10 ms timeout.
                SpinWait.SpinUntil(() => 1 == 0, 10);
                // Dispatcher.Invoke runs the binding on the UI thread and blocks the background
                // task until it finishes.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ItemTree.ItemsSource = _rootGroup;
                    // 绑定VM
                    this.DataContext = _vm;
                });
            });
        }
        #endregion

        #region 遮罩相关

        /// <summary>
        /// 启动遮罩自动关闭定时器
        /// </summary>
        private void StartMaskTimeoutToClose()
        {
            // Any running timer is stopped and dropped first, so only one timer ever ticks. The
            // interval is 30000 ms, which is 30 s. The timer repeats until EndMaskTimeoutToClose
            // stops it.
            if (_closeMaskTimer != null)
            {
                EndMaskTimeoutToClose();
            }
            _closeMaskTimer = new DispatcherTimer();
            _closeMaskTimer.Tick += On_CloseMaskTimer_Tick;
            _closeMaskTimer.Interval = TimeSpan.FromMilliseconds(30000);
            _closeMaskTimer.Start();
        }
        /// <summary>
        /// 结束遮罩自动关闭定时器
        /// </summary>
        private void EndMaskTimeoutToClose()
        {
            // Expects _closeMaskTimer to be non-null. It stops the timer and clears the field so
            // StartMaskTimeoutToClose can create a new one.
            _closeMaskTimer.IsEnabled = false;
            _closeMaskTimer.Stop();
            _closeMaskTimer = null;
        }

        /// <summary>
        /// 遮罩自动隐藏定时器
        /// </summary>
        private void On_CloseMaskTimer_Tick(object sender, EventArgs e)
        {
            // The tick only hides the mask through the view model's WindowMaskVisibility; the
            // timer itself keeps running until it is stopped.
            _vm.WindowMaskVisibility = Visibility.Hidden;
        }
        #endregion

        #region 遮罩窗口
        // 遮罩状态发生变更时触发
        private void On_GD_Mask_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads GD_Mask.Visibility rather than IsVisible. While the mask is up, resizing is
            // blocked, the loading dialog is shown and the 30 s timer runs. When the mask goes
            // away, the timer is stopped and the loading dialog is closed. The resize mode is
            // restored only if Tag says the window is not maximized, because a Max-button maximize
            // must keep NoResize.
            if (GD_Mask.Visibility == Visibility.Visible)
            {
                ResizeMode = ResizeMode.NoResize;
                ScreenHelper.ShowLoadingDialog(this);
                // 启动关闭
                StartMaskTimeoutToClose();
            }
            else
            {
                //结束遮罩关闭
                EndMaskTimeoutToClose();
                if ((WindowState)Tag == WindowState.Maximized)
                {
                    ResizeMode = ResizeMode.NoResize;
                }
                else
                {
                    ResizeMode = OldResizeMode;
                }
                ScreenHelper.CloseLoadingDialog();
            }
        }
        #endregion

        #region 表格排序实现

        /// <summary>
        /// Sorting is handed entirely to DataGridHelper.SwitchSorting, which receives the grid and
        /// the sort event unchanged.
        /// </summary>
        private void On_DG_Schedule_Sorting(object sender, DataGridSortingEventArgs e)
        {
            DataGridHelper.SwitchSorting(sender, e);
        }
        #endregion


    }
}
