/*
 * Looks up a diagram by its string id through the static DiagramViewModel.GetDiagItemByDiagId, and
 * returns the diagram's Id when converting back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;

namespace KIWIMonitor
{
    [ValueConversion(typeof(int), typeof(int))]
    public class DiagIdToDiagConverter : IValueConverter
    {
        public static DiagIdToDiagConverter Instance { get; private set; }

        static DiagIdToDiagConverter()
        {
            Instance = new DiagIdToDiagConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null id is passed to the lookup as null instead of being rejected here; a value
            // that is not a string throws at the cast.
            return DiagramViewModel.GetDiagItemByDiagId((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null diagram returns null.
            return ((DiagramViewModel)value)?.Id;
        }
    }
}
