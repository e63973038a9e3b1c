/*
 * Two small WPF helpers: a search up the visual tree for the nearest ancestor of a given type, and
 * a Freezable that holds one bindable value.
 */
using System.Windows;
using System.Windows.Media;

namespace WelveVia.UI.Helpers
{
    public static class WpfVisualTreeService
    {
        /// <summary>
        /// Starts at the parent, so reference itself is never returned even if it is a T; returns
        /// null when the top of the tree is reached without a match.
        /// </summary>
        public static T GetAncestor<T>(DependencyObject reference) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(reference);

            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return (T)parent;
        }
    }
    /// <summary>
    /// Because it is a Freezable, an instance placed in resources gets an inheritance context, so a
    /// binding on Data can reach a DataContext that elements outside the visual tree cannot reach.
    /// </summary>
    public class BindingProxy : Freezable
    {
        #region Overrides of Freezable

        /// <summary>
        /// Freezable requires this override to create new instances when it clones.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        #endregion

        // Using a DependencyProperty as the backing store for Data.  
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        public object Data
        {
            get
            {
                return GetValue(DataProperty);
            }
            set
            {
                SetValue(DataProperty, value);
            }
        }
    }
}
