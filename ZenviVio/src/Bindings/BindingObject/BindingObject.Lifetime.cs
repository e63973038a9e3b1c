/*
 * Binds an object to the active workbook and later unbinds it. The constructor attaches
 * cell-change, selection-change and table-clear handlers, and Dispose detaches the same three and
 * closes any open pick list. Saved session keys are read from the workbook's custom document
 * properties.
 */
using System;
using System.Linq;
using JaltaRix;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace ZenviVio.Bindings.BindingObject
{
    public partial class BindingObject
    {
        private const string SessionPrefix = "WorkingSession[";

        /// <summary>
        /// Binds to the active workbook with an empty session and follows its cell edits and selection.
        /// </summary>
        public BindingObject()
        {
            CurrentDocument = (Workbook)Globals.Instance.ApplicationApi.CurrentDocument();
            CurrentSession = new WorkingSession(this);
            // The handlers hang on the Excel application, so they fire for edits in any open
            // workbook.
            var events = (AppEvents_Event)CurrentDocument.Application;
            events.SheetChange += OnActiveSheetCellChange;
            events.SheetSelectionChange += OnSelectionChange;
            ExcelTools.Table.OnTableClearContents += Table_OnTableClearContents;
        }

        /// <summary>
        /// The keys of the sessions saved in the workbook (document properties WorkingSession[key]).
        /// </summary>
        public string[] GetWorkingSessions()
        {
            // For example, a property named WorkingSession[Q1] gives Q1. The prefix is 15
            // characters, and the closing bracket is dropped.
            return ((DocumentProperties)CurrentDocument.CustomDocumentProperties).Cast<DocumentProperty>()
                .Select(p => p.Name)
                .Where(n => n.StartsWith(SessionPrefix) && n.EndsWith("]"))
                .Select(n => n.Substring(SessionPrefix.Length, n.Length - SessionPrefix.Length - 1))
                .ToArray();
        }

        public void Dispose()
        {
            // Initialize calls this on a replaced binding, so only one object keeps handling a
            // table's events.
            var events = (AppEvents_Event)CurrentDocument.Application;
            events.SheetChange -= OnActiveSheetCellChange;
            events.SheetSelectionChange -= OnSelectionChange;
            ExcelTools.Table.OnTableClearContents -= Table_OnTableClearContents;
            LOVClose();
        }
    }
}
