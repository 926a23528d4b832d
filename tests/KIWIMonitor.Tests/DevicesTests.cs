using System;
using System.Linq;
using System.Xml.Linq;
using KIWIMonitor.StationElements;
using KIWIMonitor.Utility;
using Xunit;

namespace KIWIMonitor.Tests
{
    public class DevicesTests
    {
        [Fact]
        public void ShippedSignalListGivesEveryBzpFamilyAlarmsAndWarnings()
        {
            var signs = XElement.Load("XMLs/DeviceSignalingList.xml").Descendants("Sign").Select(e => new SignItem(e)).ToList();

            Assert.NotEmpty(signs);
            Assert.All(signs, s =>
            {
                Assert.False(string.IsNullOrEmpty(s.Caption));
                Assert.Contains(s.Ttype, new[] { "Alarm", "Warning" });
                Assert.InRange(s.Bit, 0, 15);
                Assert.InRange(s.Addr, 0x100, 0x15F); // inside the first scan range of these devices
            });
            // Hex as in the per-device <SignItem>: "Авария" is bit 0x000B of 0x0113.
            Assert.Contains(signs, s => s.Caption == "Авария" && s.Addr == 0x113 && s.Bit == 11);
            foreach (string signature in new[] { "001.1.0", "001.2.0", "001.3.0" })
            {
                var own = signs.Where(s => signature.EndsWith(s.Source)).ToList();
                Assert.Contains(own, s => s.Ttype == "Alarm");
                Assert.Contains(own, s => s.Ttype == "Warning");
            }
            Assert.DoesNotContain(signs, s => "081.6.0".EndsWith(s.Source));
        }

        [Fact]
        public void OscillogramListAndFileOpenRepliesDecode()
        {
            long ms = new DateTimeOffset(2024, 1, 2, 3, 4, 5, TimeSpan.Zero).ToUnixTimeMilliseconds();
            byte[] list = new byte[42];
            for (int n = 0; n < 2; n++)
            {
                int o = n * 21;
                for (int i = 0; i < 8; i++) list[o + i] = (byte)((ms + n * 60000) >> (56 - 8 * i));
                list[o + 10] = 0x12; list[o + 11] = 0x34;   // length 0x1234
                list[o + 14] = 0x02; list[o + 15] = 0x10;   // size 0x210
                list[o + 16] = 1;                           // source type
                list[o + 18] = (byte)(n + 7);               // number
            }
            var second = new Osc(list, 21);
            Assert.Equal((0x1234, 0x210, 1, 8), (second.Length, second.Size, second.SourceType, second.oscNum));
            Assert.Equal(ModbusConverter.FromUnixTime((ulong)(ms + 60000)), second.datetime);
            Assert.Equal("0008_" + second.datetime.ToString("yyyyMMdd_HHmmss"), second.NameOscForSave);
            Assert.Equal(0, new Osc(new byte[20], 0).oscNum); // a short record is not read

            var file = new FileInfomations(new byte[] { 5, 0, 0, 0x02, 0x10, 0, 0, 0, 0, 0, 0, 0, 0 });
            Assert.Equal((5, 0x210u), (file.id, file.sizeFile));
            Assert.Equal(0u, new FileInfomations(new byte[12]).sizeFile);
        }

        [Fact]
        public void TUCommandNumbersAreHexTextThatReadsBackAndNewRowsHaveNoNullText()
        {
            var command = new Command("Включить", 1, 0xA003, "БЗП-01");
            // DeviceItem reads the saved text with Convert.ToInt32(text, 16).
            Assert.Equal(0xA003, Convert.ToInt32(command.DataCommand.ToString(), 16));
            Assert.Equal(1, Convert.ToInt32(command.AddrCommand.ToString(), 16));
            Assert.Equal(6, Convert.ToInt32(command.FuncCommand.ToString(), 16));
            command.DataCommand = "A00C";
            Assert.Equal(0xA00C, command.dataCommand);

            var row = new Command();
            var sign = new SignItem();
            Assert.All(new[] { row.RequestName, row.ManualRequest0, row.ManualRequest1, sign.Caption, sign.Ttype }, Assert.NotNull);
        }
    }
}
