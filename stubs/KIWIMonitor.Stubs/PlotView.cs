// Stand-in for OxyPlot.Wpf's PlotView (the WPF renderer of OxyPlot, not served here).
// A plain control that shows its OxyPlot.Core PlotModel: every line series drawn as a polyline
// scaled to the control, in the series' colour. Axes, legends and tracker are not drawn.
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Series;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : FrameworkElement, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView),
            new PropertyMetadata(null, (d, e) => ((PlotView)d).OnModelChanged((PlotModel)e.OldValue)));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        private void OnModelChanged(PlotModel old)
        {
            ((IPlotModel)old)?.AttachPlotView(null);
            ((IPlotModel)Model)?.AttachPlotView(this);
            InvalidatePlot(true);
        }

        public void InvalidatePlot(bool updateData = true)
        {
            if (Model != null) ((IPlotModel)Model).Update(updateData);
            Dispatcher.BeginInvoke(new System.Action(InvalidateVisual));
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.White, null, new Rect(RenderSize));
            var lines = Model?.Series.OfType<LineSeries>().Where(s => s.IsVisible && s.Points.Count > 0).ToList();
            if (lines == null || lines.Count == 0) return;
            var pts = lines.SelectMany(s => s.Points).ToList();
            double x0 = pts.Min(p => p.X), x1 = pts.Max(p => p.X), y0 = pts.Min(p => p.Y), y1 = pts.Max(p => p.Y);
            // All visible line series share one scale that fits their combined points to the whole
            // control, with no margins, and a flat range counts as span 1; OxyPlot instead scales
            // by the model's axes and their ranges.
            double sx = ActualWidth / (x1 > x0 ? x1 - x0 : 1), sy = ActualHeight / (y1 > y0 ? y1 - y0 : 1);
            foreach (var s in lines)
            {
                var c = s.ActualColor;
                var pen = new Pen(new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B)), 1);
                for (int i = 1; i < s.Points.Count; i++)
                    dc.DrawLine(pen, new Point((s.Points[i - 1].X - x0) * sx, ActualHeight - (s.Points[i - 1].Y - y0) * sy),
                                     new Point((s.Points[i].X - x0) * sx, ActualHeight - (s.Points[i].Y - y0) * sy));
            }
        }

        // IPlotView: what PlotModel calls back; the stand-in has no controller, tracker or zoom box.
        public Model ActualModel => Model;
        PlotModel IPlotView.ActualModel => Model;
        public IController ActualController => null;
        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);
        public void HideTracker() { }
        public void HideZoomRectangle() { }
        public void SetCursorType(CursorType cursorType) { }
        public void ShowTracker(TrackerHitResult trackerHitResult) { }
        public void ShowZoomRectangle(OxyRect rectangle) { }
        public void SetClipboardText(string text) => Clipboard.SetText(text);
    }
}
