namespace Mivatix.Utility.Model.Gateway
{
    /// <summary>
    /// Explicit numbers keep the stored values fixed even if members are reordered.
    /// </summary>
    public enum GatewayLocalStatus
    {
        None = 0,
        Connected = 1,
        Connecting = 2,
        Disconnected = 3,
    }
}
