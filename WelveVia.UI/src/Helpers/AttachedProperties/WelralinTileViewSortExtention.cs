/*
 * Turns a string change on a ListView into a sort request: when SortBy changes to a non-empty
 * value, the ListView's SortCommand is executed with that string as its parameter. SortCommand has
 * no change callback, so it must be set before SortBy, because a SortBy value set earlier is not
 * replayed.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelveVia.UI.Helpers.AttachedProperties
{
    public class WelralinTileViewSortExtention
    {
        public static readonly DependencyProperty SortByProperty =
      DependencyProperty.RegisterAttached("SortBy", typeof(string), typeof(WelralinTileViewSortExtention), new UIPropertyMetadata(OnSortByChangedCallback));

        public static System.Windows.DependencyProperty SortCommandProperty =
        System.Windows.DependencyProperty.RegisterAttached("SortCommand", typeof(System.Windows.Input.ICommand), typeof(WelralinTileViewSortExtention), new System.Windows.UIPropertyMetadata(null));

        public static string GetSortBy(DependencyObject obj)
        {
            return (string)obj.GetValue(SortByProperty);
        }

        public static void SetSortBy(DependencyObject obj, string value)
        {
            obj.SetValue(SortByProperty, value);
        }

        public static void SetSortCommand(System.Windows.DependencyObject target, System.Windows.Input.ICommand value)
        {
            target.SetValue(SortCommandProperty, value);
        }

        public static System.Windows.Input.ICommand GetSortCommand(System.Windows.DependencyObject obj)
        {

            return (System.Windows.Input.ICommand)obj.GetValue(SortCommandProperty);
        }


        private static void OnSortByChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Targets other than ListView are ignored.
            var listView = o as ListView;
            if (listView != null)
            {
                // The callback runs only when the value actually changes, so setting the same key
                // twice in a row does not execute the command again, and null or empty keys are
                // skipped.
                string sortBy = (string)e.NewValue;

                if (!string.IsNullOrEmpty(sortBy))
                {
                    var command = GetSortCommand(o);

                    if (command != null)
                    {
                        command.Execute(sortBy);
                    }
                }
            }
        }
    }
}
