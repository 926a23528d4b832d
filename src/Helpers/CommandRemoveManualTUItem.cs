/*
 * Removes the selected Command through a queued dispatcher call and then shows a confirmation
 * before that call runs. An empty list returns without a message. With nothing selected, Remove
 * finds no match and the list is unchanged.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using KIWIMonitor.StationElements;


namespace KIWIMonitor.Helpers
{
    class CommandRemoveManualTUItem : ICommand
    {

        public bool CanExecute(object parameter)
        {
            return parameter != null;
        }

        public void Execute(object parameter)
        {
            if (parameter is ListView)
            {
                ListView lb = (ListView)parameter;
                Command selected = (Command)lb.SelectedItem;

                // The last command may be removed; only an already empty list returns early.
                if (((ObservableCollection<Command>)lb.ItemsSource).Count() > 0)
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        ObservableCollection<Command> items = (ObservableCollection<Command>)lb.ItemsSource;
                        items.Remove(selected);
                    }));
                }
                else
                {
                    return;
                }

                MessageBox.Show("Команда телеуправления удалена!");
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

    }
}
