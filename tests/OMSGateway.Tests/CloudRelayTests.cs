using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using OMSGateway.Model;
using OMSGateway.Model.Azure;
using Xunit;

// LocalServiceTests end every gRPC server of the process when they finish; the gateway the
// Gateway collection keeps running must not meet that halfway.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OMSGateway.Tests
{
    /// <summary>
    /// Cloud requests put on the IoT hub stand-in travel through the gateway's task loops to the
    /// lanlaLia-like client and back to the hub.
    /// </summary>
    [Collection("Gateway")]
    public class CloudRelayTests
    {
        private readonly CloudGateway _gw;

        public CloudRelayTests(CloudGateway gw)
        {
            _gw = gw;
            _gw.EnsureLink();
        }

        [Fact]
        public void Gm0Request_FansOutToLanlaLia_AndOneGm0ResponseComesBack_WithoutUntickedDevices()
        {
            _gw.PostToGateway("{\"message_no\":\"GM0\",\"message_type\":\"monitor\",\"sn\":\"req-gm0\"}");

            var response = _gw.WaitForEvent(e => (string)e["message_no"] == "GM0" && e["gateway"]?.HasValues == true);
            Assert.Equal(_gw.Guid_, (string)response["sn"]);
            var local = Assert.Single(response["gateway"]);
            Assert.Equal(CloudGateway.LocalIP, (string)local["local_ip"]);
            var status = Assert.Single(local["rslt"]);
            Assert.Equal(CloudGateway.TickedDevice, (string)status["DeviceIP"]);
        }

        [Theory]
        [InlineData("GC1", "GM1")]
        [InlineData("GB08", "GM8")]
        public void ExecRequest_GoesToTheNamedLanlaLia_AndItsResultComesBack(string request, string response)
        {
            string sn = "req-" + request;
            _gw.PostToGateway("{\"message_no\":\"" + request + "\",\"message_type\":\"control\",\"sn\":\"" + sn + "\",\"gateway\":[{\"local_ip\":\"" + CloudGateway.LocalIP +
                "\",\"device_ip\":[\"" + CloudGateway.TickedDevice + "\",\"" + CloudGateway.UntickedDevice + "\"],\"exec\":{\"Power\":\"" + request + "\"}}]}");

            var result = _gw.WaitForEvent(e => (string)e["message_no"] == response && e.ToString().Contains(request));
            var local = Assert.Single(result["gateway"]);
            Assert.Equal(CloudGateway.LocalIP, (string)local["local_ip"]);
            var rslt = Assert.Single(local["rslt"]);
            Assert.Equal(CloudGateway.TickedDevice, (string)rslt["DeviceIP"]);
            Assert.Equal("{\"Power\":\"" + request + "\"}", (string)rslt["Exec"]);
        }

        [Fact]
        public void ExecRequestNoLanlaLiaAnswers_BecomesGf01AfterTheTimeout()
        {
            var started = DateTime.UtcNow;
            _gw.G.LdsVM.GetDeviceSettingVM("127.0.0.9", "10.0.9.1").Val = true;
            _gw.PostToGateway("{\"message_no\":\"GC1\",\"message_type\":\"control\",\"sn\":\"req-lost\",\"gateway\":[{\"local_ip\":\"127.0.0.9\",\"device_ip\":[\"10.0.9.1\"],\"exec\":{\"Mute\":\"1\"}}]}");

            var gf01 = _gw.WaitForEvent(e => (string)e["message_no"] == "GF01" && e.ToString().Contains("Timeout err"), 30);
            Assert.Equal("5", (string)gf01["rslt"]["ErrorType"]);
            Assert.True(DateTime.UtcNow - started >= TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void PeriodicPoll_SendsGm0ByItself()
        {
            int before = CountGm0();
            // The G2CGM0Interval loop's own trigger, as when the link comes up; otherwise it waits the update interval (2 minutes at least).
            _gw.G.Sms.IsSendGM0Immediately = true;

            CloudGateway.WaitFor(() => CountGm0() > before, "no GM0 status was sent");
        }

        [Theory]
        [InlineData(121, false, true)]
        [InlineData(121, true, false)]
        public void PeriodicPoll_WaitsTheUpdateIntervalAndFiveSecondsAfterAnExec(int elapsedSeconds, bool execJustRelayed, bool due)
        {
            var logger = _gw.Logger;
            var sms = new Model.Session.SessionManagers(logger, _gw.G.TheRegistryVM, new Model.Session.C2GSessionManager(logger),
                new Model.Session.G2LSessionManager(logger), new Model.Session.L2GSessionManager(), new Model.Session.G2CSessionManager(logger));
            if (execJustRelayed) sms.LastTimeOfC2L_GC_Command = DateTime.Now;
            Assert.Equal(2, _gw.G.TheUserSettingsVM.UpdateInterval);

            Assert.Equal(due, TaskHelper.G2CGM0IntervalTime(TimeSpan.FromSeconds(elapsedSeconds), sms, _gw.G.TheUserSettingsVM));
        }

        private int CountGm0()
        {
            var events = JArray.Parse(StandIns.Http.GetStringAsync(StandIns.HubBase + "service/devices/" + _gw.Guid_ + "/events").Result);
            return events.Count(e => ((string)e["body"]).Contains("\"message_no\":\"GM0\""));
        }

        [Fact]
        public void Gw01RenameIsApplied_Gw99UnpairClearsCredentialsAndDropsTheLink()
        {
            _gw.PostToGateway("{\"message_no\":\"GW01\",\"message_type\":\"gateway\",\"sn\":\"req-gw01\",\"exec\":{\"rename\":\"Lobby gateway\"}}");
            var renamed = _gw.WaitForEvent(e => (string)e["message_no"] == "GW01");
            Assert.Equal("Lobby gateway", _gw.G.TheUserSettingsVM.GatewayName);
            Assert.Contains("Lobby gateway", renamed.ToString());

            _gw.PostToGateway("{\"message_no\":\"GW99\",\"message_type\":\"gateway\",\"sn\":\"req-gw99\",\"exec\":{\"unpair\":\"1\"}}");
            _gw.WaitForEvent(e => (string)e["message_no"] == "GW99");
            var unpaired = DateTime.UtcNow;
            Assert.True(_gw.Link.ContinueWith(_ => { }).Wait(TimeSpan.FromSeconds(20)), "the link stayed up");
            CloudGateway.WaitFor(() => _gw.G.TheAzureInfoVM.ConnectionStatus == CusAzureConnectionStatus.Disconnected, "status not Disconnected");
            var saved = JObject.Parse(File.ReadAllText(Path.Combine(_gw.Dir, "setting.json")));
            Assert.Equal(JTokenType.Null, saved["Azure"]["EncryptedDpsPrimaryKey"].Type);
            // The unpair's fallback cancel runs 10 s after the reply was queued; the next test's link must come up after it.
            var fallbackDone = unpaired.AddSeconds(GlobalVariable.AzureUnpairCancelFallbackSecond + 1);
            if (fallbackDone > DateTime.UtcNow) Thread.Sleep(fallbackDone - DateTime.UtcNow);
        }

        [Fact]
        public void MaintenanceMode_DropsTheLink()
        {
            try
            {
                _gw.G.TheUserSettingsVM.IsMaintenanceMode = true;
                Assert.True(_gw.Link.ContinueWith(_ => { }).Wait(TimeSpan.FromSeconds(20)), "the link stayed up");
                CloudGateway.WaitFor(() => _gw.G.TheAzureInfoVM.ConnectionStatus == CusAzureConnectionStatus.Disconnected, "status not Disconnected");
            }
            finally
            {
                _gw.G.TheUserSettingsVM.IsMaintenanceMode = false;
            }
        }
    }
}
