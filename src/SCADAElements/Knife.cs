/*
 * Adds an integer Rotate setting to a MonitorDeviceSwitch element. The constructor resets the
 * device id, addresses and bits to fixed defaults. The XML overrides run the base first so the
 * shared switch attributes come before Rotate.
 */
using KIWIMonitor.ViewModels;
using System.Xml.Linq;

namespace KIWIMonitor.SCADAElements {
    /// <summary>
    /// Заземляющий нож
    /// </summary>
    internal sealed class Knife : MonitorDeviceSwitch {
        /// <summary>
        /// The -1 id is assigned ahead of the addresses and bits, so the 0x0200 addresses and bit 0
        /// set next win over anything the IdDev setter copies from a matching device.
        /// </summary>
        public Knife(DiagramKnifeViewModel parent) : base(parent) {
            Hint = "Подсказка";
            IdDev = -1;
            AddrModbusRPOHex = "0x0200";
            AddrModbusRPVHex = "0x0200";
            BitModbusRPO = 0;
            BitModbusRPV = 0;
            rotate = 0;
            ColorIndex = 5;
        }
        public static readonly string TypeName = "Заземляющий нож";

        #region Rotate
        /// <summary>
        /// Both the notified property name and the XML attribute name come from this one constant.
        /// </summary>
        private const string OldRotate = "Rotate";
        private int rotate;
        public int Rotate {
            get => rotate;
            // The value is stored only when it changes; the changing notice goes to the parent
            // before the store.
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
        /// A Rotate attribute that is missing or fails TryParse is ignored, keeping the existing
        /// value.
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
        /// Adds Rotate after the base attributes and returns the element it was given.
        /// </summary>
        public override XElement ToXElement(XElement xelement) {
            base.ToXElement(xelement);
            xelement.SetAttributeValue(OldRotate, Rotate);
            return xelement;
        }
        #endregion FromXElement\ToXElement
    }
}
