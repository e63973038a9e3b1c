using Welralin.Fnd.Base;

namespace JaltaRix
{
    /// <summary>The check-in in the form its callers use with the flag passed by ref (DataAccess writes it as out).</summary>
    public static class DataAccessExtensions
    {
        public static bool CreateAndCheckInDocument(this DataAccess da, WelralinDocumentInfo doc, string setState, string connectionsAttributes, ref bool canceled, bool useStreaming = false, bool unsafeMode = false)
        {
            return da.CreateAndCheckInDocument(doc, setState, connectionsAttributes, out canceled, useStreaming, unsafeMode);
        }
    }
}
