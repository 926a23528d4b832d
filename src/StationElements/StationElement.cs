/*
 * Base for named station elements that are shown through a view model and saved to XML. Edits to
 * Name, Notes and ElementRank go through setters that skip unchanged values, raise notifications
 * and flag the main window's current data as unsaved. Name and Notes also warn the parent entity
 * before they change. ToXElement and FromXElement round-trip Name and Notes as attributes, on top
 * of what the base class stores.
 */
using System.Xml.Linq;
using KIWIMonitor.ViewModels;

namespace KIWIMonitor.StationElements
{
    public abstract class StationElement : EntityAttributesViewModel
    {
        public static readonly string TypeName = "--???--";

        private string _name = string.Empty;
        public string Name
        {
            get => _name;
            set
            {
                // Returning early on an equal value keeps a reassignment from flagging unsaved
                // data.
                if (_name == value) return;
                ParentEntity?.NotifyPropertyChanging(nameof(Name));
                _name = value;
                NotifyPropertyChanged();
                ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.HasUnsavedData = true;
            }
        }

        private string _notes = null;
        public string Notes
        {
            get => _notes;
            set
            {
                if (_notes != value)
                {
                    ParentEntity?.NotifyPropertyChanging(nameof(Notes));
                    // An empty string is stored as null, so ToXElement passes null and no Notes
                    // attribute is written.
                    if (value == string.Empty)
                    {
                        _notes = null;
                    }
                    else
                    {
                        _notes = value;
                    }
                    NotifyPropertyChanged();
                    ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.HasUnsavedData = true;
                }
            }
        }

        private int _elementRank = 0;
        public int ElementRank
        {
            get => _elementRank;
            set
            {
                if (_elementRank == value) return;
                // Rank is not written by ToXElement and does not notify the parent before it
                // changes.
                _elementRank = value;
                NotifyPropertyChanged();
                ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.HasUnsavedData = true;
            }
        }

        protected StationElement()
        {
        }

        protected StationElement(StationElement parent)
        {
        }

        protected StationElement(XElement attr)
        {
            // FromXElement is virtual, so an override in a derived class runs here, before that
            // class's own constructor body.
            FromXElement(attr);
        }

        public virtual void ResetRank() => ElementRank = 0;

        public virtual void CopyTo(StationElement obj)
        {
            // Assigning through the target's setters means the copy also raises notifications and
            // flags unsaved data.
            obj.Name = string.Copy(this.Name);
            if (this.Notes == null)
            {
                obj.Notes = null;
            }
            else
            {
                obj.Notes = string.Copy(this.Notes);
            }
        }

        public override XElement ToXElement(XElement xelement)
        {
            xelement = base.ToXElement(xelement);
            xelement.SetAttributeValue("Name", this.Name);
            xelement.SetAttributeValue("Notes", this.Notes);
            return xelement;
        }

        /// <summary>
        /// Name is read from the "Name" attribute that ToXElement writes, or else from "Hint". Missing
        /// attributes leave the current values unchanged.
        /// </summary>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            var attr = xelement.Attribute("Name") ?? xelement.Attribute("Hint");
            if (attr != null)
                this.Name = attr.Value;
            attr = xelement.Attribute("Notes");
            if (attr != null)
                this.Notes = attr.Value;
        }
    }
}
