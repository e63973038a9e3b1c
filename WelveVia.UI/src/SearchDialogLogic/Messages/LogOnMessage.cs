/*
 * Has no members, so the type by itself is the message.
 */
namespace WelveVia.UI.SearchDialogLogic.Messages
{

    public class LogOnMessage
    {
        #region PROPERTIES
       
        #endregion
        
        #region METHODS
        #endregion
    }
}
