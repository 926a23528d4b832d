/*
 * Models a switch element that shows on, off or unknown. Its state comes either from a fixed value
 * or from one bit of a device register buffer, optionally inverted. UpdateData reads the address
 * and bit from the view model's attributes and sets State. UpdateBreaker then derives IsOn, IsOff,
 * IsDisconnect and ColorIndex, picking one of three configurable color indexes. SourceTypeState
 * and State_0..State_2 select the source, the sign of IdDev decides whether the element starts out
 * connected, and FromXElement/ToXElement persist the settings with the register address stored in
 * hex form.
 */
using KIWIMonitor.Helpers;
using KIWIMonitor.StationElements;
using KIWIMonitor.ViewModels;
using System.Xml.Linq;

namespace KIWIMonitor.SCADAElements
{
    /// <summary>
    /// Класс SOPTBreaker, наследуемый от базового класса SCADAElement.
    /// Выводит состояние рубильника: Откл/Вкл/Обрыв 
    /// </summary>
    internal sealed class SOPTBreaker : SCADAElement
    {
        /// <summary>
        /// Negative means no device, and the setter then marks the element connected. A
        /// non-negative id marks it disconnected until UpdateData sets Connected.
        /// </summary>
        private int idDev;
        private int[] idDevReserve;
        /// <summary>
        /// Color indexes for the unknown, true and false states; UpdateBreaker copies one of them
        /// into ColorIndex. The constructor sets false to 14, true to 15 and unknown to 16.
        /// </summary>
        private int colorIndexUnknown;
        private int colorIndexTrue;
        private int colorIndexFalse;
        private int colorIndex;
        /// <summary>
        /// Bit number tested in the register at addrModbusState. It matters only when
        /// sourceTypeState is 2.
        /// </summary>
        private int bitModbusState;
        private int addrModbusState;
        /// <summary>
        /// 0 forces false, 1 forces true, 2 reads the register bit.
        /// </summary>
        private int sourceTypeState;
        private bool stateInverse;
        private bool state;
        private int directionIndex;

        private bool isDisconnect;
        /// <summary>
        /// Display flags rebuilt by UpdateBreaker. Their setters do not notify, so bindings refresh
        /// through the empty-name notification at the end of UpdateBreaker.
        /// </summary>
        private bool isOn = false;//Состояние: переключатель включен
        private bool isOff = false;//Состояение: переключатель отключен

