/*
 * Exposes one device's state to WPF data binding as part of the DeviceVM view model. Settable
 * properties store a value and raise a change notification. Many read-only flags and texts are
 * recomputed on every read from DeviceType, Status, stored strings or the schedule collection.
 * Some values live on the wrapped _model object (DeviceType, Brand, IsChecked, SystemVersion,
 * RegulatoryModelName and others), so writing them changes that model; the rest stay in private
 * fields here. Setters of source values also raise the names of the properties derived from them,
 * so bindings re-read those. Each command is created on first read, then reused, and forwards to a
 * method or a singleton call.
 */
using CsvHelper.Configuration;
using CsvHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Timers;
using System.Collections.ObjectModel;
using System.Windows;
using lanlaLia.Common;
using lanlaLia.Model;

namespace lanlaLia.ViewModel
{
    public partial class DeviceVM : ViewModelBase, IProjItemViewModel
    {
        /// <summary>
        /// Backing field for ProtocolText. The getter overwrites it on every read, so its initial
        /// value only matters until the first read.
        /// </summary>
        private string _protocolText = "PJLink";
        public string ProtocolText
        {
            get
            {
                // Recomputed from DeviceType on every read, so a value stored through the setter
                // lasts only until the next read. The three PJLink types show "PJLink"; every
                // other type shows BRAND_TEXT_MIVATIX.
                if (DeviceType == Interface.DeviceTypeEnum.DeviceType.PJLinkMivatix ||
                    DeviceType == Interface.DeviceTypeEnum.DeviceType.PJLinkV1 ||
                    DeviceType == Interface.DeviceTypeEnum.DeviceType.PJLinkV2)
                {
                    _protocolText = "PJLink";
                }
                else
                {
                    _protocolText = BRAND_TEXT_MIVATIX;
                }

                return _protocolText;
            }
            set
            {
                _protocolText = value;
                RaisePropertyChanged("ProtocolText");
            }
        }

