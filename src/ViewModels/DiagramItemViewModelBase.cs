/*
 * Root of the diagram item hierarchy, holding identity, z-order, selection and validity state with
 * change notification. It also holds the reflection factory that turns XML element names into view
 * models: Create builds an item from an element name and then has it read its attributes, while
 * CreateIncomplete stops before reading. A separate event, raised through NotifyPropertyChanging,
 * carries a property name to subscribers apart from PropertyChanged.
 */
using KIWIMonitor.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{
    public class DiagramItemPropertyChangingEventArgs : EventArgs
    {
        private string propertyName;
        public string PropertyName
        {
            get { return propertyName; }
            set { propertyName = value; }
        }

        public DiagramItemPropertyChangingEventArgs(string propertyName)
        {
            this.PropertyName = propertyName;
        }
    }

    public abstract class DiagramItemViewModelBase : INotifyPropertyChanged
    {
        private const string IdAttributeName = "Id";
        private const string ZIndexAttributeName = "ZIndex";

        /// <summary>
        /// The constructor sets a new Guid, and the Id attribute replaces it on load, so a loaded
        /// item keeps the identity saved in the file.
        /// </summary>
        public Guid Id;

        public abstract XElement ToXElement();

        public event EventHandler<DiagramItemPropertyChangingEventArgs> DiagramItemPropertyChangingEvent;
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Public so that other code can raise the changing event for this item; the call routes
        /// through the overridable OnDiagramItemPropertyChangingEvent.
        /// </summary>
        public void NotifyPropertyChanging(string propertyName)
        {
            this.OnDiagramItemPropertyChangingEvent(new DiagramItemPropertyChangingEventArgs(propertyName));
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected int zindex = 0;
        public int ZIndex
        {
            get { return zindex; }
            set
            {
                if (zindex != value)
                {
                    zindex = value;
                    NotifyPropertyChanged(ZIndexAttributeName);


                }
            }
        }


        public List<DiagramItemViewModelBase> SelectedItems
        {
            // Reads through Parent, so Parent must be set.
            get { return this.Parent.SelectedItems; }

        }
        public DiagramViewModel Parent { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            // Selection shows only in EditorMode.SelectionMode or TextDrawingMode, and never when no WPF
            // Application is running. MainWindow must be of type MainWindow, or the cast throws.
            get
            {
                if (System.Windows.Application.Current != null)
                {
                    if (((MainWindow)System.Windows.Application.Current.MainWindow).Mode != EditorMode.SelectionMode
                        &&
                        ((MainWindow)System.Windows.Application.Current.MainWindow).Mode != EditorMode.TextDrawingMode)
                            return false;
                    else
                    return _isSelected;
                }
                else
                    return false;
            }
            // The setter stores the flag in any mode, and the getter shows it again once the mode
            // returns to selection or text drawing. A mode change raises no IsSelected
            // notification from here.
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        private bool _isInvalid;
        public bool IsInvalid
        {
            get { return _isInvalid; }
            set
            {
                if (_isInvalid != value)
                {
                    _isInvalid = value;
                    NotifyPropertyChanged("IsInvalid");
                }
            }
        }

        protected DiagramItemViewModelBase(DiagramViewModel parentDiagram)
        {
            this.Id = Guid.NewGuid();
            this.Parent = parentDiagram;
        }

        /// <summary>
        /// Derived overrides add their own attributes to the element they are handed and pass it
        /// along, so one element ends up with attributes from every level.
        /// </summary>
        protected virtual XElement ToXElement(XElement xelement)
        {
            xelement.SetAttributeValue(IdAttributeName, Id.ToString());
            xelement.SetAttributeValue(ZIndexAttributeName, ZIndex.ToString());

            return xelement;
        }

        public virtual void FromXElement(XElement xelement)
        {
            XAttribute attribute = xelement.Attribute(IdAttributeName);
            if (attribute != null)
            {
                // Guid parsing throws FormatException on a malformed value.
                Id = new Guid(attribute.Value);
            }

            attribute = xelement.Attribute(ZIndexAttributeName);
            if (attribute != null)
            {
                int zindex;
                // An unparsable ZIndex is ignored and the current value is kept.
                if (int.TryParse(attribute.Value, out zindex))
                {
                    this.ZIndex = zindex;
                }
            }
        }

        protected static DiagramItemViewModelBase CreateByName(string name, DiagramViewModel parentDiagram)
        {
            DiagramItemViewModelBase item = null;

            // The element name is wrapped as Diagram{name}ViewModel, so Line becomes
            // KIWIMonitor.ViewModels.DiagramLineViewModel; an unknown name gives null rather than
            // an exception.
            var typeName = "KIWIMonitor.ViewModels.Diagram" + name + "ViewModel";
            var type = Type.GetType(typeName);
            if (type != null)
            {
                // The type needs a public constructor that takes only the diagram, or
                // CreateInstance throws MissingMethodException.
                item = (DiagramItemViewModelBase)Activator.CreateInstance(type, new object[] { parentDiagram });
            }

            return item;
        }
        protected static DiagramItemViewModelBase CreateByNameLite(string name, DiagramViewModel parentDiagram)
        {
            DiagramItemViewModelBase item = null;

            // Unlike CreateByName, this uses the name as is, so it must already be the full class
            // name within the namespace.
            var typeName = "KIWIMonitor.ViewModels." + name;
            var type = Type.GetType(typeName);
            if (type != null)
            {
                item = (DiagramItemViewModelBase)Activator.CreateInstance(type, new object[] { parentDiagram });
            }

            return item;
        }

        public static DiagramItemViewModelBase Create(XElement xelement, DiagramViewModel parentDiagram)
        {
            var item = CreateByName(xelement.Name.ToString(), parentDiagram);
            if (item != null)
            {
                // An unknown element name returns null, and loading runs only when an item was
                // created.
                item.FromXElement(xelement);
            }

            return item;
        }

        public static DiagramItemViewModelBase CreateIncomplete(XElement xelement, DiagramViewModel parentDiagram)
        {
            // Returns a constructed but unloaded item, which keeps its fresh Id and defaults until
            // the caller runs FromXElement.
            return CreateByName(xelement.Name.ToString(), parentDiagram);
        }

        protected virtual void OnDiagramItemPropertyChangingEvent(DiagramItemPropertyChangingEventArgs e)
        {
            this.DiagramItemPropertyChangingEvent?.Invoke(this, e);
        }
    }
}