        /// <summary>
        /// Идентификатор устройства
        /// </summary>
        public int IdDev
        {
            get { return idDev; }
            set
            {
                if (idDev != value)
                {
                    ParentEntity.NotifyPropertyChanging("IdDev");
                    idDev = value;
                    NotifyPropertyChanged(nameof(IdDev));
                    foreach (var item in DevicesViewModel.DevicesCollection)
                    {
                        if (item.IdDev == IdDev)
                        {
                        }
                    }
                    // Example: IdDev = -1 gives Connected true and IsDisconnect false, while IdDev
                    // = 3 gives Connected false and IsDisconnect true. This runs only on a real
                    // change, because it sits inside the comparison above.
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
        /// Идентификаторы резервных устройств
        /// </summary>
        public int[] IdDevReserve
        {
            get { return idDevReserve; }
            set
            {
                // Compares array references, so element writes such as those in FromXElement raise
                // nothing.
                if (idDevReserve != value)
                {
                    ParentEntity.NotifyPropertyChanging("IdDevReserve");
                    idDevReserve = value;
                    NotifyPropertyChanged(nameof(IdDevReserve));
                }
            }
        }

        /// <summary>
        /// Индекс цвета, для текста состояния при неизвестном состоянии (нет связи)
        /// </summary>
        public int ColorIndexUnknown
        {
            get { return colorIndexUnknown; }
            set
            {
                if (colorIndexUnknown != value)
                {
                    ParentEntity.NotifyPropertyChanging("ColorIndexUnknown");
                    colorIndexUnknown = value;
                    NotifyPropertyChanged(nameof(ColorIndexUnknown));
                }
            }
        }

        /// <summary>
        /// Индекс цвета для состояния TRUE
        /// </summary>
        public int ColorIndexTrue
        {
            get { return colorIndexTrue; }
            set
            {
                if (colorIndexTrue != value)
                {
                    ParentEntity.NotifyPropertyChanging("ColorIndexTrue");
                    colorIndexTrue = value;
                    NotifyPropertyChanged(nameof(ColorIndexTrue));
                }
            }
        }

        /// <summary>
        /// Индекс цвета для состояния FALSE
        /// </summary>
        public int ColorIndexFalse
        {
            get { return colorIndexFalse; }
            set
            {
                if (colorIndexFalse != value)
                {
                    ParentEntity.NotifyPropertyChanging("ColorIndexFalse");
                    colorIndexFalse = value;
                    NotifyPropertyChanged(nameof(ColorIndexFalse));
                }
            }
        }

        /// <summary>
        /// Индекс цвета передается через color_list.Brushes[ColorIndex]
        /// </summary>
        public int ColorIndex
        {
            get { return colorIndex; }
            set
            {
                if (colorIndex != value)
                {
                    ParentEntity.NotifyPropertyChanging("ColorIndex");
                    colorIndex = value;
                    NotifyPropertyChanged(nameof(ColorIndex));
                }
            }
        }

        /// <summary>
        /// Задает Бит состояния в порлученной посылки Modbus
        /// </summary>
        public int BitModbusState
        {
            get { return bitModbusState; }
            set
            {
                if (bitModbusState != value)
                {
                    ParentEntity.NotifyPropertyChanging("BitModbusState");
                    bitModbusState = value;
                    NotifyPropertyChanged(nameof(BitModbusState));
                }
            }
        }

        /// <summary>
        /// Задает адрес состояния в порлученной посылки Modbus
        /// </summary>
        public int AddrModbusState
        {
            get => addrModbusState;
            set
            {
                if (addrModbusState != value)
                {
                    ParentEntity.NotifyPropertyChanging(nameof(AddrModbusState));
                    addrModbusState = value;
                    NotifyPropertyChanged(nameof(AddrModbusState));
                }
            }
        }

        /// <summary>
        /// Задает адрес состояния в порлученной посылки Modbus
        /// </summary>
        public string AddrModbusStateHex
        {
            // Example: address 300 reads back as 0x012C, since X4 pads the number to at least four
            // hex digits.
            get => "0x" + addrModbusState.ToString("X4");
            set
            {
                // Utils.CheckHex receives the text and the current address, and its result is
                // stored only when it differs. The field is written directly, so this setter
                // notifies both the numeric and the hex property names itself.
                int check = Utils.CheckHex(value, addrModbusState);
                if (AddrModbusState != check)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusStateHex");
                    addrModbusState = check;
                    NotifyPropertyChanged(nameof(AddrModbusState));
                    NotifyPropertyChanged("AddrModbusStateHex");
                }
            }
        }

        /// <summary>
        /// Задает источник состояния: 0 - false,
        ///                            1 - true,
        ///                            2 - Modbus        
        /// </summary>
        public int SourceTypeState
        {
            get => sourceTypeState;
            set
            {
                // No equality check: assigning the same source again still re-forces State and
                // raises notifications. Source 2 leaves State as last set until UpdateData reads
                // the register.
                sourceTypeState = value;
                if (SourceTypeState == 0) State = false;
                if (SourceTypeState == 1) State = true;
                NotifyPropertyChanged(nameof(State_2));
                NotifyPropertyChanged("");
            }
        }

        /// <summary>
        /// Задает инверсию состояния
        /// </summary>
        public bool StateInverse
        {
            get => stateInverse;
            set
            {
                // Has no immediate effect on State; the inversion shows up on the next UpdateData
                // pass.
                stateInverse = value;
                NotifyPropertyChanged(nameof(StateInverse));
                NotifyPropertyChanged("");
            }
        }

        /// <summary>
        /// Вызывается из интерфейса, используется для двойной привязки
        /// одного свойства к разным элементам TextBox
        /// </summary>
        public bool State_0
        {
            // Each of State_0..State_2 acts as one option of a group. Setting it true selects that
            // source, setting it false is ignored, so clearing an option never changes
            // SourceTypeState.
            get => SourceTypeState == 0 ? true : false;
            set { if (value == true) SourceTypeState = 0; }
        }

        public bool State_1
        {
            get => SourceTypeState == 1 ? true : false;
            set { if (value == true) SourceTypeState = 1; }
        }

        public bool State_2
        {
            get => SourceTypeState == 2 ? true : false;
            set { if (value == true) SourceTypeState = 2; }
        }

        /// <summary>
        /// нет момента обращения нет связи
        /// </summary>
        public bool State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    // Reported to the parent like the persisted properties, though ToXElement does
                    // not write State.
                    ParentEntity.NotifyPropertyChanging(nameof(State));
                    state = value;
                    NotifyPropertyChanged(nameof(State));
                    NotifyPropertyChanged("");
                }
            }
        }

