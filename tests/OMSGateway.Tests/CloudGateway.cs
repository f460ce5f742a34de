using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Mivatix.GRPC;
using Mivatix.Utility.Model.gRPC.Utilities;
using Newtonsoft.Json.Linq;
using OMSGateway.Model;
using OMSGateway.Model.Azure;
using OMSGateway.Model.Data;
using OMSGateway.Model.Session;
using OMSGateway.Model.Utility;
using OMSGateway.View.ViewModel;
using Serilog;
using Xunit;

namespace OMSGateway.Tests
{
    [CollectionDefinition("Gateway")]
    public class GatewayCollection : ICollectionFixture<CloudGateway> { }

    /// <summary>
    /// OMSGateway as AppInit and MainWindowInit join it (GlobalInstance's own factories and task
    /// loops; AppInit itself needs WPF resources), paired at the activation stand-in, linked to the
    /// IoT hub stand-in, with a lanlaLia-like gRPC client connected from 127.0.0.1.
    /// </summary>
    public sealed class CloudGateway : IDisposable
    {
        internal const string LocalIP = "127.0.0.1";
        internal const string TickedDevice = "10.0.0.1";
        internal const string UntickedDevice = "10.0.0.2";
        internal readonly string Dir = Path.Combine(Path.GetTempPath(), "OMSGateway.Tests." + Guid.NewGuid().ToString("N"));
        internal readonly string Guid_ = Guid.NewGuid().ToString();
        internal readonly StandIns StandIns = new StandIns();
        internal readonly ILogger Logger = new LoggerConfiguration().CreateLogger();
        internal readonly AzureClientDpsConnectionInfo Credentials;
        internal GlobalInstance G => GlobalInstance.I;
        private readonly Channel _channel;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        internal Task Link { get; private set; }
        /// <summary>The OMSC token the lanlaLia-like client holds and hands on in its licence reply.</summary>
        internal volatile string OmscToken;
        /// <summary>
        /// The licence lanlaLia hands on when it has none, as HybridGatewayCtrl serializes it: the
        /// OAM stand-in refuses every licence, so no test grants the gateway one.
        /// </summary>
        internal const string Licence = "null";
        internal int LicenceRequests;

        public CloudGateway()
        {
            Directory.CreateDirectory(Dir);
            // Settings files are saved under relative names, as in the working directory App sets.
            Directory.SetCurrentDirectory(Dir);
            StandIns.StartCloud();
            StandIns.StartOmsc();
            OmscToken = StandIns.OmscLogin();

            var registryVM = new RegistryVM(Dir, Guid_, "acct-1", "owner@example.com");
            G.TheRegistryVM = registryVM;
            G.TheUserSettingsVM = new UserSettingsVM(new UserSettings(), Logger);
            var ldsVM = new LocalDeviceSettingVM(new LocalDeviceSettings());
            ldsVM.GetDeviceSettingVM(LocalIP, TickedDevice).Val = true;
            G.LdsVM = ldsVM;

            var code = StandIns.IssuePairCode();
            Assert.True(AzureClientHelper.TryDecryptKey(Logger, code.PairCode, out var decrypted));
            var activated = AzureClientHelper.Activate(G.TheUserSettingsVM.AzureActivateUrl, Guid_, "gateway", decrypted, registryVM.InitAccountId).Result;
            Assert.True(activated.IsSuccess);
            Credentials = new AzureClientDpsConnectionInfo { RegistrationId = activated.RegistrationId, PrimaryKey = activated.PrimaryKey, ScopeId = activated.ScopeId };

            var lim = new LocalInfoManager(G.CreateLogger("LocalInfoManager"), ldsVM);
            Set(nameof(G.Lim), lim);
            var sms = (SessionManagers)Call("CreateSessionManagers", G.CreateLogger("SessionManagers"), ldsVM, registryVM, new CurrentTimeManager(Logger), null);
            Set(nameof(G.Sms), sms);
            var lsh = (Model.gRPC.LocalServerHelper)Call("CreateGRpcServer", registryVM, G.Dfh, lim, sms);
            Set(nameof(G.Lsh), lsh);
            Set(nameof(G.Ach), Call("CreateAzureHelper", G.Dfh, G.TheAzureInfoVM, sms, new Func<DateTime, string>(G.ConvertToString)));
            int port = FreePort();
            lsh.StartServer(port, G.CreateLogger("LocalServerHelper"), G.TheTaskManager, true);
            Call("CreateTasks", G.TheTaskManager, ldsVM, G.TheUserSettingsVM, registryVM, lim, sms, G.Ach);

            _channel = new Channel(LocalIP, port, ChannelCredentials.Insecure);
            Task.Run(() => RunLanlaLia(_channel, _cts.Token));
            EnsureLink();
        }

