/*
 * Resizes a selected diagram element when its thumb is dragged; the thumb's own alignment decides
 * which edge it moves. Drag start and end are forwarded to the parent diagram's ItemDragStarted
 * and ItemDragCompleted, and each delta writes Left, Top, Width and Height directly. Shrinking is
 * capped so that the size never drops below MinWidth or MinHeight, and growing through the top or
 * left edge is capped so that Top and Left stay at or above zero. Lines resize only along their
 * own direction, and only elements without a parent id are resized.
 */
using KIWIMonitor.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace KIWIMonitor.Controls
{
    /// <summary>
    /// Это класс наблюдает за размером объектов 
    /// </summary>
    class ResizeThumb : Thumb
    {
        public ResizeThumb()
        {
            base.DragStarted += new DragStartedEventHandler(this.ResizeThumb_DragStarted);
            base.DragDelta += new DragDeltaEventHandler(this.ResizeThumb_DragDelta);
            base.DragCompleted += new DragCompletedEventHandler(this.ResizeThumb_DragCompleted);
        }

        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            DiagramEntityViewModel vm = DataContext as DiagramEntityViewModel;

            // Only a selected element reacts, and marking the event handled keeps it from
            // travelling further.
            if (vm != null && vm.IsSelected)
            {
                //запоминаем текущие позиции элементов
                vm.Parent.ItemDragStarted(vm);
                e.Handled = true;
            }
        }



        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The delta step needs the geometry of a graphical element, so other entities are
            // ignored here, even though start and completion still run for any
            // DiagramEntityViewModel.
            DiagramGraphicalElementViewModel vm = DataContext as DiagramGraphicalElementViewModel;

            if (vm != null && vm.IsSelected)
            {

                //отключаем вылет объекта за пределы экрана
                double min_left = double.MaxValue;
                double min_top = double.MaxValue;
                double minWidth = double.MaxValue;
                double minHeight = double.MaxValue;

                double v, w, ratio;
                double left = vm.Left;
                double top = vm.Top;
                //поиск участка, насколько можно уменьшить

                min_left = double.IsNaN(left) ? 0 : Math.Min(left, min_left);
                // An unset (NaN) position counts as 0. That makes the cap -0, so the element
                // cannot grow past that edge.
                min_top = double.IsNaN(top) ? 0 : Math.Min(top, min_top);
                // These flags allow movement on each axis; the line branch below turns one of them
                // off.
                bool disabHor = true;
                bool disabVert = true;

                // This is an exact type check, so a subclass of DiagramLineViewModel takes the
                // general branch. A vertical line loses horizontal resizing, and any other line
                // loses vertical resizing.
                if (vm.GetType() == typeof(DiagramLineViewModel)) // линия
                {
                    if (((LineAttributesViewModel)((DiagramLineViewModel)vm).Attributes).Vertical) disabHor = false;
                    else disabVert = false;

                    // These values are the room left to shrink. With Height 100 and MinHeight 20,
                    // the edge may move inward by at most 80.
                    minHeight = Math.Min(minHeight, vm.Height - vm.MinHeight);
                    minWidth = Math.Min(minWidth, vm.Width - vm.MinWidth);
                }
                else //все остальное
                {
                    minHeight = Math.Min(minHeight, vm.Height - vm.MinHeight);
                    minWidth = Math.Min(minWidth, vm.Width - vm.MinWidth);
                }

                // Elements with a parent id keep their size, but the event is still marked
                // handled.
                if (vm.ParentId == Guid.Empty) // меняем размер только для первого уровня
                {
                    switch (VerticalAlignment)
                    {
                        case VerticalAlignment.Bottom:
                            {
                                // Dragging the bottom edge down gives a negative v, so the element
                                // grows with no upper cap. Dragging it up shrinks the element,
                                // limited to minHeight.
                                if (disabVert) v = Math.Min(-e.VerticalChange, minHeight);
                                else { v = 0; }
                                ratio = (vm.Height - v) / vm.Height;
                                vm.Height = vm.Height * ratio;
                                break;
                            }
                        case VerticalAlignment.Top:
                            {
                                top = vm.Top;
                                // Example: Top 30, Height 100, MinHeight 20. Dragging down 50
                                // gives v 50, ratio 0.5, v1 -50, so Top becomes 80 and Height 50.
                                // Dragging up 40 is clamped to -30, so Top becomes 0 and Height
                                // 130.
                                if (disabVert) v = Math.Min(Math.Max(-min_top, e.VerticalChange), minHeight);
                                else { v = 0; }
                                ratio = (vm.Height - v) / vm.Height;
                                double v1 = vm.Height * (ratio - 1);
                                vm.Top -= v1;
                                vm.Height = vm.Height * ratio;
                                break;
                            }
                    }
                    switch (HorizontalAlignment)
                    {
                        case HorizontalAlignment.Left:
                            {
                                left = vm.Left;
                                // The left edge works like the top edge: v1 equals -w, so Left
                                // shifts by w while Width changes by -w, and growth stops at Left
                                // 0.
                                if (disabHor) w = Math.Min(Math.Max(-min_left, e.HorizontalChange), minWidth);
                                else { w = 0; }
                                ratio = (vm.Width - w) / vm.Width;
                                double v1 = vm.Width * (ratio - 1);
                                vm.Left -= v1;
                                vm.Width *= ratio;
                                break;
                            }
                        case HorizontalAlignment.Right:
                            {
                                if (disabHor)
                                {
                                    // The right edge works like the bottom edge: Width grows
                                    // without limit and shrinks at most by minWidth.
                                    w = Math.Min(-e.HorizontalChange, minWidth);
                                }
                                else
                                {
                                    w = 0;
                                }
                                ratio = (vm.Width - w) / vm.Width;
                                vm.Width = vm.Width * ratio;
                                break;
                            }
                    }
                }
                e.Handled = true;

            }
        }

        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            DiagramEntityViewModel vm = DataContext as DiagramEntityViewModel;

            if (vm != null && vm.IsSelected)
            {
                // This pairs with ItemDragStarted above so the parent can close the operation it
                // began recording.
                vm.Parent.ItemDragCompleted(vm);
                e.Handled = true;
            }
        }
    }
}
