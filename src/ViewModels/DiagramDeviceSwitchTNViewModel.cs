using System.Xml.Linq;
using KIWIMonitor.SCADAElements;

namespace KIWIMonitor.ViewModels
{
    /// <summary>
    /// Прототип квадратного коммутируемого устройства класса "Коммутационный аппарат для цепей управления с указанием напряжения".
    /// </summary>
    internal sealed class DiagramDeviceSwitchTNViewModel : DiagramMonitorDeviceSwitchViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "DeviceSwitchTN";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramDeviceSwitchTNViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // Each cell is 25 units; dh and dw count cells, so 3 by 3 gives a 75 by 75 element.
            // Both are set before Height and Width because the sizes are computed from them,
            // overriding the 100 by 100 set by the switch base class.
            dh = 3;
            dw = 3;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            // Everything is read by the base class, which builds the attributes object from the
            // XML element name, so the name written by ToXElement must match a type in
            // KIWIMonitor.SCADAElements.
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // This element name is what FromXElement later uses to find the attributes class and
            // what recreates this view model on load; renaming it makes saved diagrams unreadable.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип квадратного коммутируемого устройства класса "Коммутационный аппарат для цепей управления с указанием напряжения".
    /// </summary>
    internal sealed class DiagramDeviceSwitch4TNViewModel : DiagramMonitorDeviceSwitchViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "DeviceSwitch4TN";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramDeviceSwitch4TNViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // Two by two cells gives a 50 by 50 element, smaller than the TN variant even though
            // the description is the same.
            dh = 2;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "DeviceSwitch4TN" is the type key on load, so it must stay unique among the
            // element classes.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип прямоугольного коммутируемого устройства класса "Коммутационный аппарат для цепей управления с указанием напряжения".
    /// </summary>
    internal sealed class DiagramDeviceSwitch2TNViewModel : DiagramMonitorDeviceSwitchViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "DeviceSwitch2TN";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramDeviceSwitch2TNViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // Four cells high and two wide gives 100 by 50, the only tall rectangle among the
            // switches.
            dh = 4;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "DeviceSwitch2TN" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип квадратного коммутируемого устройства класса "Коммутационный аппарат для цепей управления с указанием напряжения".
    /// </summary>
    internal sealed class DiagramDeviceSwitchUZTViewModel : DiagramMonitorDeviceSwitchViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "DeviceSwitchUZT";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramDeviceSwitchUZTViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // Sets 100 by 100 directly without dh and dw, so dh and dw keep their default of 1 and
            // do not describe this element's size.
            Width = 100;
            Height = 100;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "DeviceSwitchUZT" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип квадратного коммутируемого устройства класса "Коммутационный аппарат для цепей управления с указанием напряжения".
    /// </summary>
    internal sealed class DiagramDeviceSwitchOZTViewModel : DiagramMonitorDeviceSwitchViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "DeviceSwitchOZT";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramDeviceSwitchOZTViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // Four by four cells gives 100 by 100, the same as the base default, but here dh and
            // dw agree with the size.
            dh = 4;
            dw = 4;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "DeviceSwitchOZT" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип квадратного коммутируемого устройства класса "Коммутационный аппарат для цепей управления с указанием напряжения".
    /// </summary>
    internal sealed class DiagramDeviceSwitchVVtViewModel : DiagramMonitorDeviceSwitchViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "DeviceSwitchVVt";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramDeviceSwitchVVtViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            // No size is set here, so the element keeps the 100 by 100 from
            // DiagramMonitorDeviceSwitchViewModel while dh and dw stay at 1.
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "DeviceSwitchVVt" differs from "DeviceSwitchVV" only by case; XML names are
            // case sensitive, so the two load as separate types.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип квадратного коммутируемого устройства класса "Коммутационный аппарат для цепей управления с указанием напряжения".
    /// </summary>
    internal sealed class DiagramDeviceSwitchVVViewModel : DiagramMonitorDeviceSwitchViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "DeviceSwitchVV";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramDeviceSwitchVVViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            // Keeps the inherited 100 by 100 size; dh and dw stay at 1.
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "DeviceSwitchVV" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }
        #endregion
    }

    /// <summary>
    /// Прототип прямоугольного коммутируемого устройства класса "Коммутационный аппарат для цепей управления с указанием напряжения".
    /// </summary>
    internal sealed class DiagramDeviceSwitchVVDynamicTruckViewModel : DiagramMonitorDeviceSwitchViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "DeviceSwitchVVDynamicTruck";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramDeviceSwitchVVDynamicTruckViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            // Keeps the inherited 100 by 100 size.
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "DeviceSwitchVVDynamicTruck" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип квадратного коммутируемого устройства класса "Элемент задач управления линиями электропередач".
    /// </summary>
    internal sealed class DiagramSOPTLaurelViewModel : DiagramSCADAElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "SOPTLaurel";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramSOPTLaurelViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // dw is fractional: 25 times 9.2 gives a width of 230, and 25 times 5 gives a height
            // of 125. The f suffix is needed because dw is a float field.
            dh = 5;
            dw = 9.2f;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            // Derives straight from DiagramSCADAElementViewModel, so the base width of 50 is
            // replaced here.
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "SOPTLaurel" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип квадратного коммутируемого устройства класса "Элемент задач управления линиями электропередач".
    /// </summary>
    internal sealed class DiagramSOPTABViewModel : DiagramSCADAElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "SOPTAB";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramSOPTABViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // Same 230 by 125 footprint as SOPTLaurel.
            dh = 5;
            dw = 9.2f;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "SOPTAB" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип прямоугольного коммутируемого устройства класса "Задача управления предохранителем".
    /// </summary>
    internal sealed class DiagramSOPTFuzeViewModel : DiagramSCADAElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "SOPTFuze";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramSOPTFuzeViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // One by two cells gives 25 high and 50 wide. Height must be set here because the
            // direct base class only sets Width.
            dh = 1;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "SOPTFuze" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип прямоугольного коммутируемого устройства класса "Задача управления выключателем".
    /// </summary>
    internal sealed class DiagramSOPTBreakerViewModel : DiagramSCADAElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "SOPTBreaker";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramSOPTBreakerViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // Two by three cells gives 50 by 75.
            dh = 2;
            dw = 3;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "SOPTBreaker" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип прямоугольного коммутируемого устройства класса "Задача управления автоматом".
    /// </summary>
    internal sealed class DiagramSOPTCircuitBreakerViewModel : DiagramSCADAElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "SOPTCircuitBreaker";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramSOPTCircuitBreakerViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // One by two cells gives 25 by 50.
            dh = 1;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "SOPTCircuitBreaker" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип прямоугольного коммутируемого устройства класса "Задача управления контактором".
    /// </summary>
    internal sealed class DiagramSOPTContactorViewModel : DiagramSCADAElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "SOPTContactor";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramSOPTContactorViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // One by two cells gives 25 by 50.
            dh = 1;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "SOPTContactor" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип прямоугольного коммутируемого устройства класса "Коммутационный аппарат для цепей управления с указанием напряжения".
    /// </summary>
    internal sealed class DiagramDeviceSwitchVVStaticTruckViewModel : DiagramMonitorDeviceSwitchViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "DeviceSwitchVVStaticTruck";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramDeviceSwitchVVStaticTruckViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            // Keeps the inherited 100 by 100 size.
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "DeviceSwitchVVStaticTruck" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип горизонтального короткозамыкателя.
    /// </summary>
    internal sealed class DiagramTruckViewModel : DiagramNonInteractiveElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "Truck";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramTruckViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // One cell high and four wide gives 25 by 100, replacing the non-interactive default
            // of 100 by 100.
            dh = 1;
            dw = 4;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "Truck" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип одиночного ножа.
    /// </summary>
    internal sealed class DiagramKnifeViewModel : DiagramMonitorDeviceSwitchViewModel
    {
        #region Constants

        /// <summary>  
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "Knife";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramKnifeViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // A single cell gives 25 by 25.
            dh = 1;
            dw = 1;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип короткозамыкателя.
    /// </summary>
    internal sealed class DiagramShortCircuiterViewModel : DiagramMonitorDeviceSwitchViewModel
    {
        #region Constants

        /// <summary>  
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "ShortCircuiter";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramShortCircuiterViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // A single cell gives 25 by 25.
            dh = 1;
            dw = 1;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "ShortCircuiter" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип разъединителя.
    /// </summary>
    internal sealed class DiagramSeparatorViewModel : DiagramMonitorDeviceSwitchViewModel
    {
        #region Constants

        /// <summary>  
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "Separator";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramSeparatorViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // A single cell gives 25 by 25, the same as the Knife element.
            dh = 1;
            dw = 1;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип стрелки питания с вынесенным указанием на вспомогательное поле.
    /// </summary>
    internal sealed class DiagramPowerArrowViewModel : DiagramMonitorDeviceSwitchViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "PowerArrow";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramPowerArrowViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // A single cell gives 25 by 25.
            dh = 1;
            dw = 1;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "PowerArrow" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип разъединителя.
    /// </summary>
    internal sealed class DiagramDisconnectorViewModel : DiagramMonitorDeviceSwitchViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "Disconnector";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramDisconnectorViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // A single cell gives 25 by 25.
            dh = 1;
            dw = 1;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "Disconnector" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип разрядника.
    /// </summary>
    internal sealed class DiagramDischargerViewModel : DiagramNonInteractiveElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "Discharger";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramDischargerViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // One by three cells gives 25 by 75.
            dh = 1;
            dw = 3;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "Discharger" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип вертикального предохранителя.
    /// </summary>
    internal sealed class DiagramFuseViewModel : DiagramNonInteractiveElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "Fuse";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramFuseViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // One by two cells gives 25 high and 50 wide.
            dh = 1;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion
             
        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "Fuse" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип однонаправленной высокой стрелки по входу с.
    /// </summary>
    internal sealed class DiagramArrowOTViewModel : DiagramNonInteractiveElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "ArrowOT";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramArrowOTViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // One by two cells gives 25 by 50.
            dh = 1;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "ArrowOT" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип однонаправленной высокой стрелки по входу с.
    /// </summary>
    internal sealed class DiagramArrowTriangleViewModel : DiagramNonInteractiveElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "ArrowTriangle";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramArrowTriangleViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // One by two cells gives 25 by 50.
            dh = 1;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "ArrowTriangle" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип однофазного двигателя.
    /// </summary>
    internal sealed class DiagramEngine1PhaseViewModel : DiagramNonInteractiveElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "Engine1Phase";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramEngine1PhaseViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // One by two cells gives 25 by 50, shared by all the engine elements.
            dh = 1;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "Engine1Phase" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип трёхфазного двигателя.
    /// </summary>
    internal sealed class DiagramEngine3PhaseViewModel : DiagramNonInteractiveElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "Engine3Phase";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramEngine3PhaseViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // One by two cells gives 25 by 50.
            dh = 1;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "Engine3Phase" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип генератора.
    /// </summary>
    internal sealed class DiagramEngineGenViewModel : DiagramNonInteractiveElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "EngineGen";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramEngineGenViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // One by two cells gives 25 by 50.
            dh = 1;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "EngineGen" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип синхронного компенсатора.
    /// </summary>
    internal sealed class DiagramEngineSViewModel : DiagramNonInteractiveElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "EngineS";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramEngineSViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // One by two cells gives 25 by 50.
            dh = 1;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "EngineS" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип асинхронного компенсатора.
    /// </summary>
    internal sealed class DiagramEngineAViewModel : DiagramNonInteractiveElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "EngineA";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramEngineAViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // One by two cells gives 25 by 50.
            dh = 1;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "EngineA" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип вставки когда-то существовавшей электрической цепи.
    /// </summary>
    internal sealed class DiagramOPNViewModel : DiagramNonInteractiveElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "OPN";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramOPNViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // One by two cells gives 25 by 50.
            dh = 1;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "OPN" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }

    /// <summary>
    /// Прототип заземления.
    /// </summary>
    internal sealed class DiagramGroundViewModel : DiagramNonInteractiveElementViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "Ground";

        #endregion

        #region Fields

        #endregion

        #region Construction

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramGroundViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // A fractional height: 25 times 1.2 gives 30, and the width is 50.
            dh = 1.2f;
            dw = 2;
            Height = 25 * dh;
            Width = 25 * dw;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Вытащить элемент из Linq-элемента.
        /// </summary>
        /// <param name="xelement">Linq-элемент.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
        }

        /// <summary>
        /// Положить в Linq-элемент.
        /// </summary>
        public override XElement ToXElement()
        {
            // The tag "Ground" identifies the type on load.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }
}
