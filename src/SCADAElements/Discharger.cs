/*
 * Adds only an integer Rotate setting to a NonInteractiveElement. The constructor writes the
 * rotate field directly. The XML overrides let the base read or write its attributes first, then
 * handle a Rotate attribute of their own.
 */
using KIWIMonitor.ViewModels;
using System.Xml.Linq;

namespace KIWIMonitor.SCADAElements {

    internal sealed class Discharger : NonInteractiveElement {
        /// <summary>
        /// Writing the rotate field instead of the Rotate property sets the initial value without
        /// raising any notification.
        /// </summary>
        public Discharger(DiagramDischargerViewModel parent) : base(parent) {
            Hint = "Подсказка";
            rotate = 0;
            ColorIndex = 5;
        }
        public static readonly string TypeName = "Разрядник";

        #region Rotate
        /// <summary>
        /// Serves as both the notified property name and the XML attribute name.
        /// </summary>
        private const string OldRotate = "Rotate";
        private int rotate;
        public int Rotate {
            get => rotate;
            // A new value is stored only when it differs; the parent's changing notice comes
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
        /// A Rotate attribute that is missing or not an integer is ignored, so the current value
        /// stays.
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
        /// Rotate is written after the base attributes onto the element passed in, and that same
        /// element is returned.
        /// </summary>
        public override XElement ToXElement(XElement xelement) {
            base.ToXElement(xelement);
            xelement.SetAttributeValue(OldRotate, Rotate);
            return xelement;
        }
        #endregion FromXElement\ToXElement
    }
}
