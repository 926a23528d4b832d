/*
 * Colours an object by an integer status code: 0 gives white, 1 gray, 2 red, 3 yellow and 4 lime.
 * A new brush is built on every call.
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
    public class ObjectStatusToBrushConverter : IValueConverter
    {
        public static ObjectStatusToBrushConverter Instance { get; private set; }

        static ObjectStatusToBrushConverter()
        {
            Instance = new ObjectStatusToBrushConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Gray is the fallback for codes outside 0 to 4. Each check is a separate if with no
            // else, so the cast runs five times, but only the one equal code replaces the default.
            Brush br = new SolidColorBrush(Colors.Gray);
            if ((int)value == 0) br = new SolidColorBrush(Colors.White);
            if ((int)value == 1) br = new SolidColorBrush(Colors.Gray);
            if ((int)value == 2) br = new SolidColorBrush(Colors.Red);
            if ((int)value == 3) br = new SolidColorBrush(Colors.Yellow);
            if ((int)value == 4) br = new SolidColorBrush(Colors.Lime);
            return br;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
