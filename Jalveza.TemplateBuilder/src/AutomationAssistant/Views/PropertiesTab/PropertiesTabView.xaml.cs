/*
 * Code-behind for the properties tab view; it only loads the XAML-defined component.
 */
using System.Windows.Controls;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab
{
    public partial class PropertiesTabView 
    {
        public PropertiesTabView()
        {
            InitializeComponent();
        }
    }
}
