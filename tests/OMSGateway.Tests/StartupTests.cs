using System;
using System.IO;
using System.Linq;
using Mivatix.Utility.Model;
using Mivatix.Utility.Model.Utility;
using OMSGateway.Model.Data;
using OMSGateway.Model.Utility;
using Serilog;
using Xunit;

namespace OMSGateway.Tests
{
    /// <summary>
    /// What App (a WPF Application, not loadable under Mono) does at start, through the classes
    /// it calls: the arguments lanlaLia's HybridGatewayManager writes, parsed as App's
    /// ParseStartupArgs parses e.Args, and a corrupt settings file backed up and reset as
    /// SetUserSetting and TryGetUserSetting do it.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public void LanlaLiasCommandLine_GivesVisibilityLanguageAndAccount()
        {
            string cmdLine = HybridGatewayCommandLineHelper.CreateVisibilityCmdLine(false)
                    + " " + HybridGatewayCommandLineHelper.CreateChangeLanguageCmdLine("zh-TW")
                    + " " + HybridGatewayCommandLineHelper.CreateAccountIDCmdLine("acct-42")
                    + " " + HybridGatewayCommandLineHelper.CreateAccountEmailCmdLine("owner@example.com");

            var args = HybridGatewayCommandLineHelper.TryParse(cmdLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

            Assert.Equal(HybridGatewayCommandLineHelper.GetString(HybridGatewayCommandLineEnum.Arg_Hide), args[HybridGatewayCommandLineEnum.CmdKey_Visibility]);
            Assert.Equal("zh-TW", args[HybridGatewayCommandLineEnum.CmdKey_Language]);
            Assert.Equal("acct-42", args[HybridGatewayCommandLineEnum.CmdKey_AcctID]);
            Assert.Equal("owner@example.com", args[HybridGatewayCommandLineEnum.CmdKey_AcctEmail]);
            Assert.True(new ArgSettings { InitAccountId = args[HybridGatewayCommandLineEnum.CmdKey_AcctID] }.HasAccountId);
        }

        [Fact]
        public void CorruptSettingsFile_IsBackedUpAndReset()
        {
            string dir = Path.Combine(Path.GetTempPath(), "OMSGateway.Startup." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var dfh = new DataFileHelper(new LoggerConfiguration().CreateLogger());
                string file = Path.Combine(dir, "setting.json");
                File.WriteAllText(file, "{\"GatewayName\": \"half writ");

                Assert.ThrowsAny<Exception>(() => dfh.LoadJson<UserSettings>(file));
                dfh.Move(file, Path.Combine(dir, $"{DateTimeHelper.ToStringShort(DateTime.Now)}_setting.json"));
                dfh.Save(file, new UserSettings());

                Assert.Equal(2, dfh.LoadJson<UserSettings>(file).UpdateInterval);
                string backup = Directory.GetFiles(dir).Single(f => f != file);
                Assert.EndsWith("_setting.json", backup);
                Assert.Equal("{\"GatewayName\": \"half writ", File.ReadAllText(backup));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
