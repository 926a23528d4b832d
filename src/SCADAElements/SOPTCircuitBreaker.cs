/*
 * Holds one circuit-breaker element of a SCADA diagram: where its state and alarm bits live in a
 * Modbus register array, how each bit is sourced, and which colour index it shows. UpdateData
 * reads a device's registers into State and Alarm. UpdateCircuitBreaker turns Connected, State and
 * Alarm into the IsOn/IsOff/IsAlarm flags and the current ColorIndex. The State and Alarm setters
 * do not call UpdateCircuitBreaker, so the flags and colour only change when a setter that does
 * call it runs, or when it is called directly. FromXElement and ToXElement read and write the
 * configuration as attributes on an XML element.
 */
using System;
using System.Xml.Linq;
using KIWIMonitor.Helpers;
using KIWIMonitor.StationElements;
using KIWIMonitor.ViewModels;

namespace KIWIMonitor.SCADAElements
{
    sealed class SOPTCircuitBreaker : SCADAElement
    {
        private int idDev;
        /// <summary>
        /// Reserve device ids, three entries of -1 from the constructor; FromXElement and
        /// ToXElement walk this array by its current length.
        /// </summary>
        private int[] idDevReserve;
        /// <summary>
        /// Colour shown whenever Connected is false, whatever the state bit says.
        /// </summary>
        private int colorIndexUnknown;
        private int colorIndexTrue;
        private int colorIndexFalse;

        /// <summary>
        /// Derived value chosen by UpdateCircuitBreaker from the three configured colour indexes.
        /// </summary>
        private int colorIndex;

        private int bitModbusState;
        private int addrModbusState;
        /// <summary>
        /// Source codes: 0 forces State false, 1 forces it true, and any other value (2 in the
        /// radio properties) takes it from the register bit.
        /// </summary>
        private int sourceTypeState;
        private bool stateInverse;

        private int bitModbusAlarm;
        private int addrModbusAlarm;
        private int sourceTypeAlarm;

        private bool state;
        private bool alarm;
        /// <summary>
        /// Orientation code; 0 and 2 give a wide 75x50 shape, other values a tall 50x75 one.
        /// </summary>
        private int directionIndex;

        private Boolean connected;
        private Boolean isAlarm;
        private Boolean isDisconnect;
        private Boolean isOn;
        private Boolean isOff;

        public static readonly string TypeName = "Автоматический выключатель";

        public int IdDev
        {
            get { return this.idDev; }
            set
            {
                // The change check guards only the notification; the Connected assignment and
                // colour refresh below run on every set, even with an unchanged value.
                if (this.idDev != value)
                {
                    this.ParentEntity.NotifyPropertyChanging("IdDev");
                    this.idDev = value;

                    this.NotifyPropertyChanged("IdDev");

                    foreach (DeviceItem item in DevicesViewModel.DevicesCollection)
                    {
                        if (item.IdDev == this.IdDev)
                        {
                        }
                    }
                }

                // A negative id such as the constructor's -1 sets Connected to true; any id of
                // zero or more sets it false, and UpdateCircuitBreaker then repaints from that.
                if (this.idDev < 0)
                {
                    Connected = true;
                    IsDisconnect = false;
                }
                else
                {
                    Connected = false;
                    IsDisconnect = true;
                }
                this.UpdateCircuitBreaker();
            }
        }

        public int[] IdDevReserve
        {
            get { return this.idDevReserve; }
            set
            {
                if (this.idDevReserve != value)
                {
                    this.ParentEntity.NotifyPropertyChanging("IdDevReserve");
                    this.idDevReserve = value;
                    this.NotifyPropertyChanged("IdDevReserve");
                }
            }
        }

        public int ColorIndexUnknown
        {
            get { return this.colorIndexUnknown; }
            set
            {
                if (this.colorIndexUnknown != value)
                {
                    this.ParentEntity.NotifyPropertyChanging("ColorIndexUnknown");
                    this.colorIndexUnknown = value;
                    this.NotifyPropertyChanged("ColorIndexUnknown");
                }
            }
        }

