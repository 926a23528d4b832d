/*
 * Maps a font size to its index in the FontSizes helper table and back; when the helper returns
 * null for an unknown entry, this converter substitutes a fixed default in each direction.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.Helpers;
 
namespace KIWIMonitor
{
    [ValueConversion(typeof(double), typeof(int))]
    public class FontSizeIndexConverter : IValueConverter
    {
        public static FontSizeIndexConverter Instance { get; private set; }

        static FontSizeIndexConverter()
        {
            Instance = new FontSizeIndexConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int? index = FontSizes.GetIndexBySize((double)value);
            // A size not found in the table gives index 0 instead of an empty result.
            if (index == null) {
                index = 0;
            }
            return index.Value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? size = FontSizes.GetSizeByIndex((int)value);
            if (size == null) {
                // An index without a matching size gives 1; the boxed double? then always holds a
                // value.
                size = 1;
            }
            return size;
        }        
    }
}
