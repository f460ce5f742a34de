// Stand-in for Microsoft.Azure.Devices.Provisioning.Client and Microsoft.Azure.Devices.Shared
// (Azure DPS device SDK, not served here): registering a device with a symmetric key.
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Devices.Provisioning.Client.Transport;
using Microsoft.Azure.Devices.Shared;

namespace Microsoft.Azure.Devices.Shared
{
    public abstract class SecurityProvider
    {
        public abstract string GetRegistrationID();
    }

    public class SecurityProviderSymmetricKey : SecurityProvider
    {
        public SecurityProviderSymmetricKey(string registrationId, string primaryKey, string secondaryKey)
        {
            RegistrationId = registrationId;
            PrimaryKey = primaryKey;
            SecondaryKey = secondaryKey;
        }

        public string RegistrationId { get; }
        public string PrimaryKey { get; }
        public string SecondaryKey { get; }

        public override string GetRegistrationID() => RegistrationId;
    }
}

namespace Microsoft.Azure.Devices.Provisioning.Client.Transport
{
    public abstract class ProvisioningTransportHandler
    {
    }

    public class ProvisioningTransportHandlerMqtt : ProvisioningTransportHandler
    {
    }
}

namespace Microsoft.Azure.Devices.Provisioning.Client
{
    public enum ProvisioningRegistrationStatusType
    {
        Unassigned,
        Assigning,
        Assigned,
        Failed,
        Disabled,
    }

    public class DeviceRegistrationResult
    {
        public string RegistrationId { get; set; }
        public string AssignedHub { get; set; }
        public string DeviceId { get; set; }
        public ProvisioningRegistrationStatusType Status { get; set; }
    }

    public class ProvisioningDeviceClient
    {
        public string GlobalDeviceEndpoint { get; }
        public string IdScope { get; }
        public SecurityProvider Security { get; }
        public ProvisioningTransportHandler Transport { get; }

        private ProvisioningDeviceClient(string globalDeviceEndpoint, string idScope, SecurityProvider securityProvider, ProvisioningTransportHandler transport)
        {
            GlobalDeviceEndpoint = globalDeviceEndpoint;
            IdScope = idScope;
            Security = securityProvider;
            Transport = transport;
        }

        public static ProvisioningDeviceClient Create(string globalDeviceEndpoint, string idScope, SecurityProvider securityProvider, ProvisioningTransportHandler transport)
        {
            return new ProvisioningDeviceClient(globalDeviceEndpoint, idScope, securityProvider, transport);
        }

        /// <summary>
        /// No provisioning service stand-in is attached yet, so registration fails as it does when
        /// the service cannot be reached.
        /// </summary>
        public Task<DeviceRegistrationResult> RegisterAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromException<DeviceRegistrationResult>(
                new ProvisioningTransportException($"No provisioning service is reachable at '{GlobalDeviceEndpoint}' from this stand-in."));
        }
    }
}
