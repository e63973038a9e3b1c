namespace WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Enums
{
    /// <summary>Which file of a document revision is fetched: the view copy or the original (DocsManager spells the original "Full").</summary>
    public enum DocumentType
    {
        View,
        Original,
        Full = Original
    }
}
