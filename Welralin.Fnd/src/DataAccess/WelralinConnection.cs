/*
 * Holds one session's logon settings, loads them from the current user's registry environments,
 * and turns them into an Npgsql connection string. LoadSettings fills Environments and picks one.
 * ApplyEnvironment copies that environment's text values onto the typed properties.
 * BuildConnectionString later reads those properties and, as a side effect, writes Database and
 * DatabaseSID back. Logon code sets UserID, PersonID, ProfileID, Connected and LogonInProgress on
 * this same object, and ForceDBLocale normalises DBLocale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;

namespace Welralin.Fnd.DataAccess
{
    // The logon settings of one session: the environment chosen from the settings, the user, the
    // schema owner and what the server told at logon (UserID, PersonID, ProfileID, DBLocale).
    public class WelralinConnection
    {
        /// <summary>
        /// This key sits under the same root as the other settings. SaveRegistry writes Environment
        /// and UserName here, and LoadSettings reads Environment back to choose the next start's
        /// environment.
        /// </summary>
        private const string LogonInfoKey = WelralinRegistry.Root + @"\LogonInfo";

        private bool _automationServer;

        public WelralinConnection() { }

        public WelralinConnection(bool loadSettings) : this(loadSettings, false) { }

        public WelralinConnection(bool loadSettings, bool automationServer)
        {
            _automationServer = automationServer;
            // With loadSettings false, the object keeps its defaults (AppOwner, IFSVersion,
            // DBLocale) and an empty Environments list until LoadSettings is called.
            if (loadSettings)
                LoadSettings(automationServer);
        }

        public List<WelralinEnvironment> Environments { get; } = new List<WelralinEnvironment>();
        public string Environment { get; set; }
        public string ConnectionString { get; set; }
        public string ExtServer { get; set; }
        public ADDODBAccessMethod ConnectionMethod { get; set; }
        public string Database { get; set; }
        public string DatabaseSID { get; set; }
        public string AppOwner { get; set; } = "IFSAPP";
        public ADDOIFSVersion IFSVersion { get; set; } = ADDOIFSVersion.IFS10;
        public int PatchVersionNumber { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string UserID { get; set; }
        public string PersonID { get; set; }
        public string ProfileID { get; set; }
        public string DefaultCompany { get; set; }
        public string DefaultSite { get; set; }
        public string DBLocale { get; set; } = "en-US";
        public bool SingleSignon { get; set; }
        public bool ForceWindowsAuthentication { get; set; }
        public bool UseDocumentsStreaming { get; set; }
        public bool SilentMode { get; set; }
        /// <summary>
        /// WelralinDataAccess.LogOn sets this before it shows the logon dialog and clears it on
        /// every exit, so a nested LogOn does not open a second dialog.
        /// </summary>
        public bool LogonInProgress { get; set; }
        public bool Connected { get; set; }

        public bool IsIFSVersion7or8 => IFSVersion == ADDOIFSVersion.IFS7 || IFSVersion == ADDOIFSVersion.IFS75 || IFSVersion == ADDOIFSVersion.IFS8;

        // Reads every environment under the configuration key, then applies the last one used
        // (LogonInfo\Environment) or the one marked ConfigDefault.
        public void LoadSettings(bool automationServer)
        {
            _automationServer = automationServer;
            // The list is cleared first, so calling LoadSettings again, for instance with the
            // other automationServer root, replaces the list instead of appending duplicates.
            Environments.Clear();
            using (var root = Registry.CurrentUser.OpenSubKey(automationServer ? WelralinRegistry.AutomationServerEnvironmentRoot : WelralinRegistry.EnvironmentRoot))
            {
                // A missing configuration key leaves the list empty; then nothing is applied and
                // the current property values stay as they were.
                if (root != null)
                {
                    foreach (string name in root.GetSubKeyNames())
                    {
                        using (var key = root.OpenSubKey(name))
                            Environments.Add(WelralinEnvironment.Read(name, key));
                    }
                }
            }

            string last;
            using (var info = Registry.CurrentUser.OpenSubKey(LogonInfoKey))
                last = info?.GetValue("Environment") as string;
            // Traced choice order: with environments A and B, where B has ConfigDefault "true" in
            // any letter case, and LogonInfo\Environment naming C, no name matches, so B is
            // applied; with no marked environment the first one in the list is taken.
            var env = Environments.FirstOrDefault(e => e.Name == last)
                      ?? Environments.FirstOrDefault(e => string.Equals(e.ConfigDefault, "True", StringComparison.OrdinalIgnoreCase))
                      ?? Environments.FirstOrDefault();
            if (env != null)
                ApplyEnvironment(env);
        }

        /// <summary>
        /// An empty AppOwner or User, or an IFSVersion that does not parse, keeps the current
        /// value. The three flags are always overwritten, and only "True" in any letter case gives
        /// true.
        /// </summary>
        public void ApplyEnvironment(WelralinEnvironment env)
        {
            Environment = env.Name;
            ConnectionString = env.DatabaseURL;
            if (!string.IsNullOrEmpty(env.AppOwner))
                AppOwner = env.AppOwner;
            // Parsed by enum name without regard to case, so "ifs10" sets ADDOIFSVersion.IFS10;
            // text that matches no value leaves IFSVersion unchanged.
            if (!string.IsNullOrEmpty(env.IFSVersion) && Enum.TryParse(env.IFSVersion, true, out ADDOIFSVersion version))
                IFSVersion = version;
            if (!string.IsNullOrEmpty(env.User))
                UserName = env.User;
            // A stored password logs on by itself only with AutomaticLogon; else the logon dialog offers it.
            if (!string.IsNullOrEmpty(env.PasswordHash) && string.Equals(env.AutomaticLogon, "True", StringComparison.OrdinalIgnoreCase))
                Password = DataProtection.Unprotect(env.PasswordHash);
            SingleSignon = string.Equals(env.SingleSignon, "True", StringComparison.OrdinalIgnoreCase);
            ForceWindowsAuthentication = string.Equals(env.ForceWindowsAuthentication, "True", StringComparison.OrdinalIgnoreCase);
            UseDocumentsStreaming = string.Equals(env.UseDocumentsStreaming, "True", StringComparison.OrdinalIgnoreCase);
        }

        // Remembers the environment and user of this logon for the next start.
        public void SaveRegistry(string password)
        {
            // Only these two values are written. CreateSubKey makes the key when it is missing,
            // and null values are stored as empty strings, so LoadSettings then matches no
            // environment by name and falls back to the ConfigDefault one.
            using (var info = Registry.CurrentUser.CreateSubKey(LogonInfoKey))
            {
                info.SetValue("Environment", Environment ?? string.Empty);
                info.SetValue("UserName", UserName ?? string.Empty);
            }
        }

        // The culture name of the database language closest to the given one ("de-AT" -> "de-DE"
        // when only German is known); the given name when it is a culture of its own.
        public string MatchDBLocale(string locale)
        {
            try
            {
                // A neutral culture is widened to its specific default, so "fr" becomes "fr-FR". A
                // specific name such as "fr-CA" is returned as the platform spells it. A name the
                // platform rejects with CultureNotFoundException yields "en-US".
                var culture = CultureInfo.GetCultureInfo(locale);
                return culture.IsNeutralCulture ? CultureInfo.CreateSpecificCulture(culture.Name).Name : culture.Name;
            }
            catch (CultureNotFoundException)
            {
                return "en-US";
            }
        }

        public void ForceDBLocale(string locale)
        {
            // Null or empty input goes straight to "en-US" without reaching MatchDBLocale.
            DBLocale = string.IsNullOrEmpty(locale) ? "en-US" : MatchDBLocale(locale);
        }

        // The ADO.NET connection string of the server, with the user of this session.
        internal string BuildConnectionString()
        {
            // ConnectionString, filled from the environment's DatabaseURL, wins over ExtServer;
            // with both empty nothing is built and the exception names the environment.
            var server = !string.IsNullOrEmpty(ConnectionString) ? ConnectionString : ExtServer;
            if (string.IsNullOrEmpty(server))
                throw new InvalidOperationException("No database is configured for environment '" + Environment + "'.");
            var builder = new Npgsql.NpgsqlConnectionStringBuilder(server);
            // The name is lowered with the invariant culture, so a user "USER1" connects as
            // "user1"; an empty UserName keeps whatever user the server string holds.
            if (!string.IsNullOrEmpty(UserName))
                builder.Username = UserName.ToLowerInvariant();
            // Null keeps the password of the server string, while an empty string replaces it.
            if (Password != null)
                builder.Password = Password;
            // DatabaseSID is taken from the string only while it is empty, so a value set earlier
            // survives, whereas Database is overwritten on every call.
            if (string.IsNullOrEmpty(DatabaseSID))
                DatabaseSID = builder.Database;
            Database = builder.Database;
            return builder.ConnectionString;
        }
    }
}
