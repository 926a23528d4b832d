/*
 * A value converter whose Convert ignores all of its arguments and always returns Colors.Red,
 * while ConvertBack throws NotSupportedException, so the converter works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace KIWIMonitor.Controls
{
    public class HsvToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Colors.Red;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
