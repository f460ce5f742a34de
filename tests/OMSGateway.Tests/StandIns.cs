using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
        internal const string OmscBase = "http://127.0.0.1:18743/";
        internal const string OamBase = "http://127.0.0.1:18744/";
        /// <summary>Devices of the OMSC company: 100 added on OMSC, 5 from elsewhere (two pages of the gateway's query).</summary>
        internal static readonly string[] OmscDevices = Enumerable.Range(1, 105).Select(i => $"SN-{i:000}:P{i}:{(i <= 100 ? "OMSC" : "Local")}").ToArray();
        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly List<Process> _processes = new List<Process>();

        internal Process Start(string name, string args)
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
            return process;
        }

        internal void StartCloud()
        {
            Start("IoTHub", $"--port 18742 --scope {Scope} --key {GroupKey}");
            Start("GatewayActivation", $"--port 18741 --scope {Scope} --key {GroupKey}");
        }

        /// <summary>
        /// The OMSC web API stand-in (and the OAM one it checks sign-ins at).
        /// </summary>
        internal void StartOmsc()
        {
            Start("OamServer", "--port 18744 --user owner@example.com:secret:admin");
            Start("OmscApi", "--port 18743 --oam " + OamBase + string.Concat(OmscDevices.Select(d => " --device " + d)));
        }

        /// <summary>
        /// Signs in at OAM and with its code at OMSC, as lanlaLia does; returns the OMSC token.
        /// </summary>
        internal static string OmscLogin()
        {
            using (var noRedirect = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var signIn = noRedirect.PostAsync(OamBase + "auth/signIn", new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = "owner@example.com", ["password"] = "secret" })).Result;
                string code = signIn.Headers.Location.Query.Split('&').Single(p => p.StartsWith("code=")).Substring(5);
                var login = Http.PostAsync(OmscBase + "Anonymous/OAMLogin", new StringContent(new JObject { ["OAMCode"] = code }.ToString(), System.Text.Encoding.UTF8, "application/json")).Result;
                return (string)JObject.Parse(login.Content.ReadAsStringAsync().Result)["data"]["token"];
            }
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
