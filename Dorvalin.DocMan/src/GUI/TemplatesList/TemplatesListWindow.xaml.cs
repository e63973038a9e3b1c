/*
 * Hosts the templates list in a dialog bound to a TemplatesListViewModel, whose OK and Cancel
 * callbacks are pointed at handlers that set DialogResult.
 */
using System.Windows;
using WelralinFndWPF.Styles;
using WelralinFndWPF.Controls;
using Dorvalin.DocMan.GUI.TemplatesList.ViewModels;

namespace Dorvalin.DocMan.GUI.TemplatesList
{
    /// <summary>
    /// Interaction logic for TemplatesListWindow.xaml
    /// </summary>
    public partial class TemplatesListWindow : WelralinWindow
    {
        public TemplatesListWindow(TemplatesListViewModel model)
        {
            AppearanceManager.Sync();
            BackgroundContent = FindResource("WindowBackgroundContent2"); 
            InitializeComponent();

            Icon = IconUtilities.ToImageSource(Properties.Resources.Welralin);
            DataContext = model;

            // Setting DialogResult closes the window and becomes the ShowDialog return value; WPF
            // throws if the window was not opened with ShowDialog.
            model.OnButtonCancelClicked = OnButtonCancelClicked;
            model.OnButtonOkClicked = OnButtonOkClicked;
        }

        private void OnButtonCancelClicked()
        {
            this.DialogResult = false;
        }

        private void OnButtonOkClicked()
        {
            this.DialogResult = true;
        }
    }
}
