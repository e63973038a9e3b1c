/*
 * Window whose bindings use the ReportEDMViewModel passed in.
 */
using WelralinFndWPF.Controls;

namespace Selrador.OfficeAutomationCore.GUI;

public partial class ReportEDM : WelralinWindow
{
	public ReportEDM(ReportEDMViewModel ViewModel)
	{
		base.DataContext = ViewModel;
		InitializeComponent();
	}
}
