/*
 * Defines three transformer symbols derived from MonitorDeviceSwitch. The voltage transformer and
 * the four-winding voltage transformer add only a rotation. The two-winding transformer adds a
 * rotation, an RPN flag with a 0/1 index view, top and bottom winding types with boolean flag
 * views, and a bottom colour index. Each constructor sets defaults; FromXElement applies the base
 * attributes first and then this class's attributes when present and parseable, and ToXElement
 * writes the same names back. Guarded setters skip equal values and notify ParentEntity before the
 * field changes and this object after, while the winding-type setters always notify with an empty
 * name.
 */
namespace KIWIMonitor.SCADAElements
{
    using System.Xml.Linq;
    using ViewModels;

    internal sealed class DeviceSwitchTN : MonitorDeviceSwitch
    {
        public static readonly string TypeName = "Трансформатор напряжения";

        /// <summary>
        /// Evaluates to "Rotate" and serves as both the notification name and the XML attribute
        /// name.
        /// </summary>
        private const string OldRotate = nameof(Rotate);
        private int rotate;
        public int Rotate
        {
            get => rotate;
            set
            {
                // An equal value returns early, so reassigning the stored rotation raises nothing.
                if (rotate == value)
                    return;
                // ParentEntity hears of the change before the field is written, and this object
                // announces it afterwards.
                ParentEntity.NotifyPropertyChanging(OldRotate);
                rotate = value;
                NotifyPropertyChanged(OldRotate);
            }
        }

