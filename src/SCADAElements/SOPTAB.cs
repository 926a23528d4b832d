/*
 * Models a battery element on a station diagram. UpdateData decodes one device's register buffer
 * into a break bit, a recharge bit, three floats (current, mode, capacity) and a list of warning
 * texts. UpdateAB then turns those values into display flags, clearing them all first. The
 * Is*FillVisible and Is*ABVisible getters compute colors from those flags and from Connected,
 * Break and Value_Ccurr, and bindings re-read them when a setter or UpdateAB raises a change
 * notification with an empty name. DirectionIndex swaps the parent's width and height, and
 * FromXElement/ToXElement persist the device id, reserve ids and direction as XML attributes.
 */
using KIWIMonitor.Helpers;
using KIWIMonitor.StationElements;
using KIWIMonitor.ViewModels;
using System;
using System.Xml.Linq;

namespace KIWIMonitor.SCADAElements
{
    /// <summary>
    /// Выводит состояние АБ аккумуляторной батареи
    /// </summary>
    internal sealed class SOPTAB : SCADAElement
    {
        /// <summary>
        /// Device id, -1 after construction and loaded from the IdDev attribute.
        /// </summary>
        private int idDev;
        /// <summary>
        /// Reserve ids, persisted as IdDevReserve1..N. The constructor creates three slots filled
        /// with -1, and FromXElement writes into this existing array by position, so its length
        /// fixes how many attributes are read.
        /// </summary>
        private int[] idDevReserve;
        private float value_Iab;    // значение тока АБ
        private float value_Ccurr;  // значение емкости АБ
        /// <summary>
        /// Kept as a float, though UpdateAB compares it only with 0..3 and the exact values 4 to 7.
        /// </summary>
        private float value_Mode;   // значение режима
        /// <summary>
        /// Set from bit 11 of register 325 by UpdateData. While true, UpdateAB shows IsBreak
        /// whatever the mode, and all three capacity getters return false.
        /// </summary>
        private bool breake; //Обрыв
        /// <summary>
        /// Bit 13 of register 323. It is consulted only when Value_Mode is in 0..3, where it
        /// chooses IsRecharge over IsCharge.
        /// </summary>
        private bool recharge; //Режим (заряд)

        /// <summary>
        /// 0 lays the element out 230 wide by 125 high; any other value uses the swapped size.
        /// </summary>
        private int directionIndex;
        /// <summary>
        /// Warning texts built by UpdateData, one per line. Empty when no warning bit is set.
        /// </summary>
        private string hintAlarm;

        private bool isAlarm = false;//Предупреждение

        /// <summary>
        /// The flags below are rewritten together by UpdateAB. Their setters raise no notification,
        /// so bindings see them through the empty-name notification at the end of UpdateAB.
        /// </summary>
        private bool isBreak = false;
        private bool isRecharge = false;
        private bool isCharge = false;
        private bool isEqCharge = false;
        private bool isControlAB = false;
        private bool isDischarge = false;
        private bool isEqDischarge = false;

        public int IdDev
        {
            get { return idDev; }
            set
            {
                if (idDev != value)
                {
                    // Reports the change to the parent before the field changes, as the persisted
                    // properties here do. The live values Value_Iab, Value_Ccurr and Value_Mode
                    // skip this call.
                    ParentEntity.NotifyPropertyChanging("IdDev");
                    idDev = value;
                    NotifyPropertyChanged(nameof(IdDev));
                    foreach (var item in DevicesViewModel.DevicesCollection)
                    {
                        if (item.IdDev == IdDev)
                        {
                        }
                    }
                }
            }
        }

        public int[] IdDevReserve
        {
            get { return idDevReserve; }
            set
            {
                // Compares array references, so changing elements of the current array in place,
                // as FromXElement does, raises nothing.
                if (idDevReserve != value)
                {
                    ParentEntity.NotifyPropertyChanging("IdDevReserve");
                    idDevReserve = value;
                    NotifyPropertyChanged(nameof(IdDevReserve));
                }
            }
        }

        public float Value_Iab
        {
            get { return value_Iab; }
            set
            {
                // No equality check, so every UpdateData pass raises a notification even when the
                // value is unchanged.
                value_Iab = value;
                NotifyPropertyChanged("Value_Iab");
            }
        }

        public float Value_Ccurr
        {
            get { return value_Ccurr; }
            set
            {
                value_Ccurr = value;
                NotifyPropertyChanged("Value_Ccurr");
            }
        }

        public float Value_Mode
        {
            get { return value_Mode; }
            set
            {
                value_Mode = value;
                NotifyPropertyChanged("Value_Mode");
            }
        }

