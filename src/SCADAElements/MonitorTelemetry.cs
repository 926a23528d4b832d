/*
 * Adds an integer ValueTicks to SCADAElement with change notification. It carries the value
 * through CopyTo and through XML save and load, calling the base class first each time.
 */
using System.Xml.Linq;
using KIWIMonitor.ViewModels;

namespace KIWIMonitor.SCADAElements
{
    abstract class MonitorTelemetry : SCADAElement
    {
        int _valueTicks = 0;
        public int ValueTicks
        {
            get { return _valueTicks; }
            set
            {
                // An equal value returns early, so neither the parent's changing notice nor
                // PropertyChanged fires.
                if (_valueTicks == value) return;
                ParentEntity.NotifyPropertyChanging("ValueTicks");
                _valueTicks = value;
                NotifyPropertyChanged("ValueTicks");
            }
        }

        public MonitorTelemetry(DiagramMonitorTelemetryViewModel parent)
            : base(parent)
        {

        }

        public override void CopyTo(SCADAElement obj)
        {
            base.CopyTo(obj);

            (obj as MonitorTelemetry).ValueTicks = ValueTicks;
        }

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);

            xelement.SetAttributeValue("ValueTicks", ValueTicks);

            return xelement;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            XAttribute xattrib = xelement.Attribute("ValueTicks");
            if (xattrib != null)
            {
                // int.Parse throws on non-numeric text. A missing attribute leaves the current
                // value unchanged.
                ValueTicks = int.Parse(xattrib.Value);
            }
        }
    }
}
