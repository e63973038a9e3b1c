using System;
using System.Windows.Input;

namespace WelralinFndWPF.Infrastructure
{
    /// <summary>
    /// A command that runs an action and asks a predicate whether it may run. ICommand lives in
    /// System.dll, so this class uses no WPF assembly. CanExecuteChanged is raised through
    /// CommandRequery, which the WPF controls of this library feed from the WPF requery.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandRequery.Add(value); }
            remove { CommandRequery.Remove(value); }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandRequery.Add(value); }
            remove { CommandRequery.Remove(value); }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(Cast(parameter));
        }

        public void Execute(object parameter)
        {
            _execute(Cast(parameter));
        }

        private static T Cast(object parameter)
        {
            return parameter == null ? default(T) : (T)parameter;
        }
    }

    /// <summary>
    /// The plain event behind every RelayCommand's CanExecuteChanged. Raise() asks all bound
    /// controls to query CanExecute again.
    /// </summary>
    public static class CommandRequery
    {
        private static event EventHandler Requery;

        internal static void Add(EventHandler handler) { Requery += handler; }

        internal static void Remove(EventHandler handler) { Requery -= handler; }

        public static void Raise()
        {
            Requery?.Invoke(null, EventArgs.Empty);
        }
    }
}
