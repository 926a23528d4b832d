/*
 * Reflects a double about 360 in both directions, so Convert and ConvertBack compute the same
 * thing: 90 becomes 270 and 270 becomes 90.
 */
using System;
using System.Windows.Data;

namespace KIWIMonitor.Controls
{
    public class InvertDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws for null or for any value that is not a boxed double, such
            // as a boxed int.
            return 360.0 - (double)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 360.0 - (double)value;
        }
    }
}