        /// <summary>
        /// Rotation starts at 0 through the field, so it raises no notification; the remaining
        /// defaults are assigned through base-class properties.
        /// </summary>
        public DeviceSwitchTN(DiagramDeviceSwitchTNViewModel parent) : base(parent)
        {
            dhm = 3;
            dwm = 3;
            Hint = "Подсказка";
            IdDev = -1;
            AddrModbusRPOHex = "0x0200";
            AddrModbusRPVHex = "0x0200";
            BitModbusRPO = 0;
            BitModbusRPV = 0;
            rotate = 0;
            ColorIndex = 5;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            // If the Rotate attribute is missing or not an integer, the constructor's 0 stays.
            XAttribute attribute = xelement.Attribute(OldRotate);
            if (attribute != null)
            {
                int src;
                if (int.TryParse(attribute.Value, out src))
                {
                    Rotate = src;
                }
            }
        }

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            // The rotation is written under the same name FromXElement reads, so it survives a
            // save and reload.
            xelement.SetAttributeValue(OldRotate, Rotate);
            return xelement;
        }
    }

    /// <summary>
    /// Handles rotation exactly like DeviceSwitchTN; only the constructor defaults differ.
    /// </summary>
    internal sealed class DeviceSwitch4TN : MonitorDeviceSwitch
    {
        public static readonly string TypeName = "Четырехобмоточный трансформатор напряжения";

        private const string OldRotate = nameof(Rotate);
        private int rotate;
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
        
        /// <summary>
        /// Sets DirectionIndex to 0 and leaves the Modbus address and bit properties at their
        /// base-class values.
        /// </summary>
        public DeviceSwitch4TN(DiagramDeviceSwitch4TNViewModel parent) : base(parent)
        {
                Hint = "Подсказка";
                IdDev = -1;
                rotate = 0;
                ColorIndex = 5;
                this.dhm = 2;
                this.dwm = 3;
                DirectionIndex = 0;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            XAttribute attribute = xelement.Attribute(OldRotate);
            if (attribute != null)
            {
                int src;
                if (int.TryParse(attribute.Value, out src))
                {
                    Rotate = src;
                }
            }
        }

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            xelement.SetAttributeValue(OldRotate, Rotate);
            return xelement;
        }
    }
    /// <summary>
    /// Two-winding transformer. Its RPN, winding-type and flag members mirror those of the
    /// three-winding symbol, but with only top and bottom windings.
    /// </summary>
    internal sealed class DeviceSwitch2TN : MonitorDeviceSwitch
    {
        public static readonly string TypeName = "Двухобмоточный трансформатор";

        private const string OldRotate = nameof(Rotate);
        private bool rpn;
        private int topwindtype;
        private int bottomwindtype;
        private int rotate;
        private int bottomcolorIndex;
        #region Свойства
        public bool RPN
        {
            get => rpn;
            set
            {
                // There is no equality check: each assignment announces both RPN and RPNIndex, the
                // two views of rpn.
                rpn = value;
                NotifyPropertyChanged(nameof(RPN));
                NotifyPropertyChanged(nameof(RPNIndex));
            }
        }
        public int RPNIndex
        {
            get
            {
                if (rpn)
                    return 1;
                else
                    return 0;
            }
            set
            {
                // 0 gives false and every other value gives true; after setting 5, the getter
                // returns 1.
                if (value == 0)
                {
                    rpn = false;
                }
                else rpn = true;
                NotifyPropertyChanged(nameof(RPN));
                NotifyPropertyChanged(nameof(RPNIndex));

            }
        }
        #region
        /// <summary>
        /// Each flag is true only for one winding code (Tr 0, TrBr 1, Star 2, StarN 3). For a type
        /// outside 0–3, all four flags of that winding read false.
        /// </summary>
        public bool isTopTr
        {
            get
            {
                if (TopWindType == 0)
                    return true;
                else
                    return false;
            }
            set
            {
                // False is ignored, so clearing a flag never changes the type. Setting one flag
                // true selects its code, and the empty-name notification from TopWindType
                // refreshes the sibling flags.
                if (value)
                    TopWindType = 0;
            }
        }
        public bool isTopTrBr
        {
            get
            {
                if (TopWindType == 1)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    TopWindType = 1;
            }
        }
        public bool isTopStar
        {
            get
            {
                if (TopWindType == 2)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    TopWindType = 2;
            }
        }
        public bool isTopStarN
        {
            get
            {
                if (TopWindType == 3)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    TopWindType = 3;
            }
        }
        public bool isBottomTr
        {
            get
            {
                if (BottomWindType == 0)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    BottomWindType = 0;
            }
        }
        public bool isBottomTrBr
        {
            get
            {
                if (BottomWindType == 1)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    BottomWindType = 1;
            }
        }
        public bool isBottomStar
        {
            get
            {
                if (BottomWindType == 2)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    BottomWindType = 2;
            }
        }
        public bool isBottomStarN
        {
            get
            {
                if (BottomWindType == 3)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    BottomWindType = 3;
            }
        }
        #endregion
        public int TopWindType
        {
            get => topwindtype;
            set
            {
                topwindtype = value;
                // An empty property name is the INotifyPropertyChanged convention for "all
                // properties"; that is how the isTop* and isBottom* flags learn of the change.
                NotifyPropertyChanged("");
            }
        }
        public int BottomWindType
        {
            get => bottomwindtype;
            set
            {
                bottomwindtype = value;
                NotifyPropertyChanged("");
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
        public int BottomColorIndex
        {
            get => bottomcolorIndex;
            set
            {
                if (bottomcolorIndex == value)
                    return;
                // The notification name here is a string literal, not nameof, so it must be kept
                // in step with the property name and the XML attribute name.
                ParentEntity.NotifyPropertyChanging("BottomColorIndex");
                bottomcolorIndex = value;
                NotifyPropertyChanged("BottomColorIndex");
            }
        }
        #endregion

        /// <summary>
        /// TopWindType 0 and BottomWindType 1 select the Tr and TrBr flags by default, with
        /// BottomColorIndex 2 and RPN on as the other visible defaults. Because BottomColorIndex
        /// changes from 0 through its guarded setter, ParentEntity must be non-null here.
        /// </summary>
        public DeviceSwitch2TN(DiagramDeviceSwitch2TNViewModel parent) : base(parent)
        {
            dhm = 4;
            dwm = 2;
            Hint = "Подсказка";
            IdDev = -1;
            AddrModbusRPOHex = "0x0200";
            AddrModbusRPVHex = "0x0200";
            BitModbusRPO = 0;
            BitModbusRPV = 0;
            rotate = 0;
            ColorIndex = 5;
            BottomColorIndex = 2;
            DirectionIndex = 0;
            RPN = true;
            TopWindType = 0;
            BottomWindType = 1;
        }
        public override void FromXElement(XElement xelement)
        {
            // Base attributes load first. Each attribute of this class below is optional and is
            // ignored when it does not parse.
            base.FromXElement(xelement);

            XAttribute attribute = xelement.Attribute(OldRotate);
            if (attribute != null)
            {
                int src;
                if (int.TryParse(attribute.Value, out src))
                {
                    Rotate = src;
                }
            }

            attribute = xelement.Attribute("RPN");
            if (attribute != null)
            {
                bool src;
                // ToXElement writes the bool in lower case and bool.TryParse accepts any case, so
                // true and false survive a round trip.
                if (bool.TryParse(attribute.Value, out src))
                {
                    RPN = src;
                }
            }
            attribute = xelement.Attribute("TopWindType");
            if (attribute != null)
            {
                int src;
                if (int.TryParse(attribute.Value, out src))
                {
                    // There is no range check: a stored 9 is kept and leaves every isTop* flag
                    // false.
                    TopWindType = src;
                }
            }
            attribute = xelement.Attribute("BottomWindType");
            if (attribute != null)
            {
                int src;
                if (int.TryParse(attribute.Value, out src))
                {
                    BottomWindType = src;
                }
            }
            attribute = xelement.Attribute("BottomColorIndex");
            if (attribute != null)
            {
                int src;
                if (int.TryParse(attribute.Value, out src))
                {
                    BottomColorIndex = src;
                }
            }
        }

        public override XElement ToXElement(XElement xelement)
        {
            // The base class writes its attributes into the same element first, and that element
            // is returned to the caller.
            base.ToXElement(xelement);
            // These five names match the ones FromXElement reads.
            xelement.SetAttributeValue(OldRotate, Rotate);
            xelement.SetAttributeValue("RPN", RPN);
            xelement.SetAttributeValue("TopWindType", TopWindType);
            xelement.SetAttributeValue("BottomWindType", BottomWindType);
            xelement.SetAttributeValue("BottomColorIndex", BottomColorIndex);
            return xelement;
        }
    }
}
