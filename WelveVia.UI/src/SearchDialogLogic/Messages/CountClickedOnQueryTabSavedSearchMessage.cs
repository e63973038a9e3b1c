/*
 * Message carrying one SavedQuery as CurrentSavedQuery; it matches
 * SearchClickedOnQueryTabSavedSearchMessage member for member, so the type alone distinguishes the
 * two.
 */
using Welralin.Fnd.DataAccess.SavedQueryManager;

namespace WelveVia.UI.SearchDialogLogic.Messages
{
    public class CountClickedOnQueryTabSavedSearchMessage 
    {

        #region PROPERTIES

        /// <summary>
        /// Gets or sets the current saved query. 
        /// </summary>
        public SavedQuery CurrentSavedQuery { get; set; }
        #endregion
        public CountClickedOnQueryTabSavedSearchMessage(SavedQuery savedQuery)
        {
            CurrentSavedQuery = savedQuery;
        }
    }
}
