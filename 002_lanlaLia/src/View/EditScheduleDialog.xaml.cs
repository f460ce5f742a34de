/*
 * Edits one existing schedule in a WPF dialog. The constructor copies a ScheduleVM in two places:
 * into a ScheduleDialogVM, which becomes the DataContext and holds the source selection and the
 * RS232/custom command rows, and straight into named controls for title, times, date mode, repeat
 * and the five predefined command rows. Control handlers then switch panel visibility, keep the
 * weekday/weekend summary boxes in step with the seven day boxes, and slide the tab underline. The
 * finish button validates the input, builds a OneTimeEvent, EveryDayEvent or WeeklyEvent into
 * scheduledEvent, checks the command text of the active tab, sets IsOkCancle and closes. The
 * caller then reads scheduledEvent, IsOkCancle and ResultViewModel.
 */
#pragma warning disable CS8601 // Possible null reference assignment.
#pragma warning disable CS0168 // Variable is declared but never used
#pragma warning disable CS0219 // Variable is assigned but its value is never used
#pragma warning disable CA1416 

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Shape = System.Windows.Shapes.Shape;
using Point = System.Windows.Point;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using System.Windows.Markup;
using lanlaLia.Model;
using lanlaLia.ViewModel;
using lanlaLia.UIClass;
using lanlaLia.Interface;
using lanlaLia.Common;

namespace lanlaLia.View
{
	/// <summary>
	/// EditScheduleDialog.xaml 的互動邏輯
	/// </summary>
	public partial class EditScheduleDialog : Window
	{
		/// <summary>
		/// The schedule being edited; assigned only when the constructor receives a non-null
		/// argument.
		/// </summary>
		private ScheduleVM mSchedule;
		/// <summary>
		/// Built from the schedule before DataContext is set, and handed back to the caller through
		/// ResultViewModel.
		/// </summary>
		private ScheduleDialogVM _dialogVM;
		/// <summary>
		/// Input sources shared by the five CmdSet2 combo boxes. Each combo receives them in this
		/// order, so a position in this list is also an item index in every combo.
		/// </summary>
		private List<InputSourceEnum> _inptList;

		/// <summary>
		/// Becomes true only after On_BTN_Add_Click passes every check; cancelling sets it false.
		/// </summary>
		public bool IsOkCancle = false;
		/// <summary>
		/// Event built by On_BTN_Add_Click from the chosen date mode; it stays null if the user
		/// cancels before any successful build.
		/// </summary>
		public object scheduledEvent = null;
		/// <summary>
		/// Refreshed from the selected device when the input-source command is picked; while it is
		/// true, that command is refused.
		/// </summary>
		public bool IsUsePJLink = false;
		/// <summary>
		/// Fallback that GetSelectedComeFrom returns when the relevant combo box has no selection.
		/// </summary>
		public object ComeFrom = null;

