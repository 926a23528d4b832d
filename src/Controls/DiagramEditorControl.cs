/*
 * Code-behind for the diagram editor. It links the zoom box to the scroll viewer and the canvas,
 * and turns key presses into edits of the selected items. Arrow keys nudge the items by 25 units
 * with Shift held and by 1 without. Escape deselects every selected item and switches the main
 * window to selection mode, and R rotates the first selected element. Mouse down takes keyboard
 * focus and mouse leave gives it up, which decides when key presses reach this control. The zoom
 * box margin is kept clear of whichever scroll bars are visible, and wheel events are swallowed.
 */
using KIWIMonitor.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace KIWIMonitor.Controls
{
    public partial class DiagramEditorControl : UserControl
    {
        public DiagramEditorControl()
        {
            InitializeComponent();
            // The zoom box needs its scroll viewer before its template is applied.
            DiagramEditorZoomBox.ScrollViewer = EditorScrollViewer;
        }

        private void EditorCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // The `as` cast leaves EditorCanvas null if the Loaded event comes from anything other
            // than a DiagramCanvas.
            DiagramEditorZoomBox.EditorCanvas = sender as DiagramCanvas;
        }

        private void DiagramEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The view model is read from the zoom box's DataContext on every key press, so a new
            // DataContext takes effect on the next key.
            ZoomBox z = this.FindName("DiagramEditorZoomBox") as ZoomBox;
            DiagramViewModel vm = z.DataContext as DiagramViewModel;
            // After the switch, at most one of the two offsets is nonzero, so each key press moves
            // along one axis only.
            double XinitAmountMove = 0.0;
            double YinitAmountMove = 0.0;

            //QUAD 1 ARROW KEYS
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // With Shift held, only the four arrow keys are acted on. Any other key returns
                // before e.Handled is set, so Shift+R or Shift+Escape keeps routing to other
                // handlers.
                switch (e.Key)
                {
                    case Key.Up:
                        YinitAmountMove = -25;
                        break;
                    case Key.Down:
                        YinitAmountMove = 25;
                        break;
                    case Key.Left:
                        XinitAmountMove = -25;
                        break;
                    case Key.Right:
                        XinitAmountMove = 25;
                        break;
                    default:
                        return;
                }

                // With nothing selected this block is skipped, yet e.Handled is still set below,
                // so the arrow key does not scroll the viewer either.
                if (vm.SelectedItems.Count > 0)//we havn't selected anything so dont move
                {
                    // MoveEntity runs between ItemDragStarted and ItemDragCompleted, both given
                    // the first selected item, so a key nudge goes through the same start, move
                    // and complete sequence as a drag. The third argument is true only on this
                    // Shift path.
                    vm.ItemDragStarted((DiagramEntityViewModel)vm.SelectedItems[0]);//start
                    vm.MoveEntity(XinitAmountMove, YinitAmountMove, true); //move
                    vm.ItemDragCompleted((DiagramEntityViewModel)vm.SelectedItems[0]); //complete
        
                    DragThumb.ManualScrolling();
                }
            }
            else
            {
                // Without Shift, arrows step by one unit, and Escape and R are also handled here.
                switch (e.Key)
                {
                    case Key.Up:
                        YinitAmountMove = -1;
                        break;
                    case Key.Down:
                        YinitAmountMove = 1;
                        break;
                    case Key.Left:
                        XinitAmountMove = -1;
                        break;
                    case Key.Right:
                        XinitAmountMove = 1;
                        break;
                    case Key.Escape:
                        // Each selected item is cast to DiagramItemViewModelBase to clear its
                        // IsSelected flag. After the break, control reaches the move block below
                        // with both offsets at zero.
                        foreach (object element in vm.SelectedItems)
                        {
                            ((DiagramItemViewModelBase)element).IsSelected = false;
                        }
                        (Application.Current.MainWindow as MainWindow).Mode = EditorMode.SelectionMode;
                        break;
                    case Key.R:
                            // R with an empty selection returns without marking the key handled.
                            if (vm.SelectedItems.Count == 0)
                                return;
                            // Only the first selected item is rotated, whatever else is selected.
                            var currentElement = (DiagramEntityViewModel)vm.SelectedItems[0];//get the current element
                            if (currentElement.Attributes is KIWIMonitor.SCADAElements.MonitorDeviceSwitch)
                            {
                            var element  = (currentElement.Attributes as KIWIMonitor.SCADAElements.MonitorDeviceSwitch);
                            var castedElement = (currentElement.Attributes as KIWIMonitor.SCADAElements.MonitorDeviceSwitch); //safely cast back down for rotation
                            // Here `element` and `castedElement` refer to the same object. The
                            // prefix ++ writes the incremented value into DirectionIndex, and the
                            // modulo then writes the wrapped value back. For example, 3 becomes 4,
                            // then 4 % 4 = 0, so the index cycles 0, 1, 2, 3.
                            var rotatedDirectionIndex = ++castedElement.DirectionIndex;
                            element.DirectionIndex = rotatedDirectionIndex % 4;

                            }else if(currentElement.Attributes is KIWIMonitor.SCADAElements.NonInteractiveElement){
                            var element  = (currentElement.Attributes as KIWIMonitor.SCADAElements.NonInteractiveElement);
                            var castedElement = (currentElement.Attributes as KIWIMonitor.SCADAElements.NonInteractiveElement); //safely cast back down for rotation
                            var rotatedDirectionIndex = ++castedElement.DirectionIndex;
                            element.DirectionIndex = rotatedDirectionIndex % 4;

                            }else if(currentElement.Attributes is KIWIMonitor.SCADAElements.AOS){
                            var element  = (currentElement.Attributes as KIWIMonitor.SCADAElements.AOS);
                            var castedElement = (currentElement.Attributes as KIWIMonitor.SCADAElements.AOS); //safely cast back down for rotation
                            var rotatedDirectionIndex = ++castedElement.DirectionIndex;
                            element.DirectionIndex = rotatedDirectionIndex % 4;

                            }else if (currentElement.Attributes is KIWIMonitor.SCADAElements.SOPTAB)
                            {
                            var element  = (currentElement.Attributes as KIWIMonitor.SCADAElements.SOPTAB);
                            var castedElement = (currentElement.Attributes as KIWIMonitor.SCADAElements.SOPTAB); //safely cast back down for rotation
                            var rotatedDirectionIndex = ++castedElement.DirectionIndex;
                            // This type wraps modulo 2, so its index alternates between 0 and 1.
                            // For example, 1 becomes 2, then 2 % 2 = 0.
                            element.DirectionIndex = rotatedDirectionIndex % 2;

                            }else if (currentElement.Attributes is KIWIMonitor.SCADAElements.SOPTBreaker)
                            {
                            var element  = (currentElement.Attributes as KIWIMonitor.SCADAElements.SOPTBreaker);
                            var castedElement = (currentElement.Attributes as KIWIMonitor.SCADAElements.SOPTBreaker); //safely cast back down for rotation
                            var rotatedDirectionIndex = ++castedElement.DirectionIndex;
                            element.DirectionIndex = rotatedDirectionIndex % 4;

                            }else if (currentElement.Attributes is KIWIMonitor.SCADAElements.SOPTCircuitBreaker)
                            {
                            var element  = (currentElement.Attributes as KIWIMonitor.SCADAElements.SOPTCircuitBreaker);
                            var castedElement = (currentElement.Attributes as KIWIMonitor.SCADAElements.SOPTCircuitBreaker); //safely cast back down for rotation
                            var rotatedDirectionIndex = ++castedElement.DirectionIndex;
                            element.DirectionIndex = rotatedDirectionIndex % 4;

                            }else if (currentElement.Attributes is KIWIMonitor.SCADAElements.SOPTContactor)
                            {
                            var element  = (currentElement.Attributes as KIWIMonitor.SCADAElements.SOPTContactor);
                            var castedElement = (currentElement.Attributes as KIWIMonitor.SCADAElements.SOPTContactor); //safely cast back down for rotation
                            var rotatedDirectionIndex = ++castedElement.DirectionIndex;
                            element.DirectionIndex = rotatedDirectionIndex % 4;

                            }else if (currentElement.Attributes is KIWIMonitor.SCADAElements.SOPTFuze)
                            {
                            var element  = (currentElement.Attributes as KIWIMonitor.SCADAElements.SOPTFuze);
                            var castedElement = (currentElement.Attributes as KIWIMonitor.SCADAElements.SOPTFuze); //safely cast back down for rotation
                            var rotatedDirectionIndex = ++castedElement.DirectionIndex;
                            element.DirectionIndex = rotatedDirectionIndex % 4;

                            }else if (currentElement.Attributes is KIWIMonitor.SCADAElements.SOPTLaurel)
                            {
                            var element  = (currentElement.Attributes as KIWIMonitor.SCADAElements.SOPTLaurel);
                            var castedElement = (currentElement.Attributes as KIWIMonitor.SCADAElements.SOPTLaurel); //safely cast back down for rotation
                            var rotatedDirectionIndex = ++castedElement.DirectionIndex;
                            // Like SOPTAB, this type has only two directions. Attribute types not
                            // listed in this chain are left unchanged by R.
                            element.DirectionIndex = rotatedDirectionIndex % 2;

                            }
  

                        // R returns here without setting e.Handled and without reaching the move
                        // block.
                        return;
                    // Any other unshifted key returns unhandled, leaving it to other handlers.
                    default:
                        return;
                }
                if (vm.SelectedItems.Count > 0)//we havn't selected anything so dont move
                {
                    vm.ItemDragStarted((DiagramEntityViewModel)vm.SelectedItems[0]);
                    vm.MoveEntity(XinitAmountMove, YinitAmountMove, false);
                    vm.ItemDragCompleted((DiagramEntityViewModel)vm.SelectedItems[0]);
        
                    DragThumb.ManualScrolling();
                }
            }
            // Only arrow keys and unshifted Escape get here, so only those are marked handled.
            e.Handled = true;
        }

        private void DiagramEditor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // By setting the focus to the diagram, it allows it to accept input for the cursor to move
            (sender as Grid).Focus();
        }

        /// <summary>
        /// When the pointer leaves while this element holds focus, focus is moved to the next
        /// element in tab order, so the editor stops holding keyboard focus.
        /// </summary>
        private void DiagramEditor_MouseLeave(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element.IsFocused)
            {
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }


        /// <summary>
        /// The zoom box keeps its left and top margin, and its right and bottom margin equal the
        /// thickness of any visible scroll bar. For example, with only the vertical bar showing,
        /// the right margin is VerticalScrollBarWidth and the bottom margin is 0.
        /// </summary>
        private void EditorScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            double rightWidth = (((ScrollViewer)sender).ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible) ? SystemParameters.VerticalScrollBarWidth : 0;
            double bottomHeight = (((ScrollViewer)sender).ComputedHorizontalScrollBarVisibility == System.Windows.Visibility.Visible) ? SystemParameters.HorizontalScrollBarHeight : 0;
            DiagramEditorZoomBox.Margin = new System.Windows.Thickness(DiagramEditorZoomBox.Margin.Left, DiagramEditorZoomBox.Margin.Top, rightWidth, bottomHeight);
        }

        private void EditorScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Every wheel event that reaches this handler is marked handled, so it is not passed
            // further up the tree.
            e.Handled = true;
        }
    }
}
