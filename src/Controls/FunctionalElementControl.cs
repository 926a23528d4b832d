/*
 * A content control that adds two brush dependency properties, PenBrush and FillBrush, which can
 * be set or bound like any dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace KIWIMonitor.Controls
{
    class FunctionalElementControl : ContentControl
    {
        /// <summary>
        /// Registered without metadata, so both default to null and trigger no change callback.
        /// </summary>
        public static readonly DependencyProperty PenBrushProperty = DependencyProperty.Register(nameof(PenBrush), typeof(System.Windows.Media.Brush), typeof(FunctionalElementControl));
        public static readonly DependencyProperty FillBrushProperty = DependencyProperty.Register(nameof(FillBrush), typeof(System.Windows.Media.Brush), typeof(FunctionalElementControl));

        public System.Windows.Media.Brush PenBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(PenBrushProperty); }
            set { SetValue(PenBrushProperty, value); }
        }

        public System.Windows.Media.Brush FillBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(FillBrushProperty); }
            set { SetValue(FillBrushProperty, value); }
        }
    }
}
