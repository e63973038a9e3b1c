/*
 * Holds one environment's settings as read from a registry key, with every value kept as text.
 * Read fills the object from the key's named values, and Clone gives a copy under a new name. The
 * typed meaning, such as "True" flags or the parsed IFSVersion, is applied by the code that uses
 * the object.
 */
using Microsoft.Win32;

namespace Welralin.Fnd.Base
{
    // One environment of the logon settings (HKCU\Software\Telbera\Environment Configuration\<Name>).
    public class WelralinEnvironment
    {
        public string Name { get; set; }
        public string DatabaseURL { get; set; }
        public string ServerURL { get; set; }
        public string SearchURL { get; set; }
        public string URLGroup { get; set; }
        public string AppOwner { get; set; }
        public string IFSVersion { get; set; }
        public string User { get; set; }
        public string PasswordHash { get; set; }
        public string SingleSignon { get; set; }
        public string ForceWindowsAuthentication { get; set; }
        public string AutomaticLogon { get; set; }
        public string ConfigDefault { get; set; }
        public string UseDocumentsStreaming { get; set; }
        public string ApplyCompanyClassFilter { get; set; }
        public string ClassFormatExcludeFilter { get; set; }
        public string UseDocSearchAccessGroup { get; set; }

        // A copy of every setting under another name (the logon dialog's "Custom" environment).
        public WelralinEnvironment Clone(string name)
        {
            // MemberwiseClone copies the references, but every property is a string and strings
            // cannot change, so setting a property on the copy never touches the original.
            var copy = (WelralinEnvironment)MemberwiseClone();
            copy.Name = name;
            return copy;
        }

        internal static WelralinEnvironment Read(string name, RegistryKey key)
        {
            // A missing value reads as an empty string rather than null, and so does every value
            // when key itself is null; callers therefore test with IsNullOrEmpty. Registry values
            // that are not strings come through ToString.
            string Get(string value) => key?.GetValue(value)?.ToString() ?? string.Empty;
            return new WelralinEnvironment
            {
                Name = name,
                DatabaseURL = Get("DatabaseURL"),
                ServerURL = Get("ServerURL"),
                SearchURL = Get("SearchURL"),
                URLGroup = Get("URLGroup"),
                AppOwner = Get("AppOwner"),
                IFSVersion = Get("IFSVersion"),
                User = Get("User"),
                PasswordHash = Get("PasswordHash"),
                SingleSignon = Get("SingleSignon"),
                ForceWindowsAuthentication = Get("ForceWindowsAuthentication"),
                AutomaticLogon = Get("AutomaticLogon"),
                ConfigDefault = Get("ConfigDefault"),
                UseDocumentsStreaming = Get("UseDocumentsStreaming"),
                ApplyCompanyClassFilter = Get("ApplyCompanyClassFilter"),
                ClassFormatExcludeFilter = Get("ClassFormatExcludeFilter"),
                UseDocSearchAccessGroup = Get("UseDocSearchAccessGroup"),
            };
        }
    }
}