		public EditScheduleDialog(ScheduleVM s)
		{
			InitializeComponent();
			// Runs before the predefined rows are restored, so every CmdSet2 combo already holds
			// its input-source items when SetupPredefinedCmd sets their index.
			InitInputSourceSet();
			InitScheduleDialogViewModel(s);
			DataContext = _dialogVM;

			// Resets every predefined row, the type combo and the three parameter combos, to the
			// first item, so rows without a stored command show their default.
			for (int i = 0; i < 5; i++)
			{
				((ComboBox)FindName(string.Format("Command{0}_Type", i+1))).SelectedIndex = 0;
				for (int j = 0; j < 3; j++)
				{
					((ComboBox)FindName(string.Format("Command{0}_CmdSet{1}", i+1, j+1))).SelectedIndex = 0;
				}
			}
			Command_Interval.SelectedIndex = 0;
			CustomCmd_Interval.SelectedIndex = 0;
			RS232Cmd_Interval.SelectedIndex = 0;
			if (s == null)
			{
				Close();
			}
			else
			{
				mSchedule = s;
				TXTBOX_Title.Text = s.Title;
				CKB_Repeat.IsChecked = mSchedule.IsRepeat;
				TBOX_FinishTime.HoursText = Convert.ToString(mSchedule.FinishTime.Hours);
				TBOX_FinishTime.MinutesText = Convert.ToString(mSchedule.FinishTime.Minutes);
				// Called directly with null arguments to match the tilde and finish-time box
				// visibility to the repeat flag just loaded.
				On_CKB_Repeat_Click(null, null);

				// The exact runtime type picks the date mode. DateSetting indexes 0, 1 and 2 mean
				// one-time, every day and weekly, the same mapping DateSetting_SelectionChanged
				// uses.
				if (mSchedule.ScheduledEvent.GetType() == typeof(OneTimeEvent))
				{
					DateSetting.SelectedIndex = 0;
					DatePicker1.SelectedDate = (mSchedule.ScheduledEvent as OneTimeEvent).Date;
					DatePicker1.Visibility = Visibility.Visible;
					WeeklyPanel.Visibility = Visibility.Collapsed;
					TimeBox.HoursText = Convert.ToString((mSchedule.ScheduledEvent as OneTimeEvent).Hours);
					TimeBox.MinutesText = Convert.ToString((mSchedule.ScheduledEvent as OneTimeEvent).Minutes);
				}
				else if (mSchedule.ScheduledEvent.GetType() == typeof(EveryDayEvent))
				{
					DateSetting.SelectedIndex = 1;
					DatePicker1.Visibility = Visibility.Collapsed;
					WeeklyPanel.Visibility = Visibility.Collapsed;
					TimeBox.HoursText = Convert.ToString((mSchedule.ScheduledEvent as EveryDayEvent).Hours);
					TimeBox.MinutesText = Convert.ToString((mSchedule.ScheduledEvent as EveryDayEvent).Minutes);
				}
				else if (mSchedule.ScheduledEvent.GetType() == typeof(WeeklyEvent))
				{
					DateSetting.SelectedIndex = 2;
					DatePicker1.Visibility = Visibility.Collapsed;
					WeeklyPanel.Visibility = Visibility.Visible;
					TimeBox.HoursText = Convert.ToString((mSchedule.ScheduledEvent as WeeklyEvent).Hours);
					TimeBox.MinutesText = Convert.ToString((mSchedule.ScheduledEvent as WeeklyEvent).Minutes);
					// The summary flags start true and any unchecked day clears one. Children 0
					// and 6 count as weekend and 1 to 5 as weekdays, so Days
					// {false,true,true,true,true,true,false} gives weekdays true and weekends
					// false.
					bool weekdays = true;
					bool weekends = true;
					for(int i = 0; i < 7; i++)
					{
						(WeeklyPanel.Children[i] as CheckBox).IsChecked = (mSchedule.ScheduledEvent as WeeklyEvent).Days[i];
						if(i == 0 || i == 6) { if((WeeklyPanel.Children[i] as CheckBox).IsChecked ==  false) weekends = false; }
						if(i >= 1 && i <= 5) { if((WeeklyPanel.Children[i] as CheckBox).IsChecked == false) weekdays = false;	}
					}
					CKB_Weekdays.IsChecked = weekdays;
					CKB_Weekends.IsChecked = weekends;
				}
				else
				{
					// error
					Close();
				}

				CKB_IsTwentyFourFormat.IsChecked = mSchedule.IsShowTwentyFourFormat;

				// Custom command takes priority over RS232, and predefined is the fallback.
				// CommandTab on the schedule is set to 2, 1 or 0 to match the tab flag.
				if (mSchedule.CustomCommand)
				{
					mSchedule.CommandTab = 2; 
					_dialogVM.IsCustomCommandTabChecked = true;
					CustomCmd_Interval.SelectedIndex = FindSelectedIndex_Command_Interval(mSchedule.CommandInterval);
				}
				else if (mSchedule.IsOCHubRS232Command)
				{
					mSchedule.CommandTab = 1;
					_dialogVM.IsRS232CommandTabChecked = true;
					RS232Cmd_Interval.SelectedIndex = FindSelectedIndex_Command_Interval(mSchedule.CommandInterval);
				}
				else
				{
					mSchedule.CommandTab = 0;
					_dialogVM.IsPreDefineCommandTabChecked = true;
					// Restores the first five stored commands. SetupPredefinedCmd picks the row
					// from each command's own CommandIndex, not from i.
					for (int i = 0; i < 5; i++)
					{
						string commandImageStr = mSchedule.GetType().GetProperty(string.Format("CommandImage{0}", i + 1)).GetValue(mSchedule) as string;
						string commandStr = mSchedule.GetType().GetProperty(string.Format("Command{0}", i + 1)).GetValue(mSchedule) as string;
						SetupPredefinedCmd(s.GetModel().CommandList.ElementAt(i));
					}
					// Turns the stored interval value into the matching interval combo position.
					Command_Interval.SelectedIndex = FindSelectedIndex_Command_Interval(mSchedule.CommandInterval);
				}

				Analytics.TrackEvent("screen", new Dictionary<string, string> { { "name", "EditScheduleDialog.xaml" } });
				// Gives the date picker the current culture so dates show in the local format.
				DatePicker1.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
			}
		}

		public ScheduleDialogVM ResultViewModel
		{
			get
			{
				return _dialogVM;
			}
		}

		/// <summary>
		/// Maps an interval value to its item position in the interval combo boxes: 5, 10, 15, 20,
		/// 30, 60, 120, 180, 240 and 300 give 0 through 9, so 60 gives 5. Any other value,
		/// including 0, gives 0, the same position as 5.
		/// </summary>
		private int FindSelectedIndex_Command_Interval(int i)
		{
			switch (i)
			{
				case 5:
					return 0;
				case 10:
					return 1;
				case 15:
					return 2;
				case 20:
					return 3;
				case 30:
					return 4;
				case 60:
					return 5;
				case 120:
					return 6;
				case 180:
					return 7;
				case 240:
					return 8;
				case 300:
					return 9;
				default:
					break;
			}
			return 0;
		}

