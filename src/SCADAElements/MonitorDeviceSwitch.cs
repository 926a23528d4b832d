/*
 * Models a switching element driven by two boolean signals, RPO and RPV, each with its own Modbus
 * register address and bit. Choosing a device through IdDev fills those addresses and bits from a
 * table keyed by the device's name string, and the hex text properties edit the same address
 * fields. Source types force each signal false or true or leave it alone, RPVOnly makes RPO the
 * inverse of RPV, and four read-only flags name the resulting state. The XML methods save and
 * restore the settings as attributes.
 */
using KIWIMonitor.Helpers;
using KIWIMonitor.StationElements;
using KIWIMonitor.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;

namespace KIWIMonitor.SCADAElements {
    abstract class MonitorDeviceSwitch : SCADAElement {
        /// <summary>
        /// Size multipliers used by DirectionIndex: the 25-unit base size is scaled by dhm on one
        /// axis and dwm on the other. Changing them alone does not resize the parent; only a later
        /// DirectionIndex change does.
        /// </summary>
        public float dhm = 1;
        public float dwm = 1;
        /// <summary>
        /// Sets only the two state colour indexes; the derived classes set ColorIndex, the device
        /// id, addresses and bits after this runs.
        /// </summary>
        public MonitorDeviceSwitch(DiagramMonitorDeviceSwitchViewModel parent) : base(parent) {
            ColorIndexRPO = 12;
            ColorIndexRPV = 9;
        }
        private int bitModbusRPO;
        private int bitModbusRPV;
        private int addrModbusRPV;
        private int addrModbusRPO;
        private int colorIndex;
        private int colorIndexRPO;
        private int colorIndexRPV;
        private int idDev;
        private int directionIndex;
        private bool rpvOnly;

