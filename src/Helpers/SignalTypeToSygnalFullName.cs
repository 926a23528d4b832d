/*
 * Turns a signal-type name string into a display label for WPF bindings through one shared
 * converter instance; only one-way conversion is supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace KIWIMonitor.Helpers
{
    [ValueConversion(typeof(string), typeof(string))]
    public class SignalTypeToSygnalFullName : IValueConverter
    {
        static SignalTypeToSygnalFullName()
        {
            Instance = new SignalTypeToSygnalFullName();
        }

        /// <summary>
        /// Created once by the static constructor so bindings can share it.
        /// </summary>
        public static SignalTypeToSygnalFullName Instance {get; private set;}

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a string naming an enum member or its number; null, another type
            // or an unknown name throws here.
            var type = (SignalTypes.SignalType) Enum.Parse(typeof (SignalTypes.SignalType), (string) value);
            switch (type)
            {
                case SignalTypes.SignalType.Internal:
                    return "Internal";

                case SignalTypes.SignalType.BI:
                    return "Дискретные входы";

                case SignalTypes.SignalType.FLOS:
                    return "Логические выходные сигналы";

                case SignalTypes.SignalType.BFDOS:
                    return "Пусковые органы БФПО";

                case SignalTypes.SignalType.BIS:
                    return "Входные сигналы алгоритмов";

                case SignalTypes.SignalType.BOS:
                    return "Выходные сигналы алгоритмов";

                // Reached by numeric strings such as "99", which Enum.Parse accepts even with no
                // matching member.
                default:
                    throw new ArgumentOutOfRangeException("value", value, null);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
