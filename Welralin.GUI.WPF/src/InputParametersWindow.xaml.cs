/*
 * Hosts the parameters dialog, syncing the shared appearance before the XAML loads and then
 * binding the view model. It gives the view model a close action that sets DialogResult only when
 * the window runs modally, because WPF throws if DialogResult is set on a window not shown as a
 * dialog. The action then closes the window.
 */
using System.Windows;
using System.Windows.Interop;

namespace Welralin.GUI.WPF
{
    public partial class InputParametersWindow : WelralinFndWPF.Controls.WelralinWindow
    {
        public InputParametersWindow(InputParametersViewModel viewModel)
        {
            WelralinFndWPF.Styles.AppearanceManager.Sync();
            BackgroundContent = FindResource("WindowBackgroundContent2");
            InitializeComponent();
            viewModel.CloseAction = new System.Action<bool?>(ok =>
                                                 {
                                                     if (ComponentDispatcher.IsThreadModal)
                                                     {
                                                         DialogResult = ok;
                                                     }
                                                     Close();
                                                 });

            DataContext = viewModel;
        }
    }
}
