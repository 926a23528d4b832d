using System;
using System.Windows.Input;

namespace KIWIMonitor
{
    /// <summary>
    /// Класс для упрощения создания команд.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        /// <summary>
        /// Правило (условие) КОГДА команда может выполняться.
        /// </summary>
        public Predicate<object> CanExecuteDelegate { get; set; }
        /// <summary>
        /// Правило (условие) ЧТО должна делать команда.
        /// </summary>
        public Action<object> ExecuteDelegate { get; set; }

        /// <summary>
        /// Конструктор команды
        /// </summary>
        /// <param name="canExecuteDelegate">ЕСЛИ моет, т.е. Предикат выполнения.</param>
        /// <param name="executeDelegate">ТО выполняет это,т.е. Действие.</param>
        public SimpleCommand(Predicate<object> canExecuteDelegate, Action<object> executeDelegate)
        {
            // The predicate may be null. CanExecute then treats the command as always enabled.
            CanExecuteDelegate = canExecuteDelegate; //Правило.
            ExecuteDelegate = executeDelegate;       //Действие.
        }

        /// <summary>
        /// Конструктор команды
        /// </summary>
        /// <param name="executeDelegate">ТО выполняет это,т.е. Действие.</param>
        public SimpleCommand(Action<object> executeDelegate)
        {
            // With no predicate given, the command is always executable.
            ExecuteDelegate = executeDelegate; //Действие.
        }

        /// <summary>
        /// Метод ЕСЛИ моет, т.е. Предикат выполнения.
        /// </summary>
        /// <param name="parameter">Входной параметр метода.</param>
        /// <returns>Результат выполнения предиката выполнения.</returns>
        public bool CanExecute(object parameter)
        {
            // Both delegates are public and settable. Replacing the predicate affects the UI only
            // after the next requery.
            if (CanExecuteDelegate != null)
                return CanExecuteDelegate(parameter);
            return true;
        }

        /// <summary>
        /// Подключения обработчика создания и изменения команды.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to CommandManager.RequerySuggested, so enablement is
            // rechecked on WPF input and focus events, or after
            // CommandManager.InvalidateRequerySuggested. CommandManager keeps handlers by weak
            // reference, so a subscriber must hold its own handler reference or it may be
            // collected and stop receiving updates.
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        /// Метод ТО выполняет это,т.е. Действие команды.
        /// </summary>
        /// <param name="parameter">Входной параметр метода.</param>
        public void Execute(object parameter)
        {
            // A null action makes Execute a silent no-op. CanExecute is not consulted here, so a
            // direct call runs the action even when the predicate returns false.
            if (ExecuteDelegate != null)
                ExecuteDelegate(parameter);
        }
    }
}
