using System.Windows;

namespace Alnovex.SignatureManagement.Views
{
    /// <summary>The signing dialog over ProcessSignatureViewModel; the view model closes it when the steps are done.</summary>
    public partial class ProcessSignatureWindow : Window
    {
        public ProcessSignatureWindow()
        {
            InitializeComponent();
        }
    }
}
