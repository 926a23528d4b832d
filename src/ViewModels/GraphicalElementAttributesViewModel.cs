/*
 * Holds the editable look of diagram graphics and saves it to XML. The base Set reports each
 * change to the parent item before the field changes, then raises change notification.
 * FromXElement reads every attribute under the property's own name and keeps the current value
 * when the attribute is missing or does not parse. ToXElement writes the same names back, so
 * renaming a property also renames its XML attribute. Loading goes through the setters, so each
 * loaded value that differs is reported to the parent like an edit.
 */
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{
    /// <summary>
    /// Base of the attributes of lines, shapes, labels and TU buttons. Each is created by name,
    /// "&lt;ItemName&gt;AttributesViewModel", with the item as the only argument.
    /// </summary>
    public abstract class GraphicalElementAttributesViewModel : EntityAttributesViewModel
    {
        protected GraphicalElementAttributesViewModel(DiagramGraphicalElementViewModel item) : base(item)
        {
        }

        /// <summary>
        /// The parent records the old state for undo before the field changes.
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            // Setting an equal value changes nothing and records nothing for undo.
            if (Equals(field, value)) return;
            // The parent is told before the write, so it can still see the old value.
            ParentEntity.NotifyPropertyChanging(name);
            field = value;
            NotifyPropertyChanged(name);
        }

        /// <summary>
        /// Returning the current value on a missing or bad attribute keeps the defaults set in the
        /// field initialisers.
        /// </summary>
        protected static int ReadInt(XElement xelement, string name, int current)
        {
            return int.TryParse((string)xelement.Attribute(name), out int v) ? v : current;
        }

        protected static bool ReadBool(XElement xelement, string name, bool current)
        {
            return bool.TryParse((string)xelement.Attribute(name), out bool v) ? v : current;
        }
    }

    /// <summary>
    /// Base of attributes that belong to no diagram item; ParentEntity stays null.
    /// </summary>
    public abstract class NonGraphicalElementAttributesViewModel : EntityAttributesViewModel
    {
    }

    /// <summary>
    /// Line: orientation, thickness (LineThickness index), colour (palette index), dash (DashStyles
    /// index).
    /// </summary>
    public sealed class LineAttributesViewModel : GraphicalElementAttributesViewModel
    {
        private bool vertical;
        /// <summary>
        /// A new line starts with thickness index 1, colour index 6 and dash index 0.
        /// </summary>
        private int lineThicknessIndex = 1;
        private int colorIndex = 6;
        private int dashStyleIndex;

        public LineAttributesViewModel(DiagramGraphicalElementViewModel item) : base(item)
        {
        }

        /// <summary>
        /// Follows the drawing gesture like the size, so it is not recorded for undo on its own.
        /// </summary>
        public bool Vertical
        {
            get => vertical;
            // This bypasses Set, so changing it does not notify the parent before the change.
            set { if (vertical != value) { vertical = value; NotifyPropertyChanged(); } }
        }
        public int LineThicknessIndex { get => lineThicknessIndex; set => Set(ref lineThicknessIndex, value); }
        public int ColorIndex { get => colorIndex; set => Set(ref colorIndex, value); }
        public int DashStyleIndex { get => dashStyleIndex; set => Set(ref dashStyleIndex, value); }

        public override void FromXElement(XElement xelement)
        {
            // Vertical is loaded like the other values, but through its own setter, so it does not
            // notify the parent before the change.
            Vertical = ReadBool(xelement, nameof(Vertical), Vertical);
            LineThicknessIndex = ReadInt(xelement, nameof(LineThicknessIndex), LineThicknessIndex);
            ColorIndex = ReadInt(xelement, nameof(ColorIndex), ColorIndex);
            DashStyleIndex = ReadInt(xelement, nameof(DashStyleIndex), DashStyleIndex);
        }

        public override XElement ToXElement(XElement xelement)
        {
            // Bools are written as "true" or "false", which ReadBool parses back.
            xelement.SetAttributeValue(nameof(Vertical), Vertical);
            xelement.SetAttributeValue(nameof(LineThicknessIndex), LineThicknessIndex);
            xelement.SetAttributeValue(nameof(ColorIndex), ColorIndex);
            xelement.SetAttributeValue(nameof(DashStyleIndex), DashStyleIndex);
            return xelement;
        }
    }

    /// <summary>
    /// Text label look. TextDirectionIndex is the label's own (it resizes the label) and is only
    /// stored here.
    /// </summary>
    public sealed class LabelEAttributesViewModel : GraphicalElementAttributesViewModel
    {
        private string fontName = "Arial";
        private double fontSize = 12;
        private bool isBold;
        private bool isItalic;
        private bool isUnderline;
        private int textColorIndex = 6;

        public LabelEAttributesViewModel(DiagramGraphicalElementViewModel item) : base(item)
        {
        }

        public string FontName { get => fontName; set => Set(ref fontName, value); }
        public double FontSize { get => fontSize; set => Set(ref fontSize, value); }
        public bool IsBold { get => isBold; set => Set(ref isBold, value); }
        public bool IsItalic { get => isItalic; set => Set(ref isItalic, value); }
        public bool IsUnderline { get => isUnderline; set => Set(ref isUnderline, value); }
        public int TextColorIndex { get => textColorIndex; set => Set(ref textColorIndex, value); }

        /// <summary>
        /// The cast throws if the parent is not a label view model.
        /// </summary>
        private DiagramLabelEViewModel Label => (DiagramLabelEViewModel)ParentEntity;

        /// <summary>
        /// The label's own text, edited here with the look; the label saves it.
        /// </summary>
        public string Text
        {
            // The text lives on the label itself and is not written by ToXElement here.
            get => Label.Text;
            set { if (Label.Text != value) { ParentEntity.NotifyPropertyChanging(nameof(Text)); Label.Text = value; NotifyPropertyChanged(); } }
        }

        public int TextDirectionIndex
        {
            get => Label.TextDirectionIndex;
            set { if (Label.TextDirectionIndex != value) { ParentEntity.NotifyPropertyChanging(nameof(TextDirectionIndex)); Label.TextDirectionIndex = value; NotifyPropertyChanged(); } }
        }

        public override void FromXElement(XElement xelement)
        {
            var attribute = xelement.Attribute(nameof(FontName));
            if (attribute != null) FontName = attribute.Value;
            // FontSize changes only when the attribute parses as a double. Otherwise it keeps its
            // current value, 12 by default.
            if (double.TryParse((string)xelement.Attribute(nameof(FontSize)), out double size)) FontSize = size;
            IsBold = ReadBool(xelement, nameof(IsBold), IsBold);
            IsItalic = ReadBool(xelement, nameof(IsItalic), IsItalic);
            IsUnderline = ReadBool(xelement, nameof(IsUnderline), IsUnderline);
            TextColorIndex = ReadInt(xelement, nameof(TextColorIndex), TextColorIndex);
            // Loading the direction goes through the setter, which writes it into the label and
            // notifies the parent before the change.
            TextDirectionIndex = ReadInt(xelement, nameof(TextDirectionIndex), TextDirectionIndex);
        }

        public override XElement ToXElement(XElement xelement)
        {
            xelement.SetAttributeValue(nameof(FontName), FontName);
            xelement.SetAttributeValue(nameof(FontSize), FontSize);
            xelement.SetAttributeValue(nameof(IsBold), IsBold);
            xelement.SetAttributeValue(nameof(IsItalic), IsItalic);
            xelement.SetAttributeValue(nameof(IsUnderline), IsUnderline);
            xelement.SetAttributeValue(nameof(TextColorIndex), TextColorIndex);
            xelement.SetAttributeValue(nameof(TextDirectionIndex), TextDirectionIndex);
            return xelement;
        }
    }

    /// <summary>
    /// Rectangle: fill and stroke colours (palette indices), stroke thickness and dash indices.
    /// </summary>
    public class RectangleAttributesViewModel : GraphicalElementAttributesViewModel
    {
        /// <summary>
        /// The fill starts at index 0, and the stroke starts at colour index 6 with thickness index
        /// 1.
        /// </summary>
        private int fillColorIndex;
        private int strokeColorIndex = 6;
        private int lineThicknessIndex = 1;
        private int dashStyleIndex;

        public RectangleAttributesViewModel(DiagramGraphicalElementViewModel item) : base(item)
        {
        }

        public int FillColorIndex { get => fillColorIndex; set => Set(ref fillColorIndex, value); }
        public int StrokeColorIndex { get => strokeColorIndex; set => Set(ref strokeColorIndex, value); }
        public int LineThicknessIndex { get => lineThicknessIndex; set => Set(ref lineThicknessIndex, value); }
        public int DashStyleIndex { get => dashStyleIndex; set => Set(ref dashStyleIndex, value); }

        public override void FromXElement(XElement xelement)
        {
            FillColorIndex = ReadInt(xelement, nameof(FillColorIndex), FillColorIndex);
            StrokeColorIndex = ReadInt(xelement, nameof(StrokeColorIndex), StrokeColorIndex);
            LineThicknessIndex = ReadInt(xelement, nameof(LineThicknessIndex), LineThicknessIndex);
            DashStyleIndex = ReadInt(xelement, nameof(DashStyleIndex), DashStyleIndex);
        }

        public override XElement ToXElement(XElement xelement)
        {
            xelement.SetAttributeValue(nameof(FillColorIndex), FillColorIndex);
            xelement.SetAttributeValue(nameof(StrokeColorIndex), StrokeColorIndex);
            xelement.SetAttributeValue(nameof(LineThicknessIndex), LineThicknessIndex);
            xelement.SetAttributeValue(nameof(DashStyleIndex), DashStyleIndex);
            return xelement;
        }
    }

    /// <summary>
    /// Shape drawn with the rectangle tool: a rectangle that may link to a diagram (IdDiagram,
    /// empty for none).
    /// </summary>
    public sealed class ShapeAttributesViewModel : RectangleAttributesViewModel
    {
        private string idDiagram = "";

        public ShapeAttributesViewModel(DiagramGraphicalElementViewModel item) : base(item)
        {
        }

        /// <summary>
        /// Null is stored as "", so IdDiagram is never null.
        /// </summary>
        public string IdDiagram { get => idDiagram; set => Set(ref idDiagram, value ?? ""); }

        public override void FromXElement(XElement xelement)
        {
            // The base call loads the rectangle attributes first, then the link.
            base.FromXElement(xelement);
            var attribute = xelement.Attribute(nameof(IdDiagram));
            // A missing attribute keeps the current link, and a present but empty one clears it.
            if (attribute != null) IdDiagram = attribute.Value;
        }

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            xelement.SetAttributeValue(nameof(IdDiagram), IdDiagram);
            return xelement;
        }
    }

    /// <summary>
    /// TU button: the device (IdDev, -1 for none) whose TU commands it offers, and its caption.
    /// </summary>
    public sealed class TUButtonAttributesViewModel : GraphicalElementAttributesViewModel
    {
        /// <summary>
        /// The button starts bound to no device (-1), with the caption "ТУ".
        /// </summary>
        private int idDev = -1;
        private string caption = "ТУ";

        public TUButtonAttributesViewModel(DiagramGraphicalElementViewModel item) : base(item)
        {
        }

        public int IdDev { get => idDev; set => Set(ref idDev, value); }
        public string Caption { get => caption; set => Set(ref caption, value); }

        public override void FromXElement(XElement xelement)
        {
            IdDev = ReadInt(xelement, nameof(IdDev), IdDev);
            var attribute = xelement.Attribute(nameof(Caption));
            // An empty Caption attribute still replaces the caption; only a missing one keeps it.
            if (attribute != null) Caption = attribute.Value;
        }

        public override XElement ToXElement(XElement xelement)
        {
            xelement.SetAttributeValue(nameof(IdDev), IdDev);
            xelement.SetAttributeValue(nameof(Caption), Caption);
            return xelement;
        }
    }
}
