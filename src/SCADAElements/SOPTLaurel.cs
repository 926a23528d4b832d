/*
 * Models one Laurel unit on a station diagram, named by TypeName. It holds four on/off signals
 * (Work, Ready, Stop, Block), and each one can be forced on, forced off, or read from one bit of a
 * Modbus holding register. UpdateData copies a device's register array into those signals and into
 * four formatted measurement strings. The Is* properties turn the signals into exactly one display
 * state and one fill colour. FromXElement and ToXElement save and load the signal settings and the
 * orientation. Most setters raise ParentEntity.NotifyPropertyChanging before they write and
 * NotifyPropertyChanged after.
 */
using System;
using System.Xml.Linq;
using KIWIMonitor.Helpers;
using KIWIMonitor.StationElements;
using KIWIMonitor.ViewModels;

namespace KIWIMonitor.SCADAElements
{
    /// <summary>
    /// Attributes of a DiagramSOPTLaurelViewModel. Connected comes from SCADAElement and gates
    /// every computed display state below.
    /// </summary>
    internal sealed class SOPTLaurel : SCADAElement
    {
        /// <summary>
        /// Shared display name for this element kind. It is static, so every instance reports the
        /// same text.
        /// </summary>
        public static readonly string TypeName = "ЗПУ Laurel";

        /// <summary>
        /// The constructor sets defaults that stay in force for any attribute the XML in
        /// FromXElement leaves out.
        /// </summary>
        public SOPTLaurel(DiagramSOPTLaurelViewModel parent) : base(parent)
        {
            Hint = "Подсказка";
            IdDev = -1;

            // The addresses go through the hex setters, so they are parsed by Utils.CheckHex.
            // Ready, Block and Stop share one register and differ only by bit (11, 12 and 13).
            // Work has its own register and reads bit 0.
            AddrModbusWorkHex = "0x0143";
            AddrModbusReadyHex = "0x0142";
            AddrModbusBlockHex = "0x0142";
            AddrModbusStopHex = "0x0142";
            BitModbusWork = 0;
            BitModbusReady = 11;
            BitModbusStop = 13;
            BitModbusBlock = 12;
            // Source type 2 means the value comes from the register bit. 0 forces the flag false
            // and 1 forces it true, both here and in UpdateData.
            SourceTypeWork = 2;
            SourceTypeReady = 2;
            SourceTypeStop = 2;
            SourceTypeBlock = 2;

            // Until UpdateData runs, the element renders as disconnected. The gray fill is
            // visible, and both the gray and yellow laurel are visible.
            Connected = false;
        }

