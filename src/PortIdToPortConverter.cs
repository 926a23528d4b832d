/*
 * Maps an integer port id to its port item with DevicesViewModel.GetPortItemByPortId. Converting
 * back returns the item's Group, not an id, so a two-way binding writes Group into the source.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;
using KIWIMonitor.StationElements;

namespace KIWIMonitor
{
    [ValueConversion(typeof(int), typeof(int))]
    public class PortIdToPortConverter : IValueConverter
    {
        public static PortIdToPortConverter Instance { get; private set; }

        static PortIdToPortConverter()
        {
            Instance = new PortIdToPortConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DevicesViewModel.GetPortItemByPortId((int)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null item gives null; a value that is not a PortItem throws at the cast.
            return ((PortItem)value)?.Group;
        }
    }
}
