using System.Windows;
using KIWIMonitor.SCADAElements;

namespace KIWIMonitor.ViewModels
{
    /// <summary>
    /// Базовый класс представления моделей элементов для отображения телеметрии SCADA.
    /// </summary>
    internal abstract class DiagramMonitorTelemetryViewModel : DiagramSCADAElementViewModel
    {
        #region Construction

        /// <summary>
        /// Создать базовый объект модели представления элемента монитора SCADA.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramMonitorTelemetryViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            // Sets only the width, so the height stays whatever the base class leaves.
            Width = 100;
        }

        #endregion
    }
}
