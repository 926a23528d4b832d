/*
 * Turns a resource key into an image: it looks the key up as a DrawingGroup, builds a copy whose
 * unfilled shapes get the normal element background brush, and wraps the copy in a DrawingImage.
 * The copy is rebuilt on every conversion, leaving the resource itself unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace KIWIMonitor
{
    [ValueConversion(typeof(string), typeof(ImageSource))]
    public class DrawingResourceNameConverter: IValueConverter
    {
        public static DrawingResourceNameConverter Instance { get; private set; }
 
        static DrawingResourceNameConverter()
        {
            Instance = new DrawingResourceNameConverter();
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // FindResource throws if the key is absent; a null value throws on ToString, and a
            // resource that is not a DrawingGroup throws on the cast.
            DrawingGroup resourceDrawing = (DrawingGroup)Application.Current.FindResource(value.ToString());           
            DrawingGroup newDrawing = ApplyPenAndBrushToDrawingGroup(resourceDrawing, (Brush)Application.Current.Resources["NormalFunctionalElementBackgroundBrush"]);
            return new DrawingImage(newDrawing);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Copies the tree recursively: nested groups go through this same method, each geometry
        /// keeps its own fill or takes the given brush when it has none, and pens and geometries
        /// are shared with the source. Other drawing kinds are dropped.
        /// </summary>
        private DrawingGroup ApplyPenAndBrushToDrawingGroup(DrawingGroup drawingGroup, Brush brush)
        {
            DrawingGroup newDrawingGroup = new DrawingGroup();
            foreach (Drawing drawing in drawingGroup.Children) {
                if (drawing is DrawingGroup group) {
                    newDrawingGroup.Children.Add(ApplyPenAndBrushToDrawingGroup(group, brush));
                    continue;
                }
                if (drawing is GeometryDrawing geometryDrawing) {
                    Brush newBrush = geometryDrawing.Brush == null ? brush : geometryDrawing.Brush;
                    newDrawingGroup.Children.Add(new GeometryDrawing(newBrush, geometryDrawing.Pen, geometryDrawing.Geometry));
                }
            }
            return newDrawingGroup;
        }
    }
}
