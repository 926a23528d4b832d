/*
 * Button item whose element name TUButton maps on load to TUButtonAttributesViewModel, the same
 * type that drag creation attaches; it starts at 50 by 25.
 */
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{
    sealed class DiagramTUButtonViewModel : DiagramGraphicalElementViewModel
    {
        public const string ItemName = "TUButton";

        public static readonly string TypeName = "Кнопка ТУ";

        public DiagramTUButtonViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            this.Width = 50;
            this.Height = 25;
        }

        public override XElement ToXElement()
        {
            var xelement = new XElement(ItemName);
            Attributes.ToXElement(xelement);

            return base.ToXElement(xelement);
        }
    }
}
