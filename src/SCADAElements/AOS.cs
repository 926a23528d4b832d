/*
 * Models one analog value shown on a diagram: a caption, a value string and units, tied to a
 * device id, a Modbus address and a register type so the value can be monitored and archived. Most
 * setters skip unchanged values and call the parent's NotifyPropertyChanging before the change and
 * NotifyPropertyChanged after it. Setting the caption, units, value string or direction measures
 * the three strings and resizes the parent view model. Device-related read-only properties search
 * shared static collections by IdDev. FromXElement and ToXElement load and save the settings as
 * XML attributes after the base class handles its own, and some older attributes are accepted on
 * load only.
 */
using System;
using System.Linq;
using KIWIMonitor.ViewModels;
using KIWIMonitor.StationElements;
using System.Xml.Linq;
using KIWIMonitor.Helpers;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace KIWIMonitor.SCADAElements
{
    /// <summary>
    /// Sealed telemetry element whose parent must be a DiagramAOSViewModel, because the resize code
    /// casts ParentEntity to that type before setting Width or Height.
    /// </summary>
    sealed class AOS: MonitorTelemetry
    {
        #region Names of attributes
        /// <summary>
        /// Each name is both an XML attribute key and, in most setters, the property name passed to
        /// change notification. Renaming one changes the saved file format as well as which
        /// property a binding sees as changed.
        /// </summary>
        const string HintAttribute = "Hint";
        const string OldRotate = "Rotate";
        /// <summary>
        /// Older value-colour attribute, read once at load and turned into a palette index.
        /// ToXElement never writes it back.
        /// </summary>
        const string OldColorValue = "ColorLbl";
        /// <summary>
        /// Older units-colour attribute, handled the same way as the value colour.
        /// </summary>
        const string OldColorUnits = "ColorUnits";
        const string IdDevAttribute = "IdDev";
        const string AddrModbusAttribute = "AddrModbus";
        const string RegTypeAttribute = "RegType";
        const string RegTypeIndexAttribute = "RegTypeIndex";
        const string IntDevisorAttribute = "Devisor";
        const string IntMultiplierAttribute = "Multiplier";
        const string FloatFormatAttribute = "FormatStr";
        /// <summary>
        /// Has the same text as OldRotate. Loading reads this one, and it overrides DirectionIndex
        /// because it is read after it.
        /// </summary>
        const string OldRotateAttribute = "Rotate";
        const string DirectionIndexAttribute = "DirectionIndex";
        const string FontSizeAttribute = "FontSize";
        const string UnitsColorIndexAttribute = "UnitsColorIndex";
        const string ValueColorIndexAttribute = "ValueColorIndex";
        const string TextAttributeName = "LabelText";
        const string UnitsAttributeName = "Units";
        const string IntervalArchEnableAttributeName = "IntervalArchEnable";
        const string IntervalArchSecAttributeName = "IntervalArchSec";

        const string ApertureArchMaxAttributeName = "ApertureArchMax";
        const string ApertArchEnableAttributeName = "ApertArchEnable";
        const string AOSPeriodicArchEnableAttributeName = "AOSPeriodicArchEnable";

        #endregion

        #region Fields

        /// <summary>
        /// 0 and 2 make the resize code set the parent's Width; every other value sets its Height.
        /// </summary>
        int directionIndex;
        /// <summary>
        /// Display format for the value; DecimalsCount and DecCount both rewrite it. The
        /// constructor sets it to "0.00", so it starts out non-null.
        /// </summary>
        public string formatStr;
        /// <summary>
        /// Written by the DecimalsCount setter, but the DecimalsCount getter ignores it and counts
        /// digits in formatStr instead.
        /// </summary>
        public int decimalsCount;
        /// <summary>
        /// A negative id means no device is bound. The constructor sets -1.
        /// </summary>
        public int idDev;
        public int addrModbus;
        public int regTypeIndex;
        /// <summary>
        /// Raw register code, written only through the RegType setter, which also derives
        /// regTypeIndex from it.
        /// </summary>
        public int regType;
        public float devisor;
        public double lastArchValue;
        public bool aosPeriodicArchEnable;
        public bool apertArchEnable;
        public double apertureArchMax;
        public float multiplier;
        public int decCount;
        string text;
        string Units_;
        string Value_;
        public double Value;
        int valueColorIndex;
        int unitsColorIndex;
        /// <summary>
        /// Stays 0 until the constructor sets it. While it is 0, the string setters skip the resize
        /// step.
        /// </summary>
        double fontSize;

        #endregion

        /// <summary>
        /// Static display name for this element type, readable without an instance.
        /// </summary>
        public static readonly string TypeName = "Аналоговая величина";

        #region Properties

        /// <summary>
        /// Measurement direction of the label: horizontal for 0 and 2, vertical otherwise, as the
        /// setter shows.
        /// </summary>
        public int DirectionIndex
        {
            get
            {
                return directionIndex;
            }
            set
            {
                // The resize runs only on a real change, so assigning the same direction again
                // keeps any size set elsewhere.
                if (directionIndex != value)
                {
                    ParentEntity.NotifyPropertyChanging(DirectionIndexAttribute);
                    directionIndex = value;
                    NotifyPropertyChanged(DirectionIndexAttribute);

                    // Resizing needs a positive font size; FormattedText is built at FontSize, and
                    // a size of 0 would not give a usable width.
                    if (FontSize > 0)
                    {
                        // Horizontal case: Text, Units and ValueStr are measured in Arial at
                        // FontSize and their widths summed, plus a 30-unit margin. For example,
                        // widths of 40, 20 and 30 give a parent Width of 120.
                        if (DirectionIndex == 0 || DirectionIndex == 2)
                        {
                            double a = 0;

                            FormattedText txt = new FormattedText(Text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                                  new Typeface("Arial"), FontSize, Brushes.White);

                            a += txt.Width;

                            txt = new FormattedText(Units, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                    new Typeface("Arial"), FontSize, Brushes.White);

                            a += txt.Width;

                            txt = new FormattedText(ValueStr, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                    new Typeface("Arial"), FontSize, Brushes.White);

                            a += txt.Width;

                            (ParentEntity as DiagramAOSViewModel).Width = a + 30;
                        }
                        else
                        {
                            // Vertical case: the same sum of the three string widths plus 30 is
                            // used, but it goes to the parent's Height, because the label is laid
                            // out along the other axis.
                            double a = 0;

                            FormattedText txt = new FormattedText(Text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                                  new Typeface("Arial"), FontSize, Brushes.White);

                            a += txt.Width;

                            txt = new FormattedText(Units, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                    new Typeface("Arial"), FontSize, Brushes.White);

                            a += txt.Width;

                            txt = new FormattedText(ValueStr, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                    new Typeface("Arial"), FontSize, Brushes.White);

                            a += txt.Width;

                            (ParentEntity as DiagramAOSViewModel).Height = a + 30;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Format string for the value. Setting it raises notifications under "FormatStr", the same
        /// text as the XML key.
        /// </summary>
        public string FormatStr
        {
            get { return formatStr; }
            set 
            {
                if (formatStr != value)
                {
                    ParentEntity.NotifyPropertyChanging(FloatFormatAttribute);
                    formatStr = value;
                    NotifyPropertyChanged(FloatFormatAttribute);
                }
            }
        }

        /// <summary>
        /// Derived from formatStr on every read, not from the decimalsCount field. It counts the
        /// '0' and '#' characters after the first '.': "0.00" gives 2, "0.0#" gives 2, and "0"
        /// gives 0.
        /// </summary>
        public int DecimalsCount
        {
            get
            {
                string str = formatStr;

                // If there is no '.', the else branch below leaves the count at 0.
                int ind = str.IndexOf('.');

                int count = 0;

                if (ind >= 0)
                {

                    str = str.Substring(ind + 1);

                    count = count + str.Where(c => c == '0').Count();
                    count = count + str.Where(c => c == '#').Count();
                }
                else
                {
                    if (ind < 0)
                    {
                        count = 0;
                    }
                    else
                    {
                        count = 1;
                    }
                }

                return count;
            }
            set
            {
                // Values of 100 or more are ignored with no notification. A negative value builds
                // plain "0", because the digit loop only runs for value > 0.
                if (value < 100)
                {
                    ParentEntity.NotifyPropertyChanging(FloatFormatAttribute);
                    ParentEntity.NotifyPropertyChanging("DecimalsCount");
                    decimalsCount = value;

                    // Builds "0", then "." and one '0' per decimal: value 3 gives "0.000". The
                    // assignment through FormatStr raises its own notification pair as well.
                    string str = "0";

                    if (value > 0)
                    {
                        str = str + ".";

                        for (int i = 0; i < value; i++)
                        {
                            str = str + "0";
                        }
                    }

                    FormatStr = str;

                    NotifyPropertyChanged(FloatFormatAttribute);
                    NotifyPropertyChanged("DecimalsCount");
                }
            }
        }

        /// <summary>
        /// Device id. Its sign decides the connection flags shown below.
        /// </summary>
        public int IdDev
        {
            get
            {
                return idDev;
            }
            set
            {
                if (idDev != value)
                {
                    ParentEntity.NotifyPropertyChanging(IdDevAttribute);
                    idDev = value;
                    NotifyPropertyChanged(IdDevAttribute);

                    // With no device bound (negative id), the element is marked as connected and
                    // not disconnected. Binding a device id of 0 or more clears Connected and sets
                    // IsDisconnect until other code updates them.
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
        /// Modbus register address as a number. AddrModbusHex is the form written to and read from
        /// XML.
        /// </summary>
        public int AddrModbus
        {
            get
            {
                return addrModbus;
            }
            set
            {
                if (addrModbus != value)
                {
                    ParentEntity.NotifyPropertyChanging(AddrModbusAttribute);
                    addrModbus = value;
                    NotifyPropertyChanged(AddrModbusAttribute);
                }
            }
        }

        /// <summary>
        /// Hex view of AddrModbus, always "0x" and at least four upper-case digits: 512 gives
        /// "0x0200", and 0x1ABCD gives "0x1ABCD".
        /// </summary>
        public string AddrModbusHex
        {
            get
            {
                return "0x" + AddrModbus.ToString("X4");
            }
            set
            {
                // CheckHex is passed the current address along with the text. The field and
                // notifications change only when the result differs from the current address.
                int newAddrModbus = value.CheckHex(AddrModbus);
                if (AddrModbus != newAddrModbus)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusHex");
                    // Writes the field directly instead of using the AddrModbus setter.
                    // Notifications are raised here for both the numeric and the hex property.
                    addrModbus = newAddrModbus;
                    NotifyPropertyChanged(AddrModbusAttribute);
                    NotifyPropertyChanged("AddrModbusHex");
                }
            }
        }

        /// <summary>
        /// Register-type selector. Changing it also notifies IsFloatFormat and IsIntegerFormat,
        /// because both are computed from it.
        /// </summary>
        public int RegTypeIndex
        {
            get
            {
                return regTypeIndex;
            }
            set
            {
                if (regTypeIndex != value)
                {
                    ParentEntity.NotifyPropertyChanging(RegTypeIndexAttribute);
                    regTypeIndex = value;
                    NotifyPropertyChanged(RegTypeIndexAttribute);
                    NotifyPropertyChanged("IsFloatFormat");
                    NotifyPropertyChanged("IsIntegerFormat");
                }
            }
        }

        /// <summary>
        /// False for indexes 0 and 1 and true for 2, 3 and any other value, including negatives. It
        /// is always the opposite of IsIntegerFormat.
        /// </summary>
        public bool IsFloatFormat
        {
            get
            {
                switch (RegTypeIndex)
                {
                    case 0:
                        return false;
                    case 1:
                        return false;
                    case 2:
                        return true;
                    case 3:
                        return true;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// True only for indexes 0 and 1, so exactly one of IsIntegerFormat and IsFloatFormat is
        /// true for any index.
        /// </summary>
        public bool IsIntegerFormat
        {
            get
            {
                switch (RegTypeIndex)
                {
                    case 0:
                        return true;
                    case 1:
                        return true;
                    case 2:
                        return false;
                    case 3:
                        return false;
                    default:
                        return false;
                }
            }
        }


        /// <summary>
        /// Write-only property mapping a raw register code to RegTypeIndex: 10 → 0, 12 → 1, 20 → 2,
        /// and any other code → 0. Unlike most setters it always notifies, even when the code is
        /// unchanged.
        /// </summary>
        public int RegType
        {
            set
            {
                // RegTypeIndex is set before the RegType notifications, so a listener on RegType
                // already sees the matching index. For example, code 20 ends with index 2 and
                // IsFloatFormat true.
                switch (value)
                {
                    case 10:
                        RegTypeIndex = 0;
                        break;
                    case 12:
                        RegTypeIndex = 1;
                        break;
                    case 20:
                        RegTypeIndex = 2;
                        break;
                    default:
                        RegTypeIndex = 0;
                        break;
                }

                ParentEntity.NotifyPropertyChanging(RegTypeAttribute);
                regType =  value;
                NotifyPropertyChanged(RegTypeAttribute);
            }
        }

        /// <summary>
        /// Divisor applied to the raw register value elsewhere. Here it is only stored, notified
        /// and saved with the culture's decimal separator.
        /// </summary>
        public float Devisor
        {
            get
            {
                return devisor;
            }
            set
            {
                if (devisor != value)
                {
                    ParentEntity.NotifyPropertyChanging(IntDevisorAttribute);
                    devisor = value;
                    NotifyPropertyChanged(IntDevisorAttribute);
                }
            }
        }

        /// <summary>
        /// Name of the diagram that owns the bound device. It walks the devices with the same IdDev
        /// and returns the first one whose DiagId matches a diagram in the public list.
        /// </summary>
        public string SchemeName
        {
            get
            {
                if (idDev >= 0)
                {
                    // A device whose diagram is not found does not stop the search; the loop moves
                    // on to the next device with the same id.
                    foreach (DeviceItem devItem in DevicesViewModel.DevicesCollection)
                    {
                        if (devItem.IdDev == IdDev)
                        {

                            foreach (DiagramViewModel diagram in DeviceViewModel.PublicDiagramCollection)
                            {

                                if (diagram.Id == devItem.DiagId)
                                {
                                    return diagram.Name;
                                }
                            }

                        }
                    }
                }
                else
                {
                    // A negative id means no device is bound, so the name is empty without any
                    // lookup.
                    return "";
                }

                return "";
            }
        }

        /// <summary>
        /// Display name of the first device with the same IdDev. A non-empty Hint is added after "
        /// - ", for example "Meter - boiler". It returns "" when no device matches or no device is
        /// bound.
        /// </summary>
        public string DeviceName
        {
            get
            {
                if (idDev >= 0)
                {
                    foreach (DeviceItem devItem in DevicesViewModel.DevicesCollection)
                    {
                        if (devItem.IdDev == IdDev)
                        {
                            if (devItem.Hint != "")
                            {
                                return devItem.DeviceNameString + " - " + devItem.Hint;
                            }
                            else
                            {
                                return devItem.DeviceNameString;
                            }
                        }
                    }
                }
                else
                {
                    return "";
                }

                return "";
            }
        }

        /// <summary>
        /// Taken from the first device with the same IdDev. It is false when IdDev is negative or
        /// no device matches.
        /// </summary>
        public bool IsArch
        {
            get
            {
                if (idDev >= 0)
                {
                    foreach (DeviceItem devItem in DevicesViewModel.DevicesCollection)
                        if (devItem.IdDev == IdDev) return devItem.IsArch;
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Same lookup as IsArch, returning the device's periodic-archive flag. It is false when
        /// IdDev is negative or no device matches.
        /// </summary>
        public bool IsArchPeriodic
        {
            get
            {
                if (idDev >= 0)
                {
                    foreach (DeviceItem devItem in DevicesViewModel.DevicesCollection)
                        if (devItem.IdDev == IdDev) return devItem.IsArchPeriodic;
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Periodic archive interval from the first matching device. It is 0 when IdDev is negative
        /// or no device matches.
        /// </summary>
        public long ArchPeriodicTotalS
        {
            get
            {
                if (idDev >= 0)
                {
                    foreach (DeviceItem devItem in DevicesViewModel.DevicesCollection)
                        if (devItem.IdDev == IdDev) return devItem.ArchPeriodicTotalS;
                    return 0;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Reads a static value on ProjectViewModel, so every instance returns the same stamp.
        /// </summary>
        public long LastArchStamp
        {
            get
            {
                return KIWIMonitor.ViewModels.ProjectViewModel.LastArchStampKM;
            }
        }

        /// <summary>
        /// Last archived value. It is held in memory only and is not written by ToXElement.
        /// </summary>
        public double LastArchValue
        {
            get
            {
                return lastArchValue;
            }
            set
            {
                if (lastArchValue != value)
                {
                    ParentEntity.NotifyPropertyChanging("LastArchValue");
                    lastArchValue = value;
                    NotifyPropertyChanged("LastArchValue");
                }
            }
        }

        /// <summary>
        /// Per-element switch for periodic archiving. It is stored and saved here; the archiving
        /// that uses it is outside this class.
        /// </summary>
        public bool AOSPeriodicArchEnable
        {
            get
            {
                return aosPeriodicArchEnable;
            }
            set
            {
                if (aosPeriodicArchEnable != value)
                {
                    ParentEntity.NotifyPropertyChanging(AOSPeriodicArchEnableAttributeName);
                    aosPeriodicArchEnable = value;
                    NotifyPropertyChanged(AOSPeriodicArchEnableAttributeName);
                }
            }
        }

        /// <summary>
        /// Per-element switch for archiving on change, read and saved the same way as the periodic
        /// switch.
        /// </summary>
        public bool ApertArchEnable
        {
            get
            {
                return apertArchEnable;
            }
            set
            {
                if (apertArchEnable != value)
                {
                    ParentEntity.NotifyPropertyChanging(ApertArchEnableAttributeName);
                    apertArchEnable = value;
                    NotifyPropertyChanged(ApertArchEnableAttributeName);


                }
            }
        }

        /// <summary>
        /// Change threshold for aperture archiving. The setter has no equality check, so every
        /// assignment, including the one on load, raises both notifications.
        /// </summary>
        public double ApertureArchMax
        {
            get
            {
                return apertureArchMax;
            }
            set
            {
                    ParentEntity.NotifyPropertyChanging(ApertureArchMaxAttributeName);
                    apertureArchMax = value;
                    NotifyPropertyChanged(ApertureArchMaxAttributeName);
            }
        }

        /// <summary>
        /// Scale factor, stored and saved like Devisor with the culture's decimal separator.
        /// </summary>
        public float Multiplier
        {
            get
            {
                return multiplier;
            }
            set
            {
                if (multiplier != value)
                {
                    ParentEntity.NotifyPropertyChanging(IntMultiplierAttribute);
                    multiplier = value;
                    NotifyPropertyChanged(IntMultiplierAttribute);
                }
            }
        }

        /// <summary>
        /// Preset decimals selector that writes FormatStr from a fixed table for 0 to 5. Any other
        /// value, including negatives, gives "0", but it is still stored in decCount.
        /// </summary>
        public int DecCount
        {
            get
            {
                return decCount;
            }
            set
            {
                if (decCount != value)
                {
                    // FormatStr is set, with its own notification pair, before DecCount's
                    // notifications, so listeners on DecCount see the new format.
                    switch (value)
                    {
                        case 0:
                            FormatStr = "0";
                            break;
                        case 1:
                            FormatStr = "0.1";
                            break;
                        case 2:
                            FormatStr = "0.01";
                            break;
                        case 3:
                            FormatStr = "0.001";
                            break;
                        case 4:
                            FormatStr = "0.0001";
                            break;
                        case 5:
                            FormatStr = "0.00001";
                            break;
                        default:
                            FormatStr = "0";
                            break;
                    }

                    ParentEntity.NotifyPropertyChanging("DecCount");
                    decCount = value;
                    NotifyPropertyChanged("DecCount");
                }
            }
        }

        /// <summary>
        /// Caption. It notifies only on a real change, and it skips NotifyPropertyChanging, unlike
        /// most setters here.
        /// </summary>
        public string Text
        {
            get
            {

                return text;
            }
            set
            {
                if (text != value)
                {
                    text = value;
                    NotifyPropertyChanged("Text");
                }

                // The resize runs on every assignment, even an unchanged one, so assigning the
                // same caption still recomputes the parent size from the current strings.
                if (FontSize > 0)
                { 
                
                    // Same horizontal measure as in DirectionIndex: the widths of the three
                    // strings plus 30 go to the parent's Width.
                    if (DirectionIndex == 0 || DirectionIndex == 2)
                    {
                        double a = 0;

                        FormattedText txt = new FormattedText(Text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                              new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        txt = new FormattedText(Units, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        txt = new FormattedText(ValueStr, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        (ParentEntity as DiagramAOSViewModel).Width = a + 30;
                    }
                    else
                    {
                        // Vertical direction: the same sum goes to the parent's Height.
                        double a = 0;

                        FormattedText txt = new FormattedText(Text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                              new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        txt = new FormattedText(Units, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        txt = new FormattedText(ValueStr, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        (ParentEntity as DiagramAOSViewModel).Height = a + 30;
                    }
                
                }
            }
        }

        /// <summary>
        /// Units text. It has no equality check and no change-announcing call, so every assignment
        /// notifies and, when FontSize is positive, resizes.
        /// </summary>
        public string Units
        {
            get { return Units_; }
            set 
            {
                Units_ = value;
                NotifyPropertyChanged(UnitsAttributeName);

                if (FontSize > 0)
                {

                    // Horizontal case: the summed widths of caption, units and value plus 30 set
                    // the parent's Width.
                    if (DirectionIndex == 0 || DirectionIndex == 2)
                    {
                        double a = 0;

                        FormattedText txt = new FormattedText(Text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                              new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        txt = new FormattedText(Units, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        txt = new FormattedText(ValueStr, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        (ParentEntity as DiagramAOSViewModel).Width = a + 30;
                    }
                    else
                    {
                        // Vertical case: the same sum sets the parent's Height.
                        double a = 0;

                        FormattedText txt = new FormattedText(Text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                              new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        txt = new FormattedText(Units, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        txt = new FormattedText(ValueStr, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        (ParentEntity as DiagramAOSViewModel).Height = a + 30;
                    }
                
                }            
            }
        }

        /// <summary>
        /// Formatted value text shown on the diagram. It also feeds the resize, so a longer reading
        /// can widen or lengthen the parent.
        /// </summary>
        public string ValueStr
        {
            get { return Value_; }
            set 
            {
                Value_ = value;
                NotifyPropertyChanged("ValueStr");

                // ValueStr is the last string set in the constructor, after FontSize is 12, so
                // this is the first resize an instance gets. It measures "Назв", "y.e." and "XXX"
                // and sets the Width, because DirectionIndex is still 0.
                if (FontSize > 0)
                {
                    if (DirectionIndex == 0 || DirectionIndex == 2)
                    {
                        double a = 0;

                        FormattedText txt = new FormattedText(Text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                              new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        txt = new FormattedText(Units, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        txt = new FormattedText(ValueStr, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        (ParentEntity as DiagramAOSViewModel).Width = a + 30;
                    }
                    else
                    {

                        // Vertical case: the parent's Height becomes the summed widths plus 30.
                        double a = 0;

                        FormattedText txt = new FormattedText(Text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                              new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        txt = new FormattedText(Units, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        txt = new FormattedText(ValueStr, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                                new Typeface("Arial"), FontSize, Brushes.White);

                        a += txt.Width;

                        (ParentEntity as DiagramAOSViewModel).Height = a + 30;
                    }
                }
            }
        }


        /// <summary>
        /// Palette index for the value colour. It is loaded either from its own attribute or
        /// converted from the older colour attribute.
        /// </summary>
        public int ValueColorIndex
        {
            get
            {
                return valueColorIndex;
            }
            set
            {
                if (valueColorIndex != value)
                {
                    ParentEntity.NotifyPropertyChanging(ValueColorIndexAttribute);
                    valueColorIndex = value;
                    NotifyPropertyChanged(ValueColorIndexAttribute);
                }
            }
        }

        /// <summary>
        /// Palette index for the units colour, loaded the same way as the value colour index.
        /// </summary>
        public int UnitsColorIndex
        {
            get
            {
                return unitsColorIndex;
            }
            set
            {
                if (unitsColorIndex != value)
                {
                    ParentEntity.NotifyPropertyChanging(UnitsColorIndexAttribute);
                    unitsColorIndex = value;
                    NotifyPropertyChanged(UnitsColorIndexAttribute);
                }
            }
        }

        /// <summary>
        /// Changing the size does not resize the parent by itself. The size is used the next time a
        /// string or the direction is set.
        /// </summary>
        public double FontSize
        {
            get { return fontSize; }
            set 
            {
                if (fontSize != value)
                {
                    ParentEntity.NotifyPropertyChanging(FontSizeAttribute);
                    fontSize = value;
                    NotifyPropertyChanged(FontSizeAttribute);
                }
            }
        }

        #endregion

        #region Public Methods

        #region Constructors

        public AOS(DiagramAOSViewModel parent)
            : base(parent)
        {
            // Defaults are set through the property setters, so each one raises notifications on
            // the parent passed to the base constructor.
            Hint = "";
            FormatStr = "0.00";
            // Starting at -1 takes the no-device path, so Connected is true and IsDisconnect is
            // false from the start.
            IdDev = -1;

            // FontSize is still 0 here, so these two assignments skip the resize.
            Text = "Назв";
            Units = "y.e.";

            Multiplier = 1.0F;
            Devisor = 1.0F;

            // RegType 10 already gives index 0. The explicit RegTypeIndex assignment that follows
            // is then unchanged and raises nothing.
            RegType = 10;
            RegTypeIndex = 0;

            // Goes through the hex setter, so the address becomes 512.
            AddrModbusHex = "0x0200";
            
            FontSize = 12;
            UnitsColorIndex = 1;
            ValueColorIndex = 1;

            ValueStr = "XXX";
        }

        #endregion

        /// <summary>
        /// Loads this element's settings after the base class's, and leaves any setting whose
        /// attribute is missing as it was. Integer attributes for size, colours and direction are
        /// skipped when they fail to parse. IdDev, RegType, RegTypeIndex, the floats and the
        /// booleans use Parse and throw on bad text.
        /// </summary>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            XAttribute attribute = xelement.Attribute(TextAttributeName);

            if (attribute != null)
            {
                // Caption and units load before FontSize, so they resize with the size the element
                // had before this call.
                Text = attribute.Value;
            }

            attribute = xelement.Attribute(UnitsAttributeName);
            if (attribute != null)
            {
                Units = attribute.Value;
            }

            attribute = xelement.Attribute(FontSizeAttribute);
            if (attribute != null)
            {
                int v;
                // Parsed as an integer, so a fractional size saved by ToXElement (such as "10.5")
                // fails the parse and the current size is kept.
                if (int.TryParse(attribute.Value, out v))
                {
                    FontSize = v;
                }

            }

            attribute = xelement.Attribute(ValueColorIndexAttribute);
            if (attribute != null)
            {
                int v;
                if (int.TryParse(attribute.Value, out v))
                {
                    ValueColorIndex = v;
                }
            }

            // Обратная совместимость
            attribute = xelement.Attribute(OldColorValue);
            // Read after the new attribute, so if a file has both, the converted older colour
            // wins.
            if (attribute != null)
            {
                ValueColorIndex = Helpers.Colors.ColorABGRToIndex(attribute.Value);
            }

            attribute = xelement.Attribute(UnitsColorIndexAttribute);
            if (attribute != null)
            {
                int v;
                if (int.TryParse(attribute.Value, out v))
                {
                    UnitsColorIndex = v;
                }
            }

            // Обратная совместимость
            attribute = xelement.Attribute(OldColorUnits);
            // Same order rule as the value colour: the older units colour overrides
            // UnitsColorIndex when present.
            if (attribute != null)
            {
                UnitsColorIndex = Helpers.Colors.ColorABGRToIndex(attribute.Value);
            }

            attribute = xelement.Attribute(DirectionIndexAttribute);
            if (attribute != null)
            {
                int v;
                if (int.TryParse(attribute.Value, out v))
                {
                    // Setting the direction resizes the parent with the FontSize just loaded, but
                    // only if the direction actually changes.
                    DirectionIndex = v;
                }
            }

            // Обратная совместимость
            attribute = xelement.Attribute(OldRotateAttribute);
            // Old boolean rotation: exactly "true" selects direction 3, and any other text selects
            // 0. It overrides DirectionIndex from above.
            if (attribute != null)
            {
                if (attribute.Value == "true") DirectionIndex = 3;
                else DirectionIndex = 0;
            }

            attribute = xelement.Attribute(HintAttribute);
            if (attribute != null)
            {
                Hint = attribute.Value;
            }

            attribute = xelement.Attribute(IdDevAttribute);
            if (attribute != null)
            {
                // Goes through the IdDev setter, so the Connected and IsDisconnect flags follow
                // the loaded id.
                IdDev = int.Parse(attribute.Value);
            }

            attribute = xelement.Attribute(AddrModbusAttribute);
            if (attribute != null)
            {
                // The address is stored as hex text, such as "0x0200", and goes back through
                // CheckHex.
                AddrModbusHex = attribute.Value; 
            }

            attribute = xelement.Attribute(RegTypeAttribute);
            if (attribute != null)
            {
                // Read before RegTypeIndex, so when both are present the saved index replaces the
                // one derived from the code.
                RegType = int.Parse(attribute.Value);
            }

            attribute = xelement.Attribute(RegTypeIndexAttribute);
            if (attribute != null)
            {
                RegTypeIndex = int.Parse(attribute.Value);
            }

            attribute = xelement.Attribute(IntDevisorAttribute);
            if (attribute != null)
            {
                // Saved with the culture-dependent ToString; either decimal separator is read, so
                // a file saved under another culture gives the same value.
                Devisor = float.Parse(Utils.ReplaceSeparator(attribute.Value));
            }

            attribute = xelement.Attribute(IntMultiplierAttribute);
            if (attribute != null)
            {
                // Read with the same separator handling as Devisor.
                Multiplier = float.Parse(Utils.ReplaceSeparator(attribute.Value));
            }

            attribute = xelement.Attribute(FloatFormatAttribute);
            if (attribute != null)
            {
                // Replaces the format as saved; DecimalsCount then reads its digits from this
                // string.
                FormatStr = attribute.Value;
            }

            attribute = xelement.Attribute(ApertArchEnableAttributeName);
            if (attribute != null)
            {
                // bool.Parse ignores case and surrounding spaces, so the "True" or "False" written
                // by ToXElement loads back.
                ApertArchEnable = bool.Parse(attribute.Value);
            }

            attribute = xelement.Attribute(AOSPeriodicArchEnableAttributeName);
            if (attribute != null)
            {
                AOSPeriodicArchEnable = bool.Parse(attribute.Value);
            }


            attribute = xelement.Attribute(ApertureArchMaxAttributeName);
            if (attribute != null)
            {
                // Parsed as a float and then widened to double, so digits beyond float precision
                // in the saved value are lost.
                ApertureArchMax = float.Parse(Utils.ReplaceSeparator(attribute.Value));
            }

        }

        /// <summary>
        /// Writes this element's attributes onto the element the base class returns.
        /// SetAttributeValue replaces any attribute with the same name. RegType, the value,
        /// LastArchValue and the older colour and rotation attributes are not written.
        /// </summary>
        public override XElement ToXElement(XElement xelement)
        {
            xelement = base.ToXElement(xelement);

            xelement.SetAttributeValue(IdDevAttribute, IdDev.ToString());
            // Saved in the hex form, which the loader reads back through AddrModbusHex.
            xelement.SetAttributeValue(AddrModbusAttribute, AddrModbusHex.ToString());
            // Only the index is saved, not the raw RegType code, so the register type reloads
            // directly from this attribute.
            xelement.SetAttributeValue(RegTypeIndexAttribute, RegTypeIndex);
            // Saved with the current culture's number format. The loader's separator replacement
            // lets a file written under another culture load to the same value.
            xelement.SetAttributeValue(IntDevisorAttribute, Devisor.ToString());
            xelement.SetAttributeValue(IntMultiplierAttribute, Multiplier.ToString());
            xelement.SetAttributeValue(FloatFormatAttribute, FormatStr.ToString());
            xelement.SetAttributeValue(HintAttribute, Hint.ToString());
            xelement.SetAttributeValue(DirectionIndexAttribute, DirectionIndex.ToString());
            xelement.SetAttributeValue(FontSizeAttribute, FontSize.ToString());
            // Reads the backing field directly, which always holds the same value as
            // UnitsColorIndex.
            xelement.SetAttributeValue(UnitsColorIndexAttribute, unitsColorIndex.ToString());
            xelement.SetAttributeValue(ValueColorIndexAttribute, ValueColorIndex.ToString());
            xelement.SetAttributeValue(TextAttributeName, Text.ToString());
            xelement.SetAttributeValue(UnitsAttributeName, Units.ToString());
            

            xelement.SetAttributeValue(ApertArchEnableAttributeName, ApertArchEnable.ToString());
            xelement.SetAttributeValue(AOSPeriodicArchEnableAttributeName, AOSPeriodicArchEnable.ToString());
            // A double saved with the culture's format but reloaded through float.Parse, so it
            // must fit the float range to load back.
            xelement.SetAttributeValue(ApertureArchMaxAttributeName, ApertureArchMax.ToString());

            return xelement;
        }

        #endregion
    }
}
