using Welralin.Fnd.Base;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    /// <summary>The check-in in the form CheckInHelper calls it: its flag passed by ref (JaltaRix writes it as out).</summary>
    internal static class DataAccessExtensions
    {
        public static bool CreateAndCheckInDocument(this JaltaRix.DataAccess da, WelralinDocumentInfo doc, string setState, string connectionsAttributes, ref bool canceled, bool useStreaming = false, bool unsafeMode = false)
        {
            return da.CreateAndCheckInDocument(doc, setState, connectionsAttributes, out canceled, useStreaming, unsafeMode);
        }
    }
}
