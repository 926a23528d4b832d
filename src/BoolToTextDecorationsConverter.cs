/*
 * Shows a boolean as an underline decoration and reads it back by scanning the decoration
 * collection for an underline; one shared Instance is created statically.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace KIWIMonitor
{
    [ValueConversion(typeof(bool), typeof(TextDecorationCollection))]
    public class BoolToTextDecorationsConverter : IValueConverter
    {
        public static BoolToTextDecorationsConverter Instance { get; private set; }

        static BoolToTextDecorationsConverter()
        {
            Instance = new BoolToTextDecorationsConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A fresh collection is built on each call, so false yields an empty collection rather
            // than null and no two targets share one mutable collection.
            TextDecorationCollection textDecorations = new TextDecorationCollection();
            if ((bool) value) {
                textDecorations.Add(System.Windows.TextDecorations.Underline);
            }
            return textDecorations;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
           bool isUnderlined = false;
           // Stops at the first decoration whose location is Underline; an empty collection, or
           // one holding only strikethrough or overline, returns false.
           foreach (TextDecoration textDecoration in (TextDecorationCollection)value) {
               if (textDecoration.Location == TextDecorationLocation.Underline) {
                   isUnderlined = true;
                   break;
               }
           }
           return isUnderlined;
        }
    }
}
