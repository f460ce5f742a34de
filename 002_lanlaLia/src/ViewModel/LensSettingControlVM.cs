/*
 * Drives a lens adjustment panel for several devices: it wraps each DeviceVM in a
 * LensSettingDeviceVM, tracks which ones are checked, and routes the nine lens actions to them.
 * Every action object's CommandAction points at On_Action_Execute, which stamps the hold mode on
 * the action and posts it to each checked and enabled device. A private set of checked devices is
 * kept in step from two directions: SetIsChecked pushes the select-all state down, and each
 * device's IsCheckedChanged event pushes its own state up, after which IsCheckedAll and
 * IsControlPanelEnabled are recomputed. Devices only become checkable once CheckAllDeviceSupport
 * has found them supported.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using lanlaLia.Common;
using lanlaLia.Enums;
using lanlaLia.Interface;
using lanlaLia.View;
using lanlaLia.Tool;

namespace lanlaLia.ViewModel
{
    public class LensSettingControlVM : ViewModelBase
    {
        #region Constructors

        public LensSettingControlVM()
        {
            Init();
        }

        /// <summary>
        /// Init must run after _deviceList is assigned because it builds DeviceColle from that
        /// list; the parameterless constructor keeps the empty initial list, so no devices appear.
        /// </summary>
        public LensSettingControlVM(List<DeviceVM> deviceList)
        {
            _deviceList = deviceList;
            Init();
        }

        #endregion

        #region Properties

        private List<DeviceVM> _deviceList = new List<DeviceVM>();

        private bool? _isCheckedAll = false;
        public bool? IsCheckedAll
        {
            get
            {
                return _isCheckedAll;
            }
            set
            {
                if (_isCheckedAll != value)
                {
                    // A null coming from a three-state checkbox becomes false, so clicking the
                    // indeterminate box unchecks devices instead of leaving the state undefined.
                    _isCheckedAll = value ?? false;
                    SetIsChecked(_isCheckedAll, true);
                }
            }
        }

        public ObservableCollection<LensSettingDeviceVM> DeviceColle { get; set; }

        /// <summary>
        /// Maps eight keys to the focus, zoom and shift actions; Calibration has no key here.
        /// Dispose also walks this table's values.
        /// </summary>
        private Dictionary<Key, LensSettingActionVM> _hotkeyActionTable = new Dictionary<Key, LensSettingActionVM>();
        public Dictionary<Key, LensSettingActionVM> HotkeyActionTable
        {
            get
            {
                return _hotkeyActionTable;
            }
        }

        private LensSettingActionVM _actionFocusIn;
        public LensSettingActionVM ActionFocusIn
        {
            get
            {
                return _actionFocusIn;
            }
            set
            {
                if (_actionFocusIn != value)
                {
                    _actionFocusIn = value;
                    RaisePropertyChanged("ActionFocusIn");
                }
            }
        }

        private LensSettingActionVM _actionFocusOut;
        public LensSettingActionVM ActionFocusOut
        {
            get
            {
                return _actionFocusOut;
            }
            set
            {
                if (_actionFocusOut != value)
                {
                    _actionFocusOut = value;
                    RaisePropertyChanged("ActionFocusOut");
                }
            }
        }

        private LensSettingActionVM _actionZoomIn;
        public LensSettingActionVM ActionZoomIn
        {
            get
            {
                return _actionZoomIn;
            }
            set
            {
                if (_actionZoomIn != value)
                {
                    _actionZoomIn = value;
                    RaisePropertyChanged("ActionZoomIn");
                }
            }
        }

        private LensSettingActionVM _actionZoomOut;
        public LensSettingActionVM ActionZoomOut
        {
            get
            {
                return _actionZoomOut;
            }
            set
            {
                if (_actionZoomOut != value)
                {
                    _actionZoomOut = value;
                    RaisePropertyChanged("ActionZoomOut");
                }
            }
        }

        private LensSettingActionVM _actionLensShiftUp;
        public LensSettingActionVM ActionLensShiftUp
        {
            get
            {
                return _actionLensShiftUp;
            }
            set
            {
                if (_actionLensShiftUp != value)
                {
                    _actionLensShiftUp = value;
                    RaisePropertyChanged("ActionLensShiftUp");
                }
            }
        }

        private LensSettingActionVM _actionLensShiftLeft;
        public LensSettingActionVM ActionLensShiftLeft
        {
            get
            {
                return _actionLensShiftLeft;
            }
            set
            {
                if (_actionLensShiftLeft != value)
                {
                    _actionLensShiftLeft = value;
                    RaisePropertyChanged("ActionLensShiftLeft");
                }
            }
        }

        private LensSettingActionVM _actionLensShiftRight;
        public LensSettingActionVM ActionLensShiftRight
        {
            get
            {
                return _actionLensShiftRight;
            }
            set
            {
                if (_actionLensShiftRight != value)
                {
                    _actionLensShiftRight = value;
                    RaisePropertyChanged("ActionLensShiftRight");
                }
            }
        }

        private LensSettingActionVM _actionCalibration;
        public LensSettingActionVM ActionCalibration
        {
            get
            {
                return _actionCalibration;
            }
            set
            {
                if (_actionCalibration != value)
                {
                    _actionCalibration = value;
                    RaisePropertyChanged("ActionCalibration");
                }
            }
        }

        private LensSettingActionVM _actionLensShiftDown;
        public LensSettingActionVM ActionLensShiftDown
        {
            get
            {
                return _actionLensShiftDown;
            }
            set
            {
                if (_actionLensShiftDown != value)
                {
                    _actionLensShiftDown = value;
                    RaisePropertyChanged("ActionLensShiftDown");
                }
            }
        }

        private bool _isControlPanelEnabled;
        public bool IsControlPanelEnabled
        {
            get
            {
                return _isControlPanelEnabled;
            }
            set
            {
                if (_isControlPanelEnabled != value)
                {
                    _isControlPanelEnabled = value;
                    RaisePropertyChanged("IsControlPanelEnabled");
                }
            }
        }

        private bool _isHoldMode;
        public bool IsHoldMode
        {
            get
            {
                return _isHoldMode;
            }
            set
            {
                if (_isHoldMode != value)
                {
                    _isHoldMode = value;
                    RaisePropertyChanged("IsHoldMode");
                    // Only switching hold mode on writes an analytics event; switching it off
                    // writes none.
                    if(value == true)
                    {
                        Analytics.WriteEvent(AnalyticsEvents.LensSetting_FineTuningMode);
                    }
                }
            }
        }

        /// <summary>
        /// Devices currently checked; its count against DeviceColle.Count decides both IsCheckedAll
        /// and IsControlPanelEnabled.
        /// </summary>
        private HashSet<LensSettingDeviceVM> _checkedDeviceSet;

        #endregion

        #region Function

        /// <summary>
        /// Sets the select-all state and, when updateChildren is true and the value is not null,
        /// copies it to every check-enabled device. Devices are set with updateParent false so they
        /// raise no IsCheckedChanged back into this class, which is why the checked set is updated
        /// here directly. With updateChildren false, as VerifyCheckState calls it, only the
        /// notification and the panel enable state are refreshed.
        /// </summary>
        public void SetIsChecked(bool? value, bool updateChildren)
        {
            _isCheckedAll = value;
            if (updateChildren && _isCheckedAll.HasValue)
            {
                if (DeviceColle.Count > 0)
                {
                    foreach (LensSettingDeviceVM llVM in DeviceColle)
                    {
                        // Devices that are not check-enabled are skipped, so they stay unchecked
                        // and out of the checked set.
                        if (llVM.IsCheckEnabled == false)
                        {
                            continue;
                        }
                        llVM.SetIsChecked(_isCheckedAll.Value, false);
                        if (_isCheckedAll.Value == true)
                        {
                            _checkedDeviceSet.Add(llVM);
                        }
                        else
                        {
                            _checkedDeviceSet.Remove(llVM);
                        }
                        
                    }
                }
            }
            RaisePropertyChanged("IsCheckedAll");

            // The panel is enabled only while at least one device is in the checked set.
            UpdateOperationEnable();
        }

        public void StopAllDeviceMonitor()
        {
            // Loops over a copy, so the loop is unaffected if DeviceColle changes meanwhile.
            List<LensSettingDeviceVM> deviceList = DeviceColle.ToList();
            foreach (LensSettingDeviceVM llVM in deviceList)
            {
                llVM.StopMonitor();
            }
        }

        /// <summary>
        /// Starts every device's support check at once, then blocks the calling thread until all
        /// have finished; each outcome lands in that device's IsSupport, IsCheckEnabled and
        /// IsChecked rather than being returned.
        /// </summary>
        public void CheckAllDeviceSupport()
        {
            List<Task<bool>> taskList = new List<Task<bool>>();
            foreach (LensSettingDeviceVM llVM in DeviceColle)
            {
                taskList.Add(llVM.CheckSupport());
            }

            Task[] taskArr = taskList.ToArray();
            Task.WaitAll(taskArr);
        }


        /// <summary>
        /// Disposes every device, which also ends its action worker, and detaches the hotkey
        /// actions from On_Action_Execute so later command runs do nothing.
        /// </summary>
        public void Dispose()
        {
            foreach (LensSettingDeviceVM llVM in DeviceColle)
            {
                llVM.Dispose();
            }

            foreach(LensSettingActionVM raVM in _hotkeyActionTable.Values)
            {
                raVM.CommandAction = null;
            }
        }
        #endregion

        #region private function

        /// <summary>
        /// Shared handler for all action commands. Calibration first needs the user to confirm a
        /// dialog; if declined it returns false and nothing is sent. Otherwise the action's
        /// HoldMode is set (IsHoldMode true gives 0, false gives 1) and the same action object is
        /// queued on each device that is both checked and check-enabled; each device reads
        /// ActionType and HoldMode only when it dequeues the object.
        /// </summary>
        private bool On_Action_Execute(LensSettingEnum actType, LensSettingActionVM sender)
        {
            if (actType == LensSettingEnum.Calibration)
            {
                string title = (string)Application.Current.FindResource("str_NotCompatibleWithUSTLenses");
                string message = (string)Application.Current.FindResource("str_AreYouSureYouWantToCalibrateTheLensPositionToBringItBack");
                // Any result other than true counts as declining.
                if (MessageDialog.Show(title, message, true) != true)
                {
                    return false;
                }

                Analytics.WriteEvent(AnalyticsEvents.LensSetting_Calibration);
            }
            
            sender.HoldMode = IsHoldMode ? 0:1;
            foreach (LensSettingDeviceVM deviceVM in DeviceColle)
            {
                if (deviceVM.IsChecked && deviceVM.IsCheckEnabled)
                {
                    deviceVM.PostAction(sender);
                }
            }
            return true;
        }

        private void Init()
        {
            ActionCalibration = new LensSettingActionVM(LensSettingEnum.Calibration);
            ActionFocusIn = new LensSettingActionVM(LensSettingEnum.FocusIn);
            ActionFocusOut = new LensSettingActionVM(LensSettingEnum.FocusOut);
            ActionZoomIn = new LensSettingActionVM(LensSettingEnum.ZoomIn);
            ActionZoomOut = new LensSettingActionVM(LensSettingEnum.ZoomOut);
            ActionLensShiftUp = new LensSettingActionVM(LensSettingEnum.LensShiftUp);
            ActionLensShiftLeft = new LensSettingActionVM(LensSettingEnum.LensShiftLeft);
            ActionLensShiftRight = new LensSettingActionVM(LensSettingEnum.LensShiftRight);
            ActionLensShiftDown = new LensSettingActionVM(LensSettingEnum.LensShiftDown);
            
            DeviceColle = new ObservableCollection<LensSettingDeviceVM>();
            _checkedDeviceSet = new HashSet<LensSettingDeviceVM>();

            _isCheckedAll = false;

            // Key.Prior and Key.Next are Page Up and Page Down in WPF. Dictionary.Add throws on a
            // repeated key, so each key may appear once only.
            _hotkeyActionTable.Add(Key.Prior, ActionFocusIn);
            _hotkeyActionTable.Add(Key.Next, ActionFocusOut);
            _hotkeyActionTable.Add(Key.Home, ActionZoomIn);
            _hotkeyActionTable.Add(Key.End, ActionZoomOut);
            _hotkeyActionTable.Add(Key.Up, ActionLensShiftUp);
            _hotkeyActionTable.Add(Key.Down, ActionLensShiftDown);
            _hotkeyActionTable.Add(Key.Left, ActionLensShiftLeft);
            _hotkeyActionTable.Add(Key.Right, ActionLensShiftRight);
            foreach(LensSettingActionVM actVM in _hotkeyActionTable.Values)
            {
                actVM.CommandAction = On_Action_Execute;
            }
            // Calibration is wired on its own because it is not in the hotkey table.
            ActionCalibration.CommandAction = On_Action_Execute;

            // Each wrapped device reports its own check changes through IsCheckedChanged, which
            // feeds _checkedDeviceSet.
            foreach (DeviceVM deviceVM in _deviceList)
            {
                LensSettingDeviceVM llDeviceVM = new LensSettingDeviceVM(deviceVM);
                llDeviceVM.IsCheckedChanged += On_Device_IsCheckedChanged;
                
                DeviceColle.Add(llDeviceVM);
            }

            return;
        }

        /// <summary>
        /// Keeps the checked set in step with one device, then recomputes select-all and panel
        /// enable. HashSet Add and Remove leave the set unchanged for an entry already present or
        /// absent, so a repeated notification of the same state changes nothing.
        /// </summary>
        private void On_Device_IsCheckedChanged(LensSettingDeviceVM sender, bool changedState)
        {
            if (changedState == true)
            {
                _checkedDeviceSet.Add(sender);
            }
            else
            {
                _checkedDeviceSet.Remove(sender);
            }

            VerifyCheckState();

            UpdateOperationEnable();
        }

        /// <summary>
        /// Three-state result: all devices checked gives true, none gives false, anything in
        /// between gives null; e.g. 2 of 3 checked yields null. With DeviceColle empty both counts
        /// are 0, so the first branch gives true. Passing updateChildren false keeps device states
        /// as they are.
        /// </summary>
        private void VerifyCheckState()
        {
            bool? stat = null;
            if(_checkedDeviceSet.Count == DeviceColle.Count)
            {
                stat = true;
            }
            else if(_checkedDeviceSet.Count == 0)
            {
                stat = false;
            }
            else
            {
                stat = null;
            }

            SetIsChecked(stat, false);
        }

        private void UpdateOperationEnable()
        {
            if(_checkedDeviceSet.Count == 0)
            {
                IsControlPanelEnabled = false;
            }
            else
            {
                IsControlPanelEnabled = true;
            }
        }



        #endregion

    }
}
