using System.Collections.Generic;
using WelveVia.Library.Entities;
using WelveVia.Library.FindDocumentService.Entities;

namespace WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Entities
{
    /// <summary>
    /// Carries the chosen document and its revisions together in DocumentWasSelectedMessage.
    /// </summary>
    public class SelectedDocumentResult
    {
        
        #region PROPERTIES

        ///<summary>
        ///Gets or sets the selected document info element
        ///</summary>
        public DocInfo SelectedDocumentInfo { get; set; }    
    
        ///<summary>
        ///Gets or sets document revisions for the selected document
        ///</summary>
        public IList<DocInfoRevision> DocumentRevisions { get; set; }

        #endregion
        
        #region METHODS
        #endregion
    }
}
