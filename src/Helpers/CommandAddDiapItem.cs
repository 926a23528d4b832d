/*
 * Adds a new ScanDiap to the collection bound to a ListView passed as the command parameter. The
 * add is queued with BeginInvoke on the current thread's dispatcher, so it runs after the handler
 * returns. Other parameter types are ignored. CanExecute is re-queried on CommandManager's requery
 * events.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using KIWIMonitor.StationElements;


namespace KIWIMonitor.Helpers
{
    class CommandAddDiapItem : ICommand
    {

        public bool CanExecute(object parameter)
        {
            return parameter != null;
        }

        public void Execute(object parameter)
        {
            if (parameter is ListView)
            {
                // Read data
                ListView lb = (ListView)parameter;

                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    ObservableCollection<ScanDiap> items = (ObservableCollection<ScanDiap>)lb.ItemsSource;
                    items.Add(new ScanDiap());
                }));
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

    }
}
