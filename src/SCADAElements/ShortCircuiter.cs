/*
 * Adds an integer Rotate setting to a MonitorDeviceSwitch element. The constructor resets the
 * device id, addresses and bits to fixed defaults in a set order. The XML overrides call the base
 * first, so the shared switch attributes are processed before Rotate.
 */
using KIWIMonitor.ViewModels;
using System.Xml.Linq;

namespace KIWIMonitor.SCADAElements {

    /// <summary>
    /// Короткозамыкатель
    /// </summary>
    internal sealed class ShortCircuiter : MonitorDeviceSwitch {
        /// <summary>
        /// The -1 id comes first, so the 0x0200 addresses and bit 0 assigned next override anything
        /// the IdDev setter takes from a device with a matching id.
        /// </summary>
        public ShortCircuiter(DiagramShortCircuiterViewModel parent) : base(parent) {
            Hint = "Подсказка";
            IdDev = -1;
            AddrModbusRPOHex = "0x0200";
            AddrModbusRPVHex = "0x0200";
            BitModbusRPO = 0;
            BitModbusRPV = 0;
            rotate = 0;
            ColorIndex = 5;
        }
        public static readonly string TypeName = "Короткозамыкатель";
        #region Rotate
        /// <summary>
        /// Serves as both the property name sent with notifications and the XML attribute name.
        /// </summary>
        private const string OldRotate = "Rotate";
        private int rotate;
        public int Rotate {
            get => rotate;
            // An equal value is ignored; otherwise the parent's changing notice precedes the store
            // and the element's changed notice follows it.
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
        /// Rotate is applied only if the attribute exists and parses as an integer; other text is
        /// ignored without throwing.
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
        /// Appends Rotate after the base attributes and returns the element passed in.
        /// </summary>
        public override XElement ToXElement(XElement xelement) {
            base.ToXElement(xelement);
            xelement.SetAttributeValue(OldRotate, Rotate);
            return xelement;
        }
        #endregion FromXElement\ToXElement
    }
}