        /// <summary>
        /// Assigning the same id again does nothing, so table values are not reapplied; a new id
        /// reruns the device lookup below.
        /// </summary>
        public int IdDev {
            get => idDev;
            set {
                if (idDev != value) {
                    ParentEntity.NotifyPropertyChanging(nameof(IdDev));
                    idDev = value;
                    NotifyPropertyChanged(nameof(IdDev));
                    // Every device whose IdDev equals the new id applies its table entry, so if
                    // several share the id the last one in the collection wins. The assignments go
                    // through the setters and raise their notifications.
                    foreach (DeviceItem device in DevicesViewModel.DevicesCollection) {
                        if (device.IdDev == IdDev) {
                            // Matched on the exact device name string. The named entries set both
                            // addresses and both bits; for example, the second entry leaves RPO at
                            // register 0x0137 bit 8 and moves RPV to 0x0139 bit 7.
                            switch (device.DeviceNameString) {
                                case "Лютик":
                                    AddrModbusRPV = 0x0137;
                                    AddrModbusRPO = 0x0137;
                                    BitModbusRPV = 7;
                                    BitModbusRPO = 8;
                                    break;
                                case "Алтей-УЗТ":
                                    AddrModbusRPV = 0x0139;
                                    AddrModbusRPO = 0x0137;
                                    BitModbusRPV = 7;
                                    BitModbusRPO = 8;
                                    break;
                                case "Алтей-ОЗТ":
                                    AddrModbusRPV = 0x0139;
                                    AddrModbusRPO = 0x0137;
                                    BitModbusRPV = 12;
                                    BitModbusRPO = 4;
                                    break;
                                case "Алтей-БЗП":
                                    AddrModbusRPV = 0x0139;
                                    AddrModbusRPO = 0x0137;
                                    BitModbusRPV = 2;
                                    BitModbusRPO = 3;
                                    break;
                                // Entries with an empty body, and any name not listed, keep
                                // whatever addresses and bits were already set.
                                case "Алтей-ПЛК":
                                    break;
                                case "БЗП-01":
                                    AddrModbusRPV = 0x0113;
                                    AddrModbusRPO = 0x0113;
                                    BitModbusRPV = 14;
                                    BitModbusRPO = 15;
                                    break;
                                case "БЗП-02":
                                    AddrModbusRPV = 0x0113;
                                    AddrModbusRPO = 0x0113;
                                    BitModbusRPV = 14;
                                    BitModbusRPO = 15;
                                    break;
                                case "БЗП-03":
                                    AddrModbusRPV = 0x0113;
                                    AddrModbusRPO = 0x0113;
                                    BitModbusRPV = 14;
                                    BitModbusRPO = 15;
                                    break;
                                case "КРУ-Мнемо-04":
                                    break;
                                case "Концентратор Modbus":
                                    break;
                                case "ЩУП":
                                    break;
                                case "Сириус-ЦС":
                                    break;
                                case "Неизвестно":
                                    break;
                            }
                        }
                        // This runs once per device in the collection, not once per call. A
                        // negative id gives Connected true and IsDisconnect false, and zero or
                        // above gives the reverse. With an empty collection neither is touched.
                        if (idDev < 0) {
                            Connected = true;
                            IsDisconnect = false;
                        } else {
                            Connected = false;
                            IsDisconnect = true;
                        }
                    }
                }
            }
        }
        public int BitModbusRPO {
            get => bitModbusRPO;
            set {
                if (bitModbusRPO != value) {
                    ParentEntity.NotifyPropertyChanging(nameof(BitModbusRPO));
                    bitModbusRPO = value;
                    NotifyPropertyChanged(nameof(BitModbusRPO));
                }
            }
        }
        public int BitModbusRPV {
            get => bitModbusRPV;
            set {
                if (bitModbusRPV != value) {
                    ParentEntity.NotifyPropertyChanging(nameof(BitModbusRPV));
                    bitModbusRPV = value;
                    NotifyPropertyChanged(nameof(BitModbusRPV));
                }
            }
        }
        /// <summary>
        /// Also raises AddrModbusRPVHex so the hex text view of the same field refreshes.
        /// </summary>
        public int AddrModbusRPV {
            get => addrModbusRPV;
            set {
                if (addrModbusRPV != value) {
                    ParentEntity.NotifyPropertyChanging(nameof(AddrModbusRPV));
                    addrModbusRPV = value;
                    NotifyPropertyChanged(nameof(AddrModbusRPV));
                    NotifyPropertyChanged(nameof(AddrModbusRPVHex));
                }
            }
        }
        public int AddrModbusRPO {
            get => addrModbusRPO;
            set {
                if (addrModbusRPO != value) {
                    ParentEntity.NotifyPropertyChanging(nameof(AddrModbusRPO));
                    addrModbusRPO = value;
                    NotifyPropertyChanged(nameof(AddrModbusRPO));
                    NotifyPropertyChanged(nameof(AddrModbusRPOHex));
                }
            }
        }
        /// <summary>
        /// Formats as 0x plus at least four upper-case hex digits; an address of 311 reads as
        /// 0x0137 and 512 as 0x0200.
        /// </summary>
        public string AddrModbusRPOHex {
            get => "0x" + addrModbusRPO.ToString("X4");
            set {
                // Utils.CheckHex turns the text into a number and receives the current address as
                // its second argument. The field is stored, and both address notifications raised,
                // only when the result differs from the current value.
                int newVal = Utils.CheckHex(value, addrModbusRPO);
                if (AddrModbusRPO != newVal) {
                    ParentEntity.NotifyPropertyChanging(nameof(AddrModbusRPO));
                    addrModbusRPO = newVal;
                    NotifyPropertyChanged(nameof(AddrModbusRPO));
                    NotifyPropertyChanged(nameof(AddrModbusRPOHex));
                }
            }
        }
        /// <summary>
        /// Same conversion and notification rule as AddrModbusRPOHex, applied to the RPV address.
        /// </summary>
        public string AddrModbusRPVHex {
            get => "0x" + addrModbusRPV.ToString("X4");
            set {
                int newVal = Utils.CheckHex(value, addrModbusRPV);
                if (AddrModbusRPV != newVal) {
                    ParentEntity.NotifyPropertyChanging(nameof(AddrModbusRPV));
                    addrModbusRPV = newVal;
                    NotifyPropertyChanged(nameof(AddrModbusRPV));
                    NotifyPropertyChanged(nameof(AddrModbusRPVHex));
                }
            }
        }
        /// <summary>
        /// Every change resizes the parent. With dhm 2 and dwm 1, index 0 gives Height 50 and Width
        /// 25, and any other index gives Height 25 and Width 50. With both at their default of 1
        /// the size stays 25 by 25.
        /// </summary>
        public int DirectionIndex {
            get => directionIndex;
            set {
                if (directionIndex != value) {
                    ParentEntity.NotifyPropertyChanging(nameof(DirectionIndex));
                    directionIndex = value;
                    NotifyPropertyChanged(nameof(DirectionIndex));
                    NotifyPropertyChanged(nameof(IsVertical));
                    NotifyPropertyChanged(nameof(IsHorizontal));
                    if (directionIndex == 0) {
                        ParentEntity.Height = 25d * dhm;
                        ParentEntity.Width = 25d * dwm;
                    } else {
                        ParentEntity.Height = 25d * dwm;
                        ParentEntity.Width = 25d * dhm;
                    }
                }
            }
        }
        /// <summary>
        /// Direction 0 keeps the dhm by dwm shape, any other index swaps it (see DirectionIndex).
        /// </summary>
        public bool IsHorizontal => directionIndex == 0;
        public bool IsVertical => directionIndex != 0;
        public int ColorIndex {
            get => colorIndex;
            set {
                if (colorIndex != value) {
                    ParentEntity.NotifyPropertyChanging(nameof(ColorIndex));
                    colorIndex = value;
                    NotifyPropertyChanged(nameof(ColorIndex));
                }
            }
        }
        public int ColorIndexRPO {
            get => colorIndexRPO;
            set {
                if (colorIndexRPO != value) {
                    ParentEntity.NotifyPropertyChanging(nameof(ColorIndexRPO));
                    colorIndexRPO = value;
                    NotifyPropertyChanged(nameof(ColorIndexRPO));
                }
            }
        }
        public int ColorIndexRPV {
            get => colorIndexRPV;
            set {
                if (colorIndexRPV != value) {
                    ParentEntity.NotifyPropertyChanging(nameof(ColorIndexRPV));
                    colorIndexRPV = value;
                    NotifyPropertyChanged(nameof(ColorIndexRPV));
                }
            }
        }
        /// <summary>
        /// Unlike the other setters, this one stores with no equality check and no changing notice,
        /// so every assignment raises notifications even when the value is the same. Turning it on
        /// makes the RPO getter ignore its stored field.
        /// </summary>
        public bool RPVOnly {
            get => rpvOnly;
            set {
                rpvOnly = value;
                NotifyPropertyChanged(nameof(RPVOnly));
                NotifyPropertyChanged("");
            }
        }
        private int sourcetyperpo = 0;
        /// <summary>
        /// Stores the type with no equality check or changing notice. A value of 0 forces RPO
        /// false, 1 forces RPO true, and 2 or any other value keeps RPO as it is.
        /// </summary>
        public int SourceTypeRPO {
            get {
                return sourcetyperpo;
            }
            set {
                sourcetyperpo = value;
                if (SourceTypeRPO == 0)
                    RPO = false;
                if (SourceTypeRPO == 1)
                    RPO = true;
                NotifyPropertyChanged(nameof(RPO_2));
                NotifyPropertyChanged("");
            }
        }
        /// <summary>
        /// While RPVOnly is set the getter returns the inverse of RPV, so isFault and isIncorrect
        /// cannot be true. The setter still writes rpo, which shows again once RPVOnly is cleared.
        /// </summary>
        public bool RPO {
            get {
                if (RPVOnly)
                    return !RPV;
                else
                    return rpo;
            }
            set {
                if (rpo != value) {
                    ParentEntity.NotifyPropertyChanging(nameof(RPO));
                    rpo = value;
                    NotifyPropertyChanged(nameof(RPO));
                    NotifyPropertyChanged("");
                }
            }
        }
        private bool rpo = false;

