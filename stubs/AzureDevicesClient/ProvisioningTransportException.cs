// Stand-in for Microsoft.Azure.Devices.Provisioning.Client (Azure DPS device SDK, not served here).
using System;

namespace Microsoft.Azure.Devices.Provisioning.Client
{
    /// <summary>
    /// Thrown when registering with the device provisioning service fails.
    /// </summary>
    public class ProvisioningTransportException : Exception
    {
        public ProvisioningTransportException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
