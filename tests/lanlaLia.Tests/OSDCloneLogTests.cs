using System;
using System.IO;
using System.Linq;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.ViewModel;
using Newtonsoft.Json;
using Xunit;

namespace lanlaLia.Tests
{
    /// <summary>
    /// The OSD clone log (OSDConfig\OSDCloneLog.json under the working folder), which the OSD
    /// clone dialogs list through OSDFileHelper and write through SaveLog. OSDFileHelper's own
    /// loads (LoadAllLog(""), GetLogList) find no file under Mono: File.Exists ignores MONO_IOMAP
    /// for the "\" in the default path, so the test loads the log by the platform's path.
    /// </summary>
    public class OSDCloneLogTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "lanlaLia.Tests." + Guid.NewGuid().ToString("N"));
        private readonly string _workingFolder = Environment.CurrentDirectory;

        public OSDCloneLogTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, OSDFileHelper.DefaultFolderName));
            Environment.CurrentDirectory = _folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _workingFolder;
            Directory.Delete(_folder, true);
        }

        private static OSDLogModel Entry(string id)
        {
            return new OSDLogModel() { LogID = id, DeviceName = "Projector " + id, CreatorName = "alice", FinishTime = DateTime.Now };
        }

        [Fact]
        public void ALoadedEntrySavedAgainIsStoredOnce()
        {
            string logFile = Path.Combine(OSDFileHelper.DefaultFolderName, "OSDCloneLog.json");
            File.WriteAllText(logFile, JsonConvert.SerializeObject(new[] { Entry("1"), Entry("2") }));
            var helper = new OSDFileHelper();
            OSDLogVM loaded = helper.LoadAllLog(logFile).Single(vm => vm.LogID == "2");

            Assert.True(helper.SaveLog(loaded));

            OSDLogModel[] stored = JsonConvert.DeserializeObject<OSDLogModel[]>(File.ReadAllText(logFile));
            Assert.Equal(new[] { "2", "1" }, stored.Select(m => m.LogID));
        }
    }
}
