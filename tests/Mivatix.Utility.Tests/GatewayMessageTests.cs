using Mivatix.GRPC;
using Mivatix.Utility.Model.Gateway.Message;
using Mivatix.Utility.Model.gRPC.Utilities;
using Xunit;

namespace Mivatix.Utility.Tests
{
    /// <summary>
    /// The check OMSGateway runs on the messages of the local gRPC stream: a command passes only
    /// with its own payload, and an unknown command never.
    /// </summary>
    public class GatewayMessageTests
    {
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

        [Fact]
        public void AResponseOfAnUnknownNumberFailsTheCheck()
        {
            Assert.False(L2CMsgConverter.CheckResponse("{\"message_no\":\"GM99\",\"message_type\":\"monitor\",\"sn\":\"1\"}", out var errMsg));
            Assert.NotEmpty(errMsg);
        }
    }
}
