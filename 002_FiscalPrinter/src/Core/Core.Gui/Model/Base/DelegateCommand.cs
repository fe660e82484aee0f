/*
 * Two ICommand implementations that run a given delegate. The plain one ignores the parameter when
 * running, but stores the last value seen by CanExecute or Execute in Parameter, and checks an
 * optional predicate. The generic one is always enabled and casts the parameter to T. Both hook
 * CanExecuteChanged to CommandManager.RequerySuggested, so WPF asks again after its own input
 * events or when RaiseCanExecuteCommand calls InvalidateRequerySuggested.
 */
using System;
using System.Windows.Input;

namespace Ellenia.Core.Gui.Model.Base
{
    /// <summary>
    /// Polecenie wykonujące podaną akcję.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        /// <summary>
        /// Optional; null makes the command always enabled.
        /// </summary>
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Pobiera ostatni parametr polecenia (CommandParameter) przekazany przez widok.
        /// </summary>
        public object Parameter { get; private set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // WPF calls CanExecute often, so Parameter may hold the value from a later query, not
            // the one from the last execution.
            Parameter = parameter;
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            Parameter = parameter;
            _execute();
        }

        /// <summary>
        /// Wymusza ponowne sprawdzenie dostępności polecenia.
        /// </summary>
        public void RaiseCanExecuteCommand()
        {
            // Marks every command for a requery, not only this one.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Polecenie wykonujące podaną akcję z parametrem typu <typeparamref name="T"/>.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A parameter of another type throws InvalidCastException; for a value-type T, a null
            // parameter throws as well.
            _execute((T)parameter);
        }
    }
}
