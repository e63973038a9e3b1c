namespace Welralin.GUI.WPF
{
    using System.Windows;
    using System.Windows.Controls;
    using Welralin.Fnd.Library;
    using WelralinFndWPF.Controls;
    using WelralinFndWPF.Styles;

    /// <summary>
    /// Interaction logic for WelralinLogon.xaml
    /// </summary>
    public partial class WelralinLogon : WelralinWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WelralinLogon"/> class. 
        /// </summary>
        public WelralinLogon()
        {
            //// Sync the appearance of the windows with the rest of the App
            AppearanceManager.Sync();
            this.BackgroundContent = this.FindResource("WindowBackgroundContent2");

            // TabIndex can only be set after InitializeComponent has created the named controls.
            this.InitializeComponent();

            this.BtnOk.TabIndex = 5;
            this.BtnCancel.TabIndex = 6;
            this.AdvOptExpander.TabIndex = 7;

            this.DataContext = new WelralinLogonViewModel { CloseAction = ok => { this.DialogResult = ok; this.Close(); } };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WelralinLogon"/> class. 
        /// </summary>
        /// <param name="application">Application logging in for.</param>
        public WelralinLogon(string application)
        {
            //// Sync the appearance of the windows with the rest of the App
            AppearanceManager.Sync();
            this.BackgroundContent = this.FindResource("WindowBackgroundContent2");

            this.InitializeComponent();

            this.BtnOk.TabIndex = 5;
            this.BtnCancel.TabIndex = 6;
            this.AdvOptExpander.TabIndex = 7;

            this.DataContext = new WelralinLogonViewModel(application) { CloseAction = ok => { this.DialogResult = ok; this.Close(); } };
        }

        private void Expander_OnCollapsed(object sender, RoutedEventArgs e)
        {
            ((Expander)sender).Margin = new Thickness(0, 0, 0, -41);
            // Restores the folded order of OK, Cancel, expander; without it the buttons keep 16
            // and 17 from the expanded layout.
            this.BtnOk.TabIndex = 5;
            this.BtnCancel.TabIndex = 6;
            ((Expander)sender).TabIndex = 7;
            // Focus moves to OK because the fields that may have held it are now hidden.
            this.BtnOk.Focus();

            // The folded dialog uses the second background, matching the one set at construction.
            this.BackgroundContent = this.FindResource("WindowBackgroundContent2");
        }

        private void Expander_OnExpanded(object sender, RoutedEventArgs e)
        {
            ((Expander)sender).Margin = new Thickness(0, 0, 0, 0);
            ((Expander)sender).TabIndex = 5;
            this.TxtExtServer.TabIndex = 6;
            this.TxtAppOwnr.TabIndex = 7;
            // OK and Cancel jump past the advanced fields so Tab walks expander, server, owner,
            // then the buttons.
            this.BtnOk.TabIndex = 16;
            this.BtnCancel.TabIndex = 17;
            ((Expander)sender).Focus();

            this.BackgroundContent = this.FindResource("WindowBackgroundContent");
        }

        // A PasswordBox has no bindable Password: the view model's value is handed over both ways here.
        private void WelralinWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = (WelralinLogonViewModel)this.DataContext;
            this.TxtPassword.Password = viewModel.Password ?? string.Empty;
            viewModel.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(viewModel.Password) && this.TxtPassword.Password != (viewModel.Password ?? string.Empty))
                    this.TxtPassword.Password = viewModel.Password ?? string.Empty;
            };
        }

        private void TxtPassword_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((WelralinLogonViewModel)this.DataContext).Password = this.TxtPassword.Password;
        }

        private void WelralinWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only growth can push the window off screen, so shrinking never moves it.
            if (e.NewSize.Height > e.PreviousSize.Height)
            {
                if (this.Top + e.NewSize.Height > SystemParameters.PrimaryScreenHeight)
                {
                    // Recentres vertically on the primary screen rather than just pulling the
                    // bottom edge up, e.g. a 700-high window on a 1080 screen gets Top = 190.
                    this.Top = (SystemParameters.PrimaryScreenHeight - e.NewSize.Height) / 2;
                }
            }
        }
    }
}