        /// <summary>
        /// Besides its own notification, this setter announces ColorIndex as changing before
        /// recomputing it, so views bound to the colour refresh.
        /// </summary>
        public int ColorIndexTrue
        {
            get { return this.colorIndexTrue; }
            set
            {
                if (this.colorIndexTrue != value)
                {
                    this.ParentEntity.NotifyPropertyChanging("ColorIndexTrue");
                    this.colorIndexTrue = value;
                    this.NotifyPropertyChanged("ColorIndexTrue");

                    this.ParentEntity.NotifyPropertyChanging("ColorIndex");
                    this.NotifyPropertyChanged("ColorIndex");

                    this.UpdateCircuitBreaker();
                }
            }
        }

        public int ColorIndexFalse
        {
            get { return this.colorIndexFalse; }
            set
            {
                if (this.colorIndexFalse != value)
                {
                    this.ParentEntity.NotifyPropertyChanging("ColorIndexFalse");
                    this.colorIndexFalse = value;
                    this.NotifyPropertyChanged("ColorIndexFalse");
                    this.UpdateCircuitBreaker();
                }
            }
        }

        #region Options

        /// <summary>
        /// Normally written by UpdateCircuitBreaker; a value set here directly is overwritten the
        /// next time that method runs.
        /// </summary>
        public int ColorIndex
        {
            get { return this.colorIndex; }
            set
            {
                if (this.colorIndex != value)
                {
                    this.ParentEntity.NotifyPropertyChanging("ColorIndex");
                    this.colorIndex = value;
                    this.NotifyPropertyChanged("ColorIndex");
                }
            }
        }

        public int BitModbusState
        {
            get { return this.bitModbusState; }
            set
            {
                if (this.bitModbusState != value)
                {
                    this.ParentEntity.NotifyPropertyChanging("BitModbusState");
                    this.bitModbusState = value;
                    this.NotifyPropertyChanged("BitModbusState");
                }
            }
        }
        public int AddrModbusState
        {
            get { return this.addrModbusState; }
            set
            {
                if (this.addrModbusState != value)
                {
                    this.ParentEntity.NotifyPropertyChanging("AddrModbusState");
                    this.addrModbusState = value;
                    this.NotifyPropertyChanged("AddrModbusState");
                }
            }
        }
        /// <summary>
        /// Formats the address with at least four upper-case hex digits, e.g. 300 becomes "0x012C";
        /// larger addresses simply get more digits.
        /// </summary>
        public string AddrModbusStateHex
        {
            get { return "0x" + this.addrModbusState.ToString("X4"); }
            set
            {
                // The new address comes from Utils.CheckHex, which is also handed the current
                // address; no change is raised when the result equals the stored value.
                int addr = Utils.CheckHex(value, this.addrModbusState);
                if (this.AddrModbusState != addr)
                {
                    this.ParentEntity.NotifyPropertyChanging("AddrModbusStateHex");
                    this.addrModbusState = addr;
                    this.NotifyPropertyChanged("AddrModbusState");
                    this.NotifyPropertyChanged("AddrModbusStateHex");
                }
            }
        }
        /// <summary>
        /// No change check here: every assignment, even of the same code, notifies and recomputes
        /// the breaker.
        /// </summary>
        public int SourceTypeState
        {
            get { return this.sourceTypeState; }
            set
            {
                this.sourceTypeState = value;
                // Codes 0 and 1 pin State at once; for any other code State keeps its last value
                // until UpdateData reads the register.
                if (this.SourceTypeState == 0)
                    this.State = false;
                if (this.SourceTypeState == 1)
                    this.State = true;
                this.NotifyPropertyChanged("State_2");
                // An empty property name is the INotifyPropertyChanged convention for "all
                // properties may have changed", which also refreshes the State_0/State_1 radio
                // bindings.
                this.NotifyPropertyChanged("");

                this.UpdateCircuitBreaker();
            }
        }
        /// <summary>
        /// Only UpdateData reads this flag, and only for the state bit; the alarm bit is never
        /// inverted.
        /// </summary>
        public bool StateInverse
        {
            get { return this.stateInverse; }
            set
            {
                this.stateInverse = value;

                this.NotifyPropertyChanged("StateInverse");
                this.NotifyPropertyChanged("");
            }
        }
        /// <summary>
        /// State_0, State_1 and State_2 act as a radio group over SourceTypeState: a getter is true
        /// only for its own code, and a setter acts only on true, so clearing one option changes
        /// nothing.
        /// </summary>
        public bool State_0
        {
            get { return (this.SourceTypeState != 0) ? false : true; }
            set
            {
                if (value)
                    this.SourceTypeState = 0;
            }
        }
        public bool State_1
        {
            get { return (this.SourceTypeState != 1) ? false : true; }
            set
            {
                if (value)
                    this.SourceTypeState = 1;
            }
        }
        public bool State_2
        {
            get { return (this.SourceTypeState != 2) ? false : true; }
            set
            {
                if (value)
                    this.SourceTypeState = 2;
            }
        }