        /// <summary>
        /// The three RPO_n properties act as a one-of-three choice over SourceTypeRPO. Each getter
        /// is true only for its own value, and assigning false is ignored. A source type outside 0
        /// to 2 leaves all three false.
        /// </summary>
        public bool RPO_0 {
            get {
                return (!(SourceTypeRPO != 0));
            }
            set {
                if (value)
                    SourceTypeRPO = 0;
            }
        }
        public bool RPO_1 {
            get {
                return (SourceTypeRPO == 1);
            }
            set {
                if (value)
                    SourceTypeRPO = 1;
            }
        }
        public bool RPO_2 {
            get {
                return (SourceTypeRPO == 2);
            }
            set {
                if (value)
                    SourceTypeRPO = 2;
            }
        }
        private int sourcetyperpv = 0;
        /// <summary>
        /// Same rule as SourceTypeRPO, applied to RPV: 0 forces it false, 1 forces it true, and
        /// anything else keeps it.
        /// </summary>
        public int SourceTypeRPV {
            get {
                return sourcetyperpv;
            }
            set {
                sourcetyperpv = value;
                if (SourceTypeRPV == 0)
                    RPV = false;
                if (SourceTypeRPV == 1)
                    RPV = true;
                NotifyPropertyChanged(nameof(RPV_2));
                NotifyPropertyChanged("");
            }
        }

