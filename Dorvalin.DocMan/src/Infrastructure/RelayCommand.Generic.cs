/*
 * Generic ICommand that casts the binding parameter to T and hands it to an action and an optional
 * predicate; with no predicate, the command is always executable.
 */
using System;
using System.Windows.Input;

namespace Dorvalin.DocMan.Infrastructure
{
    public class RelayCommand<T> : ICommand
    {
        readonly Action<T> _command;

        readonly Predicate<T> _canExecute;

        public RelayCommand(Action<T> command, Predicate<T> canExecute = null)
        {
            if (command == null)
                throw new ArgumentNullException();

            _canExecute = canExecute;
            _command = command;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _command((T)parameter);
        }

        public bool CanExecute(object parameter)
        {
            // The cast runs even without a predicate, so a parameter of another type, or null for
            // a value-type T, throws here.
            var val = (T)parameter;

            return _canExecute == null || _canExecute(val);
        }
    }
}
