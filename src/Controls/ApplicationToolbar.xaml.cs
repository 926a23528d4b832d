/*
 * Toggles the main window's editor mode from a toolbar button. When editing is off, a click opens
 * a password dialog, and the code entered decides which flags are set on the main window's shared
 * currdata: editor mode, optionally super mode, and for one code the MySql flag. A successful code
 * also shows the library and property tabs and mirrors the state into the view model's
 * IsEditorModeVM. A wrong code or a closed dialog resets the flags instead. When editing is
 * already on, a click turns it off and hides the tabs.
 */
using KIWIMonitor.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace KIWIMonitor.Controls
{
    public partial class ApplicationToolbar : UserControl
    {

        public ApplicationToolbar()
        {
            InitializeComponent();
        }

        private void EditMode_Click(object sender, RoutedEventArgs e)
        {


            // Branching on the current flag makes the button a toggle: entering editor mode goes
            // through the dialog, while leaving it never asks for anything.
            if (!((MainWindow)Application.Current.MainWindow).currdata.IsEditorMode)
            {

                WindowPassword passwordDialog = new WindowPassword();
                // ShowDialog blocks until the dialog closes and returns a nullable bool. Only true
                // counts as confirmation, so false and null both go to the else branch below.
                var dialogResult = passwordDialog.ShowDialog();

                if (dialogResult == true)
                {
                    // The entered text is compared against fixed codes, and each code grants a
                    // different combination of flags.
                    switch (passwordDialog.Password)
                    {
                        // Highest level: editor and super mode plus IsMySqlMode. This method only
                        // ever sets IsMySqlMode here and never clears it.
                        case "8844":
                            {
                                ((MainWindow)Application.Current.MainWindow).currdata.IsEditorMode = true;
                                ((MainWindow)Application.Current.MainWindow).currdata.IsSuperMode = true;
                                ((MainWindow)Application.Current.MainWindow).currdata.IsMySqlMode = true;
                                ((MainWindow)Application.Current.MainWindow).libraryTab.Visibility = Visibility.Visible;
                                ((MainWindow)Application.Current.MainWindow).propertyTab.Visibility = Visibility.Visible;
                                // Dispatcher.Invoke runs the view-model update on the UI thread.
                                // The main window's DataContext must be a MainWindowViewModel,
                                // since a failed as-cast yields null and the assignment would then
                                // throw.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    (((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsEditorModeVM = true;
                                });
                                break;
                            }
                        // Same as the previous case, except that IsMySqlMode keeps whatever value
                        // it already had.
                        case "1610":
                            {
                                ((MainWindow)Application.Current.MainWindow).currdata.IsEditorMode = true;
                                ((MainWindow)Application.Current.MainWindow).currdata.IsSuperMode = true;
                                ((MainWindow)Application.Current.MainWindow).libraryTab.Visibility = Visibility.Visible;
                                ((MainWindow)Application.Current.MainWindow).propertyTab.Visibility = Visibility.Visible;
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    (((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsEditorModeVM = true;
                                });
                                break;
                            }
                        // Editor mode without super mode; the tabs are still shown.
                        case "1234":
                            {
                                ((MainWindow)Application.Current.MainWindow).currdata.IsEditorMode = true;
                                ((MainWindow)Application.Current.MainWindow).currdata.IsSuperMode = false;
                                ((MainWindow)Application.Current.MainWindow).libraryTab.Visibility = Visibility.Visible;
                                ((MainWindow)Application.Current.MainWindow).propertyTab.Visibility = Visibility.Visible;
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    (((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsEditorModeVM = true;
                                });
                                break;
                            }
                        // Any other text, including an empty entry, clears editor and super mode
                        // and shows a wrong-password message. Tab visibility is left as it was.
                        default:
                            {
                                ((MainWindow)Application.Current.MainWindow).currdata.IsEditorMode = false;
                                ((MainWindow)Application.Current.MainWindow).currdata.IsSuperMode = false;
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    (((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsEditorModeVM = false;
                                });
                                MessageBox.Show("Неверный пароль");
                                break;
                            }

                    }
                }
                else
                {
                    // A cancelled or closed dialog resets the same flags as a wrong code and shows
                    // an authorization-failed message.
                    if (Application.Current != null)
                    {
                        ((MainWindow)Application.Current.MainWindow).currdata.IsEditorMode = false;
                        ((MainWindow)Application.Current.MainWindow).currdata.IsSuperMode = false;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            (((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsEditorModeVM = false;
                        });
                        MessageBox.Show("Авторизация не пройдена");
                    }
                }
            }
            else
            {
                ((MainWindow)Application.Current.MainWindow).currdata.IsEditorMode = false;
                ((MainWindow)Application.Current.MainWindow).libraryTab.Visibility = Visibility.Collapsed;
                ((MainWindow)Application.Current.MainWindow).propertyTab.Visibility = Visibility.Collapsed;
                // Leaving editor mode clears IsEditorMode and hides the tabs, but IsSuperMode and
                // IsMySqlMode keep their values until the next successful login overwrites them.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    (((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel).IsEditorModeVM = false;
                });
            }


            // The button state is re-read from currdata, so it shows the real mode after every
            // outcome, including a failed or cancelled login.
            EditMode.IsChecked = ((MainWindow)Application.Current.MainWindow).currdata.IsEditorMode;

            // The border width text follows the mode. For example, a wrong code leaves
            // IsEditorMode false, so the text becomes 0.
            if (((MainWindow)Application.Current.MainWindow).currdata.IsEditorMode)
                tbBorderWidth.Text = "1";
            else
                tbBorderWidth.Text = "0";

            ((MainWindow)Application.Current.MainWindow).CurrentEditor.UpdateLayout();
            ((MainWindow)Application.Current.MainWindow).CurrentEditor.DiagramEditorZoomBox.EditorCanvas.InvalidateVisual();

        }
    }
}
