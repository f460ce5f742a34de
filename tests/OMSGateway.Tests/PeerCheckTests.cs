using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Mivatix.GRPC;
using Mivatix.Utility.Model.Gateway;
using Mivatix.Utility.Model.gRPC.Utilities;
using OMSGateway.Model;
using OMSGateway.Model.gRPC;
using Serilog;
using Xunit;

namespace OMSGateway.Tests
{
    /// <summary>
    /// A caller that is not on this machine is refused before any challenge; a loopback test
    /// cannot come from another address, so the call is handed to the service directly.
    /// </summary>
    public class PeerCheckTests
    {
        private class Reader : IAsyncStreamReader<StreamToGateway>
        {
            public StreamToGateway Current => null;
            public Task<bool> MoveNext(CancellationToken cancellationToken) => Task.FromResult(false);
        }

        private class Writer : IServerStreamWriter<StreamFromGateway>
        {
            public List<StreamFromGateway> Written { get; } = new List<StreamFromGateway>();
            public WriteOptions WriteOptions { get; set; }
            public Task WriteAsync(StreamFromGateway message)
            {
                Written.Add(message);
                return Task.CompletedTask;
            }
        }

        private class Context : ServerCallContext
        {
            private readonly string _peer;
            public Context(string peer) { _peer = peer; }
            protected override string MethodCore => "BiDirStreaming";
            protected override string HostCore => "gateway";
            protected override string PeerCore => _peer;
            protected override DateTime DeadlineCore => DateTime.MaxValue;
            protected override Metadata RequestHeadersCore { get; } = new Metadata { { "k2", "key" } };
            protected override CancellationToken CancellationTokenCore => CancellationToken.None;
            protected override Metadata ResponseTrailersCore { get; } = new Metadata();
            protected override Status StatusCore { get; set; }
            protected override WriteOptions WriteOptionsCore { get; set; }
            protected override AuthContext AuthContextCore => null;
            protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions options) => null;
            protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders) => Task.CompletedTask;
        }

        [Theory]
        [InlineData("ipv4:192.168.1.20:50123", "PermissionDenied")]
        [InlineData("unix:/tmp/socket", "UnknownPeer")]
        public async Task NonLoopbackPeer_IsRefusedWithoutChallenge(string peer, string error)
        {
            var logger = new LoggerConfiguration().CreateLogger();
            var service = new LocalService(logger, new TaskManager(logger), true);
            var statuses = new List<GatewayLocalStatus>();
            service.StatusChangedEvent += (_, ip, status) => statuses.Add(status);
            var writer = new Writer();

            await service.BiDirStreaming(new Reader(), writer, new Context(peer));

            var reply = Assert.Single(writer.Written);
            Assert.Equal(FromGatewayCommand.ConnectionError.ToString(), reply.Command);
            Assert.Equal(error, reply.ConnectionErrorPack.ErrorType);
            Assert.Empty(statuses);
        }
    }
}
