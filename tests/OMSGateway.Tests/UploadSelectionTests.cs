using System.Linq;
using Xunit;

namespace OMSGateway.Tests
{
    /// <summary>
    /// What the upload-device dialog reads (SelectUploadDeviceVM itself holds WPF Visibility fields,
    /// which Mono cannot load), the plan, device limit and OMSC token, comes with lanlaLia's licence;
    /// lanlaLia has none (the OAM stand-in refuses every licence), so the gateway takes none and
    /// keeps asking.
    /// </summary>
    [Collection("Gateway")]
    public class UploadSelectionTests
    {
        private readonly CloudGateway _gw;

        public UploadSelectionTests(CloudGateway gw)
        {
            _gw = gw;
        }

        [Fact]
        public void LanlaLiaWithoutALicence_IsNotTaken_AndIsAskedAgain()
        {
            int asked = _gw.LicenceRequests;
            CloudGateway.WaitFor(() => _gw.LicenceRequests >= asked + 2, "lanlaLia was not asked again for a licence");

            var info = _gw.G.Lim.LocalIPToInfoArr.First(x => x.Key == CloudGateway.LocalIP).Value;
            Assert.False(info.IsGetLicense);
            Assert.Equal("", info.LicenseRawJson);
        }
    }
}
