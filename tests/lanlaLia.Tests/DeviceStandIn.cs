using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

// The clients block thread-pool threads while they wait for replies; run one test at a time so
// no test's timeout runs out waiting for a free thread.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace lanlaLia.Tests
{
    /// <summary>
    /// One device stand-in of stubs/ (Projector, ViosoStation) run as a process on its own
    /// loopback address; it is killed when disposed.
    /// </summary>
    internal sealed class DeviceStandIn : IDisposable
    {
        private readonly Process _process;

        internal DeviceStandIn(string name, string args)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            string configuration = Path.GetFileName(Path.GetDirectoryName(baseDir));
            string exe = Path.Combine(baseDir, "..", "..", "..", "..", "..", "stubs", name, "bin", configuration, "net48", name + ".exe");
            _process = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true });
            var ready = new ManualResetEventSlim();
            _process.OutputDataReceived += (s, e) => { if (e.Data == "Ready") ready.Set(); };
            _process.BeginOutputReadLine();
            if (!ready.Wait(TimeSpan.FromSeconds(20)))
            {
                Dispose();
                throw new TimeoutException(name + " " + args + " did not start");
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill();
            _process.WaitForExit(10000);
            _process.Dispose();
        }
    }
}
