using lanlaLia.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Data context of AdvBroadcastView: the devices that take an advanced (text/image)
    /// broadcast, i.e. those that speak JSON-RPC.
    /// </summary>
    public class AdvBroadcastViewDataContextVM : ViewModelBase
    {
        private bool _isVisible;

        public MainVM ParentVM { get; set; }

        public ObservableCollection<DeviceVM> SelectDeviceColle { get; } = new ObservableCollection<DeviceVM>();

        public bool IsVisible
        {
            get { return _isVisible; }
            set { if (_isVisible != value) { _isVisible = value; RaisePropertyChanged("IsVisible"); } }
        }

        public void Reload()
        {
            ReloadSelectCollection(true);
        }

        /// <summary>
        /// Rebuilds the list from the device list; isClear drops the devices listed before.
        /// </summary>
        public void ReloadSelectCollection(bool isClear)
        {
            if (ParentVM == null)
                return;
            if (isClear)
            {
                SelectDeviceColle.Clear();
            }
            foreach (DeviceVM device in ParentVM.ProjectorList.ToList())
            {
                bool isSupport = device.IsJsonRpcSupport || device.JsonRpcPortPollingStatus == true;
                if (isSupport && !SelectDeviceColle.Contains(device))
                {
                    SelectDeviceColle.Add(device);
                }
                else if (!isSupport)
                {
                    SelectDeviceColle.Remove(device);
                }
            }
        }

        /// <summary>
        /// One connect task per listed device that is not connected yet.
        /// </summary>
        public List<Task> CheckAllDeviceConnect()
        {
            List<Task> tasks = new List<Task>();
            foreach (DeviceVM device in SelectDeviceColle.Where(x => x.IsJsonRpcConnected != true).ToList())
            {
                tasks.Add(device.ConnectJsonRpcAsync(device.JsonRpcPassword ?? ""));
            }
            return tasks;
        }

        public List<Task> CheckAllDevicePortraitMode()
        {
            List<Task> tasks = new List<Task>();
            foreach (DeviceVM device in SelectDeviceColle.Where(x => x.IsJsonRpcConnected == true).ToList())
            {
                tasks.Add(device.GetPortraitModeStatusAsync());
            }
            return tasks;
        }

        /// <summary>
        /// Connected devices first, then by name.
        /// </summary>
        public void SortSelectDeviceColle()
        {
            List<DeviceVM> sorted = SelectDeviceColle.OrderByDescending(x => x.IsJsonRpcConnected == true).ThenBy(x => x.Name).ToList();
            SelectDeviceColle.Clear();
            foreach (DeviceVM device in sorted)
            {
                SelectDeviceColle.Add(device);
            }
        }
    }
}
