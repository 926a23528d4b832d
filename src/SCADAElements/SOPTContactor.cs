/*
 * Models a two-state switching element on a diagram. It holds the Modbus register index and bit
 * that carry its on/off state, the colour indices for on, off and unknown, its orientation and its
 * linked device IDs, and saves all of these as XML attributes. UpdateData reads a device's
 * register array and sets State on the attributes object of the diagram item it is given.
 * UpdateContactor then turns Connected and State into the IsOn, IsOff and IsDisconnect flags and
 * the current ColorIndex. Most setters call ParentEntity.NotifyPropertyChanging before the write,
 * so they rely on the base constructor having set ParentEntity.
 */
using KIWIMonitor.StationElements;
using KIWIMonitor.ViewModels;
using System;
using System.Xml.Linq;
using KIWIMonitor.Helpers;
using System.Windows;
using System.Windows.Media.Effects;

namespace KIWIMonitor.SCADAElements
{
    sealed class SOPTContactor : SCADAElement
    {
        public static readonly string TypeName = "Контактор";
        /// <summary>
        /// Primary device ID. The IdDev setter turns a negative value into Connected true and
        /// IsDisconnect false, and zero or above into Connected false and IsDisconnect true.
        /// </summary>
        int idDev;
        int[] idDevReserve;        // резервные ID устройства, с которым связан данный объект
        int colorIndexUnknown;   // индекс цвета для неизвестного состояния
        int colorIndexTrue;        // индекс цвета для состояния "Включён"
        int colorIndexFalse;         // индекс цвета для состояния "Выключен"
        int colorIndex;        // текущий индекс цвета
        /// <summary>
        /// Bit position within the register word at addrModbusState, counted from the least
        /// significant bit, as UpdateData shifts right by it.
        /// </summary>
        int bitModbusState;
        /// <summary>
        /// Index into a device's regdatar array, kept as an integer and shown in hex through
        /// AddrModbusStateHex.
        /// </summary>
        int addrModbusState;
        /// <summary>
        /// 0 forces State false, 1 forces State true, and any other value lets UpdateData take
        /// State from the register bit.
        /// </summary>
        int sourceTypeState;        // тип источника
        /// <summary>
        /// When true, UpdateData flips the register bit before assigning it to State.
        /// </summary>
        bool stateInverse = false;
        bool state;
        /// <summary>
        /// 0 and 2 give a shape 75 wide by 50 high; any other value gives 50 wide by 75 high.
        /// </summary>
        int directionIndex;
        bool isDisconnect;
        /// <summary>
        /// Display flags written by UpdateContactor and the constructor; their setters raise no
        /// change notification of their own.
        /// </summary>
        bool isOn;
        bool isOff;


        /// <summary>
        /// Matches the primary ID first, then each reserve slot. With IdDev 5 and reserves {-1, 7,
        /// -1}, IsSource(7) is true and IsSource(3) is false. Unused slots hold -1, so IsSource(-1)
        /// is true whenever any slot is still unused.
        /// </summary>
        public bool IsSource(int id)
        {
            if (IdDev == id) return true;
            foreach (var item in IdDevReserve)
            if (item == id) return true;
            return false;
        }
        /// <summary>
        /// Гетер: ID приборов
        /// </summary>
        public int IdDev
        {
            get => idDev;
            set
            {
                // Notifications and the connection flags are only touched when the ID actually
                // changes; assigning the same value leaves Connected as it is.
                if (idDev != value)
                {
                    ParentEntity.NotifyPropertyChanging("IdDev"); 
                    idDev = value; NotifyPropertyChanged("IdDev");

                    foreach (var element in DevicesViewModel.DevicesCollection)
                    {
                        if (element.IdDev == IdDev)
                        {
                        }
                    }
                    // UpdateContactor is not called here, so the colour and the IsOn/IsOff flags
                    // keep their old values until it runs.
                    if (idDev < 0)
                    {
                        Connected = true;
                        IsDisconnect = false;
                    }
                    else
                    {
                        Connected = false;
                        IsDisconnect = true;
                    }
                }
            }
        }

        /// <summary>
        /// X: резервные ID устройства, с которым связан данный объект
        /// </summary>
        public int[] IdDevReserve
        {
            get => idDevReserve;
            set
            {
                // Compares array references, so elements changed in place, as FromXElement does,
                // raise no notification.
                if (idDevReserve != value)
                {
                    ParentEntity.NotifyPropertyChanging("IdDevReserve");
                    idDevReserve = value;
                    NotifyPropertyChanged("IdDevReserve");
                }
            }
        }

