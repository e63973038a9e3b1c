/*
 * Groups, as mutable public fields, the settings for one folder tree that GetFirstLevelFolders and
 * GetFolderChildren receive. IsReadOnly is a string-to-bool delegate and may be left null.
 */
using System;

namespace WelveVia.Library.ConnectedObjectsServices.Entites
{
    public class TreeFolderDefinition
    {
        public string ViewName;
        public string ParentFolderId;
        public string FolderId;
        public string FolderName;
        public string FolderDescription;
        public string FilterDescription;
        public string Mode;
        public string ReadOnlyExpression;
        public Func<string, bool> IsReadOnly;
        public bool CreateStructure;
    }
}