        public int BitModbusAlarm
        {
            get { return this.bitModbusAlarm; }
            set
            {
                if (this.bitModbusAlarm != value)
                {
                    this.ParentEntity.NotifyPropertyChanging("BitModbusAlarm");
                    this.bitModbusAlarm = value;
                    this.NotifyPropertyChanged("BitModbusAlarm");
                }
            }
        }
        public int AddrModbusAlarm
        {
            get { return this.addrModbusAlarm; }
            set
            {
                if (this.addrModbusAlarm != value)
                {
                    this.ParentEntity.NotifyPropertyChanging("AddrModbusAlarm");
                    this.addrModbusAlarm = value;
                    this.NotifyPropertyChanged("AddrModbusAlarm");
                }
            }
        }
        public string AddrModbusAlarmHex
        {
            get { return "0x" + this.addrModbusAlarm.ToString("X4"); }
            set
            {
                int addr = Utils.CheckHex(value, this.addrModbusAlarm);
                if (this.AddrModbusAlarm != addr)
                {
                    this.ParentEntity.NotifyPropertyChanging("AddrModbusAlarmHex");
                    this.addrModbusAlarm = addr;
                    this.NotifyPropertyChanged("AddrModbusAlarm");
                    this.NotifyPropertyChanged("AddrModbusAlarmHex");
                }
            }
        }
        /// <summary>
        /// Mirrors SourceTypeState for the alarm bit: 0 forces Alarm false, 1 forces it true, other
        /// codes leave it to UpdateData.
        /// </summary>
        public int SourceTypeAlarm
        {
            get { return this.sourceTypeAlarm; }
            set
            {
                this.sourceTypeAlarm = value;
                if (this.SourceTypeAlarm == 0)
                    this.Alarm = false;
                if (this.SourceTypeAlarm == 1)
                    this.Alarm = true;
                this.NotifyPropertyChanged("Alarm_2");
                this.NotifyPropertyChanged("");

                this.UpdateCircuitBreaker();
            }
        }

        public bool Alarm_0
        {
            get { return (this.SourceTypeAlarm != 0) ? false : true; }
            set
            {
                if (value)
                    this.SourceTypeAlarm = 0;
            }
        }
        public bool Alarm_1
        {
            get { return (this.SourceTypeAlarm != 1) ? false : true; }
            set
            {
                if (value)
                    this.SourceTypeAlarm = 1;
            }
        }
        public bool Alarm_2
        {
            get { return (this.SourceTypeAlarm != 2) ? false : true; }
            set
            {
                if (value)
                    this.SourceTypeAlarm = 2;
            }
        }

        /// <summary>
        /// Raises its own change and the all-properties change, but leaves IsOn, IsOff and
        /// ColorIndex alone until UpdateCircuitBreaker runs.
        /// </summary>
        public bool State
        {
            get { return this.state; }
            set
            {
                if (this.state != value)
                {
                    this.ParentEntity.NotifyPropertyChanging("State");
                    this.state = value;
                    this.NotifyPropertyChanged("State");
                    this.NotifyPropertyChanged("");
                }
            }
        }

