/*
 * Defines two device-bound elements built on MonitorDeviceSwitch. PowerArrow keeps five integer
 * Modbus settings. Each one changes through Set, so an edit reports to ParentEntity before the
 * change and to listeners after it. The settings are written as XML attributes after the base
 * ones. Backward changes without that reporting and is not written. DeviceSwitchVVStaticTruck only
 * sets its own constructor defaults.
 */
using KIWIMonitor.ViewModels;
using System.Xml.Linq;

namespace KIWIMonitor.SCADAElements
{
    /// <summary>
    /// Power direction arrow: the backward bit (RNMb) of the bound device sets Backward, which
    /// turns the arrow round.
    /// </summary>
    internal sealed class PowerArrow : MonitorDeviceSwitch
    {
        public static readonly string TypeName = "Направление мощности";

        private int addrModbusRNMb, bitModbusRNMb, addrModbusRNMf, bitModbusRNMf, signValueAddrModbus;
        private bool backward;

        /// <summary>
        /// Defaults: all three addresses are 0x0200, both bits stay 0 from the field defaults, and
        /// IdDev is -1.
        /// </summary>
        public PowerArrow(DiagramPowerArrowViewModel parent) : base(parent)
        {
            Hint = "Подсказка";
            IdDev = -1;
            AddrModbusRNMb = 0x0200;
            AddrModbusRNMf = 0x0200;
            SignValueAddrModbus = 0x0200;
            ColorIndex = 5;
        }

        private void Set(ref int field, int value, string name)
        {
            // An equal value returns before any notification, so reassigning the same number
            // raises nothing.
            if (field == value) return;
            ParentEntity.NotifyPropertyChanging(name);
            field = value;
            NotifyPropertyChanged(name);
        }

        public int AddrModbusRNMb { get => addrModbusRNMb; set => Set(ref addrModbusRNMb, value, nameof(AddrModbusRNMb)); }
        public int BitModbusRNMb { get => bitModbusRNMb; set => Set(ref bitModbusRNMb, value, nameof(BitModbusRNMb)); }
        public int AddrModbusRNMf { get => addrModbusRNMf; set => Set(ref addrModbusRNMf, value, nameof(AddrModbusRNMf)); }
        public int BitModbusRNMf { get => bitModbusRNMf; set => Set(ref bitModbusRNMf, value, nameof(BitModbusRNMf)); }
        public int SignValueAddrModbus { get => signValueAddrModbus; set => Set(ref signValueAddrModbus, value, nameof(SignValueAddrModbus)); }

        /// <summary>Live state, not saved and not recorded for undo.</summary>
        public bool Backward { get => backward; set { backward = value; NotifyPropertyChanged(nameof(Backward)); } }

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            // Addresses are written as decimal integers, so 0x0200 is stored as 512 and read back
            // by int.TryParse.
            xelement.SetAttributeValue(nameof(AddrModbusRNMb), AddrModbusRNMb);
            xelement.SetAttributeValue(nameof(BitModbusRNMb), BitModbusRNMb);
            xelement.SetAttributeValue(nameof(AddrModbusRNMf), AddrModbusRNMf);
            xelement.SetAttributeValue(nameof(BitModbusRNMf), BitModbusRNMf);
            xelement.SetAttributeValue(nameof(SignValueAddrModbus), SignValueAddrModbus);
            return xelement;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            // The variable v is reused. Each property is set only when its attribute parses;
            // otherwise it keeps the constructor default, such as 0x0200 for an address.
            if (int.TryParse((string)xelement.Attribute(nameof(AddrModbusRNMb)), out int v)) AddrModbusRNMb = v;
            if (int.TryParse((string)xelement.Attribute(nameof(BitModbusRNMb)), out v)) BitModbusRNMb = v;
            if (int.TryParse((string)xelement.Attribute(nameof(AddrModbusRNMf)), out v)) AddrModbusRNMf = v;
            if (int.TryParse((string)xelement.Attribute(nameof(BitModbusRNMf)), out v)) BitModbusRNMf = v;
            if (int.TryParse((string)xelement.Attribute(nameof(SignValueAddrModbus)), out v)) SignValueAddrModbus = v;
        }
    }

    /// <summary>
    /// Выключатель на неподвижной тележке: a breaker with no state of its own beyond the base.
    /// </summary>
    internal sealed class DeviceSwitchVVStaticTruck : MonitorDeviceSwitch
    {
        public static readonly string TypeName = "Выключатель на тележке";

        public DeviceSwitchVVStaticTruck(DiagramDeviceSwitchVVStaticTruckViewModel parent) : base(parent)
        {
            dhm = 4;
            dwm = 1;
            Hint = "Подсказка";
            IdDev = -1;
            // Unlike in PowerArrow, the addresses here are given as hex text through the *Hex
            // properties, and the colour default is 1 rather than 5.
            AddrModbusRPOHex = "0x0200";
            AddrModbusRPVHex = "0x0200";
            ColorIndex = 1;
        }
    }
}
