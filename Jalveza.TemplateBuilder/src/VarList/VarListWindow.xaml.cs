/*
 * Shows a variable list in a themed WPF window, driven by a VarListViewModel and a hosted refEdit
 * control. The constructor applies the current theme style, wires the view model's OK and Cancel
 * events and refEdit's resize and visibility events, then sets DataContext and initializes the
 * view model. When refEdit asks to minimize, the window caps its height at 100 and hides its main
 * content. On restore it brings back the saved heights. ButtonOkClicked lets the caller tell an OK
 * close from any other close.
 */
using System.Windows;
using Jalveza.TemplateBuilder.GUI.VarList.ViewModels;
using Jalveza.TemplateBuilder.Properties;

namespace Jalveza.TemplateBuilder.GUI.VarList
{
    /// <summary>
    /// Interaktionslogik für VarListWindow.xaml
    /// </summary>
    public partial class VarListWindow
    {
        private double _height;
        private double _maxHeight;

        public VarListWindow(VarListViewModel viewModel)
        {
            // The accent color is read before the theme is applied and written back after the
            // style is set, so the theme switch keeps the current accent.
            var color = WelralinFndWPF.Styles.AppearanceManager.Instance.AccentColor;
            var uri = WelralinFndWPF.Styles.AppearanceManager.Instance.ThemeSource ??
                      WelralinFndWPF.Styles.AppearanceManager.DefaultThemeSource;
            WelralinFndWPF.Styles.AppearanceManager.Instance.SetThemeSource(uri, false);
            var ressources = new ResourceDictionary
            {
                Source = uri
            };
            Style = (Style)ressources[typeof(WelralinFndWPF.Controls.WelralinWindow)];
            WelralinFndWPF.Styles.AppearanceManager.Instance.AccentColor = color;
            BackgroundContent = FindResource("WindowBackgroundContent2");
            InitializeComponent();
            Icon = IconUtilities.ToImageSource(Properties.Resources.Welralin);
            // The view model gets refEdit before Initialize runs, so Initialize can already use
            // it.
            viewModel.RefVars = refEdit;
            refEdit.OnResizeWindow += RefEdit_OnResizeWindow;
            viewModel.OnButtonOkClicked += viewModel_OnButtonOkClicked;
            viewModel.OnButtonCancelClicked += viewModel_OnButtonCancelClicked;
            // The WindowsFormsHost follows refEdit's visibility, collapsing so it takes no layout
            // space when refEdit is hidden.
            refEdit.VisibleChanged += (o, e) => { WindowsFormsHost.Visibility = refEdit.Visible ? Visibility.Visible : Visibility.Collapsed; };
            DataContext = viewModel;
            viewModel.Initialize();
            // This is read after InitializeComponent, so it holds the MaxHeight loaded from XAML,
            // which is reapplied on restore.
            this._maxHeight = this.MaxHeight;
        }

        private void RefEdit_OnResizeWindow(bool minimize)
        {
            var grid = FindName("MainGrid") as System.Windows.Controls.Grid;
            var canvas = FindName("MainCanvas") as System.Windows.Controls.Canvas;
            var textBlock = FindName("MainTextBlock") as System.Windows.Controls.TextBlock;
            var stack = FindName("ButtonsStackPanel") as System.Windows.Controls.StackPanel;
            // If MainGrid can't be found, the resize request is ignored.
            if (grid == null) return;
            if (minimize)
            {
                // save size for later restore
                this._height = this.Height;
                this.Hide();
                this.Show();
                // Capping MaxHeight at 100 shrinks the window to a strip while the main content is
                // hidden.
                this.MaxHeight = 100;
                grid.Visibility = System.Windows.Visibility.Hidden;
                canvas.Visibility = System.Windows.Visibility.Hidden;
                textBlock.Visibility = System.Windows.Visibility.Hidden;
                stack.Visibility = System.Windows.Visibility.Hidden;
                refEdit.ToggleWindowState();
                return;
            }
            // restore size
            this.MaxHeight = this._maxHeight;
            this.Height = this._height;
            grid.Visibility = System.Windows.Visibility.Visible;
            canvas.Visibility = System.Windows.Visibility.Visible;
            textBlock.Visibility = System.Windows.Visibility.Visible;
            stack.Visibility = System.Windows.Visibility.Visible;
            refEdit.ToggleWindowState();
        }
        public bool ButtonOkClicked { get; private set; }

        private void viewModel_OnButtonCancelClicked()
        {
            this.Close();
        }

        private void viewModel_OnButtonOkClicked()
        {
            // The flag is set before Close, so it can be read after the window closes. Cancel
            // leaves it false.
            this.ButtonOkClicked = true;
            this.Close();
        }
    }
}
