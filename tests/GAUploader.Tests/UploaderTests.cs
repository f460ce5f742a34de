using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace GAUploader.Tests
{
    /// <summary>
    /// Pipes events into the built GAUploader.exe, run from a temp copy of its folder whose
    /// GAUploader.exe.config points every endpoint at the built AnalyticsCollector on a free loopback port.
    /// </summary>
    public class UploaderTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "GAUploader.Tests." + Guid.NewGuid().ToString("N"));
        private readonly List<Process> processes = new List<Process>();

        [Fact]
        public void EventsReachGaAndTheSiteOfTheirLanguageUntilInputEnds()
        {
            Directory.CreateDirectory(dir);
            foreach (var file in Directory.GetFiles(Built("003_dotnetfbdata")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string site = "http://127.0.0.1:" + port + "/";
            string configPath = Path.Combine(dir, "GAUploader.exe.config");
            var config = XDocument.Load(configPath);
            var settings = config.Root.Element("appSettings").Elements("add").ToDictionary(e => (string)e.Attribute("key"));
            settings["GACollectUrl"].SetAttributeValue("value", site + "mp/collect?measurement_id=M&api_secret=S");
            settings["AppInsightsConnectionString"].SetAttributeValue("value", "InstrumentationKey=KEY;IngestionEndpoint=" + site + "default/");
            settings["AppInsightsConnectionStringCN"].SetAttributeValue("value", "InstrumentationKey=CN_KEY;IngestionEndpoint=" + site + "cn/");
            config.Save(configPath);

            var received = new BlockingCollection<string>();
            var collector = Start(Path.Combine(Built(Path.Combine("stubs", "AnalyticsCollector")), "AnalyticsCollector.exe"), port.ToString());
            collector.OutputDataReceived += (s, e) => { if (e.Data != null) received.Add(e.Data); };
            collector.BeginOutputReadLine();
            Assert.True(received.TryTake(out _, 10000), "collector did not start");

            var uploader = Start(Path.Combine(dir, "GAUploader.exe"), "");
            uploader.BeginOutputReadLine();
            uploader.StandardInput.WriteLine("{\"name\":\"ev_en\",\"params\":{\"k\":\"1\"},\"lang_name\":\"en-US\",\"timestamp_utc\":1}");
            uploader.StandardInput.WriteLine("{not json");
            uploader.StandardInput.WriteLine("{\"name\":\"ev_cn\",\"params\":{\"k\":\"2\"},\"lang_name\":\"zh-CN\",\"timestamp_utc\":2}");
            uploader.StandardInput.Flush();

            var lines = new List<string>();
            while (lines.Count < 4 && received.TryTake(out var line, 20000))
                lines.Add(line);
            Assert.False(uploader.HasExited);
            uploader.StandardInput.Close();
            Assert.True(uploader.WaitForExit(20000), "uploader did not end when its input closed");

            var ga = lines.Where(l => l.StartsWith("GA " + site + "mp/collect")).ToList();
            Assert.Equal(2, ga.Count);
            Assert.Contains("event=ev_en params={\"k\":\"1\"}", ga[0]);
            Assert.Contains("event=ev_cn params={\"k\":\"2\"}", ga[1]);
            Assert.Single(ga.Select(l => Regex.Match(l, "app_instance_id=([0-9a-f]{32}) ").Groups[1].Value).Distinct(), id => id != "");
            Assert.Contains(lines, l => l.StartsWith("AppInsights " + site + "default/v2/track iKey=KEY event=ev_en params={\"k\":\"1\"}"));
            Assert.Contains(lines, l => l.StartsWith("AppInsights " + site + "cn/v2/track iKey=CN_KEY event=ev_cn params={\"k\":\"2\"}"));
        }

        private static string Built(string project)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            string configuration = Path.GetFileName(Path.GetDirectoryName(baseDir));
            return Path.Combine(baseDir, "..", "..", "..", "..", "..", project, "bin", configuration, "net48");
        }

        private Process Start(string file, string args)
        {
            var process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            processes.Add(process);
            return process;
        }

        public void Dispose()
        {
            foreach (var process in processes)
            {
                if (!process.HasExited) process.Kill();
            }
            try { Directory.Delete(dir, true); } catch (Exception) { }
        }
    }
}
