/*
 * Runs a bound ICommand with its CommandParameter when the user double-clicks an element. Setting
 * Command hooks a mouse event on the element, and the shared handler reads both attached values
 * from the sender at click time, so later changes to either take effect without re-hooking. A
 * Control uses its own MouseDoubleClick event, while an Image, which has no such event, hooks
 * MouseLeftButtonDown and filters on click count.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelveVia.UI.Helpers.AttachedProperties
{
    public static class MouseDoubleClick
    {
        public static DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached(
                "Command",
                typeof(ICommand),
                typeof(MouseDoubleClick),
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
            if (target is Control)
            {
                var control = target as Control;
                // Hooking happens only on the null-to-command change and unhooking only on the
                // command-to-null change, so replacing one command with another leaves exactly one
                // handler attached.
                if (e.NewValue != null && e.OldValue == null)
                {
                    control.MouseDoubleClick += OnMouseDoubleClick;
                    return;
                }
                if (e.NewValue == null && e.OldValue != null)
                {
                    control.MouseDoubleClick -= OnMouseDoubleClick;
                    return;
                }
            }
            // Image derives from FrameworkElement, not Control, so an image never matches the
            // Control branch above and is handled here.
            if (target is Image)
            {
                var image = target as Image;
                if (e.NewValue != null && e.OldValue == null)
                {
                    image.MouseLeftButtonDown += OnMouseDoubleClick;
                    return;
                }
                if (e.NewValue == null && e.OldValue != null)
                {
                    image.MouseLeftButtonDown -= OnMouseDoubleClick;
                }
            }
        }

        public static DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "CommandParameter",
                typeof(object),
                typeof(MouseDoubleClick),
                new UIPropertyMetadata(null));

        public static object GetCommandParameter(DependencyObject target)
        {
            return target.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject target, object value)
        {
            target.SetValue(CommandParameterProperty, value);
        }

        static void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The MouseDoubleClick event of a Control already fires only for double-clicks, so no
            // click count check is needed on this path.
            if (sender is Control)
            {
                var control = sender as Control;
                var command = (ICommand)control.GetValue(CommandProperty);
                var commandParameter = control.GetValue(CommandParameterProperty);
                command.Execute(commandParameter);
            }
            else if (sender is Image)
            {
                // Left-button-down fires on every click, and only the press where ClickCount is
                // exactly 2 runs the command, so single and triple clicks do nothing.
                if(e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
                {
                    var image = sender as Image;
                    var command = (ICommand)image.GetValue(CommandProperty);
                    var commandParameter = image.GetValue(CommandParameterProperty);
                    command.Execute(commandParameter);
                }
            }
        }
    }
}
