namespace Welralin.Fnd.Library
{
    /// <summary>What the document-management add-in keeps for the running session.</summary>
    public static class DocManRegistry
    {
        /// <summary>The ERP version the quick delivery compares with (set by WelralinDataAccess.CheckVersion).</summary>
        public static string DocManHostVersionToCompareTo;
    }
}
