/*
 * Grid row for a device behind a local gateway, identified by the pair of its own IP and the local
 * gateway's IP. Its upload-selection checkbox state is pushed to listeners through
 * IsSelectUploadCheckedChanged, unless a caller sets it with updateParent false. A DeviceSettingVM
 * can be attached for the per-device setting. Several IGridItemVM members return fixed values, so
 * device rows are never local, have no edit command, no down icon and an empty update time.
 */
using Mivatix.Utility.Model.Gateway;
using Mivatix.Utility.View.ViewModel;
using System;
using System.Windows;
using OMSGateway.Model.Data;

namespace OMSGateway.View.ViewModel
{
    public class GridItemVM_Device : SubGridItemVM, IGridItemVM
    {
        private DeviceSettingVM? _GLdsVM;

        public GridItemVM_Device(
            string name,
            GatewayDeviceStatusType status,
            string ip,
            DeviceSettingVM? ldsVM,
            string localIP) : base(name, status, ip)
        {
            GLdsVM = ldsVM;
            LocalIP = localIP;
        }

        public delegate void IsSelectUploadCheckedChangedEventDelegate(GridItemVM_Device sender, bool changedState);
        public event IsSelectUploadCheckedChangedEventDelegate? IsSelectUploadCheckedChanged;
        public string Order
        {
            get
            {
                return $"{LocalIP}, {IP}";
            }
        }

        public bool IsLocal
        {
            get
            {
                return false;
            }
        }

        private bool _IsHide = false;
        public bool IsHide
        {
            get
            {
                return _IsHide;
            }
            set
            {
                if (_IsHide != value)
                {
                    _IsHide = value;
                    OnPropertyChange(nameof(IsHide));
                }
            }
        }

        public bool? IsDownIcon
        {
            get { return null; }
        }

        public DeviceSettingVM? GLdsVM
        {
            get => _GLdsVM;
            set
            {
                if (_GLdsVM != value)
                {
                    _GLdsVM = value;

                    OnPropertyChange(nameof(GLdsVM));
                }
            }
        }

        /// <summary>
        /// Two rows match only when both IP and LocalIP are equal; null or any non-device object
        /// gives false.
        /// </summary>
        public bool IsSameIP(object? obj)
        {
            GridItemVM_Device? dev = obj as GridItemVM_Device;
            if (dev == null)
            {
                return false;
            }
            return IP == dev.IP && LocalIP == dev.LocalIP;
        }

        /// <summary>
        /// Combines the same two fields IsSameIP compares, so matching rows yield equal hashes.
        /// </summary>
        public int GetHash()
        {
            return HashCode.Combine(IP, LocalIP);
        }

        /// <summary>
        /// Copies only Name and Status from the incoming row; IPs, serial number, selection flags
        /// and the attached setting view model are kept.
        /// </summary>
        public void Update(GridItemVM_Device vm)
        {
            Name = vm.Name;
            Status = vm.Status;
        }

        public string LastUpdateTime
        {
            get
            {
                return "";
            }
        }

        private string _serialNumber;
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                if (_serialNumber != value)
                {
                    _serialNumber = value;
                    OnPropertyChange(nameof(SerialNumber));
                }
            }
        }

        private bool _isSelectUploadChecked;
        public bool IsSelectUploadChecked
        {
            get
            {
                return _isSelectUploadChecked;
            }
            set
            {
                // Only a real change goes through SetIsSelectUploadChecked, and always with
                // updateParent true, so listeners hear changes made through the binding.
                if (_isSelectUploadChecked != value)
                {
                    SetIsSelectUploadChecked(value, true);
                }
            }
        }

        /// <summary>
        /// With updateParent false, the field and binding update but the changed event is skipped,
        /// so a listener can set the box without being notified back. PropertyChange fires even if
        /// the value did not change.
        /// </summary>
        public void SetIsSelectUploadChecked(bool value, bool updateParent)
        {
            _isSelectUploadChecked = value;
            if (updateParent)
            {
                RaiseIsSelectedChanged(value);
            }
            OnPropertyChange(nameof(IsSelectUploadChecked));
        }

        private void RaiseIsSelectedChanged(bool changedState)
        {
            if (IsSelectUploadCheckedChanged != null)
            {
                IsSelectUploadCheckedChanged(this, changedState);
            }
        }

        private bool _isSelectUploadEnabled;
        public bool IsSelectUploadEnabled
        {
            get
            {
                return _isSelectUploadEnabled;
            }
            set
            {
                if (_isSelectUploadEnabled != value)
                {
                    _isSelectUploadEnabled = value;
                    OnPropertyChange(nameof(IsSelectUploadEnabled));
                }
            }
        }

        private bool _isSelectUploadWriteable;
        public bool IsSelectUploadWriteable
        {
            get
            {
                return _isSelectUploadWriteable;
            }
            set
            {
                if (_isSelectUploadWriteable != value)
                {
                    _isSelectUploadWriteable = value;
                    OnPropertyChange(nameof(IsSelectUploadWriteable));
                }
            }
        }

        private bool _isPairedOnOmsc;
        public bool IsPairedOnOmsc
        {
            get
            {
                return _isPairedOnOmsc;
            }
            set
            {
                if (_isPairedOnOmsc != value)
                {
                    _isPairedOnOmsc = value;
                    OnPropertyChange(nameof(IsPairedOnOmsc));
                }
            }
        }


        /// <summary>
        /// Plain auto-property: changing it raises no notification, and it feeds IsSameIP, GetHash
        /// and Order.
        /// </summary>
        public string LocalIP { get; set; }

        public RelayExeCommand? CmdEdit
        {
            get { return null; }
        }

        public Visibility EditVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
            // The setter discards its value, so the edit control stays collapsed.
            set { }
        }
    }
}
