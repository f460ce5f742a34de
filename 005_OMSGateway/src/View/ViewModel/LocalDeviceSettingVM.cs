/*
 * Wraps the local device settings and hands out per-device DeviceSettingVM objects. Their getter
 * reads the use-gateway flag for a local IP and device IP pair. Their setter writes that flag and
 * then saves the whole settings object to its file.
 */
using System.Collections.Generic;
using System.Linq;
using OMSGateway.Model;
using OMSGateway.Model.Data;
using Mivatix.Utility.View.ViewModel;

namespace OMSGateway.View.ViewModel
{
    public class LocalDeviceSettingVM : BaseVM
    {
        private LocalDeviceSettings _Setting { get; set; }       
        internal LocalDeviceSettingVM(LocalDeviceSettings setting)
        {
            _Setting = setting;

        }

        /// <summary>
        /// Static, so saves from every instance of this class are serialized, not just one
        /// instance's.
        /// </summary>
        private static readonly object _locker = new object();
        private void Save()
        {
            lock (_locker)
            {
                GlobalInstance.I.Dfh.Save(GlobalVariable.LocalDeviceSettingsFileName, _Setting);
            }
        }

        public DeviceSettingVM GetDeviceSettingVM(string localIP, string deviceIP)
        {           
            // Each call returns a new object with the two IPs captured; nothing is cached.
            return new DeviceSettingVM(
                getFunc: () =>
                {                    
                    return _Setting.GetDeviceUseGateway(localIP, deviceIP);
                },
                (val) =>
                {                    
                    _Setting.SetDeviceUseGateway(localIP, deviceIP, val);
                    Save();
                });
        }

        public KeyValuePair<string, bool>[] GetDeviceInfos(string localIP)
        {
            return _Setting.GetDeviceInfos(localIP).ToArray();
        }

        public bool GetDeviceUseGateway(string localIP, string deviceIp)
        {
            return _Setting.GetDeviceUseGateway(localIP, deviceIp);
        }
    }
}
