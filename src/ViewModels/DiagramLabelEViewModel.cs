/*
 * Text label item whose size follows its text. Changing Text or the direction index measures the
 * string with the attributes' font, then writes the measured width into Width for direction 0 and
 * into Height otherwise. Only the text is saved at this level; size, attributes and position come
 * from the graphical element base.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{
    sealed class DiagramLabelEViewModel : DiagramGraphicalElementViewModel
    {
        const string ItemName = "LabelE";

        const string TextAttributeName = "LabelText";
        const string TextDirectionAttributeName = "TextDirectionIndex";
        const string RotateAttributeName = "Rotate";
        string text;
        public string Text
        {
            get { return text; }
            set
            {
                if (text != value)
                {
                    text = value;
                    NotifyPropertyChanged("Text");

                    // The else pairs with the inner direction test, so neither branch runs while
                    // Attributes is not a LabelEAttributesViewModel, as when it is still null in
                    // the constructor.
                    if (Attributes as LabelEAttributesViewModel != null)
                        if (this.TextDirectionIndex == 0)
                        {
                            var formattedText = new FormattedText(
                            text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                            new Typeface((Attributes as LabelEAttributesViewModel).FontName), (Attributes as LabelEAttributesViewModel).FontSize, Brushes.White);
                            this.Width = formattedText.Width;
                        }
                    else
                        {
                            var formattedText = new FormattedText(
                            text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                            new Typeface((Attributes as LabelEAttributesViewModel).FontName),(Attributes as LabelEAttributesViewModel).FontSize, Brushes.White);
                            // Any nonzero index puts the measured text width into Height and
                            // leaves Width as it was.
                            this.Height = formattedText.Width;
                        }
                }
            }
        }

        int textDirectionIndex;
        public int TextDirectionIndex
        {
            get { return textDirectionIndex; }
            set
            {
                if (textDirectionIndex != value)
                {
                    textDirectionIndex = value;
                    NotifyPropertyChanged(TextDirectionAttributeName);

                    // Unlike Text, this path has no attributes check, so changing the index needs
                    // Attributes to be a LabelEAttributesViewModel and text to be non-null.
                    if (this.TextDirectionIndex == 0)
                    {
                        var formattedText = new FormattedText(
                        text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                        new Typeface((Attributes as LabelEAttributesViewModel).FontName), (Attributes as LabelEAttributesViewModel).FontSize, Brushes.White);
                        this.Width = formattedText.Width;
                    }
                    else
                    {
                        var formattedText = new FormattedText(
                        text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                        new Typeface((Attributes as LabelEAttributesViewModel).FontName), (Attributes as LabelEAttributesViewModel).FontSize, Brushes.White);
                        this.Height = formattedText.Width;
                    }
                }
            }
        }

        public DiagramLabelEViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // These sizes stay, because Attributes is still null when Text is set here and no
            // measurement runs.
            this.Height = 25;
            this.Width = 25;
            this.Text = "Текст";
            
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            var attribute = xelement.Attribute(TextAttributeName);
            if (attribute != null)
            {
                // This runs after the base load has set the stored size and attributes. A text
                // different from the current one is remeasured and overrides the stored Width or
                // Height, while equal text keeps the stored size.
                this.Text = attribute.Value;
            }


        }

        public override XElement ToXElement()
        {
            var xelement = new XElement(ItemName);
            xelement.SetAttributeValue(TextAttributeName, this.Text);
            
            return base.ToXElement(xelement);
        }
    }
}
