using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Welralin.Fnd.Library
{
    /// <summary>
    /// The product's settings: sections under Software\Telbera\Solutions (HKCU for the user,
    /// HKLM for the company); a user's reading falls back to the machine value when the user has none.
    /// </summary>
    public static class WelralinRegistry
    {
        public const string Root = @"Software\Telbera\Solutions";
        public const string EnvironmentRoot = @"Software\Telbera\Environment Configuration";
        public const string AutomationServerEnvironmentRoot = @"Software\Telbera\Automation Server\Environment Configuration";

        private static string KeyPath(string section, string path) =>
            string.IsNullOrEmpty(section) ? (string.IsNullOrEmpty(path) ? Root : path) : Path.Combine(string.IsNullOrEmpty(path) ? Root : path, section).Replace('/', '\\');

        private static string Read(RegistryKey hive, string keyPath, string name)
        {
            using (var key = hive.OpenSubKey(keyPath))
            {
                if (key == null)
                    return null;
                object value = key.GetValue(name);
                if (value == null)
                {
                    string match = key.GetValueNames().FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                    value = match == null ? null : key.GetValue(match);
                }
                return value?.ToString();
            }
        }

        public static string ReadCurrentUser(string section, string name) => ReadCurrentUser(section, name, string.Empty, true);

        public static string ReadCurrentUser(string section, string name, bool localMachineFallback) =>
            ReadCurrentUser(section, name, string.Empty, localMachineFallback);

        /// <summary>The user's value, else (when asked) the machine's, else the default.</summary>
        public static string ReadCurrentUser(string section, string name, string defaultValue, bool localMachineFallback = true)
        {
            string path = KeyPath(section, null);
            return Read(Registry.CurrentUser, path, name)
                ?? (localMachineFallback ? Read(Registry.LocalMachine, path, name) : null)
                ?? defaultValue;
        }

        /// <summary>A value of a sub key below a key given from the hive's root, e.g. an environment's setting.</summary>
        public static string ReadCurrentUser(string keyPath, string subKey, string name, string defaultValue, bool localMachineFallback)
        {
            string path = Path.Combine(keyPath.TrimEnd('\\'), subKey ?? string.Empty).Replace('/', '\\');
            return Read(Registry.CurrentUser, path, name)
                ?? (localMachineFallback ? Read(Registry.LocalMachine, path, name) : null)
                ?? defaultValue;
        }

        /// <summary>The company's value; with currentUserFirst a user's value of the same name wins.</summary>
        public static string ReadLocalMachine(string section, string name, string defaultValue = "", bool currentUserFirst = false, bool trace = false)
        {
            string path = KeyPath(section, null);
            string value = (currentUserFirst ? Read(Registry.CurrentUser, path, name) : null)
                ?? Read(Registry.LocalMachine, path, name)
                ?? defaultValue;
            if (trace)
                Base.WelralinDebug.Instance.WriteLine(string.Format(@"Setting {0}\{1} = {2}", path, name, value), Base.WELRALINTraceStatus.Debug);
            return value;
        }

        /// <summary>
        /// Writes a user setting. Without caseSensitiveSearch an existing value whose name differs only
        /// in case is overwritten; path replaces the product's root when given.
        /// </summary>
        public static void WriteCurrentUser(string section, string name, object value, bool caseSensitiveSearch = false, string path = "")
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath(section, path)))
            {
                if (!caseSensitiveSearch)
                    name = key.GetValueNames().FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) ?? name;
                key.SetValue(name, value is bool b ? Base.WelralinString.BoolToString(b) : (value ?? string.Empty).ToString());
            }
        }

        /// <summary>Whether the application named is the Automation Server, whose environments are under their own root.</summary>
        public static bool IsAutomationServer(string application) =>
            (application ?? string.Empty).IndexOf("Automation Server", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>A value of a logon environment; the Automation Server keeps its environments under its own root.</summary>
        public static void WriteCurrentUserEnvironmentValue(string environment, string name, object value, string application)
        {
            string root = IsAutomationServer(application) ? AutomationServerEnvironmentRoot : EnvironmentRoot;
            using (var key = Registry.CurrentUser.CreateSubKey(root + @"\" + environment))
                key.SetValue(name, value is bool b ? Base.WelralinString.BoolToString(b) : (value ?? string.Empty).ToString());
        }

        /// <summary>Removes the user's licence key (path replaces the product's root when given).</summary>
        public static void ClearCurrentUserLicense(string path)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath("Configuration", path), true))
                key?.DeleteValue("License", false);
        }

        /// <summary>Forgets a checked-out document ("CLASS-NO-SHEET-REV") kept under Documents.</summary>
        public static void ClearIFSDocumentRegkey(string documentKey)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath("Documents", null), true))
            {
                if (key == null)
                    return;
                if (key.GetSubKeyNames().Contains(documentKey))
                    key.DeleteSubKeyTree(documentKey);
                key.DeleteValue(documentKey, false);
            }
        }

        /// <summary>
        /// The local folder documents are checked out to (Configuration\CheckOutFolder, user then company,
        /// default Documents\IFS). The folder is created unless checkOnly is set.
        /// </summary>
        public static string IFSCheckOutFolder(bool checkOnly = false)
        {
            string folder = ReadCurrentUser("Configuration", "CheckOutFolder", string.Empty);
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "IFS");
            folder = Environment.ExpandEnvironmentVariables(folder);
            if (!checkOnly)
                Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The local file of a document name: a file URI or path as it is; a web address maps to the copy
        /// in the check-out folder (saved at lastSaveTime when given), else to an empty string.
        /// </summary>
        public static string UriToLocalFilePath(string uri, DateTime lastSaveTime = default(DateTime))
        {
            if (string.IsNullOrEmpty(uri))
                return string.Empty;
            if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri parsed) || parsed.IsFile)
                return parsed != null && parsed.IsFile ? parsed.LocalPath : uri;
            string local = Path.Combine(IFSCheckOutFolder(true), Path.GetFileName(Uri.UnescapeDataString(parsed.AbsolutePath)));
            if (!File.Exists(local))
                return string.Empty;
            if (lastSaveTime != default(DateTime) && Math.Abs((File.GetLastWriteTime(local) - lastSaveTime).TotalSeconds) > 2)
                return string.Empty;
            return local;
        }

        private static readonly string[] ThemeNames = { "Colorful", "LightGray", "DarkGray1", "DarkGray", "Black", "White" };

        /// <summary>The Office theme (code, name) from Common\UI Theme of the user's Office settings; Colorful when unset.</summary>
        public static KeyValuePair<int, string> Theme(int officeVersion)
        {
            string value = Read(Registry.CurrentUser, string.Format(@"Software\Microsoft\Office\{0}.0\Common", officeVersion), "UI Theme");
            int code = int.TryParse(value, out int theme) && theme >= 0 && theme < ThemeNames.Length ? theme : 0;
            return new KeyValuePair<int, string>(code, ThemeNames[code]);
        }
    }

    // The user's setting under the name the add-ins call it by.
    public static class RegistryAPI
    {
        public static string WelralinReadCurrentUser(string section, string name, string defaultValue, bool localMachineFallback) =>
            WelralinRegistry.ReadCurrentUser(section, name, defaultValue, localMachineFallback);
    }
}
