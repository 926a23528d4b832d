using System.Windows;
using System.Windows.Input;

namespace KIWIMonitor.Resources
{
    public partial class ComboBox : ResourceDictionary
    {
        public void StackPanel_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            //Отменяет стандартное поведение при открытии ComboBox (при фокусе дочернего компонента StackPanel со значениями ListBox устанавливается фокус на первое значение)
            if (Keyboard.IsKeyDown(Key.Down) || Keyboard.IsKeyDown(Key.Up))
                return;
            // Arrow keys keep the default bring-into-view, so keyboard navigation still scrolls
            // the list to the new item.
            e.Handled = true;
        }
    }
}
