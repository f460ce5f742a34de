using System;
using System.Threading;
using System.Threading.Tasks;
using lanlaLia.Interface;
using Xunit;

namespace lanlaLia.Tests
{
    /// <summary>
    /// PJLink as DeviceVM drives PJLinkCtrl: BeginConnect with the device's password, the result
    /// through Connected, commands queued and answered through the command's Response.
    /// </summary>
    public class PJLinkTests
    {
        private static PJLinkEnumConnectionCode Connect(PJLinkCtrl ctrl, string ip, string password)
        {
            var result = new TaskCompletionSource<PJLinkEnumConnectionCode>();
            ctrl.Connected += (sender, code) => result.TrySetResult(code);
            ctrl.BeginConnect(ip, password);
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(15)), "no connect result");
            return result.Task.Result;
        }

        private static PJLinkResponse Wait(PJLinkCommand cmd)
        {
            Assert.True(SpinWait.SpinUntil(() => cmd.IsCompleted, TimeSpan.FromSeconds(15)), "no reply to " + cmd.CommandLine);
            return cmd.Response;
        }

        [Fact]
        public void PowerOnThenThePowerStatusReadsOn()
        {
            using (new DeviceStandIn("Projector", "--ip 127.0.0.2 --pjlink 4352 --password x"))
            {
                var ctrl = new PJLinkCtrl();
                try
                {
                    Assert.Equal(PJLinkEnumConnectionCode.Success, Connect(ctrl, "127.0.0.2", "x"));
                    Assert.Equal("0", Wait(ctrl.GetPowerStatus("Timer", 2000)).ResponseParameter);

                    PJLinkResponse set = Wait(ctrl.SetPowerStatus(1, "Menu"));
                    Assert.Equal(PJLinkEnumResponseCode.Success, set.ResponseCode);

                    PJLinkResponse status = Wait(ctrl.GetPowerStatus("Timer", 2000));
                    Assert.Equal(PJLinkEnumResponseCode.Success, status.ResponseCode);
                    Assert.Equal("1", status.ResponseParameter);
                }
                finally
                {
                    ctrl.Close();
                }
            }
        }

        [Fact]
        public void MuteStatesAreSentAsTheAvmtValuesPJLinkTakes()
        {
            using (new DeviceStandIn("Projector", "--ip 127.0.0.4 --pjlink 4352"))
            {
                var ctrl = new PJLinkCtrl();
                try
                {
                    Assert.Equal(PJLinkEnumConnectionCode.Success, Connect(ctrl, "127.0.0.4", ""));

                    // As DeviceVM.SetMuteState sends a mute state to a PJLink device.
                    Assert.Equal(PJLinkEnumResponseCode.Success, Wait(ctrl.SetMute(StateEnum.MuteStates.AVmuteOn, "Menu")).ResponseCode);
                    Assert.Equal("31", Wait(ctrl.GetMute("Timer", 2000)).ResponseParameter);

                    Assert.Equal(PJLinkEnumResponseCode.Success, Wait(ctrl.SetMute(StateEnum.MuteStates.AmuteOff, "Menu")).ResponseCode);
                    Assert.Equal("11", Wait(ctrl.GetMute("Timer", 2000)).ResponseParameter);
                }
                finally
                {
                    ctrl.Close();
                }
            }
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            using (new DeviceStandIn("Projector", "--ip 127.0.0.7 --pjlink 4352 --password x"))
            {
                var ctrl = new PJLinkCtrl();
                try
                {
                    Assert.Equal(PJLinkEnumConnectionCode.PasswordError, Connect(ctrl, "127.0.0.7", "wrong"));
                    Assert.False(ctrl.IsConnected);
                }
                finally
                {
                    ctrl.Close();
                }
            }
        }

        [Fact]
        public void ACommandSentAfterTheDeviceIsGoneCompletes()
        {
            var ctrl = new PJLinkCtrl();
            try
            {
                using (new DeviceStandIn("Projector", "--ip 127.0.0.11 --pjlink 4352"))
                {
                    Assert.Equal(PJLinkEnumConnectionCode.Success, Connect(ctrl, "127.0.0.11", ""));
                }

                // The link has dropped and the reconnect is refused.
                Task<PJLinkResponse> cmd = ctrl.SendCommandAsync(new PJLinkCommand(PJLinkEnumHeaderClass.Class1, PJLinkEnumCommandBody.Power, "?"));
                Assert.True(SpinWait.SpinUntil(() => cmd.IsCompleted, TimeSpan.FromSeconds(15)), "the command never completed");
            }
            finally
            {
                ctrl.Close();
            }
        }
    }
}
