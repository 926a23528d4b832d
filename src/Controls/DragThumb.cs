using KIWIMonitor.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace KIWIMonitor.Controls
{
    /// <summary>
    /// Это класс для драг-энд-дропа видимых на экране объектов
    /// </summary>
    class DragThumb : Thumb
    {
        public DragThumb()
        {
            base.DragStarted += new DragStartedEventHandler(this.DragThumb_DragStarted);
            base.DragDelta += new DragDeltaEventHandler(this.DragThumb_DragDelta);
            base.DragCompleted += new DragCompletedEventHandler(this.DragThumb_DragCompleted);
        }

        /// <summary>
        /// A click selects the item: without Ctrl it becomes the only selection (a click inside an
        /// existing selection keeps it, so the group can be dragged); with Ctrl it toggles. The
        /// property editor then shows it. In line mode the click is left to the canvas, so a line
        /// can start on an element.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (((MainWindow)Application.Current.MainWindow).Mode == EditorMode.LineDrawingMode) return;
            Select(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// A right click selects the item for its context menu (the TU commands act on the
        /// selection).
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            Select(false);
            base.OnMouseRightButtonDown(e);
        }

        private void Select(bool toggle)
        {
            DiagramEntityViewModel vm = DataContext as DiagramEntityViewModel;
            if (vm == null) return;
            if (toggle)
                vm.IsSelected = !vm.IsSelected;
            else if (!vm.IsSelected)
            {
                foreach (var item in vm.Parent.Items)
                    item.IsSelected = false;
                vm.IsSelected = true;
            }
            MainWindow.UpdateItemAttributeEditor.Execute(vm, this);
        }

        /// <summary>
        /// Only selected entities react. Handled stops the drag from bubbling to enclosing thumbs.
        /// </summary>
        private void DragThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            DiagramEntityViewModel vm = DataContext as DiagramEntityViewModel;

            if (vm != null && vm.IsSelected)
            {
                //запоминаем текущие позиции элементов
                vm.Parent.ItemDragStarted(vm);
                e.Handled = true;
            }
        }

        private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            DiagramEntityViewModel vm = DataContext as DiagramEntityViewModel;

            if (vm != null && vm.IsSelected)
            {
                vm.Parent.MoveEntity(e.HorizontalChange, e.VerticalChange, !(vm is DiagramGraphicalElementViewModel));
                e.Handled = true;
            }
        }

        private void DragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            DiagramEntityViewModel vm = DataContext as DiagramEntityViewModel;

            if (vm != null && vm.IsSelected)
            {
                // Drag offsets are cleared before ItemDragCompleted sees the entity.
                vm.Parent.OffsetPointDragX = 0;
                vm.Parent.OffsetPointDragY = 0;
                vm.Parent.ItemDragCompleted(vm);
                e.Handled = true;

                //Манипуляции со скроллбаром
                ManualScrolling();
            }
        }

        /// <summary>
        /// Sends one wheel notch up and one down through the zoom handler. This makes the canvas
        /// lay out again at the same zoom, e.g. 100 → 110 → 100. A slider value that is not a
        /// multiple of 10 ends rounded, e.g. 95 ends at 100.
        /// </summary>
        public static void ManualScrolling()
        {
            var editor = ((MainWindow)Application.Current.MainWindow).CurrentEditor.DiagramEditorZoomBox.EditorCanvas;
            var scroll = ((MainWindow)Application.Current.MainWindow).CurrentEditor.DiagramEditorZoomBox.ScrollViewer;

            // Offsets are saved first because the wheel handler rescales and shifts the scroll
            // position.
            double x = scroll.HorizontalOffset;
            double y = scroll.VerticalOffset;
            MouseWheelEventArgs e1 = new MouseWheelEventArgs(Mouse.PrimaryDevice, 0, 120) //мыщь вверх
            {
                RoutedEvent = UIElement.MouseWheelEvent
            };
            editor.RaiseEvent(e1);
            MouseWheelEventArgs e2 = new MouseWheelEventArgs(Mouse.PrimaryDevice, 0, -120) //мыщь вниз
            {
                RoutedEvent = UIElement.MouseWheelEvent
            };
            editor.RaiseEvent(e2);
            //возвращаем на исходную позицию
            scroll.ScrollToHorizontalOffset(x);
            scroll.ScrollToVerticalOffset(y);
        }
    }
}
