/*
 * Code-behind for the search-by-field view: when its expander opens or closes, it swaps the
 * expander's header text between two resource strings, and on opening it also tells the main
 * window view model to size the window to its content height.
 */
using System.Windows;
using System.Windows.Controls;
using WelralinFndWPF.Controls;
using Properties = WelveVia.UI.Properties;

namespace WelveVia.UI.Views.SearchByField
{
    /// <summary>
    /// Interaction logic for SearchByFieldView.xaml
    /// </summary>
    public partial class SearchByFieldView : UserControl
    {
        public SearchByFieldView()
        { 
            InitializeComponent();
        }

        /// <summary>
        /// The sender is cast with "as", so the header is only changed when the event comes from a
        /// WelralinExpander; the sizing step does not depend on that cast.
        /// </summary>
        private void Expander_OnExpanded(object sender, RoutedEventArgs e)
        {
            WelralinExpander ex = sender as WelralinExpander;
            if (ex != null)
            {
                ex.Header = Properties.Resources.expanderLess_Header;
            }

            // Sizing only happens when the DataContext is a SearchByFieldViewModel; collapsing
            // does not reset it.
            SearchByFieldViewModel exView = this.DataContext as SearchByFieldViewModel;
            if (exView != null)
            {
                exView.MainWindowViewModel.WindowSizeToContent = SizeToContent.Height;
            }
        }

        private void Expander_OnCollapsed(object sender, RoutedEventArgs e)
        {
            WelralinExpander ex = sender as WelralinExpander;
            if (ex != null)
            {
                ex.Header = Properties.Resources.expanderMore_Header;
            }
        }
    }
}
