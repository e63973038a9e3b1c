/*
 * Parameterless ICommand wrapping an action and an optional predicate; the command parameter is
 * ignored, and without a predicate CanExecute is always true.
 */
using System;
using System.Windows.Input;

namespace Dorvalin.DocMan.Infrastructure
{
    public class RelayCommand : ICommand
    {
        readonly Action _command;

        readonly Func<bool> _canExecute;

        public RelayCommand(Action command, Func<bool> canExecute = null)
        {
            if (command == null)
                throw new ArgumentNullException();

            _canExecute = canExecute;
            _command = command;
        }

        /// <summary>
        /// Re-evaluation is tied to WPF's CommandManager, which raises RequerySuggested on its own
        /// cues rather than on a call from this class.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _command();
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }
    }
}
