/*
 * Checks device data classes without a live line. The shipped signal list is parsed into SignItem
 * objects and checked for captions, types, bit and address ranges and per-family coverage. An
 * oscillogram list record is built byte by byte and parsed by Osc, while buffers that are too
 * short give zero fields. Command's numbers must read back from hex text, and new Command and
 * SignItem rows must have non-null text. Each test builds its own inputs, so the tests share no
 * state.
 */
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
            // Every Sign element at any depth becomes a SignItem, and the relative path resolves
            // against the run directory, so the XML has to sit under XMLs there.
            var signs = XElement.Load("XMLs/DeviceSignalingList.xml").Descendants("Sign").Select(e => new SignItem(e)).ToList();

            Assert.NotEmpty(signs);
            Assert.All(signs, s =>
            {
                Assert.False(string.IsNullOrEmpty(s.Caption));
                Assert.Contains(s.Ttype, new[] { "Alarm", "Warning" });
                Assert.InRange(s.Bit, 0, 15);
                // 0x100..0x15F is 256..351, a window of 96 registers.
                Assert.InRange(s.Addr, 0x100, 0x15F); // inside the first scan range of these devices
            });
            // Hex as in the per-device <SignItem>: "Авария" is bit 0x000B of 0x0113.
            Assert.Contains(signs, s => s.Caption == "Авария" && s.Addr == 0x113 && s.Bit == 11);
            // A sign belongs to a family when the family's signature ends with the sign's Source,
            // so one short Source can serve several signatures; each of these three families needs
            // at least one Alarm and one Warning.
            foreach (string signature in new[] { "001.1.0", "001.2.0", "001.3.0" })
            {
                var own = signs.Where(s => signature.EndsWith(s.Source)).ToList();
                Assert.Contains(own, s => s.Ttype == "Alarm");
                Assert.Contains(own, s => s.Ttype == "Warning");
            }
            // No sign's Source may be a suffix of this signature, so that family gets none of
            // these signs.
            Assert.DoesNotContain(signs, s => "081.6.0".EndsWith(s.Source));
        }

        [Fact]
        public void OscillogramRecordGivesItsFileNameAndShortRepliesAreNotRead()
        {
            long ms = new DateTimeOffset(2024, 1, 2, 3, 4, 5, TimeSpan.Zero).ToUnixTimeMilliseconds();
            byte[] list = new byte[42];
            // The timestamp is written big-endian into bytes 21..28: byte 21 takes bits 56..63 and
            // byte 28 takes bits 0..7.
            for (int i = 0; i < 8; i++) list[21 + i] = (byte)(ms >> (56 - 8 * i));
            // Offsets relative to the record start at 21: length at +10..+11, size at +14..+15,
            // source type at +16, number at +18, all high byte first.
            list[31] = 0x12; list[32] = 0x34;   // length 0x1234
            list[35] = 0x02; list[36] = 0x10;   // size 0x210
            list[37] = 1;                       // source type
            list[39] = 8;                       // number
            var osc = new Osc(list, 21);
            Assert.Equal((0x1234, 0x210, 1, 8), (osc.Length, osc.Size, osc.SourceType, osc.oscNum));
            // Expected name: the number padded to four digits, "_", then the time passed through
            // the same FromUnixTime conversion, so time-zone handling cancels out.
            Assert.Equal("0008_" + ModbusConverter.FromUnixTime((ulong)ms).ToString("yyyyMMdd_HHmmss"), osc.NameOscForSave);

            // The record above spans bytes 21..41, which is 21 bytes, so a 20-byte buffer is one
            // byte short and the number stays 0.
            Assert.Equal(0, new Osc(new byte[20], 0).oscNum);
            Assert.Equal(0u, new FileInfomations(new byte[12]).sizeFile);
        }

        [Fact]
        public void TUCommandNumbersAreHexTextThatReadsBackAndNewRowsHaveNoNullText()
        {
            var command = new Command("Включить", 1, 0xA003, "БЗП-01");
            // DeviceItem reads the saved text with Convert.ToInt32(text, 16).
            Assert.Equal(0xA003, Convert.ToInt32(command.DataCommand.ToString(), 16));
            Assert.Equal(1, Convert.ToInt32(command.AddrCommand.ToString(), 16));
            // The constructor sets function 6 (write single register).
            Assert.Equal(6, Convert.ToInt32(command.FuncCommand.ToString(), 16));

            var row = new Command();
            var sign = new SignItem();
            // Assert.NotNull runs as the check on each of the five strings.
            Assert.All(new[] { row.RequestName, row.ManualRequest0, row.ManualRequest1, sign.Caption, sign.Ttype }, Assert.NotNull);
        }
    }
}
