/*
 * Gives negated angles for a rotation index: 0, -90, -180 and -270 for indexes 0 to 3, and 0 for
 * any other value. Each result is the negative of RotateIndexToAngleConverter's angle for the same
 * index.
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
    public class RotateIndexToAngleConverterInverse : IValueConverter
    {
        public static RotateIndexToAngleConverterInverse Instance { get; private set; }

        static RotateIndexToAngleConverterInverse()
        {
            Instance = new RotateIndexToAngleConverterInverse();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((int)value == 0)
            {
                return 0;
            }
            else if ((int)value == 1)
            {
                return -90;
            }
            else if ((int)value == 2)
            {
                return -180;
            }
            else if ((int)value == 3)
            {
                return -270;
            }
            else
                return 0;
        }

        /// <summary>
        /// Works like the forward converter's reverse step: 0 maps to 0 and every other value maps
        /// to 1, so -270 from index 3 returns 1 rather than 3.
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
