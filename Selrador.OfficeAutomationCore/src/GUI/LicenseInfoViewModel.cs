/*
 * Shows license information on an options page: the company name from the global license, plus the
 * machine-wide and per-user licensed products. Each list is read from the registry, validated and
 * given a state. Initialize fills both lists once. The single command toggles between clearing the
 * per-user license and opening the new-license dialog, then notifies the bound properties that
 * depend on the per-user count.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using Selrador.OfficeAutomationCore.Properties;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using static JaltaRix.Globals;

namespace Selrador.OfficeAutomationCore.GUI;

public class LicenseInfoViewModel : OptionsPageViewModel
{
	private ICommand _newLicenseCommand;

	public override string Name => Resources.licenseinfo;

	public List<WelralinProduct> GeneralLiceses { get; set; }

	public ObservableCollection<WelralinProduct> PersonalLiceses { get; set; }

	public string ProductOwner { get; set; }

	public string AddButtonText
	{
		get
		{
			// PersonalLiceses stays null until Initialize runs, so this getter and
			// PersonalLicenseVisibility must not be read before then.
			if (PersonalLiceses.Count > 0)
			{
				return Resources.ClearPersonalLicense;
			}
			return Resources.AddPersonalLicense;
		}
	}

	public bool PersonalLicenseVisibility => PersonalLiceses.Count > 0;

	public ICommand NewLicenseCommand
	{
		get
		{
			if (_newLicenseCommand == null)
			{
				// Created on first access and cached, so every binding gets the same command.
				_newLicenseCommand = new RelayCommand(CreateNewLicense, null);
			}
			return _newLicenseCommand;
		}
	}

	public override void Initialize()
	{
		// The guard keeps a second call from adding the registry products to the lists again.
		if (!base.IsInitialized)
		{
			base.IsInitialized = true;
			GeneralLiceses = new List<WelralinProduct>();
			PersonalLiceses = new ObservableCollection<WelralinProduct>();
			ProductOwner = AGlobal.License.CompanyName;
			FetchPersonalLicense();
			FetchGeneralLicense();
		}
	}

	public override void Save()
	{
		if (base.IsInitialized)
		{
			_ = base.IsUpdated;
		}
	}

	private void CreateNewLicense()
	{
		if (PersonalLiceses.Count > 0)
		{
			// The bound list empties at once, but other loaded license data only changes after a
			// restart, which the message asks for.
			PersonalLiceses.Clear();
			WelralinRegistry.ClearCurrentUserLicense("");
			WelralinDialog.ShowMessage("Please restart application in order to reload license information", null, MessageBoxButton.OK, null, WelralinDialog.MessageBoxIcon.Information);
		}
		else if (new NewLicenseWindow().ShowDialog() == true)
		{
			FetchPersonalLicense();
		}
		// Both branches can change the per-user count, and neither property raises change
		// notifications by itself, so both are raised here.
		RaisePropertyChanged(() => AddButtonText);
		RaisePropertyChanged(() => PersonalLicenseVisibility);
	}

	private void FetchPersonalLicense()
	{
		string text = WelralinRegistry.ReadCurrentUser("Configuration", "License");
		if (!string.IsNullOrEmpty(text))
		{
			WelralinLicense welralinLicense = new WelralinLicense();
			welralinLicense.ValidateLicense(text);
			List<WelralinProduct> currentUserLicense = welralinLicense.GetCurrentUserLicense();
			foreach (WelralinProduct item in currentUserLicense)
			{
				// ActiveProduct is set before each CheckLicenseState call so that the state stored
				// on each item belongs to that product.
				welralinLicense.ActiveProduct = item.ProductID;
				item.State = welralinLicense.CheckLicenseState();
				PersonalLiceses.Add(item);
			}
		}
	}

	private void FetchGeneralLicense()
	{
		// This follows the same steps as FetchPersonalLicense, but reads the local-machine hive
		// and fills GeneralLiceses.
		string text = WelralinRegistry.ReadLocalMachine("Configuration", "License");
		if (!string.IsNullOrEmpty(text))
		{
			WelralinLicense welralinLicense = new WelralinLicense();
			welralinLicense.ValidateLicense(text);
			List<WelralinProduct> localMachineLicense = welralinLicense.GetLocalMachineLicense("");
			foreach (WelralinProduct item in localMachineLicense)
			{
				welralinLicense.ActiveProduct = item.ProductID;
				item.State = welralinLicense.CheckLicenseState();
				GeneralLiceses.Add(item);
			}
		}
	}
}
