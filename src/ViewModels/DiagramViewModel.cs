/*
 * Holds one device diagram: its items, background settings and timestamps, its XML form, and the
 * editor operations on it. Editing steps snapshot the affected items with ToXElement before
 * changing them and pass a DiagramActionUnit to FixAction, whose list and pointer drive Undo and
 * Redo; those rebuild items from the snapshots through DiagramItemViewModelBase.Create. Copying
 * puts a Root element of item XML on the clipboard, the paste commands turn it into a preview list
 * and a floating window, Paste places that list at the clicked grid cell, and DeletePastePreview
 * closes the window. Editing methods return early unless the main window's currdata.IsEditorMode
 * is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;


using System.Xml.Linq;

using System.Windows;
using System.Windows.Media;
using KIWIMonitor.SCADAElements;
using System.IO;
using KIWIMonitor.Modbus;
using KIWIMonitor.Controls;
using System.Runtime.CompilerServices;
using System.Timers;
using KIWIMonitor.StationElements;
using System.Data;

using KIWIMonitor.Helpers;
using System.Windows.Threading;

namespace KIWIMonitor.ViewModels
{
    /// <summary>
    /// Логическая модель отображения
    /// </summary>
    public sealed class DiagramViewModel : DispatcherObject, INotifyPropertyChanged
    {
        // Событие для оповещения экземпляра класса DiagramViewModel об изменении его значимых свойств.
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// ObjectStatus is computed on every read, and the private NotifyPropertyChanged is the
        /// only way to raise PropertyChanged, so this call is what makes bindings re-read the
        /// status and re-scan the device collection after device states change.
        /// </summary>
        public void UpdateDiag()
        {
            NotifyPropertyChanged("ObjectStatus");
        }

        /// <summary>
        /// With no subscribers the call does nothing. The names passed in are often the
        /// attribute-name constants, whose values ("Number", "Name", "Scale") match the property
        /// names, so one constant serves both the XML and change notification.
        /// </summary>
        private void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Максимально возможное логическое количество элементов на мнемосхеме
        /// </summary>
        public const int MaxLogicElementsOnScheme = 120;

        // Постоянные значения, значимые для логической модели изделия
        public const string ElementName = "Diagram"; // Название элемента XML-разметки
        public const string IdAttributeName = "Id"; // Название заголовка к уникальному идентификатору схемы
        public const string NumberAttributeName = "Number"; // Название заголовка ко номеру схемы устройства
        public const string NameAttributeName = "Name"; // Название заголовка к уникальному названию схемы
        public const string CreationTimeAttributeName = "CreationTime"; // Название заголовка ко времени создания схемы
        public const string ModificationTimeAttributeName = "ModificationTime"; // Название заголовка к времени модификации схемы
        public const string CompiledDataName = "CompiledData";
        public const string BackgroundUriAttributeName = "BackgroundUri";  // Наименование атрибута Uri картинки
        public const string BackgroundBrushColorAttributeName = "BackgroundColor"; // Наименование атрибута цвета заливки схемы
        public const string ScaleAttributeName = "Scale"; // Наименование атрибут масштаба схемы (кол-во действий отката и возврата)
        public const string BgWidthAttributeName = "BgWidth"; // Наименование атрибута ширины картинки
        public const string BgHeightAttributeName = "BgHeight"; // Наименование атрибута высоты картинки
        public const string BgXOffsetAttributeName = "BgXOffset"; // Наименование атрибута сдвига по оси Х картинки
        public const string BgYOffsetAttributeName = "BgYOffset"; // Наименование атрибута сдвига по оси Y картинки

        /// <summary>
        /// Позволяет указать ширину ячейки сетки на форме
        /// </summary>
        public const double GridCellWidth = 25;

        /// <summary>
        /// Позволяет указать высоту ячейки сетки на форме
        /// </summary>
        public const double GridCellHeight = 25;

        /// <summary>
        /// Получает экземпляр класса DiagramViewModel по-умолчанию
        /// </summary>
        public static DiagramViewModel DefaultDiag { get; private set; }


        /// <summary>
        /// Stored as the string form of a Guid. The XML constructor parses and re-formats it, and
        /// devices (DeviceItem.DiagId) and GetDiagItemByDiagId match against this exact string.
        /// </summary>
        public string Id { get; private set; }
        /// <summary>
        /// Comes only from the constructor argument; ToXElement does not write it, so the owner
        /// must pass it again when the diagram is loaded.
        /// </summary>
        public Guid DeviceId { get; private set; }
        
        // Получаем общую численную оценку состояния элемента Диаграмма (схемы), опираясь на состояние вложенных устройств DeviceItem
        public int ObjectStatus
        {
            get
            {
                // flagConnect starts true and is cleared by any connected device of this diagram,
                // so it stays true when none of them is connected, and also when the diagram has
                // no devices at all. flagDisconnect is set by any device that is not connected.
                bool flagDisconnect = false;
                bool flagConnect = true;
                foreach (DeviceItem item in DevicesViewModel.DevicesCollection)
                {
                    if (item.DiagId == Id)
                    {
                        if (!item.Connected) flagDisconnect = true; else flagConnect = false;
                    }
                }

                // The alarm and warning loops look at every device of this diagram, connected or
                // not, so a disconnected device's stale flags still count.
                bool flagAlarm = false;
                foreach (DeviceItem item in DevicesViewModel.DevicesCollection)
                {
                    if (item.DiagId == Id)
                    {
                        if (item.IsFlagAlarm) flagAlarm = true;
                    }
                }

                bool flagWarning = false;
                foreach (DeviceItem item in DevicesViewModel.DevicesCollection)
                {
                    if (item.DiagId == Id)
                    {
                        if (item.IsFlagWarning) flagWarning = true;
                    }
                }

                // Checked in priority order: 0 when no device is connected, then 2 for any alarm,
                // 3 for any warning, 1 for a disconnected device, else 4. Example: three devices,
                // two connected with one carrying a warning, one disconnected, gives flagConnect
                // false and flagWarning true, so 3 is returned although a device is down.
                if (flagConnect)
                {
                    return 0;
                }

                if (flagAlarm)
                {
                    return 2;
                }

                if (flagWarning)
                {
                    return 3;
                }

                if (flagDisconnect)
                {
                    return 1;
                }
                return 4; // связь есть, предупреждений и аварий на устройствах нет, отключенных устройств нет
            }
        }

        public bool IsExpandedItem
        {
            get
            {
                return isExpanded;
            }
            set
            {
                // Only a real change raises the notification; expanding does not touch
                // HasUnsavedChanges, so it is view state only.
                if (isExpanded != value)
                {
                    isExpanded = value;
                    NotifyPropertyChanged("IsExpandedItem");
                }
            }
        }
        private bool isExpanded = false;

        private int _number;

        public int Number
        {
            get
            {
                return _number;
            }
            set
            {
                // The unsaved mark is set before the value is stored, so constructor assignments
                // of Number also mark the diagram as changed until ResetHasUnsavedChanges is
                // called.
                if (_number != value)
                {
                    HasUnsavedChanges = true;
                    _number = value;
                    NotifyPropertyChanged(NumberAttributeName);
                }
            }
        }

        /// <summary>
        /// A public field: writing it directly skips both the notification and the unsaved mark
        /// that the Scale setter gives.
        /// </summary>
        public int _scale;

        public int Scale // количество действий отката и возврата
        {
            get
            {
                return _scale;
            }
            set
            {
                if (_scale != value)
                {
                    // Unlike Number and Name, this setter sets the main window's HasUnsavedData
                    // directly and leaves the diagram's own HasUnsavedChanges as it was. The null
                    // check lets it run before the main window's data exists.
                    if (((MainWindow)System.Windows.Application.Current.MainWindow).currdata != null)
                        ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.HasUnsavedData = true;
                    _scale = value;
                    NotifyPropertyChanged(ScaleAttributeName);
                }
            }
        }


        // Картинка подложки (frontground)
        public string BackgroundUri { get; set; }
        /// <summary>
        /// Defaults 1000 by 500. The XML constructor reads the background size and offsets whenever
        /// present, but ToXElement writes them only when BackgroundUri is non-empty.
        /// </summary>
        public int BgWidth { get; set; } = 1000;
        public int BgHeight { get; set; } = 500;
        // цвет подложки (background)
        public SolidColorBrush BackgroundBrushColor { get; set; } = new SolidColorBrush(Color.FromArgb(
            255,   //  непрозначность элемента
            80,    //  красный
            80,    //  зелоный
            80));   // синий
        // сдвиг подложки про осям X и Y
        public int BgXOffset { get; set; } = 0;
        public int BgYOffset { get; set; } = 0;

        /// <summary>
        /// Both come from the XML when they parse, else from DateTime.Now; ToXElement restamps
        /// ModificationTime on every call.
        /// </summary>
        public DateTime CreationTime { get; private set; }
        public DateTime ModificationTime { get; private set; }

        /// <summary>
        /// Позволяет обратиться к имени схемы по умолчанию
        /// </summary>
        public string DefaultName => string.Format("Схема {0}", Number);

        private string _name;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // The XML constructor and Update always assign Name, either from the attribute or
                // from DefaultName, so a diagram loaded without a name gets "Схема" plus its
                // current Number.
                if (_name != value)
                {
                    HasUnsavedChanges = true;
                    _name = value;
                    NotifyPropertyChanged(DiagramViewModel.NameAttributeName);
                }
            }
        }


        /// <summary>
        /// Linear scan comparing Id strings with ==, so the match is exact and case-sensitive; the
        /// first match wins, and when none matches the result is whatever DefaultDiag holds.
        /// </summary>
        public static DiagramViewModel GetDiagItemByDiagId(string id)
        {

            DiagramViewModel result = DiagramViewModel.DefaultDiag;
            foreach (DiagramViewModel item in DeviceViewModel.PublicDiagramCollection)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return result;
        }



        /// <summary>
        /// Элементы Диаграммы (Схемы)
        /// </summary>
        public ObservableCollection<DiagramItemViewModelBase> Items { get; set; }

        /// <summary>
        /// Получает список выбранных элементов из Items
        /// </summary>
        public List<DiagramItemViewModelBase> SelectedItems
        {
            get
            {
                // Builds a new list on every read, so callers can remove items from Items while
                // looping over the result, as ExecuteRemoveSelectedItemsCommand does.
                return this.Items.Where(x => x.IsSelected).ToList();
            }
        }

        /// <summary>
        /// Получает или задает значение, определяющее наличие несохраненных изменений. A change
        /// also sets the main window's "Изменен" mark, which Save and the exit question follow.
        /// </summary>
        public bool HasUnsavedChanges
        {
            get { return hasUnsavedChanges; }
            private set
            {
                // Setting false clears only the diagram's own flag; the main window's
                // HasUnsavedData is touched only when the value is true.
                hasUnsavedChanges = value;
                if (value && ((MainWindow)System.Windows.Application.Current.MainWindow).currdata != null)
                    ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.HasUnsavedData = true;
            }
        }
        private bool hasUnsavedChanges;

        /// <summary>
        /// Получает или задает координаты клика мышки на Canvas, при перемещении элементов (вставке скопированных)
        /// </summary>
        public Point MouseClickPoint { get; set; }

        /// <summary>
        /// Получает или задает текущие координаты Canvas
        /// </summary>
        public Point CurrentPoint { get; set; }

        /// <summary>
        /// Получает или задает текущие координаты мышки на Canvas, при перетаскивании элемента
        /// </summary>
        public Point CurrentPointZ { get; set; }

        /// <summary>
        /// Приращение координаты по оси Х при перетаскивании элемента
        /// </summary>
        public double OffsetPointDragX { get; set; }

        /// <summary>
        /// Приращение координаты по оси Y при перетаскивании элемента
        /// </summary>
        public double OffsetPointDragY { get; set; }

        /// <summary>
        /// Задается функция получения номера
        /// </summary>
        public static Func<DiagramViewModel, int> GetNumberFunction = GetNumber;

        /// <summary>
        /// Получает номер модели DiagramViewModel
        /// </summary>
        /// <param name="diagram">Модель DiagramViewModel</param>
        /// <returns>Номер модели DiagramViewModel</returns>
        private static int GetNumber(DiagramViewModel diagram)
        {
            // Default target of GetNumberFunction; the public static delegate can be reassigned to
            // change how a number is obtained from a diagram.
            return diagram.Number;
        }

        /// <summary>
        /// Команда добавления элемента на схему
        /// </summary>
        public SimpleCommand AddItemCommand { get; private set; }

        /// <summary>
        /// Команда выбора всех элементов на схеме
        /// </summary>
        public SimpleCommand SelectAllItemsCommand { get; private set; }
        /// <summary>
        /// Команда копирования в буфер
        /// </summary>
        public SimpleCommand CopySelectionToClipboardCommand { get; private set; }
        /// <summary>
        /// Команда копии элементов в буфере "размножить"
        /// </summary>
        public SimpleCommand MultyCopyCommand { get; private set; }
        /// <summary>
        /// Команда вставки из буфера
        /// </summary>
        public SimpleCommand PasteFromClipboardCommand { get; private set; }
        /// <summary>
        /// Команда удаления выбранных эл-тов
        /// </summary>
        public SimpleCommand RemoveSelectedItemsCommand { get; private set; }
        /// <summary>
        /// Команда снятия выделения со всех выделенных эл-тов
        /// </summary>
        public SimpleCommand ClearSelectionCommand { get; private set; }
        /// <summary>
        /// Команда создания новой схемы
        /// </summary>
        public SimpleCommand CreateNewDiagramCommand { get; private set; }

        /// <summary>
        /// Список элементов для вставки из буфера
        /// </summary>
        private readonly List<DiagramEntityViewModel> _pasteListElementsVM;  // список эл-тов из буфера

        /// <summary>
        /// Окно предпросмотра вставки
        /// </summary>
        public Window pastePreviewWindow;

        /// <summary>
        /// Создает новый экземпляр класса DiagramViewModel
        /// </summary>
        public DiagramViewModel(Guid deviceId)
        {
            // Initialize must run first: it creates the commands, registers with Mediator and
            // creates the empty undo lists with the pointer at 0.
            Initialize();
            this.Items = new ObservableCollection<DiagramItemViewModelBase>();
            _pasteListElementsVM = new List<DiagramEntityViewModel>();
            this.Id = Guid.NewGuid().ToString();
            this.DeviceId = deviceId;
            // Through the Number setter, so a new diagram starts with HasUnsavedChanges set.
            this.Number = 1; // для первой схемы - должна получить 1
            this.CreationTime = DateTime.Now;
            this.ModificationTime = DateTime.Now;
            // The scale starts at 100, the same constant that caps the undo history in FixAction.
            Scale = _actionsCountMax;
        }

        /// <summary>
        /// Создает новый экземпляр класса DiagramViewModel на основе разметки XML
        /// </summary>
        /// <param name="deviceId">Идентификатор устройства</param>
        /// <param name="xelement">Разметка XML</param>
        public DiagramViewModel(Guid deviceId, XElement xelement)
        {
            // Set before Initialize; the setter only needs the main window, not the lists
            // Initialize creates.
            Scale = _actionsCountMax;
            Initialize();
            this.Items = new ObservableCollection<DiagramItemViewModelBase>();
            this._pasteListElementsVM = new List<DiagramEntityViewModel>();
            this.DeviceId = deviceId;

            XAttribute xattr;
            xattr = xelement.Attribute(IdAttributeName);
            if (xattr != null)
            {
                // Parsing and re-formatting normalizes the Id to the lowercase hyphenated form,
                // and a malformed value throws FormatException. With no Id attribute (the scheme
                // of EmptyConfig.xml, so of every new project) it gets a new Id, as an added one.
                this.Id = new Guid(xattr.Value).ToString();
            }
            else
                this.Id = Guid.NewGuid().ToString();

            // int.Parse throws FormatException or OverflowException on bad text. Without the
            // attribute Number stays 0, so a nameless diagram then gets DefaultName with 0.
            xattr = xelement.Attribute(NumberAttributeName);
            if (xattr != null)
            {
                this.Number = int.Parse(xattr.Value);
            }

            xattr = xelement.Attribute(BackgroundUriAttributeName);
            if (xattr != null)
            {
                this.BackgroundUri = xattr.Value;
            }

            // ColorConverter accepts the #AARRGGBB text that ToXElement writes from the brush, and
            // throws on text it cannot parse.
            xattr = xelement.Attribute(BackgroundBrushColorAttributeName);
            if (xattr != null)
            {
                Color color = (Color)ColorConverter.ConvertFromString(xattr.Value);
                this.BackgroundBrushColor = new SolidColorBrush(color);
            }

            xattr = xelement.Attribute(ScaleAttributeName);
            if (xattr != null)
            {
                this.Scale = int.Parse(xattr.Value);
            }



            xattr = xelement.Attribute(BgWidthAttributeName);
            if (xattr != null)
            {
                this.BgWidth = int.Parse(xattr.Value);
            }

            xattr = xelement.Attribute(BgHeightAttributeName);
            if (xattr != null)
            {
                this.BgHeight = int.Parse(xattr.Value);
            }

            xattr = xelement.Attribute(BgXOffsetAttributeName);
            if (xattr != null)
            {
                this.BgXOffset = int.Parse(xattr.Value);
            }

            xattr = xelement.Attribute(BgYOffsetAttributeName);
            if (xattr != null)
            {
                this.BgYOffset = int.Parse(xattr.Value);
            }


            // Must come after the Number attribute is read, because DefaultName formats the
            // current Number.
            var xname = xelement.Attributes(NameAttributeName).FirstOrDefault();
            if (xname == null)
            {
                this.Name = DefaultName;
            }
            else
            {
                this.Name = xname.Value;
            }

            // Both times default to now and are replaced only when TryParse succeeds. The "u"
            // strings ToXElement writes end in Z, which TryParse converts to local time.
            this.CreationTime = DateTime.Now;
            this.ModificationTime = DateTime.Now;

            xattr = xelement.Attribute(CreationTimeAttributeName);
            if (xattr != null)
            {
                DateTime creationTime;
                if (DateTime.TryParse(xattr.Value, out creationTime))
                {
                    this.CreationTime = creationTime;
                }
            }

            xattr = xelement.Attribute(ModificationTimeAttributeName);
            if (xattr != null)
            {
                DateTime modificationTime;
                if (DateTime.TryParse(xattr.Value, out modificationTime))
                {
                    this.ModificationTime = modificationTime;
                }
            }

            // Each child element goes through DiagramItemViewModelBase.Create; a null result (an
            // element it does not build) is skipped. Both branches do the same work, subscribing
            // the item so its property changes are recorded in the undo history.
            IEnumerable<XElement> xitems = xelement.Elements();

            foreach (XElement xitem in xitems)
            {
                if (xitem.Name == "DeviceItem")
                {
                    var item = DiagramItemViewModelBase.Create(xitem, this);
                    if (item != null)
                    {
                        item.DiagramItemPropertyChangingEvent += this.HandleDiagramItemPropertyChangingEvent;
                        this.Items.Add(item);
                    }
                    continue;
                }

                var newitem = DiagramItemViewModelBase.Create(xitem, this);
                if (newitem != null)
                {
                    newitem.DiagramItemPropertyChangingEvent += this.HandleDiagramItemPropertyChangingEvent;
                    this.Items.Add(newitem);
                }
                continue;
            }
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса DiagramViewModel
        /// </summary>
        private void Initialize()
        {
            //Сообщаем, что команда выполняется методом ExecuteAddItemCommand
            this.AddItemCommand = new SimpleCommand(this.ExecuteAddItemCommand);
            //Сообщаем, что команда выполняется методом ExecuteSelectAllItemsCommand
            this.SelectAllItemsCommand = new SimpleCommand(this.ExecuteSelectAllItemsCommand);
            //Сообщаем, что команда выполняется методом ExecuteRemoveSelectedItemsCommand
            this.RemoveSelectedItemsCommand = new SimpleCommand(this.ExecuteRemoveSelectedItemsCommand);
            //Сообщаем, что команда выполняется методом ExecuteClearSelectionCommand
            this.ClearSelectionCommand = new SimpleCommand(this.ExecuteClearSelectionCommand);
            //Сообщаем, какой метод выполняется каждой командой
            this.CreateNewDiagramCommand = new SimpleCommand(this.ExecuteCreateNewDiagramCommand);

            this.CopySelectionToClipboardCommand = new SimpleCommand(this.ExecuteCopySelectionToClipboardCommand);

            this.PasteFromClipboardCommand = new SimpleCommand(this.ExecutePasteFromClipboardCommand);

            this.MultyCopyCommand = new SimpleCommand(this.ExecuteMultyCopyCommand);



            // регистрация объекта в классе-ретрансляторе
            Mediator.Instance.Register(this);
            // Fresh history with the pointer at 0, so CanUndo and CanRedo are both false until
            // FixAction records something.
            _draggableItems = new List<XElement>();
            _actions = new List<DiagramActionUnit>();
            _actionsPtr = 0;
        }

        // максимальное кол-во записей в текущем объекте класса-действия {_actions}
        private const int _actionsCountMax = 100;

        
        // струтура отдельного действия по преобразованию: добавление, удаление, корректировка
        // одного и нескольких элементов одновременно, при помощи грррппового выделения

        private XElement _draggableItemUnderCursor; // отдельный элемент, перетаскиваемый мышью (ссылка)
        /// <summary>
        /// ItemDragStarted fills this list and _draggableItemUnderCursor with snapshots taken
        /// before the drag; ItemDragCompleted compares geometry against the single item and records
        /// this list as the undo entry.
        /// </summary>
        private List<XElement> _draggableItems; // несколько элементов, перетаскиваемых одновременно мышью   

        // Массив структур действий. Структура хранит старый набор свойств элемента, и новый.
        // Для возможности отмены/возврата
        private List<DiagramActionUnit> _actions; // список действий

        // указатель на последнее действие
        private int _actionsPtr;

        /// <summary>
        /// Преобразует модель в XML-разметку
        /// </summary>
        public XElement ToXElement()
        {
            // Serializes every item; the overload below takes any subset.
            return ToXElement(this.Items);
        }

        /// <summary>
        /// The only way to clear HasUnsavedChanges; the main window's mark is not touched.
        /// </summary>
        public void ResetHasUnsavedChanges()
        {
            HasUnsavedChanges = false;
        }

        /// <summary>
        /// Преобразует модель в XML-разметку
        /// </summary>
        public XElement ToXElement(IEnumerable<DiagramItemViewModelBase> diagramItems)
        {
            // The caller chooses which items go in; the diagram attributes are written the same
            // way either way.
            XElement element = new XElement(ElementName);

            // Every serialization stamps the modification time before writing it, so saving
            // changes the time even if nothing else changed.
            this.ModificationTime = DateTime.Now;

            element.SetAttributeValue(IdAttributeName, this.Id.ToString());
            element.SetAttributeValue(NumberAttributeName, this.Number);
            if (this.Name != null)
            {
                element.SetAttributeValue(NameAttributeName, this.Name);
            }
            // SetAttributeValue writes the brush's ToString, a #AARRGGBB color string that the XML
            // constructor reads back with ColorConverter.
            element.SetAttributeValue(BackgroundBrushColorAttributeName, this.BackgroundBrushColor);
            // Background geometry is written only with a non-empty Uri; the color is set again
            // here with the same value.
            if (this.BackgroundUri != null & this.BackgroundUri != "")
            {
                element.SetAttributeValue(BackgroundUriAttributeName, this.BackgroundUri);
                element.SetAttributeValue(BackgroundBrushColorAttributeName, this.BackgroundBrushColor);
                element.SetAttributeValue(BgWidthAttributeName, this.BgWidth);
                element.SetAttributeValue(BgHeightAttributeName, this.BgHeight);
                element.SetAttributeValue(BgXOffsetAttributeName, this.BgXOffset);
                element.SetAttributeValue(BgYOffsetAttributeName, this.BgYOffset);
            }
            // The "u" format is UTC with a trailing Z and whole seconds, so the sub-second part is
            // lost on a round trip.
            element.SetAttributeValue(CreationTimeAttributeName, this.CreationTime.ToUniversalTime().ToString("u"));
            element.SetAttributeValue(ModificationTimeAttributeName, this.ModificationTime.ToUniversalTime().ToString("u"));
            element.SetAttributeValue(ScaleAttributeName, this.Scale);
            // Each item writes its own element; XElement.Add enumerates the Select at once, so the
            // items' current state is captured now.
            element.Add(diagramItems.Select(item => item.ToXElement()));

            return element;
        }

        /// <summary>
        /// Обновляет модель DiagramViewModel
        /// </summary>
        /// <param name="xElement">XML-разметка, описывающая модель</param>
        public void Update(XElement xElement)
        {
            // The old items are copied before Items is cleared so they can be restored on failure
            // and recorded for undo.
            var oldItems = new ObservableCollection<DiagramItemViewModelBase>();
            foreach (var item in this.Items)
            {
                oldItems.Add(item);
            }
            this.Items.Clear();



            // Items is empty while AnewCheckAllSignals runs. Any exception puts the old items back
            // in their old order and throws a plain Exception with a fixed message and no inner
            // exception.
            try
            {
                MainWindow.AnewCheckAllSignals.Execute(null, System.Windows.Application.Current.MainWindow);
            }
            catch
            {
                this.Items.Clear();
                foreach (var item in oldItems)
                {
                    this.Items.Add(item);
                }

                throw new Exception("Ошибка внутри секции 'Diagram'");
            }




            // Two history entries are written: the first Undo removes whatever Items holds after
            // the command (the Add entry), the second re-adds the old items (the Delete entry).
            // Example: 3 old items and 4 new ones give a Delete entry with 3 snapshots and an Add
            // entry with 4, and the pointer advances by 2.
            var delaction = new DiagramActionUnit() { Type = DiagramActionType.Delete, Old = new List<XElement>() };
            var addaction = new DiagramActionUnit() { Type = DiagramActionType.Add, New = new List<XElement>() };
            foreach (var item in oldItems)
            {
                delaction.Old.Add(item.ToXElement());
            }
            foreach (var item in this.Items)
            {
                addaction.New.Add(item.ToXElement());
            }
            FixAction(delaction);
            FixAction(addaction);



            // From xElement only Number and Name are read; without a Number attribute the current
            // number is kept.
            XAttribute xattr = xElement.Attribute(NumberAttributeName);
            if (xattr != null)
            {
                this.Number = int.Parse(xattr.Value);
            }

            var xname = xElement.Attributes(NameAttributeName).FirstOrDefault();
            if (xname == null)
            {
                this.Name = DefaultName;
            }
            else
            {
                this.Name = xname.Value;
            }

            // Set explicitly because the Number and Name setters mark the diagram only when the
            // value changes.
            this.HasUnsavedChanges = true;
        }

        /// <summary>
        /// Перемещает логический элемент
        /// </summary>
        /// <param name="horizontalChange">Изменение позиции по горизонтали</param>
        /// <param name="verticalChange">Изменение позиции по вертикали</param>
        /// <param name="snapToGrid">Параметр, указывающий выравнивать ли элемент относительно сетки</param>
        public void MoveEntity(double horizontalChange, double verticalChange, bool snapToGrid)
        {
            // Unlike the other editing methods this reads currdata without a null check, so it
            // needs the main window's data to exist.
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode) { return; }

            // Finds the top-left corner of the selection after adding the drag offsets. A NaN
            // coordinate sets the running minimum to 0, which the edge checks below then treat as
            // touching the border.
            double minLeft = double.MaxValue;
            double minTop = double.MaxValue;

            var selectedEntities = this.SelectedItems.OfType<DiagramEntityViewModel>().ToList();

            foreach (var item in selectedEntities)
            {

                double left = item.Left + OffsetPointDragX;
                double top = item.Top + OffsetPointDragY;
                minLeft = double.IsNaN(left) ? 0 : Math.Min(left, minLeft);
                minTop = double.IsNaN(top) ? 0 : Math.Min(top, minTop);
            }

            // With the selection at the left edge any leftward move cancels the whole call,
            // vertical part included; the same holds for the top edge below.
            if (minLeft == 0 && horizontalChange < 0)
            {
                return;
            }

            if (minTop == 0 && verticalChange < 0)
            {
                return;
            }

            // Clamps the move so the leftmost item stops at 0 and the group keeps its spacing.
            // Example: items at Left 10 and 60 with a change of -30 give Max(-10, -30) = -10, so
            // they land at 0 and 50.
            double translatedHorizontalChange = Math.Round(Math.Max(-minLeft, horizontalChange));
            double translatedVerticalChange = Math.Round(Math.Max(-minTop, verticalChange));

            foreach (DiagramEntityViewModel item in selectedEntities)
            {
                double left = item.Left + this.OffsetPointDragX; // добавка к Х при перетаскивании элемента
                double top = item.Top + this.OffsetPointDragY;

                if (Double.IsNaN(left)) { left = 0; }
                if (Double.IsNaN(top)) { top = 0; }

                left = left + translatedHorizontalChange;
                top = top + translatedVerticalChange;

                // Snapping rounds to the nearest 25 with Math.Round's to-even rule: 37 gives 1.48,
                // so 25; 62.5 gives 2.5, which rounds to 2, so 50.
                if (snapToGrid)
                {
                    left = Math.Round(left / GridCellWidth) * GridCellWidth;
                    top = Math.Round(top / GridCellHeight) * GridCellHeight;
                }

                item.Left = left;
                item.Top = top;
            }

            // No history entry is written here; ItemDragStarted and ItemDragCompleted bracket a
            // drag for undo. The mark is set even when nothing was selected.
            this.HasUnsavedChanges = true;
        }

        /// <summary>
        /// Получает элемент DiagramItemViewModelBase по идентификатору
        /// </summary>
        /// <param name="itemId">Идентификатор модели DiagramItemViewModelBase</param>
        /// <returns>Модель <DiagramItemViewModelBase/></returns>
        public DiagramItemViewModelBase GetItem(Guid itemId)
        {
            // Returns null when no item has the Id; DoDelete, DoModification, Undo and
            // FixAddAction look items up this way.
            return this.Items.FirstOrDefault(item => item.Id == itemId);
        }
        /// <summary>
        /// Получает элемент DiagramItemViewModelBase по идентификатору
        /// в режиме Paste
        /// </summary>
        /// <param name="itemId">Идентификатор модели DiagramItemViewModelBase</param>
        /// <param name="i">параметр грузки элемента, неопределенного в списке айтемов мнемосхемы</param>
        /// <returns>Модель <DiagramItemViewModelBase/> неопределенного в списке айтемов мнемосхемы</returns>
        public DiagramItemViewModelBase GetItem(Guid itemId, int i)
        {
            // The i argument is not read; this overload searches the paste list instead of Items,
            // exactly like GetItemFromPasteList.
            return this._pasteListElementsVM.FirstOrDefault(item => item.Id == itemId);
        }

        /// <summary>
        /// Получает элемент DiagramItemViewModelBase по идентификатору из списка вставки
        /// </summary>
        /// <param name="itemId">Идентификатор модели DiagramItemViewModelBase</param>
        /// <returns>Модель <DiagramItemViewModelBase/></returns>
        public DiagramItemViewModelBase GetItemFromPasteList(Guid itemId)
        {
            // Looks only at the preview list built by the paste commands, not at Items.
            return this._pasteListElementsVM.FirstOrDefault(item => item.Id == itemId);
        }

        /// <summary>
        /// Обрабатывает событие смены свойств логического элемента в DiagramItemViewModelBase по идентификатору
        /// </summary>
        /// <param name="sender">Отправитель события</param>
        /// <param name="e">Аргументы события</param>
        private void HandleDiagramItemPropertyChangingEvent(object sender, DiagramItemPropertyChangingEventArgs e)
        {
            //Создаем объект класса-ретранслятора
            var unit = new DiagramActionUnit()
            { Type = DiagramActionType.Properties, New = new List<XElement>(), Old = new List<XElement>() };

            // Регистрируем старый набор свойств
            unit.Old.Add((sender as DiagramItemViewModelBase).ToXElement());

            // основной метод
            // передача объекта класса-ретранслятора в класс DiagramViewModel для исправления пары действий (старый и новый)
            FixAction(unit);
        }

        //ЭТИ ВСЕ МЕТОДЫ НЕОБХОДИМО ВЫЗЫВАТЬ ТОЛЬКО В РЕЖИМЕ РЕДАКТИРОВАНИЯ!!!!!!!!!!!
        /// <summary>
        /// Метод выбора всех элементов на схеме
        /// </summary>
        /// <param name="parameter">Параметр, передаваемый команде</param>
        private void ExecuteSelectAllItemsCommand(object parameter)
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            // Selection is held on each item's IsSelected, which SelectedItems reads back; the
            // attribute editor is refreshed afterwards to show the new selection.
            foreach (var item in this.Items)
            {
                item.IsSelected = true;
            }
            MainWindow.UpdateItemAttributeEditor.Execute(null, null);
        }
        /// <summary>
        /// Метод удаления выбранных элементов на схеме
        /// </summary>
        /// <param name="parameter">Параметр, передаваемый команде</param>
        private void ExecuteRemoveSelectedItemsCommand(object parameter)
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            // Each item is snapshotted before it is removed, and the loop walks the list copy
            // SelectedItems returns. An empty selection still records an empty Delete entry, whose
            // Undo adds nothing.
            var unit = new DiagramActionUnit() { Type = DiagramActionType.Delete, Old = new List<XElement>() };
            foreach (var item in this.SelectedItems)
            {
                unit.Old.Add(item.ToXElement());
                this.Items.Remove(item);
            }
            FixAction(unit);

            MainWindow.UpdateItemAttributeEditor.Execute(null, null);
            this.HasUnsavedChanges = true;
        }
        /// <summary>
        /// Снятие выделения со всех выделенных элементов на схеме
        /// </summary>
        /// <param name="parameter">Параметр, передаваемый команде</param>
        private void ExecuteClearSelectionCommand(object parameter)
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            foreach (var item in this.Items)
            {
                item.IsSelected = false;
            }
            MainWindow.UpdateItemAttributeEditor.Execute(null, null);
        }
        /// <summary>
        /// Метод создания новой пустой схемы
        /// </summary>
        /// <param name="parameter">Параметр, передаваемый команде</param>
        private void ExecuteCreateNewDiagramCommand(object parameter)
        {
            // Clears Items without a history entry, so this clear cannot be undone through Undo.
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            this.Items.Clear();
            this.HasUnsavedChanges = true;
        }

        /// <summary>
        /// Метод добавления элемента на схему
        /// </summary>
        /// <param name="parameter">Параметр, передаваемый команде</param>
        private void ExecuteAddItemCommand(object parameter)
        {
            // The success flag is dropped; Paste calls the result-returning version directly.
            ExecuteAddItemCommandWithResult(parameter);
        }

        /// <summary>
        /// Метод добавления элемента на схему
        /// </summary>
        /// <param name="parameter">Параметр, передаваемый команде</param>
        /// <returns>true - если добавление успешно</returns>
        private bool ExecuteAddItemCommandWithResult(object parameter)
        {
            // Returns false only outside editor mode. A null or non-item parameter skips the add
            // but still marks the diagram, reruns AnewCheckAllSignals and returns true.
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return false;
            }

            var mwdata = (MainWindowViewModel)((MainWindow)System.Windows.Application.Current.MainWindow).DataContext;
            var selectedDevice = mwdata.CurrentProject.SelectedDevice;

            DiagramItemViewModelBase item = parameter as DiagramItemViewModelBase;

            if (!(item is null))
            {
                var itemList = new List<DiagramItemViewModelBase>() { item };
                if (this.CheckOverlayElementsToDrag(itemList))
                {
                    // The item gets this diagram as Parent and its property-change event is
                    // subscribed before it joins Items, so later edits to it land in the undo
                    // history.
                    item.Parent = this;

                    item.DiagramItemPropertyChangingEvent += this.HandleDiagramItemPropertyChangingEvent;
                    this.Items.Add(item);
                    // All items are renumbered 0..Count-1 after every add, so a multi-item paste
                    // renumbers once per element.
                    UpdateZIndex();
                }
            }
            this.HasUnsavedChanges = true;
            ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.HasUnsavedData = true;

            // Runs after every add, so a paste of n items runs the signal check n times.
            MainWindow.AnewCheckAllSignals.Execute( null, System.Windows.Application.Current.MainWindow );
            return true;
        }
        /// <summary>
        /// метод на уровень вперед выделенных элементов
        /// </summary>
        public void BringForwardSelectedItems()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            List<XElement> oldlist = new List<XElement>();
            // Processed from the highest ZIndex down, each item moving up one step but never past
            // Count-1-i, so selected items already stacked at the top stay put. Example: 5 items
            // at 0..4 with 4 and 2 selected: 4 stays (Min(4,5)), 2 goes to 3 (Min(3,3)) and the
            // item at 3 drops to 2.
            List<DiagramItemViewModelBase> selectedItems = this.SelectedItems.OrderByDescending(item => item.ZIndex).ToList();

            int zindex = this.Items.Count;
            for (int i = 0; i < selectedItems.Count; ++i)
            {
                int prev = selectedItems[i].ZIndex;
                int next = Math.Min(zindex - 1 - i, prev + 1);
                if (prev == next)
                {
                    continue;
                }

                oldlist.Add(selectedItems[i].ToXElement());
                selectedItems[i].ZIndex = next;

                // Where is lazy and runs after the selected item's ZIndex changed, so it also
                // finds that item, which the reference check skips; the first other item at the
                // target level takes the old level. This swap keeps ZIndex a 0..Count-1
                // permutation when it was one.
                IEnumerable<DiagramItemViewModelBase> zItems = this.Items.Where(item => item.ZIndex == next);
                foreach (DiagramItemViewModelBase zitem in zItems)
                {
                    if (zitem == selectedItems[i])
                    {
                        continue;
                    }
                    oldlist.Add(zitem.ToXElement());
                    zitem.ZIndex = prev;
                    break;
                }
            }

            // All moved items go into one history entry; when nothing moved oldlist is empty and
            // no entry is recorded.
            CheckModification(oldlist);
            this.HasUnsavedChanges = true;
        }
        /// <summary>
        /// метод на самый передний план выделенных элементов
        /// </summary>
        public void BringToFrontSelectedItems()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            List<XElement> oldlist = new List<XElement>();
            // Walks all items in ZIndex order: unselected ones get 0, 1, 2 and selected ones the
            // top levels, both keeping their relative order. Example: 5 items at 0..4 with 1 and 3
            // selected: 0 to 0, 1 to 3, 2 to 1, 3 to 4, 4 to 2.
            List<DiagramItemViewModelBase> selectedItems = this.SelectedItems.OrderBy(item => item.ZIndex).ToList();

            List<DiagramItemViewModelBase> orderList = this.Items.OrderBy(
                item => item.ZIndex).Select(item => item).ToList();

            int i = 0;
            int j = 0;
            foreach (DiagramItemViewModelBase zitem in orderList)
            {
                // Every item is snapshotted, changed or not, so one Undo restores the whole
                // previous order.
                oldlist.Add(zitem.ToXElement());
                if (selectedItems.Contains(zitem))
                {
                    zitem.ZIndex = orderList.Count - selectedItems.Count + j++;
                }
                else
                {
                    zitem.ZIndex = i++;
                }
            }

            CheckModification(oldlist);
            this.HasUnsavedChanges = true;
        }


        /// <summary>
        /// метод на уровень назад выделенных элементов
        /// </summary>
        public void SendBackwardSelectedItems()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            List<XElement> oldlist = new List<XElement>();
            List<DiagramItemViewModelBase> selectedItems = this.SelectedItems.OrderBy(item => item.ZIndex).ToList();

            for (int i = 0; i < selectedItems.Count; ++i)
            {
                int prev = selectedItems[i].ZIndex;
                // Mirror of BringForward: ascending order, each item moves down one step but not
                // below i. Example: 5 items with 0 and 2 selected: 0 stays (Max(0,-1)), 2 goes to
                // 1 and the item at 1 rises to 2.
                int next = Math.Max(i, prev - 1);
                if (prev == next)
                {
                    continue;
                }

                oldlist.Add(selectedItems[i].ToXElement());
                selectedItems[i].ZIndex = next;

                IEnumerable<DiagramItemViewModelBase> zItems = this.Items.Where(item => item.ZIndex == next);
                foreach (DiagramItemViewModelBase zitem in zItems)
                {
                    if (zitem == selectedItems[i])
                    {
                        continue;
                    }
                    oldlist.Add(zitem.ToXElement());
                    zitem.ZIndex = prev;
                    break;
                }
            }

            CheckModification(oldlist);
            this.HasUnsavedChanges = true;
        }
        /// <summary>
        /// метод на самый задний план выделенных элементов
        /// </summary>
        public void SendToBackSelectedItems()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            List<XElement> oldlist = new List<XElement>();
            List<DiagramItemViewModelBase> selectedItems = this.SelectedItems.OrderBy(item => item.ZIndex).ToList();
            List<DiagramItemViewModelBase> orderList = this.Items.OrderBy(item => item.ZIndex).ToList();

            int i = 0;
            int j = 0;
            foreach (DiagramItemViewModelBase zitem in orderList)
            {
                oldlist.Add(zitem.ToXElement());
                if (selectedItems.Contains(zitem))
                {
                    // Selected items take levels 0, 1 and so on, the rest follow from the
                    // selection count. Example: 5 items with 1 and 3 selected: 1 to 0, 3 to 1, 0
                    // to 2, 2 to 3, 4 to 4.
                    zitem.ZIndex = j++;
                }
                else
                {
                    zitem.ZIndex = selectedItems.Count + i++;
                }
            }

            CheckModification(oldlist);
            this.HasUnsavedChanges = true;
        }

        /// <summary>
        /// метод выравнивания выделенных элементов снизу
        /// </summary>
        public void AlignSelectedItemsOnBottom()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            List<XElement> oldlist = new List<XElement>();

            var entities = this.SelectedItems.OfType<DiagramEntityViewModel>().Select(item => item);
            // Max throws InvalidOperationException when no selected item is a
            // DiagramEntityViewModel, so this needs an entity in the selection.
            double value = entities.Max(item => item.Top + item.Height);
            // The int cast then integer division snaps down to a multiple of the 25-unit grid.
            // Example: lowest bottom edge 137.9 becomes 137, then 125; an item 40 high gets Top
            // 85.
            value = (int)value / 25 * 25;

            foreach (var item in entities)
            {
                oldlist.Add(item.ToXElement());
                item.Top = value - item.Height;
            }

            CheckModification(oldlist);
            this.HasUnsavedChanges = true;
        }
        /// <summary>
        /// метод выравнивания выделенных элементов сверху
        /// </summary>
        public void AlignSelectedItemsOnTop()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            List<XElement> oldlist = new List<XElement>();

            var entities = this.SelectedItems.OfType<DiagramEntityViewModel>().Select(item => item);
            // Min throws on an empty entity selection; the snap works as in the bottom case, so a
            // topmost Top of 37 aligns everyone to 25.
            double value = entities.Min(item => item.Top);
            value = (int)value / 25 * 25;

            foreach (var item in entities)
            {
                oldlist.Add(item.ToXElement());
                item.Top = value;
            }

            CheckModification(oldlist);
            this.HasUnsavedChanges = true;
        }
        /// <summary>
        /// метод выравнивания выделенных элементов слева
        /// </summary>
        public void AlignSelectedItemsOnLeft()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            List<XElement> oldlist = new List<XElement>();

            var entities = this.SelectedItems.OfType<DiagramEntityViewModel>().Select(item => item);
            // Same snapping as the top case, on the smallest Left.
            double value = entities.Min(item => item.Left);
            value = (int)value / 25 * 25;

            foreach (var item in entities)
            {
                oldlist.Add(item.ToXElement());
                item.Left = value;
            }

            CheckModification(oldlist);
            this.HasUnsavedChanges = true;
        }

        /// <summary>
        /// метод выравнивания выделенных элементов справа
        /// </summary>
        public void AlignSelectedItemsOnRight()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            List<XElement> oldlist = new List<XElement>();

            var entities = this.SelectedItems.OfType<DiagramEntityViewModel>().Select(item => item);
            // The rightmost edge is snapped down, then each item's Left is set so its right edge
            // lands there. Example: edges at 130 and 90 give 125; an item 50 wide gets Left 75.
            double value = entities.Max(item => item.Left + item.Width);
            value = (int)value / 25 * 25;

            foreach (var item in entities)
            {
                oldlist.Add(item.ToXElement());
                item.Left = value - item.Width;
            }

            CheckModification(oldlist);
            this.HasUnsavedChanges = true;
        }

        public void SendTUResetTU()
        {
            // Has no editor-mode check, so it runs in any mode. Only AOS attributes inside a
            // DiagramSCADAElementViewModel supply the device; with several, the last one wins.
            var entities = this.SelectedItems.OfType<DiagramEntityViewModel>().Select(item => item);
            int idDevice = -1;
            foreach (var item in entities)
            {
                if (item is DiagramSCADAElementViewModel)
                    if (item.Attributes is KIWIMonitor.SCADAElements.AOS aos)
                        idDevice = aos.IdDev;
            }

            if (idDevice >= 0)
            {
                byte[] packet = null;
                DeviceItem device = null;
                PortItem port = null;

                // The last device with that IdDev wins, and the port is the one whose reference
                // equals the device's portref.
                foreach (DeviceItem item2 in DevicesViewModel.DevicesCollection)
                    if (item2.IdDev == idDevice) device = item2;

                foreach (PortItem item2 in DevicesViewModel.PortsCollection)
                    if (item2 == device.portref) port = item2;

                // Writes a single register at device.ModbusAddr through the shared
                // Exchange.modbusClient, with the fixed value held in the array.
                packet = Exchange.modbusClient.SendRequest(device, port, (ushort)device.ModbusAddr, KIWIMonitor.Modbus.MB_Functions.MB_WRITE_SINGLE_REGISTER, (ushort)1, 1, new ushort[] { 41089 }, false, "");
            }
        }

        /// <summary>
        /// Sends the TU command with the code data (0xA003 on, 0xA00C off, whatever name the device's
        /// defaults give it) of the device bound to the selected element (the last selected element
        /// with an IdDev wins) as the device's TU menu does. Nothing is sent when the element has no
        /// device or the device has no such command.
        /// </summary>
        public void SendTUCommand(ushort data)
        {
            int idDevice = -1;
            foreach (var item in this.SelectedItems.OfType<DiagramEntityViewModel>())
            {
                // Reflection lets any attribute type with an int IdDev property name the device,
                // not only AOS; properties of another type are ignored.
                var idDevProperty = item.Attributes?.GetType().GetProperty("IdDev");
                if (idDevProperty != null && idDevProperty.PropertyType == typeof(int))
                    idDevice = (int)idDevProperty.GetValue(item.Attributes);
            }
            if (idDevice < 0) return;

            DeviceItem device = DevicesViewModel.DevicesCollection.LastOrDefault(d => d.IdDev == idDevice);
            // Null-propagation covers both a missing device and a device without a manualTU list;
            // the command is matched by its dataCommand value.
            Command command = device?.manualTU?.FirstOrDefault(c => c.dataCommand == data);
            if (command == null) return;

            SelectionProps.SendTU(device, command);
        }
        /// <summary>
        /// метод выравнивания выделенных элементов по горизонтали
        /// </summary>
        public void CentreSelectedItemsHorizontally()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            List<XElement> oldlist = new List<XElement>();

            IEnumerable<DiagramEntityViewModel> entities =
                this.SelectedItems.OfType<DiagramEntityViewModel>().Select(item => item);
            // Centres each item on the average centre of the selection, then snaps its Left down
            // to the grid. Example: items at Left 0 and 100, both 50 wide, have centres 25 and
            // 125; the average is 75, so both get (int)50/25*25 = 50.
            double value = entities.Average(item => item.Left + item.Width / 2);
            foreach (DiagramEntityViewModel item in entities)
            {
                oldlist.Add(item.ToXElement());
                item.Left = (int)(value - item.Width / 2) / 25 * 25;
            }

            CheckModification(oldlist);
            this.HasUnsavedChanges = true;
        }
        /// <summary>
        /// метод выравнивания выделенных элементов по вертикали
        /// </summary>
        public void CentreSelectedItemsVertically()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            List<XElement> oldlist = new List<XElement>();

            IEnumerable<DiagramEntityViewModel> entities =
                this.SelectedItems.OfType<DiagramEntityViewModel>().Select(item => item);
            // Average throws InvalidOperationException on an empty entity selection; Top is
            // snapped like Left in the horizontal case.
            double value = entities.Average(item => item.Top + item.Height / 2);
            foreach (DiagramEntityViewModel item in entities)
            {
                oldlist.Add(item.ToXElement());
                item.Top = (int)(value - item.Height / 2) / 25 * 25;
            }

            CheckModification(oldlist);
            this.HasUnsavedChanges = true;
        }

        /// <summary>
        /// при драг операции
        /// метод регистрации операции (момент начала перетаскивания элемента на схеме)
        /// </summary>
        /// <param name="item">Логический обьект</param>
        public void ItemDragStarted(DiagramEntityViewModel item)
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            // Snapshots are taken before anything moves, so ItemDragCompleted can tell whether the
            // drag changed anything and can record the starting state of every selected item. It
            // must run before ItemDragCompleted.
            this._draggableItemUnderCursor = item.ToXElement();
            this._draggableItems.Clear();
            foreach (DiagramItemViewModelBase selectedItem in this.SelectedItems)
            {
                this._draggableItems.Add(selectedItem.ToXElement());
            }
        }

        /// <summary>
        /// при драг операции
        /// метод регистрации операции (момент конца перетаскивания элемента на схеме)
        /// </summary>
        /// <param name="item">Логический обьект</param>
        public bool ItemDragCompleted(DiagramEntityViewModel item)
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return false;
            }
            // The dragged item is rebuilt from its start snapshot so its geometry can be compared
            // with exact double equality; a press and release without movement returns true and
            // records nothing.
            var startItem = DiagramItemViewModelBase.Create(this._draggableItemUnderCursor, this) as DiagramEntityViewModel;
            if (startItem.Left == item.Left &&
                startItem.Top == item.Top &&
                startItem.Width == item.Width &&
                startItem.Height == item.Height)
            {
                return true;
            }

            //Создаем объект класса-ретранслятора
            var unit = new DiagramActionUnit()
            { Type = DiagramActionType.Properties, New = new List<XElement>(), Old = new List<XElement>() };


            // Регистрируем старый набор свойств
            foreach (var snapshot in this._draggableItems)
            {
                // Old holds every selected item's start state; New stays empty until an Undo fills
                // it from the items' state at that moment.
                unit.Old.Add(snapshot);
            }

            // основной метод
            // передача объекта класса-ретранслятора в класс DiagramViewModel для исправления пары действий (старый и новый)
            FixAction(unit);

            ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.HasUnsavedData = true;

            // When the check fails, Undo rolls back the entry just recorded and rebuilds the items
            // from their snapshots.
            if (!this.CheckOverlayElementsToDrag(this.SelectedItems))
            {
                this.Undo();
                return false;
            }
            return true;
        }

        /// <summary>
        /// метод проверки, выходят ли элементы схемы за видимую границу при изменении одного из параметров элемента
        /// </summary>
        /// <param name="oldHeight">Прежняя высота элемента</param>
        /// <returns>true, если проверка успешна</returns>
        public bool CheckForOverlayWhenHeightChanged(double oldHeight)
        {
            bool checkResult = true;
            if (this.SelectedItems.Count != 0)
            {
                if ((this.SelectedItems[0] as DiagramEntityViewModel).Height != oldHeight)
                {
                    checkResult = true;
                }
            }

            if (checkResult)
            {
                this.HasUnsavedChanges = true;
            }

            return checkResult;
        }

        /// <summary>
        /// метод проверки возможности отмены действия
        /// </summary>
        public bool CanUndo()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return false;
            }
            // The pointer counts the history entries currently applied, so 0 means nothing to
            // undo.
            if (this._actionsPtr != 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// метод отмены действия при корректировке свойств
        /// </summary>
        public void Undo()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            // The caller must check CanUndo first: at pointer 0 the index becomes -1 and the list
            // indexer throws. Example: pointer 5 undoes entry 4 and stays at 4.
            --this._actionsPtr;
            DiagramActionUnit unit = this._actions[this._actionsPtr];
            switch (unit.Type)
            {
                case DiagramActionType.Add:
                    this.DoDelete(unit.New);
                    break;
                case DiagramActionType.Delete:
                    this.DoAdd(unit.Old);
                    break;
                // The items' current state is captured into New before Old is restored, which
                // gives Redo the state to reapply.
                case DiagramActionType.Properties:
                    foreach (var oldElement in unit.Old)
                    {
                        var item = this.GetItem(new Guid(oldElement.Attribute(DiagramViewModel.IdAttributeName).Value));
                        unit.New.Add(item.ToXElement());
                    }
                    // Items are rebuilt from the old snapshots as new instances, see
                    // DoModification.
                    this.DoModification(unit.Old);
                    break;
                default:
                    MessageBox.Show("Ошибка! Функция Undo()");
                    break;
            }

            ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.HasUnsavedData = true;

            var dvm = (System.Windows.Application.Current.MainWindow as MainWindow).DataContext as MainWindowViewModel;
        }

        /// <summary>
        /// метод проверки возможности возврата действия
        /// </summary>
        public bool CanRedo()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return false;
            }
            return (this._actionsPtr < this._actions.Count);
        }

        /// <summary>
        /// метод возврата действия при корректировке свойств вызывается из главного окна по кнопке redo
        /// </summary>
        public void Redo()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            // The entry at the pointer is the next one to reapply; the caller must check CanRedo,
            // since at the end of the list the indexer throws.
            DiagramActionUnit unit = this._actions[this._actionsPtr];
            switch (unit.Type)
            {
                case DiagramActionType.Add:
                    this.DoAdd(unit.New);
                    break;
                case DiagramActionType.Delete:
                    this.DoDelete(unit.Old);
                    break;
                case DiagramActionType.Properties:
                    this.DoModification(unit.New);
                    break;
                default:
                    MessageBox.Show("Ошибка! Функция Redo()");
                    break;
            }
            ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.HasUnsavedData = true;
            // Advanced only after the entry has been applied, so pointer 4 redoes entry 4 and ends
            // at 5.
            ++this._actionsPtr;
        }

        /// <summary>
        /// метод регистрации действия при добавлении элементов на схему
        /// </summary>
        /// <param name="itemId">Логический обьект</param>
        public void FixAddAction(Guid itemId)
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            // An Id that is not in Items records nothing.
            var unit = new DiagramActionUnit() { Type = DiagramActionType.Add, New = new List<XElement>() };
            var item = this.GetItem(itemId);
            if (item == null)
            {
                return;
            }
            unit.New.Add(item.ToXElement());
            this.FixAction(unit);
        }

        public void Paste()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            // содержит колекции
            Dictionary<Guid, Guid> newids = new Dictionary<Guid, Guid>();
            List<DiagramItemViewModelBase> newitems = new List<DiagramItemViewModelBase>();

            // The click point is floored to the grid. Example: a click at (137, 62) gives (125,
            // 50); a preview item at Left 25, Top 0 then lands at (150, 50).
            double xclick = System.Math.Floor(this.MouseClickPoint.X / DiagramViewModel.GridCellWidth) * DiagramViewModel.GridCellWidth; // размер ячейки сетки по оси Х (25 точек)
            double yclick = System.Math.Floor(this.MouseClickPoint.Y / DiagramViewModel.GridCellHeight) * DiagramViewModel.GridCellHeight; // размер ячейки сетки по оси Y (25 точек)

            foreach (var item in this._pasteListElementsVM)
            {
                // pasteditem is the preview view model itself, not a copy. It gets a fresh Id
                // because clipboard elements carry the Ids of their source items. The old-to-new
                // map lets ParentId links inside the pasted group follow the new Ids.
                var pasteditem = item;

                var oldid = pasteditem.Id;
                var newid = Guid.NewGuid();
                pasteditem.Id = newid;
                newids[oldid] = newid;

                pasteditem.Left = pasteditem.Left + xclick;
                pasteditem.Top = pasteditem.Top + yclick;

                // The loop stops at the first item that is not added, and only items actually
                // added are tracked in newitems.
                if (ExecuteAddItemCommandWithResult(pasteditem))
                {
                    newitems.Add(pasteditem);
                }
                else
                {
                    break;
                }
            }

            foreach (DiagramEntityViewModel item in newitems)
            {
                // Every ParentId inside the pasted set must name an item of the same set; an Id
                // missing from newids makes the dictionary indexer throw KeyNotFoundException.
                if (item.ParentId != Guid.Empty)
                {
                    item.ParentId = newids[item.ParentId];
                }
                // After remapping, only top-level items (no parent) end up selected.
                if (item.ParentId == Guid.Empty)
                {
                    item.IsSelected = true;
                }
            }
            // The whole paste is one Add entry, so a single Undo removes every pasted item.
            var unit = new DiagramActionUnit() { Type = DiagramActionType.Add, New = new List<XElement>() };
            foreach (var item in newitems)
            {
                unit.New.Add(item.ToXElement());
            }
            FixAction(unit);

            // Renumbers ZIndex once more after the whole group is in.
            this.UpdateZIndex();
            this.HasUnsavedChanges = true;
        }

        public void DeletePastePreview()
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            // Nothing to close when no preview is open; the field is cleared so a second call does
            // nothing.
            if (this.pastePreviewWindow == null)
            {
                return;
            }
            pastePreviewWindow.Close();
            this.pastePreviewWindow = null;
        }

        /// <summary>
        /// метод проверки элементов на предмет выхода за границу схемы при перетаскивании и добавлении
        /// </summary>
        /// <param name="items">список выбранных объектов на форме схемы</param>
        /// <returns>true, если координаты объекта не исчезают при вставке</returns>
        private bool CheckOverlayElementsToDrag(List<DiagramItemViewModelBase> items)
        {
            return true;

        }

        /// <summary>
        /// метод сдвига вставляемых элементов на заданное смещение
        /// </summary>
        /// <param name="items">список выбранных объектов на форме схемы</param>
        /// <param name="Xclick">смещение по оси X</param>
        /// <param name="Yclick">смещение по оси Y</param>
        /// <returns>true, если координаты объекта не исчезают при вставке</returns>
        private bool CheckOverlayElementsToPaste(List<DiagramEntityViewModel> items, double Xclick, double Yclick)
        {
            int t = 0;
            while (t < items.Count)
            {
                try
                {
                    DiagramEntityViewModel item = items[t];
                    item.Left += Xclick;
                    item.Top += Yclick;
                }
                catch
                {
                }
                t++;
            }
            return true;
        }


        /// <summary>
        /// метод вставки из буфера одного или множества выбранных объектов
        /// в окно предпросмотра
        /// </summary>
        /// <param name="parameter">Параметр, передаваемый команде</param>
        private void ExecuteMultyCopyCommand(object parameter)
        {
            // The parameter is cast before the editor-mode check, so anything but a
            // MultyCopyParams throws InvalidCastException in any mode.
            int XCount = ((MultyCopyParams)parameter).XCount;   // количество групп по X
            int YCount = ((MultyCopyParams)parameter).YCount;   // количество групп по Y
            int XOffset = ((MultyCopyParams)parameter).XOffset;     // смещение по горизонтали
            int YOffset = ((MultyCopyParams)parameter).YOffset;     // смещение по вертикали
            int AddrOffset = ((MultyCopyParams)parameter).AddrOffset; // инкремент адреса
            int BitOffset = ((MultyCopyParams)parameter).BitOffset;   // инкремент бита адреса

            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            // The selection is put on the clipboard exactly as the copy command does, then read
            // back below, so the multi-copy goes through the same clipboard text as a normal
            // paste.
            XElement element = new XElement("Root", this.SelectedItems.Select(item => item.ToXElement()));
            Clipboard.Clear();
            Clipboard.SetData(DataFormats.Xaml, element);
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }

            XElement source = null;
            if (Clipboard.ContainsData(DataFormats.Xaml))
            {
                string content = Clipboard.GetData(DataFormats.Xaml) as String;
                // An empty string or an empty Root means nothing to paste, and no preview is
                // opened.
                if (!string.IsNullOrEmpty(content) && content.ToString() != "<Root/>")
                {
                    source = XElement.Load(new StringReader(content));
                }
            }

            if (source != null)
            {
                ((MainWindow)System.Windows.Application.Current.MainWindow).Mode = EditorMode.PasteMode;

                // Goes through the command, so it is subject to the same editor-mode check.
                this.ClearSelectionCommand.Execute(null);

                this._pasteListElementsVM.Clear();



                // For each copied element, XCount*YCount clones are added one after another.
                // Example: one element with a 2 by 3 grid gives 6 clones of it.
                foreach (XElement item in source.Elements())
                {
                    for (int k = 0; k < XCount; k++)
                    {
                        for (int s = 0; s < YCount; s++)
                        {
                            DiagramEntityViewModel cloneditem = (DiagramEntityViewModel)DiagramItemViewModelBase.Create(item, this);
                            this._pasteListElementsVM.Add(cloneditem);
                        }
                    }

                }


                // Layout and addressing run only for more than one clone; a 1 by 1 copy of one
                // element goes straight to the normal preview.
                if (_pasteListElementsVM.Count > 1)
                {
                    double Left = 0;
                    double Top = 0;


                    // Start addresses and bits come from the first clone's attributes; a type with
                    // fewer groups leaves the rest at 0.
                    int Addr1 = 0;      // Address
                    int Bit1 = 0;
                    int Addr2 = 0;      // Address
                    int Bit2 = 0;
                    int Addr3 = 0;      // Address
                    int Bit3 = 0;
                    int Addr4 = 0;      // Address
                    int Bit4 = 0;

                    // запоминаем положение и размеры первоначального объекта
                    // в котором выделели и скопировали пачку эл-тов 
                    // или выбрали единственный для копирования
                    if (_pasteListElementsVM[0].Attributes is KIWIMonitor.SCADAElements.DeviceSwitchVV)
                    {
                        Addr1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVV).AddrModbusRPO;     // Address RPO
                        Bit1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVV).BitModbusRPO;       // сброс 
                        Addr2 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVV).AddrModbusRPV;     // Address RPV
                        Bit2 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVV).BitModbusRPV;       // сброс 
                    }
                    else if (_pasteListElementsVM[0].Attributes is KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck)
                    {
                        Addr1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).AddrModbusRPO;     // Address RPO
                        Bit1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).BitModbusRPO;       // сброс 
                        Addr2 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).AddrModbusRPV;     // Address RPV
                        Bit2 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).BitModbusRPV;       // сброс 
                        // у ПВ с выкатной тележкой добавляем еще 2 группы 
                        Addr3 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).AddrModbusWork;     // Address Рабочее положение
                        Bit3 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).BitModbusWork;       // сброс 
                        Addr4 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).AddrModbusControl;     // Address Контрольное положение
                        Bit4 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).BitModbusControl;       // сброс 
                    }
                    else if (_pasteListElementsVM[0].Attributes is KIWIMonitor.SCADAElements.Knife)
                    {
                        Addr1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.Knife).AddrModbusRPO;     // Address RPO
                        Bit1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.Knife).BitModbusRPO;       // сброс 
                        Addr2 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.Knife).AddrModbusRPV;     // Address RPV
                        Bit2 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.Knife).BitModbusRPV;       // сброс 
                    }
                    else if (_pasteListElementsVM[0].Attributes is KIWIMonitor.SCADAElements.ShortCircuiter)
                    {
                        Addr1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.ShortCircuiter).AddrModbusRPO;     // Address RPO
                        Bit1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.ShortCircuiter).BitModbusRPO;       // сброс 
                        Addr2 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.ShortCircuiter).AddrModbusRPV;     // Address RPV
                        Bit2 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.ShortCircuiter).BitModbusRPV;       // сброс 
                    }
                    else if (_pasteListElementsVM[0].Attributes is KIWIMonitor.SCADAElements.Disconnector)
                    {
                        Addr1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.Disconnector).AddrModbusRPO;     // Address RPO
                        Bit1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.Disconnector).BitModbusRPO;       // сброс 
                        Addr2 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.Disconnector).AddrModbusRPV;     // Address RPV
                        Bit2 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.Disconnector).BitModbusRPV;       // сброс 
                    }
                    else if (_pasteListElementsVM[0].Attributes is KIWIMonitor.SCADAElements.Separator)
                    {
                        Addr1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.Separator).AddrModbusRPO;     // Address RPO
                        Bit1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.Separator).BitModbusRPO;       // сброс 
                        Addr2 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.Separator).AddrModbusRPV;     // Address RPV
                        Bit2 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.Separator).BitModbusRPV;       // сброс 
                    }
                    else if (_pasteListElementsVM[0].Attributes is KIWIMonitor.SCADAElements.PowerArrow)
                    {
                        Addr1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.PowerArrow).AddrModbusRNMb;     // Address RNMb
                        Bit1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.PowerArrow).BitModbusRNMb;       // сброс 
                        Addr2 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.PowerArrow).AddrModbusRNMf;     // Address RNMf
                        Bit2 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.PowerArrow).BitModbusRNMf;       // сброс 
                        Addr3 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.PowerArrow).SignValueAddrModbus;
                    }
                    else if (_pasteListElementsVM[0].Attributes is KIWIMonitor.SCADAElements.AOS)
                    {
                        Addr1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.AOS).AddrModbus;     // addr
                    }
                    else if (_pasteListElementsVM[0].Attributes is KIWIMonitor.SCADAElements.BOS)
                    {
                        Addr1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.BOS).AddrModbus;     // addr
                        Bit1 = (_pasteListElementsVM[0].Attributes as KIWIMonitor.SCADAElements.BOS).BitModbus;       // сброс 
                    }

                    // здесь идет многомерная группировка с инкрементом в 2-ух направлениях адреса и бита модбаса


                    for (int k = 0; k < XCount; k++)       // выбираем столбцы
                    {
                        // Clone n = s*XCount+k sits in column k, row s, at Left k*XOffset and Top
                        // s*YOffset. Example: with XCount 3, column 1 of row 1 is clone 4. With a
                        // single copied element all these indexes are its clones.
                        for (int s = 0; s < YCount; s++)   // выбираем строки
                        {
                            // считаем смещение для остальных (кроме первоначального)
                            this._pasteListElementsVM[s * XCount + k].Left = Left + k * (XOffset);
                            this._pasteListElementsVM[s * XCount + k].Top = Top + s * (YOffset);

                            // Bit = (start + n*BitOffset) % 16 and address = start + n*AddrOffset
                            // plus the carry (start + n*BitOffset)/16, an integer division done
                            // before the float cast. Example: bit 14, BitOffset 1, AddrOffset 0,
                            // address 100 gives bit 14 at 100, bit 15 at 100, then bit 0 at 101.
                            if (this._pasteListElementsVM[s * XCount + k].Attributes is KIWIMonitor.SCADAElements.DeviceSwitchVV)
                            {
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVV).BitModbusRPO = (Bit1 + (s * XCount + k) * BitOffset) % 16;       // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVV).AddrModbusRPO = Addr1 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit1 + (s * XCount + k) * BitOffset) / 16));       // сброс
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVV).BitModbusRPV = (Bit2 + (s * XCount + k) * BitOffset) % 16;         // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVV).AddrModbusRPV = Addr2 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit2 + (s * XCount + k) * BitOffset) / 16));       // сброс
                            }
                            else if (this._pasteListElementsVM[s * XCount + k].Attributes is KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck)
                            {
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).BitModbusRPO = (Bit1 + (s * XCount + k) * BitOffset) % 16;       // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).AddrModbusRPO = Addr1 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit1 + (s * XCount + k) * BitOffset) / 16));       // сброс
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).BitModbusRPV = (Bit2 + (s * XCount + k) * BitOffset) % 16;       // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).AddrModbusRPV = Addr2 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit2 + (s * XCount + k) * BitOffset) / 16));       // сброс
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).BitModbusWork = (Bit3 + (s * XCount + k) * BitOffset) % 16;       // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).AddrModbusWork = Addr3 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit3 + (s * XCount + k) * BitOffset) / 16));       // сброс
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).BitModbusControl = (Bit4 + (s * XCount + k) * BitOffset) % 16;       // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.DeviceSwitchVVDynamicTruck).AddrModbusControl = Addr4 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit4 + (s * XCount + k) * BitOffset) / 16));       // сброс
                            }
                            else if (this._pasteListElementsVM[s * XCount + k].Attributes is KIWIMonitor.SCADAElements.Knife)
                            {
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.Knife).BitModbusRPO = (Bit1 + (s * XCount + k) * BitOffset) % 16;       // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.Knife).AddrModbusRPO = Addr1 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit1 + (s * XCount + k) * BitOffset) / 16));       // сброс
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.Knife).BitModbusRPV = (Bit2 + (s * XCount + k) * BitOffset) % 16;       // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.Knife).AddrModbusRPV = Addr2 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit2 + (s * XCount + k) * BitOffset) / 16));       // сброс
                            }
                            else if (this._pasteListElementsVM[s * XCount + k].Attributes is KIWIMonitor.SCADAElements.ShortCircuiter)
                            {
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.ShortCircuiter).BitModbusRPO = (Bit1 + (s * XCount + k) * BitOffset) % 16;       // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.ShortCircuiter).AddrModbusRPO = Addr1 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit1 + (s * XCount + k) * BitOffset) / 16));       // сброс
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.ShortCircuiter).BitModbusRPV = (Bit2 + (s * XCount + k) * BitOffset) % 16;       // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.ShortCircuiter).AddrModbusRPV = Addr2 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit2 + (s * XCount + k) * BitOffset) / 16));       // сброс
                            }
                            else if (this._pasteListElementsVM[s * XCount + k].Attributes is KIWIMonitor.SCADAElements.Disconnector)
                            {
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.Disconnector).BitModbusRPO = (Bit1 + (s * XCount + k) * BitOffset) % 16;       // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.Disconnector).AddrModbusRPO = Addr1 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit1 + (s * XCount + k) * BitOffset) / 16));       // сброс
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.Disconnector).BitModbusRPV = (Bit2 + (s * XCount + k) * BitOffset) % 16;       // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.Disconnector).AddrModbusRPV = Addr2 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit2 + (s * XCount + k) * BitOffset) / 16));       // сброс
                            }
                            else if (this._pasteListElementsVM[s * XCount + k].Attributes is KIWIMonitor.SCADAElements.Separator)
                            {
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.Separator).BitModbusRPO = (Bit1 + (s * XCount + k) * BitOffset) % 16;       // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.Separator).AddrModbusRPO = Addr1 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit1 + (s * XCount + k) * BitOffset) / 16));       // сброс
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.Separator).BitModbusRPV = (Bit2 + (s * XCount + k) * BitOffset) % 16;       // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.Separator).AddrModbusRPV = Addr2 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit2 + (s * XCount + k) * BitOffset) / 16));       // сброс
                            }
                            else if (this._pasteListElementsVM[s * XCount + k].Attributes is KIWIMonitor.SCADAElements.PowerArrow)
                            {
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.PowerArrow).BitModbusRNMb = (Bit1 + (s * XCount + k) * BitOffset) % 16;
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.PowerArrow).AddrModbusRNMb = Addr1 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit1 + (s * XCount + k) * BitOffset) / 16));
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.PowerArrow).BitModbusRNMf = (Bit2 + (s * XCount + k) * BitOffset) % 16;
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.PowerArrow).AddrModbusRNMf = Addr2 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit2 + (s * XCount + k) * BitOffset) / 16));
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.PowerArrow).SignValueAddrModbus = Addr3 + (s * XCount + k) * AddrOffset;
                            }
                            else if (this._pasteListElementsVM[s * XCount + k].Attributes is KIWIMonitor.SCADAElements.AOS)
                            {
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.AOS).AddrModbus = Addr1 + (s * XCount + k) * AddrOffset;
                            }
                            else if (this._pasteListElementsVM[s * XCount + k].Attributes is KIWIMonitor.SCADAElements.BOS)
                            {
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.BOS).BitModbus = (Bit1 + (s * XCount + k) * BitOffset) % 16;       // сброс непрерывный 0...15 бит Modbus                
                                (this._pasteListElementsVM[s * XCount + k].Attributes as KIWIMonitor.SCADAElements.BOS).AddrModbus = Addr1 + (s * XCount + k) * AddrOffset + (int)System.Math.Floor((float)((Bit1 + (s * XCount + k) * BitOffset) / 16));       // сброс
                            }



                        }
                    }
                }

                // Shifts the group so its top-left item is at 0, then one grid cell to the right,
                // as the normal paste does.
                double xmin = 0;
                double ymin = 0;
                if (_pasteListElementsVM.Count > 0)
                {
                    xmin = _pasteListElementsVM[0].Left;
                    ymin = _pasteListElementsVM[0].Top;
                    foreach (var item in _pasteListElementsVM)
                    {
                        xmin = Math.Min(xmin, item.Left);
                        ymin = Math.Min(ymin, item.Top);
                    }

                    foreach (var item in _pasteListElementsVM)
                    {
                        item.Left -= xmin;
                        item.Top -= ymin;
                        item.Left += DiagramViewModel.GridCellWidth;
                    }



                    // The preview is as wide as the rightmost item edge plus one grid cell and as
                    // tall as the lowest item edge.
                    PastePreview preview = new PastePreview();
                    double windowX, windowY;
                    Utils.BindingToCursorCoordinate(out windowX, out windowY);
                    if (_pasteListElementsVM.Count > 0)
                    {
                        preview.Width = _pasteListElementsVM[0].Left + _pasteListElementsVM[0].Width;
                        preview.Height = _pasteListElementsVM[0].Top + _pasteListElementsVM[0].Height;
                    }
                    // The editor canvas transform is reused so the preview shows at the editor's
                    // current zoom.
                    preview.LayoutTransform = ((MainWindow)System.Windows.Application.Current.MainWindow).CurrentEditor.DiagramEditorZoomBox.EditorCanvas.LayoutTransform;
                    List<DiagramItemViewModelBase> previewItems = new List<DiagramItemViewModelBase>();
                    foreach (var item in _pasteListElementsVM)
                    {
                        preview.Width = Math.Max(preview.Width, item.Left + item.Width);
                        preview.Height = Math.Max(preview.Height, item.Top + item.Height);
                        previewItems.Add(item);
                    }
                    preview.Width = preview.Width + GridCellWidth;
                    preview.DataContext = previewItems;

                    // A borderless, transparent, topmost window that ignores hit testing, so mouse
                    // input goes to the editor beneath it.
                    this.pastePreviewWindow = new Window()
                    {
                        WindowStyle = WindowStyle.None,
                        AllowsTransparency = true,
                        AllowDrop = false,
                        Background = null,
                        IsHitTestVisible = false,
                        SizeToContent = SizeToContent.WidthAndHeight,
                        Topmost = true,
                        ShowInTaskbar = false,
                        Content = preview
                    };
                    // Placed at the cursor coordinates from BindingToCursorCoordinate; the window
                    // stays open until DeletePastePreview closes it.
                    this.pastePreviewWindow.Left = windowX;
                    this.pastePreviewWindow.Top = windowY;
                    this.pastePreviewWindow.Show();

                    ((MainWindow)System.Windows.Application.Current.MainWindow).CurrentEditor.DiagramEditorZoomBox.EditorCanvas.CheckLeaveCanvas();

                }
            }
        }




        /// <summary>
        /// метод копирования в буфер обмена одного или множества выбранных объектов
        /// выбранные объекты помещаются в буфер обмена в виде xml-разметки,
        /// обязательно с корневым элементом Root
        /// </summary>
        /// <param name="parameter">Параметр, передаваемый команде</param>
        private void ExecuteCopySelectionToClipboardCommand(object parameter)
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            // Each selected item writes its own element under a Root; an empty selection still
            // writes an empty Root.
            XElement element = new XElement("Root", this.SelectedItems.Select(item => item.ToXElement()));
            Clipboard.Clear();
            Clipboard.SetData(DataFormats.Xaml, element);
        }

        /// <summary>
        /// метод вставки из буфера одного или множества выбранных объектов
        /// в окно предпросмотра
        /// </summary>
        /// <param name="parameter">Параметр, передаваемый команде</param>
        private void ExecutePasteFromClipboardCommand(object parameter)
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            XElement source = null;
            // The clipboard content is read back as a string and parsed; any other data format
            // leaves source null and nothing happens.
            if (Clipboard.ContainsData(DataFormats.Xaml))
            {
                string content = Clipboard.GetData(DataFormats.Xaml) as String;
                if (!string.IsNullOrEmpty(content) && content.ToString() != "<Root/>")
                {
                    source = XElement.Load(new StringReader(content));
                }
            }

            if (source != null)
            {
                ((MainWindow)System.Windows.Application.Current.MainWindow).Mode = EditorMode.PasteMode;

                this.ClearSelectionCommand.Execute(null);

                this._pasteListElementsVM.Clear();
                foreach (XElement item in source.Elements())
                {
                    // The cast throws InvalidCastException when Create returns an item that is not
                    // a DiagramEntityViewModel, and a null result ends up in the list as null.
                    DiagramEntityViewModel cloneditem = (DiagramEntityViewModel)DiagramItemViewModelBase.Create(item, this);
                    this._pasteListElementsVM.Add(cloneditem);
                }


                // Example: items at Left 300 and 350, Top 120 and 200 become (0, 0) and (50, 80),
                // then Left 25 and 75 after the one-cell shift below.
                double xmin = 0;
                double ymin = 0;
                if (_pasteListElementsVM.Count > 0)
                {
                    xmin = _pasteListElementsVM[0].Left;
                    ymin = _pasteListElementsVM[0].Top;
                    foreach (var item in _pasteListElementsVM)
                    {
                        xmin = Math.Min(xmin, item.Left);
                        ymin = Math.Min(ymin, item.Top);
                    }

                    foreach (var item in _pasteListElementsVM)
                    {
                        item.Left -= xmin;
                        item.Top -= ymin;

                        // добавка к Х, чтобы после вставки не попадал на элемент в схеме-приемнике
                        // всегда смещать на 1 ячейку сетки по оси X
                        item.Left += DiagramViewModel.GridCellWidth;
                    }


                    // Sized, transformed and shown like the multi-copy preview: width is the
                    // rightmost edge plus one grid cell, height the lowest edge.
                    PastePreview preview = new PastePreview();
                    double windowX, windowY;
                    Utils.BindingToCursorCoordinate(out windowX, out windowY);
                    if (_pasteListElementsVM.Count > 0)
                    {
                        preview.Width = _pasteListElementsVM[0].Left + _pasteListElementsVM[0].Width;
                        preview.Height = _pasteListElementsVM[0].Top + _pasteListElementsVM[0].Height;
                    }
                    preview.LayoutTransform = ((MainWindow)System.Windows.Application.Current.MainWindow).CurrentEditor.DiagramEditorZoomBox.EditorCanvas.LayoutTransform;
                    List<DiagramItemViewModelBase> previewItems = new List<DiagramItemViewModelBase>();
                    foreach (var item in _pasteListElementsVM)
                    {
                        preview.Width = Math.Max(preview.Width, item.Left + item.Width);
                        preview.Height = Math.Max(preview.Height, item.Top + item.Height);
                        previewItems.Add(item);
                    }
                    preview.Width = preview.Width + GridCellWidth;
                    preview.DataContext = previewItems;

                    this.pastePreviewWindow = new Window()
                    {
                        WindowStyle = WindowStyle.None,
                        AllowsTransparency = true,
                        AllowDrop = false,
                        Background = null,
                        IsHitTestVisible = false,
                        SizeToContent = SizeToContent.WidthAndHeight,
                        Topmost = true,
                        ShowInTaskbar = false,
                        Content = preview
                    };
                    this.pastePreviewWindow.Left = windowX;
                    this.pastePreviewWindow.Top = windowY;
                    this.pastePreviewWindow.Show();

                    ((MainWindow)System.Windows.Application.Current.MainWindow).CurrentEditor.DiagramEditorZoomBox.EditorCanvas.CheckLeaveCanvas();
                }
            }
        }

        /// <summary>
        /// Example: ZIndex values 0, 2, 2 and 7 become 0, 1, 2 and 3, so the layer commands can
        /// count on a dense 0..Count-1 range.
        /// </summary>
        private void UpdateZIndex()
        {
            // Renumbers from 0 in the current order, as the layer commands do. OrderBy is stable, so
            // items with equal ZIndex keep their order in Items.
            List<DiagramItemViewModelBase> list = this.Items.OrderBy(item => item.ZIndex).ToList();
            int index = 0;
            foreach (DiagramItemViewModelBase item in list)
            {
                item.ZIndex = index++;
            }
        }

        private void CheckModification(List<XElement> list)
        {
            // An empty list writes no entry, so a layer or align command that changed nothing
            // leaves the history as it was.
            if (list.Count > 0)
            {
                DiagramActionUnit unit = new DiagramActionUnit()
                { Type = DiagramActionType.Properties, New = new List<XElement>(), Old = new List<XElement>() };
                foreach (XElement item in list)
                {
                    unit.Old.Add(item);
                }
                FixAction(unit);
            }
        }

        /// <summary>
        /// Appends an entry to the undo history, only in editor mode. _actionsPtr counts the
        /// entries currently applied, so entries at or above it form the redo tail, which is
        /// dropped first. Below capacity the pointer advances; at 100 entries the oldest entry is
        /// removed instead. Either way the pointer equals Count after the add.
        /// </summary>
        private void FixAction(DiagramActionUnit action)
        {
            // IsEditorMode is read through the application dispatcher, so this also runs when
            // called from another thread; on the UI thread Invoke runs the delegate directly.
            bool isEditorMode = (bool)Application.Current.Dispatcher.Invoke(new Func<bool>(() =>
                ((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode));
            if (!isEditorMode) return;
            // Drops the redo tail. Example: 70 entries with the pointer at 40 shrink to 40, the
            // pointer then becomes 41 and the new entry is the 41st.
            while (this._actions.Count != this._actionsPtr)
            {
                this._actions.Remove(this._actions.Last());
            }
            // Example: 100 entries with the pointer at 100 lose the oldest entry and gain the new
            // one, so both stay at 100.
            if (this._actions.Count == _actionsCountMax)
            {
                // перемещение списка влево
                this._actions.Remove(this._actions.First());
            }
            else
            {
                ++this._actionsPtr;
            }
            this._actions.Add(action);
        }



        private void DoDelete(List<XElement> list)
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            DiagramItemViewModelBase item;
            foreach (XElement element in list)
            {
                // new Guid throws when the snapshot has no Id attribute; an Id not in Items gives
                // null, and Remove of null finds nothing.
                item = this.GetItem(new Guid(element.Attribute(IdAttributeName).Value));
                this.Items.Remove(item);
            }
        }

        private void DoAdd(List<XElement> list)
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            DiagramItemViewModelBase item;
            foreach (XElement element in list)
            {
                // Items are rebuilt as new instances and subscribed so later edits are recorded;
                // ZIndex is not renumbered here, so it comes from the snapshot.
                item = DiagramItemViewModelBase.Create(element, this);
                item.DiagramItemPropertyChangingEvent += this.HandleDiagramItemPropertyChangingEvent;
                this.Items.Add(item);
            }
        }

        private void DoModification(List<XElement> list)
        {
            if (!((MainWindow)System.Windows.Application.Current.MainWindow).currdata.IsEditorMode)
            {
                return;
            }
            DiagramItemViewModelBase item;
            foreach (XElement element in list)
            {
                // The item is replaced by a new instance built from the snapshot and added at the
                // end of Items, so references held to the old instance no longer point into Items.
                item = this.GetItem(new Guid(element.Attribute(DiagramViewModel.IdAttributeName).Value));
                this.Items.Remove(item);
                item = DiagramItemViewModelBase.Create(element, this);
                item.DiagramItemPropertyChangingEvent += this.HandleDiagramItemPropertyChangingEvent;
                this.Items.Add(item);
            }
        }

    }
}
