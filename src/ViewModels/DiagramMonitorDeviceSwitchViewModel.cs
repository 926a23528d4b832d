namespace KIWIMonitor.ViewModels
{
    /// <summary>
    /// Базовый класс представления моделей коммутируемых элементов SCADA.
    /// </summary>
    internal abstract class DiagramMonitorDeviceSwitchViewModel : DiagramSCADAElementViewModel
    {
        #region Construction

        /// <summary>
        /// Создать базовый объект модели представления коммутируемого элемента SCADA.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramMonitorDeviceSwitchViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            // Sets the default switch size to 100 by 100, which replaces the base width of 50.
            // Subclasses that set no size keep this.
            Width = 100;
            Height = 100;
        }

        #endregion

        #region Fields


        #endregion

        #region Methods
        #endregion
    }
}
