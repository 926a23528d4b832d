/*
 * Translates between a size value and its index in BOSSizes, falling back to index 0 or size 1
 * when a lookup gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;

namespace KIWIMonitor
{
    [ValueConversion(typeof(double), typeof(int))]
    public class SizeIndexConverter : IValueConverter
    {
        public static SizeIndexConverter Instance { get; private set; }

        static SizeIndexConverter()
        {
            Instance = new SizeIndexConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int? index = BOSSizes.GetIndexBySize((int)System.Convert.ToDouble(value, culture));
            if (index == null)
            {
                index = 0;
            }
            return index.Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? size = BOSSizes.GetSizeByIndex((int)value);
            if (size == null)
            {
                // An unknown index yields size 1; a non-null double? boxes as a plain double.
                size = 1;
            }
            return size;
        }
    }
}
