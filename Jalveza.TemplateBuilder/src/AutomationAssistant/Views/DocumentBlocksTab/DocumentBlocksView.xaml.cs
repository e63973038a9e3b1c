/*
 * Code-behind for the building-blocks tree view that makes a right-click select the tree item
 * under the mouse. Both right-click handlers use VisualUpwardSearch, which climbs from the clicked
 * element through visual parents, falling back to logical parents, until it reaches a
 * TreeViewItem.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.DocumentBlocksTab
{
    public partial class DocumentBlocksView
    {
        public DocumentBlocksView()
        {
            InitializeComponent();
        }
        
        private void DocumentBlock_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The original source is often an inner element of the item template, such as a text
            // block, so the search climbs to the enclosing TreeViewItem.
            var treeViewItem = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                // The event is only marked handled once an item is found, so a right-click on
                // empty space keeps its default routing.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same logic as the block handler, attached to the suite nodes of the tree.
        /// </summary>
        private void DocumentBlockSuite_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var treeViewItem = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                e.Handled = true;
            }
        }

        private static T VisualUpwardSearch<T>(DependencyObject source) where T : DependencyObject
        {
            DependencyObject returnVal = source;
            while (returnVal != null && !(returnVal is T))
            {
                DependencyObject tempReturnVal = null;
                // VisualTreeHelper.GetParent accepts only Visual or Visual3D objects, so other
                // elements skip straight to the logical tree.
                if (returnVal is Visual || returnVal is Visual3D)
                {
                    tempReturnVal = VisualTreeHelper.GetParent(returnVal);
                }
                if (tempReturnVal == null)
                {
                    // Content elements such as a Run have no visual parent, so the logical parent
                    // continues the climb.
                    returnVal = LogicalTreeHelper.GetParent(returnVal);
                }
                else returnVal = tempReturnVal;
            }
            // If the climb reaches the root without meeting a T, returnVal is null and the caller
            // gets null.
            return returnVal as T;
        }
    }
}
