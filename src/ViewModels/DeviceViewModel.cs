/*
 * Models one device of a project as an ordered, 1-based numbered collection of diagram view
 * models, with XML output and input, a name parser and unsaved-change tracking. Diagrams come from
 * Diagram child elements. ReadFromXElement replaces the collection wholesale, while Import updates
 * existing diagrams position by position, and both clear HasByteCode on the main window's
 * MainWindowViewModel. Assigning Name reparses it into Type, Subtype and Version. Static members
 * reach the diagrams of whichever device is selected in the main window's current project.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{
    /// <summary>
    /// Описывает инженерное устройство.
    /// </summary>
    internal sealed class DeviceViewModel
    {
        /// <summary>
        /// Root element name of the XML produced by ToXElement.
        /// </summary>
        public const string ElementName = "Schemes";
        public const string IdAttributeName = "Id";
        public const string NameAttributeName = "DeviceName";
        public const string AlgorithmsElementName = "Algorithms";
        private int numberOfAvailableFunctionalElements;
        private int numberOfAvailableOutputSignals;
        public Guid Id { get; set; }

        /// <summary>
        /// Creates a device with a fresh Id and one initial diagram tied to that Id. Assigning Name
        /// runs ParseDeviceName, so Type, Subtype and Version are set before the constructor
        /// returns.
        /// </summary>
        public DeviceViewModel(Guid projectId)
        {
            Id = Guid.NewGuid();
            Name = "Новое устройство";
            ProjectId = projectId;

            DiagramViewModel diagram = new DiagramViewModel(Id);
            DiagramCollection = new ObservableCollection<DiagramViewModel>()
            {
                diagram,
            };          
        }
        private string _name;
        public string Name
        {
            get
            { return _name; }
            // Reparses only on an actual change. The first assignment always differs from the
            // initial null, so Version is created during construction.
            set
            {
                if (_name != value)
                {
                    _name = value;
                    ParseDeviceName(_name);
                }
            }
        }

        /// <summary>
        /// DiagramCollection has only a getter, so it must be created here, before ReadFromXElement
        /// clears and refills it. The name gets the same default as in the other constructor and is
        /// not read from the element.
        /// </summary>
        public DeviceViewModel(System.Guid projectID, XElement xelement)
        {
            Id = new Guid();
            Name = "Новое устройство";
            DiagramCollection = new ObservableCollection<DiagramViewModel>();

            DiagramViewModel diagram = new DiagramViewModel(Id);

            ProjectId = projectID;

            ReadFromXElement(xelement);
        }

        /// <summary>
        /// Discards the current diagrams and builds one per Diagram child, in document order, each
        /// bound to this device's Id. The main window's DataContext must be a MainWindowViewModel;
        /// otherwise the as cast yields null and setting HasByteCode throws.
        /// </summary>
        public void ReadFromXElement(XElement xelement)
        {
            DiagramCollection.Clear();
            IEnumerable<XElement> elements = xelement.Elements("Diagram");

            foreach (var element in elements)
            {
                DiagramViewModel diagram = new DiagramViewModel(Id, element);
                DiagramCollection.Add(diagram);
            }

            MainWindowViewModel mw = System.Windows.Application.Current.MainWindow.DataContext as MainWindowViewModel;
            mw.HasByteCode = false;
        }

        /// <summary>
        /// Adds one child element per diagram, in collection order, and no attributes to the root.
        /// </summary>
        public XElement ToXElement()
        {
            XElement xdevice = new XElement(ElementName);

            System.Func<DiagramViewModel, XElement> func = diagram => diagram.ToXElement();
            xdevice.Add(DiagramCollection.Select(func));

            return xdevice;
        }



        /// <summary>
        /// Updates in place rather than rebuilding. The n-th Diagram under Algorithms updates the
        /// n-th existing diagram, extra XML diagrams are appended as new ones, and surplus diagrams
        /// are removed from the end. With four diagrams and two in the XML, the first two are
        /// updated and the last two removed. The element needs an Algorithms child, because Element
        /// returns null without one.
        /// </summary>
        public void Import(XElement deviceXElement)
        {
            IEnumerable<XElement> collection = deviceXElement.Element(AlgorithmsElementName).Elements("Diagram");
            int index = 0;
            foreach (var xDiagram in collection)
            {
                DiagramViewModel diagram;
                if (index < DiagramCollection.Count)
                {
                    diagram = DiagramCollection[index];
                }
                else
                {
                    diagram = new DiagramViewModel(Id);
                    DiagramCollection.Add(diagram);
                }
                diagram.Update(xDiagram);
                ++index;
            }
            while (DiagramCollection.Count > index)
            {
                DiagramCollection.RemoveAt(index);
            }

            MainWindowViewModel mw = System.Windows.Application.Current.MainWindow.DataContext as MainWindowViewModel;
            mw.HasByteCode = false;
        }

        /// <summary>
        /// Clears the device's own flag and each diagram's flag; HasUnsavedChanges combines both.
        /// </summary>
        public void ResetHasUnsavedChanges()
        {
            hasUnsavedChanges = false;

            foreach (var diagram in DiagramCollection)
            {
                diagram.ResetHasUnsavedChanges();
            }
        }

        /// <summary>
        /// Null when the device element has no attribute of that name.
        /// </summary>
        public string GetAttribute(string name)
        {
            // Builds the XML anew on every call and reads the attribute from its root.
            XElement xelement = ToXElement();
            return (string)xelement.Attribute(name);
        }

        /// <summary>
        /// Compares each diagram's Id with the string as given; first match or null.
        /// </summary>
        public DiagramViewModel GetDiagram(string diagramId)
        {
            return DiagramCollection.FirstOrDefault(d => d.Id == diagramId);
        }

        /// <summary>
        /// Проект.
        /// </summary>
        private Guid ProjectId { get; set; }

        #region Type

        public enum DeviceType
        {
            Unknown,
            Altei,
        }

        public DeviceType Type { get; private set; }

        #endregion

        #region Subtype

        public enum DeviceSubtype
        {
            Unknown,
            UZT,
            OZT,
            BZP,
        }

        public DeviceSubtype Subtype { get; private set; }

        #endregion

        #region Version

        /// <summary>
        /// Представляет версию программного обеспечения.
        /// </summary>
        public class SoftwareVersion
        {
            /// <summary>
            /// Возвращает число, объединяющее старший и младший номера версии.
            /// </summary>
            public double Value
            {
                get
                {
                    // Minor counts hundredths, so Major 2 and Minor 7 give 2.07, and a Minor of
                    // 100 or more adds to the whole part.
                    return (Major + (Minor / 100.0));
                }
            }

            /// <summary>
            /// Plain fields rather than properties, which lets ParseDeviceName pass them as out
            /// arguments to int.TryParse.
            /// </summary>
            public int Major = 0;
            public int Minor = 0;
        }

        /// <summary>
        /// Возвращает версию программного обеспечения для устройства.
        /// </summary>
        public SoftwareVersion Version { get; private set; }

        #endregion

        #region HasUnsavedChanges

        public bool HasUnsavedChanges
        {
            // True when the device itself changed or at least one diagram reports changes.
            get
            { return (hasUnsavedChanges || DiagramCollection.Count(diagram => diagram.HasUnsavedChanges) != 0); }
        }

        private bool hasUnsavedChanges = false;

        #endregion

        #region DiagramCollection

        /// <summary>
        /// Возвращает коллекцию алгоритмов (диаграмм) для текущего устройства.
        /// </summary>
        public ObservableCollection<DiagramViewModel> DiagramCollection { get; }
        #endregion

        public bool IsCorrect { get; set; }

        #region PublicDiagramCollection
        /// <summary>
        /// Returns null when no device is selected, and the lookups below iterate the result
        /// directly, so they need a selected device. The main window must be a MainWindow whose
        /// DataContext is a MainWindowViewModel.
        /// </summary>
        public static ObservableCollection<DiagramViewModel> PublicDiagramCollection
        {
            get
            {
                if (((MainWindowViewModel)((MainWindow)System.Windows.Application.Current.MainWindow).DataContext).CurrentProject.SelectedDevice == null) return null;
                DeviceViewModel d = ((MainWindowViewModel)((MainWindow)System.Windows.Application.Current.MainWindow).DataContext).CurrentProject.SelectedDevice;
                return d.DiagramCollection;
            }
        }
        #endregion

        /// <summary>
        /// Compares each diagram's Id in string form; first match or null.
        /// </summary>
        public static DiagramViewModel GetDiagramItemByDiagramId(string id)
        {
            DiagramViewModel res = null;
            foreach (DiagramViewModel ph in PublicDiagramCollection)
            {
                if (ph.Id.ToString() == id)
                {
                    return ph;
                }
            }
            return res;
        }

        /// <summary>
        /// Numbers are the 1-based positions kept by AddDiagram and RemoveDiagram; first match or
        /// null.
        /// </summary>
        public static DiagramViewModel GetDiagramItemByDiagramNumber(int number)
        {
            DiagramViewModel res = null;
            foreach (DiagramViewModel ph in PublicDiagramCollection)
            {
                if (ph.Number == number)
                {
                    return ph;
                }
            }
            return res;
        }
        /// <summary>
        /// Возвращает элементы из всех диаграмм, содержащихся в данном устройстве.
        /// </summary>
        public IEnumerable<DiagramItemViewModelBase> Items
        {
            get
            { return DiagramCollection.SelectMany((DiagramViewModel diagram) => diagram.Items); }
        }

        #region Methods

        /// <summary>
        /// Numbers the diagram one past the current count, so with two present it becomes 3, and
        /// appending keeps numbers contiguous. An empty name takes DefaultName. For null, the
        /// collection adds and then removes the null, raising two change notifications, and the
        /// device is still marked as changed.
        /// </summary>
        public void AddDiagram(DiagramViewModel diagram)
        {
            if (diagram != null)
            {
                diagram.Number = DiagramCollection.Count + 1;

                if (string.IsNullOrEmpty(diagram.Name))
                {
                    diagram.Name = diagram.DefaultName;
                }

                DiagramCollection.Add(diagram);
                hasUnsavedChanges = true;
            }
            else
            {
                DiagramCollection.Add(diagram);
                DiagramCollection.Remove(diagram);
                hasUnsavedChanges = true;
            }
        }

        /// <summary>
        /// Removes by Id, leaving the other diagrams' numbers and the unsaved flag as they are.
        /// </summary>
        public void RemoveDiagram(string diagramId)
        {
            DiagramViewModel diagram = GetDiagram(diagramId);


            if (diagram != null)
            {
                DiagramCollection.Remove(diagram);
            }
        }

        /// <summary>
        /// The diagram must belong to this device, because its index is taken before removal and
        /// used to renumber the diagrams after it. Each later diagram drops by one, so numbers 1,
        /// 2, 3, 4 with 2 removed become 1, 2, 3.
        /// </summary>
        public void RemoveDiagram(DiagramViewModel diagram)
        {
            int index = DiagramCollection.IndexOf(diagram);


            // Очищаем диаграмму от всего.
            diagram.SelectAllItemsCommand.Execute(null);
            diagram.RemoveSelectedItemsCommand.Execute(null);


            DiagramCollection.Remove(diagram);

            if (index < DiagramCollection.Count)
            {
                for (int i = index; i < DiagramCollection.Count; i++)
                {
                    --DiagramCollection[i].Number;
                }
            }

            hasUnsavedChanges = true;
        }
        #endregion

        /// <summary>
        /// Выполняет разбор имени устройства для установки типа и версии.
        /// </summary>
        /// <param name="name">Имя устройства.</param>
        public void ParseDeviceName(string name)
        {
            // Согласно техзаданию, имя устройства имеет такую структуру: АЛТЕЙ-xxx-Vx.xx, где
            // АЛТЕЙ - тип устройства.
            // xxx - подтип, задается конструктором. например, АЛТЕЙ-УМ-Vx.хх.
            // Vx.xx - версия устройства. x - число

            Type = DeviceType.Unknown;
            Subtype = DeviceSubtype.Unknown;

            // Version is created once and reused, so anyone holding the object sees reparsed
            // values. Both numbers are reset first, so anything that fails to parse stays zero.
            if (Version == null)
            {
                Version = new SoftwareVersion();
            }

            Version.Major = 0;
            Version.Minor = 0;

            // Splits the stored _name, which the Name setter assigns just before calling; the name
            // argument is not read.
            string[] parts = _name.Split('-');

            if (parts.Length >= 1)
            {
                if (parts[0] == "АЛТЕЙ")
                {
                    Type = DeviceType.Altei;
                }
            }

            if (parts.Length >= 2)
            {
                if (parts[1] == "БЗП")
                {
                    Subtype = DeviceSubtype.BZP;
                }
                else if (parts[1] == "ОЗТ")
                {
                    Subtype = DeviceSubtype.OZT;
                }
                else if (parts[1] == "УЗТ")
                {
                    Subtype = DeviceSubtype.UZT;
                }
            }

            // The version is taken from the last part whenever there are three or more parts: V or
            // v is trimmed and the rest is split on the dot. АЛТЕЙ-ОЗТ-V1.05 gives Altei, OZT,
            // Major 1 and Minor 5, so Value is 1.05. Minor is parsed as an integer, so V1.5 also
            // gives 1.05 while V1.50 gives 1.5.
            if (parts.Length >= 3)
            {
                string[] nums = parts[parts.Length - 1].Split('.');

                if (nums.Length >= 1)
                {
                    int.TryParse(nums[0].TrimStart('V', 'v'), out Version.Major);
                }

                if (nums.Length >= 2)
                {
                    int.TryParse(nums[1], out Version.Minor);
                }
            }
        }
    }
}
