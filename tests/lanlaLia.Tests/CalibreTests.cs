using lanlaLia.Interface;
using Xunit;

namespace lanlaLia.Tests
{
    /// <summary>
    /// The Calibre LED controller (port 30000) as DeviceVM.CalibreConnect uses AsyncCalibre:
    /// Connect reads the software version, then the MAC address and the power state are read.
    /// </summary>
    public class CalibreTests
    {
        [Fact]
        public void ConnectThenReadTheStatus()
        {
            using (new DeviceStandIn("Projector", "--ip 127.0.0.6 --calibre 30000 --mac 02:00:7F:00:00:06"))
            {
                var calibre = new AsyncCalibre("127.0.0.6", 30000);
                try
                {
                    Assert.True(calibre.Connect());
                    Assert.Equal("1.0.0", calibre.GetSoftwarVersion());
                    Assert.Equal("02:00:7F:00:00:06", calibre.GetMacAddress());
                    Assert.Equal("0", calibre.GetPowerState());
                }
                finally
                {
                    calibre.Close();
                }
            }
        }

        [Fact]
        public void ADeviceThatDoesNotAnswerIsNotConnected()
        {
            var calibre = new AsyncCalibre("127.0.0.9", 30000);
            Assert.False(calibre.Connect());
        }
    }
}
