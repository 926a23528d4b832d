/*
 * Base for sized graphical diagram items, each paired with an attributes object chosen by type
 * name. The factory methods build an item through reflection and then attach the matching
 * attributes view model. Loading from XML restores Width and Height, rebuilds the attributes
 * object from the element name and lets it read its own attributes. Saving writes the size, then
 * the attributes, then the entity and base attributes, all into the same element.
 */
using KIWIMonitor.Helpers;
using System;
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{    
    public abstract class DiagramGraphicalElementViewModel : DiagramEntityViewModel
    {        

        private const string WidthAttributeName = "Width";
        private const string HeightAttributeName = "Height";

        /// <summary>
        /// The dragged type's short name, for example DiagramTUButtonViewModel, is resolved as is
        /// inside the view-model namespace, and attributes are attached only for names that
        /// CreateAttributesObjectLite matches.
        /// </summary>
        public static DiagramGraphicalElementViewModel CreateFromDragObject(DragObject dragObject, DiagramViewModel parentDiagram)
        {
            var item = (DiagramGraphicalElementViewModel)CreateByNameLite(dragObject.ContentType.Name, parentDiagram);

            item.CreateAttributesObjectLite(dragObject.ContentType.Name);

            return item;
        }

        public readonly double MinLength = 4;
        public readonly double MinWidth = 2;
        public readonly double MinHeight = 2;

        public DiagramGraphicalElementViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            this.Width = 0;
            this.Height = 0;
        }


        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            var attribute = xelement.Attribute(WidthAttributeName);
            double width;
            if (attribute != null)
            {
                if (double.TryParse(Utils.ReplaceSeparator(attribute.Value), out width))
                {
                    // A stored zero is skipped, so the size set by the constructor stays.
                    if (width != 0)  this.Width = width;
                }
            }

            attribute = xelement.Attribute(HeightAttributeName);
            double height;
            if (attribute != null)
            {
                if (double.TryParse(Utils.ReplaceSeparator(attribute.Value), out height))
                {
                    if (height != 0)  this.Height = height;
                }
            }

            // The element name selects the attributes type, so Line gives LineAttributesViewModel.
            // This replaces any attributes object built by the factory, so the loaded values take
            // over.
            CreateAttributesObject(xelement.Name.ToString());

            this.Attributes.FromXElement(xelement);                       
        }

        public static DiagramGraphicalElementViewModel CreateLine(DiagramViewModel parentDiagram)
        {
            return Create("Line", parentDiagram);
        }

        public static DiagramGraphicalElementViewModel CreateRectangle(DiagramViewModel parentDiagram)
        {
            return Create("Rectangle", parentDiagram);
        }

        public static DiagramGraphicalElementViewModel CreateShape(DiagramViewModel parentDiagram)
        {
            return Create("Shape", parentDiagram);
        }

        public static DiagramGraphicalElementViewModel CreateTextBox(DiagramViewModel parentDiagram)
        {
            return Create("LabelE", parentDiagram);
        }

        protected override XElement ToXElement(XElement xelement)
        {

            xelement.SetAttributeValue(WidthAttributeName, this.Width.ToString());
            xelement.SetAttributeValue(HeightAttributeName, this.Height.ToString());

            this.Attributes.ToXElement(xelement);
            return base.ToXElement(xelement);
        }

        /// <summary>
        /// For Line, this resolves DiagramLineViewModel through CreateByName and then
        /// LineAttributesViewModel, whose constructor must take the item as its single argument.
        /// </summary>
        private static DiagramGraphicalElementViewModel Create(string typeName, DiagramViewModel parentDiagram)
        {
            var item = (DiagramGraphicalElementViewModel)CreateByName(typeName, parentDiagram);
            item.CreateAttributesObject(typeName);
            return item;
        }

        private void CreateAttributesObject(string typeName)
        {
            var newTypeName = "KIWIMonitor.ViewModels." + typeName + "AttributesViewModel";
            Attributes = (GraphicalElementAttributesViewModel)Activator.CreateInstance(Type.GetType(newTypeName), new object[] { this });
            
        }

        private void CreateAttributesObjectLite(string typeName)
        {
            // IndexOf must be above zero, so DiagramTUButtonViewModel matches at index 7 but a
            // name starting with TUButton does not; for any other name Attributes is left as it
            // was.
            if (typeName.IndexOf("TUButton") > 0)
            {
                var newTypeName = "KIWIMonitor.ViewModels.TUButtonAttributesViewModel";
                Attributes = (GraphicalElementAttributesViewModel)Activator.CreateInstance(Type.GetType(newTypeName), new object[] { this });
            }
        }
    }
}
