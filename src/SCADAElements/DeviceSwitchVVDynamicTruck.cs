/*
 * Models a circuit breaker on a truck as a diagram symbol. On top of MonitorDeviceSwitch, it keeps
 * a rotation, a second device id, and two extra signals, Work and Control, each with a Modbus
 * register address, a bit number and a source type. A source type of 0 pins its signal to false
 * and 1 pins it to true; any other value leaves the signal as it is. The Work_n and Control_n
 * flags expose that choice as boolean options. Work and Control feed three derived states, isWork,
 * isControl and isNotRepair, which are announced whenever either signal changes. The constructor
 * sets defaults, FromXElement reads the base attributes and then this class's, and ToXElement
 * writes the same names back.
 */
namespace KIWIMonitor.SCADAElements
{
    using System.Xml.Linq;
    using Helpers;
    using System;
    using ViewModels;

    internal sealed class DeviceSwitchVVDynamicTruck : MonitorDeviceSwitch
    {
        public static readonly string TypeName = "Выключатель с тележкой";

        private const string OldRotate = nameof(Rotate);
        private int idDevTruck;
        private int bitModbusWork;
        private int bitModbusControl;
        private int addrModbusWork;
        private int addrModbusControl;
        private bool work;
        private bool control;
        private int sourcetypework;
        private int sourcetypecontrol;
        private int rotate;

        #region свойства

