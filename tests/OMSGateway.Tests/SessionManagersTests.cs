using System;
using Mivatix.GRPC;
using Mivatix.Utility.Model.gRPC.Utilities;
using Mivatix.Utility.Model.RelayItem;
using OMSGateway.Model.Session;
using OMSGateway.View.ViewModel;
using Serilog;
using Xunit;

namespace OMSGateway.Tests
{
    /// <summary>
    /// lanlaLia's licence reply is taken only when its OAM licence JSON carries data.deviceLimit.
    /// </summary>
    public class SessionManagersTests
    {
        [Theory]
        [InlineData("{\"data\":{\"plan\":\"pro\",\"deviceLimit\":20}}", true)]
        [InlineData("{\"data\":{\"plan\":\"pro\"}}", false)]
        [InlineData("{\"version\":1}", false)]
        public void LicenceReply_IsAcceptedOnlyWithDeviceLimit(string licenceJson, bool accepted)
        {
            var logger = new LoggerConfiguration().CreateLogger();
            var sms = new SessionManagers(logger, new RegistryVM("wd", "guid", "acct", "mail"),
                new C2GSessionManager(logger), new G2LSessionManager(logger), new L2GSessionManager(), new G2CSessionManager(logger));
            sms.L2G.Receive(new SessionL2GRelayItem("127.0.0.1", new StreamToGateway
            {
                CurrTimetag = DateTime.UtcNow.ToString(),
                GMsgId = "GetLicense-1",
                LMsgId = "1",
                Command = ToGatewayCommand.GetLicenese_R.ToString(),
                LicenseInfo = new StgLicenseInfo { JsonRaw = licenceJson, OmscToken = "token" },
            }));

            sms.L2GConvertAll(logger, "guid");

            Assert.Equal(accepted, sms.L2GCommandQueue.TryDequeue(out var item));
            if (accepted)
            {
                Assert.Equal(L2GCommandType.GetLicense, item.Type);
                Assert.Equal("token", item.StgLicensePack.OmscToken);
            }
        }
    }
}
