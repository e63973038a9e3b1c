namespace WelveVia.UI.Windows.ObjectConnectionWindow
{
    /// <summary>What the object-connection window shows: the search tabs or one of the two result panels.</summary>
    public enum MainWindowMode
    {
        Search,
        FindDocumentResults,
        BussinessObjectResults
    }
}
