using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Devices.Client;
using Mivatix.Utility.Model;
using Mivatix.Utility.Model.Azure;
using Mivatix.Utility.Model.RelayItem;
using Serilog;

namespace OMSGateway.Model.Azure
{
    /// <summary>
    /// One run of the cloud link: creates the client from the setting, opens it, then receives
    /// cloud messages (C2G) and sends queued gateway messages (G2C) until it is cancelled or the
    /// connection fails.
    /// </summary>
    public class CustomAzureDeviceClient
    {
        private static TimeSpan SendPollingInterval { get; } = TimeSpan.FromMilliseconds(500);

        private readonly ILogger _logger;
        private ICustomAzureClientSetting _setting;
        private CancellationTokenSource _cts;

        /// <summary>
        /// Called with the client creation time; returns the next message to send, or null.
        /// </summary>
        public event Func<DateTime, SessionG2CRelayItem> TryDequeueG2C;
        public event Action SentG2CMsg;
        public event Action<SessionC2GRelayItem> RecevieC2GMsg;
        public event Action<ConnectionStatus> StatusChanged;

        public CustomAzureDeviceClient(ILogger logger)
        {
            _logger = logger;
        }

        public void SetCusClientSetting(ICustomAzureClientSetting setting)
        {
            _setting = setting;
        }

        public void CancelConnection()
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// Returns when cancelled (OperationCanceledException) or when sending or receiving fails;
        /// the client is closed either way.
        /// </summary>
        public async Task RunConnection()
        {
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;
            var clientCreationTime = DateTime.UtcNow;

            using (var client = await _setting.CreateClient(_logger, new ClientOptions(),
                       (status, reason) =>
                       {
                           _logger.Information($"Connection status: {status}, {reason}");
                           StatusChanged?.Invoke(status);
                       },
                       new JitterRetryPolicy()))
            {
                try
                {
                    await client.OpenAsync(ct);
                    StatusChanged?.Invoke(ConnectionStatus.Connected);
                    _logger.Information("Client opened");

                    using (var linked = CancellationTokenSource.CreateLinkedTokenSource(ct))
                    {
                        // When one loop ends, the other is stopped too.
                        var receive = ReceiveLoop(client, clientCreationTime, linked.Token).ContinueWith(t => { linked.Cancel(); return t; }).Unwrap();
                        var send = SendLoop(client, clientCreationTime, linked.Token).ContinueWith(t => { linked.Cancel(); return t; }).Unwrap();
                        await Task.WhenAll(receive, send);
                    }
                }
                finally
                {
                    await client.CloseAsync();
                    StatusChanged?.Invoke(ConnectionStatus.Disconnected);
                    _logger.Information("Client closed");
                }
            }
        }

        private async Task ReceiveLoop(DeviceClient client, DateTime clientCreationTime, CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                using (var msg = await client.ReceiveAsync(ct))
                {
                    if (msg == null)
                    {
                        continue;
                    }
                    var json = Encoding.UTF8.GetString(msg.GetBytes());
                    _logger.Information($"C2G received {msg.MessageId}");
                    RecevieC2GMsg?.Invoke(new SessionC2GRelayItem(clientCreationTime, msg.EnqueuedTimeUtc, msg.MessageId, json));
                    await client.CompleteAsync(msg, ct);
                }
            }
            ct.ThrowIfCancellationRequested();
        }

        private async Task SendLoop(DeviceClient client, DateTime clientCreationTime, CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                while (TryDequeueG2C?.Invoke(clientCreationTime) is SessionG2CRelayItem item)
                {
                    using (var msg = new Message(Encoding.UTF8.GetBytes(item.Data))
                    {
                        MessageId = item.CloudMessageID,
                        ContentType = "application/json",
                        ContentEncoding = "utf-8",
                    })
                    {
                        await client.SendEventAsync(msg, ct);
                    }
                    _logger.Information($"G2C sent {item.CloudMessageID}");
                    item.DoneExecution?.Invoke();
                    SentG2CMsg?.Invoke();
                }
                await Task.Delay(SendPollingInterval, ct);
            }
            ct.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Retries every failed operation, waiting 2^n seconds (at most 64) with up to 1 s jitter.
        /// </summary>
        private class JitterRetryPolicy : IRetryPolicy
        {
            private readonly JitterHelper _jitter = new JitterHelper();

            public bool ShouldRetry(int currentRetryCount, Exception lastException, out TimeSpan retryInterval)
            {
                retryInterval = TimeSpan.FromMilliseconds(_jitter.GetMS(Math.Min(currentRetryCount, 6)));
                return true;
            }
        }
    }
}
