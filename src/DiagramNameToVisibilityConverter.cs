/*
 * Hides an element when its diagram name is missing: a null or empty string gives Collapsed and
 * any other string Visible; the shared Instance is created statically.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace KIWIMonitor
{
    [ValueConversion(typeof(string), typeof(Visibility))]
    public class DiagramNameToVisibilityConverter: IValueConverter
    {
        public static DiagramNameToVisibilityConverter Instance { get; private set; }

        static DiagramNameToVisibilityConverter()
        {
            Instance = new DiagramNameToVisibilityConverter();
        }
        public object Convert(object value,Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Visible;
            // A name of only spaces is neither null nor empty, so it counts as present and stays
            // Visible; Collapsed rather than Hidden also frees the layout space.
            if (String.IsNullOrEmpty((string)value))
            {
                visibility = Visibility.Collapsed;
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new NotImplementedException();
        }
    }
}
