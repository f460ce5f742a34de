using System;
using System.IO;
using System.Linq;
using Mivatix.Utility.Model.Utility;
using OMSGateway.Model.Data;
using OMSGateway.Model.Utility;
using Serilog;
using Xunit;

namespace OMSGateway.Tests
{
    /// <summary>
    /// What App (a WPF Application, not loadable under Mono) does at start, through the classes
    /// it calls: a corrupt settings file backed up and reset as SetUserSetting and
    /// TryGetUserSetting do it.
    /// </summary>
    public class StartupTests
    {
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
