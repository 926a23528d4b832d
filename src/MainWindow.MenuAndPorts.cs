/*
 * Handles the main window's menu and toolbar commands, the editing of port settings, and the
 * opening of device journals. Port edits go through a copy-and-apply cycle: the change button
 * copies a port's settings into its temporary fields, apply copies them back and marks the data
 * unsaved, and cancel clears them. Deleting or changing ports needs editor mode, which
 * EditMode_Click grants by password, and while monitoring runs these actions first offer to stop
 * it. CurrData holds window-wide flags bound to the UI, and its unsaved flag is kept in step with
 * the project's. ShowJournal fills per-device journal collections, and UpdateSelectedJournal binds
 * them to two list views.
 */
using KIWIMonitor.Controls;
using KIWIMonitor.Dialogs;
using KIWIMonitor.Models;
using KIWIMonitor.Modbus;
using KIWIMonitor.StationElements;
using KIWIMonitor.Utility;
using KIWIMonitor.ViewModels;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace KIWIMonitor
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Binds each of the two journal list views to one of the device's collections, chosen by
        /// the combo index: 0 is the event log, 1 the message log and 2 the oscillogram list. Any
        /// other index leaves that view's ItemsSource as it was. Indexes 0 and 1 count as journals,
        /// so only for them is the "download all" button of that view shown. For example,
        /// SelectedJournal1 = 2 binds OscLog, sets IsJournal1 to false and hides BtnDloadAll1.
        /// </summary>
        public void UpdateSelectedJournal(DeviceItem dev)
        {
            if (DevicesViewModel.SelectedJournal1 == 0) JournalListView1.ItemsSource = dev.EventLog;
            if (DevicesViewModel.SelectedJournal1 == 1) JournalListView1.ItemsSource = dev.MessageLog;
            if (DevicesViewModel.SelectedJournal1 == 2) JournalListView1.ItemsSource = dev.OscLog;
            if (DevicesViewModel.SelectedJournal2 == 0) JournalListView2.ItemsSource = dev.EventLog;
            if (DevicesViewModel.SelectedJournal2 == 1) JournalListView2.ItemsSource = dev.MessageLog;
            if (DevicesViewModel.SelectedJournal2 == 2) JournalListView2.ItemsSource = dev.OscLog;
            if (DevicesViewModel.SelectedJournal1 <= 1) DevicesViewModel.IsJournal1 = true; else DevicesViewModel.IsJournal1 = false;
            if (DevicesViewModel.SelectedJournal2 <= 1) DevicesViewModel.IsJournal2 = true; else DevicesViewModel.IsJournal2 = false;
            if (DevicesViewModel.IsJournal1) BtnDloadAll1.Visibility = Visibility.Visible; else BtnDloadAll1.Visibility = Visibility.Hidden;
            if (DevicesViewModel.IsJournal2) BtnDloadAll2.Visibility = Visibility.Visible; else BtnDloadAll2.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Makes dev the journal device, shows the journal panel and rebuilds the device's three
        /// collections from its last downloaded journal and oscillogram lists. It then switches to
        /// the journal tab and binds the views.
        /// </summary>
        public void ShowJournal(DeviceItem dev)
        {
            JournalDev = dev;
            gJournalDev.DataContext = JournalDev;
            JournalEmptyLbl.Visibility = Visibility.Hidden;
            JournalPnl.Visibility = Visibility.Visible;
            // New collections replace the old ones, so entries from an earlier showing are never
            // kept; the views are rebound to them at the end by UpdateSelectedJournal.
            DevicesViewModel.CurrentJournal1 = new ObservableCollection<ResponseJsonGetJournalResultItem>();
            DevicesViewModel.CurrentJournal2 = new ObservableCollection<ResponseJsonGetJournalResultItem>();
            dev.MessageLog = new ObservableCollection<ResponseJsonGetJournalResultItem>();
            dev.EventLog = new ObservableCollection<ResponseJsonGetJournalResultItem>();
            dev.OscLog = new ObservableCollection<ResponseJsonGetJournalResultItem>();
            DevicesViewModel.SelectedJournalDev = dev;
            CmbJournal1.SelectedIndex = DevicesViewModel.SelectedJournal1;
            CmbJournal2.SelectedIndex = DevicesViewModel.SelectedJournal2;
            // Items are sorted by their type string. A journal item whose type is neither
            // "message_log" nor "event_log" is dropped, and so is an oscillogram item whose type
            // isn't "oscillogram_file". A null journals or osclist leaves that collection empty.
            if (dev.journals != null)
                foreach (var t in dev.journals.result.items)
                {
                    if (t.type == "message_log")
                    {
                        dev.MessageLog.Add(t);
                    }
                    if (t.type == "event_log")
                    {
                        dev.EventLog.Add(t);
                    }
                }
            if (dev.osclist != null)
                foreach (var t in dev.osclist.result.items)
                {
                    if (t.type == "oscillogram_file")
                    {
                        dev.OscLog.Add(t);
                    }
                }
            // The tab switch is queued on the dispatcher rather than made at once, so it happens
            // after this handler and the bindings below have run.
            Dispatcher.BeginInvoke(new Action(() => TabControlMenu.SelectedItem = JournalTab));
            UpdateSelectedJournal(dev);
        }
        /// <summary>
        /// Opens a context menu for the device double-clicked in the list. The device is first
        /// stored in currdata.currdevforcontextmenu, where the SelectionProps click handlers can
        /// read it. Web devices get a journal item, RTU devices a connect item, and TCP devices
        /// only the separator; each menu then gets its TU entries from GenerateTUPopUp. A
        /// double-click on an empty row gives a null SelectedItem and returns.
        /// </summary>
        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DeviceItem currdev = (sender as ListView).SelectedItem as DeviceItem;
            if (currdev == null) return;
            if (currdev.IsWEB)
            {
                (Application.Current.MainWindow as MainWindow).currdata.currdevforcontextmenu = currdev;
                ContextMenu cm = new ContextMenu();
                MenuItem menuItem1 = new MenuItem();
                menuItem1.Header = "Показать журнал (Agave)";
                menuItem1.Click += new RoutedEventHandler(SelectionProps.ShowJournal_Click);
                cm.Items.Add(menuItem1);
                Separator separator0 = new Separator();
                cm.Items.Add(separator0);
                SelectionProps.GenerateTUPopUp(currdev, cm);
                cm.PlacementTarget = sender as Button;
                cm.IsOpen = true;
            }
            else
            {
                // The TCP and RTU checks are independent of each other; neither is reached for a
                // web device.
                if (currdev.IsTCP)
                {
                    (Application.Current.MainWindow as MainWindow).currdata.currdevforcontextmenu = currdev;
                    ContextMenu cm = new ContextMenu();
                    Separator separator0 = new Separator();
                    cm.Items.Add(separator0);
                    SelectionProps.GenerateTUPopUp(currdev, cm);
                    cm.PlacementTarget = sender as Button;
                    cm.IsOpen = true;
                }
                if (currdev.IsRTU)
                {
                    (Application.Current.MainWindow as MainWindow).currdata.currdevforcontextmenu = currdev;
                    ContextMenu cm = new ContextMenu();
                    MenuItem menuItem1 = new MenuItem();
                    menuItem1.Header = "Подключиться к устройству (только RTU и TCP)";
                    menuItem1.Click += new RoutedEventHandler(SelectionProps.GoToKiwi_Click);
                    cm.Items.Add(menuItem1);
                    Separator separator0 = new Separator();
                    cm.Items.Add(separator0);
                    SelectionProps.GenerateTUPopUp(currdev, cm);
                    cm.PlacementTarget = sender as Button;
                    cm.IsOpen = true;
                }
            }
        }
        /// <summary>
        /// Opens the button's own context menu on a left click, so the preset list appears without
        /// a right click. Elements with no ContextMenu are ignored.
        /// </summary>
        private void AddPresetButton_Click(object sender, RoutedEventArgs e)
        {
            var t = sender as FrameworkElement;
            if (t != null && t.ContextMenu != null)
            {
                t.ContextMenu.IsOpen = true;
            }
        }
        /// <summary>
        /// Starts a new project: monitoring is stopped before the port, device and diagram
        /// collections are emptied, and then the empty scheme is loaded.
        /// </summary>
        private void DiagramCreate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StopMonitoring();
            DevicesViewModel.PortsCollection.Clear();
            DevicesViewModel.DevicesCollection.Clear();
            // Items can be null here, so it is created first; Clear then always has a collection
            // to work on.
            if (CurrentDiagram.Items == null) CurrentDiagram.Items = new ObservableCollection<DiagramItemViewModelBase>();
            CurrentDiagram.Items.Clear();
            DeviceViewModel.PublicDiagramCollection.Clear();
            // A new project starts with the one empty scheme of EmptyConfig.xml, with an Id of its own.
            LoadFromXMLFileEmpty(null);
        }
        /// <summary>
        /// Deletes the clicked port together with every other port of the same Group. It needs
        /// editor mode, and while monitoring runs the user must agree to stop it; Cancel leaves
        /// everything unchanged. The delete itself needs a second Yes.
        /// </summary>
        private void BtnDelPort_Click_1(object sender, RoutedEventArgs e)
        {
            if (!(Application.Current.MainWindow as MainWindow).currdata.IsEditorMode)
            {
                MessageBox.Show("Не включен режим редактирования");
            } 
            else
            {
                if (currdata.PortsIsOpened)
                {
                    MessageBoxResult res = MessageBox.Show("Необходимо отключить мониторинг перед удалением портов.  Отключить мониторинг?",
                    "KIWI-Monitor", MessageBoxButton.OKCancel);
                    switch (res)
                    {
                        case MessageBoxResult.Cancel:
                            return;
                        case MessageBoxResult.OK:
                            StopMonitoring();
                            break;
                    }
                }
                var info = (sender as FrameworkElement).DataContext as PortItem;
                MessageBoxResult mbr = MessageBox.Show("Вы действительно хотите удалить порт?", "Удаление порта", MessageBoxButton.YesNo);
                if (mbr == MessageBoxResult.Yes)
                {
                    if (info == null) return;
                    // Removing at index i shifts the next port into i, so i is stepped back to
                    // check that slot again. For groups [A, A, B] and a deleted A, both A ports go
                    // and B remains.
                    for (int i = 0; i < DevicesViewModel.PortsCollection.Count; i++)
                    {
                        if (DevicesViewModel.PortsCollection[i].Group == info.Group)
                        {
                            DevicesViewModel.PortsCollection.Remove(DevicesViewModel.PortsCollection[i]);
                            i--;
                        }
                    }
                    // After the removal the project is marked changed, the device view is
                    // refreshed and the toolbar port state is computed again from the ports that
                    // are left.
                    _project.HasUnsavedChanges = true;
                    _view.Refresh();
                    UpdateAllPortsState();
                }
            }
        }
        /// <summary>
        /// Window-wide state shared by the handlers and bound by the UI. Only the properties with a
        /// backing field raise PropertyChanged; the auto-properties such as IsEditorMode,
        /// IsSuperMode and IsMySqlMode change without notifying bindings.
        /// </summary>
        public class CurrData : INotifyPropertyChanged
        {
            /// <summary>
            /// Device of the last opened device context menu; HandleDoubleClick sets it before the
            /// menu opens.
            /// </summary>
            public DeviceItem currdevforcontextmenu { get; set; }
            public bool Kindex_imported;
            private bool hasUnsavedData;
            /// <summary>
            /// Setting this flag to a new value also sets the project's HasUnsavedChanges to it, so
            /// clearing it clears the project's flag too. The project's setter sets this flag back,
            /// which then is no change and ends there. While the Project resource is being created
            /// there is no project yet to pass it on to.
            /// </summary>
            public bool HasUnsavedData
            {
                get => hasUnsavedData;
                set
                {
                    if (hasUnsavedData == value) return;
                    hasUnsavedData = value;
                    Changed(nameof(HasUnsavedData));
                    var project = (Application.Current.MainWindow as MainWindow)._project;
                    if (project != null) project.HasUnsavedChanges = value;
                }
            }
            public PortItem currentport { get; set; }
            public string LastSelectedProject { get; set; }
            public bool IsEditorMode { get; set; }
            public bool IsSuperMode { get; set; }
            public bool IsMySqlMode { get; set; }
            private bool portsIsOpened, archState, isSelectionMode;
            private int allPortsState, allDevicesState;
            /// <summary>
            /// The monitoring toolbar button shows and sets this flag; StartMonitoring reads it as
            /// the wanted state.
            /// </summary>
            public bool PortsIsOpened { get => portsIsOpened; set { portsIsOpened = value; Changed(nameof(PortsIsOpened)); } }
            public bool SettingsIsOpened { get; set; }
            public List<TimeSpan> ListTS = new List<TimeSpan>();
            /// <summary>
            /// State lights of the toolbar: 0 none, 1 some, 2 all ports open / devices connected.
            /// </summary>
            public int AllPortsState { get => allPortsState; set { allPortsState = value; Changed(nameof(AllPortsState)); } }
            public int AllDevicesState { get => allDevicesState; set { allDevicesState = value; Changed(nameof(AllDevicesState)); } }
            /// <summary>
            /// Connected to the archive server.
            /// </summary>
            public bool ArchState { get => archState; set { archState = value; Changed(nameof(ArchState)); } }
            public bool IsSelectionMode { get => isSelectionMode; set { isSelectionMode = value; Changed(nameof(IsSelectionMode)); } }

            public event PropertyChangedEventHandler PropertyChanged;
            private void Changed(string propName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// Any edit in a bound combo box or text box marks the project changed, except while the
        /// project is loading, when these events come from filling the controls.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(!_project.isLoading)_project.HasUnsavedChanges = true;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(!_project.isLoading)_project.HasUnsavedChanges = true;
        }
        private void DiagramCreate_Executed(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Same sequence as DiagramCreate_Executed: monitoring is stopped, all collections are
        /// emptied, and the empty scheme is loaded.
        /// </summary>
        private void CreateNew_Click(object sender, RoutedEventArgs e)
        {
            StopMonitoring();
            DevicesViewModel.PortsCollection.Clear();
            DevicesViewModel.DevicesCollection.Clear();
            if (CurrentDiagram.Items == null) CurrentDiagram.Items = new ObservableCollection<DiagramItemViewModelBase>();
            CurrentDiagram.Items.Clear();
            DeviceViewModel.PublicDiagramCollection.Clear();
            LoadFromXMLFileEmpty(null);
        }
        private void MenuItemOpen_Click(object sender, RoutedEventArgs e)
        {
            // Any exception raised while loading the chosen file is caught and shown with its
            // message and stack trace. The file is loaded only when the dialog returns true.
            OpenFileDialog fileDialog = new OpenFileDialog { Filter = "Designer Files (*.xml)|*.xml|All Files (*.*)|*.*", Title = "Импортировать из ..." };
            if (fileDialog.ShowDialog() == true)
            {
                try
                {
                    LoadFromXMLFile(fileDialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Дополнительная информация: \n\n{ex.Message}\n\n{ex.StackTrace}", "Неверный формат файла", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Passes false to Save_Executed; the exit path passes true and uses its result to decide
        /// whether to shut down.
        /// </summary>
        private void MenuItemSave_Click(object sender, RoutedEventArgs e)
        {
            Save_Executed(false);
        }
        /// <summary>
        /// Exits the application: it asks to save when there are unsaved changes, and otherwise
        /// closes at once. Both closing paths abort every thread in threads, start cmd.exe to
        /// delete the scheduled task KIWI-Monitor\KIWI-Monitor without waiting for it, and shut the
        /// application down.
        /// </summary>
        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            var model = DataContext as MainWindowViewModel;
            if (_project.HasUnsavedChanges)
            {
                // Save_Executed(true) returning false means the user backed out, so the application
                // keeps running. Any other result shuts it down.
                bool cancelled = !Save_Executed(true);
                if (!cancelled)
                {
                    foreach (Thread thr in threads) { thr.Abort(); }
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = "cmd.exe";
                    psi.Arguments = @"/C schtasks /delete  /F /TN KIWI-Monitor\KIWI-Monitor ";
                    Process.Start(psi);
                    Application.Current.Shutdown();
                }
            }
            else
            {
                foreach (Thread thr in threads) { thr.Abort(); }
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "cmd.exe";
                psi.Arguments = @"/C schtasks /delete  /F /TN KIWI-Monitor\KIWI-Monitor ";
                Process.Start(psi);
                Application.Current.Shutdown();
            }
        }
        /// <summary>
        /// Shows the About dialog with the version number of the running assembly.
        /// </summary>
        private void About_Click(object sender, RoutedEventArgs e)
        {
            var aboutWindow = new AboutDialog();
            Assembly assembly = Assembly.GetExecutingAssembly();
            aboutWindow.VersionString.Text = "Версия " + assembly.GetName().Version;
            aboutWindow.ShowDialog();
        }

        /// <summary>
        /// Toggles editor mode. When it is off, a password dialog opens, and each accepted password
        /// sets its own mix of flags and status bar colour: the first sets editor, super and MySQL
        /// mode (dark red), the second editor and super mode (dark green), the third editor mode
        /// only (dark orange). A wrong password or a closed dialog clears the editor and super
        /// flags and turns the bar cadet blue.
        /// </summary>
        private void EditMode_Click(object sender, RoutedEventArgs e)
        {
            if (!(Application.Current.MainWindow as MainWindow).currdata.IsEditorMode)
            {
                var passWindow = new WindowPassword();
                if (passWindow.ShowDialog() == true)
                {
                    if (passWindow.Password == "8844")
                    {
                        (Application.Current.MainWindow as MainWindow).currdata.IsEditorMode = true;
                        (Application.Current.MainWindow as MainWindow).currdata.IsSuperMode = true;
                        (Application.Current.MainWindow as MainWindow).currdata.IsMySqlMode = true;
                        // Editor mode also shows the library and property tabs; the branches that
                        // refuse access leave their visibility unchanged.
                        libraryTab.Visibility = Visibility.Visible;
                        propertyTab.Visibility = Visibility.Visible;
                        Application.Current.Dispatcher.Invoke(new Action(() => Statusbar.Background = Brushes.DarkRed));
                    }
                    else if (passWindow.Password == "1610")
                    {
                        (Application.Current.MainWindow as MainWindow).currdata.IsEditorMode = true;
                        (Application.Current.MainWindow as MainWindow).currdata.IsSuperMode = true;
                        libraryTab.Visibility = Visibility.Visible;
                        propertyTab.Visibility = Visibility.Visible;
                        Application.Current.Dispatcher.Invoke(new Action(() => Statusbar.Background = Brushes.DarkGreen));
                    }
                    else if (passWindow.Password == "1234")
                    {
                        (Application.Current.MainWindow as MainWindow).currdata.IsEditorMode = true;
                        (Application.Current.MainWindow as MainWindow).currdata.IsSuperMode = false;
                        libraryTab.Visibility = Visibility.Visible;
                        propertyTab.Visibility = Visibility.Visible;
                        Application.Current.Dispatcher.Invoke(new Action(() => Statusbar.Background = Brushes.DarkOrange));
                    }
                    else
                    {
                        (Application.Current.MainWindow as MainWindow).currdata.IsEditorMode = false;
                        (Application.Current.MainWindow as MainWindow).currdata.IsSuperMode = false;
                        Application.Current.Dispatcher.Invoke(new Action(() => Statusbar.Background = Brushes.CadetBlue));
                        MessageBox.Show("Неверный пароль");
                    }
                }
                else
                {
                    (Application.Current.MainWindow as MainWindow).currdata.IsEditorMode = false;
                    (Application.Current.MainWindow as MainWindow).currdata.IsSuperMode = false;
                    Application.Current.Dispatcher.Invoke(new Action(() => Statusbar.Background = Brushes.CadetBlue));
                    MessageBox.Show("Авторизация не пройдена");
                }
            }
            else
            {
                (Application.Current.MainWindow as MainWindow).currdata.IsEditorMode = false;
                // Turning editor mode off clears only IsEditorMode and hides the two tabs;
                // IsSuperMode and IsMySqlMode keep their values.
                libraryTab.Visibility = Visibility.Hidden;
                propertyTab.Visibility = Visibility.Hidden;
                Application.Current.Dispatcher.Invoke(new Action(() => Statusbar.Background = Brushes.CadetBlue));
            }
            // Layout is updated and the editor canvas redrawn so the diagram shows the new mode
            // straight away.
            CurrentEditor.UpdateLayout();
            (Application.Current.MainWindow as MainWindow).CurrentEditor.DiagramEditorZoomBox.EditorCanvas.InvalidateVisual();
        }

        /// <summary>
        /// Opens help.chm with the shell; any exception, such as a missing file, is swallowed, so
        /// nothing is shown then.
        /// </summary>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("help.chm");
            }
            catch
            {
            }
        }
        private void MenuHelpBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("help.chm");
            }
            catch
            {
            }
        }
        /// <summary>
        /// Opens the device's oscillogram folder,
        /// Documents\KIWI-Monitor\Oscillograms\&lt;Hint&gt;\, in the shell. For a Hint of "Feeder1"
        /// the path ends in Oscillograms\Feeder1\.
        /// </summary>
        private void BtnOpenOscFolder_Click(object sender, RoutedEventArgs e)
        {
            DeviceItem info = (sender as FrameworkElement).DataContext as DeviceItem;
            if (info == null) return;
            string folder = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string pathFolder = folder + @"\KIWI-Monitor\Oscillograms\" + info.Hint + @"\";
            // The folder is opened only when DirChecker.CheckDirPath returns true for the path.
            if (DirChecker.CheckDirPath(pathFolder))
                Process.Start(new ProcessStartInfo() { FileName = pathFolder, UseShellExecute = true, Verb = "open" });
        }
        /// <summary>
        /// The WPF PasswordBox.Password property isn't a dependency property and can't be bound, so
        /// each change is copied to the port by hand.
        /// </summary>
        private void PB_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var info = (sender as FrameworkElement).DataContext as PortItem;
            info.Password = (sender as PasswordBox).Password;
        }
        /// <summary>
        /// Puts a port into edit mode by copying its settings into the temporary fields the edit
        /// form shows. It needs editor mode, and while monitoring runs the user must agree to stop
        /// it.
        /// </summary>
        private void BtnChangePort_Click(object sender, RoutedEventArgs e)
        {
            if (!(Application.Current.MainWindow as MainWindow).currdata.IsEditorMode)
            {
                MessageBox.Show("Не включен режим редактирования");
            } 
            else
            {
                if (currdata.PortsIsOpened)
                {
                    MessageBoxResult res = MessageBox.Show("Необходимо отключить мониторинг перед добавлением портов.  Отключить мониторинг?",
                    "KIWI-Monitor", MessageBoxButton.OKCancel);
                    switch (res)
                    {
                        case MessageBoxResult.Cancel:
                            return;
                        case MessageBoxResult.OK:
                            StopMonitoring();
                            break;
                    }
                }
                var info = (sender as FrameworkElement).DataContext as PortItem;
                info.IsChanging = true;
                info.TmpLogin = info.Login;
                // The temporary password starts empty instead of holding the current one; the
                // apply handlers keep the old password while it stays empty.
                info.TmpPassword = "";
                info.TmpURL = info.URL;
                info.TmpURLExt = info.URLExt;
                info.TmpPort = info.TCPPort.ToString();
                info.TmpPortExt = info.TCPPortExt.ToString();
            }
        }
        /// <summary>
        /// Copies the edited web port settings back and marks the data unsaved, which also marks
        /// the project. The port number fields are not applied here; BtnApplyChangeTCPPort_Click
        /// handles those.
        /// </summary>
        private void BtnApplyChangePort_Click(object sender, RoutedEventArgs e)
        {
            var info = (sender as FrameworkElement).DataContext as PortItem;
            info.IsChanging = false;
            info.Login = info.TmpLogin;
            // An empty temporary password means the user didn't type one, so the stored password
            // is kept.
            if (info.TmpPassword != "") info.Password = info.TmpPassword;
            info.URL = info.TmpURL;
            info.URLExt = info.TmpURLExt;
            if (Application.Current.MainWindow != null) if ((Application.Current.MainWindow as MainWindow).currdata != null) (Application.Current.MainWindow as MainWindow).currdata.HasUnsavedData = true;
        }
        /// <summary>
        /// Leaves edit mode and clears the temporary fields; the port's real settings stay as they
        /// were.
        /// </summary>
        private void BtnCancelChangePort_Click(object sender, RoutedEventArgs e)
        {
            var info = (sender as FrameworkElement).DataContext as PortItem;
            info.IsChanging = false;
            info.TmpLogin = "";
            info.TmpPassword = "";
            info.TmpURL = "";
            info.TmpURLExt = "";
        }
        /// <summary>
        /// Runs the web login test and shows its result. TestWebPort returns at its first await, so
        /// the status check below can run while the login is still in progress.
        /// </summary>
        private async void BtnTestPort_Click(object sender, RoutedEventArgs e)
        {
            PortItem itemClicked = (sender as FrameworkElement).DataContext as PortItem;
            TestWebPort(itemClicked, true);
            if (itemClicked.OpenState == false) itemClicked.PortConnectionStatus = "";
        }
        /// <summary>
        /// Copies the edited TCP port settings back, parses both port numbers and marks the data
        /// unsaved.
        /// </summary>
        private void BtnApplyChangeTCPPort_Click(object sender, RoutedEventArgs e)
        {
            var info = (sender as FrameworkElement).DataContext as PortItem;
            info.IsChanging = false;
            info.URL = info.TmpURL;
            info.URLExt = info.TmpURLExt;
            // TryParse sets res to 0 when the text isn't a valid int, so input like "50a" or ""
            // makes the port 0; "502" makes it 502.
            int.TryParse(info.TmpPort, out int res);
            info.TCPPort = res;
            int.TryParse(info.TmpPortExt, out int resExt);
            info.TCPPortExt = resExt;
            if (Application.Current.MainWindow != null) if ((Application.Current.MainWindow as MainWindow).currdata != null) (Application.Current.MainWindow as MainWindow).currdata.HasUnsavedData = true;
        }
        /// <summary>
        /// Leaves TCP edit mode and clears the temporary fields; the real URL and port values stay
        /// unchanged.
        /// </summary>
        private void BtnCancelChangeTCPPort_Click(object sender, RoutedEventArgs e)
        {
            var info = (sender as FrameworkElement).DataContext as PortItem;
            info.IsChanging = false;
            info.TmpLogin = "";
            info.TmpPassword = "";
            info.TmpPort = "";
            info.TmpURL = "";
            info.TmpURLExt = "";
        }
        /// <summary>
        /// Starts the Modbus connection test for the port. As with the web test, the status check
        /// below runs right after the test's first await.
        /// </summary>
        private async void BtnTestTCPPort_Click(object sender, RoutedEventArgs e)
        {
            PortItem itemClicked = (sender as FrameworkElement).DataContext as PortItem;
            TestTCPPort(itemClicked, true);
            if (itemClicked.OpenState == false) itemClicked.PortConnectionStatus = "";
        }
        /// <summary>
        /// Awaits the login for the port and shows the text it returns in a message box.
        /// </summary>
        static public async void TestWebPort(PortItem port, bool test)
        {
            MessageBox.Show(await LogIn(port, test));
        }
        /// <summary>
        /// Tests a Modbus TCP port and reports whether the device answered. Any response counts as
        /// success; only a null result counts as no answer.
        /// </summary>
        static public async void TestTCPPort(PortItem port, bool test)
        {
            byte[] data = null;
            if (port.Protocol == "TCP")
            {
                // For Modbus TCP a single holding-register read (count 1 at address 256) is sent
                // through the shared Modbus client, which connects to the port itself.
                data = await System.Threading.Tasks.Task.Run(() => Exchange.modbusClient.SendRequestTCP(null, port, 1, KIWIMonitor.Modbus.MB_Functions.MB_READ_HOLDING_REGISTERS, 256, 1));
            }
            // For a port whose Protocol isn't "TCP" no request is sent, so data stays null and the
            // no-answer message is shown with the port's URL and TCPPort.
            MessageBox.Show(data != null ? "Соединение успешно. Устройство ответило" : "Нет ответа от устройства " + port.URL + ":" + port.TCPPort);
        }
        /// <summary>
        /// Overload that logs in without showing the result, then clears the device's IsUpdating
        /// flag once the login has finished.
        /// </summary>
        static public async void TestWebPort(PortItem port, DeviceItem dev, bool test)
        {
            await LogIn(port, test);
            dev.IsUpdating = false;
        }
        private void ApplicationToolbar_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Opens the documentation page in the default handler for the link.
        /// </summary>
        private void DocsButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo() { FileName = "http://vendor.example/documents", UseShellExecute = true });
        }
        /// <summary>
        /// COM interface for shell shortcut files. With InterfaceIsIUnknown, COM calls its methods
        /// by their position in declaration order, so they must stay in exactly this order even
        /// though only a few of them are used.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("000214F9-0000-0000-C000-000000000046")]
        interface IShellLink
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxPath, IntPtr pfd, int fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMaxName);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cchMaxPath);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cchMaxPath);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short pwHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int piShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cchIconPath, out int piIcon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
            void Resolve(IntPtr hwnd, int fFlags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }
        /// <summary>
        /// COM class with no members; creating it with new makes the COM object behind the GUID,
        /// which CreateLink then casts to IShellLink and IPersistFile.
        /// </summary>
        [ComImport]
        [Guid("00021401-0000-0000-C000-000000000046")]
        internal class ShellLink
        {
        }
        /// <summary>
        /// Creates a desktop shortcut that starts this executable with the given scheme file. The
        /// arguments are a new random -tag on each call and -url with the quoted file name.
        /// ShortcutPath and TargetPath are not read.
        /// </summary>
        static public void CreateLink(string ShortcutPath, string TargetPath, string FileName)
        {
            IShellLink link = (IShellLink)new ShellLink();
            string exePath = "";
            exePath = Assembly.GetExecutingAssembly().Location;
            string argsString = " -tag=" + Guid.NewGuid().ToString() + " -url=\"" + FileName + "\"";
            link.SetDescription("Ярлык запуска KIWI-Monitor c файлом схемы " + FileName);
            link.SetPath(exePath);
            link.SetArguments(argsString);
            System.Runtime.InteropServices.ComTypes.IPersistFile file = (System.Runtime.InteropServices.ComTypes.IPersistFile)link;
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            SaveFileDialog saveFileDialog = new SaveFileDialog() { InitialDirectory = desktopPath, FileName = "KIWI-Monitor_" + System.IO.Path.GetFileNameWithoutExtension(FileName) };
            // A FileName of "NewConfig" means the project hasn't been saved yet; in that case the
            // user is asked to save it first and no shortcut is written.
            if (FileName == "NewConfig")
            {
                MessageBox.Show("Сначала сохраните проект");
            }
            else
            {
                // Choosing a file moves the target folder to the chosen directory; if the dialog
                // is cancelled, the desktop and the suggested name are used.
                if (saveFileDialog.ShowDialog() == true)
                {
                    desktopPath = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                }
                // ".lnk" is always appended to the chosen name. For D:\Links\KIWI-Monitor_plant
                // the shortcut becomes D:\Links\KIWI-Monitor_plant.lnk, and a name already ending
                // in .lnk gets a second extension.
                file.Save(System.IO.Path.Combine(desktopPath, System.IO.Path.GetFileName(saveFileDialog.FileName) + ".lnk"), false);
            }
        }
        /// <summary>
        /// Makes a shortcut for the current project's file; an unsaved project's name leads to the
        /// prompt in CreateLink.
        /// </summary>
        private void MenuItemProjectLink_Click(object sender, RoutedEventArgs e)
        {
            CreateLink("", "", _project.FileName);
        }
        /// <summary>
        /// When a port combo opens while monitoring runs, the user is offered to stop it. Cancel
        /// only declines the stop: the drop-down still opens with monitoring running.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            if (currdata.PortsIsOpened)
            {
                MessageBoxResult res = MessageBox.Show("Необходимо отключить мониторинг перед изменением портов.  Отключить мониторинг?",
                "KIWI-Monitor", MessageBoxButton.OKCancel);
                switch (res)
                {
                    case MessageBoxResult.Cancel:
                        break;
                    case MessageBoxResult.OK:
                        StopMonitoring();
                        break;
                }
            }
        }
        private void TextBox_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            // The device list filter reads tbFilter; the view applies it again on each change.
            _view?.Refresh();
        }

        private void TextBox_TextChanged_1(object sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// The same offer as ComboBox_DropDownOpened, made when a port text box gets focus; Cancel
        /// keeps monitoring running and the box stays editable.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (currdata.PortsIsOpened)
            {
                MessageBoxResult res = MessageBox.Show("Необходимо отключить мониторинг перед изменением портов.  Отключить мониторинг?",
                "KIWI-Monitor", MessageBoxButton.OKCancel);
                switch (res)
                {
                    case MessageBoxResult.Cancel:
                        break;
                    case MessageBoxResult.OK:
                        StopMonitoring();
                        break;
                }
            }
        }
    }
}
