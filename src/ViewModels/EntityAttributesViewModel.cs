using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Xml.Linq;

namespace KIWIMonitor.ViewModels
{
    /// <summary>
    /// Базовый класс модели атрибутов элемента диаграммы.
    /// </summary>
    public abstract class EntityAttributesViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Событие изменения значения атрибута.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Ссылка на текущий элемент диаграммы
        /// </summary>
        public DiagramEntityViewModel ParentEntity;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Получить из XElement.
        /// </summary>
        /// <param name="xelement">Тег xml-модели.</param>
        public virtual void FromXElement(XElement xelement)
        {
        }
        /// <summary>
        /// Записать в XElement.
        /// </summary>
        /// <param name="xelement">Тег xml-модели.</param>
        public virtual XElement ToXElement(XElement xelement)
        {
            return xelement;
        }

        public EntityAttributesViewModel(DiagramEntityViewModel parent)
        {
            ParentEntity = parent;
        }

        /// <summary>
        /// ParentEntity stays null here and must be set before any subclass setter that reports
        /// changes to it.
        /// </summary>
        public EntityAttributesViewModel()
        {
        }
    }
}
