using System;

namespace KIWIMonitor.StationElements
{

    public class ScanDiap
    {
        public int StartAddr { get; set; } = 0;
        public string StartAddrStr
        {
            get
            {
                return "0x" + StartAddr.ToString("X4");
            }
            // Input containing "0x" is parsed as hex, anything else as decimal. A Modbus address
            // is 16 bits unsigned: text that is invalid or outside 0..0xFFFF gives 0.
            set
            {
                var num = (UInt16)0;
                try
                {
                    if (value.IndexOf("0x") >= 0)
                        num = Convert.ToUInt16(value, 16);
                    else
                        num = Convert.ToUInt16(value);
                }
                catch
                {
                    num = 0;
                }
                StartAddr = num;
            }
        }
        /// <summary>
        /// Function code defaults to 3.
        /// </summary>
        public int Func { get; set; } = 3;
        public int Count { get; set; } = 0;
        public Osc LastOsc = null;

        public ScanDiap()
        {
            StartAddr = 0;
            Count = 0;
            Func = 3;
        }

        public ScanDiap(int StartDiap, int Count, int func)
        {
            this.StartAddr = StartDiap;
            this.Count = Count;
            this.Func = func;
        }
    }
}