        /// <summary>
        /// X: индекс цвета для неизвестного состояния
        /// </summary>
        public int ColorIndexUnknown
        {
            get => colorIndexUnknown;
            set
            {
                if (colorIndexUnknown != value)
                {
                    ParentEntity.NotifyPropertyChanging("ColorIndexUnknown"); colorIndexUnknown = value; NotifyPropertyChanged("ColorIndexUnknown");
                }
            }
        }

        /// <summary>
        /// X: индекс цвета для состояния "Включён"
        /// </summary>
        public int ColorIndexTrue { get => colorIndexTrue; set { if (colorIndexTrue != value) { ParentEntity.NotifyPropertyChanging("ColorIndexTrue"); colorIndexTrue = value;  NotifyPropertyChanged("ColorIndexTrue"); } } }
        /// <summary>
        /// X: индекс цвета для состояния "Выключен"
        /// </summary>
        public int ColorIndexFalse
        {
            get => colorIndexFalse;
            set
            {
                if (colorIndexFalse != value)
                {
                    ParentEntity.NotifyPropertyChanging("ColorIndexFalse"); colorIndexFalse = value;  NotifyPropertyChanged("ColorIndexFalse");
                }
            }
        }

        /// <summary>
        /// X: текущий индекс цвета
        /// </summary>
        public int ColorIndex
        {
            get => colorIndex;
            set
            {
                if (colorIndex != value)
                {
                    ParentEntity.NotifyPropertyChanging("ColorIndex"); colorIndex = value; NotifyPropertyChanged("ColorIndex");
                }
            }
        }

        /// <summary>
        /// X: номер бита регистра состояния
        /// </summary>
        public int BitModbusState
        {
            get => bitModbusState;
            set
            {
                if (bitModbusState != value)
                {
                    ParentEntity.NotifyPropertyChanging("BitModbusState"); bitModbusState = value; NotifyPropertyChanged("BitModbusState");
                }
            }
        }

        /// <summary>
        /// X: адрес регистра состояния
        /// </summary>
        public int AddrModbusState
        {
            get => addrModbusState;
            set
            {
                if (addrModbusState != value)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusState"); addrModbusState = value; NotifyPropertyChanged("AddrModbusState");
                }
            }
        }

