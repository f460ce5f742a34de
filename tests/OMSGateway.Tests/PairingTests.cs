using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Azure.Devices.Client;
using Microsoft.Azure.Devices.Provisioning.Client;
using OMSGateway.Model.Azure;
using OMSGateway.Model.Data;
using OMSGateway.Model.Utility;
using OMSGateway.View.ViewModel;
using Xunit;

namespace OMSGateway.Tests
{
    /// <summary>
    /// The pair dialog's steps (MainWindowVM.TimeCheck and AzureActivate, which run inside WPF
    /// dialogs) through the classes they call: NTP via CurrentTimeManager, the AES pair code, the
    /// activation POST and the DPS registration with what it returns.
    /// </summary>
    [Collection("Gateway")]
    public class PairingTests
    {
        private readonly CloudGateway _gw;

        public PairingTests(CloudGateway gw)
        {
            _gw = gw;
        }

        [Fact]
        public async Task ValidCode_IsActivated_CredentialsRegisterAtDps_AndAreNotStoredInPlain()
        {
            var code = StandIns.IssuePairCode();
            Assert.True(AzureClientHelper.TryDecryptKey(_gw.Logger, code.PairCode, out var decrypted));
            Assert.Equal(code.Plain, decrypted);
            string guid = Guid.NewGuid().ToString();

            var result = await AzureClientHelper.Activate(_gw.G.TheUserSettingsVM.AzureActivateUrl, guid, "gateway", decrypted, "acct-1");

            Assert.True(result.IsSuccess);
            Assert.Equal(guid, result.RegistrationId);
            Assert.Equal(StandIns.Scope, result.ScopeId);
            var endpoint = _gw.G.TheUserSettingsVM.AzureDpsEndpoint;
            using (var client = await new CustomAzureClientSettingByDps(result.RegistrationId, result.PrimaryKey, endpoint, result.ScopeId)
                       .CreateClient(_gw.Logger, new ClientOptions(), (s, r) => { }, null))
            {
                Assert.Equal("127.0.0.1:18742", client.HostName);
            }

            // DataProtectionHelper keys the encryption to the board serial (WMI); under Mono it has
            // none and stores "", so only the absence of the plain key can be checked here.
            new UserSettingsVM(new UserSettings(), _gw.Logger).SetDpsCI(new AzureClientDpsConnectionInfo
            {
                RegistrationId = result.RegistrationId, PrimaryKey = result.PrimaryKey, ScopeId = result.ScopeId,
            });
            string saved = File.ReadAllText(Path.Combine(_gw.Dir, "setting.json"));
            Assert.DoesNotContain(result.PrimaryKey, saved);
        }

        [Fact]
        public async Task CodeOfAnOldWindow_IsRefused()
        {
            var code = StandIns.IssuePairCode();
            long oldWindow = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 300 - 3;
            string stale = CryptographyUtility.EncryptDataWithAes(code.Plain, (oldWindow + "OMSGatewayOMSGateway").Substring(0, 16));

            // A wrong AES key mostly fails on the padding; when it happens to pass, the text is
            // not the code and the activation refuses it. Either way the gateway is not paired.
            bool paired = AzureClientHelper.TryDecryptKey(_gw.Logger, stale, out var decrypted)
                && (await AzureClientHelper.Activate(_gw.G.TheUserSettingsVM.AzureActivateUrl, Guid.NewGuid().ToString(), "gateway", decrypted, "acct-1")).IsSuccess;

            Assert.False(paired);
        }

        [Fact]
        public async Task RefusedActivation_IsTriedThreeTimes_AndKeepsEachStatus()
        {
            // The fixture's gateway is paired already, so each try is refused with 401, the
            // status the pair dialog picks its message by.
            var again = await AzureClientHelper.Activate(_gw.G.TheUserSettingsVM.AzureActivateUrl, _gw.Guid_, "gateway", StandIns.IssuePairCode().Plain, "acct-1");

            Assert.False(again.IsSuccess);
            Assert.Equal(new[] { "401", "401", "401" }, again.FailedResponses.Select(r => r.StatusCode));
        }

        [Fact]
        public void ClockIsCheckedAgainstTheConfiguredNtpServer()
        {
            using (var ntp = LocalNtp.Ensure())
            {
                var ctm = new CurrentTimeManager(_gw.Logger);
                ctm.SetTimeByNtp(_gw.G.TheUserSettingsVM.NtpServer);
                CloudGateway.WaitFor(() => ctm.IsSetOffset, "no answer from the NTP server " + _gw.G.TheUserSettingsVM.NtpServer);
                Assert.True(ctm.NtpServerOffset.Duration() < TimeSpan.FromSeconds(60));
            }
        }
    }

    /// <summary>
    /// Debian's chronyd serving this machine's clock on 127.0.0.1:123 (-x: it never sets the
    /// clock), started unless an NTP server already answers there.
    /// </summary>
    internal sealed class LocalNtp : IDisposable
    {
        private Process _chronyd;

        internal static LocalNtp Ensure()
        {
            var ntp = new LocalNtp();
            if (Answers()) return ntp;
            string dir = Path.Combine(Path.GetTempPath(), "chronyd." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string conf = Path.Combine(dir, "chrony.conf");
            File.WriteAllText(conf, "bindaddress 127.0.0.1\nallow 127.0.0.1\nlocal stratum 10\ncmdport 0\npidfile " + Path.Combine(dir, "chronyd.pid") + "\n");
            ntp._chronyd = Process.Start(new ProcessStartInfo("chronyd", "-d -x -f " + conf) { UseShellExecute = false, RedirectStandardError = true });
            ntp._chronyd.BeginErrorReadLine();
            CloudGateway.WaitFor(() => Answers(), "chronyd did not answer on 127.0.0.1:123");
            return ntp;
        }

        private static bool Answers()
        {
            try
            {
                Mivatix.Utility.Model.Utility.NtpHelper.GetNetworkTime("127.0.0.1");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (_chronyd != null && !_chronyd.HasExited) _chronyd.Kill();
        }
    }
}