		/// <summary>
		/// Adds one Label per input source to each of the five CmdSet2 combos: Content holds the
		/// display text and Tag the write number. The list is created on the first call and kept in
		/// _inptList so SetupPredefinedCmd can find positions in it.
		/// </summary>
		private void InitInputSourceSet()
		{
			if (_inptList == null)
			{
				_inptList = InputSourceEnumerator.CreateInputSourceHeaderList();
			}
			List<InputSourceEnum> localInputs = _inptList;
			for (int i = 1; i <= 5; ++i)
			{
				ComboBox cmb = (ComboBox)FindName(string.Format("Command{0}_CmdSet2", i));
				foreach (InputSourceEnum l in localInputs)
				{
					Label labelContent = new Label();
					labelContent.Content = InputSourceEnumerator.GetString(l);
					labelContent.Tag = InputSourceEnumerator.ConvertWriteNumber(l);
					cmb.Items.Add(labelContent);
				}
			}
		}

		/// <summary>
		/// Fills the dialog view model with the name, date mode index, source selection and tab
		/// flag, then copies up to five stored commands into the command rows. The tab flags are
		/// set before the loop because the loop reads IsRS232CommandTabChecked to choose which row
		/// collection to fill.
		/// </summary>
		private void InitScheduleDialogViewModel(ScheduleVM sch)
		{
			_dialogVM = new ScheduleDialogVM();

			// Schedule Name
			_dialogVM.Name = sch.Title;
			// Schedule Date
			if (sch.ScheduledEvent.GetType() == typeof(OneTimeEvent))
			{
				_dialogVM.DateSettingTypeIndex = 0;
			}
			else if (sch.ScheduledEvent.GetType() == typeof(EveryDayEvent))
			{
				_dialogVM.DateSettingTypeIndex = 1;
			}
			else if (sch.ScheduledEvent.GetType() == typeof(WeeklyEvent))
			{
				_dialogVM.DateSettingTypeIndex = 2;
			}

			// Schedule ComeFrom
			if (sch.ComeFrom != null && sch.ComeFrom.GetType() == typeof(GroupVM))
			{
				_dialogVM.ComeFromObjTypeIndex = 0;
			}
			else if (sch.ComeFrom != null && sch.ComeFrom.GetType() == typeof(DeviceVM))
			{
				_dialogVM.ComeFromObjTypeIndex = 0;
				_dialogVM.SelectedComeFromDevice = (DeviceVM)sch.ComeFrom;
			}
			else if (sch.ComeFrom != null && sch.ComeFrom.GetType() == typeof(GroupTagVM))
			{
				_dialogVM.ComeFromObjTypeIndex = 1;
				_dialogVM.SelectedComeFromGroupTag = (GroupTagVM)sch.ComeFrom;
			}

			// Schedule Command
			if (sch.CustomCommand)
			{
				
				_dialogVM.IsCustomCommandTabChecked = true;
			}
			else if (sch.IsOCHubRS232Command)
			{
				_dialogVM.IsRS232CommandTabChecked = true;
			}
			else
			{
				_dialogVM.IsPreDefineCommandTabChecked = true;
			}

			var data = sch.GetModel();

			for (int i = 0; i < 5; i++)
			{
				// ElementAtOrDefault lets a schedule with fewer than five commands skip the
				// missing slots instead of throwing.
				var d = data.CommandList.ElementAtOrDefault(i);
				if (d == null) continue;

				// Rows go to RS232CommandColle only when the RS232 tab is active; in every other
				// case, predefined included, they go to CustomCommandColle.
				var commandCollection = _dialogVM.IsRS232CommandTabChecked ? _dialogVM.RS232CommandColle : _dialogVM.CustomCommandColle;
				var viewmodel = commandCollection.ElementAt(i);
				viewmodel.CommandIndex = d.CommandIndex;
				viewmodel.CommandName = d.CommandName;
				viewmodel.CommandText = d.CommandStr;
				
				// Looks for an existing choice with both the same name and the same text; a match
				// is selected unchanged.
				bool isCustomCommandContained = false;
				foreach(var singleCmd in viewmodel.CustomCommandSelectColle)
				{
					if(singleCmd.Name == d.CommandName && singleCmd.CommandText == d.CommandStr)
					{
						isCustomCommandContained = true;
						viewmodel.SelectedCustomCommandItem = singleCmd;
						break;
					}
				}

				if(isCustomCommandContained)
				{

				}
				else if(!isCustomCommandContained && d.CommandStr != null && d.CommandStr != "")
				{
					if(d.CommandType == ScheduleVM.CommandType.Custom.ToString())
					{
						viewmodel.CustomCommandSelectColle[0].CommandText = d.CommandStr;
						viewmodel.SelectedCustomCommandItem = viewmodel.CustomCommandSelectColle[0];
					}
					else
					{
						CustomCommandVM newCustomCommand = new CustomCommandVM();
						newCustomCommand.Name = d.CommandName;
						newCustomCommand.CommandText = d.CommandStr;
						viewmodel.CustomCommandSelectColle.Insert(0, newCustomCommand);

						viewmodel.SelectedCustomCommandItem = newCustomCommand;
					}
				}
				else
				{
					// Empty or null command text selects the first choice.
					viewmodel.SelectedCustomCommandItem = viewmodel.CustomCommandSelectColle[0];
				}
			}
		}

