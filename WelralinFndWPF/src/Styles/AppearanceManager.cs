using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using WelralinFndWPF.Helpers;

namespace WelralinFndWPF.Styles
{
    /// <summary>
    /// Holds the current theme (a resource dictionary of this library) and accent colour, and
    /// applies them to the application's resources, creating the WPF application object when a
    /// host (an Office add-in, a WinForms program) has none.
    /// </summary>
    public class AppearanceManager
    {
        public static readonly Uri DefaultThemeSource = new Uri("/Welralin.Fnd.WPF;component/Styles/Default.xaml", UriKind.Relative);
        public static readonly Uri ClassicThemeSource = new Uri("/Welralin.Fnd.WPF;component/Styles/Classic.xaml", UriKind.Relative);
        public static readonly Uri ModernLightThemeSource = new Uri("/Welralin.Fnd.WPF;component/Styles/ModernLight.xaml", UriKind.Relative);

        private static AppearanceManager _instance;
        private ResourceDictionary _theme;
        private Color _accentColor;

        public static AppearanceManager Instance => _instance ?? (_instance = new AppearanceManager());

        /// <summary>
        /// Makes sure the application object exists and carries the current theme.
        /// </summary>
        public static void Sync()
        {
            if (Application.Current == null)
                new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            WpfHelper.HookCommandRequery();
            if (Instance._theme == null || !Application.Current.Resources.MergedDictionaries.Contains(Instance._theme))
                Instance.SetThemeSource(Instance.ThemeSource ?? DefaultThemeSource, Instance._theme == null);
        }

        private Uri _themeSource;

        public Uri ThemeSource
        {
            get { return _themeSource; }
            set { SetThemeSource(value, true); }
        }

        public Color AccentColor
        {
            get { return _accentColor; }
            set
            {
                if (Application.Current == null) Sync();
                _accentColor = value;
                Application.Current.Resources["AccentColor"] = value;
                Application.Current.Resources["Accent"] = new SolidColorBrush(value);
            }
        }

        /// <summary>
        /// Replaces the theme dictionary. With useThemeAccentColor the theme's own accent colour
        /// is taken; otherwise the current accent colour is kept.
        /// </summary>
        public void SetThemeSource(Uri source, bool useThemeAccentColor)
        {
            if (Application.Current == null) new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            var theme = new ResourceDictionary { Source = source };
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            if (_theme != null) dictionaries.Remove(_theme);
            foreach (var old in dictionaries.Where(d => d.Source == source).ToList()) dictionaries.Remove(old);
            dictionaries.Add(theme);
            _theme = theme;
            _themeSource = source;
            AccentColor = useThemeAccentColor && theme.Contains("AccentColor") ? (Color)theme["AccentColor"] : _accentColor;
        }
    }
}
