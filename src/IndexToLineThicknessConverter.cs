/*
 * Maps an integer index to a line thickness through the LineThickness helper and back, replacing a
 * missing lookup result with a fixed default in each direction; one shared Instance is created
 * statically.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.Helpers;

namespace KIWIMonitor
{
    [ValueConversion(typeof(int), typeof(double))]
    public class IndexToLineThicknessConverter: IValueConverter
    {
        public static IndexToLineThicknessConverter Instance { get; private set; }

        static IndexToLineThicknessConverter()
        {
            Instance = new IndexToLineThicknessConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? thickness = LineThickness.GetThicknessByIndex((int) value);
            if (thickness == null) {
                // An index with no thickness draws at 2, so the returned double? always holds a
                // value.
                thickness = 2;
            }
            return thickness;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int? index = LineThickness.GetIndexByThickness((double) value);
            if (index == null) {
                // A thickness absent from the table reads back as index 0 instead of leaving the
                // source unchanged.
                index = 0;
            }
            return index.Value;
        }        
    }
}
