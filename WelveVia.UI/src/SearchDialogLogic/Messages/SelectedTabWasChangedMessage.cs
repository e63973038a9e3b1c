/*
 * Message carrying one WelralinTabPage, the page type nested in WelralinTabControl, set by the
 * constructor and readable or replaceable through SelectedTab.
 */
using WelralinFndWPF.Controls; 

namespace WelveVia.UI.SearchDialogLogic.Messages
{
    public class SelectedTabWasChangedMessage 
    {
        #region PROPERTIES

        public WelralinFndWPF.Controls.WelralinTabControl.WelralinTabPage SelectedTab { get; set; }
        #endregion
        #region CONSTRUCTOR
        public SelectedTabWasChangedMessage(WelralinFndWPF.Controls.WelralinTabControl.WelralinTabPage selectedTab)
        {
            SelectedTab = selectedTab;
        }
        #endregion
    }
}
