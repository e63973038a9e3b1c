/*
 * Code-behind for the grid queries user control, which only loads its XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.GridQueriesTab
{
    /// <summary>
    /// Interaction logic for GridQueriesView.xaml
    /// </summary>
    public partial class GridQueriesView : UserControl
    {
        public GridQueriesView()
        {
            InitializeComponent();
        }
    }
}
