using System.Xml.Linq;
using KIWIMonitor.SCADAElements;

namespace KIWIMonitor.ViewModels
{
    /// <summary>
    /// Вывод информации о значении сигнала с помощью вертикальных бегущих уголков
    /// </summary>
    internal sealed class DiagramBOSViewModel : DiagramMonitorTelemetryViewModel
    {
        #region Constants

        /// <summary>
        /// Имя элемента.
        /// </summary>
        private const string ItemName = "BOS";

        #endregion

        #region Fields

        #endregion

        #region Construction
        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramBOSViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            // Sets only the height of 37.5, one and a half cells of 25. The width of 100 comes
            // from DiagramMonitorTelemetryViewModel.
            Height = 37.5;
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
            // The tag "BOS" must match the SCADAElements class name, because loading uses it to
            // build the attributes object.
            var xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        #endregion
    }
}
