/*
 * Finds equipment by string id through DevicesViewModel.GetThingItemByThingId, and converting back
 * reads id from a ResponseJsonEquipmentsResultItem.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;
using KIWIMonitor.StationElements;
using KIWIMonitor.Models;

namespace KIWIMonitor
{
    public class ThingIdToThingConverter : IValueConverter
    {
        public static ThingIdToThingConverter Instance { get; private set; }

        static ThingIdToThingConverter()
        {
            Instance = new ThingIdToThingConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DevicesViewModel.GetThingItemByThingId((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null item yields null; a value of another type throws at the cast.
            return ((ResponseJsonEquipmentsResultItem)value)?.id;
        }
    }
}
