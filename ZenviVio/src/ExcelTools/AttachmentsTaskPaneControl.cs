/*
 * Keeps, for each workbook, a list of files embedded as OLE objects on the attachments sheet and
 * shows them in a task pane list view. SetContextId switches the pane to a document. A document
 * seen before reuses its cached TaskPaneContext, and a new one is filled once by LoadAttachments
 * from a custom XML part and the matching OLE objects. Add, open and remove all work on the
 * current Context, then call SetContextId again to rebuild the list. Because of that rebuild, list
 * row i always maps to AttachedFiles[i].
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Welralin.Fnd.Base;
using ZenviVio.Properties;

namespace ZenviVio.ExcelTools
{
    /// <summary>
    /// A file embedded on the attachments sheet: its original path, its OLE object and its compressed size.
    /// </summary>
    public class FileAttachment
    {
        public string FileName { get; set; }
        public object FileObject { get; set; }
        public long Size { get; set; }
    }

    /// <summary>
    /// The attachments of one workbook (by its Welralin_DocID) and whether its pane is shown.
    /// </summary>
    public class TaskPaneContext
    {
        public string DocumentId { get; set; }
        public bool Visible { get; set; }
        public List<FileAttachment> AttachedFiles { get; } = new List<FileAttachment>();
    }

    /// <summary>
    /// The content of the attachments task pane: the list of the active workbook's attachments.
    /// </summary>
    [ComVisible(true)]
    [ProgId("ZenviVio.AttachmentsTaskPaneControl")]
    [Guid("3E1B7C54-2A9D-4F60-8B13-5C7D9E2F4A86")]
    public class AttachmentsTaskPaneControl : UserControl
    {
        public ListView AttachmentsList { get; } = new ListView { Dock = DockStyle.Fill, View = View.List };
        public List<TaskPaneContext> ContextList { get; } = new List<TaskPaneContext>();
        public TaskPaneContext Context { get; private set; }
        public CustomTaskPane AttachmentsTaskPane { get; set; }
        public string DocumentId => Context?.DocumentId;

        public AttachmentsTaskPaneControl()
        {
            AttachmentsList.ContextMenuStrip = new ContextMenuStrip();
            // Attaching is handed to a new AttachmentsTaskPane instance on every click. That
            // instance is expected to call back into Add on this control.
            AttachmentsList.ContextMenuStrip.Items.Add(Resources.AddAttachmentText, null, (s, e) => new AttachmentsTaskPane().AttachObject());
            AttachmentsList.ContextMenuStrip.Items.Add(Resources.OpenAttachmentText, null, (s, e) => OpenSelected());
            AttachmentsList.ContextMenuStrip.Items.Add(Resources.RemoveAttachmentText, null, (s, e) => RemoveSelected());
            Controls.Add(AttachmentsList);
        }

        /// <summary>
        /// Shows the attachments of the document; a document seen for the first time reads them from
        /// the custom XML part that the add-in stores when the workbook is saved.
        /// </summary>
        public void SetContextId(string documentId)
        {
            // Contexts are matched by exact, case-sensitive DocumentId, and one context is kept
            // per document for the life of the control.
            Context = ContextList.FirstOrDefault(c => c.DocumentId == documentId);
            if (Context == null)
            {
                Context = new TaskPaneContext { DocumentId = documentId };
                ContextList.Add(Context);
                // Attachments are read from the workbook only on the first visit to a document.
                // After that, the in-memory list is what the pane shows.
                LoadAttachments();
            }
            AttachmentsList.Items.Clear();
            // Rows are added in AttachedFiles order and show only the file name part, so two paths
            // with the same file name appear as identical rows.
            foreach (var file in Context.AttachedFiles)
                AttachmentsList.Items.Add(Path.GetFileName(file.FileName));
        }

        /// <summary>
        /// Matches on the full stored path. When no entry matches, it returns false and leaves
        /// oleName unchanged.
        /// </summary>
        public bool ContainsOle(string fileName, ref string oleName)
        {
            var file = Context.AttachedFiles.FirstOrDefault(f => f.FileName == fileName);
            if (file == null)
                return false;
            oleName = ((OLEObject)file.FileObject).Name;
            return true;
        }

        public void Add(string shortName, string fileName, OLEObject oleObject, long size)
        {
            // A file attached again replaces its entry; its old OLE object is already deleted.
            Context.AttachedFiles.RemoveAll(f => f.FileName == fileName);
            // Adding after RemoveAll puts a re-attached file at the end of the list.
            Context.AttachedFiles.Add(new FileAttachment { FileName = fileName, FileObject = oleObject, Size = size });
            // Rebuilds the list view so its indices line up with AttachedFiles again.
            SetContextId(Context.DocumentId);
        }

        private void LoadAttachments()
        {
            var api = (ExcelApi)Globals.Instance.ApplicationApi;
            var workbook = (Workbook)api.CurrentDocument();
            // The custom document property PowerToolsAttachments holds the identifier that
            // GetCustomXmlPart resolves to the part.
            var part = api.GetCustomXmlPart(api.GetCustomXmlPartProperty("PowerToolsAttachments"));
            // With no workbook or no stored part, the new context stays empty.
            if (workbook == null || part == null)
                return;
            // If the attachments sheet is missing, sheet is null and every FileObject loaded below
            // becomes null.
            var sheet = workbook.SheetsToList().FirstOrDefault(ws => ws.Name == ExcelTools.AttachmentsTaskPane.AttachmentSheetName);
            var xml = new XmlDocument();
            xml.LoadXml(part.XML);
            // Each File element must have FullName, OleName and FileSize children. A missing child
            // throws NullReferenceException and a non-numeric size throws FormatException.
            foreach (XmlNode file in xml.GetElementsByTagName("File"))
            {
                Context.AttachedFiles.Add(new FileAttachment
                {
                    FileName = file["FullName"].InnerText,
                    FileObject = sheet?.OLEObjects(file["OleName"].InnerText),
                    Size = long.Parse(file["FileSize"].InnerText)
                });
            }
        }

        /// <summary>
        /// Uses only the first selected row and returns null when nothing is selected. It relies on
        /// the list order matching AttachedFiles.
        /// </summary>
        private FileAttachment Selected =>
            AttachmentsList.SelectedIndices.Count == 0 ? null : Context.AttachedFiles[AttachmentsList.SelectedIndices[0]];

        private void OpenSelected()
        {
            // With no selection the null-conditional chain does nothing. Errors from Excel while
            // opening are shown in a message box.
            try
            {
                ((OLEObject)Selected?.FileObject)?.Verb(XlOLEVerb.xlVerbOpen);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(Resources.msgFailedToOpenAttachment_Text, ex.Message));
            }
        }

        private void RemoveSelected()
        {
            try
            {
                var file = Selected;
                if (file == null)
                    return;
                ((OLEObject)file.FileObject).Delete();
                Context.AttachedFiles.Remove(file);
                SetContextId(Context.DocumentId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(Resources.msgFailedToRemoveAttachment_Text, ex.Message));
            }
        }
    }
}