		/// <summary>
		/// 載入預定指令的排程資料
		/// </summary>
		/// <param name="data"></param>
		private void SetupPredefinedCmd(ScheduleCommandData data)
		{
			// Restores one predefined command into row CommandIndex + 1. In row 1 each type sits
			// one position lower than in the other rows (Power 0 versus 1, AVMute 1 versus 2,
			// InputSource 2 versus 3, Mute 3 versus 4, Preset 4 versus 5), which matches the
			// offset used in On_Command_Type_SelectionChanged.
			int idx = data.CommandIndex;
			var cmdTypeComb = (ComboBox)FindName(string.Format("Command{0}_Type", idx + 1));
			var cmdSet1Comb = (ComboBox)FindName(string.Format("Command{0}_CmdSet1", idx + 1));
			var cmdSet2Comb = (ComboBox)FindName(string.Format("Command{0}_CmdSet2", idx + 1));
			var cmdSet3Comb = (ComboBox)FindName(string.Format("Command{0}_CmdSet3", idx + 1));
			var cmdtype = ScheduleVM.Convert2CommandType(data.CommandType);

			// A parameter that does not parse leaves parmInt at 0. For the on/off types this
			// selects item 1, while any non-zero value selects item 0.
			int.TryParse(data.CommandParameter, out int parmInt);

			switch (cmdtype)
			{
				case ScheduleVM.CommandType.None:
					cmdTypeComb.SelectedIndex = 0;
					break;

				case ScheduleVM.CommandType.Power:
					cmdTypeComb.SelectedIndex = idx == 0 ? 0 : 1;
					cmdSet1Comb.SelectedIndex = (parmInt != 0) ? 0 : 1;
					break;

				case ScheduleVM.CommandType.Mute:
					cmdTypeComb.SelectedIndex = idx == 0 ? 3 : 4;
					cmdSet1Comb.SelectedIndex = (parmInt != 0) ? 0 : 1;
					break;

				case ScheduleVM.CommandType.AVMute:
					cmdTypeComb.SelectedIndex = idx == 0 ? 1 : 2;
					cmdSet1Comb.SelectedIndex = (parmInt != 0) ? 0 : 1;
					break;

				case ScheduleVM.CommandType.InputSource:
					cmdTypeComb.SelectedIndex = idx == 0 ? 2 : 3;
					// IndexOf returns -1 for a write number not in the list, and setting -1 clears
					// the combo selection.
					var inputIndex = _inptList.IndexOf(InputSourceEnumerator.ConvertWriteNumber(data.CommandParameter));
					cmdSet2Comb.SelectedIndex = inputIndex;
					break;

				case ScheduleVM.CommandType.Preset:
					cmdTypeComb.SelectedIndex = idx == 0 ? 4 : 5;
					// Preset numbers start at 1, so parameter "3" selects item 2.
					cmdSet3Comb.SelectedIndex = parmInt - 1;
					break;
			}
		}

		private void On_Loaded(object sender, RoutedEventArgs e)
		{
			// Replays the checked handler for the tab chosen during construction, so the underline
			// and content grids match the view model once the window has loaded.
			if (_dialogVM.IsPreDefineCommandTabChecked)
				On_RB_PredefinedCmd_Checked(null, null);
			else if (_dialogVM.IsRS232CommandTabChecked)
				On_RB_RS232Cmd_Checked(null, null);
			else
				On_RB_CustomCmd_Checked(null, null);

		}

