/*
 * Converts a font name to a FontFamily and back through its Source, with one shared Instance made
 * by the static constructor.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace KIWIMonitor
{
    [ValueConversion(typeof(string), typeof(FontFamily))]
    public class FontNameToFontFamilyConverter: IValueConverter
    {
        public static FontNameToFontFamilyConverter Instance { get; private set; }

        static FontNameToFontFamilyConverter()
        {
            Instance = new FontNameToFontFamilyConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A new FontFamily is built on every call from the bound name.
            return new FontFamily((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Source returns the name the family was created from, so a round trip gives back the
            // original string.
            return ((FontFamily)value).Source;
        }
    }
}
