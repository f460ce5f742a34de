/*
 * Holds the bindable state of one monitored display device and keeps it in step with a background
 * worker (ThreadWithState) that talks to the device. StartMonitor loads the lamp-hour threshold,
 * configures the worker, starts its thread once and arms a one-second timer. Each tick runs
 * CheckSchedule, which scans the schedule list at most once per minute change and fires schedules
 * matching the current hour and minute. UpdateUI copies the worker's status, lamp, temperature,
 * input and mute strings into properties that raise PropertyChanged, derives icon paths and error
 * images, and posts a "DeviceError" notification when the error set changes. ViewableCollection is
 * an ObservableCollection that logs its own changes to the console.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using lanlaLia.Interface;
using lanlaLia.UIClass;
using Timer = System.Timers.Timer;
using DeviceType = lanlaLia.Interface.DeviceTypeEnum.DeviceType;
using MuteStates = lanlaLia.Interface.StateEnum.MuteStates;
 
namespace lanlaLia.OldModel
{
    /// <summary>
    /// Binary-serializable; fields marked NonSerialized (timer, thread, worker, images, history)
    /// come back with default values after deserialization, so null lists and strings are possible
    /// until reinit or the lazy paths recreate them.
    /// </summary>
    [Serializable]
    public class DeviceModel: INotifyPropertyChanged {
        /// <summary>
        /// The constructor sets this to false.
        /// </summary>
        public bool IsCrestron { get; set; }
        /// <summary>
        /// Public field that picks device-specific branches in UpdateUI and is copied to the worker
        /// in StartMonitor.
        /// </summary>
        public DeviceType DeviceType;

        /// <summary>
        /// One-second timer whose Elapsed handler is CheckSchedule; created and recreated by
        /// TimerKeepAlive, disposed by RemoveThread.
        /// </summary>
        [NonSerialized] private Timer _Timer;
        /// <summary>
        /// Rolling command log written by AddHistory and read by GetHistory; null after
        /// deserialization until one of them or reinit creates it.
        /// </summary>
        [NonSerialized] private List<Model.TimestampLog> _history_cmd;

        //CMS
        private Visibility _IsScheduled;
        /// <summary>
        /// Stamped with the current time on every assignment to IsErrorOccur, even when the value
        /// does not change.
        /// </summary>
        public DateTime CheckedTime;

        //Monitoring Thread
        [NonSerialized] private Thread mThread;
        /// <summary>
        /// Worker-side state: UpdateUI reads its m* fields, and the command methods forward to it.
        /// RemoveThread sets it to null, after which those methods cannot be used.
        /// </summary>
        [NonSerialized] private ThreadWithState tws;
        /// <summary>
        /// Time of the last schedule scan; CheckSchedule compares its minute with the current one.
        /// </summary>
        [NonSerialized] private DateTime _previousTime;
        private object _threadLock = new object();
        /// <summary>
        /// These four hold the last raw strings copied from the worker while Status is 1; reinit
        /// clears them.
        /// </summary>
        private string _lamp1str = "";
        private string _lamp2str = "";
        private string _tempstr = "";
        private string _sigstr = "";

        /// <summary>
        /// Once RemoveThread sets this, TimerKeepAlive no longer creates a timer.
        /// </summary>
        [NonSerialized] private bool _Terminate = false;
        /// <summary>
        /// Filled by LoadSetting and parsed with int.Parse in UpdateUI, so it must hold an integer
        /// before a lamp runtime is shown.
        /// </summary>
        [NonSerialized] public string RemindLampHours;
        [NonSerialized] private bool _IsErrorOccur;
        /// <summary>
        /// While this lies in the future, UpdateUI keeps the model's own Status 2 or 3 and pushes
        /// it into the worker rather than reading the worker's value.
        /// </summary>
        public DateTime DT_FreezeUI = DateTime.Now;
        /// <summary>
        /// Relative name, so it resolves against the process's current directory.
        /// </summary>
        private const string settingsFileName = "mcsSettings.xml";
        /// <summary>
        /// End of the window in which IsSwitchingInputSource is true; starting at "now" makes it
        /// false from the start.
        /// </summary>
        private DateTime _SwitchingInputSource = System.DateTime.Now;

        /// <summary>
        /// Indexed in parallel with _scheduleEnableList: entry i of one belongs to entry i of the
        /// other, so both must keep the same order and length.
        /// </summary>
        private ObservableCollection<Schedule> _scheduleList = new ObservableCollection<Schedule>();

        /// <summary>
        /// Per-device enable flags; the lookups go through ScheduleList.IndexOf, so a schedule
        /// missing from ScheduleList has no reachable flag.
        /// </summary>
        private List<bool> _scheduleEnableList = new List<bool>();

        private bool _IsSelected;
        private bool _BooleanFlag;
        private string _name;
        private int _Status;
        private string _IpAddress;
        private string _Lamp1Runtime;
        private string _Lamp2Runtime;
        private string _MuteStatus;
        private string _Temperature;
        private string _InputSource;
        [NonSerialized] private string _StatusImage;
        /// <summary>
        /// AllErrorImage is the concatenation of the four error image paths; LastErrorImage keeps
        /// the last combination that raised "DeviceError".
        /// </summary>
        [NonSerialized] public string AllErrorImage = "";
        [NonSerialized] public string LastErrorImage = "";
        [NonSerialized] private string _VmuteImage;
        private string _AmuteImage;
        [NonSerialized] private string _LampErrorImage;
        [NonSerialized] private string _TempErrorImage;
        [NonSerialized] private string _FanErrorImage;
        [NonSerialized] private string _NetworkErrorImage;
        [NonSerialized] private string _LampImage;
        [NonSerialized] private string _TempImage;
        [NonSerialized] private string _FanImage;
        
        [NonSerialized] private ImageSource _myIcon;
        public string Memo { get; set; }

        /// <summary>
        /// Routes each value through its property setter, so PropertyChanged fires for each one;
        /// the image fields start on gray icons.
        /// </summary>
        public DeviceModel(string ip, bool ischecked, string name, int status, string hours1, string hours2, string memodata )
        {
            IsCrestron = false;
            
            IpAddress = ip;
            BooleanFlag = ischecked;
            Name = name;
            Status = status;
            Lamp1Runtime = "";
            Lamp2Runtime = "";
            Memo = memodata;

            IsScheduled = Visibility.Hidden;

            IsErrorOccur = false;
            MuteStatus = "N/A";
            LampImage = "LAN_icon_23/ic_gray_01.svg";
            TempImage = "LAN_icon_23/ic_gray_01.svg";
            FanImage = "LAN_icon_23/ic_gray_01.svg";
            AmuteImage = "";
            VmuteImage = "";
            
            // Set one minute back so the first timer tick already passes CheckSchedule's
            // minute-change test and scans the schedules.
            _previousTime = System.DateTime.Now.AddMinutes(-1);
        }

        /// <summary>
        /// The attribute targets the compiler-generated backing field, so subscribers such as bound
        /// views are not serialized with the model.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used by every property setter and by code that must refresh computed properties such as
        /// IsScheduled and IsSwitchingInputSource.
        /// </summary>
        public void RaisePropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        //CMS
        public ObservableCollection<Schedule> ScheduleList
        {
            get{ return _scheduleList;}
        }

        /// <summary>
        /// Mutable list returned directly; callers that add or remove schedules must keep it
        /// aligned with ScheduleList.
        /// </summary>
        public List<bool> ScheduleEnableList
        {
            get { return _scheduleEnableList; }
        }

        /// <summary>
        /// IndexOf compares with Equals and returns -1 when the schedule is absent.
        /// </summary>
        public int GetIndexofSchedule(Schedule target)
        {
            return ScheduleList.IndexOf(target);
        }

        /// <summary>
        /// If the schedule is not in ScheduleList the index is -1 and the list indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool IsScheduleEnabled(Schedule target)
        {
            return ScheduleEnableList[GetIndexofSchedule(target)];
        }

        public void SetScheduleEnabled(Schedule target, bool value)
        {
            ScheduleEnableList[GetIndexofSchedule(target)] = value;
        }

        /// <summary>
        /// Must be called while the schedule is still in ScheduleList; removing it there first
        /// makes the index -1, and RemoveAt(-1) throws.
        /// </summary>
        public void RemoveScheduleEnabled(Schedule target)
        {           
            ScheduleEnableList.RemoveAt(GetIndexofSchedule(target));
        }

        /// <summary>
        /// The getter works out whether any schedule is still active; the setter only stores the
        /// value to show when one is.
        /// </summary>
        public Visibility IsScheduled {
            get {
                // One entry per schedule, true when that schedule is enabled and not a past
                // one-time event.
                List<bool> ck = new List<bool>();
                bool bx;
                
                foreach (Schedule s in ScheduleList) {
                    
                    // A schedule owned by this device needs only its own Enable flag; an inherited
                    // one also needs the group check and this device's entry in
                    // ScheduleEnableList.
                    if (s.ComeFrom == this)
                        bx = s.Enable;
                    else {
                        bx = IsFatherScheduleEnabled(s, s.ComeFrom as Group, this);
                        if (bx==true) {
                            bx = IsScheduleEnabled(s);
                        }
                    }
                    Console.WriteLine(String.Format("schedule enable {0}",bx));
                    if (bx == false) {
                        ck.Add(false);
                        continue;
                    }
                    // Matched by full type name, so this depends on the event classes living in
                    // the lanlaLia namespace; event types other than OneTimeEvent count as active.
                    switch (s.ScheduledEvent.GetType().ToString()) {
                        case "lanlaLia.OneTimeEvent":
                            var m = s.ScheduledEvent as OneTimeEvent;
                            
                            // A one-time event whose date and time are already past no longer
                            // counts. Example: Date 09:00 today checked at 09:05 compares below
                            // zero, so false is added.
                            if (DateTime.Compare(m.Date, DateTime.Now) < 0) {
                                ck.Add(false);
                                continue;
                            }
                            break;
                      
                    }
                    ck.Add(true);
                }
                // With no active schedule the stored value is ignored and Hidden is returned,
                // whatever the setter last stored.
                if ((from x in ck where x == true select x).Count() == 0)
                    return Visibility.Hidden;
                return _IsScheduled;
            }

            set { 
                _IsScheduled = value; 
                RaisePropertyChanged("IsScheduled"); 
            }
        }

        /// <summary>
        /// Puts the model back to the Status 5 look: gray icons, "N/A" texts, no errors, an empty
        /// history, and a scan time one minute back so the next tick scans at once.
        /// </summary>
        public void reinit() {           
            Status = 5;
            IsErrorOccur = false;
            LampImage = "LAN_icon_23/ic_gray_01.svg";
            TempImage = "LAN_icon_23/ic_gray_01.svg";
            FanImage = "LAN_icon_23/ic_gray_01.svg";
            Lamp2Runtime = "";
            Lamp1Runtime = "";
            IsScheduled = Visibility.Hidden;
            IsErrorOccur = false;
            MuteStatus = "N/A";
            AmuteImage = "";
            VmuteImage = "";
            Temperature = "N/A";
            _lamp1str = "";
            _lamp2str = "";
            _tempstr = "";
            _sigstr = "";
            FanErrorImage = "";
            LampErrorImage = "";
            TempErrorImage = "";
            NetworkErrorImage = "";
            _previousTime = System.DateTime.Now.AddMinutes(-1);
            _history_cmd = new List<Model.TimestampLog>();
        }

        /// <summary>
        /// Prefixes the message with the device address and name. Example: "StartMonitor" on a
        /// device named Hall becomes "&lt;ip&gt; Hall &lt;StartMonitor&gt;".
        /// </summary>
        private void BroadcastMsg(string str) {
            str = IpAddress + " " + Name + " <" + str + ">";
            SingletonCmd.Instance.BroadcastMsg(str);
        }

        /// <summary>
        /// Paths containing ".png" after position 0 are mapped to the svg folder. Example:
        /// "images/P11.png" becomes "images/svg/P11.svg" before the SVG converter loads it as a
        /// relative URI.
        /// </summary>
        private ImageSource getImage(String image) {
            if (image.IndexOf(".png") > 0) {
                image = image.Replace(".png", ".svg");
                image = image.Replace("images/", "images/svg/");
            }
            SVGConverter converter = new SVGConverter();
            return converter.GetImage(new Uri(image, UriKind.Relative));
        }

        /// <summary>
        /// Runs on every one-second timer tick; System.Timers.Timer with no synchronizing object
        /// raises Elapsed on a thread-pool thread, so this runs off the UI thread.
        /// </summary>
        private void CheckSchedule(object source, ElapsedEventArgs e) {

            DateTime _now = System.DateTime.Now;
            // Difference of minute fields only. Example: 10:15:59 to 10:16:00 gives 1, so the scan
            // runs; 10:16:00 to 10:16:59 gives 0, so it waits.
            int diff_m = _now.Minute - _previousTime.Minute;
            if (ScheduleList == null)
                return;
            // The 59-to-0 case covers the hour rollover, where diff_m is -59. Example: previous
            // 14:59, now 15:00 scans even though the difference is negative.
            if (_previousTime.Minute == 59 && _now.Minute == 0 || diff_m >= 1) {
                BroadcastMsg("MONITOR> <CheckSchedule");
                _previousTime = _now;
                // Gives each schedule a 1-based ref_id in list order, renumbered on every scan.
                int ii = 0;
                foreach (Schedule s in ScheduleList) {
                    ii++;
                    s.ref_id = ii;
                    bool bx;
                    if (s.ComeFrom == this)
                        bx = s.Enable;
                    else {
                        // Unlike IsScheduled, the per-device flag below is checked for owned
                        // schedules too, so ScheduleEnableList needs an entry for every schedule.
                        bx = IsFatherScheduleEnabled(s, s.ComeFrom as Group, this);
                    }
                    
                    if (bx)
                    {
                        if (IsScheduleEnabled(s)) {
                            string st = s.ScheduledEvent.GetType().ToString();
                            Console.WriteLine(st);
                            // Fires when hour and minute match the local clock. Example: Hours 7,
                            // Minutes 30 fires during the first scan after 07:30 begins.
                            if ("lanlaLia.EveryDayEvent" == st) {
                                var m = s.ScheduledEvent as EveryDayEvent;
                                Console.WriteLine(String.Format("{0} {1} {2} {3}", m.Hours, m.Minutes, DateTime.Now.Hour, DateTime.Now.Minute));
                                if (m.Hours == DateTime.Now.Hour && m.Minutes == DateTime.Now.Minute) {
                                    FireScheduledEvent(s);
                                }
                            } else if ("lanlaLia.WeeklyEvent" == st) {
                                var m = s.ScheduledEvent as WeeklyEvent;
                                // Days index 0 is Sunday through 6 Saturday, as mapped by
                                // GetDayOfWeek; only today's flag can match.
                                for (int i = 0; i < 7; i++) {
                                    if (m.Days[i]) {
                                        if (DateTime.Now.DayOfWeek == GetDayOfWeek(i)) {
                                            if (m.Hours == DateTime.Now.Hour && m.Minutes == DateTime.Now.Minute) {
                                                FireScheduledEvent(s);
                                            }
                                        }
                                    }
                                }
                            } else if ("lanlaLia.OneTimeEvent" == st) {
                                var m = s.ScheduledEvent as OneTimeEvent;
                                // Only the time-of-day fields decide the moment; Date decides only
                                // the day.
                                if (m.Date.Date == DateTime.Today.Date) {
                                    if (m.Hours == DateTime.Now.Hour && m.Minutes == DateTime.Now.Minute) {
                                        // Raised before firing so bound views re-read IsScheduled,
                                        // which now treats this event as past, and
                                        // "ReloadSchedule" lets schedule listeners refresh.
                                        RaisePropertyChanged("IsScheduled");
                                        FireScheduledEvent(s);
                                        NotificationCenter.Notify("ReloadSchedule", "");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens a 12-second window in which IsSwitchingInputSource is true and UpdateUI shows an
        /// empty input source.
        /// </summary>
        public void SwitchInputSource() {
            _SwitchingInputSource = System.DateTime.Now.AddSeconds(12);
            RaisePropertyChanged("IsSwitchingInputSource");
        }

        /// <summary>
        /// Writes the worker's copy as well, so the next UpdateUI does not replace the new value
        /// with the old one.
        /// </summary>
        public void SetInputSource(string s) {
            tws.mInputSource = s;
            InputSource = s;
        }

        /// <summary>
        /// Copies one snapshot of the worker state into the bound properties and derives the icons
        /// and error images from it.
        /// </summary>
        private void UpdateUI() {
            // Re-arms the schedule timer if it was stopped or disposed.
            TimerKeepAlive();
            if (Status == 2 || Status == 3)
            {
                // Status 2 is paired with worker status 0 and Status 3 with worker status 1; on
                // such a pair the freeze time is reset to now.
                if (Status == 2 && tws.mStatus == 0) DT_FreezeUI = System.DateTime.Now;
                if (Status == 3 && tws.mStatus == 1) DT_FreezeUI = System.DateTime.Now;
                // Positive only while DT_FreezeUI is set in the future; then the worker's status
                // is overwritten with the model's and this pass ends early.
                if ((DT_FreezeUI - System.DateTime.Now).TotalSeconds > 0)
                {
                    tws.mStatus = Status;
                    return;
                }
                else
                {
                    if (Status == 2) tws.mStatus = 0;
                    if (Status == 3) tws.mStatus = 1;
                }
            }
            if (tws == null)
                return;
            // The status image is copied only when the status number changes.
            if (tws.mStatus != this.Status) {
                Status = tws.mStatus;
                if (tws.mStatusImage != this.StatusImage)
                    StatusImage = tws.mStatusImage;
            }

            // Status 1 takes the full readout; any other status clears it to N/A and gray in the
            // else branch.
            if (Status == 1) //working status
            {
                if (tws.mLamp1Runtime != _lamp1str)
                    _lamp1str = tws.mLamp1Runtime;
                if (tws.mLamp2Runtime != _lamp2str)
                    _lamp2str = tws.mLamp2Runtime;
                if (tws.mTemperature != _tempstr)
                    _tempstr = tws.mTemperature;
                if (tws.mInputSource != _sigstr)
                    _sigstr = tws.mInputSource;

                if (_lamp1str != "" && _lamp1str != null) {
                    if (_lamp1str != "N/A") {
                        // "{0:n0}" adds digit grouping for the current culture. Example: "1234"
                        // with RemindLampHours "1500" gives "1,234 / 1,500 hrs". Non-numeric text
                        // makes int.Parse throw.
                        Lamp1Runtime = String.Format("{0:n0}", int.Parse(_lamp1str)) + " / " + String.Format("{0:n0}", int.Parse(RemindLampHours)) + " hrs";
                        // Red from the threshold upward: 1499 against 1500 is green, 1500 is red.
                        if (int.Parse(_lamp1str) >= int.Parse(RemindLampHours))
                            LampImage = "LAN_icon_23/ic_red_01.svg";
                        else
                            LampImage = "LAN_icon_23/ic_green_01.svg";
                        // IFP devices show only the hours, without the threshold.
                        if (DeviceType == DeviceType.MivatixIFPRS232) {
                            Lamp1Runtime = String.Format("{0:n0}", int.Parse(_lamp1str)) + " hrs";
                        }
                    }
                    else {
                        Lamp1Runtime = "N/A";
                    }
                }

                if (_tempstr != "" && _tempstr != null && _tempstr != "N/A") {
                    Temperature = _tempstr;
                    TempImage = "LAN_icon_23/ic_green_01.svg";
                    // IFP devices get " (SOC)" appended. Example: "45" becomes "45 (SOC)".
                    if (DeviceType == DeviceType.MivatixIFPRS232) {
                        if (_tempstr != "N/A")
                            Temperature = _tempstr + " (SOC)";
                    }

                }

                if (_sigstr != "" && _sigstr != null) {
                    // Blanked during the 12-second switching window so no stale source is shown.
                    InputSource = IsSwitchingInputSource ? "" : _sigstr; 
                }

                // Any non-empty string counts as muted; audio plus video is "AV mute", audio alone
                // is "Audio mute", and every other case, including video alone, is "OFF".
                if (tws.mAmuteImage != "" && tws.mVmuteImage != "")
                    MuteStatus = "AV mute";
                else if (tws.mAmuteImage != "" && tws.mVmuteImage == "")
                    MuteStatus = "Audio mute";
                else
                    MuteStatus = "OFF";

                // AIO OLED devices override the readout above with gray icons and N/A.
                if (DeviceType == DeviceType.MivatixAIOLEDRS232) {
                    TempImage = "LAN_icon_23/ic_gray_01.svg";
                    LampImage = "LAN_icon_23/ic_gray_01.svg";
                    FanImage = "LAN_icon_23/ic_gray_01.svg";
                    Temperature = "N/A";
                    MuteStatus = "N/A";
                    Lamp1Runtime = "N/A";
                }
                
                // Searches the worker's raw history plus this model's commands from the last 60
                // seconds.
                String history = tws.rawhistory + GetHistory(60);                            
                // Plain substring search, so a longer code that starts with one of these, such as
                // "INFO60", also matches.
                FanErrorImage = ((history.IndexOf("INFO6") >= 0) ||
                                 (history.IndexOf("INFO14") >= 0) ||
                                 (history.IndexOf("INFO15") >= 0) ||
                                 (history.IndexOf("INFO16") >= 0) ||
                                 (history.IndexOf("INFO17") >= 0) ||
                                 (history.IndexOf("INFO18") >= 0)) ? "images/P17.png" : "";
                LampErrorImage = (history.IndexOf("INFO4") >= 0) ? "images/P11.png" : "";
                TempErrorImage = (history.IndexOf("INFO7") >= 0) ? "images/P12.png" : "";
                NetworkErrorImage = "";
                FanImage = (FanErrorImage == "") ? "LAN_icon_23/ic_green_01.svg" : "LAN_icon_23/ic_red_01.svg";

                // For these IFP models the temperature threshold replaces the INFO7 result: 104 is
                // green, 105 is red, and non-numeric text such as "N/A" fails TryParse and counts
                // as green.
                if (DeviceType == DeviceType.MivatixIFPRS232) {
                    switch (tws.mModelName) {
                        case "L65OA-BOP111A-G":
                        case "L75OA-BOP111A-G":
                        case "L86OA-BOP111A-G":
                            if (int.TryParse(_tempstr, out int i) && i >= 105) {
                                TempErrorImage = "images/P12.png";
                                TempImage = "LAN_icon_23/ic_red_01.svg";
                            } else {
                                TempErrorImage = "";
                                TempImage = "LAN_icon_23/ic_green_01.svg";
                            }

                            break;
                    }
                }
            }
            else
            {
                {
                    // Any status other than 1 clears every readout and error image.
                    Lamp1Runtime = "N/A";
                    Temperature = "N/A";
                    MuteStatus = "N/A";
                    InputSource = "N/A";
                    LampImage = "LAN_icon_23/ic_gray_01.svg";
                    TempImage = "LAN_icon_23/ic_gray_01.svg";
                    FanImage = "LAN_icon_23/ic_gray_01.svg";
                    FanErrorImage = "";
                    LampErrorImage = "";
                    TempErrorImage = "";
                    NetworkErrorImage = "";
                }
            }

            // Status 5 is the value FireScheduledEvent treats as not connected, and it is the only
            // one that adds the unlinked image.
            if (Status == 5)
            {
                NetworkErrorImage = "LAN_icon_23/ic_unlinked_errorlist.svg";
            }

            // Errors are aggregated only once the worker reports at least one monitoring round.
            if (tws.monitor_round > 0) {
                AllErrorImage = FanErrorImage + LampErrorImage + TempErrorImage + NetworkErrorImage;
                IsErrorOccur = ((AllErrorImage == "") ? false : true);
                // Notifies only when the combination changes to a new non-empty one.
                // LastErrorImage is not cleared when errors go away, so the same combination
                // coming back does not notify again.
                if (IsErrorOccur && (LastErrorImage != AllErrorImage)) {
                    LastErrorImage = AllErrorImage;
                    NotificationCenter.Notify("DeviceError", this);
                }
            }
            RaisePropertyChanged("StatuType");
            RaisePropertyChanged("IsSwitchingInputSource");
        }

        /// <summary>
        /// Adds the entry, then drops the oldest once the count reaches 32, so at most 31 entries
        /// remain. Example: 31 entries plus one gives 32, the first is removed, leaving 31.
        /// </summary>
        public void AddHistory(String s) {
            if (_history_cmd == null)
                _history_cmd = new List<Model.TimestampLog>();

            _history_cmd.Add(new Model.TimestampLog { Str = s });
            if (_history_cmd.Count() >= 32) {
                _history_cmd.RemoveAt(0);
            }
        }

        /// <summary>
        /// Concatenates, without separators, every entry whose Ts is no older than the given number
        /// of seconds; returns "" for a missing or empty log.
        /// </summary>
        public String GetHistory(int second) {
            if (_history_cmd == null || _history_cmd.Count() == 0)
                return "";

            var x = _history_cmd.FindAll(p => p.Ts >= System.DateTime.Now.AddSeconds(-second));
            String s = "";
            foreach (var y in x) {
                s += y.Str;
            }
            return s;
        }

        /// <summary>
        /// Sets the worker's mute strings as well as the text, so the next UpdateUI derives the
        /// same state. Both Off cases clear audio and video.
        /// </summary>
        public void setMuteStatus(MuteStates cmd) {
            switch (cmd) {
                case MuteStates.AmuteOff:
                    tws.mAmuteImage = "";
                    tws.mVmuteImage = "";
                    MuteStatus = "OFF";
                    break;
                case MuteStates.AmuteOn:
                    tws.mAmuteImage = "1";
                    tws.mVmuteImage = "";
                    MuteStatus = "Audio mute";
                    break;
                case MuteStates.AVmuteOff:
                    tws.mAmuteImage = "";
                    tws.mVmuteImage = "";
                    MuteStatus = "OFF";
                    break;
                case MuteStates.AVmuteOn:
                    tws.mAmuteImage = "1";
                    tws.mVmuteImage = "1";
                    MuteStatus = "AV mute";
                    break;
            }
        }

        /// <summary>
        /// The schedule's own Enable must be true and the group must report that this device
        /// belongs to it for this schedule. father comes from an as-cast, so ComeFrom must be a
        /// Group here.
        /// </summary>
        private bool IsFatherScheduleEnabled(Schedule s, Group father, object me)
        {
            
            if (s.Enable == false)
                return false;
            
            if (!father.FindAllGroupsContainsMe(me, s))
               return false;         
            return true;
        }

        /// <summary>
        /// Follows the DayOfWeek order, Sunday = 0; values outside 0 to 6 also give Sunday.
        /// </summary>
        private DayOfWeek GetDayOfWeek(int ii)
        {
            switch (ii) {
                case 0: return DayOfWeek.Sunday;
                case 1: return DayOfWeek.Monday;
                case 2: return DayOfWeek.Tuesday;
                case 3: return DayOfWeek.Wednesday;
                case 4: return DayOfWeek.Thursday;
                case 5: return DayOfWeek.Friday;
                case 6: return DayOfWeek.Saturday;
            }
            return DayOfWeek.Sunday;
        }

        /// <summary>
        /// Status 5 ends the call after logging; otherwise the call is logged.
        /// </summary>
        private void FireScheduledEvent(Schedule s) {
            if (Status == 5) {
                BroadcastMsg("FireScheduledEvent:not connected, end procedure");
                return;
            }
            BroadcastMsg("FireScheduledEvent");
            Task timerTask = Task.Run(() =>
            {
            });
        }

        /// <summary>
        /// Every assignment also stamps CheckedTime.
        /// </summary>
        public bool IsErrorOccur {
            get { return _IsErrorOccur; }
            set {
                _IsErrorOccur = value;
                CheckedTime = DateTime.Now;               
                RaisePropertyChanged("IsErrorOccur");
            }
        }

        public bool IsSelected {
            get { return _IsSelected; }
            set {
                _IsSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public bool IsProjector
        {
            get { return DeviceType == DeviceType.MivatixProjectorRS232; }
        }

        public bool IsIFP
        {
            get { return DeviceType == DeviceType.MivatixIFPRS232; }
        }

        public bool IsAIOLED
        {
            get { return DeviceType == DeviceType.MivatixAIOLEDRS232; }
        }

        /// <summary>
        /// The status number as text. Example: Status 1 gives "1".
        /// </summary>
        public string StatusType
        {
            get { return _Status.ToString(); }
        }

        /// <summary>
        /// True until the time set by SwitchInputSource passes; it is computed, so views see
        /// changes only through the explicit PropertyChanged calls.
        /// </summary>
        public System.Boolean IsSwitchingInputSource {
            get { return (_SwitchingInputSource - System.DateTime.Now).TotalSeconds > 0; }
        }

       /// <summary>
       /// mThread is set only by StartMonitor, so this needs a prior StartMonitor.
       /// </summary>
       public ThreadState MonitorStatus() {
            return mThread.ThreadState;
        }

        /// <summary>
        /// tws must already be assigned before this is called.
        /// </summary>
        public void StartMonitor() {
            BroadcastMsg("MONITOR> <StartMonitor");

            // Loaded first so RemindLampHours is set before UpdateUI parses it.
            LoadSetting();

            tws.DeviceType = DeviceType;
            tws.IsCrestron = false;
            tws.updateIPName(IpAddress, Name);
            tws.RequestStart();
            

            // The worker thread is created once; later calls only send RequestStart to the
            // existing worker. As a background thread it does not keep the process alive.
            if (mThread == null)
            {
                mThread = new Thread(tws.ThreadProc);
                mThread.IsBackground = true;
                mThread.Start();
            }

            // Starts the one-second schedule timer.
            TimerKeepAlive();
        }

        /// <summary>
        /// Only asks the worker to stop; the thread, worker and timer stay in place, so
        /// StartMonitor can resume.
        /// </summary>
        public void StopMonitor() {
            BroadcastMsg("MONITOR> <StopMonitor");
            tws.RequestStop();
        }

        /// <summary>
        /// These forward to the worker and return its reply string.
        /// </summary>
        public String SendCommand(String cmd) {
            return tws.SendCommand(cmd);
        }

        public String SetIFPMuteState(MuteStates cmd) {
            return tws.SetIFPMuteState(cmd);
        }

        public String SetMuteState(MuteStates cmd) {
            return tws.SetMuteState(cmd);
        }

        public bool MonitorAlive() {
            return tws.Alive();
        }

        /// <summary>
        /// Raises the terminate flag first so the timer is not recreated, then asks the worker to
        /// end and aborts the thread.
        /// </summary>
        public void RemoveThread() {
            _Terminate = true;
            tws.RequestTerminate();
            if (mThread != null)
            {
                mThread.Abort();
                // tws is cleared only when a thread existed.
                tws = null;
                mThread = null;
            }

            // Disabling before disposing stops further CheckSchedule ticks.
            if (_Timer != null)
            {
                _Timer.Enabled = false;
                _Timer.Dispose();
                _Timer = null;
            }
        }

        /// <summary>
        /// Does nothing after RemoveThread; otherwise replaces a missing or disabled timer with a
        /// new repeating 1000 ms one.
        /// </summary>
        private void TimerKeepAlive() {
            if (_Terminate)
                return;

            if (_Timer == null || !_Timer.Enabled) {
                if (_Timer != null)
                    _Timer.Dispose();

                _Timer = new Timer(1000);
                _Timer.Elapsed += (CheckSchedule);
                _Timer.AutoReset = true;
                _Timer.Enabled = true;
            }
        }

        /// <summary>
        /// Reads one XML-serialized string from the settings file as the lamp-hour threshold.
        /// </summary>
        public void LoadSetting() {
            
            if (File.Exists(settingsFileName)) {
                XmlSerializer mySerializer = new XmlSerializer(typeof(String));
                using (XmlReader reader = XmlReader.Create(settingsFileName)) {
                    RemindLampHours = (String)mySerializer.Deserialize(reader);
                }
            }
            else {
                // Without a settings file the threshold defaults to 1500 hours.
                RemindLampHours = "1500";
            }
        }

        public bool BooleanFlag
        {
            get { return _BooleanFlag; }
            set
            {
                _BooleanFlag = value;
                RaisePropertyChanged("BooleanFlag");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Also raises StatusType, which is derived from the same field.
        /// </summary>
        public int Status
        { 
            get { return _Status; }
            set
            {
                _Status = value;
                RaisePropertyChanged("Status");
                RaisePropertyChanged("StatusType");
            }
        }

        public string IpAddress
        {
            get { return _IpAddress; }
            set
            {
                _IpAddress = value;
                RaisePropertyChanged("IpAddress");
            }
        }

        public string Lamp1Runtime
        {
            get { return _Lamp1Runtime; }
            set
            {
                _Lamp1Runtime = value;
                RaisePropertyChanged("Lamp1Runtime");
            }
        }

        public string Lamp2Runtime
        {
            get { return _Lamp2Runtime; }

            set
            {
                _Lamp2Runtime = value;
                RaisePropertyChanged("Lamp2Runtime");
            }
        }

        public string MuteStatus
        {
            get { return _MuteStatus; }
            set
            {
                _MuteStatus = value;
                RaisePropertyChanged("MuteStatus");
            }
        }

        public string Temperature
        {
            get { return _Temperature; }
            set
            {
                _Temperature = value;
                RaisePropertyChanged("Temperature");
            }
        }

        public string InputSource
        {
            get { return _InputSource; }
            set
            {
                _InputSource = value;
                RaisePropertyChanged("InputSource");
            }
        }

        public string StatusImage
        {
            get { return _StatusImage; }
            set
            {
                _StatusImage = value;
                RaisePropertyChanged("StatusImage");
            }
        }

        public string VmuteImage
        {
            get { return _VmuteImage; }
            set
            {
                _VmuteImage = value;
                RaisePropertyChanged("VmuteImage");
            }
        }

        public string AmuteImage
        {
            get { return _AmuteImage; }
            set
            {
                _AmuteImage = value;
                RaisePropertyChanged("AmuteImage");
            }
        }        

        public string LampErrorImage
        {
            get { return _LampErrorImage; }
            set
            {
                _LampErrorImage = value;
                RaisePropertyChanged("LampErrorImage");
            }
        }

        public string TempErrorImage
        {
            get { return _TempErrorImage; }
            set
            {
                _TempErrorImage = value;
                RaisePropertyChanged("TempErrorImage");
            }
        }

        public string FanErrorImage
        {
            get { return _FanErrorImage; }
            set
            {
                _FanErrorImage = value;
                RaisePropertyChanged("FanErrorImage");
            }
        }

        public string NetworkErrorImage
        {
            get { return _NetworkErrorImage; }
            set
            {
                _NetworkErrorImage = value;
                RaisePropertyChanged("NetworkErrorImage");
            }
        }

        public string LampImage
        {
            get { return _LampImage; }
            set
            {
                _LampImage = value;
                RaisePropertyChanged("LampImage");
            }
        }

        public string TempImage
        {
            get { return _TempImage; }
            set
            {
                _TempImage = value;
                RaisePropertyChanged("TempImage");
            }
        }

        public string FanImage
        {
            get { return _FanImage; }
            set
            {
                _FanImage = value;
                RaisePropertyChanged("FanImage");
            }
        }

        public ImageSource myIcon
        {
            get { return _myIcon; }
            set
            {
                _myIcon = value;
                RaisePropertyChanged("myIcon");
            }
        }
        
       

    }
    /// <summary>
    /// ObservableCollection that writes its property and collection changes to the console.
    /// </summary>
    [Serializable]
    public class ViewableCollection<T> : ObservableCollection<T> {

        private void CustomerPropertyChanged(object sender, PropertyChangedEventArgs e) {
            Console.WriteLine(e.PropertyName + " has been changed.");
        }

        /// <summary>
        /// Logs each added and removed item by type name, and for groups also their names.
        /// </summary>
        private void CustomerCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            Console.WriteLine("Collection has been changed: {0}", sender.GetType().ToString());
            if (e.NewItems != null) {
                foreach (var i in e.NewItems) {
                    Console.WriteLine("New item: {0}", i.GetType().ToString());
                    // Matched by full type name, so this depends on Group living in the lanlaLia
                    // namespace.
                    if (i.GetType().ToString() == "lanlaLia.Group") {

                        Group s = i as Group;
                        Console.WriteLine("New group: {0}", s.Name);
                    }
                }
            }
            if (e.OldItems != null) {
                foreach (var i in e.OldItems) {
                    Console.WriteLine("Old item: {0}", i.GetType().ToString());
                    if (i.GetType().ToString() == "lanlaLia.Group") {
                        Group s = i as Group;
                        Console.WriteLine("Old group: {0}", s.Name);
                    }

                }
            }
        }

        /// <summary>
        /// The constructor already subscribes both handlers.
        /// </summary>
        public ViewableCollection() {
            PropertyChanged += (CustomerPropertyChanged);
            CollectionChanged += (CustomerCollectionChanged);
        }

        /// <summary>
        /// Each call adds another subscription, so after one call every change is logged twice.
        /// </summary>
        public void AddCustomerCollectionChanged() {
            PropertyChanged += (CustomerPropertyChanged);
            CollectionChanged += (CustomerCollectionChanged);
        }
    }
}
