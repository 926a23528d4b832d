/*
 * Adds an integer Rotate setting to a MonitorDeviceSwitch element. The constructor resets the
 * device id, addresses and bits to fixed defaults. The XML overrides call the base first so the
 * shared switch attributes are handled before Rotate.
 */
using KIWIMonitor.ViewModels;
using System.Xml.Linq;

namespace KIWIMonitor.SCADAElements {
    /// <summary>
    /// Разъединитель
    /// </summary>
    internal sealed class Disconnector : MonitorDeviceSwitch {
        /// <summary>
        /// IdDev is set to -1 first, so any addresses or bits the IdDev setter takes from a
        /// matching device are overwritten by the 0x0200 addresses and bit 0 that follow.
        /// </summary>
        public Disconnector(DiagramDisconnectorViewModel parent) : base(parent) {
            Hint = "Подсказка";
            IdDev = -1;
            AddrModbusRPOHex = "0x0200";
            AddrModbusRPVHex = "0x0200";
            BitModbusRPO = 0;
            BitModbusRPV = 0;
            rotate = 0;
            ColorIndex = 5;
        }
        public static readonly string TypeName = "Разъединитель";

        #region Rotate
        /// <summary>
        /// Used both as the notified property name and as the XML attribute name.
        /// </summary>
        private const string OldRotate = "Rotate";
        private int rotate;
        public int Rotate {
            get => rotate;
            // Assigning an equal value does nothing; otherwise the changing notice goes to the
            // parent before the store and the changed notice follows it.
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
        /// Rotate is applied only when the attribute exists and parses as an integer; any other
        /// text is skipped without an exception.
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
        /// Writes Rotate after the base attributes and hands back the same element.
        /// </summary>
        public override XElement ToXElement(XElement xelement) {
            base.ToXElement(xelement);
            xelement.SetAttributeValue(OldRotate, Rotate);
            return xelement;
        }
        #endregion FromXElement\ToXElement
    }
}
