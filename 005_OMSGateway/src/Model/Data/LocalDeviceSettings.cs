/*
 * Thread-safe map from each local IP to a per-device table of whether that device uses the
 * gateway. Every method creates the inner table for an unknown local IP, so even reads add
 * entries. An unknown device reads as false and is stored as false.
 */
using Serilog;
using System.Collections.Concurrent;

namespace OMSGateway.Model.Data
{
    class LocalDeviceSettings : ConcurrentDictionary<string, ConcurrentDictionary<string, bool>>
    {
        internal ConcurrentDictionary<string, bool> GetDeviceInfos(string localIP)
        {
            return GetOrAdd(localIP, new ConcurrentDictionary<string, bool>());
        }
        internal bool GetDeviceUseGateway(string localIP, string deviceIp)
        {
            var infos = GetDeviceInfos(localIP);
            return infos.GetOrAdd(deviceIp, false);
        }
        internal void SetDeviceUseGateway(string localIP, string deviceIp, bool val)
        {
            var infos = GetDeviceInfos(localIP);
            infos[deviceIp] = val;
        }
        internal bool RemoveDeviceUseGateway(string localIP, string deviceIp)
        {
            var infos = GetDeviceInfos(localIP);
            return infos.TryRemove(deviceIp, out var _);
        }
    }
}
