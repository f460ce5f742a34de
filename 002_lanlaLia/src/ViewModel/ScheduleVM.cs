/*
 * Binds one schedule record to WPF views and converts the schedule's stored data into display
 * text. Most properties write straight through to the wrapped ScheduleModel and raise change
 * notifications, including for the derived text properties that depend on them. When built from an
 * existing model, it first maps legacy image paths to the current icon set and then, if the model
 * has no command list yet, builds one from the five legacy command slots. UpdateStatus works out
 * whether the schedule is expired, pending or due by checking the owning group, tag or device and
 * the event's timing. The Edit and Delete commands pass a key and this instance to a callback that
 * the owner assigns.
 */
using System;
using System.Collections.Generic;
using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.UIClass;
using System.Windows;

namespace lanlaLia.ViewModel {
	/// <summary>
	/// ViewModel for schedule, which only binds model data excluding status information.
	/// </summary>
	public class ScheduleVM : ViewModelBase {
		/// <summary>
		/// The enum names double as the stored CommandType strings in ScheduleCommandData, so
		/// renaming a member changes what is written and what Convert2CommandType accepts.
		/// </summary>
		public enum CommandType {
			None = 0, Power, InputSource, Mute, AVMute, Preset, Custom
		}
		/// <summary>
		/// Matches the text against each enum name exactly and with case. Unknown text or null
		/// falls back to None; for example "Mute" gives Mute, but "mute" gives None.
		/// </summary>
		public static CommandType Convert2CommandType(String cmdType) {
			foreach (CommandType c in Enum.GetValues(typeof(CommandType))) {
				if (c.ToString() == cmdType) {
					return c;
				}
			}
			return CommandType.None;
		}

		/// <summary>
		/// Image file path key based on reloaded design for user-defined buttons
		/// </summary>
		public const String image_poweron = "/LAN_icon_23/ic_poweron_01.svg";
		public const String image_poweroff = "/LAN_icon_23/ic_poweroff_01.svg";
		public const String image_input = "/LAN_icon_23/ic_input_01.svg";
		public const String image_muteon = "/LAN_icon_23/ic_mute_01.svg";
		public const String image_muteoff = "/LAN_icon_23/ic_unmute_01.svg";
		public const String image_avmuteon = "/LAN_icon_23/ic_AVmute_01.svg";
		public const String image_avmuteoff = "/LAN_icon_23/ic_AVunmute_01.svg";
		public const String image_preset = "/LAN_icon_23/ic_preset_01.svg";

		// Image file pather key based on Fresh design for user-defined buttons
		private const String image_poweron_old = "images/P19.png";
		private const String image_poweroff_old = "images/P20.png";
		private const String image_input_old = "images/P21.png";
		private const String image_muteon_old = "images/P22.png";
		private const String image_muteoff_old = "images/P24.png";
		private const String image_avmuteon_old = "images/P23.png";
		private const String image_avmuteoff_old = "images/P25.png";
		/// <summary>
		/// Maps each legacy image path to its current path. It is built lazily by
		/// ReplaceOldCommadImage and there is one per instance.
		/// </summary>
		private Dictionary<String, String> _oldImageMapTable;

		private ScheduleModel _model;
		private String _deviceName;
		private object _comeFrom;
		private Boolean _isChecked;
		private string _calendarEventTimeText;
		private string _calendarEventTime;
		private Boolean _calendarEventEnable;
		/// <summary>
		/// Kept only on the view model and not in ScheduleModel, so every constructor resets it to
		/// 0.
		/// </summary>
		private Int32 _taskToken;
		private Int32 _scheduleStatus;

		/// <summary>
		/// A new schedule starts with an empty command list, so RepleaceOldCommandProperty would
		/// never rebuild it from the legacy slots.
		/// </summary>
		public ScheduleVM() {
			_model = new ScheduleModel();
			_taskToken = 0;
			_model.CommandList = new List<ScheduleCommandData>();
		}
		/// <summary>
		/// The order matters: images are mapped to the current paths first, because the
		/// command-list conversion compares CommandImage values against the current image
		/// constants.
		/// </summary>
		public ScheduleVM(ScheduleModel model) {
			_model = model;
			_taskToken = 0;
			ReplaceOldCommadImage();
			RepleaceOldCommandProperty();
		}
		/// <summary>
		/// This overload does not run the legacy image or command-list conversion. Setting ComeFrom
		/// here also writes the owner reference into the model.
		/// </summary>
		public ScheduleVM(string deviceName, ScheduleModel model, object comefrom) {
			_model = model;
			_taskToken = 0;
			DeviceName = deviceName;
			ComeFrom = comefrom;
		}



