/*
 * Serves as the data context for the device view. It exposes the parent MainVM's device, group,
 * favorite, custom-command, tag and column-filter collections, and turns user actions into calls
 * on that parent. Most actions first call GetCheckDeviceColletion, which picks the checked,
 * enabled devices from ProjectorList and closes ActiveFocus on each. They then tag the action with
 * a source string from FormatCommandFrom and hand the list to ParentVM. Button commands are passed
 * out as string keys through CommandAction, which the owner supplies. ParentVM must be set before
 * most members are used, and edits to devices end with Save, which asks ParentVM to persist
 * settings.
 */
using CsvHelper;
using Microsoft.Win32;
using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Holds no device state of its own beyond IsVisible and the lazily built commands; everything
    /// else is read through ParentVM, and RaisePropertyChanged comes from ViewModelBase.
    /// </summary>
    public class DeviceViewDataContextVM : ViewModelBase
    {
        #region -----Constructor-----

        public DeviceViewDataContextVM()
        {
            // The field is set directly, so the view starts visible without a change notification
            // being raised.
            this._isVisible = true;
        }

        #endregion -----Constructor-----

        #region ======Properties======

        /// <summary>
        /// 父ViewModel
        /// </summary>
        public MainVM ParentVM { get; set; }

        /// <summary>
        /// 設備列表
        /// </summary>
        public ObservableCollection<DeviceVM> ProjectorList
        {
            // Like the other pass-through collections, this returns whatever ParentVM holds, or
            // null while ParentVM is unset, so adds and removes made here act on the parent's
            // collection.
            get
            {
                return ParentVM?.ProjectorList;
            }
        }

        /// <summary>
        /// 群組列表
        /// </summary>
        public ViewableCollection<object> Groups
        {
            get
            {
                return ParentVM?.Groups;
            }
        }

        /// <summary>
        /// Fav列表
        /// </summary>
        public ObservableCollection<FavoriteCommandVM> FavoriteCommandColle
        {
            get
            {
                return ParentVM?.FavoriteCommandColle;
            }
        }

        /// <summary>
        /// DiviceCustomCommand列表
        /// </summary>
        public ObservableCollection<CustomCommandVM> CustomCommandColle
        {
            get
            {
                return ParentVM?.CustomCommandColle;
            }
        }

        /// <summary>
        /// 群組Tag列表
        /// </summary>
        public ObservableCollection<GroupTagVM> GroupTagColle
        {
            get
            {
                return ParentVM?.GroupTagColle;
            }
        }

        /// <summary>
        /// 靠左清單欄位過濾ViewModel
        /// </summary>
        public MonitorGridColumnFilterVM MonitorGridColumnFilterDataContext
        {
            get
            {
                return ParentVM?.MonitorGridColumnFilterDataContext;
            }
        }

        private bool _isVisible;

        /// <summary>
        /// 可視狀態
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                // Raises PropertyChanged only on a real change, so setting the same value again
                // triggers no view update.
                if (_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged("IsVisible");
                }
            }
        }

        private CommandBase _cmdAddDevice;

        public CommandBase CmdAddDevice
        {
            get
            {
                // Each command is built on first read and reused afterwards; all four only pass
                // their own name as a key to ExecuteCommand.
                return _cmdAddDevice ?? (_cmdAddDevice = new CommandBase(x => ExecuteCommand("CmdAddDevice"), null));
            }
        }

        private CommandBase _cmdHistory;

        public CommandBase CmdHistory
        {
            get
            {
                return _cmdHistory ?? (_cmdHistory = new CommandBase(x => ExecuteCommand("CmdHistory"), null));
            }
        }

        private CommandBase _cmdExportDeviceList;

        public CommandBase CmdExportDeviceList
        {
            get
            {
                return _cmdExportDeviceList ?? (_cmdExportDeviceList = new CommandBase(x => ExecuteCommand("CmdExportDeviceList"), null));
            }
        }

        private CommandBase _cmdShowCustomCommandList;

        public CommandBase CmdShowCustomCommandList
        {
            get
            {
                return _cmdShowCustomCommandList ?? (_cmdShowCustomCommandList = new CommandBase(x => ExecuteCommand("CmdShowCustomCommandList"), null));
            }
        }

        /// <summary>
        /// 指令Action
        /// </summary>
        public Func<string, DeviceViewDataContextVM, bool> CommandAction { get; set; }

        /// <summary>
        /// Does nothing when no CommandAction is assigned; the bool the action returns is ignored.
        /// </summary>
        private void ExecuteCommand(string cmdKey)
        {
            if (this.CommandAction != null)
            {
                CommandAction(cmdKey, this);
            }
        }

        public void OpenDevicePropertyDialog()
        {
            // ElementAtOrDefault yields null when nothing is checked, so the dialog opens only for
            // the first checked device. GetCheckDeviceColletion still closes ActiveFocus on every
            // checked device, not just this one.
            DeviceVM device = this.GetCheckDeviceColletion().ElementAtOrDefault<DeviceVM>(0);
            if (device != null)
            {
                LogWriteLine(device.IpAddress + " " + device.Name, "OpenDeviceProperty");

                // RemoveThread runs before the dialog opens; both branches after ShowDialog rely
                // on that, since a monitor has to be started again.
                device.RemoveThread();
                // The map list is taken from the main view model's map control through
                // GlobalControl, not through ParentVM.
                device.SelectMapDataColle = GlobalControl.MainViewModel.MapViewDataContext.MapControl.MapDataColle;

                // The first entry of Groups is handed over as a GroupVM; the as-cast gives null
                // when that entry is some other type.
                PropertyProjectorWindow win = new PropertyProjectorWindow(device, this.Groups[0] as GroupVM);
                win.Owner = this.ParentVM.MainOwner;
                // ShowDialog blocks until the window closes, so IsOKCancle is read only after the
                // user has finished.
                win.ShowDialog();

                // Save only runs when the dialog reports IsOKCancle (its Save has restarted the
                // monitor). Otherwise the cancel is logged, nothing is saved and the monitor
                // removed above is started again.
                if (win.IsOKCancle)
                {
                    LogWriteLine(device.IpAddress + " " + device.Name, "SaveDeviceProperty");
                    // The groups' device collections are refreshed before Save, so the saved
                    // settings reflect the edited device.
                    this.ParentVM?.GroupViewDataContext.UpdateGroupDeviceColle();
                    this.Save();
                }
                else
                {
                    LogWriteLine(device.IpAddress + " " + device.Name, "CancelDeviceProperty");
                    device.StartMonitor(false);
                }
            }
        }
        public void OpenDeviceScheduleDialog()
        {
            DeviceVM device = this.GetCheckDeviceColletion().ElementAtOrDefault<DeviceVM>(0);
            if (device != null)
            {
                // The first checked device is marked selected, alone and with its groups expanded
                // so the dialog's tree makes its item, and the schedule dialog then gets all of
                // Groups.
                foreach (GroupVM group in this.Groups.OfType<GroupVM>())
                {
                    group.IsSelected = false;
                    group.UnselectedAllItems();
                }
                // Walks the ParentGroup chain up to the root and expands every ancestor, not just
                // the direct parent group.
                for (GroupVM group = device.ParentGroup; group != null; group = group.ParentGroup)
                    group.IsExpanded = true;
                device.IsSelected = true;
                ListAllScheduleDialog win = new ListAllScheduleDialog(this.Groups);
                win.Owner = this.ParentVM.MainOwner;

                win.ShowDialog();
            }
            // Save runs whether or not a device was checked and whatever the dialog did.
            Save();
        }

        public void OpenDeviceWebControl(DeviceVM device)
        {
            if (device == null) return;

            string url = $"http://{device.IpAddress}:{device.WebPort}";

            try
            {
                // Process.Start hands the URL to the system. Any exception is caught below and
                // only logged, with its type and message, so the user sees no error.
                Process.Start(url);
                LogWriteLine(device.IpAddress + " " + device.Name, "OpenDeviceWebControl", url);
            }
            catch (Exception exp)
            {
                LogWriteLine(device.IpAddress + " " + device.Name, "OpenDeviceWebControl", "Failed " + url + " " + exp.GetType().Name + " " + exp.Message);
            }
        }

        public void RemoveDevice()
        {
            // The checked devices are collected before anything is removed, so removing them from
            // ProjectorList inside the loop does not change what the loop walks.
            List<DeviceVM> deviceCheckList = this.GetCheckDeviceColletion().ToList();

            if (deviceCheckList.Count == 0) return;


            // A false or null dialog result both cancel, because GetValueOrDefault turns null into
            // false.
            if (MessageDialog.Show(Application.Current.FindResource("str_WarningDeleteProjector") + "?", "", true, null).GetValueOrDefault() == false) return;

            foreach (DeviceVM device in deviceCheckList)
            {
                //Group Remove Device
                device.ParentGroup.DeleteDevice(device, true);

                //群組Tag移除該DeviceTag
                List<GroupTagVM> deviceGroupTagList = device.GroupTagColle.ToList();
                // The loop runs over a copy of GroupTagColle, so DeleteGroupTag can change the
                // device's collection without breaking the enumeration.
                foreach (GroupTagVM groupTag in deviceGroupTagList)
                {
                    device.DeleteGroupTag(groupTag);
                }

                //停掉Monitor Thread and Remove Device
                ProjectorList.Remove(device);
            }

            // The group device collections are refreshed once, after all removals, and the result
            // is then saved.
            this.ParentVM?.GroupViewDataContext.UpdateGroupDeviceColle();
            this.Save();
        }

        /// <summary>
        /// 發送輸入指令
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="clickFrom"></param>
        public void SendInputCommand(string cmdText, CommandFromEnumerator.ClickEnum clickFrom)
        {
            // Like the other selection-based senders, this gathers the checked devices, which also
            // closes their ActiveFocus, and forwards them with a menu/DeviceView source string. An
            // empty selection is still forwarded.
            ObservableCollection<DeviceVM> deviceCheckList = this.GetCheckDeviceColletion();

            string cmdFrom = this.FormatCommandFrom(clickFrom);

            this.ParentVM.SendInputCommand(deviceCheckList, cmdText, cmdFrom);
        }

        public void SendCustomCommand(string cmdText, CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> deviceCheckList = this.GetCheckDeviceColletion();

            string cmdFrom = this.FormatCommandFrom(clickFrom);

            // Goes through the same ParentVM.SendInputCommand as SendInputCommand; only the
            // clickFrom value the caller passes makes the two differ.
            this.ParentVM.SendInputCommand(deviceCheckList, cmdText, cmdFrom);
        }

        public void SendPowerCommands(StateEnum.PowerStates cmd, CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> deviceCheckList = this.GetCheckDeviceColletion();

            string cmdFrom = this.FormatCommandFrom(clickFrom);

            this.ParentVM.SendPowerCommands(deviceCheckList, cmd, cmdFrom);
        }

        public void SendPowerCommands(DeviceVM device, StateEnum.PowerStates cmd, CommandFromEnumerator.ClickEnum clickFrom)
        {
            // The single-device overloads wrap the given device in a new one-item collection. They
            // bypass the checked and enabled filter and do not close ActiveFocus.
            ObservableCollection<DeviceVM> deviceCheckList = new ObservableCollection<DeviceVM>();

            deviceCheckList.Add(device);

            string cmdFrom = this.FormatCommandFrom(clickFrom);

            this.ParentVM.SendPowerCommands(deviceCheckList, cmd, cmdFrom);
        }

        public void SendWOL(CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> deviceCheckList = this.GetCheckDeviceColletion();

            string cmdFrom = this.FormatCommandFrom(clickFrom);

            // Wake-on-LAN goes to the checked devices with no extra input; the packet handling is
            // left to ParentVM.
            this.ParentVM.SendWOL(deviceCheckList, cmdFrom);
        }

        public void SendMuteCommands(StateEnum.MuteStates cmd, CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> deviceCheckList = this.GetCheckDeviceColletion();

            string cmdFrom = this.FormatCommandFrom(clickFrom);

            this.ParentVM.SendMuteCommands(deviceCheckList, cmd, cmdFrom);
        }

        public void SendMuteCommands(DeviceVM device, StateEnum.MuteStates cmd, CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> deviceCheckList = new ObservableCollection<DeviceVM>();

            deviceCheckList.Add(device);

            string cmdFrom = this.FormatCommandFrom(clickFrom);

            this.ParentVM.SendMuteCommands(deviceCheckList, cmd, cmdFrom);
        }

        public void SendSwitchInputSourceCommands(string name, string index, CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> deviceCheckList = this.GetCheckDeviceColletion();

            string cmdFrom = this.FormatCommandFrom(clickFrom);

            this.ParentVM.SendSwitchInputSourceCommands(deviceCheckList, name, index, cmdFrom);
        }

        public void SendSwitchInputSourceCommands(DeviceVM device, string name, string index, CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> deviceCheckList = new ObservableCollection<DeviceVM>();

            deviceCheckList.Add(device);

            string cmdFrom = this.FormatCommandFrom(clickFrom);

            this.ParentVM.SendSwitchInputSourceCommands(deviceCheckList, name, index, cmdFrom);
        }

        public void SendBroadcastMessageCommand(CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> deviceCheckList = this.GetCheckDeviceColletion();

            // Unlike the other senders, broadcasting needs at least one checked device; with none,
            // an error dialog is shown and no input dialog opens.
            if (deviceCheckList.Count > 0)
            {
                string message = this.ParentVM.ShowInputBroadcastMessageDialog();

                // An empty string from the input dialog means nothing is sent.
                if (message != "")
                {
                    string cmdFrom = this.FormatCommandFrom(clickFrom);

                    this.ParentVM.SendBroadcastMessageCommand(deviceCheckList, message, cmdFrom);
                }
            }
            else
            {
                string message = (string)Application.Current.FindResource("str_ErrorNoProjector");
                MessageDialog.Show(message, "", false, null);
            }
        }

        public void ClearBroadcastMessageCommand(CommandFromEnumerator.ClickEnum clickFrom)
        {
            ObservableCollection<DeviceVM> deviceCheckList = this.GetCheckDeviceColletion();

            string cmdFrom = this.FormatCommandFrom(clickFrom);

            // No selection check is made here, so clearing is forwarded even when no device is
            // checked.
            this.ParentVM.ClearBroadcastMessageCommand(deviceCheckList, cmdFrom);
        }

        public void ShowFavoriteSelectDialog()
        {
            // Opens the favorite picker entirely through ParentVM; this view model changes nothing
            // itself.
            this.ParentVM.ShowFavoriteSelectDialog();
        }

        /// <summary>
        /// Fav功能清單執行指令
        /// </summary>
        /// <param name="cmdKey"></param>
        /// <param name="sender"></param>
        public void ExecuteFavoriteCommand(string cmdKey, FavoriteCommandVM sender)
        {
            // A null sender is ignored, and only the "CmdClick" key acts; any other key falls
            // through with no effect.
            if (sender == null) return;

            switch (cmdKey)
            {
                case "CmdClick":

                    switch (sender.FavoriteType)
                    {
                        // An empty favorite slot neither sends anything nor records an analytics
                        // event.
                        case FavoriteEnum.Empty:

                            break;

                        case FavoriteEnum.PowerON:
                            // Each non-empty favorite type writes its analytics event first, then
                            // sends to the checked devices with Favorite as the click source.
                            Analytics.WriteEvent(AnalyticsEvents.DeviceView_Favorite_PowerON);
                            this.SendPowerCommands(StateEnum.PowerStates.On, CommandFromEnumerator.ClickEnum.Favorite);
                            break;

                        case FavoriteEnum.PowerOFF:
                            Analytics.WriteEvent(AnalyticsEvents.DeviceView_Favorite_PowerOFF);
                            this.SendPowerCommands(StateEnum.PowerStates.Off, CommandFromEnumerator.ClickEnum.Favorite);
                            break;

                        case FavoriteEnum.AVMuteON:
                            Analytics.WriteEvent(AnalyticsEvents.DeviceView_Favorite_AVMuteON);
                            this.SendMuteCommands(StateEnum.MuteStates.AVmuteOn, CommandFromEnumerator.ClickEnum.Favorite);
                            break;

                        case FavoriteEnum.AVMuteOFF:
                            Analytics.WriteEvent(AnalyticsEvents.DeviceView_Favorite_AVMuteOFF);
                            this.SendMuteCommands(StateEnum.MuteStates.AVmuteOff, CommandFromEnumerator.ClickEnum.Favorite);
                            break;

                        case FavoriteEnum.MuteON:
                            Analytics.WriteEvent(AnalyticsEvents.DeviceView_Favorite_MuteON);
                            this.SendMuteCommands(StateEnum.MuteStates.AmuteOn, CommandFromEnumerator.ClickEnum.Favorite);
                            break;

                        case FavoriteEnum.MuteOFF:
                            Analytics.WriteEvent(AnalyticsEvents.DeviceView_Favorite_MuteOFF);
                            this.SendMuteCommands(StateEnum.MuteStates.AmuteOff, CommandFromEnumerator.ClickEnum.Favorite);
                            break;

                        case FavoriteEnum.WOL:
                            Analytics.WriteEvent(AnalyticsEvents.DeviceView_Favorite_WOL);
                            this.SendWOL(CommandFromEnumerator.ClickEnum.Favorite);
                            break;

                        case FavoriteEnum.InputSource:
                            Dictionary<string, string> parameters = new Dictionary<string, string>();
                            parameters.Add("Data", sender.CommandText);
                            Analytics.WriteEvent(AnalyticsEvents.DeviceView_Favorite_InputSource, parameters);
                            // CommandText serves both as the source name sent to the devices and
                            // as the analytics Data value; the numeric InputSourceIndex is sent as
                            // text.
                            this.SendSwitchInputSourceCommands(sender.CommandText, sender.InputSourceIndex.ToString(), CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                    }
                    break;
            }
        }

        public void ExecutCustomCommand(string cmdKey, CustomCommandVM sender)
        {
            // The analytics event is written before cmdKey is checked, so it is recorded for any
            // key. Reading CommandText first means sender must be non-null.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("Data", sender.CommandText);
            Analytics.WriteEvent(AnalyticsEvents.DeviceView_CustomCommand_Send, parameters);
            switch (cmdKey)
            {
                case "CmdClick":

                    this.SendCustomCommand(sender.CommandText, CommandFromEnumerator.ClickEnum.CustomCommand);
                    break;
            }
        }

        /// <summary>
        /// 取得打勾的投影機物件
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<DeviceVM> GetCheckDeviceColletion()
        {
            // A new collection is built on each call, so callers get their own list rather than a
            // view of ProjectorList.
            ObservableCollection<DeviceVM> deviceCheckList = new ObservableCollection<DeviceVM>();

            List<DeviceVM> deviceList = new List<DeviceVM>();
            // Copies ProjectorList into a plain list before filtering; ProjectorList must be
            // non-null, since AddRange throws ArgumentNullException on null.
            deviceList.AddRange(this.ProjectorList);

            foreach (DeviceVM device in deviceList)
            {
                // Both flags must be true. For example, with device A checked and enabled, B
                // checked but not enabled, and C unchecked, only A is returned.
                if (device.IsChecked && device.IsCheckEnabled) //有勾的投影機才已是啟動中的投影機
                {
                    //當投影機有被勾選且正在跑 ActiveFocus
                    if (device.IsActiveFocusClosed == false)
                    {
                        // This runs as a side effect of every call, so even a call made only to
                        // read the selection changes the state of the checked devices.
                        device.CloseActiveFocusState();  //關閉 ActiveFocus，釋放下指令的連線
                    }

                    deviceCheckList.Add(device);
                }
            }

            return deviceCheckList;
        }

        /// <summary>
        /// 語言檔更新
        /// </summary>
        public void UpdateMultiLanguage()
        {
        }

        /// <summary>
        /// 觸發IDE1_DATA資料保存
        /// </summary>
        public void Save()
        {
            // Without a ParentVM, the null-conditional call makes this a no-op and nothing is
            // saved.
            this.ParentVM?.SaveSetting();
        }

        public void ExportDeviceList()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            // The dialog starts in the user's Personal folder, with a suggested name built from
            // the current date.
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            saveFileDialog.FileName = "DeviceList_" + DateTime.Now.ToString("dd_MM_yyy");

            saveFileDialog.DefaultExt = ".csv";

            saveFileDialog.Filter = "Comma-Separated Values Files (*.csv)|*.csv";
            // ShowDialog returns a nullable bool, so only an explicit true proceeds; cancelling or
            // closing the dialog writes nothing.
            if (saveFileDialog.ShowDialog() == true)
            {
                string filePath = saveFileDialog.FileName;

                if (filePath != "")
                {
                    string ext = System.IO.Path.GetExtension(saveFileDialog.FileName);

                    // The extension check is case-insensitive, so "list.CSV" is kept as is, while
                    // "list.txt" becomes "list.txt.csv".
                    if (ext.ToLower() != ".csv")
                    {
                        filePath += ".csv";
                    }

                    // Records are ExpandoObjects, so the set of columns depends on the column
                    // filter. The filter flags are read for every device during one export, so all
                    // rows carry the same members.
                    List<dynamic> records = new List<dynamic>();

                    List<DeviceVM> mDeviceColle = this.ProjectorList.ToList();

                    List<DeviceExportModel> colle = new List<DeviceExportModel>();

                    foreach (var item in mDeviceColle)
                    {
                        // Each device is first converted to a DeviceExportModel, and the CSV
                        // fields are copied from that model, not from the DeviceVM.
                        DeviceExportModel model = DeviceExportModel.Convert(item);

                        colle.Add(model);
                    }

                    foreach (var item in colle)
                    {
                        dynamic record = new ExpandoObject();
                        // These five fields are always exported; the fields below appear only when
                        // the matching column is ticked in MonitorGridColumnFilterDataContext.
                        record.DeviceName = item.DeviceName;
                        record.Brand = item.Brand;
                        record.Status = item.Status;
                        record.Protocol = item.Protocol;
                        record.IpAddress = item.IpAddress;

                        if (this.MonitorGridColumnFilterDataContext.IsSerialNumberChecked)
                        {
                            record.SerialNumber = item.SerialNumber;
                        }

                        if (this.MonitorGridColumnFilterDataContext.IsSystemVersionChecked)
                        {
                            record.SystemVersion = item.SystemVersion;
                        }

                        if (this.MonitorGridColumnFilterDataContext.IsMacAddressChecked)
                        {
                            record.MacAddress = item.MacAddress;
                        }

                        if (this.MonitorGridColumnFilterDataContext.IsGroupNameChecked)
                        {
                            record.GroupName = item.GroupName;
                        }

                        if (this.MonitorGridColumnFilterDataContext.IsMapDataChecked)
                        {
                            record.MapName = item.MapName;
                        }

                        if (this.MonitorGridColumnFilterDataContext.IsLampRuntimeChecked)
                        {
                            record.LampRuntime = item.LampRuntime;
                        }

                        if (this.MonitorGridColumnFilterDataContext.IsTemperatureChecked)
                        {
                            // IsTemperatureChecked governs both this field and TemperatureValue
                            // below, so the two temperature columns are included or left out
                            // together.
                            record.Temperature = item.Temperature;
                        }

                        if (this.MonitorGridColumnFilterDataContext.IsTemperatureChecked)
                        {
                            record.TemperatureValue = item.TemperatureValue;
                        }

                        if (this.MonitorGridColumnFilterDataContext.IsFanStatusChecked)
                        {
                            record.FanStatus = item.FanStatus;
                        }

                        if (this.MonitorGridColumnFilterDataContext.IsMuteChecked)
                        {
                            record.MuteStatus = item.MuteStatus;
                        }

                        if (this.MonitorGridColumnFilterDataContext.IsInputSourceChecked)
                        {
                            record.InputSource = item.InputSource;
                        }

                        if (this.MonitorGridColumnFilterDataContext.IsNoteChecked)
                        {
                            record.Note = item.Note;
                        }

                        records.Add(record);
                    }

                    try
                    {
                        // StreamWriter creates the file or overwrites an existing one. Any
                        // exception, such as from a locked file, is caught below and its message
                        // is shown in a message box.
                        using (var writer = new StreamWriter(filePath))
                        {   
                            // InvariantCulture keeps number and date formatting independent of the
                            // user's regional settings; with leaveOpen false, the CsvWriter also
                            // disposes the StreamWriter.
                            using (var csv = new CsvHelper.CsvWriter(writer, CultureInfo.InvariantCulture, leaveOpen: false))
                            {
                                csv.WriteRecords(records);

                                string message = "" + Application.Current.FindResource("str_Saved") + " " + Application.Current.FindResource("str_Successfully");
                                MessageBox.Show(message, "OMS", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        MessageBox.Show(exp.Message, "OMS", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                }
            }
        }

        #endregion ======Properties======
        private string FormatCommandFrom(CommandFromEnumerator.ClickEnum clickFrom)
        {
            // The source string always uses type Menu and view DeviceView with an empty extra
            // field; only clickFrom varies between callers.
            string cmdFrom = CommandFromEnumerator.GetFormatString(CommandFromEnumerator.TypeEnum.Menu, CommandFromEnumerator.ViewEnum.DeviceView, clickFrom, "");

            return cmdFrom;
        }
        private void LogWriteLine(string device, string method, string str = "")
        {
            // Builds lines such as "<ip> <name> <DeviceView> <MONITOR> [OpenDeviceProperty]:" and
            // broadcasts them through SingletonCmd; when str is empty, the line ends right after
            // the colon.
            SingletonCmd.Instance.BroadcastMsg(device + " <DeviceView> <MONITOR> [" + method + "]:" + str);
        }
    }
}
