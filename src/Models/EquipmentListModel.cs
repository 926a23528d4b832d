/*
 * Shapes the JSON reply of an equipment list request: a status and code wrapper whose result
 * carries paging filters, items and a request id. Each item has nested objects for the device's
 * shadow interface, its equipment and its type. Two read-only properties flatten these: AddrModbus
 * reaches into shadow for the slave address, and RuName turns the type id into a device name.
 */
using System;

namespace KIWIMonitor.Models
{
    public class ResponseJson_equipments
    {
        public string status { get; set; }
        public int code { get; set; }
        public ResponseJsonEquipmentResult result { get; set; }
    }

    public class ResponseJsonEquipmentResult
    {
        public ResponseJsonResultItemFilter filters { get; set; }
        public ResponseJsonEquipmentsResultItem[] items { get; set; }
        public string reqId { get; set; }
    }


    /// <summary>
    /// Nested as shadow.@interface and holds the slave address that AddrModbus exposes.
    /// </summary>
    public class ResponseJsonEquipmentsResultTypeItemShadowInterface
    {
        public int slave_address { get; set; }
    }
    public class ResponseJsonEquipmentsResultItem
    {
        public ResponseJsonEquipmentsResultTypeItemShadow shadow { get; set; }
        public bool enabled { get; set; }
        public ResponseJsonEquipmentsResultEquipmentItem equipment { get; set; }
        public string name { get; set; }
        public string id { get; set; }
        public string number { get; set; }
        public ResponseJsonEquipmentsResultTypeItem type { get; set; }
        /// <summary>
        /// Needs shadow and shadow.@interface to be non-null; otherwise reading it throws
        /// NullReferenceException.
        /// </summary>
        public Int32 AddrModbus { get { return shadow.@interface.slave_address; } }
        /// <summary>
        /// Maps known type ids to fixed names, so "BZP02" gives "БЗП-02". Matching is exact and
        /// case-sensitive, and an unknown id falls back to the item's own name. Reading it while
        /// type is null throws.
        /// </summary>
        public String RuName
        {
            get
            {   
                switch (type.id)
                {
                    // Several of these returned strings match, letter for letter, the device-name
                    // cases switched on in ModbusClient's access checks.
                    case "AgaveHub":
                        return "AGAVE-4G";
                    case "BZP02":
                        return "БЗП-02";
                    case "Lyutik":
                        return "Лютик";
                    case "IrisO":
                        return "Ирис-О";
                    case "Iris120":
                        return "Ирис-120";
                    case "IrisDin":
                        return "Ирис-DIN";
                    case "IrisMi":
                        return "Ирис-Ми";
                    case "Melissa":
                        return "Мелисса";
                    case "RepeyBase":
                        return "Репей";
                    case "Laurel":
                        return "LAUREL-12";
                    case "Cactus":
                        return "Кактус";
                    case "BZP01":
                        return "БЗП-01";
                    case "Altey01":
                        return "Алтей-01";
                    case "AlteyBZP":
                        return "Алтей-БЗП";
                    case "AlteyUZT":
                        return "Алтей-УЗТ";
                    case "AlteyOZT":
                        return "Алтей-ОЗТ";
                    case "AlteyPLK":
                        return "Алтей-ПЛК";
                    case "LimePlus":
                        return "ЛАЙМ-Плюс";
                    default:
                        return name;
                }
            }
        }
    }

    public class ResponseJsonEquipmentsResultTypeItemShadow
    {
        /// <summary>
        /// The @ lets the C# keyword interface serve as the property name.
        /// </summary>
        public ResponseJsonEquipmentsResultTypeItemShadowInterface @interface { get; set; }
    }

    public class ResponseJsonEquipmentsResultTypeItem
    {
        public string id { get; set; }
    }

    public class ResponseJsonEquipmentsResultEquipmentItem
    {
        public string id { get; set; }
        public string name { get; set; }
    }

}
