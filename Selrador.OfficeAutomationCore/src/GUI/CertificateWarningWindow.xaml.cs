using WelralinFndWPF.Controls;

namespace Selrador.OfficeAutomationCore.GUI
{
    /// <summary>Tells that the product's certificate is not installed (shown while Globals.CheckWelralinCertificate fails).</summary>
    public partial class CertificateWarningWindow : WelralinWindow
    {
        public CertificateWarningWindow()
        {
            InitializeComponent();
            txtMessage.Text = Properties.Resources.textCertificateInstallation;
        }
    }
}
