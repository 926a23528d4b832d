/*
 * A zoom control that ties a ScrollViewer and a DiagramCanvas to a navigator (a thumb on a mini
 * canvas), a slider, and minus, plus and fit buttons. OnApplyTemplate finds the template parts,
 * wires their events and creates the ScaleTransform used as the canvas LayoutTransform. Every zoom
 * path sets the slider value, and the ValueChanged handler alone multiplies the transform by the
 * new/old ratio, shifts the scroll offsets and stores the value as the diagram's Scale. Canvas
 * layout updates reposition the navigator thumb, and dragging the thumb scrolls the viewer.
 */
using KIWIMonitor.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;

namespace KIWIMonitor.Controls
{
    [TemplatePart(Name = "PART_ZoomThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_ZoomCanvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_ZoomSlider", Type = typeof(Slider))]
    [TemplatePart(Name = "PART_ZoomButtonMinus", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ZoomButtonPlus", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ZoomButtonFull", Type = typeof(Button))]
    internal class ZoomBox : Control
    {

        /// <summary>
        /// These template parts are filled in by OnApplyTemplate and stay null if it returns early
        /// because no ScrollViewer is set.
        /// </summary>
        private Thumb zoomThumb = null;
        private Canvas zoomCanvas = null;
        public Slider zoomSlider = null;
        private Button zoomButtonFull = null;
        private Button zoomButtonMinus = null;
        private Button zoomButtonPlus = null;
        /// <summary>
        /// A single transform is shared with the canvas as its LayoutTransform. ScaleX, ScaleY and
        /// all handlers that use it need OnApplyTemplate to have created it first.
        /// </summary>
        private ScaleTransform scaleTransform = null;

        public double ScaleX { get { return scaleTransform.ScaleX; } }
        public double ScaleY { get { return scaleTransform.ScaleY; } }

        public ScrollViewer ScrollViewer
        {
            get { return (ScrollViewer)GetValue(ScrollViewerProperty); }
            set { SetValue(ScrollViewerProperty, value); }
        }

        public DiagramCanvas EditorCanvas
        {
            get { return (DiagramCanvas)GetValue(EditorCanvasProperty); }
            set { SetValue(EditorCanvasProperty, value); }
        }

        /// <summary>
        /// When set, slider changes write Scale to this diagram; otherwise they write it to the
        /// main window's CurrentDiagram.
        /// </summary>
        public DiagramViewModel CurrentDiagram;

