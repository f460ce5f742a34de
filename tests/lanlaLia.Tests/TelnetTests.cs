using System;
using System.Threading;
using lanlaLia.Interface;
using Xunit;

namespace lanlaLia.Tests
{
    /// <summary>
    /// Telnet/RS232 over LAN as DeviceVM.StartMonitor runs it: ThreadWithState polls the device
    /// on its own thread, and commands go through the same connection.
    /// </summary>
    public class TelnetTests
    {
        [Fact]
        public void ThePollReadsTheStateAPowerOnCommandSets()
        {
            using (new DeviceStandIn("Projector", "--ip 127.0.0.3 --telnet 23"))
            {
                var tws = new ThreadWithState("127.0.0.3", "Projector 1", null)
                {
                    DeviceType = DeviceTypeEnum.DeviceType.MivatixProjectorRS232,
                    mPort = 23,
                };
                tws.RequestStart();
                var thread = new Thread(tws.ThreadProc) { IsBackground = true };
                thread.Start();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => tws.monitor_round > 0 && tws.mStatus == 0, TimeSpan.FromSeconds(15)), "first poll: " + tws.mStatus);

                    Assert.Contains("P", tws.SetPowerState(StateEnum.PowerStates.On));

                    // The next round comes within the 12 s pause after a round.
                    Assert.True(SpinWait.SpinUntil(() => tws.mStatus == 1 && tws.mInputSource == "HDMI 1", TimeSpan.FromSeconds(30)),
                        "after power on: " + tws.mStatus + " " + tws.mInputSource);
                    Assert.Equal("LAN_icon_23/ic_green_01.svg", tws.mStatusImage);
                }
                finally
                {
                    tws.RequestTerminate();
                    thread.Join(TimeSpan.FromSeconds(15));
                }
            }
        }

        [Fact]
        public void ADeviceThatDoesNotAnswerIsShownUnknown()
        {
            var tws = new ThreadWithState("127.0.0.9", "Projector 2", null)
            {
                DeviceType = DeviceTypeEnum.DeviceType.MivatixProjectorRS232,
                mPort = 23,
            };
            var thread = new Thread(tws.ThreadProc) { IsBackground = true };
            thread.Start();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => tws.monitor_round > 0 && tws.IsErrorOccur, TimeSpan.FromSeconds(15)));
                Assert.Equal(5, tws.mStatus);
                Assert.Equal("N/A", tws.mInputSource);
            }
            finally
            {
                tws.RequestTerminate();
                thread.Join(TimeSpan.FromSeconds(15));
            }
        }
    }
}