        public bool Break
        {
            get { return breake; }
            set
            {
                if (breake != value)
                {
                    ParentEntity.NotifyPropertyChanging("Break");
                    breake = value;
                    NotifyPropertyChanged("Break");
                    // An empty property name asks bindings to re-read every property, which covers
                    // the derived Is*Visible getters that depend on Break.
                    NotifyPropertyChanged("");
                }
            }
        }

        public bool Recharge
        {
            get { return recharge; }
            set
            {
                if (recharge != value)
                {
                    ParentEntity.NotifyPropertyChanging("Recharge");
                    recharge = value;
                    NotifyPropertyChanged("Recharge");
                    NotifyPropertyChanged("");
                }
            }
        }

        public int DirectionIndex
        {
            get { return directionIndex; }
            set
            {
                if (directionIndex != value)
                {
                    ParentEntity.NotifyPropertyChanging("DirectionIndex");
                    directionIndex = value;
                    NotifyPropertyChanged("DirectionIndex");
                    NotifyPropertyChanged("IsVertical");
                    NotifyPropertyChanged("IsHorizontal");
                    // Example: switching from 0 to 1 turns a frame 230 wide and 125 high into one
                    // 125 wide and 230 high.
                    if (directionIndex == 0) { ParentEntity.Height = 125; ParentEntity.Width = 230; }
                    else { ParentEntity.Height = 230; ParentEntity.Width = 125; }
                }
            }
        }

        public bool IsVertical
        {
            // True only for 1. A DirectionIndex of 2 gets the vertical frame size from the setter,
            // yet both IsVertical and IsHorizontal are false.
            get { if (DirectionIndex == 1) return true; else return false; }
        }

        public bool IsHorizontal
        {
            get { if (DirectionIndex == 0) return true; else return false; }
        }

        public string HintAlarm
        {
            get { return hintAlarm; }
            set { if(hintAlarm != value) hintAlarm = value; }
        }

        public bool IsAlarm
        {
            get { return isAlarm; }
            set { if (isAlarm != value) isAlarm = value; }
        }

        public bool IsBreak
        {
            get { return isBreak; }
            set { if (isBreak != value) isBreak = value; }
        }

        public bool IsRecharge
        {
            get { return isRecharge; }
            set { if (isRecharge != value) isRecharge = value; }
        }

        public bool IsDischarge
        {
            get { return isDischarge; }
            set { if (isDischarge != value) isDischarge = value; }
        }

        public bool IsCharge
        {
            get { return isCharge; }
            set { if (isCharge != value) isCharge = value; }
        }

        public bool IsEqCharge
        {
            get { return isEqCharge; }
            set { if (isEqCharge != value) isEqCharge = value; }
        }

        public bool IsControlAB
        {
            get { return isControlAB; }
            set { if (isControlAB != value) isControlAB = value; }
        }

        public bool IsEqDischarge
        {
            get { return isEqDischarge; }
            set { if (isEqDischarge != value) isEqDischarge = value; }
        }

