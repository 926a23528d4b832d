/*
 * Maps a boolean to bold or normal font weight and back, exposing one shared converter through
 * Instance, set in the static constructor.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace KIWIMonitor
{
    [ValueConversion(typeof(bool), typeof(FontWeight))]
    public class BoolToFontWeightConverter: IValueConverter
    {
        public static BoolToFontWeightConverter Instance { get; private set; }

        static BoolToFontWeightConverter()
        {
            Instance = new BoolToFontWeightConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast needs a boxed bool; null or any other type throws instead of falling back
            // to Normal.
            return (bool)value ? FontWeights.Bold : FontWeights.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Every weight except Normal, SemiBold and Black included, converts back to true.
            return (FontWeight) value != FontWeights.Normal;
        }
    }
}
