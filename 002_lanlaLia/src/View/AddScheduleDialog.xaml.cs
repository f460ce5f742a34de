/*
 * Runs the dialog that builds one scheduled event: when it happens (one time, every day or on
 * chosen weekdays), which device or group tag it targets, and which command tab supplies its
 * content. The constructor fills the input-source lists, creates the ScheduleDialogVM used as
 * DataContext and resets every combobox to its first entry. On_Loaded then preselects the target
 * from ComeFrom. On_BTN_Add_Click validates the inputs in a fixed order, stores the built event in
 * scheduledEvent and closes with IsOkCancle set to true. Tab switches, layout changes and
 * visibility changes all move the tab underline through AnimateTabHeaderChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using lanlaLia.Model;

namespace lanlaLia.View
{
    /// <summary>
    /// AddScheduleDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AddScheduleDialog : Window
    {
        public AddScheduleDialog()
        {
            InitializeComponent();
            // Fills the Command1..Command5 CmdSet2 lists before anything selects in them, so the
            // index-0 selection made below has items to land on.
            InitInputSourceSet();
            _vm = new ViewModel.ScheduleDialogVM();
            DataContext = _vm;
            DateSetting.SelectedIndex = 0;

            // Initialize all command selections to index 0
            for (int k = 0; k < 5; k++)
            {
                (this.FindName($"Command{k + 1}_Type") as ComboBox).SelectedIndex = 0;
                // The loop covers Command1 to Command5, each with CmdSet1 to CmdSet3; every one of
                // these names must exist in the XAML, or the cast result is null and the
                // assignment throws.
                for (int j = 0; j < 3; j++)
                {
                    (this.FindName($"Command{k + 1}_CmdSet{j + 1}") as ComboBox).SelectedIndex = 0;
                }
            }

            // Initialize interval comboboxes
            Command_Interval.SelectedIndex = 0;
            CustomCmd_Interval.SelectedIndex = 0;
            Analytics.TrackEvent("screen", new Dictionary<string, string>() { { "name", "AddScheduleDialog.xaml" } });
            // Gives the date picker the current UI culture, so dates are shown and parsed in the
            // user's regional format.
            DatePicker1.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }

        /// <summary>
        /// False until On_BTN_Add_Click passes every check; Cancel sets it false again. Use this
        /// flag, not a non-null scheduledEvent, to detect success, because the event is built
        /// before the command checks can still fail.
        /// </summary>
        public bool IsOkCancle = false;
        /// <summary>
        /// Holds a OneTimeEvent, WeeklyEvent or EveryDayEvent after Add, typed as object, so
        /// readers must test the type.
        /// </summary>
        public Object scheduledEvent = null;
        private List<InputSourceEnum> _inptList;
        public ViewModel.ScheduleDialogVM ResultViewModel => _vm;
        public bool IsUsePJLink = false;
        /// <summary>
        /// Set before the window loads; On_Loaded matches its exact runtime type, so a subclass of
        /// these view models is not preselected.
        /// </summary>
        public object ComeFrom = null;  // DeviceVM,GroupTAGVM
        private ViewModel.ScheduleDialogVM _vm;
        /// <summary>
        /// Sets the underline to the header's width, measures both positions relative to
        /// GD_CmdSetting, then slides the line along X to the header over 0.5 seconds. A new
        /// TranslateTransform replaces any earlier one on each call.
        /// </summary>
        public void AnimateTabHeaderChanged(System.Windows.Shapes.Rectangle tabLine, System.Windows.Controls.TextBlock tabHeader)
        {
            // Returns without animating when any element is null, for example when a handler runs
            // before the named elements have been created.
            if (tabLine == null || tabHeader == null || GD_CmdSetting == null)
                return;

            tabLine.Width = tabHeader.ActualWidth;
            var tabLinePos = UIClass.LayoutTreeHelper.GetPosition(tabLine, GD_CmdSetting);
            var tabHeaderPos = UIClass.LayoutTreeHelper.GetPosition(tabHeader, GD_CmdSetting);

            var tabLineTranslate = new System.Windows.Media.TranslateTransform();
            tabLine.RenderTransform = tabLineTranslate;

            var tabAnime = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();

            // The frame at time zero only fixes the starting X; the motion between the two frames
            // follows the second frame's exponential ease-out.
            var start = new System.Windows.Media.Animation.EasingDoubleKeyFrame();
            start.EasingFunction = new System.Windows.Media.Animation.CircleEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut };
            start.KeyTime = System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0));
            start.Value = tabLinePos.X;

            var middle = new System.Windows.Media.Animation.EasingDoubleKeyFrame();
            middle.EasingFunction = new System.Windows.Media.Animation.ExponentialEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut, Exponent = 3 };
            middle.KeyTime = System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5));
            middle.Value = tabHeaderPos.X;


            tabAnime.KeyFrames.Add(start);
            tabAnime.KeyFrames.Add(middle);
            tabLineTranslate.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty, tabAnime);
        }
        #region Methods

        /// <summary>
        /// Index 0 of CMB_ComeFrom means a device and any other index means a group tag. The result
        /// may be null when nothing is selected in the chosen list.
        /// </summary>
        public object GetSelectedComeFrom()
        {

            if (CMB_ComeFrom.SelectedIndex == 0)
            {
                return CMB_Device.SelectedItem;
            }
            else
            {
                return CMB_GroupTag.SelectedItem;
            }
        }

        /// <summary>
        /// Uses the same branch as GetSelectedComeFrom and returns false when the list picked by
        /// CMB_ComeFrom has no selected item.
        /// </summary>
        private bool CheckComeFrom()
        {
            if (CMB_ComeFrom.SelectedIndex == 0)
            {
                if (CMB_Device.SelectedItem == null)
                {
                    return false;
                }
            }
            else
            {
                if (CMB_GroupTag.SelectedItem == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds one Label per input source to each of the five CmdSet2 lists. Content is the
        /// display text and Tag is the value from ConvertWriteNumber. Each list gets its own Label
        /// objects because a WPF element can have only one parent.
        /// </summary>
        private void InitInputSourceSet()
        {
            var _inptList = InputSourceEnumerator.CreateInputSourceHeaderList();
            // The local shadows the field of the same name, so this line is what actually stores
            // the list.
            this._inptList = _inptList;
            var index = 1;
            while (index <= 5)
            {
                var cmb = (this.FindName(string.Format("Command{0}_CmdSet2", index)) as ComboBox);
                foreach (var item in _inptList)
                {
                    System.Windows.Controls.Label lab = new System.Windows.Controls.Label();
                    lab.Content = InputSourceEnumerator.GetString(item);
                    lab.Tag = InputSourceEnumerator.ConvertWriteNumber(item);
                    cmb.Items.Add(lab);
                }
                index++;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Checking RB_PredefinedCmd here opens the dialog on the predefined tab and fires its
        /// Checked handler, which places the underline.
        /// </summary>
        private void On_Loaded(object sender, RoutedEventArgs e)
        {
            //Init when open dialog

            RB_PredefinedCmd.IsChecked = true;

            // preselect the group/tag/device combobox
            if (ComeFrom != null && ComeFrom.GetType() == typeof(ViewModel.GroupVM))
            {
                // A GroupVM origin selects the device mode but clears both lists, so the user must
                // still pick a target before Add succeeds.
                CMB_ComeFrom.SelectedIndex = 0;
                CMB_Device.SelectedItem = null;
                CMB_GroupTag.SelectedItem = null;
            }

            else if (ComeFrom != null && ComeFrom.GetType() == typeof(ViewModel.DeviceVM))
            {
                CMB_ComeFrom.SelectedIndex = 0;
                CMB_Device.SelectedItem = (ViewModel.DeviceVM)ComeFrom;
            }

            else if (ComeFrom != null && ComeFrom.GetType() == typeof(ViewModel.GroupTagVM))
            {
                CMB_ComeFrom.SelectedIndex = 1;
                CMB_GroupTag.SelectedItem = (ViewModel.GroupTagVM)ComeFrom;
            }
        }

        /// <summary>
        /// Both time boxes always share one clock format, so start and finish read alike.
        /// </summary>
        private void On_CKB_IsTwentyFourFormat_Click(object sender, RoutedEventArgs e)
        {
            if (CKB_IsTwentyFourFormat.IsChecked == true)
            {
                TimeBox.IsTwentyFourFormat = true;
                TBOX_FinishTime.IsTwentyFourFormat = true;
            }
            else
            {
                TimeBox.IsTwentyFourFormat = false;
                TBOX_FinishTime.IsTwentyFourFormat = false;
            }
        }

        #region DateSetting Event
        /// <summary>
        /// Index 0 shows the date picker (one time), 1 hides both date controls (every day) and 2
        /// shows the weekday panel. Any other index leaves visibility unchanged. On_BTN_Add_Click
        /// compares this index with EventType values, so the item order here must match that enum.
        /// </summary>
        private void DateSetting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //每次改變週週期就設為不能動，等做完event處理後才能再用
            DateSetting.IsEnabled = false;
            ComboBox dateType = sender as ComboBox;
            if (dateType != null)
            {
                switch (dateType.SelectedIndex)
                {
                    case 0://一次性
                        WeeklyPanel.Visibility = Visibility.Collapsed;
                        DatePicker1.Visibility = Visibility.Visible;
                        break;
                    case 1://每天
                        WeeklyPanel.Visibility = Visibility.Collapsed;
                        DatePicker1.Visibility = Visibility.Collapsed;
                        break;
                    case 2://每週
                        WeeklyPanel.Visibility = Visibility.Visible;
                        DatePicker1.Visibility = Visibility.Collapsed;
                        break;
                }
            }
            DateSetting.IsEnabled = true;
        }
        #endregion

        #region Tab Events
        /// <summary>
        /// Each tab radio button moves the shared underline under its own header text.
        /// </summary>
        private void On_RB_PredefinedCmd_Checked(object sender, RoutedEventArgs e)
        {
            // 切換tab
            AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_PredefinedCmd);
        }

        private void On_RB_RS232Cmd_Checked(object sender, RoutedEventArgs e)
        {
            AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_RS232Cmd);
        }

        private void On_RB_CustomCmd_Checked(object sender, RoutedEventArgs e)
        {
            AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_CustomCmd);
        }
        #endregion

        #region Repeat Switch
        /// <summary>
        /// Shows or hides the finish time. When this box is checked, Add also requires the finish
        /// time to be later than the start time.
        /// </summary>
        private void On_CKB_Repeat_Click(object sender, RoutedEventArgs e)
        {
            if (CKB_Repeat.IsChecked == true)
            {
                TXT_TimeTilde.Visibility = Visibility.Visible;
                TBOX_FinishTime.Visibility = Visibility.Visible;
            }
            else
            {
                TXT_TimeTilde.Visibility = Visibility.Collapsed;
                TBOX_FinishTime.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        private void On_Command_Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmbx = sender as ComboBox;
            if (cmbx == null)
                return;

            // Tag holds the zero-based command number. Command1's list has no leading "Unused"
            // entry, so its index is shifted by one to line up with the other lists. Example:
            // Command1 at index 2 gives 3, the same as Command2 at index 3. Both mean the source
            // type.
            var commIndex = Convert.ToInt32(cmbx.Tag);  // which command
            var commInceaseOffset = commIndex == 0 ? 1 : 0;  // Command1 has no "Unused" option -> so select set index = cmbxIndex + 1
            var selectIndex = cmbx.SelectedIndex + commInceaseOffset;  // real select index

            var cmb_set1 = this.FindName($"Command{commIndex + 1}_CmdSet1") as ComboBox;
            var cmb_set2 = this.FindName($"Command{commIndex + 1}_CmdSet2") as ComboBox;
            var cmb_set3 = this.FindName($"Command{commIndex + 1}_CmdSet3") as ComboBox;

            // For Command1 this is reached only when its selection is cleared (-1 + 1). In that
            // case CmdSet1 stays visible, while other commands hide all three lists. A cleared
            // selection on Commands 2 to 5 gives -1 and matches no branch.
            if (selectIndex == 0)
            {
                cmb_set1.Visibility = commIndex == 0 ? Visibility.Visible : Visibility.Collapsed;
                cmb_set2.Visibility = Visibility.Collapsed;
                cmb_set3.Visibility = Visibility.Collapsed;
            }
            else if (selectIndex == 1 || selectIndex == 2 || selectIndex == 4)
            {
                cmb_set1.Visibility = Visibility.Visible;
                cmb_set2.Visibility = Visibility.Collapsed;
                cmb_set3.Visibility = Visibility.Collapsed;
            }
            else if (selectIndex == 3)  // source
            {
                #region check output device is PJLink
                // Only a selected DeviceVM refreshes IsUsePJLink. With a group tag, or nothing
                // selected, the flag keeps the value from an earlier check.
                if (GetSelectedComeFrom()?.GetType() == typeof(ViewModel.DeviceVM))
                {
                    ViewModel.DeviceVM dvm = GetSelectedComeFrom() as ViewModel.DeviceVM;
                    IsUsePJLink = dvm.IsUsePJLink;
                }
                if (IsUsePJLink)
                {
                    var showmessage = (string)Application.Current.FindResource("str_NotSupport");
                    MessageDialog.Show(showmessage, "");
                    // 不能選Source
                    cmbx.SelectedIndex = 0;
                    return;
                }
                #endregion

                cmb_set1.Visibility = Visibility.Collapsed;
                cmb_set2.Visibility = Visibility.Visible;
                cmb_set3.Visibility = Visibility.Collapsed;
            }
            else if (selectIndex == 5)  // remark string
            {
                cmb_set1.Visibility = Visibility.Collapsed;
                cmb_set2.Visibility = Visibility.Collapsed;
                cmb_set3.Visibility = Visibility.Visible;
            }
        }

        private void Command1_CmdSet1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Command1_CmdSet2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Command2_CmdSet1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Command2_CmdSet2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Command3_CmdSet1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Command3_CmdSet2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Command_Interval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        #endregion

        #region BTN
        /// <summary>
        /// Leaves scheduledEvent as it is; callers rely on IsOkCancle being false.
        /// </summary>
        private void On_BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            IsOkCancle = false;
            Close();
        }

        private void On_BTN_Add_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the checks run. Every failed check shows a message,
            // enables the button again and returns, leaving the dialog open.
            BTN_Add.IsEnabled = false;
            Console.WriteLine(DateSetting.SelectedIndex);
            Console.WriteLine(DatePicker1.SelectedDate);
            var startHr = TimeBox.HoursValue;
            var startMin = TimeBox.MinutesValue;

            // These are times of day only. Example: start 10:00 and finish 09:30 give -30 minutes.
            // With Repeat checked that is rejected, and so is an equal finish time. Without Repeat
            // the finish time is ignored here.
            TimeSpan startTime = new TimeSpan(TimeBox.HoursValue, TimeBox.MinutesValue, 0);
            TimeSpan endTime = new TimeSpan(TBOX_FinishTime.HoursValue, TBOX_FinishTime.MinutesValue, 0);
            TimeSpan interval = endTime - startTime;
            if (interval <= TimeSpan.Zero && CKB_Repeat.IsChecked.GetValueOrDefault())
            {
                var showmessage = (String)Application.Current.FindResource("str_EndTimeShouldBeGreaterThanStartTime");
                MessageDialog.Show(showmessage, "");
                BTN_Add.IsEnabled = true;
                return;
            }

            // Only an exactly empty title is refused; a title of spaces passes.
            if (TXTBOX_Title.Text == "")
            {
                var showmessage = (String)Application.Current.FindResource("str_ErrorEmptyTitle");
                MessageDialog.Show(showmessage, "");
                BTN_Add.IsEnabled = true;
                return;
            }

            //If come from isn't selected
            if (!CheckComeFrom())
            {
                var showmessage = (String)Application.Current.FindResource("str_ErrorEmptyComeFrom");
                MessageDialog.Show(showmessage, "");
                BTN_Add.IsEnabled = true;
                return;
            }

            #region count scheduleEvent
            //count scheduleEvent
            if (DateSetting.SelectedIndex == (int)EventType.OneTime)
            {
                //#OneTime
                if (DatePicker1.SelectedDate == null)
                {
                    // A missing date reuses the "scheduled earlier" message rather than a separate
                    // one.
                    var showmessage = (String)Application.Current.FindResource("str_ErrorAddScheduleEarlier");
                    MessageDialog.Show(showmessage, "");
                    BTN_Add.IsEnabled = true;
                    return;
                }
                // The picked date is combined with the start time and, separately, with the finish
                // time.
                DateTime date = new DateTime(DatePicker1.SelectedDate.Value.Year, DatePicker1.SelectedDate.Value.Month, DatePicker1.SelectedDate.Value.Day,
                                                                    TimeBox.HoursValue, TimeBox.MinutesValue, 0);
                DateTime finishDate = new DateTime(DatePicker1.SelectedDate.Value.Year, DatePicker1.SelectedDate.Value.Month, DatePicker1.SelectedDate.Value.Day,
                                                                              TBOX_FinishTime.HoursValue, TBOX_FinishTime.MinutesValue, 0);

                // With Repeat, the window only has to end in the future; without it, the start
                // must not have passed. Example: date today, start 14:00, now 15:00, no Repeat:
                // rejected.
                if (CKB_Repeat.IsChecked.GetValueOrDefault() == true)
                {
                    if (DateTime.Compare(finishDate, DateTime.Now) < 0)
                    {
                        var showmessage = (String)Application.Current.FindResource("str_ErrorAddScheduleEarlier");
                        MessageDialog.Show(showmessage, "");
                        BTN_Add.IsEnabled = true;
                        return;
                    }
                }
                else
                {
                    if (DateTime.Compare(date, DateTime.Now) < 0)
                    {
                        var showmessage = (String)Application.Current.FindResource("str_ErrorAddScheduleEarlier");
                        MessageDialog.Show(showmessage, "");
                        BTN_Add.IsEnabled = true;
                        return;
                    }
                }
                // Hours and Minutes are stored again beside Date, which already contains them.
                scheduledEvent = new OneTimeEvent()
                {
                    Date = date,
                    Hours = TimeBox.HoursValue,
                    Minutes = TimeBox.MinutesValue
                };
            }
            else if (DateSetting.SelectedIndex == (int)EventType.Weekly)
            {
                //#Weekly
                //Check if anyday is selected checked 
                bool NoWeeklyDay = true;
                // Every child of WeeklyPanel is cast to CheckBox and read with IsChecked.Value, so
                // the panel must hold only two-state CheckBoxes.
                foreach (CheckBox item in WeeklyPanel.Children)
                {
                    if (item.IsChecked.Value)
                    {
                        NoWeeklyDay = false;
                        break;
                    }
                }
                if (NoWeeklyDay)
                {
                    var showmessage = (String)Application.Current.FindResource("str_ErrorNoWeeklyDay");
                    MessageDialog.Show(showmessage, "");
                    BTN_Add.IsEnabled = true;
                    return;
                }

                scheduledEvent = new WeeklyEvent()
                {
                    Hours = TimeBox.HoursValue,
                    Minutes = TimeBox.MinutesValue,
                };

                // The first seven panel children map in order to Days[0] to Days[6].
                // On_WeekCheckBox_Clicked treats indices 0 and 6 as the weekend.
                for (int index = 0; index < 7; ++index)
                {
                    (scheduledEvent as WeeklyEvent).Days[index] = (WeeklyPanel.Children[index] as CheckBox).IsChecked.Value;
                }
            }
            else if (DateSetting.SelectedIndex == (int)EventType.EveryDay)
            {
                //#EveryDay
                scheduledEvent = new EveryDayEvent()
                {
                    Hours = TimeBox.HoursValue,
                    Minutes = TimeBox.MinutesValue
                };
            }
            else
            {
                var showmessage = (String)Application.Current.FindResource("str_ErrorUnknown");
                MessageDialog.Show(showmessage, "");
                BTN_Add.IsEnabled = true;
                return;
            }
            #endregion

            #region Count Schedule Content

            //Count cmdset or command
            Console.WriteLine(TimeBox.HoursValue.ToString() + ":" + TimeBox.MinutesValue.ToString() + ":" + 0.ToString());

            // The predefined tab is not validated; its selections are only written to the console.
            // The interval's SelectedItem must be a Label.
            if (RB_PredefinedCmd.IsChecked.GetValueOrDefault())
            {
                //##### Predefined
                //Command 
                Console.WriteLine(string.Format("{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}",
                    Command1_Type.SelectedIndex, Command1_CmdSet1.SelectedIndex, Command1_CmdSet2.SelectedIndex,
                    Command2_Type.SelectedIndex, Command2_CmdSet1.SelectedIndex, Command2_CmdSet2.SelectedIndex,
                    Command3_Type.SelectedIndex, Command3_CmdSet1.SelectedIndex, Command3_CmdSet2.SelectedIndex,
                    (Command_Interval.SelectedItem as Label).Content));
            }
            else if (RB_RS232Cmd.IsChecked.GetValueOrDefault())
            {
                //##### RS232Command
                bool hasError = false;
                // Rows whose command text is empty are skipped; the first non-empty row with a
                // format error stops the loop and blocks the add.
                foreach (var item in _vm.RS232CommandColle)
                {
                    if (item.SelectedCustomCommandItem.CommandText != "")
                    {
                        if (item.SelectedCustomCommandItem.CheckCommandFormatError())
                        {
                            hasError = true;
                            break;
                        }
                    }
                }
                if (hasError)
                {
                    var showmessage = (String)Application.Current.FindResource("str_WrongCommandFormat");
                    MessageDialog.Show(showmessage, "");
                    BTN_Add.IsEnabled = true;
                    return;
                }
            }
            else if (RB_CustomCmd.IsChecked.GetValueOrDefault())
            {
                ////##### Custom
                bool hasError = false;
                // Same rule as the RS232 tab, applied to the custom-command rows of the view
                // model.
                foreach (var item in _vm.CustomCommandColle)
                {
                    if (item.SelectedCustomCommandItem.CommandText != "")
                    {
                        if (item.SelectedCustomCommandItem.CheckCommandFormatError())
                        {
                            hasError = true;
                            break;
                        }
                    }
                }
                if (hasError)
                {
                    var showmessage = (String)Application.Current.FindResource("str_WrongCommandFormat");
                    MessageDialog.Show(showmessage, "");
                    BTN_Add.IsEnabled = true;
                    return;
                }
            }
            else
            {
                var showmessage = (String)Application.Current.FindResource("str_ErrorUnknown");
                MessageDialog.Show(showmessage, "");
                BTN_Add.IsEnabled = true;
                return;
            }
            #endregion

            // Reached only after every check passed, so IsOkCancle is true exactly when
            // scheduledEvent and the selected tab's content are valid.
            IsOkCancle = true;
            BTN_Add.IsEnabled = true;
            Close();
        }
        #endregion


        /// <summary>
        /// The underline position depends on layout, so it is recomputed for the tab the view model
        /// reports as checked. Custom is tested first, then predefined, then RS232; the first true
        /// flag wins.
        /// </summary>
        private void On_RB_RS232Cmd_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_vm.IsCustomCommandTabChecked == true)
            {
                AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_CustomCmd);
            }
            else if (_vm.IsPreDefineCommandTabChecked == true)
            {
                AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_PredefinedCmd);
            }
            else if (_vm.IsRS232CommandTabChecked == true)
            {
                AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_RS232Cmd);
            }
        }

        /// <summary>
        /// Same recomputation as the visibility handler, run when the predefined button is resized.
        /// </summary>
        private void RB_PredefinedCmd_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_vm.IsCustomCommandTabChecked == true)
            {
                AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_CustomCmd);
            }
            else if (_vm.IsPreDefineCommandTabChecked == true)
            {
                AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_PredefinedCmd);
            }
            else if (_vm.IsRS232CommandTabChecked == true)
            {
                AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_RS232Cmd);
            }
        }

        /// <summary>
        /// Keeps the seven day boxes and the two group boxes in step. Clicking either group box
        /// rewrites all seven days from both group states. Example: Weekends checked and Weekdays
        /// unchecked gives indices 0 and 6 checked and 1 to 5 unchecked.
        /// </summary>
        private void On_WeekCheckBox_Clicked(object sender, RoutedEventArgs e)
        {
            CheckBox obj = sender as CheckBox;
            if (obj == CKB_Weekdays || obj == CKB_Weekends)
            {
                // if user mannully (un)check Weekday CKB or Weekends CKB, we should (un)check all 7 days
                for (int index = 0; index < 7; ++index)
                {
                    if (index == 0 || index == 6)
                    {
                        (WeeklyPanel.Children[index] as CheckBox).IsChecked = CKB_Weekends.IsChecked;
                    }
                    else
                    {
                        (WeeklyPanel.Children[index] as CheckBox).IsChecked = CKB_Weekdays.IsChecked;
                    }
                }
            }
            else
            {
                // if user mannully (un)check 7 days CKB, we should:
                //  1. (un)check Weekday/Weekends CKB categales appropriately
                List<bool> tmp = new List<bool>();
                for (int index = 0; index < 7; ++index)
                {
                    tmp.Add((WeeklyPanel.Children[index] as CheckBox).IsChecked.Value);
                }

                // Weekends is true only when both index 0 and index 6 are checked.
                if (tmp[0] == true && tmp[6] == true)
                {
                    CKB_Weekends.IsChecked = true;
                }
                else
                {
                    CKB_Weekends.IsChecked = false;
                }
                bool allCheck = true;
                // Weekdays is true only when all of indices 1 to 5 are checked; the first
                // unchecked day ends the scan.
                for (int index = 1; index < 6; ++index)
                {
                    if (tmp[index] == false)
                    {
                        allCheck = false;
                        break;
                    }
                }
                CKB_Weekdays.IsChecked = allCheck;
            }
        }

    }
}
