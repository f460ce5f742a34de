/*
 * Holds four DPS values, which ConnectAzure builds from the stored settings and the endpoint, and
 * turns them into a DeviceClient on request. Registration and the later hub client both use MQTT
 * and the same primary key. The hub client identifies itself by the device id the service
 * assigned, not by the registration id. The returned client comes back with its handlers set but
 * is not yet opened.
 */
using Mivatix.Utility.Model.Azure;
using OMSGateway.Model.Utility;
using Serilog;
using System.Threading.Tasks;
using Microsoft.Azure.Devices.Client;
using Microsoft.Azure.Devices.Provisioning.Client;
using Microsoft.Azure.Devices.Provisioning.Client.Transport;
using Microsoft.Azure.Devices.Shared;

namespace OMSGateway.Model.Azure
{
    /// <summary>
    /// Creates the IoT hub client through the device provisioning service: the gateway registers
    /// with its symmetric key, and the hub and device id it is assigned make the client.
    /// </summary>
    public class CustomAzureClientSettingByDps : ICustomAzureClientSetting
    {
        private string RegistrationId { get; }
        private string PrimaryKey { get; }
        private string DpsGlobalEndpoint { get; }
        private string ScopeId { get; }

        public CustomAzureClientSettingByDps(string registrationId, string primaryKey, string dpsGlobalEndpoint, string scopeId)
        {
            RegistrationId = registrationId;
            PrimaryKey = primaryKey;
            DpsGlobalEndpoint = dpsGlobalEndpoint;
            ScopeId = scopeId;
        }

        /// <summary>
        /// Throws ProvisioningTransportException when the registration fails or is not assigned.
        /// </summary>
        public async Task<DeviceClient> CreateClient(ILogger logger, ClientOptions clientOptions, ConnectionStatusChangesHandler statusChangeHandler, IRetryPolicy retryPolicy)
        {
            // Only a primary key is given; the secondary key is null.
            var security = new SecurityProviderSymmetricKey(RegistrationId, PrimaryKey, null);
            var provClient = ProvisioningDeviceClient.Create(DpsGlobalEndpoint, ScopeId, security, new ProvisioningTransportHandlerMqtt());

            logger.Information($"DPS register '{RegistrationId}' at '{DpsGlobalEndpoint}'");
            // Every CreateClient call registers again, so each new client depends on the
            // provisioning service being reachable.
            DeviceRegistrationResult result = await provClient.RegisterAsync();
            logger.Information($"DPS registration: {result.Status}, hub '{result.AssignedHub}', device '{result.DeviceId}'");
            // Any status other than Assigned, for example Failed or Disabled, ends the method with
            // an exception and no client.
            if (result.Status != ProvisioningRegistrationStatusType.Assigned)
            {
                throw new ProvisioningTransportException($"DPS registration status: {result.Status}");
            }

            // The assigned DeviceId may differ from RegistrationId; the same PrimaryKey is reused
            // for the hub.
            var auth = new DeviceAuthenticationWithRegistrySymmetricKey(result.DeviceId, PrimaryKey);
            var client = DeviceClient.Create(result.AssignedHub, auth, TransportType.Mqtt, clientOptions);
            // The handler and retry policy are attached before the client is handed back, so they
            // apply from its first open.
            client.SetConnectionStatusChangesHandler(statusChangeHandler);
            client.SetRetryPolicy(retryPolicy);
            return client;
        }
    }
}
