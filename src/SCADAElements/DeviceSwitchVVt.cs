/*
 * Defines two breaker symbols derived from MonitorDeviceSwitch. The input breaker adds only a
 * rotation, stored as a Rotate XML attribute. The plain breaker adds nothing and leaves all XML
 * reading and writing to the base class. Both constructors set a hint, an id of -1 and Modbus
 * defaults.
 */
namespace KIWIMonitor.SCADAElements
{
    using System.Xml.Linq;
    using ViewModels;

    internal sealed class DeviceSwitchVVt : MonitorDeviceSwitch
    {
        public static readonly string TypeName = "Вводной выключатель";

        private const string OldRotate = nameof(Rotate);
        private int rotate;
        public int Rotate
        {
            get => rotate;
            set
            {
                // An equal value returns early; otherwise ParentEntity is notified before the
                // field changes and this object after.
                if (rotate == value)
                    return;
                ParentEntity.NotifyPropertyChanging(OldRotate);
                rotate = value;
                NotifyPropertyChanged(OldRotate);
            }
        }

        public DeviceSwitchVVt(DiagramDeviceSwitchVVtViewModel parent) : base(parent)
        {
            Hint = "Подсказка";
            IdDev = -1;
            AddrModbusRPOHex = "0x0200";
            AddrModbusRPVHex = "0x0200";
            BitModbusRPO = 0;
            BitModbusRPV = 0;
            rotate = 0;
            ColorIndex = 5;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            XAttribute attribute = xelement.Attribute(OldRotate);
            if (attribute != null)
            {
                int src;
                // A missing or non-integer Rotate attribute leaves the constructor's 0.
                if (int.TryParse(attribute.Value, out src))
                {
                    Rotate = src;
                }
            }
        }

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            xelement.SetAttributeValue(OldRotate, Rotate);
            return xelement;
        }
    }
    internal sealed class DeviceSwitchVV : MonitorDeviceSwitch
    {
        public static readonly string TypeName = "Выключатель";

        /// <summary>
        /// Выключатель, парент, который является DiagramDevice
        /// </summary>
        public DeviceSwitchVV(DiagramDeviceSwitchVVViewModel parent) : base(parent)
        {
            // Unlike DeviceSwitchVVt, this constructor also sets SourceTypeRPO and SourceTypeRPV
            // to 0 and RPO and RPV to false.
            dhm = 1;
            dwm = 1;
            Hint = "Подсказка";
            IdDev = -1;
            AddrModbusRPOHex = "0x0200";
            AddrModbusRPVHex = "0x0200";
            BitModbusRPO = 0;
            BitModbusRPV = 0;
            ColorIndex = 1;
            SourceTypeRPO = 0;
            SourceTypeRPV = 0;
            RPO = false;
            RPV = false;
        }

        public override void FromXElement(XElement xelement)
        {
            // Nothing beyond the base class is read; the override only forwards to it.
            base.FromXElement(xelement);
            
        }

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            return xelement;
        }
    }
}
