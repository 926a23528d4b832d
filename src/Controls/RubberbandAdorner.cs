/*
 * Draws the dashed selection rectangle over a DiagramCanvas during a left-button drag and selects
 * the diagram items whose on-screen bounds lie entirely inside it. While the button is held it
 * captures the mouse, records the end point, recomputes the selection and redraws. It removes
 * itself from the adorner layer on mouse up. The item containers come from the nearest
 * ItemsControl ancestor of the canvas, and their bounds are converted into canvas coordinates
 * before the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;
using KIWIMonitor.ViewModels;
using System.Windows.Controls;

namespace KIWIMonitor.Controls
{
    internal class RubberbandAdorner : Adorner
    {
        /// <summary>
        /// endPoint stays null until the first move, so nothing is drawn and nothing is selected
        /// before the drag actually moves.
        /// </summary>
        private Point? startPoint, endPoint;
        private Pen rubberbandPen;
        private DiagramCanvas diagramCanvas;

        public RubberbandAdorner(DiagramCanvas diagramCanvas, Point? dragStartPoint)
            : base(diagramCanvas)
        {
            this.diagramCanvas = diagramCanvas;
            this.startPoint = dragStartPoint;
            this.rubberbandPen = new Pen(Brushes.LightSlateGray, 1);
            // A single dash value of 2 gives dashes and gaps of two pen widths each, starting one
            // unit into the pattern.
            rubberbandPen.DashStyle = new DashStyle(new double[] { 2 }, 1);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Capturing keeps move events coming when the pointer leaves the adorner's area.
                if (!IsMouseCaptured)
                {
                    CaptureMouse();
                }

                endPoint = e.GetPosition(this);
                UpdateSelection();
                InvalidateVisual();
            }
            else
            {
                // If the button was released without a mouse-up reaching this adorner, capture is
                // still dropped here.
                if (IsMouseCaptured)
                {
                    ReleaseMouseCapture();
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// After removal the canvas's rubberband start point is cleared on its next mouse move with
        /// the left button up.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }

            // remove this adorner from the adorner layer
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(diagramCanvas);
            if (adornerLayer != null)
            {
                adornerLayer.Remove(this);
            }

            e.Handled = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            
            // without a background the OnMouseMove event would not be fired!
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));

            if (startPoint.HasValue && endPoint.HasValue)
                dc.DrawRectangle(Brushes.Transparent, rubberbandPen, new Rect(startPoint.Value, endPoint.Value));
        }

        /// <summary>
        /// Walks up the visual tree until it finds an ancestor whose runtime type equals parentType
        /// exactly, so subclasses do not match. The tree must contain such an ancestor, since
        /// VisualTreeHelper.GetParent eventually returns null and GetType would then be called on
        /// it.
        /// </summary>
        private T GetParent<T>(Type parentType,DependencyObject dependencyObject) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(dependencyObject);
            
            if (parentObject.GetType() == parentType)
                return (T)parentObject;

            return GetParent<T>(parentType, parentObject);
        }

        private void UpdateSelection()
        {
            DiagramViewModel _diagramViewModel = ((FrameworkElement)(diagramCanvas)).DataContext as DiagramViewModel;

            // Rect accepts its two corners in any order, so dragging up or left gives the same
            // rectangle.
            Rect rubberBand = new Rect(startPoint.Value, endPoint.Value);

            ItemsControl itemsControl = GetParent<ItemsControl>(typeof(ItemsControl), diagramCanvas);

            MainWindow mw = (Application.Current.MainWindow as MainWindow);
            DiagramViewModel _CurrentDiagramViewModel = null;
            if (mw.CurrentEditor != null)
            _CurrentDiagramViewModel = ((FrameworkElement)(mw.CurrentEditor)).DataContext as DiagramViewModel;

            // Items come from the main window's current editor, not from this canvas's
            // DataContext, so the two are expected to be the same diagram. Nothing is selected
            // when there is no current editor.
            if (_CurrentDiagramViewModel == null)
                return;
            foreach (DiagramItemViewModelBase item in _CurrentDiagramViewModel.Items)
            {
                if (item != null)
                {
                    // The container lookup assumes this ItemsControl displays the same Items
                    // collection; otherwise it yields no container for the item.
                    DependencyObject container = itemsControl.ItemContainerGenerator.ContainerFromItem(item);

                    Rect itemBounds = VisualTreeHelper.GetDescendantBounds((Visual)container);
                    Rect itemRect = ((Visual)container).TransformToAncestor(diagramCanvas).TransformBounds(itemBounds);

                    // An item is selected only when its whole transformed bounds lie inside the
                    // band. Without Ctrl, items outside it are deselected; with Ctrl they keep
                    // their current state.
                    if (rubberBand.Contains(itemRect))
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        if(!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        { 
                            item.IsSelected = false;
                        }
                    }
                }
            }
        }
    }
}
