using System.Linq;
using System.Windows.Interop;
using JaltaRix;
using Microsoft.Office.Core;
using Selrador.OfficeAutomationCore.GUI;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Selrador.OfficeAutomationCore
{
    public partial class Connect
    {
        /// <summary>The sync button is Outlook's: it syncs the folder the explorer shows.</summary>
        public bool ButtonSync_GetVisible(IRibbonControl control) => appType == Welralin.Fnd.Base.ADDOMSOType.Outlook;

        /// <summary>
        /// The sync dialog over the Outlook window for the folder the explorer shows, when it is one of the user's sync
        /// folders; otherwise a message that it is none.
        /// </summary>
        public void BtnSync_OnAction(IRibbonControl control)
        {
            SyncFolderViewModel model = CurrentSyncFolder();
            if (model == null)
            {
                OfficeDialog.ShowMessage(Properties.Resources.msgSyncFolderNotFound);
                return;
            }
            var window = new SyncFolderWindow { DataContext = model };
            model.CloseAction = result => window.DialogResult = result;
            new WindowInteropHelper(window).Owner = _applicationObject.GetWindowHandle();
            window.ShowDialog();
        }

        /// <summary>
        /// The user's sync folder that the explorer shows, with its class, format and first connected object (the key
        /// value of the first of its ';'-separated "row id|key value|…" entries); null when the folder is none of them.
        /// </summary>
        internal SyncFolderViewModel CurrentSyncFolder()
        {
            string path = ((Outlook.Application)application).ActiveExplorer()?.CurrentFolder?.FullFolderPath;
            WelralinOutlookSync folder = OutlookSyncFolders.LoadOutlookSyncFolders().FirstOrDefault(f => f.FolderPath == path);
            if (folder == null)
                return null;
            string objectKey = (folder.Objectconnection ?? string.Empty).Split(';')[0].Split('|').ElementAtOrDefault(1);
            return new SyncFolderViewModel(folder.FolderPath, objectKey, folder.SelectedDocClassVal, folder.SelectedDocClassFormat);
        }
    }
}
