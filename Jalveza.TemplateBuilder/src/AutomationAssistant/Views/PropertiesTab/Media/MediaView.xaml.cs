using System.Windows.Controls;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Media
{
  /// <summary>
  /// Interaction logic for MediaView.xaml
  /// </summary>
  public partial class MediaView : UserControl
  {
    /// <summary>
    /// Only loads the XAML; the view binds the media view model it is given.
    /// </summary>
    public MediaView()
    {
      InitializeComponent();
    }
  }
}
