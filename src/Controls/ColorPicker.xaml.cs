/*
 * Holds a Color in a dependency property that defaults to black and binds two-way by default, and
 * offers the same color as text through HexColor. Every change to SelectedColor, whatever its
 * source, runs OnSelectedColorChanged, which raises PropertyChanged for HexColor so text bindings
 * read it again. Setting HexColor parses the text back into SelectedColor, which closes the loop.
 * IsDropDownOpen is a separate plain boolean dependency property.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace KIWIMonitor.Controls
{
    public partial class ColorPicker : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedColorChanged));

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public string HexColor
        {
            // Color.ToString gives the #AARRGGBB form, so the alpha byte is included, for example
            // "#FF336699".
            get { return SelectedColor.ToString(); }
            set
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // ConvertFromString throws on text it cannot parse; the empty catch
                        // swallows that, so partial or invalid input leaves the current color as
                        // it was.
                        var color = (Color)ColorConverter.ConvertFromString(value);
                        if (color != SelectedColor) SelectedColor = color;
                    }
                }
                catch { }
            }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ColorPicker),
                new PropertyMetadata(false));

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // SelectedColor only reaches this callback through the HexColor-to-SelectedColor path,
            // so raising PropertyChanged for HexColor here keeps the text view current.
            var cp = d as ColorPicker;
            if (cp == null) return;
            
            // Notify HexColor change
            cp.OnPropertyChanged("HexColor");
        }

        public ColorPicker()
        {
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
