/*
 * Models a two-state diagram signal that stores a boolean Value plus a hint, caption and color
 * index for each state, and shows the set matching the current Value. Setting Value copies the
 * true or false hint and caption into the displayed Hint and Caption and recomputes blinking. Each
 * text setter measures its string with WPF FormattedText (Arial, em size Size) and overwrites the
 * parent DiagramBOSViewModel's Width. Most setters act only on a real change: they call
 * ParentEntity.NotifyPropertyChanging before writing the field and NotifyPropertyChanged after.
 * FromXElement and ToXElement carry the state and its Modbus device, address and bit to and from
 * XML attributes.
 */
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.Xml.Linq;
using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;

namespace KIWIMonitor.SCADAElements
{
    internal sealed class BOS : MonitorTelemetry
    {
        public static readonly string TypeName = "Дискретный сигнал";

        /// <summary>
        /// XML attribute names, also reused as property-change names; renaming one changes both the
        /// saved file format and the notification strings.
        /// </summary>
        private const string HintAttribute = "Hint";
        private const string HintTrueAttribute = "HintTrue";
        private const string HintFalseAttribute = "HintFalse";
        private const string CaptionTrueAttribute = "CaptionTrue";
        private const string CaptionFalseAttribute = "CaptionFalse";
        private const string BlinkModeAttribute = "BlinkMode";
        private const string TrueColorIndexAttribute = "TrueColorIndex";
        private const string FalseColorIndexAttribute = "FalseColorIndex";
        private const string SizeAttribute = "Size";
        private const string IdDevAttribute = "IdDev";
        private const string AddrModbusAttribute = "AddrModbus";
        private const string BitModbusAttribute = "BitModbus";

        /// <summary>
        /// Public backing fields; writing them directly skips change notifications and the width
        /// recalculation done by the property setters.
        /// </summary>
        public string hint = "";
        public string caption = "";
        public string hintTrue = "";
        public string hintFalse = "";
        public string captionTrue;
        public string captionFalse;
        public int size;
        public int idDev;
        public int bitModbus;
        public int addrModbus;

        /// <summary>
        /// Runs the setters in this order, so side effects fire: IdDev goes from the default 0 to
        /// -1 and marks the element Connected, the address becomes 0x0200 and the false color 5.
        /// Hint and BlinkMode already equal their defaults, so those assignments do nothing.
        /// </summary>
        public BOS(DiagramBOSViewModel parent) : base(parent)
        {
            Hint = "";
            IdDev = -1;
            AddrModbusHex = "0x0200";
            BitModbus = 0;
            TrueColorIndex = 9;
            BlinkMode = 0;
            Size = 20;
            FalseColorIndex = 5;
        }

        #region Properties

        public string Hint
        {
            get { return hint; }
            set
            {
                if(hint != value)
                {
                    ParentEntity.NotifyPropertyChanging(HintAttribute);
                    hint = value;
                    NotifyPropertyChanged(HintAttribute);

                    // Width is derived as text width plus Size plus a 30 margin; for example, text
                    // 50 units wide at Size 20 gives 50 + 20 + 30 = 100. A Size of 0 or less
                    // leaves Width unchanged.
                    if (Size > 0)
                    {
                        double width = 0;
                        FormattedText formattedText = new FormattedText(
                            Hint,
                            CultureInfo.CurrentUICulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Arial"),
                            Size,
                            Brushes.White);
                        width += formattedText.Width;

                        width += Size;
                        ((DiagramBOSViewModel)ParentEntity).Width = width + 30;
                    }
                }
            }
        }

        /// <summary>
        /// Same as Hint, but the change notifications use the lowercase field name "caption", and a
        /// null caption is not measured.
        /// </summary>
        public string Caption
        {
            get { return caption; }
            set
            {
                if (caption != value)
                {
                    ParentEntity.NotifyPropertyChanging(nameof(caption));
                    caption = value;
                    NotifyPropertyChanged(nameof(caption));

                    // The null check matters because captionTrue and captionFalse start as null
                    // and Value copies them in here.
                    if (Size > 0 && caption != null)
                    {
                        double width = 0;
                        FormattedText formattedText = new FormattedText(
                            caption,
                            CultureInfo.CurrentUICulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Arial"),
                            Size,
                            Brushes.White);
                        width += formattedText.Width;

                        width += Size;
                        ((DiagramBOSViewModel)ParentEntity).Width = width + 30;
                    }
                }
            }
        }

