/*
 * Dialog window for the XML export, with this view model set as DataContext before
 * InitializeComponent so the XAML bindings resolve against it.
 */
using System.Windows;
using System.Windows.Controls;
using WelralinFndWPF.Controls;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.GridQueriesTab.ExportXMLMap
{
    /// <summary>
    /// Interaction logic for ExportXmlView.xaml
    /// </summary>
    public partial class ExportXmlView : WelralinWindow
    {
        public ExportXmlView(ExportXmlViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();

        }
    }
}
