using JaltaRix;
using Microsoft.Office.Interop.Outlook;

namespace Dorvalin.DocMan.Helpers
{
    public partial class OutlookItems
    {
        private JaltaRix.DataAccess _dataAccess;

        /// <summary>Watches a sync folder: each mail added to it goes to ItemAdded with the folder's settings.</summary>
        public OutlookItems(MAPIFolder folder, WelralinOutlookSync syncFolder) : this()
        {
            Folder = folder;
            outlookSyncFolder = syncFolder;
            items = folder.Items;
            items.ItemAdd += item => ItemAdded(item, folder.FullFolderPath, syncFolder);
        }

        /// <summary>The folder under the root folders of the store whose full path is the given one, or null.</summary>
        public static MAPIFolder FindFolder(NameSpace nameSpace, string fullFolderPath)
        {
            foreach (MAPIFolder root in nameSpace.Folders)
            {
                var found = FindFolder(root, fullFolderPath);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static MAPIFolder FindFolder(MAPIFolder folder, string fullFolderPath)
        {
            if (folder.FullFolderPath == fullFolderPath)
                return folder;
            foreach (MAPIFolder child in folder.Folders)
            {
                var found = FindFolder(child, fullFolderPath);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
