/*
 * Describes one oscillogram record decoded from a device byte block and supplies a file name for
 * saving it.
 */
using System;
using KIWIMonitor.Utility;

namespace KIWIMonitor.StationElements
{
    public class Osc
    {
        public long DT { get; set; } = 0;
        public int Length { get; set; } = 0;
        public int Size { get; set; } = 0;
        public int SourceType { get; set; } = 0;
        public int SourceId { get; set; } = 0;
        public int oscNum { get; set; } = 0;
        public DateTime datetime { get; set; }

        public Osc()
        {
        }

        public Osc(byte[] data, int offset)
        {
            // Record layout from offset: 8-byte Unix time, 4-byte length, 4-byte size, 1-byte
            // source type, 2-byte number; a too-short array leaves every field at its default.
            if (data.Length >= CountByteOscillograms)
            {
                var d = ModbusConverter.GetDDWordInd(data, offset);
                datetime = ModbusConverter.FromUnixTime((ulong)d);
                offset += sizeof(ulong);

                Length = ModbusConverter.GetDWordInd(data, offset);
                offset += sizeof(UInt32);

                Size = ModbusConverter.GetDWordInd(data, offset);
                offset += sizeof(UInt32);

                SourceType = data[offset++];
                oscNum = ModbusConverter.GetWord(data, offset);
                offset += sizeof(UInt16);
            }
        }
        public const UInt32 CountByteOscillograms = 21;
        public string NameOscForSave { 
            get
            {
                // With no timestamp the name is just the zero-padded number, e.g. 7 gives "0007";
                // otherwise the number, an underscore and the time as yyyyMMdd_HHmmss are joined.
                if (datetime.Ticks == 0) return oscNum.ToString("0000");
                return oscNum.ToString("0000") + "_" + datetime.ToString("yyyyMMdd_HHmmss");
            }
            set { }
        }
    }
}
