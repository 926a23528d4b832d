/*
 * The group entry of the diagram XML carries only identity, parent, position and z-order, and it
 * loads itself from an element in its constructor. GetXElements yields the direct child elements
 * named Group.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{
    sealed class DiagramGroupViewModel : DiagramEntityViewModel
    {
        private const string ItemName = "Group";        

        public DiagramGroupViewModel(DiagramViewModel parentDiagram, XElement xelement)
            : base(parentDiagram)
        {                                    
            FromXElement(xelement);            
        }

        public override XElement ToXElement()
        {
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        public static IEnumerable<XElement> GetXElements(XElement parentXElement)
        {
            return parentXElement.Elements(ItemName);
        }
    }
}