        /// <summary>
        /// Обновить данные на элементе SOPTAB
        /// </summary>
        /// <param name="dev"></param>
        public void UpdateData(DeviceItem dev, DiagramItemViewModelBase Device)
        {
            ((Device as DiagramSOPTABViewModel).Attributes as SOPTAB).Connected = true;
            //Обрыв AddrBreak / BitBreak
            int AData = 325; int BData = 11;
            // Later reads reach index 635, so a buffer shorter than 636 registers returns early.
            if (636 > dev.regdatar.Length) return;
            // Connected is already set on the view model's SOPTAB, so the early return above still
            // leaves the element marked connected. Every write in this method goes to the SOPTAB
            // attached to Device, not necessarily to this instance.
            var Data = dev.regdatar[AData];
            // Bit test: shift the register right by the bit number and keep the lowest bit.
            // Example: a register value of 0x0800 gives true for bit 11.
            bool State_Br = (((Data >> BData) & 1) == 1);
            (((Device as DiagramSOPTABViewModel).Attributes as SOPTAB).Break) = State_Br;

            //Режим заряда AddrRecharge / BitRecharge
            AData = 323; BData = 13;
            Data = dev.regdatar[AData];
            bool State_Rech = (((Data >> BData) & 1) == 1);
            (((Device as DiagramSOPTABViewModel).Attributes as SOPTAB).Recharge) = State_Rech;

            //Iab  572 573
            AData = 572;
            // Two consecutive registers form one float: the low byte then the high byte of the
            // first register, then the same for the second. BitConverter uses the machine's byte
            // order, so on a little-endian host the first register is the low word. Example: 572 =
            // 0x0000 and 573 = 0x3F80 give the bytes 00 00 80 3F, which is 1.0f.
            byte l1 = (byte)(dev.regdatar[AData] & 0xFF);
            byte h1 = (byte)(dev.regdatar[AData] >> 8);
            byte l2 = (byte)(dev.regdatar[AData + 1] & 0xFF);
            byte h2 = (byte)(dev.regdatar[AData + 1] >> 8);
            byte[] bytes = { l1, h1, l2, h2 };
            float result = BitConverter.ToSingle(bytes, 0);
            (((Device as DiagramSOPTABViewModel).Attributes as SOPTAB).Value_Iab) = result;

            //Mode  628 629
            AData = 628;
            // Same two-register layout for the mode value that UpdateAB later maps to a state
            // flag.
            l1 = (byte)(dev.regdatar[AData] & 0xFF);
            h1 = (byte)(dev.regdatar[AData] >> 8);
            l2 = (byte)(dev.regdatar[AData + 1] & 0xFF);
            h2 = (byte)(dev.regdatar[AData + 1] >> 8);
            bytes = new byte[] { l1, h1, l2, h2 };
            result = BitConverter.ToSingle(bytes, 0);
            (((Device as DiagramSOPTABViewModel).Attributes as SOPTAB).Value_Mode) = result;

            //Ccurr  634 635
            AData = 634;
            // Same layout for the capacity, which feeds the 25 and 75 thresholds of the
            // Is*ABVisible getters.
            l1 = (byte)(dev.regdatar[AData] & 0xFF);
            h1 = (byte)(dev.regdatar[AData] >> 8);
            l2 = (byte)(dev.regdatar[AData + 1] & 0xFF);
            h2 = (byte)(dev.regdatar[AData + 1] >> 8);
            bytes = new byte[] { l1, h1, l2, h2 };
            result = BitConverter.ToSingle(bytes, 0);
            (((Device as DiagramSOPTABViewModel).Attributes as SOPTAB).Value_Ccurr) = result;

            //предупреждения
            string allErrors = "";
            // Local variable that hides the field. It becomes true when any of the six checks
            // below fires, and the messages pile up in the order checked.
            bool isAlarm = false;

            //Перенапряжение батареи
            Data = dev.regdatar[324];
            // Bits 10 to 13 of register 324 are tested independently, so several warnings can
            // appear together. Example: 0x0C00 sets bits 10 and 11 and yields two lines.
            bool State = (((Data >> 10) & 1) == 1);
            if (State)
            {
                isAlarm = State;
                allErrors += "АБ перенапряжение \r\n";
            }

            //Батарея разряжена
            Data = dev.regdatar[324];
            State = (((Data >> 11) & 1) == 1);
            if (State)
            {
                isAlarm = State;
                allErrors += "АБ разряжена\r\n";
            }
            
            //Замерзание батареи
            Data = dev.regdatar[324];
            State = (((Data >> 12) & 1) == 1);
            if (State)
            {
                isAlarm = State;
                allErrors += "АБ замерзание\r\n";
            }

            //Перегрев батареи
            Data = dev.regdatar[324];
            State = (((Data >> 13) & 1) == 1);
            if (State)
            {
                isAlarm = State;
                allErrors += "АБ перегрев\r\n";
            }

            //Останов заряда
            Data = dev.regdatar[330];
            State = (((Data >> 10) & 1) == 1);
            if (State)
            {
                isAlarm = State;
                allErrors += "АБ останов заряда\r\n";
            }
            
            //Обрыв цепи батареи
            Data = dev.regdatar[325];
            // Same register and bit as Break, so a break always also raises the alarm and adds its
            // text.
            State = (((Data >> 11) & 1) == 1);
            if (State)
            {
                isAlarm = State;
                allErrors += "Обрыв цепи АБ\r\n";
            }
            
            ((Device as DiagramSOPTABViewModel).Attributes as SOPTAB).IsAlarm = isAlarm;
            ((Device as DiagramSOPTABViewModel).Attributes as SOPTAB).HintAlarm = allErrors;
        }

        /// <summary>
        /// Rebuilds the state flags from the latest Connected, Break, Recharge and Value_Mode.
        /// Everything is cleared first, so exactly one fill state wins per pass.
        /// </summary>
        public void UpdateAB()
        {
            // Without this reset, the flag from a previous mode would stay set next to the new
            // one.
            IsDisconnect = false;
            IsBreak = false;
            IsRecharge = false;
            IsCharge = false;
            IsEqCharge = false;
            IsControlAB = false;
            IsDischarge = false;
            IsEqDischarge = false;

            // Priority: a missing connection beats a break, and a break beats the mode.
            if (!Connected)
                IsDisconnect = true;
            else
            {
                if (Break)
                    IsBreak = true;
                else
                {
                    // Value_Mode is a float. Example: 2.5 falls in the 0..3 branch, while only the
                    // exact values 4.0 to 7.0 match the later branches, so 3.5 or 8 leaves every
                    // flag false and no fill is shown.
                    if ((Value_Mode >= 0) & (Value_Mode <= 3))
                    {
                        if (Recharge)
                            IsRecharge = true;
                        else
                            IsCharge = true;
                    }
                    else if (Value_Mode == 4) IsEqCharge = true;
                    else if (Value_Mode == 5) IsEqDischarge = true;
                    else if (Value_Mode == 6) IsControlAB = true;
                    else if (Value_Mode == 7) IsDischarge = true;
                }
            }
            // Needed because the flag setters notify nothing; the empty name makes the fill and
            // battery getters below re-evaluate.
            NotifyPropertyChanged("");
        }