        private int idDev;
        /// <summary>
        /// Device identifier, saved and loaded as a plain integer. The constructor's -1 is the
        /// value written when no device has been assigned.
        /// </summary>
        public int IdDev
        {
            get => idDev;
            set
            {
                if (idDev != value)
                {
                    // NotifyPropertyChanging goes to ParentEntity and runs before the field is
                    // written, so the parent still sees the old value at that point. The same
                    // order is used by every guarded setter in this class.
                    ParentEntity.NotifyPropertyChanging("IdDev");
                    idDev = value;
                    NotifyPropertyChanged("IdDev");
                    foreach (DeviceItem dev in DevicesViewModel.DevicesCollection)
                    {
                        if (dev.IdDev == IdDev)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Formatted measurement text that UpdateData fills in, with a unit suffix. Unlike the
        /// configuration properties, these four setters have no equality check and no
        /// NotifyPropertyChanging, so each poll raises a change notification even when the text is
        /// unchanged.
        /// </summary>
        private string value_Uin;
        public string Value_Uin
        {
            get => value_Uin;
            set
            {
                value_Uin = value;
                NotifyPropertyChanged("Value_Uin");
            }
        }

        private string value_Uout;
        public string Value_Uout
        {
            get => value_Uout;
            set
            {
                value_Uout = value;
                NotifyPropertyChanged("Value_Uout");
            }
        }

        private string value_Iout;
        public string Value_Iout
        {
            get => value_Iout;
            set
            {
                value_Iout = value;
                NotifyPropertyChanged("Value_Iout");
            }
        }

        private string value_Tmax;
        public string Value_Tmax
        {
            get => value_Tmax;
            set
            {
                value_Tmax = value;
                NotifyPropertyChanged("Value_Tmax");
            }
        }

        /// <summary>
        /// Bit index within the register. UpdateData shifts the register right by this many places,
        /// so 0 is the least significant bit and 15 is the highest bit that can be set in a 16-bit
        /// register.
        /// </summary>
        private int bitModbusWork;
        public int BitModbusWork
        {
            get => bitModbusWork;
            set
            {
                if (bitModbusWork != value)
                {
                    ParentEntity.NotifyPropertyChanging("BitModbusWork");
                    bitModbusWork = value;
                    NotifyPropertyChanged("BitModbusWork");
                }
            }
        }

        /// <summary>
        /// Register index into the device's regdatar array. It is not a raw Modbus wire address.
        /// </summary>
        private int addrModbusWork;
        public int AddrModbusWork
        {
            get => addrModbusWork;
            set
            {
                if (addrModbusWork != value)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusWork");
                    addrModbusWork = value;
                    NotifyPropertyChanged("AddrModbusWork");
                }
            }
        }

        /// <summary>
        /// The getter always gives four uppercase hex digits with a 0x prefix. For example, 323
        /// becomes "0x0143". ToXElement stores this text form, not the integer.
        /// </summary>
        public string AddrModbusWorkHex
        {
            get => "0x" + addrModbusWork.ToString("X4");
            set
            {
                // The current address is passed along with the text, and the field is written only
                // when the returned integer differs from it.
                var val = Utils.CheckHex(value, addrModbusWork);
                if (AddrModbusWork != val)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusWorkHex");
                    // This writes the backing field directly instead of going through
                    // AddrModbusWork. That is why both the integer name and the hex name are
                    // notified here, while NotifyPropertyChanging is raised only for the hex name.
                    addrModbusWork = val;
                    NotifyPropertyChanged("AddrModbusWork");
                    NotifyPropertyChanged("AddrModbusWorkHex");
                }
            }
        }


        private int bitModbusStop;
        public int BitModbusStop
        {
            get => bitModbusStop;
            set
            {
                if (bitModbusStop != value)
                {
                    ParentEntity.NotifyPropertyChanging("BitModbusStop");
                    bitModbusStop = value;
                    NotifyPropertyChanged("BitModbusStop");
                }
            }
        }

        private int addrModbusStop;
        public int AddrModbusStop
        {
            get => addrModbusStop;
            set
            {
                if (addrModbusStop != value)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusStop");
                    addrModbusStop = value;
                    NotifyPropertyChanged("AddrModbusStop");
                }
            }
        }

        /// <summary>
        /// Same text-to-integer path as AddrModbusWorkHex, applied to the Stop register index.
        /// </summary>
        public string AddrModbusStopHex
        {
            get => "0x" + addrModbusStop.ToString("X4");
            set
            {
                var val = Utils.CheckHex(value, addrModbusStop);
                if (AddrModbusStop != val)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusStopHex");
                    addrModbusStop = val;
                    NotifyPropertyChanged("AddrModbusStop");
                    NotifyPropertyChanged("AddrModbusStopHex");
                }
            }
        }


        private int bitModbusBlock;
        public int BitModbusBlock
        {
            get => bitModbusBlock;
            set
            {
                if (bitModbusBlock != value)
                {
                    ParentEntity.NotifyPropertyChanging("BitModbusBlock");
                    bitModbusBlock = value;
                    NotifyPropertyChanged("BitModbusBlock");
                }
            }
        }

        private int addrModbusBlock;
        public int AddrModbusBlock
        {
            get => addrModbusBlock;
            set
            {
                if (addrModbusBlock != value)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusBlock");
                    addrModbusBlock = value;
                    NotifyPropertyChanged("AddrModbusBlock");
                }
            }
        }

