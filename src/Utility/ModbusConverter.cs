using System;

namespace KIWIMonitor.Utility
{
    /// <summary>
    /// Перевод чисел в байты и обратно в порядке устройства (старший байт первым) и время Unix.
    /// </summary>
    public static class ModbusConverter
    {
        public static short getInt16(byte[] data, int offset)
        {
            return (short)((data[offset] << 8) | data[offset + 1]);
        }

        public static ushort GetWord(byte[] data, int offset)
        {
            return (ushort)((data[offset] << 8) | data[offset + 1]);
        }

        public static int GetDWordInd(byte[] data, int offset)
        {
            return (GetWord(data, offset) << 16) | GetWord(data, offset + 2);
        }

        public static long GetDDWordInd(byte[] data, int offset)
        {
            return ((long)(uint)GetDWordInd(data, offset) << 32) | (uint)GetDWordInd(data, offset + 4);
        }

        /// <summary>4 байта</summary>
        public static byte[] GetByte(int value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>2 байта</summary>
        public static byte[] GetByte(ushort value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        /// <summary>Миллисекунды от 1970-01-01 UTC в местное время.</summary>
        public static DateTime FromUnixTime(ulong unixTime)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds((long)unixTime).LocalDateTime;
        }

        /// <summary>Секунды от 1970-01-01 UTC в местное время.</summary>
        public static DateTime FromUnixTimeSec(ulong unixTimeSec)
        {
            return DateTimeOffset.FromUnixTimeSeconds((long)unixTimeSec).LocalDateTime;
        }
    }
}
