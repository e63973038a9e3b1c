using System;
using System.Linq;
using System.Windows;
using JaltaRix.ApplicationAPI;
using Welralin.Fnd.Library;
using WelralinFndWPF.Styles;

namespace JaltaRix.GUI.Themes
{
    /// <summary>Gives a WPF task pane the theme of the suite and of the Office host it runs in.</summary>
    public static class WpfThemeHelper
    {
        /// <summary>
        /// The theme dictionary the user chose (Startup\Skin; the default theme otherwise), with the
        /// Office colour theme of the host (Colorful, Black, ...) as its fragment.
        /// </summary>
        public static Uri GetThemeUriFromRegistry(IApplicationApi applicationObject)
        {
            Uri source = AppearanceManager.DefaultThemeSource;
            string savedSkin = WelralinRegistry.ReadCurrentUser("Startup", "Skin", string.Empty, false);
            if (savedSkin == AppearanceManager.ClassicThemeSource.OriginalString || savedSkin == AppearanceManager.ModernLightThemeSource.OriginalString)
                source = new Uri(savedSkin, UriKind.Relative);
            string officeTheme = WelralinRegistry.Theme(applicationObject?.OfficeVersion() ?? 16).Value;
            return new Uri(source.OriginalString + "#" + officeTheme, UriKind.Relative);
        }

        /// <summary>Puts the theme dictionary in the pane's resources, in place of one set before.</summary>
        public static void SetTaskPaneOfficeTheme(ResourceDictionary resources, IApplicationApi applicationObject)
        {
            string uri = GetThemeUriFromRegistry(applicationObject).OriginalString;
            var theme = new ResourceDictionary { Source = new Uri(uri.Substring(0, uri.IndexOf('#')), UriKind.Relative) };
            foreach (var old in resources.MergedDictionaries.Where(d => d.Source != null && d.Source.OriginalString.Contains("/Styles/")).ToList())
                resources.MergedDictionaries.Remove(old);
            resources.MergedDictionaries.Add(theme);
        }
    }
}
