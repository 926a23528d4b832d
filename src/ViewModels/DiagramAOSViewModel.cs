using System.Xml.Linq;
using KIWIMonitor.SCADAElements;

namespace KIWIMonitor.ViewModels
{
    /// <summary>
    /// Вывод информации о значении сигнала с помощью анимированной окружности такого же цвета
    /// </summary>
    internal sealed class DiagramAOSViewModel : DiagramMonitorTelemetryViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "AOS";

        #endregion

        #region Fields

        #endregion

        #region Construction
        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramAOSViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // A 25 by 25 square, set directly without dh and dw, replacing the telemetry default
            // width of 100.
            Height = 25;
            Width = 25;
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
            // The tag "AOS" must match the SCADAElements class name, because loading uses it to
            // build the attributes object.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }
}
