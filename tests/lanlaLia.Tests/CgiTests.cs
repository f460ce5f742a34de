using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using lanlaLia.Interface;
using Xunit;

namespace lanlaLia.Tests
{
    /// <summary>
    /// CGI over HTTP (http://&lt;ip&gt;/rpc_call, port 80) as DeviceVM.CgiConnect and its status
    /// pass call CgiCtrl.
    /// </summary>
    public class CgiTests
    {
        [Fact]
        public void VersionThenAVMuteReadsBack()
        {
            using (new DeviceStandIn("Projector", "--ip 127.0.0.5 --cgi 80"))
            {
                var cgi = new CgiCtrl("127.0.0.5");
                try
                {
                    CgiResponseModel version = cgi.GetSoftwareVersionAsync().Result;
                    Assert.Equal(CgiEnumResponseCode.Success, version.ResponseCode);
                    Assert.Equal("val=1.0.0", version.RawString.Trim());

                    Assert.StartsWith("val=0", cgi.GetMuteStatus().Result.RawString);
                    Assert.Equal(CgiEnumResponseCode.Success, cgi.SetAVMute().Result.ResponseCode);
                    Assert.StartsWith("val=1", cgi.GetMuteStatus().Result.RawString);
                }
                finally
                {
                    cgi.Close();
                }
            }
        }

        [Fact]
        public void ADeviceThatDoesNotAnswerIsNotConnected()
        {
            var cgi = new CgiCtrl("127.0.0.9");
            try
            {
                Assert.NotEqual(CgiEnumResponseCode.Success, cgi.GetSoftwareVersionAsync().Result.ResponseCode);
            }
            finally
            {
                cgi.Close();
            }
        }

        [Fact]
        public void CloseLetsEveryQueuedRequestComplete()
        {
            // A device that takes the connection but never answers, so requests are still queued
            // when Close comes.
            var device = new TcpListener(IPAddress.Parse("127.0.0.12"), 80);
            device.Start();
            var cgi = new CgiCtrl("127.0.0.12");
            try
            {
                var requests = new[] { cgi.GetSoftwareVersionAsync(), cgi.GetMuteStatus(), cgi.SetAVMute(), cgi.GetMuteStatus() };
                cgi.Close();
                device.Stop(); // the running request fails at once instead of at its 5 s timeout

                Assert.True(SpinWait.SpinUntil(() => requests.All(r => r.IsCompleted), TimeSpan.FromSeconds(15)),
                    requests.Count(r => !r.IsCompleted) + " requests never completed");
            }
            finally
            {
                device.Stop();
            }
        }
    }
}
