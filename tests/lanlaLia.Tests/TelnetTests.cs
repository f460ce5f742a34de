using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using lanlaLia.Interface;
using lanlaLia.Lib;
using lanlaLia.Model;
using lanlaLia.Tool;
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

        [Fact]
        public void VideoMuteOnThenOffReadsBack()
        {
            using (new DeviceStandIn("Projector", "--ip 127.0.0.10 --telnet 23"))
            {
                var rs232 = new AsyncRS232("127.0.0.10");
                try
                {
                    Assert.Equal("P", rs232.SetIFPMuteState(StateEnum.MuteStates.VmuteOn));
                    Assert.Equal(StateEnum.MuteStates.VmuteOn, rs232.ReadVideoMuteState());

                    Assert.Equal("P", rs232.SetIFPMuteState(StateEnum.MuteStates.VmuteOff));
                    Assert.Equal(StateEnum.MuteStates.VmuteOff, rs232.ReadVideoMuteState());
                }
                finally
                {
                    rs232.Close();
                }
            }
        }

        [Fact]
        public void AReplyThatCameAfterItsCommandTimedOutDoesNotStopTheNextReplies()
        {
            // A device that answers the first command only after the client's 3 s receive wait,
            // and the second at once. It has its own thread: a pool thread can start late when
            // the tests keep the pool busy, and the late answer would then come with the second.
            var listener = new TcpListener(IPAddress.Loopback, 18761);
            listener.Start();
            new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    var buffer = new byte[256];
                    stream.Read(buffer, 0, buffer.Length);
                    Thread.Sleep(3500);
                    stream.Write(Encoding.ASCII.GetBytes("Ok0\r"), 0, 4);
                    stream.Read(buffer, 0, buffer.Length);
                    stream.Write(Encoding.ASCII.GetBytes("Ok1\r"), 0, 4);
                    stream.Read(buffer, 0, buffer.Length);
                }
            }) { IsBackground = true }.Start();
            // A timeout reads SettingsManager.TimeoutCountForReconnect, and SettingsManager cannot be
            // made under Mono (it reads its version from the WPF Application): for this test it
            // holds the default settings, as on Windows, so one timeout does not close the link.
            FieldInfo lazy = typeof(SettingsManager).GetField("_lazy", BindingFlags.NonPublic | BindingFlags.Static);
            object saved = lazy.GetValue(null);
            var settings = (SettingsManager)FormatterServices.GetUninitializedObject(typeof(SettingsManager));
            typeof(SettingsManager).GetField("_model", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, new SettingsModel());
            lazy.SetValue(null, new Lazy<SettingsManager>(() => settings));
            var telnet = new AsyncTelnetLongTail();
            try
            {
                Assert.True(telnet.OpenClient("127.0.0.1", 18761, false));
                Assert.Equal("", telnet.Read("~00124 1\r"));
                Thread.Sleep(1000); // the late "Ok0" comes meanwhile

                Assert.Equal("Ok1\r", telnet.Read("~00363 1\r"));
            }
            finally
            {
                telnet.CloseClient();
                listener.Stop();
                lazy.SetValue(null, saved);
            }
        }
    }
}
