/*
 * Serves one bidirectional gRPC stream per local client and bridges it to the gateway's relay
 * queues through events. Each call is checked in order: the peer string must yield an IP, and that
 * IP must be loopback when LimitOnlyLocalIPs is set. The client must then answer a challenge
 * derived from its k2 header. Any failed check writes one error message and ends the call. After
 * verification, a receive task turns each incoming message into a SessionL2GRelayItem, while a
 * send task polls TryDequeueG2L once a second and writes whatever it gets. StatusChangedEvent
 * reports Connected, Verified and Disconnected for the peer IP.
 */
using Grpc.Core;
using Mivatix.GRPC;
using Mivatix.Utility.Model.Gateway;
using Mivatix.Utility.Model.gRPC.Utilities;
using Mivatix.Utility.Model.RelayItem;
using Mivatix.Utility.Model.Utility;
using Serilog;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace OMSGateway.Model.gRPC
{
    public class LocalService : gRpcGatewayService.gRpcGatewayServiceBase
    {
        /// <summary>
        /// Pause between drains of the outgoing queue; the wait ends early when the call is
        /// cancelled.
        /// </summary>
        private static TimeSpan s_sleepDurationForPolling { get; } = TimeSpan.FromMilliseconds(1000);
        private ILogger TheLogger { get; set; }
        private TaskManager TheTaskManager { get; set; }
        private bool LimitOnlyLocalIPs { get; set; }
        public event Action<ILogger, string, GatewayLocalStatus> StatusChangedEvent;
        /// <summary>
        /// Called repeatedly by the sender loop with the peer IP. A null result, or having no
        /// handler, ends the current drain until the next poll.
        /// </summary>
        public event Func<ILogger, string, SessionG2LRelayItem> TryDequeueG2L;
        /// <summary>
        /// Receives the item and the exception text when writing it fails; the item is not retried
        /// here.
        /// </summary>
        public event Action<string, SessionG2LRelayItem, string> SendG2LErrMsg;
        /// <summary>
        /// Raised only after a write has completed.
        /// </summary>
        public event Action<string, StreamFromGateway> SentG2LMsg;
        /// <summary>
        /// Raised for each message read after verification; the handshake message is never passed
        /// on.
        /// </summary>
        public event Action<SessionL2GRelayItem> ReceiveL2GMsg;

        #region for LimitOnlyLocalIPs
        /// <summary>
        /// Only consulted when LimitOnlyLocalIPs is true. The IPv6 entry has no brackets, matching
        /// what TryTakeIpAddress extracts.
        /// </summary>
        private static readonly HashSet<string> AuthenticatedLocalIps = new HashSet<string>
        {
            "127.0.0.1",
            "::1",          // IPv6 localhost
        };

        #endregion

        public LocalService(
            ILogger logger,
            TaskManager taskManager,
            bool limitOnlyLocalIPs
        )
        {
            TheLogger = logger;
            TheTaskManager = taskManager;
            LimitOnlyLocalIPs = limitOnlyLocalIPs;
        }

        /// <summary>
        /// Challenge sent to the client, carrying the one-time key it must answer.
        /// </summary>
        private static StreamFromGateway CreateSfgConnection(string key)
        {
            return new StreamFromGateway
            {
                CurrTimetag = DateTimeHelper.GetStrUtcNow(),
                GMsgId = GRpcMessageHelper.GetMessageId(),

                Command = FromGatewayCommand.CheckConnection.EnumToStr(),

                Connection = new SfgCheckConnection
                {
                    Key = key,
                },
            };
        }

        private static StreamFromGateway CreateSfgSuccess()
        {
            return new StreamFromGateway
            {
                CurrTimetag = DateTimeHelper.GetStrUtcNow(),
                GMsgId = GRpcMessageHelper.GetMessageId(),

                Command = FromGatewayCommand.ConnectionSuccess.EnumToStr(),
            };
        }

        /// <summary>
        /// The error type travels as the enum's string form.
        /// </summary>
        private static StreamFromGateway CreateSfgError(GatewayConnectionErrorType error)
        {
            return new StreamFromGateway
            {
                CurrTimetag = DateTimeHelper.GetStrUtcNow(),
                GMsgId = GRpcMessageHelper.GetMessageId(),

                Command = FromGatewayCommand.ConnectionError.EnumToStr(),

                ConnectionErrorPack = new SfgConnectionError_Pack
                {
                    ErrorType = error.EnumToStr(),
                },
            };
        }

        private bool TryTakeIpAddress(string peer, out string ipAddress)
        {
            var ipv4Match = Regex.Match(peer, @"^ipv4:(.+):");
            if(ipv4Match.Success)
            {
                ipAddress = ipv4Match.Groups[1].Value;
                return true;
            }
            var ipv6Match = Regex.Match(peer, @"^ipv6:\[(.+)\]");
            if(ipv6Match.Success)
            {
                ipAddress = ipv6Match.Groups[1].Value;
                return true;
            }
            ipAddress = "";
            return false;
        }

        /// <summary>
        /// Handshake with a one-time GUID challenge. The client's first message must be
        /// CheckConnection_R with Connection data, and its key must equal MD5Helper.Create of the
        /// challenge, an asterisk and the header key. The comparison is an exact, case-sensitive
        /// string match. A missing or empty header fails before anything is written.
        /// </summary>
        private async Task<bool> CheckKey(Grpc.Core.IAsyncStreamReader<StreamToGateway> requestStream, Grpc.Core.IServerStreamWriter<StreamFromGateway> responseStream, string localKey)
        {
            string currKey = Guid.NewGuid().ToString();
            if(string.IsNullOrEmpty(localKey))
            {
                TheLogger.Information($"localKey is empty '{localKey}'");
                return false;
            }

            var sfgConn = CreateSfgConnection(currKey);
            // The challenge is validated before sending; if it is invalid, nothing goes out and
            // the check fails.
            if(!sfgConn.IsValid(out var msg))
            {
                TheLogger.Information($"firstCheck is not valid, {msg}");
                return false;
            }
            await responseStream.WriteAsync(sfgConn);

            // Reads exactly one message. Everything after it is left for the receive loop in
            // BiDirStreaming.
            if(await requestStream.MoveNext())
            {
                var request = requestStream.Current;
                if(!request.IsValid(out msg))
                {
                    TheLogger.Information($"firstReturn is not valid, {msg}");
                    return false;
                }
                var command = request.Command.StrToEnum<ToGatewayCommand>();
                if(command != ToGatewayCommand.CheckConnection_R || request.DataCase != StreamToGateway.DataOneofCase.Connection)
                {
                    TheLogger.Information($"command is not valid: {command}, {request.DataCase}");
                    return false;
                }
                string key = MD5Helper.Create($"{currKey}*{localKey}");
                if(key != request.Connection.Key)
                {
                    TheLogger.Information("key is not valid");
                    return false;
                }
            }
            else
            {
                // The caller closed the stream before it answered the challenge.
                TheLogger.Information("stream closed before the key was answered");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The response stream is written by the handshake steps first and, once the tasks start,
        /// only by the send task, so two writes never overlap.
        /// </summary>
        public override async Task BiDirStreaming(Grpc.Core.IAsyncStreamReader<StreamToGateway> requestStream, Grpc.Core.IServerStreamWriter<StreamFromGateway> responseStream, Grpc.Core.ServerCallContext context)
        {
            string logPrefix = $"Peer ({context.Peer})";
            TheLogger.Information($"{logPrefix} streaming initializing");

            // No status event is raised for this rejection because it happens before the try
            // block; the logged ip is empty here.
            if(!TryTakeIpAddress(context.Peer, out var ip))
            {
                TheLogger.Information($"peer is not valid, {ip}");
                await responseStream.WriteAsync(CreateSfgError(GatewayConnectionErrorType.UnknownPeer));
                return;
            }
            else if(LimitOnlyLocalIPs && !AuthenticatedLocalIps.Contains(ip))
            {
                TheLogger.Information($"ip is not authenticated, {ip}");
                await responseStream.WriteAsync(CreateSfgError(GatewayConnectionErrorType.PermissionDenied));
                return;
            }

            try
            {
                // Connected is reported before verification. From here on the finally block always
                // reports Disconnected, even when the key check fails.
                StatusChangedEvent?.Invoke(TheLogger, ip, GatewayLocalStatus.Connected);

                // A missing k2 header yields null, which CheckKey rejects, so the client gets
                // BadK2.
                var localKey = context.RequestHeaders.Get("k2")?.Value;
                if(!await CheckKey(requestStream, responseStream, localKey))
                {
                    await responseStream.WriteAsync(CreateSfgError(GatewayConnectionErrorType.BadK2));
                    return;
                }
                await responseStream.WriteAsync(CreateSfgSuccess());
                TheLogger.Information($"{logPrefix} streaming verified");
                StatusChangedEvent?.Invoke(TheLogger, ip, GatewayLocalStatus.Verified);

                // A read exception is logged and the loop reads again until the call is cancelled.
                // A normal end of the client stream breaks out.
                var receiveTask = TheTaskManager.AddTask($"gRpcReceiver'{ip}'", async logger =>
                {
                    while(!context.CancellationToken.IsCancellationRequested)
                    {
                        try
                        {
                            if(await requestStream.MoveNext())
                            {
                                ReceiveL2GMsg?.Invoke(new SessionL2GRelayItem(ip, requestStream.Current));
                            }
                            else
                            {
                                // The client ended its stream: nothing more is read, and the sender
                                // stops once this task has ended.
                                break;
                            }
                        }
                        catch(Exception ex)
                        {
                            TheLogger.StaticLogError("Local Receive error", ex);
                        }
                    }
                });

                // Each pass drains everything queued, then waits. The loop stops when the call is
                // cancelled or the receive task has finished.
                var sendTask = TheTaskManager.AddTask($"gRpcSender'{ip}'", async logger =>
                {
                    while(!context.CancellationToken.IsCancellationRequested && !receiveTask.IsCompleted)
                    {
                        try
                        {
                            // The pattern is false for null and when no handler is attached, which
                            // ends the drain.
                            while(TryDequeueG2L?.Invoke(logger, ip) is SessionG2LRelayItem relayItem)
                            {
                                try
                                {
                                    var data = relayItem.Data;
                                    TheLogger.Information($"Send {data.GMsgId}");
                                    await responseStream.WriteAsync(data);
                                    SentG2LMsg?.Invoke(ip, data);
                                }
                                catch(Exception ex)
                                {
                                    // A failed item is reported and dropped, and draining
                                    // continues with the next item.
                                    SendG2LErrMsg?.Invoke(ip, relayItem, ex.ToString());
                                    TheLogger.StaticLogError("Local Send error", ex);
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            TheLogger.StaticLogError("Local dequeue error", ex);
                        }
                        // The continuation swallows the cancellation of the delay, so the loop
                        // ends through its condition instead of throwing.
                        await Task.Delay(s_sleepDurationForPolling, context.CancellationToken).ContinueWith(_ => { });
                    }
                });

                TheLogger.Information($"{logPrefix} streaming start");
                // The call stays open until both tasks end; returning from this method closes the
                // stream.
                await Task.WhenAll(receiveTask, sendTask);

            }
            catch(Exception ex)
            {
                TheLogger.StaticLogError("BiDirStreaming error", ex);
                // Rethrown after logging, so the call ends with an error instead of completing
                // normally.
                throw;
            }
            finally
            {
                StatusChangedEvent?.Invoke(TheLogger, ip, GatewayLocalStatus.Disconnected);
                TheLogger.Information("Streaming end");
            }
        }

    }
}
