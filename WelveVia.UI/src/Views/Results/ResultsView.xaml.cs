namespace WelveVia.UI.Views.Results
{
    /// <summary>
    /// Interaction logic for ResultsView.xaml
    /// </summary>
    public partial class ResultsView
    {
        /// <summary>
        /// No logic here; the view is only built from its XAML.
        /// </summary>
        public ResultsView()
        {
            InitializeComponent();
        }
    }
}
