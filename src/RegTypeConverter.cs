/*
 * Translates between a register type string and its list index using RegTypes.GetIndexByString and
 * RegTypes.GetStringByIndex.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;

namespace KIWIMonitor
{
    [ValueConversion(typeof(double), typeof(int))]
    public class RegTypeConverter : IValueConverter
    {
        public static RegTypeConverter Instance { get; private set; }

        static RegTypeConverter()
        {
            Instance = new RegTypeConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToString is called on value, so a null value throws NullReferenceException here; any
            // other object is matched by its text.
            int? index = RegTypes.GetIndexByString(value.ToString());
            // A string with no known index falls back to index 0.
            if (index == null)
            {
                index = 0;
            }
            return index.Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return RegTypes.GetStringByIndex((int)value);
        }
    }
}
