/*
 * Turns a rotation index from 0 to 3 into angles of 0, 90, 180 and 270 degrees, a quarter turn per
 * step, and returns 0 for any other index.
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
    public class RotateIndexToAngleConverter : IValueConverter
    {
        public static RotateIndexToAngleConverter Instance { get; private set; }

        static RotateIndexToAngleConverter()
        {
            Instance = new RotateIndexToAngleConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((int)value == 0)
            {
                return 0;
            }
            else if ((int)value == 1)
            {
                return 90;
            }
            else if ((int)value == 2)
            {
                return 180;
            }
            else if ((int)value == 3)
            {
                return 270;
            }
            else
                return 0;
        }

        /// <summary>
        /// Does not recover the index from an angle: 0 returns 0 and any other angle returns 1, so
        /// a 180 rotation (index 2) comes back as 1. Only indexes 0 and 1 survive a round trip.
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
