/*
 * Adds an integer Rotate setting to a MonitorDeviceSwitch element. The constructor resets the
 * device id, addresses and bits to fixed defaults. The XML overrides let the base handle the
 * shared switch attributes before reading or writing Rotate.
 */
using KIWIMonitor.ViewModels;
using System.Xml.Linq;

namespace KIWIMonitor.SCADAElements {
    /// <summary>
    /// Отделитель
    /// </summary>
    internal sealed class Separator : MonitorDeviceSwitch {
        /// <summary>
        /// IdDev is set to -1 before the addresses and bits, so the 0x0200 addresses and bit 0
        /// assigned afterwards replace any values the IdDev setter copies from a matching device.
        /// </summary>
        public Separator(DiagramSeparatorViewModel parent) : base(parent) {
            Hint = "Подсказка";
            IdDev = -1;
            AddrModbusRPOHex = "0x0200";
            AddrModbusRPVHex = "0x0200";
            BitModbusRPO = 0;
            BitModbusRPV = 0;
            rotate = 0;
            ColorIndex = 5;
        }
        public static readonly string TypeName = "Отделитель";

        #region Rotate
        /// <summary>
        /// The same constant names both the notified property and the XML attribute, so renaming it
        /// affects both.
        /// </summary>
        private const string OldRotate = "Rotate";
        private int rotate;
        public int Rotate {
            get => rotate;
            // Only a differing value is stored, with the parent's changing notice first and the
            // element's changed notice after.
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
        /// Skips a missing or non-integer Rotate attribute through TryParse, leaving the current
        /// value in place.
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
        /// Writes Rotate onto the given element after the base attributes and returns that same
        /// element.
        /// </summary>
        public override XElement ToXElement(XElement xelement) {
            base.ToXElement(xelement);
            xelement.SetAttributeValue(OldRotate, Rotate);
            return xelement;
        }
        #endregion FromXElement\ToXElement
    }
}
