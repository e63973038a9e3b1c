/*
 * Implements the save and test commands of the custom-query dialog. Both run the same check: a
 * building block's query is validated, and any other query is executed against the database. An
 * empty string from either check means it passed. Save keeps the dialog open on failure and closes
 * it with true on success, while Test only reports the outcome.
 */
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Jalveza.TemplateBuilder.Properties;
using static JaltaRix.Globals;

namespace Jalveza.TemplateBuilder.GUI.CustomQueryDialog
{
    public partial class CustomQueryVm
    {
        /// <summary>
        /// A building block takes the name and query when its query runs; a connected object's
        /// custom query is stored in the document.
        /// </summary>
        private void OnSaveQuery()
        {
            string error = DocBlock != null ? ValidateDocBlockQuery() : TestPropertyQuery();
            if (!string.IsNullOrEmpty(error))
            {
                OfficeDialog.ShowError(error);
                return;
            }
            if (DocBlock != null)
            {
                DocBlock.BlockName = Description;
                DocBlock.BlockQuery = Query;
            }
            else
            {
                _customQueryServices.SaveQueryToXml(Description, Query);
            }
            CloseAction?.Invoke(true);
        }

        private void OnTestQuery()
        {
            string error = DocBlock != null ? ValidateDocBlockQuery() : TestPropertyQuery();
            OfficeDialog.ShowMessage(string.IsNullOrEmpty(error) ? Resources.lblSucceeded : Resources.lblFailed + ": " + error);
        }

        private string TestPropertyQuery()
        {
            var da = AGlobal._gDbAccess;
            // Clears any parameters that earlier queries left on the shared data-access object
            // before this query runs.
            da.Parameters.Clear();
            // Bind variables are replaced first, then the {APPOWNER} token is replaced with the
            // connection's application owner.
            da.RunSQLQuery(UnSupportedObjectsService.ReplaceBindVariables(Query).Replace("{APPOWNER}", AGlobal._gConnection.AppOwner));
            return da.DataAccess._result.Success ? string.Empty : da.DataAccess._result.LastErrorMessage;
        }
    }
}
