/*
 * Holds a file's id, size and timestamp, built either from explicit values or from a received byte
 * block.
 */
using KIWIMonitor.Utility;
using System;

namespace KIWIMonitor.StationElements
{
    public class FileInfomations
    {
        public FileInfomations()
        {
        }

        public FileInfomations(byte[] data)
        {
            // Id comes from byte 0 and size from the four bytes after it; a null array or one
            // under 13 bytes leaves the defaults.
            if (data != null && data.Length >= 13)
            {
                id = data[0];
                sizeFile = (uint)ModbusConverter.GetDWordInd(data, 1);
            }
        }

        public FileInfomations(byte id, uint sizeFile, DateTime dateTimeFile)
        {
            this.id = id;
            this.sizeFile = sizeFile;
            this.dateTimeFile = dateTimeFile;
        }

        public byte id;
        public uint sizeFile;
        public DateTime dateTimeFile;
    }
}
