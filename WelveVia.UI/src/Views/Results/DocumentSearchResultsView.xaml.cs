namespace WelveVia.UI.Views.Results
{
    /// <summary>
    /// Interaction logic for DocumentSearchResultsView.xaml
    /// </summary>
    public partial class DocumentSearchResultsView
    {
        /// <summary>
        /// No logic here; the view is only built from its XAML.
        /// </summary>
        public DocumentSearchResultsView()
        {
            InitializeComponent();
        }
    }
}
