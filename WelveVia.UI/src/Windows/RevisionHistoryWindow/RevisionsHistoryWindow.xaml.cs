using WelralinFndWPF.Controls;

namespace WelveVia.UI.Windows.RevisionHistoryWindow
{
    /// <summary>The revision history of one document, opened from the results and the recently used list.</summary>
    public partial class RevisionsHistoryWindow : WelralinWindow
    {
        public RevisionsHistoryWindow(RevisionsHistoryViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
