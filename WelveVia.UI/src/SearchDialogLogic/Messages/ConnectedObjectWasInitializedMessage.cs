/*
 * Message that holds one ConnectedObject, given at construction and exposed through a settable
 * property; a null argument is stored as is, since the constructor does no checking.
 */
using WelveVia.Library.Entities;
using Welralin.Fnd.DataAccess;

namespace WelveVia.UI.SearchDialogLogic.Messages
{
    public class ConnectedObjectWasInitializedMessage
    {
        
        #region PROPERTIES

        /// <summary>
        /// Gets or sets the ConnectedObject
        /// </summary>
        public ConnectedObject ConnectedObject { get; set; }
        #endregion
        #region CONSTRUCTOR
        public ConnectedObjectWasInitializedMessage(ConnectedObject connectedObject)
        {
            ConnectedObject = connectedObject;
        }
        #endregion
    }
}
