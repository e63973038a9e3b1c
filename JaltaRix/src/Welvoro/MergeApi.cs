/*
 * Tracks one merge object per Word document and starts or cancels merges on the active document or
 * on a given one. Both InitiateMerge overloads that take a document assert that no merge is cached
 * for it, return null when it cannot be saved as PDF, and otherwise build the merge, cache it,
 * raise MergeInitiated and then run EnsureSaved. CancelMerge resets Word's mail-merge state and
 * removes the cache entry. Active and ActiveMerge only read that cache.
 */
using Welralin.Fnd.Base;

using JaltaRix.Welvoro.Impl;
using JaltaRix.Helpers.Assertions;
using JaltaRix.Helpers.Collections.Weak;
using JaltaRix.Helpers.Word;
using JaltaRix.Helpers.Functional;
using JaltaRix.Helpers;
using Microsoft.Office.Interop.Word;

 using JaltaRix.Welvoro.Api;

namespace JaltaRix.Welvoro
{
    public static class MergeApi
    {
        /// <summary>
        /// Maps each document to its merge. Entries are added by InitiateMerge and removed by
        /// CancelMerge.
        /// </summary>
        private static readonly WeakKeyWeakValueDictionary<Document, Merge> Cache = new WeakKeyWeakValueDictionary<Document, Merge>();

        public static IMerge Active
        {
            get
            {
                var app = (Microsoft.Office.Interop.Word.Application)Globals.ApplicationObject;
                // ActiveDocument is only read when documents are open. A null application makes
                // the comparison null == false, which is false, so doc is null and Active returns
                // null.
                Document doc = app?.Documents.IsEmpty() == false ? app.ActiveDocument : null;
                return doc?.ActiveMerge();
            }
        }

        public static IMerge ActiveMerge(this Document doc)
        {
            AssertionHelper.AssertNotNull(doc);
            // Returns the cached merge, or the default when the document has none.
            return Cache.GetOrDefault(doc);
        }


        public static IMerge InitiateMerge(System.Collections.IEnumerable datasource)
        {
            var app = (Microsoft.Office.Interop.Word.Application)Globals.ApplicationObject;
            var doc = app?.ActiveDocument;
            return InitiateMerge(doc, datasource);
        }

        public static IMerge InitiateMerge(Document doc, System.Collections.IEnumerable datasource)
        {
            WelralinDebug.Instance.WriteLine($"Initiating merge for document \"{doc.FullName}\"...");
            // Allows at most one merge per document: the merge must be cancelled before a new one
            // is started.
            AssertionHelper.AssertNull(doc.ActiveMerge());
            if (doc.CanBeSavedToPDF() == false)
            {
                WelralinDebug.Instance.WriteLine("Failed.", WELRALINTraceStatus.Warning);
                WelralinDebug.Instance.WriteLine(
                    "Document cannot be saved as PDF (most likely cause is not having \"Export as PDF\" feature installed.",
                    WELRALINTraceStatus.Warning);
                // This early return comes before the try block, so EnsureSaved is not called on
                // this path.
                return null;
            }
            try
            {
                var merge = new Merge(doc, datasource);
                // The merge is cached before the event fires, so handlers that call ActiveMerge on
                // the document find the new merge.
                Cache[doc] = merge;
                FireMergeInitiated(doc, merge);
                WelralinDebug.Instance.WriteLine("Success.");
                return merge;
            }
            catch (System.Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.ToString(), WELRALINTraceStatus.Error);
                return null;
            }
            finally
            {
                // Runs after both a successful construction and a caught exception.
                doc.EnsureSaved();
            }
        }


        public static IMerge InitiateMerge<T>(System.Collections.Generic.IEnumerable<T> datasource)
        {
            var app = (Microsoft.Office.Interop.Word.Application)Globals.ApplicationObject;
            var doc = app?.ActiveDocument;
            // Delegates to the generic overload and hands back its IMerge<T> result as IMerge.
            return InitiateMerge<T>(doc, datasource);
        }

        public static IMerge<T> InitiateMerge<T>(Document doc, System.Collections.Generic.IEnumerable<T> datasource)
        {
            WelralinDebug.Instance.WriteLine($"Initiating merge for document \"{doc.FullName}\"...");
            AssertionHelper.AssertNull(doc.ActiveMerge());
            if (!doc.CanBeSavedToPDF())
            {
                WelralinDebug.Instance.WriteLine("Failed.", WELRALINTraceStatus.Warning);
                WelralinDebug.Instance.WriteLine(
                    "Document cannot be saved as PDF (most likely cause is not having \"Export as PDF\" feature installed.",
                    WELRALINTraceStatus.Warning);
                return null;
            }
            try
            {
                var merge = new Merge<T>(doc, datasource);
                Cache[doc] = merge;
                // Merge<T> is passed where a Merge is expected, so handlers receive it as a plain
                // Merge.
                FireMergeInitiated(doc, merge);
                WelralinDebug.Instance.WriteLine("Success.");
                return merge;
            }
            catch (System.Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.ToString(), WELRALINTraceStatus.Error);
                return null;
            }
            finally
            {
                doc.EnsureSaved();
            }
        }

        public static void CancelMerge()
        {
            var app = (Microsoft.Office.Interop.Word.Application)Globals.ApplicationObject;
            Document doc = app?.ActiveDocument;
            CancelMerge(doc);
        }

        public static void CancelMerge(Document doc)
        {
            WelralinDebug.Instance.WriteLine($"Canceling merge for document {doc.FullName}", WELRALINTraceStatus.Warning);
            try
            {
                // Only documents still set up as mail-merge main documents are reset. Each step is
                // wrapped separately, so a failure in the first still lets the type be reset.
                if (doc.MailMerge.MainDocumentType != WdMailMergeMainDocType.wdNotAMergeDocument)
                {
                    SafetyTools.SafeDo(() => doc.MailMerge.ViewMailMergeFieldCodes = -1);
                    SafetyTools.SafeDo(() => doc.MailMerge.MainDocumentType = WdMailMergeMainDocType.wdNotAMergeDocument);
                }
                WelralinDebug.Instance.WriteLine("Success.");
            }
            catch (System.Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.ToString(), WELRALINTraceStatus.Error);
            }
            finally
            {
                // Cleanup sits in finally and each step is wrapped, so the cache entry is removed
                // even when the reset or the save throws.
                SafetyTools.SafeDo(() => doc.EnsureSaved());
                SafetyTools.SafeDo(() => Cache.Remove(doc));
            }
        }

        public static event MergeInitiatedEventHandler MergeInitiated;

        private static void FireMergeInitiated(Document doc, Merge merge)
        {
            // Handlers receive the document first and its new merge second; nothing happens when
            // no handler is attached.
            MergeInitiated?.Invoke(doc, merge);
        }
    }
}
