/*
 * Represents one local IP as a parent row in a device grid; it can fold its child device rows open
 * or closed and pass its edit command to an owner. The child list comes in through ResetChildren
 * and goes back out through GetChildren. Folding writes IsHide on each child and keeps IsDownIcon
 * as the folded flag. Commands reach the owner only through CommandAction.
 */
using OMSGateway.Model;
using Mivatix.Utility.Model.Gateway;
using System;
using System.Collections.Generic;
using System.Windows;
using static OMSGateway.Model.GlobalVariable;

namespace OMSGateway.View.ViewModel
{
    public class GridItemVM_Local : SubGridItemVM, IGridItemVM
    {
        // Binding won't hit setter when set to same IP. Bind order to IP instead.
        public string Order => IP ?? "";
        public bool IsLocal => true;
        public bool IsHide => false;

        private bool? _IsDownIcon;
        /// <summary>
        /// True means the children are hidden, because SetChildVisibility stores the inverse of its
        /// visible argument here. The switch and reset methods read null as false.
        /// </summary>
        public bool? IsDownIcon
        {
            get { return _IsDownIcon; }
            set
            {
                if (_IsDownIcon != value)
                {
                    _IsDownIcon = value;
                    OnPropertyChange(nameof(IsDownIcon));
                }
            }
        }

        public DeviceSettingVM GLdsVM => null;

        private string _LastUpdateTime;
        public string LastUpdateTime
        {
            get { return _LastUpdateTime; }
            set
            {
                if (_LastUpdateTime != value)
                {
                    _LastUpdateTime = value;
                    OnPropertyChange(nameof(LastUpdateTime));
                }
            }
        }

        /// <summary>
        /// Alias of CmdEditUploadDevice, so CommandAction receives the key "CmdEditUploadDevice"
        /// whichever of the two names the view binds.
        /// </summary>
        public RelayExeCommand CmdEdit => CmdEditUploadDevice;

        private RelayExeCommand _cmdEditUploadDevice;
        public RelayExeCommand CmdEditUploadDevice =>
            _cmdEditUploadDevice ?? (_cmdEditUploadDevice = new RelayExeCommand(x =>
            {
                ExecuteCommand(nameof(CmdEditUploadDevice));
            }));

        private Visibility _editUploadDeviceVisibility;
        public Visibility EditUploadDeviceVisibility
        {
            // The user setting wins. While IsSelectUploadSetup is false the button stays collapsed
            // whatever value is stored, and the stored value shows again once the setting turns
            // true.
            get
            {
                if (GlobalInstance.I.TheUserSettingsVM.IsSelectUploadSetup == false)
                {
                    return Visibility.Collapsed;
                }
                return _editUploadDeviceVisibility;
            }
            set
            {
                if (_editUploadDeviceVisibility != value)
                {
                    _editUploadDeviceVisibility = value;
                    OnPropertyChange(nameof(EditUploadDeviceVisibility));
                    OnPropertyChange(nameof(EditVisibility));
                }
            }
        }

        public Visibility EditVisibility
        {
            get { return EditUploadDeviceVisibility; }
            set
            {
                if (EditUploadDeviceVisibility != value)
                {
                    EditUploadDeviceVisibility = value;
                    OnPropertyChange(nameof(EditUploadDeviceVisibility));
                }
            }
        }

        /// <summary>
        /// ResetChildren replaces this as a whole and keeps the caller's list object rather than a
        /// copy; GetChildren hands out that same object.
        /// </summary>
        private List<GridItemVM_Device> Children { get; set; } = new List<GridItemVM_Device>();

        /// <summary>
        /// The field is set directly from the current user setting, so construction raises no
        /// change notice for it.
        /// </summary>
        public GridItemVM_Local(string ip) : base(string.Empty, GatewayDeviceStatusType.Process, ip)
        {
            IsDownIcon = false;
            LastUpdateTime = string.Empty;
            _editUploadDeviceVisibility = GlobalInstance.I.TheUserSettingsVM.IsSelectUploadSetup == true ?
                Visibility.Visible : Visibility.Collapsed;
        }

        public void SetChildVisibility(bool val)
        {
            IsDownIcon = !val;
            foreach (var e in Children)
            {
                e.IsHide = !val;
            }
        }

        /// <summary>
        /// Toggles the children. When IsDownIcon is true (children hidden) it passes true, which
        /// shows them and clears the flag; a false or null flag hides them.
        /// </summary>
        public void SwitchChildVisibility()
        {
            SetChildVisibility(IsDownIcon.GetValueOrDefault());
        }

        /// <summary>
        /// Passes the inverse of the flag, so IsDownIcon keeps its value and the same hidden state
        /// is pushed onto each child, for example after ResetChildren brings in new rows.
        /// </summary>
        public void ResetChildVisibility()
        {
            SetChildVisibility(!IsDownIcon.GetValueOrDefault());
        }

        /// <summary>
        /// Null, or any object that is not a GridItemVM_Local, gives false.
        /// </summary>
        public bool IsSameIP(object obj)
        {
            var taget = obj as GridItemVM_Local;
            if (taget == null) return false;
            return this.IP == taget.IP;
        }
        public bool IsSameIP(string ip)
        {
            return IP == ip;
        }

        /// <summary>
        /// Built from IP only, matching the comparison in IsSameIP.
        /// </summary>
        public int GetHash()
        {
            return HashCode.Combine(IP);
        }

        public void UpdateInfo(string name, GatewayDeviceStatusType status, string lastUpdateTime)
        {
            Name = name;
            Status = status;
            LastUpdateTime = lastUpdateTime;
        }

        public void ResetChildren(List<GridItemVM_Device> children)
        {
            Children = children;
        }

        public List<GridItemVM_Device> GetChildren()
        {
            return Children;
        }

        public Action<string, GridItemVM_Local> CommandAction { get; set; }

        private void ExecuteCommand(string cmdKey)
        {
            if (CommandAction != null)
            {
                CommandAction(cmdKey, this);
            }
        }
    }
}
