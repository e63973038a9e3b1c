using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Welralin.Fnd.Library;
using WelralinFndWPF.Controls;

namespace Selrador.OfficeAutomationCore.GUI
{
    /// <summary>Resets the OAS admin password: stored as a SHA-256 hash under Configuration\AdminPassword.</summary>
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
            if (string.IsNullOrEmpty(pwdNew.Password) || pwdNew.Password != pwdRepeat.Password)
            {
                txtResult.Text = Properties.Resources.text_PasswordsMustMatch;
                return;
            }
            using (var sha = SHA256.Create())
                WelralinRegistry.WriteCurrentUser("Configuration", "AdminPassword", Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(pwdNew.Password))), false, "");
            WelralinDialog.ShowMessage(Properties.Resources.text_PasswordChangeSuccess);
            DialogResult = true;
        }
    }
}
