/*
 * Message that carries one ConnectedObject, set by the constructor and kept in a public settable
 * property, so receivers can read or replace it.
 */
using WelveVia.Library.Entities;

namespace WelveVia.UI.SearchDialogLogic.Messages
{
    public class ConnectedObjectWasClearedMessage  
    {
        #region PROPERTIES
        /// <summary>
        /// Gets or sets ConnectedObject
        /// </summary>
        public ConnectedObject ConnectedObject { get; set; }
        #endregion
        #region CONSTRUCTOR
        public ConnectedObjectWasClearedMessage(ConnectedObject connectedObject)
        {
            ConnectedObject = connectedObject;
        }
        #endregion
    }
}