        /// <summary>
        /// When Value is true, the displayed hint field is written directly, bypassing the Hint
        /// setter. Hint is announced, but Width is measured from HintTrue, whichever state is
        /// shown.
        /// </summary>
        public string HintTrue
        {
            get { return hintTrue; }
            set 
            {
                if(hintTrue != value)
                {
                    ParentEntity.NotifyPropertyChanging(HintTrueAttribute);
                    hintTrue = value;
                    if (Value)
                        hint = hintTrue;
                    NotifyPropertyChanged(HintAttribute);
                    NotifyPropertyChanged(HintTrueAttribute);

                    if (Size > 0)
                    {
                        double width = 0;
                        FormattedText formattedText = new FormattedText(
                            HintTrue,
                            CultureInfo.CurrentUICulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Arial"),
                            Size,
                            Brushes.White);
                        width += formattedText.Width;

                        width += Size;
                        ((DiagramBOSViewModel)ParentEntity).Width = width + 30;

                    }
                }
            }
        }

        /// <summary>
        /// Mirror of HintTrue: while Value is false the displayed hint follows HintFalse. The last
        /// text setter to run decides Width.
        /// </summary>
        public string HintFalse
        {
            get { return hintFalse; }
            set 
            {
                if(hintFalse != value)
                {
                    ParentEntity.NotifyPropertyChanging(HintFalseAttribute);
                    hintFalse = value;
                    if(!Value)
                        hint = hintFalse;
                    NotifyPropertyChanged(HintAttribute);
                    NotifyPropertyChanged(HintFalseAttribute);

                    if (Size > 0)
                    {
                        double width = 0;
                        FormattedText formattedText = new FormattedText(
                            HintFalse,
                            CultureInfo.CurrentUICulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Arial"),
                            Size,
                            Brushes.White);
                        width += formattedText.Width;

                        width += Size;
                        ((DiagramBOSViewModel)ParentEntity).Width = width + 30;
                    }
                }
            }
        }

