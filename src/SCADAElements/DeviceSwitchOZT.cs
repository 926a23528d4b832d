/*
 * Models a three-winding transformer symbol on a monitor diagram. On top of the state inherited
 * from MonitorDeviceSwitch, it holds a rotation, an on/off RPN flag, and a winding type and a
 * colour index for each of the top, left and right windings. The integer winding types 0–3 are
 * also exposed as sets of boolean flags, and RPN as a 0/1 index, so each value can be bound in two
 * forms. The constructor fills in defaults. FromXElement lets the base class read its attributes,
 * then overrides defaults with any parseable attributes it finds, and ToXElement writes the same
 * attribute names back, so a saved element reloads to the same values.
 */
namespace KIWIMonitor.SCADAElements
{
    using System.Xml.Linq;
    using ViewModels;

    internal sealed class DeviceSwitchOZT : MonitorDeviceSwitch
    {
        /// <summary>
        /// Display name of this device kind; because it is static, it can be read without an
        /// instance.
        /// </summary>
        public static readonly string TypeName = "Трехобмоточный трансформатор";

        /// <summary>
        /// Evaluates to the string "Rotate". It is both the name passed to change notifications and
        /// the XML attribute name, so renaming the property also renames the stored attribute.
        /// </summary>
        private const string OldRotate = nameof(Rotate);
        private int rotate;
        /// <summary>
        /// Winding type codes. The flag properties below test for 0, 1, 2 and 3, and nothing in
        /// this class limits a loaded value to that range.
        /// </summary>
        private int topwindtype;
        private int leftwindtype;
        private int rightwindtype;
        private bool rpn;
        private int topcolorIndex;
        private int leftcolorIndex;
        private int rightcolorIndex;

