/*
 * Adds tree membership, position and size with change notification to the diagram item base, and
 * extends its XML round trip with parent and position attributes. Subclasses call
 * ToXElement(XElement) with an element they have already named, and FromXElement reads the same
 * attribute names back, running the base first. Width and Height are kept here, but only the
 * derived graphical elements write and read them.
 */
using System;
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{
    public abstract class DiagramEntityViewModel : DiagramItemViewModelBase
    {
        /// <summary>
        /// These names double as the property names passed to NotifyPropertyChanged, so renaming
        /// one changes both the XML attribute and the binding notification.
        /// </summary>
        private const string ParentIdAttributeName = "ParentId";
        private const string LeftAttributeName = "Left";
        private const string TopAttributeName = "Top";

        protected Guid parentId;
        protected double left;
        protected double top;
        protected double width;
        /// <summary>
        /// Derived classes in this document assign through the properties rather than these fields,
        /// which keeps the zero-to-one size rule and the change notifications.
        /// </summary>
        protected double height;
        private EntityAttributesViewModel attributes;

        public Guid ParentId
        {
            get { return parentId; }
            set
            {
                // Guid.Empty stands for no parent, and ToXElement omits the attribute in that
                // case.
                if (parentId != value)
                {
                    parentId = value;
                    NotifyPropertyChanged(ParentIdAttributeName);
                }
            }
        }
        /// <summary>
        /// Both visibility getters read a static flag on each get and raise no PropertyChanged
        /// themselves.
        /// </summary>
        public bool IsNoninterectiveVisible
        {
            get
            {
                if (MainWindow.NoninteractiveVisible)
                    return true;
                else
                    return false;
            }

        }

        public bool IsInterectiveVisible
        {
            get
            {
                if (MainWindow.InteractiveVisible)
                    return true;
                else
                    return false;
            }

        }

        public double Left
        {
            get { return left; }
            set
            {
                if (left != value)
                {
                    left = value;
                    NotifyPropertyChanged(LeftAttributeName);
                }
            }
        }

        public double Top
        {
            get { return top; }
            set
            {
                if (top != value)
                {
                    top = value;
                    NotifyPropertyChanged(TopAttributeName);
                }
            }
        }


        public double Width
        {
            get { return width; }
            set
            {
                if (width != value)
                {
                    // Zero is stored as 1, so setting Width to 0 on an item of width 5 leaves it
                    // at 1; negative values pass through unchanged.
                    if (value == 0)
                    {
                        width = 1;
                    }
                    else
                        width = value;

                    NotifyPropertyChanged("Width");
                    NotifyPropertyChanged("");
                }
            }
        }
        public double Height
        {
            get { return height; }
            set
            {
                if (height != value)
                {
                    // Same zero-to-one rule as Width.
                    if (value == 0)
                    {
                        height = 1;
                    }
                    else
                        height = value;

                    NotifyPropertyChanged("Height");
                    NotifyPropertyChanged("");
                }
            }
        }

        public EntityAttributesViewModel Attributes
        {
            get { return attributes; }
            set
            {
                if (attributes != value)
                {
                    attributes = value;
                    NotifyPropertyChanged("Attributes");
                }
            }
        }

        protected DiagramEntityViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
        }

        /// <summary>
        /// Writes Id and ZIndex through the base first, then ParentId when it is set, then Left and
        /// Top.
        /// </summary>
        protected override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);

            if (ParentId != Guid.Empty)
            {
                xelement.SetAttributeValue(ParentIdAttributeName, ParentId.ToString());
            }

            // Left and Top are written with the current culture; on load either decimal separator
            // is read, so a file from another culture keeps its positions. A value that fails to
            // parse leaves the property unchanged.
            xelement.SetAttributeValue(LeftAttributeName, Left.ToString());
            xelement.SetAttributeValue(TopAttributeName, Top.ToString());

            return xelement;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            XAttribute attribute = xelement.Attribute(ParentIdAttributeName);
            if (attribute != null)
            {
                // The Guid constructor throws FormatException on a malformed value, and the
                // exception stops the rest of this load.
                ParentId = new Guid(attribute.Value);
            }

            attribute = xelement.Attribute(LeftAttributeName);
            double left;
            if (attribute != null)
            {
                if (double.TryParse(Helpers.Utils.ReplaceSeparator(attribute.Value), out left))
                {
                    // Assigning through the property raises PropertyChanged, so bound views move
                    // during load.
                    Left = left;
                }
            }

            attribute = xelement.Attribute(TopAttributeName);
            double top;
            if (attribute != null)
            {
                if (double.TryParse(Helpers.Utils.ReplaceSeparator(attribute.Value), out top))
                {
                    Top = top;
                }
            }

        }
    }
}
