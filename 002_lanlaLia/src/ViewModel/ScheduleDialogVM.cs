/*
 * Holds the editing state of a schedule dialog: a name, a date setting index, a source, and three
 * command tabs with their panels. The source is one device when ComeFromObjTypeIndex is 0 and one
 * group tag when it is 1. Changing the source calls UpdateHasOCHubState, then
 * UpdateCommandSettings. Changing a tab flag or the OC hub flag calls only UpdateCommandSettings,
 * which applies Show* methods that each write every tab and panel visibility. The constructor
 * builds two five-row command lists whose dropdowns start with a "Custom" entry followed by the OC
 * hub command list.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace lanlaLia.ViewModel
{
    using lanlaLia.Common;
    using lanlaLia.Model;
    using lanlaLia.Tool;

    public class ScheduleDialogVM : ViewModelBase
    {
        public ScheduleDialogVM()
        {
            Init();
        }

        #region Public Properties
        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// 0 selects a device source and 1 a group tag source. Any other value makes
        /// UpdateHasOCHubState do nothing and lets UpdateCommandSettings skip its no-source check.
        /// </summary>
        private int _comeFromObjTypeIndex;
        private int _dateSettingTypeIndex;
        public int DateSettingTypeIndex
        {
            get { return _dateSettingTypeIndex; }
            set
            {
                if (_dateSettingTypeIndex != value)
                {
                    _dateSettingTypeIndex = value;
                    RaisePropertyChanged(nameof(DateSettingTypeIndex));
                }
            }
        }
        public int ComeFromObjTypeIndex
        {
            get
            {
                return _comeFromObjTypeIndex;
            }
            set
            {
                if (_comeFromObjTypeIndex != value)
                {
                    this._comeFromObjTypeIndex = value;
                    RaisePropertyChanged(nameof(ComeFromObjTypeIndex));
                    // The OC hub flag is refreshed first, so UpdateCommandSettings sees the flag
                    // for the new source.
                    this.UpdateHasOCHubState();
                    this.UpdateCommandSettings();
                }
            }
        }

        private DeviceVM _selectedComeFromDevice;

        public DeviceVM SelectedComeFromDevice
        {
            get { return _selectedComeFromDevice; }
            set
            {
                if (_selectedComeFromDevice != value)
                {
                    this._selectedComeFromDevice = value;
                    RaisePropertyChanged(nameof(SelectedComeFromDevice));
                    this.UpdateHasOCHubState();
                    this.UpdateCommandSettings();
                }
            }
        }

        private GroupTagVM _selectedComeFromGroupTag;

        public GroupTagVM SelectedComeFromGroupTag
        {
            get { return _selectedComeFromGroupTag; }
            set
            {
                if (_selectedComeFromGroupTag != value)
                {
                    this._selectedComeFromGroupTag = value;
                    RaisePropertyChanged(nameof(SelectedComeFromGroupTag));
                    this.UpdateHasOCHubState();
                    this.UpdateCommandSettings();
                }
            }
        }
        private Visibility _noDeviceComeFromSettingVisibility;
        public Visibility NoDeviceComeFromSettingVisibility
        {
            get => _noDeviceComeFromSettingVisibility;
            set
            {
                if (_noDeviceComeFromSettingVisibility != value)
                {
                    _noDeviceComeFromSettingVisibility = value;
                    RaisePropertyChanged(nameof(NoDeviceComeFromSettingVisibility));
                }
            }
        }
        private Visibility _commandSettingsVisibility;
        public Visibility CommandSettingsVisibility
        {
            get => _commandSettingsVisibility;
            set
            {
                if (_commandSettingsVisibility != value)
                {
                    _commandSettingsVisibility = value;
                    RaisePropertyChanged(nameof(CommandSettingsVisibility));
                }
            }
        }
        private Visibility _preDefineCommandTabVisibility;
        public Visibility PreDefineCommandTabVisibility
        {
            get => _preDefineCommandTabVisibility;
            set
            {
                if (_preDefineCommandTabVisibility != value)
                {
                    _preDefineCommandTabVisibility = value;
                    RaisePropertyChanged(nameof(PreDefineCommandTabVisibility));
                }
            }
        }
        private Visibility _preDefineCommandSettingVisibility;
        public Visibility PreDefineCommandSettingVisibility
        {
            get => _preDefineCommandSettingVisibility;
            set
            {
                if (_preDefineCommandSettingVisibility != value)
                {
                    _preDefineCommandSettingVisibility = value;
                    RaisePropertyChanged(nameof(PreDefineCommandSettingVisibility));
                }
            }
        }

        private Visibility _rs232CommandSettingVisibility;
        public Visibility RS232CommandSettingVisibility
        {
            get => _rs232CommandSettingVisibility;
            set
            {
                if (_rs232CommandSettingVisibility != value)
                {
                    _rs232CommandSettingVisibility = value;
                    RaisePropertyChanged(nameof(RS232CommandSettingVisibility));
                }
            }
        }

        private Visibility _rs232CommandTabVisibility;
        public Visibility RS232CommandTabVisibility
        {
            get => _rs232CommandTabVisibility;
            set
            {
                if (_rs232CommandTabVisibility != value)
                {
                    _rs232CommandTabVisibility = value;
                    RaisePropertyChanged(nameof(RS232CommandTabVisibility));
                }
            }
        }

        private Visibility _customCommandTabVisibility;
        public Visibility CustomCommandTabVisibility
        {
            get => _customCommandTabVisibility;
            set
            {
                if (_customCommandTabVisibility != value)
                {
                    _customCommandTabVisibility = value;
                    RaisePropertyChanged(nameof(CustomCommandTabVisibility));
                }
            }
        }

        private Visibility _customCommandSettingVisibility;
        public Visibility CustomCommandSettingVisibility
        {
            get => _customCommandSettingVisibility;
            set
            {
                if (_customCommandSettingVisibility != value)
                {
                    _customCommandSettingVisibility = value;
                    RaisePropertyChanged(nameof(CustomCommandSettingVisibility));
                }
            }
        }

        /// <summary>
        /// The three tab flags are independent bools and several may be true at once.
        /// UpdateCommandSettings uses the first checked one in the order predefined, RS232, custom.
        /// </summary>
        private bool _isPreDefineCommandTabChecked;
        public bool IsPreDefineCommandTabChecked
        {
            get => _isPreDefineCommandTabChecked;
            set
            {
                if (_isPreDefineCommandTabChecked != value)
                {
                    _isPreDefineCommandTabChecked = value;
                    RaisePropertyChanged(nameof(IsPreDefineCommandTabChecked));
                    this.UpdateCommandSettings();
                }
            }
        }

        private bool _isRS232CommandTabChecked;
        public bool IsRS232CommandTabChecked
        {
            get => _isRS232CommandTabChecked;
            set
            {
                if (_isRS232CommandTabChecked != value)
                {
                    _isRS232CommandTabChecked = value;
                    RaisePropertyChanged(nameof(IsRS232CommandTabChecked));
                    this.UpdateCommandSettings();
                }
            }
        }

        private bool _isCustomCommandTabChecked;
        public bool IsCustomCommandTabChecked
        {
            get => _isCustomCommandTabChecked;
            set
            {
                if (_isCustomCommandTabChecked != value)
                {
                    _isCustomCommandTabChecked = value;
                    RaisePropertyChanged(nameof(IsCustomCommandTabChecked));
                    this.UpdateCommandSettings();
                }
            }
        }

        private bool _isComeFromHasOCHub;
        public bool IsComeFromHasOCHub
        {
            get => _isComeFromHasOCHub;
            set
            {
                if (_isComeFromHasOCHub != value)
                {
                    _isComeFromHasOCHub = value;
                    RaisePropertyChanged(nameof(IsComeFromHasOCHub));
                    this.UpdateCommandSettings();
                    // Without an OC hub the RS232 tab is hidden, so the predefined tab is checked
                    // instead. If it was not checked yet, that setter runs UpdateCommandSettings a
                    // second time.
                    if (value == false)
                    {
                        this.IsPreDefineCommandTabChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Five rows each, built by the constructor through Init.
        /// </summary>
        public ObservableCollection<ScheduleCommandItemVM> RS232CommandColle { get; set; }

        public ObservableCollection<ScheduleCommandItemVM> CustomCommandColle { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// 日程來源設備或群組為空時，顯示提示文本，並禁用後面所有內容。
        /// </summary>
        public void ShowNoComeFromSetting()
        {
            // The outer settings area is Hidden, which in WPF keeps its layout space. Every tab
            // and panel is Collapsed and takes no space.
            this.NoDeviceComeFromSettingVisibility = Visibility.Visible;
            this.CommandSettingsVisibility = Visibility.Hidden;

            var tv = Visibility.Collapsed;
            this.PreDefineCommandSettingVisibility = tv;
            this.PreDefineCommandTabVisibility = tv;
            this.RS232CommandSettingVisibility = tv;
            this.RS232CommandTabVisibility = tv;
            this.CustomCommandSettingVisibility = tv;
            this.CustomCommandTabVisibility = tv;
        }
        public void ShowPreDefineCommandSetting()
        {
            this.NoDeviceComeFromSettingVisibility = Visibility.Collapsed;
            this.CommandSettingsVisibility = Visibility.Visible;
            this.PreDefineCommandTabVisibility = Visibility.Visible;
            // The RS232 tab appears only when the source has an OC hub. This method and
            // ShowCustomCommandSetting follow the flag, while ShowRS232CommandSetting shows the
            // tab in every case.
            this.RS232CommandTabVisibility = this.IsComeFromHasOCHub ? Visibility.Visible : Visibility.Collapsed;
            this.CustomCommandTabVisibility = Visibility.Visible;

            this.PreDefineCommandSettingVisibility = Visibility.Visible;
            this.RS232CommandSettingVisibility = Visibility.Collapsed;
            this.CustomCommandSettingVisibility = Visibility.Collapsed;
        }
        public void ShowRS232CommandSetting()
        {
            this.NoDeviceComeFromSettingVisibility = Visibility.Collapsed;
            this.CommandSettingsVisibility = Visibility.Visible;
            this.PreDefineCommandTabVisibility = Visibility.Visible;
            this.RS232CommandTabVisibility = Visibility.Visible;
            this.CustomCommandTabVisibility = Visibility.Visible;

            this.PreDefineCommandSettingVisibility = Visibility.Collapsed;
            this.RS232CommandSettingVisibility = Visibility.Visible;
            this.CustomCommandSettingVisibility = Visibility.Collapsed;
        }
        public void ShowCustomCommandSetting()
        {
            this.NoDeviceComeFromSettingVisibility = Visibility.Collapsed;
            this.CommandSettingsVisibility = Visibility.Visible;
            this.PreDefineCommandTabVisibility = Visibility.Visible;
            this.RS232CommandTabVisibility = this.IsComeFromHasOCHub ? Visibility.Visible : Visibility.Collapsed;
            this.CustomCommandTabVisibility = Visibility.Visible;

            this.PreDefineCommandSettingVisibility = Visibility.Collapsed;
            this.RS232CommandSettingVisibility = Visibility.Collapsed;
            this.CustomCommandSettingVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Recomputes IsComeFromHasOCHub from the current source. Changing the flag in turn runs
        /// UpdateCommandSettings through its setter.
        /// </summary>
        public void UpdateHasOCHubState()
        {
            if (this.ComeFromObjTypeIndex == 0)
            {
                if (this.SelectedComeFromDevice != null)
                {
                    // For a device source, the flag copies the device's IsOCHub. With no device
                    // selected, the flag keeps its previous value.
                    this.IsComeFromHasOCHub = this.SelectedComeFromDevice.IsOCHub;
                }
            }
            else if (this.ComeFromObjTypeIndex == 1)
            {
                if (this.SelectedComeFromGroupTag != null)
                {
                    var hasOCHub = false;
                    // True as soon as one child device is an OC hub, and a group with no children
                    // gives false. Example: children [plain, OC hub] stop at the second and set
                    // true.
                    foreach (DeviceVM item in this.SelectedComeFromGroupTag.ChildDeviceColle)
                    {
                        if (item.IsOCHub)
                        {
                            hasOCHub = true;
                            break;
                        }
                    }
                    this.IsComeFromHasOCHub = hasOCHub;
                }
            }
        }

        /// <summary>
        /// Chooses the visible tabs and panel from the source, the OC hub flag and the tab flags.
        /// Each Show* method writes the full visibility set, so the last one called decides the
        /// result.
        /// </summary>
        public void UpdateCommandSettings()
        {
            // A missing device or group for the chosen source type shows the no-source prompt and
            // stops here.
            if (this.ComeFromObjTypeIndex == 0)
            {
                if (this.SelectedComeFromDevice == null)
                {
                    // 選擇的集控為空時
                    this.ShowNoComeFromSetting();
                    return;
                }
            }
            else if (this.ComeFromObjTypeIndex == 1)
            {
                if (this.SelectedComeFromGroupTag == null)
                {
                    // 選擇的群組為空時
                    this.ShowNoComeFromSetting();
                    return;
                }
            }

            this.RS232CommandTabVisibility = this.IsComeFromHasOCHub ? Visibility.Visible : Visibility.Collapsed;
            // Without an OC hub the predefined panel is applied first. The tab choice below still
            // runs, and its result is what remains.
            if (this.IsComeFromHasOCHub == false)
            {
                this.ShowPreDefineCommandSetting();
            }
            // 下面顯示的內容
            if (this.IsPreDefineCommandTabChecked)
            {
                this.ShowPreDefineCommandSetting();
            }
            else if (this.IsRS232CommandTabChecked)
            {
                this.ShowRS232CommandSetting();
            }
            else if (this.IsCustomCommandTabChecked)
            {
                this.ShowCustomCommandSetting();
            }
            else
            {
                this.ShowPreDefineCommandSetting();
            }
        }
        #endregion

        #region Private Methods
        void Init()
        {
            // Backing fields are set directly so that the setters' calls to UpdateHasOCHubState
            // and UpdateCommandSettings do not run during construction.
            this._name = string.Empty;
            this._comeFromObjTypeIndex = 0;
            this._dateSettingTypeIndex = 0;
            this._selectedComeFromDevice = null;
            this._selectedComeFromGroupTag = null;
            this.RS232CommandColle = new ObservableCollection<ScheduleCommandItemVM>();
            this.CustomCommandColle = new ObservableCollection<ScheduleCommandItemVM>();

            // No source is selected yet, so the dialog starts with the no-source prompt and every
            // tab collapsed.
            ShowNoComeFromSetting();

            this.InitRS232CommandSet();
            this.InitCustomCommandSet();
        }

        private void InitRS232CommandSet()
        {
            this.RS232CommandColle.Clear();
            // Five rows with indices 0 to 4, so their CommandIndexText runs from "01" to "05".
            for (int i = 0; i < 5; i++)
            {
                var cmdItemVM = new ScheduleCommandItemVM();
                cmdItemVM.CommandIndex = i;
                // FindResource throws if "str_Custom" is not found in the application's resources.
                cmdItemVM.CommandName = (string)Application.Current.FindResource("str_Custom");
                cmdItemVM.CommandText = string.Empty;
                this.RS232CommandColle.Add(cmdItemVM);
            }

            // 添加下拉列表第一項資料,Custom
            foreach (ScheduleCommandItemVM itemCMDVM in this.RS232CommandColle)
            {
                var tmpModel = new CustomCommandVM();
                tmpModel.Name = (string)Application.Current.FindResource("str_Custom");
                tmpModel.CommandText = string.Empty;
                tmpModel.IsEnable = true;

                itemCMDVM.CustomCommandSelectColle.Clear();
                itemCMDVM.CustomCommandSelectColle.Add(tmpModel);
                itemCMDVM.SelectedCustomCommandItem = tmpModel;
            }

            // 載入rs232 command
            foreach (ScheduleCommandItemVM itemCMDVM in this.RS232CommandColle)
            {
                // A new CustomCommandVM is built for each saved command in each row, so rows never
                // share entries. Saved commands are added with IsEnable false, unlike the leading
                // Custom entry.
                var ochubRS232Model = SettingsManager.Instance.GetOCHubCustomCommandList();
                foreach (CustomCommandModel itemModel in ochubRS232Model.Items)
                {
                    var itemVM = new CustomCommandVM(itemModel);
                    itemVM.IsEnable = false;
                    itemCMDVM.CustomCommandSelectColle.Add(itemVM);
                }
            }
        }

        /// <summary>
        /// Builds the custom-tab rows the same way as InitRS232CommandSet: five rows, a leading
        /// enabled Custom entry, and the saved choices from the same OC hub command list.
        /// </summary>
        private void InitCustomCommandSet()
        {
            this.CustomCommandColle.Clear();
            for (int i = 0; i < 5; i++)
            {
                var cmdItemVM = new ScheduleCommandItemVM();
                cmdItemVM.CommandIndex = i;
                cmdItemVM.CommandName = (string)Application.Current.FindResource("str_Custom");
                cmdItemVM.CommandText = string.Empty;
                this.CustomCommandColle.Add(cmdItemVM);
            }

            // 添加下拉列表第一項資料,Custom
            foreach (ScheduleCommandItemVM itemCMDVM in this.CustomCommandColle)
            {
                var tmpModel = new CustomCommandVM();
                tmpModel.Name = (string)Application.Current.FindResource("str_Custom");
                tmpModel.CommandText = string.Empty;
                tmpModel.IsEnable = true;

                itemCMDVM.CustomCommandSelectColle.Clear();
                itemCMDVM.CustomCommandSelectColle.Add(tmpModel);
                itemCMDVM.SelectedCustomCommandItem = tmpModel;
            }

            // 載入rs232 command
            foreach (ScheduleCommandItemVM itemCMDVM in this.CustomCommandColle)
            {
                var ochubRS232Model = SettingsManager.Instance.GetOCHubCustomCommandList();
                foreach (CustomCommandModel itemModel in ochubRS232Model.Items)
                {
                    var itemVM = new CustomCommandVM(itemModel);
                    itemVM.IsEnable = false;
                    itemCMDVM.CustomCommandSelectColle.Add(itemVM);
                }
            }
        }
        #endregion
    }
}
