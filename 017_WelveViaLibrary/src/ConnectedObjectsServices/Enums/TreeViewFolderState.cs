namespace WelveVia.Library.ConnectedObjectsServices.Enums
{
    public enum TreeViewFolderState
    {
        Unknown,
        Empty,
        Loaded,
        Loading
    }
}
