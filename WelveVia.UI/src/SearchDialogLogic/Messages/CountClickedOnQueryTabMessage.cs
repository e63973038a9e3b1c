/*
 * Message carrying the ConnectedObject passed to its constructor as SelectedConnectedObject;
 * SearchClickedOnQueryTabMessage has the same shape, so only the type tells the two apart.
 */
using WelveVia.Library.Entities;

namespace WelveVia.UI.SearchDialogLogic.Messages
{
    public class CountClickedOnQueryTabMessage 
    {

        #region PROPERTIES

        /// <summary>
        /// Gets or sets the selected connected object
        /// </summary>
        public ConnectedObject SelectedConnectedObject { get; set; }
        #endregion
        public CountClickedOnQueryTabMessage(ConnectedObject selectedConnectedObject)
        {
            SelectedConnectedObject = selectedConnectedObject;
        }
    }
}
