/*
 * A tree item for one building block that can be dragged onto the open Word document and that
 * loads its documents only when expanded. A drag runs PreDrag, which raises the current document's
 * drag-drop flag, then PostDrag, which lowers it, wraps the drop point in a tagged rich-text
 * content control titled with the block name, and simulates a left click. Expanding the item while
 * Documents holds an EmptyDocument placeholder clears the list. It then runs a SQL query built
 * from a resource template off the UI thread and adds one Document per returned row.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Threading;
using JaltaRix;
using JaltaRix.GUI;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services;
using Jalveza.TemplateBuilder.Services;
using Microsoft.Office.Interop.Word;


namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model.DocumentBlocks
{
    public class Block : DocumentBlockBase, IDragable
    {

        #region Private Fields
        private ObservableCollection<Document> _documents;
        private bool _isDragable;
        private bool _isDragging;
        /// <summary>
        /// Taken from Globals when the item is constructed and used for every Word call below.
        /// </summary>
        private readonly JaltaRix.ApplicationAPI.IApplicationApi _applicationObject = Globals.Instance.ApplicationApi;
        #endregion

        #region Public Properties
        /// <summary>
        /// Items start draggable with an empty Documents list.
        /// </summary>
        public Block()
        {

            Documents = new ObservableCollection<Document>();

            IsDragable = true;
        }
        /// <summary>
        /// Supplies BlockName for the control title and BlockQuery for the expansion query; mapping
        /// does nothing while it is null.
        /// </summary>
        public DocumentBlock DocumentBlock { get; set; }

        public ObservableCollection<Document> Documents
        {
            get { return _documents; }
            set
            {
                if (_documents == value) return;
                _documents = value;
                RaisePropertyChanged(() => Documents);
            }
        }

        public bool IsDragable
        {
            get { return _isDragable; }
            set
            {
                if (_isDragable == value) return;
                _isDragable = value;
                RaisePropertyChanged(() => IsDragable);
            }
        }

        public bool IsDragging
        {
            get { return _isDragging; }
            set
            {
                if (_isDragging == value) return;
                _isDragging = value;
                RaisePropertyChanged(() => IsDragging);
            }
        }
        #endregion 

        public void PreDrag()
        {
            _applicationObject.CurrentDocumentInfo().DragDropFlag = true;
        }

        /// <summary>
        /// The flag is cleared before mapping, so it is reset even if mapping or the click throws;
        /// those exceptions are logged and swallowed.
        /// </summary>
        public void PostDrag()
        {
            try
            {
                _applicationObject.CurrentDocumentInfo().DragDropFlag = false;
                MapBuildingBlock();
                SendInputSimulator.MouseLeftClick();
            }
            catch (System.Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Building block drag'n'drop exception: " + ex);
            }
        }


        private void MapBuildingBlock()
        {
            var application = _applicationObject.Application() as Microsoft.Office.Interop.Word.Application;

            if (application == null || DocumentBlock == null)
            {
                return;
            }

            double flLeft, flRight, flTop, flBottom, cursorLeft, cursorTop;
            DocumentCoordinatesService.GetDocumentAndCursorCoordinates(out flLeft, out flRight, out flTop, out flBottom, out cursorLeft, out cursorTop);

            // Mapping happens only when the cursor is inside the document's bounds and the
            // document is not read-only; a drop elsewhere does nothing.
            if (DocumentCoordinatesService.IsOnDocument(flLeft, flRight, flTop, flBottom, cursorLeft, cursorTop) && !_applicationObject.CurrentDocumentInfo().IsReadOnly)
            {
                var document = _applicationObject.CurrentDocument() as Microsoft.Office.Interop.Word.Document;

                if (document == null)
                {
                    return;
                }

                var rng = application.Selection.Range;

                // A control overlaps unless it starts after the selection end or ends before its
                // start, so touching counts: a caret at 10 next to a control spanning 0–10 is
                // rejected.
                if (document.ContentControls.Cast<ContentControl>().Any(cc => !(cc.Range.Start > rng.End || cc.Range.End < rng.Start)))
                {
                    OfficeDialog.ShowMessage("Building block cannot be mapped inside another content control!", null, MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Warning);
                    return;
                }

                var doc = (Microsoft.Office.Interop.Word.Document)_applicationObject.CurrentDocument();
                // Uses the range of the first content control that contains the selection,
                // otherwise the selection range itself.
                var targetRange = doc.ContentControls.Cast<ContentControl>().Any(c => ((Microsoft.Office.Interop.Word.Application)_applicationObject.Application()).Selection.Range.InRange(c.Range))
                           ? doc.ContentControls.Cast<ContentControl>().First(c => ((Microsoft.Office.Interop.Word.Application)_applicationObject.Application()).Selection.Range.InRange(c.Range)).Range
                           : doc.Application.Selection.Range;

                ContentControl blockContentControl = null;

                try
                {
                    blockContentControl = targetRange.ContentControls.Add(WdContentControlType.wdContentControlRichText);
                    // The fixed tag marks the control as a building block; the title carries the
                    // block name.
                    blockContentControl.Tag = "ADDOBUILDINGBLOCK";
                    blockContentControl.Title = DocumentBlock.BlockName;
                }
                catch (System.Exception)
                {
                    // Removes a half-created control, if Add got that far, before telling the user
                    // to choose another placement.
                    Clean(blockContentControl);
                    OfficeDialog.ShowMessage(Properties.Resources.msgSelectRightPlacementForReport, null, MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Error);
                }
            }
        }

        private static void Clean(ContentControl cCtrl)
        {
            if (cCtrl == null)
            {
                return;
            }

            // The flag is raised only around the delete call.
            Connect.CleanAfterUnsuccessfulAttempt = true;

            // Passing true deletes the control together with its contents.
            cCtrl.Delete(true);

            Connect.CleanAfterUnsuccessfulAttempt = false;
        }



        /// <summary>
        /// Returns null for a null block; otherwise the title is the block name and the block is
        /// kept for mapping and querying.
        /// </summary>
        public static Block Create(DocumentBlock docBlock)
        {
            if (docBlock == null)
                return null;

            var block = Create<Block>(docBlock.BlockName);
            block.DocumentBlock = docBlock;
            return block;
        }

        public override async void OnExpanedChanged()
        {
            base.OnExpanedChanged();

            // Loading happens only while a placeholder is present, so after a successful load,
            // later expansions do not query again.
            if (!Documents.OfType<EmptyDocument>().Any()) return;

            // Clear one and only  'Empty' element.
            var placeholders = Documents.ToList();
            // The removed items are kept in placeholders so a failed query can put them back.
            Documents.Clear();

            // connection data for current Welralin Appowner
            var appOwner = Globals.AGlobal._gConnection.AppOwner;

            // The block's own query is inserted after the outer {APPOWNER} replacement has run, so
            // its {APPOWNER} needs the separate Replace on the inner text.
            var query = Welralin.Fnd.Logic.Properties.Resources.DocumentBlocks
                .Replace("{APPOWNER}", appOwner)
                .Replace("{USER_ID}", Globals.AGlobal._gConnection.UserID)
                .Replace("{WELRALIN_BUILDING_BLOCK}", DocumentBlocksServices.ParseBindVariables(DocumentBlock.BlockQuery).Replace("{APPOWNER}", appOwner));

            var da = new DataAccess();

            IsBusy = true;
            // The query runs off the UI thread; on failure the placeholder is restored and IsBusy
            // is reset in finally.
            var queryTask = Task.Run(() => da.RunSqlQuery(query));
            try
            {
                await queryTask;
            }
            catch (System.Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Building block query exception: " + ex);
                foreach (var placeholder in placeholders)
                {
                    Documents.Add(placeholder);
                }
                return;
            }
            finally
            {
                IsBusy = false;
            }
            var dt = queryTask.Result;

            // A null or empty result leaves Documents empty, without the placeholder.
            if (dt == null || dt.Rows.Count <= 0)
            {
                return;
            }

            #region Insert Documents to current building block

            // Affects only the node name; the variables below read each column that is present and
            // use an empty value otherwise.
            var numberingColumns = dt.Columns.Contains("DOC_CLASS")
                                   && dt.Columns.Contains("DOC_NO")
                                   && dt.Columns.Contains("DOC_REV")
                                   && dt.Columns.Contains("DOC_SHEET");

            // Without this column the name has no description part, e.g. "A-12 " with a trailing
            // space.
            var hasDescriptionColumn = dt.Columns.Contains("BB_DESCRIPTION");

            // Serial number used in the node name when the numbering columns are missing; it
            // counts rows from 1.
            var docSerNo = 1;

            foreach (DataRow row in dt.Rows)
            {
                // Example: DOC_NO "A-12" and BB_DESCRIPTION "Pump" give "A-12 - Pump"; without
                // numbering columns the third row gives "3 - Pump".
                var nodeName = (numberingColumns ? row["DOC_NO"].ToString() : docSerNo.ToString(CultureInfo.InvariantCulture)) + " " +
                               (hasDescriptionColumn ? string.Format("- {0}", row["BB_DESCRIPTION"]) : string.Empty);

                // Each variable reads its own column if present and is empty otherwise,
                // independent of numberingColumns.
                var docVariables = new System.Collections.Hashtable
                                   {
                                       {"Welralin_DocClass", dt.Columns.Contains("DOC_CLASS") ? row["DOC_CLASS"].ToString() : string.Empty},
                                       {"Welralin_DocNo", dt.Columns.Contains("DOC_NO") ? row["DOC_NO"].ToString() : string.Empty},
                                       {"Welralin_DocRevision", dt.Columns.Contains("DOC_REV") ? row["DOC_REV"].ToString() : string.Empty},
                                       {"Welralin_DocSheet", dt.Columns.Contains("DOC_SHEET") ? row["DOC_SHEET"].ToString() : string.Empty}
                                   };

                var document = Document.Create(nodeName, docVariables);
                Documents.Add(document);
                docSerNo++;
            }

            #endregion
        }
    }
}
