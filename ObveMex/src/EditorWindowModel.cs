/*
 * View model for the signature editor window. Its constructor creates the personal-info and
 * signature child view models and wraps each in a tab page. InitializeDataAsync must then run to
 * fill them from the server through SignatureEditorDataContext: it looks up or creates the user's
 * media item and passes its MEDIA_TEXT to the signature view model. SaveData later writes the
 * pad's signature string back through the same data context and checks the returned item id
 * against the cached _userMediaLibraryItem. IsReady and IsBusy are toggled around both operations
 * for the view to bind to, and Dispose releases the child view models and the pad control.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using static WelralinFndWPF.Controls.WelralinTabControl;
using WelralinFndWPF.Infrastructure;
using JaltaRix;
using static JaltaRix.DataAccess;
using ObveMex.Helpers;
using ObveMex.Helpers.Reflection;
using ObveMex.Properties;
using Welralin.Fnd.Base;
using System.Windows;

namespace ObveMex.ViewModels
{
    public class EditorWindowModel : ViewModelBase, IDisposable
	{
		/// <summary>
		/// Media item cached by InitializeDataAsync; SaveData refuses to save while it is null and
		/// compares its ITEM_ID with the id returned by each save.
		/// </summary>
		private UserMediaItemInfo _userMediaLibraryItem;
		private bool _isReady;
        private bool _isBusy;
        private PersonalInfoViewModel _personalInfoModel;
        private SignaturesViewModel _signaturesModel;
        
		/// <summary>
		/// Callback set by whoever owns the window; Close invokes it only if it is set, so with no
		/// handler the close command does nothing.
		/// </summary>
		public Action OnCloseClicked;

		#region Properties

		/// <summary>
		/// Raises PropertyChanged on every assignment, even when the value is unchanged, unlike
		/// IsBusy which skips equal values.
		/// </summary>
		public bool IsReady
		{
			get { return _isReady; }
			set
			{
				_isReady = value;
				RaisePropertyChanged(() => IsReady);
			}
		}

		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				if (_isBusy == value)
				    return;
				_isBusy = value;
				RaisePropertyChanged(() => IsBusy);
			}
		}

		/// <summary>
		///     The PersonalInfoModel instance
		/// </summary>
		public PersonalInfoViewModel PersonalInfoModel
		{
			get { return _personalInfoModel; }
			set
			{
				_personalInfoModel = value;
				RaisePropertyChanged(() => PersonalInfoModel);
			}
		}

		/// <summary>
		///     The SignaturesModel instance
		/// </summary>
		public SignaturesViewModel SignaturesModel
		{
			get { return _signaturesModel; }
			set
			{
				_signaturesModel = value;
				RaisePropertyChanged(() => SignaturesModel);
			}
		}

		#endregion

		#region Window Controls

		/// <summary>
		/// Each read of a command property returns a new RelayCommand, so bindings that read the
		/// property more than once get distinct command objects.
		/// </summary>
		public ICommand SaveCommand
		{
			get { return new RelayCommand(SaveData); }
		}

		public ICommand ProfileHyperlinkClickCommand
		{
			get { return new RelayCommand(OnEditProfileHyperlinkClicked); }
		}

		public ICommand CloseCommand
		{
			get { return new RelayCommand(Close); }
		}

		#endregion

		#region Command Methods

		/// <summary>
		/// Builds a profile URL from the server URL and PersOracleUser and hands it to
		/// ProcessTools.LaunchUrl; it returns quietly when there is no personal info, no user or no
		/// server URL. InitializeDataAsync also hands this method to PersonalInfoModel, so the
		/// hyperlink on that tab reaches it.
		/// </summary>
		private void OnEditProfileHyperlinkClicked()
		{
			if (PersonalInfoModel is null || string.IsNullOrEmpty(PersonalInfoModel.PersOracleUser))
				return;

			var serverUrl = Globals.ReadServerUrl();

			if (string.IsNullOrEmpty(serverUrl))
				return;

			var profileUrl = $"{serverUrl}/client/runtime/Ifs.Fnd.Explorer.application?url=ifswin%3AIfs.Application.UserAdministration.Person%3Faction%3Dget%26key1%3D{PersonalInfoModel.PersOracleUser}";
			// When Connection.IFSVersion equals ADDOIFSVersion.IFS10, the URL is rebuilt with the
			// other query form; every other version keeps the first one.
			if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS10)
				profileUrl = $"{serverUrl}/client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf%3AfrmPersonInfo%3Faction%3Dget%26key1%3D{PersonalInfoModel.PersOracleUser}";
			
			ProcessTools.LaunchUrl(profileUrl);
		}

		private void Close()
		{
			OnCloseClicked?.Invoke();
		}

		#endregion

		#region Tab Controls 

		/// <summary>
		/// Filled once by the constructor in order, personal information first and then signature;
		/// the list itself is never replaced.
		/// </summary>
		public List<WelralinTabPage> TabPages { get; } = new List<WelralinTabPage>();

		#endregion

		/// <summary>
		/// The tab pages receive the child view model instances created here, which
		/// InitializeDataAsync and SaveData later fill and read through the properties.
		/// </summary>
		public EditorWindowModel()
		{
			PersonalInfoModel = new PersonalInfoViewModel();
			SignaturesModel = new SignaturesViewModel();

			WelralinTabPage personalInfoTab = new WelralinTabPage(Resources.personalInformation, PersonalInfoModel, typeof(Views.PersonalInfoView), false);

			WelralinTabPage signaturesTab = new WelralinTabPage(Resources.signature, SignaturesModel, typeof(Views.SignaturesView), false);

			TabPages.Add(personalInfoTab);
			TabPages.Add(signaturesTab);
		}

		/// <summary>
		/// Because the method is async void, callers cannot await it or catch its exceptions, so
		/// every failure is handled inside with a message box or a log line. The finally block sets
		/// IsReady true only if every step reached the end.
		/// </summary>
		public async void InitializeDataAsync()
		{
			var dataInitialized = false;
			try
			{
				IsReady = false;
				IsBusy = true;

				WelralinDebug.Instance.WriteLine("Signature editor is loading data from IFS");
				// A failed connect or a false result from GetPersonalInfoAsync returns early, and
				// the finally block then leaves IsReady false.
				if (!SignatureEditorDataContext.Connect())
				{
					MessageBox.Show(Resources.couldNotLogon);
					return;
				}

				if (!await SignatureEditorDataContext.GetPersonalInfoAsync(PersonalInfoModel))
				{
					WelralinDebug.Instance.WriteLine("GetPersonalInfoAsync returned null, aborting operation.", WELRALINTraceStatus.Warning);
					return;
				}

				// Wires the personal-info hyperlink command to this window's handler, so it only
				// works once the personal data have loaded.
				PersonalInfoModel.OnEditProfileHyperlinkClicked = OnEditProfileHyperlinkClicked;

				PersonalInfoModel.AcceptChanges();

				WelralinDebug.Instance.WriteLine("Loading user's default media item, for user: " + PersonalInfoModel.PersOracleUser);
				_userMediaLibraryItem = await SignatureEditorDataContext.LoadUserMediaItemInfoAsync(PersonalInfoModel.PersOracleUser);

				//create signature media library if none is found
				if (_userMediaLibraryItem is null)
				{
					WelralinDebug.Instance.WriteLine("No media item was found, creating a media item for user: " + PersonalInfoModel.PersOracleUser);
					// When no media item exists, an empty signature is saved to create one and the
					// item is reloaded. The id returned by the save must equal the reloaded
					// ITEM_ID, or an ArgumentException goes to the catch block; a reload that
					// still finds nothing throws instead.
					var mediaItemInitResult = await SignatureEditorDataContext.SaveOrUpdateSignatureAsync(PersonalInfoModel.PersOracleUser, string.Empty);
					_userMediaLibraryItem = await SignatureEditorDataContext.LoadUserMediaItemInfoAsync(PersonalInfoModel.PersOracleUser);

					if (_userMediaLibraryItem != null && mediaItemInitResult != _userMediaLibraryItem.ITEM_ID)
						throw new ArgumentException("There is a mismatch between the created media item and the media item returned from the LoadUserMediaItemInfo method.");

					if (_userMediaLibraryItem is null)
						throw new NullReferenceException("A media item couldn't be created.");

					WelralinDebug.Instance.WriteLine($"Successfully created media item '{_userMediaLibraryItem.ITEM_ID}' in library '{_userMediaLibraryItem.LIBRARY_ID}'");
					
				}

				// Copied into the signature tab as plain values; later edits to PersonalInfoModel
				// do not update them.
				SignaturesModel.Name = PersonalInfoModel.PersName;
				SignaturesModel.EmployeeNo = PersonalInfoModel.PersEmpNo;

				if (_userMediaLibraryItem is null)
                {
					MessageBox.Show(Resources.failedToInitData, Resources.signatureManagement, MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}

				// Setting the string triggers SignaturesViewModel's own PropertyChanged handler,
				// which loads it into the pad only when it is non-empty; an empty MEDIA_TEXT, as
				// on a freshly created item, leaves the pad blank.
				SignaturesModel.SetSignatureString(_userMediaLibraryItem.MEDIA_TEXT);

				dataInitialized = true;
			}
			catch (Exception ex)
			{
				// The data-access layer's GetLastError text is logged and shown along with the
				// exception.
				WelralinDebug.Instance.WriteLine("An error occurred when getting data from server.\r\n" + ex, WELRALINTraceStatus.Exception);
				WelralinDebug.Instance.WriteLine(SignatureEditorDataContext.DataAccess.GetLastError(), WELRALINTraceStatus.Exception);
				MessageBox.Show(ex + Resources.dataAccessLastError + SignatureEditorDataContext.DataAccess.GetLastError(), Resources.signatureManagement, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			finally
			{
				IsReady = dataInitialized;
				IsBusy = false;
			}
		}

		/// <summary>
		/// Save the data to IFS
		/// </summary>
		public async void SaveData()
		{
            // Checked case by case, the second operand decides the result. If
            // SigPlusControl1.SignatureChanged is false, the nothing-to-save message appears. If
            // it is true, the first operand is false, so only a changed signature lets the save
            // continue.
            if (!(PersonalInfoModel.HasChanges(typeof(ChangeWatcher.ChangeWatchAttribute)) || (SignaturesModel.SigPlusControl1 != null && SignaturesModel.SigPlusControl1.SignatureChanged))
                || !SignaturesModel.SigPlusControl1.SignatureChanged)
			{
				MessageBox.Show(Resources.nothingToSave, Resources.signatureManagement, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			
			WelralinDebug.Instance.WriteLine("Signature editor is saving data to IFS");
			
			// Create the UserMediaItem when the window starts. See Initialize Data methods!
			if (_userMediaLibraryItem is null || PersonalInfoModel is null || string.IsNullOrEmpty(PersonalInfoModel.PersOracleUser))
			{
				MessageBox.Show(Resources.noMediaItemToUpdate, Resources.signatureManagement, MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			// The pad must report a connected tablet before its signature string is read and sent.
			if (!SignaturesModel.SigPlusControl1.TabletConnectQuery())
			{
				MessageBox.Show(Resources.theSignaturePadIsDisconnected, Resources.signatureManagement, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			
			try
			{
				IsReady = false;
				IsBusy = true;
				var signatureString = SignaturesModel.SigPlusControl1.GetSignatureString();
				// SaveOrUpdateSignatureAsync returns an item id that has to match the cached
				// ITEM_ID; a mismatch throws into the catch block, and only a non-negative id
				// counts as saved.
				var result = await SignatureEditorDataContext.SaveOrUpdateSignatureAsync(PersonalInfoModel.PersOracleUser, signatureString);
				IsBusy = false;
				if (_userMediaLibraryItem != null && result != _userMediaLibraryItem.ITEM_ID)
					throw new ArgumentException("There is a mismatch between the created media item and the media item returned from the LoadUserMediaItemInfo method.");
				if (result > -1)
				{
					WelralinDebug.Instance.WriteLine("Successfully saved data to item: " + result);
					MessageBox.Show(Resources.successfullySavedData, Resources.signatureManagement, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				else
					WelralinDebug.Instance.WriteLine("Could not save the signature", WELRALINTraceStatus.Warning);
			}
			catch (Exception ex)
			{
				WelralinDebug.Instance.WriteLine("An error occurred when saving data to server.\r\n" + ex, WELRALINTraceStatus.Exception);
				WelralinDebug.Instance.WriteLine(SignatureEditorDataContext.DataAccess.GetLastError(), WELRALINTraceStatus.Exception);
				MessageBox.Show(ex.ToString());
			}
			finally
			{
				// IsReady returns to true whatever the outcome of the save, unlike
				// InitializeDataAsync, which keeps it false on failure.
				IsReady = true;
				IsBusy = false;
			}
		}

		/// <summary>
		/// Dispose checks each member for null and disposal state, so running it here after an
		/// explicit call finds nothing left to release.
		/// </summary>
		~EditorWindowModel()
		{
			Dispose();
		}

		public void Dispose()
		{
			if(PersonalInfoModel != null)
			{
				PersonalInfoModel.DisposeChangeWatcher();
				PersonalInfoModel = null;
			}

			// The pad control is disposed only when it exists and is neither disposing nor
			// disposed; SignaturesModel is cleared in every case.
			if (SignaturesModel?.SigPlusControl1 != null
			    && !SignaturesModel.SigPlusControl1.Disposing
			    && !SignaturesModel.SigPlusControl1.IsDisposed)
			{
				SignaturesModel.SigPlusControl1.Dispose();
			}

			SignaturesModel = null;
		}
	}
}
