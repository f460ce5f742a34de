using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace OMSGateway.Tests
{
    /// <summary>
    /// The stand-in servers of stubs/, run from their build output on the loopback ports that the
    /// test App.config points OMSGateway at; each is ended when the owner is disposed.
    /// </summary>
    internal sealed class StandIns : IDisposable
    {
        internal const string Scope = "0ne00TEST";
        internal static readonly string GroupKey = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("enrollment-group-key-of-the-test"));
        internal const string ActivationBase = "http://127.0.0.1:18741/";
        internal const string HubBase = "http://127.0.0.1:18742/";
        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly List<Process> _processes = new List<Process>();

        internal void Start(string name, string args)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            string configuration = Path.GetFileName(Path.GetDirectoryName(baseDir));
            string exe = Path.Combine(baseDir, "..", "..", "..", "..", "..", "stubs", name, "bin", configuration, "net48", name + ".exe");
            var process = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true });
            _processes.Add(process);
            var ready = new ManualResetEventSlim();
            process.OutputDataReceived += (s, e) => { if (e.Data == "Ready") ready.Set(); };
            process.BeginOutputReadLine();
            if (!ready.Wait(TimeSpan.FromSeconds(20))) throw new TimeoutException(name + " did not start");
        }

        internal void StartCloud()
        {
            Start("IoTHub", $"--port 18742 --scope {Scope} --key {GroupKey}");
            Start("GatewayActivation", $"--port 18741 --scope {Scope} --key {GroupKey}");
        }

        /// <summary>
        /// A pairing code issued by the activation stand-in: (plain code, pair code for this window).
        /// </summary>
        internal static (string Plain, string PairCode) IssuePairCode()
        {
            var json = JObject.Parse(Http.GetStringAsync(ActivationBase + "PairCode").Result);
            return ((string)json["pairingCode"], (string)json["pairCode"]);
        }

        public void Dispose()
        {
            foreach (var process in _processes)
            {
                if (!process.HasExited) process.Kill();
            }
        }
    }
}
