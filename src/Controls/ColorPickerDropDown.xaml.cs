/*
 * Keeps one color in step across three views: the SelectedColor dependency property, RGB byte and
 * hex text properties, and HSV doubles held in private fields. It also draws a square
 * saturation/value map for the current hue, with a cursor marker. An RGB or hex edit sets
 * SelectedColor, whose change callback recomputes HSV and redraws the map only when the hue moved.
 * An HSV edit goes through UpdateFromHSV and writes SelectedColor back. Mouse presses and drags on
 * the map set saturation and value directly. The shared _isUpdating flag stops each direction from
 * running the other, and map drawing waits for OnLoaded.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace KIWIMonitor.Controls
{
    public partial class ColorPickerDropDown : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPickerDropDown),
                new FrameworkPropertyMetadata(Colors.Black,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedColorChanged));

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Hue is kept in degrees from 0 up to 360; saturation and value are kept in 0 to 1, as
        /// ColorToHSV produces them.
        /// </summary>
        private double _hue;
        private double _saturation;
        private double _value;
        /// <summary>
        /// Set while one side is writing the other. OnSelectedColorChanged and UpdateFromHSV skip
        /// their work when it is set.
        /// </summary>
        private bool _isUpdating;
        /// <summary>
        /// Width and height of the map bitmap in pixels. The same number also scales mouse
        /// positions and the cursor margin.
        /// </summary>
        private const int MapSize = 180;

        public double Hue
        {
            get { return _hue; }
            // Only a hue change recolors the whole map. Saturation and value only move the cursor
            // within the same map.
            set { if (_hue != value) { _hue = value; OnPropertyChanged("Hue"); UpdateFromHSV(); UpdateColorMapImage(); UpdateColorMapCursor(); } }
        }

        public double Saturation
        {
            get { return _saturation; }
            set { if (_saturation != value) { _saturation = value; OnPropertyChanged("Saturation"); UpdateFromHSV(); UpdateColorMapCursor(); } }
        }

        public double Value
        {
            get { return _value; }
            set { if (_value != value) { _value = value; OnPropertyChanged("Value"); UpdateFromHSV(); UpdateColorMapCursor(); } }
        }

        public byte R
        {
            get { return SelectedColor.R; }
            // Keeps the current alpha and the other two channels. Assigning SelectedColor runs the
            // change callback, which refreshes HSV and the notifications.
            set { var c = Color.FromArgb(SelectedColor.A, value, SelectedColor.G, SelectedColor.B); if (c != SelectedColor) SelectedColor = c; }
        }

        public byte G
        {
            get { return SelectedColor.G; }
            set { var c = Color.FromArgb(SelectedColor.A, SelectedColor.R, value, SelectedColor.B); if (c != SelectedColor) SelectedColor = c; }
        }

        public byte B
        {
            get { return SelectedColor.B; }
            set { var c = Color.FromArgb(SelectedColor.A, SelectedColor.R, SelectedColor.G, value); if (c != SelectedColor) SelectedColor = c; }
        }

        public string HexColor
        {
            // Six digits with no alpha, unlike ColorPicker.HexColor; for example R=255, G=128, B=0
            // gives "#FF8000".
            get { return string.Format("#{0:X2}{1:X2}{2:X2}", SelectedColor.R, SelectedColor.G, SelectedColor.B); }
            set
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // The text is accepted with or without a leading '#', but only as exactly
                        // six hex digits. Three-digit or eight-digit forms are ignored, and a
                        // "#RRGGBB" string converts with alpha 255.
                        var h = value.TrimStart('#');
                        if (h.Length == 6 && int.TryParse(h, System.Globalization.NumberStyles.HexNumber, null, out _))
                        { var c = (Color)ColorConverter.ConvertFromString("#" + h); if (c != SelectedColor) SelectedColor = c; }
                    }
                }
                catch { }
            }
        }

        public ColorPickerDropDown()
        {
            InitializeComponent();
        }

        /// <summary>
        /// HSV must be derived from the initial color first, because CreateColorMapImage draws with
        /// the current Hue.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) { UpdateFromRGB(); CreateColorMapImage(); UpdateColorMapCursor(); }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var cp = d as ColorPickerDropDown;
            // Ignored while _isUpdating is set, so a change that came from HSV is not converted
            // back. Converting back would reset the hue of any gray to 0 and round the other
            // values. The map is redrawn only when the hue really changed, since a redraw writes
            // all 180x180 pixels.
            if (cp != null && !cp._isUpdating) { var oldHue = cp._hue; cp.UpdateFromRGB(); if (cp._hue != oldHue) cp.UpdateColorMapImage(); cp.UpdateColorMapCursor(); cp.OnPropertyChanged("R"); cp.OnPropertyChanged("G"); cp.OnPropertyChanged("B"); cp.OnPropertyChanged("HexColor"); }
        }

        private void UpdateFromRGB()
        {
            // The fields are written directly, bypassing the setters and their map redraw. Any
            // setter call caused by these notifications returns early in UpdateFromHSV.
            _isUpdating = true;
            double h, s, v;
            ColorToHSV(SelectedColor, out h, out s, out v);
            _hue = h; _saturation = s; _value = v;
            OnPropertyChanged("Hue"); OnPropertyChanged("Saturation"); OnPropertyChanged("Value");
            _isUpdating = false;
        }

        private void UpdateFromHSV()
        {
            if (_isUpdating) return;
            _isUpdating = true;
            // The assignment fires OnSelectedColorChanged, which sees the flag and does nothing.
            // That is why the RGB and hex notifications are raised here.
            SelectedColor = HSVToColor(Hue, Saturation, Value);
            OnPropertyChanged("R"); OnPropertyChanged("G"); OnPropertyChanged("B"); OnPropertyChanged("HexColor");
            _isUpdating = false;
        }

        private void ColorToHSV(Color color, out double hue, out double saturation, out double value)
        {
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));
            // Worked example: (255,128,0) has max 255 and min 0, so value is 1 and saturation is
            // 1. The red branch gives 60*128/255, about 30.1 degrees.
            value = max / 255.0;
            saturation = max == 0 ? 0 : 1.0 - (1.0 * min / max);
            // A gray has max equal to min, so its hue is set to 0. The +360 then %360 in the red
            // branch keeps negative results in range; for example (255,0,128) gives about -30.1,
            // which becomes 329.9.
            if (max == min) hue = 0;
            else if (max == color.R) hue = (60.0 * (color.G - color.B) / (max - min) + 360) % 360;
            else if (max == color.G) hue = 60.0 * (color.B - color.R) / (max - min) + 120;
            else hue = 60.0 * (color.R - color.G) / (max - min) + 240;
        }

        private Color HSVToColor(double hue, double saturation, double value)
        {
            // hi is the 60-degree sector (0-5) and f is the position within it; the %6 maps a hue
            // of 360 to sector 0. Worked example: hue 30, s=1, v=1 gives hi=0 and f=0.5, so t
            // rounds 127.5 to 128. The result is (255,128,0).
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);
            value *= 255;
            int v = Convert.ToInt32(value);
            int p = Convert.ToInt32(value * (1 - saturation));
            int q = Convert.ToInt32(value * (1 - f * saturation));
            int t = Convert.ToInt32(value * (1 - (1 - f) * saturation));
            switch (hi)
            {
                case 0: return Color.FromArgb(255, (byte)v, (byte)t, (byte)p);
                case 1: return Color.FromArgb(255, (byte)q, (byte)v, (byte)p);
                case 2: return Color.FromArgb(255, (byte)p, (byte)v, (byte)t);
                case 3: return Color.FromArgb(255, (byte)p, (byte)q, (byte)v);
                case 4: return Color.FromArgb(255, (byte)t, (byte)p, (byte)v);
                default: return Color.FromArgb(255, (byte)v, (byte)p, (byte)q);
            }
        }

        private void CreateColorMapImage()
        {
            // Bgr32 stores each pixel as B, G, R and an unused fourth byte. x runs saturation from
            // 0 at the left edge, and y runs value from 1 at the top down toward 0.
            var bmp = new WriteableBitmap(MapSize, MapSize, 96, 96, PixelFormats.Bgr32, null);
            for (int x = 0; x < MapSize; x++)
            {
                double s = x / (double)MapSize;
                for (int y = 0; y < MapSize; y++)
                {
                    double v = 1.0 - y / (double)MapSize;
                    var c = HSVToColor(Hue, s, v);
                    byte[] px = { c.B, c.G, c.R, 255 };
                    var rect = new System.Windows.Int32Rect(x, y, 1, 1);
                    bmp.WritePixels(rect, px, 4, 0);
                }
            }
            ColorMap.Source = bmp;
        }

        private void UpdateColorMapImage()
        {
            var bmp = (WriteableBitmap)ColorMap.Source;
            // Reuses the existing bitmap and builds a new one only when none is present or its
            // width differs from MapSize.
            if (bmp == null || bmp.PixelWidth != MapSize) { CreateColorMapImage(); bmp = (WriteableBitmap)ColorMap.Source; }
            for (int x = 0; x < MapSize; x++)
            {
                double s = x / (double)MapSize;
                for (int y = 0; y < MapSize; y++)
                {
                    double v = 1.0 - y / (double)MapSize;
                    var c = HSVToColor(Hue, s, v);
                    byte[] px = { c.B, c.G, c.R, 255 };
                    var rect = new System.Windows.Int32Rect(x, y, 1, 1);
                    bmp.WritePixels(rect, px, 4, 0);
                }
            }
        }

        private void UpdateColorMapCursor()
        {
            // Saturation maps to x and inverted value maps to y, each clamped to 0-179. The margin
            // then shifts the marker 4 pixels up and left. For example s=0.5, v=0.25 gives
            // (90,135) and a margin of (86,131).
            double x = Saturation * MapSize;
            double y = (1.0 - Value) * MapSize;
            x = Math.Max(0, Math.Min(MapSize - 1, x));
            y = Math.Max(0, Math.Min(MapSize - 1, y));
            PickerCursor.Margin = new Thickness(x - 4, y - 4, 0, 0);
            PickerCursor.Visibility = Visibility.Visible;
        }

        private void OnColorMapMouseDown(object sender, MouseButtonEventArgs e)
        {
            UpdateColorFromMouse(e);
        }

        private void OnColorMapMouseMove(object sender, MouseEventArgs e)
        {
            // Only a drag with the left button held picks a color; plain hovering does nothing.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                UpdateColorFromMouse(e);
            }
        }

        private void UpdateColorFromMouse(MouseEventArgs e)
        {
            var pos = e.GetPosition(ColorMap);
            // Pointer positions outside the map are clamped. For example, (45,200) gives s=0.25
            // and v=0.
            double s = Math.Max(0, Math.Min(1, pos.X / MapSize));
            double v = Math.Max(0, Math.Min(1, 1.0 - pos.Y / MapSize));
            
            // Set updating flag BEFORE changing properties
            _isUpdating = true;
            
            // Update Saturation and Value directly (avoid UpdateFromHSV call in their setters)
            _saturation = s;
            _value = v;
            OnPropertyChanged("Saturation");
            OnPropertyChanged("Value");
            
            // Update color only ONCE
            SelectedColor = HSVToColor(Hue, Saturation, Value);
            
            // Update cursor position
            UpdateColorMapCursor();
            
            // Notify UI of RGB change
            OnPropertyChanged("R"); 
            OnPropertyChanged("G"); 
            OnPropertyChanged("B"); 
            OnPropertyChanged("HexColor");
            
            // Because the flag was set during the SelectedColor assignment, the change callback
            // neither recomputed HSV from the rounded RGB nor redrew the map.
            _isUpdating = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
