/*
 * Message carrying the ConnectedObject passed to its constructor as SelectedConnectedObject;
 * CountClickedOnQueryTabMessage has the same shape, so only the type tells the two apart.
 */
using WelveVia.Library.Entities;

namespace WelveVia.UI.SearchDialogLogic.Messages
{
    public class SearchClickedOnQueryTabMessage 
    {
        #region PROPERTIES

        /// <summary>
        /// Gets or sets the selected connected object
        /// </summary>
        public ConnectedObject SelectedConnectedObject { get; set; }
        #endregion
        public SearchClickedOnQueryTabMessage(ConnectedObject selectedConnectedObject)
        {
            SelectedConnectedObject = selectedConnectedObject;
        }
    }
}
