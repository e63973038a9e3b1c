/*
 * Code-behind for a search view that swaps a WelralinExpander's header between the "less" and
 * "more" resource texts as the expander opens and closes.
 */
using System.Windows;
using System.Windows.Controls;
using WelralinFndWPF.Controls;
using WelveVia.UI.Properties;

namespace WelveVia.UI.Views.SearchByObject
{
  /// <summary>
  /// Interaction logic for SearchByObjectView.xaml
  /// </summary>
  public partial class SearchByObjectView : UserControl
  {
    public SearchByObjectView()
    {
      InitializeComponent();
    }

    private void Expander_OnExpanded(object sender, RoutedEventArgs e)
    {
      if (sender is WelralinExpander aw)
        aw.Header = WelveVia.UI.Properties.Resources.expanderLess_Header;

      if (DataContext is SearchByObjectViewModel vm)
      {
        // Only expanding resizes the window, making it fit its content's height; collapsing leaves
        // this setting unchanged.
        vm.MainWindowViewModel.WindowSizeToContent = SizeToContent.Height;
      }
    }

    private void Expander_OnCollapsed(object sender, RoutedEventArgs e)
    {
      if (sender is WelralinExpander aw)
        aw.Header = WelveVia.UI.Properties.Resources.expanderMore_Header;
    }
  }
}
