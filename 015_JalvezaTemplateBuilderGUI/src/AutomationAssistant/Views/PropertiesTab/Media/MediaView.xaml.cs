using System.Windows.Controls;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Media
{
  /// <summary>
  /// Interaction logic for MediaView.xaml
  /// </summary>
  public partial class MediaView : UserControl
  {
    /// <summary>
    /// The view is empty and has no bindings.
    /// </summary>
    public MediaView()
    {
      InitializeComponent();
    }
  }
}
