/*
 * Holds the text-styling and port attributes of a device item on a diagram, and moves them to and
 * from attributes of an XML model element. Each property setter returns early on an unchanged
 * value. Otherwise it calls ParentEntity.NotifyPropertyChanging, stores the value, then raises
 * PropertyChanged. The constructor fills the font list from the installed system font families and
 * assigns starting values through those setters. FromXElement and ToXElement first delegate to the
 * base class, then handle this class's own attributes under the same names in both directions.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{
    /// <summary>
    /// Модель атрибутов элемента БУСО.
    /// </summary>
    internal sealed class DeviceItemAttributesViewModel : NonGraphicalElementAttributesViewModel
    {
        /// <summary>
        /// These names serve both as XML attribute names and as the property names passed to the
        /// change notifications.
        /// </summary>
        private const string TextDirectionIndexAttributeName = "TextDirectionIndex";
        private const string TextColorIndexAttributeName = "TextColor";
        private const string FontSizeAttributeName = "FontSize";
        private const string FontNameAttributeName = "FontName";
        private const string IsBoldAttributeName = "IsBold";
        private const string IsItalicAttributeName = "IsItalic";
        private const string IsUnderlineAttributeName = "IsUnderline";

        /// <summary>
        /// Backing field of TextDirectionIndex; assigning it directly skips both change
        /// notifications.
        /// </summary>
        public int textDirectionIndex;

        private int portId;
        private int textColorIndex;
        private double fontSize;
        private string fontName;
        private bool isBold;
        private bool isItalic;
        private bool isUnderline;

        /// <summary>
        /// Выравнивание текста
        /// </summary>
        public int TextDirectionIndex
        {
            get { return textDirectionIndex; }
            set
            {
                // Equal values return early, so reassigning the current value raises neither
                // NotifyPropertyChanging on the parent nor PropertyChanged.
                if (textDirectionIndex != value)
                {
                    // The parent is told while the field still holds the old value, and
                    // PropertyChanged follows the assignment.
                    ParentEntity.NotifyPropertyChanging(TextDirectionIndexAttributeName);
                    textDirectionIndex = value;
                    NotifyPropertyChanged(TextDirectionIndexAttributeName);
                }
            }
        }

        /// <summary>
        /// Порт.
        /// </summary>
        public int PortId
        {
            get { return portId; }
            set
            {
                // PortId has no name constant; the literal "PortId" is used for the notifications
                // and for the XML attribute.
                if (portId != value)
                {
                    ParentEntity.NotifyPropertyChanging("PortId");
                    portId = value;
                    NotifyPropertyChanged("PortId");
                }
            }
        }

        /// <summary>
        /// Цвет текста
        /// </summary>
        public int TextColorIndex
        {
            get { return textColorIndex; }
            set
            {
                if (textColorIndex != value)
                {
                    // Notifications use "TextColorIndex", whereas the XML attribute, from
                    // TextColorIndexAttributeName, is "TextColor".
                    ParentEntity.NotifyPropertyChanging("TextColorIndex");
                    textColorIndex = value;
                    NotifyPropertyChanged("TextColorIndex");
                }
            }
        }

        /// <summary>
        /// Размер текста
        /// </summary>
        public double FontSize
        {
            get { return fontSize; }
            set
            {
                // Doubles are compared exactly, so any difference, however small, counts as a
                // change.
                if (fontSize != value)
                {
                    ParentEntity.NotifyPropertyChanging(FontSizeAttributeName);
                    fontSize = value;
                    NotifyPropertyChanged(FontSizeAttributeName);
                }
            }
        }

        /// <summary>
        /// Тип шрифта
        /// </summary>
        public string FontName
        {
            get { return fontName; }
            set
            {
                // String comparison is by value and ordinal, so a name differing only in letter
                // case counts as a change, and null differs from an empty string.
                if (fontName != value)
                {
                    ParentEntity.NotifyPropertyChanging(FontNameAttributeName);
                    fontName = value;
                    NotifyPropertyChanged(FontNameAttributeName);
                }
            }
        }

        /// <summary>
        /// Жирность текста
        /// </summary>
        public bool IsBold
        {
            get { return isBold; }
            set
            {
                if (isBold != value)
                {
                    ParentEntity.NotifyPropertyChanging(IsBoldAttributeName);
                    isBold = value;
                    NotifyPropertyChanged(IsBoldAttributeName);
                }
            }
        }

        /// <summary>
        /// Наклонность текста
        /// </summary>
        public bool IsItalic
        {
            get { return isItalic; }
            set
            {
                if (isItalic != value)
                {
                    ParentEntity.NotifyPropertyChanging(IsItalicAttributeName);
                    isItalic = value;
                    NotifyPropertyChanged(IsItalicAttributeName);
                }
            }
        }

        /// <summary>
        /// Подчёркивание текста
        /// </summary>
        public bool IsUnderline
        {
            get { return isUnderline; }
            set
            {
                if (isUnderline != value)
                {
                    ParentEntity.NotifyPropertyChanging(IsUnderlineAttributeName);
                    isUnderline = value;
                    NotifyPropertyChanged(IsUnderlineAttributeName);
                }
            }
        }

        /// <summary>
        /// Список шрифтов.
        /// </summary>
        public SortedList<string,string> FontNameList { get; set; }

        public DeviceItemAttributesViewModel()
        {
            // SortedList keeps the names ordered by key, with each Source used as both key and
            // value; Add throws ArgumentException if two families report the same Source.
            FontNameList = new SortedList<string, string>();

            foreach (var family in System.Windows.Media.Fonts.SystemFontFamilies)
            {
                FontNameList.Add(family.Source, family.Source);
            }

            // TextDirectionIndex 0 and IsBold/IsItalic false equal the field defaults, so those
            // assignments raise no notification. TextColorIndex, FontSize and FontName differ from
            // their defaults and go through the full notification path. IsUnderline is not
            // assigned and stays false.
            TextDirectionIndex = 0;
            TextColorIndex = 1;
            FontSize = 10;
            FontName = "Arial";
            IsBold = false;
            IsItalic = false;
        }

        /// <summary>
        /// Получить из тега xml-модели.
        /// </summary>
        public override void FromXElement(XElement xelement)
        {
            // Base attributes are read first. Below, a missing attribute or an unparsable value
            // leaves the property as it was, so constructor defaults or earlier loads survive;
            // e.g. PortId="abc" keeps the previous PortId.
            base.FromXElement(xelement);

            var attribute = xelement.Attribute("PortId");
            if (attribute != null)
            {
                int val;
                // int.TryParse uses the current culture and accepts surrounding whitespace and a
                // leading sign, so " 5" sets 5 and "-1" sets -1.
                if (int.TryParse(attribute.Value, out val))
                {
                    PortId = val;
                }
            }

            attribute = xelement.Attribute(TextColorIndexAttributeName);
            if (attribute != null)
            {
                int val;
                if (int.TryParse(attribute.Value, out val))
                {
                    TextColorIndex = val;
                }
            }

            attribute = xelement.Attribute(TextDirectionIndexAttributeName);
            if (attribute != null)
            {
                int val;
                if (int.TryParse(attribute.Value, out val))
                {
                    TextDirectionIndex = val;
                }
            }

            attribute = xelement.Attribute(FontSizeAttributeName);
            if (attribute != null)
            {
                double val;
                // This parse and FontSize.ToString in ToXElement both use the current culture, so
                // a value round-trips when both sides use the same decimal separator; under a
                // comma-decimal culture "10,5" reads as 10.5.
                if (double.TryParse(attribute.Value, out val))
                {
                    FontSize = val;
                }
            }

            attribute = xelement.Attribute(FontNameAttributeName);
            if (attribute != null)
            {
                // Taken verbatim with no check against FontNameList, so an empty or unknown name
                // is stored as is.
                FontName = attribute.Value;
            }

            attribute = xelement.Attribute(IsBoldAttributeName);
            if (attribute != null)
            {
                bool val;
                // bool.TryParse ignores letter case and surrounding whitespace, so "true", "True"
                // and " TRUE " all parse, while "1" does not.
                if (bool.TryParse(attribute.Value, out val))
                {
                    IsBold = val;
                }
            }

            attribute = xelement.Attribute(IsItalicAttributeName);
            if (attribute != null)
            {
                bool val;
                if (bool.TryParse(attribute.Value, out val))
                {
                    IsItalic = val;
                }
            }

            attribute = xelement.Attribute(IsUnderlineAttributeName);
            if (attribute != null)
            {
                bool val;
                if (bool.TryParse(attribute.Value, out val))
                {
                    IsUnderline = val;
                }
            }
        }

        /// <summary>
        /// Записать в тег xml-модели.
        /// </summary>
        public override XElement ToXElement(XElement xelement)
        {
            // The element returned by the base is the one written to and returned here.
            xelement = base.ToXElement(xelement);

            // SetAttributeValue adds or replaces, so writing twice to the same element leaves one
            // copy of each attribute.
            xelement.SetAttributeValue("PortId", PortId.ToString());
            xelement.SetAttributeValue(TextColorIndexAttributeName, TextColorIndex.ToString());
            xelement.SetAttributeValue(FontSizeAttributeName, FontSize.ToString());
            // A null FontName makes SetAttributeValue remove the FontName attribute instead of
            // writing it.
            xelement.SetAttributeValue(FontNameAttributeName, FontName);
            // bool.ToString writes "True" or "False", which bool.TryParse in FromXElement reads
            // back.
            xelement.SetAttributeValue(IsBoldAttributeName, IsBold.ToString());
            xelement.SetAttributeValue(IsItalicAttributeName, IsItalic.ToString());
            xelement.SetAttributeValue(IsUnderlineAttributeName, IsUnderline.ToString());
            xelement.SetAttributeValue(TextDirectionIndexAttributeName, TextDirectionIndex.ToString());
            return xelement;
        }
    }
}
