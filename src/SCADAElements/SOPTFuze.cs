/*
 * Models a fuse element with two inputs: an on/off state and a separate alarm. Each input has its
 * own Modbus register index, bit and source type, and the element also holds colour indices, its
 * orientation and its linked device IDs, all saved as XML attributes. UpdateData reads a device's
 * register array and sets State and then Alarm on the attributes object of the diagram item it is
 * given. UpdateFuze maps Connected, State and Alarm onto the IsOn, IsOff, IsAlarm and IsDisconnect
 * flags and the current ColorIndex. The IdDev, ColorIndexTrue, ColorIndexFalse and both
 * source-type setters call UpdateFuze themselves, so the display refreshes as soon as they change.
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
    sealed class SOPTFuze : SCADAElement
    {
        public static readonly string TypeName = "Предохранитель";
        /// <summary>
        /// Primary device ID. The IdDev setter turns a negative value into Connected true, and zero
        /// or above into Connected false.
        /// </summary>
        int idDev;
        int[] idDevReserve;      // резервные ID устройства, с которым связан данный объект
        int colorIndexUnknown;        // индекс цвета для неизвестного состояния
        int colorIndexTrue;           // индекс цвета для состояния "Включён"
        int colorIndexFalse;          // индекс цвета для состояния "Выключен"
        int colorIndex;               // текущий индекс цвета
        /// <summary>
        /// Bit position in the state register word, counted from the least significant bit.
        /// </summary>
        int bitModbusState;
        /// <summary>
        /// Index into a device's regdatar array, shown in hex through AddrModbusStateHex.
        /// </summary>
        int addrModbusState;
        /// <summary>
        /// 0 forces State false, 1 forces State true, and other values let UpdateData read the
        /// state bit.
        /// </summary>
        int sourceTypeState;        // тип источника
        /// <summary>
        /// When true, UpdateData flips the state bit; the alarm bit is never inverted.
        /// </summary>
        bool stateInverse = false;
        /// <summary>
        /// Bit position in the alarm register word.
        /// </summary>
        int bitModbusAlarm;
        /// <summary>
        /// Index into regdatar for the alarm word, shown in hex through AddrModbusAlarmHex.
        /// </summary>
        int addrModbusAlarm;
        /// <summary>
        /// 0 forces Alarm false, 1 forces Alarm true, and other values let UpdateData read the
        /// alarm bit.
        /// </summary>
        int sourceTypeAlarm;        // тип источника
        bool state;
        bool alarm;
        int directionIndex;
        /// <summary>
        /// Display flags written by UpdateFuze and the constructor; their setters raise no change
        /// notification of their own.
        /// </summary>
        bool isAlarm;
        bool isDisconnect;
        bool isOn;
        bool isOff;

        /// <summary>
        /// Гетер: ID приборов
        /// </summary>
        public int IdDev
        {
            get => idDev;
            set
            {
                // Only the ID write and its notifications are guarded by the change check.
                if (idDev != value)
                {
                    ParentEntity.NotifyPropertyChanging("IdDev");
                    idDev = value;
                    NotifyPropertyChanged("IdDev");

                    foreach (var element in DevicesViewModel.DevicesCollection)
                    {
                        if (element.IdDev == IdDev)
                        {
                        }
                    }
                }

                // The connection flags and UpdateFuze run on every assignment, even an unchanged
                // one. A negative ID sets Connected true; zero or above sets it false and
                // IsDisconnect true. UpdateFuze then recolours the element.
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
                UpdateFuze();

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
                    ParentEntity.NotifyPropertyChanging("ColorIndexUnknown");  colorIndexUnknown = value;                    NotifyPropertyChanged("ColorIndexUnknown");
                }
            }
        }

        /// <summary>
        /// X: индекс цвета для состояния "Включён"
        /// </summary>
        public int ColorIndexTrue { get => colorIndexTrue; set {
                // ColorIndexTrue and ColorIndexFalse call UpdateFuze, so a new colour shows at
                // once when it is the current one. ColorIndexUnknown does not, so a new unknown
                // colour waits for the next UpdateFuze.
                if (colorIndexTrue != value) { ParentEntity.NotifyPropertyChanging("ColorIndexTrue");  colorIndexTrue = value; UpdateFuze(); NotifyPropertyChanged("ColorIndexTrue"); } } }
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
                    ParentEntity.NotifyPropertyChanging("ColorIndexFalse");  colorIndexFalse = value;  UpdateFuze();  NotifyPropertyChanged("ColorIndexFalse");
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
                    ParentEntity.NotifyPropertyChanging("ColorIndex");  colorIndex = value;                    NotifyPropertyChanged("ColorIndex");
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
                    ParentEntity.NotifyPropertyChanging("BitModbusState");  bitModbusState = value;                    NotifyPropertyChanged("BitModbusState");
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
                    ParentEntity.NotifyPropertyChanging("AddrModbusState");  addrModbusState = value;                    NotifyPropertyChanged("AddrModbusState");
                }
            }
        }

        /// <summary>
        ///  адрес регистра состояния шестнадцатеричный
        /// </summary>
        public string AddrModbusStateHex
        {
            // Four upper-case hex digits after 0x: 26 gives 0x001A.
            get => "0x" + addrModbusState.ToString("X4");
            set
            {
                // Utils.CheckHex receives the text and the current address. Only a result that
                // differs from the current address writes the field and notifies both the integer
                // and the hex names.
                var newAddr = Utils.CheckHex(value, addrModbusState);
                if (AddrModbusState != newAddr)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusStateHex");
                    addrModbusState = newAddr;                    NotifyPropertyChanged("AddrModbusState");                    NotifyPropertyChanged("AddrModbusStateHex");
                }
            }
        }

        /// <summary>
        /// Источник состояния
        /// </summary>
        public int SourceTypeState
        {
            get => sourceTypeState;
            set {
                // There is no change check, so each assignment re-applies the forced State for 0
                // or 1 and refreshes the display through UpdateFuze. Other values leave State for
                // UpdateData to fill.
                sourceTypeState = value;
                if (SourceTypeState == 0) State = false;
                if (SourceTypeState == 1) State = true;
                UpdateFuze(); 
                NotifyPropertyChanged("State_2");
                NotifyPropertyChanged("");
                UpdateFuze();
            }
        }
        /// <summary>
        /// Applies only to the state bit, and only from the next UpdateData; it does not call
        /// UpdateFuze.
        /// </summary>
        public bool StateInverse { 
            get => stateInverse; 
            set {
                stateInverse = value; 
                NotifyPropertyChanged("StateInverse"); NotifyPropertyChanged(""); } }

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
        /// X: номер бита регистра alarm
        /// </summary>
        public int BitModbusAlarm
        {
            get => bitModbusAlarm;
            set
            {
                if (bitModbusAlarm != value)
                {
                    ParentEntity.NotifyPropertyChanging("BitModbusAlarm");  bitModbusAlarm = value;                    NotifyPropertyChanged("BitModbusAlarm");
                }
            }
        }
        /// <summary>
        /// X: адрес регистра alarm
        /// </summary>
        public int AddrModbusAlarm
        {
            get => addrModbusAlarm;
            set
            {
                if (addrModbusAlarm != value)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusAlarm");
                    addrModbusAlarm = value;
                    NotifyPropertyChanged("AddrModbusAlarm");
                }
            }
        }

        /// <summary>
        /// X: адрес регистра alarm шестнадцатеричный
        /// </summary>
        public string AddrModbusAlarmHex
        {
            // Same four-digit format as the state address: 4096 gives 0x1000.
            get => "0x" + addrModbusAlarm.ToString("X4");
            set
            {
                // Same rule as the state address: nothing is written or notified unless the
                // checked result differs from the current alarm address.
                var newAddr = Utils.CheckHex(value, addrModbusAlarm);
                if (AddrModbusAlarm != newAddr)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusAlarmHex");
                    addrModbusAlarm = newAddr;
                    NotifyPropertyChanged("AddrModbusAlarm");
                    NotifyPropertyChanged("AddrModbusAlarmHex");
                }
            }
        }

        /// <summary>
        /// Источник Alarm
        /// </summary>
        public int SourceTypeAlarm
        {
            get => sourceTypeAlarm;
            set
            {
                // Mirrors SourceTypeState: 0 forces Alarm false and 1 forces it true, then
                // UpdateFuze refreshes IsAlarm and the colour.
                sourceTypeAlarm = value;
                if (SourceTypeAlarm == 0) Alarm = false;
                if (SourceTypeAlarm == 1) Alarm = true;
                UpdateFuze();
                NotifyPropertyChanged("Alarm_2");
                NotifyPropertyChanged("");
            }
        }

        /// <summary>
        /// X: источник аварии: регистр modbus
        /// </summary>
        public bool Alarm_0 { get => (SourceTypeAlarm != 0 ? 0 : 1) != 0; set { if (value) SourceTypeAlarm = 0; } }
        /// <summary>
        /// X: источник аварии: "Включён"
        /// </summary>
        public bool Alarm_1 { get => (SourceTypeAlarm == 1) ? 1 != 0 : default; set { if (value) SourceTypeAlarm = 1; } }
        /// <summary>
        /// X: источник аварии: "Выключен"
        /// </summary>
        public bool Alarm_2 { get => SourceTypeAlarm == 2; set { if (value) SourceTypeAlarm = 2; } }

        /// <summary>
        /// X: состояние
        /// </summary>
        public bool State
        {
            get => state;
            set
            {
                // Neither this setter nor the Alarm setter calls UpdateFuze, so a change made by
                // UpdateData reaches the flags and colour only when UpdateFuze runs later.
                if (state != value)
                {
                    ParentEntity.NotifyPropertyChanging("State");  state = value;                    NotifyPropertyChanged("State"); NotifyPropertyChanged("");
                }
            }
        }

        /// <summary>
        /// X: авария
        /// </summary>
        public bool Alarm
        {
            get => alarm;
            set
            {
                if (alarm != value)
                {
                    ParentEntity.NotifyPropertyChanging("Alarm"); alarm = value; NotifyPropertyChanged("Alarm"); NotifyPropertyChanged("");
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
                    ParentEntity.NotifyPropertyChanging("DirectionIndex");  directionIndex = value;                    NotifyPropertyChanged("DirectionIndex");
                    NotifyPropertyChanged("IsVertical");
                    NotifyPropertyChanged("IsHorizontal");
                    // For example, 0 or 2 give Height 50 and Width 75, while 1, 3 or any other
                    // number give Height 75 and Width 50.
                    if ((directionIndex == 0)||( directionIndex == 2))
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

        // Индикатор: авария
        public bool IsAlarm
        {
            get => isAlarm;
            set { if (isAlarm != value) isAlarm = value;}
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
        /// Reads two bits from dev.regdatar in turn, first the state and then the alarm. It writes
        /// both to the attributes object of the Device argument, which is cast through
        /// DiagramSOPTFuzeViewModel on every access. That object is marked Connected first, and
        /// UpdateFuze is not called.
        /// </summary>
        public void UpdateData(DeviceItem dev, DiagramItemViewModelBase  Device)
        {
            /// по состоянию true
            (((Device as DiagramSOPTFuzeViewModel).Attributes as SOPTFuze)).Connected = true;        //Для проверки
            var addr_Modbus = ((Device as DiagramSOPTFuzeViewModel).Attributes as SOPTFuze).AddrModbusState;
            var bitModbus = ((Device as DiagramSOPTFuzeViewModel).Attributes as SOPTFuze).BitModbusState;

            // An out-of-range state address returns before either bit is read, so Alarm also keeps
            // its old value.
            if (addr_Modbus >= dev.regdatar.Length) return;


            var valueDataR = dev.regdatar[addr_Modbus];
            // Worked example: register 0x0081 with bit 7 gives (0x81 >> 7) & 1 = 1, which is true,
            // or false when StateInverse is set.
            var value = (((valueDataR >> bitModbus) & 0x01) == 1) ^ ((Device as DiagramSOPTFuzeViewModel).Attributes as SOPTFuze).StateInverse;

            var sourceType = ((Device as DiagramSOPTFuzeViewModel).Attributes as SOPTFuze).SourceTypeState;
            // Source type 0 or 1 overrides the register reading; other values take the computed
            // bit.
            if (sourceType == 0) (((Device as DiagramSOPTFuzeViewModel).Attributes as SOPTFuze)).State = false;
            else if (sourceType == 1) (((Device as DiagramSOPTFuzeViewModel).Attributes as SOPTFuze)).State = true;
            else ((Device as DiagramSOPTFuzeViewModel).Attributes as SOPTFuze).State = value;

            addr_Modbus = ((Device as DiagramSOPTFuzeViewModel).Attributes as SOPTFuze).AddrModbusAlarm;
            bitModbus = ((Device as DiagramSOPTFuzeViewModel).Attributes as SOPTFuze).BitModbusAlarm;
            // Checked separately: if only the alarm address is out of range, State has already
            // been updated but Alarm keeps its old value.
            if (addr_Modbus >= dev.regdatar.Length) return;
            valueDataR = dev.regdatar[addr_Modbus];
            // The alarm bit is used as read, without StateInverse.
            value = (((valueDataR >> bitModbus) & 0x01) == 1) ? true : false;

            var sourceTypeAlarmValue = ((Device as DiagramSOPTFuzeViewModel).Attributes as SOPTFuze).SourceTypeAlarm;
            if (sourceTypeAlarmValue == 0) (((Device as DiagramSOPTFuzeViewModel).Attributes as SOPTFuze)).Alarm = false;
            else if (sourceTypeAlarmValue == 1) (((Device as DiagramSOPTFuzeViewModel).Attributes as SOPTFuze)).Alarm = true;
            else ((Device as DiagramSOPTFuzeViewModel).Attributes as SOPTFuze).Alarm = value;

        }

        /// <summary>
        /// Clears the four flags, then sets them from Connected, State and Alarm. When not
        /// connected, the colour is the unknown index, yet IsOn and IsOff still follow State and
        /// IsAlarm still follows Alarm, so position and alarm remain visible under the unknown
        /// colour. When connected, the colour follows State: the on colour when true, the off
        /// colour when false.
        /// </summary>
        public void UpdateFuze()
        {
            IsDisconnect = false; IsOff = false; IsOn = false;IsAlarm = false;
            if (!Connected)
            {
                IsDisconnect = true;
                ColorIndex = colorIndexUnknown;
                if (State)
                {
                    IsOn = true; IsOff = false;
                    
                }
                else
                {
                    IsOn = false; IsOff = true;                }
                IsAlarm = Alarm;

            }
            else
            {
                IsDisconnect = false;
                if (State)
                {
                    IsOn = true; IsOff = false;
                    ColorIndex = colorIndexTrue;
                }
                else
                {
                    IsOn = false; IsOff = true;
                    ColorIndex = colorIndexFalse;
                }
                if (Alarm)  IsAlarm = true;
                else IsAlarm = false;
            }
            // A single empty-name notification follows the flag changes, because the flag setters
            // raise none themselves.
            NotifyPropertyChanged("");
        }

        // Конструктор
        public SOPTFuze(DiagramSOPTFuzeViewModel parent) : base(parent)
        {
            Hint = "Подсказка";

            IsDisconnect = true;
            Connected = false;
            // idDev starts at 0, so IdDev = -1 enters the setter. Connected becomes true and
            // UpdateFuze runs while every colour field is still 0. ColorIndexFalse = 14 and
            // ColorIndexTrue = 15 each call UpdateFuze again, leaving ColorIndex at 14 because
            // State is false. ColorIndex is then set to 16, and the closing UpdateFuze puts it
            // back to 14.
            IdDev = -1;
            IsAlarm = false;

            IsOn = false; IsOff = false;

            ColorIndexFalse = 14;    // 16 серый        14 жёлтый 
            ColorIndexTrue = 15;     // 15 зелёный      
            ColorIndexUnknown = 16;

            // Three reserve slots, stored by the XML methods as IdDevReserve1 to IdDevReserve3.
            IdDevReserve = new int[3] { -1, -1, -1 };

            ColorIndex = ColorIndexUnknown;
            UpdateFuze();
        }


        #region XML
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            XAttribute attribute = xelement.Attribute("DirectionIndex");
            if (attribute!=null)
            {
                // Only DirectionIndex uses TryParse and skips malformed text; the other attributes
                // use Parse, which throws FormatException on malformed text.
                if (Int32.TryParse(attribute.Value, out var val))
                {
                    DirectionIndex = val;
                }
            }

            // The IdDev setter runs even for an equal value here, so loading always re-evaluates
            // Connected and calls UpdateFuze.
            attribute = xelement.Attribute("IdDev");
            if (attribute != null) IdDev = Int32.Parse(attribute.Value);

            attribute = xelement.Attribute("BitModbusState");
            if (attribute != null) BitModbusState = Int32.Parse(attribute.Value);

            // Addresses are read only from their hex forms, matching what ToXElement writes.
            attribute = xelement.Attribute("AddrModbusStateHex");
            if (attribute != null) AddrModbusStateHex = attribute.Value;
              
            attribute = xelement.Attribute("SourceTypeState");
            // Loading 0 or 1 also sets State, and UpdateFuze runs through the setter.
            if (attribute != null) SourceTypeState = Int32.Parse(attribute.Value);

            attribute = xelement.Attribute("BitModbusAlarm");
            if (attribute != null) BitModbusAlarm = Int32.Parse(attribute.Value);

            attribute = xelement.Attribute("AddrModbusAlarmHex");
            if (attribute != null) AddrModbusAlarmHex = attribute.Value;

            attribute = xelement.Attribute("SourceTypeAlarm");
            // Loading 0 or 1 also sets Alarm.
            if (attribute != null) SourceTypeAlarm = Int32.Parse(attribute.Value);

            // The colour indices load after IdDev and the source types, so the UpdateFuze calls
            // from ColorIndexFalse and ColorIndexTrue already see the loaded Connected, State and
            // Alarm.
            attribute = xelement.Attribute("ColorIndexFalse");
            if (attribute != null) ColorIndexFalse = Int32.Parse(attribute.Value);

            attribute = xelement.Attribute("ColorIndexTrue");
            if (attribute != null) ColorIndexTrue = Int32.Parse(attribute.Value);

            attribute = xelement.Attribute("ColorIndexUnknown");
            if (attribute != null) ColorIndexUnknown = Int32.Parse(attribute.Value);

            attribute = xelement.Attribute("StateInverse");
            if (attribute != null) StateInverse = bool.Parse(attribute.Value);

            // Fills the existing array in place, one attribute per element, so the slot count
            // comes from the array; higher-numbered attributes are ignored.
            int i = 1;
            foreach(var _ in IdDevReserve)
            {
                attribute = xelement.Attribute(@"IdDevReserve" + i.ToString());
                if (attribute != null) IdDevReserve[i-1] = Int32.Parse(attribute.Value);
                i++;
            }
        }

        /// <summary>
        /// Writes onto the element passed in, after the base class has written its part, and
        /// returns that same element. State, Alarm and ColorIndex are not saved; they are rebuilt
        /// at run time.
        /// </summary>
        public override XElement ToXElement(XElement xelement)
        {
             base.ToXElement(xelement);

            xelement.SetAttributeValue("IdDev", IdDev);
            xelement.SetAttributeValue("BitModbusState", BitModbusState);
            xelement.SetAttributeValue("AddrModbusStateHex", AddrModbusStateHex);
            xelement.SetAttributeValue("SourceTypeState", SourceTypeState);
            xelement.SetAttributeValue("StateInverse", StateInverse);
            xelement.SetAttributeValue("BitModbusAlarm", BitModbusAlarm);
            xelement.SetAttributeValue("AddrModbusAlarmHex", AddrModbusAlarmHex);
            xelement.SetAttributeValue("SourceTypeAlarm", SourceTypeAlarm);
            xelement.SetAttributeValue("ColorIndexFalse", ColorIndexFalse);
            xelement.SetAttributeValue("ColorIndexTrue", ColorIndexTrue);
            xelement.SetAttributeValue("ColorIndexUnknown", ColorIndexUnknown);
            xelement.SetAttributeValue("DirectionIndex", DirectionIndex);

            // One attribute per reserve slot, numbered from 1, mirroring FromXElement.
            int i = 1;
            foreach (var _ in IdDevReserve)
            {
                xelement.SetAttributeValue(@"IdDevReserve" + i.ToString(), IdDevReserve[i-1]);
                i++;
            }
            return xelement;
        }
        #endregion
    }
}
