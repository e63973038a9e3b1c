/*
 * Message that pairs a ConnectedObject with a System.Data DataRow; both are set together by the
 * constructor and stay publicly settable, and neither argument is checked for null.
 */
using System.Data;
using WelveVia.Library.Entities;

namespace WelveVia.UI.SearchDialogLogic.Messages
{
    public class ConnectedObjectWasSelectedMessage
    {
        #region PROPERTIES

        /// <summary>
        /// Gets or sets the Row
        /// </summary>
        public DataRow Row { get; set; }

        /// <summary>
        /// Gets or sets ConnectedObject
        /// </summary>
        public ConnectedObject ConnectedObject { get; set; }
        #endregion
        
        #region CONSTRUCTOR
        public ConnectedObjectWasSelectedMessage(ConnectedObject connectedObject, DataRow row)
        {
            ConnectedObject = connectedObject;
            Row = row;
        }
        #endregion
        
    }
}
