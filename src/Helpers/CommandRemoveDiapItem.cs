/*
 * Removes the selected ScanDiap from a ListView's collection, but refuses with a message when one
 * item or fewer is left, so at least one range remains. The selection is captured now and removed
 * later through the dispatcher queue, so the confirmation appears before the removal runs. With
 * nothing selected, Remove finds no match.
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
    class CommandRemoveDiapItem : ICommand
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
                ScanDiap selected = (ScanDiap)lb.SelectedItem;

                if (((ObservableCollection<ScanDiap>)lb.ItemsSource).Count() > 1)
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        ObservableCollection<ScanDiap> items = (ObservableCollection<ScanDiap>)lb.ItemsSource;
                        items.Remove(selected);
                    }));
                }
                else
                {
                    MessageBox.Show("Это единственный диапазон!");
                    return;
                }

                MessageBox.Show("Диапазон опроса удален!");
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

    }
}
