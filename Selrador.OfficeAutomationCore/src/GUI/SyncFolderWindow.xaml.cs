using WelralinFndWPF.Controls;

namespace Selrador.OfficeAutomationCore.GUI
{
    /// <summary>The sync of an Outlook sync folder (SyncFolderViewModel): count its object's mails since a date, then sync them.</summary>
    public partial class SyncFolderWindow : WelralinWindow
    {
        public SyncFolderWindow()
        {
            InitializeComponent();
        }
    }
}
