namespace KIWIMonitor.ViewModels
{
    /// <summary>
    /// Базовый класс представления моделей неинтрактивных элементов SCADA.
    /// </summary>
    internal abstract class DiagramNonInteractiveElementViewModel : DiagramSCADAElementViewModel
    {
        #region Construction

        /// <summary>
        /// Создать объект модели представления неинтрактивного элемента SCADA.
        /// </summary>
        /// <param name="parentDiagram">Родительская схема.</param>
        public DiagramNonInteractiveElementViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            // Sets the default size of 100 by 100, which subclasses usually replace using dh and
            // dw.
            Width = 100;
            Height = 100;
        }

        #endregion
    }
}