        private ImageSource _icon;
        public ImageSource Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                RaisePropertyChanged("Icon");
            }
        }

        /// <summary>
        /// Starts at 5. WorkingStatus maps 5 to Disconnected and PowerStatusText maps it to the
        /// disconnected text, so a new device shows as disconnected until a status is assigned.
        /// </summary>
        private int _status = 5;
        public int Status
        {
            get { return _status; }
            set
            {
                // An equal value returns early, so repeated polls that report the same status
                // raise no notifications for Status or its derived names.
                if (_status != value)
                {
                    _status = value;
                    // StatusType, WorkingStatus, IsWebControlEnabled and PowerStatusText are
                    // computed from Status and have no setters of their own, so they are re-raised
                    // here. Any new binding derived from Status needs its name added to this list.
                    RaisePropertyChanged("Status");
                    RaisePropertyChanged("StatusType");
                    RaisePropertyChanged("WorkingStatus");
                    RaisePropertyChanged("IsWebControlEnabled");
                    RaisePropertyChanged("PowerStatusText");
                }
            }
        }

        public string StatusType
        {
            get
            {
                // Status as a decimal string: Status 2 gives "2" and the initial 5 gives "5".
                return _status.ToString();
            }
        }

        /// <summary>
        /// Stored on _model rather than in a field here, so writing it changes the model object
        /// this view model wraps.
        /// </summary>
        public Interface.DeviceTypeEnum.DeviceType DeviceType
        {
            get { return _model.DeviceType; }
            set
            {
                // Only a real change raises notifications. The names after DeviceType are flags
                // and texts computed from it. A new type-derived property needs its name added to
                // this list, or its bindings keep the old value.
                if (_model.DeviceType != value)
                {
                    _model.DeviceType = value;
                    RaisePropertyChanged("DeviceType");
                    RaisePropertyChanged("IsPJLinkMivatixAlert");
                    RaisePropertyChanged("IsUsePJLink");
                    RaisePropertyChanged("IsUseCalibre");
                    RaisePropertyChanged("IsUseCgi");
                    RaisePropertyChanged("IsAIOLED");
                    RaisePropertyChanged("IsIFP");
                    RaisePropertyChanged("IsFP");
                    RaisePropertyChanged("IsProjector");
                    RaisePropertyChanged("IsH1000");
                    RaisePropertyChanged("ProtocolText");
                }
            }
        }

        /// <summary>
        /// Initialised to the time the view model is built. The setter notifies on every
        /// assignment, even when the new time equals the old one.
        /// </summary>
        private DateTime _dtFreezeUI = DateTime.Now;
        public DateTime DT_FreezeUI
        {
            get
            {
                return _dtFreezeUI;
            }
            set
            {
                _dtFreezeUI = value;
                RaisePropertyChanged("DT_FreezeUI");
            }
        }

        private DateTime _checkedTime = DateTime.Now;
        public DateTime CheckedTime
        {
            get { return _checkedTime; }
            // The IsErrorOccur setter also writes this on every assignment, so it records when the
            // error flag was last set, not only when it last changed.
            set
            {
                _checkedTime = value;
                RaisePropertyChanged("CheckedTime");
            }
        }

        private bool _isStop = false;
        public bool IsStop
        {
            get { return _isStop; }
            // The setter is private and raises no notification, so only this class can change the
            // value and bindings are not told when it does.
            private set
            {
                _isStop = value;
            }
        }

        /// <summary>
        /// Holds the last value the getter computed. The setter writes it too, but every read of
        /// the getter recomputes and overwrites it before returning.
        /// </summary>
        private Visibility _isScheduled = Visibility.Hidden;
        public Visibility IsScheduled
        {
            get
            {
                // Records true for each schedule that is enabled and has not already passed. The
                // result is Visible if at least one entry is true and Hidden otherwise.
                List<bool> _checks = new List<bool>();

                bool isScheduleEnabled;

                // An empty ScheduleColle leaves _checks empty and gives Hidden. The collection
                // getter never returns null, so this loop always has something to iterate.
                foreach (var schedule in ScheduleColle)
                {
                    isScheduleEnabled = false;

                    // A schedule owned by this device is judged only by its own Enable flag.
                    // Parent checks and IsScheduleEnabled are skipped for it.
                    if (schedule.ComeFrom == this)
                    {
                        isScheduleEnabled = schedule.Enable;

                    }
                    else
                    {
                        // This is an exact type match, so a ComeFrom of any other type, including
                        // a subclass of these two, leaves the flag false. For a group or a group
                        // tag, IsFatherScheduleEnabled must pass first; only then is
                        // IsScheduleEnabled consulted.
                        if (schedule.ComeFrom.GetType() == typeof(GroupVM))
                        {
                            isScheduleEnabled = IsFatherScheduleEnabled(schedule, schedule.ComeFrom as GroupVM, this);
                        }
                        else if (schedule.ComeFrom.GetType() == typeof(GroupTagVM))
                        {
                            isScheduleEnabled = IsFatherScheduleEnabled(schedule, schedule.ComeFrom as GroupTagVM, this);
                        }

                        if (isScheduleEnabled)
                        {
                            isScheduleEnabled = IsScheduleEnabled(schedule);
                        }
                    }

                    Console.WriteLine($"schedule enable {isScheduleEnabled}");

                    if (!isScheduleEnabled)
                    {
                        _checks.Add(false);
                        continue;
                    }

                    // Only OneTimeEvent gets a date check. Enabled events of every other type
                    // count as active.
                    Type type = schedule.ScheduledEvent.GetType();

                    if (type == typeof(OneTimeEvent))
                    {
                        OneTimeEvent oneTimeEvent = schedule.ScheduledEvent as OneTimeEvent;

                        // An event dated before now has already run and counts as false. For
                        // example, a date one minute in the past compares below zero. A date
                        // exactly equal to now compares as zero and still counts.
                        if (DateTime.Compare(oneTimeEvent.Date, DateTime.Now) < 0)
                        {
                            _checks.Add(false);
                            continue;
                        }
                    }


                    _checks.Add(true);
                }

                // Counts the true entries. Any nonzero count gives Visible.
                var _s = from s in _checks where s == true select s;

                if (_s.Count() == 0)
                    _isScheduled = Visibility.Hidden;
                else
                    _isScheduled = Visibility.Visible;

                var output = _isScheduled;

                return output;
            }
            // Assigning raises a notification, and a binding that re-reads the property runs the
            // getter, which recomputes from the schedules. So the assigned value does not outlast
            // that read, but the assignment works as a way to refresh the display.
            set
            {
                _isScheduled = value;

                RaisePropertyChanged("IsScheduled");
            }
        }

        public bool IsCrestron
        {
            get { return _model.IsCrestron; }
            // Stored on _model. Notifies on every assignment, even when the value is unchanged.
            set
            {
                _model.IsCrestron = value;
                RaisePropertyChanged("IsCrestron");
            }
        }

        private bool _isErrorOccur = false;
        public bool IsErrorOccur
        {
            get { return _isErrorOccur; }
            // The notification fires only on a change. CheckedTime, however, is stamped with the
            // current time on every assignment, even when the flag keeps its value.
            set
            {
                if (_isErrorOccur != value)
                {
                    _isErrorOccur = value;
                    RaisePropertyChanged("IsErrorOccur");
                }

                CheckedTime = DateTime.Now;
            }
        }

        /// <summary>
        /// True for the RS232 projector type and for all three PJLink types, because IsUsePJLink
        /// covers those.
        /// </summary>
        public bool IsProjector
        {
            get
            {
                return (DeviceType == Interface.DeviceTypeEnum.DeviceType.MivatixProjectorRS232 || IsUsePJLink);
            }
        }

        public bool IsIFP
        {
            get
            {
                return DeviceType == Interface.DeviceTypeEnum.DeviceType.MivatixIFPRS232;
            }
        }

        public bool IsFP
        {
            get
            {
                return DeviceType == Interface.DeviceTypeEnum.DeviceType.MivatixFPRS232;
            }
        }

        /// <summary>
        /// Three types make this true. CalibreAIOLED is one of them, so a Calibre device is true
        /// for both IsAIOLED and IsUseCalibre.
        /// </summary>
        public bool IsAIOLED
        {
            get
            {
                return (DeviceType == Interface.DeviceTypeEnum.DeviceType.MivatixAIOLEDRS232
                    || DeviceType == Interface.DeviceTypeEnum.DeviceType.MivatixAIO163LEDRS232
                    || DeviceType == Interface.DeviceTypeEnum.DeviceType.CalibreAIOLED);
            }
        }

        public bool IsH1000
        {
            get
            {
                return DeviceType == Interface.DeviceTypeEnum.DeviceType.HQPro1000;
            }
        }

        public bool IsUsePJLink
        {
            get
            {
                return (DeviceType == Interface.DeviceTypeEnum.DeviceType.PJLinkV1
                    || DeviceType == Interface.DeviceTypeEnum.DeviceType.PJLinkV2
                    || DeviceType == Interface.DeviceTypeEnum.DeviceType.PJLinkMivatix);
            }
        }

        /// <summary>
        /// Tests the same single type as IsH1000, so the two flags always hold the same value.
        /// </summary>
        public bool IsUseCgi
        {
            get
            {
                return (DeviceType == Interface.DeviceTypeEnum.DeviceType.HQPro1000);
            }
        }

        public bool IsUseViosoProtocol
        {
            get
            {
                return (DeviceType == Interface.DeviceTypeEnum.DeviceType.ViosoAnyStation);
            }
        }

        public bool IsOCHub
        {
            get
            {
                return DeviceType == Interface.DeviceTypeEnum.DeviceType.MivatixCtrlHub;
            }
        }

        public bool IsUseCalibre
        {
            get
            {
                return (DeviceType == Interface.DeviceTypeEnum.DeviceType.CalibreAIOLED);
            }
        }


        /// <summary>
        /// Null until a result is assigned, so a binding can tell an unset state from false. The
        /// same holds for the other nullable connection flags below.
        /// </summary>
        private bool? _isCgiConnect = null;
        public bool? IsCgiConnect
        {
            get { return _isCgiConnect; }
            set
            {
                _isCgiConnect = value;
                RaisePropertyChanged("IsCgiConnect");
            }
        }

        private bool? _isCalibreConnect = null;
        public bool? IsCalibreConnect
        {
            get { return _isCalibreConnect; }
            set
            {
                _isCalibreConnect = value;
                RaisePropertyChanged("IsCalibreConnect");
            }
        }

        /// <summary>
        /// True only for PJLinkMivatix. The DeviceType setter raises it, so it follows type
        /// changes.
        /// </summary>
        public bool IsPJLinkMivatixAlert
        {
            get { return (DeviceType == Interface.DeviceTypeEnum.DeviceType.PJLinkMivatix); }
        }

        private bool? _isPJLinkConnected = null;
        public bool? IsPJLinkConnected
        {
            get { return _isPJLinkConnected; }
            set
            {
                _isPJLinkConnected = value;
                RaisePropertyChanged("IsPJLinkConnected");
            }
        }

        private bool _isPJLinkPasswordError = false;
        public bool IsPJLinkPasswordError
        {
            get { return _isPJLinkPasswordError; }
            set
            {
                _isPJLinkPasswordError = value;
                RaisePropertyChanged("IsPJLinkPasswordError");
            }
        }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Only a real change notifies, so re-selecting an already selected device raises
                // nothing.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        private bool _isDragSelected = false;
        public bool IsDragSelected
        {
            get { return _isDragSelected; }
            set
            {
                _isDragSelected = value;
                RaisePropertyChanged("IsDragSelected");
            }
        }

        /// <summary>
        /// Stored on _model, so the checked state travels with the model. Notifies on every
        /// assignment.
        /// </summary>
        public bool IsChecked
        {
            get { return _model.IsChecked; }
            set
            {
                _model.IsChecked = value;

                RaisePropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Kept in this view model only and separate from IsChecked, so changing it leaves
        /// _model.IsChecked untouched.
        /// </summary>
        private bool _isChecked_MapCtrl = false;
        public bool IsChecked_MapCtrl
        {
            get { return _isChecked_MapCtrl; }
            set
            {
                if (_isChecked_MapCtrl != value)
                {
                    _isChecked_MapCtrl = value;
                    RaisePropertyChanged("IsChecked_MapCtrl");
                }
            }
        }

        private bool _isInSameMapData;
        public bool IsInSameMapData
        {
            get { return _isInSameMapData; }
            set
            {
                if (_isInSameMapData != value)
                {
                    _isInSameMapData = value;
                    RaisePropertyChanged("IsInSameMapData");
                }
            }
        }

        private bool _isInOtherMapData;
        public bool IsInOtherMapData
        {
            get { return _isInOtherMapData; }
            set
            {
                if (_isInOtherMapData != value)
                {
                    _isInOtherMapData = value;
                    RaisePropertyChanged("IsInOtherMapData");
                }
            }
        }

        private bool _isCheckEnabled = true;
        public bool IsCheckEnabled
        {
            get { return _isCheckEnabled; }
            set
            {
                _isCheckEnabled = value; RaisePropertyChanged("IsCheckEnabled");
            }
        }

        /// <summary>
        /// Small and Large are kept as opposites: each setter assigns the other the negation of its
        /// own new value.
        /// </summary>
        private bool _isGridViewItemSmall = false;
        public bool IsGridViewItemSmall
        {
            get { return _isGridViewItemSmall; }
            set
            {
                // This inequality check ends the mutual calls after one round. Setting Small to
                // true sets Large to false. The Large setter then sets Small to true again, which
                // is already equal and returns. Large is raised first, then Small.
                if (_isGridViewItemSmall != value)
                {
                    _isGridViewItemSmall = value;
                    IsGridViewItemLarge = !_isGridViewItemSmall;
                    RaisePropertyChanged("IsGridViewItemSmall");
                }
            }
        }

        private bool _isGridViewItemLarge = true;
        public bool IsGridViewItemLarge
        {
            get { return _isGridViewItemLarge; }
            set
            {
                if (_isGridViewItemLarge != value)
                {
                    _isGridViewItemLarge = value;
                    IsGridViewItemSmall = !_isGridViewItemLarge;
                    RaisePropertyChanged("IsGridViewItemLarge");
                }
            }
        }

        /// <summary>
        /// A deadline that IsSwitchingInputSource compares with the current time. It starts at
        /// construction time, so the flag reads false from the start.
        /// </summary>
        private DateTime _switchingInputSource = DateTime.Now;
        /// <summary>
        /// Computed on every read and never raised, so a binding sees a change only when it
        /// re-reads. For example, a deadline 3 seconds ahead gives TotalSeconds of about 3 and
        /// true; once the deadline passes, the difference turns negative and the flag is false.
        /// </summary>
        public bool IsSwitchingInputSource
        {
            get
            {
                { if ((_switchingInputSource - DateTime.Now).TotalSeconds > 0) return true; else return false; }
                
            }
        }

        private string _remindLampHours = "";
        public string RemindLampHours
        {
            get { return _remindLampHours; }
            set
            {
                if (_remindLampHours != value)
                {
                    _remindLampHours = value;
                    RaisePropertyChanged("RemindLampHours");
                }
            }
        }

        /// <summary>
        /// A plain auto-property with no change notification.
        /// </summary>
        public int Lamp1RuntimeHour { get; set; }

        private string _lamp1Runtime = "0";
        public string Lamp1Runtime
        {
            get { return _lamp1Runtime; }
            set
            {
                if (_lamp1Runtime != value)
                {
                    _lamp1Runtime = value;
                    RaisePropertyChanged("Lamp1Runtime");
                    // Lamp1RuntimeValue is parsed from this string, so its notification is raised
                    // here as well.
                    RaisePropertyChanged("Lamp1RuntimeValue");
                }
            }
        }

        public int Lamp1RuntimeValue
        {
            get
            {
                // Strips thousands commas, spaces and the "hrs" suffix before parsing, so "1,234
                // hrs" becomes "1234" and gives 1234, and the initial "0" gives 0. Text that is
                // still not an integer after stripping, such as an empty string or "12.5", gives
                // -1.
                string runtime = Lamp1Runtime;
                runtime = runtime.Replace(",", "")
                                    .Replace(" ", "")
                                    .Replace("hrs", "")
                                    .Trim();

                int value;
                if (!int.TryParse(runtime, out value))
                {
                    value = -1;
                }
                return value;
            }
        }

        private string _lamp2Runtime = "0";
        public string Lamp2Runtime
        {
            get { return _lamp2Runtime; }
            set
            {
                if (_lamp2Runtime != value)
                {
                    _lamp2Runtime = value;
                    RaisePropertyChanged("Lamp2Runtime");
                }
            }
        }

        private string _muteStatus = "0";
        public string MuteStatus
        {
            get { return _muteStatus; }
            set
            {
                if (_muteStatus != value)
                {
                    _muteStatus = value;
                    RaisePropertyChanged("MuteStatus");
                }
            }
        }

        /// <summary>
        /// The initial "0 C" makes TemperatureValue read 0.
        /// </summary>
        private string _temperature = "0 C";
        public string Temperature
        {
            get { return _temperature; }
            set
            {
                if (_temperature != value)
                {
                    _temperature = value;
                    RaisePropertyChanged("Temperature");
                }
            }
        }

        public double TemperatureValue
        {
            get
            {
                // "(SOC)" must be removed before the letter C; removing C first would leave "(SO)"
                // and the parse would fail. The degree sign, C, F and spaces go next, so "45 °C"
                // becomes "45" and gives 45. No unit conversion is applied: a Fahrenheit text
                // gives its Fahrenheit number. Text that cannot be parsed gives -1.
                // double.TryParse uses the current culture, so the decimal separator follows the
                // system setting.
                string temperature = Temperature;
                temperature = temperature.Replace("(SOC)", "")
                                        .Replace("°", "")
                                        .Replace("C", "")
                                        .Replace("F", "")
                                        .Replace(" ", "")
                                        .Trim();

                double value = 0;
                if (!double.TryParse(temperature, out value))
                {
                    value = -1;
                }
                return value;
            }
        }

        private string _fanSpeedText = "";
        public string FanSpeedText
        {
            get { return _fanSpeedText; }
            set
            {
                if (_fanSpeedText != value)
                {
                    _fanSpeedText = value;
                    RaisePropertyChanged("FanSpeedText");
                }
            }
        }

        private string _inputSource = "";
        public string InputSource
        {
            get { return _inputSource; }
            set
            {
                if (_inputSource != value)
                {
                    _inputSource = value;
                    RaisePropertyChanged("InputSource");
                }
            }
        }

        public string BrandText
        {
            get
            {
                // An empty or null brand falls back to BRAND_TEXT_MIVATIX for the Mivatix device
                // types and to BRAND_TEXT_OTHERS for all others. A stored brand that contains the
                // Mivatix text in any letter case is normalised to the constant; any other brand
                // is shown as stored.
                if (_model.Brand == "" || _model.Brand == null)
                {
                    if (DeviceType == Interface.DeviceTypeEnum.DeviceType.MivatixAIOLEDRS232
                        || DeviceType == Interface.DeviceTypeEnum.DeviceType.MivatixIFPRS232
                        || DeviceType == Interface.DeviceTypeEnum.DeviceType.MivatixFPRS232
                        || DeviceType == Interface.DeviceTypeEnum.DeviceType.MivatixProjectorRS232
                        || DeviceType == Interface.DeviceTypeEnum.DeviceType.PJLinkMivatix
                        || DeviceType == Interface.DeviceTypeEnum.DeviceType.MivatixCtrlHub)
                    {
                        return BRAND_TEXT_MIVATIX;
                    }
                    else
                    {
                        return BRAND_TEXT_OTHERS;
                    }
                }
                else if (_model.Brand.ToUpper().IndexOf(BRAND_TEXT_MIVATIX.ToUpper()) >= 0)
                {
                    return BRAND_TEXT_MIVATIX;
                }

                return _model.Brand;
            }
            // Writes the raw value to _model.Brand. The getter's fallback and normalising apply
            // only when reading, so the model keeps the text exactly as given.
            set
            {
                _model.Brand = value;
                RaisePropertyChanged("BrandText");
            }
        }

        private string _modelNumberText = "";
        public string ModelNumberText
        {
            get
            {
                return _modelNumberText;
            }
            set
            {
                _modelNumberText = value;
                RaisePropertyChanged("ModelNumberText");
            }
        }

        /// <summary>
        /// Stored on _model. Notifies only on a real change.
        /// </summary>
        public string SystemVersion
        {
            get { return _model.SystemVersion; }
            set
            {
                if (_model.SystemVersion != value)
                {
                    _model.SystemVersion = value;
                    RaisePropertyChanged("SystemVersion");
                }
            }
        }

        private string _modelName = "";
        public string ModelName
        {
            get { return _modelName; }
            set
            {
                if (_modelName != value)
                {
                    _modelName = value;
                    RaisePropertyChanged("ModelName");
                }
            }
        }

        public string RegulatoryModelName
        {
            get { return _model.RegulatoryModelName; }
            set
            {
                if (_model.RegulatoryModelName != value)
                {
                    _model.RegulatoryModelName = value;
                    RaisePropertyChanged("RegulatoryModelName");
                    // IsSupportWebControl depends on this name, so it is raised here too.
                    RaisePropertyChanged("IsSupportWebControl");
                }
            }
        }

        /// <summary>
        /// True when WebControlModelSet contains the current regulatory model name. The
        /// RegulatoryModelName setter raises it.
        /// </summary>
        public bool IsSupportWebControl { get => WebControlModelSet.Contains(RegulatoryModelName); }

        /// <summary>
        /// WorkingStatus returns Disconnected only for Status 5, so this is false for Status 5 and
        /// true for every other status. The Status setter raises it.
        /// </summary>
        public bool IsWebControlEnabled { get => WorkingStatus!= Interface.StateEnum.WorkingStates.Disconnected; }

        /// <summary>
        /// Each image default here and below is a pack URI that names an image resource built into
        /// the application. Some of these setters notify on every assignment and others only on a
        /// change.
        /// </summary>
        private string _allErrorImage = "pack://application:,,,/Resources/Icon/status_no_error_off_Normal.png";
        public string AllErrorImage
        {
            get { return _allErrorImage; }
            set
            {
                _allErrorImage = value; RaisePropertyChanged("AllErrorImage");
            }
        }

        private string _lastErrorImage = "pack://application:,,,/Resources/Icon/status_no_error_off_Normal.png";
        public string LastErrorImage
        {
            get { return _lastErrorImage; }
            set
            {
                _lastErrorImage = value; RaisePropertyChanged("LastErrorImage");
            }
        }

        private string _errorText = "";
        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value; RaisePropertyChanged("ErrorText");
            }
        }

        private string _statusImage = "pack://application:,,,/Resources/Icon/green.png";
        public string StatusImage
        {
            get { return _statusImage; }
            set
            {
                _statusImage = value; RaisePropertyChanged("StatusImage");
            }
        }

        private string _vmuteImage = "pack://application:,,,/Resources/Icon/projectorOK.png";
        public string VmuteImage
        {
            get { return _vmuteImage; }
            set
            {
                _vmuteImage = value; RaisePropertyChanged("VmuteImage");
            }
        }

        private string _amuteImage = "pack://application:,,,/Resources/Icon/phonephoneNo.png";
        public string AmuteImage
        {
            get { return _amuteImage; }
            set
            {
                _amuteImage = value; RaisePropertyChanged("AmuteImage");
            }
        }

        private string _lampErrorImage = "pack://application:,,,/Resources/Icon/statuslampok.png";
        public string LampErrorImage
        {
            get { return _lampErrorImage; }
            set
            {
                if (_lampErrorImage != value)
                {
                    _lampErrorImage = value; RaisePropertyChanged("LampErrorImage");
                }
            }
        }

        private string _tempErrorImage = "pack://application:,,,/Resources/Icon/statustempok.png";
        public string TempErrorImage
        {
            get { return _tempErrorImage; }
            set
            {
                if (_tempErrorImage != value)
                {
                    _tempErrorImage = value; RaisePropertyChanged("TempErrorImage");
                }
            }
        }

        private string _fanErrorImage = "pack://application:,,,/Resources/Icon/statusfanok.png";
        public string FanErrorImage
        {
            get { return _fanErrorImage; }
            set
            {
                if (_fanErrorImage != value)
                {
                    _fanErrorImage = value; RaisePropertyChanged("FanErrorImage");
                }
            }
        }

        private string _networkErrorImage = "pack://application:,,,/Resources/Icon/statusnetworkok.png";
        public string NetworkErrorImage
        {
            get { return _networkErrorImage; }
            set
            {
                if (_networkErrorImage != value)
                {
                    _networkErrorImage = value; RaisePropertyChanged("NetworkErrorImage");
                }
            }
        }

        private string _lampImage = "pack://application:,,,/Resources/Icon/statuslampok.png";
        public string LampImage
        {
            get { return _lampImage; }
            set
            {
                if (_lampImage != value)
                {
                    _lampImage = value; RaisePropertyChanged("LampImage");
                }
            }
        }

        private string _tempImage = "pack://application:,,,/Resources/Icon/statustempok.png";
        public string TempImage
        {
            get { return _tempImage; }
            set
            {
                if (_tempImage != value)
                {
                    _tempImage = value; RaisePropertyChanged("TempImage");
                }
            }
        }

        private string _fanImage = "pack://application:,,,/Resources/Icon/statusfanok.png";
        public string FanImage
        {
            get { return _fanImage; }
            set
            {
                if (_fanImage != value)
                {
                    _fanImage = value; RaisePropertyChanged("FanImage");
                }
            }
        }

        /// <summary>
        /// Null until a value is assigned. The != comparison of two bool? values treats null as a
        /// distinct value, so going from null to false still notifies.
        /// </summary>
        private bool? _isOSDLockSupport = null;
        public bool? IsOSDLockSupport
        {
            get { return _isOSDLockSupport; }
            set
            {
                if (_isOSDLockSupport != value)
                {
                    _isOSDLockSupport = value; RaisePropertyChanged("IsOSDLockSupport");
                }
            }
        }

        private bool? _isOSDLocked = null;
        public bool? IsOSDLocked
        {
            get { return _isOSDLocked; }
            set
            {
                if (_isOSDLocked != value)
                {
                    _isOSDLocked = value; RaisePropertyChanged("IsOSDLocked");
                }
            }
        }

        
        /// <summary>
        /// Stored on _model. Notifies on every assignment.
        /// </summary>
        public bool IsUnlocatedOnMap
        {
            get { return _model.IsUnlocatedOnMap; }
            set
            {
                _model.IsUnlocatedOnMap = value;
                RaisePropertyChanged("IsUnlocatedOnMap");
            }
        }

        /// <summary>
        /// Maps the numeric Status: 1 is powered on and refined below, 2 is cooling, 3 is warm-up,
        /// 5 is disconnected. Every other value, including 0 and 4, reads as PowerOFF.
        /// </summary>
        public Interface.StateEnum.WorkingStates WorkingStatus
        {
            get
            {
                if (Status == 1)
                {
                    // While powered on, the first matching activity wins, in this order: OSD
                    // export, OSD import, active focus, ACU processing, CA processing. Each OSD
                    // state needs both its flag and the matching OSDCloneStatus. For example,
                    // IsOSDExporting true with status Importing falls through to the import check.
                    // With no activity, the state is plain PowerON.
                    if (IsOSDExporting == true && OSDCloneStatus == OSDCloneResult.Exporting)
                    {
                        return Interface.StateEnum.WorkingStates.OSDCloneExporting;
                    }
                    else if (IsOSDImporting == true && OSDCloneStatus == OSDCloneResult.Importing)
                    {
                        return Interface.StateEnum.WorkingStates.OSDCloneImporting;
                    }
                    else if (IsActiveFocusProcessing == true)
                    {
                        return Interface.StateEnum.WorkingStates.ActiveFocus;
                    }
                    else if (ACUDataContext.IsACUProcessing == true)
                    {
                        return Interface.StateEnum.WorkingStates.ActiveColorUniformity;
                    }
                    else if (CADataContext.IsCAProcessing == true)
                    {
                        return Interface.StateEnum.WorkingStates.CameraAutoTune;
                    }
                    else
                    {
                        return Interface.StateEnum.WorkingStates.PowerON;
                    }

                }
                else if (Status == 2)
                {
                    return Interface.StateEnum.WorkingStates.PowerCooling;
                }
                else if (Status == 3)
                {
                    return Interface.StateEnum.WorkingStates.PowerWarmup;
                }
                else if (Status == 5)
                {
                    return Interface.StateEnum.WorkingStates.Disconnected;
                }
                else
                {
                    return Interface.StateEnum.WorkingStates.PowerOFF;
                }
            }
        }

        /// <summary>
        /// Notifies on every assignment. It also raises MapMetaDataText, which reads from the bound
        /// map.
        /// </summary>
        private MapDataVM _bindingMapData = null;
        public MapDataVM BindingMapData
        {
            get { return _bindingMapData; }
            set
            {
                _bindingMapData = value;
                RaisePropertyChanged("BindingMapData");
                RaisePropertyChanged("MapMetaDataText");
            }
        }

        /// <summary>
        /// Created on first read, so the getter never returns null. Assigning null is allowed, and
        /// the next read creates a new empty collection. IsScheduled relies on this when it
        /// iterates.
        /// </summary>
        private ObservableCollection<ScheduleVM> _scheduleColle = null;
        public ObservableCollection<ScheduleVM> ScheduleColle
        {
            get
            {
                if (_scheduleColle == null)
                {
                    _scheduleColle = new ObservableCollection<ScheduleVM>();
                }
                return _scheduleColle;
            }
            set
            {
                _scheduleColle = value;
                RaisePropertyChanged("ScheduleColle");
            }
        }

        ObservableCollection<bool> _scheduleEnableColle = new ObservableCollection<bool>();
        public ObservableCollection<bool> ScheduleEnableColle
        {
            get { return _scheduleEnableColle; }
            set
            {
                _scheduleEnableColle = value;
                RaisePropertyChanged("ScheduleEnableColle");
            }
        }

        public ObservableCollection<MapDataVM> SelectMapDataColle { get; set; }

        /// <summary>
        /// Created lazily like ScheduleColle, so reads never return null.
        /// </summary>
        private ObservableCollection<SelectGroupVM> _selectGroupColle = null;
        public ObservableCollection<SelectGroupVM> SelectGroupColle
        {
            get
            {
                if (_selectGroupColle == null)
                {
                    _selectGroupColle = new ObservableCollection<SelectGroupVM>();
                }
                return _selectGroupColle;
            }
            set
            {
                _selectGroupColle = value;
                RaisePropertyChanged("SelectGroupColle");
            }
        }

        /// <summary>
        /// Unlike the two collections above, this one is not created lazily. GroupTagsText iterates
        /// it, so it must be assigned before that text is read.
        /// </summary>
        public ObservableCollection<GroupTagVM> GroupTagColle { get; set; }

        private int _isExited = 0;
        public int IsExited
        {
            get
            {
                // The source depends on the protocol: PJLink types read _pjlinkCtrl and other
                // types read tws. A PJLink type with no _pjlinkCtrl gives 0 without consulting
                // tws, and a missing tws also gives 0. The field caches the last result but is
                // refreshed on every read.
                if (IsUsePJLink)
                {
                    if (_pjlinkCtrl != null)
                        _isExited = _pjlinkCtrl.IsExited;
                    else
                        _isExited = 0;
                }
                else if(tws != null )
                {
                    _isExited = tws.IsExited;
                }
                else
                {
                    _isExited = 0;
                }
                return _isExited;
            }
        }

        public int H1000PresetIndex
        {
            get { return _h1000PresetIndex; }
            set
            {
                if (_h1000PresetIndex != value)
                {
                    _h1000PresetIndex = value;
                    RaisePropertyChanged("H1000PresetIndex");
                }
            }
        }

        public int WebPort
        {
            get { return _webPort; }
            set
            {
                if (_webPort != value)
                {
                    _webPort = value;
                    RaisePropertyChanged("WebPort");
                }
            }
        }

        public string GroupTagsText
        {
            get
            {
                string tags = "";
                // A separator is added only once tags already holds text. So tags A, B and C give
                // "A, B, C", one tag gives just its name, and no tags give "".
                foreach (GroupTagVM tag in GroupTagColle)
                {
                    if (tags != "")
                    {
                        tags += ", ";
                    }
                    tags += tag.Name;
                }

                return tags;
            }
        }

        public string MapMetaDataText
        {
            get
            {
                string metaData = "";
                // With no map bound the text is "". The BindingMapData setter raises this name, so
                // the text follows map changes.
                if (BindingMapData != null)
                {
                    metaData = BindingMapData.MetaDataText;
                }
                return metaData;
            }
        }

        public string PowerStatusText
        {
            get
            {
                string _pStatusText = "";
                // Each text is looked up in the application resources by key on every read, so it
                // reflects whatever resources are currently loaded. Status 4 and any other
                // unlisted value leave the text empty. FindResource throws if a listed key is not
                // found.
                switch (Status)
                {
                    case 0:
                        _pStatusText = (string)Application.Current.FindResource("str_PowerOff");

                        break;
                    case 1:
                        _pStatusText = (string)Application.Current.FindResource("str_PowerOn");

                        break;
                    case 2:
                        _pStatusText = (string)Application.Current.FindResource("str_Cooling");

                        break;
                    case 3:
                        _pStatusText = (string)Application.Current.FindResource("str_WarmUp");

                        break;
                    case 5:
                        _pStatusText = (string)Application.Current.FindResource("str_Disconnected");

                        break;
                }

                return _pStatusText;
            }
        }
        public string TempratureStatusText
        {
            get
            {
                string _tStatusText = "";
                // Reads TemperatureState on every access. Error and Failure share the str_Error
                // text, and Unavailable has its own key. A state not listed here leaves the text
                // empty.
                switch (TemperatureState)
                {
                    case Interface.StateEnum.ErrorStates.NoError:
                        _tStatusText = (string)Application.Current.FindResource("str_Normal");

                        break;
                    case Interface.StateEnum.ErrorStates.Warning:
                        _tStatusText = (string)Application.Current.FindResource("str_Warning");

                        break;
                    case Interface.StateEnum.ErrorStates.Error:
                        _tStatusText = (string)Application.Current.FindResource("str_Error");

                        break;
                    case Interface.StateEnum.ErrorStates.Unavailable:
                        _tStatusText = (string)Application.Current.FindResource("str_AlertRepository_17");

                        break;
                    case Interface.StateEnum.ErrorStates.Failure:
                        _tStatusText = (string)Application.Current.FindResource("str_Error");

                        break;
                }

                return _tStatusText;
            }
        }
        public string FanStatusText
        {
            get
            {
                string _fStatusText = "";
                // Same mapping as the temperature text, driven by FanState instead.
                switch (FanState)
                {
                    case Interface.StateEnum.ErrorStates.NoError:
                        _fStatusText = (string)Application.Current.FindResource("str_Normal");

                        break;
                    case Interface.StateEnum.ErrorStates.Warning:
                        _fStatusText = (string)Application.Current.FindResource("str_Warning");

                        break;
                    case Interface.StateEnum.ErrorStates.Error:
                        _fStatusText = (string)Application.Current.FindResource("str_Error");

                        break;
                    case Interface.StateEnum.ErrorStates.Unavailable:
                        _fStatusText = (string)Application.Current.FindResource("str_AlertRepository_17");

                        break;
                    case Interface.StateEnum.ErrorStates.Failure:
                        _fStatusText = (string)Application.Current.FindResource("str_Error");

                        break;
                }

                return _fStatusText;
            }
        }

        private bool _hybridGatewayRoutingEnabled = false;
        public bool HybridGatewayRoutingEnabled
        {
            get { return _hybridGatewayRoutingEnabled; }
            set
            {
                if (_hybridGatewayRoutingEnabled != value)
                {
                    _hybridGatewayRoutingEnabled = value;
                    RaisePropertyChanged("HybridGatewayRoutingEnabled");
                }
            }
        }

        /// <summary>
        /// Stored as assigned. It is separate from ScreenOrientation, which is derived from the
        /// resolution text.
        /// </summary>
        private PortraitModeOrientations _portraitModeOrientation = PortraitModeOrientations.NULL;
        public PortraitModeOrientations PortraitModeOrientation
        {
            get { return _portraitModeOrientation; }
            set
            {
                if (_portraitModeOrientation != value)
                {
                    _portraitModeOrientation = value;
                    RaisePropertyChanged("PortraitModeOrientation");
                }
            }
        }

        private PortraitModeOrientations _screenOrientation = PortraitModeOrientations.NULL;
        public PortraitModeOrientations ScreenOrientation
        {
            get
            {
                // Derived from ScreenResolution on every read and expected as width, a lowercase
                // 'x', then height. "1920x1080" gives Horizontal, "1080x1920" gives Vertical and
                // "1080x1080" gives NULL. A null or empty text, an uppercase X, or more than one
                // 'x', as in "1920x1080x60", also gives NULL.
                string tempRes = _screenResolution;
                if (tempRes == null || tempRes == "" || tempRes.Split('x').Length != 2)
                {
                    return PortraitModeOrientations.NULL;
                }

                string[] tempResArray = tempRes.Split('x');
                double screenWidth = double.MinValue;
                double screenHeight = double.MinValue;
                // double.MinValue is only a starting value. TryParse overwrites it, and a failed
                // parse on either side returns NULL before the numbers are used.
                if (!double.TryParse(tempResArray[0], out screenWidth))
                    return PortraitModeOrientations.NULL;
                if (!double.TryParse(tempResArray[1], out screenHeight))
                    return PortraitModeOrientations.NULL;

                if (screenWidth > screenHeight)
                {
                    _screenOrientation = PortraitModeOrientations.Horizontal;
                }
                else if(screenWidth < screenHeight)
                {
                    _screenOrientation = PortraitModeOrientations.Vertical;
                }
                else
                {
                    _screenOrientation = PortraitModeOrientations.NULL;
                }

                return _screenOrientation;
            }
            // Assigning stores and notifies, but the next read replaces the field with the value
            // computed from ScreenResolution. When that text cannot be parsed, the read returns
            // NULL and leaves the field untouched.
            set
            {
                if (_screenOrientation != value)
                {
                    _screenOrientation = value;
                    RaisePropertyChanged("ScreenOrientation");
                }
            }
        }

        private string _screenResolution = null;
        /// <summary>
        /// ScreenOrientation is computed from this text each time it is read. Only a real change
        /// notifies.
        /// </summary>
        public string ScreenResolution
        {
            get
            {
                return _screenResolution;
            }
            set
            {
                if (_screenResolution != value)
                {
                    _screenResolution = value;
                    RaisePropertyChanged("ScreenResolution");
                }
            }
        }

        /// <summary>
        /// Each command is created on its first read and then cached, so every binding gets the
        /// same instance. This one passes its work to ExecuteCommand by name.
        /// </summary>
        private CommandBase _cmdRetryGetSearchInformation = null;
        public CommandBase CmdRetryGetSearchInformation
        {
            get
            {
                return _cmdRetryGetSearchInformation
                    ?? (_cmdRetryGetSearchInformation = new CommandBase(
                    x =>
                    {
                        ExecuteCommand("CmdRetryGetSearchInformation");
                    }, null));
            }
        }

        private CommandBase _cmdShowActiveFocusErrorMessage = null;
        public CommandBase CmdShowActiveFocusErrorMessage
        {
            get
            {
                return _cmdShowActiveFocusErrorMessage
                    ?? (_cmdShowActiveFocusErrorMessage = new CommandBase(
                    x =>
                    {
                        ShowActiveFocusErrorMessage();
                    }, null));
            }
        }

        private CommandBase _cmdRetryActiveFocus = null;
        public CommandBase CmdRetryActiveFocus
        {
            get
            {
                return _cmdRetryActiveFocus
                    ?? (_cmdRetryActiveFocus = new CommandBase(
                    x =>
                    {
                        RetryActiveFocus();
                    }, null));
            }
        }

        private CommandBase _cmdCloseActiveFocusStatus = null;
        public CommandBase CmdCloseActiveFocusStatus
        {
            get
            {
                return _cmdCloseActiveFocusStatus
                    ?? (_cmdCloseActiveFocusStatus = new CommandBase(
                    x =>
                    {
                        CloseActiveFocusState();
                    }, null));
            }
        }

        private CommandBase _cmdRetryOSDClone = null;
        public CommandBase CmdRetryOSDClone
        {
            get
            {
                return _cmdRetryOSDClone
                    ?? (_cmdRetryOSDClone = new CommandBase(
                    x =>
                    {
                        RetryOSDClone();
                    }, null));
            }
        }

        private CommandBase _cmdCloseOSDCloneStatus = null;
        public CommandBase CmdCloseOSDCloneStatus
        {
            get
            {
                return _cmdCloseOSDCloneStatus
                    ?? (_cmdCloseOSDCloneStatus = new CommandBase(
                    x =>
                    {
                        CloseOSDCloneStatus();
                    }, null));
            }
        }

        /// <summary>
        /// The lambda reads JsonRpcPassword when the command runs, not when it is created, so a
        /// retry uses the password current at that moment.
        /// </summary>
        private CommandBase _cmdRetryConnectJsonRpc = null;
        public CommandBase CmdRetryConnectJsonRpc
        {
            get
            {
                return _cmdRetryConnectJsonRpc
                    ?? (_cmdRetryConnectJsonRpc = new CommandBase(
                    x =>
                    {
                        ConnectJsonRpcAsync(JsonRpcPassword);
                    }, null));
            }
        }

        private CommandBase _cmdH1000Preview = null;
        public CommandBase CmdH1000Preview
        {
            get
            {
                return _cmdH1000Preview
                    ?? (_cmdH1000Preview = new CommandBase(
                    x =>
                    {
                        OpenH1000Preview();
                    }, null));
            }
        }

        private CommandBase _cmdH1000Preset = null;
        public CommandBase CmdH1000Preset
        {
            get
            {
                return _cmdH1000Preset
                    ?? (_cmdH1000Preset = new CommandBase(
                    x =>
                    {
                        // The command parameter is cast to string, so a binding must pass a string
                        // or null; any other type throws. The call names this device as its target
                        // and tags it with the Menu source name.
                        SingletonCmd.Instance.SendSwitchPresetCommandSingle((string)x, this, Interface.CommandFromEnumerator.TypeEnum.Menu.ToString());
                    }, null));
            }
        }

        private CommandBase _cmdH1000LogoOn = null;
        public CommandBase CmdH1000LogoOn
        {
            get
            {
                return _cmdH1000LogoOn
                    ?? (_cmdH1000LogoOn = new CommandBase(
                    x =>
                    {
                        // The logo-on and logo-off commands share SetH1000LogoState and differ
                        // only in the flag.
                        SetH1000LogoState(true, Interface.CommandFromEnumerator.TypeEnum.Menu.ToString());
                    }, null));
            }
        }

        private CommandBase _cmdH1000LogoOff = null;
        public CommandBase CmdH1000LogoOff
        {
            get
            {
                return _cmdH1000LogoOff
                    ?? (_cmdH1000LogoOff = new CommandBase(
                    x =>
                    {
                        SetH1000LogoState(false, Interface.CommandFromEnumerator.TypeEnum.Menu.ToString());
                    }, null));
            }
        }

        private CommandBase _cmdH1000UploadLogo = null;
        public CommandBase CmdH1000UploadLogo
        {
            get
            {
                return _cmdH1000UploadLogo
                    ?? (_cmdH1000UploadLogo = new CommandBase(
                    x =>
                    {
                        // Both upload commands pass the same Menu source tag as the other H1000
                        // commands.
                        UploadH1000Logo(Interface.CommandFromEnumerator.TypeEnum.Menu.ToString());
                    }, null));
            }
        }

        private CommandBase _cmdH1000UploadLogoAutoOn = null;
        public CommandBase CmdH1000UploadLogoAutoOn
        {
            get
            {
                return _cmdH1000UploadLogoAutoOn
                    ?? (_cmdH1000UploadLogoAutoOn = new CommandBase(
                    x =>
                    {
                        UploadH1000LogoAutoOn(Interface.CommandFromEnumerator.TypeEnum.Menu.ToString());
                    }, null));
            }
        }
    }
}
