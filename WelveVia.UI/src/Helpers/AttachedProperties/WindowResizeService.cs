/*
 * Sizes the window that contains an element from string values bound to it. Each property's change
 * callback finds the enclosing window, trying DpiAwareWindow first and falling back to Window, and
 * parses the new string as an integer into Width or Height.
 */
using System.Windows;
using WelralinFndWPF.Controls;

namespace WelveVia.UI.Helpers.AttachedProperties
{
    public class WindowResizeService
    {
        public static readonly DependencyProperty WinWidthProperty =
            DependencyProperty.RegisterAttached(
                "WinWidth",
                typeof(string), 
                typeof(WindowResizeService),
                new UIPropertyMetadata((WinWidthPropertyChanged)));

        public static readonly DependencyProperty WinHeightProperty =
            DependencyProperty.RegisterAttached(
                "WinHeight",
                typeof(string),
                typeof(WindowResizeService),
                new UIPropertyMetadata((WinHeightPropertyChanged)));

        public static string GetWinWidth(DependencyObject target)
        {
            return (string)target.GetValue(WinWidthProperty);
        }

        public static void SetWinWidth(DependencyObject target, string value)
        {
            target.SetValue(WinWidthProperty, value);
        }

        public static string GetWinHeight(DependencyObject target)
        {
            return (string)target.GetValue(WinHeightProperty);
        }

        public static void SetWinHeight(DependencyObject target, string value)
        {
            target.SetValue(WinHeightProperty, value);
        }

        static void WinWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = WpfVisualTreeService.GetAncestor<DpiAwareWindow>(d) ?? WpfVisualTreeService.GetAncestor<Window>(d);

            // A cleared value or an element with no window ancestor leaves the size unchanged. For
            // example, "800" sets Width to 800, while a non-integer string such as "80.5" makes
            // int.Parse throw.
            if (window != null && e.NewValue != null)
            {
                window.Width = int.Parse((string)e.NewValue);
            }
        }

        static void WinHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = WpfVisualTreeService.GetAncestor<DpiAwareWindow>(d) ?? WpfVisualTreeService.GetAncestor<Window>(d);

            // Follows the same rules as width: a null value or no window does nothing, and
            // otherwise the parsed integer becomes Height.
            if (window != null && e.NewValue != null)
            {
                window.Height = int.Parse((string)e.NewValue);
            }
        }
    }
}
