/*
 * Resolves a string diagram id to a diagram item through
 * DeviceViewModel.GetDiagramItemByDiagramId, and reads Id from a DiagramViewModel when converting
 * back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;

namespace KIWIMonitor
{
    [ValueConversion(typeof(int), typeof(DeviceViewModel))]
    public class DiagramIdToItemConverter : IValueConverter
    {
        public static DiagramIdToItemConverter Instance { get; private set; }

        static DiagramIdToItemConverter()
        {
            Instance = new DiagramIdToItemConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null id returns null directly, so the lookup is called only with a non-null value;
            // a value that is not a string still throws at the cast.
            if (value != null)
                return DeviceViewModel.GetDiagramItemByDiagramId((string)value);
            else
                return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((DiagramViewModel)value)?.Id;
        }
    }
}