        public bool Alarm
        {
            get { return this.alarm; }
            set
            {
                if (this.alarm != value)
                {
                    this.ParentEntity.NotifyPropertyChanging("Alarm");
                    this.alarm = value;
                    this.NotifyPropertyChanged("Alarm");
                    this.NotifyPropertyChanged("");
                }
            }
        }

        /// <summary>
        /// Sizing happens only on a real change, so setting the same direction again leaves a
        /// manually resized ParentEntity untouched.
        /// </summary>
        public int DirectionIndex
        {
            get { return directionIndex; }
            set
            {
                if (directionIndex != value)
                {
                    this.ParentEntity.NotifyPropertyChanging("DirectionIndex");
                    this.directionIndex = value;

                    this.NotifyPropertyChanged("DirectionIndex");
                    this.NotifyPropertyChanged("IsVertical");
                    this.NotifyPropertyChanged("IsHorizontal");

                    if (directionIndex == 0 || directionIndex == 2)
                    {
                        ParentEntity.Height = 50;
                        ParentEntity.Width = 75;
                    }
                    else
                    {
                        ParentEntity.Height = 75;
                        ParentEntity.Width = 50;
                    }

                }
            }
        }

        /// <summary>
        /// Notifies under both the lower-case and the property name, so either binding spelling is
        /// refreshed.
        /// </summary>
        public bool IsAlarm
        {
            get { return this.isAlarm; }
            set
            {
                if (this.isAlarm != value)
                {
                    this.isAlarm = value;
                    this.NotifyPropertyChanged("isAlarm");
                    this.NotifyPropertyChanged("IsAlarm");
                }
            }
        }

        /// <summary>
        /// IsOn and IsOff raise no change of their own; bindings see them through the
        /// all-properties notification at the end of UpdateCircuitBreaker.
        /// </summary>
        public bool IsOn
        {
            get { return this.isOn; }
            set { if (this.isOn != value) this.isOn = value; }
        }

        public bool IsOff
        {
            get { return this.isOff; }
            set { if (this.isOff != value) this.isOff = value; }
        }

        /// <summary>
        /// Recomputes the display flags and colour from Connected, State and Alarm; every setter
        /// that changes a colour index or a source type, except ColorIndexUnknown, funnels through
        /// here.
        /// </summary>
        public void UpdateCircuitBreaker()
        {
            // All four flags are cleared first so that each branch below starts from the same
            // baseline.
            this.IsDisconnect = false;
            this.IsOff = false;
            this.IsOn = false;
            this.IsAlarm = false;

            // When not connected the unknown colour wins, but IsOn/IsOff and IsAlarm still follow
            // the last known State and Alarm.
            if (!this.Connected)
            {
                this.IsDisconnect = true;
                this.ColorIndex = this.colorIndexUnknown;
                if (State)
                {
                    IsOn = true;
                    IsOff = false;
                }
                else
                {
                    IsOn = false;
                    IsOff = true;
                }
                IsAlarm = Alarm;
            }
            else
            {
                // Connected: the colour follows the state, e.g. State true with colorIndexTrue 15
                // gives ColorIndex 15, State false with colorIndexFalse 14 gives 14.
                this.IsDisconnect = false;

                if (State)
                {
                    IsOn = true;
                    IsOff = false;
                    this.ColorIndex = this.colorIndexTrue;
                }
                else
                {
                    IsOn = false;
                    IsOff = true;
                    this.ColorIndex = this.colorIndexFalse;
                }
                IsAlarm = Alarm;
            }
            // One all-properties notification covers IsOn and IsOff, which do not notify
            // themselves.
            NotifyPropertyChanged("");
        }
        #endregion

