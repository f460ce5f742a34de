using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Mivatix.GRPC;
using Mivatix.Utility.Model.Gateway;
using Mivatix.Utility.Model.gRPC.Utilities;
using OMSGateway.Model;
using OMSGateway.Model.gRPC;
using OMSGateway.Model.Session;
using Serilog;
using Xunit;

namespace OMSGateway.Tests
{
    /// <summary>
    /// The local gRPC service as lanlaLia's HybridGatewayCtrl meets it: a real server on a loopback
    /// port, and a client that sends its connection id in header k2 and answers the challenge with
    /// MD5("challenge*connID").
    /// </summary>
    public class LocalServiceTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly ILogger _logger = new LoggerConfiguration().CreateLogger();
        private readonly ConcurrentQueue<(string Ip, GatewayLocalStatus Status)> _statuses = new ConcurrentQueue<(string, GatewayLocalStatus)>();
        private readonly G2LSessionManager _g2l;
        private readonly int _port;
        private readonly string _connID = Guid.NewGuid().ToString();
        private readonly Channel _channel;
        private readonly AsyncDuplexStreamingCall<StreamToGateway, StreamFromGateway> _call;

        public LocalServiceTests()
        {
            _g2l = new G2LSessionManager(_logger);
            _port = FreePort();
            var lsh = new LocalServerHelper();
            lsh.StatusChangedEvent += (_, ip, status) => _statuses.Enqueue((ip, status));
            lsh.TryDequeueG2L += (_, localIP) => _g2l.TryDequeue(localIP, out var item) ? item : null;
            lsh.StartServer(_port, _logger, new TaskManager(_logger), true);

            _channel = new Channel("127.0.0.1", _port, ChannelCredentials.Insecure);
            var client = new gRpcGatewayService.gRpcGatewayServiceClient(
                _channel.Intercept(new AuthorizationHeaderInterceptor(_connID)));
            _call = client.BiDirStreaming();
        }

        public void Dispose()
        {
            _call.Dispose();
            _channel.ShutdownAsync().Wait(Wait);
            GrpcEnvironment.KillServersAsync().Wait(Wait);
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static string Md5(string s)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(s)));
            }
        }

        private async Task<StreamFromGateway> Next()
        {
            var moved = _call.ResponseStream.MoveNext();
            Assert.True(await Task.WhenAny(moved, Task.Delay(Wait)) == moved, "no message from the gateway");
            Assert.True(moved.Result, "the gateway closed the stream");
            return _call.ResponseStream.Current;
        }

        private static StreamToGateway Answer(StreamFromGateway challenge, string key)
        {
            return new StreamToGateway
            {
                CurrTimetag = DateTime.UtcNow.ToString(),
                LMsgId = Guid.NewGuid().ToString(),
                GMsgId = challenge.GMsgId,
                Command = ToGatewayCommand.CheckConnection_R.ToString(),
                Connection = new StgCheckConnection { Key = key },
            };
        }

        [Fact]
        public async Task WrongAnswer_IsRefusedWithBadK2()
        {
            var challenge = await Next();
            await _call.RequestStream.WriteAsync(Answer(challenge, Md5(challenge.Connection.Key + "*" + "another-id")));

            var reply = await Next();
            Assert.Equal(FromGatewayCommand.ConnectionError.ToString(), reply.Command);
            Assert.Equal(GatewayConnectionErrorType.BadK2.ToString(), reply.ConnectionErrorPack.ErrorType);
            Assert.DoesNotContain(_statuses, s => s.Status == GatewayLocalStatus.Verified);
        }

        [Fact]
        public async Task StreamClosedBeforeAnswer_IsRefused()
        {
            await Next();
            await _call.RequestStream.CompleteAsync();

            var reply = await Next();
            Assert.Equal(FromGatewayCommand.ConnectionError.ToString(), reply.Command);
            Assert.Equal(GatewayConnectionErrorType.BadK2.ToString(), reply.ConnectionErrorPack.ErrorType);
            Assert.DoesNotContain(_statuses, s => s.Status == GatewayLocalStatus.Verified);
        }

        [Fact]
        public async Task StreamEndedAfterVerification_EndsTheCall()
        {
            var challenge = await Next();
            await _call.RequestStream.WriteAsync(Answer(challenge, Md5(challenge.Connection.Key + "*" + _connID)));
            Assert.Equal(FromGatewayCommand.ConnectionSuccess.ToString(), (await Next()).Command);

            await _call.RequestStream.CompleteAsync();

            var moved = _call.ResponseStream.MoveNext();
            Assert.True(await Task.WhenAny(moved, Task.Delay(Wait)) == moved, "the gateway kept the call open");
            Assert.False(moved.Result);
            Assert.Contains(_statuses, s => s.Status == GatewayLocalStatus.Disconnected);
        }
    }
}
