/*
 * Shows a tick count as seconds at 0.004 s per tick and parses typed seconds back into ticks,
 * checking range and decimal places and reporting problems in message boxes.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using KIWIMonitor.Helpers;

namespace KIWIMonitor
{
    [ValueConversion(typeof(int), typeof(int))]
    public class TicksToSecondsConverter : IValueConverter
    {
        public static TicksToSecondsConverter Instance { get; private set; }

        public static readonly double TickDuration = 0.004;

        static TicksToSecondsConverter()
        {
            Instance = new TicksToSecondsConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null tick count stays null through the lifted multiplication; 250 ticks give 250 *
            // 0.004, roughly 1 second.
            int? countOfTicks = (int?)value;
            double? seconds = countOfTicks * TickDuration;
            return seconds;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string valueStr = value as string ;
            valueStr = Utils.ReplaceSeparator(valueStr);
			string separator = Utils.GetSeparator();
			try
			{
				double valueDouble = Double.Parse(Utils.ReplaceSeparator(valueStr));
                // The parameter string "min 0.01" raises the lower bound from 0 to 0.01;
                // out-of-range input shows a message and returns UnsetValue, so the source value
                // is not updated.
                if (parameter != null && parameter.ToString() == "min 0.01")
                {
                    if (valueDouble < 0.01 || valueDouble > 99.99)
                    {
                        MessageBox.Show("Значение уставки вне диапазона: 0.01 - 99.99");
                        return DependencyProperty.UnsetValue;
                    }
                }
                else
                {
                    if (valueDouble < 0 || valueDouble > 99.99)
                    {
                        MessageBox.Show("Значение уставки вне диапазона: 0.00 - 99.99");
                        return DependencyProperty.UnsetValue;
                    }
                }
                // Counts characters after the separator; with no separator IndexOf gives -1, so
                // the whole string is counted. More than two decimals are cut, for example 1.239
                // becomes 1.23, and the value is still stored after the warning.
                if (valueStr.Substring(valueStr.IndexOf(separator) + 1).Length > 2)
                {
                    valueDouble = Math.Floor(valueDouble * 100) / 100;
					MessageBox.Show("Количество разрядов после запятой не должно быть больше двух!");
				}
                // The cast truncates toward zero: 1.23 / 0.004 is about 307.5, giving 307 ticks.
                return (int)(valueDouble / TickDuration);                				
			}
			catch (FormatException )
			{
				// Text Double.Parse cannot read shows a message and returns UnsetValue; only
				// FormatException is caught here.
				MessageBox.Show("Неверный формат!");
                return DependencyProperty.UnsetValue;
			}
        }
    }
}
