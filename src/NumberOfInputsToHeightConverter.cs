/*
 * Sizes an element from its input count at 25 units per input, plus an optional offset passed as
 * the converter parameter, and recovers the count from a height.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace KIWIMonitor
{
    [ValueConversion(typeof(int), typeof(double))]
    public class NumberOfInputsToHeightConverter: IValueConverter
    {
        public static NumberOfInputsToHeightConverter Instance { get; private set; }

        static NumberOfInputsToHeightConverter()
        {
            Instance = new NumberOfInputsToHeightConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The offset applies only when the parameter is a boxed double; a string parameter
            // becomes null through as and is ignored. Example: 3 inputs with offset 10 give 3 * 25
            // + 10 = 85.
            double? delta = parameter as double?;
            double inputsHeight = (int) value * 25;
            if (delta != null) {
                inputsHeight += (double)delta;
            }
            return inputsHeight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? delta = parameter as double?;
            double inputsHeight = System.Convert.ToDouble(value);
            if (delta != null) {
                inputsHeight -= (double)delta;
            }
            // The offset is removed before dividing and the cast truncates: 85 with offset 10
            // gives 75 / 25 = 3, and 99 with no offset gives 3.96, cut to 3.
            return (int)(inputsHeight / 25);
        }        
    }
}
