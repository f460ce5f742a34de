using System.Linq;
using System.Net;
using Mivatix.Utility.Model.OAM;
using Newtonsoft.Json;
using OMSGateway.Model.OMSC;
using Xunit;

namespace OMSGateway.Tests
{
    /// <summary>
    /// What the upload-device dialog reads (SelectUploadDeviceVM itself holds WPF Visibility fields,
    /// which Mono cannot load): the plan and device limit from lanlaLia's licence, the OMSC company
    /// overview and device list, and one retry with a renewed token after a 401.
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
        public void LicenceComesFromLanlaLia_OmscDevicesAreReadWhole_AndA401GetsOneRenewedToken()
        {
            Model.Session.LocalInfoVM info = null;
            CloudGateway.WaitFor(() => (info = _gw.G.Lim.LocalIPToInfoArr.FirstOrDefault(x => x.Key == CloudGateway.LocalIP).Value)?.IsGetLicense == true, "no licence from lanlaLia");
            var licence = JsonConvert.DeserializeObject<LicenseInfo>(info.LicenseRawJson);
            Assert.Equal(3, licence.data.deviceLimit);
            Assert.Equal("Pro plan", licence.data.planDesc);

            // OMSC has forgotten its sign-ins: the token lanlaLia handed on is refused.
            _gw.StandIns.StartOmsc();
            string rejected = info.OmscToken;
            Assert.Equal(HttpStatusCode.Unauthorized, new OmscCtrl { OmscToken = rejected }.GetAllDeviceData(0).HttpResponseMsg?.StatusCode);
            info.MarkOmscTokenRejected();
            CloudGateway.WaitFor(() => info.IsGetLicense && info.OmscToken != rejected, "lanlaLia was not asked for a new token");

            var omsc = new OmscCtrl { OmscToken = info.OmscToken };
            var overview = (CompanyOverviewInfo)omsc.GetCompanyOverviewData().ResponseData;
            Assert.Equal(105, overview.SuccessData.Devices);
            var devices = (DeviceAllQueryData)omsc.GetAllDeviceData(0).ResponseData;
            Assert.Equal(105, devices.data.Select(d => d.sn).Distinct().Count());
            var lookup = OmscDeviceLookup.Build(devices.data);
            Assert.True(lookup.IsBound("SN-001"));
            Assert.True(lookup.Exists("SN-105"));
            Assert.False(lookup.IsBound("SN-105"));
        }
    }
}
