/*
 * An ItemsControl whose template hosts a tree view as a drop-down. It exposes the open state, a
 * selected-item description and metadata as bindable dependency properties. After a template is
 * applied, it hooks the template's PART_TreeView so that a change of the tree's selected item
 * closes the drop-down. The description and metadata are only stored here; showing them is left to
 * the template and its bindings.
 */
using WelralinFndWPF.Controls;
using System.Windows;
using System.Windows.Controls;
using WelralinFndWPF.Metadata;

namespace Dorvalin.DocMan.GUI.DocManTaskPane.Controls
{
    public class WelralinComboboxWithTreeView : ItemsControl
    {
        /// <summary>
        /// Defaults to false, so the drop-down starts closed until the template or a binding opens
        /// it.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(WelralinComboboxWithTreeView),
                new PropertyMetadata(false));

        /// <summary>
        /// Holds a string for the template to bind to; nothing in this class writes it.
        /// </summary>
        public static readonly DependencyProperty SelectedItemDescriptionProperty =
            DependencyProperty.Register("SelectedItemDescription", typeof(string), typeof(WelralinComboboxWithTreeView),
                new PropertyMetadata(null));

        /// <summary>
        /// The metadata.
        /// </summary>
        public static readonly DependencyProperty MetadataProperty =
            DependencyProperty.Register("Metadata", typeof(WelralinMetadata), typeof(WelralinComboboxWithTreeView),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets whether the dropdown is expanded.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return (bool) GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>
        /// The underlying metadata.
        /// </summary>
        public WelralinMetadata Metadata
        {
            get { return (WelralinMetadata) GetValue(MetadataProperty); }
            set { SetValue(MetadataProperty, value); }
        }

        public string SelectedItemDescription
        {
            get { return (string) GetValue(SelectedItemDescriptionProperty); }
            set { SetValue(SelectedItemDescriptionProperty, value); }
        }

        /// <summary>
        /// Without a PART_TreeView of type WelralinTreeView, the dropdown does not close on
        /// selection.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The handler is attached each time a template is applied, so the part is always
            // looked up in the current template after base.OnApplyTemplate has built it.
            var templateChild = GetTemplateChild("PART_TreeView");
            if (templateChild != null)
            {
                var treeView = templateChild as WelralinTreeView;
                if (treeView != null)
                    treeView.SelectedItemChanged += TreeviewOnSelectedItemChanged;
            }
        }

        private void TreeviewOnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> routedPropertyChangedEventArgs)
        {
            // This handler only ever closes the drop-down. A selection made while the drop-down is
            // closed leaves IsDropDownOpen unchanged, so selecting never opens it.
            if (IsDropDownOpen)
                IsDropDownOpen = false;
        }
    }
}
