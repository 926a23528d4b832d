/*
 * Converts an integer device id into the matching DeviceItem through the static
 * DevicesViewModel.GetDeviceItemByDevId lookup, and converts back by reading IdDev from the item.
 * It performs the same lookup as DevIdToDeviceItemConverter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;
using KIWIMonitor.StationElements;

namespace KIWIMonitor
{
    public class CommandIndexToCommandItemConverter : IValueConverter
    {
        public static CommandIndexToCommandItemConverter Instance { get; private set; }

        static CommandIndexToCommandItemConverter()
        {
            Instance = new CommandIndexToCommandItemConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DevicesViewModel.GetDeviceItemByDevId((int)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null item yields null through the ?. operator; a value that is not a DeviceItem
            // throws at the cast.
            return ((DeviceItem)value)?.IdDev;
        }
    }
}
