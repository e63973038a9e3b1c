/*
 * Unknown, Loaded, Loading and NoChildren carry the distinct values 0 to 3, and every other name
 * is an alias of one of them.
 */
namespace WelveVia.Library.ConnectedObjectsServices.Enums
{
    /// <summary>
    /// Load state of a tree node's children. The three trees of the search dialog name the same
    /// states differently; each spelling has the value of its meaning. A new node holds the default,
    /// "not loaded yet", which is the state every tree loads children from (Results: Expanded,
    /// equipment objects: Collapsed, document folders: Empty).
    /// </summary>
    public enum TreeViewFolderState
    {
        Unknown,
        Empty = Unknown,
        Collapsed = Unknown,
        Expanded = Unknown,
        /// <summary>
        /// Because aliases share a value, a switch cannot list two aliases as separate cases, and
        /// ToString returns one name per value whichever alias was assigned.
        /// </summary>
        Loaded,
        Downloaded = Loaded,
        Full = Loaded,
        Loading,
        Downloading = Loading,
        NoChildren
    }
}
