/*
 * Exercises the Modbus client against an in-process device stub served on loopback TCP. Each test
 * starts a stub through Device(), builds a PortItem from an XML Port element aimed at the stub's
 * port, then sends requests and checks either the reply bytes or the stub's registers. The shared
 * dev field marks the requesting device as TCP for every call.
 */
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using KIWIMonitor.Modbus;
using KIWIMonitor.StationElements;
using Xunit;
using Client = KIWIMonitor.ModbusClient.ModbusClient;

namespace KIWIMonitor.Tests
{
    public class ModbusTcpTests
    {
        readonly DeviceItem dev = new DeviceItem { IsTCP = true };

        static ModbusDevice.Device Device()
        {
            // Unit address 1, matching the unit passed in every request below.
            var d = new ModbusDevice.Device(1, 0);
            // Port 0 lets the system pick a free port; tests read it back through TcpPort.
            d.ServeTcp("127.0.0.1", 0);
            return d;
        }

        /// <summary>
        /// The extra attributes are spliced inside the element, so callers add the port numbers and
        /// any fallback endpoint.
        /// </summary>
        static PortItem Port(string attrs) => new PortItem(XElement.Parse("<Port Protocol=\"TCP\" Group=\"2\" URL=\"127.0.0.1\" " + attrs + " />"));

        [Fact]
        public void ReadsWritesAndReconnectsAfterADroppedConnection()
        {
            var device = Device();
            var port = Port($"TCPPort=\"{device.TcpPort}\"");
            var client = new Client();
            device.Registers[0x100] = 42;
            // Skipping the seven-byte MBAP header leaves function 3, byte count 2 and the register
            // value 42 as high and low bytes.
            Assert.Equal(new byte[] { 3, 2, 0, 42 }, client.SendRequestTCP(dev, port, 1, MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 1).Skip(7));
            Assert.NotNull(client.SendRequestTCP(dev, port, 1, MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x101, 1, new ushort[] { 9 }));
            Assert.NotNull(client.SendRequestTCP(dev, port, 1, MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 0x102, 2, new ushort[] { 10, 11 }));
            Assert.Equal(new ushort[] { 9, 10, 11 }, device.Registers.Skip(0x101).Take(3));
            // a function-65 frame carries its subfunction
            Assert.Equal(new byte[] { 65, 7, 0, 0 }, new Modbus.Modbus().GenerateRequestTCP(1, MB_Functions.MB_USER_FUNCTION_65, 7, 0).Skip(7));
            // the TU password goes over TCP for a TCP device
            Exchange.modbusClient = client;
            dev.portref = port;
            // The assertion below shows that access is granted by writing 1 into the given
            // register through the shared client.
            Assert.True(client.TrySetAccessToReg(dev, 0x104));
            Assert.Equal(1, device.Registers[0x104]);

            // Dropping the stub's connections leaves the port's client stale.
            device.DropClients();
            Thread.Sleep(200);
            device.Registers[0x100] = 43;
            byte[] again = null;
            // Up to four attempts, because a request on the dropped connection can come back null
            // before a new one is made.
            for (int i = 0; i < 4 && again == null; i++)
                again = client.SendRequestTCP(dev, port, 1, MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 1);
            // Index 10 is the low byte of the first register: seven header bytes, function, byte
            // count, then the high byte.
            Assert.Equal(43, again[10]);

            // a client found closed while the port still counts as open is made anew
            port.client.Close();
            Assert.NotNull(client.SendRequestTCP(dev, port, 1, MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 1));

            // StopMonitoring closes the client; the next request (a new start, the port test) connects anew
            port.client.Close();
            port.OpenStateExchange = false;
            Assert.NotNull(client.SendRequestTCP(dev, port, 1, MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 1));
        }

        [Fact]
        public void ConnectsToTheFallbackEndpointWhenThePrimaryIsDown()
        {
            var device = Device();
            // Binding and then stopping a listener yields a port with nothing listening, so the
            // primary connect is refused.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int down = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var port = Port($"TCPPort=\"{down}\" IsTCPExt=\"true\" TCPPortExt=\"{device.TcpPort}\" URLExt=\"127.0.0.1\"");
            device.Registers[0x100] = 5;
            Assert.Equal(5, new Client().SendRequestTCP(dev, port, 1, MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 1)[10]);
        }

        [Fact]
        public async Task AClosedSerialPortOrABadRequestTextGivesNullAndLeavesTheSharedClientFree()
        {
            var device = Device();
            var client = new Client();
            var tcp = Port($"TCPPort=\"{device.TcpPort}\"");
            var rtu = new PortItem(XElement.Parse("<Port Protocol=\"RTU\" Group=\"1\" Port=\"/dev/null\" BaudRate=\"9600\" Check=\"0\" StopBits=\"1\" ScanRate=\"500\" />"));
            var run = Task.Run(() =>
            {
                // Each null case must release the client, or the final TCP request would block.
                Assert.Null(client.SendRequest(new DeviceItem(), rtu, 1, MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 1));
                Assert.Null(client.SendRequestManual(new DeviceItem(), rtu, 1, "0301000001"));
                // a request text that is not hex gives null and frees the line too
                Assert.Null(client.SendRequestManual(new DeviceItem(), rtu, 1, "03XX"));
                Assert.Null(client.SendRequestTCP(dev, tcp, 1, MB_Functions.MB_NOT_A_FUNCTION, 0, 0, null, true, "03XX"));
                return client.SendRequestTCP(dev, tcp, 1, MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 1);
            });
            // The five-second delay bounds that wait: if the client stayed held, the delay would
            // win and the test would fail instead of hanging.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(5000)));
            Assert.NotNull(await run);
        }
    }
}
