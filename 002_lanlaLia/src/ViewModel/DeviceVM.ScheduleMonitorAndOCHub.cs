/*
 * Mirrors a polled device's state into bindable properties and runs its timed jobs. A one-second
 * timer, recreated by TimerKeepAlive whenever UpdateUI runs, drives CheckSchedule. CheckSchedule
 * works at most once a minute and hands each schedule whose time matches to a background Worker,
 * and _scheduleWorkTable stops the same schedule from running twice at once. UpdateUI copies the
 * snapshot held in tws into properties, derives fan, temperature, lamp and network states, joins
 * their error images into one string and raises DeviceError when that string changes. Two timer
 * callbacks re-probe the web port and JSON-RPC support hourly. The hub commands send requests
 * through _jsonRpcCtrl and hand each reply to ParseOCHubResponse without waiting.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.Interface;
using lanlaLia.View;

namespace lanlaLia.ViewModel
{
    public partial class DeviceVM : ViewModelBase, IProjItemViewModel
    {
#region Schedule
        /// <summary>
        /// Elapsed handler for the one-second timer built in TimerKeepAlive, so it runs on a timer
        /// thread rather than the UI thread. Real work happens only on the first tick at least 60
        /// seconds after _previousTime. Each schedule must pass its parent gate and then
        /// IsScheduleEnabled, and its event type decides whether FireScheduledEvent is called in
        /// this pass.
        /// </summary>
        private void CheckSchedule(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            var now = DateTime.Now;
            var timeSpanSinceLast = now - _previousTime;

            // Returns before the throttle, so a null collection leaves _previousTime untouched and
            // the next tick tries again.
            if (ScheduleColle == null)
                return;

            // check schedule by min
            if (timeSpanSinceLast.TotalSeconds >= 60)
            {
                // Truncates to the whole minute. Example: a pass at 10:05:37.4 stores 10:05:00, so
                // the next pass runs on the first tick at or after 10:06:00, and passes stay on
                // minute boundaries instead of drifting with tick delays.
                _previousTime = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMinute);

                // Global Control - Basic Features Mode
                if (SettingsManager.Instance.IsBasicFeaturesMode)
                {
                    // _previousTime has already moved forward, so in this mode the skip message
                    // goes out once per minute, not once per tick.
                    BroadcastMsg("MONITOR", "CheckSchedule", $"Basic Features Mode is enabled, skip all schedules.");
                    return;
                }

                BroadcastMsg("MONITOR> <CheckSchedule");

                // ref_id is renumbered 1..n in enumeration order on every pass, so it always
                // follows the current order of ScheduleColle.
                var i = 0;
                foreach (var s in ScheduleColle)
                {
                    i++;
                    s.ref_id = i;

                    // Parent gate. A schedule owned by this device uses only its Enable flag.
                    // Group and group-tag schedules also need their parent to accept this device.
                    // Any other ComeFrom type leaves the flag false, so the schedule is skipped.
                    // GetType is compared exactly, so a subclass of GroupVM or GroupTagVM does not
                    // match.
                    var isFatherEnabled = false;

                    if (s.ComeFrom == this)
                    {
                        isFatherEnabled = s.Enable;
                    }
                    else
                    {
                        if (s.ComeFrom.GetType() == typeof(GroupVM))
                        {
                            isFatherEnabled = IsFatherScheduleEnabled(s, s.ComeFrom as GroupVM, this);
                        }
                        else if (s.ComeFrom.GetType() == typeof(GroupTagVM))
                        {
                            isFatherEnabled = IsFatherScheduleEnabled(s, s.ComeFrom as GroupTagVM, this);
                        }
                    }

                    if (isFatherEnabled == false)
                        continue;

                    if (IsScheduleEnabled(s) == false)
                        continue;

                    // Dispatches on the exact runtime type. Event types other than the three below
                    // are never fired.
                    var t = s.ScheduledEvent.GetType();
                    Console.WriteLine(t);
                    if (typeof(EveryDayEvent) == t)
                    {
                        var everyDayEvent = s.ScheduledEvent as EveryDayEvent;
                        Console.WriteLine($"{everyDayEvent.Hours} {everyDayEvent.Minutes} {DateTime.Now.Hour} {DateTime.Now.Minute}");
                        // Fires when the stored hour and minute equal the current clock. Because
                        // passes run once per minute, this normally matches a single pass per day.
                        if (everyDayEvent.Hours == DateTime.Now.Hour && everyDayEvent.Minutes == DateTime.Now.Minute)
                        {
                            FireScheduledEvent(s);
                        }
                        else if (s.IsRepeat)
                        {
                            // For a repeating schedule, every pass whose time of day is earlier
                            // than FinishTime fires. Example: FinishTime 18:00:00 and now 14:30:05
                            // give a difference of 3:29:55, so it fires; at 18:00:02 the
                            // difference is negative and it stops. FireScheduledEvent skips the
                            // schedule while its previous worker is still running.
                            TimeSpan ts = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                            TimeSpan ts_diff = s.FinishTime - ts;
                            if (ts_diff > TimeSpan.Zero)
                            {
                                FireScheduledEvent(s);
                            }
                        }
                    }
                    else if (typeof(WeeklyEvent) == t)
                    {
                        var weeklyEvent = s.ScheduledEvent as WeeklyEvent;
                        // Days is indexed 0 (Sunday) to 6 (Saturday) through GetDayOfWeek. Each
                        // index maps to a different day, so at most one index matches today and a
                        // weekly schedule fires at most once per pass.
                        for (int ii = 0; ii < 7; ii++)
                        {
                            if (weeklyEvent.Days[ii] && DateTime.Now.DayOfWeek == GetDayOfWeek(ii))
                            {
                                if (weeklyEvent.Hours == DateTime.Now.Hour && weeklyEvent.Minutes == DateTime.Now.Minute)
                                {
                                    FireScheduledEvent(s);
                                }
                                else if (s.IsRepeat)
                                {
                                    TimeSpan ts = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                                    TimeSpan ts_diff = s.FinishTime - ts;
                                    if (ts_diff > TimeSpan.Zero)
                                    {
                                        FireScheduledEvent(s);
                                    }
                                }
                            }
                        }
                    }
                    else if (typeof(OneTimeEvent) == t)
                    {
                        var oneTimeEvent = s.ScheduledEvent as OneTimeEvent;
                        // Only the calendar date is compared. On any other day the one-time
                        // schedule does nothing, repeating or not.
                        if (oneTimeEvent.Date.Date == DateTime.Today.Date)
                        {
                            if (oneTimeEvent.Hours == DateTime.Now.Hour && oneTimeEvent.Minutes == DateTime.Now.Minute)
                            {
                                // IsScheduled is raised before firing and ReloadSchedule is sent
                                // after it, so views can refresh a one-time schedule. These two
                                // notifications are sent only in the one-time branch.
                                RaisePropertyChanged("IsScheduled");
                                FireScheduledEvent(s);
                                NotificationCenter.Notify("ReloadSchedule", "");
                            }
                            else if (s.IsRepeat)
                            {
                                TimeSpan ts = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                                TimeSpan ts_diff = s.FinishTime - ts;
                                if (ts_diff > TimeSpan.Zero)
                                {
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
#endregion Schedule

#region Monitor

        /// <summary>
        /// Update Model from Tws
        /// </summary>
        private void UpdateUI()
        {
            // Each refresh keeps the schedule timer alive. If the timer was never made or has
            // stopped, it is recreated here, so schedule checks depend on refreshes taking place.
            TimerKeepAlive();

            // During a power transition, DT_FreezeUI acts as a deadline. While the deadline is
            // still in the future, the polled status is overwritten with the view model's status,
            // so the transitional state stays on screen.
            if (this.Status == (int)StateEnum.DeviceEnum.PROJECTOR_ON_PROCESSING
                || this.Status == (int)StateEnum.DeviceEnum.PROJECTOR_OFF_PROCESSING)
            {
                // If the polled value already equals what this block writes once the wait ends (0
                // for ON_PROCESSING, 1 for OFF_PROCESSING), the deadline is pulled back to now,
                // which ends the wait early.
                if (this.Status == (int)StateEnum.DeviceEnum.PROJECTOR_ON_PROCESSING
                    && tws.mStatus == 0)
                {
                    DT_FreezeUI = DateTime.Now;
                }

                if ((this.Status == (int)StateEnum.DeviceEnum.PROJECTOR_OFF_PROCESSING)
                    && tws.mStatus == 1)
                {
                    DT_FreezeUI = DateTime.Now;
                }

                // This is positive only while DT_FreezeUI is later than now. Setting it to now
                // above makes it zero or negative.
                if ((DT_FreezeUI - DateTime.Now).TotalSeconds > 0)
                {
                    this.tws.mStatus = this.Status;
                    return;
                }

                // After the wait, tws.mStatus is forced to 0 or 1, so the status sync below moves
                // Status out of the processing state.
                if (this.Status == (int)StateEnum.DeviceEnum.PROJECTOR_ON_PROCESSING)
                    this.tws.mStatus = 0;
                if (this.Status == (int)StateEnum.DeviceEnum.PROJECTOR_OFF_PROCESSING)
                    this.tws.mStatus = 1;
            }

            if (tws == null)
                return;

            /// Unbox ///////////////////////////////////////////////////////////////////

            //get AMAC addr
            if (tws.IsUpdateMacAddress)
            {
                // The list is cleared on every refresh while the flag is set. The flag is reset
                // only when a non-empty address arrives, so the list stays empty until one does.
                _model.MacAddressList.Clear();
                if (tws.mMacAddress != "" && tws.mMacAddress != null)
                {
                    _model.MacAddressList.Add(tws.mMacAddress);
                    tws.IsUpdateMacAddress = false;
                    RaisePropertyChanged("MacAddressText");
                }
            }

            // StatusImage is copied only when Status itself changes.
            if (tws.mStatus != this.Status)
            {
                this.Status = tws.mStatus;
                if (tws.mStatusImage != this.StatusImage)
                    this.StatusImage = tws.mStatusImage;
            }

            // Only the powered-on status reads the detailed values. Every other status falls
            // through to the reset in the else branch.
            if (this.Status == (int)StateEnum.DeviceEnum.PROJECTOR_ON)
            {
                if (tws.mSystemVersion != this.SystemVersion && tws.mSystemVersion != "" && tws.mSystemVersion != null)
                {
                    this.SystemVersion = tws.mSystemVersion;
                }

                // When this view model already has a serial number, it is compared with the polled
                // one and a mismatch is flagged. When it has none, the polled one is adopted. A
                // null polled serial changes nothing.
                if (tws.mSerialNumber != null && this.SerialNumber != null && this.SerialNumber != "")
                {
                    this.IsSnVsTwsSnDifferent = tws.mSerialNumber != this.SerialNumber;
                }
                else if ((this.SerialNumber == null || this.SerialNumber == "") && tws.mSerialNumber != null)
                {
                    this.SerialNumber = tws.mSerialNumber;
                }

                if (tws.mLamp1Runtime != _lamp1str)
                    _lamp1str = tws.mLamp1Runtime;
                if (tws.mLamp2Runtime != _lamp2str)
                    _lamp2str = tws.mLamp2Runtime;
                if (tws.mInputSource != _sigstr)
                    _sigstr = tws.mInputSource;
                // Only a change of the active-focus status is acted on. Entering Processing hands
                // control to GotoActiveFocusStatus and returns, which skips the remaining updates,
                // the error-image aggregation and the final property notifications for this
                // refresh.
                if (tws.mActiveFocusStatus != _afStatus)
                {
                    _afStatus = tws.mActiveFocusStatus;
                    var afEnum = TryParseAFStatus(_afStatus);
                    if (afEnum == ActiveFocusStatusEnums.Processing)
                    {
                        GotoActiveFocusStatus();
                        return;
                    }
                }

                if (tws.mRegulatoryModelName != this.RegulatoryModelName)
                {
                    this.RegulatoryModelName = tws.mRegulatoryModelName;
                }

                // "0" and "1" both mean the lock is supported, unlocked or locked. Any other
                // value, including "F" and null, marks it unsupported and sets the locked state to
                // null.
                if (tws.mOSDLockStatus == "0")
                {
                    IsOSDLockSupport = true;
                    IsOSDLocked = false;
                }
                else if (tws.mOSDLockStatus == "1")
                {
                    IsOSDLockSupport = true;
                    IsOSDLocked = true;
                }
                else if (tws.mOSDLockStatus == "F")
                {
                    IsOSDLockSupport = false;
                    IsOSDLocked = null;
                }
                else
                {
                    IsOSDLockSupport = false;
                    IsOSDLocked = null;
                }

                this.SystemVersion = tws.mSystemVersion;

                if (_lamp1str != "" && _lamp1str != null)
                {
                    // RuntimeNA is shown as it is. Otherwise the text is parsed as hours, and a
                    // failed parse leaves 0. Example: "12345" gives Lamp1RuntimeHour 12345 and the
                    // text "12,345" plus the symbol, because n0 uses the current culture's group
                    // separator. Warning requires a value strictly above RuntimeReminder: with a
                    // reminder of 20000, 20001 warns and 20000 does not.
                    if (_lamp1str != StateEnum.RuntimeNA)
                    {
                        LampImage = StateEnum.OnImage;
                        int rt = 0;
                        int.TryParse(_lamp1str, out rt);
                        Lamp1RuntimeHour = rt;
                        Lamp1Runtime = String.Format("{0:n0}", rt) + StateEnum.RuntimeSymbol;
                        if (rt > SettingsManager.Instance.RuntimeReminder)
                        {
                            LampState = StateEnum.ErrorStates.Warning;
                        }
                        else
                        {
                            LampState = StateEnum.ErrorStates.NoError;
                        }

                    }
                    else
                    {
                        Lamp1Runtime = _lamp1str;
                    }
                }

                if (_sigstr != "" && _sigstr != null)
                {
                    // While an input switch is in progress, the source is blanked so an outdated
                    // value is not shown.
                    if (IsSwitchingInputSource == false)
                    {
                        this.InputSource = _sigstr;
                    }
                    else
                    {
                        this.InputSource = "";
                    }

                }

                // A mute image counts as on whenever it is not the empty string. The four
                // combinations map to AV, audio, video or off.
                if (tws.mAmuteImage != "" && tws.mVmuteImage != "")
                {
                    MuteStatus = StateEnum.AVmuteOn;
                    MuteState = StateEnum.MuteStates.AVmuteOn;
                }
                else if (tws.mAmuteImage != "" && tws.mVmuteImage == "")
                {
                    MuteStatus = StateEnum.AmuteOn;
                    MuteState = StateEnum.MuteStates.AmuteOn;
                }
                else if (tws.mAmuteImage == "" && tws.mVmuteImage != "")
                {
                    MuteStatus = StateEnum.VmuteOn;
                    MuteState = StateEnum.MuteStates.VmuteOn;
                }
                else
                {
                    MuteStatus = StateEnum.OffText;
                    MuteState = StateEnum.MuteStates.AVmuteOff;
                }

                // For this device type, mute and lamp runtime stay NA. The fan, temperature and
                // lamp images and states are assigned again by the steps below.
                if (this.DeviceType == DeviceTypeEnum.DeviceType.MivatixAIOLEDRS232)
                {
                    TempImage = StateEnum.NoImage;
                    LampImage = StateEnum.NoImage;
                    FanImage = StateEnum.NoImage;
                    Temperature = StateEnum.RuntimeNA;
                    MuteStatus = StateEnum.RuntimeNA;
                    Lamp1Runtime = StateEnum.RuntimeNA;
                    FanState = TemperatureState = LampState = StateEnum.ErrorStates.Unavailable;
                    MuteState = StateEnum.MuteStates.Unavailable;
                }
                // Error codes are searched as substrings of tws.rawhistory joined with
                // GetHistory(60), so a code found in either part counts.
                var history = tws.rawhistory + GetHistory(60);

                UpdateFanStatus(history, tws.mFanLevel);
                UpdateTemperatureStatus(history, tws.mTemperatureLevel, tws.mModelName, tws.mTemperature);

                // The "/" prefix is needed because the four error images are concatenated into
                // AllErrorImage. Example: a fan error plus a lamp error gives "/<fan image>/<lamp
                // image>".
                LampErrorImage = history.IndexOf("INFO4") >= 0 ? "/" + StateEnum.LampErrorImage : "";

                NetworkErrorImage = "";

                // A lamp error overrides both the image and the state. Without one, LampState
                // keeps the Warning or NoError set from the runtime above.
                LampImage = LampErrorImage == "" ? StateEnum.OnImage : StateEnum.ErrorImage;
                LampState = LampErrorImage == "" ? LampState : StateEnum.ErrorStates.Error;
            }
            else
            {
                // Not powered on: values become NA, images and error images are cleared and states
                // become Unavailable. As a result, only the network check below can add an error
                // image.
                Lamp1Runtime = StateEnum.RuntimeNA;
                Temperature = StateEnum.RuntimeNA;
                MuteStatus = StateEnum.RuntimeNA;
                InputSource = StateEnum.RuntimeNA;
                LampImage = StateEnum.NoImage;
                TempImage = StateEnum.NoImage;
                FanImage = StateEnum.NoImage;
                FanErrorImage = "";
                LampErrorImage = "";
                TempErrorImage = "";
                NetworkErrorImage = "";
                FanState = TemperatureState = LampState = StateEnum.ErrorStates.Unavailable;
                MuteState = StateEnum.MuteStates.Unavailable;
            }

            // This runs after both branches, so the unlinked image survives the reset. The serial
            // mismatch is cleared because no serial number was read.
            if (this.Status == (int)StateEnum.DeviceEnum.NETWORK_ERROR)
            {
                NetworkErrorImage = "LAN_icon_23/ic_unlinked_errorlist.svg";
                IsSnVsTwsSnDifferent = false;
            }

            // Aggregation and the DeviceError notification wait until tws.monitor_round is above
            // 0, so nothing is reported before the first monitoring round.
            if (tws.monitor_round > 0)
            {
                UpdateAllErrorImage();
            }
            RaisePropertyChanged("StatusType");
            RaisePropertyChanged("IsSwitchingInputSource");
        }

        /// <summary>
        /// Offline path. It sets NETWORK_ERROR and NA values directly, without reading tws. Fan,
        /// lamp and temperature error images are not cleared here, so any left from the last
        /// refresh stay in the combined string next to the network image.
        /// </summary>
        private void UpdateUIOffLineStatus()
        {            
            this.Status = (int)StateEnum.DeviceEnum.NETWORK_ERROR;
            Lamp1Runtime = StateEnum.RuntimeNA;
            Temperature = StateEnum.RuntimeNA;
            MuteStatus = StateEnum.RuntimeNA;
            InputSource = StateEnum.RuntimeNA;
            LampImage = StateEnum.NoImage;
            TempImage = StateEnum.NoImage;
            FanImage = StateEnum.NoImage;
            NetworkErrorImage = "LAN_icon_23/ic_unlinked_errorlist.svg";
            FanState = TemperatureState = LampState = StateEnum.ErrorStates.Unavailable;
            MuteState = StateEnum.MuteStates.Unavailable;
            IsSnVsTwsSnDifferent = false;
            UpdateAllErrorImage();
        }

        /// <summary>
        /// DeviceError is sent only when the combined string becomes a new non-empty value.
        /// Example: "/net" notifies; "/net" again does not; "/fan/net" notifies; clearing to ""
        /// resets LastErrorImage, so a later "/net" notifies again.
        /// </summary>
        private void UpdateAllErrorImage()
        {
            AllErrorImage = FanErrorImage + LampErrorImage + TempErrorImage + NetworkErrorImage;
            IsErrorOccur = AllErrorImage == "" ? false : true;

            if (IsErrorOccur && LastErrorImage != AllErrorImage)
            {
                LastErrorImage = AllErrorImage;
                NotificationCenter.Notify("DeviceError", this);
            }
            if (AllErrorImage == "")
            {
                LastErrorImage = "";
            }
        }

        /// <summary>
        /// Group parent: the schedule must be enabled, and FindAllGroupsContainsMe must report that
        /// the group holds this device for s.
        /// </summary>
        private bool IsFatherScheduleEnabled(ScheduleVM s, GroupVM father, object me)
        {
            if (s.Enable == false)
                return false;

            if (!father.FindAllGroupsContainsMe(me, s))
                return false;

            return true;
        }

        /// <summary>
        /// Tag parent: the schedule must be enabled, and the tag's own IsScheduleEnabled must
        /// accept it.
        /// </summary>
        private bool IsFatherScheduleEnabled(ScheduleVM s, GroupTagVM father, object me)
        {
            if (s.Enable == false)
                return false;

            if (!father.IsScheduleEnabled(s))
                return false;

            return true;
        }

        /// <summary>
        /// Any of the six history codes forces Error and sets the fan error image. Otherwise the
        /// level decides: "2" gives Warning, "3" gives Error with the red icon, and anything else,
        /// null included, gives NoError. Only the code case fills FanErrorImage, so a level-3 error
        /// does not reach AllErrorImage.
        /// </summary>
        private void UpdateFanStatus(string history, string fanLevel)
        {
            var v = "";
            var i = "";
            var stat = StateEnum.ErrorStates.Unavailable;

            //error status
            v = history.IndexOf("INFO6") >= 0 ||
                history.IndexOf("INFO14") >= 0 ||
                history.IndexOf("INFO15") >= 0 ||
                history.IndexOf("INFO16") >= 0 ||
                history.IndexOf("INFO17") >= 0 ||
                history.IndexOf("INFO18") >= 0
                ? "/" + StateEnum.FanErrorImage : "";

            if (v == "")
            {
                //fan level
                if (fanLevel == "2")
                {
                    i = StateEnum.WarningImage;
                    stat = StateEnum.ErrorStates.Warning;
                }
                else if (fanLevel == "3")
                {
                    i = "LAN_icon_23/ic_red_01.svg";
                    stat = StateEnum.ErrorStates.Error;
                }
                else
                {
                    i = StateEnum.OnImage;
                    stat = StateEnum.ErrorStates.NoError;
                }
            }
            else
            {
                i = "LAN_icon_23/ic_red_01.svg";
                stat = StateEnum.ErrorStates.Error;
            }

            FanErrorImage = v;
            FanImage = i;
            FanState = stat;//0 = 無 error 防呆  1 = 警告  2 = Error
        }


        /// <summary>
        /// Builds the temperature text, takes a base state from INFO7 and tempLevel, and then, for
        /// two device types, applies a per-model threshold table that replaces the base result.
        /// </summary>
        private void UpdateTemperatureStatus(string history, string tempLevel, string modelName, string tempStr)
        {
            // Temperature is written only when the reading is valid, so an empty or NA reading
            // leaves the previous display text while the device is on.
            if (tempStr != this._tempstr)
                _tempstr = tempStr;

            var v = "";
            var i = "";
            var stat = StateEnum.ErrorStates.Unavailable;

            if (_tempstr != "" && _tempstr != null && _tempstr != StateEnum.RuntimeNA)
            {
                Temperature = _tempstr;
                i = StateEnum.OnImage;
                stat = StateEnum.ErrorStates.NoError;

                // For these two device types the shown value gets the SocText suffix. _tempstr
                // keeps the bare number used by the threshold parsing below.
                if (this.DeviceType == DeviceTypeEnum.DeviceType.MivatixIFPRS232 ||
                    this.DeviceType == DeviceTypeEnum.DeviceType.MivatixFPRS232)
                {
                    if (_tempstr != StateEnum.RuntimeNA)
                        Temperature = _tempstr + StateEnum.SocText;
                }
            }


            //error status
            v = history.IndexOf("INFO7") >= 0 ? "/" + StateEnum.TempErrorImage : "";

            // The level mapping matches the fan logic: "2" gives Warning, "3" gives Error with the
            // red icon and no error image, and any other value gives NoError.
            if (v == "")
            {
                //temperature level

                if (tempLevel == "2")
                {
                    i = StateEnum.WarningImage;
                    stat = StateEnum.ErrorStates.Warning;
                }
                else if (tempLevel == "3")
                {
                    i = "LAN_icon_23/ic_red_01.svg";
                    stat = StateEnum.ErrorStates.Error;
                }
                else
                {
                    i = StateEnum.OnImage;
                    stat = StateEnum.ErrorStates.NoError;
                }
            }
            else
            {
                i = "LAN_icon_23/ic_red_01.svg";
                stat = StateEnum.ErrorStates.Error;
            }



            // For the listed model names, the integer thresholds replace both the INFO7 result and
            // the level result. Below the error threshold the error image is cleared even if INFO7
            // was found. A reading that is not an integer falls to NoError. Unlisted models keep
            // the base result.
            if (this.DeviceType == DeviceTypeEnum.DeviceType.MivatixIFPRS232 || this.DeviceType == DeviceTypeEnum.DeviceType.MivatixFPRS232)
            {
                int tempInt = 0;
                switch (modelName)
                {
                    case "L65OA-BOP111A-G":
                    case "L75OA-BOP111A-G":
                    case "L86OA-BOP111A-G":
                    case "ULUGRK":
                    case "UTUGRK":
                    case "UBLGRK":
                    case "ULUSRK":
                    case "UTUSRK":
                    case "UBLSRK":
                        // Example: "121" is Error, "118" lands in 105–120 and is Warning, and
                        // "104" or "abc" is NoError.
                        if (int.TryParse(_tempstr, out tempInt) && tempInt >= 121)
                        {
                            v = "/" + StateEnum.TempErrorImage;
                            i = "LAN_icon_23/ic_red_01.svg";
                            stat = StateEnum.ErrorStates.Error;
                        }
                        else if (int.TryParse(_tempstr, out tempInt) && tempInt >= 105 && tempInt <= 120)
                        {
                            v = "";
                            i = StateEnum.WarningImage;
                            stat = StateEnum.ErrorStates.Warning;
                        }
                        else
                        {
                            v = "";
                            i = StateEnum.OnImage;
                            stat = StateEnum.ErrorStates.NoError;
                        }
                        break;
                    case "SLUGRK":
                    case "STUGRK":
                    case "SBLGRK":
                    case "SLUNRK":
                    case "STUNRK":
                    case "SBLNRK":
                        // Error from 78 and Warning from 74 to 77. Example: "76" warns and "73" is
                        // normal.
                        if (int.TryParse(_tempstr, out tempInt) && tempInt >= 78)
                        {
                            v = "/" + StateEnum.TempErrorImage;
                            i = "LAN_icon_23/ic_red_01.svg";
                            stat = StateEnum.ErrorStates.Error;
                        }
                        else if (int.TryParse(_tempstr, out tempInt) && tempInt >= 74 && tempInt <= 77)
                        {
                            v = "";
                            i = StateEnum.WarningImage;
                            stat = StateEnum.ErrorStates.Warning;
                        }
                        else
                        {
                            v = "";
                            i = StateEnum.OnImage;
                            stat = StateEnum.ErrorStates.NoError;
                        }
                        break;
                    case "ULUNRK":
                    case "UTUNRK":
                    case "UBLNRK":
                    case "ULUNRK+":
                    case "UTUNRK+":
                    case "UBLNRK+":
                        // Error from 110 and Warning only at 108 or 109. Example: "109" warns and
                        // "107" is normal.
                        if (int.TryParse(_tempstr, out tempInt) && tempInt >= 110)
                        {
                            v = "/" + StateEnum.TempErrorImage;
                            i = "LAN_icon_23/ic_red_01.svg";
                            stat = StateEnum.ErrorStates.Error;
                        }
                        else if (int.TryParse(_tempstr, out tempInt) && tempInt >= 108 && tempInt <= 109)
                        {
                            v = "";
                            i = StateEnum.WarningImage;
                            stat = StateEnum.ErrorStates.Warning;
                        }
                        else
                        {
                            v = "";
                            i = StateEnum.OnImage;
                            stat = StateEnum.ErrorStates.NoError;
                        }
                        break;
                    case "NSUUGK":
                    case "NSLUGK":
                    case "NSTUGK":
                    case "NSBLGK":
                    case "NSKBGK":
                        // Error from 108 and Warning from 104 to 107. Example: "105" warns and
                        // "103" is normal.
                        if (int.TryParse(_tempstr, out tempInt) && tempInt >= 108)
                        {
                            v = "/" + StateEnum.TempErrorImage;
                            i = "LAN_icon_23/ic_red_01.svg";
                            stat = StateEnum.ErrorStates.Error;
                        }
                        else if (int.TryParse(_tempstr, out tempInt) && tempInt >= 104 && tempInt <= 107)
                        {
                            v = "";
                            i = StateEnum.WarningImage;
                            stat = StateEnum.ErrorStates.Warning;
                        }
                        else
                        {
                            v = "";
                            i = StateEnum.OnImage;
                            stat = StateEnum.ErrorStates.NoError;
                        }
                        break;
                    default:
                        break;
                }
            }


            TempErrorImage = v;
            TempImage = i;
            TemperatureState = stat;//0 = 無 error 防呆  1 = 警告  2 = Error
        }

        /// <summary>
        /// Maps a Days index to DayOfWeek, 0 for Sunday through 6 for Saturday, the same order as
        /// the enum's numeric values. Any out-of-range index is treated as Sunday.
        /// </summary>
        private DayOfWeek GetDayOfWeek(int ii)
        {
            // Sun Mon Tue Wed Thu Fri Sat
            switch (ii)
            {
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

        /// <summary>
        /// Starts a background run of one schedule. Nothing is started while the device is in
        /// NETWORK_ERROR or while _scheduleWorkTable already holds a worker for the same schedule.
        /// </summary>
        private void FireScheduledEvent(ScheduleVM s)
        {
            if (this.Status == (int)StateEnum.DeviceEnum.NETWORK_ERROR)
            {
                BroadcastMsg($"FireScheduledEvent:not connected, end procedure");
                return;
            }

            lock (_lockScheduleWorkTableObj)
            {
                if (_scheduleWorkTable.ContainsKey(s))
                {
                    BroadcastMsg($"MONITOR", "FireScheduledEvent", $"Schedule {s.Title} is working");
                    return;
                }
            }

            BroadcastMsg($"FireScheduledEvent");

            // The task is not awaited, so CheckSchedule moves on at once. The Worker receives the
            // IP address and the Status value current at that moment. The entry is added before
            // DoWork and removed after it, so later passes find it and skip the schedule while the
            // work runs.
            var task = Task.Run(() =>
            {
                Worker w = new Worker(
                    schedule: s,
                    ipAddress: IpAddress,
                    status: this.Status,
                    device: this);
                lock (_lockScheduleWorkTableObj)
                {
                    _scheduleWorkTable.Add(s, w);
                }
                w.DoWork();
                lock (_lockScheduleWorkTableObj)
                {
                    _scheduleWorkTable.Remove(s);
                }
            });
        }
#endregion Monitor
        /// <summary>
        /// Recreates the timer when it is missing or disabled, unless _Terminate is set. The old
        /// timer is disposed before it is replaced, so only one timer keeps raising CheckSchedule.
        /// </summary>
        private void TimerKeepAlive()
        {
            if (_Terminate)
                return;

            if (_Timer == null || _Timer.Enabled == false)
            {
                if (_Timer != null)
                    _Timer.Dispose();

                // A 1000 ms AutoReset timer ticks every second. CheckSchedule reduces this to one
                // pass per minute.
                _Timer = new System.Timers.Timer(1000);
                _Timer.Elapsed += new System.Timers.ElapsedEventHandler(CheckSchedule);
                _Timer.AutoReset = true;
                _Timer.Enabled = true;// 是否執行System.Timers.Timer.Elapsed事件
            }
        }

        /// <summary>
        /// Blocking GET of the device's root page over plain HTTP. It returns true only when the
        /// marker text appears at an index above 0, so a page that begins with the marker returns
        /// false. Any failure, such as no reply or a non-success status, is logged, and the method
        /// returns false.
        /// </summary>
        public bool CheckCreativeCastWeb(string ip)
        {
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                try
                {
                    string result = httpClient.GetStringAsync($"http://{ip}").Result;
                    if (result.IndexOf("Creative Cast") > 0)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogWriteLine("CheckCreativeCastWeb", ex.Message, CommandFromEnumerator.TypeEnum.Monitor);
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses the web port: 8088 when the marker page is found, otherwise
        /// DefaultRemoteControlPort. The timer is re-armed as a one-shot with an infinite period,
        /// so each probe schedules the next one.
        /// </summary>
        private void On_WebPortDetect_Timeup(System.Object state)
        {
            var isCreativeCast = CheckCreativeCastWeb(this.IpAddress);

            if (isCreativeCast)
            {
                WebPort = 8088;
            }
            else
            {
                WebPort = Constant.GetInstance().DefaultRemoteControlPort;
            }

            //Reset _webPortDetectTimer
            _webPortDetectTimer?.Change(3600000, Timeout.Infinite);//Update period = 1 hour

        }
        /// <summary>
        /// Once IsJsonRpcSupport is true, the timer is stopped for good. Otherwise one connection
        /// with an empty password is tried and closed. A PasswordError reply counts as found, just
        /// like Success. The result goes to JsonRpcPortPollingStatus, and the timer is re-armed for
        /// another hour.
        /// </summary>
        private void On_JsonRpcPortDetect_Timeup(System.Object state)
        {
            if (IsJsonRpcSupport)
            {
                _jsonRpcPortDetectTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }
            else
            {
                var jsonRpcCtrl = new JsonRpcCtrl();
                var connectionRet = jsonRpcCtrl.ConnectAsync(IpAddress, "", 3000).Result;
                jsonRpcCtrl.Close();
                if (connectionRet == JsonRpcEnumConnectionCode.PasswordError
                    || connectionRet == JsonRpcEnumConnectionCode.Success)
                {
                    JsonRpcPortPollingStatus = true;
                }
                else
                {
                    JsonRpcPortPollingStatus = false;
                }

                _jsonRpcPortDetectTimer.Change(3600000, Timeout.Infinite);//Update period = 1 hour
            }
        }

        #region OCHUB
        /// <summary>
        /// Each command is created on first read and cached in its field. The command parameter is
        /// ignored by every command except CmdShowOCHubControlDialog.
        /// </summary>
        public CommandBase CmdGetPortStatus
        {
            get
            {
                return _cmdGetPortStatus ?? (_cmdGetPortStatus = new CommandBase(
                           (x) =>
                           {
                               GetPortStatusAsync();

                           }, null));
            }
        }

        public CommandBase CmdSetPortAuto1Status
        {
            get
            {
                return _cmdSetPortAuto1Status ?? (_cmdSetPortAuto1Status = new CommandBase(
                           (x) =>
                           {                               
                               SendPortAutoAsync(1);

                           }, null));
            }
        }

        public CommandBase CmdSetPortAuto2Status
        {
            get
            {
                return _cmdSetPortAuto2Status ?? (_cmdSetPortAuto2Status = new CommandBase(
                           (x) =>
                           {                               
                               SendPortAutoAsync(2);

                           }, null));
            }
        }

        public CommandBase CmdManualPort
        {
            get
            {
                return _cmdManualPort ?? (_cmdManualPort = new CommandBase(
                           (x) =>
                           {
                               ShowPortManualDialog();

                           }, null));
            }
        }

        public CommandBase CmdRawCommand
        {
            get
            {
                return _cmdRawCommand ?? (_cmdRawCommand = new CommandBase(
                           (x) =>
                           {
                               ShowSendOCHubRS232CommandDialog();

                           }, null));
            }
        }

        public CommandBase CmdShowOCHubControlDialog
        {
            get
            {
                return _cmdShowOCHubControlDialog ?? (_cmdShowOCHubControlDialog = new CommandBase(
                           (x) =>
                           {
                               // The parameter is cast to string, so any non-string parameter
                               // throws InvalidCastException. A null parameter matches neither
                               // view name, so no dialog opens.
                               ShowOCHubControlDialog((string)x);
                           }, null));
            }
        }

        /// <summary>
        /// Reads and writes go through _subDeviceMonitorLockObj so that polling threads and the UI
        /// see a consistent value.
        /// </summary>
        public int SubDeviceMonitorToken
        {
            get
            {
                lock (_subDeviceMonitorLockObj)
                {
                    return _subDeviceMonitorToken;
                }
                
            }
            set
            {
                lock (_subDeviceMonitorLockObj)
                {
                    _subDeviceMonitorToken = value;
                }
            }
        }

        /// <summary>
        /// PropertyChanged is raised only when a different instance is assigned.
        /// </summary>
        public OCHubSubDeviceVM SubDevice
        {
            get
            {
                return _ochubSubDevice;
            }
            set
            {
                if (_ochubSubDevice != value)
                {
                    _ochubSubDevice = value;
                    RaisePropertyChanged("SubDevice");
                }
            }
        }
        #region Bind to View

        /// <summary>
        /// IsOCHubLinkageControl == true: projector control subDevice(Video mute on projector document OSD)
        /// IsOCHubLinkageControl == false: don't control subDevice        
        /// </summary>
        public bool IsOCHubLinkageControl
        {
            get
            {
                return _model.IsOCHubLinkageControl;
            }
            set
            {
                if (_model.IsOCHubLinkageControl != value)
                {                    
                    _model.IsOCHubLinkageControl = value;
                    RaisePropertyChanged("IsOCHubLinkageControl");
                }
            }
        }

        /// <summary>
        /// For Phocus folder data latenate
        /// </summary>
        public string IsOCHubLinkageControlText
        {
            // This "1"/"0" text is passed as the second argument of SendRS232RawCommand.
            get
            {
                return IsOCHubLinkageControl ? "1" : "0";
            }
        }
        #endregion

        private bool _isSubdeviceFirstPollingCompleted;

        /// <summary>
        /// Prevent 4k signage broken : After connect subdevice the first polling cmd is power state -> if power state != on, don't polling others cmd 
        /// </summary>
        public bool IsSubdeviceFirstPollingCompleted
        {
            get
            {
                lock (_subDevicePollingLockObj)
                {
                    return _isSubdeviceFirstPollingCompleted;
                }
                
            }
            // The comparison and store happen under _subDevicePollingLockObj. PropertyChanged is
            // raised after the lock is released, so handlers never run while the lock is held.
            private set
            {
                bool oldValue = false;
                lock (_subDevicePollingLockObj)
                {
                    oldValue = _isSubdeviceFirstPollingCompleted;
                    if (_isSubdeviceFirstPollingCompleted != value)
                    {
                        _isSubdeviceFirstPollingCompleted = value;                        
                    }
                }

                if(oldValue != value)
                {
                    RaisePropertyChanged("IsSubdeviceFirstPollingCompleted");
                }
            }
        }

        #endregion OCHUB
        /// <summary>
        /// The typed text is sent unchanged, and only when ShowDialog returns true. Cancelling
        /// sends nothing.
        /// </summary>
        public void ShowSendOCHubRS232CommandDialog()
        {
            var dlg = new BroadcastTextInputDialog();
            dlg.Owner = Application.Current.MainWindow;

            if (dlg.ShowDialog() == true)
            {
                string text = dlg.TXTBOX_BroadcastText.Text;
                SendOCHubRS232Command(text);
            }
        }

        /// <summary>
        /// Only a DeviceView or MapView source opens the modal dialog, owned by MainOwner. Any
        /// other string does nothing.
        /// </summary>
        public void ShowOCHubControlDialog(string from)
        {
            if (from == CommandFromEnumerator.ViewEnum.DeviceView.ToString() ||
                from == CommandFromEnumerator.ViewEnum.MapView.ToString())
            {               
                var dlg = new OChubControlDialog(_ochubSubDevice);
                dlg.Owner = GlobalControl.MainViewModel.MainOwner;
                dlg.ShowDialog();
            }
        }

        public void GetPortStatusAsync()
        {
            var method = "GetPortStatus";

            BroadcastMsg(CommandFromEnumerator.TypeEnum.Menu.ToString(), method, $"Send:GetPortStatus");

            // Fire-and-forget: the send is logged first, and the reply is parsed in the
            // continuation. If the request task faults, x.Result throws AggregateException inside
            // the continuation, and ParseOCHubResponse is not reached. The same pattern is used by
            // the other send methods below.
            _jsonRpcCtrl.GetPortStatus().ContinueWith(
                 (x) =>
                 {
                     ParseOCHubResponse(method, x.Result);
                 });            
        }

        public void SendOCHubRS232Command(string cmdStr)
        {
            var method = "SendOCHubRS232Command";
            
            BroadcastMsg(CommandFromEnumerator.TypeEnum.Menu.ToString(), method, $"Send:{cmdStr}");
            // The raw command text is sent together with the linkage flag text, so the hub also
            // receives the current IsOCHubLinkageControl setting.
            _jsonRpcCtrl.SendRS232RawCommand(cmdStr, IsOCHubLinkageControlText).ContinueWith(
                 (x) =>
                 {
                     ParseOCHubResponse(method, x.Result);
                 });
                        
        }

        public void SendPortAutoAsync(int mode)
        {
            var method = "SendPortAuto";

            BroadcastMsg(CommandFromEnumerator.TypeEnum.Menu.ToString(), method, $"Send:{mode}");

            // mode is 1 or 2 when called from CmdSetPortAuto1Status or CmdSetPortAuto2Status.
            _jsonRpcCtrl.SendPortAutoCommand(mode).ContinueWith(
                 (x) =>
                 {
                     ParseOCHubResponse(method, x.Result);
                 });
        }

        public void ShowPortManualDialog()
        {
            var model = GetPortManualSetting();
            var VM = new OCHubPortManualVM(model);
            var dlg = new OCHubPortManualDialog(VM);
            dlg.Owner = Application.Current.MainWindow;

            if (dlg.ShowDialog() == true)
            {
                // Save runs before the send because SendPortManualAsync fetches the setting again
                // through GetPortManualSetting instead of using VM.
                VM.Save();
                SendPortManualAsync();
            }
        }

        public void SendPortManualAsync()
        {
            var method = "SendPortManual";
            // The setting is read here rather than passed in, so this method sends whatever
            // GetPortManualSetting returns at call time.
            var portManualModel = GetPortManualSetting();

            BroadcastMsg(CommandFromEnumerator.TypeEnum.Menu.ToString(), method, $"Send {portManualModel}");

            _jsonRpcCtrl.SendPortManualCommand(portManualModel).ContinueWith(
                 (x) =>
                 {
                     ParseOCHubResponse(method, x.Result);
                 });
        }
    }
}