		private void On_CKB_IsTwentyFourFormat_Click(object sender, RoutedEventArgs e)
		{
			// Applies the 24-hour flag to both the start box and the finish box; a null IsChecked
			// counts as off.
			if (CKB_IsTwentyFourFormat.IsChecked ?? false)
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

		// 下拉式選單 選取行事曆設定類型(單日、每天、每週)時，切換顯示介面
		private void DateSetting_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Disables the combo while the panels switch and enables it again at the end. Index 0
			// shows the date picker, 2 shows the weekly day boxes, 1 shows neither, and any other
			// index changes nothing.
			DateSetting.IsEnabled = false;
			ComboBox o = (sender as ComboBox);
			if (o != null)
			{
				if (o.SelectedIndex == 0)
				{
					WeeklyPanel.Visibility = Visibility.Collapsed;
					DatePicker1.Visibility = Visibility.Visible;
				}	// 選單項目 - 單日
				else if (o.SelectedIndex == 1)
				{
					WeeklyPanel.Visibility = Visibility.Collapsed;
					DatePicker1.Visibility = Visibility.Collapsed;
				}	// 選單項目 - 每天
				else if (o.SelectedIndex == 2)
				{
					WeeklyPanel.Visibility = Visibility.Visible;
					DatePicker1.Visibility = Visibility.Collapsed;
				}   // 選單項目 - 每週
			}
			DateSetting.IsEnabled = true;
		}

		private void On_Command_Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox c = sender as ComboBox;

			if (c == null)
			{
				return;
			}

