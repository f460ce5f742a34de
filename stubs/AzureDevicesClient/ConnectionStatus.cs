// Stand-in for Microsoft.Azure.Devices.Client (Azure IoT device SDK, not served here).
// The connection states and the handler a DeviceClient reports them to.
namespace Microsoft.Azure.Devices.Client
{
    public enum ConnectionStatus
    {
        Disconnected,
        Connected,
        Disconnected_Retrying,
        Disabled,
    }

    public enum ConnectionStatusChangeReason
    {
        Connection_Ok,
        Client_Close,
        Communication_Error,
        Retry_Expired,
        Bad_Credential,
    }

    public delegate void ConnectionStatusChangesHandler(ConnectionStatus status, ConnectionStatusChangeReason reason);
}
