/*
 * Message that hands over a list of ConnectedObject values; the constructor stores the caller's
 * list reference itself, so later changes to that list show through the property.
 */
using System.Collections.Generic;
using WelveVia.Library.Entities;

namespace WelveVia.UI.SearchDialogLogic.Messages
{
    public class ConnectedObjectsLoadedMessage 
    {
        #region PROPERTIES

        /// <summary>
        /// Gets or sets the connected objects
        /// </summary>
        public IList<ConnectedObject> ConnectedObjects { get; set; }

        #endregion

        #region CONSTRUCTOR
        public ConnectedObjectsLoadedMessage(IList<ConnectedObject> connectedObjects)
        {
            ConnectedObjects = connectedObjects;
        }
        #endregion
    }
}
