using System;
using System.Xml.Linq;

namespace KIWIMonitor.StationElements
{
    /// <summary>
    /// Описание сигнала: бит Bit регистра Addr. Ttype - вид сигнала ("Alarm" - аварийный,
    /// "Warning" - предупредительный). Сигнал из общего списка относится к устройству, сигнатура
    /// которого оканчивается на Source.
    /// </summary>
    public class SignItem
    {
        public string Caption { get; set; } = "";
        public int Addr { get; set; }
        public int Bit { get; set; }
        public string Ttype { get; set; } = "";
        public string Source { get; set; } = "";

        public SignItem()
        {
        }

        /// <summary>
        /// Элемент Sign списка /XMLs/DeviceSignalingList.xml; Addr и Bit записаны в hex.
        /// </summary>
        public SignItem(XElement sign)
        {
            Caption = (string)sign.Attribute("Caption");
            Addr = Convert.ToInt32((string)sign.Attribute("Addr"), 16);
            Bit = Convert.ToInt32((string)sign.Attribute("Bit"), 16);
            Ttype = (string)sign.Attribute("Ttype");
            Source = (string)sign.Attribute("Source");
        }
    }
}
