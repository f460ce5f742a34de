/*
 * A device grid row: read-only display values and a device settings view model, an edit command
 * with settable visibility, a same-IP comparison and a hash.
 */
using Mivatix.Utility.Model.Gateway;
using System;
using System.Windows;

namespace OMSGateway.View.ViewModel
{
    public interface IGridItemVM
    {
        string Order { get; }
        bool IsLocal { get; }
        bool IsHide { get; }
        Nullable<bool> IsDownIcon { get; }
        string Name { get; }
        GatewayDeviceStatusType Status { get; }

        string IP { get; }
        DeviceSettingVM GLdsVM { get; }
        string LastUpdateTime { get; }


        bool IsSameIP(object vm);
        RelayExeCommand CmdEdit { get; }

        System.Windows.Visibility EditVisibility { get; set; }
        int GetHash();
    }

}
