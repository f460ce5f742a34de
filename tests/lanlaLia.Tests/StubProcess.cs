using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace lanlaLia.Tests
{
    /// <summary>
    /// A stand-in of stubs/ run from its build output; it is ready once it prints "Ready".
    /// </summary>
    internal static class StubProcess
    {
        internal static Process Start(string name, string args)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            string configuration = Path.GetFileName(Path.GetDirectoryName(baseDir));
            string exe = Path.Combine(baseDir, "..", "..", "..", "..", "..", "stubs", name, "bin", configuration, "net48", name + ".exe");
            var process = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true });
            var ready = new ManualResetEventSlim();
            process.OutputDataReceived += (s, e) => { if (e.Data == "Ready") ready.Set(); };
            process.BeginOutputReadLine();
            if (!ready.Wait(TimeSpan.FromSeconds(20)))
            {
                process.Kill();
                throw new TimeoutException(name + " did not start");
            }
            return process;
        }
    }
}
