/*
 * Line item saved under the element name Line, with the graphical base's size, attributes and
 * position; Thickness is held and notified here but not written to XML at this level.
 */
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{
    sealed class DiagramLineViewModel : DiagramGraphicalElementViewModel
    {
        /// <summary>
        /// Matches the name CreateLine passes to the factory, so saved lines load back as this
        /// type.
        /// </summary>
        public const string ItemName = "Line";        

        protected double thickness;
        public double Thickness
        {
            get { return this.thickness; }
            set
            {
                if (this.thickness != value)
                {
                    this.thickness = value;
                    this.NotifyPropertyChanged("Thickness");
                }
            }
        }

        public DiagramLineViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            this.Height = 2;
            this.Width = 2;
            this.Thickness = 2;           
        }
       
        public override XElement ToXElement()
        {
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }
    }
}
