/*
 * Internal message with two settable strings, a document number and revision, and only the default
 * constructor, so both start null.
 */
namespace WelveVia.UI.SearchDialogLogic.Messages
{
    internal class ShowRevisionHistoryClickedMessage
    {
        #region PROPERTIES
        public string DocumentNumber { get; set; }

        public string DocumentRevision { get; set; }
        #endregion
        #region METHODS
        #endregion
    }
}
