/*
 * Maps an index to a WPF Orientation: 1 selects Vertical and any other integer selects Horizontal.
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
	public class IndexToOrientationConverter : IValueConverter
	{
        public static IndexToOrientationConverter Instance { get; private set; }

        static IndexToOrientationConverter()
        {
            Instance = new IndexToOrientationConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if((int)value == 1)
            {
                return Orientation.Vertical;
            }
            else
            {
                return Orientation.Horizontal;
            }
		}

        /// <summary>
        /// A boxed Orientation unboxes to its underlying int (Horizontal 0, Vertical 1), and this
        /// step collapses the value to 0 or 1. Vertical therefore returns index 1 and Horizontal
        /// returns 0, which matches what Convert took.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index;
            if ((int)value == 0) index = 0;
            else index = 1;
            return index;
        }
    }
}
