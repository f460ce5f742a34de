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
    /// lanlaLia's licence reply is not taken when its OAM licence JSON has data but no
    /// data.deviceLimit (a reply without data: UploadSelectionTests).
    /// </summary>
    public class SessionManagersTests
    {
        [Theory]
        [InlineData("{\"data\":{\"plan\":\"pro\"}}")]
        public void LicenceReply_WithoutDeviceLimit_IsNotTaken(string licenceJson)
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

            Assert.False(sms.L2GCommandQueue.TryDequeue(out _));
        }
    }
}
