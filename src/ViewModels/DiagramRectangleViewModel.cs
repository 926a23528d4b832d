/*
 * Rectangle item that adds only its element name, which also selects RectangleAttributesViewModel
 * when the item is created or loaded.
 */
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{
    sealed class DiagramRectangleViewModel : DiagramGraphicalElementViewModel
    {
        const string ItemName = "Rectangle";

        public DiagramRectangleViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
        }

        public override XElement ToXElement()
        {
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }        
    }
}
