/*
 * Handles the main window's file, editor and connection commands and keeps license-related values
 * in the per-user registry. Opening, saving and autosaving all go through the shared `_project`
 * object. Diagram switching refreshes every diagram against every device through `Exchange` before
 * the new diagram is shown. The static MachineGuid helpers reformat a GUID string or derive key
 * strings from it digit by digit. The registry helpers read and write the "key", "TUkey",
 * "control" and "time" values. `LogIn` runs the API login and the facility and equipment listing
 * off the UI thread, and fills the shared facility collection through the dispatcher.
 */
using Common;
using KIWIMonitor;
using KIWIMonitor.Controls;
using KIWIMonitor.Dialogs;
using KIWIMonitor.Models;
using KIWIMonitor.StationElements;
using KIWIMonitor.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Clipboard = System.Windows.Clipboard;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using System.Net.Http;

namespace KIWIMonitor
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Editor

        /// <summary>
        /// Ends in-place renaming of a diagram: the edit box that lost focus is hidden and the
        /// TextBlock named "DiagramNameTextBlock" is shown again in its place.
        /// </summary>
        private void DiagramNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;

            if (textBox != null)
                textBox.Visibility = Visibility.Collapsed;

            // FindName searches the name scope of the element that raised the event and returns
            // null when no such name exists there, hence the null check before making the
            // TextBlock visible.
            TextBlock item = (TextBlock)((FrameworkElement)e.OriginalSource).FindName("DiagramNameTextBlock");

            if (item != null)
                item.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Reacts to a new diagram being chosen in the device editor. Right after a new diagram is
        /// added, the first change is undone; otherwise the canvas is relaid out, all data is
        /// refreshed and the chosen diagram is loaded into the zoom box.
        /// </summary>
        private void DeviceEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if (_isNewDiagramAdded) //Если новая схема, то срабатывает первый раз, отменить предыдущий выбор
                {
                    // The flag is cleared before SelectedItem is reassigned because that
                    // assignment raises this handler again; the nested call then takes the else
                    // branch and loads the restored diagram. This path needs a previously selected
                    // item, since RemovedItems[0] throws when RemovedItems is empty.
                    _isNewDiagramAdded = false;
                    DeviceEditor.SelectedItem = e.RemovedItems[0];
                }
                else
                {
                    // `as` yields null for items that are not DiagramViewModel, and such
                    // selections are ignored.
                    DiagramViewModel selectedDiagram = e.AddedItems[0] as DiagramViewModel;
                    if (selectedDiagram != null)
                     {
                       // The editor, its zoom box and its canvas must all exist; if any is null,
                       // nothing is refreshed and the diagram is not switched.
                       if ((Application.Current.MainWindow as MainWindow).CurrentEditor != null)
                           if ((Application.Current.MainWindow as MainWindow).CurrentEditor.DiagramEditorZoomBox != null)
                               if ((Application.Current.MainWindow as MainWindow).CurrentEditor.DiagramEditorZoomBox.EditorCanvas != null)
                               {
                                   (Application.Current.MainWindow as MainWindow).CurrentEditor.DiagramEditorZoomBox.EditorCanvas.UpdateLayout();
                                   (Application.Current.MainWindow as MainWindow).CurrentEditor.UpdateLayout();
                                   DiagramCanvas dc = (Application.Current.MainWindow as MainWindow).CurrentEditor.DiagramEditorZoomBox.EditorCanvas;
                                   dc.InvalidateVisual();
                                   MainWindow mw = Application.Current.MainWindow as MainWindow;
                                   // Data is refreshed before the zoom box gets the new diagram,
                                   // so the diagram opens with current values. Its Scale is then
                                   // copied into the zoom slider so the zoom matches the stored
                                   // value.
                                   if (mw.CurrentEditor != null)//Обновить данные
                                   {
                                       // Every non-null diagram is refreshed against every device,
                                       // so the number of calls is the product of the two counts;
                                       // for example, 3 diagrams and 4 devices give 12
                                       // RefreshItemsData calls.
                                       foreach (DiagramViewModel diag in DeviceViewModel.PublicDiagramCollection) if (diag != null)
                                           {
                                               foreach (DeviceItem item in DevicesViewModel.DevicesCollection)
                                               {
                                                   Exchange.RefreshItemsData(diag, item);
                                               }
                                           }
                                   }
                                   (Application.Current.MainWindow as MainWindow).CurrentEditor.DiagramEditorZoomBox.CurrentDiagram = selectedDiagram;
                                   (Application.Current.MainWindow as MainWindow).CurrentEditor.DiagramEditorZoomBox.zoomSlider.Value = (double)selectedDiagram.Scale;
                                }

                     }
                    }
                   
            }
         

        }
   
        #endregion
        /// <summary>
        /// Lets the user pick an XML project file, loads it, selects the first device and the first
        /// diagram tab, shows the fill toolbar and puts the project and device into the window
        /// title.
        /// </summary>
        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "Designer Files (*.xml)|*.xml|All Files (*.*)|*.*"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // Loaded as from the menu: monitoring stops and the port, device and signal
                    // lists are rebuilt. An empty DeviceCollection throws at the index below.
                    LoadFromXMLFile(openFileDialog.FileName);
                    _project.SelectedDevice = _project.DeviceCollection[0];
                    // The editor selection is set after SelectedDevice so that index 0 refers to
                    // the newly loaded device's diagrams.
                    DeviceEditor.SelectedIndex = 0;
                    FillHeaderToolBar.Visibility = Visibility.Visible;
                    string sVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    Title = "KIWI-Monitor (версия " + sVersion + "). Проект " + "\"" + _project.FileName + "\"" + ", устройство " + _project.SelectedDevice.Name;

                    // The alarm and warning lists are cleared so entries from the previous project
                    // do not remain on screen.
                    DevicesViewModel.AlarmSignalizationCollection.Clear();
                    DevicesViewModel.WarningSignalizationCollection.Clear();
                }
                catch (Exception ex)
                {
                    // Any exception from loading or selection is shown with its stack trace as the
                    // text and its message as the caption; the project state is left as far as
                    // loading got.
                    MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Writes a copy of the selected device to a fixed autosave file, but only in editor mode.
        /// Returns false outside editor mode or when preparing the folder throws, and true
        /// otherwise, even when the save itself fails.
        /// </summary>
        public bool AutoSave()
        {
            bool flag = true; //нет ошибок
            if (((Application.Current.MainWindow as MainWindow).currdata.IsEditorMode))
            {
                try
                {
                    // The target is the AutoSave folder under the KIWI-Monitor folder in the
                    // user's Documents folder.
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    path = path + "\\KIWI-Monitor\\AutoSave\\";
                    if (!Directory.Exists(path))
                    {//если такой папки нет, то сохздать директорию 
                        // The parent folder is created first and then the AutoSave folder;
                        // Directory.CreateDirectory does nothing when a directory already exists.
                        if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\KIWI-Monitor\\")) Directory.CreateDirectory(Environment.GetFolderPath(
                                    Environment.SpecialFolder.MyDocuments) + "\\KIWI-Monitor\\");
                        if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\KIWI-Monitor\\AutoSave\\")) Directory.CreateDirectory(Environment.GetFolderPath(
                                    Environment.SpecialFolder.MyDocuments) + "\\KIWI-Monitor\\AutoSave\\");
                        DirectoryInfo di = Directory.CreateDirectory(path);
                    }
                    // Every autosave overwrites this one file name in the folder.
                    string sPath = path + "autosave.xml"; //Копия
                    try
                    { //Сохранить данные
                        // A project that was itself opened from the autosave file is not copied
                        // onto itself; the current FileName is passed as the source and the
                        // autosave path as the target.
                        if (!_project.FileName.Contains("autosave.xml"))
                            _project.SaveDevice(_project.FileName, sPath, _project.SelectedDevice, true);
                        // A failing save is caught just below and ignored, so the caller still
                        // gets true.
                        return true;
                    }
                    catch (Exception)
                    {

                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }

            }
            else
                return false;
        }
        //Получение и преобразование номера MachineGuid
        public static string IncodeMachineGuid(string guid)
        {
            // Reformats a hex GUID string: dashes are dropped, each hex digit is reprinted in
            // uppercase, and a dash is placed after every fourth digit. Null or empty input
            // returns an empty string.
            int i = 0; string str = "";
            if (guid is null)
            {
                return "";
            }
            else
            {
                if (guid == "")
                {
                    return "";
                }
                else
                {
                    guid.ToLower();
                    int a = 0;
                    while (a < guid.Length)
                    {
                        // Each character is handled on its own; dashes are skipped without being
                        // counted, so grouping depends only on the digits.
                        string b = guid[a].ToString() ?? "";
                        if (b.Equals("-"))
                        {
                        }
                        else
                        {
                            int c = 0;
                            // Parsing one character in base 16 accepts 0-9 and a-f in either case;
                            // any other character makes Convert.ToInt32 throw a FormatException,
                            // which is not caught here.
                            c = Convert.ToInt32(b, 16);
                            string d = c.ToString("X");
                            str += d;
                            i++;
                            // `i` counts digits written so far. The dash is added only while i <
                            // 32, so a 32-digit GUID yields eight groups of four with no trailing
                            // dash. Example: "a1-b2c3" gives A1B2-C3.
                            if (((i % 4) == 0) & (i < 32)) str += "-";
                        }


                        a++;
                    }
                    return str;
                }
            }
        }
        //Вычисление ключа
        public static string CalcKeyMachineGuid(string guid)
        {
            // Derives a key string from a hex GUID, with the same digit-by-digit walk and
            // four-digit grouping as IncodeMachineGuid, but each digit is shifted by its position
            // before being written. Null or empty input returns an empty string.
            int i = 0;
            string str = "";
            if (guid is null)
            {
                return "";
            }
            else
            {
                if (guid == "")
                {
                    return "";
                }
                else
                {
                    guid.ToLower();
                    int a = 0;
                    while (a < guid.Length)
                    {
                        string b = guid[a].ToString() ?? "";

                        if (b.Equals("-"))
                        {
                        }
                        else
                        {
                            int c = 0;
                            c = Convert.ToInt32(b, 16);
                            // Even positions add the digit index and odd positions subtract it,
                            // both with 32 added. For a 32-digit GUID, i is at most 31, so c stays
                            // positive. Example with input "0F": position 0 gives 0+0+32=32, and
                            // position 1 gives 15-1+32=46.
                            if ((i % 2) == 0) c = c + i + 32; else c = c - i + 32;
                            // Taking the value mod 16 folds it back into one hex digit: 32 gives 0
                            // and 46 gives 14, so "0F" becomes "0E".
                            int d = c % 16;
                            string e = d.ToString("X");
                            str += e;
                            i++;
                            if (((i % 4) == 0) & (i < 32)) str += "-";
                        }

                        a++;
                    }

                    return str;
                }
            }
        }
        /// <summary>
        /// Same as CalcKeyMachineGuid except that the parity rule is swapped: odd positions add the
        /// index and even positions subtract it.
        /// </summary>
        public static string CalcKeyMachineGuidInverse(string guid)
        {
            int i = 0;
            string str = "";
            if (guid is null)
            {
                return "";
            }
            else
            {
                if (guid == "")
                {
                    return "";
                }
                else
                {
                    guid.ToLower();
                    int a = 0;
                    while (a < guid.Length)
                    {
                        string b = guid[a].ToString() ?? "";

                        if (b.Equals("-"))
                        {
                        }
                        else
                        {
                            int c = 0;
                            c = Convert.ToInt32(b, 16);
                            // Example with input "0F": position 0 is even, so 0-0+32=32, which is
                            // 0 mod 16; position 1 is odd, so 15+1+32=48, also 0 mod 16. The
                            // result is "00".
                            if ((i % 2) != 0) c = c + i + 32; else c = c - i + 32;
                            int d = c % 16;
                            string e = d.ToString("X");
                            str += e;
                            i++;
                            if (((i % 4) == 0) & (i < 32)) str += "-";
                        }

                        a++;
                    }

                    return str;
                }
            }
        }
        /// <summary>
        /// Reads the string value "key" from the "KIWIMonitor" subkey under RegPath in
        /// HKEY_CURRENT_USER. Returns an empty string when either key or the value is missing.
        /// </summary>
        public static string GetKeyFromRegistry()
        {
            string str = "";
            RegistryKey HKCU = Registry.CurrentUser;
            RegistryKey SoftwareKey = HKCU.OpenSubKey(RegPath);
            if (SoftwareKey is null) return str; else
            {
                RegistryKey MyKey = SoftwareKey.OpenSubKey("KIWIMonitor");
                if (MyKey is null) return str; else
                {
                    object value = MyKey.GetValue("key");
                    if (value is null) return str; else
                    {
                        // The value is read a second time and converted with ToString, so
                        // non-string registry kinds are returned as their text form.
                        str = MyKey.GetValue("key").ToString();
                        HKCU.Close();
                        return str;
                    }
                }
            }
        }
        /// <summary>
        /// Same lookup as GetKeyFromRegistry, but for the value "TUkey".
        /// </summary>
        public static string GetTUKeyFromRegistry()
        {
            string str = "";
            RegistryKey HKCU = Registry.CurrentUser;
            RegistryKey SoftwareKey = HKCU.OpenSubKey(RegPath);
            if (SoftwareKey is null) return str; else
            {
                RegistryKey MyKey = SoftwareKey.OpenSubKey("KIWIMonitor");
                if (MyKey is null) return str; else
                {
                    object value = MyKey.GetValue("TUkey");
                    if (value is null) return str; else
                    {
                        str = MyKey.GetValue("TUkey").ToString();
                        HKCU.Close();
                        return str;
                    }
                }
            }
        }
        /// <summary>
        /// Reads "control" from the same subkey as an integer. Returns 0 when the key or value is
        /// missing.
        /// </summary>
        public static int GetControlFromRegistry()
        {
            int a = 0;
            RegistryKey HKCU = Registry.CurrentUser;
            RegistryKey SoftwareKey = HKCU.OpenSubKey(RegPath);
            if (SoftwareKey is null) return a; else
            {
                RegistryKey MyKey = SoftwareKey.OpenSubKey("KIWIMonitor");
                if (MyKey is null) return a; else
                {
                    object value = MyKey.GetValue("control");
                    if (value is null) return a; else
                    {
                        // TryParse sets `a` to 0 when the stored text is not an integer, so
                        // malformed data also reads as 0.
                        int.TryParse(MyKey.GetValue("control").ToString(), out a);
                        HKCU.Close();
                        return a;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the stored "time" value, or 14400 when it cannot be found. Along the way it
        /// makes sure RegPath and the hard-coded KIWIMonitor subkey exist, creating them when
        /// absent.
        /// </summary>
        public static int GetTimeLimitFromRegistry()
        {
            int i = 14400;
            RegistryKey HKCU = Registry.CurrentUser;
            // RegPath is opened for writing; if it cannot be opened, it is created so that later
            // writes have a parent key.
            RegistryKey SoftwareKey = HKCU.OpenSubKey(RegPath, true);
            if (SoftwareKey is null)
            {
                RegistryKey MtKey = Registry.CurrentUser.OpenSubKey(RegPath);
                if (MtKey is null) MtKey = Registry.CurrentUser.CreateSubKey(RegPath);
            }

            // From here on the method works with the literal subkey path, not with RegPath.
            SoftwareKey = HKCU.OpenSubKey(@"Software\MT\KIWIMonitor", true);
            if (SoftwareKey is null)
            {
                HKCU.CreateSubKey(@"Software\MT\KIWIMonitor", true);
                // The key is reopened after CreateSubKey so that SoftwareKey refers to a writable
                // handle; if it is still null, the default is returned.
                SoftwareKey = HKCU.OpenSubKey(@"Software\MT\KIWIMonitor", true);
            }
            if (SoftwareKey is null) return i; else
            {
                object value = SoftwareKey.GetValue("time");
                if (value is null) return i; else
                {
                    // int.Parse throws when the stored text is not a number; a DWORD value
                    // converts to its decimal text.
                    i = int.Parse(SoftwareKey.GetValue("time").ToString());
                    // Values of 14410 or more are reset to 0, so 14500 reads as 0 while 14409 is
                    // returned as is.
                    if (i >= 14410) i = 0;
                    HKCU.Close();
                    return i;
                }
            }
        }
        /// <summary>
        /// Stores the given number as the DWORD value "time" under the literal KIWIMonitor subkey,
        /// creating that subkey if needed. Exceptions from SetValue are swallowed.
        /// </summary>
        public static void WriteTimeLimitToRegistry(int str)
        {
            RegistryKey HKCU = Registry.CurrentUser;
            RegistryKey SoftwareKey = HKCU.OpenSubKey(@"Software\MT\KIWIMonitor", true);
            if (SoftwareKey is null)
            {
                HKCU.CreateSubKey(@"Software\MT\KIWIMonitor", true);
                SoftwareKey = HKCU.OpenSubKey(@"Software\MT\KIWIMonitor", true);
            }
            object value = SoftwareKey.GetValue("time");
            try
            {
                SoftwareKey.SetValue("time", str, RegistryValueKind.DWord);
            }
            catch { };
            HKCU.Close();
        }
        /// <summary>
        /// Stores the given string as the value "key" under the literal KIWIMonitor subkey,
        /// creating the subkey if needed. Exceptions while writing are swallowed.
        /// </summary>
        public static void WriteKeyToRegistry(string str)
        {
            string str1 = "";
            RegistryKey HKCU = Registry.CurrentUser;
            RegistryKey SoftwareKey = HKCU.OpenSubKey(@"Software\MT\KIWIMonitor", true);
            if (SoftwareKey is null)
            {
                HKCU.CreateSubKey(@"Software\MT\KIWIMonitor", true);
                SoftwareKey = HKCU.OpenSubKey(@"Software\MT\KIWIMonitor", true);
            }
            try
            {
                object value = SoftwareKey.GetValue("key");
                if (value is null) SoftwareKey.SetValue("key", str, RegistryValueKind.String);
                SoftwareKey.SetValue("key", str, RegistryValueKind.String);
            }
            catch { };
            HKCU.Close();
        }
        /// <summary>
        /// Stores the given string as "TUkey" under the literal KIWIMonitor subkey. Unlike
        /// WriteKeyToRegistry, it does not catch exceptions from reading or writing, so they reach
        /// the caller.
        /// </summary>
        public static void WriteTUKeyToRegistry(string str)
        {
            string str1 = "";
            RegistryKey HKCU = Registry.CurrentUser;
            RegistryKey SoftwareKey = HKCU.OpenSubKey(@"Software\MT\KIWIMonitor", true);
            if (SoftwareKey is null)
            {
                HKCU.CreateSubKey(@"Software\MT\KIWIMonitor", true);
                SoftwareKey = HKCU.OpenSubKey(@"Software\MT\KIWIMonitor", true);
            }

            object value = SoftwareKey.GetValue("TUkey");
            if (value is null) SoftwareKey.SetValue("TUkey", str, RegistryValueKind.String);
            SoftwareKey.SetValue("TUkey", str, RegistryValueKind.String);
            HKCU.Close();
        }

        /// <summary>
        /// Adds one to a GUID by visiting buffer positions in the sequence given by `order`, from
        /// entry `start` up to `end` - 1, with carry. `start` and `end` must stay within 0..16, or
        /// indexing `order` throws.
        /// </summary>
        static Guid IncrementProof(Guid guid, int start, int end)
        {
            byte[] guidBuffer = guid.ToByteArray();
            byte[] order = new byte[] { 15, 14, 13, 12, 11, 10, 9, 8, 6, 7, 4, 5, 0, 1, 2, 3 };
            // A byte at 255 becomes 0 and the carry moves to the next listed position. The first
            // byte below 255 is incremented and the new Guid is returned at once. Example: with
            // start 0 and end 2, if the bytes at order[0] and order[1] are 255 and 7, they become
            // 0 and 8.
            for (int i = start; i < end; i++)
            {                               // This is loop will make sure that only relavant bits are incremented
                if (guidBuffer[order[i]] == 255)            // rather than all 128 bits which would be slower
                {
                    guidBuffer[order[i]] = 0;               // If byte is 255 we need to wrap the overflow to the next value
                }
                else
                {
                    guidBuffer[order[i]]++;
                    return new Guid(guidBuffer);
                }
            }
            // This is reached only when every visited byte was 255, so every one of them has
            // wrapped to 0.
            throw new OverflowException("Congratulations you are one in a billion billion billion billion etc...");
        }
        /// <summary>
        /// Returns the MachineGuid value from HKLM\SOFTWARE\Microsoft\Cryptography as text. Throws
        /// KeyNotFoundException when the key is missing and IndexOutOfRangeException when the value
        /// is missing.
        /// </summary>
        public static string GetMachineGuid()
        {
            string location = @"SOFTWARE\Microsoft\Cryptography";
            string name = "MachineGuid";

            // The 64-bit registry view is opened explicitly so that a 32-bit process reads the
            // native key and is not redirected to the WOW6432Node copy.
            using (RegistryKey localMachineX64View =
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey rk = localMachineX64View.OpenSubKey(location))
                {
                    if (rk is null)
                        throw new KeyNotFoundException(
                            string.Format("Key Not Found: {0}", location));

                    object machineGuid = rk.GetValue(name);
                    if (machineGuid is null)
                        throw new IndexOutOfRangeException(
                            string.Format("Index Not Found: {0}", name));

                    return machineGuid.ToString();
                }
            }
        }
        /// <summary>
        /// Asks whether to save changes and saves if the user agrees. A true result means the
        /// caller may go on, because the project was saved or the user chose No. A false result
        /// means the user cancelled or a save failed.
        /// </summary>
        bool Save_Executed(bool isExit)
        {
            bool flag = true;
            // Projects that still have the default name "NewConfig", or were opened from the
            // autosave file, have no real target file yet, so a Save As dialog is needed. Both
            // sides of `|` are always evaluated.
            if (_project.FileName == "NewConfig" | _project.FileName.Contains("autosave.xml"))
            {
                MessageBoxResult result = MessageBox.Show(this, "Вы хотите сохранить внесенные изменения?", "Предупреждение", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Yes)
                {
                    var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                    {
                        Filter = "Files (*.xml)|*.xml|All Files (*.*)|*.*",
                    };
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        _project.FileName = saveFileDialog.FileName;
                        try
                        {
                            // FileName has already been replaced by the chosen path, so
                            // "NewConfig" is passed as the source name. On success the path goes
                            // into the recent file list and the title is updated without a device
                            // name.
                            _project.SaveDevice("NewConfig", _project.FileName, _project.SelectedDevice, false);
                            RecentFileList.InsertFile(_project.FileName);
                            _project.HasUnsavedChanges = false;
                            string sVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                            Title = "KIWI-Monitor (версия " + sVersion + "). Проект " + "\"" + _project.FileName + "\"";
                            return true;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        // This is reached only when the first save threw; the save is retried with
                        // the chosen path as both source and target, and false is returned if that
                        // also fails.
                        try
                        {
                            _project.SaveDevice(_project.FileName, _project.FileName, _project.SelectedDevice, false);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                        _project.HasUnsavedChanges = false;
                        flag = true;
                        return true;
                    }
                    else
                    {
                        // Closing the file dialog without choosing a file counts as cancel and
                        // returns false.
                        flag = true;
                        return false;
                    }
                }
                else if (result == MessageBoxResult.No)
                {
                    // Choosing No skips saving and still lets the caller proceed.
                    flag = true;
                    return true;
                }
                else
                {
                    flag = false;
                    return false;
                }


            }
            else
            {
                try
                {
                    // A project with a real file name is saved in place, and the user is asked
                    // only when HasUnsavedChanges is set; with no changes the method returns true
                    // without asking.
                    if (_project.HasUnsavedChanges)
                    {
                        MessageBoxResult result = MessageBox.Show(this, "Вы хотите сохранить внесенные изменения?", "Предупреждение", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                        if (result == MessageBoxResult.Yes)
                        {
                            _project.SaveDevice(_project.FileName, _project.FileName, _project.SelectedDevice, false);
                            _project.HasUnsavedChanges = false;
                            flag = true;
                        }
                        else if (result == MessageBoxResult.No)
                        {
                            flag = true;
                        }
                        else
                        {
                            flag = false;
                        }
                    }
                    else
                    {
                        flag = true;
                    }

                }
                catch (Exception ex)
                {
                    // An exception from the in-place save is shown, and the method then returns
                    // `flag`, which is still true from the Yes branch.
                    MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return flag;

        }
        /// <summary>
        /// Cycles the window through display states, as (IsHideTabs, IsFullScreen, IsHideLibrary):
        /// (F,F,any) → (F,T,T) → (T,F,F) → (T,T,T) → (T,T,F) → (F,F,F) with a normal window. Every
        /// state except the last keeps the window maximized.
        /// </summary>
        private void FullScreen_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideTabs == false
                                    && ((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsFullScreen == false)
            {
                    (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideTabs) = false;
                    (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsFullScreen) = true;
                    (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideLibrary) = true;
                    (Application.Current.MainWindow as MainWindow).WindowState = WindowState.Maximized;
                    Window w = (Application.Current.MainWindow as MainWindow);
                    // The maximized window's height is capped at the primary screen height.
                    w.MaxHeight = SystemParameters.PrimaryScreenHeight;
            }
            else if (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideTabs == false
                                    && ((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsFullScreen == true)
            {
                (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideTabs) = true;
                (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsFullScreen) = false;
                (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideLibrary) = false;
                (Application.Current.MainWindow as MainWindow).WindowState = WindowState.Maximized;
                Window w = (Application.Current.MainWindow as MainWindow);
                w.MaxHeight = SystemParameters.PrimaryScreenHeight;
            }
            else if (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideTabs == true
                                    && ((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsFullScreen == false)
            {
                (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideTabs) = true;
                (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsFullScreen) = true;
                (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideLibrary) = true;
                // This notification is raised on the window itself, not on the view model whose
                // flags were changed.
                NotifyPropertyChanged("IsHideTabs");
                (Application.Current.MainWindow as MainWindow).WindowState = WindowState.Maximized;
                Window w = (Application.Current.MainWindow as MainWindow);
                w.MaxHeight = SystemParameters.PrimaryScreenHeight;
            }
            else if (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideTabs == true
                                    && ((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsFullScreen == true
                                && ((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideLibrary == true)
            {
                (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideTabs) = true;
                (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsFullScreen) = true;
                (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideLibrary) = false;
                NotifyPropertyChanged("IsHideTabs");
                (Application.Current.MainWindow as MainWindow).WindowState = WindowState.Maximized;
                Window w = (Application.Current.MainWindow as MainWindow);
                w.MaxHeight = SystemParameters.PrimaryScreenHeight;
            }
            else
            {
                (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsFullScreen) = false;
                (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideTabs) = false;
                (((Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel).IsHideLibrary) = false;
                (Application.Current.MainWindow as MainWindow).WindowState = WindowState.Normal;

            }

        }

        #region Canvas Commands
        /// <summary>
        /// Command handler for Save; it prompts or saves through Save_Executed(false) and ignores
        /// the returned result.
        /// </summary>
        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Save_Executed(false);
        }
        /// <summary>
        /// The import command is always enabled.
        /// </summary>
        private void ImportCan(object sender, CanExecuteRoutedEventArgs e)
        {

            e.CanExecute = true;
        }
        /// <summary>
        /// Enables editor commands only while a diagram editor is open.
        /// </summary>
        private void CheckEditor(object sender, CanExecuteRoutedEventArgs e)
        {
            if (CurrentEditor == null)
            {
                e.CanExecute = false;
            }
            else
            {
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// Opens a print preview of the current editor canvas at its rendered size. CurrentEditor
        /// must be non-null here, or this line throws.
        /// </summary>
        private void Print_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var preview = new Preview(CurrentEditor.DiagramEditorZoomBox.EditorCanvas,CurrentEditor.DiagramEditorZoomBox.EditorCanvas.RenderSize);
            if (preview.ShowDialog() == true)
            {

            }
        }
        #endregion
        /// <summary>
        /// The drawing-mode commands are always enabled.
        /// </summary>
        private void SetMode_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Each drawing-mode command toggles: invoking it while that mode is already active returns
        /// the editor to selection mode.
        /// </summary>
        private void SetLineDrawingMode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Mode == EditorMode.LineDrawingMode)
            {
                Mode = EditorMode.SelectionMode;
            }
            else
            {
                Mode = EditorMode.LineDrawingMode;
            }
        }
        private void SetRectangleDrawingMode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Mode == EditorMode.RectangleDrawingMode)
            {
                Mode = EditorMode.SelectionMode;
            }
            else
            {
                Mode = EditorMode.RectangleDrawingMode;
            }
        }
        private void SetTextDrawingMode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Mode == EditorMode.TextDrawingMode)
            {
                Mode = EditorMode.SelectionMode;
            }
            else
            {
                Mode = EditorMode.TextDrawingMode;
            }

        }
        /// <summary>
        /// Always switches to selection mode, whatever the current mode is.
        /// </summary>
        private void SetSelectionMode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Mode = EditorMode.SelectionMode;

        }
        #region Информация о Monitor
        /// <summary>
        /// Monitoring can start only when both the device editor and the current diagram editor
        /// exist.
        /// </summary>
        private void StartMonitoring_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (DeviceEditor == null)
            {
                e.CanExecute = false;
            }
            else if (CurrentEditor == null)
            {
                e.CanExecute = false;
            }
            else
            {
                e.CanExecute = true;
            }
        }

        #endregion
        #region Подключение Monitor
        /// <summary>
        /// Logs in to the API with the port's URL, login and password, then loads facilities and
        /// their things. It returns a status text and updates the port's state flags and status
        /// unless `test` is true.
        /// </summary>
        public static async Task<string> LogIn(PortItem port, bool test)//Подключение и авторизация через API 
        {
            // The network work runs on a thread pool thread, so any change to UI-bound collections
            // must go through the dispatcher.
            return await Task.Run(() =>
            {
                AuthorizationPsw credentials = new AuthorizationPsw();
                credentials.email = port.Login;
                credentials.password = port.Password;
                string sURL = port.URL;
                port.resultAuthorizationPsw = Exchange.authorizationpsw(port, sURL, credentials);
                //Авторизация
                if (port.resultAuthorizationPsw == null)
                {//Все! Проблема!!!
                    port.PortConnectionStatus = "Авторизация отклонена. Проверьте адрес, логин и пароль";
                    // In test mode the open-state flags are left as they were. On a failed login
                    // the status text is still set, while "Соединено" is written only outside test
                    // mode.
                    if (!(test)) //если не отладка связи и проверка срыва связи
                    {
                        port.OpenState = false;
                        port.OpenStateExchange = false;

                    }
                }
                else
                {
                    if (!(test))//если не отладка связи и проверка срыва связи
                    {
                        port.OpenState = true;
                        port.OpenStateExchange = true;
                    }
                    if (!(test)) port.PortConnectionStatus = "Соединено";
                }
                //Получить информацию об объектах
                Exchange.resultFacilities = null;
                string status;
                // Facilities are requested only when authorization returned an accessKeyId. A null
                // authorization result skips this block, so the method returns "Список объектов
                // пуст" while the port status holds the rejection text.
                if (port.resultAuthorizationPsw != null)
                    if (port.resultAuthorizationPsw.result.accessKeyId != null)
                    {
                        string strResult = Exchange.SendRequestAgave(port, "GET", sURL + "facilities", "", null);
                        if (strResult != null)
                            Exchange.resultFacilities = JsonSerializer.Deserialize<ResponseJson_facilities>(strResult);
                    }
                    else
                    {
                        if (!(test))//если не отладка связи и проверка срыва связи!!!
                        {
                            port.OpenState = false;
                            port.OpenStateExchange = false;
                        }
                        // When accessKeyId is null, this rejection text is returned at once and no
                        // facility request is made.
                        return "Авторизация отклонена. Проверьте адрес, логин и пароль";
                    }
                // The shared Exchange.resultFacilities was reset to null above, so a failed or
                // missing facilities response ends up here.
                if (Exchange.resultFacilities == null) status = "Список объектов пуст";
                else
                {
                    int i=0, j=0;
                    // `i` counts every facility in the response, including ones already in
                    // FacilityCollection, and `j` counts the things kept across all of them.
                    foreach (var facilityItem in Exchange.resultFacilities.result.items)
                    {
                        if (Exchange.resultFacilities != null)
                        {
                            i++;
                            bool flag=false;
                            //Формирование списка объектов с неповторяющимся идентификатором id
                            foreach (var facil in DevicesViewModel.FacilityCollection)
                            {
                                // Facilities are matched by id, so a second login with the same
                                // account adds no duplicate entries.
                                if (facil.facility.id == facilityItem.facility.id) flag = true;
                            }
                            if (!(flag))//Добавить объект, если он отсутствует в списке
                            {
                                // The facility collection is bound to the UI, so items are added
                                // on the dispatcher thread and the worker waits for each add.
                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    DevicesViewModel.FacilityCollection.Add(facilityItem);
                                }));
                            }


                            // Each call starts a new things list, so the list is rebuilt from the
                            // latest response and not added to the old one.
                            facilityItem.things = new ObservableCollection<ResponseJsonEquipmentsResultItem>();
                            string id = facilityItem.facility.id;
                            // One request is sent per facility. Its parsed result overwrites the
                            // shared Exchange.resultEquipments each time.
                            string strResult1 = Exchange.SendRequestAgave(port, "GET", sURL + "facilities/" + id + "/things", "", null);
                            if (strResult1 != null)
                            {
                                Exchange.resultEquipments = JsonSerializer.Deserialize<ResponseJson_equipments>(strResult1);
                                foreach (var equipment in Exchange.resultEquipments.result.items)
                                {
                                    // Things whose type id is "AgaveHub" are left out of the list
                                    // and of the count `j`.
                                    if (equipment.type.id != "AgaveHub")
                                    {
                                        facilityItem.things.Add(equipment);
                                        j++;
                                    }
                                }
                            }
                        }
                    }
                    // For example, 2 facilities holding 5 things, one of which has the excluded
                    // type, give "Соединение успешно. Объектов: 2. Устройств: 4".
                    status = "Соединение успешно. Объектов: " + i.ToString() + ". Устройств: " + j.ToString();
                }

                return status;
            });
        }
        #endregion
    };

}
