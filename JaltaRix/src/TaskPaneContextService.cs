/*
 * Keeps one static list of task pane contexts for each context type T, found by document id, with
 * add, lookup and remove; the list is shared by the whole process.
 */
using System.Collections.Generic;
using System.Linq;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;


namespace JaltaRix
{
    public class TaskPaneContextService<T> where T : ITaskPaneContext, new()
    {
        private TaskPaneContextService()
        {
        }

        private static readonly List<T> ContextList = new List<T>();

        public static bool IsEmpty => ContextList.Count == 0;

        /// <summary>
        /// Returns the first match, or default(T), which is null for reference types, when none
        /// matches.
        /// </summary>
        public static T GetContext(string documentId)
        {
            return ContextList.FirstOrDefault(c => c.DocumentId == documentId);
        }

        /// <summary>
        /// Does not check for an existing entry, so adding the same id twice leaves two contexts,
        /// and GetContext returns the first.
        /// </summary>
        public static void AddContext(string documentId)
        {
            ContextList.Add(new T() { DocumentId = documentId });
        }

        public static void RemoveContext(T value)
        {
            ContextList.Remove(value);
        }
    }
}
