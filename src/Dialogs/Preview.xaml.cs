/*
 * Previews and prints a diagram canvas: the preview and the printed page both paint the live
 * canvas through a VisualBrush, and printing scales the given canvas size to the printer's
 * printable area.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace KIWIMonitor.Dialogs
{
    /// <summary>
    /// Shows the diagram canvas (size: its render size) and prints it fitted to the page.
    /// </summary>
    public partial class Preview : Window
    {
        private readonly Canvas canvas;
        private readonly Size size;

        public Preview(Canvas canvas, Size size)
        {
            InitializeComponent();
            this.canvas = canvas;
            this.size = size;
            Owner = Application.Current.MainWindow;
            PreviewRect.Fill = new VisualBrush(canvas) { Stretch = Stretch.Uniform };
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            var pd = new PrintDialog();
            if (pd.ShowDialog() != true) return;
            // This is a uniform scale that fits the whole canvas: for 1000 by 500 on an 800 by
            // 1100 area, min(0.8, 2.2) = 0.8 gives an 800 by 400 page.
            double scale = Math.Min(pd.PrintableAreaWidth / size.Width, pd.PrintableAreaHeight / size.Height);
            var page = new Rectangle
            {
                Width = size.Width * scale,
                Height = size.Height * scale,
                Fill = new VisualBrush(canvas) { Stretch = Stretch.Uniform }
            };
            // The rectangle sits in no window, so it gets no layout; without Measure and Arrange
            // it has zero size and prints blank.
            page.Measure(new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight));
            page.Arrange(new Rect(page.DesiredSize));
            pd.PrintVisual(page, Title);
            DialogResult = true;
        }
    }
}