        /// <summary>
        /// These mirror the RPO_n choice for SourceTypeRPV; only assigning true changes the type.
        /// </summary>
        public bool RPV_0 {
            get {
                return (!(SourceTypeRPV != 0));
            }
            set {
                if (value)
                    SourceTypeRPV = 0;
            }
        }
        public bool RPV_1 {
            get {
                return (SourceTypeRPV == 1);
            }
            set {
                if (value)
                    SourceTypeRPV = 1;
            }
        }
        public bool RPV_2 {
            get {
                return (SourceTypeRPV == 2);
            }
            set {
                if (value)
                    SourceTypeRPV = 2;
            }
        }
        /// <summary>
        /// Because RPO reads the inverse of RPV while RPVOnly is set, changing RPV then changes RPO
        /// as well.
        /// </summary>
        public bool RPV {
            get => rpv;
            set {
                if (rpv != value) {
                    ParentEntity.NotifyPropertyChanging(nameof(RPV));
                    rpv = value;
                    NotifyPropertyChanged(nameof(RPV));
                    NotifyPropertyChanged("");
                }
            }
        }
        private bool rpv = false;
        /// <summary>
        /// These four flags read the RPO getter, so they respect RPVOnly, and exactly one is true
        /// for any pair. RPO false with RPV true is on, true with false is off, both true is fault
        /// and both false is incorrect. For example, source types 0 for RPO and 1 for RPV give
        /// isOn. None of the four raises a notification of its own.
        /// </summary>
        public bool isOn {
            get {
                if (RPO == false && RPV == true) {
                    return true;
                } else {
                    return false;
                }
            }
        }
        public bool isOff {
            get {
                if (RPO == true && RPV == false) {
                    return true;
                } else {
                    return false;
                }
            }
        }
        public bool isFault {
            get {
                if (RPO == true && RPV == true) {
                    return true;
                } else {
                    return false;
                }
            }
        }
        public bool isIncorrect {
            get {
                if (RPO == false && RPV == false) {
                    return true;
                } else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Adds nothing beyond the base copy.
        /// </summary>
        public override void CopyTo(SCADAElement obj) {
            base.CopyTo(obj);
        }
        /// <summary>
        /// Writes this class's settings onto the given element after the base attributes and
        /// returns that element. RPO and RPV themselves are not written, so on load they come back
        /// only from a source type of 0 or 1.
        /// </summary>
        public override XElement ToXElement(XElement xelement) {
            base.ToXElement(xelement);
            xelement.SetAttributeValue(nameof(IdDev), IdDev);
            xelement.SetAttributeValue(nameof(BitModbusRPO), BitModbusRPO);
            xelement.SetAttributeValue(nameof(BitModbusRPV), BitModbusRPV);
            // Addresses are saved as their hex text, which FromXElement feeds back through the hex
            // setters.
            xelement.SetAttributeValue(nameof(AddrModbusRPOHex), AddrModbusRPOHex);
            xelement.SetAttributeValue(nameof(AddrModbusRPVHex), AddrModbusRPVHex);
            xelement.SetAttributeValue(nameof(ColorIndex), ColorIndex);
            xelement.SetAttributeValue(nameof(ColorIndexRPO), ColorIndexRPO);
            xelement.SetAttributeValue(nameof(ColorIndexRPV), ColorIndexRPV);
            xelement.SetAttributeValue(nameof(SourceTypeRPO), SourceTypeRPO);
            xelement.SetAttributeValue(nameof(SourceTypeRPV), SourceTypeRPV);
            xelement.SetAttributeValue(nameof(DirectionIndex), DirectionIndex);
            xelement.SetAttributeValue(nameof(RPVOnly), RPVOnly);
            return xelement;
        }
        /// <summary>
        /// Every attribute is optional, but a present non-numeric value makes int.Parse throw. A
        /// bad RPVOnly value is simply skipped by TryParse.
        /// </summary>
        public override void FromXElement(XElement xelement) {
            base.FromXElement(xelement);
            // IdDev goes first because its setter may overwrite addresses and bits from the device
            // table. The saved bit and address attributes read next then replace those table
            // values.
            var xidDev = xelement.Attribute(nameof(IdDev));
            if (xidDev != null) {
                IdDev = int.Parse(xidDev.Value);
            }
            var xBitModbusRPO = xelement.Attribute(nameof(BitModbusRPO));
            if (xBitModbusRPO != null) {
                BitModbusRPO = int.Parse(xBitModbusRPO.Value);
            }
            var xBitModbusRPV = xelement.Attribute(nameof(BitModbusRPV));
            if (xBitModbusRPV != null) {
                BitModbusRPV = int.Parse(xBitModbusRPV.Value);
            }
            var xAddrModbusRPOHex = xelement.Attribute(nameof(AddrModbusRPOHex));
            if (xAddrModbusRPOHex != null) {
                AddrModbusRPOHex = xAddrModbusRPOHex.Value.ToString();
            }
            var xAddrModbusRPVHex = xelement.Attribute(nameof(AddrModbusRPVHex));
            if (xAddrModbusRPVHex != null) {
                AddrModbusRPVHex = xAddrModbusRPVHex.Value.ToString();
            }
            // A ColorIndex attribute fills all three colour indexes, and the RPO and RPV
            // attributes read next override their own. A document carrying only ColorIndex
            // therefore gets one index for all three.
            var xColorIndex = xelement.Attribute(nameof(ColorIndex));
            if (xColorIndex != null) {
                ColorIndex = int.Parse(xColorIndex.Value);
                ColorIndexRPO = int.Parse(xColorIndex.Value);
                ColorIndexRPV = int.Parse(xColorIndex.Value);
            }
            var xColorIndexRPO = xelement.Attribute(nameof(ColorIndexRPO));
            if (xColorIndexRPO != null) {
                ColorIndexRPO = int.Parse(xColorIndexRPO.Value);
            }
            var xColorIndexRPV = xelement.Attribute(nameof(ColorIndexRPV));
            if (xColorIndexRPV != null) {
                ColorIndexRPV = int.Parse(xColorIndexRPV.Value);
            }
            // Source types are read before RPVOnly, so a type of 0 or 1 sets the stored RPO field,
            // which RPVOnly may then hide.
            var xSourceTypeRPO = xelement.Attribute(nameof(SourceTypeRPO));
            if (xSourceTypeRPO != null) {
                SourceTypeRPO = int.Parse(xSourceTypeRPO.Value);
            }
            var xSourceTypeRPV = xelement.Attribute(nameof(SourceTypeRPV));
            if (xSourceTypeRPV != null) {
                SourceTypeRPV = int.Parse(xSourceTypeRPV.Value);
            }
            var xRPVOnly = xelement.Attribute(nameof(RPVOnly));
            if (xRPVOnly != null) {
                if (bool.TryParse(xRPVOnly.Value, out bool rpv)) {
                    RPVOnly = rpv;
                }
            }
            // Read last; a value that differs from the current index resizes ParentEntity through
            // the DirectionIndex setter.
            var xDirectionIndex = xelement.Attribute(nameof(DirectionIndex));
            if (xDirectionIndex != null) {
                DirectionIndex = int.Parse(xDirectionIndex.Value);
            }
        }
    }
}