        /// <summary>
        /// While Value is true, the new text goes straight into the caption field, and a "Caption"
        /// change is raised so bindings reread it.
        /// </summary>
        public string CaptionTrue
        {
            get { return captionTrue; }
            set 
            {
                if(captionTrue != value)
                {
                    ParentEntity.NotifyPropertyChanging(CaptionTrueAttribute);
                    captionTrue = value;
                    NotifyPropertyChanged(CaptionTrueAttribute);

                    if (Value)
                        caption = captionTrue;
                    NotifyPropertyChanged(nameof(Caption));

                    if(Size > 0)
                    {
                        double width = 0;
                        FormattedText formattedText = new FormattedText(
                            CaptionTrue,
                            CultureInfo.CurrentUICulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Arial"),
                            Size,
                            Brushes.White);
                        width += formattedText.Width;

                        width += Size;
                        ((DiagramBOSViewModel)ParentEntity).Width = width + 30;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of CaptionTrue for the false state; the displayed caption changes only while
        /// Value is false.
        /// </summary>
        public string CaptionFalse
        {
            get { return captionFalse; }
            set 
            {
                if(captionFalse != value)
                {
                    ParentEntity.NotifyPropertyChanging(CaptionFalseAttribute);
                    captionFalse = value;
                    NotifyPropertyChanged(CaptionFalseAttribute);
                    if (!Value)
                        caption = captionFalse;
                    NotifyPropertyChanged(nameof(Caption));

                    if (Size > 0)
                    {
                        double width = 0;
                        FormattedText formattedText = new FormattedText(
                            CaptionFalse,
                            CultureInfo.CurrentUICulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Arial"),
                            Size,
                            Brushes.White);
                        width += formattedText.Width;

                        width += Size;
                        ((DiagramBOSViewModel)ParentEntity).Width = width + 30;
                    }
                }
            }
        }

        /// <summary>
        /// Changing Size does not remeasure existing text; Width is recomputed only the next time a
        /// text property changes.
        /// </summary>
        public int Size
        {
            get { return size; }
            set
            {
                if (size != value)
                {
                    ParentEntity.NotifyPropertyChanging(SizeAttribute);
                    size = value;
                    NotifyPropertyChanged(SizeAttribute);
                }
            }
        }

        /// <summary>
        /// Ties the device id to connection flags: a negative id sets Connected and clears
        /// IsDisconnect, while 0 or more does the reverse.
        /// </summary>
        public int IdDev
        {
            get { return idDev; }
            set
            {
                if (idDev != value)
                {
                    ParentEntity.NotifyPropertyChanging(IdDevAttribute);
                    idDev = value;
                    NotifyPropertyChanged(IdDevAttribute);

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

        // Modbus bit number.
        public int BitModbus
        {
            get { return bitModbus; }
            set
            {
                if (bitModbus != value)
                {
                    ParentEntity.NotifyPropertyChanging(BitModbusAttribute);
                    bitModbus = value;
                    NotifyPropertyChanged(BitModbusAttribute);
                }
            }
        }

        // Modbus telemetry address
        public int AddrModbus
        {
            get { return addrModbus; }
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
        /// Hex view of AddrModbus. The getter pads to at least four uppercase digits, so 512 reads
        /// "0x0200" and 31 reads "0x001F".
        /// </summary>
        public string AddrModbusHex
        {
            get { return "0x" + addrModbus.ToString("X4"); }
            set
            {
                // Utils.CheckHex receives the text and the current address, and its result becomes
                // the new address. The field is written directly, so both "AddrModbus" and
                // "AddrModbusHex" changes are raised.
                int newAddr = Utils.CheckHex(value, addrModbus);
                if (AddrModbus != newAddr)
                {
                    ParentEntity.NotifyPropertyChanging("AddrModbusHex");
                    addrModbus = newAddr;
                    NotifyPropertyChanged(AddrModbusAttribute);
                    NotifyPropertyChanged("AddrModbusHex");
                }
            }
        }

        /// <summary>
        /// Live signal state. The setter has no equality check and raises no PropertyChanging, so
        /// every assignment republishes Hint, Caption, color and blink.
        /// </summary>
        bool Value_;
        public bool Value
        {
            get { return Value_; }
            set
            {
                Value_ = value;
                if (value)
                {
                    // Going through the Hint and Caption setters recomputes Width for the newly
                    // shown text.
                    Hint = HintTrue;
                    Caption = CaptionTrue;
                    // Blinking is recomputed only when Value becomes true. On false the stored
                    // flag is left alone, and the IsBlink getter hides it anyway.
                    if (BlinkMode > 0)
                        IsBlink = true;
                    else
                        IsBlink = false;
                }
                else
                {
                    Hint = HintFalse;
                    Caption = CaptionFalse;
                }
                NotifyPropertyChanged(nameof(Value));
                NotifyPropertyChanged(nameof(ValueColorIndex));
                NotifyPropertyChanged(nameof(IsBlink));
                NotifyPropertyChanged(nameof(Caption));
                NotifyPropertyChanged(HintAttribute);
            }
        }

        bool isBlink;
        /// <summary>
        /// Reports the stored blink flag only while Value is true; in the false state it always
        /// reads false.
        /// </summary>
        public bool IsBlink
        {
            get
            {
                if (Value)
                    return isBlink;
                return false;
            }
            set { this.isBlink = value; NotifyPropertyChanged(nameof(IsBlink)); }
        }

        // Telemetry color index in SCADA if telemetry value is true.
        int trueColorIndex;
        public int TrueColorIndex
        {
            get { return trueColorIndex; }
            set
            {
                if (trueColorIndex != value)
                {
                    ParentEntity.NotifyPropertyChanging(TrueColorIndexAttribute);
                    trueColorIndex = value;
                    NotifyPropertyChanged(TrueColorIndexAttribute);
                    NotifyPropertyChanged(nameof(ValueColorIndex));
                }
            }
        }

        // Telemetry Blink Type.
        int blinkMode;
        /// <summary>
        /// A positive mode turns blinking on through IsBlink, which also notifies. Zero or a
        /// negative mode clears the field directly, and the IsBlink change is announced after
        /// either branch.
        /// </summary>
        public int BlinkMode
        {
            get { return blinkMode; }
            set
            {
                if (blinkMode != value)
                {
                    ParentEntity.NotifyPropertyChanging(BlinkModeAttribute);
                    ParentEntity.NotifyPropertyChanging(nameof(IsBlink));
                    blinkMode = value;
                    if(value > 0)
                        IsBlink = true;
                    else
                        isBlink = false;
                    NotifyPropertyChanged(BlinkModeAttribute);
                    NotifyPropertyChanged(nameof(IsBlink));
                }
            }
        }

        // Telemetry color index in SCADA if telemetry value is false.
        int falseColorIndex;
        public int FalseColorIndex
        {
            get { return falseColorIndex; }
            set
            {
                if (falseColorIndex != value)
                {
                    ParentEntity.NotifyPropertyChanging(FalseColorIndexAttribute);
                    falseColorIndex = value;
                    NotifyPropertyChanged(FalseColorIndexAttribute);
                    NotifyPropertyChanged(nameof(ValueColorIndex));
                }
            }
        }

        #endregion 

        /// <summary>
        /// Picks the color for the current state; with the constructor defaults this gives 9 when
        /// true and 5 when false.
        /// </summary>
        public int ValueColorIndex
        {
            get
            {
                if (Value) return TrueColorIndex;
                else return FalseColorIndex;
            }
        }

        #region Public methods

        /// <summary>
        /// Call order matters. The base class loads first, then the shared Hint seeds all six text
        /// properties, then the specific attributes override them. Size is applied last, so widths
        /// measured during loading use the previous Size.
        /// </summary>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            // TryParse means a missing or non-numeric blink or color value keeps the current
            // setting.
            XAttribute attribute = xelement.Attribute(BlinkModeAttribute);
            if (attribute != null)
            {
                if (int.TryParse(attribute.Value, out int mode))
                {
                    BlinkMode = mode;
                }
            }

            attribute = xelement.Attribute(FalseColorIndexAttribute);
            if (attribute != null)
            {
                if (int.TryParse(attribute.Value, out int falseColor))
                {
                    FalseColorIndex = falseColor;
                }
            }

            attribute = xelement.Attribute(TrueColorIndexAttribute);
            if (attribute != null)
            {
                if (int.TryParse(attribute.Value, out int trueColor))
                {
                    TrueColorIndex = trueColor;
                }
            }

            // Any attribute missing below leaves the matching property at the value set here.
            attribute = xelement.Attribute(HintAttribute);
            if (attribute != null)
            {
                Hint = attribute.Value;
                Caption = attribute.Value;
                HintTrue = attribute.Value;
                CaptionTrue = attribute.Value;
                HintFalse = attribute.Value;
                CaptionFalse = attribute.Value;
            }

            attribute = xelement.Attribute(HintTrueAttribute);
            if (attribute != null)
            {
                HintTrue = attribute.Value;
            }

            // HintFalse and CaptionFalse also overwrite the displayed Hint and Caption, so after
            // loading the element shows its false-state text.
            attribute = xelement.Attribute(HintFalseAttribute);
            if (attribute != null)
            {
                HintFalse = attribute.Value;
                Hint = attribute.Value;
            }

            attribute = xelement.Attribute(CaptionTrueAttribute);
            if (attribute != null)
            {
                CaptionTrue = attribute.Value;
            }

            attribute = xelement.Attribute(CaptionFalseAttribute);
            if (attribute != null)
            {
                CaptionFalse = attribute.Value;
                Caption = attribute.Value;
            }

            // Unlike the color fields, IdDev, BitModbus and Size use int.Parse, so non-numeric
            // text throws FormatException and stops the load partway through.
            attribute = xelement.Attribute(IdDevAttribute);
            if (attribute != null)
            {
                IdDev = int.Parse(attribute.Value);
            }

            attribute = xelement.Attribute(BitModbusAttribute);
            if (attribute != null)
            {
                BitModbus = int.Parse(attribute.Value);
            }

            // The address goes through AddrModbusHex, matching the hex string that ToXElement
            // writes.
            attribute = xelement.Attribute(AddrModbusAttribute);
            if (attribute != null)
            {
                AddrModbusHex = attribute.Value;
            }

            attribute = xelement.Attribute(SizeAttribute);
            if (attribute != null)
            {
                Size = int.Parse(attribute.Value);
            }
        }

        /// <summary>
        /// Writes onto the element returned by the base class and returns that same element.
        /// </summary>
        public override XElement ToXElement(XElement xelement)
        {
            xelement = base.ToXElement(xelement);

            xelement.SetAttributeValue(IdDevAttribute, IdDev.ToString());
            // Saved as the "0x"-prefixed hex text, so a round trip goes back through
            // Utils.CheckHex.
            xelement.SetAttributeValue(AddrModbusAttribute, AddrModbusHex.ToString());
            xelement.SetAttributeValue(BitModbusAttribute, BitModbus);
            // SetAttributeValue removes an attribute when given null, so an unset CaptionTrue or
            // CaptionFalse is left out of the XML.
            xelement.SetAttributeValue(CaptionTrueAttribute, CaptionTrue);
            xelement.SetAttributeValue(CaptionFalseAttribute, CaptionFalse);
            xelement.SetAttributeValue(HintTrueAttribute, HintTrue);
            xelement.SetAttributeValue(HintFalseAttribute, HintFalse);
            xelement.SetAttributeValue(SizeAttribute, Size);
            xelement.SetAttributeValue(BlinkModeAttribute, BlinkMode);
            xelement.SetAttributeValue(TrueColorIndexAttribute, TrueColorIndex);
            xelement.SetAttributeValue(FalseColorIndexAttribute, FalseColorIndex);

            return xelement;
        }

        #endregion
    }
}
