/*
 * Picks a symbol image for a signal type: three types map to drawing resource keys, the drawing is
 * copied with unfilled shapes given the normal background brush, and the copy is wrapped in a
 * DrawingImage. Types without a symbol yield a null image, and values outside the listed cases
 * throw.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using static KIWIMonitor.Helpers.SignalTypes;

namespace KIWIMonitor
{
	[ValueConversion(typeof(SignalType), typeof(ImageSource))]
	public class SignalTypeToImageSourceConverter: IValueConverter
	{
		public static SignalTypeToImageSourceConverter Instance { get; private set; }
 
		static SignalTypeToImageSourceConverter()
		{
			Instance = new SignalTypeToImageSourceConverter();
		}
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string resourceKey = null;
			ImageSource imageSource = null;
			// BI, BFDOS and Internal each name a resource; FLOS, BIS and BOS leave the key null
			// and so return null. Any other value, such as an undefined integer cast to
			// SignalType, throws ArgumentOutOfRangeException.
			switch ((SignalType)value) {
				case SignalType.BI:
					resourceKey = "DigitalSignalSymbolDrawing";
					break;
				case SignalType.BFDOS:
					resourceKey = "FaultDetectorSignalSymbolDrawing";
					break;
				case SignalType.Internal:
					resourceKey = "InternalSignalSymbolDrawing";
					break;
				case SignalType.FLOS:
					break;
				case SignalType.BIS:
				case SignalType.BOS:
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, null);
			}
			if (resourceKey != null) {
				// The drawing is copied rather than used directly so the shared resource keeps its
				// own brushes.
				DrawingGroup resourceDrawing = (DrawingGroup)Application.Current.Resources[resourceKey];
				DrawingGroup newDrawing = ApplyPenAndBrushToDrawingGroup(resourceDrawing, (Brush)Application.Current.Resources["NormalFunctionalElementBackgroundBrush"]);
				imageSource = new DrawingImage(newDrawing);
			}
			return imageSource;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Rebuilds the drawing tree: nested groups are copied recursively, each geometry keeps its
		/// own fill or takes the given brush when it has none, and pens and geometries are shared
		/// with the source. Drawings of other kinds are skipped.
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
