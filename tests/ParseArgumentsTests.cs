/*
 * Runs the command-line parser, cmdParameter.ParseArguments, against a fresh Options object and
 * checks both its boolean result and the fields it fills. Parse sends Console.Out into the Output
 * buffer for the length of each call, so the error and help text the parser prints can be asserted
 * on afterwards. Each call gets a logger writing to a new temporary file.
 */
using System;
using System.IO;
using AlbeRix;
using AlbeRix.Logger;
using Xunit;

namespace Tests
{
    public class ParseArgumentsTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test case, so this buffer starts empty per
        /// test but keeps growing across several Parse calls in one test.
        /// </summary>
        private readonly StringWriter Output = new StringWriter();

        private bool Parse(Options options, params string[] args)
        {
            // The real writer is kept so the finally block can restore it even when ParseArguments
            // throws; without that, later output in the process would land in this buffer.
            TextWriter console = Console.Out;
            Console.SetOut(Output);
            try
            {
                return new cmdParameter(new FileConsole_Logger(Path.GetTempFileName())).ParseArguments(args, options);
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void SoloCommandEndsParsingAtTheFirstArgument()
        {
            Options options = new Options();
            // The trailing "/anything" would fail like "/unknown" does below if it were read, so
            // success here shows parsing stops after -listall.
            Assert.True(Parse(options, "-listall", "/anything"));
            Assert.True(options.List);
            Assert.True(options.ShowHidden);
        }

        [Fact]
        public void ConfigurationArgumentsFillOptions()
        {
            Options options = new Options();
            Assert.True(Parse(options, "/alias=NIC-01", "/name=Plant LAN", "/friendlyname=Port 1", "/address=198.51.100.20,255.255.255.0",
                "/gateway=198.51.100.1,10", "/dns=198.51.100.53,198.51.100.54", "/metric=25", "/eprotocol=ms_tcpip,ms_server",
                "/dprotocol=ms_msclient", "/tcpipreg=TcpAckFrequency#1#REG_DWORD", "/force"));

            Assert.Equal("NIC-01", options.NicAlias);
            Assert.Equal("Plant LAN", options.Name);
            Assert.Equal("Port 1", options.FriendlyName);
            Assert.False(options.EnableDHCP);
            // /address takes "ip,mask"; Assert.Single also demands exactly one entry, whose text
            // joins the two parts with a space.
            Assert.Equal("198.51.100.20 255.255.255.0", Assert.Single(options.IPs).ToString());
            // In /gateway the second comma part is the metric.
            Assert.Equal("198.51.100.1 Metric: 10", Assert.Single(options.Gateways).ToString());
            Assert.Equal(new[] { "198.51.100.53", "198.51.100.54" }, options.StaticDNS);
            Assert.Equal(25, options.IFMetric);
            // /eprotocol and /dprotocol fill one Protocols list in argument order, and Enable
            // records which switch named each protocol.
            Assert.Equal(new[] { "ms_tcpip:True", "ms_server:True", "ms_msclient:False" }, options.Protocols.ConvertAll(p => p.Name + ":" + p.Enable));
            TCPIPRegistry setting = Assert.Single(options.TCPIPRegistrySettings);
            // /tcpipreg takes "name#value#kind"; with REG_DWORD the text "1" comes back as the
            // number 1.
            Assert.Equal(1, setting.Value);
            Assert.True(options.Force);
        }

        /// <summary>
        /// Each case gives an expected message fragment, then the arguments, which params gathers
        /// from the remaining InlineData values.
        /// </summary>
        [Theory]
        [InlineData("Missing /alias", "/name=LAN")]
        [InlineData("Invalid name", "/alias=NIC-00", "/name=LAN:1")]
        [InlineData("Invalid IP address", "/alias=NIC-00", "/address=192.0.2.256,255.255.255.0")]
        [InlineData("Invalid subnet mask", "/alias=NIC-00", "/address=192.0.2.10,255.255.256.0")]
        [InlineData("Can't configure adapter", "/alias=NIC-00", "/display", "/d")]
        [InlineData("/gateway parameter requires /address", "/alias=NIC-00", "/gateway=192.0.2.1")]
        [InlineData("Metric must be in range", "/alias=NIC-00", "/metric=10000")]
        [InlineData("Invalid parameter given", "/alias=NIC-00", "/unknown")]
        [InlineData("Only use one of", "/alias=NIC-00", @"/hardwareid=PCI\VEN_8086&DEV_15B7")]
        public void RejectsInvalidArguments(string message, params string[] args)
        {
            // A rejection shows up as a false result plus printed text, not an exception.
            Assert.False(Parse(new Options(), args));
            Assert.Contains(message, Output.ToString());
        }

        [Fact]
        public void HelpListsAllCommandsOrExplainsOne()
        {
            Options options = new Options();
            Assert.True(Parse(options, "/?"));
            Assert.True(options.ShowHelp);
            Assert.Contains("/pcirootbuslocation", Output.ToString());

            // Without clearing, the second Parse would append after the full listing and
            // StartsWith would fail.
            Output.GetStringBuilder().Clear();
            // "/?" after a command name prints only that command's help.
            Assert.True(Parse(new Options(), "/metric", "/?"));
            Assert.StartsWith("/metric - set the metric of an adapter", Output.ToString());
        }
    }
}
