/*
 * Runs a bound ICommand with its CommandParameter when a TreeViewItem becomes selected. Setting
 * Command on an item hooks its Selected event, and the handler reads both attached values from the
 * item at that moment. Only TreeViewItem targets are hooked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelveVia.UI.Helpers.AttachedProperties
{
    public static class TreeViewItemSelected
    {
        public static DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached(
                "Command",
                typeof(ICommand),
                typeof(TreeViewItemSelected),
                new UIPropertyMetadata(CommandChanged));

        public static ICommand GetCommand(DependencyObject target)
        {
            return (ICommand)target.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject target, ICommand value)
        {
            target.SetValue(CommandProperty, value);
        }

        static void CommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is TreeViewItem)
            {
                var control = target as TreeViewItem;
                // Subscription follows only the null and non-null changes, so a command swap keeps
                // one handler and removing the command unhooks it.
                if (e.NewValue != null && e.OldValue == null)
                {
                    control.Selected += OnSelected;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    control.Selected -= OnSelected;
                }
            }
        }

        /// <summary>
        /// Has no change callback and is read only when Selected fires.
        /// </summary>
        public static DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "CommandParameter",
                typeof(object),
                typeof(TreeViewItemSelected),
                new UIPropertyMetadata(null));

        public static object GetCommandParameter(DependencyObject target)
        {
            return target.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject target, object value)
        {
            target.SetValue(CommandParameterProperty, value);
        }

        static void OnSelected(object sender, RoutedEventArgs e)
        {
            if (sender is TreeViewItem)
            {
                var control = sender as TreeViewItem;

                // Selected bubbles up to ancestor items that may also carry the command. A
                // TreeView selects only one item, so an ancestor sees IsSelected as false and
                // skips, and only the newly selected item runs its command.
                if (control.IsSelected)
                {
                    var command = (ICommand) control.GetValue(CommandProperty);
                    var commandParameter = control.GetValue(CommandParameterProperty);

                    command.Execute(commandParameter);
                }
            }
        }
    }
}
