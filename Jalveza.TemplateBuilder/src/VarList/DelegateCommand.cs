/*
 * Wraps an Action as a WPF command that can always run. Execute ignores its parameter and does
 * nothing when the action is null.
 */
using System;
using System.Windows.Input;

namespace Jalveza.TemplateBuilder.GUI.VarList
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _action;

        public DelegateCommand(Action action)
        {
            _action = action;
        }

        public virtual void Execute(object parameter)
        {
            if (_action != null)
                _action();
        }

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public virtual event EventHandler CanExecuteChanged;

        /// <summary>
        /// Raises CanExecuteChanged so bound controls query CanExecute again. Nothing in this class
        /// raises it.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }
    }
}
