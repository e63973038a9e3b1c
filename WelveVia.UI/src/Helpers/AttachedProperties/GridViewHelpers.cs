/*
 * Resizes a GridView column to follow its header's visibility. Any change of the attached flag on
 * a GridViewColumnHeader hooks the header's IsVisibleChanged event, and each later visibility
 * change sets the header's column Width to 0 when hidden and to 100 when shown.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelveVia.UI.Helpers.AttachedProperties
{
    public class GridViewHelpers
    {
        public static readonly DependencyProperty CollapseableColumnProperty = 
            DependencyProperty.RegisterAttached("CollapseableColumn", typeof(bool), 
            typeof(GridViewHelpers), new UIPropertyMetadata(false,OnCollapseableColumnChanged));

        public static bool GetCollapseableColumn(DependencyObject d)
        {
            return (bool) d.GetValue(CollapseableColumnProperty);
        }

        public static void SetCollapseableColumn(DependencyObject d, bool value)
        {
            d.SetValue(CollapseableColumnProperty, value);
        }

        static void OnCollapseableColumnChanged(DependencyObject sender,DependencyPropertyChangedEventArgs args)
        {
            var headerToCollapse = sender as GridViewColumnHeader;
            if (headerToCollapse == null) return;
            // Width is adjusted only when visibility later changes, so a header that is already
            // hidden when hooked keeps its column's width until it next toggles.
            headerToCollapse.IsVisibleChanged += AdjustWidth;
        }

        static void AdjustWidth(object sender, DependencyPropertyChangedEventArgs e)
        {
            var headerToCollapse = sender as GridViewColumnHeader;
            if (headerToCollapse == null) return;

            if(!(bool)e.NewValue)
                headerToCollapse.Column.Width = 0;
            else
                headerToCollapse.Column.Width = 100;

        }
    }
}
