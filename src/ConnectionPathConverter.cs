/*
 * Copies a list of connection points into a WPF PointCollection for drawing a path; the shared
 * Instance is created by the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace KIWIMonitor
{
    [ValueConversion(typeof(List<Point>), typeof(PathSegmentCollection))]
    public class ConnectionPathConverter: IValueConverter
    {
        public static ConnectionPathConverter Instance { get; private set; }

        static ConnectionPathConverter()
        {
            Instance = new ConnectionPathConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<Point> points = (List<Point>) value;
            var pathPoints = new PointCollection();
            // Points are added in list order, so the drawn path follows the list; an empty list
            // gives an empty collection and a null list throws.
            foreach (var point in points)
            {
                pathPoints.Add(point);
            }
            return pathPoints;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