        /// <summary>
        /// Same text-to-integer path as AddrModbusWorkHex, applied to the Block register index.
        /// </summary>
        public string AddrModbusBlockHex
        {
            get => "0x" + addrModbusBlock.ToString("X4");
            set
            {
                var val = Utils.CheckHex(value, addrModbusBlock);
                if (AddrModbusBlock != val)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusBlockHex");
                    addrModbusBlock = val;
                    NotifyPropertyChanged("AddrModbusBlock");
                    NotifyPropertyChanged("AddrModbusBlockHex");
                }
            }
        }

        private int bitModbusReady;
        public int BitModbusReady
        {
            get => bitModbusReady;
            set
            {
                if (bitModbusReady != value)
                {
                    ParentEntity.NotifyPropertyChanging("BitModbusReady");
                    bitModbusReady = value;
                    NotifyPropertyChanged("BitModbusReady");
                }
            }
        }

        private int addrModbusReady;
        public int AddrModbusReady
        {
            get => addrModbusReady;
            set
            {
                if (addrModbusReady != value)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusReady");
                    addrModbusReady = value;
                    NotifyPropertyChanged("AddrModbusReady");
                }
            }
        }

        /// <summary>
        /// Same text-to-integer path as AddrModbusWorkHex, applied to the Ready register index.
        /// </summary>
        public string AddrModbusReadyHex
        {
            get => "0x" + addrModbusReady.ToString("X4");
            set
            {
                var val = Utils.CheckHex(value, addrModbusReady);
                if (AddrModbusReady != val)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusReadyHex");
                    addrModbusReady = val;
                    NotifyPropertyChanged("AddrModbusReady");
                    NotifyPropertyChanged("AddrModbusReadyHex");
                }
            }
        }

        /// <summary>
        /// Selects where Ready comes from: 0 forces false, 1 forces true, and any other value (2 in
        /// practice) leaves Ready as it is until UpdateData copies the register bit. The setter has
        /// no equality check, so assigning the same value still pushes the forced flag and
        /// notifies.
        /// </summary>
        private int sourceTypeReady;
        public int SourceTypeReady
        {
            get => sourceTypeReady;
            set
            {
                sourceTypeReady = value;
                if (SourceTypeReady == 0) Ready = false;
                if (SourceTypeReady == 1) Ready = true;
                // Ready_2 is notified by name, and the empty name follows the
                // INotifyPropertyChanged convention for "all properties". That convention is what
                // refreshes Ready_0, Ready_1 and the Is* states.
                NotifyPropertyChanged("Ready_2");
                NotifyPropertyChanged("");
            }
        }

        /// <summary>
        /// Current Ready flag, either forced by SourceTypeReady or taken from the register in
        /// UpdateData. The empty-name notification makes every derived Is* property re-evaluate
        /// after the flag changes.
        /// </summary>
        private bool ready;
        public bool Ready
        {
            get => ready;
            set
            {
                if (ready != value)
                {
                    ParentEntity.NotifyPropertyChanging("Ready");
                    ready = value;
                    NotifyPropertyChanged("Ready");
                    NotifyPropertyChanged("");
                }
            }
        }

        /// <summary>
        /// Ready_0, Ready_1 and Ready_2 act as a radio-button group over SourceTypeReady. Only a
        /// true assignment changes the source, and unchecking one option does nothing, so the
        /// option that becomes checked is the one that decides.
        /// </summary>
        public bool Ready_0
        {
            get => SourceTypeReady == 0 ? true : false;
            set { if (value) SourceTypeReady = 0; }
        }

        public bool Ready_1
        {
            get => SourceTypeReady == 1 ? true : false;
            set { if (value) SourceTypeReady = 1; }
        }

        public bool Ready_2
        {
            get => SourceTypeReady == 2 ? true : false;
            set { if (value) SourceTypeReady = 2; }
        }

        /// <summary>
        /// Work uses the same source-type scheme as Ready: 0 forces off, 1 forces on, and 2 means
        /// read from the register bit.
        /// </summary>
        private int sourceTypeWork;
        public int SourceTypeWork
        {
            get => sourceTypeWork;
            set
            {
                sourceTypeWork = value;
                if (SourceTypeWork == 0) Work = false;
                if (SourceTypeWork == 1) Work = true;
                NotifyPropertyChanged("Work_2");
                NotifyPropertyChanged("");
            }
        }

        /// <summary>
        /// Current Work flag. On its own it does not make the element show as working; IsWork also
        /// requires Ready, and requires that neither Block nor Stop is set.
        /// </summary>
        private bool work;
        public bool Work
        {
            get => work;
            set
            {
                if (work != value)
                {
                    ParentEntity.NotifyPropertyChanging("Work");
                    work = value;
                    NotifyPropertyChanged("Work");
                    NotifyPropertyChanged("");
                }
            }
        }

        /// <summary>
        /// Radio-group setters for SourceTypeWork. As with Ready, only a true assignment has any
        /// effect.
        /// </summary>
        public bool Work_0
        {
            get => SourceTypeWork == 0 ? true : false;
            set { if (value) SourceTypeWork = 0; }
        }

        public bool Work_1
        {
            get => SourceTypeWork == 1 ? true : false;
            set { if (value) SourceTypeWork = 1; }
        }

        public bool Work_2
        {
            get => SourceTypeWork == 2 ? true : false;
            set { if (value) SourceTypeWork = 2; }
        }

        /// <summary>
        /// Stop uses the same source-type scheme as Ready and Work. In the display logic it
        /// outranks Ready and Work, and it is outranked only by Block.
        /// </summary>
        private int sourceTypeStop;
        public int SourceTypeStop
        {
            get => sourceTypeStop;
            set
            {
                sourceTypeStop = value;
                if (SourceTypeStop == 0) Stop = false;
                if (SourceTypeStop == 1) Stop = true;
                NotifyPropertyChanged("Stop_2");
                NotifyPropertyChanged("");
            }
        }

        private bool stop;
        public bool Stop
        {
            get => stop;
            set
            {
                if (stop != value)
                {
                    ParentEntity.NotifyPropertyChanging("Stop");
                    stop = value;
                    NotifyPropertyChanged("Stop");
                    NotifyPropertyChanged("");
                }
            }
        }

        public bool Stop_0
        {
            get => SourceTypeStop == 0 ? true : false;
            set { if (value) SourceTypeStop = 0; }
        }

        public bool Stop_1
        {
            get => SourceTypeStop == 1 ? true : false;
            set { if (value) SourceTypeStop = 1; }
        }

        public bool Stop_2
        {
            get => SourceTypeStop == 2 ? true : false;
            set { if (value) SourceTypeStop = 2; }
        }

        /// <summary>
        /// Block uses the same source-type scheme. It has the highest priority in every display
        /// property, so when Connected and Block are both set, IsBlock and the red visuals win
        /// regardless of the other flags.
        /// </summary>
        private int sourceTypeBlock;
        public int SourceTypeBlock
        {
            get => sourceTypeBlock;
            set
            {
                sourceTypeBlock = value;
                if (SourceTypeBlock == 0) Block = false;
                if (SourceTypeBlock == 1) Block = true;
                NotifyPropertyChanged("Block_2");
                NotifyPropertyChanged("");
            }
        }

        private bool block;
        public bool Block
        {
            get => block;
            set
            {
                if (block != value)
                {
                    ParentEntity.NotifyPropertyChanging("Block");
                    block = value;
                    NotifyPropertyChanged("Block");
                    NotifyPropertyChanged("");
                }
            }
        }


        public bool Block_0
        {
            get => SourceTypeBlock == 0 ? true : false;
            set { if (value) SourceTypeBlock = 0; }
        }

        public bool Block_1
        {
            get => SourceTypeBlock == 1 ? true : false;
            set { if (value) SourceTypeBlock = 1; }
        }

        public bool Block_2
        {
            get => SourceTypeBlock == 2 ? true : false;
            set { if (value) SourceTypeBlock = 2; }
        }

        /// <summary>
        /// Orientation of the element: 0 is horizontal, and any other value is treated as vertical
        /// for sizing. IsVertical and IsHorizontal are notified because both are computed from this
        /// index.
        /// </summary>
        private int directionIndex;
        public int DirectionIndex
        {
            get => directionIndex;
            set
            {
                if (directionIndex != value)
                {
                    ParentEntity.NotifyPropertyChanging("DirectionIndex");
                    directionIndex = value;
                    NotifyPropertyChanged("DirectionIndex");
                    NotifyPropertyChanged("IsVertical");
                    NotifyPropertyChanged("IsHorizontal");
                    // Changing the orientation swaps the parent's width and height. For example, 0
                    // gives about 230 wide by 125 high, while 1 gives 125 wide by about 230 high.
                    if (directionIndex == 0)
                    {
                        ParentEntity.Height = 125;
                        ParentEntity.Width = 229.99999999999997;
                    }
                    else
                    {
                        ParentEntity.Height = 229.99999999999997;
                        ParentEntity.Width = 125;
                    }
                }
            }
        }

        /// <summary>
        /// True only for index 1. An index such as 2 still gets the vertical size, but both
        /// IsVertical and IsHorizontal then report false.
        /// </summary>
        public bool IsVertical
        {
            get
            {
                if (DirectionIndex == 1) return true;
                return false;
            }
        }

        public bool IsHorizontal
        {
            get
            {
                if (DirectionIndex == 0) return true;
                return false;
            }
        }

        /// <summary>
        /// IsUnready, IsReady, IsWork, IsStop and IsBlock are mutually exclusive. When Connected,
        /// exactly one is true, checked in the order Block, Stop, then Ready and Work. When
        /// disconnected, all five are false. Here, Block and Stop both clear and Ready false gives
        /// unready.
        /// </summary>
        public bool IsUnready
        {
            get
            {
                if (Connected)
                    if (!Block && !Stop)
                        if (!Ready)
                            return true;
                        else return false;
                    else return false;
                else return false;
            }
        }

        /// <summary>
        /// Ready but not yet running: Connected, no Block or Stop, Ready true and Work false.
        /// </summary>
        public bool IsReady
        {
            get
            {
                if (Connected)
                    if (!Block && !Stop)
                        if (Ready && !Work)
                            return true;
                        else return false;
                    else return false;
                else return false;
            }
        }


        /// <summary>
        /// Running needs both Ready and Work. If Work is true while Ready is false, the result is
        /// IsUnready instead.
        /// </summary>
        public bool IsWork
        {
            get
            {
                if (Connected)
                    if (!Block && !Stop)
                        if (Ready)
                            if (Work)
                                return true;
                            else return false;
                        else return false;
                    else return false;
                else return false;
            }
        }

        /// <summary>
        /// Stop shows only while Block is clear, because Block takes priority.
        /// </summary>
        public bool IsStop
        {
            get
            {
                if (Connected)
                    if (!Block)
                        if (Stop)
                            return true;
                        else return false;
                    else return false;
                else return false;
            }
        }

        public bool IsBlock
        {
            get
            {
                if (Connected)
                    if (Block)
                        return true;
                    else return false;
                else return false;
            }
        }

        /// <summary>
        /// Fill colours follow the same priority. When Connected, exactly one fill flag is true:
        /// red for Block, yellow for Stop, green for Ready and Work together, and gray otherwise.
        /// When disconnected, only gray is true.
        /// </summary>
        public bool IsGrayFillVisible
        {
            get
            {
                if (Connected)
                    if (Block || Stop)
                        return false;
                    else if (!Ready)
                        return true;
                    else if (!Work)
                        return true;
                    else return false;
                else return true;
            }
        }

        /// <summary>
        /// Green needs Work and Ready together, with neither Block nor Stop set. It matches IsWork
        /// exactly.
        /// </summary>
        public bool IsGreenFillVisible
        {
            get
            {
                if (Connected)
                    if (Block || Stop)
                        return false;
                    else if (Work && Ready)
                        return true;
                    else return false;
                else return false;
            }
        }

        /// <summary>
        /// Yellow fill needs Stop with Block clear, and it is false while disconnected.
        /// </summary>
        public bool IsYellowFillVisible
        {
            get
            {
                if (Connected)
                    if (Block)
                        return false;
                    else if (Stop)
                        return true;
                    else return false;
                else return false;
            }
        }

        public bool IsRedFillVisible
        {
            get
            {
                if (Connected)
                    if (Block)
                        return true;
                    else return false;
                else return false;
            }
        }

        /// <summary>
        /// The laurel icon uses a coarser split than the fill. When Connected it ignores Work, so
        /// gray means not Ready and green means Ready. When disconnected, both this gray flag and
        /// IsYellowLaurelVisible are true at once.
        /// </summary>
        public bool IsGrayLaurelVisible
        {
            get
            {
                if (Connected)
                    if (Block || Stop)
                        return false;
                    else if (Ready)
                        return false;
                    else return true;
                else return true;
            }
        }

        public bool IsGreenLaurelVisible
        {
            get
            {
                if (Connected)
                    if (Block || Stop)
                        return false;
                    else if (!Ready)
                        return false;
                    else return true;
                else return false;
            }
        }

        /// <summary>
        /// Unlike the yellow fill, this returns true when disconnected. While disconnected it
        /// therefore overlaps with the gray laurel.
        /// </summary>
        public bool IsYellowLaurelVisible
        {
            get
            {
                if (Connected)
                    if (Block)
                        return false;
                    else if (Stop)
                        return true;
                    else return false;
                else return true;
            }
        }

        /// <summary>
        /// Red laurel needs Connected and Block, the same condition as IsRedFillVisible and
        /// IsBlock.
        /// </summary>
        public bool IsRedLaurelVisible
        {
            get
            {
                if (Connected)
                    if (Block)
                        return true;
                    else return false;
                else return false;
            }
        }

        /// <summary>
        /// Polls one device into the attributes of the Device view model. It reads and writes that
        /// view model's SOPTLaurel, not necessarily this instance. For each of the four signals it
        /// reads the configured register and bit and applies the source type. It then decodes four
        /// 32-bit floats from fixed register pairs into formatted strings. Each write goes through
        /// the public setters, so the change notifications fire as values change.
        /// </summary>
        public void UpdateData(DeviceItem dev, ViewModels.DiagramItemViewModelBase Device)
        {
            (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Connected = true;

            //Получаем дескторы аттрибутов
            var addrWork = (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).AddrModbusWork;
            var bitWork = (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).BitModbusWork;
            // Only the Work address is compared with the register array length. When it is out of
            // range, the method returns with Connected already set to true and every signal and
            // measurement string left as it was.
            if (addrWork >= dev.regdatar.Length)
                return;
            ushort reg = dev.regdatar[addrWork];
            // Extracts one bit. For example, register 0x2800 with bit 11 gives 0x2800 >> 11 = 5,
            // and 5 & 1 = 1, so the flag is true. The same register with bit 12 gives 2 & 1 = 0,
            // so the flag is false.
            bool bit = ((reg >> bitWork) & 1) == 1;
            var typeWork = (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).SourceTypeWork;
            // Source type 0 or 1 overrides the register. Any other value, including an
            // out-of-range one, uses the extracted bit.
            if (typeWork == 0)
                (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Work = false;
            else if (typeWork == 1)
                (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Work = true;
            else
                (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Work = bit;

            // The Ready, Stop and Block blocks repeat the Work pattern. Each reuses the reg and
            // bit variables, so every block must read its register before it tests its own bit.
            var addrReady = (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).AddrModbusReady;
            var bitReady = (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).BitModbusReady;
            reg = dev.regdatar[addrReady];
            bit = ((reg >> bitReady) & 1) == 1;
            var typeReady = (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).SourceTypeReady;
            if (typeReady == 0)
                (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Ready = false;
            else if (typeReady == 1)
                (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Ready = true;
            else
                (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Ready = bit;

            var addrStop = (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).AddrModbusStop;
            var bitStop = (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).BitModbusStop;
            reg = dev.regdatar[addrStop];
            bit = ((reg >> bitStop) & 1) == 1;
            var typeStop = (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).SourceTypeStop;
            if (typeStop == 0)
                (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Stop = false;
            else if (typeStop == 1)
                (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Stop = true;
            else
                (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Stop = bit;

            var addrBlock = (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).AddrModbusBlock;
            var bitBlock = (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).BitModbusBlock;
            reg = dev.regdatar[addrBlock];
            bit = ((reg >> bitBlock) & 1) == 1;
            var typeBlock = (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).SourceTypeBlock;
            if (typeBlock == 0)
                (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Block = false;
            else if (typeBlock == 1)
                (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Block = true;
            else
                (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Block = bit;

            // One decimal place and at least one integer digit, so 0.04 prints as "0.0". The
            // decimal separator follows the current culture.
            var format = "#0.0";

            //Uin, 0x0230
            var addr = 560;
            //Переставляем местами старший и младший каждого регистра и объединяем в float
            byte[] b1 = new byte[4];
            // The first register supplies the low two bytes and the next register the high two,
            // low byte first within each. For example, registers 0x0000 and 0x4248 give the bytes
            // 00 00 48 42.
            b1[0] = (byte)(dev.regdatar[addr] & 0xFF);
            b1[1] = (byte)(dev.regdatar[addr] >> 8);
            b1[2] = (byte)(dev.regdatar[addr + 1] & 0xFF);
            b1[3] = (byte)(dev.regdatar[addr + 1] >> 8);
            // BitConverter uses the machine's byte order. On a little-endian machine the bytes 00
            // 00 48 42 form 0x42480000, which is 50.0f, so Value_Uin becomes "50.0" followed by
            // the volt suffix.
            var a1 = BitConverter.ToSingle(b1, 0);

            (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Value_Uin = a1.ToString(format) + " В";

            //Uout, 0x0234
            addr = 564;
            //Переставляем местами старший и младший каждого регистра и объединяем в float
            byte[] b2 = new byte[4];
            b2[0] = (byte)(dev.regdatar[addr] & 0xFF);
            b2[1] = (byte)(dev.regdatar[addr] >> 8);
            b2[2] = (byte)(dev.regdatar[addr + 1] & 0xFF);
            b2[3] = (byte)(dev.regdatar[addr + 1] >> 8);
            // Same decoding as the input voltage, applied to the pair that starts at register 564.
            var a2 = BitConverter.ToSingle(b2, 0);

            (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Value_Uout = a2.ToString(format) + " В";

            //Текущий выходной ток, 0x0260
            addr = 608;
            //Переставляем местами старший и младший каждого регистра и объединяем в float
            byte[] b3 = new byte[4];
            b3[0] = (byte)(dev.regdatar[addr] & 0xFF);
            b3[1] = (byte)(dev.regdatar[addr] >> 8);
            b3[2] = (byte)(dev.regdatar[addr + 1] & 0xFF);
            b3[3] = (byte)(dev.regdatar[addr + 1] >> 8);
            // Same decoding, applied to the pair that starts at register 608, with an ampere
            // suffix.
            var a3 = BitConverter.ToSingle(b3, 0);

            (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Value_Iout = a3.ToString(format) + " А";

            //Максимальная температура силовой части, 0x0266
            addr = 614;
            //Переставляем местами старший и младший каждого регистра и объединяем в float
            byte[] b4 = new byte[4];
            b4[0] = (byte)(dev.regdatar[addr] & 0xFF);
            b4[1] = (byte)(dev.regdatar[addr] >> 8);
            b4[2] = (byte)(dev.regdatar[addr + 1] & 0xFF);
            b4[3] = (byte)(dev.regdatar[addr + 1] >> 8);
            // Same decoding, applied to the pair that starts at register 614, with a
            // degree-Celsius suffix.
            var a4 = BitConverter.ToSingle(b4, 0);

            (((DiagramSOPTLaurelViewModel)Device).Attributes as SOPTLaurel).Value_Tmax = a4.ToString(format) + " °C";
        }

        /// <summary>
        /// Loads saved settings after the base class has read its own. An attribute that is missing
        /// leaves the constructor default, or an earlier value, in place.
        /// </summary>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            // DirectionIndex is parsed with TryParse, so non-numeric text is ignored. A parsed
            // value goes through the setter and resizes ParentEntity.
            var dirindex = xelement.Attribute("DirectionIndex");
            if (dirindex != null)
            {
                if (int.TryParse(dirindex.Value, out var di))
                {
                    DirectionIndex = di;
                }
            }
            var prop = xelement.Attribute("IdDev");
            // IdDev and the bit and source-type attributes use int.Parse, which throws
            // FormatException on non-numeric text and stops loading at that attribute.
            if (prop != null) IdDev = int.Parse(prop.Value);
            prop = xelement.Attribute("Hint");
            if (prop != null)
            {
                Hint = prop.Value.ToString();
            }
            prop = xelement.Attribute("BitModbusWork");
            if (prop != null) BitModbusWork = int.Parse(prop.Value);
            prop = xelement.Attribute("AddrModbusWorkHex");
            // The address is read as hex text through the Hex setter, matching the "0x"-prefixed
            // form that ToXElement writes.
            if (prop != null) AddrModbusWorkHex = prop.Value.ToString();
            prop = xelement.Attribute("SourceTypeWork");
            // Each source type is applied after its bit and address. A stored 0 or 1 therefore
            // immediately forces the flag, before any poll runs.
            if (prop != null) SourceTypeWork = int.Parse(prop.Value);

            prop = xelement.Attribute("BitModbusReady");
            if (prop != null) BitModbusReady = int.Parse(prop.Value);
            prop = xelement.Attribute("AddrModbusReadyHex");
            if (prop != null) AddrModbusReadyHex = prop.Value.ToString();
            prop = xelement.Attribute("SourceTypeReady");
            if (prop != null) SourceTypeReady = int.Parse(prop.Value);

            prop = xelement.Attribute("BitModbusBlock");
            if (prop != null) BitModbusBlock = int.Parse(prop.Value);
            prop = xelement.Attribute("AddrModbusBlockHex");
            if (prop != null) AddrModbusBlockHex = prop.Value.ToString();
            prop = xelement.Attribute("SourceTypeBlock");
            if (prop != null) SourceTypeBlock = int.Parse(prop.Value);

            prop = xelement.Attribute("BitModbusStop");
            if (prop != null) BitModbusStop = int.Parse(prop.Value);
            prop = xelement.Attribute("AddrModbusStopHex");
            if (prop != null) AddrModbusStopHex = prop.Value.ToString();
            prop = xelement.Attribute("SourceTypeStop");
            if (prop != null) SourceTypeStop = int.Parse(prop.Value);
        }

        /// <summary>
        /// Writes the settings as attributes on the element it is given, after the base class's
        /// own. SetAttributeValue replaces any attribute with the same name, so calling this again
        /// overwrites rather than duplicates.
        /// </summary>
        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            xelement.SetAttributeValue("IdDev", IdDev);

            xelement.SetAttributeValue("BitModbusWork", BitModbusWork);
            // Addresses are stored as four-digit hex text, such as "0x0142", not as integers.
            // FromXElement reads them back through the same hex setters.
            xelement.SetAttributeValue("AddrModbusWorkHex", AddrModbusWorkHex);
            xelement.SetAttributeValue("SourceTypeWork", SourceTypeWork);

            xelement.SetAttributeValue("BitModbusReady", BitModbusReady);
            xelement.SetAttributeValue("AddrModbusReadyHex", AddrModbusReadyHex);
            xelement.SetAttributeValue("SourceTypeReady", SourceTypeReady);

            xelement.SetAttributeValue("BitModbusStop", BitModbusStop);
            xelement.SetAttributeValue("AddrModbusStopHex", AddrModbusStopHex);
            xelement.SetAttributeValue("SourceTypeStop", SourceTypeStop);

            xelement.SetAttributeValue("BitModbusBlock", BitModbusBlock);
            xelement.SetAttributeValue("AddrModbusBlockHex", AddrModbusBlockHex);
            xelement.SetAttributeValue("SourceTypeBlock", SourceTypeBlock);

            xelement.SetAttributeValue("DirectionIndex", DirectionIndex);
            // Returns the element that was passed in, now carrying the added attributes.
            return xelement;
        }
    }
}
