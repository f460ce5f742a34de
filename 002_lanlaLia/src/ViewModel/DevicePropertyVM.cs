/*
 * Keeps an editable copy of one DeviceVM's properties and writes it back to that device on
 * request. The constructor calls Init, which copies the device's fields, group-tag selection,
 * protocol choice and map list into this object's change-notifying properties. The original device
 * is not written until ApplyToDeviceVM. CheckDeviceName, CheckProtocol and CheckGroupTag check or
 * compare the edits. CheckProtocol probes the device's address with a temporary DeviceVM and
 * stores the detected DeviceType, which ApplyToDeviceVM copies back only when the protocol text
 * changed. ApplyToDeviceVM also moves the device between maps and group tags and restarts its
 * monitoring.
 */
using lanlaLia.Common;
using lanlaLia.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace lanlaLia.ViewModel
{
    public class DevicePropertyVM : ViewModelBase
    {
        /// <summary>
        /// The device being edited; the Is...Changed properties compare against it, and only
        /// ApplyToDeviceVM writes to it.
        /// </summary>
        private DeviceVM _deviceVM;
        private GroupVM _rootGroupTree;
        private string _name;
        private string _memo;
        private string _ipAddress;
        private string _macAddressText;
        private string _brandText;
        private string _protocolText;

        private string _pjlinkPassword;
        private bool _isPJLinkPasswordEditable;
        private bool _isPJLinkPasswordError;

        private bool _isProtocolSelectable;

        private string _jsonRPCPassword;
        private bool _isJsonRPCPasswordError;

        private MapDataVM _selectedMapData;

        private DeviceTypeEnum.DeviceType _deviceType;

        private const string SELECT_PROTOCOL_MIVATIX = "Mivatix";
        private const string SELECT_PROTOCOL_PJLINK = "PJLink";

        private string _selectedProtocol;
        private ObservableCollection<string> _selectProtocolColle;

        private SelectGroupVM _selectedGroup;
        private ObservableCollection<SelectGroupVM> _selectGroupColle;

        /// <summary>
        /// Sentinel entry at index 0 of SelectMapColle meaning "no map". ApplyToDeviceVM compares
        /// against it by reference, so choosing it detaches the device from its old map without
        /// adding it to another.
        /// </summary>
        private MapDataVM _noMapVM;

        public DevicePropertyVM(DeviceVM deviceVM, GroupVM selectRootTree)
        {
            _deviceVM = deviceVM;
            _rootGroupTree = selectRootTree;

            // FindResource throws if the "str_NoMap" resource key cannot be found in the
            // application resources.
            _noMapVM = new MapDataVM() { Name = (string)Application.Current.FindResource("str_NoMap") };

            // Init replaces this list. FindSelectGroupTag returns null when the selectable group
            // collection is empty, so after construction this can be null.
            SelectedGroupTagList = new List<SelectGroupVM>();

            Init();
        }

        public DeviceVM OriginalDevice { get { return _deviceVM; } }

        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged("Name"); }
        }

        public string IpAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; RaisePropertyChanged("IpAddress"); }
        }

        public string MacAddressText
        {
            get { return _macAddressText; }
            set { _macAddressText = value; RaisePropertyChanged("MacAddressText"); }
        }

        public string BrandText
        {
            get { return _brandText; }
            set { _brandText = value; RaisePropertyChanged("BrandText"); }
        }

        public string ProtocolText
        {
            get { return _protocolText; }
            set { _protocolText = value; RaisePropertyChanged("ProtocolText"); }
        }

        public string Memo
        {
            get { return _memo; }
            set { _memo = value; RaisePropertyChanged("Memo"); }
        }

        public DeviceTypeEnum.DeviceType DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; RaisePropertyChanged("DeviceType"); }
        }

        public string PJLinkPassword
        {
            get { return _pjlinkPassword; }
            set { _pjlinkPassword = value; RaisePropertyChanged("PJLinkPassword"); }
        }

        public bool IsPJLinkPasswordEditable
        {
            get { return _isPJLinkPasswordEditable; }
            set { _isPJLinkPasswordEditable = value; RaisePropertyChanged("IsPJLinkPasswordEditable"); }
        }

        public bool IsPJLinkPasswordError
        {
            get { return _isPJLinkPasswordError; }
            set { _isPJLinkPasswordError = value; RaisePropertyChanged("IsPJLinkPasswordError"); }
        }

        public bool IsProtocolSelectable
        {
            get { return _isProtocolSelectable; }
            set { _isProtocolSelectable = value; RaisePropertyChanged("IsProtocolSelectable"); }
        }

        public string JsonRPCPassword
        {
            get { return _jsonRPCPassword; }
            set { _jsonRPCPassword = value; RaisePropertyChanged("JsonRPCPassword"); }
        }

        public bool IsJsonRPCPasswordError
        {
            get { return _isJsonRPCPasswordError; }
            set { _isJsonRPCPasswordError = value; RaisePropertyChanged("IsJsonRPCPasswordError"); }
        }

        public SelectGroupVM SelectedGroup
        {
            get { return _selectedGroup; }
            set { _selectedGroup = value; RaisePropertyChanged("SelectedGroup"); }
        }

        public List<SelectGroupVM> SelectedGroupTagList { get; set; }

        #region 狀態

        /// <summary>
        /// Ordinal string comparison, so a change of letter case alone counts as a rename.
        /// </summary>
        public bool IsDeviceNameChanged
        {
            get
            {
                return Name != _deviceVM.Name;
            }
        }

        public bool IsProtocolChanged
        {
            get
            {
                // Case-insensitive, so "PJLink" against a stored "PJLINK" reads as unchanged.
                return SelectedProtocol.ToUpper() != _deviceVM.ProtocolText.ToUpper();
            }
        }

        public bool IsPJLinkPasswordChanged
        {
            get
            {
                return PJLinkPassword != _deviceVM.PJLinkPassword;
            }
        }

        public bool IsMapDataChanged
        {
            get
            {
                // Reference comparison. If the device has no map (null) and the no-map sentinel is
                // selected, this reports a change; ApplyToDeviceVM then neither deletes nor adds
                // anything.
                return SelectedMapData != _deviceVM.BindingMapData;
            }
        }

        #endregion

        #region Map

        public MapDataVM SelectedMapData
        {
            get { return _selectedMapData; }
            set { _selectedMapData = value; RaisePropertyChanged("SelectedMapData"); }
        }

        public ObservableCollection<MapDataVM> SelectMapColle { get; set; }

        #endregion

        #region Group

        /// <summary>
        /// Created lazily so bindings and Init's loops never see a null collection.
        /// </summary>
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
            set { _selectGroupColle = value; RaisePropertyChanged("SelectGroupColle"); }
        }

        #endregion

        #region Protocol

        public string SelectedProtocol
        {
            get { return _selectedProtocol; }
            set
            {
                _selectedProtocol = value;
                // Only the exact Mivatix string locks the password field; any other value,
                // including null, makes it editable.
                if (_selectedProtocol == SELECT_PROTOCOL_MIVATIX)
                {
                    IsPJLinkPasswordEditable = false;
                }
                else
                {
                    IsPJLinkPasswordEditable = true;
                }
                RaisePropertyChanged("SelectedProtocol"); }
        }

        /// <summary>
        /// Created lazily so Init can add the two protocol names without assigning a collection
        /// first.
        /// </summary>
        public ObservableCollection<string> SelectProtocolColle
        {
            get
            {
                if (_selectProtocolColle == null)
                {
                    _selectProtocolColle = new ObservableCollection<string>();
                }
                return _selectProtocolColle;
            }
            set { _selectProtocolColle = value; RaisePropertyChanged("SelectProtocolColle"); }
        }

        #endregion

        /// <summary>
        /// Returns at once and runs the probe on a background task against a scratch DeviceVM, so
        /// the edited device's connection state is untouched.
        /// </summary>
        public void BegingTestProtocolSelectable()
        {
            DeviceVM testVM = new DeviceVM();
            testVM.IpAddress = IpAddress;
            testVM.BrandText = BrandText;

            Task.Factory.StartNew(() =>
            {
                // Only devices whose brand matches Mivatix, ignoring case, are probed for PJLink
                // support.
                if (BrandText.ToUpper() == SELECT_PROTOCOL_MIVATIX.ToUpper())
                {
                    // 嘗試使用PJLink
                    bool tryResult = TryPJLinkProtocol(testVM);
                    // Only ever raises IsProtocolSelectable to true. A failed probe leaves
                    // whatever value it already had.
                    if (tryResult)
                    {
                        IsProtocolSelectable = true;
                    }
                }
              
            });
        }

        /// <summary>
        /// Only null and "" are rejected; a whitespace-only name such as "  " passes.
        /// </summary>
        public bool CheckDeviceName()
        {
            if (Name != "" && Name != null)
            { return true; }
            else
            { return false; }
        }

        /// <summary>
        /// Blocks the caller while it talks to the device: up to about 5 seconds for PJLink, plus
        /// socket retries for the other protocol. Any SelectedProtocol other than the two constants
        /// returns false without probing.
        /// </summary>
        public bool CheckProtocol()
        {
            bool result = false;
            DeviceVM testVM = new DeviceVM();
            testVM.IpAddress = IpAddress;
            testVM.BrandText = BrandText;

            if (SelectedProtocol == SELECT_PROTOCOL_MIVATIX)
            {
                result = TryMivatixProtocol(testVM);
            }
            else if (SelectedProtocol == SELECT_PROTOCOL_PJLINK)
            {
                result = TryPJLinkProtocol(testVM);

                // A device that switches from the Mivatix protocol to PJLink keeps a combined
                // type, not plain PJLinkV1.
                if (result && OriginalDevice.ProtocolText.ToUpper() == SELECT_PROTOCOL_MIVATIX.ToUpper())
                {
                    // 原本的協議是屬於Optoma，必須特別更正設備類型
                    testVM.DeviceType = DeviceTypeEnum.DeviceType.PJLinkMivatix;
                }
            }

            // On failure DeviceType keeps its previous value, which after Init is the device's own
            // type.
            if(result)
            {
                DeviceType = testVM.DeviceType;
            }

            return result;
        }

        /// <summary>
        /// Compares the device's current group tags with the ticked entries as two set differences.
        /// Order and duplicates do not matter. Example: original {A, B} and ticked {B, C} give tag1
        /// = {A} and tag2 = {C}, so the result is true.
        /// </summary>
        public bool CheckGroupTag()
        {
            bool isChanged = false;
            List<GroupTagVM> originalGroups = new List<GroupTagVM>();
            foreach(GroupTagVM item in _deviceVM.GroupTagColle)
            {
                originalGroups.Add(item);
            }

            List<GroupTagVM> selectedGroups = new List<GroupTagVM>();
            foreach (SelectGroupVM item in SelectGroupColle)
            {
                if (item.IsSelected)
                {
                    selectedGroups.Add(item.RealGroupVM);
                }
            }

            List<GroupTagVM> tag1 = originalGroups.Except(selectedGroups).ToList();
            List<GroupTagVM> tag2 = selectedGroups.Except(originalGroups).ToList();

            if ((tag1.Count > 0) || (tag2.Count > 0))
            {
                isChanged = true;
            }
            return isChanged;
        }

        /// <summary>
        /// Run CheckProtocol first if the protocol was switched: DeviceType is copied only when the
        /// protocol text differs, and only CheckProtocol puts a newly detected type there.
        /// </summary>
        public void ApplyToDeviceVM()
        {
            _deviceVM.Name = Name;
            _deviceVM.Memo = Memo;
            _deviceVM.PJLinkPassword = PJLinkPassword;
            // An empty password is stored as an empty encrypted value rather than being passed to
            // EncryptData.
            _deviceVM.PJLinkEncryptPassword = (_deviceVM.PJLinkPassword == "") ? "" : Tool.DataProtectionHelper.EncryptData(_deviceVM.PJLinkPassword);
            _deviceVM.JsonRpcPassword = JsonRPCPassword;

            if (IsProtocolChanged)
            {
                _deviceVM.DeviceType = DeviceType;
            }

            if (IsMapDataChanged)
            {
                // Removes the device from its old map before possibly adding it to the new one, so
                // it is never listed on two maps.
                if (_deviceVM.BindingMapData != null)
                {
                    _deviceVM.BindingMapData.DeleteDevice(_deviceVM);
                }

                if (SelectedMapData != _noMapVM)
                {
                    // A newly attached device is flagged unlocated and placed near the top centre
                    // of the map. Each device already unlocated shifts it 30 units right; for
                    // example, an image width of 800 and 2 unlocated devices give X = 400 + 60 =
                    // 460 and Y = 20.
                    _deviceVM.IsUnlocatedOnMap = true;

                    Model.MapDeviceModel model = new Model.MapDeviceModel();
                    // The map entry identifies the device by its IP address.
                    model.DeviceUID = _deviceVM.IpAddress;
                    model.MapHeight = 0;
                    model.MapWidth = 0;
                    // 新加入地圖的設備，出現在地圖上方中央
                    model.PositionX = (SelectedMapData.MapImageWidth / 2) + SelectedMapData.UnlocatedDeviceCount * 30;
                    model.PositionY = 20;
                    model.OriginalDevice = _deviceVM;
                    SelectedMapData.AddDevice(model);
                    SelectedMapData.HasUnlocatedDevice = true;
                }
            }

            bool isTagChanged = CheckGroupTag();

            // Both branches restart monitoring; the group tags are rebuilt only when the ticked
            // set differs from the current one.
            if (isTagChanged)
            {
                // Loops over a copy so the loop is unaffected if DeleteDevice changes
                // GroupTagColle.
                List<GroupTagVM> originalGroups = _deviceVM.GroupTagColle.ToList<GroupTagVM>();
                foreach (GroupTagVM item in originalGroups)
                {
                    item.DeleteDevice(_deviceVM);
                }

                foreach (SelectGroupVM item in SelectGroupColle)
                {
                    if (item.IsSelected)
                    {
                        _deviceVM.AddGroupTag(item.RealGroupVM);
                    }
                }

                _deviceVM.StartMonitor(true);
            }
            else
            {
                _deviceVM.StartMonitor(true);
            }
        }

        /// <summary>
        /// Order matters: SelectGroupColle must be assigned before FindSelectGroupTag marks its
        /// entries. SelectedProtocol's setter then recomputes IsPJLinkPasswordEditable, giving the
        /// same result as the value copied from IsUsePJLink.
        /// </summary>
        private void Init()
        {
            Name = _deviceVM.Name;
            Memo = _deviceVM.Memo;
            IpAddress = _deviceVM.IpAddress;
            MacAddressText = _deviceVM.MacAddressText;
            BrandText = _deviceVM.BrandText;
            ProtocolText = _deviceVM.ProtocolText;
            DeviceType = _deviceVM.DeviceType;
            PJLinkPassword = _deviceVM.PJLinkPassword;
            JsonRPCPassword = _deviceVM.JsonRpcPassword;
            IsPJLinkPasswordEditable = _deviceVM.IsUsePJLink;
            IsPJLinkPasswordError = _deviceVM.IsPJLinkPasswordError;

            SelectGroupColle = Tool.GlobalControl.MainViewModel.CreateSelectGroupCollection();
            SelectedGroupTagList = FindSelectGroupTag(_deviceVM.GroupTagColle.ToList<GroupTagVM>(), SelectGroupColle.ToList<SelectGroupVM>());

            SelectedProtocol = (_deviceVM.IsUsePJLink) ? SELECT_PROTOCOL_PJLINK : SELECT_PROTOCOL_MIVATIX;
            // The protocol names are added after SelectedProtocol is set. The selected value is
            // one of these two, so a bound list can match it.
            SelectProtocolColle.Add(SELECT_PROTOCOL_MIVATIX);
            SelectProtocolColle.Add(SELECT_PROTOCOL_PJLINK);

            SelectMapColle = new ObservableCollection<MapDataVM>();
            SelectMapColle.Add(_noMapVM);

            foreach (MapDataVM item in _deviceVM.SelectMapDataColle)
            {
                SelectMapColle.Add(item);
            }

            // A device with no bound map starts on the sentinel at index 0.
            if (_deviceVM.BindingMapData == null)
            {
                SelectedMapData = SelectMapColle.ElementAt(0);
            }
            else
            {
                SelectedMapData = _deviceVM.BindingMapData;
            }
        }

        /// <summary>
        /// Clears every entry's IsSelected, then ticks each entry whose RealGroupVM is the same
        /// object as one of the device's groups. The break stops at the first match per group.
        /// Device groups with no entry are skipped. Returns null for an empty groupList; otherwise
        /// it returns a list, which may be empty.
        /// </summary>
        private List<SelectGroupVM> FindSelectGroupTag(List<GroupTagVM> deviceGroup, List<SelectGroupVM> groupList)
        {
            if (groupList.Count <= 0)
            {
                return null;
            }

            List<SelectGroupVM> result = new List<SelectGroupVM>();
            foreach (SelectGroupVM group in groupList)
            {
                group.IsSelected = false;
            }

            foreach (GroupTagVM item1 in deviceGroup)
            {
                foreach (SelectGroupVM item2 in groupList)
                {
                    // 同一群組物件
                    if (item2.RealGroupVM == item1)
                    {
                        item2.IsSelected = true;
                        result.Add(item2);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Marks the scratch device as PJLinkV1, starts its search, then waits up to 5000 ms for
        /// IsPJLinkConnected to change from null. Only an explicit true counts as success; false,
        /// or still null at the timeout, returns false.
        /// </summary>
        private bool TryPJLinkProtocol(DeviceVM vm)
        {
            vm.DeviceType = DeviceTypeEnum.DeviceType.PJLinkV1;
            vm.BrandText = BrandText;
            vm.PJLinkPassword = PJLinkPassword;

            vm.BeginGetPJLinkSearchInformation();
            bool result = SpinWait.SpinUntil(() => vm.IsPJLinkConnected != null, 5000);

            if (vm.IsPJLinkConnected == true)
            {
                // On success the search connection is released, and the password-error flag seen
                // during the probe is shown to the user.
                vm.ClearPJLinkSearchConnection();
                IsPJLinkPasswordError = vm.IsPJLinkPasswordError;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Connects over the device's IP using the RS232 interface and sends fixed command strings.
        /// Success requires a reply containing "OK" in any letter case. A second command then picks
        /// the device type. Any exception during the exchange is reported as failure.
        /// </summary>
        private bool TryMivatixProtocol(DeviceVM vm)
        {
            try
            {
                vm.DeviceType = DeviceTypeEnum.DeviceType.MivatixProjectorRS232;

                int RS232Port = vm.RS232_Port;
                // A port of zero or below falls back to 23.
                if (vm.RS232_Port <= 0)
                {
                    RS232Port = 23;
                }

                Interface.RS232 rs232 = new Interface.RS232(vm.IpAddress, true, RS232Port);
                rs232.WriteInitPacket = false;

                bool isConnection = rs232.Alive();
                if (isConnection == false)
                {
                    return false;
                }

                // Reads once with an empty command before the first real command; the reply is not
                // inspected.
                string ret = rs232.Read("");

                // One first attempt plus up to 4 retries. retryTime reaches 2 after the second
                // retry, so the last two retries send with WriteInitPacket enabled.
                int retryTime = 4;
                string connect_ret = rs232.Read("~00124 1");

                // A reply equal to this exact literal is treated as no reply, so the loop below
                // retries.
                if (connect_ret == "SUCCESSFU LCONNECTION")
                    connect_ret = "";
      
                while ((connect_ret == "") && (retryTime > 0))
                {
                    connect_ret = rs232.Read("~00124 1");

                    if (connect_ret == "SUCCESSFU LCONNECTION")
                        connect_ret = "";

                    retryTime--;

                    if (retryTime == 2)
                        rs232.WriteInitPacket = true;
                }

                string hex = "OK";
                bool isContain1 = connect_ret.ToUpper().Contains(hex);

                if (isContain1)
                {
                    vm.BrandText = SELECT_PROTOCOL_MIVATIX;
                    vm.Name = vm.IpAddress;

                    // Waits half a second before sending the type query.
                    Thread.Sleep(500);
                    string typeResult = rs232.Read("~00149 1");
                    // Each recognised reply picks a specific type; any other reply, including an
                    // empty one, keeps the projector type.
                    if (typeResult == "OK3")
                    {
                        vm.DeviceType = DeviceTypeEnum.DeviceType.MivatixAIOLEDRS232;
                    }
                    else if (typeResult == "OK2")
                    {
                        vm.DeviceType = DeviceTypeEnum.DeviceType.MivatixIFPRS232;
                    }
                    else if (typeResult == "OK4")
                    {
                        vm.DeviceType = DeviceTypeEnum.DeviceType.MivatixFPRS232;
                    }
                    else if (typeResult == "OK5")
                    {
                        vm.DeviceType = DeviceTypeEnum.DeviceType.MivatixCtrlHub;
                    }
                    else
                    {
                        vm.DeviceType = DeviceTypeEnum.DeviceType.MivatixProjectorRS232;
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
