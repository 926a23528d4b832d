/*
 * Defines the fixed device-type names as string constants, one per device model or family, plus a
 * generic "unknown" label and two Modbus-related labels. Because every field is const, each value
 * is compiled into the code that reads it, so changing a string takes effect only after all code
 * using it is rebuilt.
 */
using System.Net.NetworkInformation;

namespace KIWIMonitor
{
    /// <summary>
    /// The values are readable names, mostly in Cyrillic, and are compared as exact strings, so a
    /// lookalike Latin letter in place of a Cyrillic one makes a different value.
    /// </summary>
    public static class Consts
    {
		public const string dAltey01            = "Алтей-01";
		public const string dLimePlus           = "ЛАЙМ-Плюс";
		public const string dAlteyUZT           = "Алтей-УЗТ";
		public const string dAlteyOZT           = "Алтей-ОЗТ";
		public const string dAlteyBZP           = "Алтей-БЗП";
        public const string dAlteyPLK           = "Алтей-ПЛК";
        public const string dBZP01              = "БЗП-01";
		public const string dBZP02              = "БЗП-02";
        public const string dBZP03              = "БЗП-03";
		public const string dGEUMK              = "Геум-К";
        public const string dGEUMI              = "Геум-И";
		public const string dLUTIC              = "Лютик";
		public const string dLAUREL             = "LAUREL-12";
		public const string dIRIS               = "Ирис-Ми";
        public const string dIRISO              = "Ирис-О";
		public const string dIRIS120            = "Ирис-120";
        public const string dIRISDIN            = "Ирис-DIN";
		public const string dMELISSA            = "Мелисса";
        public const string dKAKTUS             = "Кактус";
        public const string dKRUMnemo04         = "КРУ-Мнемо-04";
		public const string dSHUP               = "ЩУП";
		public const string dENKS3m             = "ЭНКС-3м";
        public const string dSirius_cs          = "Сириус-ЦС";
		public const string dUnknown            = "Неизвестно";
        public const string dConcentrate        = "Концентратор Modbus";
        public const string dModbus             = "MODBUS-устройство";
        
        /// <summary>
        /// The values after the blank line follow the same one-name-per-constant pattern; spelling
        /// and case must stay exact for the same reason as above.
        /// </summary>
        public const string dAgave4G            = "AGAVE-4G";
        public const string dREPEY              = "Репей";
        public const string dSirius_02gs        = "Сириус-ГС";
        public const string dSirius_03gs        = "Сириус-3-ГС";
        public const string dSepam20            = "Sepam-20";
        public const string dSepam40            = "Sepam-40";

    }
}
