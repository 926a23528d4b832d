using System;
using System.Globalization;
using System.Windows.Data;

namespace KIWIMonitor.Converters
{
    /// <summary>
    /// Reason of an archive record (journal.Reason) as text: 0 periodic, 1 aperture; any other
    /// value gives null.
    /// </summary>
    [ValueConversion(typeof(int), typeof(string))]
    public class ArchReasonIndexToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as int?)
            {
                case 0: return "Периодическая";
                case 1: return "Апертурная";
                default: return null;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only.
            return null;
        }
    }
}
