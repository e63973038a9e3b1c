/*
 * Builds the file-selection window. It applies the current theme and its window style, keeping the
 * accent color, before the XAML loads. It then binds the view model and gives it a close action if
 * it has none.
 */
using System.Windows;
using Welralin.Fnd.Globals;
using WelralinFndWPF.Styles;

namespace Welralin.GUI.WPF
{
    public partial class SelectViewFileWindow : WelralinFndWPF.Controls.WelralinWindow
    {
        public SelectViewFileWindow(SelectViewFileViewModel viewModel)
        {
            var accentColor = AppearanceManager.Instance.AccentColor;
            var themeSource = AppearanceManager.Instance.ThemeSource;
            if (themeSource == null)
                themeSource = AppearanceManager.DefaultThemeSource;
            AppearanceManager.Instance.SetThemeSource(themeSource, false);

            var resourceDictionary = new ResourceDictionary() { Source = themeSource };
            // Looks up the WelralinWindow style in the theme dictionary by its type key and
            // applies it to this window.
            Style = (Style)resourceDictionary[typeof(WelralinFndWPF.Controls.WelralinWindow)];
            // Reapplies the accent color that was read before the theme source was set.
            AppearanceManager.Instance.AccentColor = accentColor;

            BackgroundContent = FindResource("WindowBackgroundContent2");
            InitializeComponent();
            DataContext = viewModel;
            // A CloseAction the caller already supplied is kept; only a missing one is replaced by
            // closing this window.
            if (viewModel.CloseAction == null)
            {
                viewModel.CloseAction = () =>
                    {
                        Close();
                    };
            }
        }
    }
}
