/*
 * Event handlers of the main window for several tool panels. They leave port editing mode, open
 * the diagram background and element property dialogs, and switch or refresh device journals. They
 * also download oscillogram files and export journals to the user's Documents folder, build
 * per-protocol device context menus, and connect to and open the signal archive. Most handlers
 * reach shared state through the application's main window and its currdata object, or through
 * DevicesViewModel and ProjectViewModel.
 */
using DBHelper;
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;
using KIWIMonitor.Dialogs;
using KIWIMonitor.ViewModels;
using KIWIMonitor.StationElements;
using KIWIMonitor.Models;
using System.Text.Json;
using System.Diagnostics;
using System.IO;

namespace KIWIMonitor
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        // закрытие режима заполнения порта для работы с TCP
        private void BtnCancelRTUChangePort_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // The clicked control's DataContext is the port row being edited. Clearing IsChanging
            // leaves editing mode, and the project is then flagged as having unsaved changes, but
            // only when both the application main window and its currdata exist.
            PortItem currport = ((System.Windows.FrameworkElement)sender).DataContext as PortItem;
            currport.IsChanging = false;
            if (System.Windows.Application.Current.MainWindow != null)
                if (((MainWindow)System.Windows.Application.Current.MainWindow).currdata != null)
                    ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.HasUnsavedData = true;
        }

        /// <summary>
        ///Добавление фона
        /// </summary>
        private void MenuItemAdDiagramBackground_Click(object sender, RoutedEventArgs e)
        {
            // Background editing needs editor mode; otherwise the user gets a message and no
            // dialog is created.
            if (!currdata.IsEditorMode)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("Необходимо включить режим редактирования. ", "KIWI-Monitor", MessageBoxButton.OK);
                return ;
            }

            // A new dialog is built on every call and replaces the field. It is placed 50 units
            // right of and 150 units below the main window's top-left corner.
            _backgroundPropertiesFloatingWindow = new BackgroundPropertiesDialog();
            _backgroundPropertiesFloatingWindow.Owner = this;
            _backgroundPropertiesFloatingWindow.Left = Left + 50;
            _backgroundPropertiesFloatingWindow.Top = Top + 150;

            DiagramViewModel vm = ((MainWindow)System.Windows.Application.Current.MainWindow).CurrentDiagram;

            // An existing background is copied into the dialog's view model. Without one, the
            // dialog starts empty at 700 by 200 with zero offsets.
            if (vm.BackgroundUri != null)
            {
                _backgroundPropertiesFloatingWindow.vm.BgUri = vm.BackgroundUri;
                _backgroundPropertiesFloatingWindow.vm.BgWidth = vm.BgWidth;
                _backgroundPropertiesFloatingWindow.vm.BgHeight = vm.BgHeight;
                _backgroundPropertiesFloatingWindow.vm.BgXOffset = vm.BgXOffset;
                _backgroundPropertiesFloatingWindow.vm.BgYOffset = vm.BgYOffset;
            }
            else
            {
                _backgroundPropertiesFloatingWindow.vm.BgUri = "";
                _backgroundPropertiesFloatingWindow.vm.BgWidth = 700;
                _backgroundPropertiesFloatingWindow.vm.BgHeight = 200;
                _backgroundPropertiesFloatingWindow.vm.BgXOffset = 0;
                _backgroundPropertiesFloatingWindow.vm.BgYOffset = 0;
            }

            // The dialog's view model also gets the diagram object itself, not only the copied
            // values.
            _backgroundPropertiesFloatingWindow.vm.diagram = vm;

            _backgroundPropertiesFloatingWindow.Show();
        }

        /// <summary>
        /// Плавающее окно свойств устройства (параметр команды - DeviceItem, BtnEditDevice_Click).
        /// </summary>
        private void ShowFloatingDeviceAttributeEditor_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // As with the background dialog, a fresh window replaces the field each time. The
            // command parameter becomes its DataContext unchanged.
            _elementPropertiesFloatingWindow = new ElementPropertiesDialog();
            _elementPropertiesFloatingWindow.Owner = this;
            _elementPropertiesFloatingWindow.Left = Left + 50;
            _elementPropertiesFloatingWindow.Top = Top + 150;
            _elementPropertiesFloatingWindow.DataContext = e.Parameter;
            _elementPropertiesFloatingWindow.Show();
        }

        // журнал

        private void CmbJournal1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both journal combo boxes share this pattern: store the chosen index (-1 when the
            // selection is cleared) in DevicesViewModel, then redraw the journal of the currently
            // selected journal device.
            ComboBox cmb = (ComboBox)sender;
            DeviceItem device = DevicesViewModel.SelectedJournalDev;
            DevicesViewModel.SelectedJournal1 = cmb.SelectedIndex;
            UpdateSelectedJournal(device);
        }

        private void CmbJournal2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmb = (ComboBox)sender;
            DeviceItem device = DevicesViewModel.SelectedJournalDev;
            DevicesViewModel.SelectedJournal2 = cmb.SelectedIndex;
            UpdateSelectedJournal(device);
        }

        /// <summary>
        /// Returns true after a full write and flush. Any exception during file creation or writing
        /// is swallowed and reported as false.
        /// </summary>
        public bool SaveData(string FileName, byte[] Data)
        {
            BinaryWriter Writer = null;
            try
            {
                // File.Create truncates an existing file, so a shorter buffer written over a
                // longer existing file leaves no old tail bytes in place.
                Writer = new BinaryWriter(File.Create(FileName));
                Writer.Write(Data);
                Writer.Flush();
                Writer.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }

        private void BtnDloadOsc_Click(object sender, RoutedEventArgs e)
        {
            // The download button's Tag carries the journal entry. The request URL is the port URL
            // with "files/" and the entry id appended, so an id of 7 gives URL + "files/7"; this
            // assumes the port URL already ends with a slash.
            ResponseJsonGetJournalResultItem oscItem = ((System.Windows.FrameworkElement)sender as Button).Tag as ResponseJsonGetJournalResultItem;
            string url = oscItem.devref.portref.URL + "files/" + oscItem.id;
            string responsestring = Exchange.SendRequestAgave(oscItem.devref.portref, "GET", url);
            // A null response ends the handler without any message to the user.
            if (responsestring == null)
                return;
            // The reply's result.base64 field holds the file contents, which are decoded to raw
            // bytes.
            ResponseJsonGetJournalResultMain fileReply = JsonSerializer.Deserialize<ResponseJsonGetJournalResultMain>(responsestring);
            byte[] buffer = Convert.FromBase64String(fileReply.result.base64);
            string documentsDir = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            // Oscillograms go to Documents\KIWI-Monitor\Oscs\, created here together with its
            // parent if missing.
            string oscDir = documentsDir + @"\KIWI-Monitor\Oscs\";
            if (!Directory.Exists(oscDir))
            {
                if (!Directory.Exists(documentsDir + @"\KIWI-Monitor\"))
                    Directory.CreateDirectory(documentsDir + @"\KIWI-Monitor\");
                if (!Directory.Exists(documentsDir + @"\KIWI-Monitor\Oscs\"))
                    Directory.CreateDirectory(documentsDir + @"\KIWI-Monitor\Oscs\");
                Directory.CreateDirectory(oscDir);
            }

            // The file name comes from the entry's res_message. The containment check stops names
            // such as "..\x" from writing outside the Oscs folder.
            string file = oscDir + oscItem.res_message;
            if (!IsInsideFolder(oscDir, file))
            {
                return;
            }

            SaveData(file, buffer);
            // Explorer is opened with the new file selected only if the file actually exists after
            // the save.
            if (!File.Exists(file))
            {
                return;
            }
            string argument = "/select, \"" + file + "\"";
            Process.Start("explorer.exe", argument);
        }

        /// <summary>
        /// Both paths are expanded to absolute form before comparing. A separator is appended to
        /// the folder so that "Oscs2\a" does not count as inside "Oscs". The length check rejects a
        /// path equal to the folder itself, and the comparison ignores case. Invalid path
        /// characters make GetFullPath throw, which yields false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string baseDir = Path.GetFullPath(folder);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseDir += Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) && fullPath.Length > baseDir.Length;
            }
            catch
            {
                return false;
            }
        }

        private void BtnCloseReg_Click(object sender, RoutedEventArgs e)
        {
            // Closing only swaps visibility: the journal panel is hidden and the empty-journal
            // label shown.
            JournalEmptyLbl.Visibility = System.Windows.Visibility.Visible;
            JournalPnl.Visibility = System.Windows.Visibility.Hidden;
        }

        private void BtnDloadAll_Click(object sender, RoutedEventArgs e)
        {
            // Export works only for devices whose port protocol is "WEB". For those, two text
            // files named after device.Hint (_events and _message) are overwritten with one
            // "timestamp message" line per entry. For other protocols file stays empty,
            // File.Exists fails, and only the folders are created.
            DeviceItem device = JournalDev;
            string documentsDir = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            string journalsDir = documentsDir + @"\KIWI-Monitor\Journals\";

            if (!Directory.Exists(documentsDir + @"\KIWI-Monitor\"))
                Directory.CreateDirectory(documentsDir + @"\KIWI-Monitor\");
            if (!Directory.Exists(documentsDir + @"\KIWI-Monitor\Journals\"))
                Directory.CreateDirectory(documentsDir + @"\KIWI-Monitor\Journals\");
            Directory.CreateDirectory(journalsDir);

            string file = "";
            if (device.portref.Protocol == "WEB")
            {
                file = journalsDir + device.Hint + "_events.txt";
                StreamWriter streamWriterevents = new StreamWriter(file, false);
                foreach (ResponseJsonGetJournalResultItem message in device.EventLog)
                {
                    streamWriterevents.WriteLine(message.res_timestamp + " " + message.res_message);
                }
                streamWriterevents.Close();

                file = journalsDir + device.Hint + "_message.txt";
                StreamWriter streamWritermessages = new StreamWriter(file, false);
                foreach (ResponseJsonGetJournalResultItem message in device.MessageLog)
                {
                    streamWritermessages.WriteLine(message.res_timestamp + " " + message.res_message);
                }
                streamWritermessages.Close();
            }


            if (!File.Exists(file))
            {
                return;
            }
            // After a WEB export, file holds the message-log path, so Explorer selects that file.
            string argument = "/select, \"" + file + "\"";
            Process.Start("explorer.exe", argument);
        }


        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The journal is fetched from the device first, then redrawn from the device's updated
            // logs.
            DeviceItem device = JournalDev;
            Exchange.GetJournal(device);
            ShowJournal(device);
        }

        private void LvDevices_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The menu is built for the list's selected item, not the item under the pointer; with
            // nothing selected, no menu appears. The WEB, TCP and RTU flags are each checked
            // separately.
            DeviceItem device = (sender as ListView).SelectedItem as DeviceItem;
            ContextMenu _contextMenu;
            if (device != null)
                if (device.IsWEB)
                {
                    ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.currdevforcontextmenu = device;
                    // The WEB menu has a journal item, a separator, then the items added by
                    // GenerateTUPopUp. Before any item can be clicked, the device is stored in
                    // currdata.currdevforcontextmenu.
                    _contextMenu = new ContextMenu();
                    MenuItem showJournalMenuItem = new MenuItem();
                    showJournalMenuItem.Header = "Показать журнал (Agave)";
                    showJournalMenuItem.Click += SelectionProps.ShowJournal_Click;
                    _contextMenu.Items.Add(showJournalMenuItem);
                    Separator _separator = new Separator();
                    _contextMenu.Items.Add(_separator);
                    SelectionProps.GenerateTUPopUp(device, _contextMenu);
                    _contextMenu.PlacementTarget = sender as Button;
                    _contextMenu.IsOpen = true;
                }

            if (device != null)
                if (device.IsTCP)
                {
                    ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.currdevforcontextmenu = device;
                    // The TCP menu holds only the GenerateTUPopUp items.
                    _contextMenu = new ContextMenu();
                    SelectionProps.GenerateTUPopUp(device, _contextMenu);
                    _contextMenu.PlacementTarget = sender as Button;
                    _contextMenu.IsOpen = true;
                }

            if (device != null)
                if (device.IsRTU)
                {
                    ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.currdevforcontextmenu = device;
                    // The RTU menu begins with a connect item, followed by a separator and the
                    // GenerateTUPopUp items.
                    _contextMenu = new ContextMenu();
                    MenuItem connectMenuItem = new MenuItem();
                    connectMenuItem.Header = "Подключиться к устройству (только RTU и TCP)";
                    connectMenuItem.Click += SelectionProps.GoToKiwi_Click;
                    _contextMenu.Items.Add(connectMenuItem);
                    Separator _separator = new Separator();
                    _contextMenu.Items.Add(_separator);
                    SelectionProps.GenerateTUPopUp(device, _contextMenu);
                    _contextMenu.PlacementTarget = sender as Button;
                    _contextMenu.IsOpen = true;
                }
        }

        // архив сигналов

        private void BtnConnectMySQL_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.ArchState = db.Connect(ProjectViewModel.ArchHost_Project, ProjectViewModel.ArchPort_Project,
                                                                                                         ProjectViewModel.ArchDataBaseName_Project, ProjectViewModel.ArchLogin_Project, ProjectViewModel.ArchPass_Project);
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property, so it cannot be data-bound. Each
            // change is therefore copied into ArchPass_Project by hand, and the connect button
            // reads it from there.
            ProjectViewModel.ArchPass_Project = ((System.Windows.Controls.PasswordBox)sender).Password;
        }

        private void BtnGoToArchSignals_Click(object sender, RoutedEventArgs e)
        {
            // Every click opens another non-modal archive list window.
            KIWIMonitor.Dialogs.ArchListWindow archListWindow = new KIWIMonitor.Dialogs.ArchListWindow();
            archListWindow.Show();
        }
                
        private void BtnGoToArchView_Click(object sender, RoutedEventArgs e)
        {
            // One view model is created lazily and kept for later openings. Its isViewPresent flag
            // decides whether a new view window is built or the existing one is brought to focus.
            if (vm == null)
                vm = new ArchViewWindowViewModel();

            if (vm.isViewPresent == false)
            {
                if (archViewWindow != null)
                    archViewWindow = null;
                archViewWindow = new ArchViewWindow(vm);
                archViewWindow.DataContext = vm;
                archViewWindow.Show();
            }
            else
                archViewWindow.Focus();
        }

        /// <summary>
        /// Clearing the box raises PasswordChanged, which also empties ArchPass_Project.
        /// </summary>
        private void PasswordBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ((System.Windows.Controls.PasswordBox)sender).Password = "";
        }

        private void PasswordBox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {

        }
    }
}
