/*
 * Maps a gateway's local connection status to the device status reported for that gateway.
 */
namespace Mivatix.Utility.Model.Gateway
{
    public static class GatewayLocalStatusExtensions
    {
        public static GatewayDeviceStatusType ConvertToDevice(this GatewayLocalStatus val)
        {
            switch (val)
            {
                case GatewayLocalStatus.Connected:
                case GatewayLocalStatus.Verified:
                    return GatewayDeviceStatusType.PowerON;
                case GatewayLocalStatus.Connecting:
                    return GatewayDeviceStatusType.PowerWarmup;
                case GatewayLocalStatus.Disconnected:
                    return GatewayDeviceStatusType.Disconnected;
                case GatewayLocalStatus.None:
                // None, and any value not listed above (including a cast of an undefined number),
                // maps to None.
                default:
                    return GatewayDeviceStatusType.None;
            }
        }
    }
}
