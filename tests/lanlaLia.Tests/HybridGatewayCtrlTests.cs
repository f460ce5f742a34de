using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Grpc.Core;
using lanlaLia.Interface;
using lanlaLia.Tool;
using Mivatix.Utility.Model.Gateway;
using Mivatix.Utility.Model.gRPC.Utilities;
using Mivatix.Utility.Model.RelayItem;
using OMSGateway.Model;
using OMSGateway.Model.gRPC;
using OMSGateway.Model.Session;
using Serilog;
using Xunit;

namespace lanlaLia.Tests
{
    /// <summary>
    /// lanlaLia's gateway client against OMSGateway's local gRPC service (both programs' own code),
    /// on the port the client always uses (16888) on loopback, as MainVM connects them.
    /// </summary>
    public class HybridGatewayCtrlTests : IDisposable
    {
        private readonly ILogger _logger = new LoggerConfiguration().CreateLogger();
        private readonly ConcurrentQueue<(string Ip, GatewayLocalStatus Status)> _statuses = new ConcurrentQueue<(string, GatewayLocalStatus)>();
        private readonly BlockingCollection<SessionL2GRelayItem> _answers = new BlockingCollection<SessionL2GRelayItem>();
        private readonly G2LSessionManager _g2l;
        private readonly HybridGatewayCtrl _ctrl = new HybridGatewayCtrl();

        public HybridGatewayCtrlTests()
        {
            _g2l = new G2LSessionManager(_logger);
            var lsh = new LocalServerHelper();
            lsh.StatusChangedEvent += (_, ip, status) => _statuses.Enqueue((ip, status));
            lsh.TryDequeueG2L += (_, localIP) => _g2l.TryDequeue(localIP, out var item) ? item : null;
            lsh.ReceiveL2G += item => _answers.Add(item);
            lsh.StartServer(16888, _logger, new TaskManager(_logger), true);
        }

        public void Dispose()
        {
            _ctrl.Close();
            GrpcEnvironment.KillServersAsync().Wait(TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// GM0, ExchangeInfo and Exec answers read MainVM's DeviceVMs, which hold WPF types that
        /// Mono cannot load; the licence request is the one answered here.
        /// </summary>
        [Fact]
        public async Task ClientPassesTheK2ChallengeAndAnswersGetLicense()
        {
            Assert.Equal(HybridGatewayConnectEnum.Success, await _ctrl.Connect("127.0.0.1", ""));
            Assert.True(_ctrl.IsConnected);
            Assert.Contains(("127.0.0.1", GatewayLocalStatus.Verified), _statuses);

            // The token an OMSC sign-in leaves; the gateway names no rejected one.
            GlobalControl.OmscCtrl.OmscToken = "omsc-token";
            _g2l.EnqueueGetLicenseCmd(_logger, "127.0.0.1", "");

            Assert.True(_answers.TryTake(out var answer, TimeSpan.FromSeconds(10)), "no licence answer from lanlaLia");
            Assert.Equal("127.0.0.1", answer.LocalIP);
            Assert.StartsWith("GetLicense-", answer.Data.GMsgId);
            Assert.Equal(ToGatewayCommand.GetLicenese_R.ToString(), answer.Data.Command);
            Assert.Equal("omsc-token", answer.Data.LicenseInfo.OmscToken);
            // No licence was granted in this process.
            Assert.Equal("null", answer.Data.LicenseInfo.JsonRaw);
            Assert.True(_ctrl.IsConnected);
        }
    }
}
