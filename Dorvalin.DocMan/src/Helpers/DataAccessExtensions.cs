/*
 * Each extension forwards its arguments unchanged to the DataAccess overload of the same name and
 * returns that call's result, so callers can keep ref variables.
 */
using JaltaRix;
using Welralin.Fnd.Base;

namespace Dorvalin.DocMan
{
    /// <summary>DataAccess calls in the form the add-in uses, with the flags passed by ref (DataAccess writes them as out).</summary>
    internal static class DataAccessExtensions
    {
        /// <summary>
        /// The call writes canceled as out, so whatever value the caller set beforehand is
        /// overwritten.
        /// </summary>
        public static bool CheckInExisting(this DataAccess da, WelralinDocumentInfo doc, string setState, bool deleteOriginal, ref bool canceled) =>
            da.CheckInExisting(doc, setState, deleteOriginal, out canceled);

        /// <summary>
        /// Omitted optional arguments forward these defaults: no extra attributes, no release, no
        /// streaming.
        /// </summary>
        public static bool CheckinNewRevisionFile(this DataAccess da, ref WelralinDocumentInfo doc, string newRevision, string revComment, ref bool canceled,
            string docExtraAttr = "", bool toRelease = false, bool useStreaming = false) =>
            da.CheckinNewRevisionFile(ref doc, newRevision, revComment, out canceled, docExtraAttr, toRelease, useStreaming);

        /// <summary>
        /// data is replaced by the call's output, and a buffer passed in is never read.
        /// </summary>
        public static bool GetDocument(this DataAccess da, ref WelralinDocumentInfo doc, ref byte[] data, bool useTemplate = false) =>
            da.GetDocument(ref doc, out data, useTemplate);
    }
}
