using System.Collections.Generic;
using System.Linq;
using Mivatix.GRPC;
using Mivatix.Utility.Model.Azure.IoTMessages;
using Mivatix.Utility.Model.Gateway.Message;
using Mivatix.Utility.Model.gRPC.Utilities;
using Mivatix.Utility.Model.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mivatix.Utility.Tests
{
    /// <summary>
    /// Cloud requests become the StreamFromGateway packs sent to each OMSL, and the OMSL results
    /// become the response JSON for the cloud.
    /// </summary>
    public class CloudMessageTests
    {
        [Fact]
        public void GC1RequestRelaysToLocalsAndResultsComeBackAsGM1()
        {
            string json = "{\"message_no\":\"GC1\",\"message_type\":\"control\",\"sn\":\"req-1\",\"gateway\":[" +
                "{\"local_ip\":\"127.0.0.2\",\"device_ip\":[\"10.0.0.1\",\"10.0.0.2\"],\"exec\":{\"Power\":\"1\"}}," +
                "{\"local_ip\":\"127.0.0.3\",\"device_ip\":[\"10.0.0.9\"],\"exec\":{\"Mute\":\"0\"}}]}";
            string msgNo = json.CusDeserialize<IoTMsgRequestGeneral>().message_no;
            Assert.Equal(IoTMsgNo_ReqType.T1_GC1, IoTMsgNoTypeHelper.ToReq(msgNo));
            Assert.Equal(ToGatewayCommand.Exec_Response, IoTMsgNoTypeHelper.Convert(msgNo));

            var request = json.CusDeserialize<IoTMsgRequest_T1_GC1>();
            var packs = C2LMsgConverter.IoTMsgToSfg("azure-1", request, (localIP, deviceIP) => deviceIP != "10.0.0.2").ToList();

            Assert.Equal(new[] { "127.0.0.2", "127.0.0.3" }, packs.Select(p => p.LocalIP));
            StreamFromGateway sfg = packs[0].Sfg;
            Assert.Equal("Exec_Request", sfg.Command);
            Assert.Equal("azure-1", sfg.GMsgId);
            Assert.Equal(new[] { "10.0.0.1" }, sfg.ExecPack.DeviceIp);
            Assert.Equal("{\"Power\":\"1\"}", sfg.ExecPack.ExecJson);
            Assert.True(sfg.IsValid(out _));

            // The OMSL answers for two devices; the one not routed through the gateway is dropped.
            var rslts = new[]
            {
                new StgRsltInfo { DeviceIp = "10.0.0.1", JsonRslt = "{\"Power\":\"OK\"}" },
                new StgRsltInfo { DeviceIp = "10.0.0.2", JsonRslt = "{\"Power\":\"OK\"}" },
            };
            var gateways = new List<IoTMsgResponse_T1_Gateway>
            {
                new IoTMsgResponse_T1_Gateway
                {
                    local_ip = "127.0.0.2",
                    rslt = L2CMsgConverter.Create(rslts, deviceIP => deviceIP != "10.0.0.2"),
                },
            };
            var response = JObject.Parse(JsonHelper.CusSerialize(
                IoTMsgResponse_T1_GM1.CreateBasic("gw-guid", IoTMsgResponse_T1_GM1.MsgNoConvert(msgNo), gateways)));

            Assert.Equal("GM1", (string)response["message_no"]);
            Assert.Equal("gw-guid", (string)response["sn"]);
            Assert.Equal("127.0.0.2", (string)response["gateway"][0]["local_ip"]);
            Assert.Single(response["gateway"][0]["rslt"]);
            Assert.Equal("OK", (string)response["gateway"][0]["rslt"][0]["Power"]);
        }

        [Fact]
        public void GM0RequestAsksEveryLocal()
        {
            string msgNo = "{\"message_no\":\"GM0\",\"message_type\":\"monitor\",\"sn\":\"req-2\"}".CusDeserialize<IoTMsgRequestGeneral>().message_no;
            Assert.Equal(IoTMsgNo_ReqType.T0_GM0, IoTMsgNoTypeHelper.ToReq(msgNo));
            Assert.Equal(ToGatewayCommand.GM0_Response, IoTMsgNoTypeHelper.Convert(msgNo));

            var packs = C2LMsgConverter.IoTMsgToGM0Sfg("azure-2", new List<string> { "127.0.0.2", "127.0.0.3" }).ToList();

            Assert.Equal(2, packs.Count);
            Assert.All(packs, p => Assert.Equal("GM0_Request", p.Sfg.Command));
            Assert.All(packs, p => Assert.Equal(StreamFromGateway.DataOneofCase.Gm0Pack, p.Sfg.DataCase));
        }
    }
}
