using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.OMSC;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using lanlaLia.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Main view model of MainWindow2: the devices and groups loaded at start, one data context
    /// per menu view, and the commands, dialogs and start-up calls the shell and the views use.
    /// </summary>
    public class MainVM : ViewModelBase
    {
        public const string FileNameV3 = SaveFileHelper.FileNameV3;
        public const string FileName = SaveFileHelper.FileName;
        public const string ErrorsettingsFileName = "mcsSettings.Error.xml";
        public const string ErrorFileName = "Error.SavedLoanV4.bin";
        private const int CheckOAMPeriodMs = 3600 * 1000;

        #region Fields
        private ObservableCollection<DeviceVM> _projectorList = new ObservableCollection<DeviceVM>();
        private ViewableCollection<object> _groups = new ViewableCollection<object>();
        private ObservableCollection<GroupTagVM> _groupTagColle = new ObservableCollection<GroupTagVM>();
        private ObservableCollection<FavoriteCommandVM> _favoriteCommandColle = new ObservableCollection<FavoriteCommandVM>();
        private ObservableCollection<CustomCommandVM> _customCommandColle = new ObservableCollection<CustomCommandVM>();
        private MonitorGridColumnFilterVM _monitorGridColumnFilterDataContext = new MonitorGridColumnFilterVM();
        /// <summary>
        /// Kept as object, so the class (and its file loading) loads where WPF does not.
        /// </summary>
        private object _mainOwner;
        private bool _isDeviceViewChecked = true;
        private bool _isGroupViewChecked;
        private bool _isMapViewChecked;
        private bool _isScheduleViewChecked;
        private bool _isAdvBroadcastViewChecked;
        private bool _isSmartCalibrationViewChecked;
        private bool _isOSDCloneViewChecked;
        private bool _isSettingsViewChecked;
        private bool _isOSDLockViewChecked;
        private bool _isViosoViewChecked;
        private bool _isHistoryViewChecked;
        private readonly ProtectorManager _protectorManager = new ProtectorManager();
        private readonly HybridGatewayManager _hybridGatewayManager = new HybridGatewayManager();
        private HybridGatewayCtrl _hybridGatewayCtrl = null;
        private readonly object _hybridGatewayLock = new object();
        private bool _isClosing;
        private Timer _checkOAMTimer = null;
        #endregion

        #region Constructor
        public MainVM()
        {
            DeviceViewDataContext = new DeviceViewDataContextVM() { ParentVM = this };
            DeviceViewDataContext.CommandAction = On_DeviceView_CommandAction;
            GroupViewDataContext = new GroupViewDataContextVM() { ParentVM = this };
            GroupViewDataContext.CommandAction = On_GroupView_CommandAction;
            MapViewDataContext = new MapViewDataContextVM() { ParentVM = this };
            MapViewDataContext.CommandAction = On_MapView_CommandAction;
            ScheduleViewDataContext = new ScheduleViewDataContextVM() { ParentVM = this, ScheduleCalendarVM = new CalendarVM() };
            AdvBroadcastViewDataContext = new AdvBroadcastViewDataContextVM() { ParentVM = this };
            SmartCalibrationViewDataContext = new SmartCalibrationViewDataContextVM() { ParentVM = this };
            OSDCloneViewDataContext = new OSDCloneViewDataContextVM() { ParentVM = this };
            SettinsViewDataContext = new SettingsViewDataContextVM();
            OSDLockViewDataContext = new OSDLockViewDataContextVM() { ParentVM = this };
            ViosoViewDataContext = new ViosoViewDataContextVM() { ParentVM = this };
            HistoryViewDataContext = new HistoryViewDataContextVM() { ParentVM = this };
        }
        #endregion

        #region Properties
        public ObservableCollection<DeviceVM> ProjectorList { get { return _projectorList; } }
        public ViewableCollection<object> Groups { get { return _groups; } }
        public GroupVM RootGroup { get { return _groups.Count > 0 ? _groups[0] as GroupVM : null; } }
        public ObservableCollection<GroupTagVM> GroupTagColle
        {
            get { return _groupTagColle; }
            set { _groupTagColle = value; RaisePropertyChanged("GroupTagColle"); }
        }
        public ObservableCollection<FavoriteCommandVM> FavoriteCommandColle
        {
            get { return _favoriteCommandColle; }
            set { _favoriteCommandColle = value; RaisePropertyChanged("FavoriteCommandColle"); }
        }
        public ObservableCollection<CustomCommandVM> CustomCommandColle
        {
            get { return _customCommandColle; }
            set { _customCommandColle = value; RaisePropertyChanged("CustomCommandColle"); }
        }
        public MonitorGridColumnFilterVM MonitorGridColumnFilterDataContext
        {
            get { return _monitorGridColumnFilterDataContext; }
            set { _monitorGridColumnFilterDataContext = value; RaisePropertyChanged("MonitorGridColumnFilterDataContext"); }
        }
        /// <summary>
        /// The shell window; dialogs opened from the views are owned by it.
        /// </summary>
        public Window MainOwner
        {
            get { return _mainOwner as Window; }
            set { _mainOwner = value; RaisePropertyChanged("MainOwner"); }
        }

        public DeviceViewDataContextVM DeviceViewDataContext { get; private set; }
        public GroupViewDataContextVM GroupViewDataContext { get; private set; }
        public MapViewDataContextVM MapViewDataContext { get; private set; }
        public ScheduleViewDataContextVM ScheduleViewDataContext { get; private set; }
        public AdvBroadcastViewDataContextVM AdvBroadcastViewDataContext { get; private set; }
        public SmartCalibrationViewDataContextVM SmartCalibrationViewDataContext { get; private set; }
        public OSDCloneViewDataContextVM OSDCloneViewDataContext { get; private set; }
        public SettingsViewDataContextVM SettinsViewDataContext { get; private set; }
        public OSDLockViewDataContextVM OSDLockViewDataContext { get; private set; }
        public ViosoViewDataContextVM ViosoViewDataContext { get; private set; }
        public HistoryViewDataContextVM HistoryViewDataContext { get; private set; }

        public bool IsDeviceViewChecked { get { return _isDeviceViewChecked; } set { SetViewChecked(ref _isDeviceViewChecked, value, "IsDeviceViewChecked"); } }
        public bool IsGroupViewChecked { get { return _isGroupViewChecked; } set { SetViewChecked(ref _isGroupViewChecked, value, "IsGroupViewChecked"); } }
        public bool IsMapViewChecked { get { return _isMapViewChecked; } set { SetViewChecked(ref _isMapViewChecked, value, "IsMapViewChecked"); } }
        public bool IsScheduleViewChecked { get { return _isScheduleViewChecked; } set { SetViewChecked(ref _isScheduleViewChecked, value, "IsScheduleViewChecked"); } }
        public bool IsAdvBroadcastViewChecked { get { return _isAdvBroadcastViewChecked; } set { SetViewChecked(ref _isAdvBroadcastViewChecked, value, "IsAdvBroadcastViewChecked"); } }
        public bool IsSmartCalibrationViewChecked { get { return _isSmartCalibrationViewChecked; } set { SetViewChecked(ref _isSmartCalibrationViewChecked, value, "IsSmartCalibrationViewChecked"); } }
        public bool IsOSDCloneViewChecked { get { return _isOSDCloneViewChecked; } set { SetViewChecked(ref _isOSDCloneViewChecked, value, "IsOSDCloneViewChecked"); } }
        public bool IsSettingsViewChecked { get { return _isSettingsViewChecked; } set { SetViewChecked(ref _isSettingsViewChecked, value, "IsSettingsViewChecked"); } }
        public bool IsOSDLockViewChecked { get { return _isOSDLockViewChecked; } set { SetViewChecked(ref _isOSDLockViewChecked, value, "IsOSDLockViewChecked"); } }
        public bool IsViosoViewChecked { get { return _isViosoViewChecked; } set { SetViewChecked(ref _isViosoViewChecked, value, "IsViosoViewChecked"); } }
        public bool IsHistoryViewChecked { get { return _isHistoryViewChecked; } set { SetViewChecked(ref _isHistoryViewChecked, value, "IsHistoryViewChecked"); } }
        #endregion

        #region Load / Save
        /// <summary>
        /// Loads the settings file and the lists kept in it (favourites, custom commands, group
        /// tags, e-mail) and the device grid's column filter.
        /// </summary>
        public void LoadSettings()
        {
            SettingsManager.Instance.LoadSettingFile();
            FavoriteCommandColle = SettingsManager.Instance.GetFavoriteCommandColle();
            SetFavoriteCommandAction(FavoriteCommandColle);
            GroupTagColle = SettingsManager.Instance.GetGroupTagColle();
            CustomCommandColle = new ObservableCollection<CustomCommandVM>();
            UpdateCustomCommandColle(SettingsManager.Instance.GetGeneralCustomCommandList());
            // A list saved later (the sign-in's download from OMSC) reaches the views too.
            SettingsManager.Instance.GeneralCustomCommandListSaved -= On_GeneralCustomCommandListSaved;
            SettingsManager.Instance.GeneralCustomCommandListSaved += On_GeneralCustomCommandListSaved;
            MonitorGridColumnFilterDataContext.LoadSettings(MonitorGridColumnFilterVM.SaveFileName);
            SettinsViewDataContext.LoadSettings();
            SmartCalibrationFileHelper.Instance.Initialize("");
        }

        /// <summary>
        /// Loads the saved devices and groups: SavedLoanV4.bin (this version's models), or a file of
        /// version 2.x (SavedLoanV4.bin or SavedLoanV3.bin written with the old types), which is
        /// converted. The error log is loaded too, and every device starts monitoring.
        /// </summary>
        public void LoadBinFile()
        {
            List<object> rootItems = LoadSaveFile(FileName, FileNameV3);
            InitGroups(rootItems);
            LoadErrorLog();
            MapControlVM.LoadLocationDataSource();
            MapControlVM mapControl = new MapControlVM();
            mapControl.LoadData(MapControlVM.DefaultFileName, RootGroup.DeviceColle.ToList());
            mapControl.CommandAction = On_MapControl_CommandAction;
            MapViewDataContext.MapControl = mapControl;
            foreach (DeviceVM device in ProjectorList)
            {
                device.InitGroupTag(GroupTagColle);
                device.StartMonitor(false);
            }
        }

        /// <summary>
        /// Reads the root items of a saved device file; a 2.x file is converted through
        /// SaveFileHelper. Without any file the root group "All" is created.
        /// </summary>
        public static List<object> LoadSaveFile(string fileName, string fileNameV3)
        {
            List<object> items = null;
            if (File.Exists(fileName))
            {
                try
                {
                    using (Stream stream = File.OpenRead(fileName))
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Binder = new SaveFileDeserializationBinder();
                        items = (List<object>)formatter.Deserialize(stream);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("LoadSaveFile", fileName + " is not of this version: " + ex.Message);
                    items = null;
                }
                if (items == null)
                {
                    try
                    {
                        items = SaveFileHelper.LoadSaveFileV3(fileName);
                    }
                    catch (Exception ex)
                    {
                        WriteLog("LoadSaveFile", fileName + " can not be read: " + ex.Message);
                        items = null;
                    }
                }
            }
            if ((items == null || items.Count == 0) && File.Exists(fileNameV3))
            {
                try
                {
                    items = SaveFileHelper.LoadSaveFileV3(fileNameV3);
                }
                catch (Exception ex)
                {
                    WriteLog("LoadSaveFile", fileNameV3 + " can not be read: " + ex.Message);
                }
            }
            if (items == null || items.OfType<GroupModel>().Any() == false)
            {
                items = new List<object>() { new GroupModel("All", "") };
            }
            return items;
        }

        /// <summary>
        /// Builds the group tree from the loaded models; the root group's devices make the
        /// device list.
        /// </summary>
        public void InitGroups(List<object> rootItems)
        {
            Groups.Clear();
            foreach (object item in rootItems)
            {
                if (item.GetType() == typeof(GroupModel))
                {
                    Groups.Add(new GroupVM(item as GroupModel));
                }
            }

            ProjectorList.Clear();
            foreach (DeviceVM device in RootGroup.DeviceColle)
            {
                ProjectorList.Add(device);
                device.Reinit();
            }
            RootGroup.UnselectedAllItems();

            // The root group keeps the localized name of "All".
            string allText = Application.Current?.TryFindResource("str_All") as string;
            List<string> allNames = new List<string>() { "All", "全部", "Alles", "Tout", "Tutti", "Todas", "모두", "Todos", "Alle", "Все" };
            if (allText != null && allNames.Contains(RootGroup.Name))
            {
                RootGroup.Name = allText;
            }

            List<IProjItemViewModel> allItems = new List<IProjItemViewModel>();
            allItems.AddRange(RootGroup.GetAllSubGroups());
            allItems.AddRange(RootGroup.DeviceColle);
            int scheduleIndex = 1;
            foreach (IProjItemViewModel item in allItems)
            {
                foreach (ScheduleVM schedule in item.ScheduleColle)
                {
                    if (schedule.Title == null || schedule.Title == "")
                    {
                        schedule.Title = string.Format("Schedule {0:00}", scheduleIndex++);
                    }
                }
            }
        }

        /// <summary>
        /// The sub-groups of version 2.x become group tags of the same name, holding the same
        /// devices. This runs while there are no group tags yet, that is once, after the import.
        /// </summary>
        public void ConvertGroupToGroupTag()
        {
            if (RootGroup == null || GroupTagColle.Count > 0)
                return;
            bool isChanged = false;
            foreach (GroupVM group in RootGroup.GetAllSubGroups())
            {
                GroupTagVM groupTag = new GroupTagVM();
                groupTag.Name = group.Name;
                GroupTagColle.Add(groupTag);
                foreach (DeviceVM device in group.DeviceColle)
                {
                    DeviceVM rootDevice = ProjectorList.FirstOrDefault(x => x.IpAddress == device.IpAddress) ?? device;
                    groupTag.AddDevice(rootDevice);
                }
                isChanged = true;
            }
            if (isChanged)
            {
                SettingsManager.Instance.SaveGroupTagList(GroupTagColle);
            }
        }

        /// <summary>
        /// Saves the devices and groups (SavedLoanV4.bin), the maps and the lists kept in the
        /// settings file.
        /// </summary>
        public void SaveSetting()
        {
            try
            {
                SaveBinFile(FileName);
                MapViewDataContext.MapControl.SaveData();
                SettingsManager.Instance.UpdateFavoriteCommandList(FavoriteCommandColle);
                SettingsManager.Instance.SaveGroupTagList(GroupTagColle);
                MonitorGridColumnFilterDataContext.SaveSettings(MonitorGridColumnFilterVM.SaveFileName);
            }
            catch (Exception ex)
            {
                WriteLog("SaveSetting", ex.Message);
            }
        }

        public void SaveBinFile(string fileName)
        {
            List<object> models = new List<object>();
            foreach (object item in Groups)
            {
                if (item.GetType() == typeof(GroupVM))
                {
                    models.Add((item as GroupVM).GetModel());
                }
            }
            using (Stream stream = File.Create(fileName))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, models);
            }
        }

        /// <summary>
        /// Keeps the error list of the last 15/30/60/90 days (mcsSettings.Error.xml: "0"-"3").
        /// </summary>
        public void SaveErrorLog()
        {
            if (RootGroup == null || RootGroup.ErrorColle == null)
                return;
            string keepLogSetting = "0";
            if (File.Exists(ErrorsettingsFileName))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(string));
                using (XmlReader reader = XmlReader.Create(ErrorsettingsFileName))
                {
                    keepLogSetting = (string)serializer.Deserialize(reader);
                }
            }
            int[] keepDays = { 15, 30, 60, 90 };
            int.TryParse(keepLogSetting, out int keepIndex);
            DateTime keepFrom = DateTime.Now.AddDays(-keepDays[Math.Max(0, Math.Min(keepIndex, 3))]);
            ObservableCollection<ErrorProjector> keptErrors = new ObservableCollection<ErrorProjector>(RootGroup.ErrorColle.Where(p => p.CheckedTime >= keepFrom));
            using (Stream stream = File.Create(ErrorFileName))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, keptErrors);
            }
        }

        /// <summary>
        /// The error list saved at the last close (it already holds the errors the device file
        /// brought), so it takes the list's place.
        /// </summary>
        private void LoadErrorLog()
        {
            if (RootGroup == null || !File.Exists(ErrorFileName))
                return;
            try
            {
                using (Stream stream = File.OpenRead(ErrorFileName))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new SaveFileDeserializationBinder();
                    var errors = (ObservableCollection<ErrorProjector>)formatter.Deserialize(stream);
                    RootGroup.ErrorColle.Clear();
                    foreach (ErrorProjector error in errors)
                    {
                        RootGroup.ErrorColle.Add(error);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("LoadErrorLog", ex.Message);
            }
        }

        /// <summary>
        /// One node per group tag, for the group pickers of the add-device and property windows.
        /// </summary>
        public ObservableCollection<SelectGroupVM> CreateSelectGroupCollection()
        {
            ObservableCollection<SelectGroupVM> colle = new ObservableCollection<SelectGroupVM>();
            foreach (GroupTagVM groupTag in GroupTagColle)
            {
                colle.Add(new SelectGroupVM() { Title = groupTag.Name, RealGroupVM = groupTag });
            }
            return colle;
        }
        #endregion

        #region Commands to devices
        public void SendCommand(ObservableCollection<DeviceVM> devices, string cmdText, string cmdFrom)
        {
            List<DeviceVM> errorDevices = new List<DeviceVM>();
            foreach (DeviceVM device in devices.ToList())
            {
                if (!device.CheckCommandSyntax(cmdText))
                {
                    if ((cmdText.IndexOf("~0012") >= 0 || cmdText.IndexOf("~00210") >= 0) && device.IsUsePJLink)
                        device.ErrorText = (string)Application.Current.FindResource("str_NotSupport");
                    else
                        device.ErrorText = (string)Application.Current.FindResource("str_WrongCommandFormat");
                    errorDevices.Add(device);
                }
            }
            ShowErrorDialog(errorDevices);
            ObservableCollection<DeviceVM> sendDevices = new ObservableCollection<DeviceVM>(devices.Except(errorDevices));
            foreach (DeviceVM device in errorDevices)
            {
                device.ErrorText = "";
            }
            if (sendDevices.Count == 0)
                return;
            SingletonCmd.Instance.SendCommand(cmdText, sendDevices, cmdFrom);
        }

        public void SendInputCommand(ObservableCollection<DeviceVM> devices, string cmdText, string cmdFrom)
        {
            if (string.IsNullOrWhiteSpace(cmdText))
            {
                MessageDialog.Show((string)Application.Current.FindResource("str_CommandCannotBeEmpty"), "", false, null);
                return;
            }
            SendCommand(devices, cmdText.Trim(), cmdFrom);
        }

        public void SendPowerCommands(ObservableCollection<DeviceVM> devices, StateEnum.PowerStates cmd, string cmdFrom)
        {
            if (cmd == StateEnum.PowerStates.Off)
            {
                string question = (string)Application.Current.FindResource("str_AreYouSureToPowerOff");
                if (!MessageDialog.Show(question, "", true, null).GetValueOrDefault())
                {
                    return;
                }
            }
            SingletonCmd.Instance.SendPowerCommand(cmd, devices, cmdFrom);
        }

        public void SendMuteCommands(ObservableCollection<DeviceVM> devices, StateEnum.MuteStates cmd, string cmdFrom)
        {
            SingletonCmd.Instance.SendMuteCommand(cmd, devices, cmdFrom);
        }

        /// <summary>
        /// Switches the input source: the device's own source number (index) is sent as "~0012 n".
        /// </summary>
        public void SendSwitchInputSourceCommands(ObservableCollection<DeviceVM> devices, string name, string index, string cmdFrom)
        {
            WriteLog("SendSwitchInputSourceCommands", name + " " + index);
            SingletonCmd.Instance.SwtichingInputSource(devices);
            SendCommand(devices, "~0012 " + index, cmdFrom);
        }

        public void SendBroadcastMessageCommand(ObservableCollection<DeviceVM> devices, string message, string cmdFrom)
        {
            foreach (DeviceVM device in devices.ToList())
            {
                Task.Run(() => SingletonCmd.Instance.SendBroadcastCommandSingle(device, message, cmdFrom));
            }
        }

        public void ClearBroadcastMessageCommand(ObservableCollection<DeviceVM> devices, string cmdFrom)
        {
            SingletonCmd.Instance.SendClearBroadcastCommand(devices, cmdFrom);
        }

        /// <summary>
        /// Wake-on-LAN to the checked devices; those without a known MAC address are listed.
        /// </summary>
        public void SendWOL(ObservableCollection<DeviceVM> devices, string cmdFrom)
        {
            if (devices.Count == 0)
            {
                string message = (string)Application.Current.FindResource("str_ErrorNoProjector");
                MessageDialog.Show(message, "", false, null);
                return;
            }
            string hint = (string)Application.Current.FindResource("str_WOLHint");
            string hintDescription = (string)Application.Current.FindResource("str_WOLHint_Desc");
            MessageDialog.Show(hint, hintDescription, false, null);

            List<DeviceVM> errorDevices = new List<DeviceVM>();
            foreach (DeviceVM device in devices)
            {
                if (device.MacAddressList.Count == 0)
                {
                    device.ErrorText = (string)Application.Current.FindResource("str_WOLError");
                    errorDevices.Add(device);
                }
                else
                {
                    device.SendWOL(cmdFrom);
                }
            }
            if (errorDevices.Count > 0)
            {
                ErrorListDialogVM dialogVM = new ErrorListDialogVM();
                dialogVM.Title = (string)Application.Current.FindResource("str_WOLError");
                dialogVM.Note = (string)Application.Current.FindResource("str_WOLErrorNote");
                foreach (DeviceVM device in errorDevices)
                {
                    dialogVM.ErrorDeviceColle.Add(device);
                }
                dialogVM.DeviceNameVisibility = Visibility.Visible;
                dialogVM.GroupNameVisibility = Visibility.Visible;
                dialogVM.ErrorTextVisibility = Visibility.Visible;
                ErrorListDialog dialog = new ErrorListDialog(dialogVM);
                dialog.Owner = MainOwner;
                dialog.ShowDialog();
                foreach (DeviceVM device in dialogVM.ErrorDeviceColle)
                {
                    device.ErrorText = "";
                }
            }
        }

        private void ShowErrorDialog(List<DeviceVM> errorDeviceList)
        {
            if (errorDeviceList.Count > 1)
            {
                ErrorListDialogVM dialogVM = new ErrorListDialogVM();
                dialogVM.Title = (string)Application.Current.FindResource("str_CommandError");
                dialogVM.DeviceNameVisibility = Visibility.Visible;
                dialogVM.IpAddressVisibility = Visibility.Visible;
                dialogVM.GroupNameVisibility = Visibility.Visible;
                dialogVM.ProtocolTextVisibility = Visibility.Visible;
                dialogVM.ErrorTextVisibility = Visibility.Visible;
                foreach (DeviceVM device in errorDeviceList)
                {
                    dialogVM.ErrorDeviceColle.Add(device);
                }
                ErrorListDialog dialog = new ErrorListDialog(dialogVM);
                dialog.Owner = MainOwner;
                dialog.ShowDialog();
            }
            else if (errorDeviceList.Count == 1)
            {
                DeviceVM device = errorDeviceList[0];
                string title = device.IsUsePJLink
                    ? (string)Application.Current.FindResource("str_PJLinkCommandError")
                    : (string)Application.Current.FindResource("str_MivatixCommandError");
                MessageDialog.Show(title, device.ErrorText, false, null);
            }
        }
        #endregion

        #region Dialogs
        public void ShowLensSettingDialog(LensSettingControlVM vm)
        {
            LensSettingDialog dlg = new LensSettingDialog(vm);
            dlg.Owner = MainOwner;
            dlg.ShowDialog();
        }

        public void ShowFavoriteSelectDialog()
        {
            FavoriteSelectDialog dlg = new FavoriteSelectDialog(FavoriteCommandColle);
            dlg.Owner = MainOwner;
            if (dlg.ShowDialog() == true)
            {
                // The dialog puts its copies, which have no CommandAction, in the list.
                SetFavoriteCommandAction(FavoriteCommandColle);
                SettingsManager.Instance.UpdateFavoriteCommandList(FavoriteCommandColle);
                SettingsManager.Instance.SaveSettingFile();
            }
        }

        /// <summary>
        /// The text to broadcast, trimmed and cut to 30 characters, or "" when the dialog is
        /// cancelled.
        /// </summary>
        public string ShowInputBroadcastMessageDialog()
        {
            BroadcastTextInputDialog dlg = new BroadcastTextInputDialog();
            dlg.Owner = MainOwner;
            if (dlg.ShowDialog() == true)
            {
                string message = dlg.TXTBOX_BroadcastText.Text.Trim();
                return message.Length > 30 ? message.Substring(0, 30) : message;
            }
            return "";
        }

        /// <summary>
        /// Adds devices: NewProjectorWindow searches them; those refused for a wrong PJLink
        /// password go through DeviceFailedListWindow; the rest join the root group and their map.
        /// </summary>
        public void ShowAddDeviceDialog()
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_AddDevice, null);
            NewProjectorWindow window = new NewProjectorWindow(RootGroup, MapViewDataContext.MapControl.MapDataColle);
            window.Owner = MainOwner;
            window.ShowDialog();
            if (!window.IsOKCancle)
                return;

            List<DeviceVM> addList = window.AddDeviceMainVM.AddDeviceList;
            List<DeviceVM> failedDevices = addList.Where(x => x.IsPJLinkPasswordError).ToList();
            addList.RemoveAll(x => x.IsPJLinkPasswordError);
            if (failedDevices.Count > 0)
            {
                DeviceFailedListWindow failedWindow = new DeviceFailedListWindow(failedDevices);
                failedWindow.Owner = MainOwner;
                failedWindow.ShowDialog();
                if (failedWindow.IsOKCancle)
                {
                    addList.AddRange(failedWindow.ResultList);
                }
            }

            List<DeviceVM> added = new List<DeviceVM>();
            foreach (DeviceVM device in addList)
            {
                if (ProjectorList.Any(x => x.IpAddress == device.IpAddress))
                {
                    string warning = (string)Application.Current.FindResource("str_WarningProjectorExist");
                    MessageDialog.Show(warning + "\n" + device.IpAddress, "", false, null);
                    continue;
                }
                device.Status = 5;
                device.IsChecked = false;
                device.IsSelected = false;
                device.MuteStatus = "N/A";
                device.LampImage = "LAN_icon_23/ic_gray_01.svg";
                device.TempImage = "LAN_icon_23/ic_gray_01.svg";
                device.FanImage = "LAN_icon_23/ic_gray_01.svg";
                RootGroup.AddDevice(device);
                ProjectorList.Add(device);
                added.Add(device);
                device.StartMonitor(false);
            }

            // Devices given a map are placed on it, unlocated, side by side.
            bool isMapChanged = false;
            foreach (var mapDevices in added.Where(x => x.SelectedMapData != null).GroupBy(x => x.SelectedMapData))
            {
                int offsetIndex = 0;
                foreach (DeviceVM device in mapDevices)
                {
                    device.IsUnlocatedOnMap = true;
                    MapDeviceModel mapDevice = new MapDeviceModel();
                    mapDevice.DeviceUID = device.IpAddress;
                    mapDevice.PositionX = mapDevices.Key.MapImageWidth / 2 + offsetIndex++ * 30;
                    mapDevice.PositionY = 20;
                    mapDevice.OriginalDevice = device;
                    mapDevices.Key.AddDevice(mapDevice);
                    mapDevices.Key.HasUnlocatedDevice = true;
                    isMapChanged = true;
                }
            }
            if (isMapChanged)
            {
                MapViewDataContext.MapControl.SaveData();
            }
            GroupViewDataContext.UpdateGroupDeviceColle();
            SaveSetting();
        }

        /// <summary>
        /// The dialog edits the rows it is given: copies of the saved commands, then empty rows up
        /// to CustomCommandListModel.DefaultCount, so Cancel leaves the list as it was. OK keeps
        /// the rows that are filled in, saves them as the general list and, while signed in to
        /// OAM, sends them to OMSC.
        /// </summary>
        public void ShowCustomCommandListDialog()
        {
            var rows = new ObservableCollection<CustomCommandVM>(CustomCommandColle.Select(x => x.Clone()));
            while (rows.Count < CustomCommandListModel.DefaultCount)
            {
                rows.Add(new CustomCommandVM());
            }
            CustomCommandListDialog dlg = new CustomCommandListDialog(rows);
            dlg.Owner = MainOwner;
            if (dlg.ShowDialog() == true)
            {
                CustomCommandListModel model = new CustomCommandListModel();
                // The dialog lets a row through only with both a name and a command, or with neither.
                foreach (CustomCommandVM vm in rows.Where(x => !string.IsNullOrEmpty(x.Name) || !string.IsNullOrEmpty(x.CommandText)))
                {
                    model.Items.Add(vm.GetModel());
                }
                model.LastUpdateTime = DateTime.Now;
                model.LastUpdateUTCTime = DateTime.UtcNow;
                // Saving raises GeneralCustomCommandListSaved, which shows the saved list.
                SettingsManager.Instance.SaveGeneralCustomCommandList(model);
                SendCustomCommandListToOmsc(model);
            }
        }

        /// <summary>
        /// The dialog lists every device to pick from; the new tag's rows join the group view and
        /// the tags are saved.
        /// </summary>
        public void ShowAddGroupTagDialog()
        {
            AddGroupTagDialog dlg = new AddGroupTagDialog();
            dlg.Owner = MainOwner;
            dlg.DeviceColle = ProjectorList;
            if (dlg.ShowDialog() == true && dlg.Result != null)
            {
                GroupViewDataContext.AddGroup(dlg.Result);
                SaveSetting();
            }
        }

        /// <summary>
        /// The last commands sent from a view (device, group or map).
        /// </summary>
        public void ShowHistoryDialog(CommandFromEnumerator.ViewEnum view)
        {
            DeviceHistoryDialog dlg = new DeviceHistoryDialog(view);
            dlg.Owner = MainOwner;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Signs in to OAM from the running app (IsReloginMode: the dialog does not look for
        /// another running copy, which would find this one). After a sign-in it does what the
        /// start-up does after its sign-in: the licence notice, the announcement and trial
        /// extension dialogs, the hourly licence check and the Hybrid Gateway (behind its licence
        /// gate; showGateway as the Hybrid Gateway button asks).
        /// </summary>
        public void SignInByOam(bool showGateway = false)
        {
            LoginOamDialog dlg = new LoginOamDialog();
            dlg.IsReloginMode = true;
            dlg.Owner = MainOwner;
            if (DialogMask.ShowDialogWithMask(dlg) != true)
                return;
            if (AccountManager.Instance.IsLocalMode || !AccountManager.Instance.IsLoginOAM)
            {
                WriteLog("SignInByOam", "The sign-in dialog closed without an OAM sign-in.");
                return;
            }
            WriteLog("SignInByOam", "Signed in to OAM.");
            Window owner = MainOwner;
            Task.Run(() =>
            {
                try
                {
                    LicenseExpiredDialog.ShowIfNeeded(owner);
                    _ = ShowAnnouncementDialog();
                    ShowNotificationTraiExtensionDialog();
                    StartCheckOAM();
                }
                catch (Exception ex)
                {
                    WriteLog("SignInByOam", ex.Message);
                }
            });
            OpenHybridGatewayProcess(showGateway);
        }

        public void OpenUsermanual()
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_UserManual, null);
            string link = (string)Application.Current.FindResource("link_UserManual");
            try
            {
                Process.Start(link);
            }
            catch (Exception ex)
            {
                WriteLog("OpenUsermanual", ex.Message);
            }
        }

        public void OpenVisualSuite()
        {
            Analytics.WriteEvent(AnalyticsEvents.MainWnd_VisualSuite, null);
            VisualSuiteManager.ExecuteVisualSuite();
        }

        public void UpdateMultiLanguage()
        {
            foreach (FavoriteCommandVM vm in FavoriteCommandColle)
            {
                vm.UpdateMultiLanguage();
            }
            DeviceViewDataContext.UpdateMultiLanguage();
            MapViewDataContext.UpdateMultiLanguage();
            ScheduleViewDataContext.UpdateMultiLanguage();
            OSDCloneViewDataContext.UpdateMultiLanguage();
            OSDLockViewDataContext.UpdateMultiLanguage();
            HistoryViewDataContext.UpdateMultiLanguage();
            if (_hybridGatewayManager.IsProcessAlive)
            {
                _hybridGatewayManager.SendChangeLanguage(Properties.Settings.Default.DefaultCulture.Name);
            }
        }
        #endregion

        #region Start-up and close
        /// <summary>
        /// No version service is named by the program, so only the running version is logged.
        /// </summary>
        public void VersionCheck()
        {
            WriteLog("VersionCheck", "Version:" + (Application.Current?.Dispatcher.Invoke(() => Application.Current.TryFindResource("str_VersionCode") as string) ?? ""));
        }

        /// <summary>
        /// After an OAM sign-in, shows the trial announcement ("free until" the licence's expiry)
        /// when the account server says so.
        /// </summary>
        public Task ShowAnnouncementDialog()
        {
            return Task.Run(() =>
            {
                if (AccountManager.Instance.IsLocalMode || !AccountManager.Instance.IsLoginOAM)
                    return;
                AccountManager.OAMControl.GetUserAnnouncementStatus();
                if (!AccountManager.OAMControl.CurrentAnnouncementStatus)
                    return;
                DateTimeOffset? expiry = AccountManager.OAMControl.LicenseExpiryDate;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    PremiumTrialAlertDialog dlg = new PremiumTrialAlertDialog();
                    dlg.Owner = MainOwner;
                    dlg.SetTextOfFreeUntil(expiry.HasValue ? expiry.Value.LocalDateTime.ToShortDateString() : "");
                    DialogMask.ShowDialogWithMask(dlg);
                });
            });
        }

        /// <summary>
        /// Asks once about the trial extension when the account server flags it, and sends the
        /// answer back.
        /// </summary>
        public void ShowNotificationTraiExtensionDialog()
        {
            if (AccountManager.Instance.IsLocalMode || !AccountManager.Instance.IsLoginOAM)
                return;
            AccountManager.OAMControl.GetNotificationFlagOmsTrialExtension();
            var data = AccountManager.OAMControl.CurrentNotificationFlagOmsTrialExtensionData;
            if (data == null || !data.showOmsTrialExtensionDialog)
                return;
            bool? isAgreed = null;
            Application.Current.Dispatcher.Invoke(() =>
            {
                isAgreed = MessageDialog.Show("", data.descText, data.agreeOptionText, data.disagreeOptionText);
            });
            AccountManager.OAMControl.PostNotificationFlagOmsTrialExtension(isAgreed == true);
        }

        /// <summary>
        /// While signed in to OAM, the licence is read again every hour, and a trial that has
        /// expired since is noticed then (LicenseExpiredDialog shows it once per expiry).
        /// </summary>
        public void StartCheckOAM()
        {
            if (AccountManager.Instance.IsLocalMode || !AccountManager.Instance.IsLoginOAM)
                return;
            _checkOAMTimer?.Dispose();
            _checkOAMTimer = new Timer(x =>
            {
                try
                {
                    AccountManager.OAMControl.GetLicenseInfo2();
                    LicenseExpiredDialog.ShowIfNeeded(MainOwner);
                }
                catch (Exception ex)
                {
                    WriteLog("StartCheckOAM", ex.Message);
                }
            }, null, CheckOAMPeriodMs, CheckOAMPeriodMs);
        }

        public void OpenProtectorProcess()
        {
            string path = Path.Combine(App.ExecuteDirectory, ProtectorManager.DefaultExecuteFileName);
            _protectorManager.StartProcess(path);
        }

        /// <summary>
        /// Starts the Hybrid Gateway and connects to it. It needs an OAM sign-in with a licence;
        /// auto_open (the Hybrid Gateway button) also shows its window, or else the sign-in or
        /// licence notice; the start-up call starts it hidden, and only when allowed.
        /// </summary>
        public void OpenHybridGatewayProcess(bool auto_open)
        {
            if (AccountManager.Instance.IsLocalMode || !AccountManager.Instance.IsLoginOAM)
            {
                if (auto_open && GatewaySignInDialog.Show(MainOwner))
                {
                    SignInByOam(showGateway: true);
                }
                return;
            }
            if (!AccountManager.OAMControl.HasLicense)
            {
                if (auto_open)
                {
                    GatewayLicenseHintDialog.Show(MainOwner);
                }
                return;
            }
            string path = Path.Combine(App.ExecuteDirectory, HybridGatewayManager.DefaultExecuteFolderName, HybridGatewayManager.DefaultExecuteFileName);
            _hybridGatewayManager.StartProcess(path);
            if (auto_open)
            {
                _hybridGatewayManager.SendWindowVisibility(true);
            }
            ConnectHybridGateway();
        }

        /// <summary>
        /// Links to the gateway's local service; a link that drops (GatewayDisconnected: the
        /// gateway ended, and HybridGatewayManager starts it again) is made anew.
        /// </summary>
        private void ConnectHybridGateway()
        {
            HybridGatewayCtrl ctrl;
            lock (_hybridGatewayLock)
            {
                if (_isClosing)
                    return;
                if (_hybridGatewayCtrl != null && _hybridGatewayCtrl.IsConnected)
                    return;
                ctrl = new HybridGatewayCtrl();
                ctrl.DeviceEnabledUpdated += On_HybridGateway_DeviceEnabledUpdated;
                ctrl.DeviceCommandExecuted += On_HybridGateway_DeviceCommandExecuted;
                ctrl.GatewayDisconnected += () => On_HybridGateway_Disconnected(ctrl);
                _hybridGatewayCtrl = ctrl;
            }
            Task.Run(() =>
            {
                // The gateway needs a moment to open its port after it starts (or restarts).
                for (int i = 0; i < 10; i++)
                {
                    var result = ctrl.Connect("127.0.0.1", "").Result;
                    WriteLog("ConnectHybridGateway", "Connect result:" + result);
                    if (result == HybridGatewayConnectEnum.Success)
                        return;
                    Thread.Sleep(3000);
                }
            });
        }

        /// <summary>
        /// Raised on the link's read thread, before the link closes itself (so it still reads as
        /// connected): a new link is made, unless the app is closing (its own Close raises this
        /// too) or a newer link has taken this one's place.
        /// </summary>
        private void On_HybridGateway_Disconnected(HybridGatewayCtrl ctrl)
        {
            lock (_hybridGatewayLock)
            {
                if (_isClosing || ctrl != _hybridGatewayCtrl)
                    return;
                _hybridGatewayCtrl = null;
            }
            WriteLog("HybridGatewayDisconnected", "The gateway link dropped, connect again.");
            ConnectHybridGateway();
        }

        private void On_HybridGateway_DeviceEnabledUpdated(Dictionary<string, bool> deviceEnabledDic)
        {
            foreach (DeviceVM device in ProjectorList.ToList())
            {
                if (deviceEnabledDic.TryGetValue(device.IpAddress, out bool isEnabled))
                {
                    device.HybridGatewayRoutingEnabled = isEnabled;
                }
            }
        }

        /// <summary>
        /// A command from the cloud, relayed by the gateway: it runs on each named device (by IP)
        /// and every device answers "OK" or "F".
        /// </summary>
        private List<GatewayExecuteCmdResultModel> On_HybridGateway_DeviceCommandExecuted(GatewayExecuteCmdModel cmdModel)
        {
            string cmdFrom = CommandFromEnumerator.TypeEnum.HybridGateway.ToString();
            var results = new List<GatewayExecuteCmdResultModel>();
            foreach (string ip in cmdModel.DeviceList ?? new List<string>())
            {
                DeviceVM device = ProjectorList.FirstOrDefault(x => x.IpAddress == ip);
                var result = new GatewayExecuteCmdResultModel(cmdModel) { DeviceIP = ip, Protocol = device?.ProtocolText ?? "" };
                bool isOK = false;
                if (device != null)
                {
                    try
                    {
                        isOK = ExecuteGatewayCommand(device, cmdModel, cmdFrom);
                    }
                    catch (Exception ex)
                    {
                        WriteLog("DeviceCommandExecuted", ip + " " + ex.Message);
                    }
                }
                result.Recv = isOK ? "OK" : "F";
                result.IsTimeout = (device == null || device.Status == (int)StateEnum.DeviceEnum.NETWORK_ERROR) && !isOK ? 1 : 0;
                results.Add(result);
            }
            return results;
        }

        private bool ExecuteGatewayCommand(DeviceVM device, GatewayExecuteCmdModel cmdModel, string cmdFrom)
        {
            var devices = new ObservableCollection<DeviceVM>() { device };
            switch (cmdModel.CommandType)
            {
                case CommandFromEnumerator.CommandEnum.PowerON:
                case CommandFromEnumerator.CommandEnum.PowerOFF:
                    var powerTasks = SingletonCmd.Instance.SendPowerCommand(cmdModel.CommandType == CommandFromEnumerator.CommandEnum.PowerON ? StateEnum.PowerStates.On : StateEnum.PowerStates.Off, devices, cmdFrom);
                    Task.WaitAll(powerTasks.ToArray());
                    return powerTasks.All(x => x.Result);
                case CommandFromEnumerator.CommandEnum.AVMuteON:
                    return SingletonCmd.Instance.SendMuteCommandSingle(StateEnum.MuteStates.AVmuteOn, device, cmdFrom);
                case CommandFromEnumerator.CommandEnum.AVMuteOFF:
                    return SingletonCmd.Instance.SendMuteCommandSingle(StateEnum.MuteStates.AVmuteOff, device, cmdFrom);
                case CommandFromEnumerator.CommandEnum.MuteON:
                    return SingletonCmd.Instance.SendMuteCommandSingle(StateEnum.MuteStates.AmuteOn, device, cmdFrom);
                case CommandFromEnumerator.CommandEnum.MuteOFF:
                    return SingletonCmd.Instance.SendMuteCommandSingle(StateEnum.MuteStates.AmuteOff, device, cmdFrom);
                case CommandFromEnumerator.CommandEnum.InputSource:
                    return SingletonCmd.Instance.SendCommandSingle("~0012 " + cmdModel.CommandParameter, device, cmdFrom);
                case CommandFromEnumerator.CommandEnum.CustomSend:
                    return SingletonCmd.Instance.SendCommandSingle(cmdModel.CommandParameter, device, cmdFrom);
                case CommandFromEnumerator.CommandEnum.BroadcastSend:
                    SingletonCmd.Instance.SendBroadcastCommandSingle(device, cmdModel.CommandParameter, cmdFrom);
                    return true;
                case CommandFromEnumerator.CommandEnum.BroadcastStop:
                    return SingletonCmd.Instance.SendClearBroadcastCommandSingle(device, cmdFrom);
                case CommandFromEnumerator.CommandEnum.WOL:
                    if (device.MacAddressList.Count == 0)
                        return false;
                    device.SendWOL(cmdFrom);
                    return true;
                case CommandFromEnumerator.CommandEnum.DeleteDevice:
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        device.ParentGroup?.DeleteDevice(device, true);
                        foreach (GroupTagVM groupTag in device.GroupTagColle.ToList())
                        {
                            device.DeleteGroupTag(groupTag);
                        }
                        ProjectorList.Remove(device);
                        GroupViewDataContext.UpdateGroupDeviceColle();
                        SaveSetting();
                    });
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Stops the devices' monitoring, the gateway and the protector and ends the program;
        /// isLogout starts the program again at its sign-in window.
        /// </summary>
        public void CloseApplication(bool isLogout)
        {
            HybridGatewayCtrl hybridGatewayCtrl;
            lock (_hybridGatewayLock)
            {
                // From here the gateway link is not made again when it drops.
                _isClosing = true;
                hybridGatewayCtrl = _hybridGatewayCtrl;
            }
            try
            {
                _checkOAMTimer?.Dispose();
                foreach (DeviceVM device in ProjectorList.ToList())
                {
                    device.RemoveThread();
                }
                hybridGatewayCtrl?.Close();
                _hybridGatewayManager.SendClose();
                _hybridGatewayManager.StopProcess();
                _protectorManager.StopProcess();
                Analytics.StopUploader();
            }
            catch (Exception ex)
            {
                WriteLog("CloseApplication", ex.Message);
            }
            if (isLogout)
            {
                Process.Start(App.ExecuteLocation);
            }
            Application.Current.Shutdown();
        }
        #endregion

        #region CommandAction hooks
        /// <summary>
        /// The favourite and custom command buttons of a view pass the view's name as their
        /// CommandParameter; the click is carried out by that view's data context, on the devices
        /// checked there.
        /// </summary>
        private const string DeviceViewName = "DeviceView";
        private const string GroupViewName = "GroupView";
        private const string MapViewName = "MapView";

        private void SetFavoriteCommandAction(IEnumerable<FavoriteCommandVM> favorites)
        {
            foreach (FavoriteCommandVM vm in favorites)
            {
                vm.CommandAction = On_FavoriteCommand_CommandAction;
            }
        }

        private bool On_FavoriteCommand_CommandAction(string cmdKey, string viewName, FavoriteCommandVM sender)
        {
            switch (viewName)
            {
                case DeviceViewName:
                    DeviceViewDataContext.ExecuteFavoriteCommand(cmdKey, sender);
                    return true;
                case GroupViewName:
                    GroupViewDataContext.ExecuteFavoriteCommand(cmdKey, sender);
                    return true;
                case MapViewName:
                    MapViewDataContext.ExecuteFavoriteCommand(cmdKey, sender);
                    return true;
            }
            WriteLog("FavoriteCommand", $"{cmdKey} from an unknown view: {viewName}");
            return false;
        }

        /// <summary>
        /// Only a click is routed: the custom command dialog's clear button sends its own key
        /// (CmdClearCommandText), which the view data contexts would log as a send.
        /// </summary>
        private bool On_CustomCommand_CommandAction(string cmdKey, string viewName, CustomCommandVM sender)
        {
            if (cmdKey != "CmdClick")
                return false;
            switch (viewName)
            {
                case DeviceViewName:
                    DeviceViewDataContext.ExecutCustomCommand(cmdKey, sender);
                    return true;
                case GroupViewName:
                    GroupViewDataContext.ExecutCustomCommand(cmdKey, sender);
                    return true;
                case MapViewName:
                    MapViewDataContext.ExecutCustomCommand(cmdKey, sender);
                    return true;
            }
            WriteLog("CustomCommand", $"{cmdKey} from an unknown view: {viewName}");
            return false;
        }

        /// <summary>
        /// Fills CustomCommandColle with the list's commands, each routed to the view it is
        /// clicked in (list is a copy: GetGeneralCustomCommandList clones). The collection is
        /// kept: the views hold it from their start.
        /// </summary>
        private void UpdateCustomCommandColle(CustomCommandListModel list)
        {
            CustomCommandColle.Clear();
            foreach (CustomCommandModel model in list?.Items ?? new List<CustomCommandModel>())
            {
                CustomCommandColle.Add(new CustomCommandVM(model) { CommandAction = On_CustomCommand_CommandAction });
            }
        }

        /// <summary>
        /// The general list was saved: by the custom command dialog (on the UI thread) or by the
        /// sign-in, from OMSC (on a pool thread).
        /// </summary>
        private void On_GeneralCustomCommandListSaved()
        {
            void Update() => UpdateCustomCommandColle(SettingsManager.Instance.GetGeneralCustomCommandList());
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                Update();
            else
                dispatcher.BeginInvoke(new Action(Update));
        }

        /// <summary>
        /// While signed in to OAM, the general list edited in the custom command dialog is sent to
        /// OMSC as its "gateway" list (of "ochub" and "gateway"), the list the sign-in downloads
        /// and compares with the general one.
        /// </summary>
        private void SendCustomCommandListToOmsc(CustomCommandListModel model)
        {
            if (AccountManager.Instance.IsLocalMode || !AccountManager.Instance.IsLoginOAM)
                return;
            OmscSetCustomCommandListInfo info = OmscCtrl.ConvertCustomCommandListModel("gateway", model);
            Task.Run(() =>
            {
                OmscResponseModel result = GlobalControl.OmscCtrl.EditCustomCommandList(info);
                bool isOK = result.ResponseData is DateTime;
                WriteLog("SendCustomCommandListToOmsc", isOK ? "Saved at OMSC: " + result.ResponseData : "OMSC did not save the list.");
            });
        }

        private bool On_DeviceView_CommandAction(string cmdKey, DeviceViewDataContextVM sender)
        {
            switch (cmdKey)
            {
                case "CmdAddDevice":
                    ShowAddDeviceDialog();
                    break;
                case "CmdExportDeviceList":
                    sender.ExportDeviceList();
                    break;
                case "CmdShowCustomCommandList":
                    ShowCustomCommandListDialog();
                    break;
                case "CmdHistory":
                    ShowHistoryDialog(CommandFromEnumerator.ViewEnum.DeviceView);
                    break;
            }
            return true;
        }

        private bool On_GroupView_CommandAction(string cmdKey, GroupViewDataContextVM sender)
        {
            switch (cmdKey)
            {
                case "CmdAddGroupTag":
                    ShowAddGroupTagDialog();
                    break;
                case "CmdShowCustomCommandList":
                    ShowCustomCommandListDialog();
                    break;
                case "CmdHistory":
                    ShowHistoryDialog(CommandFromEnumerator.ViewEnum.Groupview);
                    break;
            }
            return true;
        }

        private bool On_MapView_CommandAction(string cmdKey, MapViewDataContextVM sender)
        {
            switch (cmdKey)
            {
                case "CmdShowCustomCommandList":
                    ShowCustomCommandListDialog();
                    break;
                case "CmdHistory":
                    ShowHistoryDialog(CommandFromEnumerator.ViewEnum.MapView);
                    break;
            }
            return true;
        }

        private bool On_MapControl_CommandAction(string cmdKey, MapControlVM sender)
        {
            switch (cmdKey)
            {
                case "CmdAddNewMap":
                    AddNewMap(sender);
                    break;
                case "CmdApplyGroupToMap":
                    ApplyGroupToMap(sender);
                    break;
                case "CmdEditMap":
                    EditMap(sender);
                    break;
                case "CmdDelteMap":
                    DeleteMap(sender);
                    break;
            }
            return true;
        }

        private void AddNewMap(MapControlVM mapControl)
        {
            mapControl.IsAddMapEnable = false;
            MapDataDialog dialog = new MapDataDialog(null, Groups);
            dialog.Owner = MainOwner;
            if (dialog.ShowDialog().GetValueOrDefault() && dialog.ResultData != null)
            {
                mapControl.AddMap(dialog.ResultData);
                mapControl.SelectedMapData = dialog.ResultData;
                mapControl.SaveData();
            }
            mapControl.IsAddMapEnable = true;
        }

        /// <summary>
        /// One map per group tag, its devices placed unlocated side by side.
        /// </summary>
        private void ApplyGroupToMap(MapControlVM mapControl)
        {
            foreach (GroupTagVM groupTag in GroupTagColle)
            {
                MapDataVM map = new MapDataVM();
                map.HasUnlocatedDevice = true;
                map.Name = groupTag.Name;
                int offsetIndex = 0;
                foreach (DeviceVM device in groupTag.ChildDeviceColle.Where(x => x.BindingMapData == null).ToList())
                {
                    device.IsUnlocatedOnMap = true;
                    MapDeviceModel mapDevice = new MapDeviceModel();
                    mapDevice.DeviceUID = device.IpAddress;
                    mapDevice.PositionX = offsetIndex++ * 30;
                    mapDevice.PositionY = 20;
                    mapDevice.OriginalDevice = device;
                    map.AddDevice(mapDevice);
                }
                mapControl.AddMap(map);
            }
            mapControl.SelectedMapData = mapControl.MapDataColle.FirstOrDefault();
            mapControl.SaveData();
        }

        private void EditMap(MapControlVM mapControl)
        {
            MapDataVM selectedMap = mapControl.SelectedMapData;
            if (selectedMap == null)
                return;
            mapControl.IsEditMapEnable = false;
            MapDataDialog dialog = new MapDataDialog(selectedMap, Groups);
            dialog.Owner = MainOwner;
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                mapControl.ReplaceMap(selectedMap, dialog.ResultData);
            }
            mapControl.IsEditMapEnable = true;
        }

        private void DeleteMap(MapControlVM mapControl)
        {
            MapDataVM selectedMap = mapControl.SelectedMapData;
            if (selectedMap == null)
                return;
            string question = (string)Application.Current.FindResource("str_Delete") + " " + selectedMap.Name + "?";
            if (MessageDialog.Show(question, "", true, null).GetValueOrDefault())
            {
                mapControl.DeleteMap(selectedMap);
            }
        }
        #endregion

        private void SetViewChecked(ref bool field, bool value, string propertyName)
        {
            if (field == value)
                return;
            field = value;
            // The view's data context learns first, so the view's IsVisibleChanged handler reads it.
            switch (propertyName)
            {
                case nameof(IsDeviceViewChecked): DeviceViewDataContext.IsVisible = value; break;
                case nameof(IsGroupViewChecked): GroupViewDataContext.IsVisible = value; break;
                case nameof(IsMapViewChecked): MapViewDataContext.IsVisible = value; break;
                case nameof(IsScheduleViewChecked): ScheduleViewDataContext.IsVisible = value; break;
                case nameof(IsAdvBroadcastViewChecked): AdvBroadcastViewDataContext.IsVisible = value; break;
                case nameof(IsSmartCalibrationViewChecked): SmartCalibrationViewDataContext.IsVisible = value; break;
                case nameof(IsOSDCloneViewChecked): OSDCloneViewDataContext.IsVisible = value; break;
                case nameof(IsOSDLockViewChecked): OSDLockViewDataContext.IsVisible = value; break;
                case nameof(IsHistoryViewChecked): HistoryViewDataContext.IsVisible = value; break;
            }
            RaisePropertyChanged(propertyName);
        }

        private static void WriteLog(string method, string log) => SingletonCmd.Instance.BroadcastMsg($"<MONITOR> <{nameof(MainVM)}> [{method}]:{log}");
    }
}
