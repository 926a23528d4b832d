/*
 * Provides the drawing surface of the diagram editor and emulator: it paints the background image
 * or fill, adds a 25-unit grid in editor mode, and turns mouse input into edits of the
 * DiagramViewModel held in DataContext. In the drawing modes a left press creates a text box,
 * rectangle or line and adds it, mouse moves resize it, and release either commits it with
 * FixAddAction or removes it when it is too small. The element being drawn lives in
 * _newGraphicalElement and is shared by these three handlers. Middle-button drags pan the
 * enclosing ScrollViewer, left drags in selection mode start a RubberbandAdorner, and drops create
 * SCADA elements or TU buttons. Most handlers read Application.Current.MainWindow as MainWindow
 * for the current mode and editor flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Controls;

using System.IO;
using System.Windows.Media.Imaging;

using KIWIMonitor.ViewModels;
using KIWIMonitor.Helpers;

namespace KIWIMonitor.Controls
{
    class DiagramCanvas : Canvas
    {
        /// <summary>
        /// True after the pointer leaves the canvas and cleared again by the next mouse move over
        /// it; CheckLeaveCanvas reads it to decide whether to hide the paste preview.
        /// </summary>
        bool _leaveCanvas;
        /// <summary>
        /// The element created by the last left press in a drawing mode. It stays non-null until
        /// mouse up commits or removes it, or until a move with the left button released commits
        /// it.
        /// </summary>
        DiagramGraphicalElementViewModel _newGraphicalElement;
        /// <summary>
        /// The canvas-space anchor for middle-button panning. It is recorded on middle press and on
        /// every mouse up, and is not updated while dragging, so each pan step is measured from the
        /// point that was grabbed.
        /// </summary>
        Point _previousPoint = new Point();

        /// <summary>
        /// Click position of the element being drawn; when a drag goes left or up, Left/Top are
        /// recomputed from these so the element still spans from the click to the pointer.
        /// </summary>
        private double _startLeft, _startTop;
        public double gridLineThickness = 1;
        Color backgroundColor;
        /// <summary>
        /// backgroundBrush is replaced in OnRender by the view model's BackgroundBrushColor
        /// whenever that is set.
        /// </summary>
        SolidColorBrush backgroundBrush, transparentBrush;
        private Pen horizontalPen;
        private Pen verticalPen;

        /// <summary>
        /// Set by a left press on empty canvas in selection mode and cleared when a move arrives
        /// with the left button up; while it holds a value, each canvas mouse move adds a
        /// rubberband adorner.
        /// </summary>
        Point? rubberbandSelectionStartPoint = null;

        public DiagramCanvas()
        {
            // Registering with the mediator lets this canvas take part in its message exchange,
            // such as the DoneDrawingMessage sent on mouse up.
            Mediator.Instance.Register(this);

            // FindResource throws when the key is missing, so this resource must exist even though
            // the fixed color set two lines below replaces the brush.
            backgroundBrush = (SolidColorBrush)FindResource("CanvasBackgroundBrush");
            backgroundColor = Color.FromArgb(255, 80, 80, 80);                      // фоновый цвет редактора и эмулятора
            backgroundBrush = new SolidColorBrush(backgroundColor);
            transparentBrush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));     // прозрачный цвет

            // With only one gradient stop the brush paints a single solid color, so the 90 and 0
            // degree angles passed below do not change how the grid looks.
            GradientStopCollection gs = new GradientStopCollection();
            gs.Add(new GradientStop(Color.FromRgb(112, 112, 112), 1));                // цвет линий, составляющих сетку эдитора

            horizontalPen = new Pen(
                new LinearGradientBrush(gs, 90),
                gridLineThickness);

            verticalPen = new Pen(
                new LinearGradientBrush(gs, 0),
                gridLineThickness);

            _leaveCanvas = false;
        }

        /// <summary>
        /// Hides the paste preview only while the pointer is outside the canvas. It requires
        /// DataContext to be a DiagramViewModel, because the result of the cast is dereferenced
        /// without a check.
        /// </summary>
        public void CheckLeaveCanvas()
        {
            if (_leaveCanvas)
            {
                DiagramViewModel _diagramViewModel = DataContext as DiagramViewModel;

                if (_diagramViewModel.pastePreviewWindow != null)
                {
                    _diagramViewModel.pastePreviewWindow.Hide();
                }
            }
        }

        /// <summary>
        /// Background resolution order: BackgroundUri is used as given, but a relative URI is
        /// replaced by the same path under the project file's folder when that file exists. For
        /// example, with BackgroundUri "img\bg.png" and the project file in folder D, the image is
        /// read from D\img\bg.png. Otherwise the relative string stays as is, and File.Exists then
        /// resolves it against the process's current directory. When no image file is found the
        /// whole canvas is filled with backgroundBrush.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            DiagramViewModel _diagramViewModel = DataContext as DiagramViewModel;
            MainWindow mw = Application.Current.MainWindow as MainWindow;

            Uri uri = null;
            string fileName = _diagramViewModel != null ? _diagramViewModel.BackgroundUri : null;

            if (_diagramViewModel != null)
                if (dc != null)
                {
                    if (_diagramViewModel.BackgroundUri != null)
                        if (_diagramViewModel.BackgroundUri != "")
                            uri = new System.Uri(_diagramViewModel.BackgroundUri, UriKind.RelativeOrAbsolute);

                    // Only relative URIs are rebased; an absolute URI keeps fileName equal to the
                    // raw BackgroundUri string.
                    if (uri != null)
                        if (!uri.IsAbsoluteUri)
                        {
                            // this is the project's dir - is set when the project is opened
                            string TDir = System.IO.Path.GetDirectoryName(ProjectViewModel.FKFileName) + "\\";
                            // is the full filename of the image to be looked for
                            if (File.Exists(TDir + uri.ToString()))
                            {
                                fileName = TDir + uri.ToString();
                            }
                        }

                    if (_diagramViewModel.BackgroundBrushColor != null)
                        backgroundBrush = _diagramViewModel.BackgroundBrushColor;

                    // The image is drawn only at BgXOffset/BgYOffset with BgWidth/BgHeight; when
                    // an image is drawn, no fill is painted around it.
                    if (uri != null)
                        if (File.Exists(fileName))
                        {
                            Uri pngUri = new Uri(fileName, UriKind.RelativeOrAbsolute);
                            BitmapImage myBitmapImage = new BitmapImage(pngUri);
                            dc.DrawImage(myBitmapImage, new Rect(_diagramViewModel.BgXOffset, _diagramViewModel.BgYOffset,
                                                                               _diagramViewModel.BgWidth, _diagramViewModel.BgHeight));
                        }
                        else
                            dc.DrawRectangle(backgroundBrush, new Pen(backgroundBrush, 0d),
                                            new Rect(0d, 0d, ActualWidth, ActualHeight));

                    else
                        dc.DrawRectangle(backgroundBrush, new Pen(backgroundBrush, 0d),
                                       new Rect(0d, 0d, ActualWidth, ActualHeight));

                    // Covering the whole canvas with a transparent, non-null brush makes every
                    // point of the canvas hit-testable, so mouse events reach the canvas even
                    // where no image is drawn.
                    dc.DrawRectangle(transparentBrush, new Pen(backgroundBrush, 0d),
                                    new Rect(0d, 0d, ActualWidth, ActualHeight));
                }

            // The grid is drawn only in editor mode, one line every 25 units starting at 0; for a
            // height of 100, horizontal lines fall at 0, 25, 50 and 75, and none at 100.
            if (mw.currdata != null)
            {
                if (mw.currdata.IsEditorMode)
                {
                    for (double y = 0.0; y < ActualHeight; y += 25.0)
                    {
                        dc.DrawLine(horizontalPen, new Point(0, y),
                                                    new Point(ActualWidth, y));
                    }

                    for (double x = 0.0; x < ActualWidth; x += 25.0)
                    {
                        dc.DrawLine(verticalPen, new Point(x, 0),
                                                    new Point(x, ActualHeight));
                    }
                }
            }
        }

        /// <summary>
        /// The middle-button anchor is recorded before the editor-mode check, so panning also works
        /// outside editor mode. Everything else on a press happens only in editor mode.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Middle)
            {
                DiagramViewModel _diagramViewModel = DataContext as DiagramViewModel;

                _previousPoint = _diagramViewModel.CurrentPointZ;
            }

            MainWindow mw = Application.Current.MainWindow as MainWindow;
            if (mw.currdata.IsEditorMode == false)
                return;

            base.OnMouseDown(e);

            // e.Source == this means the press hit the empty canvas rather than an item; in
            // line-drawing mode a press on an item also starts a line.
            if ((e.Source == this || mw.Mode == EditorMode.LineDrawingMode) &&
                e.ChangedButton == MouseButton.Left)
            {
                DiagramViewModel _diagramViewModel = DataContext as DiagramViewModel;

                // Without Ctrl the previous selection is cleared first; with Ctrl it is kept, so a
                // rubberband can add to it.
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // clear the selection (on the canvas too)
                    _diagramViewModel.ClearSelectionCommand.Execute(null);
                }

                // MouseClickPoint is the origin from which OnMouseMove measures the drag deltas
                // for the new element.
                _diagramViewModel.MouseClickPoint = e.GetPosition(this);

                if (mw.Mode == EditorMode.SelectionMode)
                {
                    if (mw.currdata.IsEditorMode == false)
                        return;
                    rubberbandSelectionStartPoint = e.GetPosition(this);
                }

                else
                {
                    if (mw.Mode == EditorMode.TextDrawingMode)
                    {
                        _newGraphicalElement =
                            DiagramGraphicalElementViewModel.CreateTextBox((DiagramViewModel)DataContext);
                        _newGraphicalElement.IsSelected = true;
                    }
                    else if (mw.Mode == EditorMode.RectangleDrawingMode)
                    {
                        _newGraphicalElement =
                            DiagramGraphicalElementViewModel.CreateShape((DiagramViewModel)DataContext);
                    }
                    else if (mw.Mode == EditorMode.LineDrawingMode)
                    {
                        _newGraphicalElement =
                            DiagramGraphicalElementViewModel.CreateLine((DiagramViewModel)DataContext);
                    }
                    else
                        return;

                    // these are used when dragging an arrow or rectangle
                    _startLeft = _diagramViewModel.MouseClickPoint.X;
                    _startTop = _diagramViewModel.MouseClickPoint.Y;

                    // Only the three drawing modes reach this point, each with a new element.
                    _newGraphicalElement.Left = _startLeft;
                    _newGraphicalElement.Top = _startTop;
                    // Using the current item count as ZIndex places the new element above existing
                    // items whose indexes are below that count.
                    _newGraphicalElement.ZIndex = _diagramViewModel.Items.Count;
                    _newGraphicalElement.IsSelected = true;
                    _newGraphicalElement.IsInvalid = false;

                    // The element is added at once with zero size and is committed later by
                    // FixAddAction, either on mouse up or on a move that finds the left button
                    // released.
                    _diagramViewModel.AddItemCommand.Execute(_newGraphicalElement);
                }
            }
        }

        /// <summary>
        /// Finishes what OnMouseDown started: text boxes are always committed, while rectangles and
        /// lines are removed when too small. It then returns to selection mode, except in line
        /// mode, so several lines can be drawn in a row.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            DiagramViewModel _diagramViewModel = DataContext as DiagramViewModel;
            // Updating the pan anchor before the editor-mode check keeps the next middle drag
            // starting from the release point in every mode.
            _previousPoint = _diagramViewModel.CurrentPointZ;

            MainWindow mw = Application.Current.MainWindow as MainWindow;
            if (mw.currdata.IsEditorMode == false)
                return;

            base.OnMouseUp(e);

            // The message goes out on every editor-mode release, including releases in selection
            // mode.
            Mediator.Instance.NotifyColleagues<bool>("DoneDrawingMessage", true);

            // Check that we have the right data context
            DiagramViewModel diagramViewModel = DataContext as DiagramViewModel;
            if (diagramViewModel == null)
                return;

            if (mw.Mode == EditorMode.SelectionMode)
            {
                Point p = e.GetPosition(this);
            }
            else
            {
                if (mw.Mode == EditorMode.TextDrawingMode)
                {
                    // Nothing is left to fix if mouse move has already fixed the element and nulled
                    // it, which happens when the button was released outside the canvas.
                    if (_newGraphicalElement == null) return;
                    diagramViewModel.FixAddAction(_newGraphicalElement.Id);
                }
                else if (mw.Mode == EditorMode.RectangleDrawingMode)
                {
                    if (_newGraphicalElement == null) return;
                    // A rectangle that is below its minimum in either dimension is discarded
                    // rather than committed.
                    if (_newGraphicalElement.Height < _newGraphicalElement.MinHeight ||
                        _newGraphicalElement.Width < _newGraphicalElement.MinWidth)
                    {
                        diagramViewModel.Items.Remove(_newGraphicalElement);
                    }
                    else
                    {
                        diagramViewModel.FixAddAction(_newGraphicalElement.Id);
                    }
                }
                else if (mw.Mode == EditorMode.LineDrawingMode)
                {
                    if (_newGraphicalElement == null) return;
                    // && binds tighter than ||, so this reads as a horizontal line no longer than
                    // MinWidth or a vertical line no taller than MinHeight; only the length along
                    // the line's own orientation is checked.
                    if (_newGraphicalElement.Width <= _newGraphicalElement.MinWidth &&
                        !((_newGraphicalElement as DiagramLineViewModel).Attributes as LineAttributesViewModel).Vertical ||
                        _newGraphicalElement.Height <= _newGraphicalElement.MinHeight &&
                        ((_newGraphicalElement as DiagramLineViewModel).Attributes as LineAttributesViewModel).Vertical)
                    {
                        diagramViewModel.Items.Remove(_newGraphicalElement);
                    }
                    else
                    {
                        diagramViewModel.FixAddAction(_newGraphicalElement.Id);
                    }
                }

                // Clearing the field keeps later moves and releases from resizing or committing an
                // element that is already finished.
                _newGraphicalElement = null;

                // set the selection mode (unless we are using the line tool so we can create multiple lines)
                if (!(mw.Mode == EditorMode.LineDrawingMode))
                    mw.Mode = EditorMode.SelectionMode;
            }
        }

        /// <summary>
        /// Updates the pointer position in the view model on every move, pans while the middle
        /// button is held, and then, in editor mode only, runs the handling for the current mode.
        /// The event is marked handled at the end, so parents do not see it.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            DiagramViewModel _diagramViewModel = DataContext as DiagramViewModel;
            _diagramViewModel.CurrentPointZ = e.GetPosition(this);

            MainWindow mw = Application.Current.MainWindow as MainWindow;
            Point newP = e.GetPosition(this);

            _leaveCanvas = false;

            DiagramViewModel diagramVM = DataContext as DiagramViewModel;
            diagramVM.CurrentPoint = newP;

            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                ScrollViewer scroll = mw.CurrentEditor.DiagramEditorZoomBox.ScrollViewer;
                Point pos = e.GetPosition(mw);

                // The canvas-space point just stored in CurrentPointZ is used, so dx and dy are in
                // unscaled canvas units.
                pos = (DataContext as DiagramViewModel).CurrentPointZ;

                double x = scroll.HorizontalOffset;
                double y = scroll.VerticalOffset;

                var dx = pos.X - _previousPoint.X;
                var dy = pos.Y - _previousPoint.Y;

                // A zero delta ends the handler early, skipping both the base call and all mode
                // handling.
                if (dx == 0.0d && dy == 0.0d)
                {
                    e.Handled = true;
                    return;
                }

                // Canvas units are converted to scroll offsets by the zoom scale and subtracted,
                // so the grabbed canvas point stays under the pointer. With ScaleX 2, a 10-unit
                // move to the right lowers HorizontalOffset by 20.
                dx *= mw.CurrentEditor.DiagramEditorZoomBox.ScaleX;
                dy *= mw.CurrentEditor.DiagramEditorZoomBox.ScaleY;

                x -= dx;
                y -= dy;

                scroll.ScrollToHorizontalOffset(x);
                scroll.ScrollToVerticalOffset(y);
            }

            base.OnMouseMove(e);

            if (mw.currdata.IsEditorMode == false)
                return;

            switch ((Application.Current.MainWindow as MainWindow).Mode)
            {
                case EditorMode.SelectionMode:
                    // A move with the left button up means any rubberband gesture has ended.
                    if (e.LeftButton != MouseButtonState.Pressed)
                    {
                        rubberbandSelectionStartPoint = null;
                    }

                    // handle rubberband selection
                    if (rubberbandSelectionStartPoint.HasValue)
                    {
                        // show the adorner
                        AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                        if (adornerLayer != null)
                        {
                            // The adorner takes the start point and then tracks the drag itself by
                            // capturing the mouse.
                            RubberbandAdorner adorner = new RubberbandAdorner(this, rubberbandSelectionStartPoint);
                            if (adorner != null)
                            {
                                adornerLayer.Add(adorner);
                            }
                        }
                    }

                    break;
                case EditorMode.PasteMode:

                    // In paste mode the preview window follows the cursor at coordinates computed
                    // by Utils.BindingToCursorCoordinate.
                    double left, top;
                    Utils.BindingToCursorCoordinate(out left, out top);

                    if (diagramVM.pastePreviewWindow != null)
                    {
                        diagramVM.pastePreviewWindow.Left = left;
                        diagramVM.pastePreviewWindow.Top = top;
                    }
                    break;
                case EditorMode.RectangleDrawingMode:
                case EditorMode.TextDrawingMode:
                    // handle rectangle, elipse, textbox creation
                    if (_newGraphicalElement != null)
                    {
                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            Point p = newP;

                            _newGraphicalElement.IsSelected = true;
                            // Width and height are the absolute deltas from the click. A negative
                            // delta moves Left/Top to the pointer; for a click at (100,50) and
                            // pointer at (80,70), Width is 20 and Left 80, while Height is 20 and
                            // Top stays 50.
                            double deltaX = p.X - diagramVM.MouseClickPoint.X;
                            double deltaY = p.Y - diagramVM.MouseClickPoint.Y;

                            _newGraphicalElement.Width = Math.Abs(deltaX);
                            _newGraphicalElement.Height = Math.Abs(deltaY);

                            if (deltaX < 0)
                            {
                                _newGraphicalElement.Left = _startLeft + deltaX;
                            }

                            if (deltaY < 0)
                            {
                                _newGraphicalElement.Top = _startTop + deltaY;
                            }
                        }
                        else
                        {
                            // A move with the left button up commits the element here, because the
                            // release may have happened where OnMouseUp did not run.
                            diagramVM.FixAddAction(_newGraphicalElement.Id);
                            _newGraphicalElement = null;
                            (Application.Current.MainWindow as MainWindow).Mode = EditorMode.SelectionMode;
                        }
                    }
                    break;
                case EditorMode.LineDrawingMode:
                    // handle line creation
                    if (_newGraphicalElement != null)
                    {
                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            Point p = newP;

                            double deltaX = p.X - diagramVM.MouseClickPoint.X;
                            double deltaY = p.Y - diagramVM.MouseClickPoint.Y;

                            if (Math.Abs(deltaX) > Math.Abs(deltaY))
                            {
                                _newGraphicalElement.Width = Math.Abs(deltaX);
                                _newGraphicalElement.Height = ((LineAttributesViewModel)_newGraphicalElement.Attributes).LineThicknessIndex;

                                _newGraphicalElement.Top = _startTop - 4d;

                                ((LineAttributesViewModel)_newGraphicalElement.Attributes).Vertical = false;

                                if (deltaX < 0)
                                {
                                    _newGraphicalElement.Left = _startLeft + deltaX;
                                }
                            }
                            else if (Math.Abs(deltaX) < Math.Abs(deltaY))
                            {
                                _newGraphicalElement.Width = ((LineAttributesViewModel)_newGraphicalElement.Attributes).LineThicknessIndex;
                                _newGraphicalElement.Height = Math.Abs(deltaY);

                                _newGraphicalElement.Left = _startLeft - 4d;

                                ((LineAttributesViewModel)_newGraphicalElement.Attributes).Vertical = true;

                                if (deltaY < 0)
                                {
                                    _newGraphicalElement.Top = _startTop + deltaY;
                                }
                            }
                            else
                            {
                                // On equal distances, including no movement at all, the line is
                                // made vertical, but Left is set to the click itself without the
                                // 4-unit shift.
                                _newGraphicalElement.Width = ((LineAttributesViewModel)_newGraphicalElement.Attributes).LineThicknessIndex;
                                _newGraphicalElement.Height = Math.Abs(deltaY);

                                _newGraphicalElement.Left = _startLeft;

                                ((LineAttributesViewModel)_newGraphicalElement.Attributes).Vertical = true;

                                if (deltaY < 0)
                                {
                                    _newGraphicalElement.Top = _startTop + deltaY;
                                }
                            }
                        }
                        else
                        {
                            diagramVM.FixAddAction(_newGraphicalElement.Id);
                            _newGraphicalElement = null;
                            (Application.Current.MainWindow as MainWindow).Mode = EditorMode.SelectionMode;
                        }
                    }
                    break;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Shows the paste preview again when the pointer returns to the canvas in editor mode;
        /// like CheckLeaveCanvas, it requires a DiagramViewModel in DataContext.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            MainWindow mw = Application.Current.MainWindow as MainWindow;
            if (mw.currdata.IsEditorMode == false)
                return;

            base.OnMouseEnter(e);

            DiagramViewModel _diagramViewModel = DataContext as DiagramViewModel;

            if (_diagramViewModel.pastePreviewWindow != null)
            {
                _diagramViewModel.pastePreviewWindow.Show();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // When MainWindow is not a MainWindow, the editor-mode check is skipped and the leave
            // handling still runs.
            if (Application.Current == null) return;
            if (Application.Current.MainWindow as MainWindow != null)
                if ((Application.Current.MainWindow as MainWindow).currdata.IsEditorMode == false)
                    return;

            base.OnMouseLeave(e);

            MainWindow mw = Application.Current.MainWindow as MainWindow;

            DiagramViewModel _diagramViewModel = DataContext as DiagramViewModel;

            {
                // The flag stays set until the next mouse move over the canvas.
                _leaveCanvas = true;

                #region "_currentDiagramViewModel.pastePreviewWindow.Hide()"
                
                if (_diagramViewModel != null)
                if (_diagramViewModel.pastePreviewWindow != null)
                {
                    _diagramViewModel.pastePreviewWindow.Hide();
                }

                #endregion
            }
        }

        /// <summary>
        /// Accepts only DragObject data whose content type's full name contains "SCADAElement" or
        /// "TUButton", with SCADA checked first. The new item is clamped to non-negative
        /// coordinates, given the top ZIndex, added, committed and shown in the attribute editor.
        /// Any other drop is ignored but still marked handled.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            DiagramViewModel diagramViewModel = DataContext as DiagramViewModel;

            DragObject dragObject = e.Data.GetData(typeof(DragObject)) as DragObject;
            if (dragObject != null && diagramViewModel != null)
            {
                diagramViewModel.ClearSelectionCommand.Execute(null);

                Point point = e.GetPosition(this);

                // IndexOf is a case-sensitive substring search, so any type whose full name
                // contains this text takes this branch.
                if (dragObject.ContentType.FullName.IndexOf("SCADAElement") >= 0)
                {
                    DiagramSCADAElementViewModel SCADAElement = DiagramSCADAElementViewModel.CreateFromDragObject(dragObject, (DiagramViewModel)DataContext);
                    
                    SCADAElement.Left = Math.Max(0, point.X);
                    SCADAElement.Top = Math.Max(0, point.Y);
                    SCADAElement.ZIndex = diagramViewModel.Items.Count;
                    SCADAElement.IsSelected = true;
                    SCADAElement.IsInvalid = false;

                    // Add it to the diagram
                    diagramViewModel.AddItemCommand.Execute(SCADAElement);
                    diagramViewModel.MoveEntity(0d, 0d, true);

                    {
                        diagramViewModel.FixAddAction(SCADAElement.Id);
                        
                        // show attribute editor
                        MainWindow.UpdateItemAttributeEditor.Execute(SCADAElement, null);
                    }
                }
                else if (dragObject.ContentType.FullName.IndexOf("TUButton") >= 0)
                {
                    DiagramGraphicalElementViewModel TUButtonAdd = DiagramGraphicalElementViewModel.CreateFromDragObject(dragObject, (DiagramViewModel)DataContext);
                                        
                    TUButtonAdd.Left = Math.Max(0, point.X);
                    TUButtonAdd.Top = Math.Max(0, point.Y);
                    TUButtonAdd.ZIndex = diagramViewModel.Items.Count;
                    TUButtonAdd.IsSelected = true;
                    TUButtonAdd.IsInvalid = false;

                    diagramViewModel.AddItemCommand.Execute(TUButtonAdd);
                    diagramViewModel.MoveEntity(0d, 0d, true);
                    diagramViewModel.FixAddAction(TUButtonAdd.Id);
                    // показать строку атрибутов
                    MainWindow.UpdateItemAttributeEditor.Execute(TUButtonAdd, null);
                }
            }

            e.Handled = true;
        }
        
        /// <summary>
        /// Returns the extent of all children plus a 10-unit margin, using each child's last
        /// measured DesiredSize without measuring again, so it reflects the most recent layout
        /// pass. With no children the result is 10x10; a child at (100,40) sized 50x20 gives
        /// 160x70.
        /// </summary>
        public Size CalcHolstSize()
        {
            Size holstSize = new Size();

            foreach (UIElement element in InternalChildren)
            {
                // Get the left and top properties of the child. 
                // They will be Double.NaN if not set.
                double left = Canvas.GetLeft(element);
                double top = Canvas.GetTop(element);

                // If not set, use zero.
                left = Double.IsNaN(left) ? 0 : left;
                top = Double.IsNaN(top) ? 0 : top;

                Size elementDesiredSize = element.DesiredSize;

                if (!double.IsNaN(elementDesiredSize.Width) && !double.IsNaN(elementDesiredSize.Height))
                {
                    // A child with a negative Left or Top adds less than its own size, because the
                    // extent is measured from the origin.
                    holstSize.Width = Math.Max(holstSize.Width, left + elementDesiredSize.Width);
                    holstSize.Height = Math.Max(holstSize.Height, top + elementDesiredSize.Height);
                }
            }

            // Add a little margin.
            holstSize.Width += 10;
            holstSize.Height += 10;
            
            return holstSize;
        }

        /// <summary>
        /// Unlike a plain Canvas, which reports no size of its own, this returns the children's
        /// extent plus a 10-unit margin, so an enclosing scroll viewer can reach every item. Each
        /// child is measured with the constraint the canvas receives rather than with infinite
        /// space.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size holstSize = new Size();

            foreach (UIElement element in InternalChildren)
            {
                // Get the left and top properties of the child. 
                // They will be Double.NaN if not set.
                double left = Canvas.GetLeft(element);
                double top = Canvas.GetTop(element);

                // If not set, use zero.
                left = Double.IsNaN(left) ? 0 : left;
                top = Double.IsNaN(top) ? 0 : top;

                // Measuring first is what makes DesiredSize current before it is read below.
                element.Measure(constraint);

                Size elementDesiredSize = element.DesiredSize;

                if (!double.IsNaN(elementDesiredSize.Width) && !double.IsNaN(elementDesiredSize.Height))
                {
                    holstSize.Width = Math.Max(holstSize.Width, left + elementDesiredSize.Width);
                    holstSize.Height = Math.Max(holstSize.Height, top + elementDesiredSize.Height);
                }
            }

            // Add a little margin.
            holstSize.Width += 10;
            holstSize.Height += 10;
            return holstSize;
        }
    }
}