        #region Свойства
        public int Rotate
        {
            get => rotate;
            set
            {
                // Assigning the current value returns early, so neither ParentEntity nor this
                // object raises a change notification.
                if (rotate == value)
                    return;
                // ParentEntity is told before the field changes and this object announces it
                // after. The same pair appears in every guarded setter of this class.
                ParentEntity.NotifyPropertyChanging(OldRotate);
                rotate = value;
                NotifyPropertyChanged(OldRotate);
            }
        }
        public int TopWindType
        {
            get => topwindtype;
            set
            {
                // Unlike Rotate, this setter has no equality check and no
                // ParentEntity.NotifyPropertyChanging call, so every assignment raises a
                // notification, even one that repeats the current value.
                topwindtype = value;
                // An empty name is the INotifyPropertyChanged convention for "all properties". The
                // isTop*, isLeft* and isRight* flags have no notification of their own and depend
                // on this to be re-read.
                NotifyPropertyChanged("");
            }
        }
        public int LeftWindType
        {
            get => leftwindtype;
            set
            {
                leftwindtype = value;
                NotifyPropertyChanged("");
            }
        }
        public int RightWindType
        {
            get => rightwindtype;
            set
            {
                rightwindtype = value;
                NotifyPropertyChanged("");
            }
        }
        public bool RPN
        {
            get => rpn;
            set
            {
                // Both RPN and RPNIndex are announced because they are two views of the single
                // field rpn.
                rpn = value;
                NotifyPropertyChanged(nameof(RPN));
                NotifyPropertyChanged(nameof(RPNIndex));
            }
        }
        /// <summary>
        /// Integer view of rpn for an index-based selector: false reads as 0 and true as 1.
        /// </summary>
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
                // Only 0 means false. Any other value, for example 2 or -1, sets true, after which
                // the getter reads back 1.
                if (value == 0)
                {
                    rpn = false;
                }
                else rpn = true;
                NotifyPropertyChanged(nameof(RPN));
                NotifyPropertyChanged(nameof(RPNIndex));

            }
        }
        /// <summary>
        /// The top, left and right colour indices follow the Rotate pattern: an equal value returns
        /// early, otherwise ParentEntity is notified before the store and this object after.
        /// </summary>
        public int TopColorIndex
        {
            get => topcolorIndex;
            set
            {
                if (topcolorIndex == value)
                    return;
                ParentEntity.NotifyPropertyChanging(nameof(TopColorIndex));
                topcolorIndex = value;
                NotifyPropertyChanged(nameof(TopColorIndex));
            }
        }
        public int LeftColorIndex
        {
            get => leftcolorIndex;
            set
            {
                if (leftcolorIndex == value)
                    return;
                ParentEntity.NotifyPropertyChanging(nameof(LeftColorIndex));
                leftcolorIndex = value;
                NotifyPropertyChanged(nameof(LeftColorIndex));
            }
        }
        public int RightColorIndex
        {
            get => rightcolorIndex;
            set
            {
                if (rightcolorIndex == value)
                    return;
                ParentEntity.NotifyPropertyChanging(nameof(RightColorIndex));
                rightcolorIndex = value;
                NotifyPropertyChanged(nameof(RightColorIndex));
            }
        }

        #region cool
        /// <summary>
        /// Each flag in this region is true only when its winding type equals one code. While a
        /// winding's type is 0–3, exactly one of its four flags is true; for any other value, all
        /// four are false.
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
                // Assigning false is ignored and only true writes the code. Setting one flag true
                // moves the winding to that code, and the empty-name notification from TopWindType
                // refreshes the other three flags.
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
        /// <summary>
        /// Left-winding flags use the same mapping: Tr 0, TrBr 1, Star 2, StarN 3.
        /// </summary>
        public bool isLeftTr
        {
            get
            {
                if (LeftWindType == 0)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    LeftWindType = 0;
            }
        }
        public bool isLeftTrBr
        {
            get
            {
                if (LeftWindType == 1)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    LeftWindType = 1;
            }
        }
        public bool isLeftStar
        {
            get
            {
                if (LeftWindType == 2)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    LeftWindType = 2;
            }
        }
        public bool isLeftStarN
        {
            get
            {
                if (LeftWindType == 3)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    LeftWindType = 3;
            }
        }
        /// <summary>
        /// Right-winding flags use the same mapping as the top and left ones.
        /// </summary>
        public bool isRightTr
        {
            get
            {
                if (RightWindType == 0)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    RightWindType = 0;
            }
        }
        public bool isRightTrBr
        {
            get
            {
                if (RightWindType == 1)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    RightWindType = 1;
            }
        }
        public bool isRightStar
        {
            get
            {
                if (RightWindType == 2)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    RightWindType = 2;
            }
        }
        public bool isRightStarN
        {
            get
            {
                if (RightWindType == 3)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value)
                    RightWindType = 3;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Property setters run here, and the colour-index setters call
        /// ParentEntity.NotifyPropertyChanging when their value changes from 0. ParentEntity must
        /// therefore be non-null once the base constructor has run.
        /// </summary>
        public DeviceSwitchOZT(DiagramDeviceSwitchOZTViewModel parent) : base(parent)
        {
            dhm = 4;
            dwm = 4;
            Hint = "Подсказка";
            IdDev = -1;
            AddrModbusRPOHex = "0x0200";
            AddrModbusRPVHex = "0x0200";
            // Defaults: top and right windings are type 2 and the left winding type 0, with top,
            // left and right colour indices 1, 3 and 2. These hold until FromXElement finds the
            // matching attributes.
            TopWindType = 2;
            LeftWindType = 0;
            RightWindType = 2;
            TopColorIndex = 1;
            LeftColorIndex = 3;
            RightColorIndex = 2;

            TopWindType = 2;
            LeftWindType = 0;
            RightWindType = 2;
            // RPN starts on, so RPNIndex reads 1 for a new symbol.
            RPN = true;

            BitModbusRPO = 0;
            BitModbusRPV = 0;

            // Writing the field instead of Rotate keeps this default from raising notifications.
            rotate = 0;
            ColorIndex = 5;
        }


        public override void FromXElement(XElement xelement)
        {
            // The base class reads its attributes first, and this class's attributes are applied
            // on top of whatever it set.
            base.FromXElement(xelement);

            XAttribute attribute = xelement.Attribute(OldRotate);
            // A missing attribute, or one that fails to parse, leaves the constructor default in
            // place: Rotate="90" sets 90, while Rotate="ninety" keeps 0.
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
                // ToXElement stores the bool through XAttribute, which writes true or false in
                // lower case. bool.TryParse ignores case, so the value reads back.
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
                    // Loaded winding types go straight to the setters with no range check. A value
                    // such as 7 is kept and leaves all four flags for that winding false.
                    TopWindType = src;
                }
            }
            attribute = xelement.Attribute("LeftWindType");
            if (attribute != null)
            {
                int src;
                if (int.TryParse(attribute.Value, out src))
                {
                    LeftWindType = src;
                }
            }
            attribute = xelement.Attribute("RightWindType");
            if (attribute != null)
            {
                int src;
                if (int.TryParse(attribute.Value, out src))
                {
                    RightWindType = src;
                }
            }
            attribute = xelement.Attribute("TopColorIndex");
            if (attribute != null)
            {
                int src;
                if (int.TryParse(attribute.Value, out src))
                {
                    TopColorIndex = src;
                }
            }
            attribute = xelement.Attribute("RightColorIndex");
            if (attribute != null)
            {
                int src;
                if (int.TryParse(attribute.Value, out src))
                {
                    RightColorIndex = src;
                }
            }
            attribute = xelement.Attribute("LeftColorIndex");
            if (attribute != null)
            {
                int src;
                if (int.TryParse(attribute.Value, out src))
                {
                    LeftColorIndex = src;
                }
            }

        }

        public override XElement ToXElement(XElement xelement)
        {
            // The base class writes its own attributes into the same element first, and the
            // element passed in is also the one returned.
            base.ToXElement(xelement);
            // These attribute names match the ones FromXElement looks up, so a save followed by a
            // load restores all eight values.
            xelement.SetAttributeValue(OldRotate, Rotate);
            xelement.SetAttributeValue("RPN", RPN);
            xelement.SetAttributeValue("TopWindType", TopWindType);
            xelement.SetAttributeValue("LeftWindType", LeftWindType);
            xelement.SetAttributeValue("RightWindType", RightWindType);
            xelement.SetAttributeValue("TopColorIndex", TopColorIndex);
            xelement.SetAttributeValue("LeftColorIndex", LeftColorIndex);
            xelement.SetAttributeValue("RightColorIndex", RightColorIndex);
            return xelement;
        }
    }
}
