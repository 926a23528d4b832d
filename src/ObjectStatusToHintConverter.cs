/*
 * Produces the Russian tooltip text for an integer object status from 0 to 4: loss of all devices,
 * loss of some devices, an alarm signal raised on a device, a warning signal raised on a device,
 * and everything in order. Any other code gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;

namespace KIWIMonitor
{
    [ValueConversion(typeof(int), typeof(string))]
    public class ObjectStatusToHintConverter : IValueConverter
    {
        public static ObjectStatusToHintConverter Instance { get; private set; }

        static ObjectStatusToHintConverter()
        {
            Instance = new ObjectStatusToHintConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string hint = "";
            if ((int)value == 0) hint = "Потеря связи со всеми устройствами";
            if ((int)value == 1) hint = "Потеря связи с частью устройств";
            if ((int)value == 2) hint = "Есть срабатывание аварийной сигнализации на устройстве";
            if ((int)value == 3) hint = "Есть срабатывание предупредительной сигнализации на устройстве";
            if ((int)value == 4) hint = "Все в порядке";
            return hint;
        }

        /// <summary>
        /// Returns false; the text is never converted back to a code.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
