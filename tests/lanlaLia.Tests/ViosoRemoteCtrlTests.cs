using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using lanlaLia.Interface;
using Xunit;

namespace lanlaLia.Tests
{
    /// <summary>
    /// The VIOSO search counts a station as found when its remote control port accepts the
    /// connection.
    /// </summary>
    public class ViosoRemoteCtrlTests
    {
        [Fact]
        public async Task AStationIsFoundOnlyWhenItsPortAnswers()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var ctrl = new ViosoRemoteCtrl();

            Assert.True(await ctrl.Connect("127.0.0.1", port));
            Assert.True(ctrl.IsConnected);

            listener.Stop();
            ctrl.Close();
            Assert.False(await ctrl.Connect("127.0.0.1", port, 1000));
            Assert.False(ctrl.IsConnected);
        }
    }
}
