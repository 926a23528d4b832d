/*
 * Picks a brush for an integer port status through an else-if chain: 2 gives lime, 0 gives white,
 * and 1 or any other value gives gray.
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
    [ValueConversion(typeof(int), typeof(Brush))]
    public class PortStatusToBrushConverter : IValueConverter
    {
        public static PortStatusToBrushConverter Instance { get; private set; }

        static PortStatusToBrushConverter()
        {
            Instance = new PortStatusToBrushConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Gray is the starting fallback, so status 1 and unknown codes look the same; for
            // example, 7 skips every branch and stays gray.
            Brush br = new SolidColorBrush(Colors.Gray);
            if ((int)value == 2) br = new SolidColorBrush(Colors.Lime);
            else if ((int)value == 1) br = new SolidColorBrush(Colors.Gray);
            else if ((int)value == 0) br = new SolidColorBrush(Colors.White);
            return br;
        }

        /// <summary>
        /// Returns false; there is no reverse mapping.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
