/*
 * Shows the WPF document-properties window for a list of mail item properties, bound to a
 * DocumentPropertiesViewModel whose Closing event closes the window.
 */
namespace Dorvalin.DocMan.GUI
{
  using System.Collections.Generic;
  using System.Windows.Controls;
  using JaltaRix;
  using Dorvalin.DocMan.ViewModels;
  using System.Reflection;
  using System.IO;
  using WelralinFndWPF.Styles;

  public partial class FrmDocumentProperties : WelralinFndWPF.Controls.WelralinWindow
  {
    public FrmDocumentProperties(IList<MailItemProperties> mailItemProperties)
    {
      var DLLLocation = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
      // Loads the styling library from this assembly's folder and syncs appearance before the
      // resource lookup and InitializeComponent that follow.
      Assembly.LoadFrom(DLLLocation + @"/Welralin.Fnd.WPF.dll");
      AppearanceManager.Sync();
      this.BackgroundContent = this.FindResource("WindowBackgroundContent");

      this.InitializeComponent();

      DocumentPropertiesViewModel viewModel = new DocumentPropertiesViewModel(mailItemProperties);
      viewModel.Closing += (object sender, System.EventArgs args) => { this.Close(); };
      DataContext = viewModel;
    }
  }
}
