using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace OMSProtector.Tests
{
    /// <summary>
    /// Runs the built OMSProtector.exe from a temp copy of its folder, as lanlaLia's ProtectorManager
    /// starts it. Under Mono the name check sees native process names, so the watched app is a script
    /// "&lt;app&gt;.exe" whose interpreter is a copy of /bin/sh named "&lt;app&gt;"; each start appends
    /// "&lt;pid&gt; &lt;args&gt;" to started.txt in its working folder.
    /// </summary>
    public class ProtectorTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "OMSProtector.Tests." + Guid.NewGuid().ToString("N"));
        private readonly string app = "OmsApp" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly List<Process> processes = new List<Process>();

        public ProtectorTests()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            string configuration = Path.GetFileName(Path.GetDirectoryName(baseDir));
            string built = Path.Combine(baseDir, "..", "..", "..", "..", "..", "001_OMSProtector", "bin", configuration, "net48");
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(built, "OMSProtector.exe"), Path.Combine(dir, "OMSProtector.exe"));
            File.Copy("/bin/sh", Path.Combine(dir, app));
            File.WriteAllText(Path.Combine(dir, app + ".exe"),
                "#!" + Path.Combine(dir, app) + "\necho \"$$ $*\" >> started.txt\ni=0; while [ $i -lt 60 ]; do sleep 1; i=$((i+1)); done\n");
            Assert.True(Start("chmod", "+x " + app + " " + app + ".exe", dir).WaitForExit(10000));
        }

        [Fact]
        public void AbsentAppIsStartedWithRecoveryFromProtectorFolder()
        {
            Start(Path.Combine(dir, "OMSProtector.exe"), app, Path.GetTempPath());

            Assert.True(SpinWait.SpinUntil(() => Started().Length > 0, 15000));
            Assert.EndsWith(" -recovery", Started()[0]);
        }

        [Fact]
        public void RunningAppIsNotStartedAgain()
        {
            Start(Path.Combine(dir, app + ".exe"), "first", dir);
            Assert.True(SpinWait.SpinUntil(() => Started().Length > 0, 10000));

            var protector = Start(Path.Combine(dir, "OMSProtector.exe"), app, Path.GetTempPath());
            // Covers the check at start and the next one 3 s later.
            Thread.Sleep(4500);

            Assert.False(protector.HasExited);
            Assert.Single(Started());
        }

        [Fact]
        public void NoArgumentEndsAtOnce()
        {
            var protector = Start(Path.Combine(dir, "OMSProtector.exe"), "", dir);

            Assert.True(protector.WaitForExit(10000));
        }

        private string[] Started()
        {
            string path = Path.Combine(dir, "started.txt");
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        private Process Start(string file, string args, string workingDirectory)
        {
            var process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = workingDirectory });
            processes.Add(process);
            return process;
        }

        public void Dispose()
        {
            foreach (var process in processes)
            {
                if (!process.HasExited) process.Kill();
            }
            // The apps the protector started are not our children: end them by the pid they wrote.
            foreach (var line in Started())
            {
                try { Process.GetProcessById(int.Parse(line.Split(' ')[0])).Kill(); } catch (Exception) { }
            }
            try { Directory.Delete(dir, true); } catch (Exception) { }
        }
    }
}
