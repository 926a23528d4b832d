/*
 * Adds an integer Rotate setting to a MonitorDeviceSwitch element. Device binding, Modbus
 * addresses and state logic all come from the base class. The constructor replaces the base
 * defaults in a fixed order. Each XML override lets the base handle its own attributes first, then
 * reads or writes a Rotate attribute.
 */
using KIWIMonitor.ViewModels;
using System.Xml.Linq;

namespace KIWIMonitor.SCADAElements {
    /// <summary>
    /// Выключатель ОРУ
    /// </summary>
    internal sealed class DeviceSwitchUZT : MonitorDeviceSwitch {
        /// <summary>
        /// IdDev is set to -1 before the addresses and bits, so the 0x0200 addresses and bit 0
        /// assigned next replace anything the IdDev setter copies from a matching device.
        /// </summary>
        public DeviceSwitchUZT(DiagramDeviceSwitchUZTViewModel parent) : base(parent) {

            Hint = "Подсказка";
            IdDev = -1;
            AddrModbusRPOHex = "0x0200";
            AddrModbusRPVHex = "0x0200";
            BitModbusRPO = 0;
            BitModbusRPV = 0;
            rotate = 0;
            ColorIndex = 5;
        }
        public static readonly string TypeName = "Выключатель ОРУ";

        #region Rotate
        /// <summary>
        /// This constant is both the notified property name and the XML attribute name, so renaming
        /// it changes both.
        /// </summary>
        private const string OldRotate = "Rotate";
        private int rotate;
        /// <summary>
        /// Only a differing value is stored, with the parent's changing notice before the store and
        /// the element's changed notice after it.
        /// </summary>
        public int Rotate {
            get => rotate;
            set {
                if (rotate != value) {
                    ParentEntity.NotifyPropertyChanging(OldRotate);
                    rotate = value;
                    NotifyPropertyChanged(OldRotate);
                }
            }
        }
        #endregion Rotate
        #region FromXElement\ToXElement
        /// <summary>
        /// A missing or non-numeric Rotate attribute is skipped by TryParse and leaves the current
        /// value unchanged.
        /// </summary>
        public override void FromXElement(XElement xelement) {
            base.FromXElement(xelement);
            var xRotate = xelement.Attribute(OldRotate);
            if (xRotate != null) {
                if (int.TryParse(xRotate.Value, out int v)) {
                    Rotate = v;
                }
            }
        }
        /// <summary>
        /// Appends Rotate after the base attributes and returns the same element it received.
        /// </summary>
        public override XElement ToXElement(XElement xelement) {
            base.ToXElement(xelement);
            xelement.SetAttributeValue(OldRotate, Rotate);
            return xelement;
        }
        #endregion FromXElement\ToXElement
    }
}
