/*
 * Shape item saved under the element name Shape. ToXElement hands the element to Attributes before
 * the base writes size and position, so Attributes must be set.
 */
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{
    sealed class DiagramShapeViewModel : DiagramGraphicalElementViewModel
    {
        const string ItemName = "Shape";
                
        public DiagramShapeViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {           
        }
       

        public override XElement ToXElement()
        {
            var xelement = new XElement(ItemName);
            Attributes.ToXElement(xelement);

            return base.ToXElement(xelement);
        }
    }
}
