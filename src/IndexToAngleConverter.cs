/*
 * Maps an orientation index to a rotation angle in degrees: index 1 gives -90 and every other
 * integer gives 0. ConvertBack does not invert angles; it maps 0 to index 0 and any other integer,
 * such as -90, to index 1. The round trip therefore holds for indexes 0 and 1.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;

namespace KIWIMonitor
{
    [ValueConversion(typeof(int), typeof(int))]
    public class IndexToAngleConverter : IValueConverter
    {
        public static IndexToAngleConverter Instance { get; private set; }

        static IndexToAngleConverter()
        {
            Instance = new IndexToAngleConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((int)value == 1)
            {
                return -90;
            }
            else
            {
                return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index;
            if ((int)value == 0) index = 0;
            else index = 1;
            return index;
        }
    }
}