        public bool IsGrayFillVisible
        {
            get
            {
                if (IsDisconnect)
                    return true;
                else return false;
            }
        }

        /// <summary>
        /// Green covers both charge flags, which come from Value_Mode 0..3.
        /// </summary>
        public bool IsGreenFillVisible
        {
            get
            {
                if (IsRecharge)
                    return true;
                else if(IsCharge)
                    return true;
                else return false;
            }
        }

        public bool IsYellowFillVisible
        {
            get
            {
                if (IsDischarge)
                    return true;
                else return false;
            }
        }

        public bool IsRedFillVisible
        {
            get
            {
                if (IsBreak)
                    return true;
                else return false;
            }
        }

        /// <summary>
        /// Teal covers modes 4, 5 and 6.
        /// </summary>
        public bool IsTealFillVisible
        {
            get
            {
                if (IsEqCharge)
                    return true;
                else if (IsControlAB)
                    return true;
                else if (IsEqDischarge)
                    return true;
                else return false;
            }
        }
      
        /// <summary>
        /// Uses IsBreak, which changes only when UpdateAB runs, while the three capacity getters
        /// below read Break directly.
        /// </summary>
        public bool IsGrayABVisible
        {
            get
            {
                if (!Connected || IsBreak)
                    return true;
                else return false;
            }
        }

        public bool IsRedABVisible
        {
            get
            {
                // Capacity bands: 25 or less is red, above 25 up to 75 is yellow, above 75 is
                // green. Example: 25 is red, 25.5 and 75 are yellow, 76 is green. A NaN capacity
                // fails every comparison and shows no band.
                if (Connected && !Break)
                    if (Value_Ccurr <= 25)
                        return true;
                    else return false;
                else return false;
            }
        }

        public bool IsYellowABVisible
        {
            get
            {
                if (Connected && !Break)
                    if ((Value_Ccurr > 25) & (Value_Ccurr <= 75))
                        return true;
                    else return false;
                else return false;
            }
        }

        public bool IsGreenABVisible
        {
            get
            {
                if (Connected && !Break)
                    if (Value_Ccurr > 75)
                        return true;
                    else return false;
                else return false;
            }
        }

        public static readonly string TypeName = "АБ";

        public SOPTAB(DiagramSOPTABViewModel parent) : base(parent)
        {
            Hint = "Подсказка";
            // IdDev = -1 differs from the field's default of 0, so its setter runs and reaches
            // ParentEntity. A new element reads as disconnected, with a gray fill, until
            // UpdateData and UpdateAB run.
            IdDev = -1;
            IsAlarm = false;
            IsDisconnect = true;
            IsBreak = false;
            IsRecharge = false;
            IsCharge = false;
            IsEqCharge = false;
            IsControlAB = false;
            IsDischarge = false;
            IsEqDischarge = false;
            // Three slots fix how many IdDevReserveN attributes FromXElement reads and ToXElement
            // writes.
            IdDevReserve = new int[] { -1, -1, -1 };
            Connected = false;
        }


        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            // A missing or non-numeric DirectionIndex keeps the current direction, whereas a
            // malformed IdDev or IdDevReserveN value makes int.Parse throw.
            var attribute = xelement.Attribute("DirectionIndex");
            if (attribute != null)
            {
                int direction;
                if (int.TryParse(attribute.Value, out direction))
                {
                    DirectionIndex = direction;
                }
            }
            attribute = xelement.Attribute("IdDev");
            if (attribute != null) IdDev = int.Parse(attribute.Value);

            // Arrays allow writing elements by index during a foreach. IdDevReserve1..3 map to
            // slots 0..2, and any slot whose attribute is absent keeps its previous value.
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
            // The base fills the element first; this method then adds IdDev, DirectionIndex and
            // one IdDevReserveN attribute per slot and returns the same element.
            base.ToXElement(xelement);
            xelement.SetAttributeValue("IdDev", IdDev);
            xelement.SetAttributeValue("DirectionIndex", DirectionIndex);
            int i = 1;
            foreach (int item in IdDevReserve)
            {
                xelement.SetAttributeValue("IdDevReserve"+ i.ToString(), item);
                i++;
            }
            return xelement;
        }
    }
}
