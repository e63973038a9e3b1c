/*
 * Defines an attached bool? property that, when set on a Window, copies its new value into that
 * window's DialogResult, so a dialog can be closed with a result. SetDialogResult writes the value
 * through SetValue, which fires the change callback.
 */
using System.Windows;

namespace Welralin.GUI.WPF
{
    public static class DialogCloser
    {
        private static void DialogResultChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Objects that are not windows are ignored.
            var window = d as Window;
            if (window != null)
            {
                window.DialogResult = e.NewValue as bool?;
            }
        }

        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult",
                typeof(bool?),
                typeof(DialogCloser),
                new PropertyMetadata(DialogResultChanged));

        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
