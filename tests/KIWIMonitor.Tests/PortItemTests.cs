/*
 * Parses one port element for each protocol and checks that each PortItem takes its own
 * attributes. Only the RTU port gets a serial port object; the web and TCP ports leave it null.
 */
using System.Linq;
using System.Xml.Linq;
using KIWIMonitor.StationElements;
using Xunit;

namespace KIWIMonitor.Tests
{
    public class PortItemTests
    {
        [Fact]
        public void ReadsEachProtocolFromTheProjectsPorts()
        {
            // Attribute order differs between elements, so values must be read by name.
            var ports = XElement.Parse(@"<PortList>
  <Port Protocol=""RTU"" Group=""1"" Port=""COM3"" BaudRate=""19200"" Check=""2"" StopBits=""2"" ScanRate=""700"" />
  <Port Protocol=""WEB"" Group=""2"" URL=""http://127.0.0.1:8080/"" Login=""op@example"" Password=""secret"" />
  <Port Protocol=""TCP"" Group=""3"" TCPPort=""5020"" URL=""127.0.0.1"" IsTCPExt=""true"" TCPPortExt=""5021"" URLExt=""127.0.0.2"" />
</PortList>").Descendants("Port").Select(e => new PortItem(e)).ToArray();

            var (rtu, web, tcp) = (ports[0], ports[1], ports[2]);
            Assert.True(rtu.IsRTU && !rtu.IsTCP && !rtu.IsWEB);
            // Each number is parsed from its attribute text: Group, BaudRate, Check, StopBits and
            // ScanRate.
            Assert.Equal((1, "COM3", 19200, 2, 2, 700), (rtu.Group, rtu.Port, rtu.BaudRate, rtu.Check, rtu.StopBits, rtu.ScanRate));
            Assert.NotNull(rtu.serialport);

            Assert.True(web.IsWEB);
            Assert.Equal((2, "http://127.0.0.1:8080/", "op@example", "secret"), (web.Group, web.URL, web.Login, web.Password));
            Assert.Null(web.serialport);

            Assert.True(tcp.IsTCP);
            // The extended TCP endpoint is parsed alongside the main one; IsTCPExt comes from the
            // "true" text.
            Assert.Equal((3, "127.0.0.1", 5020, true, "127.0.0.2", 5021), (tcp.Group, tcp.URL, tcp.TCPPort, tcp.IsTCPExt, tcp.URLExt, tcp.TCPPortExt));
            Assert.Null(tcp.serialport);
        }
    }
}
