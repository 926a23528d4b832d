/*
 * Drives the Modbus client against ModbusDevice.Device over a socat pseudo-terminal pair and over
 * loopback TCP. RtuFixture creates the pty pair once, serves the device on one end and on an
 * OS-chosen TCP port, and opens the program's RTU port. Every test in ModbusRtuTests shares that
 * open port and the device's register table, so each test sets the registers it reads. Tests send
 * through Client and check the reply bytes or the device registers after writes. The bad-CRC test
 * makes its own pair and answers by hand.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using KIWIMonitor.Helpers;
using KIWIMonitor.Modbus;
using KIWIMonitor.StationElements;
using KIWIMonitor.Utility;
using Xunit;
using Client = KIWIMonitor.ModbusClient.ModbusClient;

namespace KIWIMonitor.Tests
{
    /// <summary>A socat pty pair: the device's end and the program's end.</summary>
    public sealed class PtyPair : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can end the process that carries both pty ends.
        /// </summary>
        readonly Process socat;
        public readonly string DevicePath, PortPath;

        public PtyPair()
        {
            // Eight random hex characters keep the link paths of separate pairs apart.
            string b = Path.Combine(Path.GetTempPath(), "kiwi-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            DevicePath = b + "-dev";
            PortPath = b + "-port";
            // link= makes symlinks at the two paths, and raw,echo=0 passes bytes unchanged with no
            // echo; the -d -d log goes to the redirected stderr.
            socat = Process.Start(new ProcessStartInfo("socat", $"-d -d pty,raw,echo=0,link={DevicePath} pty,raw,echo=0,link={PortPath}") { RedirectStandardError = true });
            // Waits up to 50 × 100 ms = 5 s for both links, without failing; if they never appear,
            // the port open below fails instead.
            for (int i = 0; i < 50 && !(File.Exists(DevicePath) && File.Exists(PortPath)); i++) Thread.Sleep(100);
        }

        /// <summary>The project's RTU port on the program's end, opened as RunMonitoring opens it.</summary>
        public PortItem OpenPort()
        {
            // Check and StopBits here are only parsed; the serial framing is set explicitly below,
            // and a later test asserts that open keeps it.
            var port = new PortItem(XElement.Parse($"<Port Protocol=\"RTU\" Group=\"1\" Port=\"{PortPath}\" BaudRate=\"115200\" Check=\"1\" StopBits=\"2\" ScanRate=\"500\" />"));
            port.serialport.PortName = port.Port;
            port.serialport.BaudRate = port.BaudRate;
            port.serialport.Parity = Parity.Even;
            port.serialport.StopBits = StopBits.Two;
            Assert.True(ComPortHelper.open(port.serialport.PortName, port.serialport, port.serialport.BaudRate));
            return port;
        }

        public void Dispose()
        {
            // Killing socat removes the pty pair; WaitForExit makes sure the process is gone
            // before the object is dropped.
            socat.Kill();
            socat.WaitForExit();
        }
    }

    /// <summary>The device stand-in (unit 1, 12 oscillograms) on a pty and on loopback TCP, and the program's ports.</summary>
    public sealed class RtuFixture : IDisposable
    {
        public readonly PtyPair Pty = new PtyPair();
        /// <summary>
        /// Unit address 1, holding 12 oscillograms.
        /// </summary>
        public readonly ModbusDevice.Device Device = new ModbusDevice.Device(1, 12);
        public readonly PortItem Port, TcpPort;

        public RtuFixture()
        {
            // A constructor that throws gets no Dispose call, so the socat process is killed here
            // before rethrowing.
            try
            {
                Device.ServeRtu(Pty.DevicePath);
                Port = Pty.OpenPort();
                // Port 0 lets the OS choose; Device.TcpPort reads back the port actually bound.
                Device.ServeTcp("127.0.0.1", 0);
                TcpPort = new PortItem(XElement.Parse($"<Port Protocol=\"TCP\" Group=\"2\" URL=\"127.0.0.1\" TCPPort=\"{Device.TcpPort}\" />"));
            }
            catch { Pty.Dispose(); throw; }
        }

        public void Dispose()
        {
            Port.serialport.Close();
            Pty.Dispose();
        }
    }

    /// <summary>
    /// xUnit builds one RtuFixture for the class and runs its tests one after another, so the
    /// shared serial line is never used by two tests at once.
    /// </summary>
    public class ModbusRtuTests : IClassFixture<RtuFixture>
    {
        readonly RtuFixture f;
        /// <summary>
        /// The DeviceItem double defaults to ModbusAddr 1, matching the device's unit.
        /// </summary>
        readonly DeviceItem dev = new DeviceItem();
        public ModbusRtuTests(RtuFixture f) { this.f = f; }

        [Fact]
        public void ReadsAndWritesRegistersOverRtu()
        {
            var client = new Client();
            f.Device.Registers[0x100] = 0x1234;
            f.Device.Registers[0x101] = 7;
            byte[] r = client.SendRequest(dev, f.Port, 1, MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 2);
            // Unit 1, function 3, 4 data bytes, then 0x1234 and 0x0007 high byte first; Take(7)
            // leaves out the CRC.
            Assert.Equal(new byte[] { 1, 3, 4, 0x12, 0x34, 0, 7 }, r.Take(7));
            // the configured framing is kept by the open
            Assert.Equal(Parity.Even, f.Port.serialport.Parity);
            Assert.Equal(StopBits.Two, f.Port.serialport.StopBits);

            Assert.NotNull(client.SendRequest(dev, f.Port, 1, MB_Functions.MB_WRITE_SINGLE_REGISTER, 0x200, 1, new ushort[] { 5 }));
            Assert.NotNull(client.SendRequest(dev, f.Port, 1, MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, 0x201, 2, new ushort[] { 6, 7 }));
            // The single write lands at 0x200 and the multiple write at 0x201..0x202.
            Assert.Equal(new ushort[] { 5, 6, 7 }, f.Device.Registers.Skip(0x200).Take(3));
        }

        [Fact]
        public void AccessLevelIsReadAndSetThroughTheSharedClient()
        {
            // The access methods are called through the static shared client, so it must be set
            // first.
            Exchange.modbusClient = new Client();
            var bzp = new DeviceItem { portref = f.Port, DeviceNameString = "БЗП-02" };
            f.Device.Registers[0x400] = 3;
            Assert.True(Exchange.modbusClient.GetAccessFromReg(bzp, 0x400));
            f.Device.Registers[0x400] = 0x1FF; // БЗП: 255 and above is refused
            Assert.False(Exchange.modbusClient.GetAccessFromReg(bzp, 0x400));
            // the password write sets 1 and is judged by the echoed value
            Assert.True(Exchange.modbusClient.TrySetAccessToReg(bzp, 0x410));
            // The device now holds 1 in the password register.
            Assert.Equal(1, f.Device.Registers[0x410]);
        }

        [Fact]
        public void ManualRequestAwaitsItsOwnReplyLength()
        {
            var client = new Client();
            f.Device.Registers[0x300] = 0xA003;
            // A longer reply (5 registers) comes first, so the manual request must wait for its
            // own shorter 2-byte reply instead.
            Assert.NotNull(client.SendRequest(dev, f.Port, 1, MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 5));
            // Hex text after the unit: function 03, address 0300, count 0001.
            byte[] r = client.SendRequestManual(dev, f.Port, 1, "0303000001");
            Assert.Equal(new byte[] { 1, 3, 2, 0xA0, 0x03 }, r.Take(5));
        }

        [Fact]
        public void ExceptionReplyAndNoReplyGiveNullAndFreeTheLine()
        {
            var client = new Client();
            // Reading 2 registers from 0xFFFF runs past the table, so the device sends an
            // exception reply.
            Assert.Null(client.SendRequest(dev, f.Port, 1, MB_Functions.MB_READ_HOLDING_REGISTERS, 0xFFFF, 2)); // past the table
            // No device answers unit 7, so the call ends on timeout.
            Assert.Null(client.SendRequest(dev, f.Port, 7, MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 1)); // nobody at 7
            Assert.Null(client.SendRequest_fun65(dev, f.Port, MB_Functions.MB_USER_FUNCTION_65, 0x30, 0)); // unknown subfunction: addr C1 01 crc
            f.Device.Registers[0x102] = 99;
            // After the failures the line still works; index 4 is the low byte of the register,
            // which holds 99.
            Assert.Equal(99, client.SendRequest(dev, f.Port, 1, MB_Functions.MB_READ_HOLDING_REGISTERS, 0x102, 1)[4]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Function65CountsListsOpensReadsAndClosesOscillograms(bool tcp)
        {
            var client = new Client(); // SetHandlePort never ran: the calls go to the address they are given
            PortItem port = tcp ? f.TcpPort : f.Port;
            // GetWord at offset 0 gives the count from the reply.
            Assert.Equal(12, ModbusConverter.GetWord(client.GetOscCount(dev, port, 1), 0));

            var list = client.GetOscillsList(dev, port, 1, 12, 0); // ten, then the remaining two
            Assert.Equal(Enumerable.Range(1, 12), list.Select(o => o.oscNum));
            // The last record's time must lie within one minute of now.
            Assert.InRange((DateTime.Now - list[11].datetime).TotalMinutes, -1, 1);
            // Asking for 3 returns exactly 3 records.
            Assert.Equal(3, client.GetOscillsList(dev, port, 1, 3, 0).Count);

            FileInfomations file = client.OpenFileOsc(dev, port, 1, 0, "Oscill/0002.osc");
            // The opened file is the second one in the list, so its size must equal list[1].Size.
            Assert.Equal((uint)list[1].Size, file.sizeFile);
            Assert.Equal(0x05C17700u, BitConverter.ToUInt32(client.GetBlockFile(dev, port, 1, file.id, 0, 64), 0));
            // Asking for 64 bytes at size-2 returns only the 2 bytes left in the file.
            Assert.Equal(new byte[] { 0xCD, 0xAB }, client.GetBlockFile(dev, port, 1, file.id, (int)file.sizeFile - 2, 64));
            Assert.NotNull(client.CloseFile(dev, port, 1, file.id));
            // Once the file is closed, its id is no longer valid and the read gives null.
            Assert.Null(client.GetBlockFile(dev, port, 1, file.id, 0, 64));
        }

        [Fact]
        public async Task ReplyWithBadCrcIsRejected()
        {
            // A separate pair, so the fixture's device cannot answer this request.
            using var pty = new PtyPair();
            PortItem port = pty.OpenPort();
            using var line = new SerialPort(pty.DevicePath) { ReadTimeout = 3000 };
            line.Open();
            var responder = Task.Run(() =>
            {
                var req = new byte[8];
                // Read may return fewer bytes than asked, so it loops until the 8-byte RTU request
                // is complete.
                for (int n = 0; n < 8;) n += line.Read(req, n, 8 - n);
                var reply = new byte[] { 1, 3, 2, 0, 5, 0, 0 };
                // CRC over the first 5 bytes; the low byte is stored correctly and the high byte
                // is inverted, so the frame's CRC check fails.
                ushort crc = ModbusDevice.Device.Crc(reply, 5);
                reply[5] = (byte)crc;
                reply[6] = (byte)((crc >> 8) ^ 0xFF);
                line.Write(reply, 0, reply.Length);
            });
            Assert.Null(new Client().SendRequest(dev, port, 1, MB_Functions.MB_READ_HOLDING_REGISTERS, 0x100, 1));
            // Awaiting surfaces any exception from the responder.
            await responder;
            port.serialport.Close();
        }
    }
}
