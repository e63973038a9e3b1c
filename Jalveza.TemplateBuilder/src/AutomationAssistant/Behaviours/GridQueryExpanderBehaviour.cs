/*
 * Keeps a tree view inside an Expander sized to its enclosing AutomationAssistantPane. On load the
 * behaviour finds the pane up the visual tree and listens to its SizeChanged. Expanding or a pane
 * resize recomputes the height, which goes to the first WelralinTreeView below the Expander. The
 * pane reference is static, so all instances share it and the last Expander to load sets it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Pane;
using System.Windows.Interactivity;
using WelralinFndWPF.Controls;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Behaviours
{
    public class GridQueryExpanderBehaviour : Behavior<Expander> 
    {
        /// <summary>
        /// Subtracted together with a further 170 in ResizePropertiesTreeView, so 340 units of pane
        /// height are reserved.
        /// </summary>
        private const int AutomationAssistantTabHeadersHeight = 170;
        private static AutomationAssistantPane _wpfHostControl;

        /// <summary>
        /// Lower bound for the tree height, and the height used when no pane is stored.
        /// </summary>
        public double PropertiesTreeViewDefaultHeight { set; get; }

        protected override void OnAttached()
        {
            AssociatedObject.Expanded += AssociatedObject_Expanded;
            AssociatedObject.Loaded += Expander_Loaded;
        }
        protected override void OnDetaching()
        {
            AssociatedObject.Expanded -= AssociatedObject_Expanded;
            AssociatedObject.Loaded -= Expander_Loaded;
            base.OnDetaching();
        }

        private void Expander_Loaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Unhooks this instance's handler from the stored pane so a repeated Loaded does not
            // subscribe twice.
            if (_wpfHostControl != null)
            {
                _wpfHostControl.SizeChanged -= WpfHostControl_SizeChanged;
            }
            _wpfHostControl = FindParent<AutomationAssistantPane>(AssociatedObject);
            _wpfHostControl.SizeChanged += WpfHostControl_SizeChanged;
            // A collapsed Expander is sized only when it next expands.
            if (AssociatedObject.IsExpanded)
            {
                ResizePropertiesTreeView();
            }
        }

        void AssociatedObject_Expanded(object sender, RoutedEventArgs e)
        {
            ResizePropertiesTreeView();
        }

        private void WpfHostControl_SizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            ResizePropertiesTreeView();
        }

        private void ResizePropertiesTreeView()
        {
            var treeViewHeight = PropertiesTreeViewDefaultHeight;
            // Example: pane ActualHeight 700 gives 700 - 340 = 360; with a default of 400 the
            // check below raises it to 400.
            treeViewHeight = _wpfHostControl != null ? _wpfHostControl.ActualHeight - (AutomationAssistantTabHeadersHeight + 170) : treeViewHeight;
            if (treeViewHeight < PropertiesTreeViewDefaultHeight)
            {
                treeViewHeight = PropertiesTreeViewDefaultHeight;
            }

            // Sizes only the first WelralinTreeView found depth-first; nothing happens if there is
            // none.
            var propertyTree = GetChildOfType<WelralinTreeView>(AssociatedObject);
            if (propertyTree != null)
                propertyTree.Height = treeViewHeight;

        }

        /// <summary>
        /// Walks up the visual parents of depObj, not depObj itself, and returns the nearest
        /// ancestor of type T; a given controlName also requires a matching Name. Null at the root.
        /// </summary>
        private T FindParent<T>(DependencyObject depObj, string controlName = null) where T: DependencyObject
        {
            for (var currentParent = VisualTreeHelper.GetParent(depObj); currentParent != null; currentParent = VisualTreeHelper.GetParent(currentParent))
            {
                if (currentParent is T)
                {
                    if (string.IsNullOrEmpty(controlName))
                    {
                        return currentParent as T;
                    }
                    var fe = currentParent as FrameworkElement;
                    if (fe != null && fe.Name == controlName)
                    {
                        return currentParent as T;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search: each child is tested, then its subtree, before the next sibling.
        /// Null input returns null.
        /// </summary>
        public T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null)
            {
                return null;
            }
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
