/*
 * Loads a station configuration into the main window and keeps its device, port and signal views
 * in step with the shared DevicesViewModel collections. A load first stops monitoring, flags the
 * project as loading and installs a fresh MainWindowViewModel as DataContext. It then reads either
 * the given XML file or the embedded empty template, rebuilds the grouped device and port views,
 * and gives every device a new signal list matched from the signature catalogue. Two static
 * helpers reduce port and device connectivity to a three-state code on currdata (0 none, 1 mixed,
 * 2 all), running the update on the UI dispatcher so worker threads can call them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;

using OxyPlot;
using OxyPlot.Series;
using Microsoft.Win32;
using DBHelper;
using System.Windows.Automation.Peers;
using KIWIMonitor.Controls;
using KIWIMonitor.StationElements;
using KIWIMonitor.Dialogs;
using KIWIMonitor.ViewModels;

namespace KIWIMonitor
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        ArchViewWindow archViewWindow;

        ArchViewWindowViewModel vm;



        public DBHelper.DBHelper db;

        #region Начальные настройки

        DispatcherTimer timer;
        DispatcherTimer timerArch;
        static StationElements.DeviceItem JournalDev = null;

        public static bool TU = false;

        public static SoundPlayer playerAlarm = new SoundPlayer();
        public static SoundPlayer playerWarning = new SoundPlayer();

        private const string RegPath = "Software\\MT";

        /// <summary>
        /// Three fixed journal captions for the trip journal, the message journal and oscillograms.
        /// </summary>
        public static readonly string[] JournalList = { "Журнал срабатываний", "Журнал сообщений", "Осциллограммы" };

        public static RoutedCommand SignalsExpandAll = new RoutedCommand();
        public static RoutedCommand SignalsCollapseAll = new RoutedCommand();

        public CurrData currdata;
        public MultyCopyParams mcp;

        public static ushort addrData = 0;
        public static bool NoninteractiveVisible = true;
        public static bool InteractiveVisible = true;

        /// <summary>
        /// Both lists hold the same DeviceItem objects, but each backs its own default collection
        /// view: _view filters, sorts and groups by port, while _viewDiag groups by DiagId.
        /// </summary>
        private ObservableCollection<StationElements.DeviceItem> _devList;
        private ObservableCollection<StationElements.DeviceItem> _devListOverObject;
        private ObservableCollection<StationElements.SignItem> _signList;
        /// <summary>
        /// Static, yet its filter captures this window's tbFilter, so it only works while this
        /// window instance is alive.
        /// </summary>
        public static ICollectionView _view;
        public static ICollectionView _viewDiag;

        /// <summary>
        /// One ProjectViewModel lives for the window's lifetime; each load wraps it in a new
        /// MainWindowViewModel instead of replacing it.
        /// </summary>
        private readonly ProjectViewModel _project;
        private EditorMode _mode;
        private ElementPropertiesDialog _elementPropertiesFloatingWindow;
        private BackgroundPropertiesDialog _backgroundPropertiesFloatingWindow;
        private bool _isNewDiagramAdded;

        public static RoutedCommand UpdateItemAttributeEditor = new RoutedCommand();
        public static RoutedCommand ShowAboutDialog = new RoutedCommand();
        public static RoutedCommand ShowFloatingItemAttributeEditor = new RoutedCommand();
        public static RoutedCommand ShowFloatingBackgroundAttributeEditor = new RoutedCommand();
        public static RoutedCommand ShowFloatingDeviceAttributeEditor = new RoutedCommand();
        public static RoutedCommand ShowFloatingPortAttributeEditor = new RoutedCommand();
        public static RoutedCommand LibraryExpandAll = new RoutedCommand();
        public static RoutedCommand LibraryCollapseAll = new RoutedCommand();
        public static RoutedCommand AnewCheckAllSignals = new RoutedCommand();
        public static RoutedCommand DiagramImport = new RoutedCommand();
        public static RoutedCommand DiagramCreate = new RoutedCommand();
        public static RoutedCommand SendTUResetSign = new RoutedCommand();
        public static RoutedCommand SendTUTurnOn = new RoutedCommand();
        public static RoutedCommand SendTUTurnOff = new RoutedCommand();


        /// <summary>
        /// Обновляем LedAllPortsState в соответствии с состоянием портов
        /// </summary>
        public static void UpdateAllPortsState()
        {
            // Both flags start true, so an empty PortsCollection leaves allopened set and yields
            // state 2.
            bool allopened = true;
            bool allclosed = true;
            foreach (var item in DevicesViewModel.PortsCollection)
            {
                // Example: ports open, closed, open clear both flags, giving the mixed state 1;
                // all closed keeps allclosed and gives 0.
                if (item.OpenStateExchange == false) allopened = false;
                else allclosed = false;
            }
            try
            {
                // Invoke blocks the calling thread until the UI thread has run the lambda, so this
                // can be called from exchange threads; any exception is swallowed by the empty
                // catch.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The window or its currdata may not exist yet during startup or shutdown, so
                    // each link is checked before writing AllPortsState.
                    if (Application.Current != null)
                        if (Application.Current.MainWindow != null)
                            if (((MainWindow)Application.Current.MainWindow).currdata != null)
                            {
                                if (allopened)
                                    ((MainWindow)Application.Current.MainWindow).currdata.AllPortsState = 2;
                                else if (allclosed)
                                    ((MainWindow)Application.Current.MainWindow).currdata.AllPortsState = 0;
                                else
                                    ((MainWindow)Application.Current.MainWindow).currdata.AllPortsState = 1;
                            }
                });
            }
            catch (Exception e) { }

        }

        /// <summary>
        /// Обновляем LedAllDevsState в соответствии с состоянием устройств
        /// </summary>
        public static void UpdateAllDevsState()
        {
            // Same reduction as for ports, but over Connected; an empty DevicesCollection also
            // yields 2.
            bool allconnected = true;
            bool alldisconnected = true;
            foreach (var item in DevicesViewModel.DevicesCollection)
            {
                if (item.Connected == false) allconnected = false;
                else alldisconnected = false;
            }
            // Only the cast main window is null-checked here, and there is no surrounding try.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if ((MainWindow)Application.Current.MainWindow != null)
                    if (allconnected)
                        ((MainWindow)Application.Current.MainWindow).currdata.AllDevicesState = 2;
                    else if (alldisconnected)
                        ((MainWindow)Application.Current.MainWindow).currdata.AllDevicesState = 0;
                    else
                        ((MainWindow)Application.Current.MainWindow).currdata.AllDevicesState = 1;
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Names that are not real properties of this object are dropped silently, so a misspelled
        /// name raises nothing. Copying the handler to a local keeps a concurrent unsubscribe from
        /// nulling it between the check and the call.
        /// </summary>
        protected void NotifyPropertyChanged(string prop)
        {
            if (TypeDescriptor.GetProperties(this)[prop] == null) return;
            var handler = PropertyChanged; 
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Массив потоков обработки
        /// </summary>
        private List<Thread> threads;

        /// <summary>
        /// Only records the thread in the list; it does not start it.
        /// </summary>
        public void AddThread(Thread thread)
        {
            threads.Add(thread);
        }

        /// <summary>
        /// Round-trips through the OuterXml text, so the result is a separate LINQ to XML tree with
        /// no link back to the XmlDocument.
        /// </summary>
        public XElement XmlElementToXelement(XmlElement e)
        {
            return XElement.Parse(e.OuterXml);
        }

        /// <summary>
        /// The resource name is "assembly.folder." plus the file name inside this type's assembly.
        /// If no such resource exists, GetManifestResourceStream returns null and the StreamReader
        /// constructor throws ArgumentNullException.
        /// </summary>
        public string GetResourceTextFile(string filename)
        {
            string result = string.Empty;

            using (Stream stream = this.GetType().Assembly.
                       GetManifestResourceStream("assembly.folder." + filename))
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                }
            }
            return result;
        }

        private static ObservableCollection<StationElements.DeviceItem> Devices;
        /// <summary>
        /// Fills the shared signature catalogue that updateSignList matches against. If it has not
        /// run before a configuration load, devices receive only their private signals.
        /// </summary>
        public void LoadDeviceSignalingList()
        {
            Devices = new ObservableCollection<StationElements.DeviceItem>();
            XmlDocument doc = new XmlDocument();
            Uri uri = new Uri("/XMLs/DeviceSignalingList.xml", UriKind.Relative);
            Stream stream = Application.GetResourceStream(uri).Stream;

            doc.Load(stream);
            XmlElement root = doc.DocumentElement;
            // Converted to XElement so ReadSign can use LINQ Descendants.
            XElement X = XmlElementToXelement(root);

            ReadSign(X);
            ShowSignList();
        }


        /// <summary>
        /// Clearing first makes a reload replace the catalogue instead of appending duplicates.
        /// Descendants finds Sign elements at any depth, and each becomes one SignItem.
        /// </summary>
        private void ReadSign(XContainer xelement)
        {
            DevicesViewModel.SignCollection.Clear();
            IEnumerable<XElement> signlist = xelement.Descendants("Sign");
            foreach (var signature in signlist)
            {
                var signItem = new SignItem(signature);
                DevicesViewModel.SignCollection.Add(signItem);
            }
        }

        /// <summary>
        /// Takes a snapshot of DevicesCollection into two new lists, so devices added to the shared
        /// collection afterwards do not appear until this method runs again. The port list, by
        /// contrast, is bound live.
        /// </summary>
        public void ShowPortDeviceList()
        {
            MainWindowViewModel model = ((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel;

            this.InitializeComponent();

            _devList = new ObservableCollection<StationElements.DeviceItem>();
            _devListOverObject = new ObservableCollection<StationElements.DeviceItem>();
            _devList.Clear();
            _devListOverObject.Clear();
            foreach (var devItem in DevicesViewModel.DevicesCollection)
            {
                _devList.Add(devItem);
                _devListOverObject.Add(devItem);
            }

            _view = CollectionViewSource.GetDefaultView(_devList);

            // Case-insensitive substring match of the filter text against Hint or PortId. An empty
            // filter matches every device, because Contains("") is true.
            _view.Filter = str => (str as StationElements.DeviceItem).Hint.ToLower().Contains(tbFilter.Text.ToLower()) || (str as StationElements.DeviceItem).PortId.ToString().ToLower().Contains(tbFilter.Text.ToLower()); 

            // Guards keep descriptions from being added twice if the same default view is ever
            // returned again.
            if (_view.SortDescriptions.Count == 0)
            {
                // Within the view, devices are ordered by IdDev first and then by PortId.
                _view.SortDescriptions.Add(new SortDescription("IdDev", ListSortDirection.Ascending));
                _view.SortDescriptions.Add(new SortDescription("PortId", ListSortDirection.Ascending));
            }

            if (_view.GroupDescriptions.Count == 0)
            {
                // Grouping by PortId shows the devices on each port together under one header.
                _view.GroupDescriptions.Add(new PropertyGroupDescription("PortId"));
            }


            lvDevices.ItemsSource = _view;
            // The second view has no filter or sort, only grouping by DiagId.
            _viewDiag = CollectionViewSource.GetDefaultView(_devListOverObject);

            if (_viewDiag.GroupDescriptions.Count == 0)
            {
                _viewDiag.GroupDescriptions.Add(new PropertyGroupDescription("DiagId"));
            }

            lvDevicesOverObject.ItemsSource = _viewDiag;

            // Bound directly to the shared collection, so port changes show up without rebuilding.
            lvPorts.ItemsSource = DevicesViewModel.PortsCollection;
        }


        /// <summary>
        /// Метод вывода списка сигналов
        /// </summary>
        public void ShowSignList()
        {
            // Rebuilds _signList as a fresh copy of the shared catalogue.
            MainWindowViewModel model = ((MainWindow)Application.Current.MainWindow).DataContext as MainWindowViewModel;

            this.InitializeComponent();

            _signList = new ObservableCollection<StationElements.SignItem>();
            _signList.Clear();
            foreach (var signItem in DevicesViewModel.SignCollection)
            {
                _signList.Add(signItem);
            }
        }

        /// <summary>
        /// Same sequence as LoadFromXMLFile, with two differences: the template is read through
        /// ReadFromXElementEmpty, and signal lists are built inline from the catalogue only,
        /// without each device's privSignList.
        /// </summary>
        public void LoadFromXMLFileEmpty(string fileName)
        {
            // отключение порта и устройства
            StopMonitoring();

            // A path that does not exist falls back to the embedded empty template, and the
            // project is then named "NewConfig".
            if (!File.Exists(fileName))
                fileName = null;

            // Set before the new DataContext is installed, so the changes raised by binding and
            // reading count as loading rather than as edits.
            _project.isLoading = true;

            var mainWindowModel = new MainWindowViewModel(_project);

            //clear selection previous element property
            DeviceEditor.SelectedIndex = 0;
            this.DataContext = mainWindowModel;
            Mode = EditorMode.SelectionMode;
            // Runs outside the try: the first LibraryItems entry must be a ToolBoxControl
            // containing an Expander named tbcExpander, otherwise the cast throws.
            var toolbox = (ToolBoxControl)LibraryItems.Items.GetItemAt(0);
            ((Expander)LogicalTreeHelper.FindLogicalNode(toolbox, "tbcExpander")).IsExpanded = true;

            try
            {
                if (fileName != null)
                {
                    XElement X = XElement.Load(fileName);
                    _project.FileName = fileName;
                    _project.ReadFromXElement(X);
                    _project.HasUnsavedChanges = false;
                }

                else
                {
                    Uri uri = new Uri("/XMLs/EmptyConfig.xml", UriKind.Relative);
                    Stream stream = Application.GetResourceStream(uri).Stream;
                    XElement X = XElement.Load(stream);

                    _project.FileName = "NewConfig";
                    _project.ReadFromXElementEmpty(X);
                    _project.HasUnsavedChanges = false;
                }
                // An empty DeviceCollection makes this index throw; the catch below then only
                // updates the recent-file list.
                _project.SelectedDevice = _project.DeviceCollection[0];

                DeviceEditor.SelectedIndex = 0;
                FillHeaderToolBar.Visibility = Visibility.Visible;
                var verstr = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Title = "KIWI-Monitor (версия " + verstr + "). Проект \"" + _project.FileName + "\"";

                DevicesViewModel.AlarmSignalizationCollection.Clear();
                DevicesViewModel.WarningSignalizationCollection.Clear();

                ShowPortDeviceList();

                foreach (var DeviceColItem in DevicesViewModel.DevicesCollection)
                {
                    DeviceColItem.SignList = new ObservableCollection<Sign>();
                    foreach (var signItem in DevicesViewModel.SignCollection)
                    {
                        // Catalogue entries match by suffix. For example, Signature "AB-12" takes
                        // entries whose Source is "12" or "B-12", and a Source of "" matches every
                        // device.
                        if (DeviceColItem.Signature.EndsWith(signItem.Source))
                        {
                            Sign signCollItem = new Sign();

                            signCollItem.Caption = signItem.Caption;
                            signCollItem.Addr = signItem.Addr;
                            // Every signal starts as false; the previous live value is not carried
                            // over.
                            signCollItem.Value = false;
                            signCollItem.Bit = signItem.Bit;
                            signCollItem.Ttype = signItem.Ttype;

                            DeviceColItem.SignList.Add(signCollItem);
                        }
                    }
                }

                JournalListView1.ItemsSource = DevicesViewModel.CurrentJournal1;
                JournalListView2.ItemsSource = DevicesViewModel.CurrentJournal2;

                AlarmSignalizationListView.ItemsSource = DevicesViewModel.AlarmSignalizationCollection;
                WarningSignalizationListWiew.ItemsSource = DevicesViewModel.WarningSignalizationCollection;
                // The label receives the count as a plain number, which is zero right after the
                // clears above; later additions do not change this DataContext.
                WarningSignalizationCountLbl.DataContext = DevicesViewModel.WarningSignalizationCollection.Count;

                
                // Only a real file goes into the recent list, never the template.
                if (fileName != null)
                    RecentFileList.InsertFile(fileName);
                _project.HasUnsavedChanges = false;
            }
            catch (Exception e)
            {
                // Any failure in the steps above removes the path from the recent list; fileName
                // is null here if the template was used.
                RecentFileList.RemoveFile(fileName);
            }
            // Loading ends once the new content is laid out, so later edits mark the project
            // unsaved again.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => _project.isLoading = false));
        }

        /// <summary>
        /// Loads through ReadFromXElement for both sources, then calls updateSignList, so devices
        /// also get their private signals.
        /// </summary>
        public void LoadFromXMLFile(string fileName)
        {
            // отключение порта и устройства
            StopMonitoring();

            if (!File.Exists(fileName))
                fileName = null;

            _project.isLoading = true;

            var mainWindowModel = new MainWindowViewModel(_project);

            //clear selection previous element property
            DeviceEditor.SelectedIndex = 0;
            this.DataContext = mainWindowModel;
            Mode = EditorMode.SelectionMode;
            var toolbox = (ToolBoxControl)LibraryItems.Items.GetItemAt(0);
            ((Expander)LogicalTreeHelper.FindLogicalNode(toolbox, "tbcExpander")).IsExpanded = true;

            try
            {
                if (fileName != null)
                {
                    XElement X = XElement.Load(fileName);
                    _project.FileName = fileName;
                    _project.ReadFromXElement(X);
                    _project.HasUnsavedChanges = false;
                }

                else
                {
                    Uri uri = new Uri("/XMLs/EmptyConfig.xml", UriKind.Relative);
                    Stream stream = Application.GetResourceStream(uri).Stream;
                    XElement X = XElement.Load(stream);

                    _project.FileName = "NewConfig";
                    _project.ReadFromXElement(X);
                    _project.HasUnsavedChanges = false;
                }
                _project.SelectedDevice = _project.DeviceCollection[0];

                DeviceEditor.SelectedIndex = 0;
                FillHeaderToolBar.Visibility = Visibility.Visible;
                var verstr = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Title = "KIWI-Monitor (версия " + verstr + "). Проект \"" + _project.FileName+"\"";

                DevicesViewModel.AlarmSignalizationCollection.Clear();
                DevicesViewModel.WarningSignalizationCollection.Clear();

                ShowPortDeviceList();
                
                updateSignList();
  
                if(fileName != null)
                    RecentFileList.InsertFile(fileName);
                _project.HasUnsavedChanges = false;
            }
            catch (Exception e)
            {
                RecentFileList.RemoveFile(fileName);
            }
            // Queued at ContextIdle so the flag clears only after pending binding and layout work,
            // whether the load succeeded or failed.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => _project.isLoading = false));
        }

        /// <summary>
        /// Rebuilds every device's SignList from scratch, first from the matching catalogue entries
        /// and then from its privSignList, with every Value reset to false. It also clears the
        /// alarm and warning collections before rebinding the list views to them.
        /// </summary>
        public void updateSignList()
        {
            DevicesViewModel.AlarmSignalizationCollection.Clear();
            DevicesViewModel.WarningSignalizationCollection.Clear();
            foreach (var DeviceColItem in DevicesViewModel.DevicesCollection)
            {
                DeviceColItem.SignList = new ObservableCollection<Sign>();
                foreach (var signItem in DevicesViewModel.SignCollection)
                {
                    // Uses the same suffix match as the inline copy in LoadFromXMLFileEmpty; an
                    // entry is added once per matching device.
                    if (DeviceColItem.Signature.EndsWith(signItem.Source))
                    {
                        Sign signCollItem = new Sign();

                        signCollItem.Caption = signItem.Caption;
                        signCollItem.Addr = signItem.Addr;
                        signCollItem.Value = false;
                        signCollItem.Bit = signItem.Bit;
                        signCollItem.Ttype = signItem.Ttype;

                        DeviceColItem.SignList.Add(signCollItem);
                    }
                }
                // A null privSignList means the device has no private signals, so only catalogue
                // signals remain.
                if (DeviceColItem.privSignList != null)
                {
                    foreach (var signItem in DeviceColItem.privSignList)
                    {
                        Sign signCollItem = new Sign();

                        signCollItem.Caption = signItem.Caption;
                        signCollItem.Addr = signItem.Addr;
                        signCollItem.Value = false;
                        signCollItem.Bit = signItem.Bit;
                        signCollItem.Ttype = signItem.Ttype;

                        DeviceColItem.SignList.Add(signCollItem);
                    }
                }
            }

            // Rebinding points the lists at the shared collections again after the clears;
            // WarningSignalizationCountLbl again gets the current count, which is zero here.
            AlarmSignalizationListView.ItemsSource = DevicesViewModel.AlarmSignalizationCollection;
            WarningSignalizationListWiew.ItemsSource = DevicesViewModel.WarningSignalizationCollection;
            WarningSignalizationCountLbl.DataContext = DevicesViewModel.WarningSignalizationCollection.Count;

            JournalListView1.ItemsSource = DevicesViewModel.CurrentJournal1;
            JournalListView2.ItemsSource = DevicesViewModel.CurrentJournal2;
        }

        /// <summary>
        /// Проверка лицензии ТУ по ключу машины
        /// </summary>
        public static bool CheckTULicense()
        {
            // The machine GUID is encoded and then turned into an expected key, which must equal
            // the key stored in the registry.
            string machineGuid = GetMachineGuid();
            string incodedGuid = IncodeMachineGuid(machineGuid);
            string expectedKey = CalcKeyMachineGuidInverse(incodedGuid);
            string storedKey = GetTUKeyFromRegistry();
            if (!storedKey.Equals(expectedKey))
            {
                // On a mismatch, the activation dialog is shown with the encoded GUID and owned by
                // the main window, so it stays modal over it.
                var dlg = new MessageActivationTUDialog(incodedGuid);
                dlg.Owner = Application.Current.MainWindow;
                bool? result = dlg.ShowDialog();
                // A dialog closed without a result (null) counts as not activated.
                return result ?? false;
            }
            return true;
        }

        /// <summary>
        /// Linear search returning the first device with that IdDev, so with duplicate ids the
        /// earliest in DevicesCollection wins. A negative id returns null without searching, and no
        /// match also returns null.
        /// </summary>
        public StationElements.DeviceItem GetDeviceCollectionItemByid(int IdDev)
        {
            if (IdDev < 0) return null;
            foreach (var devItem in DevicesViewModel.DevicesCollection)
            {
                if (devItem.IdDev == IdDev) return devItem;
            }
            return null;
        }
        #endregion
    }
}
