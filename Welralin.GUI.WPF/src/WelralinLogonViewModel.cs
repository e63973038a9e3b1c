/*
 * Backs a WPF logon window that works on the process-wide connection held by WelralinGlobals. It
 * lets the user pick a saved environment or turn edits into one "Custom" environment, then logs
 * on, pings or runs a test query through a WelralinDataAccess built from the bound fields.
 * Selecting an environment copies its stored values into the properties. A later user edit to the
 * owner, URL or sign-on fields creates or reuses the Custom entry and marks it changed, and
 * SaveCustomEnvironment writes that entry under the current user's registry. The
 * _selectingEnvironment and _creatingCustomEnvironment flags stop these two paths from triggering
 * each other. Every data-access action goes through PrepareLogon first, which snapshots the old
 * connection, copies the fields into it and replaces _gDbAccess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Library;
using Welralin.GUI.WPF.Messages;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using WelralinFndWPF.Metadata;
using WelralinFndWPF.Metadata.Validation.Rules;
using WelralinFndWPF.Notifications;
using Microsoft.Win32;

namespace Welralin.GUI.WPF
{
    /// <summary>
    /// View model for the logon view. The view must assign CloseAction before a successful logon,
    /// because PerformLogon invokes it at the end of that path.
    /// </summary>
    public class WelralinLogonViewModel : ViewModelBase
    {
        /// <summary>
        /// application is kept as-is. Null or empty makes the logon toast use the suite caption,
        /// and the value also feeds AutomationServer, which picks the registry root.
        /// </summary>
        public WelralinLogonViewModel(string application = null)
        {
            // Set first: the settings below are loaded from the Automation Server's root for it.
            Application = application;
            // Lists the name of every ADDOIFSVersion member, in enum order, as the choices for
            // SelectedIfsVersion. Because the names are strings, a version only works later if it
            // matches one of them, since Validate and PrepareLogon parse it back with Enum.Parse.
            IfsVersions = new List<string>();
            foreach (ADDOIFSVersion addoifsVersion in Enum.GetValues(typeof(ADDOIFSVersion)))
            {
                IfsVersions.Add(addoifsVersion.ToString());
            }

            // Each editable field gets upper-case string restrictions and a
            // MandatoryValidationRule for base.Validate. Only the username rule carries its own
            // message.
            UsernameMetadata = new WelralinMetadata(new WelralinRestrictions(WelralinRestrictions.DataTypeEnum.STRING, WelralinRestrictions.CasingEnum.UPPER, 0), new MandatoryValidationRule { Message = Properties.Resources.msgUsernameMandatory });
            AppownerMetadata = new WelralinMetadata(new WelralinRestrictions(WelralinRestrictions.DataTypeEnum.STRING, WelralinRestrictions.CasingEnum.UPPER, 0), new MandatoryValidationRule());
            DatabaseUrlMetadata = new WelralinMetadata(new WelralinRestrictions(WelralinRestrictions.DataTypeEnum.STRING, WelralinRestrictions.CasingEnum.UPPER, 0), new MandatoryValidationRule());
            ServerUrlMetadata = new WelralinMetadata(new WelralinRestrictions(WelralinRestrictions.DataTypeEnum.STRING, WelralinRestrictions.CasingEnum.UPPER, 0), new MandatoryValidationRule());

            // The connection lives in the WelralinGlobals singleton. The first window creates it
            // for the current registry root; a later one reloads its settings from that root.
            if (_aGlobal._gConnection == null)
            {
                _aGlobal._gConnection = new WelralinConnection(true, AutomationServer);
                // The database locale is chosen by matching the current UI culture name, for
                // example "en-US", and is set only when the connection is first created.
                _aGlobal._gConnection.DBLocale = _aGlobal._gConnection.MatchDBLocale(System.Threading.Thread.CurrentThread.CurrentUICulture.ToString());
            }
            else
            {
                _aGlobal._gConnection.LoadSettings(AutomationServer);
            }

            // Works on a copy of the connection's environment list. The view can add a blank or
            // Custom entry here without changing the connection's own list; SaveCustomEnvironment
            // adds to that list only after the user confirms.
            Environments = new ObservableCollection<WelralinEnvironment>(_aGlobal._gConnection.Environments);
            // Preselects the environment the connection last used. If no name matches, for example
            // on a first run, a blank environment is added and selected so the code below has an
            // object to read.
            SelectedEnvironment = Environments.FirstOrDefault(e => e.Name == _aGlobal._gConnection.Environment);
            if (SelectedEnvironment == null)
            {
                SelectedEnvironment = new WelralinEnvironment();
                Environments.Add(SelectedEnvironment);
            }

            // Flags are stored as strings. Convert.ToBoolean accepts "True" or "False" in any case
            // and throws on other non-empty text, so the emptiness check runs first.
            if (!string.IsNullOrEmpty(_selectedEnvironment.SingleSignon) && Convert.ToBoolean(_selectedEnvironment.SingleSignon))
            {
                // With single sign-on, no password is read; the remember box is simply shown as
                // checked.
                RememberPassword = true;
            }
            else
            {
                // A stored PasswordHash means the password was remembered. It is decrypted with
                // DataProtection so the password field starts filled.
                string encryptedPassword = SelectedEnvironment.PasswordHash;
                RememberPassword = !string.IsNullOrEmpty(encryptedPassword);
                if (RememberPassword)
                {
                    Password = DataProtection.Unprotect(encryptedPassword);
                }
            }
            if (string.IsNullOrEmpty(_selectedEnvironment.AutomaticLogon))
            {
                AutomaticLogon = false;
            }
            else
            {
                // Reached only when the stored text is non-empty. For example, "true" turns
                // automatic logon on and "False" turns it off.
                AutomaticLogon = _selectedEnvironment != null && Convert.ToBoolean(_selectedEnvironment.AutomaticLogon);
            }
            // Shows the connected label followed by the environment name only when the shared
            // connection is already connected. Otherwise the not-connected text is shown.
            ConnectionStatus = _aGlobal._gConnection.Connected ? $"{Properties.Resources.lblStatusConnected_Text} {SelectedEnvironment.Name}" : Properties.Resources.lblStatusNotConnected_Text;

            // Focuses the first empty credential: the username if it is blank, otherwise the
            // password if it is blank. When both are filled, neither flag is set.
            if (string.IsNullOrEmpty(Username))
            {
                IsUsernameFocused = true;
            }
            else if (string.IsNullOrEmpty(Password))
            {
                IsPasswordFocused = true;
            }
        }

        /// <summary>
        /// Shared singleton. This class reads _gConnection and _gDbAccess from it and replaces
        /// both.
        /// </summary>
        public readonly WelralinGlobals _aGlobal = WelralinGlobals.Instance();

        /// <summary>
        /// Timeout given to toasts that finish normally. Error paths use 5000, 10000 or 3000
        /// instead.
        /// </summary>
        const int ToastTimeout = 2000;
        /// <summary>
        /// Name of the single editable environment. SetCustomEnvironment never adds a second entry
        /// with this name, and SaveCustomEnvironment writes only an environment carrying it.
        /// </summary>
        const string CustomEnvironmentName = "Custom";
        /// <summary>
        /// Registry paths under HKEY_CURRENT_USER. The AIS path is used when AutomationServer is
        /// true, and SaveCustomEnvironment appends the Custom name to form the subkey.
        /// </summary>
        const string EnvRoot = @"Software\Telbera\Environment Configuration";
        const string AISEnvRoot = @"Software\Telbera\Automation Server\Environment Configuration";

        IMessenger _messagesService = Messenger.Instance;

        /// <summary>
        /// Snapshot taken when single sign-on is switched on: the remember and automatic-logon
        /// states plus the credentials. Switching it off restores them while _revertSetting is
        /// true.
        /// </summary>
        private bool _saveRememberPassword;
        private bool _saveAutomaticLogon;
        private bool _revertSetting;
        /// <summary>
        /// True while the SelectedEnvironment setter pushes values into the fields, so
        /// CheckCreateCustomEnvironment ignores those assignments. It starts true so the
        /// constructor's first selection is not treated as a user edit.
        /// </summary>
        private bool _selectingEnvironment = true;
        /// <summary>
        /// Set by the first user edit. It stops later edits from rerunning SetCustomEnvironment and
        /// keeps the setter from clearing the change flags while Custom is being selected. Only
        /// SaveCustomEnvironment resets it.
        /// </summary>
        private bool _creatingCustomEnvironment;
        /// <summary>
        /// Copy of the global connection taken by PrepareLogon. PerformLogon puts it back when
        /// logon fails.
        /// </summary>
        private WelralinConnection _savedConnectionObject;
        private string _saveUsername = string.Empty;
        private string _savePassword = string.Empty;

        private WelralinEnvironment   _selectedEnvironment;
        /// <summary>
        /// Null means no explicit choice, so the getter falls back to the selected environment's
        /// version.
        /// </summary>
        private string            _selectedIfsVersion;
        private string            _appowner;
        private string            _databaseUrl;
        private string            _serverUrl;
        private string            _username;
        private string            _password;
        private bool              _rememberPassword;
        private bool              _automaticLogon;
        private bool              _customEnvironmentChanged;
        private bool              _singleSignon;
        private bool              _forceWindowsAuth;
        private string            _connectionStatus;
        /// <summary>
        /// False while single sign-on holds automatic logon on. It has no setter, so
        /// AutomaticLogonEnabled must be raised by hand after changing it.
        /// </summary>
        private bool              _automaticLogonEnabled;

        private WelralinMetadata _usernameMetadata;

        public ObservableCollection<WelralinEnvironment> Environments { get; set; }
        public WelralinEnvironment SelectedEnvironment
        {
            get => _selectedEnvironment;
            set
            {
                // Reference comparison. Reselecting the same object returns here, so its values
                // are not reloaded into the fields.
                if (value == _selectedEnvironment) return;

                _selectedEnvironment = value;
                RaisePropertyChanged(() => SelectedEnvironment);
                // Uses the connection's user only while the field is empty. The branches further
                // down overwrite Username again.
                if (string.IsNullOrEmpty(Username))
                {
                    Username = _aGlobal._gConnection.UserName;
                }
                // && binds tighter than ||, so this is true for any non-Custom environment, and
                // for Custom unless it is being selected by SetCustomEnvironment during an edit.
                // In that case the flags stay set, so the pending change is kept.
                if (_selectedEnvironment.Name != CustomEnvironmentName || _selectedEnvironment.Name == CustomEnvironmentName && !_creatingCustomEnvironment)
                {
                    //setting this to true and then false will ensure that the values of the textboxes above the environment name are the same.
                    _selectingEnvironment = true;
                    _customEnvironmentChanged = false;
                    _creatingCustomEnvironment = false;
                }
                // These assignments go through the property setters. With _selectingEnvironment
                // true, those setters skip custom-environment creation.
                Appowner = _selectedEnvironment != null ? _selectedEnvironment.AppOwner : string.Empty;
                DatabaseUrl = _selectedEnvironment != null ? _selectedEnvironment.DatabaseURL : string.Empty;
                ServerUrl = _selectedEnvironment != null ? _selectedEnvironment.DatabaseURL : string.Empty;
                SelectedIfsVersion = _selectedEnvironment != null ? _selectedEnvironment.IFSVersion : string.Empty;
                RememberPassword = _selectedEnvironment != null ? !string.IsNullOrEmpty(_selectedEnvironment.PasswordHash) : false;

                if (string.IsNullOrEmpty(_selectedEnvironment.AutomaticLogon))
                {
                    AutomaticLogon = false;
                }
                else
                {
                    AutomaticLogon = _selectedEnvironment != null ? Convert.ToBoolean(_selectedEnvironment.AutomaticLogon) : false;
                }

                // With single sign-on, the credential fields show placeholder resource texts and
                // automatic logon is locked. Otherwise the stored user and the decrypted password
                // are shown.
                if (!string.IsNullOrEmpty(_selectedEnvironment.SingleSignon) && Convert.ToBoolean(_selectedEnvironment.SingleSignon))
                {
                    RememberPassword = true;
                    Username = Properties.Resources.msgNoUserName;
                    Password = Properties.Resources.msgNoPassword;
                    _automaticLogonEnabled = false;
                }
                else
                {
                    Username = _selectedEnvironment != null ? _selectedEnvironment.User : string.Empty;
                    Password = _selectedEnvironment != null ? DataProtection.Unprotect(_selectedEnvironment.PasswordHash) : string.Empty;
                    _automaticLogonEnabled = true;
                }
                // Clears any single sign-on snapshot left by the previous environment, so the
                // SingleSignon assignment below snapshots the values just loaded instead of
                // restoring old ones.
                if (_selectingEnvironment)
                {
                    _revertSetting = false;
                }
                // A blank flag is normalized to "False" on the environment object itself. Both
                // Convert.ToBoolean below and the ToUpper comparison in PrepareLogon then see
                // text.
                if (string.IsNullOrEmpty(_selectedEnvironment.SingleSignon))
                {
                    _selectedEnvironment.SingleSignon = "False";
                }
                // Goes through the SingleSignon setter. A change from false to true there stores
                // the credentials loaded above and puts the placeholders back.
                SingleSignon = _selectedEnvironment != null ? Convert.ToBoolean(_selectedEnvironment.SingleSignon) : true;
                if (string.IsNullOrEmpty(_selectedEnvironment.ForceWindowsAuthentication))
                {
                    _selectedEnvironment.ForceWindowsAuthentication = "False";
                }
                ForceWindowsAuthentication = _selectedEnvironment != null ? Convert.ToBoolean(_selectedEnvironment.ForceWindowsAuthentication) : false;
                // Ends the selection phase. From here on, field edits count as user changes.
                _selectingEnvironment = false;

                // Raised explicitly because some values went only to backing fields or equalled
                // the old value, so their own setters raised nothing.
                RaisePropertyChanged(() => DatabaseUrl);
                RaisePropertyChanged(() => Appowner);
                RaisePropertyChanged(() => ServerUrl);
                RaisePropertyChanged(() => SelectedIfsVersion);
                RaisePropertyChanged(() => IsUsernamePasswordEnabled);
                RaisePropertyChanged(() => Username);
                RaisePropertyChanged(() => Password);
                RaisePropertyChanged(() => AutomaticLogon);
                RaisePropertyChanged(() => AutomaticLogonEnabled);
                RaisePropertyChanged(() => RememberPassword);
                RaisePropertyChanged(() => RememberPasswordEnabled);
            }
        }

        public List<string> IfsVersions { get; set; }

        public string SelectedIfsVersion
        {
            get
            {
                // Example: with no explicit choice and an environment whose IFSVersion is
                // "IFSCloud", the getter returns "IFSCloud". With no environment selected, it
                // returns the undefined member's name.
                return _selectedIfsVersion ?? (SelectedEnvironment == null ? ADDOIFSVersion.IFSApplicationsUndefined.ToString() : SelectedEnvironment.IFSVersion);
            }
            set
            {
                // No equality check and no CheckCreateCustomEnvironment call. Choosing a version
                // alone neither creates nor marks the Custom environment, but SetCustomEnvironment
                // and SaveCustomEnvironment copy whatever is chosen.
                _selectedIfsVersion = value;
                RaisePropertyChanged(() => SelectedIfsVersion);
                RaisePropertyChanged(() => IsUsernamePasswordEnabled);
                RaisePropertyChanged(() => CustomEnvironmentChanged);
                RaisePropertyChanged(() => SaveCustomEnvironmentOK);
            }
        }
    
        public string Appowner
        {
            get
            {
                return _appowner;
            }
            set
            {
                if (value != _appowner)
                {
                    // The backing field is set before CheckCreateCustomEnvironment, so
                    // SetCustomEnvironment copies the new owner into the Custom entry.
                    _appowner = value;

                    CheckCreateCustomEnvironment();
                    RaisePropertyChanged(() => Appowner );
                    RaisePropertyChanged(() => CustomEnvironmentChanged);
                    RaisePropertyChanged(() => SelectedIfsVersion);
                    RaisePropertyChanged(() => SaveCustomEnvironmentOK);
                }
            }
        }

        public string DatabaseUrl
        {
            get
            {
                return _databaseUrl;

            }
            set
            {
                if (value != _databaseUrl)
                {
                    _databaseUrl = value;
                    // DatabaseUrl and ServerUrl are one value. Each setter writes both backing
                    // fields, so either text box changes the URL used for logon and saved into
                    // both DatabaseURL and ServerURL.
                    _serverUrl = _databaseUrl;

                    CheckCreateCustomEnvironment();
                    RaisePropertyChanged(() => DatabaseUrl);
                    RaisePropertyChanged(() => CustomEnvironmentChanged);
                    RaisePropertyChanged(() => SelectedIfsVersion);
                    RaisePropertyChanged(() => SaveCustomEnvironmentOK);
                }
            }

        }

        public string ServerUrl
        {
            get
            {
                return _serverUrl;
            }
            set
            {
                if (value != _serverUrl)
                {
                    _serverUrl = value;
                    // Mirrors the DatabaseUrl setter in the opposite direction.
                    _databaseUrl = _serverUrl;

                    CheckCreateCustomEnvironment();
                    RaisePropertyChanged(() => ServerUrl);
                    RaisePropertyChanged(() => CustomEnvironmentChanged);
                    RaisePropertyChanged(() => SelectedIfsVersion);
                    RaisePropertyChanged(() => SaveCustomEnvironmentOK);
                }
            }
        }

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                if (value != _username)
                {
                    _username = value;
                    RaisePropertyChanged(() => Username);
                    // LogonOK depends only on the username, so it is re-raised on every change.
                    RaisePropertyChanged(() => LogonOK);
                }
            }
        }

        /// <summary>
        /// Held as plain text in memory. Environments and the registry receive only
        /// DataProtection.Protect output.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;

            }
            set
            {
                if (value != _password)
                {
                    _password = value;
                    RaisePropertyChanged(() => Password);
                }
            }
        }

        public bool RememberPassword
        {
            get
            {
                return _rememberPassword;
            }
            set
            {
                if (value != _rememberPassword)
                {
                    _rememberPassword = value;
                    RaisePropertyChanged(() => RememberPassword);
                }
            }
        }

        public bool AutomaticLogon
        {
            get
            {
                // While single sign-on is on, reading the property forces the backing field to
                // true.
                if (_singleSignon) _automaticLogon = true;
                return _automaticLogon;
            }
            set
            {
                if (value != _automaticLogon)
                {
                    _automaticLogon = value;
                    RaisePropertyChanged(() => AutomaticLogon);
                    RaisePropertyChanged(() => RememberPasswordEnabled);
                    // Turning automatic logon on also checks RememberPassword, and
                    // RememberPasswordEnabled then reports false, so the remember box cannot be
                    // cleared while automatic logon is on.
                    if (_automaticLogon)
                        RememberPassword = true;
                }
            }
        }

        public bool CustomEnvironmentChanged
        {
            get
            {
                return _customEnvironmentChanged;
            }
            set
            {
                if (value != _customEnvironmentChanged)
                {
                    _customEnvironmentChanged = value;
                    RaisePropertyChanged(() => CustomEnvironmentChanged);
                }
            }
        }

        public bool SaveCustomEnvironmentOK
        {
            get
            {
                // Saving is allowed only for Custom, with both URLs, the owner and a version
                // filled and an unsaved change pending. Example: Custom with an empty Appowner
                // gives false even after edits.
                if (_selectedEnvironment.Name == CustomEnvironmentName)
                {
                    if ( string.IsNullOrEmpty(_serverUrl) || string.IsNullOrEmpty(_databaseUrl)  || string.IsNullOrEmpty(_appowner) || string.IsNullOrEmpty(SelectedIfsVersion))
                    {
                        return false;
                    }
                    return CustomEnvironmentChanged ? true : false;
                }
                return false;
            }
        }

        /// <summary>
        /// Only the username is required to enable logon. The password rule is applied later by
        /// Validate.
        /// </summary>
        public bool LogonOK => !string.IsNullOrEmpty(_username);

        public bool SingleSignon
        {
            get { return _singleSignon; }
            set
            {
                // Runs before the equality check, so even assigning the current value can start a
                // Custom environment outside selection.
                CheckCreateCustomEnvironment();
                if (value != _singleSignon)
                {
                    _singleSignon = value;
                    // A pending snapshot is restored on any change of the flag. Placeholder texts
                    // are turned back into empty strings, so an environment first seen with single
                    // sign-on ends up with blank credentials.
                    if (_revertSetting)
                    {
                        RememberPassword = _saveRememberPassword;
                        AutomaticLogon = _saveAutomaticLogon;
                        Username = _saveUsername == Properties.Resources.msgNoUserName ? "" : _saveUsername;
                        Password = _savePassword == Properties.Resources.msgNoPassword ? "" : _savePassword;
                        _automaticLogonEnabled = true;
                        // Forced Windows authentication only goes with single sign-on, so it is
                        // cleared here when single sign-on turns off. Only the backing field
                        // changes; its notification is raised below.
                        if (!_singleSignon && _forceWindowsAuth)
                        {
                            _forceWindowsAuth = false;
                        }
                        // Outside selection the snapshot is used up. During selection it stays
                        // pending.
                        if (!_selectingEnvironment)
                        {
                            _revertSetting = false;
                        }
                    }
                    else
                    {
                        // Switching on with no snapshot saves the current credentials and checkbox
                        // states, then shows placeholders and forces remember and automatic logon
                        // on. Switching off with no snapshot changes nothing but the flag.
                        if (_singleSignon)
                        {
                            _saveUsername = Username;
                            _savePassword = Password;
                            _saveRememberPassword = RememberPassword;
                            _saveAutomaticLogon = AutomaticLogon;
                            RememberPassword = true;
                            // Assigned to the backing field, so the AutomaticLogon setter's side
                            // effect on RememberPassword does not run. The notification below
                            // covers it.
                            _automaticLogon = true;
                            _automaticLogonEnabled = false;
                            Username = Properties.Resources.msgNoUserName;
                            Password = Properties.Resources.msgNoPassword;
                            _revertSetting = true;
                        }
                    }

                    RaisePropertyChanged(() => SingleSignon);
                    RaisePropertyChanged(() => ForceWindowsAuthentication);
                    RaisePropertyChanged(() => IsUsernamePasswordEnabled);
                    RaisePropertyChanged(() => CustomEnvironmentChanged);
                    RaisePropertyChanged(() => RememberPassword);
                    RaisePropertyChanged(() => RememberPasswordEnabled);
                    RaisePropertyChanged(() => AutomaticLogon);
                    RaisePropertyChanged(() => AutomaticLogonEnabled);
                    RaisePropertyChanged(() => SaveCustomEnvironmentOK);
                }
            }
        }

        public bool ForceWindowsAuthentication
        {
            get { return _forceWindowsAuth; }
            set
            {
                if (value != _forceWindowsAuth)
                {
                    _forceWindowsAuth = value;
                    // Called after the field changes, so a newly created Custom entry copies the
                    // new value.
                    CheckCreateCustomEnvironment();
                    RaisePropertyChanged(() => ForceWindowsAuthentication);
                    RaisePropertyChanged(() => IsUsernamePasswordEnabled);
                    RaisePropertyChanged(() => CustomEnvironmentChanged);
                    RaisePropertyChanged(() => SaveCustomEnvironmentOK);
                }
            }
        }

        /// <summary>
        /// Every editable field passes through here. The first user edit outside selection sets the
        /// flag and then clones or reuses Custom. The flag is set before the call, so the
        /// SelectedEnvironment setter keeps the change flags. Later edits only change fields until
        /// SaveCustomEnvironment copies them.
        /// </summary>
        void CheckCreateCustomEnvironment()
        {
            if (!_creatingCustomEnvironment && !_selectingEnvironment)
            {
                _creatingCustomEnvironment = true;
                SetCustomEnvironment();
            }
        }

        public string ConnectionStatus
        {
            get
            {
                return _connectionStatus;
            }
            set
            {
                if (value != _connectionStatus)
                {
                    _connectionStatus = value;
                    RaisePropertyChanged(() => ConnectionStatus);
                }
            }
        }

        /// <summary>
        /// Username and password stay editable only without single sign-on.
        /// </summary>
        public bool IsUsernamePasswordEnabled => !SingleSignon;

        /// <summary>
        /// The remember box is locked while automatic logon is on, because AutomaticLogon forces
        /// RememberPassword.
        /// </summary>
        public bool RememberPasswordEnabled => !AutomaticLogon;

        public bool AutomaticLogonEnabled => _automaticLogonEnabled;

        /// <summary>
        /// Set only by the constructor, and raise no change notification.
        /// </summary>
        public bool IsUsernameFocused { get; set; }

        public bool IsPasswordFocused { get; set; }

        public string Application { get; set; }

        // WelralinRegistry's test, so settings are read under the root they are written to.
        bool AutomationServer => WelralinRegistry.IsAutomationServer(Application);

        public WelralinMetadata UsernameMetadata
        {
            get { return _usernameMetadata; }
            set
            {
                if (_usernameMetadata == value) return;
                _usernameMetadata = value;
                RaisePropertyChanged(() => UsernameMetadata);
            }
        }

        public WelralinMetadata AppownerMetadata { get; set; }

        public WelralinMetadata DatabaseUrlMetadata { get; set; }

        public WelralinMetadata ServerUrlMetadata { get; set; }

        /// <summary>
        /// Called with true by PerformLogon after a successful logon.
        /// </summary>
        public Action<bool> CloseAction { get; set; }
        #region Commands
        private ICommand _logonCommand;
        /// <summary>
        /// Each command is created on first read and then reused.
        /// </summary>
        public ICommand LogonCommand => _logonCommand ?? (_logonCommand = new RelayCommand(PerformLogon));

        private ICommand _pingCommand;
        public ICommand PingCommand => _pingCommand ?? (_pingCommand = new RelayCommand(PerformPing));

        private ICommand _testDbCommand;
        public ICommand TestDbCommand => _testDbCommand ?? (_testDbCommand = new RelayCommand(PerformTestDb));

        private ICommand _testUrlCommand;
        public ICommand TestUrlCommand => _testUrlCommand ?? (_testUrlCommand = new RelayCommand(PerformTestUrl));

        private ICommand _saveEnvironmentCommand;
        public ICommand SaveEnvironmentCommand => _saveEnvironmentCommand ?? (_saveEnvironmentCommand = new RelayCommand(PerformSaveEnvironment));

        private ICommand _clearEnvironmentCommand;
        public ICommand ClearEnvironmentCommand => _clearEnvironmentCommand ?? (_clearEnvironmentCommand = new RelayCommand(PerformClearEnvironment));

        // The number of checked out documents is assigned to this property  
        // before an attempt to login (and before the logon form from is shown).
        public static int CheckedOutDocsCount = 0;

        /// <summary>
        /// Order matters. A pending Custom change is saved first, so the selected environment holds
        /// the edited values. Any live connection is then closed, the fields are validated, and
        /// PrepareLogon builds a fresh data access before LogOn.
        /// </summary>
        void PerformLogon()
        {
            // If the user has opened documents when the connection drops and the 
            // user attempts to re-connect without first closing the open doc, they
            // must be warned.
            if (CheckedOutDocsCount > 0)
            {
                WelralinDialog.ShowWarning(string.Format(Properties.Resources.msgLogin_OpenedDoc_Warning, CheckedOutDocsCount));
            }
            else
            {
                var toast = new Notification(string.IsNullOrEmpty(Application) ? Properties.Resources.toastOfficeAutomationSuite_Caption : Application, Properties.Resources.toastLoggingOn_Text, Properties.Resources.toastWait_Text);
                toast.Show(-1);

                try
                {
                    if (CustomEnvironmentChanged)
                    {
                        SaveCustomEnvironment();
                    }
                    // Drops the current data access so logon starts fresh. LogOff also sets
                    // _gDbAccess to null.
                    if (_aGlobal._gConnection.Connected)
                    {
                        LogOff();
                    }
                    // On failed validation the method returns with the connection already logged
                    // off.
                    if (!Validate())
                    {
                        toast.SetCompleted(NotificationProgressState.Error, "Validation failed");
                        toast.Timeout = ToastTimeout;
                        return;

                    }

                    PrepareLogon();
                    if (!_aGlobal._gDbAccess.LogOn())
                    {
                        // showErrDlg starts as the inverse of SilentMode, and
                        // TranslateErrorMessage can only raise it to true. When it stays false,
                        // the toast lingers for 10000 instead of ToastTimeout.
                        bool showErrDlg = ! _aGlobal._gConnection.SilentMode;
                        string message = TranslateErrorMessage(_aGlobal._gDbAccess.DataAccess._result.LastErrorMessage, ref showErrDlg);

                        toast.SetCompleted(NotificationProgressState.Fatal, $"Server {_aGlobal._gConnection.ExtServer}\n{message}");
                        toast.Timeout = showErrDlg ? ToastTimeout : 10000;
                        WelralinDialog.ShowMessage($"{Properties.Resources.msgLogonFailed_Text}\r\n{_aGlobal._gDbAccess.DataAccess._result.LastErrorMessage}. {_aGlobal._gDbAccess.DataAccess._result.LastMessage2}\r\nCheck that the url is spelled correctly, or contact your administrator for assistance.", Properties.Resources.frmLogonMsgFail2_Text, MessageBoxButton.OK, null, WelralinDialog.MessageBoxIcon.Error);
                        // Puts back the connection settings snapshotted by PrepareLogon, so a
                        // failed attempt does not leave the typed credentials in the shared
                        // connection.
                        if (_savedConnectionObject != null) _aGlobal._gConnection = _savedConnectionObject;
                    }
                    else
                    {
                        // After success, the connection settings are saved and the environment
                        // name is recorded as the last one used.
                        _aGlobal._gConnection.SaveRegistry(string.Empty);
                        WelralinRegistry.WriteCurrentUser("LogonInfo", "Environment", SelectedEnvironment.Name, false, "");
                        // Credentials and the automatic-logon choice are stored per environment
                        // only for logons without single sign-on. An unchecked RememberPassword
                        // blanks both the hash and the user.
                        if (!_aGlobal._gDbAccess.DataAccess._oConnection.SingleSignon)
                        {
                            if (RememberPassword)
                            {
                                // Only the DataProtection-protected form of the password is
                                // written. The same hash is decrypted by the constructor and the
                                // SelectedEnvironment setter.
                                WelralinRegistry.WriteCurrentUserEnvironmentValue(SelectedEnvironment.Name, "PasswordHash", DataProtection.Protect(Password), Application);
                                WelralinRegistry.WriteCurrentUserEnvironmentValue(SelectedEnvironment.Name, "User", Username, Application);
                            }
                            else
                            {
                                WelralinRegistry.WriteCurrentUserEnvironmentValue(SelectedEnvironment.Name, "PasswordHash", "", Application);
                                WelralinRegistry.WriteCurrentUserEnvironmentValue(SelectedEnvironment.Name, "User", "", Application);
                            }
                            WelralinRegistry.WriteCurrentUserEnvironmentValue(SelectedEnvironment.Name, "AutomaticLogon", AutomaticLogon, Application);
                        }

                        string message = string.Format(Properties.Resources.toastLogonSucceeded_Text, _aGlobal._gConnection.DatabaseSID, _aGlobal._gConnection.UserName);
                        // The success text depends on the sign-on mode: with single sign-on only
                        // the database SID is shown, with a separate text when Windows
                        // authentication is forced.
                        if (_aGlobal.Connection.SingleSignon)
                        {
                            if (_aGlobal.Connection.ForceWindowsAuthentication)
                            {
                                message = string.Format(Properties.Resources.toastLogonSucceededSSOWinAut_Text, _aGlobal._gConnection.DatabaseSID);
                            }
                            else
                            {
                                message = string.Format(Properties.Resources.toastLogonSucceededSSO_Text, _aGlobal._gConnection.DatabaseSID);
                            }
                        }
                        toast.SetCompleted(NotificationProgressState.Completed, message);
                        toast.Timeout = ToastTimeout;
                        // Closes the window with a true result.
                        CloseAction(true);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from saving, logoff or logon ends on a fatal toast, and the
                    // window stays open.
                    toast.SetCompleted(NotificationProgressState.Fatal, ex.Message);
                    toast.Timeout = 5000;
                }
            }
        }

        /// <summary>
        /// Builds a new data access from the current fields and pings with it. An exception is
        /// shown and then rethrown to whoever runs the command.
        /// </summary>
        void PerformPing()
        {
            try
            {
                PrepareLogon();
                _aGlobal._gDbAccess.Ping();
            }
            catch (Exception ex)
            {
                WelralinDialog.ShowMessage(ex.Message, "Ping");
                throw;
            }
        }

        /// <summary>
        /// ConStatus records whether the shared connection was connected beforehand. If it was not,
        /// the method logs on just for the test and logs off again at the end, leaving the
        /// connection state as it found it.
        /// </summary>
        void PerformTestDb()
        {
            PrepareLogon();

            bool ConStatus = _aGlobal._gConnection.Connected;
            if (!ConStatus)
            {
                // Drops the data access PrepareLogon just created; LogOn then creates another one
                // from the same connection.
                LogOff();
                if (!Validate())
                {
                    WelralinDialog.ShowMessage("Validation failed", "Test DB");
                    return;
                }
                LogOn();

                // Returns when logon failed, because LogOn has already shown the error.
                if (!_aGlobal._gDbAccess.DataAccess._oConnection.Connected) return;

            }

            if (_aGlobal._gDbAccess == null)
            {
                WelralinDialog.ShowMessage(Properties.Resources.frmLogonMsgFail3_Text, "Test DB");
            }
            else if (_aGlobal._gDbAccess.DataAccess._oConnection.Connected)
            {
                // With single sign-on, the actual user name is fetched from the server and shown.
                // LogonInProgress is set only around that call.
                _aGlobal._gConnection.LogonInProgress = true;
                if (_aGlobal._gDbAccess.DataAccess._oConnection.SingleSignon && ((IDbAccessIFS)_aGlobal._gDbAccess.DataAccess).GetFoundationUser())
                {
                    Username = _aGlobal._gDbAccess.DataAccess._oConnection.UserID;
                }
                _aGlobal._gConnection.LogonInProgress = false;
                // The test query's outcome is read back from the data access result fields, not
                // from a return value.
                _aGlobal._gDbAccess.TestQuery();

                var sResMessage = _aGlobal._gDbAccess.DataAccess._result.LastMessage;

                // If there is no error message, or the test failed and a secondary message exists,
                // LastMessage2 is appended. Otherwise LastErrorMessage is appended. Example: a
                // failed query with an empty LastMessage2 gives the failure text followed by the
                // error message.
                if (string.IsNullOrEmpty(_aGlobal._gDbAccess.DataAccess._result.LastErrorMessage)
                    || sResMessage.Contains("Unable to complete test query. Reason:") && !string.IsNullOrEmpty(_aGlobal._gDbAccess.DataAccess._result.LastMessage2))
                {
                    sResMessage = sResMessage + "\n\n" + _aGlobal._gDbAccess.DataAccess._result.LastMessage2;
                }
                else if (!string.IsNullOrEmpty(_aGlobal._gDbAccess.DataAccess._result.LastErrorMessage) 
                      || sResMessage.Contains("Unable to complete test query. Reason:") && string.IsNullOrEmpty(_aGlobal._gDbAccess.DataAccess._result.LastMessage2))
                {
                    sResMessage = sResMessage + "\n\n" + _aGlobal._gDbAccess.DataAccess._result.LastErrorMessage;
                }

                WelralinDialog.ShowMessage(sResMessage, "Test DB");
            }
            else
            {
                WelralinDialog.ShowMessage(Properties.Resources.frmLogonMsgFail3_Text, "Test DB");
            }

            // Logs off only a connection that this test opened itself.
            if (!ConStatus) LogOff();
        }

        void PerformTestUrl()
        {
            try
            {
                // Hands ServerUrl to the shell, which opens it with its default handler, such as a
                // browser. Failures, including an empty URL, are shown rather than thrown.
                System.Diagnostics.Process.Start(ServerUrl);
            }
            catch ( Exception ex)
            {
                WelralinDialog.ShowMessage(ex.Message, "Test URL");
            }
        }

        void PerformSaveEnvironment()
        {
            // Saves only when an edit is pending. SaveCustomEnvironment still asks the user before
            // writing.
            if (CustomEnvironmentChanged)
            {
                SaveCustomEnvironment();
            }
        }

        void PerformClearEnvironment()
        {
            // Runs first so that, outside selection, the clearing lands on the Custom entry rather
            // than a configured one. The field setters below then find creation already done.
            CheckCreateCustomEnvironment();

            _selectedEnvironment.PasswordHash = string.Empty;
            _selectedEnvironment.User = string.Empty;
            _selectedEnvironment.DatabaseURL = string.Empty;
            _selectedEnvironment.ServerURL = string.Empty;
            _selectedEnvironment.SingleSignon = "False";
            _selectedEnvironment.ForceWindowsAuthentication = "False";
            _selectedEnvironment.AppOwner = string.Empty;

            Username = string.Empty;
            Password = string.Empty;
            DatabaseUrl = string.Empty;
            Appowner = string.Empty;
            RememberPassword = false;
            AutomaticLogon = false;
            ForceWindowsAuthentication = false;
            SingleSignon = false;
            // Clearing resets the version to the IFSCloud member, which Validate treats as not
            // needing a password.
            SelectedIfsVersion = ADDOIFSVersion.IFSCloud.ToString();
        }

        #endregion

        #region Methods

        private bool Validate()
        {
            // The selected environment's version string is parsed by name, so it must match an
            // ADDOIFSVersion member or Enum.Parse throws.
            if ((ADDOIFSVersion)Enum.Parse(typeof(ADDOIFSVersion), SelectedEnvironment.IFSVersion) == ADDOIFSVersion.IFSCloud)
            {
                return base.Validate(true);
            }
            // Other versions also need a non-empty Password on top of base validation.
            return base.Validate(false) && !string.IsNullOrEmpty(Password);
        }

        void LogOff()
        {
            if (_aGlobal._gDbAccess != null)
            {
                _aGlobal._gDbAccess.LogOff();
                // Cleared so later code, such as LogOn and PerformTestDb, knows there is no active
                // data access.
                _aGlobal._gDbAccess = null;
            }
        }

        void LogOn()
        {
            string message = string.Empty;

            if (_aGlobal._gDbAccess == null)
            {
                // Reuses an existing data access and creates one only when none exists.
                _aGlobal._gDbAccess = new WelralinDataAccess(_aGlobal._gConnection);
            }
            if (!_aGlobal._gDbAccess.LogOn())
            {
                // For this one version name the failure detail comes from LastMessage2; every
                // other version shows LastErrorMessage.
                if (SelectedEnvironment.IFSVersion == "IFSApplications10")
                {
                    message = Properties.Resources.msgLogonFailed_Text + "\n" + _aGlobal._gDbAccess.DataAccess._result.LastMessage2;
                }
                else
                {
                    message = Properties.Resources.msgLogonFailed_Text + "\n" + _aGlobal._gDbAccess.DataAccess._result.LastErrorMessage;
                }
                WelralinDialog.ShowMessage($"{Properties.Resources.frmLogonMsgFail2_Text}\n\n{message}", "Test URL");
            }
        }

        void SaveWelralinConnection(WelralinConnection src)
        {
            // Field-by-field copy into a new connection created with false, so a failed logon can
            // restore it. Properties not listed here are not copied from src.
            _savedConnectionObject = new WelralinConnection(false);

            _savedConnectionObject.UserName = src.UserName;
            _savedConnectionObject.Password = src.Password;
            _savedConnectionObject.AppOwner = src.AppOwner;
            _savedConnectionObject.IFSVersion= src.IFSVersion;
            _savedConnectionObject.ConnectionString = src.ConnectionString;
            _savedConnectionObject.ConnectionMethod = src.ConnectionMethod;
            _savedConnectionObject.SingleSignon = src.SingleSignon;
            _savedConnectionObject.ForceWindowsAuthentication = src.ForceWindowsAuthentication;
            _savedConnectionObject.Environment= src.Environment;
            _savedConnectionObject.Database = src.Database;
            _savedConnectionObject.DatabaseSID = src.DatabaseSID;
            _savedConnectionObject.DBLocale = src.DBLocale;
            _savedConnectionObject.DefaultCompany = src.DefaultCompany;
            _savedConnectionObject.DefaultSite = src.DefaultSite;
            _savedConnectionObject.SilentMode = src.SilentMode;
            _savedConnectionObject.UseDocumentsStreaming = src.UseDocumentsStreaming;
            _savedConnectionObject.UserID = src.UserID;
        }

        void PrepareLogon()
        {
            try
            {
                // Snapshots the connection before any field is overwritten.
                SaveWelralinConnection(_aGlobal._gConnection);

                if (!string.IsNullOrEmpty(Username))
                {
                    // An empty username or password keeps the connection's current value. For
                    // example, a blank Password leaves the previously set connection password in
                    // place.
                    _aGlobal._gConnection.UserName = Username;
                }                    
                if (!string.IsNullOrEmpty(Password))
                {
                    _aGlobal._gConnection.Password = Password;
                }
                _aGlobal._gConnection.AppOwner = Appowner;
                // The version and sign-on flags come from the selected environment, not from
                // SelectedIfsVersion or the SingleSignon property. Unsaved Custom edits to these
                // only apply after SaveCustomEnvironment copies them.
                _aGlobal._gConnection.IFSVersion = (ADDOIFSVersion)Enum.Parse(typeof(ADDOIFSVersion), SelectedEnvironment.IFSVersion);
                _aGlobal._gConnection.ConnectionString = DatabaseUrl;
                // The connection method is set to REST on every logon.
                _aGlobal._gConnection.ConnectionMethod = ADDODBAccessMethod.METHOD_REST;
                // Compared case-insensitively with "TRUE". Any other text, including "False",
                // gives false.
                _aGlobal._gConnection.SingleSignon = SelectedEnvironment.SingleSignon.ToUpper() == "TRUE";
                _aGlobal._gConnection.ForceWindowsAuthentication = SelectedEnvironment.ForceWindowsAuthentication.ToUpper() == "TRUE";
                _aGlobal._gConnection.Environment = SelectedEnvironment.Name;
                // Replaces the shared data access with one bound to the updated connection, then
                // broadcasts a LogOnMessage.
                _aGlobal._gDbAccess = new WelralinDataAccess(_aGlobal._gConnection);
                _messagesService.Send( new LogOnMessage());
            }
            catch (Exception ex)
            {
                WelralinDialog.ShowMessage(ex.Message, "PrepareLogon");
            }
        }

        void SetCustomEnvironment()
        {
            // At most one Custom entry exists, so an existing one is reused and refreshed.
            WelralinEnvironment customEnv = Environments.FirstOrDefault(env => env.Name == CustomEnvironmentName);

            if (customEnv == null)
            {
                // A new Custom entry is cloned from the environment whose ConfigDefault is "True",
                // else from the first environment, else created blank.
                WelralinEnvironment defaultEnv = Environments.FirstOrDefault(env => env.ConfigDefault == "True");
                if (defaultEnv != null)
                {
                    customEnv = defaultEnv.Clone(CustomEnvironmentName);
                }
                else if (Environments.Count > 0)
                {
                    customEnv = Environments[0].Clone(CustomEnvironmentName);
                }
                if (customEnv == null)
                {
                    customEnv = new WelralinEnvironment { Name = CustomEnvironmentName };
                }
                // Clears ConfigDefault on the clone so it is never picked as the default by later
                // lookups.
                customEnv.ConfigDefault = string.Empty;
                Environments.Add(customEnv);
            }

            customEnv.User = Username;
            // An empty Password keeps whatever hash the clone inherited.
            if (!string.IsNullOrEmpty(Password))
            {
                customEnv.PasswordHash = DataProtection.Protect(Password);
            }
            
            customEnv.IFSVersion = SelectedIfsVersion.ToString();
            customEnv.DatabaseURL = DatabaseUrl;
            customEnv.ServerURL = DatabaseUrl;
            customEnv.AppOwner = Appowner;
            customEnv.SingleSignon = SingleSignon.ToString();
            customEnv.ForceWindowsAuthentication = ForceWindowsAuthentication.ToString();
            // Marked changed before selection. Because _creatingCustomEnvironment is already true,
            // the SelectedEnvironment setter keeps this flag.
            CustomEnvironmentChanged = true;
            // Selecting the Custom entry reloads the fields from it, except when it is already
            // selected, in which case the setter returns at once.
            SelectedEnvironment = customEnv;
        }

        void SaveCustomEnvironment()
        {
            // Copies the fields into whichever environment is selected. Only a Custom environment
            // is then persisted.
            _selectedEnvironment.AppOwner = Appowner;
            _selectedEnvironment.DatabaseURL = DatabaseUrl;
            _selectedEnvironment.ServerURL = DatabaseUrl;
            _selectedEnvironment.IFSVersion = SelectedIfsVersion;
            // ForceWindowsAuthentication is stored as "True" only together with single sign-on.
            if (SingleSignon)
            {
                _selectedEnvironment.SingleSignon = "True";

                if (ForceWindowsAuthentication)
                {
                    _selectedEnvironment.ForceWindowsAuthentication = "True";
                }
                else
                {
                    _selectedEnvironment.ForceWindowsAuthentication = "False";
                }
            }
            else
            {
                _selectedEnvironment.SingleSignon ="False";
                _selectedEnvironment.ForceWindowsAuthentication = "False";
            }
            _selectedEnvironment.User = Username;
            if (!string.IsNullOrEmpty(Password))
            {
                _selectedEnvironment.PasswordHash = DataProtection.Protect(Password);
            }

            var env = _selectedEnvironment;
            if (env == null) return;
            if (env.Name != CustomEnvironmentName) return;

            // Checks the connection's list, not the view's copy, to tell an update from a new
            // entry. An existing entry needs confirmation to be overwritten.
            bool alreadyExisted = _aGlobal._gConnection.Environments.Any(e => e.Name == CustomEnvironmentName);
            if (alreadyExisted) //update
            {
                if (MessageBoxResult.Yes != WelralinDialog.ShowMessage(Properties.Resources.msgEnvironmentExists_Text, Properties.Resources.toastOfficeAutomationSuite_Caption, MessageBoxButton.YesNo))
                    return;
            }
            var toast = new Notification(Properties.Resources.msgOfficeAutomationSuite_Text, string.Empty);

            try
            {
                toast.Show(-1);
                
                // A new Custom entry is added to the connection's list only when the user
                // confirms. Declining returns before anything is written.
                if (!alreadyExisted) //new
                {
                    if (WelralinDialog.ShowMessage(Properties.Resources.msgCreateNewEnvironment, Properties.Resources.toastOfficeAutomationSuite_Caption, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        _aGlobal._gConnection.Environments.Add(env);
                    }
                    else
                    {
                        return;
                    }
                }

                // Example: with AutomationServer false, the key is the environment root followed
                // by "\Custom".
                var configKey = AutomationServer ? AISEnvRoot + @"\" + CustomEnvironmentName : EnvRoot + @"\" + CustomEnvironmentName;
                // CreateSubKey opens the key when it exists and creates it otherwise, so the same
                // path serves both create and update.
                var key = Registry.CurrentUser.CreateSubKey(configKey);
                if (key != null)
                {
                    // Each value comes from the environment, and ServerURL is written from
                    // DatabaseURL. RegistryKey.SetValue throws on a null value, and the catch
                    // turns that into a fatal toast.
                    key.SetValue("User", env.User);
                    key.SetValue("PasswordHash", env.PasswordHash);
                    key.SetValue("ApplyCompanyClassFilter", env.ApplyCompanyClassFilter);
                    key.SetValue("UseDocumentsStreaming", env.UseDocumentsStreaming);
                    key.SetValue("AppOwner", env.AppOwner);
                    key.SetValue("ClassFormatExcludeFilter", env.ClassFormatExcludeFilter);
                    key.SetValue("ConfigDefault", env.ConfigDefault);
                    key.SetValue("DatabaseURL", env.DatabaseURL);
                    key.SetValue("SearchURL", env.SearchURL);
                    key.SetValue("ServerURL", env.DatabaseURL);
                    key.SetValue("SingleSignon", env.SingleSignon);
                    key.SetValue("ForceWindowsAuthentication", env.ForceWindowsAuthentication);
                    key.SetValue("URLGroup", env.URLGroup);
                    key.SetValue("IFSVersion", env.IFSVersion);
                    key.SetValue("AutomaticLogon", env.AutomaticLogon);
                    toast.SetCompleted(NotificationProgressState.Completed, alreadyExisted ? Properties.Resources.msgCustomEnvironmentUpdated : Properties.Resources.msgCustomEnvironmentCreated);
                }

                // Cleared only after the write succeeds. After an exception the change stays
                // pending, so a later save tries again.
                CustomEnvironmentChanged = false;
            }
            catch (Exception ex)
            {
                toast.SetCompleted(NotificationProgressState.Fatal, ex.ToString());
            }
            toast.Timeout = 3000;

            // Ends the edit session. The next user edit reruns SetCustomEnvironment, which finds
            // the existing Custom entry and copies the fields into it.
            _creatingCustomEnvironment = false;
        }

        private string TranslateErrorMessage(string message, ref bool showErrDlg)
        {
            // Checks run in order and a later match overwrites an earlier one. showErrDlg is only
            // ever raised to true, and only for connection problems.
            var newmessage = message;

            if (message.Contains("There is currently a problem connecting to"))
            {
                newmessage = Properties.Resources.msgConnectError_Text;
                showErrDlg = true;
            }

            if (message.Contains("Invalid username/password"))
            {
                newmessage = Properties.Resources.msgInvalidUsernamePassword_Text;
            }

            if (message.Contains("The account is locked"))
            {
                newmessage = Properties.Resources.msgAccountLocked_Text;
            }

            // For an invoke failure, the detail in LastMessage2 decides the text. A too-many-users
            // reason is cut out and formatted, an authorization message replaces the text, and any
            // other non-empty detail is appended after " Reason: ".
            if (message.Contains("Unexpected error while calling server method AccessPlsql/Invoke"))
            {
                if ((_aGlobal._gDbAccess.DataAccess._result.LastMessage2).Contains("Too many users logged on to this IFS account"))
                {
                    // Drops the first 75 characters, then everything from the closing sentence on.
                    // What remains is inserted into the too-many-users resource text.
                    string reason = _aGlobal._gDbAccess.DataAccess._result.LastMessage2.Remove(0, 75);
                    var indexOfSubStr = reason.IndexOf(". Contact your system administrator!", StringComparison.InvariantCultureIgnoreCase);
                    string reason2 = reason.Remove(indexOfSubStr);
                    newmessage = string.Format(Properties.Resources.msgTooManyUsers_Text, reason2);
                }
                else if ((_aGlobal._gDbAccess.DataAccess._result.LastMessage2).Contains("You have entered an invalid username and/or password, or you do not have authorization"))
                {
                    newmessage = _aGlobal._gDbAccess.DataAccess._result.LastMessage2;
                }
                else if (!string.IsNullOrEmpty(_aGlobal._gDbAccess.DataAccess._result.LastMessage2))
                {
                    newmessage = newmessage + " Reason: " + _aGlobal._gDbAccess.DataAccess._result.LastMessage2;
                }
            }

            return newmessage;
        }
        #endregion

    }
}