			// Tag holds the zero-based row number. Row 0 has no empty item, so its selection is
			// shifted by one to reach the shared code. For example, row 0 selecting item 2 gives
			// code 3 (input source), while row 1 selecting item 2 gives code 2.
			int FirstOrSecond = Convert.ToInt32(c.Tag);                 // Convert.ToInt32(c.Tag) 指令數
			int offset = FirstOrSecond == 0 ? 1 : 0;                    // 第幾個DropDownList, 0->第1個, 1->第2個
			int index = c.SelectedIndex + offset;                       // 0 -> 空白 , 1 -> 電源, 2 -> 畫面靜音, 3 轉換輸入, 4 靜音, 5 預設ID
			ComboBox c1 = (ComboBox)FindName(string.Format("Command{0}_CmdSet1", FirstOrSecond + 1));  // 電源控制
			ComboBox c2 = (ComboBox)FindName(string.Format("Command{0}_CmdSet2", FirstOrSecond + 1));  // 第2個DropDownList(輸入源)
			ComboBox c3 = (ComboBox)FindName(string.Format("Command{0}_CmdSet3", FirstOrSecond + 1));  // 預設CID
			if (index == 0)
			{
				// For the empty code, row 0 keeps CmdSet1 visible and the other rows hide it;
				// CmdSet2 and CmdSet3 are hidden in every row.
				c1.Visibility = FirstOrSecond == 0 ? Visibility.Visible : Visibility.Collapsed;
				// 無指令不顯示第2, 第3個DropDownList, 只有第1個DropDownList第1個選項(表示空白)才用到
				c2.Visibility = Visibility.Collapsed;
				c3.Visibility = Visibility.Collapsed;
			}
			else if (index == 1 || index == 2 || index == 4)
			{
				// 開關機 or 靜音 : 用到第1個DropDownList
				c1.Visibility = Visibility.Visible;
				c2.Visibility = Visibility.Collapsed;
				c3.Visibility = Visibility.Collapsed;
			}
			else if (index == 3)
			{
				//If the device or the Group used the PJLink protocol then always treated as an error;
				if (GetSelectedComeFrom()?.GetType() == typeof(DeviceVM))
				{
					DeviceVM device = (DeviceVM)GetSelectedComeFrom();
					IsUsePJLink = device.IsUsePJLink;
				}

				if (IsUsePJLink)
				{
					string warning = (string)Application.Current.FindResource("str_NotSupport");
					MessageDialog.Show(warning);
					c.SelectedIndex = 0;
					return;
				}

				c1.Visibility = Visibility.Collapsed;
				c2.Visibility = Visibility.Visible;
				c3.Visibility = Visibility.Collapsed;
			}
			else if (index == 5)
			{
				c1.Visibility = Visibility.Collapsed;
				c2.Visibility = Visibility.Collapsed;
				c3.Visibility = Visibility.Visible;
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

		private void On_BTN_Cancel_Click(object sender, RoutedEventArgs e)
		{
			// Leaves IsOkCancle false, so the caller should disregard scheduledEvent.
			IsOkCancle = false;
			Close();
		}

		// 點選按鈕 - 完成  
		private void On_BTN_Add_Click(object sender, RoutedEventArgs e)
		{
			// Disables the button while validation runs; every early return turns it back on
			// before leaving.
			BTN_Add.IsEnabled = false;
			Console.WriteLine(DateSetting.SelectedIndex);
			Console.WriteLine(DatePicker1.SelectedDate);

			int hour = TimeBox.HoursValue;
			int min = TimeBox.MinutesValue;
			// Compares start and finish as times of day. 09:30 to 09:00 gives a negative
			// difference and equal times give zero, and both are rejected only when repeat is on.
			TimeSpan start = new TimeSpan(TimeBox.HoursValue, TimeBox.MinutesValue, 0);
			TimeSpan end = new TimeSpan(TBOX_FinishTime.HoursValue, TBOX_FinishTime.MinutesValue, 0);
			TimeSpan diff = end - start;

			// 如果有勾選排程可重複執行
			if (diff <= TimeSpan.Zero && (CKB_Repeat.IsChecked ?? false))
			{
				// 顯示訊息, 結束時間需大於開始時間
				string warning = (string)Application.Current.FindResource("str_EndTimeShouldBeGreaterThanStartTime");
				MessageDialog.Show(warning);
				BTN_Add.IsEnabled = true;
				return;
			}
			// 如果使用者沒打排程的名稱
			if(TXTBOX_Title.Text == "")
			{
				// 顯示訊息, 尚未輸入排程名稱
				string warning = (string)Application.Current.FindResource("str_ErrorEmptyTitle");
				MessageDialog.Show(warning);
				BTN_Add.IsEnabled = true;
				return;
			}
			// 如果沒有選擇裝置或裝置群組存取
			if (!CheckComeFrom())
			{
				// 顯示訊息, 尚未選擇裝置或裝置群組
				string warning = (string)Application.Current.FindResource("str_ErrorEmptyComeFrom");
				MessageDialog.Show(warning);
				BTN_Add.IsEnabled = true;
				return;
			}

			// For a one-time schedule, the date plus the start and finish times form two moments.
			// With repeat on, only the finish moment must not be past; without repeat, the start
			// moment must not be past. At 10:00 on the chosen day, a 09:00–11:00 schedule passes
			// only with repeat on.
			if (DateSetting.SelectedIndex == 0)
			{
				if (DatePicker1.SelectedDate == null)
				{
					// 顯示錯誤訊息 - 必須設定比現在時間晚的排程
					string warning = (string)Application.Current.FindResource("str_ErrorAddScheduleEarlier");
					MessageDialog.Show(warning);
					BTN_Add.IsEnabled = true;
					return;
				}

				DateTime newDatetime = new DateTime(
					DatePicker1.SelectedDate.Value.Year,
					DatePicker1.SelectedDate.Value.Month,
					DatePicker1.SelectedDate.Value.Day,
					TimeBox.HoursValue, TimeBox.MinutesValue, 0);

				DateTime endTime = new DateTime(
					DatePicker1.SelectedDate.Value.Year,
					DatePicker1.SelectedDate.Value.Month,
					DatePicker1.SelectedDate.Value.Day,
					TBOX_FinishTime.HoursValue, TBOX_FinishTime.MinutesValue, 0);

				if (CKB_Repeat.IsChecked ?? false)
				{
					if (DateTime.Compare(endTime, DateTime.Now) < 0)
					{
						string warning = (string)Application.Current.FindResource("str_ErrorAddScheduleEarlier");
						MessageDialog.Show(warning);
						BTN_Add.IsEnabled = true;
						return;
					}
				}
				else if (DateTime.Compare(newDatetime, DateTime.Now) < 0)
				{
					string warning = (string)Application.Current.FindResource("str_ErrorAddScheduleEarlier");
					MessageDialog.Show(warning);
					BTN_Add.IsEnabled = true;
					return;
				}

				scheduledEvent = new OneTimeEvent()
				{
					Date = newDatetime,
					Hours = TimeBox.HoursValue,
					Minutes = TimeBox.MinutesValue
				};
			}
			else if (DateSetting.SelectedIndex == 2)
			{				
				// 如果排程類型是每週，就要檢查有無確實勾選一週中的哪一天或是幾天
				bool hasWeekday = true;
				// hasWeekday starts true and the first checked day clears it, so true here means
				// no day is selected.
				foreach (CheckBox day in WeeklyPanel.Children) { if (day.IsChecked.Value == true) { hasWeekday = false; break; } }
				if (hasWeekday)
				{
					// 顯示訊息, 需確實選擇排成於一週中的哪一天或哪幾天
					string warning = (string)Application.Current.FindResource("str_ErrorNoWeeklyDay");
					MessageDialog.Show(warning);
					BTN_Add.IsEnabled = true;
					return;
				}

				scheduledEvent = new WeeklyEvent()
				{
					Hours = TimeBox.HoursValue,
					Minutes = TimeBox.MinutesValue
				};
				// Copies the days by child position 0 to 6, the same order the constructor uses to
				// load them.
				for (int i = 0; i < 7; ++i)
				{
					(scheduledEvent as WeeklyEvent).Days[i] = (WeeklyPanel.Children[i] as CheckBox).IsChecked.Value;
				}
			}
			else if (DateSetting.SelectedIndex == 1)   // 排成類型如果是 "每天"
			{
				scheduledEvent = new EveryDayEvent()
				{
					Hours = TimeBox.HoursValue,
					Minutes = TimeBox.MinutesValue
				};
			}
			else
			{
				// Reached for any date mode index other than 0, 1 or 2.
				string warning = (string)Application.Current.FindResource("str_ErrorUnknown");
				MessageDialog.Show(warning);
				BTN_Add.IsEnabled = true;
				return;
			}

			System.Console.WriteLine(TimeBox.HoursValue.ToString() + ":" + TimeBox.MinutesValue.ToString() + ":" + 0.ToString());
			// The predefined tab gets no validation here; its selections are only written to the
			// console. The interval item is cast to Label to read its content.
			if(RB_PredefinedCmd.IsChecked ?? false)
			{
				Console.WriteLine(string.Format("{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}"
					, Command1_Type.SelectedIndex, Command1_CmdSet1.SelectedIndex, Command1_CmdSet2.SelectedIndex
					, Command2_Type.SelectedIndex, Command2_CmdSet1.SelectedIndex, Command2_CmdSet2.SelectedIndex
					, Command3_Type.SelectedIndex, Command3_CmdSet1.SelectedIndex, Command3_CmdSet2.SelectedIndex, (Command_Interval.SelectedItem as Label).Content));
			}
			else if (RB_RS232Cmd.IsChecked ?? false)
			{
				// Any row whose selected choice has non-empty text that fails
				// CheckCommandFormatError blocks saving. Rows with empty text are skipped. The
				// custom tab below applies the same rule to its own collection.
				bool commandError = false;
				foreach(var cmd in _dialogVM.RS232CommandColle)
				{
					if(cmd.SelectedCustomCommandItem.CommandText != "" && cmd.SelectedCustomCommandItem.CheckCommandFormatError() == true)
					{
						commandError = true;
						break;
					}
				}
				if (commandError)
				{
					// 顯示錯誤訊息 - 指令格式錯誤
					string warning = (string)Application.Current.FindResource("str_WrongCommandFormat");
					MessageDialog.Show(warning);
					BTN_Add.IsEnabled = true;
					return;
				}
			}
			else if (RB_CustomCmd.IsChecked ?? false)
			{
				bool commandError = false;
				foreach (var cmd in _dialogVM.CustomCommandColle)
				{
					if (cmd.SelectedCustomCommandItem.CommandText != "" && cmd.SelectedCustomCommandItem.CheckCommandFormatError() == true)
					{
						commandError = true;
						break;
					}
				}
				if (commandError)
				{
					// 顯示錯誤訊息 - 指令格式錯誤
					string warning = (string)Application.Current.FindResource("str_WrongCommandFormat");
					MessageDialog.Show(warning);
					BTN_Add.IsEnabled = true;
					return;
				}
			}
			else
			{
				string warning = (string)Application.Current.FindResource("str_ErrorUnknown");
				MessageDialog.Show(warning);
				BTN_Add.IsEnabled = true;
				return;
			}

			// Success path: mark the dialog as confirmed, re-enable the button, then close so the
			// caller can read scheduledEvent and ResultViewModel.
			IsOkCancle = true;
			BTN_Add.IsEnabled = true;
			Close();
		}

		private void On_RB_PredefinedCmd_Checked(object sender, RoutedEventArgs e)
		{
			// The predefined and custom handlers switch the two content grids. The RS232 handler
			// below only moves the underline and leaves the grids as they are.
			AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_PredefinedCmd);
			GD_PredefinedCmdTabContent.Visibility = Visibility.Visible;
			GD_CustomCmdTabContent.Visibility = Visibility.Collapsed;
		}

