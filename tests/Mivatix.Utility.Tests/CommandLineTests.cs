using Mivatix.Utility.Model;
using Xunit;

namespace Mivatix.Utility.Tests
{
    /// <summary>
    /// The launch arguments lanlaLia builds for OMSGateway and the stdin commands it sends later.
    /// </summary>
    public class CommandLineTests
    {
        [Fact]
        public void CreatedCommandLineParsesBack()
        {
            string cmdLine = string.Join(" ",
                HybridGatewayCommandLineHelper.CreateVisibilityCmdLine(false),
                HybridGatewayCommandLineHelper.CreateChangeLanguageCmdLine("zh-TW"),
                HybridGatewayCommandLineHelper.CreateAccountIDCmdLine("12345678"),
                HybridGatewayCommandLineHelper.CreateAccountEmailCmdLine("user@example.com"),
                HybridGatewayCommandLineHelper.CreateClosCmdLine());

            var args = HybridGatewayCommandLineHelper.TryParse(cmdLine);

            Assert.Equal(5, args.Count);
            Assert.Equal("hide", args[HybridGatewayCommandLineEnum.CmdKey_Visibility]);
            Assert.Equal("zh-TW", args[HybridGatewayCommandLineEnum.CmdKey_Language]);
            Assert.Equal("12345678", args[HybridGatewayCommandLineEnum.CmdKey_AcctID]);
            Assert.Equal("user@example.com", args[HybridGatewayCommandLineEnum.CmdKey_AcctEmail]);
            Assert.True(args.ContainsKey(HybridGatewayCommandLineEnum.CmdKey_Close));
        }

        [Fact]
        public void UnknownTokensAndBadValuesAreRejected()
        {
            // The other version's tokens, a bad visibility value and a key with no value.
            var args = HybridGatewayCommandLineHelper.TryParse("-lang zh-TW -acct_id 1 -visibility maybe show -acctID");

            Assert.Empty(args);
        }
    }
}
