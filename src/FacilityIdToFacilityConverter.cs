/*
 * Turns a string facility id into its facility entry through
 * DevicesViewModel.GetFacilityItemByFacilityId, and when converting back reads facility.id from a
 * ResponseJsonResultItem.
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
    public class FacilityIdToFacilityConverter : IValueConverter
    {
        public static FacilityIdToFacilityConverter Instance { get; private set; }

        static FacilityIdToFacilityConverter()
        {
            Instance = new FacilityIdToFacilityConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DevicesViewModel.GetFacilityItemByFacilityId((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The ?. guards only the item itself: a non-null item whose facility is null throws
            // NullReferenceException here.
            return ((ResponseJsonResultItem)value)?.facility.id;
        }
    }
}
