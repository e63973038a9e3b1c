/*
 * Code-behind for the properties view; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Properties
{
  public partial class PropertiesView : UserControl
  {
    public PropertiesView()
    {
      InitializeComponent();
    }
  }
}
