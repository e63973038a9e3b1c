using System.Windows;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.ModifyReport
{
    /// <summary>Edits a quick report's SQL and comments; OK returns true.</summary>
    public partial class ModifyReportWindow : Window
    {
        public ModifyReportWindow()
        {
            InitializeComponent();
            Title = Properties.Resources.wndModifyReport_Title;
        }

        private void OnOk(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
