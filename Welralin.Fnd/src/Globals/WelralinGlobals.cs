/*
 * Keeps process-wide state in one lazily created WelralinGlobals: the logon connection and data
 * access, the current document's properties, the licence, the configuration, the host version and
 * theme, and dialog settings. The constructor reads the dialog and configuration flags from the
 * current user's registry once. A registry change therefore takes effect only when Instance(true)
 * creates a new object. WelralinConfiguration reads back into this instance for the logged-on
 * user's default company, so its Company gives that company only when first read after a logon.
 */
using System;
using System.Collections.Generic;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;

namespace Welralin.Fnd.Globals
{
    /// <summary>
    /// The state one process shares (AGlobal): the session's connection and data access, the active
    /// document's properties, the licence, the host's version and theme, and the user's dialog settings.
    /// </summary>
    public class WelralinGlobals
    {
        private const string CheckInDialog = @"CustomSettings\CheckInDialog";
        private static WelralinGlobals _instance;
        private static readonly object Lock = new object();

        /// <summary>
        /// The lock makes creation and reset a single step across threads. A reset replaces the
        /// object, but code still holding the old one keeps using it, with its connection and
        /// settings.
        /// </summary>
        public static WelralinGlobals Instance(bool reset = false)
        {
            lock (Lock)
            {
                if (_instance == null || reset)
                    _instance = new WelralinGlobals();
                return _instance;
            }
        }

        private WelralinGlobals()
        {
            // Each flag is read as text, with its default written by BoolToString, and then parsed
            // by StrToBoolT, so a missing value gives the default shown beside it.
            bool Flag(string section, string name, bool defaultValue) =>
                WelralinString.StrToBoolT(WelralinRegistry.ReadCurrentUser(section, name, WelralinString.BoolToString(defaultValue)));
            FieldVisibleAttention = Flag(CheckInDialog, "FieldVisibleAttention", true);
            FieldVisibleLastResponseDate = Flag(CheckInDialog, "FieldVisibleLastResponseDate", true);
            FieldVisibleReference = Flag(CheckInDialog, "FieldVisibleReference", true);
            FieldVisibleResponsiblePerson = Flag(CheckInDialog, "FieldVisibleResponsiblePerson", true);
            FieldVisibleArchiveNo = Flag(CheckInDialog, "FieldVisibleArchiveNo", true);
            FieldVisibleArchiveStatus = Flag(CheckInDialog, "FieldVisibleArchiveStatus", true);
            MailLetterDateEmpty = Flag(CheckInDialog, "MailLetterDateEmpty", false);
            MailPostTypeEmpty = Flag(CheckInDialog, "MailPostTypeEmpty", false);
            MailSenderReceiverEmpty = Flag(CheckInDialog, "MailSenderReceiverEmpty", false);
            SecurityClassEnabled = Flag(CheckInDialog, "SecurityClassEnabled", false);
            ShowLockedFolders = Flag("Configuration", "ShowLockedFolders", false);
            ShowWelralinProperies = Flag("Configuration", "ShowWelralinProperties", false);
            DisableAutoMacro = Flag("Configuration", "DisableAutoMacro", false);
            LogDebugToFile = Flag("Configuration", "LogDebugToFile", false);
        }

        /// <summary>
        /// These public fields back the Connection, DocProperties and DbApi properties, so setting
        /// either the field or the property changes the same value; _gDbAccess can be set only
        /// through its field.
        /// </summary>
        public WelralinConnection _gConnection;
        public WelralinDataAccess _gDbAccess;
        public WelralinDocumentProperties _docProp = new WelralinDocumentProperties();

        public WelralinConnection Connection { get => _gConnection; set => _gConnection = value; }
        public WelralinDocumentProperties DocProperties { get => _docProp; set => _docProp = value; }
        public WelralinDataAccess DbApi => _gDbAccess;

        public WelralinLicense License { get; } = new WelralinLicense();
        public WELRALINLicenseState LicenseState { get; set; }

