/*
 * Starts a gRPC server that hosts a LocalService and re-raises that service's events through this
 * helper's own events. Code holding the helper can then react to status changes, hand out queued
 * G2L items, and observe sent, failed and received messages.
 */
using Grpc.Core;
using Mivatix.GRPC;
using Mivatix.Utility.Model.Gateway;
using Mivatix.Utility.Model.RelayItem;
using Serilog;
using System;

namespace OMSGateway.Model.gRPC
{
    internal class LocalServerHelper
    {
        public event Action<ILogger, string, GatewayLocalStatus> StatusChangedEvent;
        public event Func<ILogger, string, SessionG2LRelayItem> TryDequeueG2L;
        public event Action<string, SessionG2LRelayItem, string> SendG2LErrMsg;
        public event Action<string, StreamFromGateway> SentG2LMsg;
        public event Action<SessionL2GRelayItem> ReceiveL2G;




        internal void StartServer(int port, ILogger logger, TaskManager tm, bool limitOnlyLocalIPs)
        {
            const string ipv4_local = "0.0.0.0";
            var localService = new LocalService(logger, tm, limitOnlyLocalIPs);

            // Each forwarder reads the helper's event only when it fires, so handlers attached to
            // the helper after StartServer still receive calls, and with no handler the call is
            // skipped.
            localService.StatusChangedEvent += (_logger, localIP, status) =>
            {
                StatusChangedEvent?.Invoke(_logger, localIP, status);
            };

            localService.TryDequeueG2L += (_logger, localIP) =>
            {
                // With no handler this yields null; with several handlers, the last one's return
                // value is used.
                return TryDequeueG2L?.Invoke(_logger, localIP);
            };

            localService.SendG2LErrMsg += (localIP, relayItem, errMsg) =>
            {
                SendG2LErrMsg?.Invoke(localIP, relayItem, errMsg);
            };
            localService.SentG2LMsg += (localIP, data) =>
            {
                SentG2LMsg?.Invoke(localIP, data);
            };

            localService.ReceiveL2GMsg += (item) =>
            {
                ReceiveL2G?.Invoke(item);
            };


            var server = new Server()
            {
                Services = { gRpcGatewayService.BindService(localService) },
                Ports = { new ServerPort(ipv4_local, port, ServerCredentials.Insecure) }
            };

            server.Start();

            logger.Information(string.Format("Listening on {0}:{1}", ipv4_local, port));
        }
    }
}
