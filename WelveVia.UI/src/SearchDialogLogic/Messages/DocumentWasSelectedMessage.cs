/*
 * Message that wraps a SelectedDocumentResult, which bundles a DocInfo with its list of
 * DocInfoRevision entries; the constructor stores the reference given, without copying or checking
 * it.
 */
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Entities;

namespace WelveVia.UI.SearchDialogLogic.Messages
{
    public class DocumentWasSelectedMessage 
    {
        #region PROPERTIES

        /// <summary>
        /// Gets or sets the selected document result
        /// </summary>
        public SelectedDocumentResult SelectedDocumentResult { get; set; }

        #endregion
        #region CONSTRUCTOR
        public DocumentWasSelectedMessage(SelectedDocumentResult selectedDocumentResult)
        {
            SelectedDocumentResult = selectedDocumentResult;
        }
        #endregion
    }
}
