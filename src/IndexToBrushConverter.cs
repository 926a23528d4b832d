/*
 * Maps an integer index to a brush through the Colors helper and back, with the shared Instance
 * created by the static constructor.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using KIWIMonitor.Helpers;

namespace KIWIMonitor
{
    [ValueConversion(typeof(int), typeof(Brush))]
    public class IndexToBrushConverter: IValueConverter
    {
        public static IndexToBrushConverter Instance { get; private set; }

        static IndexToBrushConverter()
        {
            Instance = new IndexToBrushConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
           // No fallback is applied in this direction; whatever the helper returns for the index
           // is passed on unchanged.
           return Helpers.Colors.GetBrushByIndex((int) value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A brush the helper cannot match to an index reads back as 0 rather than failing the
            // binding.
            int? index = Helpers.Colors.GetIndexByBrush((Brush)value);
            if (index == null)
            {
                index = 0;
            }
            return index.Value;
        }
    }
}
