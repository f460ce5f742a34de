// Stand-in for Microsoft.Azure.Devices.Client (Azure IoT device SDK, not served here).
// Only the types and members that the suite's code names; the IoT hub it would talk to is not rebuilt.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices.Client
{
    /// <summary>
    /// A device's connection to the IoT hub.
    /// </summary>
    public class DeviceClient : IDisposable
    {
        // Members the gateway calls. No IoT hub stand-in is attached yet, so each operation that
        // would reach the hub fails as an unreachable hub would.
        private const string NoHub = "No IoT hub is reachable from this stand-in.";

        public string HostName { get; }
        public IAuthenticationMethod Authentication { get; }
        public TransportType Transport { get; }
        public ClientOptions Options { get; }
        public ConnectionStatusChangesHandler StatusChangesHandler { get; private set; }
        public IRetryPolicy RetryPolicy { get; private set; }

        private DeviceClient(string hostname, IAuthenticationMethod authenticationMethod, TransportType transportType, ClientOptions options)
        {
            HostName = hostname;
            Authentication = authenticationMethod;
            Transport = transportType;
            Options = options;
        }

        public static DeviceClient Create(string hostname, IAuthenticationMethod authenticationMethod, TransportType transportType, ClientOptions options = default)
        {
            return new DeviceClient(hostname, authenticationMethod, transportType, options);
        }

        public void SetConnectionStatusChangesHandler(ConnectionStatusChangesHandler statusChangesHandler)
        {
            StatusChangesHandler = statusChangesHandler;
        }

        public void SetRetryPolicy(IRetryPolicy retryPolicy)
        {
            RetryPolicy = retryPolicy;
        }

        public Task OpenAsync(CancellationToken cancellationToken)
        {
            return Task.FromException(new InvalidOperationException(NoHub));
        }

        public Task CloseAsync()
        {
            return Task.CompletedTask;
        }

        public Task SendEventAsync(Message message, CancellationToken cancellationToken)
        {
            return Task.FromException(new InvalidOperationException(NoHub));
        }

        public Task<Message> ReceiveAsync(CancellationToken cancellationToken)
        {
            return Task.FromException<Message>(new InvalidOperationException(NoHub));
        }

        public Task CompleteAsync(Message message, CancellationToken cancellationToken)
        {
            return Task.FromException(new InvalidOperationException(NoHub));
        }

        public void Dispose()
        {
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
