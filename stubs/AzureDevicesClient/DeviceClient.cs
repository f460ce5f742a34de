// Stand-in for Microsoft.Azure.Devices.Client (Azure IoT device SDK, not served here).
// Only the types and members that the suite's code names; it talks to the stubs/IoTHub stand-in.
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices.Client
{
    /// <summary>
    /// A device's connection to the IoT hub.
    /// </summary>
    public class DeviceClient : IDisposable
    {
        /// <summary>
        /// How long one receive call waits at the hub for a message before it returns null.
        /// </summary>
        private const int ReceiveWaitMS = 5000;

        public string HostName { get; }
        public IAuthenticationMethod Authentication { get; }
        public ConnectionStatusChangesHandler StatusChangesHandler { get; private set; }
        public IRetryPolicy RetryPolicy { get; private set; }

        private DeviceAuthenticationWithRegistrySymmetricKey Device => (DeviceAuthenticationWithRegistrySymmetricKey)Authentication;
        private string DeviceUrl => ServiceCall.BaseUrl(HostName) + "devices/" + Uri.EscapeDataString(Device.DeviceId) + "/";

        private DeviceClient(string hostname, IAuthenticationMethod authenticationMethod)
        {
            HostName = hostname;
            Authentication = authenticationMethod;
        }

        public static DeviceClient Create(string hostname, IAuthenticationMethod authenticationMethod, TransportType transportType, ClientOptions options = default)
        {
            return new DeviceClient(hostname, authenticationMethod);
        }

        public void SetConnectionStatusChangesHandler(ConnectionStatusChangesHandler statusChangesHandler)
        {
            StatusChangesHandler = statusChangesHandler;
        }

        public void SetRetryPolicy(IRetryPolicy retryPolicy)
        {
            RetryPolicy = retryPolicy;
        }

        public async Task OpenAsync(CancellationToken cancellationToken)
        {
            (await Call(HttpMethod.Post, "open", null, cancellationToken)).Dispose();
            StatusChangesHandler?.Invoke(ConnectionStatus.Connected, ConnectionStatusChangeReason.Connection_Ok);
        }

        public Task CloseAsync()
        {
            StatusChangesHandler?.Invoke(ConnectionStatus.Disabled, ConnectionStatusChangeReason.Client_Close);
            return Task.CompletedTask;
        }

        public async Task SendEventAsync(Message message, CancellationToken cancellationToken)
        {
            (await Call(HttpMethod.Post, "messages/events", message, cancellationToken)).Dispose();
        }

        /// <summary>
        /// The next cloud-to-device message, or null when none came within the wait.
        /// </summary>
        public async Task<Message> ReceiveAsync(CancellationToken cancellationToken)
        {
            using (var response = await Call(HttpMethod.Get, "messages/deviceBound?timeout=" + ReceiveWaitMS, null, cancellationToken))
            {
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return null;
                }
                return new Message(await response.Content.ReadAsByteArrayAsync())
                {
                    MessageId = Header(response, "message-id"),
                    LockToken = Header(response, "lock-token"),
                    EnqueuedTimeUtc = DateTime.Parse(Header(response, "enqueued-time"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                };
            }
        }

        public async Task CompleteAsync(Message message, CancellationToken cancellationToken)
        {
            (await Call(HttpMethod.Delete, "messages/deviceBound/" + Uri.EscapeDataString(message.LockToken), null, cancellationToken)).Dispose();
        }

        public void Dispose()
        {
        }

        private static string Header(HttpResponseMessage response, string name)
        {
            return response.Headers.TryGetValues(name, out var values) ? string.Join(",", values) : null;
        }

        /// <summary>
        /// One signed call to the hub. While the hub cannot be reached it is tried again as the
        /// retry policy says, the status being Disconnected_Retrying meanwhile; a refusal throws at once.
        /// </summary>
        private async Task<HttpResponseMessage> Call(HttpMethod method, string path, Message message, CancellationToken cancellationToken)
        {
            for (int retry = 0; ; retry++)
            {
                var request = new HttpRequestMessage(method, DeviceUrl + path);
                request.Headers.TryAddWithoutValidation("Authorization", ServiceCall.Signature(Device.Key, HostName + "/devices/" + Device.DeviceId));
                if (message != null)
                {
                    request.Content = new ByteArrayContent(message.GetBytes());
                    request.Headers.TryAddWithoutValidation("message-id", message.MessageId);
                }
                HttpResponseMessage response;
                try
                {
                    response = await ServiceCall.Http.SendAsync(request, cancellationToken);
                }
                catch (HttpRequestException ex)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    TimeSpan wait = TimeSpan.Zero;
                    if (RetryPolicy == null || !RetryPolicy.ShouldRetry(retry, ex, out wait))
                    {
                        StatusChangesHandler?.Invoke(ConnectionStatus.Disconnected, ConnectionStatusChangeReason.Retry_Expired);
                        throw;
                    }
                    StatusChangesHandler?.Invoke(ConnectionStatus.Disconnected_Retrying, ConnectionStatusChangeReason.Communication_Error);
                    await Task.Delay(wait, cancellationToken);
                    continue;
                }
                if (retry > 0)
                {
                    StatusChangesHandler?.Invoke(ConnectionStatus.Connected, ConnectionStatusChangeReason.Connection_Ok);
                }
                if (!response.IsSuccessStatusCode)
                {
                    var status = response.StatusCode;
                    response.Dispose();
                    if (status == HttpStatusCode.Unauthorized || status == HttpStatusCode.NotFound)
                    {
                        StatusChangesHandler?.Invoke(ConnectionStatus.Disconnected, ConnectionStatusChangeReason.Bad_Credential);
                    }
                    throw new InvalidOperationException($"IoT hub refused {method} {path}: {(int)status}");
                }
                return response;
            }
        }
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
        bool ShouldRetry(int currentRetryCount, Exception lastException, out TimeSpan retryInterval);
    }
}
