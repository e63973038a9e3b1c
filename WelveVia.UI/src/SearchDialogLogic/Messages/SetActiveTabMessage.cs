/*
 * Message holding a WelralinTabPage in NewActiveTab, set by the constructor; it is built exactly
 * like SelectedTabWasChangedMessage, so receivers can tell the two apart only by type.
 */
using WelralinFndWPF.Controls; 

namespace WelveVia.UI.SearchDialogLogic.Messages
{
    public class SetActiveTabMessage 
    {

        #region PROPERTIES

        /// <summary>
        /// Gets or sets the new active tab
        /// </summary>
        public WelralinFndWPF.Controls.WelralinTabControl.WelralinTabPage NewActiveTab { get; set; }
        #endregion
        public SetActiveTabMessage(WelralinFndWPF.Controls.WelralinTabControl.WelralinTabPage newActiveTab)
        {
            NewActiveTab = newActiveTab;
        }

    }
}