        /// <summary>
        /// Направление позиционирования: 0 и 2 - горизонтально, иначе вертикально
        /// </summary>
        public int DirectionIndex
        {
            get { return directionIndex; }
            set
            {
                if (directionIndex != value)
                {
                    ParentEntity.NotifyPropertyChanging("DirectionIndex");
                    directionIndex = value;
                    NotifyPropertyChanged(nameof(DirectionIndex));
                    NotifyPropertyChanged("IsVertical");
                    NotifyPropertyChanged("IsHorizontal");
                    // Example: direction 2 gives the same frame as 0, 75 wide by 50 high, while 1
                    // or 3 gives 50 wide by 75 high.
                    if (directionIndex == 0 || directionIndex == 2) { ParentEntity.Height = 50; ParentEntity.Width = 75; }
                    else { ParentEntity.Height = 75; ParentEntity.Width = 50; }
                }
            }
        }

        /// <summary>
        /// При работе с сообщениями ReceiveMsg отображает текущее состояние 
        /// Используется для упрощения привязки
        /// </summary>
        public bool IsOn
        {
            get { return isOn; }
            set { if (isOn != value) isOn = value; }
        }
        /// <summary>
        /// При работе с сообщениями ReceiveMsg отображает текущее состояние 
        /// Используется для упрощения привязки
        /// </summary>
        public bool IsOff
        {
            get { return isOff; }
            set { if (isOff != value) isOff = value; }
        }

        /// <summary>
        /// Обновить данные на элементе SOPTBreaker
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="Device"></param>
        public void UpdateData(DeviceItem dev, DiagramItemViewModelBase Device)
        {
            ((Device as DiagramSOPTBreakerViewModel).Attributes as SOPTBreaker).Connected = true;
            // Address and bit come from the SOPTBreaker attached to Device, which is not
            // necessarily this instance; that instance also receives the new State.
            int AData = ((((Device as DiagramSOPTBreakerViewModel).Attributes as SOPTBreaker).AddrModbusState));
            int BData = ((((Device as DiagramSOPTBreakerViewModel).Attributes as SOPTBreaker).BitModbusState));

            // Only the upper bound is checked. An address at or past the end of the buffer returns
            // with Connected already true and State unchanged.
            if (AData >= dev.regdatar.Length) return;
            var Data = dev.regdatar[AData];
            // Example: a set bit with StateInverse true gives false, and a clear bit with
            // StateInverse true gives true.
            bool State = (((Data >> BData) & 1) == 1) ^ ((Device as DiagramSOPTBreakerViewModel).Attributes as SOPTBreaker).StateInverse;

            // Sources 0 and 1 override the bit just read, so the register matters only for source
            // 2.
            int st = (((Device as DiagramSOPTBreakerViewModel).Attributes as SOPTBreaker).SourceTypeState);
            // StateInverse is applied to the Modbus bit above. The fixed sources 0 and 1 are not
            // inverted.
            if (st == 0)  ((Device as DiagramSOPTBreakerViewModel).Attributes as SOPTBreaker).State = false;
            else if (st == 1) ((Device as DiagramSOPTBreakerViewModel).Attributes as SOPTBreaker).State = true;
            else  (((Device as DiagramSOPTBreakerViewModel).Attributes as SOPTBreaker).State) = State;
        }

        /// <summary>
        /// Обновить свойства, отвечающие за состояние элемента.
        /// настраивает color_list.Brushes[ColorIndex] на подходящий цвет
        /// прменяется на Label
        /// меняет IsDisonnect IsOff IsOn
        /// </summary>
        public void UpdateBreaker()
        {
            // All three flags are reset, so only the branch taken below leaves one set.
            IsDisconnect = false;
            IsOff = false;IsOn = false;
            // A disconnected element shows as both off and disconnected, and takes the unknown
            // color.
            if (!Connected)
            {
                IsOff = true;
                IsDisconnect = true;
                ColorIndex = colorIndexUnknown;
            }
            else
            {
                // Example with the default colors: connected with State true gives IsOn and
                // ColorIndex 15, and State false gives IsOff and 14.
                if (State)
                {
                    IsOn = true;
                    ColorIndex = colorIndexTrue;
                }
                else
                {
                    IsOff = true;
                    ColorIndex = colorIndexFalse;
                }
            }
            // Needed because the flag setters notify nothing; the empty name refreshes every
            // binding, including ColorIndex.
            NotifyPropertyChanged("");
        }

