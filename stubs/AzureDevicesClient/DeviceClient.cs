// Stand-in for Microsoft.Azure.Devices.Client (Azure IoT device SDK, not served here).
// Only the types and members that the suite's code names; the IoT hub it would talk to is not rebuilt.
namespace Microsoft.Azure.Devices.Client
{
    /// <summary>
    /// A device's connection to the IoT hub.
    /// </summary>
    public class DeviceClient
    {
    }

    /// <summary>
    /// Options given when a DeviceClient is created.
    /// </summary>
    public class ClientOptions
    {
    }

    /// <summary>
    /// Decides whether and when a failed operation is tried again.
    /// </summary>
    public interface IRetryPolicy
    {
    }
}