        /// <summary>
        /// Guarded like the other integer properties of this class: an equal value returns early;
        /// otherwise ParentEntity is notified before the store and this object after.
        /// </summary>
        public int IdDevTruck
        {
            get => idDevTruck;
            set
            {
                if (idDevTruck == value)
                    return;
                ParentEntity.NotifyPropertyChanging(nameof(IdDevTruck));
                idDevTruck = value;
                NotifyPropertyChanged(nameof(IdDevTruck));
            }
        }
        /// <summary>
        /// Номер бита в регистре, который опрашивается для параметра "В работе"
        /// </summary>
        public int BitModbusWork
        {
            get => bitModbusWork;
            set
            {
                if (bitModbusWork == value)
                    return;
                ParentEntity.NotifyPropertyChanging(nameof(BitModbusWork));
                bitModbusWork = value;
                NotifyPropertyChanged(nameof(BitModbusWork));
            }
        }
        /// <summary>
        /// Номер бита в регистре, который опрашивается для параметра "Контроль цепей управления"
        /// </summary>
        public int BitModbusControl
        {
            get => bitModbusControl;
            set
            {
                if (bitModbusControl == value)
                    return;
                ParentEntity.NotifyPropertyChanging(nameof(BitModbusControl));
                bitModbusControl = value;
                NotifyPropertyChanged(nameof(BitModbusControl));
            }
        }
        public int AddrModbusControl
        {
            get => addrModbusControl;
            set
            {
                if (addrModbusControl == value)
                    return;
                ParentEntity.NotifyPropertyChanging(nameof(AddrModbusControl));
                addrModbusControl = value;
                NotifyPropertyChanged(nameof(AddrModbusControl));
            }
        }
        public int AddrModbusWork
        {
            get => addrModbusWork;
            set
            {
                if (addrModbusWork == value)
                    return;
                ParentEntity.NotifyPropertyChanging(nameof(AddrModbusWork));
                addrModbusWork = value;
                NotifyPropertyChanged(nameof(AddrModbusWork));
            }
        }
        public string AddrModbusWorkHex
        {
            // Formats the address as at least four upper-case hex digits after "0x", so 512 reads
            // as "0x0200".
            get => "0x" + addrModbusWork.ToString("X4");
            set
            {
                // Utils.CheckHex converts the text to an int and receives the current address as
                // its second argument. Only a result that differs from the stored address updates
                // the field and raises notifications.
                int src = Utils.CheckHex(value, addrModbusWork);
                if (AddrModbusWork != src)
                {
                    ParentEntity.NotifyPropertyChanging(nameof(AddrModbusWork));
                    addrModbusWork = src;
                    NotifyPropertyChanged(nameof(AddrModbusWork));
                    // Both the integer and the hex view are announced, since they share
                    // addrModbusWork.
                    NotifyPropertyChanged("AddrModbusWorkHex");
                }
            }
        }
        public string AddrModbusControlHex
        {
            get => "0x" + addrModbusControl.ToString("X4");
            set
            {
                int src = Utils.CheckHex(value, addrModbusControl);
                if (AddrModbusControl != src)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusControlHex");
                    addrModbusControl = src;
                    NotifyPropertyChanged(nameof(AddrModbusControl));
                    NotifyPropertyChanged("AddrModbusControlHex");
                }
            }
        }
        /// <summary>
        /// Параметр "В работе"
        /// </summary>
        public bool Work
        {
            get => work;
            set
            {
                if (work == value)
                    return;
                ParentEntity.NotifyPropertyChanging(nameof(Work));
                work = value;
                NotifyPropertyChanged(nameof(Work));
                // isNotRepair and isControl depend on Work as well as isWork.
                NotifyPropertyChanged(nameof(isNotRepair));
                NotifyPropertyChanged(nameof(isWork));
                NotifyPropertyChanged(nameof(isControl));
            }
        }
        /// <summary>
        /// Параметр "Контроль цепей управления"
        /// </summary>
        public bool Control
        {
            get => control;
            set
            {
                if (control == value)
                    return;
                ParentEntity.NotifyPropertyChanging(nameof(Control));
                control = value;
                NotifyPropertyChanged(nameof(Control));
                // Control also affects isNotRepair and isControl, so all three derived states are
                // announced, as they are for Work.
                NotifyPropertyChanged(nameof(isNotRepair));
                NotifyPropertyChanged(nameof(isWork));
                NotifyPropertyChanged(nameof(isControl));
            }
        }
        /// <summary>
        /// Источник сигнала: 0 - логическое значение false, 1 - логическое значение true, 2 - адрес параметра "В работе"
        /// </summary>
        public int SourceTypeWork
        {
            get => sourcetypework;
            set
            {
                // The field is stored before Work is forced, so the getter already returns the new
                // source type when Work's notifications fire.
                sourcetypework = value;
                // 0 forces Work to false and 1 forces it to true; 2, or any other value, leaves
                // Work as it was.
                if (SourceTypeWork == 0) Work = false;
                if (SourceTypeWork == 1) Work = true;
                NotifyPropertyChanged("Work_2");
                // The empty name is the INotifyPropertyChanged convention for "all properties",
                // which covers Work_0 and Work_1 as well as the Work_2 named above.
                NotifyPropertyChanged("");
            }
        }
        /// <summary>
        /// Источник сигнала: 0 - логическое значение false, 1 - логическое значение true, 2 - адрес параметра "Контроль цепей управления"
        /// </summary>
        public int SourceTypeControl
        {
            get => sourcetypecontrol;
            set
            {
                sourcetypecontrol = value;
                if (SourceTypeControl == 0) Control = false;
                if (SourceTypeControl == 1) Control = true;
                NotifyPropertyChanged("Control_2");
                NotifyPropertyChanged("");
            }
        }
        /// <summary>
        /// Returns Work unchanged, under a name that matches isControl and isNotRepair.
        /// </summary>
        public bool isWork
        {
            get
            {
                if (Work)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// True only when Work is off and Control is on. Work=false with Control=true gives true;
        /// Work=true gives false whatever Control is.
        /// </summary>
        public bool isControl
        {
            get
            {
                if (!Work)
                    if (Control)
                        return true;
                    else
                        return false;
                else
                    return false;
            }
        }
        /// <summary>
        /// Work OR Control, so it is false only when both are off. With Work=false and Control=true
        /// it reads true, like isControl, while isWork reads false.
        /// </summary>
        public bool isNotRepair
        {
            get
            {
                if (Work)
                    return true;
                else
                    if (Control)
                    return true;
                else
                    return false;
            }
        }


        /// <summary>
        /// Источник сигнала: 0 - логическое значение false
        /// </summary>
        public bool Work_0
        {
            // True exactly when the source type is 0. A loaded value outside 0–2, such as 4, makes
            // all three Work_n flags read false.
            get => SourceTypeWork != 0 ? false : true;
            set
            {
                // Only true selects a source. False is ignored, so clearing one option does not
                // change the stored type.
                if (value)
                    SourceTypeWork = 0;
            }
        }
        /// <summary>
        /// Источник сигнала: 1 - логическое значение true
        /// </summary>
        public bool Work_1
        {
            get => SourceTypeWork == 1 ? true : false;
            set
            {
                if (value)
                    SourceTypeWork = 1;
            }
        }
        /// <summary>
        /// Источник сигнала: 2 - адрес
        /// </summary>
        public bool Work_2
        {
            get => SourceTypeWork == 2 ? true : false;
            set
            {
                if (value)
                    SourceTypeWork = 2;
            }
        }
        /// <summary>
        /// Источник сигнала: 0 - логическое значение false
        /// </summary>
        public bool Control_0
        {
            // The Control_n flags mirror the Work_n flags, but for SourceTypeControl.
            get => SourceTypeControl != 0 ? false : true;
            set
            {
                if (value)
                    SourceTypeControl = 0;
            }
        }
        /// <summary>
        /// Источник сигнала: 1 - логическое значение true
        /// </summary>
        public bool Control_1
        {
            get => SourceTypeControl == 1 ? true : false;
            set
            {
                if (value)
                    SourceTypeControl = 1;
            }
        }
        /// <summary>
        /// Источник сигнала: 2 - адрес
        /// </summary>
        public bool Control_2
        {
            get => SourceTypeControl == 2 ? true : false;
            set
            {
                if (value)
                    SourceTypeControl = 2;
            }
        }
        public int Rotate
        {
            get => rotate;
            set
            {
                if (rotate == value)
                    return;
                ParentEntity.NotifyPropertyChanging(OldRotate);
                rotate = value;
                NotifyPropertyChanged(OldRotate);
            }
        }
        #endregion

        /// <summary>
        /// Setters called here can notify ParentEntity. AddrModbusWorkHex and AddrModbusControlHex
        /// reach it whenever the parsed address differs from the initial 0, so ParentEntity must be
        /// non-null once the base constructor has run.
        /// </summary>
        public DeviceSwitchVVDynamicTruck(DiagramDeviceSwitchVVDynamicTruckViewModel parent) : base(parent)
        {
            rotate = 0;
            dhm = 4;
            dwm = 1;
            Hint = "Подсказка";
            IdDev = -1;
            AddrModbusRPOHex = "0x0200";
            AddrModbusRPVHex = "0x0200";
            AddrModbusWorkHex = "0x0200";
            AddrModbusControlHex = "0x0200";
            BitModbusRPO = 0;
            BitModbusRPV = 0;
            BitModbusWork = 0;
            BitModbusControl = 0;
            ColorIndex = 1;
            SourceTypeRPO = 0;
            SourceTypeRPV = 0;
            RPO = false;
            RPV = false;
            // Setting SourceTypeControl and SourceTypeWork to 0 already forces Control and Work to
            // false, so the two assignments after them find equal values and return early.
            SourceTypeControl = 0;
            SourceTypeWork = 0;
            Work = false;
            Control = false;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            // Rotate is parsed with TryParse and keeps 0 on bad input, unlike the attributes
            // below.
            XAttribute attribute = xelement.Attribute(OldRotate);
            if (attribute != null)
            {
                int src;
                if (int.TryParse(attribute.Value, out src))
                {
                    Rotate = src;
                }
            }

            attribute = xelement.Attribute("IdDevTruck");
            // Int32.Parse throws FormatException on a non-integer value, so from here on a
            // malformed attribute ends the load with an exception instead of being skipped.
            if (attribute != null) IdDevTruck = Int32.Parse(attribute.Value);
            attribute = xelement.Attribute("BitModbusWork");
            if (attribute != null) BitModbusWork = Int32.Parse(attribute.Value);
            attribute = xelement.Attribute("BitModbusControl");
            if (attribute != null) BitModbusControl = Int32.Parse(attribute.Value);
            attribute = xelement.Attribute("AddrModbusWorkHex");
            // Addresses are stored as hex text and passed back through the hex setters, so they
            // follow the same Utils.CheckHex path as user input.
            if (attribute != null) AddrModbusWorkHex = attribute.Value;
            attribute = xelement.Attribute("AddrModbusControlHex");
            if (attribute != null) AddrModbusControlHex = attribute.Value;
            attribute = xelement.Attribute("SourceTypeWork");
            // Source types load after the addresses. A loaded 0 or 1 sets Work to match; Work
            // itself is never written to XML, so with 2 it keeps its current value.
            if (attribute != null) SourceTypeWork = Int32.Parse(attribute.Value);
            attribute = xelement.Attribute("SourceTypeControl");
            if (attribute != null) SourceTypeControl = Int32.Parse(attribute.Value);
        }

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            xelement.SetAttributeValue(OldRotate, Rotate);
            // The field is written directly and holds the same value that IdDevTruck returns.
            xelement.SetAttributeValue("IdDevTruck", idDevTruck);
            xelement.SetAttributeValue("BitModbusWork", BitModbusWork);
            xelement.SetAttributeValue("BitModbusControl", BitModbusControl);
            // Addresses are saved in their 0x-prefixed hex form, which is what FromXElement passes
            // back to the hex setters.
            xelement.SetAttributeValue("AddrModbusWorkHex", AddrModbusWorkHex);
            xelement.SetAttributeValue("AddrModbusControlHex", AddrModbusControlHex);
            xelement.SetAttributeValue("SourceTypeWork", SourceTypeWork);
            xelement.SetAttributeValue("SourceTypeControl", SourceTypeControl);
            return xelement;
        }
    }
}
