/*
 * Base for the attributes of a diagram element: name, hint, notes, connection state and rank. Most
 * setters skip unchanged values, call ParentEntity.NotifyPropertyChanging before storing and raise
 * PropertyChanged after. ToXElement and FromXElement persist Name, Notes and Hint as XML
 * attributes, and CopyTo copies the same three. Connected and ElementRank are neither saved nor
 * copied.
 */
using System.Xml.Linq;
using KIWIMonitor.ViewModels;

namespace KIWIMonitor.SCADAElements
{
    abstract class SCADAElement : EntityAttributesViewModel
    {
        public static readonly string TypeName = "SCADAElement";

        private string hint = string.Empty;

        public string Hint
        {
            get { return hint; }
            set
            {
                if (hint != value)
                {
                    ParentEntity.NotifyPropertyChanging("Hint");
                    hint = value;
                    NotifyPropertyChanged("Hint");
                }
            }
        }

        public bool IsDisconnect
        {
            // Reads as the negation of Connected.
            get { return !connected; }
            set
            {
                if (!(isDisconnect == value)) isDisconnect = value;
            }
        }

        bool connected = false;

        bool isDisconnect = false;

        public bool Connected
        {
            get { return connected; }
            set
            {
                if (!(connected == value))
                {
                    ParentEntity.NotifyPropertyChanging("Connected");
                    connected = value;
                    // An empty property name means all properties changed, so bindings re-read
                    // every property, including IsDisconnect.
                    NotifyPropertyChanged("");
                    NotifyPropertyChanged("Connected");
                    NotifyPropertyChanged("isConnected");
                    NotifyPropertyChanged("isDisconnect");
                }
            }
        }

        string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                ParentEntity.NotifyPropertyChanging("Name");
                _name = value;
                NotifyPropertyChanged("Name");
                ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.HasUnsavedData = true;
            }
        }

        string _notes = null;
        public string Notes
        {
            get { return _notes; }
            set
            {
                if (_notes != value)
                {
                    ParentEntity.NotifyPropertyChanging("Notes");
                    // An empty string is stored as null, so empty and absent notes are the same
                    // state.
                    if (value == string.Empty)
                    {
                        _notes = null;
                    }
                    else
                    {
                        _notes = value;
                    }
                    NotifyPropertyChanged("Notes");
                }
            }
        }

        int _elementRank = 0;
        public int ElementRank
        {
            get { return _elementRank; }
            // Unlike the other setters, this one sends no changing notice to ParentEntity.
            set
            {
                if (_elementRank == value) return;
                _elementRank = value;
                NotifyPropertyChanged("ElementRank");
            }
        }

        protected SCADAElement(DiagramSCADAElementViewModel parent)
            : base(parent)
        {

        }

        public virtual void ResetRank()
        {
            ElementRank = 0;
        }

        public override XElement ToXElement(XElement xelement)
        {
            xelement = base.ToXElement(xelement);

            // SetAttributeValue with a null value removes the attribute, so null Notes are not
            // written. Hint starts empty and is written as an empty attribute.
            xelement.SetAttributeValue("Hint", Hint);


            xelement.SetAttributeValue("Name", Name);
            xelement.SetAttributeValue("Notes", Notes);

            return xelement;
        }

        public virtual void CopyTo(SCADAElement obj)
        {
            // Goes through the target's setters, so the target raises its own notifications and
            // marks data as unsaved.
            obj.Name = string.Copy(Name);
            obj.Hint = Hint;

            if (Notes == null)
            {
                obj.Notes = null;
            }
            else
            {
                obj.Notes = string.Copy(Notes);
            }
        }
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            // Each attribute is optional; a missing one leaves the current value. Values pass
            // through the setters, so a Notes value of "" loads as null.
            XAttribute xattrib = xelement.Attribute("Name");
            if (xattrib != null)
            {
                Name = xattrib.Value;
            }

            xattrib = xelement.Attribute("Notes");
            if (xattrib != null)
            {
                Notes = xattrib.Value;
            }

            xattrib = xelement.Attribute("Hint");
            if (xattrib != null)
            {
                Hint = (xattrib.Value).ToString();
            }
        }
    }
}
