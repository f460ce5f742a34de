using System.Threading.Tasks;
using lanlaLia.Interface;
using Xunit;

namespace lanlaLia.Tests
{
    /// <summary>
    /// The VIOSO search counts a station as found when its remote control port accepts the
    /// connection (ViosoRemoteCtrl on its default port, as DeviceVM.ViosoConnect calls it).
    /// </summary>
    public class ViosoRemoteCtrlTests
    {
        [Fact]
        public async Task AStationIsFoundOnlyWhenItsPortAnswers()
        {
            var ctrl = new ViosoRemoteCtrl();
            using (new DeviceStandIn("ViosoStation", "--ip 127.0.0.8 --port 8080"))
            {
                Assert.True(await ctrl.Connect("127.0.0.8"));
                Assert.True(ctrl.IsConnected);
            }

            ctrl.Close();
            Assert.False(await ctrl.Connect("127.0.0.8", ViosoRemoteCtrl.DEFAULT_PORT, 1000));
            Assert.False(ctrl.IsConnected);
        }
    }
}
