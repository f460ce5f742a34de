using Google.Protobuf;
using Mivatix.GRPC;
using Mivatix.Utility.Model.gRPC.Utilities;
using Xunit;

namespace Mivatix.Utility.Tests
{
    /// <summary>
    /// The messages lanlaLia and OMSGateway exchange over the local gRPC stream.
    /// </summary>
    public class GatewayMessageTests
    {
        [Fact]
        public void StreamToGatewaySurvivesSerializationWithEveryPayload()
        {
            var exchange = new StgExchange_Pack();
            exchange.ExchangeInfo.Add(new StgExchange_Info { GrpcDeviceStatus = "PowerON", DeviceIp = "10.0.0.1", DeviceName = "P1", DeviceSn = "SN1" });
            exchange.JsonRslts.Add(new StgRsltInfo { DeviceIp = "10.0.0.1", JsonRslt = "{}" });
            var gm0 = new StgGM0_Pack { IsSuccess = true, ErrorCode = "0" };
            gm0.JsonRslts.Add(new StgRsltInfo { DeviceIp = "10.0.0.2", JsonRslt = "{\"a\":1}" });
            var exec = new StgExec_Pack { IsSuccess = false, ErrorCode = "3" };

            var cases = new[]
            {
                new StreamToGateway { Connection = new StgCheckConnection { Key = "k" } },
                new StreamToGateway { InfoPack = new StgLocalInfoPack { Ip = "127.0.0.2", Name = "pc" } },
                new StreamToGateway { ExchangeInfoRPack = exchange },
                new StreamToGateway { LicenseInfo = new StgLicenseInfo { OmscToken = "t", JsonRaw = "{\"data\":{}}" } },
                new StreamToGateway { Gm0Pack = gm0 },
                new StreamToGateway { ExecPack = exec },
            };
            foreach (var stg in cases)
            {
                stg.CurrTimetag = "2026-01-01 00:00:00";
                stg.GMsgId = "g";
                stg.LMsgId = "l";
                stg.Command = "c";
                var back = StreamToGateway.Parser.ParseFrom(stg.ToByteArray());
                Assert.Equal(stg, back);
                Assert.Equal(stg.DataCase, back.DataCase);
            }
        }

        [Fact]
        public void StreamFromGatewaySurvivesSerializationWithEveryPayload()
        {
            var exchange = new SfgExchangeInfo_Pack();
            exchange.Devices.Add(new SfgExchangeInfo_PackDevice { DeviceIp = "10.0.0.1", RoutingEnable = true });
            var gm0 = new SfgGM0_Pack();
            gm0.DeviceIp.Add("10.0.0.1");
            var exec = new SfgExec_Pack { ExecJson = "{\"Power\":\"1\"}" };
            exec.DeviceIp.Add("10.0.0.2");

            var cases = new[]
            {
                new StreamFromGateway { Connection = new SfgCheckConnection { Key = "k" } },
                new StreamFromGateway { ConnectionErrorPack = new SfgConnectionError_Pack { ErrorType = "BadK2", Message = "m" } },
                new StreamFromGateway { ExchangeInfoPack = exchange },
                new StreamFromGateway { LicensePack = new SfgLicense_Pack { Tag = "t", RejectedToken = "r" } },
                new StreamFromGateway { Gm0Pack = gm0 },
                new StreamFromGateway { ExecPack = exec },
            };
            foreach (var sfg in cases)
            {
                sfg.CurrTimetag = "2026-01-01 00:00:00";
                sfg.GMsgId = "g";
                sfg.Command = "c";
                var back = StreamFromGateway.Parser.ParseFrom(sfg.ToByteArray());
                Assert.Equal(sfg, back);
                Assert.Equal(sfg.DataCase, back.DataCase);
            }
        }

        [Fact]
        public void CommandMustCarryItsPayload()
        {
            var gm0 = new StreamToGateway { Command = ToGatewayCommand.GM0_Response.EnumToStr(), Gm0Pack = new StgGM0_Pack() };
            var wrongPack = new StreamToGateway { Command = ToGatewayCommand.GM0_Response.EnumToStr(), ExecPack = new StgExec_Pack() };
            var unknown = new StreamToGateway { Command = "Nothing", Gm0Pack = new StgGM0_Pack() };
            var exchange = new StreamFromGateway { Command = FromGatewayCommand.ExchangeInfo.EnumToStr() };

            Assert.True(gm0.IsValid(out _));
            Assert.False(wrongPack.IsValid(out _));
            Assert.False(unknown.IsValid(out _));
            Assert.False(exchange.IsValid(out string errMsg));
            Assert.Equal("ExchangeInfo data is not found", errMsg);
        }
    }
}