		public Boolean IsChecked {
			get { return _isChecked; }
			set { _isChecked = value; RaisePropertyChanged("IsChecked"); }
		}

		public String Title {
			get { return _model.Title; }
			set { _model.Title = value; RaisePropertyChanged("Title"); }
		}

		public String DeviceName {
			get { return _deviceName; }
			set {
				_deviceName = value;
				RaisePropertyChanged("DeviceName");
			}
		}
		public int ref_id {
			get { return _model.ref_id; }
			set { _model.ref_id = value; RaisePropertyChanged("ref_id"); }
		}
		public Boolean Enable {
			get { return _model.Enable; }
			set {
				_model.Enable = value;
				RaisePropertyChanged("Enable");
			}
		}
		public Boolean CalendarEventEnable {
			get { return _calendarEventEnable; }
			set { _calendarEventEnable = value;
				RaisePropertyChanged("CalendarEventEnable");
			}
		}
		public object ComeFrom {
			get { return _comeFrom; }
			set {
				_comeFrom = value;
				// Serialization doesn't support to cover object type.
				// Convert to string type instead.
				if (_comeFrom.GetType()==typeof(GroupVM)) {
					_model.Comefrom = (_comeFrom as GroupVM).GetModel();
				}
				else if (_comeFrom.GetType() == typeof(DeviceVM)) {
					_model.Comefrom = (_comeFrom as DeviceVM).GetModel();
				}
				else if (_comeFrom.GetType() == typeof(GroupTagVM)) {
					// For a tag group only its ID is stored. The checks use the exact runtime
					// type, so a derived or other type leaves the model's Comefrom unchanged.
					_model.Comefrom = (_comeFrom as GroupTagVM).GetModel().ID;
				}
				RaisePropertyChanged("ComeFrom");
			}
		}
		public String CheckedTime {
			get { return _model.CheckedTime; }
			set { _model.CheckedTime = value; RaisePropertyChanged("CheckedTime"); }
		}
		/// <summary>
		/// The display strings are computed from the event's runtime type, so they are notified
		/// whenever the event object is replaced.
		/// </summary>
		public Object ScheduledEvent {
			get { return _model.ScheduledEvent; }
			set { _model.ScheduledEvent = value;
				RaisePropertyChanged("EventType");
				RaisePropertyChanged("LocaleCheckedTime");
				RaisePropertyChanged("CalendarEventTimeText");
				RaisePropertyChanged("CalendarEventTime");
			}
		}
		/// <summary>
		/// Plain auto-property with no change notification and no backing value in the model.
		/// </summary>
		public Int32 CommandTab { get; set; }
		public String Command1 {
			get { return _model.Command1; }
			set { _model.Command1 = value; RaisePropertyChanged("Command1"); RaisePropertyChanged("LocaleCommand1"); }
		}
		public String CommandImage1 {
			get { return _model.CommandImage1; }
			set {
				_model.CommandImage1 = value;
				RaisePropertyChanged("CommandImage1");
				RaisePropertyChanged("LocaleCommand1");
			}
		}
		public String Command2 {
			get { return _model.Command2; }
			set { _model.Command2 = value; RaisePropertyChanged("Command2"); RaisePropertyChanged("LocaleCommand2"); }
		}
		public String CommandImage2 {
			get { return _model.CommandImage2; }
			set {
				_model.CommandImage2 = value;
				RaisePropertyChanged("CommandImage2");
				RaisePropertyChanged("LocaleCommand2");
			}
		}
		public String Command3 {
			get { return _model.Command3; }
			set { _model.Command3 = value; RaisePropertyChanged("Command3"); RaisePropertyChanged("LocaleCommand3"); }
		}
		public String CommandImage3 {
			get { return _model.CommandImage3; }
			set {
				_model.CommandImage3 = value;
				RaisePropertyChanged("CommandImage3");
				RaisePropertyChanged("LocaleCommand3");
			}
		}
		/// <summary>
		/// Slots 4 and 5 raise notifications only when the value actually changes, while slots 1 to
		/// 3 raise them on every assignment.
		/// </summary>
		public String Command4 {
			get { return _model.Command4; }
			set {
				if (_model.Command4 != value) {
					_model.Command4 = value;
					RaisePropertyChanged("Command4");
					RaisePropertyChanged("LocaleCommand4");
				}
			}
		}
		public String CommandImage4 {
			get { return _model.CommandImage4; }
			set {
				if (_model.CommandImage4 != value) {
					_model.CommandImage4 = value;
					RaisePropertyChanged("CommandImage4");
					RaisePropertyChanged("LocaleCommand4");
				}
			}
		}
		public String Command5 {
			get { return _model.Command5; }
			set {
				if (_model.Command5 != value) {
					_model.Command5 = value;
					RaisePropertyChanged("Command5");
					RaisePropertyChanged("LocaleCommand5");
				}
			}
		}
		public String CommandImage5 {
			get { return _model.CommandImage5; }
			set {
				if (_model.CommandImage5 != value) {
					_model.CommandImage5 = value;
					RaisePropertyChanged("CommandImage5");
				}
			}
		}
		public Boolean CustomCommand {
			get { return _model.CustomCommand; }
			set {
				_model.CustomCommand = value;
				RaisePropertyChanged("CustomCommand");
			}
		}
		// For OCHub schedule
		public Boolean IsOCHubRS232Command {
			get { return _model.IsOCHubRS232Command; }
			set {
				if (_model.IsOCHubRS232Command != value) {
					_model.IsOCHubRS232Command = value;
					RaisePropertyChanged("IsOCHubRS232Command");
				}
			}
		}
		public Int32 CommandInterval {
			// In sec
			get { return _model.CommandInterval; }
			set {
				_model.CommandInterval = value;
				RaisePropertyChanged("CommandInterval");
			}
		}
		/// <summary>
		/// Picks a format by the event's exact runtime type. A one-time event shows its full date
		/// and time. A weekly event shows its selected day names and then the time. An every-day
		/// event shows only the time. Any other type returns the literal "Exception!".
		/// </summary>
		public String LocaleCheckedTime {
			get {
				Type type = this.ScheduledEvent.GetType();
				if (type == typeof(OneTimeEvent)) {
					String time = "";
					var scheduledEvent = this.ScheduledEvent as OneTimeEvent;
					time = CulturesHelper.GetLocalDateTimeFormat(scheduledEvent.Date, true, IsShowTwentyFourFormat, false);
					return time;
				} else if (type == typeof(WeeklyEvent)) {
					var scheduledEvent = this.ScheduledEvent as WeeklyEvent;
					String time = "";
					String days = "";
					// Days is indexed Sunday first, following the same 0–6 order as GetDayOfWeek.
					// Each selected day is followed by a comma; for example, Monday and Friday
					// give "Monday,Friday," in the current language's resource strings.
					for (int idx = 0; idx < 7; idx++) {
						if (scheduledEvent.Days[idx]) {
							switch (idx) {
								case 0:
									days += (string)Application.Current.FindResource("str_Sunday") + ",";
									break;
								case 1:
									days += (string)Application.Current.FindResource("str_Monday") + ",";
									break;
								case 2:
									days += (string)Application.Current.FindResource("str_Tuesday") + ",";
									break;
								case 3:
									days += (string)Application.Current.FindResource("str_Wednesday") + ",";
									break;
								case 4:
									days += (string)Application.Current.FindResource("str_Thursday") + ",";
									break;
								case 5:
									days += (string)Application.Current.FindResource("str_Friday") + ",";
									break;
								case 6:
									days += (string)Application.Current.FindResource("str_Saturday") + ",";
									break;
							}
						}
					}
					time = days + " ";
					// Today's date is used only as a carrier so that the hours and minutes can be
					// formatted with the culture-aware time helper.
					DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, scheduledEvent.Hours, scheduledEvent.Minutes, 0);
					return time + CulturesHelper.GetLocalTimeFormat(dt, IsShowTwentyFourFormat, false);
				} else if (type == typeof(EveryDayEvent)) {
					var scheduledEvent = this.ScheduledEvent as EveryDayEvent;
					DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, scheduledEvent.Hours, scheduledEvent.Minutes, 0);
					String time = CulturesHelper.GetLocalTimeFormat(dt, IsShowTwentyFourFormat, false);

					return time;
				} else {
					return "Exception!";
				}
			}
		}
		/// <summary>
		/// Returns an empty string for any event type other than the three known ones.
		/// </summary>
		public String EventType {
			get {
				Type type = this.ScheduledEvent.GetType();
				String eventType = "";
				if (type == typeof(OneTimeEvent)) {
					eventType = (string)Application.Current.FindResource("str_SpecifiedDate");
				} else if (type == typeof(WeeklyEvent)) {
					eventType = (string)Application.Current.FindResource("str_Weekly");
				} else if (type == typeof(EveryDayEvent)) {
					eventType = (string)Application.Current.FindResource("str_EveryDay");
				}
				return eventType;
			}
		}
		/// <summary>
		/// Returns "N/A" when the slot's command text is null or empty. For custom or RS232
		/// schedules the raw command text is shown. Otherwise the localized label is looked up from
		/// the slot's image path, and an unknown image also gives "N/A". The other four slots
		/// follow the same logic.
		/// </summary>
		public String LocaleCommand1 {
			get {
				string cmd = "N/A";
				if (_model.Command1 == null || _model.Command1 == "") return cmd;
				if (_model.CustomCommand || _model.IsOCHubRS232Command) {
					cmd = _model.Command1;
                } else {
					cmd = LocaleCommand(_model.CommandImage1);
				}
				return cmd;
			}
		}
		public String LocaleCommand2 {
			get {
				string cmd = "N/A";
				if (_model.Command2 == null || _model.Command2 == "") return cmd;
				if (_model.CustomCommand || _model.IsOCHubRS232Command) {
					cmd = _model.Command2;
                } else {
					cmd = LocaleCommand(_model.CommandImage2);
				}
				return cmd;
			}
		}
		public String LocaleCommand3 {
			get {
				string cmd = "N/A";
				if (_model.Command3 == null || _model.Command3 == "") return cmd;
				if (_model.CustomCommand || _model.IsOCHubRS232Command) {
					cmd = _model.Command3;
				} else {
					cmd = LocaleCommand(_model.CommandImage3);
				}
				return cmd;
			}
		}
		public string LocaleCommand4 {
			get {
				string cmd = "N/A";
				if (_model.Command4 == null || _model.Command4 == "") return cmd;
				if (_model.CustomCommand || _model.IsOCHubRS232Command) {
					cmd = _model.Command4;
				} else {
					cmd = LocaleCommand(_model.CommandImage4);
				}
				return cmd;
			}
		}
		public string LocaleCommand5 {
			get {
				string cmd = "N/A";
				if (_model.Command5 == null || _model.Command5 == "") return cmd;
				if (_model.CustomCommand || _model.IsOCHubRS232Command) {
					cmd = _model.Command5;
				} else {
					cmd = LocaleCommand(_model.CommandImage5);
				}
				return cmd;
			}
		}
		/// <summary>
		/// Each time-of-day string depends on this flag, so all of them are re-notified so that
		/// bound views reformat.
		/// </summary>
		public Boolean IsShowTwentyFourFormat {
			get { return _model.IsShowTwentyFourFormat; }
			set {
				_model.IsShowTwentyFourFormat = value;
				RaisePropertyChanged("IsShowTwentyFourFormat");
				RaisePropertyChanged("CalendarEventTimeText");
				RaisePropertyChanged("CalendarEventTime");
				RaisePropertyChanged("LocaleCheckedTime");
			}
		}
		public Boolean IsRepeat {
			get { return _model.IsRepeat; }
			set {
				if (_model.IsRepeat != value) {
					_model.IsRepeat = value;
					RaisePropertyChanged("IsRepeat");
				}
			}
		}
		public TimeSpan FinishTime {
			get { return _model.FinishTime; }
			set {
				if (_model.FinishTime != value) {
					_model.FinishTime = value;
					RaisePropertyChanged("FinishTime");
				}
			}
		}
		/// <summary>
		/// Produces a four-digit, zero-padded hours-and-minutes key; for example, 9 h 5 min gives
		/// "0905". For an unrecognised event type, the value last computed for this instance is
		/// returned.
		/// </summary>
		public String CalendarEventTime {
			get {
				Type type = this.ScheduledEvent.GetType();
				if (type == typeof(OneTimeEvent)) {
					var scheduledEvent = this.ScheduledEvent as OneTimeEvent;
					_calendarEventTime = String.Format(String.Format("{0:00}{1:00}", scheduledEvent.Hours, scheduledEvent.Minutes));
				} else if (type == typeof(WeeklyEvent)) {
					var scheduledEvent = this.ScheduledEvent as WeeklyEvent;
					DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, scheduledEvent.Hours, scheduledEvent.Minutes, 0);
					_calendarEventTime = String.Format(String.Format("{0:00}{1:00}", scheduledEvent.Hours, scheduledEvent.Minutes));
				} else if (type == typeof(EveryDayEvent)) {
					var scheduledEvent = this.ScheduledEvent as EveryDayEvent;
					DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, scheduledEvent.Hours, scheduledEvent.Minutes, 0);
					_calendarEventTime = String.Format(String.Format("{0:00}{1:00}", scheduledEvent.Hours, scheduledEvent.Minutes));
				}
				return _calendarEventTime;
			}
		}
		/// <summary>
		/// Returns only the time of day, without the date, even for one-time events. As with
		/// CalendarEventTime, an unrecognised event type returns the previously cached text.
		/// </summary>
		public String CalendarEventTimeText {
			get {
				Type type = this.ScheduledEvent.GetType();
				if (type == typeof(OneTimeEvent)) {
					var scheduledEvent = this.ScheduledEvent as OneTimeEvent;
					_calendarEventTimeText = CulturesHelper.GetLocalTimeFormat(scheduledEvent.Date, IsShowTwentyFourFormat, false);
				}
				else if (type == typeof(WeeklyEvent)) {
					var scheduledEvent = this.ScheduledEvent as WeeklyEvent;
					DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, scheduledEvent.Hours, scheduledEvent.Minutes, 0);
					_calendarEventTimeText = CulturesHelper.GetLocalTimeFormat(dt, IsShowTwentyFourFormat, false);
				}
				else if (type == typeof(EveryDayEvent)) {
					var scheduledEvent = this.ScheduledEvent as EveryDayEvent;
					DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, scheduledEvent.Hours, scheduledEvent.Minutes, 0);
					_calendarEventTimeText = CulturesHelper.GetLocalTimeFormat(dt, IsShowTwentyFourFormat, false);
				}

				return _calendarEventTimeText;
			}
		}

		/// <summary>
		/// The first read of an unset (MinValue) creation time stamps the model with the current
		/// time, without raising a notification, so later reads return that same value.
		/// </summary>
		public DateTime CreateTime {
			get {
				if (_model.CreateTime == DateTime.MinValue) {
					_model.CreateTime = DateTime.Now;
				}
				return _model.CreateTime;
			}
			set {
				if (_model.CreateTime != value) {
					_model.CreateTime = value;
					RaisePropertyChanged("CreateTime");
				}
			}
		}

		public Int32 TaskToken {
			get { return _taskToken; }
			set {
				if (_taskToken != value) {
					_taskToken = value;
					RaisePropertyChanged("TaskToken");
				}
			}
		}
		// 0: out of date, 1: preparing to execute, 2: ready to execute
		public Int32 ScheduleStatus {
			get { return _scheduleStatus; }
			set {
				_scheduleStatus = value;
				RaisePropertyChanged("ScheduleStatus");
			}
		}

		/// <summary>
		/// To return localizaed string of command for showing in scheduler table.
		/// </summary>
		/// <param name="image"></param>
		/// <returns></returns>
		public String LocaleCommand(String image) {
			switch (image) {
			case ScheduleVM.image_poweron:
				return (string)Application.Current.FindResource("str_PowerOn");
			case ScheduleVM.image_poweroff:
				return (string)Application.Current.FindResource("str_PowerOff");
			case ScheduleVM.image_input:
				return (string)Application.Current.FindResource("str_InputSource");
			case ScheduleVM.image_muteon:
				return (string)Application.Current.FindResource("str_MuteOn");
			case ScheduleVM.image_muteoff:
				return (string)Application.Current.FindResource("str_MuteOff");
			case ScheduleVM.image_avmuteon:
				return (string)Application.Current.FindResource("str_AVMuteOn");
			case ScheduleVM.image_avmuteoff:
				return (string)Application.Current.FindResource("str_AVMuteOff");
			case ScheduleVM.image_preset:
				return (string)Application.Current.FindResource("str_Preset");
			default:
				return "N/A";
			}
		}

		/// <summary>
		/// Asks the owning group, tag group or device whether this schedule is enabled, using an
		/// exact runtime-type match. Any other owner type leaves isEnable false, which makes the
		/// status 0.
		/// </summary>
		public void UpdateStatus(Object targetObj) {
			Boolean isEnable = false;
			if (targetObj.GetType() == typeof(GroupVM)) {
				GroupVM gviewModel = (GroupVM)targetObj;
				isEnable = gviewModel.IsScheduleEnabled(this);
			}
			else if (targetObj.GetType() == typeof(GroupTagVM)) {
				GroupTagVM gviewModel = (GroupTagVM)targetObj;
				isEnable = gviewModel.IsScheduleEnabled(this);
			} else if (targetObj.GetType() == typeof(DeviceVM)) {
				DeviceVM dviewModel = (DeviceVM)targetObj;
				isEnable = dviewModel.IsScheduleEnabled(this);
			}

			if (!isEnable) {
				ScheduleStatus = 0;

			} else {
				Type type = this.ScheduledEvent.GetType();
				// Wall-clock time of day, truncated to whole seconds, used for comparisons against
				// FinishTime.
				TimeSpan tsCurrent = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
				// In case each day, deprecated Fresh-design schedule
				if (typeof(EveryDayEvent) == type) {
					ScheduleStatus = 1;
				}
				else if (typeof(WeeklyEvent) == type) {
					// Every-day and weekly schedules are always treated as pending while enabled;
					// only one-time events are checked against the clock.
					ScheduleStatus = 1; // Block all other conditions. Just exec all schedules.
				} else if (typeof(OneTimeEvent) == type) {
					var scheduledEvent = this.ScheduledEvent as OneTimeEvent;
					// A positive difference means the event's date and time is still in the
					// future.
					TimeSpan tsDiff = scheduledEvent.Date - DateTime.Now;

					UpdateStatus(tsCurrent, tsDiff);
				}
			}
		}

		/// <summary>
		/// Re-raises every property built from application resources, so that bound text is looked
		/// up again after the UI language changes.
		/// </summary>
		public void UpdateMultiLanguage() {
			RaisePropertyChanged("LocaleCommand1");
			RaisePropertyChanged("LocaleCommand2");
			RaisePropertyChanged("LocaleCommand3");
			RaisePropertyChanged("LocaleCommand4");
			RaisePropertyChanged("LocaleCommand5");

			RaisePropertyChanged("EventType");
			RaisePropertyChanged("LocaleCheckedTime");
		}
		// Functions
		public ScheduleModel GetModel() {
			return _model;
		}

		/// <summary>
		/// Only the first three image slots are mapped, and the preset image has no legacy entry.
		/// Nulls are replaced with empty strings first, because a Dictionary lookup with a null key
		/// throws. Each assignment goes through the property setter and so raises notifications.
		/// </summary>
		private void ReplaceOldCommadImage() {
			if (_oldImageMapTable == null) {
				_oldImageMapTable = new Dictionary<String, string>();
				_oldImageMapTable.Add(image_poweron_old, image_poweron);
				_oldImageMapTable.Add(image_poweroff_old, image_poweroff);
				_oldImageMapTable.Add(image_input_old, image_input);
				_oldImageMapTable.Add(image_muteon_old, image_muteon);
				_oldImageMapTable.Add(image_muteoff_old, image_muteoff);
				_oldImageMapTable.Add(image_avmuteon_old, image_avmuteon);
				_oldImageMapTable.Add(image_avmuteoff_old, image_avmuteoff);
			}
			if (CommandImage1 == null) CommandImage1 = String.Empty;
			if (CommandImage2 == null) CommandImage2 = String.Empty;
			if (CommandImage3 == null) CommandImage3 = String.Empty;

			CommandImage1 = _oldImageMapTable.ContainsKey(CommandImage1) ? _oldImageMapTable[CommandImage1] : CommandImage1;
			CommandImage2 = _oldImageMapTable.ContainsKey(CommandImage2) ? _oldImageMapTable[CommandImage2] : CommandImage2;
			CommandImage3 = _oldImageMapTable.ContainsKey(CommandImage3) ? _oldImageMapTable[CommandImage3] : CommandImage3;
		}

		/// <summary>
		/// Convert old command property to new data property
		/// </summary>
		/// <param name="idx"></param>
		/// <param name="cmdImage"></param>
		/// <param name="cmdstr"></param>
		/// <returns></returns>
		private ScheduleCommandData ConvertOldCommandProperty2Data(int idx, string cmdImage, string cmdstr) {
			ScheduleCommandData cmdData = new ScheduleCommandData();

			cmdData.CommandIndex = idx;
			cmdData.IsCustomCommand = false;

            if (cmdImage == image_poweron) {
				cmdData.CommandType = CommandType.Power.ToString();
				cmdData.CommandParameter = (1).ToString();
			}
			else if (cmdImage == image_poweroff) {
				cmdData.CommandType = CommandType.Power.ToString();
				cmdData.CommandParameter = (0).ToString();
			}
			else if (cmdImage == image_input) {
				var idxSource = cmdstr.IndexOf(":");
				// An input-source name is converted only if it appears in the legacy lookup table
				// and does not resolve to the enum's default value. Otherwise the type and
				// parameter are left unset here.
				if (idxSource > 1) {
					string sourcename_notCode = cmdstr.Substring(idxSource + 1);

					if ( (InputSourceEnumerator.OldSchMapTable.TryGetValue(sourcename_notCode, out var @is))
						&& (@is != default(InputSourceEnum))) {
						int sourceid = InputSourceEnumerator.ConvertWriteNumber(@is);
						cmdData.CommandType = CommandType.InputSource.ToString();
						cmdData.CommandParameter = sourceid.ToString();
					}
				}
			}
			else if (cmdImage == image_muteon) {
				cmdData.CommandType = CommandType.Mute.ToString();
				cmdData.CommandParameter = (1).ToString();
			}
			else if (cmdImage == image_muteoff) {
				cmdData.CommandType = CommandType.Mute.ToString();
				cmdData.CommandParameter = (0).ToString();
			}
			else if (cmdImage == image_avmuteon) {
				cmdData.CommandType = CommandType.AVMute.ToString();
				cmdData.CommandParameter = (1).ToString();
			}
			else if (cmdImage == image_avmuteoff) {
				cmdData.CommandType = CommandType.AVMute.ToString();
				cmdData.CommandParameter = (0).ToString();
			}
			else if (cmdImage == image_preset) {
				var idxPreset = cmdstr.IndexOf(":");
				// For example, "Preset:3" has its colon at position 6, so the parameter becomes
				// "3". Non-numeric text after the colon makes Convert.ToInt32 throw.
				if (idxPreset > 1) {
					idxPreset = Convert.ToInt32(cmdstr.Substring(idxPreset + 1));
				}
				cmdData.CommandType = CommandType.Preset.ToString();
				cmdData.CommandParameter = (idxPreset).ToString();
			} else {
				cmdData.CommandType = CommandType.None.ToString();
				cmdData.CommandParameter = "";
			}
			return cmdData;
		}

		/// <summary>
		/// The custom command text goes into CommandStr, as the schedule dialogs save a custom
		/// command; no parameter is set.
		/// </summary>
		private ScheduleCommandData ConvertOldCommandProperty2CustomData(int idx, string cmdstr) {
			ScheduleCommandData cmdData = new ScheduleCommandData();
			cmdData.CommandIndex = idx;
			cmdData.IsCustomCommand = true;
			cmdData.CommandType = CommandType.Custom.ToString();
			cmdData.CommandStr = cmdstr;

			return cmdData;
		}

		/// <summary>
		/// Runs only when the model has no command list at all, so a list that already exists, even
		/// an empty one, is kept as it is. It always adds five entries, indexed 0 to 4, one per
		/// legacy slot. Whether they are typed or custom depends on the model's CustomCommand flag.
		/// </summary>
		private void RepleaceOldCommandProperty() {
			if (_model.CommandList == null) {
				_model.CommandList = new List<ScheduleCommandData>();
				if (! _model.CustomCommand) {
					_model.CommandList.Add(ConvertOldCommandProperty2Data(0, CommandImage1, Command1));
					_model.CommandList.Add(ConvertOldCommandProperty2Data(1, CommandImage2, Command2));
					_model.CommandList.Add(ConvertOldCommandProperty2Data(2, CommandImage3, Command3));
					_model.CommandList.Add(ConvertOldCommandProperty2Data(3, CommandImage4, Command4));
					_model.CommandList.Add(ConvertOldCommandProperty2Data(4, CommandImage5, Command5));
				}
				else {
					_model.CommandList.Add(ConvertOldCommandProperty2CustomData(0, Command1));
					_model.CommandList.Add(ConvertOldCommandProperty2CustomData(1, Command2));
					_model.CommandList.Add(ConvertOldCommandProperty2CustomData(2, Command3));
					_model.CommandList.Add(ConvertOldCommandProperty2CustomData(3, Command4));
					_model.CommandList.Add(ConvertOldCommandProperty2CustomData(4, Command5));
				}
			}
		}

		/// <summary>
		/// Status 1 while the event time is still ahead. Once it has passed, a repeating schedule
		/// stays at 1 until the current time of day reaches FinishTime, and then becomes 2. For
		/// example, an event at 10:00, checked at 11:00 with FinishTime 12:00, gives a difference
		/// of −1 h and a remaining time of +1 h, so the status is 1.
		/// </summary>
		private void UpdateStatus(TimeSpan tsCurrent, TimeSpan tsDiff) {
			if (tsDiff >= TimeSpan.Zero) {
				ScheduleStatus = 1;
			} else if (tsDiff < TimeSpan.Zero) {
				if (IsRepeat) {
					TimeSpan tTemp = FinishTime - tsCurrent;
					if (tTemp > TimeSpan.Zero) {
						ScheduleStatus = 1;
					} else {
						ScheduleStatus = 2;
					}
				} else {
					ScheduleStatus = 2;
				}
			}
		}
		/// <summary>
		/// Maps 0–6 to Sunday through Saturday. Any other value also gives Sunday.
		/// </summary>
		private DayOfWeek GetDayOfWeek(Int32 ii) {
			switch (ii) {
				case 0:
					return DayOfWeek.Sunday;
				case 1:
					return DayOfWeek.Monday;
				case 2:
					return DayOfWeek.Tuesday;
				case 3:
					return DayOfWeek.Wednesday;
				case 4:
					return DayOfWeek.Thursday;
				case 5:
					return DayOfWeek.Friday;
				case 6:
					return DayOfWeek.Saturday;
				default:
					return DayOfWeek.Sunday;
			}
		}

		private CommandBase _cmdEdit;
		/// <summary>
		/// Created on first access and then reused. Running it passes the key "CmdEdit" and this
		/// schedule to CommandAction.
		/// </summary>
		public CommandBase CmdEdit { get { return _cmdEdit ?? (_cmdEdit = new CommandBase((x) => ExecuteCommand("CmdEdit"), null)); } }

		private CommandBase _cmdDelete;
		public CommandBase CmdDelete { get { return _cmdDelete ?? (_cmdDelete = new CommandBase((x) => ExecuteCommand("CmdDelete"), null)); } }

		/// <summary>
		/// Assigned by the owner to handle the edit and delete keys. Its boolean result is ignored.
		/// </summary>
		public Func<string, ScheduleVM, bool> CommandAction { get; set; }

		/// <summary>
		/// Does nothing when no callback has been assigned.
		/// </summary>
		private void ExecuteCommand(string cmdKey) {
			if (CommandAction != null) {
				CommandAction(cmdKey, this);
			}
		}
	}
}
