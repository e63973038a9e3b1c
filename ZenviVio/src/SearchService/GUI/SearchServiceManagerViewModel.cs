/*
 * Runs the search started from the starter window. After a logon it opens either the SQL dialog or
 * the connected-objects search dialog, depending on the mode, and turns the chosen rows or objects
 * into one result string. Each assignment to Result is pushed straight to OnResult, which the
 * window forwards to whoever opened it. Errors from the logon or either dialog are caught in one
 * place and shown as a message.
 */
namespace ZenviVio.SearchService.GUI
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using WelralinFndWPF.Controls;
    using WelralinFndWPF.Infrastructure;
    using JaltaRix;
    using WelveVia.Library.Entities;
    using WelveVia.UI;

    internal class SearchServiceManagerViewModel : ViewModelBase
    {
        private readonly SearchServiceMode _serviceMode;
        private readonly SearchService _searchService;
        public Action<string> OnResult;
        private string _result;

        public string Result
        {
            get => _result;
            set
            {
                _result = value;
                // Fires on every set, even with an unchanged value; the constructor's empty string
                // goes nowhere because OnResult is still null then.
                if (OnResult != null) OnResult(_result);
            }
        }
        
        internal SearchServiceManagerViewModel(SearchServiceMode serviceMode, SearchService searchService)
        {
            _serviceMode = serviceMode;
            _searchService = searchService;
            Result = string.Empty;
        }

        public ICommand StartDialogCommand => new RelayCommand(OnStartDialogCommand);

        private void OnStartDialogCommand()
        {
            try
            {
                // Without the host application API there is no cursor to manage, so the command
                // does nothing.
                if (Globals.Instance.ApplicationApi == null) return;
                
                Globals.Instance.ApplicationApi.ShowWaitCursor();

                // A failed logon only restores the cursor; no dialog opens.
                if (new DataAccess().LogOn() == false)
                {
                    Globals.Instance.ApplicationApi.ShowNormalCursor();
                    return;
                }

                Globals.Instance.ApplicationApi.ShowNormalCursor();

                switch (_serviceMode)
                {
                    case SearchServiceMode.ConnectedObjects:
                        ShowConnectedObjectsDialog();
                        break;

                    case SearchServiceMode.Sql:
                        ShowSqlDialog();
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                // The cursor is restored here too, because an exception may be thrown while the
                // wait cursor is still showing.
                if (Globals.Instance.ApplicationApi != null) Globals.Instance.ApplicationApi.ShowNormalCursor();
                WelralinDialog.ShowMessage(ex.Message, switchContext: false);
            }
        }

        internal void CleanUp()
        {
            OnResult = null;
            // OnResult is cleared first, so this null is not sent to the former listener.
            Result = null;
        }

        private void ShowSqlDialog()
        {
            if (_searchService == null) throw new ArgumentNullException(nameof(_searchService));
            
            var dialog = new SqlDialog(GenerateSqlQueryForSearchService(), _searchService.ResultColumn, _searchService.SelectionMode);
            // The dialog is owned by whichever window is active, or by none if no window is
            // active.
            var activeWindow = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            dialog.Owner = activeWindow;
            dialog.ShowDialog();
            // Only a confirmed dialog changes Result; cancelling leaves the previous value.
            if (dialog.DialogResult == true) Result = dialog.Result;
        }

        private string GenerateSqlQueryForSearchService()
        {
            var builder = new StringBuilder();
            // With Columns "id, name", From "items", Where "qty > 0" and an empty OrderBy, this
            // yields "select id, name from items where qty > 0"; the parts are inserted as given.
            builder.Append($"select {_searchService.Columns} from {_searchService.From}");
            if (!string.IsNullOrEmpty(_searchService.Where)) builder.Append(" where " + _searchService.Where);
            if (!string.IsNullOrEmpty(_searchService.OrderBy)) builder.Append(" order by " + _searchService.OrderBy);
            return builder.ToString();
        }

        private void ShowConnectedObjectsDialog()
        {
            var selectedConnectedObjects = SearchDialog.ShowDialog(null, true).SelectedConnectionObjectsResult;
            var results = new StringBuilder();
            // No selection leaves Result unchanged.
            if (selectedConnectedObjects == null || selectedConnectedObjects.Any() == false) return;

            foreach (var connectionObject in selectedConnectedObjects)
            {
                // Keys are joined in selection order with no separator.
                results.Append(connectionObject.ObjectKeyDescription);
            }
            Result = results.ToString();
        }
    }
}
