/*
 * Plain settings object holding counts and offsets along X and Y, AddrOffset and BitOffset values,
 * and two display flags.
 */
namespace KIWIMonitor.ViewModels
{
    public class MultyCopyParams
    {
        public bool ShowAddr { get; set; }
        public bool ShowBit { get; set; }
        public int XCount { get; set; }
        public int YCount { get; set; }
        public int XOffset { get; set; }
        public int YOffset { get; set; }
        public int AddrOffset { get; set; }
        public int BitOffset { get; set; }
        /// <summary>
        /// Defaults are XCount 5 and YCount 1, 100 on both offsets, zero AddrOffset and BitOffset,
        /// and both flags off.
        /// </summary>
        public MultyCopyParams()
        {
            ShowAddr = false;
            ShowBit = false;
            XCount = 5;
            YCount = 1;
            XOffset = 100;
            YOffset = 100;
            AddrOffset = 0;
            BitOffset = 0;
            ShowBit = false;
            ShowAddr = false;
        }

    }
}
