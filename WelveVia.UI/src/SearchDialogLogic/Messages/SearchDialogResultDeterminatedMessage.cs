/*
 * Message carrying an ObservableCollection of ConnectedObject values; the constructor keeps the
 * same collection instance, so receivers that add or remove items change the sender's collection
 * and raise its change notifications.
 */
using System.Collections.ObjectModel;
using WelveVia.Library.Entities;

namespace WelveVia.UI.SearchDialogLogic.Messages
{
    public class SearchDialogResultDeterminatedMessage 
    {

        #region PROPERTIES
        /// <summary>
        /// Gets or sets selected the connected objects list
        /// </summary>
        public ObservableCollection<ConnectedObject> SelectedConnectedObjectsList { get; set; }
        #endregion
        #region CONSTRUCTOR
        public SearchDialogResultDeterminatedMessage(ObservableCollection<ConnectedObject> selectedConnectedObjectsList)
        {
            SelectedConnectedObjectsList = selectedConnectedObjectsList;
        }
        #endregion
    }
}
