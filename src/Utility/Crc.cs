namespace KIWIMonitor.Utility
{
    /// <summary>
    /// Контрольная сумма кадра Modbus RTU (CRC-16/MODBUS: полином 0xA001, начальное значение 0xFFFF).
    /// В кадр она пишется младшим байтом вперёд.
    /// </summary>
    public class Crc
    {
        public ushort crc16(byte[] data, uint length)
        {
            ushort crc = 0xFFFF;
            for (uint i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }
    }
}
