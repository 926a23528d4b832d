/*
 * Turns an integer port-connection state into a fill brush, building a new SolidColorBrush on
 * every call. States 0, 1 and 2 give white, gray and lime, and any other integer keeps the red
 * default.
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
    public class AllPortsStateToBrushConverter : IValueConverter
    {
        public static AllPortsStateToBrushConverter Instance { get; private set; }

        static AllPortsStateToBrushConverter()
        {
            Instance = new AllPortsStateToBrushConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Red is the fallback, so a value such as 5 or -1 fails all three checks and stays
            // red.
            Brush brush = new SolidColorBrush(Colors.Red);
            if((int)value == 0)
            {
                brush = new SolidColorBrush(Colors.White);
            }
            if ((int)value == 1)
            {
                brush = new SolidColorBrush(Colors.Gray);
            }
            if ((int)value == 2)
            {
                brush = new SolidColorBrush(Colors.Lime);
            }
            return brush;
        }
        
        /// <summary>
        /// Returns false for any input; a brush is not mapped back to a state.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
