/*
 * Maps the current user's Startup\Language setting to a language and sets the calling thread's
 * culture and UI culture from it. Each known language has one fixed culture name, and an
 * unrecognised setting leaves the thread untouched.
 */
using System.Globalization;
using System.Threading;
using Welralin.Fnd.Library;

namespace Welralin.Fnd.Base
{
    /// <summary>The user interface language, from the Startup\Language setting ("English (English)", "Norwegian ...", "Swedish ...").</summary>
    public static class WelralinLanguage
    {
        public static string GetCulture(WELRALINLanguage language)
        {
            switch (language)
            {
                case WELRALINLanguage.NORWEGIAN: return "nb-NO";
                case WELRALINLanguage.SWEDISH: return "sv-SE";
                case WELRALINLanguage.ENGLISH: return "en-US";
                default: return CultureInfo.InvariantCulture.Name;
            }
        }

        public static WELRALINLanguage FromSetting(string setting)
        {
            setting = setting ?? string.Empty;
            // The checks run in this order, so a setting naming two languages takes the first one
            // matched; a null or unmatched setting gives UNKNOWN.
            if (setting.Contains("English")) return WELRALINLanguage.ENGLISH;
            if (setting.Contains("Norwegian")) return WELRALINLanguage.NORWEGIAN;
            if (setting.Contains("Swedish")) return WELRALINLanguage.SWEDISH;
            return WELRALINLanguage.UNKNOWN;
        }

        /// <summary>Sets the thread's cultures from the setting; an unknown language leaves them as they are.</summary>
        public static void SetLanguage()
        {
            var language = FromSetting(WelralinRegistry.ReadCurrentUser("Startup", "Language", string.Empty));
            if (language == WELRALINLanguage.UNKNOWN)
                return;
            // Only the current thread changes; other threads keep their own cultures.
            var culture = CultureInfo.GetCultureInfo(GetCulture(language));
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
