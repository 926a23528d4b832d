/*
 * Chooses an opaque background brush from a boolean connection flag: true gives a light green and
 * false gives a light gray, and a new brush is built on each call.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;
using System.Windows.Media;

namespace KIWIMonitor
{
    [ValueConversion(typeof(bool), typeof(Brush))]
    public class ConnectedToBrushConverter : IValueConverter
    {
        public static ConnectedToBrushConverter Instance { get; private set; }

        static ConnectedToBrushConverter()
        {
            Instance = new ConnectedToBrushConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ARGB 255,216,216,216 is a neutral light gray; the true branch raises only green to
            // 254, which gives 216,254,216.
            Brush brush = new SolidColorBrush(Color.FromArgb(255, 216, 216, 216));
            if ((bool)value)
            {
                brush = new SolidColorBrush(Color.FromArgb(255, 216, 254, 216));
            }
            return brush;
        }
        
        /// <summary>
        /// Returns false; the brush is not converted back to a flag.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
