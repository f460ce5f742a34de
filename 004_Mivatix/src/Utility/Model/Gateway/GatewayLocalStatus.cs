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
        /// <summary>The client answered the key check (k2); Connected is the state before it.</summary>
        Verified = 4,

        /// <summary>Names OMSGateway uses for the states above.</summary>
        Unknown = None,
        Connect = Connected,
        Offline = Disconnected,
    }
}
