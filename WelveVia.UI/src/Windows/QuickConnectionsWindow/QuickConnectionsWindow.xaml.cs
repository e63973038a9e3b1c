/*
 * Hosts the quick connections view model. It applies the shared appearance, sets a background
 * resource, binds the view model, and gives it a close action unless one was already provided.
 */
using System.Windows;
using System.Windows.Controls;



using System.Linq.Expressions;

using System.Windows.Media.Animation;

using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Styles;

namespace WelveVia.UI.Windows.QuickConnectionsWindow
{
    /// <summary>
    /// Interaction logic for QuickConnectionsWindow.xaml
    /// </summary>
    public partial class QuickConnectionsWindow : WelralinFndWPF.Controls.WelralinWindow
    {
        //Constructor
        public QuickConnectionsWindow( QuickConnectionsViewModel viewModel)
        {
            AppearanceManager.Sync();
            this.BackgroundContent = this.FindResource("WindowBackgroundContent2");

            this.InitializeComponent();

            this.DataContext = viewModel;

            if(viewModel.CloseAction == null)
            {
                // Setting DialogResult makes ShowDialog return true, and this is only allowed when
                // the window was opened with ShowDialog.
                viewModel.CloseAction = () => { this.DialogResult = true; this.Close(); };
            }
        }
    }
}
