/*
 * Runs an administrative options page and four batch archive operations on a working folder of
 * Word templates. Settings are read from the current user's registry and the global session
 * settings in Initialize, edited through change-tracking properties, and written back by Save only
 * when a setter has marked the page updated. One command, IEExecute, signs in and then runs
 * exactly one operation on files named Class--Format--Language--Title.DOCX: download writes such
 * files from archive records, upload checks them in, refresh starts a document-by-document chain,
 * and validation opens copies in Word. GetDocumentList parses the names, and PrepareDocument turns
 * them into document records. Upload, refresh and validation share dirLocation, the work-folder
 * fields, preparedDocuments and the static notExistingInEDM list, so validation depends on an
 * earlier upload or refresh in the same instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Input;
using WelralinFndWPF.Infrastructure;

namespace Selrador.OfficeAutomationCore.GUI
{
    public partial class AdministrativeTasksViewModel : OptionsPageViewModel
    {
        /// <summary>
        /// Messenger singleton that RegisterForMessages uses to subscribe this instance to reload
        /// and logon messages.
        /// </summary>
        private WelralinFndWPF.Messanger.IMessenger _messagesService = WelralinFndWPF.Messanger.Messenger.Instance;
        /// <summary>
        /// Set once in Initialize from the Windows role check and exposed read-only through
        /// IsAdminMode; it stays false until Initialize has run.
        /// </summary>
        private bool _elevatedPrivileges;
        /// <summary>
        /// Progress notification for the running operation; upload, download and refresh each
        /// replace it with a new one.
        /// </summary>
        private WelralinFndWPF.Notifications.Notification _notification;
        /// <summary>
        /// Working folder with a guaranteed trailing backslash, set by upload and refresh;
        /// validation refuses to start while it is still empty.
        /// </summary>
        private string dirLocation = string.Empty;
        /// <summary>
        /// The three work-folder paths below are filled by CreateAndClearWorkDirectories under
        /// dirLocation and stay empty until a refresh has reached that step.
        /// </summary>
        private string failedFolder = string.Empty;
        private string validatedFolder = string.Empty;
        private string corruptFolder = string.Empty;
        /// <summary>
        /// Static fields are set up before any instance, so _applicationObject is ready when this
        /// initializer runs.
        /// </summary>
        private Microsoft.Office.Interop.Word.Application _app = _applicationObject.Application() as Microsoft.Office.Interop.Word.Application;
        /// <summary>
        /// Last result of PrepareDocument in upload or refresh. It is separate from the local lists
        /// of the same name inside the static PrepareDocument overloads.
        /// </summary>
        private List<Welralin.Fnd.Base.WelralinDocumentInfo> preparedDocuments;
        /// <summary>
        /// Position in the refresh chain: RefreshXmlForDocuments resets it to 0, and each
        /// WordDocument_Close call moves it one step on.
        /// </summary>
        private int _count;

        /// <summary>
        /// Static application API that supplies the Word application held in _app and receives
        /// SetDocumentUpdated during validation.
        /// </summary>
        private static readonly JaltaRix.ApplicationAPI.IApplicationApi _applicationObject = JaltaRix.Globals.Instance.ApplicationApi;

        /// <summary>
        /// This list is shared by all instances and is filled by PrepareDocument. UploadDocuments
        /// and RefreshXmlForDocuments clear it before they run.
        /// </summary>
        public static List<Welralin.Fnd.Base.WelralinDocumentInfo> notExistingInEDM = new List<Welralin.Fnd.Base.WelralinDocumentInfo>();

        /// <summary>
        /// DatabaseLocale and AppOwner are copied from the global connection by
        /// SetConnectionProperties; their private setters raise no change notification.
        /// </summary>
        public string DatabaseLocale { get; private set; }
        public string AppOwner { get; private set; }
        /// <summary>
        /// Database access taken from the global connection after a successful sign-in in
        /// IEExecute; it stays null until then and is passed to PrepareDocument and the archive
        /// helper calls.
        /// </summary>
        public Welralin.Fnd.DataAccess.WelralinDataAccess _connection { get; set; }
        /// <summary>
        /// Each IEExecute run replaces this with a new data-access object, which then signs in and
        /// performs the check-ins for that run.
        /// </summary>
        public JaltaRix.DataAccess _da { get; set; }

        // config root folder
        private static string _configRoot = @"Software\Telbera\Environment Configuration";

        /// <summary>
        /// Page title, taken from the resource strings.
        /// </summary>
        public override string Name
        {
            get
            {
                return Properties.Resources.administrativeTasks;
            }
        }

        private bool _enableImpersonation;
        /// <summary>
        /// Every editable property below follows one pattern: the setter acts only on a real
        /// change, sets IsUpdated so that Save will write, and raises PropertyChanged for the
        /// binding. This one maps to the registry value Configuration\Impersonate.
        /// </summary>
        public bool EnableImpersonation
        {
            get
            {
                return _enableImpersonation;
            }
            set
            {
                // The equality check keeps a binding that writes back the same value from marking
                // the page updated or raising another notification.
                if (_enableImpersonation != value)
                {
                    _enableImpersonation = value;
                    IsUpdated = true;
                    RaisePropertyChanged(() => EnableImpersonation);
                }
            }
        }

        private string _netUserName;
        /// <summary>
        /// Stored as Configuration\NetUserName; Initialize substitutes the Windows user name when
        /// the registry holds nothing.
        /// </summary>
        public string NetUserName
        {
            get { return _netUserName; }
            set
            {
                if (_netUserName != value)
                {
                    _netUserName = value;
                    IsUpdated = true;
                    RaisePropertyChanged(() => NetUserName);
                }
            }
        }

        private string _maxLevels;
        /// <summary>
        /// Kept as text for the binding and stored as SyncFolders\InboxLevels; the setter accepts
        /// any string, and Save writes it unchanged.
        /// </summary>
        public string MaxLevels
        {
            get { return _maxLevels; }
            set
            {
                if (_maxLevels != value)
                {
                    _maxLevels = value;
                    IsUpdated = true;
                    RaisePropertyChanged(() => MaxLevels);
                }
            }
        }

        /// <summary>
        /// Unlike its neighbours, this plain property raises no change notification and does not
        /// set IsUpdated.
        /// </summary>
        public string NetUserPassword { get; set; }

        private string _netUserDomain;
        /// <summary>
        /// Stored as Configuration\NetUserDomain; Initialize substitutes the Windows domain name
        /// when the registry holds nothing.
        /// </summary>
        public string NetUserDomain
        {
            get
            {
                return _netUserDomain;
            }
            set
            {
                if (_netUserDomain != value)
                {
                    _netUserDomain = value;
                    IsUpdated = true;
                    RaisePropertyChanged(() => NetUserDomain);
                }
            }
        }

        private string _workingDirectoryText;
        /// <summary>
        /// Folder used by all four operations, set by LeftClick or by the binding. Directory.Exists
        /// returns false for null or empty text, so an unset folder stops IEExecute before sign-in.
        /// </summary>
        public string WorkingDirectoryText
        {
            get { return _workingDirectoryText; }
            set
            {
                if (_workingDirectoryText != value)
                {
                    _workingDirectoryText = value;
                    IsUpdated = true;
                    RaisePropertyChanged(() => WorkingDirectoryText);
                }
            }
        }

        private Welralin.Fnd.Base.WelralinEnvironment _selectedEnvironment;
        /// <summary>
        /// Used only as the fallback source for EnvironmentName in the code shown here.
        /// </summary>
        public Welralin.Fnd.Base.WelralinEnvironment SelectedEnvironment
        {
            get { return _selectedEnvironment; }
            set
            {
                if (_selectedEnvironment != value)
                {
                    _selectedEnvironment = value;
                    IsUpdated = true;
                    RaisePropertyChanged(() => SelectedEnvironment);
                }
            }
        }

        private string _environmentName;
        /// <summary>
        /// Filled from the global connection by SetConnectionProperties. Because that call goes
        /// through this setter, a changed environment also sets IsUpdated.
        /// </summary>
        public string EnvironmentName
        {
            // When no name has been set, it falls back to the selected environment. That fallback
            // needs SelectedEnvironment to be non-null.
            get { return _environmentName ?? SelectedEnvironment.Name; }
            set
            {
                if (_environmentName != value)
                {
                    _environmentName = value;
                    IsUpdated = true;
                    RaisePropertyChanged(() => EnvironmentName);
                }
            }
        }

        private string _userName;
        /// <summary>
        /// Filled from the global connection by SetConnectionProperties; Save does not write it to
        /// the registry.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    IsUpdated = true;
                    RaisePropertyChanged(() => UserName);
                }
            }
        }

        private string _userPassword;
        /// <summary>
        /// Raises change notification like the others, but Save never writes it.
        /// </summary>
        public string UserPassword
        {
            get { return _userPassword; }
            set
            {
                if (_userPassword != value)
                {
                    _userPassword = value;
                    IsUpdated = true;
                    RaisePropertyChanged(() => UserPassword);
                }
            }
        }

        private bool _importDownloadIsChecked;
        /// <summary>
        /// The four operation flags are independent booleans: setting one does not clear the
        /// others, so IEExecute's order of checks decides which operation runs.
        /// </summary>
        public bool ImportDownloadIsChecked
        {
            get { return _importDownloadIsChecked; }
            set
            {
                if (_importDownloadIsChecked != value)
                {
                    _importDownloadIsChecked = value;
                    IsUpdated = true;
                    RaisePropertyChanged(() => ImportDownloadIsChecked);
                }
            }
        }

        private bool _refreshXml;
        /// <summary>
        /// Selects the refresh operation, which is also what sets up dirLocation and the work
        /// folders that validation relies on.
        /// </summary>
        public bool RefreshXmlIsChecked
        {
            get { return _refreshXml; }
            set
            {
                if (_refreshXml != value)
                {
                    _refreshXml = value;
                    IsUpdated = true;
                    RaisePropertyChanged(() => RefreshXmlIsChecked);
                }
            }
        }

        private bool _exportUploadIsChecked;
        /// <summary>
        /// Selects the upload operation, which checks local files in as new revisions or new
        /// archive documents.
        /// </summary>
        public bool ExportUploadIsChecked
        {
            get { return _exportUploadIsChecked; }
            set
            {
                if (_exportUploadIsChecked != value)
                {
                    _exportUploadIsChecked = value;
                    IsUpdated = true;
                    RaisePropertyChanged(() => ExportUploadIsChecked);
                }
            }
        }

        private bool _validateIsChecked;
        /// <summary>
        /// Selects validation, which needs dirLocation from an earlier refresh or upload in this
        /// instance.
        /// </summary>
        public bool ValidateIsChecked
        {
            get { return _validateIsChecked; }
            set
            {
                if (_validateIsChecked != value)
                {
                    _validateIsChecked = value;
                    IsUpdated = true;
                    RaisePropertyChanged(() => ValidateIsChecked);
                }
            }
        }

        /// <summary>
        /// Raised by the ten check-in dialog setters below and tested by Save to decide whether the
        /// CustomSettings\CheckInDialog values and the matching globals are rewritten.
        /// </summary>
        public bool CheckInConfigChanged { get; protected set; }

        private bool _displayAttention;
        /// <summary>
        /// The ten check-in properties from here down also set CheckInConfigChanged. This one is
        /// loaded from the global FieldVisibleAttention value and saved under the registry value of
        /// the same name.
        /// </summary>
        public bool DisplayAttention
        {
            get { return _displayAttention; }
            set
            {
                if (_displayAttention != value)
                {
                    _displayAttention = value;
                    CheckInConfigChanged = true;
                    IsUpdated = true;
                    RaisePropertyChanged(() => DisplayAttention);
                }
            }
        }

        private bool _displayLastResponseDate;
        /// <summary>
        /// Loaded from and saved to FieldVisibleLastResponseDate, in the globals and in the
        /// registry.
        /// </summary>
        public bool DisplayLastResponseDate
        {
            get { return _displayLastResponseDate; }
            set
            {
                if (_displayLastResponseDate != value)
                {
                    _displayLastResponseDate = value;
                    CheckInConfigChanged = true;
                    IsUpdated = true;
                    RaisePropertyChanged(() => DisplayLastResponseDate);
                }
            }
        }

        private bool _displayReference;
        /// <summary>
        /// Loaded from and saved to FieldVisibleReference, in the globals and in the registry.
        /// </summary>
        public bool DisplayReference
        {
            get { return _displayReference; }
            set
            {
                if (_displayReference != value)
                {
                    _displayReference = value;
                    CheckInConfigChanged = true;
                    IsUpdated = true;
                    RaisePropertyChanged(() => DisplayReference);
                }
            }
        }

        private bool _displayResponsiblePerson;
        /// <summary>
        /// Loaded from and saved to FieldVisibleResponsiblePerson, in the globals and in the
        /// registry.
        /// </summary>
        public bool DisplayResponsiblePerson
        {
            get { return _displayResponsiblePerson; }
            set
            {
                if (_displayResponsiblePerson != value)
                {
                    _displayResponsiblePerson = value;
                    CheckInConfigChanged = true;
                    IsUpdated = true;
                    RaisePropertyChanged(() => DisplayResponsiblePerson);
                }
            }
        }

        private bool _displayArchiveNo;
        /// <summary>
        /// Loaded from and saved to FieldVisibleArchiveNo, in the globals and in the registry.
        /// </summary>
        public bool DisplayArchiveNo
        {
            get { return _displayArchiveNo; }
            set
            {
                if (_displayArchiveNo != value)
                {
                    _displayArchiveNo = value;
                    CheckInConfigChanged = true;
                    IsUpdated = true;
                    RaisePropertyChanged(() => DisplayArchiveNo);
                }
            }
        }

        private bool _displayArchiveStatus;
        /// <summary>
        /// Loaded from and saved to FieldVisibleArchiveStatus, in the globals and in the registry.
        /// </summary>
        public bool DisplayArchiveStatus
        {
            get { return _displayArchiveStatus; }
            set
            {
                if (_displayArchiveStatus != value)
                {
                    _displayArchiveStatus = value;
                    CheckInConfigChanged = true;
                    IsUpdated = true;
                    RaisePropertyChanged(() => DisplayArchiveStatus);
                }
            }
        }

        private bool _setEmptyLetterDate;
        /// <summary>
        /// Loaded from and saved to MailLetterDateEmpty, in the globals and in the registry.
        /// </summary>
        public bool SetEmptyLetterDate
        {
            get { return _setEmptyLetterDate; }
            set
            {
                if (_setEmptyLetterDate != value)
                {
                    _setEmptyLetterDate = value;
                    CheckInConfigChanged = true;
                    IsUpdated = true;
                    RaisePropertyChanged(() => SetEmptyLetterDate);
                }
            }
        }

        private bool _setEmptyPostType;
        /// <summary>
        /// Loaded from and saved to MailPostTypeEmpty, in the globals and in the registry.
        /// </summary>
        public bool SetEmptyPostType
        {
            get { return _setEmptyPostType; }
            set
            {
                if (_setEmptyPostType != value)
                {
                    _setEmptyPostType = value;
                    CheckInConfigChanged = true;
                    IsUpdated = true;
                    RaisePropertyChanged(() => SetEmptyPostType);
                }
            }
        }

        private bool _setEmptySenderReceiver;
        /// <summary>
        /// Loaded from and saved to MailSenderReceiverEmpty, in the globals and in the registry.
        /// </summary>
        public bool SetEmptySenderReceiver
        {
            get { return _setEmptySenderReceiver; }
            set
            {
                if (_setEmptySenderReceiver != value)
                {
                    _setEmptySenderReceiver = value;
                    CheckInConfigChanged = true;
                    IsUpdated = true;
                    RaisePropertyChanged(() => SetEmptySenderReceiver);
                }
            }
        }

        private bool _setSecurityClassVisible;
        /// <summary>
        /// Loaded from and saved to SecurityClassEnabled, in the globals and in the registry.
        /// </summary>
        public bool SetSecurityClassVisible
        {
            get { return _setSecurityClassVisible; }
            set
            {
                if (_setSecurityClassVisible != value)
                {
                    _setSecurityClassVisible = value;
                    CheckInConfigChanged = true;
                    IsUpdated = true;
                    RaisePropertyChanged(() => SetSecurityClassVisible);
                }
            }
        }

        private ICommand _newPasswordCommand;
        /// <summary>
        /// Each command is created on first read and cached, so every later read returns the same
        /// instance. This one opens the admin password dialog.
        /// </summary>
        public ICommand NewPasswordCommand
        {
            get { return _newPasswordCommand ?? (_newPasswordCommand = new RelayCommand(OpenAdminPasswordWindow)); }
        }

        private ICommand _sqlCommand;
        /// <summary>
        /// Opens the query execution dialog.
        /// </summary>
        public ICommand SqlCommand
        {
            get { return _sqlCommand ?? (_sqlCommand = new RelayCommand(OpenSqlWindow)); }
        }

        private ICommand _scriptCommand;
        /// <summary>
        /// Opens the script execution dialog.
        /// </summary>
        public ICommand ScriptCommand
        {
            get { return _scriptCommand ?? (_scriptCommand = new RelayCommand(OpenScriptExecutionWindow)); }
        }

        private ICommand _leftClickCommand;
        /// <summary>
        /// Lets the user pick the working folder through a folder browser.
        /// </summary>
        public ICommand LeftClickCommand
        {
            get { return _leftClickCommand ?? (_leftClickCommand = new RelayCommand(LeftClick)); }
        }

        private ICommand _iEExecuteCommand;
        /// <summary>
        /// Runs whichever archive operation is checked, after signing in.
        /// </summary>
        public ICommand IEExecuteCommand
        {
            get { return _iEExecuteCommand ?? (_iEExecuteCommand = new RelayCommand(IEExecute)); }
        }

        private ICommand _newProfileCommand;
        /// <summary>
        /// Opens the dialog for saving a profile.
        /// </summary>
        public ICommand NewProfileCommand
        {
            get { return _newProfileCommand ?? (_newProfileCommand = new RelayCommand(OpenSaveProfileWindow)); }
        }

        public ObservableCollection<Welralin.Fnd.Base.WelralinEnvironment> Environments { get; private set; }

        /// <summary>
        /// Reflects only the check made in Initialize; before Initialize it reports false.
        /// </summary>
        public bool IsAdminMode
        {
            get { return _elevatedPrivileges; }
        }

        #region Methods

        /// <summary>
        /// This runs once per instance. Loading values through the setters sets IsUpdated, so a
        /// Save after Initialize writes them back even if nothing was edited.
        /// </summary>
        public override void Initialize()
        {
            // A second call returns at once, so message registration and the loading below happen
            // once per instance.
            if (IsInitialized)
            {
                return;
            }

            // The flag is set before the loading starts, so if a later step throws, another call
            // to Initialize does not retry it.
            IsInitialized = true;
            // Registration runs under the guard above, so each message handler is registered only
            // once for this instance.
            RegisterForMessages();

            // Only the exact string "True" enables impersonation. The comparison is ordinal and
            // case-sensitive, so "true", null or a missing value all give false.
            EnableImpersonation = Welralin.Fnd.Library.WelralinRegistry.ReadCurrentUser("Configuration", "Impersonate") == "True";
            NetUserName = Welralin.Fnd.Library.WelralinRegistry.ReadCurrentUser("Configuration", "NetUserName");
            if (string.IsNullOrEmpty(NetUserName))
                NetUserName = Environment.UserName;

            // An empty value here is replaced by the default depth below before Save can write it.
            MaxLevels = Welralin.Fnd.Library.WelralinRegistry.ReadCurrentUser("SyncFolders", "InboxLevels");
            // The default depth is 3 when the registry has no value.
            if (string.IsNullOrEmpty(MaxLevels))
                MaxLevels = 3.ToString();

            NetUserDomain = Welralin.Fnd.Library.WelralinRegistry.ReadCurrentUser("Configuration", "NetUserDomain");
            if (string.IsNullOrEmpty(NetUserDomain))
                NetUserDomain = Environment.UserDomainName;

            // The admin role is checked once at startup. IsAdminMode does not pick up later
            // changes.
            using (var logon = System.Security.Principal.WindowsIdentity.GetCurrent())
            {
                var principal = new System.Security.Principal.WindowsPrincipal(logon);
                // Checks membership in the built-in Administrators group. Under User Account
                // Control, a non-elevated process usually reports false here even for an
                // administrator account.
                _elevatedPrivileges = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }

            // Connection fields are loaded first and the check-in settings second.
            // CheckInConfigSettings ends by clearing CheckInConfigChanged, so no setter call may
            // follow it that would raise that flag again.
            SetConnectionProperties();
            CheckInConfigSettings();
            // Import is the default action, so it wins in IEExecute unless it is unchecked.
            ImportDownloadIsChecked = true;
        }

        /// <summary>
        /// Copies four values from the global connection. It is called from Initialize, after each
        /// successful sign-in in IEExecute, and when a reload message arrives.
        /// </summary>
        private void SetConnectionProperties()
        {
            EnvironmentName = JaltaRix.Globals.AGlobal.Connection.Environment;
            UserName = JaltaRix.Globals.AGlobal.Connection.UserName;
            // DatabaseLocale and AppOwner come from the raw global connection object, while
            // EnvironmentName and UserName come from its Connection wrapper.
            DatabaseLocale = JaltaRix.Globals.AGlobal._gConnection.DBLocale;
            AppOwner = JaltaRix.Globals.AGlobal._gConnection.AppOwner;
        }

        /// <summary>
        /// The setters raise CheckInConfigChanged, so it is reset after loading. Otherwise every
        /// Save would rewrite the check-in keys.
        /// </summary>
        private void CheckInConfigSettings()
        {
            DisplayAttention = JaltaRix.Globals.AGlobal.FieldVisibleAttention;
            DisplayLastResponseDate = JaltaRix.Globals.AGlobal.FieldVisibleLastResponseDate;
            DisplayReference = JaltaRix.Globals.AGlobal.FieldVisibleReference;
            DisplayResponsiblePerson = JaltaRix.Globals.AGlobal.FieldVisibleResponsiblePerson;
            DisplayArchiveNo = JaltaRix.Globals.AGlobal.FieldVisibleArchiveNo;
            DisplayArchiveStatus = JaltaRix.Globals.AGlobal.FieldVisibleArchiveStatus;
            SetEmptyLetterDate = JaltaRix.Globals.AGlobal.MailLetterDateEmpty;
            SetEmptyPostType = JaltaRix.Globals.AGlobal.MailPostTypeEmpty;
            SetEmptySenderReceiver = JaltaRix.Globals.AGlobal.MailSenderReceiverEmpty;
            SetSecurityClassVisible = JaltaRix.Globals.AGlobal.SecurityClassEnabled;
            CheckInConfigChanged = false;
        }

        /// <summary>
        /// Writes the three Configuration values and the inbox depth on every qualifying call. The
        /// ten check-in values are written only when CheckInConfigChanged is set.
        /// </summary>
        public override void Save()
        {
            // Nothing is written before Initialize has loaded the values, or when no setter has
            // changed anything.
            if (!IsInitialized || !IsUpdated)
            {
                return;
            }

            // These three values are written whenever any setter marked the page updated, even if
            // only an unrelated property changed.
            Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser(
                                                     "Configuration",
                                                     "Impersonate",
                                                     EnableImpersonation
                                                     );

            Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser(
                                                    "Configuration",
                                                    "NetUserName",
                                                    NetUserName
                                                    );

            Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser(
                                                    "Configuration",
                                                    "NetUserDomain",
                                                    NetUserDomain
                                                    );

            // When the value is missing, the key is created directly under Solutions\SyncFolders
            // and written there. Otherwise the helper writes it.
            if (string.IsNullOrEmpty(Welralin.Fnd.Library.WelralinRegistry.ReadCurrentUser("SyncFolders", "InboxLevels")))
            {
                // CreateSubKey opens the key when it exists and creates it otherwise, returning it
                // writable either way.
                var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Telbera\Solutions\SyncFolders", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                // A string argument is stored as a registry string value, so the depth is kept as
                // text such as "3".
                key.SetValue("InboxLevels", MaxLevels);
            }
            else
            {
                Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser(
                                                     "SyncFolders",
                                                     "InboxLevels",
                                                     MaxLevels
                                                     );
            }

            // The check-in keys are written only when one of those settings changed. The key is
            // created first so that the writes have a target.
            if (CheckInConfigChanged)
            {
                // OpenSubKey with writable true returns null when the key is missing, and only
                // that case creates it; the opened key itself is not kept.
                if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Telbera\CustomSettings\CheckInDialog", true) == null)
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Telbera\CustomSettings\CheckInDialog", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                // All ten writes use the same subkey and options. Each registry value name matches
                // the global field that CheckInConfigSettings reads, so a restart loads what was
                // saved here.
                Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser(
                                                     "CustomSettings\\CheckInDialog",
                                                     "FieldVisibleAttention",
                                                     DisplayAttention,
                                                     caseSensitiveSearch: false,
                                                     path: ""
                                                     );

                Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser(
                                                     "CustomSettings\\CheckInDialog",
                                                     "FieldVisibleLastResponseDate",
                                                     DisplayLastResponseDate,
                                                     caseSensitiveSearch: false,
                                                     path: ""
                                                     );

                Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser(
                                                     "CustomSettings\\CheckInDialog",
                                                     "FieldVisibleReference",
                                                     DisplayReference,
                                                     caseSensitiveSearch: false,
                                                     path: ""
                                                     );

                Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser(
                                                     "CustomSettings\\CheckInDialog",
                                                     "FieldVisibleResponsiblePerson",
                                                     DisplayResponsiblePerson,
                                                     caseSensitiveSearch: false,
                                                     path: ""
                                                     );

                Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser(
                                                     "CustomSettings\\CheckInDialog",
                                                     "FieldVisibleArchiveNo",
                                                     DisplayArchiveNo,
                                                     caseSensitiveSearch: false,
                                                     path: ""
                                                     );

                Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser(
                                                     "CustomSettings\\CheckInDialog",
                                                     "FieldVisibleArchiveStatus",
                                                     DisplayArchiveStatus,
                                                     caseSensitiveSearch: false,
                                                     path: ""
                                                     );

                Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser(
                                                     "CustomSettings\\CheckInDialog",
                                                     "MailLetterDateEmpty",
                                                     SetEmptyLetterDate,
                                                     caseSensitiveSearch: false,
                                                     path: ""
                                                     );

                Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser(
                                                     "CustomSettings\\CheckInDialog",
                                                     "MailPostTypeEmpty",
                                                     SetEmptyPostType,
                                                     caseSensitiveSearch: false,
                                                     path: ""
                                                     );

                Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser(
                                                     "CustomSettings\\CheckInDialog",
                                                     "MailSenderReceiverEmpty",
                                                     SetEmptySenderReceiver,
                                                     caseSensitiveSearch: false,
                                                     path: ""
                                                     );

                Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser(
                                                     "CustomSettings\\CheckInDialog",
                                                     "SecurityClassEnabled",
                                                     SetSecurityClassVisible,
                                                     caseSensitiveSearch: false,
                                                     path: ""
                                                     );
                // The same values are copied into the globals so the current session uses them
                // without reading the registry again.
                JaltaRix.Globals.AGlobal.FieldVisibleAttention = DisplayAttention;
                JaltaRix.Globals.AGlobal.FieldVisibleLastResponseDate = DisplayLastResponseDate;
                JaltaRix.Globals.AGlobal.FieldVisibleReference = DisplayReference;
                JaltaRix.Globals.AGlobal.FieldVisibleResponsiblePerson = DisplayResponsiblePerson;
                JaltaRix.Globals.AGlobal.FieldVisibleArchiveNo = DisplayArchiveNo;
                JaltaRix.Globals.AGlobal.FieldVisibleArchiveStatus = DisplayArchiveStatus;
                JaltaRix.Globals.AGlobal.MailLetterDateEmpty = SetEmptyLetterDate;
                JaltaRix.Globals.AGlobal.MailPostTypeEmpty = SetEmptyPostType;
                JaltaRix.Globals.AGlobal.MailSenderReceiverEmpty = SetEmptySenderReceiver;
                JaltaRix.Globals.AGlobal.SecurityClassEnabled = SetSecurityClassVisible;
            }
        }

        /// <summary>
        /// Each dialog command opens its window modally; ShowDialog blocks until the window closes,
        /// and no result is read.
        /// </summary>
        private void OpenAdminPasswordWindow()
        {
            var form = new AdminPasswordWindow();
            form.ShowDialog();
        }

        /// <summary>
        /// Modal profile-saving dialog; its result is ignored.
        /// </summary>
        private void OpenSaveProfileWindow()
        {
            var form = new SaveProfileWindow();
            form.ShowDialog();
        }

        /// <summary>
        /// Modal query dialog; its result is ignored.
        /// </summary>
        private void OpenSqlWindow()
        {
            var form = new QueryExecutionWindow();
            form.ShowDialog();
        }

        /// <summary>
        /// Modal script dialog; its result is ignored.
        /// </summary>
        private void OpenScriptExecutionWindow()
        {
            var form = new ScriptExecutionWindow();
            form.ShowDialog();
        }

        /// <summary>
        /// Updates WorkingDirectoryText only when the dialog returns OK with a non-blank path. Any
        /// exception is logged and not rethrown, so the folder keeps its old value.
        /// </summary>
        private void LeftClick()
        {
            try
            {
                using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
                {
                    // The && stops evaluation after a non-OK result, so a cancelled dialog leaves
                    // WorkingDirectoryText untouched.
                    if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
                    {
                        WorkingDirectoryText = folderBrowserDialog.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are written only to the trace log; the user sees no message.
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("An exception occurred: " + ex, Welralin.Fnd.Base.WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Signs in, refreshes the connection values and then runs exactly one operation. Every
        /// exception from the operations ends here and is only logged.
        /// </summary>
        private void IEExecute()
        {
            try
            {
                // A new data-access object for every run means every run signs in again.
                _da = new JaltaRix.DataAccess();
                // This is set before LogOn so that the sign-in dialog limit applies to this
                // attempt.
                JaltaRix.DataAccess.CountLoginDlgPopup = 1;
                // A missing working directory or a failed sign-in stops the run before any archive
                // or file work.
                if (!System.IO.Directory.Exists(WorkingDirectoryText) || (_da.LogOn(true) == false))
                {
                    // The same warning appears for a missing folder and for a failed sign-in. When
                    // the folder is missing, || short-circuits and LogOn is never called.
                    WelralinFndWPF.Controls.WelralinDialog.ShowMessage(Selrador.OfficeAutomationCore.Properties.Resources.msgConnectionstatusFAIL,
                                                        caption: "Output message",
                                                        buttons: System.Windows.MessageBoxButton.OK,
                                                        icon: WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Warning);

                    return;
                }
                // Taken after LogOn so that the operations below use the connection established by
                // this sign-in.
                _connection = JaltaRix.Globals.AGlobal._gDbAccess;

                // Reloaded after sign-in because the sign-in may have switched the environment or
                // user that the page displays.
                SetConnectionProperties();

                #region EDM Functionalities
                // Only the first checked option runs, in this order: import, refresh, export,
                // validate.
                if (ImportDownloadIsChecked)
                {
                    // Writes one template file per archive record into the working folder.
                    DownloadDocuments();
                }
                else if (RefreshXmlIsChecked)
                {
                    // Starts the refresh chain for the local files.
                    RefreshXmlForDocuments();
                }
                else if (ExportUploadIsChecked)
                {
                    // Checks the local files into the archive.
                    UploadDocuments();
                }
                else if (ValidateIsChecked)
                {
                    // dirLocation is filled only by a refresh or upload run in this session.
                    // Validation works on the folders that run set up.
                    if (string.IsNullOrEmpty(dirLocation))
                    {
                        // Shown when neither refresh nor upload has set dirLocation in this
                        // instance.
                        WelralinFndWPF.Controls.WelralinDialog.ShowMessage("Run refresh first",
                                         caption: "Error",
                                         buttons: System.Windows.MessageBoxButton.OK,
                                         icon: WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Warning);
                        return;
                    }
                    // Copies the current files and test-opens each copy in Word.
                    OpenAndCloseDocuments();
                }
                #endregion

            }
            catch (Exception ex)
            {
                // Exceptions from any operation, including COM errors from Word, are logged here
                // and not shown to the user.
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("An exception occurred: " + ex, Welralin.Fnd.Base.WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Parses the working folder, matches each file to an archive template, and then checks
        /// matched files in as new revisions. Unmatched files are created as new archive documents
        /// when their class, format and language exist. All outcomes are collected into one report
        /// shown at the end.
        /// </summary>
        private void UploadDocuments()
        {
            // The notification starts with a two-second timeout. Unlike download, this method
            // neither updates its progress nor closes it.
            int durationProgress = 2000;
            _notification = new WelralinFndWPF.Notifications.Notification("EDM Upload Files Progress", "", "");
            _notification.Show(-1);
            _notification.Timeout = durationProgress;

            // Two separate counters give the report two numbered sections: one for files checked
            // in as new revisions and one for new documents.
            var recordDocumentIndex = 0;
            var updateDocumentIndex = 0;
            List<string> strReport = new List<string>();
            // dirLocation is rebuilt from the current folder on each run, so validation later uses
            // the folder of the most recent upload or refresh.
            dirLocation = string.Empty;
            // The list is cleared first so that files left from an earlier run are not created
            // twice.
            notExistingInEDM.Clear();

            // Adds a trailing backslash when missing, because GetDocumentList cuts the folder off
            // file names by the length of this string.
            if (!WorkingDirectoryText.EndsWith(@"\"))
            {
                dirLocation = WorkingDirectoryText + @"\";
            }
            else
            {
                dirLocation = WorkingDirectoryText;
            }
            // Header line of the report, stamped with the local time when the run starts.
            strReport.Add("EDM File Upload initiated! --- " + DateTime.Now.ToString() + Environment.NewLine + Environment.NewLine);
            List<LocalDocument> documentList = GetDocumentList(dirLocation);
            // An empty folder ends the run here, after GetDocumentList has shown its warning; no
            // report window is opened.
            if (documentList.Count < 1)
                return;
            // Besides returning the matched files, this call fills the static notExistingInEDM
            // list that the second loop below reads.
            preparedDocuments = PrepareDocument(_connection, documentList);
            if (preparedDocuments.Count() > 0)
            {
                for (int i = 0; i < preparedDocuments.Count; i++)
                {
                    // Counts from 1, giving the number shown at the start of each report line.
                    updateDocumentIndex++;
                    Welralin.Fnd.Base.WelralinDocumentInfo docInfo = preparedDocuments[i];
                    // The new revision is derived from the latest revision found in the archive
                    // for this template.
                    string newRevision = JaltaRix.Helpers.NewDocumentRevisionHelper.CreateNewRevisionFrom(docInfo.Rev);
                    // Built from the Rev column, the latest revision that PrepareDocument read
                    // from the archive for this file.
                    string reportRecord = string.Empty;
                    bool needsNewRev = false;
                    // docInfo is passed by ref, so the call may replace it; the report lines read
                    // No, Class and FormatSize only after it returns. The needsNewRev output is
                    // not read.
                    if (_da.CheckinNewRevisionFile(ref docInfo, newRevision, "Edm Update", out needsNewRev, "", false, false))
                    {
                        // The index is joined into the format string before formatting. For
                        // example, index 2, number "100", class "A", format "B" and revision "R"
                        // give "2. Successfully uploaded document 100-A-B with new revision R".
                        reportRecord = string.Format(updateDocumentIndex.ToString() + ". Successfully uploaded document {0}-{1}-{2} with new revision {3}", docInfo.No, docInfo.Class, docInfo.FormatSize, newRevision + Environment.NewLine);
                        strReport.Add(reportRecord);
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(reportRecord, Welralin.Fnd.Base.WELRALINTraceStatus.Information);
                    }
                    else
                    {
                        // Same layout as the success line, logged at error level.
                        reportRecord = string.Format(updateDocumentIndex.ToString() + ". Failed to upload document {0}-{1}-{2} with new revision {3}", docInfo.No, docInfo.Class, docInfo.FormatSize, newRevision + Environment.NewLine);
                        strReport.Add(reportRecord);
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(reportRecord, Welralin.Fnd.Base.WELRALINTraceStatus.Error);
                    }
                }
            }
            // Files with no archive template are created only when basic data for their class,
            // format and language exists. Otherwise they are reported and skipped.
            if (notExistingInEDM.Count() > 0)
            {
                // The reference data is loaded once and reused for every unmatched file.
                ClassFormatLanguage classFormatLanguage = Methods.GetDBClassFormatLanguageForNewEntry(_connection);
                foreach (Welralin.Fnd.Base.WelralinDocumentInfo docInfo in notExistingInEDM)
                {
                    string reportRecord = string.Empty;
                    recordDocumentIndex++;
                    // Files whose class, format and language are missing from the reference data
                    // are reported and skipped; no check-in is attempted for them.
                    if (!Methods.CheckClassFormatLanguageForNewEntry(docInfo, classFormatLanguage))
                    {
                        reportRecord = string.Format(recordDocumentIndex.ToString() + ". Basic data for document class {0}, format {1} and language {2} does not exist!", docInfo.Class, docInfo.FormatSize, docInfo.Language + Environment.NewLine);
                        strReport.Add(reportRecord + Environment.NewLine);
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(reportRecord, Welralin.Fnd.Base.WELRALINTraceStatus.Error);
                        continue;
                    }

                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Attempting to create new EDM entry!", Welralin.Fnd.Base.WELRALINTraceStatus.Information);
                    // New documents are checked in as "PRELIMINARY". The archive template entry is
                    // created only after the check-in succeeds.
                    if (_da.CreateAndCheckInDocument(docInfo, "PRELIMINARY", string.Empty, out bool needsNewRev, false, false))
                    {
                        // The report gets a line only for the check-in. The outcome of the archive
                        // entry creation below goes only to the trace log.
                        reportRecord = string.Format(recordDocumentIndex.ToString() + ". Document {0} {1} {2} {3} {4} {5} checked in and created!", docInfo.Class, docInfo.FormatSize, docInfo.No, docInfo.Sheet, docInfo.Language, docInfo.Title + Environment.NewLine);
                        strReport.Add(reportRecord + Environment.NewLine);
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(reportRecord, Welralin.Fnd.Base.WELRALINTraceStatus.Information);
                        // Runs only after a successful check-in. On failure, the last error
                        // message of the connection's data access goes to the trace log.
                        if (Methods.CreateEDMEntry(docInfo, _connection))
                            Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(string.Format("EDM Entry for document {0} {1} {2} created", docInfo.Class, docInfo.FormatSize, docInfo.Title), Welralin.Fnd.Base.WELRALINTraceStatus.Information);
                        else
                            Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(string.Format("EDM Entry for document {0} {1} {2} creation failed: {3}", docInfo.Class, docInfo.FormatSize, docInfo.Title, _connection.DataAccess._result.LastErrorMessage), Welralin.Fnd.Base.WELRALINTraceStatus.Error);
                    }
                    else
                    {
                        // Failed check-ins are identified by title only in the report.
                        reportRecord = recordDocumentIndex.ToString() + ". Document " + docInfo.Title + " failed to checked in and be created!" + Environment.NewLine;
                        strReport.Add(reportRecord + Environment.NewLine);
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(reportRecord, Welralin.Fnd.Base.WELRALINTraceStatus.Error);
                    }
                }
            }

            // The report lines are joined without separators; each line already ends with its own
            // newline.
            StringBuilder strRep = new StringBuilder();
            foreach (var str in strReport)
            {
                strRep.Append(str);
            }
            // The report is shown modally even when both loops had nothing to do, in which case it
            // holds only the header.
            ReportEDMViewModel ctx = new ReportEDMViewModel();

            ctx.ReportDetails = strRep.ToString();
            var _reportEDMView = new ReportEDM(ctx);
            ctx.ReportEDMView = _reportEDMView;
            _reportEDMView.ShowDialog();
        }

        /// <summary>
        /// Fetches the archive records, strips characters that are illegal in paths and file names
        /// from each title, and writes each template as Class--Format--Language--Title.DOCX in the
        /// working folder. Progress is updated after each file, and a report is shown at the end.
        /// </summary>
        private void DownloadDocuments()
        {
            // The initial timeout is twenty seconds; it is raised again inside the loop and before
            // closing.
            int durationProgress = 20000;
            _notification = new WelralinFndWPF.Notifications.Notification("EDM Download Files Progress", "", "");
            _notification.Show(-1);
            _notification.Timeout = durationProgress;
            int index = 0;
            List<string> strReport = new List<string>();
            strReport.Add("EDM File download initiated! --- " + DateTime.Now.ToString() + Environment.NewLine + Environment.NewLine);
            // Every archive record is downloaded; there is no filtering by class or language here.
            List<EDMFile> eDMFiles = Methods.GetEDMRecords(_connection);
            List<EDMFile> FilteredEDMFiles = new List<EDMFile>();
            // Both the invalid path characters and the invalid file-name characters are stripped
            // from archive titles. Regex.Escape keeps characters such as "\" literal inside the
            // character class.
            string regexSearchIllegalChars = new string(System.IO.Path.GetInvalidPathChars()) + new string(System.IO.Path.GetInvalidFileNameChars());
            // Example: the title "a/b:c" becomes "abc", because "/" and ":" are invalid file-name
            // characters on Windows.
            var regSearchIllegalChars = new System.Text.RegularExpressions.Regex(string.Format("[{0}]", System.Text.RegularExpressions.Regex.Escape(regexSearchIllegalChars)));
            // Copies are made so that renaming the title and format below leaves the records
            // returned by GetEDMRecords unchanged.
            foreach (var file in eDMFiles)
            {
                // Only the title is cleaned; class, format and language go into the file name as
                // they are, apart from the "*" format handled below.
                string localTitle = regSearchIllegalChars.Replace(file.Title, "");
                FilteredEDMFiles.Add(new EDMFile() { Class = file.Class, Format = file.Format, Language = file.Language, Number = file.Number, Title = localTitle });
            }
            foreach (var file in FilteredEDMFiles)
            {
                // Counts from 1, so the progress and the report numbering match the position of
                // the file.
                index++;
                // A failure on one template is written to the report and the loop goes on with the
                // next one.
                try
                {
                    // The template is looked up by class and number; the title and language play
                    // no part in the lookup.
                    Template template = Methods.GetTemplate(_connection, file.Class, file.Number);
                    // "*" is not allowed in file names, so it is written as "CHRSTARSYMBOL".
                    // GetDocumentList turns it back into "*".
                    if (file.Format == "*")
                    {
                        file.Format = "CHRSTARSYMBOL";
                    }
                    // The template bytes are wrapped in a memory stream so that they can be copied
                    // into the new file.
                    System.IO.Stream templateMemoryStream = new System.IO.MemoryStream(template.FileData);
                    // Create a file to write to.
                    if (System.IO.File.Exists(System.IO.Path.GetFullPath(WorkingDirectoryText) + @"\" + file.Class + "--" + file.Format + "--" + file.Language + "--" + file.Title + ".DOCX"))
                    {
                        // Only one " copy" suffix is tried. When "Title copy" also exists,
                        // File.Create below overwrites it.
                        file.Title = file.Title + " copy";
                    }
                    // Produces exactly the Class--Format--Language--Title layout that
                    // GetDocumentList parses. Example: class "A", format "B", language "EN" and
                    // title "T" give "A--B--EN--T.DOCX".
                    using (System.IO.FileStream fs = System.IO.File.Create(System.IO.Path.GetFullPath(WorkingDirectoryText) + @"\" + file.Class + "--" + file.Format + "--" + file.Language + "--" + file.Title + ".DOCX"))
                    {
                        templateMemoryStream.CopyTo(fs);
                        strReport.Add(index.ToString() + ". " + System.IO.Path.GetFullPath(WorkingDirectoryText) + @"\" + file.Class + "--" + file.Format + "--" + file.Language + "--" + file.Title + ".docx copied from EDM!" + Environment.NewLine);
                    }
                }
                catch (Exception e)
                {
                    // A failure is reported with the exception message, and the loop carries on
                    // with the next file.
                    strReport.Add(index.ToString() + ". ERROR " + file.Class + " " + file.Format + " " + file.Language + " failed to copy. >>>> " + Environment.NewLine + "<< " + e.Message + " >>" + Environment.NewLine);
                }

                // Integer percentage, for example 3 of 7 files gives 300 / 7 = 42. Each file also
                // adds 10 seconds to the notification timeout so it stays open during long runs.
                _notification.ProgressInfo.Progress = (100 * index) / eDMFiles.Count;
                // The same integer percentage appears as text, for example 42% after 3 of 7 files.
                _notification.StatusMessage = ((100 * index) / eDMFiles.Count).ToString() + "%";
                _notification.Timeout = _notification.Timeout +10000;
            }
            // The final status is set to 100% directly, because the loop's integer division may
            // leave a lower value.
            _notification.StatusMessage = 100.ToString() + "%";
            StringBuilder strRep = new StringBuilder();

            foreach (var str in strReport)
            {
                strRep.Append(str);
            }
            // The timeout is raised once more and the notification is closed immediately
            // afterwards.
            _notification.Timeout = _notification.Timeout +50000;
            _notification.Close();
            // The report is shown modally with one line per file, whether it was copied or failed.
            ReportEDMViewModel ctx = new ReportEDMViewModel();

            ctx.ReportDetails = strRep.ToString();
            var _reportEDMView = new ReportEDM(ctx);
            ctx.ReportEDMView = _reportEDMView;
            _reportEDMView.ShowDialog();
        }

        /// <summary>
        /// Splits each top-level .docx name on "--" into class, format, language and title. When
        /// the title offsets cannot be computed, it falls back to a title built from the first
        /// three parts. A folder without .docx files shows a warning and returns an empty list.
        /// </summary>
        private List<LocalDocument> GetDocumentList(string dirLocation)
        {
            /* select .DOCX */
            var files = System.IO.Directory.GetFiles(dirLocation, "*.docx", System.IO.SearchOption.TopDirectoryOnly);
            // The list is created before the empty check so that callers always receive a list,
            // never null.
            var documentList = new List<LocalDocument>();
            // An empty folder shows a warning and returns an empty list. Callers treat a count
            // below one as the signal to stop.
            if (files.Count() == 0)
            {
                WelralinFndWPF.Controls.WelralinDialog.ShowMessage(Selrador.OfficeAutomationCore.Properties.Resources.msgNotemplatesfoundinselecteddirectory,
                                         icon: WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Warning);
                return documentList;
            }
            // Files are taken in the order Directory.GetFiles returns them; no sorting is applied.
            foreach (string fileName in files)
            {
                // Files starting with "~$" are the owner-lock files Word creates while a document
                // is open. They are not templates.
                if (!System.IO.Path.GetFileName(fileName).StartsWith("~$"))
                {
                    // The two offsets are computed inside the try because names with fewer than
                    // four parts make Substring throw, which sends the file to the fallback below.
                    int startOfTitle;
                    int lengthOfTitle;
                    try
                    {
                        // The title starts after the folder prefix, the class, format and language
                        // parts and the three "--" separators (6 characters). Example: folder
                        // "C:\T\" (5) and file "A--B--EN--Title.DOCX" give 5 + 1 + 1 + 2 + 6 = 15.
                        startOfTitle = dirLocation.Count() + fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[0].Count() + fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[1].Count() + fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[2].Count() + 6;
                        // Five characters are dropped for ".DOCX". In the example the full path is
                        // 25 long, so 25 - 15 - 5 = 5 and the title is "Title".
                        lengthOfTitle = fileName.Count() - startOfTitle - 5;
                        // Download writes the "*" format as "CHRSTARSYMBOL" because "*" cannot
                        // appear in a file name. It is mapped back to "*" here so the lookup
                        // matches the archive record.
                        if (fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[1] == "CHRSTARSYMBOL")
                        {
                            // The language is the third part cut at its first ".", so "EN" stays
                            // "EN". The extension is the last four characters in upper case, for
                            // example "DOCX".
                            documentList.Add(new LocalDocument()
                            {
                                Class = fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[0],
                                Format = "*",
                                Language = fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[2].Split(new string[] { "." }, StringSplitOptions.None)[0],
                                Title = fileName.Substring(startOfTitle, lengthOfTitle),
                                FullName = fileName,
                                FileName = fileName.Substring(dirLocation.Count()),
                                Extension = fileName.Substring(fileName.Count() - 4).ToUpper()
                            }
                            );
                        }
                        else
                        {
                            // Same mapping as above, with the format taken from the file name as
                            // it stands.
                            documentList.Add(new LocalDocument()
                            {
                                Class = fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[0],
                                Format = fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[1],
                                Language = fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[2].Split(new string[] { "." }, StringSplitOptions.None)[0],
                                Title = fileName.Substring(startOfTitle, lengthOfTitle),
                                FullName = fileName,
                                FileName = fileName.Substring(dirLocation.Count()),
                                Extension = fileName.Substring(fileName.Count() - 4).ToUpper()
                            }
                                );
                        }
                    }
                    catch
                    {
                        // Example: "A--B--EN.docx" has only three parts, so the title start lies
                        // beyond the end and Substring throws. Here language becomes "EN" and
                        // title "A--B--EN". A name with fewer than three parts throws again here,
                        // and that exception leaves GetDocumentList.
                        documentList.Add(new LocalDocument()
                        {
                            Class = fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[0],
                            Format = fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[1],
                            Language = fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[2].Split(new string[] { "." }, StringSplitOptions.None)[0],
                            Title = fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[0] + "--" +
                                                                                                     fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[1] + "--" +
                                                                                                     fileName.Substring(dirLocation.Count()).Split(new string[] { "--" }, StringSplitOptions.None)[2].Split(new string[] { "." }, StringSplitOptions.None)[0],
                            FullName = fileName,
                            FileName = fileName.Substring(dirLocation.Count()),
                            Extension = fileName.Substring(fileName.Count() - 4).ToUpper()
                        }
                        );
                    }

                }
            }
            // Entries that failed in both branches are absent, because the exception has already
            // left the method.
            return documentList;
        }

        /// <summary>
        /// Parses the working folder, prepares records without an archive lookup, resets the work
        /// folders and starts the refresh chain at the first document. Word's active window is
        /// minimised first.
        /// </summary>
        private void RefreshXmlForDocuments()
        {
            // Reset before the chain starts, because WordDocument_Close counts onward from this
            // value.
            _count = 0;
            int durationProgress = 2000;
            _notification = new WelralinFndWPF.Notifications.Notification("EDM Refresh XML Progress", "", "");
            _notification.Show(-1);
            _notification.Timeout = durationProgress;
            List<string> strReport = new List<string>();
            dirLocation = string.Empty;
            // Cleared here as well, although the offline PrepareDocument overload used below never
            // adds to the list.
            notExistingInEDM.Clear();
            // The trailing backslash is needed because GetDocumentList cuts file names at the
            // folder string's length.
            if (!WorkingDirectoryText.EndsWith(@"\"))
            {
                dirLocation = WorkingDirectoryText + @"\";
            }
            else
            {
                dirLocation = WorkingDirectoryText;
            }
            strReport.Add("EDM XML Refresh initiated! --- " + DateTime.Now.ToString() + Environment.NewLine + Environment.NewLine);
            var documentList = GetDocumentList(dirLocation);
            // An empty folder ends the run after GetDocumentList's warning, before Word or the
            // work folders are touched.
            if (documentList.Count < 1)
                return;
            int index = 1;

            foreach (var doc in documentList)
            {

                // Post-increment numbers the entries from 1, 2, 3 and so on.
                strReport.Add((index++) + ". " + doc.Class + " " + doc.Format + " " + doc.Language + " " + doc.Title + Environment.NewLine);
            }
            // This overload does no archive lookup. Every local template is refreshed, whether or
            // not it exists in the archive.
            preparedDocuments = PrepareDocument(documentList);
            if (preparedDocuments.Count() > 0)
            {
                // This runs only when at least one file matched a template. Refreshing then
                // proceeds one file at a time: RefreshDocument(0) starts the first, and
                // WordDocument_Close raises _count and starts the next, so _count must be reset to
                // zero before the chain begins.
                if (_app.Documents.Count == 1)
                    _app.Documents.Application.ActiveDocument.Saved = false;
                // Uses Word's active document; when no document is open, this raises a COM error
                // that IEExecute's handler logs.
                _app.Documents.Application.ActiveDocument.ActiveWindow.WindowState = Microsoft.Office.Interop.Word.WdWindowState.wdWindowStateMinimize;
                try
                {
                    // A failure while resetting the work folders is only logged, and the refresh
                    // chain still starts.
                    CreateAndClearWorkDirectories();
                }
                catch (Exception ex)
                {
                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message, Welralin.Fnd.Base.WELRALINTraceStatus.Error);
                }

                // The global refresh flag is switched on just before the document chain starts: while it is on, the
                // template builder saves and closes each document it activates.
                JaltaRix.Globals.AGlobal.RefreshXmlMode = true;
                // Starts the chain with the first prepared document; later documents are started
                // one at a time through WordDocument_Close.
                RefreshDocument(0);
            }
        }

        /// <summary>
        /// Each work folder is deleted with its contents and created again, so results from an
        /// earlier run never mix with this one.
        /// </summary>
        private void CreateAndClearWorkDirectories()
        {


            // With dirLocation "C:\T\" this gives "C:\T\RefreshXmlFailed". The work folders sit
            // inside the working folder, but GetDocumentList reads only the top level, so files in
            // them are never picked up as templates.
            failedFolder = System.IO.Path.Combine(dirLocation, "RefreshXmlFailed");
            // Recursive delete removes the folder with all its contents before it is created
            // again.
            if (System.IO.Directory.Exists(failedFolder))
                System.IO.Directory.Delete(failedFolder, true);
            System.IO.Directory.CreateDirectory(failedFolder);

            // Validation reuses this path when it is set.
            validatedFolder = System.IO.Path.Combine(dirLocation, "ValidatedAfterRefresh");
            if (System.IO.Directory.Exists(validatedFolder))
                System.IO.Directory.Delete(validatedFolder, true);
            System.IO.Directory.CreateDirectory(validatedFolder);

            // Validation moves files that fail to open into this folder.
            corruptFolder = System.IO.Path.Combine(dirLocation, "CorruptAfterRefresh");
            if (System.IO.Directory.Exists(corruptFolder))
                System.IO.Directory.Delete(corruptFolder, true);
            System.IO.Directory.CreateDirectory(corruptFolder);
        }

        /// <summary>
        /// Each call advances the chain by one index and starts the next document. This method
        /// itself does no bounds check against preparedDocuments.
        /// </summary>
        private void WordDocument_Close()
        {
            _count++;
            RefreshDocument(_count);
        }

        #endregion Methods

        /// <summary>
        /// Copies the working folder's current top-level files into the validated folder, then
        /// opens and closes each copy in Word. A copy that throws is moved to the corrupt folder
        /// and deleted from the validated one, so only files that opened remain there.
        /// </summary>
        private void OpenAndCloseDocuments()
        {
            // CreateDirectory does nothing if the folder already exists. When no refresh has set
            // validatedFolder, it is derived from dirLocation.
            if (string.IsNullOrEmpty(validatedFolder))
                validatedFolder = System.IO.Path.Combine(dirLocation, "ValidatedAfterRefresh");
            // Creates the folder when it is missing and leaves it unchanged when it exists.
            System.IO.Directory.CreateDirectory(validatedFolder);
            // Read again from dirLocation, so validation checks the files as they are now, not the
            // list the refresh used.
            var refreshedDocumentList = GetDocumentList(dirLocation);
            string sourcePath = string.Empty;
            foreach (var doc in refreshedDocumentList)
            {
                // sourcePath holds the destination of each copy, keeping the original file name
                // inside the validated folder.
                sourcePath = System.IO.Path.Combine(validatedFolder, doc.FileName);
                // File.Copy overwrites a file that is already in the validated folder.
                System.IO.File.Copy(doc.FullName, sourcePath, true);
            }

            // GetDocumentList measures the prefix length from the folder string, so the trailing
            // backslash is required.
            if (!validatedFolder.EndsWith(@"\"))
            {
                // Needed before the call below; Path.Combine above works with or without the
                // backslash.
                validatedFolder += @"\";
            }
            // The offline overload is used, so no database query runs for the validated copies.
            var validatedDocumentList = PrepareDocument(GetDocumentList(validatedFolder));
            // Counts from 1 for the trace log only.
            int i = 1;
            foreach (var doc in validatedDocumentList)
            {
                try
                {
                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(string.Format("Trying to open document #{0}, {1} after refresh: ", i++, doc.LocalFileName), Welralin.Fnd.Base.WELRALINTraceStatus.Information);
                    // Opens the copy by its full path in the shared Word instance, so a file that
                    // fails to open throws into the catch below.
                    var _document = _app.Documents.Open(doc.FullFileName);
                    // The document is marked as saved so Close does not ask to save it.
                    _applicationObject.SetDocumentUpdated("1");
                    _document.Saved = true;
                    // Blocks this thread for half a second per file; for example, 40 files add at
                    // least 20 seconds in total.
                    System.Threading.Thread.Sleep(500);
                    _document.Close();
                }
                catch (Exception ex)
                {
                    // Recreated in case the folder is missing, for example when no refresh set it
                    // up.
                    System.IO.Directory.CreateDirectory(corruptFolder);
                    var destinationPath = System.IO.Path.Combine(corruptFolder, doc.LocalFileName);
                    // File.Copy here has no overwrite flag, so a file of the same name already in
                    // that folder throws from inside this catch block.
                    System.IO.File.Copy(doc.FullFileName, destinationPath);
                    // Removes the failed copy from the validated folder after it has been moved
                    // into the corrupt folder.
                    System.IO.File.Delete(doc.FullFileName);
                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(string.Format("Error opening refreshed document {0}: {1}", doc.LocalFileName, ex.Message), Welralin.Fnd.Base.WELRALINTraceStatus.Error);
                }
            }
        }

        #region DocumentInfo

        /// <summary>
        /// Offline overload: maps each local file to a record with class, format, language, title
        /// and location, but without number, sheet or revision. Files starting with "~$" are
        /// filtered again here.
        /// </summary>
        public static List<Welralin.Fnd.Base.WelralinDocumentInfo> PrepareDocument(List<LocalDocument> documentList)
        {
            List<Welralin.Fnd.Base.WelralinDocumentInfo> preparedDocuments = new List<Welralin.Fnd.Base.WelralinDocumentInfo>();
            foreach (LocalDocument doc in documentList)
            {
                if (!doc.FileName.StartsWith("~$"))
                {
                    // LocalPath is the file's folder and LocalFileName its bare name, so a caller
                    // can rebuild the full path from the two.
                    preparedDocuments.Add(new Welralin.Fnd.Base.WelralinDocumentInfo()
                    {
                        Class = doc.Class,
                        FormatSize = doc.Format,
                        LocalPath = System.IO.Path.GetDirectoryName(doc.FullName),
                        LocalFileName = doc.FileName,
                        FileExt = doc.Extension,
                        Type = "ORIGINAL",
                        Language = doc.Language,
                        Title = doc.Title
                    }
                    );
                }
            }
            return preparedDocuments;
        }

        /// <summary>
        /// Each file is matched by class, format and language to an archive template and its latest
        /// Doc_Issue (highest objversion). Only the first returned row is used. Files with no
        /// match, or with a null result, go to the static notExistingInEDM list instead.
        /// </summary>
        public static List<Welralin.Fnd.Base.WelralinDocumentInfo> PrepareDocument(Welralin.Fnd.DataAccess.WelralinDataAccess connection, List<LocalDocument> documentList)
        {
            // Each call builds a new result list, while unmatched files build up in the shared
            // static list until a caller clears it.
            List<Welralin.Fnd.Base.WelralinDocumentInfo> preparedDocuments = new List<Welralin.Fnd.Base.WelralinDocumentInfo>();
            foreach (var doc in documentList)
            {
                // The owner name comes from the global connection, not from the connection
                // parameter, and it qualifies every table and package name in the query.
                string AppOwner = JaltaRix.Globals.AGlobal._gConnection.AppOwner;
                if (!doc.FileName.StartsWith("~$"))
                {
                    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                    // Column order matters: 0 is the sheet, 1 the latest revision, 2 the archive
                    // title and 3 the document number, read below through ItemArray by position.
                    stringBuilder.AppendFormat("SELECT EFT.doc_sheet, {0}.Doc_Issue_Api.Latest_Revision(DI.doc_class, DI.doc_no, DI.doc_sheet), DI.title, EFT.doc_no  ", AppOwner);
                    stringBuilder.AppendFormat("FROM {0}.EDM_FILE_TEMPLATE EFT, {0}.Doc_Issue DI ", AppOwner);
                    // Single quotes are doubled so that names containing a quote stay inside the
                    // SQL literal. Null parts become an empty string.
                    stringBuilder.AppendFormat("WHERE EFT.doc_class = '{0}' ", (doc.Class ?? string.Empty).Replace("'", "''"));
                    stringBuilder.AppendFormat("AND EFT.format_size = '{0}' ", (doc.Format ?? string.Empty).Replace("'", "''"));
                    stringBuilder.AppendFormat("AND EFT.language_code = '{0}' ", (doc.Language ?? string.Empty).Replace("'", "''"));
                    // Joins each template to its documents and keeps only the row whose objversion
                    // is the highest for that document number.
                    stringBuilder.AppendFormat("AND EFT.doc_no = DI.doc_no ");
                    stringBuilder.AppendFormat("AND DI.objversion = (SELECT MAX(DI.objversion) FROM {0}.Doc_Issue DI WHERE DI.doc_no = EFT.doc_no) ", AppOwner);
                    // One query per file, so a folder of 50 files makes 50 round trips.
                    System.Data.DataTable dataTable = connection.RunSQLQuery(stringBuilder.ToString());

                    if (dataTable != null)
                    {
                        if (dataTable.Rows.Count > 0)
                        {
                            // For a match, the title comes from the archive row, not from the file
                            // name, and Rev feeds the new revision in UploadDocuments.
                            preparedDocuments.Add(new Welralin.Fnd.Base.WelralinDocumentInfo()
                            {
                                Class = doc.Class,
                                FormatSize = doc.Format,
                                No = dataTable.Rows[0].ItemArray[3].ToString(),
                                LocalPath = System.IO.Path.GetDirectoryName(doc.FullName),
                                LocalFileName = doc.FileName,
                                FileExt = doc.Extension,
                                Type = "ORIGINAL",
                                Sheet = dataTable.Rows[0].ItemArray[0].ToString(),
                                Language = doc.Language,
                                Rev = dataTable.Rows[0].ItemArray[1].ToString(),
                                Title = dataTable.Rows[0].ItemArray[2].ToString()
                            }
                            );
                        }
                        else
                        {
                            // No matching row: the file is queued as a new document with its local
                            // title and without number or revision.
                            notExistingInEDM.Add(new Welralin.Fnd.Base.WelralinDocumentInfo()
                            {
                                Class = doc.Class,
                                FormatSize = doc.Format,
                                LocalPath = System.IO.Path.GetDirectoryName(doc.FullName),
                                LocalFileName = doc.FileName,
                                FileExt = doc.Extension,
                                Type = "ORIGINAL",
                                Language = doc.Language,
                                Title = doc.Title
                            }
                            );
                        }
                    }
                    else
                    {
                        // A null result is treated like no match and queues the file as a new
                        // document.
                        notExistingInEDM.Add(new Welralin.Fnd.Base.WelralinDocumentInfo()
                        {
                            Class = doc.Class,
                            FormatSize = doc.Format,
                            LocalPath = doc.FullName,
                            LocalFileName = doc.FileName,
                            FileExt = doc.Extension,
                            Type = "ORIGINAL",
                            Language = doc.Language,
                            Title = doc.Title
                        }
                        );
                    }

                }
            }
            // Holds only the matched files; all others are in notExistingInEDM.
            return preparedDocuments;
        }

        #endregion DocumentInfo

        #region Register for messages

        /// <summary>
        /// Called once from Initialize; the two handlers keep the page's connection and sign-in
        /// state in step with the rest of the application.
        /// </summary>
        private void RegisterForMessages()
        {
            // A reload message only re-reads the connection fields.
            _messagesService.Register<ReloadOptionsWindowMessage>(this, OnReloadOptionsWindow);
            // A logon message changes the authorisation state of the page.
            _messagesService.Register<Welralin.GUI.WPF.Messages.LogOnMessage>(this, OnLogon);
        }

        /// <summary>
        /// A new logon resets authorization for this page and marks the environment as signed in.
        /// </summary>
        private void OnLogon(Welralin.GUI.WPF.Messages.LogOnMessage message)
        {
            // Authorisation is withdrawn on every logon, and IsNotAuthorized is raised by hand so
            // that the binding refreshes.
            IsAuthorized = false;
            RaisePropertyChanged(() => IsNotAuthorized);
            // Records that a session to the environment now exists, whether or not the page is
            // authorised.
            IsLoggedInToEnvironment = true;
        }

        /// <summary>
        /// The connection fields are read again after a reload, for example after a switch of
        /// environment.
        /// </summary>
        private void OnReloadOptionsWindow(ReloadOptionsWindowMessage obj)
        {
            // Goes through the setters, so a changed environment or user name after a reload sets
            // IsUpdated.
            SetConnectionProperties();
        }

        #endregion Register for messages
    }
}
