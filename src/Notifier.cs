using System.ComponentModel;

namespace KIWIMonitor
{
    /// <summary>
    /// Базовый класс объектов, сообщающих об изменении своих свойств.
    /// </summary>
    public class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
