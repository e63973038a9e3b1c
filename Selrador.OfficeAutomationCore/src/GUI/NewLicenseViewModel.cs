/*
 * Backs the new-license dialog. The register command validates the entered key and asks the user
 * to confirm that it overrides the company key. It then writes the key under the current user's
 * registry settings and closes the window with a true result through CloseAction.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;

namespace Selrador.OfficeAutomationCore.GUI;

internal class NewLicenseViewModel : ViewModelBase
{
	private ICommand _registerCommand;

	public string LicenseKey { get; set; }

	public ICommand RegisterCommand
	{
		get
		{
			if (_registerCommand == null)
			{
				_registerCommand = new RelayCommand(RegisterLicense, null);
			}
			return _registerCommand;
		}
	}

	public Action<bool?> CloseAction { get; set; }

	private void RegisterLicense()
	{
		// A blank or whitespace-only key is validated as the text "empty" rather than as null or
		// blank. If validation fails or the user answers No, nothing is written and the window
		// stays open.
		if (new WelralinLicense().ValidateLicense(string.IsNullOrWhiteSpace(LicenseKey) ? "empty" : LicenseKey) && WelralinDialog.ShowMessage("Warning, this operation registrate a new license key that will overrule the company license key. Do you wish to proceed?", null, MessageBoxButton.YesNo, null, WelralinDialog.MessageBoxIcon.Warning) == MessageBoxResult.Yes)
		{
			WelralinRegistry.WriteCurrentUser("Configuration", "License", LicenseKey, false, "");
			WelralinDialog.ShowMessage("Please restart application in order to reload license information", null, MessageBoxButton.OK, null, WelralinDialog.MessageBoxIcon.Information);
			CloseAction?.Invoke(true);
		}
	}
}