		private void On_RB_RS232Cmd_Checked(object sender, RoutedEventArgs e)
		{
			AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_RS232Cmd);
		}

		private void On_RB_CustomCmd_Checked(object sender, RoutedEventArgs e)
		{
			AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_CustomCmd);
			GD_PredefinedCmdTabContent.Visibility = Visibility.Collapsed;
			GD_CustomCmdTabContent.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Returns true when non-empty text parses as neither an RS232 command line nor a PJLink
		/// command, and moves focus to that box. A null box or empty text counts as no error.
		/// </summary>
		private bool IsCustomCommandError(TextBox txtboxCommand)
		{
			if (txtboxCommand == null) return false;

			bool isCommandError = false;
			if (txtboxCommand.Text != "")
			{
				// Check it is rs232 command or pjlink command
				if (AsyncRS232.TryParseCommandLine(txtboxCommand.Text) == false
					&& PJLinkCommand.TryParseCommandLine(txtboxCommand.Text) == null
					)
				{
					// Neither RS232 nor PJLink
					isCommandError = true;
					txtboxCommand.Focus();
				}
			}
			return isCommandError;
		}

		public void AnimateTabHeaderChanged(Rectangle tabLine, TextBlock tabHeader)
		{
			// Returns early when an element is still null, for example if a handler fires before
			// InitializeComponent has finished.
			if (tabLine == null || tabHeader == null || GD_CmdSetting == null) return;
			// Sizes the underline to the header, then animates X on a new TranslateTransform over
			// 0.5 seconds. The animation runs from the line's position to the header's position,
			// both measured relative to GD_CmdSetting.
			tabLine.Width = tabHeader.ActualWidth;
			var tabLinePoint = tabLine.GetPosition(GD_CmdSetting);
			var tabHeaderPoint = tabHeader.GetPosition(GD_CmdSetting);

			var animDuration = TimeSpan.FromSeconds(0.5);
			TranslateTransform aniTrans = new TranslateTransform();
			tabLine.RenderTransform = aniTrans;
			DoubleAnimationUsingKeyFrames translateAni = new DoubleAnimationUsingKeyFrames();
			EasingDoubleKeyFrame firstFrame = new EasingDoubleKeyFrame()
			{
				EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseInOut },
				KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0)),
				Value = tabLinePoint.X,
			};
			EasingDoubleKeyFrame secondFrame = new EasingDoubleKeyFrame()
			{
				EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseOut, Exponent = 3.0},
				KeyTime = KeyTime.FromTimeSpan(animDuration),
				Value = tabHeaderPoint.X,
			};
			translateAni.KeyFrames.Add(firstFrame);
			translateAni.KeyFrames.Add(secondFrame);

			aniTrans.BeginAnimation(TranslateTransform.XProperty, translateAni);
		}

		private void On_CKB_Repeat_Click(object sender, RoutedEventArgs e)
		{
			// Shows the tilde and finish-time box only for repeating schedules, which matches the
			// finish-time check in On_BTN_Add_Click.
			if (CKB_Repeat.IsChecked ?? false)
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

		private bool CheckComeFrom()
		{
			// Source index 0 needs a selected device; any other index needs a selected group tag.
			if(CMB_ComeFrom.SelectedIndex == 0)
			{
				if(CMB_Device.SelectedItem == null)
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

		public object GetSelectedComeFrom()
		{
			// Uses the same branches as CheckComeFrom, but returns the ComeFrom field instead of
			// failing when nothing is selected.
			if(CMB_ComeFrom.SelectedIndex == 0)
			{
				if (CMB_Device.SelectedItem == null)
				{
					return ComeFrom;
				}
				return CMB_Device.SelectedItem;
			}
			else
			{
				if (CMB_GroupTag.SelectedItem == null)
				{
					return ComeFrom;
				}
				return CMB_GroupTag.SelectedItem;
			}

		}

		private void On_WeekCheckBox_Clicked(object sender, RoutedEventArgs e)
		{
			CheckBox checkbox = sender as CheckBox;
			// A summary box pushes its state to its days: children 0 and 6 take the weekends value
			// and 1 to 5 the weekdays value.
			if(checkbox == CKB_Weekdays || checkbox == CKB_Weekends) // 假如是星期選擇的總選框
			{
				for(int i = 0; i < 7; i++)
				{
					if (i == 0 || i == 6) (WeeklyPanel.Children[i] as CheckBox).IsChecked = CKB_Weekends.IsChecked;
					else (WeeklyPanel.Children[i] as CheckBox).IsChecked = CKB_Weekdays.IsChecked;
				}
			}
			else // for 假如是單獨的某天
			{
				// A single day click recomputes the summaries. If days 0 and 6 are both checked,
				// weekends is set and weekdays is left unchanged. Otherwise weekends is cleared
				// and weekdays is set to whether all of days 1 to 5 are checked.
				List<bool> diff = new List<bool>();
				for (int i = 0; i < 7; i++)
				{
					diff.Add((WeeklyPanel.Children[i] as CheckBox).IsChecked.Value);
				}
				if (diff[0] == true && diff[6] == true){
					CKB_Weekends.IsChecked = true;
				}
				else
				{
					CKB_Weekends.IsChecked = false;
					bool weekdays = true;
					for (int i = 1; i < 6; i++)
					{
						if (diff[i] == false)
						{
							weekdays = false;
							break;
						}
					}
					CKB_Weekdays.IsChecked = weekdays;
				}
			}
		}

		private void RB_PredefinedCmd_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			// Re-runs the underline animation for the active tab when the tab header changes size,
			// because the width and position the underline copies depend on layout.
			if(_dialogVM.IsCustomCommandTabChecked)
			{
				AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_CustomCmd);
			}
			else if(_dialogVM.IsPreDefineCommandTabChecked)
			{
				AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_PredefinedCmd);
			}
			else if(_dialogVM.IsRS232CommandTabChecked)
			{
				AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_RS232Cmd);
			}
		}

		private void On_RB_RS232Cmd_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// Re-runs the underline animation for the active tab when the RS232 tab header's
			// visibility changes, since that changes the header layout.
			if (_dialogVM.IsCustomCommandTabChecked)
			{
				AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_CustomCmd);
			}
			else if (_dialogVM.IsPreDefineCommandTabChecked)
			{
				AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_PredefinedCmd);
			}
			else if (_dialogVM.IsRS232CommandTabChecked)
			{
				AnimateTabHeaderChanged(RT_TabHeaderUnderLine, TXT_RS232Cmd);
			}
		}
	}

}
