/*
 * Reads a Language string from a Startup registry key and sets the calling thread's culture and UI
 * culture to English (en-US), Norwegian Bokmål (nb-NO) or Swedish (sv-SE) to match. The
 * current-user key is tried first. The local-machine key is read only when the current-user key
 * cannot be opened. A value that names none of the three languages leaves both cultures as they
 * were.
 */
namespace JaltaRix.Helpers
{
    using System.Globalization;
    using System.Threading;
    using Microsoft.Win32;

    /// <summary>
    /// Class for reading the registry to retrieve the language selected
    /// </summary>
    public static class LanguageService
    {
        /// <summary>
        /// Get the language from the registry (current user first, then local machine) and set it as culture and ui-culture
        /// </summary>
        public static void SetLanguageFromRegistry()
        {
            var hkcu = Registry.CurrentUser;
            // If this key opens, the local-machine key is never read, even when the Language value
            // is missing or matches no language.
            var key = hkcu.OpenSubKey(@"Software\Telbera\Solutions\Startup");
            if (key != null)
            {
                var value = key.GetValue("Language");
                if (value != null)
                {
                    // Matching is a case-sensitive substring test in the order English, Norwegian,
                    // Swedish, so a value such as "English, Swedish" selects en-US.
                    if (value.ToString().Contains("English"))
                    {
                        // Only the current thread changes, and other threads keep their cultures.
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US"); //First the CurrentCulture<
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    }
                    else if (value.ToString().Contains("Norwegian"))
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("nb-NO"); //First the CurrentCulture<
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("nb-NO");
                    }
                    else if (value.ToString().Contains("Swedish"))
                    {
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("sv-SE"); //First the CurrentCulture<
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo("sv-SE");
                    }
                }
                // The key is closed whether or not a language was applied.
                key.Close();
            }
            else
            {
                // This is reached only when the current-user key is absent, and the same matching
                // rules apply here.
                var hklm = Registry.LocalMachine;
                key = hklm.OpenSubKey(@"SOFTWARE\Telbera\Solutions\Startup");
                if (key != null)
                {
                    var value = key.GetValue("Language");
                    if (value != null)
                    {
                        if (value.ToString().Contains("English"))
                        {
                            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US"); //First the CurrentCulture<
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                        }
                        else if (value.ToString().Contains("Norwegian"))
                        {
                            Thread.CurrentThread.CurrentCulture = new CultureInfo("nb-NO"); //First the CurrentCulture<
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo("nb-NO");
                        }
                        else if (value.ToString().Contains("Swedish"))
                        {
                            Thread.CurrentThread.CurrentCulture = new CultureInfo("sv-SE"); //First the CurrentCulture<
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo("sv-SE");
                        }
                    }
                    key.Close();
                }
            }
        }
    }
}