        public static readonly DependencyProperty ScrollViewerProperty =
            DependencyProperty.Register("ScrollViewer", typeof(ScrollViewer), typeof(ZoomBox));
        /// <summary>
        /// The change callback moves the canvas event handlers whenever a different canvas is
        /// bound.
        /// </summary>
        public static readonly DependencyProperty EditorCanvasProperty =
            DependencyProperty.Register("EditorCanvas", typeof(DiagramCanvas), typeof(ZoomBox),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnEditorCanvasChanged)));

        private static void OnEditorCanvasChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomBox ZoomBox = (ZoomBox)d;
            DiagramCanvas oldEditorCanvas = (DiagramCanvas)e.OldValue;
            DiagramCanvas newEditorCanvas = ZoomBox.EditorCanvas;
            ZoomBox.OnEditorCanvasChanged(oldEditorCanvas, newEditorCanvas);
        }
        /// <summary>
        /// Unhooking the old canvas ensures that only the current canvas drives the navigator and
        /// the wheel zoom. The new canvas gets the shared transform, which is still null before the
        /// template is applied; OnApplyTemplate assigns it again in that case.
        /// </summary>
        protected virtual void OnEditorCanvasChanged(DiagramCanvas oldEditorCanvas, DiagramCanvas newEditorCanvas)
        {
            if (oldEditorCanvas != null)
            {
                oldEditorCanvas.LayoutUpdated -= EditorCanvas_LayoutUpdated;
                oldEditorCanvas.MouseWheel -= EditorCanvas_MouseWheel;
            }
            if (newEditorCanvas != null)
            {
                newEditorCanvas.LayoutUpdated += EditorCanvas_LayoutUpdated;
                newEditorCanvas.MouseWheel += EditorCanvas_MouseWheel;
                newEditorCanvas.LayoutTransform = scaleTransform;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Without a ScrollViewer nothing is wired and scaleTransform stays null, which is why
            // the layout handler checks for it.
            if (ScrollViewer == null) return;

            // the zoom region rectangle
            zoomThumb = Template.FindName("PART_ZoomThumb", this) as Thumb;
            // Each part that cannot be found throws, so a template must supply all six.
            if (zoomThumb == null) throw new Exception("PART_ZoomThumb template is missing!");

            // zoom scale canvas
            zoomCanvas = Template.FindName("PART_ZoomCanvas", this) as Canvas;
            if (zoomCanvas == null) throw new Exception("PART_ZoomCanvas template is missing!");

            // zoom slider
            zoomSlider = Template.FindName("PART_ZoomSlider", this) as Slider;
            if (zoomSlider == null) throw new Exception("PART_ZoomSlider template is missing!");

            // zoom minus
            zoomButtonMinus = Template.FindName("PART_ZoomButtonMinus", this) as Button;
            if (zoomButtonMinus == null) throw new Exception("PART_ZoomButtonMinus template is missing!");

            // zoom plus
            zoomButtonPlus = Template.FindName("PART_ZoomButtonPlus", this) as Button;
            if (zoomButtonPlus == null) throw new Exception("PART_ZoomButtonPlus template is missing!");

            // zoom full
            zoomButtonFull = Template.FindName("PART_ZoomButtonFull", this) as Button;
            if (zoomButtonFull == null) throw new Exception("PART_ZoomButtonFull template is missing!");


            // binds events
            zoomButtonFull.Click += ClickFull;
            zoomButtonMinus.Click += ClickMinus;
            zoomButtonPlus.Click += ClickPlus;
            zoomThumb.DragDelta += Thumb_DragDelta;
            zoomSlider.ValueChanged += ZoomSlider_ValueChanged;
            zoomSlider.MouseUp += ZoomSlider_MouseUp;

            scaleTransform = new ScaleTransform();
            if (EditorCanvas != null)
                EditorCanvas.LayoutTransform = scaleTransform;
            
            // Setting the slider from the stored diagram scale raises ValueChanged, which applies
            // the ratio to the transform. The write back then stores the value truncated to int.
            if (((MainWindow)Application.Current.MainWindow).CurrentDiagram != null)
            {
                zoomSlider.Value = ((MainWindow)Application.Current.MainWindow).CurrentDiagram.Scale;
                ((MainWindow)Application.Current.MainWindow).CurrentDiagram.Scale = (int)zoomSlider.Value;
            }
        }

        /// <summary>
        /// Полный размер
        /// </summary>
        private void ClickFull(object sender, System.EventArgs e)
        {
            var editorCanvas = ((MainWindow)Application.Current.MainWindow).CurrentEditor.DiagramEditorZoomBox.EditorCanvas;
            System.Windows.Size currHolstSize = editorCanvas.CalcHolstSize();

            // Each fit factor is viewport size divided by extent, multiplied by the current slider
            // value and floored to a multiple of 5. Example: slider 100 with viewport 800 and
            // extent 1000 gives 0.8, so 80. The smaller of the two axes wins so that the whole
            // extent fits.
            double widthFit = ScrollViewer.ViewportWidth / ScrollViewer.ExtentWidth;
            double heightFit = ScrollViewer.ViewportHeight / ScrollViewer.ExtentHeight;
            widthFit = Math.Floor(zoomSlider.Value * widthFit / 5) * 5;
            heightFit = Math.Floor(zoomSlider.Value * heightFit / 5) * 5;

            var ratio = Math.Min(widthFit, heightFit);
            zoomSlider.Value = (int)ratio;
            ((MainWindow)Application.Current.MainWindow).CurrentDiagram.Scale = (int)ratio;
        }

        /// <summary>
        /// Минус
        /// </summary>
        private void ClickMinus(object sender, System.EventArgs e)
        {
            // This steps down by 10 and snaps to a multiple of 10 using integer division. For
            // example, 100 gives 95/10*10 = 90, and 87 gives 82/10*10 = 80.
            zoomSlider.Value = ((int)(zoomSlider.Value - 10 + 5) / 10) * 10;
            ((MainWindow)Application.Current.MainWindow).CurrentDiagram.Scale = (int)zoomSlider.Value;
        }

        /// <summary>
        /// Плюс
        /// </summary>
        private void ClickPlus(object sender, System.EventArgs e)
        {
            // Same snapping upward: 100 gives 115/10*10 = 110, and 87 gives 102/10*10 = 100.
            zoomSlider.Value = ((int)(zoomSlider.Value + 10 + 5) / 10) * 10;
            ((MainWindow)Application.Current.MainWindow).CurrentDiagram.Scale = (int)zoomSlider.Value;
        }


        private void ZoomSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            // The DataContext must be a DiagramViewModel. Its CurrentPointZ is the zoom anchor,
            // and xw and yw are that point's position within the viewport.
            DiagramViewModel dvm = DataContext as DiagramViewModel;
            var pvz = dvm.CurrentPointZ;

            double scalex = scaleTransform.ScaleX;
            double scaley = scaleTransform.ScaleY;

            // The transform is multiplied by new/old, so successive changes compound. For example,
            // 100 to 110 scales by 1.1.
            var ratio = e.NewValue / e.OldValue;
            double xOffset = 0;
            double yOffset = 0;
            double newxOffset = 0;
            double newyOffset = 0;

            var xw = pvz.X * scalex - ScrollViewer.HorizontalOffset;
            var yw = pvz.Y * scaley - ScrollViewer.VerticalOffset;

            xOffset = xw;
            yOffset = yw;


            newyOffset = ((ScrollViewer.VerticalOffset + yOffset) * ratio) - yOffset;
            // This keeps the anchor fixed on screen. With X 200, scale 1, offset 50 and ratio 2,
            // xw is 150 and the new offset is 250, so the point still sits at 400 - 250 = 150.
            newxOffset = ((ScrollViewer.HorizontalOffset + xOffset) * ratio) - xOffset;

            ScrollViewer.ScrollToHorizontalOffset(newxOffset);
            ScrollViewer.ScrollToVerticalOffset(newyOffset);

            // scale
            scaleTransform.ScaleX *= ratio;
            scaleTransform.ScaleY *= ratio;
            if (CurrentDiagram != null)
                CurrentDiagram.Scale = (int)e.NewValue;
            else
                ((MainWindow)Application.Current.MainWindow).CurrentDiagram.Scale = (int)e.NewValue;
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double scale, xOffset, yOffset;
            InvalidateScale(out scale, out xOffset, out yOffset);
            // Thumb movement is in mini-canvas units, and dividing by the mini scale converts it
            // to content offset. At scale 0.1, a 5 px drag scrolls 50 px.
            ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset + (e.HorizontalChange / scale));
            ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset + (e.VerticalChange / scale));
        }

        private void EditorCanvas_LayoutUpdated(object sender, EventArgs e)
        {
            if (scaleTransform == null) return;
            double scale, xOffset, yOffset;
            InvalidateScale(out scale, out xOffset, out yOffset);
            // The thumb outlines the visible viewport: its size is the viewport times the mini
            // scale, and its position adds the centring offset to the scaled scroll offset.
            zoomThumb.Width = ScrollViewer.ViewportWidth * scale;
            zoomThumb.Height = ScrollViewer.ViewportHeight * scale;
            Canvas.SetLeft(zoomThumb, xOffset + (ScrollViewer.HorizontalOffset * scale));
            Canvas.SetTop(zoomThumb, yOffset + (ScrollViewer.VerticalOffset * scale));
        }

        /// <summary>
        /// Преобразуем прокрутку в число для кратности 10
        /// </summary>
        private void EditorCanvas_MouseWheel(object sender, EventArgs e)
        {
            MouseWheelEventArgs wheelArgs = (MouseWheelEventArgs)e;
            // A Delta of 120 adds 12 before snapping to tens, so 100 becomes (100+12+5)/10*10 =
            // 110. A following -120 gives 103/10*10 = 100, so an up-then-down pair returns to the
            // starting value.
            zoomSlider.Value = ((int)(zoomSlider.Value + (wheelArgs.Delta/10) + 5) / 10) * 10;
            ((MainWindow)Application.Current.MainWindow).CurrentDiagram.Scale = (int)zoomSlider.Value;
        }

        private void InvalidateScale(out double scale, out double xOffset, out double yOffset)
        {
            // The scaled canvas is fitted into the mini canvas: scale is the smaller axis ratio,
            // and the offsets centre the result. For a 2000×1000 canvas at scale 1 in a 200×200
            // area, scale is 0.1, xOffset 0 and yOffset 50.
            double canvasWidth = EditorCanvas.ActualWidth * scaleTransform.ScaleX;
            double canvasHeight = EditorCanvas.ActualHeight * scaleTransform.ScaleY;
            double availableWidth = zoomCanvas.ActualWidth;
            double availableHeight = zoomCanvas.ActualHeight;
            double scaleX = availableWidth / canvasWidth;
            double scaleY = availableHeight / canvasHeight;
            scale = scaleX < scaleY ? scaleX : scaleY;
            xOffset = (availableWidth - (scale * canvasWidth)) / 2;
            yOffset = (availableHeight - (scale * canvasHeight)) / 2;
        }

    }
}
