/*
 * Maps an integer index to a dash pattern, a DoubleCollection from the DashStyles helper, and
 * back; one shared Instance is created by the static constructor.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using KIWIMonitor.Helpers;

namespace KIWIMonitor
{
    [ValueConversion(typeof(int), typeof(DoubleCollection))]
    public class IndexToDashStyleConverter: IValueConverter
    {
        public static IndexToDashStyleConverter Instance { get; private set; }

        static IndexToDashStyleConverter()
        {
            Instance = new IndexToDashStyleConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // No fallback wraps this direction, so the helper's result for the index goes to the
            // target unchanged.
            return Helpers.DashStyles.GetDashStyleByIndex((int)value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A pattern the helper cannot match reads back as index 0.
            int? index = Helpers.DashStyles.GetIndexByDashStyle((DoubleCollection)value);
            if (index == null)
            {
                index = 0;
            }
            return index.Value;
        }
    }
}
