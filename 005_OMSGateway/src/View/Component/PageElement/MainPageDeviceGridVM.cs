using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Mivatix.GRPC;
using Mivatix.Utility.Model.Gateway;
using Mivatix.Utility.Model.gRPC.Utilities;
using Mivatix.Utility.View.ViewModel;
using OMSGateway.View.ViewModel;

namespace OMSGateway.View.Component.PageElement
{
    /// <summary>
    /// Device grid of the main window: one row per connected lanlaLia (OMSL), each followed by
    /// the rows of its devices, in IP order.
    /// </summary>
    public class MainPageDeviceGridVM : BaseVM
    {
        public event Action<string, GridItemVM_Local> OnLocalItemCommandExecute;

        private readonly List<GridItemVM_Local> _locals = new List<GridItemVM_Local>();
        private readonly ObservableCollection<IGridItemVM> _DeviceWithLocals = new ObservableCollection<IGridItemVM>();
        public IEnumerable<IGridItemVM> DeviceWithLocals => _DeviceWithLocals;

        private RelayExeCommand _CmdSwitchChildVisibility;
        public RelayExeCommand CmdSwitchChildVisibility =>
            _CmdSwitchChildVisibility ?? (_CmdSwitchChildVisibility = new RelayExeCommand(x =>
            {
                (x as GridItemVM_Local)?.SwitchChildVisibility();
            }));

        /// <summary>
        /// Called from the session threads; the rows change on the UI thread. A device row that
        /// stays keeps its selection, and each device's "use gateway" box is the saved setting of
        /// that local and device IP.
        /// </summary>
        internal void UpdateLocal_(LocalDeviceSettingVM ldsVM, string localIP, GatewayDeviceStatusType status, string time, List<StgExchange_Info> exchangeInfos)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var local = _locals.FirstOrDefault(o => o.IsSameIP(localIP));
                if (local == null)
                {
                    local = new GridItemVM_Local(localIP)
                    {
                        CommandAction = (cmdKey, sender) => OnLocalItemCommandExecute?.Invoke(cmdKey, sender),
                    };
                    _locals.Add(local);
                }
                local.UpdateInfo(local.Name, status, time);

                var oldChildren = local.GetChildren();
                var children = new List<GridItemVM_Device>();
                foreach (var info in exchangeInfos)
                {
                    var device = new GridItemVM_Device(
                        info.DeviceName,
                        info.GrpcDeviceStatus.StrToEnum<GatewayDeviceStatusType>(),
                        info.DeviceIp,
                        ldsVM.GetDeviceSettingVM(localIP, info.DeviceIp),
                        localIP)
                    {
                        SerialNumber = info.DeviceSn,
                    };
                    var old = oldChildren.FirstOrDefault(o => o.IsSameIP(device));
                    if (old != null)
                    {
                        old.Update(device);
                        old.SerialNumber = device.SerialNumber;
                        device = old;
                    }
                    children.Add(device);
                }
                local.ResetChildren(children.OrderBy(o => o.Order).ToList());
                local.ResetChildVisibility();

                _DeviceWithLocals.Clear();
                foreach (var item in _locals.OrderBy(o => o.Order))
                {
                    _DeviceWithLocals.Add(item);
                    foreach (var child in item.GetChildren())
                    {
                        _DeviceWithLocals.Add(child);
                    }
                }
            });
        }
    }
}
