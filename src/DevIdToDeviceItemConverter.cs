/*
 * Maps an integer device id to its DeviceItem through DevicesViewModel.GetDeviceItemByDevId, and
 * maps a DeviceItem back to its IdDev, so the bound source holds only the id.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;
using KIWIMonitor.StationElements;

namespace KIWIMonitor
{
    [ValueConversion(typeof(int), typeof(DeviceItem))]
    public class DevIdToDeviceItemConverter : IValueConverter
    {
        public static DevIdToDeviceItemConverter Instance { get; private set; }

        static DevIdToDeviceItemConverter()
        {
            Instance = new DevIdToDeviceItemConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing requires a boxed int, so null or another numeric type throws
            // InvalidCastException.
            return DevicesViewModel.GetDeviceItemByDevId((int)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((DeviceItem)value)?.IdDev;
        }
    }
}
