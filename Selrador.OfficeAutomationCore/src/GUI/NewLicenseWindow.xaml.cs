/*
 * Hosts NewLicenseViewModel in a window and lets the view model close it through CloseAction.
 */
using System.Windows;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Styles;
using static JaltaRix.Globals;

namespace Selrador.OfficeAutomationCore.GUI;

public partial class NewLicenseWindow : WelralinWindow
{
	public NewLicenseWindow()
	{
		AppearanceManager.Sync();
		base.BackgroundContent = FindResource("WindowBackgroundContent3");
		InitializeComponent();
		base.DataContext = new NewLicenseViewModel
		{
			CloseAction = delegate(bool? ok)
			{
				// Setting DialogResult throws unless the window was opened modally, so it is set
				// only while the thread is modal.
				if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)
				{
					base.DialogResult = ok;
				}
				Close();
			}
		};
	}
}
