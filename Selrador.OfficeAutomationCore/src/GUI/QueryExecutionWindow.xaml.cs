using WelralinFndWPF.Controls;

namespace Selrador.OfficeAutomationCore.GUI
{
    /// <summary>The SQL console of the administrative tasks (QueryExecutionViewModel).</summary>
    public partial class QueryExecutionWindow : WelralinWindow
    {
        public QueryExecutionWindow()
        {
            InitializeComponent();
            DataContext = new QueryExecutionViewModel { CloseAction = ok => Close() };
        }
    }
}
