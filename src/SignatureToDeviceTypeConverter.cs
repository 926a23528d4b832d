/*
 * Resolves a string device signature to a SignatureItem through
 * DevicesViewModel.GetSignatureItemBySignature, and when converting back reads Signature from the
 * item.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using KIWIMonitor.ViewModels;
using KIWIMonitor.StationElements;

namespace KIWIMonitor
{
    [ValueConversion(typeof(double), typeof(int))]
    public class SignatureToDeviceTypeConverter : IValueConverter
    {
        public static SignatureToDeviceTypeConverter Instance { get; private set; }

        static SignatureToDeviceTypeConverter()
        {
            Instance = new SignatureToDeviceTypeConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string throws at the cast; a null string reaches the lookup
            // unchanged.
            return DevicesViewModel.GetSignatureItemBySignature((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((SignatureItem)value)?.Signature;
        }
    }
}
