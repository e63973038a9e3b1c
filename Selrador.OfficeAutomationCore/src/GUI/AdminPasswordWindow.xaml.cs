/*
 * Asks twice for a new admin password and hands it to OptionsPageViewModel.SetAdminPassword only
 * when both entries are equal and non-empty. It then confirms and closes with a true dialog
 * result.
 */
using System.Windows;
using WelralinFndWPF.Controls;

namespace Selrador.OfficeAutomationCore.GUI
{
    /// <summary>Resets the OAS admin password, which authorizes the administrative tasks (OptionsPageViewModel.Authorize).</summary>
    public partial class AdminPasswordWindow : WelralinWindow
    {
        public AdminPasswordWindow()
        {
            InitializeComponent();
            Title = Properties.Resources.text_ResetOASAdminPassword;
            lblNew.Text = Properties.Resources.text_NewPassword;
            lblRepeat.Text = Properties.Resources.text_RepeatNewPassword;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Two empty entries are equal but still rejected. The window stays open and shows the
            // message.
            if (string.IsNullOrEmpty(pwdNew.Password) || pwdNew.Password != pwdRepeat.Password)
            {
                txtResult.Text = Properties.Resources.text_PasswordsMustMatch;
                return;
            }
            OptionsPageViewModel.SetAdminPassword(pwdNew.Password);
            WelralinDialog.ShowMessage(Properties.Resources.text_PasswordChangeSuccess);
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
