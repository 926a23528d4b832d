/*
 * Maps a boolean to italic or normal font style for WPF bindings and back; one shared Instance is
 * built by the static constructor so bindings can reuse a single converter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace KIWIMonitor
{
    [ValueConversion(typeof(bool), typeof(FontStyle))]
    public class BoolToFontStyleConverter : IValueConverter
    {
        public static BoolToFontStyleConverter Instance { get; private set; }

        static BoolToFontStyleConverter()
        {
            Instance = new BoolToFontStyleConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? FontStyles.Italic : FontStyles.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any style other than Normal, Oblique as well as Italic, reads back as true; a null
            // or non-FontStyle value throws on the cast.
            return (FontStyle) value != FontStyles.Normal;
        }
  }
}