        /// <summary>
        /// Copies live bits from dev.regdatar into the breaker held by the given view model, which
        /// may be another instance than this one; it sets State and Alarm but leaves the colour and
        /// flags to a later UpdateCircuitBreaker.
        /// </summary>
        public void UpdateData(DeviceItem dev, DiagramItemViewModelBase Device)
        {
            // The direct cast throws InvalidCastException for another view-model type; if
            // Attributes is not an SOPTCircuitBreaker, breaker is null and the next line throws.
            SOPTCircuitBreaker breaker = ((DiagramSOPTCircuitBreakerViewModel)Device).Attributes as SOPTCircuitBreaker;
            breaker.Connected = true;

            int addr = breaker.AddrModbusState;
            int bit = breaker.BitModbusState;
            // The state address is checked against the register array. When it is out of
            // range the method returns before State or Alarm is assigned, so both keep their
            // previous values even though Connected has already been set to true.
            if (addr >= dev.regdatar.Length)
                return;
            ushort reg = dev.regdatar[addr];
            // Shifts the 16-bit register right and keeps the low bit, e.g. reg 0x0005 gives true
            // for bit 2 (5>>2 = 1) and false for bit 1 (5>>1 = 2, low bit 0).
            bool bitValue = ((reg >> bit) & 1) == 1;

            // The register is read even when a fixed source code makes the bit unused.
            int sourceType = breaker.SourceTypeState;
            if (sourceType == 0)
                breaker.State = false;
            else if (sourceType == 1)
                breaker.State = true;
            else if (!breaker.StateInverse)
                breaker.State = bitValue;
            else
                breaker.State = !bitValue;

            addr = breaker.AddrModbusAlarm;
            bit = breaker.BitModbusAlarm;
            // When only the alarm address is out of range, State has already been updated here
            // while Alarm keeps its previous value.
            if (addr >= dev.regdatar.Length)
                return;
            reg = dev.regdatar[addr];
            bitValue = ((reg >> bit) & 1) == 1;

            // Same source codes as the state bit, with no inverse applied.
            int sourceTypeAlarmValue = breaker.SourceTypeAlarm;
            if (sourceTypeAlarmValue == 0)
                breaker.Alarm = false;
            else if (sourceTypeAlarmValue == 1)
                breaker.Alarm = true;
            else
                breaker.Alarm = bitValue;
        }

        /// <summary>
        /// Assignments here go through the property setters, so each one notifies and several of
        /// them run UpdateCircuitBreaker along the way.
        /// </summary>
        public SOPTCircuitBreaker(KIWIMonitor.ViewModels.DiagramSOPTCircuitBreakerViewModel parent)
            : base(parent)
        {
            Hint = "Подсказка";

            IsDisconnect = true;
            Connected = false;
            // IdDev's setter runs its Connected logic here, after the line above, so it decides
            // the Connected value this element starts with.
            IdDev = -1;
            IsAlarm = false;
            IsOn = false;
            IsOff = false;
            ColorIndexFalse = 14;
            ColorIndexTrue = 15;
            ColorIndexUnknown = 16;
            IdDevReserve = new int[] { -1, -1, -1 };
            // Only a starting value: the UpdateCircuitBreaker call below picks the colour again
            // from Connected and State.
            ColorIndex = ColorIndexUnknown;
            UpdateCircuitBreaker();

        }

        /// <summary>
        /// Reads each attribute only if present, so a missing one keeps the constructor default;
        /// apart from DirectionIndex, a malformed number or bool makes int.Parse or bool.Parse
        /// throw and stops loading partway.
        /// </summary>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            // DirectionIndex alone uses TryParse, so an unparsable value is skipped rather than
            // thrown; setting it may resize ParentEntity.
            XAttribute xAttr = xelement.Attribute("DirectionIndex");
            if (xAttr != null)
            {
                int val;
                if (int.TryParse(xAttr.Value, out val))
                {
                    this.DirectionIndex = val;
                }
            }

            xAttr = xelement.Attribute("IdDev");
            if (xAttr != null)
                this.IdDev = int.Parse(xAttr.Value);

