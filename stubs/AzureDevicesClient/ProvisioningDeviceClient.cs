// Stand-in for Microsoft.Azure.Devices.Provisioning.Client and Microsoft.Azure.Devices.Shared
// (Azure DPS device SDK, not served here): registering a device with a symmetric key, at the
// stubs/IoTHub stand-in server.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Devices.Provisioning.Client.Transport;
using Microsoft.Azure.Devices.Shared;
using Microsoft.Azure.Devices.Client;
using Newtonsoft.Json.Linq;

namespace Microsoft.Azure.Devices.Shared
{
    public abstract class SecurityProvider
    {
    }

    public class SecurityProviderSymmetricKey : SecurityProvider
    {
        public SecurityProviderSymmetricKey(string registrationId, string primaryKey, string secondaryKey)
        {
            RegistrationId = registrationId;
            PrimaryKey = primaryKey;
        }

        public string RegistrationId { get; }
        public string PrimaryKey { get; }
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
        public string AssignedHub { get; set; }
        public string DeviceId { get; set; }
        public ProvisioningRegistrationStatusType Status { get; set; }
    }

    public class ProvisioningDeviceClient
    {
        public string GlobalDeviceEndpoint { get; }
        public string IdScope { get; }
        public SecurityProvider Security { get; }

        private ProvisioningDeviceClient(string globalDeviceEndpoint, string idScope, SecurityProvider securityProvider)
        {
            GlobalDeviceEndpoint = globalDeviceEndpoint;
            IdScope = idScope;
            Security = securityProvider;
        }

        public static ProvisioningDeviceClient Create(string globalDeviceEndpoint, string idScope, SecurityProvider securityProvider, ProvisioningTransportHandler transport)
        {
            return new ProvisioningDeviceClient(globalDeviceEndpoint, idScope, securityProvider);
        }

        /// <summary>
        /// Registers at the service with a signature made with the device's key; the result names
        /// the hub and the device id. Throws ProvisioningTransportException when the service cannot
        /// be reached or refuses the device.
        /// </summary>
        public async Task<DeviceRegistrationResult> RegisterAsync(CancellationToken cancellationToken = default)
        {
            var symmetricKey = (SecurityProviderSymmetricKey)Security;
            string resource = IdScope + "/registrations/" + symmetricKey.RegistrationId;
            var request = new HttpRequestMessage(HttpMethod.Put, ServiceCall.BaseUrl(GlobalDeviceEndpoint) + resource + "/register")
            {
                Content = new StringContent(new JObject { ["registrationId"] = symmetricKey.RegistrationId }.ToString(), Encoding.UTF8, "application/json"),
            };
            try
            {
                request.Headers.TryAddWithoutValidation("Authorization", ServiceCall.Signature(symmetricKey.PrimaryKey, resource));
                using (var response = await ServiceCall.Http.SendAsync(request, cancellationToken))
                {
                    string text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new ProvisioningTransportException($"Registration of '{symmetricKey.RegistrationId}' refused: {(int)response.StatusCode} {text}");
                    }
                    var json = JObject.Parse(text);
                    return new DeviceRegistrationResult
                    {
                        AssignedHub = (string)json["assignedHub"],
                        DeviceId = (string)json["deviceId"],
                        Status = (ProvisioningRegistrationStatusType)Enum.Parse(typeof(ProvisioningRegistrationStatusType), (string)json["status"], true),
                    };
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is FormatException)
            {
                throw new ProvisioningTransportException($"No provisioning service is reachable at '{GlobalDeviceEndpoint}'.", ex);
            }
        }
    }
}
