/*
 * Runs a bound ICommand with its CommandParameter when a TreeViewItem expands. Setting Command on
 * an item hooks its Expanded event, and the handler reads Command and CommandParameter from the
 * item when the event fires, so the parameter can change after hooking. Targets other than
 * TreeViewItem are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelveVia.UI.Helpers.AttachedProperties
{
    public static class TreeViewExpand
    {
        /// <summary>
        /// The change callback of this property adds or removes the Expanded handler, so it drives
        /// the whole subscription.
        /// </summary>
        public static DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached(
                "Command",
                typeof(ICommand),
                typeof(TreeViewExpand),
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
                // Only a null-to-command change subscribes and only a command-to-null change
                // unsubscribes, so swapping commands keeps one subscription and the handler picks
                // up the new command.
                if (e.NewValue != null && e.OldValue == null)
                {
                    control.Expanded += OnExpanded;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    control.Expanded -= OnExpanded;
                }
            }
        }

        /// <summary>
        /// Has no change callback and is read only when Expanded fires.
        /// </summary>
        public static DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "CommandParameter",
                typeof(object),
                typeof(TreeViewExpand),
                new UIPropertyMetadata(null));

        public static object GetCommandParameter(DependencyObject target)
        {
            return target.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject target, object value)
        {
            target.SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Expanded bubbles, so only the item that raised it runs its command. An ancestor item
        /// that carries the command does not run it when a descendant expands.
        /// </summary>
        static void OnExpanded(object sender, RoutedEventArgs e)
        {
            if (sender is TreeViewItem && ReferenceEquals(e.OriginalSource, sender))
            {
                var control = sender as TreeViewItem;
                // Both values are read at event time rather than captured when hooking, so the
                // current binding values are used.
                var command = (ICommand)control.GetValue(CommandProperty);
                var commandParameter = control.GetValue(CommandParameterProperty);

                command.Execute(commandParameter);
            }
        }
    }
}
