using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WelralinFndWPF.Controls;

namespace Selrador.OfficeAutomationCore.GUI
{
    /// <summary>The Options window: one tab per page; a page is initialised when shown and saved on OK.</summary>
    public partial class OptionsWindow : WelralinWindow
    {
        public List<OptionsPageViewModel> Pages { get; }
        public OptionsPageViewModel SelectedPage { get; set; }

        /// <summary>
        /// Without pages the window shows the version and licence pages, and the administrative tasks once a connection
        /// exists (the page shows its environment); without a selection, the first page.
        /// </summary>
        public OptionsWindow(IEnumerable<OptionsPageViewModel> pages, OptionsPageViewModel selectedPage)
        {
            Pages = pages?.ToList() ?? new List<OptionsPageViewModel> { new VersionInfoViewModel(), new LicenseInfoViewModel() };
            if (pages == null && JaltaRix.Globals.AGlobal.Connection != null)
                Pages.Add(new AdministrativeTasksViewModel());
            SelectedPage = selectedPage ?? Pages[0];
            SelectedPage.Initialize();
            DataContext = this;
            InitializeComponent();
        }

        private void Pages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (tabPages.SelectedItem as OptionsPageViewModel)?.Initialize();
        }

        /// <summary>The administrative tasks' password box: a wrong admin password leaves the tasks locked.</summary>
        private void Authorize_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            if (!((OptionsPageViewModel)button.DataContext).Authorize(((PasswordBox)button.Tag).Password))
                WelralinDialog.ShowMessage(Properties.Resources.text_WrongPassword);
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            foreach (var page in Pages)
                page.Save();
            DialogResult = true;
        }
    }
}
