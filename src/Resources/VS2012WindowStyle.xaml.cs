/*
 * Custom window chrome: event handlers for title bar, icon, caption buttons and resize borders
 * defined in a window ControlTemplate. Most handlers find their Window through the template's
 * TemplatedParent using ForWindowFromTemplate and then act on it. Border resizing goes through
 * Win32 SendMessage with WM_SYSCOMMAND. The full-screen button ignores its sender and drives the
 * application's main window and its MainWindowViewModel flags directly.
 */
using KIWIMonitor.ViewModels;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace KIWIMonitor.Resources
{
    /// <summary>
    /// Helpers that find the Window that owns a UI element and run an action on it.
    /// </summary>
    internal static class LocalExtensions
    {
        /// <summary>
        /// The walk starts at the parent, so an object that is itself a Window is not matched. It
        /// stops at the first Window ancestor. If the object is not a DependencyObject or has no
        /// Window ancestor, the action never runs.
        /// </summary>
        public static void ForWindowFromChild(this object childDependencyObject, Action<Window> action)
        {
            DependencyObject testIfDependencyObj = childDependencyObject as DependencyObject;

            while (testIfDependencyObj != null)
            {
                testIfDependencyObj = VisualTreeHelper.GetParent(testIfDependencyObj);
                if (testIfDependencyObj is Window)
                {
                    action((testIfDependencyObj as Window));
                    return;
                }
            }
        }
        
        /// <summary>
        /// Only works for elements inside the window's ControlTemplate, whose TemplatedParent is
        /// the Window. Every handler routed through here also caps the window's MaxWidth and
        /// MaxHeight at the maximized primary-screen size.
        /// </summary>
        public static void ForWindowFromTemplate(this object templateFrameworkElement, Action<Window> action)
        {
            Window r = (templateFrameworkElement as FrameworkElement).TemplatedParent as Window;
            r.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
            r.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            if (null != r)
                action(r);
        }

        /// <summary>
        /// WindowInteropHelper returns IntPtr.Zero while the window has no native handle yet.
        /// </summary>
        public static IntPtr GetWindowHandle(this Window window)
        {
            return new WindowInteropHelper(window).Handle;
        }
    }

    public partial class VS2012WindowStyle
    {           
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        private const int WM_SYSCOMMAND = 274;
        /// <summary>
        /// SC_SIZE is combined with a SizingAction in DragSize, and SC_KEYMENU is sent from the
        /// icon handler.
        /// </summary>
        private const int SC_SIZE = 61440;
        private const int SC_KEYMENU = 61696;

        /// <summary>
        /// DragSize adds a value to SC_SIZE to pick the edge or corner being dragged. For example,
        /// SouthEast gives 61440 + 8 = 61448.
        /// </summary>
        public enum SizingAction
        {
            North = 3,
            South = 6,
            East = 2,
            West = 1,
            NorthEast = 5,
            NorthWest = 4,
            SouthEast = 8,
            SouthWest = 7
        }

        /// <summary>
        /// Each of the eight border handlers forwards a fixed direction to OnSize.
        /// </summary>
        private void OnSizeSouth(object sender, MouseButtonEventArgs e)
        {
            OnSize(sender, SizingAction.South);
        }

        private void OnSizeNorth(object sender, MouseButtonEventArgs e)
        {
            OnSize(sender, SizingAction.North);
        }

        private void OnSizeEast(object sender, MouseButtonEventArgs e)
        {
            OnSize(sender, SizingAction.East);
        }

        private void OnSizeWest(object sender, MouseButtonEventArgs e)
        {
            OnSize(sender, SizingAction.West);
        }

        private void OnSizeNorthWest(object sender, MouseButtonEventArgs e)
        {
            OnSize(sender, SizingAction.NorthWest);
        }

        private void OnSizeNorthEast(object sender, MouseButtonEventArgs e)
        {
            OnSize(sender, SizingAction.NorthEast);
        }

        private void OnSizeSouthEast(object sender, MouseButtonEventArgs e)
        {
            OnSize(sender, SizingAction.SouthEast);
        }

        private void OnSizeSouthWest(object sender, MouseButtonEventArgs e)
        {
            OnSize(sender, SizingAction.SouthWest);
        }

        /// <summary>
        /// Sizing starts only while the left button is held and the window is Normal. Maximized and
        /// minimized windows ignore drags on the border.
        /// </summary>
        private void OnSize(object sender, SizingAction action)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                sender.ForWindowFromTemplate(w =>
                {
                    if (w.WindowState == WindowState.Normal)
                        DragSize(w.GetWindowHandle(), action);
                });

                
            }
        }

        /// <summary>
        /// A double-click on the icon closes the window. A single click sends SC_KEYMENU with a
        /// space character as lParam, which opens the window's system menu.
        /// </summary>
        private void IconMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                sender.ForWindowFromTemplate(w => w.Close());
            }
            else
            {
                sender.ForWindowFromTemplate(w => SendMessage(w.GetWindowHandle(), WM_SYSCOMMAND,
                                    (IntPtr)SC_KEYMENU, (IntPtr)' '
                                ));

                
            }
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            sender.ForWindowFromTemplate(w => w.Close());
        }

        private void MinButtonClick(object sender, RoutedEventArgs e)
        {
            sender.ForWindowFromTemplate(w => w.WindowState = WindowState.Minimized);
        }

        /// <summary>
        /// Cycles the main window through three states. Normal goes to full screen with tabs shown,
        /// which then goes to full screen with tabs hidden, which then goes back to Normal. The
        /// else branch also catches IsHideTabs true with IsFullScreen false. Both full-screen
        /// states set MaxHeight to PrimaryScreenHeight, replacing the cap that
        /// ForWindowFromTemplate applies.
        /// </summary>
        private void FullButtonClick(object sender, RoutedEventArgs e)
        {
           
            if (!(((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsHideTabs & !(((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsFullScreen)
            {
                (((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsHideTabs = false;
                (((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsFullScreen = true;
                ((MainWindow)Application.Current.MainWindow).WindowState = WindowState.Maximized;
                ((MainWindow)Application.Current.MainWindow).MaxHeight = SystemParameters.PrimaryScreenHeight;
            }
            else if (!(((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsHideTabs & (((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsFullScreen)
            {
                (((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsHideTabs = true;
                (((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsFullScreen = true;
                ((MainWindow)Application.Current.MainWindow).WindowState = WindowState.Maximized;
                ((MainWindow)Application.Current.MainWindow).MaxHeight = SystemParameters.PrimaryScreenHeight;
            }
            else
            {
                (((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsFullScreen = false;
                (((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsHideTabs = false;
                ((MainWindow)Application.Current.MainWindow).WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Any state other than Maximized, including Minimized, becomes Maximized.
        /// </summary>
        private void MaxButtonClick(object sender, RoutedEventArgs e)
        {
            sender.ForWindowFromTemplate(w => w.WindowState = w.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized);
        }

		/// <summary>
		/// A double-click toggles maximize through MaxButtonClick. DragMove is called only while
		/// the left button is pressed, because WPF's DragMove throws otherwise.
		/// </summary>
		private void TitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount > 1)
			{
				MaxButtonClick(sender, e);
			}
			else if (e.LeftButton == MouseButtonState.Pressed)
			{
				sender.ForWindowFromTemplate(w => w.DragMove());
			}
		}

        /// <summary>
        /// Dragging the title bar of a maximized window restores it under the cursor and continues
        /// as a normal move.
        /// </summary>
        private void TitleBarMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                sender.ForWindowFromTemplate(w =>
                {
                    if (w.WindowState == WindowState.Maximized)
                    {
                        // BeginInit and EndInit group the state change and the new position, so
                        // layout handles them together.
                        w.BeginInit();
                        const double windowBorder = 40;
                        Point pos = e.MouseDevice.GetPosition(w);
                        double oldSize = Math.Max(w.ActualWidth - 2 * windowBorder, windowBorder);
                        w.WindowState = WindowState.Normal;
                        double newSize = Math.Max(w.ActualWidth - 2 * windowBorder, windowBorder);
                        // Keeps the cursor at the same relative spot on the title bar. For
                        // example, with oldSize 1840 (width 1920), newSize 920 (width 1000) and
                        // pos.X 1000, Left is 960 × (1 − 0.5) = 480.
                        w.Left = (pos.X - windowBorder) * (1 - newSize / oldSize);
                        // The restored window's Top is set to -7 whatever the cursor's vertical
                        // position.
                        w.Top = -7;
                        w.EndInit();
                        // The window is now Normal, so DragMove continues the same mouse drag as a
                        // move.
                        w.DragMove();
                    }
                });
            }
        }

		/// <summary>
		/// SendMessage waits until the system has handled the sizing command before the second
		/// message is sent.
		/// </summary>
		private void DragSize(IntPtr handle, SizingAction sizingAction)
        {
            SendMessage(handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + (int)sizingAction), IntPtr.Zero);
            SendMessage(handle, 514, IntPtr.Zero, IntPtr.Zero);
		}
    }
}
