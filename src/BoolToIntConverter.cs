/*
 * Turns a boolean into 1 or 0 and back, with one shared Instance created by the static
 * constructor.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace KIWIMonitor
{
    [ValueConversion(typeof(bool), typeof(int))]
    public class BoolToIntConverter: IValueConverter
    {
        public static BoolToIntConverter Instance { get; private set; }

        static BoolToIntConverter()
        {
            Instance = new BoolToIntConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? 1 : 0;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any nonzero integer, negative ones too, reads back as true; for example 5 and -1
            // both give true.
            return (int)value != 0;
        }
    }
}
