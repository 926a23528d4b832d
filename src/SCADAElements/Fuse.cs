/*
 * Adds only an integer Rotate setting to a NonInteractiveElement. The XML overrides let the base
 * read or write its attributes first, then handle a Rotate attribute. The constructor fills the
 * rotate field directly, so building the element raises no Rotate notification.
 */
using KIWIMonitor.Helpers;
using KIWIMonitor.ViewModels;
using System.Xml.Linq;

namespace KIWIMonitor.SCADAElements {
    /// <summary>
    /// Предохранитель
    /// </summary>
    internal sealed class Fuse : NonInteractiveElement {
        /// <summary>
        /// Assigns the field, not the property, so no changing or changed notice is raised while
        /// the element is built.
        /// </summary>
        public Fuse(DiagramFuseViewModel parent) : base(parent) {
            Hint = "Подсказка";
            rotate = 0;
            ColorIndex = 5;
        }
        public static readonly string TypeName = "Предохранитель";

        #region Rotate
        /// <summary>
        /// Doubles as the name passed to the notifications and the XML attribute name.
        /// </summary>
        private const string OldRotate = "Rotate";
        private int rotate;
        public int Rotate {
            get => rotate;
            // The parent's changing notice, the store and the changed notice all happen only when
            // the value actually changes.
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
        /// TryParse skips a Rotate attribute that is not an integer, so loading keeps the current
        /// value instead of throwing.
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
        /// Rotate goes onto the given element after the base attributes, and that element is
        /// returned.
        /// </summary>
        public override XElement ToXElement(XElement xelement) {
            base.ToXElement(xelement);
            xelement.SetAttributeValue(OldRotate, Rotate);
            return xelement;
        }
        #endregion FromXElement\ToXElement
    }
}
