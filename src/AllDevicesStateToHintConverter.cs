/*
 * Maps an integer connection state for all devices to a Russian tooltip text: 0 means contact with
 * every device is lost, 1 means contact with some devices is lost, and 2 means every device is
 * connected. Any other integer gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;

namespace KIWIMonitor
{
    [ValueConversion(typeof(int), typeof(string))]
    public class AllDevicesStateToHintConverter : IValueConverter
    {
        /// <summary>
        /// Set once by the static constructor before the type is first used; the private setter
        /// keeps other code from replacing it.
        /// </summary>
        public static AllDevicesStateToHintConverter Instance { get; private set; }

        static AllDevicesStateToHintConverter()
        {
            Instance = new AllDevicesStateToHintConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String hint = "";
            if ((int)value == 0)
            {
                hint = "Потеря связи со всеми устройствами";
            }
            if ((int)value == 1)
            {
                hint = "Потеря связи с частью устройств";
            }
            if ((int)value == 2)
            {
                hint = "Есть связь со всеми устройтсвами";
            }
            return hint;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns false for any input, so the text is never mapped back to a state.
            return false;
        }
    }
}
