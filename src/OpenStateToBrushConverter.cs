/*
 * Colours an element by a boolean open state: true paints lime and false keeps the white default,
 * with a new brush built on each call.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;
using System.Windows.Media;
using Colors = System.Windows.Media.Colors;

namespace KIWIMonitor
{
    [ValueConversion(typeof(bool), typeof(Brush))]
    public class OpenStateToBrushConverter : IValueConverter
    {
        public static OpenStateToBrushConverter Instance { get; private set; }

        static OpenStateToBrushConverter()
        {
            Instance = new OpenStateToBrushConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Brush brush = new SolidColorBrush(Colors.White);
            // Unboxing to bool throws for null, so the bound source must supply a boolean.
            if ((bool)value)
            {
                brush = new SolidColorBrush(Colors.Lime);
            }
            return brush;
        }

        /// <summary>
        /// Returns false; works in one direction only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