        public WelralinConfiguration Configuration { get; } = new WelralinConfiguration();
        public WelralinConfiguration WelralinConfiguration => Configuration;
        public WelralinSupportedIFSObjects SupportedIFSObjects { get; } = new WelralinSupportedIFSObjects();

        public int OfficeVersion { get; set; }
        public KeyValuePair<int, string> OfficeTheme { get; set; }

        /// <summary>The version lines of the loaded add-ins, each after a line break.</summary>
        public string Versions { get; private set; } = string.Empty;
        /// <summary>
        /// Each version goes after a line break, so the text begins with one: after AddVersion("A")
        /// and AddVersion("B") it is NewLine + "A" + NewLine + "B".
        /// </summary>
        public void AddVersion(string version) => Versions += Environment.NewLine + version;

        public bool RefreshXmlMode { get; set; }
        public bool DisableAutoMacro { get; set; }
        public bool LogDebugToFile { get; set; }
        public bool ShowWelralinProperies { get; set; }
        public bool ShowLockedFolders { get; set; }
        public bool SecurityClassEnabled { get; set; }
        public bool FieldVisibleAttention { get; set; }
        public bool FieldVisibleLastResponseDate { get; set; }
        public bool FieldVisibleReference { get; set; }
        public bool FieldVisibleResponsiblePerson { get; set; }
        public bool FieldVisibleArchiveNo { get; set; }
        public bool FieldVisibleArchiveStatus { get; set; }
        public bool MailLetterDateEmpty { get; set; }
        public bool MailPostTypeEmpty { get; set; }
        public bool MailSenderReceiverEmpty { get; set; }

        // Window sizes, places and column widths of this session's dialogs; 0 means "not kept yet".
        public Tuple<int, int> SearchWindowSize { get; set; } = Tuple.Create(0, 0);
        public Tuple<int, int> SearchWindowLocation { get; set; } = Tuple.Create(0, 0);
        /// <summary>
        /// Tuples cannot be changed in place, so updating one width means assigning a whole new
        /// tuple.
        /// </summary>
        public Tuple<int, int, int, int, int, int, int> SearchWindowResultCol { get; set; } = Tuple.Create(0, 0, 0, 0, 0, 0, 0);
        public Tuple<int, int> CheckinWindowSize { get; set; } = Tuple.Create(0, 0);
        public Tuple<int, int> CheckinWindowLocation { get; set; } = Tuple.Create(0, 0);
        public Tuple<int, int, int, int, int, int> CheckinNewDocTab { get; set; } = Tuple.Create(0, 0, 0, 0, 0, 0);
        public Tuple<int, int, int, int, int, int, int> CheckinNewRevTab { get; set; } = Tuple.Create(0, 0, 0, 0, 0, 0, 0);
    }

    /// <summary>The company the documents are made for: Configuration\Company, else the user's default company at logon.</summary>
    public class WelralinConfiguration
    {
        private string _company;

        public string Company
        {
            // The first read, while _company is null, runs ReadConfigSettings. After that, even an
            // empty result is kept as "" and not null, so a DefaultCompany that a later logon sets
            // is picked up only by calling ReadConfigSettings again or setting Company to null.
            get { if (_company == null) ReadConfigSettings(); return _company; }
            set => _company = value;
        }

        public void ReadConfigSettings()
        {
            // The registry value wins. Only when it is empty does the connection's DefaultCompany
            // apply, and with no connection the company is empty.
            _company = WelralinRegistry.ReadCurrentUser("Configuration", "Company", string.Empty);
            if (string.IsNullOrEmpty(_company))
                _company = WelralinGlobals.Instance()._gConnection?.DefaultCompany ?? string.Empty;
        }
    }

    /// <summary>The ERP objects (LU names) the host's document API supports, filled by GetSupportedIFSObjects.</summary>
    public class WelralinSupportedIFSObjects
    {
        public List<string> IFSObjects { get; set; } = new List<string>();
    }
}