        public static readonly string TypeName = "Рубильник";

        //Конструктор
        public SOPTBreaker(DiagramSOPTBreakerViewModel parent) : base(parent)
        {
            Hint = "Подсказка";
            // Trace: IdDev goes from the default 0 to -1, so the setter overrides Connected =
            // false and marks the element connected. State is still false, so the closing
            // UpdateBreaker sets IsOff and replaces the ColorIndex of 16 assigned just before with
            // 14.
            IsDisconnect = true;
            Connected = false;
            IdDev = -1;
            IsOn = false; IsOff = false;
            ColorIndexFalse = 14; ColorIndexTrue = 15; ColorIndexUnknown = 16;
            IdDevReserve = new int[] { -1, -1, -1 };
            ColorIndex = ColorIndexUnknown;
            UpdateBreaker();//перенастраивет color_list.Brushes[ColorIndex] на подходящий цвет
        }
        
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            var attribute = xelement.Attribute("DirectionIndex");
            if (attribute != null)
            {
                int direction;
                if (int.TryParse(attribute.Value, out direction))
                {
                    DirectionIndex = direction;
                }
            }
            // IdDev is applied together with its connection side effect. A malformed numeric or
            // boolean attribute makes int.Parse or bool.Parse throw, while a bad DirectionIndex is
            // skipped.
            attribute = xelement.Attribute("IdDev");
            if (attribute != null) IdDev = int.Parse(attribute.Value);
            attribute = xelement.Attribute("BitModbusState");
            if (attribute != null) BitModbusState = int.Parse(attribute.Value);
            // The address is read from its hex form, matching ToXElement, and passes through
            // CheckHex.
            attribute = xelement.Attribute("AddrModbusStateHex");
            if (attribute != null) AddrModbusStateHex = attribute.Value.ToString();
            // Loading a SourceTypeState of 0 or 1 also sets State at once.
            attribute = xelement.Attribute("SourceTypeState");
            if (attribute != null) SourceTypeState = int.Parse(attribute.Value);
            attribute = xelement.Attribute("ColorIndexFalse");
            if (attribute != null) ColorIndexFalse = int.Parse(attribute.Value);
            attribute = xelement.Attribute("ColorIndexTrue");
            if (attribute != null) ColorIndexTrue = int.Parse(attribute.Value);
            attribute = xelement.Attribute("ColorIndexUnknown");
            if (attribute != null) ColorIndexUnknown = int.Parse(attribute.Value);
            attribute = xelement.Attribute("StateInverse");
            if (attribute != null) StateInverse = bool.Parse(attribute.Value);
            // IdDevReserve1..3 map to slots 0..2 of the existing array, and an absent attribute
            // keeps -1 or the previous value.
            int i = 1;
            foreach (int item in IdDevReserve)
            {
                attribute = xelement.Attribute("IdDevReserve"+ i.ToString());
                if (attribute != null) IdDevReserve[i-1] = int.Parse(attribute.Value);
                i++;
            }
        }

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            xelement.SetAttributeValue("IdDev", IdDev);
            xelement.SetAttributeValue("BitModbusState", BitModbusState);
            // The address is written only as AddrModbusStateHex, which FromXElement reads back;
            // State itself is not stored.
            xelement.SetAttributeValue("AddrModbusStateHex", AddrModbusStateHex);
            xelement.SetAttributeValue("SourceTypeState", SourceTypeState);
            xelement.SetAttributeValue("ColorIndexFalse", ColorIndexFalse);
            xelement.SetAttributeValue("ColorIndexTrue", ColorIndexTrue);
            xelement.SetAttributeValue("ColorIndexUnknown", ColorIndexUnknown);
            xelement.SetAttributeValue("DirectionIndex", DirectionIndex);
            xelement.SetAttributeValue("StateInverse", StateInverse);
            int i = 1;
            // Writes one IdDevReserveN attribute per slot, numbered from 1.
            foreach (int item in IdDevReserve)
            {
                xelement.SetAttributeValue("IdDevReserve" + i.ToString(), item);
                i++;
            }
            return xelement;
        }
    }
}