            xAttr = xelement.Attribute("BitModbusState");
            if (xAttr != null)
                this.BitModbusState = int.Parse(xAttr.Value);
            xAttr = xelement.Attribute("AddrModbusStateHex");
            if (xAttr != null)
                this.AddrModbusStateHex = xAttr.Value.ToString();
            // The state address and bit are loaded before the source code, whose setter runs
            // UpdateCircuitBreaker.
            xAttr = xelement.Attribute("SourceTypeState");
            if (xAttr != null)
                this.SourceTypeState = int.Parse(xAttr.Value);
            // bool.Parse accepts "True"/"False" in any case, which is what ToXElement writes.
            xAttr = xelement.Attribute("StateInverse");
            if (xAttr != null)
                this.StateInverse = bool.Parse(xAttr.Value);

            xAttr = xelement.Attribute("BitModbusAlarm");
            if (xAttr != null)
                this.BitModbusAlarm = int.Parse(xAttr.Value);
            xAttr = xelement.Attribute("AddrModbusAlarmHex");
            if (xAttr != null)
                this.AddrModbusAlarmHex = xAttr.Value.ToString();
            xAttr = xelement.Attribute("SourceTypeAlarm");
            if (xAttr != null)
                this.SourceTypeAlarm = int.Parse(xAttr.Value);

            // Colours are read last; the false and true setters repaint, but the unknown-colour
            // setter does not, so a new unknown colour shows only after the next
            // UpdateCircuitBreaker.
            xAttr = xelement.Attribute("ColorIndexFalse");
            if (xAttr != null)
                this.ColorIndexFalse = int.Parse(xAttr.Value);
            xAttr = xelement.Attribute("ColorIndexTrue");
            if (xAttr != null)
                this.ColorIndexTrue = int.Parse(xAttr.Value);
            xAttr = xelement.Attribute("ColorIndexUnknown");
            if (xAttr != null)
                this.ColorIndexUnknown = int.Parse(xAttr.Value);

            // Attributes are numbered from 1 (IdDevReserve1, IdDevReserve2, ...) while the array
            // is indexed from 0, hence i-1 below.
            int i = 1;
            foreach (int idDev in IdDevReserve)
            {
                xAttr = xelement.Attribute("IdDevReserve" + i);
                // Elements are written into the existing array in place, which foreach over an
                // array permits; the IdDevReserve setter and its notifications are not used.
                if (xAttr != null)
                    this.IdDevReserve[i-1] = int.Parse(xAttr.Value);
                i++;
            }
        }

        /// <summary>
        /// Writes the configuration onto the element passed in; SetAttributeValue replaces any
        /// attribute of the same name, so the same element can be saved again.
        /// </summary>
        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);

            xelement.SetAttributeValue("IdDev", this.IdDev);


            xelement.SetAttributeValue("BitModbusState", this.BitModbusState);
            // The address is stored in its "0x" hex form and read back through the matching hex
            // setter in FromXElement.
            xelement.SetAttributeValue("AddrModbusStateHex", this.AddrModbusStateHex);
            xelement.SetAttributeValue("SourceTypeState", this.SourceTypeState);
            // bool.ToString writes "True" or "False", the form bool.Parse reads back.
            xelement.SetAttributeValue("StateInverse", this.StateInverse);

            xelement.SetAttributeValue("BitModbusAlarm", this.BitModbusAlarm);
            xelement.SetAttributeValue("AddrModbusAlarmHex", this.AddrModbusAlarmHex);
            xelement.SetAttributeValue("SourceTypeAlarm", this.SourceTypeAlarm);

            xelement.SetAttributeValue("ColorIndexFalse", this.ColorIndexFalse);
            xelement.SetAttributeValue("ColorIndexTrue", this.ColorIndexTrue);
            xelement.SetAttributeValue("ColorIndexUnknown", this.ColorIndexUnknown);

            xelement.SetAttributeValue("DirectionIndex", this.DirectionIndex);

            // Emits one IdDevReserveN attribute per array element, N counting from 1, matching the
            // numbering FromXElement reads.
            int i = 1;
            foreach (int idDev in this.IdDevReserve)
            {
                xelement.SetAttributeValue("IdDevReserve" + i, idDev);
                i++;
            }
            // Returns the same element it was given, now carrying these attributes.
            return xelement;
        }
    }
}
