using WelralinFndWPF.Controls;
using WelralinFndWPF.Styles;
using System;
using System.Windows;

namespace WelveVia.UI.Views.Query
{

    /// <summary>
    /// Interaction logic for AddVariablesWindow.xaml
    /// </summary>
    public partial class AddVariablesWindow :WelralinWindow
    {
        public AddVariablesWindow(AddVariablesViewModel viewModel)
        {
            #region BackgroundContent workaround. See http://avalondock.codeplex.com/discussions/273828
            // There is a bug with the styling of the grid control when used in dockable panes:
            // Issue tracking item for this problem:
            // http://avalondock.codeplex.com/discussions/273828
            // Category = 3202: Workaround for Background not set when grid is inside floating window.

            // Need to save accent color, sincw resetting the Theme source causes it to reset to zero!
            var accentColor = AppearanceManager.Instance.AccentColor;
            var resourceURI = AppearanceManager.Instance.ThemeSource ??
                              AppearanceManager.DefaultThemeSource;
            // Re-applying the theme source is what resets the accent colour restored below.
            AppearanceManager.Instance.SetThemeSource(resourceURI, false);
            var genericAppStyle = new ResourceDictionary { Source = resourceURI };
            #pragma warning disable 612
            // Suppresses the obsolete-member warning 612 only for this lookup of the window style
            // in the theme dictionary.
            Style = (Style)genericAppStyle[typeof(WelralinWindow)];
            #pragma warning restore 612

            // Restore the accent color!
            AppearanceManager.Instance.AccentColor = accentColor;
            #endregion

            // FindResource throws if no resource has this key.
            BackgroundContent = FindResource("WindowBackgroundContent2");

            InitializeComponent();

            DataContext = viewModel;
            // A caller-supplied CloseAction is kept. Otherwise closing the view model closes this
            // window.
            if (viewModel.CloseAction == null)
                viewModel.CloseAction = new Action(() => base.Close());
        }
    }
}
