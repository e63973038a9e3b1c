/*
 * Hosts the send/check-in window. It creates a SendCheckInViewModel around the given messenger,
 * binds it as the DataContext and gives it the window's Close so the view model can close the
 * window itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Welralin.Fnd.Library;
using Welralin.Fnd.Base;
using WelralinFndWPF.Documents.Viewer;
using System.Security.Principal;
using System.Windows.Threading;
using WelralinFndWPF.Globals;
using WelralinFndWPF.WPF_Classes;
using WelralinFndWPF.Messanger;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Styles;

namespace Dorvalin.DocMan.GUI.SendCheckinWPF
{
    public partial class SendCheckIn_WPF : WelralinWindow, IDisposable
    {
        public SendCheckIn_WPF(WelralinFndWPF.Messanger.Messenger _messageService)
        {
            var temp = GlobalParameters.Instance;
            InitializeComponent();
            WelralinFndWPF.Styles.AppearanceManager.Sync();
            this.BackgroundContent = this.FindResource("WindowBackgroundContent2");
            var viewModel = new SendCheckInViewModel(_messageService);                      
            this.DataContext = viewModel;
            // A close action the view model already set is kept; the window's Close is only a
            // fallback.
            if (viewModel.CloseAction == null)
            {
                viewModel.CloseAction = this.Close;
            }
            
        }

        public void Dispose()
        {
        }

        private void WelralinWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
    }
}
