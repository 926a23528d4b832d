/*
 * Shows an element only when its boolean is true and collapses it otherwise, with ConvertBack
 * reversing the mapping; one shared Instance is created statically.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace KIWIMonitor
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class IsInverseOutputToVisibilityConverter: IValueConverter
    {
        public static IsInverseOutputToVisibilityConverter Instance { get; private set; }

        static IsInverseOutputToVisibilityConverter()
        {
            Instance = new IsInverseOutputToVisibilityConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool) value ? Visibility.Visible : Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible reads back as true; both Hidden and Collapsed give false.
            return (Visibility) value == Visibility.Visible;
        }        
    }
}
