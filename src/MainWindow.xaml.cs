/*
 * Main window of a WPF diagram editor and monitor. The constructor takes the ProjectViewModel from
 * the window resources, starts three DispatcherTimers and loads a project file. The one-second
 * archive timer writes analog signal values of the diagram on screen to the database, either on a
 * fixed period or when a value moves by at least its aperture. A one-shot timer compares
 * activation keys, and a five-second timer counts down demo time and autosaves. Routed command
 * handlers pass clipboard, undo, z-order, alignment, multi-copy and telecontrol commands to
 * CurrentDiagram, which is looked up again through the tab control's template on every read.
 * Scheme rename, removal and creation act on the selected device and need editor mode set in
 * currdata.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using KIWIMonitor.Controls;
using KIWIMonitor.Dialogs;
using KIWIMonitor.Helpers;
using KIWIMonitor.SCADAElements;
using KIWIMonitor.StationElements;
using KIWIMonitor.Utility;
using KIWIMonitor.ViewModels;
using DataFormats = System.Windows.DataFormats;
using MessageBox = System.Windows.MessageBox;

namespace KIWIMonitor
{

    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the window in a fixed order: shared state first, then XAML, then the view model,
        /// timers, database helper and device list, and finally the project file. The timers only
        /// start ticking once the dispatcher runs, which is after this constructor returns.
        /// </summary>
        public MainWindow()
        {

            // currdata and mcp are created before InitializeComponent, so both are already set
            // while the XAML elements are being built.
            currdata = new MainWindow.CurrData();
            mcp = new MultyCopyParams();

            InitializeComponent();

            // Data Context for MainWindow
            _project = (ProjectViewModel)FindResource("Project");
            
            // Any exception from CheckEULAState is caught and discarded, so the window still opens
            // whatever that check does.
            try
            {
                // first lauch - check EULA state
                _project.CheckEULAState();
            }
            catch (Exception)
            {
            }

            // isLoading stays true through the project load below and is cleared only in
            // MainWindow_Loaded.
            this.DataContext = _project;
            _project.isLoading = true;
            // Sets the backing field directly and not through Mode, so the toolbar buttons and
            // editor cursor are not touched this early.
            _mode = EditorMode.SelectionMode;

            #region ".  MainWindow Arch Timer init"

            // Ticks every second on the UI thread; timerArch_Tick itself decides whether anything
            // is due, so a short interval only adds a cheap early return.
            System.Windows.Threading.DispatcherTimer timerArch = new System.Windows.Threading.DispatcherTimer();
            timerArch.Tick += new EventHandler(timerArch_Tick);
            timerArch.Interval = new TimeSpan(0, 0, 1);
            timerArch.Start();

            #endregion

            // db is created before the first archive tick can run, because timerArch_Tick calls it
            // without a null check.
            threads = new System.Collections.Generic.List<System.Threading.Thread>();
            db = new DBHelper.DBHelper();
            LoadDeviceSignalingList();
            // A click on a recent-file entry goes through the same LoadFromXMLFile path as import
            // and the command-line project.
            RecentFileList.MenuClick += (s, e) => LoadFromXMLFile(e.Filepath);

            // The project of a desktop shortcut (-url="<file>", see CreateLink), else the built-in
            // empty configuration.
            LoadFromXMLFile(Array.Find(Environment.GetCommandLineArgs(), a => a.StartsWith("-url="))?.Substring(5).Trim('"'));

            // Activation check once after start, and the demo time/autosave tick every 5 seconds.
            timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 1) };
            // The one-second interval only delays the first tick, because timer_Tick stops the
            // timer straight away.
            timer.Tick += timer_Tick;
            timer.Start();
            // Local variable; the running DispatcherTimer keeps the tick subscription alive after
            // the constructor returns.
            DispatcherTimer mediaTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 5) };
            mediaTimer.Tick += mediaTimer_Tick;
            mediaTimer.Start();
        }

        /// <summary>
        /// The scheme with this id, or null; null also while no scheme list is selected yet (the
        /// devices of the first load).
        /// </summary>
        public static DiagramViewModel GetDiagByDiagId(string diagId)
        {
            // Goes through DeviceViewModel's static collection, so it can find a scheme from any
            // device and is not limited to the one selected in the UI.
            return DeviceViewModel.PublicDiagramCollection == null ? null : DeviceViewModel.GetDiagramItemByDiagramId(diagId);
        }


        //таймер для задач не связанных с опросом сигналов
        private void timerArch_Tick(object sender, EventArgs e)
        {
            // Archives only while connected to the archive database (set by BtnConnectMySQL_Click).
            if (!currdata.ArchState)
                return;

            // dvalue and sValue are overwritten for each AOS item; sValue is read but never used
            // for writing.
            double dvalue = 0.0;
            string sValue = "";

            Int64 ustamp;

            // Whole seconds since the Unix epoch in UTC, so records do not depend on the local
            // time zone.
            ustamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // One shared stamp and one shared period serve every signal, so all periodically
            // archived signals are written in the same tick. Example: arch0T = 1000, archT = 60; a
            // tick at 1059 writes nothing, and a tick at 1060 writes every enabled signal.
            Int64 arch0T = ProjectViewModel.LastArchStampKM;
            Int64 archT = ProjectViewModel.ArchPeriodicTotalSKM;

            // Set when at least one periodic branch is entered; the shared stamp is then advanced
            // once after the loop, so every signal in this tick sees the same arch0T.
            bool changes = false; 

            // Only items of the diagram currently on screen are archived; when no editor tab is
            // selected there is no diagram and the tick returns.
            DiagramViewModel currentDiagram = ((MainWindow)Application.Current.MainWindow).CurrentDiagram;
            if (currentDiagram == null)
                return;

            // Only DiagramAOSViewModel items take part; every other diagram item type is skipped.
            foreach (var item in currentDiagram.Items)
            {
                if (item is DiagramAOSViewModel)
                {
                    DiagramAOSViewModel diagItem = (DiagramAOSViewModel)item;
                    SCADAElements.AOS aos = diagItem.Attributes as SCADAElements.AOS;
                    // lastArchived is read once, before either archive branch runs. A periodic write
                    // later in this tick updates aos.LastArchValue, but the aperture check below still
                    // compares against this older value, so both branches can write a record in
                    // the same tick.
                    double lastArchived = aos.LastArchValue;
                    // Read once before both branches, like lastArchived, and used in the aperture
                    // comparison below.
                    double aperture = aos.ApertureArchMax;
                    sValue = aos.ValueStr;
                    dvalue = aos.Value;

                    StationElements.DeviceItem dev = null;

                    // A negative idDev means no device is bound; dev stays null and the item is
                    // skipped.
                    if (aos.idDev >= 0)
                        dev = GetDeviceCollectionItemByid(aos.idDev);

                    if (dev != null)
                        if (dev.Connected) //для связи
                        {

                            #region "Периодическая архивация аналоговых сигналов"
                            // Periodic archiving runs only for signals whose device reports
                            // Connected, so values from a lost link are not recorded.
                            if (((DiagramAOSViewModel)item).Attributes as AOS != null)
                                if (((AOS)((DiagramAOSViewModel)item).Attributes).AOSPeriodicArchEnable)
                                {
                                    // An archT of zero or less turns periodic archiving off for
                                    // every signal, whatever each signal's own flag says.
                                    if (archT > 0)
                                        if (ustamp - arch0T >= archT)
                                        {
                                            // changes is set before any database call, so the
                                            // shared stamp still advances in this tick even if
                                            // addRecord later returns false.
                                            changes = true;

                                            // The diagram item's Id also serves as the metric id,
                                            // so a signal keeps its history only while its item
                                            // keeps its Id.
                                            Guid iddiag = ((DiagramAOSViewModel)item).Id;
                                            StationElements.DeviceItem devItem = GetDeviceCollectionItemByid(aos.idDev);
                                            Guid iddev = devItem.Id;
                                            // Stays Guid.Empty when the device has no DiagId or no
                                            // scheme with that id is found; the device row is then
                                            // added with an empty scheme id.
                                            Guid idscheme = Guid.Empty;


                                            // Only a non-empty DiagId is looked up; an empty one
                                            // leaves idscheme empty.
                                            if (devItem.DiagId != "")
                                            {
                                                DiagramViewModel diag = GetDiagByDiagId(devItem.DiagId);
                                                if (diag != null)
                                                {
                                                    // The scheme id is stored as a string on the view
                                                    // model and turned into a Guid here.
                                                    idscheme = new Guid(diag.Id);

                                                    // A miss on the id and name pair checks the id
                                                    // alone: a missing id means a new scheme row, and a
                                                    // known id with a different name means the scheme
                                                    // was renamed, so only its name is updated.
                                                    if (db.FindScheme(idscheme, diag.Name) == false)
                                                    {
                                                        if (db.FindScheme(idscheme) == false)
                                                        {
                                                            db.addScheme(idscheme, diag.Name);
                                                        }
                                                        else
                                                        {
                                                            db.updateScheme(idscheme, diag.Name);
                                                        }
                                                    }
                                                }
                                            }


                                            /////////////////////
                                            //добавление устройства если его нет
                                            if (!db.FindDevice(iddev))
                                            {
                                                // A device row is added only once; later changes to
                                                // its name or hint are not written back here.
                                                db.addDevice(iddev, devItem.DeviceNameString, devItem.Hint, idscheme);
                                            }


                                            ////////////////////
                                            //добавление сигнала если его нет

                                            if (db.FindMetric(iddiag, aos.Text, aos.Units, iddev, aos.Hint) == false)
                                            {
                                                // FindMetric matches on all five fields, so a change
                                                // to the signal's text, units or hint makes the
                                                // metric count as missing and adds it again.
                                                db.addMetric(iddiag,
                                                    aos.Text, // "Название сигнала",            
                                                    aos.Units, // "\"Единица изменения\",
                                                    iddev, // "\"IdDevice\",           
                                                    aos.Hint); //"\"Подсказка\"");          
                                            }

                                            ///////////////////////
                                            //добавление записи
                                            if (db.addRecord(iddev, //"\"IdDevice\",         
                                                iddiag, //"\"IdMetric\",             
                                                aos.Text,// "Название сигнала",
                                                dvalue, //"\"Значение\",             
                                                ustamp, //"\"Дата\",            
                                                0    //"\"Режим записи\""            
                                                ))
                                            {
                                                // The final argument of addRecord is 0 here and 1 in
                                                // the aperture branch, which marks how each record
                                                // was made. LastArchValue moves only after a
                                                // successful write, so a failed insert leaves the
                                                // aperture baseline where it was.
                                                aos.LastArchValue = dvalue;
                                            }
                                        }
                                }

                            #endregion 

                            #region "Апертурная архивация аналоговых сигналов"
                            // The aperture branch checks its own flag and does not depend on the
                            // periodic flag; one signal can use either mode or both.
                            if (((DiagramAOSViewModel)item).Attributes as AOS != null)
                                if (((AOS)((DiagramAOSViewModel)item).Attributes).ApertArchEnable)
                                {
                                    // An ApertureArchMax of zero or less turns aperture archiving
                                    // off. Example: aperture 0.5 and lastArchived 10.0: a value of
                                    // 10.4 differs by 0.4 and is not written, while 10.6 or 9.5
                                    // differ by at least 0.5 and are written.
                                    if (((AOS)((DiagramAOSViewModel)item).Attributes).ApertureArchMax > 0)
                                        if (aperture <= Math.Abs(lastArchived - dvalue))
                                        {
                                            // Same scheme, device and metric set-up as the
                                            // periodic branch, so an aperture record can be the
                                            // first one written for a signal.
                                            Guid iddiag = ((DiagramAOSViewModel)item).Id;
                                            StationElements.DeviceItem devItem = GetDeviceCollectionItemByid(aos.idDev);
                                            Guid iddev = devItem.Id;
                                            Guid idscheme = Guid.Empty;

                                            // Same scheme lookup as the periodic branch: an empty
                                            // DiagId, or a scheme that cannot be found, leaves the
                                            // device on Guid.Empty.
                                            if (devItem.DiagId != "")
                                            {
                                                DiagramViewModel diag = GetDiagByDiagId(devItem.DiagId);
                                                if (diag != null)
                                                {
                                                    idscheme = new Guid(diag.Id);

                                                    // Same id and name check as the periodic branch; a
                                                    // renamed scheme is updated and not added twice.
                                                    if (db.FindScheme(idscheme, diag.Name) == false)
                                                    {
                                                        if (db.FindScheme(idscheme) == false)
                                                        {
                                                            db.addScheme(idscheme, diag.Name);
                                                        }
                                                        else
                                                        {
                                                            db.updateScheme(idscheme, diag.Name);
                                                        }
                                                    }
                                                }
                                            }


                                            /////////////////////
                                            //добавление устройства если его нет
                                            if (!db.FindDevice(iddev))
                                            {
                                                // Added only when the device is missing, exactly as
                                                // in the periodic branch.
                                                db.addDevice(iddev, devItem.DeviceNameString, devItem.Hint, idscheme);
                                            }


                                            ////////////////////
                                            //добавление сигнала если его нет

                                            if (db.FindMetric(iddiag, aos.Text, aos.Units, iddev, aos.Hint) == false)
                                            {
                                                // Added only when no metric matches all five fields.
                                                db.addMetric(iddiag,
                                                    aos.Text, // "Название сигнала",            
                                                    aos.Units, // "\"Единица изменения\",
                                                    iddev, // "\"IdDevice\",           
                                                    aos.Hint); //"\"Подсказка\"");          
                                            }

                                            ///////////////////////
                                            //добавление записи
                                            if (db.addRecord(iddev, //"\"IdDevice\",         
                                                iddiag, //"\"IdMetric\",             
                                                aos.Text,// "Название сигнала",
                                                dvalue, //"\"Значение\",             
                                                ustamp, //"\"Дата\",            
                                                1    //"\"Режим записи\""            
                                                ))
                                            {
                                                // The new value becomes the baseline for the
                                                // aperture comparison in the following ticks.
                                                aos.LastArchValue = dvalue;
                                            }
                                        }
                                }
                            #endregion
                        }
                }
            }

            // Only periodic writes move the shared stamp; aperture writes never postpone the next
            // periodic round.
            if (changes)
            {
                ProjectViewModel.LastArchStampKM = ustamp;
            }

        }

        /// <summary>
        /// Runs once, one second after start. It builds the expected key from the encoded machine
        /// value, reads the stored key and opens the activation dialog when the two differ.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Stopped before the modal dialog opens; otherwise the dialog's nested message loop
            // would fire this one-second tick again and stack more dialogs.
            timer.Stop();


            string mg = GetMachineGuid();

            string encode = IncodeMachineGuid(mg);

            string inversekey = CalcKeyMachineGuidInverse(encode);

            string key = CalcKeyMachineGuid(encode);

            string key_current = GetKeyFromRegistry();

            string key_TU = GetTUKeyFromRegistry();



            // An exact, case-sensitive string comparison; any difference at all counts as not
            // activated.
            if (!key_current.Equals(key))
            {
                // The dialog gets the encoded value and not the raw machine value.
                MessageActivationDialog mad = new MessageActivationDialog(encode);
                // Owned by the main window, so the dialog stays above it and is modal to it.
                mad.Owner = Application.Current.MainWindow;
                var dgres = mad.ShowDialog();
            }
        }

        //статичный таймер
        //выполняет периодические сверки а также запись в базу
        private void mediaTimer_Tick(object sender, EventArgs e)
        {
            //CheckTimeLimit
            int timeleft = 0;

            //get timelimit from regestry
            timeleft = GetTimeLimitFromRegistry();

            // Same key derivation as timer_Tick, repeated on every tick, so an activation made
            // while the program runs stops the countdown from the next tick on.
            string mg = GetMachineGuid();

            string encode = IncodeMachineGuid(mg);

            string key = CalcKeyMachineGuid(encode);


            string key_current = GetKeyFromRegistry();

            //если приложение не активировано

            if (!key_current.Equals(key))
            {
                //если времени не осталось - закрываемся
                //запас еще 10 сек
                if (timeleft < 0 || timeleft >= 14400 + 5 + 5)
                {
                    // Reached when the counter is negative or at least 14410. Example: a stored 3
                    // passes the check, is written back as -2, and the next tick shows this
                    // message and shuts down.
                    string message = "KIWI-Monitor не активирован. Демо режим истек. Обратитесь за кодом активации в службу технической поддержки компании Примерсофт.";
                    string caption = "Активация не выполнена";

                    MessageBoxButton buttons = MessageBoxButton.OK;
                    MessageBoxImage icon = MessageBoxImage.Information;

                    MessageBoxResult result;

                    result = MessageBox.Show(message, caption, buttons, icon);
                    // Shutdown is requested after the user closes the message box; the lines after
                    // it in this tick still run.
                    Application.Current.Shutdown();

                }

                // Each tick takes off 5, matching the five-second interval, and writes the result
                // back, so the next tick reads the lower value.
                timeleft -= 5; //декремент времени

                WriteTimeLimitToRegistry(timeleft);


            }

            //Autosave

            AutoSave();

        }


        /// <summary>
        /// Runs once the window is loaded: it starts a new debug and application log, ends the
        /// loading phase, maximizes the window and starts monitoring if ports exist.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ModbusLogger.StartNewDebug();

            Utils.AddLogRecord("------------------start new log----------------");

            Utils.AddLogRecord("Окно загружено");


            // Ends the loading phase that the constructor began.
            _project.isLoading = false;

            // MaxHeight is capped at the primary screen's maximized height before maximizing, so
            // the window is not made taller than that area.
            this.MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
            this.WindowState = WindowState.Maximized;

            // Monitoring starts automatically only when at least one port is configured;
            // PortsIsOpened is set before StartMonitoring is called.
            if (DevicesViewModel.PortsCollection.Count > 0)
            {
                ((MainWindow)Application.Current.MainWindow).currdata.PortsIsOpened = true;
                Utils.AddLogRecord("Команда включения мониторинга");
                StartMonitoring();
            }


            ((MainWindow)Application.Current.MainWindow).currdata.HasUnsavedData = false; //в любом случае первый запуск чистый
        }



        /// <summary>
        /// The setter keeps the five toolbar toggle buttons, the editor cursor and
        /// currdata.IsSelectionMode in step with the mode. An unknown value throws
        /// ArgumentOutOfRangeException, but only after the field and the toggle buttons have
        /// already changed.
        /// </summary>
        public EditorMode Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;

                // Track active editor mode (only one can be active at any given time)
                applicationToolbar.SelectModeButton.IsChecked = _mode == EditorMode.SelectionMode;
                applicationToolbar.TextDrawingModeButton.IsChecked = _mode == EditorMode.TextDrawingMode;
                applicationToolbar.LineDrawingModeButton.IsChecked = _mode == EditorMode.LineDrawingMode;
                applicationToolbar.RectangleDrawingModeButton.IsChecked = _mode == EditorMode.RectangleDrawingMode;
                applicationToolbar.PasteModeButton.IsChecked = _mode == EditorMode.PasteMode;

                applicationToolbar.DataContext = ((MainWindow)Application.Current.MainWindow).currdata; //!!!! без контекта для хэйдбла в Aplic. toolbar

                // Only SelectionMode sets IsSelectionMode to true; each drawing mode and PasteMode
                // clears it. Example: TextDrawingMode gives an I-beam cursor and false.
                switch (_mode)
                {
                    case EditorMode.SelectionMode:
                        DeviceEditor.Cursor = Cursors.Arrow;
                        ((MainWindow)Application.Current.MainWindow).currdata.IsSelectionMode = true;
                        break;

                    case EditorMode.RectangleDrawingMode:
                        DeviceEditor.Cursor = Cursors.Cross;
                        ((MainWindow)Application.Current.MainWindow).currdata.IsSelectionMode = false;
                        break;

                    case EditorMode.LineDrawingMode:
                        DeviceEditor.Cursor = Cursors.Cross;
                        ((MainWindow)Application.Current.MainWindow).currdata.IsSelectionMode = false;
                        break;

                    case EditorMode.TextDrawingMode:
                        DeviceEditor.Cursor = Cursors.IBeam;
                        ((MainWindow)Application.Current.MainWindow).currdata.IsSelectionMode = false;
                        break;

                    case EditorMode.PasteMode:
                        DeviceEditor.Cursor = Cursors.Arrow;
                        ((MainWindow)Application.Current.MainWindow).currdata.IsSelectionMode = false;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Finds the DiagramEditorControl named "Editor" inside the selected tab's content
        /// presenter. Returns null when no tab is selected or the template part is not found.
        /// Nothing is cached, so every read of CurrentEditor or CurrentDiagram walks the template
        /// again.
        /// </summary>
        public DiagramEditorControl CurrentEditor
        {
            get
            {
                DiagramEditorControl retVal = null;
                if (DeviceEditor.SelectedContent != null)
                {
                    var presenter = DeviceEditor.Template.FindName("PART_SelectedContentHost", DeviceEditor) as ContentPresenter;
                    if (presenter != null)
                    {
                        retVal = DeviceEditor.ContentTemplate.FindName("Editor", presenter) as DiagramEditorControl;
                    }
                }
                return retVal;
            }
        }
        /// <summary>
        /// The selected editor's DataContext when it is a DiagramViewModel, otherwise null;
        /// handlers that call members on it directly expect a diagram to be open.
        /// </summary>
        public DiagramViewModel CurrentDiagram
        {
            get
            {
                DiagramViewModel retVal = null;
                if (CurrentEditor != null)
                {
                    retVal = CurrentEditor.DataContext as DiagramViewModel;
                }
                return retVal;
            }
        }
        /// <summary>
        /// False when no diagram is open; this feeds the CanExecute of copy, cut, delete, ordering
        /// and alignment.
        /// </summary>
        private bool CurrentEditorHasSelectedItems
        {
            get
            {
                bool retVal = false;
                if (CurrentDiagram != null)
                {
                    retVal = CurrentDiagram.SelectedItems.Count != 0;
                }
                return retVal;
            }
        }
        /// <summary>
        /// True only for exactly one selected item; multi-copy uses it, because its dialog settings
        /// depend on the type of a single item.
        /// </summary>
        private bool CurrentEditorHasOneSelectedItem
        {
            get
            {
                bool retVal = false;
                if (CurrentDiagram != null)
                {
                    retVal = CurrentDiagram.SelectedItems.Count == 1;
                }
                return retVal;
            }
        }

        //обновление свойств элемента на диаграмме
        private void UpdateItemAttributeEditor_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A parameter that is not a DiagramEntityViewModel clears the property editor. An
            // entity becomes the DataContext, and its Attributes object becomes the shown content.
            var entity = e.Parameter as DiagramEntityViewModel;
            if (entity != null)
            {
                PropertyEditorContent.DataContext = entity;
                PropertyEditorContent.Content = entity.Attributes;

                // If keyboard focus was inside the property editor when its content was swapped,
                // focus is moved one step to the right from the focused element.
                if (PropertyEditorContent.IsKeyboardFocusWithin)
                {
                    const FocusNavigationDirection focusDirection = FocusNavigationDirection.Right;
                    var request = new TraversalRequest(focusDirection);
                    var elementWithFocus = Keyboard.FocusedElement as UIElement;
                    if (elementWithFocus != null)
                    {
                        elementWithFocus.MoveFocus(request);
                    }
                }
            }
            else
            {
                PropertyEditorContent.Content = null;
            }

            e.Handled = true;
        }
        public void AnewCheckAllSignals_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens an XML file chosen by the user through LoadFromXMLFile; any exception is shown
        /// with its message and stack trace, and the current project is kept.
        /// </summary>
        private void DiagramImport_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var diag = new OpenFileDialog{Filter = "Designer Files (*.xml)|*.xml|All Files (*.*)|*.*", Title = "Импортировать из ..." };

            if (diag.ShowDialog() == true)
            {
                try
                {
                    //Read from XML using the filename
                    LoadFromXMLFile(diag.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Дополнительная информация: " + "\n\n" + ex.Message+ "\n\n" + ex.StackTrace, "Неверный формат файла", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Writes only the selected device, wrapped in a project element, to the chosen file, then
        /// clears that device's unsaved-changes flag.
        /// </summary>
        private void DiagramExport_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var diag = new SaveFileDialog { Filter = "Files (*.xml)|*.xml|All Files (*.*)|*.*", Title = "Экспортировать в ..." };

            if (diag.ShowDialog() == true)
            {
                // Inside a project element, as LoadFromXMLFile reads the schemes back on import.
                var projectElement = new System.Xml.Linq.XElement(ProjectViewModel.ElementName, _project.SelectedDevice.ToXElement());
                projectElement.Save(diag.FileName);
                // Only the exported device is marked as saved; the window-wide
                // currdata.HasUnsavedData is left as it is.
                _project.SelectedDevice.ResetHasUnsavedChanges();
            }
        }

        /// <summary>
        /// Every library item is cast to ToolBoxControl and searched for the Expander named
        /// "tbcExpander"; both are expected on every item.
        /// </summary>
        private void LibraryExpandAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var item in LibraryItems.Items)
            {
                var container = item as ToolBoxControl;
                var expander = (Expander)LogicalTreeHelper.FindLogicalNode(container, "tbcExpander");
                expander.IsExpanded = true;
            }
        }
        /// <summary>
        /// Enabled while LibraryItems does not exist yet, for example during XAML set-up; after
        /// that, enabled while at least one expander is collapsed.
        /// </summary>
        private void LibraryExpandAll_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (LibraryItems == null)
            {
                e.CanExecute = true;
            }
            else
            {
                foreach (ToolBoxControl container in LibraryItems.Items)
                {
                    var expander = (Expander)LogicalTreeHelper.FindLogicalNode(container, "tbcExpander");
                    if (!expander.IsExpanded)
                    {
                        e.CanExecute = true;
                        return;
                    }
                }
                e.CanExecute = false;
            }
        }
        private void LibraryCollapseAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var item in LibraryItems.Items)
            {
                var container = item as ToolBoxControl;
                var expander = (Expander)LogicalTreeHelper.FindLogicalNode(container, "tbcExpander");
                expander.IsExpanded = false;
            }
        }
        /// <summary>
        /// The mirror of LibraryExpandAll_Enabled: enabled while at least one expander is open, or
        /// while the library list does not exist yet.
        /// </summary>
        private void LibraryCollapseAll_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (LibraryItems == null)
            {
                e.CanExecute = true;
            }
            else
            {
                foreach (ToolBoxControl container in LibraryItems.Items)
                {
                    var expander = (Expander)LogicalTreeHelper.FindLogicalNode(container, "tbcExpander");
                    if (expander.IsExpanded)
                    {
                        e.CanExecute = true;
                        return;
                    }
                }
                e.CanExecute = false;
            }
        }

        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Relies on Copy_Enabled, which allows the command only when a diagram with a
            // selection exists.
            CurrentDiagram.CopySelectionToClipboardCommand.Execute(null);
            e.Handled = true;
        }
        private void Copy_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentEditorHasSelectedItems;
        }
        private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Checks for a diagram here, because Paste_Enabled looks only at the clipboard and can
            // enable the command with no diagram open.
            if (CurrentDiagram != null)
            {
                CurrentDiagram.PasteFromClipboardCommand.Execute(null);
                e.Handled = true;
            }
        }
        private void Paste_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled whenever the clipboard holds data in XAML format, whichever program put it
            // there.
            e.CanExecute = Clipboard.ContainsData(DataFormats.Xaml);
        }
        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.SelectAllItemsCommand.Execute(null);
            e.Handled = true;
        }
        private void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.Redo();
            e.Handled = true;
        }
        private void Redo_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null-conditional call compared with true gives false when no diagram is open, so
            // the command is disabled without a null check.
            e.CanExecute = CurrentDiagram?.CanRedo() == true;
        }
        private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.Undo();
            e.Handled = true;
        }
        private void Undo_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentDiagram?.CanUndo() == true;
        }
        /// <summary>
        /// Copy must come before removal; the other way round the selection would already be empty
        /// when it is copied.
        /// </summary>
        private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.CopySelectionToClipboardCommand.Execute(null);
            CurrentDiagram.RemoveSelectedItemsCommand.Execute(null);
            e.Handled = true;
        }
        private void Cut_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentEditorHasSelectedItems;
        }
        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.RemoveSelectedItemsCommand.Execute(null);
            e.Handled = true;
        }
        private void Delete_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentEditorHasSelectedItems;
        }

        private void BringForward_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.BringForwardSelectedItems();
            e.Handled = true;
        }
        private void BringToFront_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.BringToFrontSelectedItems();
            e.Handled = true;
        }
        private void SendBackward_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.SendBackwardSelectedItems();
            e.Handled = true;
        }
        private void SendToBack_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.SendToBackSelectedItems();
            e.Handled = true;
        }
        /// <summary>
        /// One CanExecute handler serves all four z-order commands.
        /// </summary>
        private void Order_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentEditorHasSelectedItems;
        }

        private void AlignTop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.AlignSelectedItemsOnTop();
            e.Handled = true;
        }
        private void AlignBottom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.AlignSelectedItemsOnBottom();
            e.Handled = true;
        }
        private void AlignLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.AlignSelectedItemsOnLeft();
            e.Handled = true;
        }

        private void CentreVertically_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.CentreSelectedItemsVertically();
            e.Handled = true;
        }

        /// <summary>
        /// Works only in editor mode. mcp is reused between calls, so both flags are cleared before
        /// the first selected item's type sets them again. Switch-like elements and BOS get address
        /// and bit offsets, AOS gets only an address offset, and any other type gets neither.
        /// </summary>
        private void MultyCopy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (((MainWindow)Application.Current.MainWindow).currdata.IsEditorMode)
            {
                mcp.ShowAddr = false;
                mcp.ShowBit = false;

                if (CurrentDiagram.SelectedItems.Count > 0)
                    if (((DiagramEntityViewModel)CurrentDiagram.SelectedItems[0]).Attributes is DeviceSwitchVV
                        || ((DiagramEntityViewModel)CurrentDiagram.SelectedItems[0]).Attributes is DeviceSwitchVVDynamicTruck
                        || ((DiagramEntityViewModel)CurrentDiagram.SelectedItems[0]).Attributes is Knife
                        || ((DiagramEntityViewModel)CurrentDiagram.SelectedItems[0]).Attributes is ShortCircuiter
                        || ((DiagramEntityViewModel)CurrentDiagram.SelectedItems[0]).Attributes is ShortCircuiter
                        || ((DiagramEntityViewModel)CurrentDiagram.SelectedItems[0]).Attributes is Disconnector
                        || ((DiagramEntityViewModel)CurrentDiagram.SelectedItems[0]).Attributes is SCADAElements.Separator
                        || ((DiagramEntityViewModel)CurrentDiagram.SelectedItems[0]).Attributes is PowerArrow
                        || ((DiagramEntityViewModel)CurrentDiagram.SelectedItems[0]).Attributes is BOS
                        )
                    {
                        mcp.ShowAddr = true;
                        mcp.ShowBit = true;
                    }
                    else if (((DiagramEntityViewModel)CurrentDiagram.SelectedItems[0]).Attributes is AOS)
                    {
                        mcp.ShowAddr = true;
                    }

                WindowMultyCopy wmc = new WindowMultyCopy(mcp);
                wmc.DataContext = mcp;
                if (wmc.ShowDialog() == true)
                {
                    int xCount;
                    // TryParse leaves 0 when the text cannot be parsed, so an empty or non-numeric
                    // box, such as "abc", gives a count or offset of 0.
                    int.TryParse(wmc.XCountBox.Text, out xCount);
                    mcp.XCount = xCount;

                    int yCount;
                    int.TryParse(wmc.YCountBox.Text, out yCount);
                    mcp.YCount = yCount;

                    int xOffset;
                    int.TryParse(wmc.XOffsetBox.Text, out xOffset);
                    mcp.XOffset = xOffset;

                    int yOffset;
                    int.TryParse(wmc.YOffsetBox.Text, out yOffset);
                    mcp.YOffset = yOffset;

                    int addrOffset;
                    int.TryParse(wmc.AddrOffsetBox.Text, out addrOffset);
                    mcp.AddrOffset = addrOffset;

                    int bitOffset;
                    int.TryParse(wmc.BitOffsetBox.Text, out bitOffset);
                    mcp.BitOffset = bitOffset;

                    // The parameters are copied from the dialog's text boxes into mcp and then
                    // passed to the diagram, which carries out the copies.
                    CurrentDiagram.MultyCopyCommand.Execute(mcp);
                }
            }
        }

        private void CentreHorizontally_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.CentreSelectedItemsHorizontally();
            e.Handled = true;
        }

        private void SendTUTurnOff_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command is sent only when CheckTULicense returns true; the event is marked
            // handled either way, so a refused command does not travel further.
            if (CheckTULicense())
                CurrentDiagram.SendTUCommand(0xA00C);
            e.Handled = true;
        }
        private void SendTUTurnOn_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Same licence gate as turn-off, sending the other command code.
            if (CheckTULicense())
                CurrentDiagram.SendTUCommand(0xA003);
            e.Handled = true;
        }
        private void SendTUResetSign_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The reset goes through its own diagram method, not through SendTUCommand with a
            // code.
            if (CheckTULicense())
                CurrentDiagram.SendTUResetTU();
            e.Handled = true;
        }
        private void AlignRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentDiagram.AlignSelectedItemsOnRight();
            e.Handled = true;
        }
        /// <summary>
        /// One CanExecute handler serves the four edge alignments.
        /// </summary>
        private void Align_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentEditorHasSelectedItems;
        }

        private void MultyCopy_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentEditorHasOneSelectedItem;

        }
        /// <summary>
        /// Always enabled; the licence check happens only when the command executes.
        /// </summary>
        private void TU_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Turns the scheme tab header into an edit box. The command source's DataContext must be
        /// the scheme, and the header's TextBlock is hidden while its TextBox is shown, focused and
        /// fully selected.
        /// </summary>
        private void RenameDiagram_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!((MainWindow)Application.Current.MainWindow).currdata.IsEditorMode)
            {
                MessageBox.Show("Не включен режим редактирования");
            }
            else
            {
                var diag = (DiagramViewModel)((FrameworkElement)e.OriginalSource).DataContext;

                if (string.IsNullOrEmpty(diag.Name))
                {
                    // An empty name gets a default text so that the edit box has something to
                    // select.
                    diag.Name = @"Название";
                }

                var textBlock = (TextBlock)((FrameworkElement)e.OriginalSource).FindName("DiagramNameTextBlock");
                if (textBlock != null)
                {
                    textBlock.Visibility = Visibility.Collapsed;
                }
                var textBox = (TextBox)((FrameworkElement)e.OriginalSource).FindName("DiagramNameTextBox");
                if (textBox != null)
                {
                    textBox.Visibility = Visibility.Visible;
                    textBox.Focus();
                    textBox.SelectAll();
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// Removes the scheme that the command source is bound to after a Yes/No confirmation
        /// showing its number. A device's last remaining scheme can never be removed.
        /// </summary>
        private void RemoveDiagram_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!((MainWindow)Application.Current.MainWindow).currdata.IsEditorMode)
            {
                MessageBox.Show("Не включен режим редактирования");
            }
            else
            {
                if (_project.SelectedDevice.DiagramCollection.Count > 1)
                {
                    var diag = (DiagramViewModel)((FrameworkElement)e.OriginalSource).DataContext;
                    string message = string.Format("Cхема №{0} будет удалена\nбез возможности восстановления.\nДействительно удалить эту схему?", diag.Number);

                    MessageBoxResult result = MessageBox.Show(this, message, "Предупреждение", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (result == MessageBoxResult.Yes)
                    {
                        _project.SelectedDevice.RemoveDiagram(diag);
                    }
                }
                else
                {
                    MessageBox.Show(this, "Нельзя удалять единственную схему", "Предупреждение", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                e.Handled = true;

            }
        }
        /// <summary>
        /// Adds a new scheme bound to the selected device's Id; nothing happens when no device is
        /// selected.
        /// </summary>
        private void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!((MainWindow)Application.Current.MainWindow).currdata.IsEditorMode)
            {
                MessageBox.Show("Не включен режим редактирования");
            }
            else
                if (_project.SelectedDevice != null)
                {
                    // _isNewDiagramAdded is set only when the selected tab is not the last one at
                    // the moment the scheme is added.
                    if (DeviceEditor.SelectedIndex + 1 != DeviceEditor.Items.Count)
                    {
                        _isNewDiagramAdded = true;
                    }
                    _project.SelectedDevice.AddDiagram(new DiagramViewModel(_project.SelectedDevice.Id));
                }
        }
    }
}