        /// <summary>
        /// The AzureConnection loop's ConnectAzure with the activated credentials. Its first step,
        /// reading them back from the settings, cannot run under Mono: DataProtectionHelper keys them
        /// to the board serial read through WMI, which Mono lacks, so it stores and reads "".
        /// The rest is done as ConnectAzure does it, so CancelConnection reaches this client.
        /// </summary>
        internal void EnsureLink()
        {
            if (Link != null && !Link.IsCompleted) return;
            var ach = G.Ach;
            var setting = new CustomAzureClientSettingByDps(Credentials.RegistrationId, Credentials.PrimaryKey, G.TheUserSettingsVM.AzureDpsEndpoint, Credentials.ScopeId);
            var client = ach.CreateGetClient(setting);
            SetOn(ach, nameof(ach.AzureConnecting), true);
            SetOn(ach, "AzureIoTClient", client);
            Link = client.RunConnection().ContinueWith(t =>
            {
                SetOn(ach, "AzureIoTClient", null);
                SetOn(ach, nameof(ach.AzureConnecting), false);
                return t;
            }).Unwrap();
            WaitFor(() => G.TheAzureInfoVM.ConnectionStatus == CusAzureConnectionStatus.Connected, "the link did not connect");
        }

        /// <summary>Queues a cloud-to-device message at the hub; returns its message id.</summary>
        internal string PostToGateway(string json)
        {
            string id = Guid.NewGuid().ToString();
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, StandIns.HubBase + "service/devices/" + Guid_ + "/messages")
            {
                Content = new System.Net.Http.StringContent(json, Encoding.UTF8, "application/json"),
            };
            request.Headers.Add("message-id", id);
            StandIns.Http.SendAsync(request).Result.EnsureSuccessStatusCode();
            return id;
        }

        /// <summary>Waits (bounded) for a device-to-cloud message the hub kept that matches.</summary>
        internal JObject WaitForEvent(Func<JObject, bool> match, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < until)
            {
                var events = JArray.Parse(StandIns.Http.GetStringAsync(StandIns.HubBase + "service/devices/" + Guid_ + "/events").Result);
                var found = events.Select(e => JObject.Parse((string)e["body"])).FirstOrDefault(match);
                if (found != null) return found;
                Thread.Sleep(200);
            }
            throw new TimeoutException("no such message reached the hub");
        }

        internal static void WaitFor(Func<bool> condition, string what, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, what);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Answers like lanlaLia's HybridGatewayCtrl: the k2 challenge, GM0 with one status per
        /// device, Exec with one result per device it was sent, GetLicense with no licence and its
        /// OMSC token (signing in again when the gateway says OMSC rejected that token); nothing else.
        /// </summary>
        private async Task RunLanlaLia(Channel channel, CancellationToken ct)
        {
            string connID = Guid.NewGuid().ToString();
            var client = new gRpcGatewayService.gRpcGatewayServiceClient(channel.Intercept(new AuthorizationHeaderInterceptor(connID)));
            using (var call = client.BiDirStreaming(cancellationToken: ct))
            {
                while (await call.ResponseStream.MoveNext(ct))
                {
                    var request = call.ResponseStream.Current;
                    var reply = new StreamToGateway { CurrTimetag = DateTime.UtcNow.ToString(), LMsgId = Guid.NewGuid().ToString(), GMsgId = request.GMsgId };
                    if (request.Command == FromGatewayCommand.CheckConnection.ToString())
                    {
                        reply.Command = ToGatewayCommand.CheckConnection_R.ToString();
                        reply.Connection = new StgCheckConnection { Key = Md5(request.Connection.Key + "*" + connID) };
                    }
                    else if (request.Command == FromGatewayCommand.GM0_Request.ToString())
                    {
                        reply.Command = ToGatewayCommand.GM0_Response.ToString();
                        reply.Gm0Pack = new StgGM0_Pack();
                        foreach (var ip in new[] { TickedDevice, UntickedDevice })
                            reply.Gm0Pack.JsonRslts.Add(new StgRsltInfo { DeviceIp = ip, JsonRslt = new JObject { ["DeviceIP"] = ip, ["Power"] = "1" }.ToString() });
                    }
                    else if (request.Command == FromGatewayCommand.Exec_Request.ToString())
                    {
                        reply.Command = ToGatewayCommand.Exec_Response.ToString();
                        reply.ExecPack = new StgExec_Pack();
                        foreach (var ip in request.ExecPack.DeviceIp)
                            reply.ExecPack.JsonRslts.Add(new StgRsltInfo { DeviceIp = ip, JsonRslt = new JObject { ["DeviceIP"] = ip, ["Exec"] = request.ExecPack.ExecJson, ["Result"] = "OK" }.ToString() });
                    }
                    else if (request.Command == FromGatewayCommand.GetLicense.ToString())
                    {
                        Interlocked.Increment(ref LicenceRequests);
                        if (request.LicensePack?.RejectedToken == OmscToken) OmscToken = StandIns.OmscLogin();
                        reply.Command = ToGatewayCommand.GetLicenese_R.ToString();
                        reply.LicenseInfo = new StgLicenseInfo { JsonRaw = Licence, OmscToken = OmscToken };
                    }
                    else
                    {
                        continue;
                    }
                    await call.RequestStream.WriteAsync(reply);
                }
            }
        }

        private static string Md5(string s)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(s)));
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        private object Call(string method, params object[] args) => typeof(GlobalInstance).GetMethod(method, All).Invoke(G, args);
        private void Set(string property, object value) => SetOn(G, property, value);
        private static void SetOn(object target, string property, object value) => target.GetType().GetProperty(property, All).SetValue(target, value);

        public void Dispose()
        {
            _cts.Cancel();
            G.Ach?.CancelConnection();
            _channel.ShutdownAsync().Wait(TimeSpan.FromSeconds(5));
            StandIns.Dispose();
            try { Directory.Delete(Dir, true); } catch (Exception) { }
        }
    }
}