        /// <summary>
        ///  адрес регистра состояния шестнадцатеричный
        /// </summary>
        public string AddrModbusStateHex
        {
            // Four upper-case hex digits after 0x: 26 gives 0x001A and 300 gives 0x012C.
            get => "0x" + addrModbusState.ToString("X4");
            set
            {
                // Utils.CheckHex receives the text and the current address. Its result is compared
                // with the current address, so an unchanged value raises nothing.
                var newAddr = Utils.CheckHex(value, addrModbusState);
                if (AddrModbusState != newAddr)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusStateHex");
                    // Writes the field directly and notifies both the integer and the hex names,
                    // because both views of the one address change together.
                    addrModbusState = newAddr; NotifyPropertyChanged("AddrModbusState"); NotifyPropertyChanged("AddrModbusStateHex");
                }
            }
        }

        /// <summary>
        /// Источник состояния
        /// </summary>
        public int SourceTypeState
        {
            get => sourceTypeState;
            set
            {
                // There is no change check, so every assignment re-applies the forced State and
                // the notifications. Values other than 0 and 1 leave State for UpdateData to fill
                // from the register.
                sourceTypeState = value;
                if (SourceTypeState == 0) State = false;
                if (SourceTypeState == 1) State = true;
                NotifyPropertyChanged("State_2");
                NotifyPropertyChanged("");
            }
        }
        public bool StateInverse
        {
            get => stateInverse;
            set
            {
                // Stored only; the inversion takes effect at the next UpdateData call, and nothing
                // is redrawn here.
                stateInverse = value;
                NotifyPropertyChanged("StateInverse"); NotifyPropertyChanged("");
            }
        }

        /// <summary>
        /// X: источник состояния: регистр modbus
        /// </summary>
        public bool State_0 { get => (SourceTypeState != 0 ? 0 : 1) != 0; set { if (value) SourceTypeState = 0; } }
        /// <summary>
        /// X: источник состояния: "Включён"
        /// </summary>
        public bool State_1 { get => (SourceTypeState == 1) ? 1 != 0 : default; set { if (value) SourceTypeState = 1; } }
        /// <summary>
        /// X: источник состояния: "Выключен"
        /// </summary>
        public bool State_2 { get => SourceTypeState == 2; set { if (value) SourceTypeState = 2; } }

        /// <summary>
        /// X: состояние
        /// </summary>
        public bool State
        {
            get => state;
            set
            {
                // Notifies only on a real change, so repeated UpdateData calls that read the same
                // bit produce no notifications.
                if (state != value)
                {
                    ParentEntity.NotifyPropertyChanging("State"); state = value; NotifyPropertyChanged("State"); NotifyPropertyChanged("");
                }
            }
        }



        // Индекс направления
        public int DirectionIndex
        {
            get => directionIndex;
            set
            {
                if (directionIndex != value)
                {
                    ParentEntity.NotifyPropertyChanging("DirectionIndex"); directionIndex = value; NotifyPropertyChanged("DirectionIndex");
                    NotifyPropertyChanged("IsVertical");
                    NotifyPropertyChanged("IsHorizontal");
                    // For example, 0 or 2 give Height 50 and Width 75, while 1, 3 or any other
                    // number give Height 75 and Width 50.
                    if ((directionIndex == 0) || (directionIndex == 2))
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




        // Индикатор: включен
        public bool IsOn
        {
            get => isOn;
            set { if (isOn != value) isOn = value; }
        }

        // Индикатор: выключен
        public bool IsOff
        {
            get => isOff;
            set { if (isOff != value) isOff = value; }
        }

        /// <summary>
        /// Works on the attributes object of the Device argument rather than on this instance,
        /// casting it through DiagramSOPTContactorViewModel on each access. It marks that object
        /// Connected and derives its State from dev.regdatar. UpdateContactor is not called, so the
        /// flags and colour follow only when that method runs.
        /// </summary>
        public void UpdateData(DeviceItem dev, DiagramItemViewModelBase Device)
        {
            /// по состоянию true
            (((Device as DiagramSOPTContactorViewModel).Attributes as SOPTContactor)).Connected = true;        //Для проверки
            var addr_Modbus = ((Device as DiagramSOPTContactorViewModel).Attributes as SOPTContactor).AddrModbusState;
            var bitModbus = ((Device as DiagramSOPTContactorViewModel).Attributes as SOPTContactor).BitModbusState;

            // Returns before reading when the address is at or past the end of regdatar. State is
            // left unchanged, though Connected has already been set true.
            if (addr_Modbus >= dev.regdatar.Length) return;


            var valueDataR = dev.regdatar[addr_Modbus];
            // Worked example: register value 0x0024 with bit 2 gives (0x24 >> 2) & 1 = 1, which is
            // true. With StateInverse set, the XOR turns it into false.
            var value = (((valueDataR >> bitModbus) & 0x01) == 1) ^ ((Device as DiagramSOPTContactorViewModel).Attributes as SOPTContactor).StateInverse;

            var sourceType = ((Device as DiagramSOPTContactorViewModel).Attributes as SOPTContactor).SourceTypeState;
            // Source type 0 or 1 overrides the register reading; only other values use the
            // computed bit.
            if (sourceType == 0) (((Device as DiagramSOPTContactorViewModel).Attributes as SOPTContactor)).State = false;
            else if (sourceType == 1) (((Device as DiagramSOPTContactorViewModel).Attributes as SOPTContactor)).State = true;
            else ((Device as DiagramSOPTContactorViewModel).Attributes as SOPTContactor).State = value;

        }

        /// <summary>
        /// Clears the flags so that exactly one branch sets them afresh. When not connected: IsOff
        /// and IsDisconnect, with the unknown colour regardless of State. When connected and State
        /// is true: IsOn with the on colour. Otherwise: IsOff with the off colour. The closing
        /// empty-name notification is the only notice the IsOn and IsOff changes get.
        /// </summary>
        public void UpdateContactor()
        {
            IsDisconnect = false; IsOff = false; IsOn = false;
            if (!Connected)
            {
                IsOff = true; IsDisconnect = true;
                ColorIndex = colorIndexUnknown;
            }
            else if (State)
            {
                IsOn = true;
                ColorIndex = colorIndexTrue;
            }
            else
            {
                IsOff = true;
                ColorIndex = colorIndexFalse;
            }
            NotifyPropertyChanged("");
        }

        // Конструктор
        public SOPTContactor(DiagramSOPTContactorViewModel parent) : base(parent)
        {
            Hint = "Подсказка";

            // Order matters here. Connected is first set false, but idDev starts at 0, so IdDev =
            // -1 enters the setter, which sets Connected true and IsDisconnect false. With State
            // false, the closing UpdateContactor then takes the off branch, and ColorIndex ends as
            // 14 rather than the unknown 16.
            IsDisconnect = true;
            Connected = false;
            IdDev = -1;

            IsOn = false; IsOff = false;

            ColorIndexFalse = 14;    // 16 серый        14 жёлтый 
            ColorIndexTrue = 15;     // 15 зелёный      
            ColorIndexUnknown = 16;

            // Three reserve slots; the XML methods read and write one attribute per slot,
            // IdDevReserve1 to IdDevReserve3.
            IdDevReserve = new int[3] { -1, -1, -1 };

            ColorIndex = ColorIndexUnknown;
            UpdateContactor();
        }




        #region XML
        /// <summary>
        /// Each attribute is optional; a missing one keeps the value already held.
        /// </summary>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            XAttribute attribute = xelement.Attribute("DirectionIndex");
            if (attribute != null)
            {
                // Only DirectionIndex uses TryParse, so a malformed value is skipped. The other
                // numeric and boolean attributes use Parse, which throws FormatException on
                // malformed text.
                if (Int32.TryParse(attribute.Value, out var val))
                {
                    DirectionIndex = val;
                }
            }

            // Goes through the IdDev setter, so loading also sets Connected and IsDisconnect.
            attribute = xelement.Attribute("IdDev");
            if (attribute != null) IdDev = Int32.Parse(attribute.Value);

            attribute = xelement.Attribute("BitModbusState");
            if (attribute != null) BitModbusState = Int32.Parse(attribute.Value);

            attribute = xelement.Attribute("AddrModbusStateHex");
            // The address is read only from its hex form, matching what ToXElement writes.
            if (attribute != null) AddrModbusStateHex = attribute.Value;

            attribute = xelement.Attribute("SourceTypeState");
            // Loading 0 or 1 also sets State through the SourceTypeState setter.
            if (attribute != null) SourceTypeState = Int32.Parse(attribute.Value);

            attribute = xelement.Attribute("ColorIndexFalse");
            if (attribute != null) ColorIndexFalse = Int32.Parse(attribute.Value);

            attribute = xelement.Attribute("ColorIndexTrue");
            if (attribute != null) ColorIndexTrue = Int32.Parse(attribute.Value);

            attribute = xelement.Attribute("ColorIndexUnknown");
            if (attribute != null) ColorIndexUnknown = Int32.Parse(attribute.Value);

            attribute = xelement.Attribute("StateInverse");
            if (attribute != null) StateInverse = bool.Parse(attribute.Value);

            // Fills the existing array in place, one attribute per element, so the slot count
            // comes from the array and not from the XML; higher-numbered attributes are ignored.
            int i = 1;
            foreach (var _ in IdDevReserve)
            {
                attribute = xelement.Attribute(@"IdDevReserve" + i.ToString());
                if (attribute != null) IdDevReserve[i - 1] = Int32.Parse(attribute.Value);
                i++;
            }
        }

        /// <summary>
        /// Writes onto the element passed in, after the base class has written its own part, and
        /// returns that same element. State and ColorIndex are not saved; they are rebuilt at run
        /// time.
        /// </summary>
        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);

            xelement.SetAttributeValue("IdDev", IdDev);
            xelement.SetAttributeValue("BitModbusState", BitModbusState);
            xelement.SetAttributeValue("AddrModbusStateHex", AddrModbusStateHex);
            xelement.SetAttributeValue("SourceTypeState", SourceTypeState);
            xelement.SetAttributeValue("StateInverse", StateInverse);
            xelement.SetAttributeValue("ColorIndexFalse", ColorIndexFalse);
            xelement.SetAttributeValue("ColorIndexTrue", ColorIndexTrue);
            xelement.SetAttributeValue("ColorIndexUnknown", ColorIndexUnknown);
            xelement.SetAttributeValue("DirectionIndex", DirectionIndex);

            // One attribute per reserve slot, numbered from 1, mirroring FromXElement.
            int i = 1;
            foreach (var _ in IdDevReserve)
            {
                xelement.SetAttributeValue(@"IdDevReserve" + i.ToString(), IdDevReserve[i - 1]);
                i++;
            }
            return xelement;
        }
        #endregion
    }
}
