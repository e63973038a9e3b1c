/*
 * Shows the rows of a SQL query in a list and hands the picked value back to the caller through
 * Result.
 */
namespace ZenviVio.SearchService.GUI
{
    using System.Runtime.InteropServices;
    using System.Windows.Controls;
    using WelralinFndWPF.Controls;
    using WelralinFndWPF.Styles;

    [ComVisible(false)]
    public partial class SqlDialog : WelralinWindow
    {
        public string Result { get; set; }

        public SqlDialog(string query, string resultColumn, SelectionMode selectionMode)
        {
            InitializeComponent();
            AppearanceManager.Sync();
            var viewModel = new SqlDialogViewModel(query, resultColumn, selectionMode)
            {
                OnResult = r => { Result = r; DialogResult = true; Close(); }
            };
            DataContext = viewModel;
            // The rows are fetched once the dialog shows; Multiple mode returns the list's selection.
            viewModel.SelectedDataRows = RecordsListView.SelectedItems;
            Loaded += (sender, args) => viewModel.InitializeCommand.Execute(null);
        }
    }
}
