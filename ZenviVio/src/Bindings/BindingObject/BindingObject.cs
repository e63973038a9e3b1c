/*
 * Binds an Excel table to a query result through the current WorkingSession, whose mirror
 * DataTable records through its row states what the user added, changed or deleted in the sheet.
 * Initialize or InitializeFromLocal registers the object in a static dictionary keyed by workbook
 * full name and table name, then loads metadata and sets up the session. Fill then writes fetched
 * rows into the table. Excel change and selection handlers turn edits into mirror rows, reset
 * invalid input and open LOV dialogs. Update gathers changed rows for a workbook callback macro,
 * and PreviousRowCount is the shared baseline for spotting inserted and removed rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Input;
using Welralin.Fnd.Base;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using static JaltaRix.Globals;
using JaltaRix.Helpers;
using JaltaRix.Helpers.Functional;
using ZenviVio.Bindings.BindingObject;
using ZenviVio.Bindings.GUI;
using ZenviVio.Bindings.Interfaces;
using ZenviVio.DB;
using ZenviVio.DB.DBCommand;
using ZenviVio.Properties;
using Microsoft.Office.Interop.Excel;
using DataTable = System.Data.DataTable;
using DataRow = System.Data.DataRow;

namespace ZenviVio.Bindings.BindingObject
{
    [
        ClassInterface(ClassInterfaceType.AutoDual), Guid("24733F28-79BC-454A-8A52-838F2C819F55"),
        ComSourceInterfaces(typeof(IBindingObject))
    ]
    public partial class BindingObject : IBindingObject, IDisposable
    {
        #region Static fields
        /**
         * Dictionary containing all active bindingobjects.
         * Key: /Workbook.fullname~listobject.name
         */
        private static readonly Dictionary<string, BindingObject> BindingObjects = new Dictionary<string, BindingObject>();
        #endregion

        #region Instance fields
        /// <summary>
        /// The LOV dialog that is open at the moment, or null. ShowLovDialog replaces it and
        /// LOVClose closes it and sets it back to null, so at most one dialog belongs to this
        /// object at a time.
        /// </summary>
        private LovDialog _lovDialog;

        /// <summary>
        /// Static, so it is shared by every BindingObject in the process. ResumeSession sets it for
        /// the length of a resume. While it is true, SetRowDefaultValues skips plain and object
        /// default values, so resumed rows keep their stored cells, but formula defaults are still
        /// written.
        /// </summary>
        static bool _resumingSession = false;

        /// <summary>
        /// Set by ClearMetadata. The next OnlineInitialize or InitFromLocal that finds existing
        /// metadata treats verification as Mismatch, replaces the session metadata and resets the
        /// flag. With no metadata present the flag stays set until such a call.
        /// </summary>
        internal bool _clearMetadataFlag;

        /// <summary>
        /// Absolute worksheet column number of the last table cell selected while no navigation key
        /// was held. When Return is pressed, OnSelectionChange uses this column, not the new
        /// selection's column, to pick the metadata and the cell to activate.
        /// </summary>
        private int columnRef = 0;

        /// <summary>
        /// Backing field for DBClient, which creates it and logs on at first use. It stays null
        /// until then.
        /// </summary>
        internal ZenviVio.DB.DB _dbClient;

        /// <summary>
        /// Name of the optional workbook macro run by TriggerDirtyCallback. If the workbook has no
        /// macro of this name, nothing is run.
        /// </summary>
        private const string dirtyCallbackName = "WelralinOnBindingObjectDirty";

        /// <summary>
        /// The open Mirror View form, or null. Its FormClosed handler disposes it and sets it back
        /// to null, so ShowMirrorVisualizer either rebinds an open form or builds a new one.
        /// </summary>
        private Form mirrorVisualizerForm;

        /// <summary>
        /// Grid inside the Mirror View form. Its rows are colored by row state in
        /// ShowMirrorVisualizer and recolored by MirrorDataTable_RowChanged.
        /// </summary>
        private DataGridView mirrorDataGridView;
        #endregion

        #region Public properties

        /// <summary>
        /// Passes through to the session. Reading gives an empty string when there is no session or
        /// its value is null or empty. Setting is ignored when there is no session.
        /// </summary>
        public string MetadataSelect
        {
            get
            {
                if (CurrentSession != null && !string.IsNullOrEmpty(CurrentSession.MetadataSelect))
                    return CurrentSession.MetadataSelect;
                else
                    return string.Empty;
            }
            set
            {
                if (CurrentSession != null)
                    CurrentSession.MetadataSelect = value;
            }
        }
        #endregion

        #region Instance methods
        /// <summary>
        /// Closes the open LOV dialog and forgets it. With no dialog open it returns at once, so it
        /// can be called from any handler before a new dialog is shown or when the selection leaves
        /// an LOV column.
        /// </summary>
        private void LOVClose()
        {
            if (_lovDialog == null)
            {
                return;
            }
            _lovDialog.Close();
            _lovDialog = null;
        }

        /// <summary>
        /// Takes one object argument, the shape of a single-argument callback delegate, and only
        /// closes the LOV dialog through LOVClose.
        /// </summary>
        private void CloseLovDialog(object state)
        {
            LOVClose();
        }

        /// <summary>
        /// Resets change tracking when the bound table's contents are cleared. Without it,
        /// PreviousRowCount would still hold the old count and the next change event would read a
        /// shrink or growth that the mirror cannot match.
        /// </summary>
        void Table_OnTableClearContents(string tableName, string workbookName)
        {
            using (new WelralinSwitchCulture())
            {
                if (!Initialized)
                    return;

                if (CurrentSession == null)
                    return;

                // Both the table name and the workbook name must match exactly (ordinal,
                // case-sensitive), so a clear of a same-named table in another workbook leaves
                // this session alone.
                if (CurrentSession.TargetTableName.Equals(tableName) && ((_Workbook)CurrentDocument).Name.Equals(workbookName))
                {
                    // A zero baseline makes the next change handler treat every row Excel reports
                    // as newly added.
                    CurrentSession.PreviousRowCount = 0;
                    if (CurrentSession.ListOfPreviousRowReference != null)
                        CurrentSession.ListOfPreviousRowReference.Clear();

                    // DataTable.Clear removes the rows outright instead of marking them Deleted,
                    // so nothing from the cleared rows is reported by Update afterwards. Source
                    // and mirror may be the same instance after an initialize, in which case the
                    // second Clear finds it already empty.
                    if (CurrentSession.SourceDataTable != null)
                        CurrentSession.SourceDataTable.Clear();

                    if (CurrentSession.MirrorDataTable != null)
                        CurrentSession.MirrorDataTable.Clear();
                }
            }
        }

        /// <summary>
        /// Holds all per-binding state: command, metadata, source and mirror tables, row baseline
        /// and callback name. Most members below read it without a null check, so they throw until
        /// a session is assigned.
        /// </summary>
        public WorkingSession CurrentSession { get; set; }

        /// <summary>
        /// Builds a new collection on each read, carrying the session command and the session
        /// metadata entries. RowChanged reads it once per changed cell in a watched search, so each
        /// read allocates a fresh collection.
        /// </summary>
        public ColumnMetadataCollection Metadata
        {
            get
            {
                var collection = new ColumnMetadataCollection {Command = CurrentSession.Command};
                collection.AddRange(CurrentSession.SessionMetadata);
                return collection;
            }
        }

        public string TargetTableName
        {
            get { return CurrentSession.TargetTableName; }
        }

        public string ActiveSheetName
        {
            get { return CurrentSession.ActiveSheetName; }
        }

        public string CallbackMethodName
        {
            get { return CurrentSession.CallbackMethodName; }
        }

        /// <summary>
        /// False when there is no session, unlike the other pass-through properties, which throw in
        /// that case.
        /// </summary>
        public bool Initialized
        {
            get { return CurrentSession != null && CurrentSession.Initialized; }
        }

        public string Command
        {
            get { return CurrentSession.Command; }
            set { CurrentSession.Command = value; }
        }

        /// <summary>
        /// True when the session holds at least one metadata entry. OnlineInitialize, InitFromLocal
        /// and Fill take their verification path only when this is true.
        /// </summary>
        public bool HasMetadata
        {
            get { return CurrentSession.SessionMetadata != null && CurrentSession.SessionMetadata.Count > 0; }
        }

        /// <summary>
        /// Returns -1 when there is no session or mirror, so callers can tell "not loaded" from an
        /// empty table. The count includes rows marked Deleted, which are still in the Rows
        /// collection; three rows with one deleted give 3.
        /// </summary>
        public int RowCount
        {
            get
            {
                if (CurrentSession == null || CurrentSession.MirrorDataTable == null)
                    return -1;
                return CurrentSession.MirrorDataTable.Rows.Count;
            }
        }

        /// <summary>
        /// Like RowCount, this counts Deleted rows too, so a mirror whose rows are all deleted
        /// still reports data until AcceptChanges removes them.
        /// </summary>
        public bool HasData
        {
            get
            {
                if (CurrentSession == null || CurrentSession.MirrorDataTable == null)
                    return false;
                return CurrentSession.MirrorDataTable.Rows.Count > 0;

            }
        }

        /// <summary>
        /// Counts rows in state Added, the rows Update will send as NEW. Returns -1 without a
        /// session or mirror.
        /// </summary>
        public int RowCountNew
        {
            get
            {
                if (CurrentSession == null || CurrentSession.MirrorDataTable == null)
                    return -1;
                return CurrentSession.MirrorDataTable.Rows.Cast<DataRow>().Count(r => r.RowState == DataRowState.Added);
            }
        }

        /// <summary>
        /// Counts rows in state Modified, the rows Update will send as MODIFY. Returns -1 without a
        /// session or mirror.
        /// </summary>
        public int RowCountModified
        {
            get
            {
                if (CurrentSession == null || CurrentSession.MirrorDataTable == null)
                    return -1;
                return CurrentSession.MirrorDataTable.Rows.Cast<DataRow>().Count(r => r.RowState == DataRowState.Modified);
            }
        }

        /// <summary>
        /// Counts rows in state Deleted, the rows Update will send as REMOVE. Returns -1 without a
        /// session or mirror.
        /// </summary>
        public int RowCountDeleted
        {
            get
            {
                if (CurrentSession == null || CurrentSession.MirrorDataTable == null)
                    return -1;
                return CurrentSession.MirrorDataTable.Rows.Cast<DataRow>().Count(r => r.RowState == DataRowState.Deleted);
            }
        }

        /// <summary>
        /// Counts rows with no pending change. With RowCountNew, RowCountModified and
        /// RowCountDeleted it adds up to RowCount, since Detached rows are not in the collection.
        /// </summary>
        public int RowCountUnchanged
        {
            get
            {
                if (CurrentSession == null || CurrentSession.MirrorDataTable == null)
                    return -1;
                return CurrentSession.MirrorDataTable.Rows.Cast<DataRow>().Count(r => r.RowState == DataRowState.Unchanged);
            }
        }

        /// <summary>
        /// The bound Excel table. Fill and ResumeSession replace it with the ListObject returned by
        /// ExcelHelper.InsertDataTable, and Fill also locks on it.
        /// </summary>
        internal ListObject TargetTable
        {
            get;
            set;
        }

        /// <summary>
        /// The table's data rows without the header. For a table with no data rows, Excel gives no
        /// DataBodyRange, and any COM error is also mapped to null, so callers read null as "the
        /// table has no data rows".
        /// </summary>
        internal Range TargetTableRange
        {
            get
            {
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        return TargetTable.DataBodyRange;
                    }
                    catch (Exception)
                    {

                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the DB client on first access and logs on right away. Later callers still check
        /// LoggedOn themselves and log on again if the session has dropped.
        /// </summary>
        internal ZenviVio.DB.DB DBClient
        {
            get
            {
                if (_dbClient == null)
                {
                    _dbClient = new ZenviVio.DB.DB();
                    _dbClient.LogOn();
                }
                return _dbClient;
            }
        }

        /// <summary>
        /// Workbook that holds the target table. Event handlers compare against it, and macros are
        /// run through its Application.
        /// </summary>
        internal Workbook CurrentDocument
        {
            get;
            set;
        }

        /// <summary>
        /// Direct cast, so it throws InvalidCastException when the active sheet is a chart sheet
        /// instead of a worksheet.
        /// </summary>
        internal Worksheet ActiveSheet
        {
            get { return (Worksheet)CurrentDocument.ActiveSheet; }
        }
        #endregion

        #region Event handlers

        // Excel events
        /// <summary>
        /// This event is triggered when Excel detects a cell is changed, or a copy/paste operation has taken place.
        /// </summary>
        /// <param name="changedSheet"></param>
        /// <param name="changedCell"></param>
        private void OnActiveSheetCellChange(object changedSheet, Range changedCell)
        {
            // The culture switch lasts for the whole handler and is undone when the using block
            // disposes it, also when an exception is caught below.
            using (new WelralinSwitchCulture())
            {
                try
                {
                    // Events are turned off so the cell writes made below (resetting invalid
                    // values, writing defaults) do not raise this handler again. The finally turns
                    // them back on even after an exception, setting true instead of restoring the
                    // earlier value.
                    changedCell.Application.EnableEvents = false;
                    // A null body means the table now has no data rows. If rows existed at the
                    // last baseline, all of them were deleted, so RowChanged is asked to delete
                    // PreviousRowCount mirror rows; if the table was already empty nothing is
                    // done.
                    if (TargetTableRange == null)
                    {
                        if (CurrentSession.PreviousRowCount > 0)
                        {
                            // All rows deleted by user
                            WelralinDebug.Instance.WriteLine("BindingObject: Detected that all rows has been deleted");
                            RowChanged(changedCell, changedCell, false, false, 1, 0, CurrentSession.PreviousRowCount);
                        }
                        return;
                    }

                    // check if changedCell is in the Excel table
                    if (TargetTableRange.Parent != changedSheet)
                    {
                        return;
                    }
                    // The body is stretched by one row so a value typed in the row just below the
                    // table still counts. Example: a body on rows 2 to 11 (10 rows) becomes rows 2
                    // to 12. Intersect returns null when nothing overlaps.
                    Range intersectionObject = CurrentDocument.Application.Intersect(changedCell, TargetTableRange.Resize[TargetTableRange.Rows.Count + 1]);
                    if (intersectionObject != null)
                    {
                        // Some additional logic for setting references and detecting FillDown, FillUp and so on...
                        // When dragging up or left and by that selecting more rows or columns than what was originally dragged, you might get a NullReferenceException
                        bool isCopy = false;
                        int numberOfRows = -1;

                        bool isCellDragDrop = changedCell.Application.CellDragAndDrop;
                        // Both references are zero-based offsets of the first changed cell inside
                        // the body. The column offset is then mapped by GetNewColumnIndex to the
                        // matching mirror column index.
                        int rowReference = intersectionObject.Row - TargetTableRange.Row;
                        int colReference = intersectionObject.Column - TargetTableRange.Column;
                        colReference = ExcelHelper.GetNewColumnIndex(colReference, this);

                        WelralinDebug.Instance.WriteLine("BindingObject: Detected a table change. At col:{0} row:{1}", colReference, rowReference);

                        // A selection taller than one row marks the change as a copy or fill, and
                        // its height, not the changed range's height, becomes the row count passed
                        // on.
                        if (changedCell.Application.Selection != null)
                        {
                            Range selection = (Range)changedCell.Application.Selection;
                            if (selection.Rows.Count > 1)
                            {
                                isCopy = true;
                                numberOfRows = selection.Rows.Count;
                            }
                        }

                        // Value is a 2-D array for any multi-cell range, including several cells
                        // in one row, and a single value for one cell. This picks RowChanged for
                        // ranges and CellChanged for a single cell.
                        if (intersectionObject.Value is object[,])
                        {
                            // a row or multiple rows have changed
                            if (numberOfRows < 0)
                                numberOfRows = 1;
                            RowChanged(changedCell, intersectionObject, isCellDragDrop, isCopy, rowReference,
                                colReference, numberOfRows);
                        }
                        else
                        {
                            CellChanged(changedCell, intersectionObject, rowReference, colReference);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged, not rethrown, so a failed sync never interrupts
                    // Excel. The mirror may then be behind the sheet until a later event catches
                    // up.
                    WelralinDebug.Instance.WriteLine("BindingObject: An exception occurred during the CellChange event.\r\n{0}", e.Message);
                }
                finally
                {
                    changedCell.Application.EnableEvents = true;
                }
            }
        }

        /// <summary>
        /// Return mirror dattable row corresponding Excel table row with account that mirror row can be marked as deleted
        /// </summary>
        /// <param name="excelTableIndex">Excel table row index</param>
        /// <returns></returns>
        public int GetMirrorRowIndex(int excelTableIndex)
        {
            // A mirror row is hidden from Excel once it is marked Deleted, but it still holds a
            // slot in the Rows collection. This method converts a visible Excel row index into a
            // raw Rows index by counting those hidden slots. Each Deleted row adds one, and so
            // does each position before excelTableIndex. Example: rows [Unchanged, Deleted,
            // Unchanged] with excelTableIndex 1 give 1 for i=0 below the bound, plus 1 for the
            // Deleted row, for a result of 2. The count stops once i passes the index reached, so
            // only Deleted rows before the target row shift the result.
            int mirrorIndex = 0;
            for (int i = 0; i < CurrentSession.MirrorDataTable.Rows.Count && i <= mirrorIndex; i++)
            {
                if (CurrentSession.MirrorDataTable.Rows[i].RowState == DataRowState.Deleted)
                {
                    mirrorIndex++;
                }
                if (i < excelTableIndex)
                {
                    mirrorIndex++;
                }
            }

            // With no rows the loop never runs and 0 comes back. The result can equal Rows.Count:
            // two Unchanged rows and index 2 give 1 and then 2, the loop ends at i=2, and
            // RowChanged's InsertAt then appends the row.
            return mirrorIndex;
        }
        /// <summary>
        /// Set RowState "Added" to mirror table string present in action "Add Row Manually"
        /// </summary>
        /// <param name="rowNumber"></param>
        /// <returns>Result of the execution of operations: true - row is updated, false - row not updated</returns>
        public bool SetRowNew(int rowNumber)
        {
            // rowNumber is an absolute worksheet row. Example: a body starting on row 5 and
            // rowNumber 7 give offset 2, which GetMirrorRowIndex turns into a raw Rows index. The
            // body must have at least one row, since TargetTableRange.Row is read without a null
            // check.
            bool result = false;
            if (CurrentSession.MirrorDataTable != null)
            {
                int mirrorRowIndex = GetMirrorRowIndex(rowNumber - TargetTableRange.Row);

                for (int i = 0; i < CurrentSession.MirrorDataTable.Rows.Count; i++)
                {
                    // The row changes only if both OBJID and OBJVERSION columns exist; otherwise
                    // the loop finds no match and false is returned with the mirror untouched.
                    if (i == mirrorRowIndex
                        && CurrentSession.MirrorDataTable.Columns.Contains("OBJID")
                        && CurrentSession.MirrorDataTable.Columns.Contains("OBJVERSION"))
                    {
                        // Clearing both values makes the row look like a record that has never
                        // been saved, so Update sends it as NEW and not as a change to the old
                        // record.
                        CurrentSession.MirrorDataTable.Rows[i]["OBJID"] = DBNull.Value;
                        CurrentSession.MirrorDataTable.Rows[i]["OBJVERSION"] = DBNull.Value;
                        // SetAdded is only valid on an Unchanged row, so pending state has to be
                        // committed first. Only this row is committed, so the pending changes of
                        // every other row stay to be saved.
                        CurrentSession.MirrorDataTable.Rows[i].AcceptChanges();
                        CurrentSession.MirrorDataTable.Rows[i].SetAdded();
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
		
        /// <summary>
        /// Marks every non-deleted mirror row Modified so the next Update sends the whole table.
        /// Added rows are turned into Modified rows as well, since each row is accepted before
        /// SetModified.
        /// </summary>
        public void SetAllRowsModified()
        {
            int rowIndex = 0;
            if (CurrentSession.MirrorDataTable == null) return;
            // RowCount includes Deleted rows, so a mirror whose rows are all deleted still enters
            // the loop, and the skip below passes over each of them.
            if (RowCount > 0)
            {
                try
                {
                    for (int i = 0; i < CurrentSession.MirrorDataTable.Rows.Count; i++)
                    {
                        rowIndex = i;
                        // SetModified is only valid on an Unchanged row, so each row is accepted
                        // first. A Deleted row is passed over: AcceptChanges would remove it, drop
                        // its pending deletion and shift later rows under i.
                        if (CurrentSession.MirrorDataTable.Rows[i].RowState == DataRowState.Deleted) continue;
                        CurrentSession.MirrorDataTable.Rows[i].AcceptChanges();
                        CurrentSession.MirrorDataTable.Rows[i].SetModified();
                    }
                }
                catch (Exception ex)
                {

                    // The first failure ends the loop. Rows before rowIndex stay Modified and
                    // later rows keep their earlier state.
                    WelralinDebug.Instance.WriteLine("Setting row to modified failed: row {0}, error: \n{1}", rowIndex, ex.Message);
                }
            }
        }

        /// <summary>
        /// Applies a multi-cell change to the mirror. It checks value types first, then takes one
        /// of four paths: the table was emptied, rows were added (paste or append), rows were
        /// removed, or the row count is unchanged and cell values are copied in. PreviousRowCount
        /// is the baseline that tells these cases apart.
        /// </summary>
        private void RowChanged(Range changedCell, Range intersectionObject, bool isCellDragDrop, bool isFillSelection, int rowReference, int colReference, int numberOfRows)
        {
            // Snapshot of the visible rows, taken before anything is added or deleted. Index i in
            // this array is the i-th data row in Excel, which is how rowReference and the cell
            // offsets are used below.
            DataRow[] mirrorTableRows = CurrentSession.MirrorDataTable.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted).ToArray();
            bool affect = true;
            int colReferenceTemp = 0;
            int rowReferenceTemp = 0;

            // Top-left cell of the changed range. Each cell's offset from it is added to
            // rowReference and colReference to find its mirror row and column.
            int x = intersectionObject.Cells.Column;
            int y = intersectionObject.Cells.Row;

            // Check input data type
            foreach (Range cell in intersectionObject.Cells)
            {
                // A cell's mirror column is the first changed cell's mirror column plus the cell's
                // offset from it, the column an invalid value is reset from below.
                if (colReference + Math.Abs(x - cell.Column) >= CurrentSession.MirrorDataTable.Columns.Count) break;
                // Type checks only run on cells of rows the mirror holds, for example on a paste
                // over existing rows. An invalid cell is reset to the mirror value at the matching
                // offset; a row past the last mirror row has no such value and is not checked.
                if (rowReference + Math.Abs(y - cell.Row) < mirrorTableRows.Length)
                {
                    Type columnDataType = CurrentSession.MirrorDataTable.Columns[colReference + Math.Abs(x - cell.Column)].DataType;
                    colReferenceTemp = Math.Abs(x - cell.Column);
                    rowReferenceTemp = Math.Abs(y - cell.Row);
                    double valueDouble;
                    DateTime valueTime;
                    // A double column rejects any text that double.TryParse cannot read in the
                    // current culture; an empty cell (null) passes. Example: "abc" pasted into a
                    // numeric column is replaced with that row's mirror value.
                    if (columnDataType == typeof(double)
                        && cell.Value != null
                        && !double.TryParse(cell.Value.ToString(), out valueDouble))
                    {
                        var cellValue = cell.Value;
                        cell.Value = mirrorTableRows[rowReference + rowReferenceTemp][colReference + colReferenceTemp];
                        // The log reports the first changed cell's row and column references, not
                        // the offsets of the rejected cell.
                        WelralinDebug.Instance.WriteLine("Invalid input data: string is passed to double field: row {0}, col {1}, value \"{2}\"", rowReference, colReference, cellValue);
                        // The loop goes on after a rejection, so every invalid cell in the range
                        // is reset before the method returns.
                        affect = false;
                    }
                    if (columnDataType == typeof(DateTime)
                        && cell.Value != null
                        && !DateTime.TryParse(cell.Value.ToString(), out valueTime))
                    {
                        var cellValue = cell.Value;
                        cell.Value = mirrorTableRows[rowReference + rowReferenceTemp][colReference + colReferenceTemp];
                        WelralinDebug.Instance.WriteLine("Invalid input data: string is passed to DateTime field: row {0}, col {1}, value \"{2}\"", rowReference, colReference, cellValue);
                        affect = false;
                    }
                }
            }

            // If any cell was rejected, the whole change is dropped. The workbook is told through
            // WelralinOnError only if that macro exists.
            if (!affect)
            {
                // The macro gets the table name and the first changed cell's row and mirror column
                // references. Nothing from the rejected change reaches the mirror.
                if (ExcelHelper.MacroExist("WelralinOnError"))
                    CurrentDocument.Application.Run("WelralinOnError", TargetTable.Name, rowReference, colReference);
                return;
            }

            // Reached when OnActiveSheetCellChange saw an empty table. The first numberOfRows
            // visible rows are deleted, last first; with PreviousRowCount 3 that is snapshot rows
            // 2, 1 and 0, which empties the mirror's visible rows, and the baseline goes to 0.
            if (TargetTableRange == null)
            {
                // All rows deleted by user
                DataRow[] mirrorTableRow = CurrentSession.MirrorDataTable.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted).ToArray();
                for (int i = numberOfRows - 1; i >= 0; i--)
                {
                    mirrorTableRow[i].Delete();
                }
                CurrentSession.PreviousRowCount = 0;
                try
                {
                    changedCell.Worksheet.Cells[0, 0] = changedCell.Worksheet.Cells[0, 0];
                }
                catch
                {
                }
                return;
            }

            // Handles Excel growing by fewer rows than the paste covers. Example: baseline 5,
            // table now 7, numberOfRows 3 give checkRowCount 2 < 3, so two blank Added rows are
            // appended and the baseline becomes 7. The count check below then finds no difference,
            // and the pasted values go through the cell-edit path into those rows.
            if (TargetTableRange.Rows.Count > CurrentSession.PreviousRowCount && intersectionObject.Address != TargetTableRange.Address)
            {
                int checkRowCount = TargetTableRange.Rows.Count - CurrentSession.PreviousRowCount;
                if (checkRowCount < numberOfRows)
                {
                    for (int i = 0; i < checkRowCount; i++)
                    {
                        DataRow row = CurrentSession.MirrorDataTable.NewRow();
                        CurrentSession.MirrorDataTable.Rows.Add(row);
                    }
                    CurrentSession.PreviousRowCount = TargetTableRange.Rows.Count;
                }
            }

            // From here the body's row count is compared with the baseline: more rows means
            // additions, fewer means removals, equal means the cell values changed in place.
            if (TargetTableRange.Rows.Count != CurrentSession.PreviousRowCount)
            {
                if (TargetTableRange.Rows.Count > CurrentSession.PreviousRowCount)
                {
                    // A change smaller than the whole body is a paste or insert at a given
                    // position; a change covering the whole body is handled as an append of the
                    // rows past the baseline.
                    if (intersectionObject.Address != TargetTableRange.Address)
                    {
                        // paste operation
                        foreach (Range targetRow in intersectionObject.Rows)
                        {
                            WelralinDebug.Instance.WriteLine("BindingObject: A row was added.");
                            // Emptiness is read before defaults are written. An empty pasted row
                            // is inserted and then accepted below, so it sits as Unchanged and is
                            // not sent as new until a value is typed in.
                            bool isEmpty = targetRow.IsEmpty();

                            // Defaults are written into the Excel cells first so the values read
                            // next already include them.
                            SetRowDefaultValues(targetRow);
                            // A multi-cell row gives a 2-D array, which Cast flattens in row-major
                            // order, one value per Excel column; a one-cell row gives a single
                            // value.
                            object[] rows =
                                targetRow.Value is object[,]
                                    ? ((object[,])targetRow.Value).Cast<object>().ToArray()
                                    : new object[] { targetRow.Value };

                            DataRow mirrorTableRow = CurrentSession.MirrorDataTable.NewRow();
                            for (int i = 0; i < rows.Length; i++)
                            {
                                // Null and empty strings both become DBNull in the mapped mirror
                                // column, so an empty cell and a cleared cell look the same to
                                // Update.
                                if (rows[i] == null || (rows[i] is string && string.IsNullOrEmpty((string)rows[i])))
                                {
                                    mirrorTableRow[ExcelHelper.GetNewColumnIndex(i, this)] = DBNull.Value;
                                }
                                else
                                {
                                    var cellValue = rows[i];
                                    var columnIndex = ExcelHelper.GetNewColumnIndex(i, this);

                                    // The type is read from the mapped columnIndex, the column the
                                    // value is written to.
                                    if (CurrentSession.MirrorDataTable.Columns[columnIndex].DataType == typeof (DateTime))
                                    {
                                        // Excel can hand dates over as OLE Automation serial
                                        // numbers; FromOADate turns such a double into a DateTime.
                                        if (cellValue is double)
                                        {
                                            mirrorTableRow[columnIndex] = DateTime.FromOADate((double)cellValue);
                                        }
                                        else if (cellValue.GetType() != typeof (DateTime))
                                        {
                                            DateTime date;
                                            // A failed parse leaves date at DateTime.MinValue, and
                                            // that value is written to the mirror rather than
                                            // DBNull.
                                            DateTime.TryParse(cellValue.ToString(), out date);
                                            mirrorTableRow[columnIndex] = date;
                                        }
                                        else
                                        {
                                            mirrorTableRow[columnIndex] = cellValue;
                                        }

                                    }
                                    else if (CurrentSession.MirrorDataTable.Columns[columnIndex].DataType == typeof (double))
                                    {
                                        if (cellValue.GetType() != typeof (double))
                                        {
                                            double number;
                                            // A failed parse writes 0 to the mirror.
                                            double.TryParse(cellValue.ToString(), out number);
                                            mirrorTableRow[columnIndex] = number;
                                        }
                                        else
                                        {
                                            mirrorTableRow[columnIndex] = cellValue;
                                        }
                                    }
                                    else
                                    {
                                        mirrorTableRow[columnIndex] = cellValue;
                                    }

                                }
                            }
                            // GetMirrorRowIndex skips Deleted rows so the new row lands in front
                            // of the mirror row now shown below it in Excel; rowReference then
                            // moves down for the next pasted row.
                            CurrentSession.MirrorDataTable.Rows.InsertAt(mirrorTableRow, GetMirrorRowIndex(rowReference));
                            if (isEmpty)
                            {
                                // AcceptChanges turns the Added row into an Unchanged one with no
                                // OBJID. Its first edit later makes it Modified, and the OBJID
                                // check in the cell-edit path turns it back into Added.
                                mirrorTableRow.AcceptChanges();
                            }
                            rowReference++;
                        }
                    }
                    else
                    {
                        // Appends the rows past the baseline. Example: baseline 4 and a body of 6
                        // rows give index 5 and 6, the 1-based positions in
                        // intersectionObject.Rows.
                        rowReference = CurrentSession.PreviousRowCount;
                        for (int index = rowReference + 1; index <= intersectionObject.Rows.Count; index++)
                        {
                            Range targetRow = (Range)intersectionObject.Rows[index];
                            WelralinDebug.Instance.WriteLine("BindingObject: A row was added.");
                            SetRowDefaultValues(targetRow);

                            object[] data = ((object[,])targetRow.Value).Cast<object>().ToArray();
                            DataRow mirrorTableRow = CurrentSession.MirrorDataTable.NewRow();

                            // Each appended row must have one value for every metadata column
                            // visible in Excel. A mismatch throws ArgumentException, which the
                            // caller logs; the baseline is not updated, so rows already appended
                            // stay in the mirror.
                            int count = CurrentSession.SessionMetadata.ToArray().Count(col => col.VisibleInExcel);
                            if (data.Length != count)
                            {
                                throw new ArgumentException("Invalid operation!");
                            }

                            for (int i = 0; i < data.Length; i++)
                            {
                                if (data[i] == null || (data[i] is string && string.IsNullOrEmpty((string)data[i])))
                                {
                                    mirrorTableRow[ExcelHelper.GetNewColumnIndex(i, this)] = DBNull.Value;
                                }
                                else
                                {
                                    mirrorTableRow[ExcelHelper.GetNewColumnIndex(i, this)] = data[i];
                                }
                            }
                            CurrentSession.MirrorDataTable.Rows.Add(mirrorTableRow);
                            rowReference++;
                        }
                    }
                    // The new baseline is set only after all added rows are in the mirror.
                    CurrentSession.PreviousRowCount = TargetTableRange.Rows.Count;
                }
                else
                {
                    // Fewer rows than the baseline. A partial range deletes rows from rowReference
                    // on: numberOfRows consecutive rows for a multi-row fill selection, else the
                    // single row. Example: rowReference 2 and numberOfRows 3 delete snapshot rows
                    // 2, 3 and 4.
                    if (intersectionObject.Address != TargetTableRange.Address)
                    {
                        WelralinDebug.Instance.WriteLine("BindingObject: A row was removed.");
                        DataRow[] mirrorTableRow = CurrentSession.MirrorDataTable.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted).ToArray();
                        if (isFillSelection && numberOfRows > 1)
                        {
                            // fill down
                            int rowRefTemp = rowReference;
                            for (int i = 0; i < numberOfRows; i++)
                            {
                                mirrorTableRow[rowRefTemp].Delete();
                                rowRefTemp++;
                            }
                        }
                        else
                        {
                            mirrorTableRow[rowReference].Delete();
                        }
                    }
                    else
                    {
                        // Whole-body change with fewer rows: numberOfRows rows from rowReference
                        // on are deleted. Delete on an Added row drops it from the table, while
                        // other rows become Deleted and are reported by Update.
                        DataRow[] mirrorTableRow = CurrentSession.MirrorDataTable.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted).ToArray();
                        int rowRefTemp = rowReference;
                        for (int i = 0; i < numberOfRows; i++)
                        {
                            mirrorTableRow[rowRefTemp].Delete();
                            rowRefTemp++;
                        }
                        WelralinDebug.Instance.WriteLine("BindingObject: {0} rows were removed.", numberOfRows);
                    }
                    // The baseline follows Excel's new row count whichever removal path ran.
                    CurrentSession.PreviousRowCount = TargetTableRange.Rows.Count;
                }
            }
            else
            {
                // Same row count: each changed cell is copied into its mirror row. literator is
                // the current cell's row offset and literatorPre the last one seen;
                // numberOfColumns and numberOfEmptyCells count cells of the current row, and
                // listOfRowReferenceToClear gathers rows the change covered across the full table
                // width.
                bool stop = false;
                int numberOfColumns = 0;
                int numberOfEmptyCells = 0;
                int literator = -1;
                int literatorPre = -1;
                List<int> listOfRowReferenceToClear = new List<int>();
                foreach (Range cell in intersectionObject.Cells)
                {
                    literator = cell.Row - TargetTableRange.Row;
                    // check changedCell && TargetTableRange
                    if (mirrorTableRows.Length > rowReference)
                    {
                        // On moving to a new row, the row just finished is recorded if the change
                        // covered every table column, and the per-row counters restart.
                        if (literator > literatorPre)
                        {
                            if (numberOfColumns > 0 && numberOfColumns >= TargetTableRange.Columns.Count)
                            {
                                listOfRowReferenceToClear.Add(literatorPre);
                            }
                            numberOfColumns = 0;
                            numberOfEmptyCells = 0;
                            literatorPre = literator;
                        }
                        numberOfColumns++;
                        if (cell.Value == null)
                        {
                            numberOfEmptyCells++;
                        }
                        int eColumn = cell.Column - TargetTableRange.Column;
                        // Cells right of the table are counted above but not written, since they
                        // have no mirror column.
                        if (eColumn < TargetTableRange.Columns.Count)
                        {
                            WelralinDebug.Instance.WriteLine("BindingObject: A cell has changed.");
                            int cellIndex = ExcelHelper.GetNewColumnIndex(eColumn, this);
                            var currentValue = mirrorTableRows[literator][cellIndex];
                            // The value is written inside an edit so it can be compared with the
                            // old one and the edit cancelled when nothing changed, leaving
                            // RowState as it was.
                            mirrorTableRows[literator].BeginEdit();
                            mirrorTableRows[literator][cellIndex] = cell.Value == null
                                     ? DBNull.Value
                                     : cell.Value;
                            var newValue = mirrorTableRows[literator][cellIndex];
                            if (Equals(currentValue, newValue))
                            {
                                mirrorTableRows[literator].CancelEdit();
                                mirrorTableRows[literator].EndEdit();
                                continue;
                            }
                            mirrorTableRows[literator].EndEdit();
                            // A Modified row with no OBJID has never been saved, so it is accepted
                            // and marked Added again; Update then sends it as NEW, not MODIFY.
                            if (CurrentSession.MirrorDataTable.Columns.Contains("OBJID")
                                && mirrorTableRows[literator]["OBJID"] == DBNull.Value
                                && mirrorTableRows[literator].RowState == DataRowState.Modified)
                            {
                                mirrorTableRows[literator].AcceptChanges();
                                mirrorTableRows[literator].SetAdded();
                            }

                            // Metadata is matched on the 1-based Excel column index, eColumn + 1.
                            ColumnMetadata columnMetadata = Metadata
                                .Cast<ColumnMetadata>()
                                .FirstOrDefault(m => m.ExcelColumn != null &&
                                                     m.ExcelColumn.Index == eColumn + 1);

                            // For a watched column, the Excel row is turned into an UpdatedDataRow
                            // and passed to the workbook macro SurveillanceCellValueChanged with
                            // the column name and the old and new values, where DBNull becomes
                            // null. The LOV dialog is closed first; any failure is only logged.
                            if (columnMetadata != null && columnMetadata.UnderSurveillance)
                            {
                                WelralinDebug.Instance.WriteLine("BindingObject: The column {0} is under surveillance.",
                                               columnMetadata.ColumnName);
                                try
                                {
                                    UpdatedDataRow row = ((Range)TargetTableRange
                                        .Rows[literator + 1])
                                        .ItemArrayToListOfUpdatedRecords(mirrorTableRows[literator], RowState.MODIFY, literator, this);

                                    if (currentValue is DBNull)
                                    {
                                        currentValue = null;
                                    }

                                    if (newValue is DBNull)
                                    {
                                        newValue = null;
                                    }

                                    LOVClose();

                                    cell.Application.Run("SurveillanceCellValueChanged", columnMetadata.ColumnName,
                                                       currentValue, newValue, row);
                                }
                                catch (Exception e)
                                {
                                    WelralinDebug.Instance.WriteLine("SurveillanceCellValueChanged: " + e.Message);
                                }
                            }
                        }
                    }
                }

                // After the loop literator still equals literatorPre for the last row, so the
                // increment makes the check below record that row too if it covered the full
                // width.
                literator++;
                if (literator > literatorPre && numberOfColumns >= TargetTableRange.Columns.Count)
                {
                    listOfRowReferenceToClear.Add(literatorPre);
                }

                // The counters were reset at each row change, so this only looks at the last row:
                // stop is set when every one of its cells was empty.
                if (numberOfColumns == numberOfEmptyCells)
                {
                    stop = true;
                }

                // Each recorded full-width row has OBJID and OBJVERSION cleared and is then
                // accepted and marked Added. Example: clearing full rows 3 and 4 leaves the last
                // row empty, so both become Added rows with no record identity.
                if (stop)
                {
                    // paste operation
                    DataRow[] mirrorTableRow = CurrentSession.MirrorDataTable.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted).ToArray();
                    for (int i = listOfRowReferenceToClear.Count - 1; i >= 0; i--)
                    {
                        mirrorTableRow[listOfRowReferenceToClear[i]].CancelEdit();
                        if (CurrentSession.MirrorDataTable.Columns.Contains("OBJID"))
                            mirrorTableRow[listOfRowReferenceToClear[i]]["OBJID"] = DBNull.Value;
                        if (CurrentSession.MirrorDataTable.Columns.Contains("OBJVERSION"))
                            mirrorTableRow[listOfRowReferenceToClear[i]]["OBJVERSION"] = DBNull.Value;
                        mirrorTableRow[listOfRowReferenceToClear[i]].EndEdit();
                        mirrorTableRow[listOfRowReferenceToClear[i]].AcceptChanges();
                        mirrorTableRow[listOfRowReferenceToClear[i]].SetAdded();
                    }
                }
            }
        }

        /// <summary>
        /// Applies a single-cell change. The type check runs first and reports each rejection to
        /// WelralinOnError. Otherwise the cell is written, the rest of the Excel row is synced into
        /// the mirror, and watched columns call SurveillanceCellValueChanged.
        /// </summary>
        private void CellChanged(Range changedCell, Range intersectionObject, int rowReference, int colReference)
        {
            var mirrorTableRows = CurrentSession.MirrorDataTable.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted).ToArray();
            // Check input data type
            Type columnDataType = CurrentSession.MirrorDataTable.Columns[colReference].DataType;
            double valueDouble;
            DateTime valueTime;

            // The type check runs on rows the mirror holds, the first data row (0) among them. A row
            // past the last mirror row has no value to put back and is not checked.
            if (columnDataType == typeof(double) && rowReference < mirrorTableRows.Length
                        && intersectionObject.Value != null
                        && !double.TryParse(intersectionObject.Value.ToString(), out valueDouble))
            {
                var cellValue = intersectionObject.Value;
                // The rejected text is replaced in the sheet with the mirror's value; the mirror
                // itself is not changed.
                intersectionObject.Value = mirrorTableRows[rowReference][colReference];
                WelralinDebug.Instance.WriteLine("Invalid input data: string is passed to double field: row {0}, col {1}, value \"{2}\"", rowReference, colReference, cellValue);
                if (ExcelHelper.MacroExist("WelralinOnError"))
                    CurrentDocument.Application.Run("WelralinOnError", TargetTable.Name, rowReference, colReference);
            }
            else if (columnDataType == typeof(DateTime) && rowReference < mirrorTableRows.Length
                && intersectionObject.Value != null
                && !DateTime.TryParse(intersectionObject.Value.ToString(), out valueTime))
            {
                var cellValue = intersectionObject.Value;
                intersectionObject.Value = mirrorTableRows[rowReference][colReference];
                WelralinDebug.Instance.WriteLine("Invalid input data: string is passed to DateTime field: row {0}, col {1}, value \"{2}\"", rowReference, colReference, cellValue);
                if (ExcelHelper.MacroExist("WelralinOnError"))
                    CurrentDocument.Application.Run("WelralinOnError", TargetTable.Name, rowReference, colReference);
            }
            else
            {
                if (mirrorTableRows.Length > rowReference)
                {
                    WelralinDebug.Instance.WriteLine("BindingObject: A cell has changed.");
                    object currentValue = mirrorTableRows[rowReference][colReference];
                    mirrorTableRows[rowReference].BeginEdit();
                    // A formula cell's value is stored as it is; a plain empty cell (null) becomes
                    // DBNull.
                    if (changedCell.HasFormula)
                    {
                        mirrorTableRows[rowReference][colReference] = intersectionObject.Value;
                    }
                    else
                    {
                        mirrorTableRows[rowReference][colReference] = intersectionObject.Value ?? DBNull.Value;
                    }
                    // ListRows is 1-based, hence rowReference + 1. Every cell of the Excel row is
                    // compared with its mirror column, so cells that Excel recalculated, such as
                    // formula columns that depend on the edited cell, are synced in the same step.
                    ListRow excelRow = TargetTable.ListRows[rowReference + 1];
                    int i = 0;
                    foreach (Range cell in excelRow.Range.Cells)
                    {
                        // Values are compared as text, so 1 and "1" count as equal. A cell that is
                        // null while the mirror holds text is read back below.
                        if ((cell.Value == null && string.IsNullOrEmpty(mirrorTableRows[rowReference][ExcelHelper.GetNewColumnIndex(i, this)].ToString())) || (cell.Value != null && cell.Value.ToString() == mirrorTableRows[rowReference][ExcelHelper.GetNewColumnIndex(i, this)].ToString()))
                        {
                            i++;
                            continue;
                        }
                        if (cell.HasFormula)
                        {
                            var cellValue = cell.Value;
                            if (cellValue is string && string.IsNullOrEmpty(cellValue.ToString().Trim()))
                            {
                                Type columnType = CurrentSession.MirrorDataTable.Columns[ExcelHelper.GetNewColumnIndex(i, this)].DataType;
                                // A whitespace-only cell is stored as an empty string in string
                                // columns. For any other type it becomes the column type's default
                                // value, such as 0 or DateTime.MinValue.
                                object emptyFromExcel = columnType == typeof(string) ? string.Empty : Activator.CreateInstance(columnType);
                                mirrorTableRows[rowReference][ExcelHelper.GetNewColumnIndex(i, this)] = emptyFromExcel;
                            }
                            else
                            {
                                // A formula cell that is not blank text is copied as Excel gives
                                // it.
                                mirrorTableRows[rowReference][ExcelHelper.GetNewColumnIndex(i, this)] = cell.Value;
                            }
                        }
                        else
                        {
                            var cellValue = cell.Value;
                            if (cellValue is string && string.IsNullOrEmpty(cellValue.ToString().Trim()))
                            {
                                Type columnType = CurrentSession.MirrorDataTable.Columns[ExcelHelper.GetNewColumnIndex(i, this)].DataType;
                                object emptyFromExcel = columnType == typeof(string) ? string.Empty : Activator.CreateInstance(columnType);
                                mirrorTableRows[rowReference][ExcelHelper.GetNewColumnIndex(i, this)] = emptyFromExcel;
                            }
                            else
                            {
                                mirrorTableRows[rowReference][ExcelHelper.GetNewColumnIndex(i, this)] = cell.Value;
                            }
                        }
                        i++;
                    }

                    // Read after the row sync, so a formula change to the edited column itself is
                    // included.
                    object newValue = mirrorTableRows[rowReference][colReference];

                    // Metadata here is looked up by mirror column index, while RowChanged looks it
                    // up by Excel column index.
                    ColumnMetadata columnMetadata = CurrentSession.SessionMetadata[colReference];
                    // For an unchanged value, a watched column still reports to
                    // SurveillanceCellValueChanged and returns; an unwatched one cancels the edit
                    // so RowState stays as it was.
                    if (Equals(currentValue, newValue))
                    {
                        if (columnMetadata != null && columnMetadata.UnderSurveillance)
                        {
                            WelralinDebug.Instance.WriteLine("BindingObject: The column {0} is under surveillance.", columnMetadata.ColumnName);
                            bool oldEventValue = changedCell.Application.EnableEvents;
                            try
                            {
                                // The mirror row is found by its raw index through
                                // GetMirrorRowIndex, so Deleted rows in front of it are counted.
                                UpdatedDataRow row = ((Range)TargetTableRange.Rows[rowReference + 1]).ItemArrayToListOfUpdatedRecords(CurrentSession.MirrorDataTable.Rows[GetMirrorRowIndex(rowReference)], RowState.MODIFY, rowReference, this);

                                if (currentValue is DBNull)
                                {
                                    currentValue = null;
                                }

                                if (newValue is DBNull)
                                {
                                    newValue = null;
                                }

                                LOVClose();
                                // Events are on while the macro runs so workbook events it causes
                                // still fire; the finally puts back the value found before, which
                                // the caller had set to false.
                                changedCell.Application.EnableEvents = true;
                                changedCell.Application.Run("SurveillanceCellValueChanged", columnMetadata.ColumnName,
                                                            currentValue, newValue, row);
                                return;
                            }
                            catch (Exception e)
                            {
                                WelralinDebug.Instance.WriteLine("SurveillanceCellValueChanged section caused an error: " + e.Message, WELRALINTraceStatus.Error);
                                return;
                            }
                            finally
                            {
                                changedCell.Application.EnableEvents = oldEventValue;
                            }
                        }
                        mirrorTableRows[rowReference].CancelEdit();
                        mirrorTableRows[rowReference].EndEdit();
                        return;
                    }
                    mirrorTableRows[rowReference].EndEdit();
                    // Same never-saved rule as in RowChanged. Calling MirrorDataTable_RowChanged
                    // directly with Add recolors the row in an open Mirror View.
                    if (CurrentSession.MirrorDataTable.Columns.Contains("OBJID")
                        && mirrorTableRows[rowReference]["OBJID"] == DBNull.Value
                        && mirrorTableRows[rowReference].RowState == DataRowState.Modified)
                    {
                        mirrorTableRows[rowReference].AcceptChanges();
                        mirrorTableRows[rowReference].SetAdded();
                        MirrorDataTable_RowChanged(
                            null,
                            new DataRowChangeEventArgs(mirrorTableRows[rowReference], DataRowAction.Add));
                    }

                    if (columnMetadata != null && columnMetadata.UnderSurveillance)
                    {
                        WelralinDebug.Instance.WriteLine("BindingObject: The column {0} is under surveillance.",
                                         columnMetadata.ColumnName);
                        bool oldEventValue = changedCell.Application.EnableEvents;
                        try
                        {
                            UpdatedDataRow row = ((Range)TargetTableRange.Rows[rowReference + 1]).ItemArrayToListOfUpdatedRecords(CurrentSession.MirrorDataTable.Rows[GetMirrorRowIndex(rowReference)], RowState.MODIFY, rowReference, this);

                            if (currentValue is DBNull)
                            {
                                currentValue = null;
                            }

                            if (newValue is DBNull)
                            {
                                newValue = null;
                            }

                            changedCell.Application.EnableEvents = true;
                            changedCell.Application.Run("SurveillanceCellValueChanged", columnMetadata.ColumnName,
                                                        currentValue, newValue,
                                                        row);
                        }
                        catch (Exception e)
                        {
                            WelralinDebug.Instance.WriteLine("SurveillanceCellValueChanged section caused an error: " + e.Message, WELRALINTraceStatus.Error);
                        }
                        finally
                        {
                            changedCell.Application.EnableEvents = oldEventValue;
                        }
                    }
                }
            }
        }
		
        /// <summary>
        /// Writes each column's default into one Excel row, going over Excel columns 1 to
        /// ListColumns.Count. A formula default wins over a plain one and is written even into
        /// filled cells and during a resume. If two metadata entries share one Excel column index,
        /// SingleOrDefault throws out of this method to the caller.
        /// </summary>
        private void SetRowDefaultValues(Range targetRow)
        {
            for (int i = 1; i <= TargetTable.ListColumns.Count; i++)
            {
                ColumnMetadata columnMetadata = CurrentSession.SessionMetadata
                    .SingleOrDefault(m =>
                        m.ExcelColumn != null &&
                        m.ExcelColumn.Index == i);
                if (columnMetadata != null)
                {
                    if (columnMetadata.DefaultFormula != null ||
                        columnMetadata.DefaultValue != null ||
                        columnMetadata.ObjDefaultValue != null)
                    {
                        string value = string.Empty;

                        try
                        {
                            if (!string.IsNullOrEmpty(columnMetadata.DefaultFormula))
                            {
                                value = columnMetadata.DefaultFormula;
                                // Metadata names in square brackets are swapped for display names
                                // so the structured references match the Excel headers. Example:
                                // "=[QTY]*2" with display name "Quantity" becomes "=[Quantity]*2".
                                foreach (ColumnMetadata metadata in CurrentSession.SessionMetadata.Where(metadata => value.Contains(string.Format("[{0}]", metadata.ColumnName))))
                                {
                                    value = value.Replace(
                                        string.Format("[{0}]", metadata.ColumnName),
                                        string.Format("[{0}]", metadata.DisplayColumnName));
                                }

                                targetRow.Cells[1, i].FormulaR1C1 = value;
                            }
                            else
                            {

                                // A plain default fills only an empty cell and is skipped while a
                                // session is resumed.
                                if (columnMetadata.DefaultValue != null && !_resumingSession && ((Range)targetRow.Cells[1, i]).IsEmpty())
                                {
                                    value = columnMetadata.DefaultValue;
                                    switch (columnMetadata.FndType)
                                    {
                                        case DataType.Text:
                                            targetRow.Cells[1, i].Value = value;
                                            break;
                                        case DataType.TimeStamp:
                                            // Timestamps are parsed with the invariant culture, so
                                            // the stored text does not depend on the user's
                                            // settings.
                                            targetRow.Cells[1, i].Value = DateTime.Parse(value, CultureInfo.InvariantCulture);
                                            break;
                                        case DataType.Date:
                                            // Dates must be written as two-digit day, two-digit
                                            // month and four-digit year separated by dots; any
                                            // other form throws and ends in the message box below.
                                            targetRow.Cells[1, i].Value = DateTime.ParseExact(value, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                                            break;
                                        case DataType.Number:
                                            // This parses with the current culture, which is the
                                            // one set by WelralinSwitchCulture in the callers.
                                            targetRow.Cells[1, i].Value = double.Parse(value);
                                            break;
                                        default:
                                            // Unsupported types show a blocking message box with
                                            // the default value as caption, and the cell is left
                                            // empty.
                                            MessageBox.Show(string.Format("Default values of type '{0}' are not supported...", columnMetadata.FndType), value,
                                                            MessageBoxButtons.OK,
                                                            MessageBoxIcon.Error);
                                            break;
                                    }
                                }
                                else if (columnMetadata.ObjDefaultValue != null && !_resumingSession && ((Range)targetRow.Cells[1, i]).IsEmpty())
                                {
                                    value = columnMetadata.ObjDefaultValue.ToString();
                                    switch (columnMetadata.FndType)
                                    {
                                        case DataType.Text:
                                        case DataType.Number:
                                        case DataType.Date:
                                        case DataType.TimeStamp:
                                            targetRow.Cells[1, i].Value = columnMetadata.ObjDefaultValue;
                                            break;
                                        default:
                                            MessageBox.Show(string.Format("Default values of type '{0}' are not supported...", columnMetadata.FndType), value,
                                                            MessageBoxButtons.OK,
                                                            MessageBoxIcon.Error);
                                            break;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Each column has its own try, so a bad default shows this message and
                            // the next column is still processed.
                            MessageBox.Show("An exception occurred when setting default cell data.\r\nValue:" + value);
                        }
                    }
                }
            }
        }
		
        /// <summary>
        /// First brings the mirror in step when Excel shows more rows than the mirror holds, or
        /// when the last row vanished. Then, for a single cell in the table, it opens or closes the
        /// LOV dialog and records the selected row.
        /// </summary>
        private void OnSelectionChange(object Sh, Range changedCell)
        {
            using (new WelralinSwitchCulture())
            {
                // Selections in other workbooks are ignored by comparing full names.
                if (CurrentDocument.FullName != ((Workbook)changedCell.Worksheet.Parent).FullName)
                    return;

                if (TargetTable == null)
                {
                    return;
                }

                try
                {
                    if (CurrentSession == null || CurrentSession.MirrorDataTable == null)
                    {
                        WelralinDebug.Instance.WriteLine(string.Format("BindingObject: {0} is null", (CurrentSession == null ? "CurrentSession" : "CurrentSession.MirrorDataTable")), WELRALINTraceStatus.Warning);
                        return;
                    }
                    if (CurrentSession.MirrorDataTable.Rows.Count > 0)
                    {
                        // Excel has more data rows than the mirror has visible rows, for example
                        // after a row was added without a change event. The last list row is
                        // passed to the change handler so it is added to the mirror.
                        if ((CurrentSession.MirrorDataTable.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted)).Count() < TargetTable.ListRows.Count)
                        {
                            OnActiveSheetCellChange(Sh, TargetTable.ListRows[TargetTable.ListRows.Count].Range);
                        }
                    }

                    // The baseline says one row but Excel now shows none, so the last visible
                    // mirror row is deleted and the baseline goes to 0. Last() throws on an empty
                    // mirror, which the catch below logs.
                    if (TargetTable.ListRows.Count == 0 && CurrentSession.PreviousRowCount == 1)
                    {
                        // The table is empty, reset it all together
                        CurrentSession.MirrorDataTable.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted).Last().Delete();
                        CurrentSession.PreviousRowCount = 0;
                        WelralinDebug.Instance.WriteLine("BindingObject: A row was subsequently removed from mirror table.");
                    }

                }
                catch (Exception exception)
                {
                    WelralinDebug.Instance.WriteLine(string.Format("BindingObject: An exception occurred in the SelectionChange event.\r\n{0}", exception.Message), WELRALINTraceStatus.Error);
                }
                try
                {
                    // Events are off because Activate below would otherwise raise this handler
                    // again.
                    changedCell.Application.EnableEvents = false;
                    Range tableRange = null;
                    try
                    {
                        tableRange = TargetTableRange;
                    }
                    catch
                    {
                    }
                    // A selection on another sheet, or a table with no data rows, closes the LOV
                    // dialog.
                    if (tableRange == null || !((Worksheet)changedCell.Worksheet).Name.Equals(((Worksheet)tableRange.Worksheet).Name))
                    {
                        LOVClose();
                        return;
                    }
                    Range intersectionObject = null;
                    try
                    {
                        intersectionObject = CurrentDocument.Application.Intersect(changedCell, tableRange);
                    }
                    catch
                    {
                    }
                    if (intersectionObject == null)
                    {
                        LOVClose();
                        return;
                    }
                    if (TargetTableRange == null)
                    {
                        LOVClose();
                        return;
                    }
                    // The LOV dialog serves only a single cell, so a multi-cell selection closes
                    // it.
                    if (intersectionObject.Count >= 2)
                    {
                        LOVClose();
                        return;
                    }
                    int rowReference = intersectionObject.Row - TargetTableRange.Row;
                    int colReference = intersectionObject.Column - TargetTableRange.Column;

                    // The column is remembered only for selections made without a navigation key,
                    // such as a mouse click. Example: a click in column D sets 4; typing and
                    // pressing Return moves the selection down, and the LOV then opens for column
                    // D on the new row.
                    if (!Keyboard.IsKeyDown(Key.Return) && !Keyboard.IsKeyDown(Key.Down) && !Keyboard.IsKeyDown(Key.Up)
                        && !Keyboard.IsKeyDown(Key.Tab) && !Keyboard.IsKeyDown(Key.Left) && !Keyboard.IsKeyDown(Key.Right)
                        && !Keyboard.IsKeyDown(Key.PageUp) && !Keyboard.IsKeyDown(Key.PageDown))
                    {
                        columnRef = intersectionObject.Column;
                    }

                    ColumnMetadata columnMetadata;
                    Range range;
                    if (Keyboard.IsKeyDown(Key.Return))
                    {
                        columnMetadata = CurrentSession.SessionMetadata[ExcelHelper.GetNewColumnIndex((columnRef - TargetTableRange.Column), this)];
                        // Example: 4 gives "D", so the cell to activate is "D" plus the new row
                        // number.
                        string columnChar = GetExcelColumnName(columnRef);
                        var workSheet = (Worksheet)CurrentDocument.ActiveSheet;
                        // Activate the cell for proper behaviour of focus
                        workSheet.Range[columnChar + intersectionObject.Row.ToString()].Activate();
                        range = workSheet.Range[columnChar + intersectionObject.Row.ToString()];
                    }
                    else
                    {
                        columnMetadata = CurrentSession.SessionMetadata[ExcelHelper.GetNewColumnIndex(colReference, this)];
                        range = changedCell;
                    }

                    if (columnMetadata.Lov != null && columnMetadata.Lov.IsValid)
                    {
                        try
                        {
                            // The workbook macro is run before the dialog appears. If it fails,
                            // for example when it does not exist, the error is logged and the
                            // dialog still opens.
                            changedCell.Application.Run("WelralinOnSelectionChange", columnMetadata);
                        }
                        catch (Exception e)
                        {
                            WelralinDebug.Instance.WriteLine("WelralinOnSelectionChange: " + e.Message);
                        }
                        ShowLovDialog(columnMetadata.Lov, range);
                    }
                    else
                    {
                        LOVClose();
                    }
                    // Keeps at most two entries: a list holding two or more is cleared before the
                    // new row is added, so [3, 5] becomes [7].
                    if (CurrentSession.ListOfPreviousRowReference.Count > 1)
                    {
                        CurrentSession.ListOfPreviousRowReference.Clear();
                    }
                    CurrentSession.ListOfPreviousRowReference.Add(rowReference);
                    return;
                }
                catch (Exception exception)
                {
                    WelralinDebug.Instance.WriteLine(string.Format("BindingObject: An exception occurred during the SelectionChange event.\r\n{0}", exception.Message), WELRALINTraceStatus.Error);
                }
                finally
                {
                    // Events are turned back on even when an earlier step returned or threw.
                    changedCell.Application.EnableEvents = true;
                }
            }
        }
        #endregion

        #region Other private methods

        /// <summary>
        /// Executes the dirty callback function.
        /// </summary>
        public void TriggerDirtyCallback()
        {
            // Public so callers can tell the workbook that the binding has unsaved changes. The
            // macro gets the table name; if it is missing nothing runs, and errors are logged.
            try
            {
                if (ExcelHelper.MacroExist(dirtyCallbackName))
                    CurrentDocument.Application.Run(dirtyCallbackName, TargetTable.Name);

            }
            catch (Exception)
            {
                WelralinDebug.Instance.WriteLine("An exception occurred when triggering WelralinOnBindingObjectDirty ('dirty callback')", WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Displays the LOV dialog to the end user.
        /// </summary>
        /// <param name="lovTarget">LovTarget object describing LOV behaviour.</param>
        /// <param name="targetRange">The cell that triggered the LOV</param>
        private void ShowLovDialog(LovTarget lovTarget, Range targetRange)
        {
            // Closes any earlier dialog first. An SQL LOV builds a DBCommand from TargetSql and a
            // Range LOV uses the given range; for any other type no dialog is created. The current
            // cell text is passed so the dialog can show it as selected.
            LOVClose();
            if (lovTarget.IsValid)
            {
                string selectedValue = targetRange.Value != null ? targetRange.Value.ToString() : null;

                if (lovTarget.Type == LovType.Sql)
                {
                    _lovDialog = new LovDialog(targetRange, new DBCommand { CommandString = lovTarget.TargetSql }, this, CurrentDocument, selectedValue);
                }
                if (lovTarget.Type == LovType.Range)
                {
                    _lovDialog = new LovDialog(targetRange, lovTarget.TargetRange, this, CurrentDocument, selectedValue);
                }

                if (_lovDialog != null)
                {

                    _lovDialog.CurrentDocument = CurrentDocument;
                    _lovDialog.BObject = this;
                    _lovDialog.HasMultiSelection = lovTarget.MultiSelect;
                    try
                    {
                        // Exceptions from Show are logged as a warning; _lovDialog keeps the
                        // instance, which LOVClose closes later.
                        _lovDialog.Show();
                    }
                    catch
                    {
                        WelralinDebug.Instance.WriteLine("LovDialog was closed during executing method Show()", WELRALINTraceStatus.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Initialize BindingObject from local data
        /// </summary>
        /// <param name="itemsToHide">Columns that will be marked as hidden in metadata</param>
        private void InitFromLocal(List<string> itemsToHide = null, bool alwaysClear = false)
        {
            // Like OnlineInitialize, but the table data comes from what is already in the Excel
            // table, not from the database; only the column structure is fetched online. Mismatch
            // replaces the metadata, and Unknown leaves the session tables as they were.
            if (!DBClient.LoggedOn)
            {
                DBClient.LogOn();
            }
            List<ColumnMetadata> metadata = BindingObjectHelper.BuildMetadata(BindingObjectHelper.GetViewStructure(CurrentSession.Command, this), itemsToHide);
            if (HasMetadata)
            {
                VerificationResult result = BindingObjectHelper.VerifyMetadata(metadata, this);
                // metadata cleared by user manually
                if (_clearMetadataFlag)
                {
                    result = VerificationResult.Mismatch;
                    _clearMetadataFlag = false;
                }
                // Accepting the rows makes them Unchanged, so rows already in the sheet are not
                // sent to Update as new.
                DataTable onlineDataTable = Conversion.RangeToDataTable(TargetTable.Range, true);
                switch (result)
                {
                    case VerificationResult.Identical:
                        {
                            onlineDataTable.AcceptChanges();
                            CurrentSession.SourceDataTable = onlineDataTable;
                            // Source and mirror are the same instance here, so edits tracked in
                            // the mirror are also seen through SourceDataTable. Fill later gives
                            // the mirror its own copy.
                            CurrentSession.MirrorDataTable = onlineDataTable;
                            break;
                        }
                    case VerificationResult.Mismatch:
                        {
                            WelralinDebug.Instance.WriteLine("BindingObject: @OnlineInitialize: Metadata Mismatch.");
                            CurrentSession.SessionMetadata = metadata;
                            onlineDataTable.AcceptChanges();
                            CurrentSession.SourceDataTable = onlineDataTable;
                            CurrentSession.MirrorDataTable = onlineDataTable;
                            break;
                        }
                    case VerificationResult.Unknown:
                        {
                            WelralinDebug.Instance.WriteLine("BindingObject: @OnlineInitialize: Metadata Unknown.");
                            break;
                        }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                CurrentSession.SessionMetadata = metadata;
                DataTable onlineDataTable = Conversion.RangeToDataTable(TargetTable.Range, true);
                onlineDataTable.AcceptChanges();
                CurrentSession.SourceDataTable = onlineDataTable;
                CurrentSession.MirrorDataTable = onlineDataTable;
            }

            ExcelHelper.BindMetadata(CurrentSession.SessionMetadata, TargetTable, this);
        }

        /// <summary>
        /// Initializes the BindingObject.
        /// </summary>
        private void OnlineInitialize(List<string> itemsToHide = null)
        {
            // Loads the query's column structure and builds metadata, hiding the listed columns.
            // With no metadata yet, the structure becomes both source and mirror. With metadata,
            // Identical keeps everything, Mismatch replaces metadata and tables, and Unknown
            // leaves them. The table columns are then bound to the metadata.
            if (!DBClient.LoggedOn)
            {
                DBClient.LogOn();
            }
            DataTable viewStructure = BindingObjectHelper.GetViewStructure(CurrentSession.Command, this);

            
            // GetViewStrucutre executes a SQL query which may fail if SQL message is in invalid XML format
            if (!AGlobal._gDbAccess.DataAccess._result.Success)
                return;
            
            List<ColumnMetadata> metadata = BindingObjectHelper.BuildMetadata(viewStructure, itemsToHide);
            if (HasMetadata)
            {
                VerificationResult result = BindingObjectHelper.VerifyMetadata(metadata, this);
                // metadata cleared by user manually
                if (_clearMetadataFlag)
                {
                    result = VerificationResult.Mismatch;
                    _clearMetadataFlag = false;
                }
                switch (result)
                {
                    case VerificationResult.Identical:
                        {
                            break;
                        }
                    case VerificationResult.Mismatch:
                        {
                            WelralinDebug.Instance.WriteLine("BindingObject: @OnlineInitialize: Metadata Mismatch.");
                            CurrentSession.SessionMetadata = metadata;

                            // The structure table is accepted here, while the path with no
                            // metadata below stores it without AcceptChanges.
                            viewStructure.AcceptChanges();
                            CurrentSession.SourceDataTable = viewStructure;
                            CurrentSession.MirrorDataTable = viewStructure;

                            break;
                        }
                    case VerificationResult.Unknown:
                        {
                            WelralinDebug.Instance.WriteLine("BindingObject: @OnlineInitialize: Metadata Unknown.");
                            break;
                        }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                CurrentSession.SessionMetadata = metadata;
                CurrentSession.SourceDataTable = viewStructure;
                CurrentSession.MirrorDataTable = viewStructure;
            }

            ExcelHelper.BindMetadata(CurrentSession.SessionMetadata, TargetTable, this);
        }
        #endregion

        #region IBindingObject members

        /// <summary>
        /// A session exists when the workbook holds a custom XML part named "WorkingSession[key]".
        /// Any failure comes back as WelralinException.
        /// </summary>
        public bool SessionExists(string key)
        {
            try
            {
                return CustomXMLPartsHelper.Exists(Globals.Instance.ApplicationApi, string.Format("WorkingSession[{0}]", key));
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.ToString());
            }
        }

        /// <summary>
        /// Sets up the binding for an Excel table and a SQL command. Returns false without changes
        /// when targetTable is null or there is no session. Command and table are stored before the
        /// callback macro is checked, so a missing macro leaves them set with Initialized false.
        /// </summary>
        [STAThread]
        public bool Initialize(
            String sql,
            ListObject targetTable,
                String callbackMethodName, string itemsToHide = null)
        {
            bool dbExceptionOccurred = false;

            using (new WelralinSwitchCulture())
            {
                if (targetTable == null)
                {
                    MessageBox.Show(string.Format("{0}\r\nThe operation cannot continue...",
                        "Parameter targetTable cannot be null.\n" +
                        "Please, check VBA code."),
                        string.Empty,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return false;
                }
                if (CurrentSession == null)
                {
                    WelralinDebug.Instance.WriteLine("CurrentSession is null.", WELRALINTraceStatus.Error);
                    return false;
                }

                // Initialize, InitializeFromLocal and Fill lock the table object, so calls on the
                // same reference do not overlap.
                lock (targetTable)
                {
                    try
                    {
                        targetTable.Application.EnableEvents = false;

                        // The key is the active workbook's full name, "~" and the table name; a
                        // table named Orders gives the workbook's full name followed by "~Orders".
                        String key = ((_Workbook)targetTable.Application.ActiveWorkbook).FullName + "~" + targetTable.Name;

                        // A different object already bound to the same table is disposed and
                        // replaced, so only the newest binding handles that table. If Dispose
                        // throws, the old entry stays registered and the error is only logged.
                        if (BindingObjects.ContainsKey(key))
                        {
                            try
                            {
                                BindingObject bobj = BindingObjects[key];
                                if (!bobj.Equals(this))
                                {
                                    bobj.Dispose();
                                    BindingObjects.Remove(key);
                                    BindingObjects.Add(key, this);
                                }
                            }
                            catch (Exception ex)
                            {
                                WelralinDebug.Instance.WriteLine("Disposing previous BindingObject failed. Reason:\n" + ex.Message, WELRALINTraceStatus.Error);
                            }
                        }
                        else
                        {
                            BindingObjects.Add(key, this);
                        }

                        CurrentSession.Command = sql;
                        TargetTable = targetTable;
                        CurrentSession.TargetTableName = targetTable.Name;
                        CurrentSession.ActiveSheetName =
                            ((Worksheet)TargetTable.Parent).Name;

                        if (!ExcelHelper.MacroExist(callbackMethodName))
                            throw new NotSupportedException(
                                string.Format(
                                    "BindingObject requires a valid callback method in order to continue. " +
                                    "Callback method {0} could not be located in the workbook.",
                                    callbackMethodName));

                        CurrentSession.CallbackMethodName = callbackMethodName;


                        if (!string.IsNullOrEmpty(itemsToHide))
                        {
                            // Names are comma separated, trimmed and stripped of inner spaces: "
                            // Col A, B " gives "ColA" and "B".
                            List<string> hiddenColumns = itemsToHide.Split(',').ToList();
                            for (int i = 0; i < hiddenColumns.Count; i++)
                            {
                                hiddenColumns[i] = hiddenColumns[i].Trim().Replace(" ", string.Empty);
                            }

                            OnlineInitialize(hiddenColumns);
                        }
                        else
                        {
                            OnlineInitialize();
                        }


                        // No error due to DB verify 
                        if (!AGlobal._gDbAccess.DataAccess._result.Success)
                            dbExceptionOccurred = true;

                        CurrentSession.Initialized = true;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // A detached COM object counts as success. A WelralinException returns
                        // false without a message; any other error shows a message box and is
                        // rethrown as WelralinException.
                        if (ex is InvalidComObjectException)
                        {
                            CurrentSession.Initialized = true;
                            return true;
                        }
                        else if (ex is WelralinException)
                        {
                            return false;
                        }
                        MessageBox.Show(string.Format("{0}\r\nThe operation cannot continue...",
                                                        ex.Message),
                                        string.Empty,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                        throw new WelralinException(ex.ToString());
                    }
                    finally
                    {
                        // Reads the table through the TargetTable property, which was set to
                        // targetTable before any step that can fail after registration.
                        TargetTable.Application.EnableEvents = true;

                        // Throw the error after giving control back to the C#
                        if (dbExceptionOccurred)
                            throw new WelralinException(AGlobal._gDbAccess.DataAccess._result.LastErrorMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the table from the database. It requires an initialized session and existing
        /// metadata that verifies as Identical against a fresh structure; Mismatch and Unknown only
        /// log, and with no metadata nothing is loaded. Filled is set in the finally whatever
        /// happened.
        /// </summary>
        public void Fill()
        {
            using (new WelralinSwitchCulture())
            {
                lock (TargetTable)
                {
                    try
                    {
                        WelralinDebug.Instance.WriteLine("BindingObject: Executing 'Fill'.");
                        if (!DBClient.LoggedOn)
                        {
                            DBClient.LogOn();
                        }
                        if (!CurrentSession.Initialized)
                        {
                            throw new ArgumentException(Constants.BINDINGOBJECTMUSTBEINITIALIZED_EX);
                        }

                        CurrentDocument.Application.EnableEvents = false;
                        DataTable dataStructure = BindingObjectHelper.GetViewStructure(CurrentSession.Command, this);
                        List<ColumnMetadata> onlineMetadata = BindingObjectHelper.BuildMetadata(dataStructure, null);
                        if (HasMetadata)
                        {
                            VerificationResult result = BindingObjectHelper.VerifyMetadata(onlineMetadata, this);
                            WelralinDebug.Instance.WriteLine("BindingObject: The online metadata is {0} to current metadata.",
                                           result.ToString());
                            switch (result)
                            {
                                case VerificationResult.Identical:
                                    {

                                        // A query that returns no columns falls back to the
                                        // structure table, so the sheet still gets the right
                                        // headers.
                                        DataTable onlineDataTable = BindingObjectHelper.ExecuteSql(CurrentSession.Command, this);
                                        if (onlineDataTable.Columns.Count == 0 && dataStructure.Columns.Count > 0)
                                            onlineDataTable = dataStructure;
                                        onlineDataTable.AcceptChanges();
                                        // InsertDataTable can return a different ListObject, so
                                        // the new one is stored before metadata and comments are
                                        // bound to it.
                                        var excelTable = ExcelHelper.InsertDataTable(onlineDataTable, TargetTable, this);
                                        TargetTable = excelTable;
                                        ExcelHelper.BindMetadata(CurrentSession.SessionMetadata, TargetTable, this);
                                        InsertComments(excelTable, Metadata, onlineDataTable);
                                        CurrentSession.SourceDataTable = onlineDataTable;
                                        // Both tables start from the same accepted rows, but the
                                        // mirror is a separate copy, so the source keeps the
                                        // fetched values while the mirror tracks edits.
                                        CurrentSession.MirrorDataTable = onlineDataTable.Copy();

                                        // The new baseline for change detection is the number of
                                        // rows just written, or 0 for an empty result.
                                        if (TargetTableRange != null)
                                            CurrentSession.PreviousRowCount = TargetTableRange.Rows.Count;
                                        else
                                            CurrentSession.PreviousRowCount = 0;

                                        CurrentSession.SourceDataTable.TableName = Constants.SOURCEDATATABLENAME;
                                        CurrentSession.MirrorDataTable.TableName = Constants.MIRRORDATATABLENAME;
                                        break;

                                    }
                                case VerificationResult.Mismatch:
                                    {
                                        WelralinDebug.Instance.WriteLine("BindingObject: @Fill: Metadata Mismatch.");
                                        break;
                                    }
                                case VerificationResult.Unknown:
                                    {
                                        WelralinDebug.Instance.WriteLine("BindingObject: @Fill: Metadata Unknown");
                                        break;
                                    }
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(string.Format("BindingObject: An exception occurred when filling the table with data.\r\n{0}", ex.Message));
                        throw new WelralinException(ex.ToString());
                    }
                    finally
                    {
                        CurrentDocument.Application.EnableEvents = true;
                        if (CurrentSession != null)
                            CurrentSession.Filled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Adds Excel cell comments for each column whose metadata names a comment column. When the
        /// comment column is hidden and has no Excel column, values come from onlineDataTable,
        /// where ListRow.Index is 1-based, hence Index - 1. Otherwise they come from the comment
        /// column's cell in the same row.
        /// </summary>
        private static void InsertComments(ListObject updatedExcelTable, ColumnMetadataCollection metadata, DataTable onlineDataTable)
        {
            {
                foreach (ColumnMetadata columnMetadata in metadata.Cast<ColumnMetadata>().Where(columnMetadata => !string.IsNullOrEmpty(columnMetadata.CommentColumnName)))
                {
                    try
                    {
                        // Single throws when the comment column is missing or appears twice; the
                        // catch below logs it and the next column goes on.
                        ColumnMetadata commentsColumnMetadata = metadata.Cast<ColumnMetadata>().Single(m => m.ColumnName == columnMetadata.CommentColumnName);
                        ListColumn targetListColumn = columnMetadata.ExcelColumn;

                        if (commentsColumnMetadata.ExcelColumn == null &&
                            !commentsColumnMetadata.VisibleInExcel)
                        {
                            foreach (ListRow row in updatedExcelTable.ListRows)
                            {
                                // A DBNull value gives an empty string through ToString, so no
                                // comment is added.
                                string comment = onlineDataTable.Rows[row.Index - 1][commentsColumnMetadata.ColumnName] == null
                                                     ? string.Empty
                                                     : onlineDataTable.Rows[row.Index - 1][commentsColumnMetadata.ColumnName].ToString();
                                if (!string.IsNullOrEmpty(comment))
                                {
                                    ((Range)row.Range.Cells[1, targetListColumn.Index]).AddComment(comment);
                                }
                            }
                            continue;
                        }

                        foreach (ListRow row in updatedExcelTable.ListRows)
                        {
                            if (commentsColumnMetadata.ExcelColumn != null)
                            {
                                string comment = (commentsColumnMetadata.ExcelColumn != null && ((Range)row.Range.Cells[1, commentsColumnMetadata.ExcelColumn.Index]).Value2 == null)
                                                     ? string.Empty
                                                     : ((Range)row.Range.Cells[1, commentsColumnMetadata.ExcelColumn.Index]).Value2.ToString();
                                if (!string.IsNullOrEmpty(comment))
                                {
                                    ((Range)row.Range.Cells[1, targetListColumn.Index]).AddComment(comment);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine("Iserting comments failed: " + ex.Message);
                    }

                }
            }
        }

        /// <summary>
        /// Copies cell comments back into each comment column, the reverse of InsertComments. Any
        /// error, such as a comment column that is not in the sheet, ends that column's loop
        /// without a message.
        /// </summary>
        private static void UpdateCommentsColumns(ListObject table, ColumnMetadataCollection metadata)
        {
            foreach (ColumnMetadata columnMetadata in metadata.Cast<ColumnMetadata>().Where(columnMetadata => !string.IsNullOrEmpty(columnMetadata.CommentColumnName)))
            {
                try
                {
                    var commentsColumnMetadata = metadata.Cast<ColumnMetadata>().Single(m => m.ColumnName == columnMetadata.CommentColumnName);
                    ListColumn commentsListColumn = commentsColumnMetadata.ExcelColumn;
                    ListColumn targetListColumn = columnMetadata.ExcelColumn;
                    foreach (ListRow row in table.ListRows)
                    {
                        // This copies the cell notes back into the comment column so they are
                        // saved with the row. A cell with no note leaves its row's comment as it is.
                        if (((Range)row.Range.Cells[1, targetListColumn.Index]).Comment == null) continue;
                        string cellComment = ((Range)row.Range.Cells[1, targetListColumn.Index]).Comment.Text();
                        ((Range)row.Range.Cells[1, commentsListColumn.Index]).Value2 = cellComment;
                    }


                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Collects the mirror's pending changes and passes them, with the table name, to the
        /// callback macro given at initialize. Row states are not accepted here; AcceptChanges is a
        /// separate call. Any error is rethrown as WelralinException.
        /// </summary>
        public void Update()
        {
            using (new WelralinSwitchCulture())
            {
                try
                {
                    WelralinDebug.Instance.WriteLine("BindingObject: 'Update' has been triggered.");
                    if (CurrentSession.MirrorDataTable == null) return;
                    DataRow[] changes = BindingObjectHelper.GetChanges(CurrentSession.MirrorDataTable).ToArray();
                    WelralinDebug.Instance.WriteLine("BindingObject: Detected {0} changes.", changes.Length);
                    // Comment texts are written into their columns before the no-change exit, so
                    // they reach the sheet even when no row changed.
                    UpdateCommentsColumns(TargetTable, Metadata);
                    if (changes.Length == 0) return;
                    UpdatedDataRowCollection collection = new UpdatedDataRowCollection();
                    foreach (DataRow changedRow in changes)
                    {
                        // Position among the visible rows, which is the data row offset in Excel,
                        // so Added and Modified rows read their values from row index + 1 of the
                        // body.
                        int index =
                            CurrentSession.MirrorDataTable.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).IndexOf(
                                changedRow);
                        switch (changedRow.RowState)
                        {
                            case DataRowState.Added:
                                {
                                    UpdatedDataRow row = ((Range)TargetTableRange
                                        .Rows[index + 1])
                                        .ItemArrayToListOfUpdatedRecords(changedRow, RowState.NEW, index, this);
                                    collection.Add(row);
                                    break;
                                }

                            case DataRowState.Deleted:
                                {
                                    object[] originalValues =
                                        new object[CurrentSession.MirrorDataTable.Columns.Count];
                                    for (int i = 0; i < originalValues.Length; i++)
                                    {
                                        // A Deleted row's current values cannot be read, so each
                                        // column's Original version is copied out for the REMOVE
                                        // record.
                                        originalValues[i] = changedRow[i, DataRowVersion.Original];
                                    }
                                    UpdatedDataRow row = originalValues
                                        .ItemArrayToListOfUpdatedRecords(changedRow, RowState.REMOVE, index, this);
                                    collection.Add(row);
                                    break;
                                }

                            case DataRowState.Modified:
                                {
                                    UpdatedDataRow row = ((Range)TargetTableRange
                                        .Rows[index + 1])
                                        .ItemArrayToListOfUpdatedRecords(changedRow, RowState.MODIFY, index, this);
                                    collection.Add(row);
                                    break;
                                }
                        }
                    }
                    if (collection.Count > 0)
                    {
                        // The macro runs only when at least one change produced a record.
                        CurrentDocument.Application.Run(CurrentSession.CallbackMethodName, collection, TargetTable.Name);
                    }

                }
                catch (Exception e)
                {
                    throw new WelralinException(e.ToString());
                }
            }
        }

        /// <summary>
        /// Returns the display name of the first metadata entry whose name matches exactly
        /// (case-sensitive), or the input unchanged when none matches.
        /// </summary>
        public string GetColumnDisplayName(string originalColumnName)
        {
            try
            {
                ColumnMetadata[] result = CurrentSession.SessionMetadata
                    .Where(col => col.ColumnName.Equals(originalColumnName)).ToArray();
                if (result.Length > 0)
                {
                    return result.First().DisplayColumnName;
                }
                return originalColumnName;
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.ToString());
            }
        }

        /// <summary>
        /// Commits every mirror row state: Deleted rows are removed and Added or Modified rows
        /// become Unchanged, so HasPendingChanges then returns false.
        /// </summary>
        public void AcceptChanges()
        {
            try
            {
                CurrentSession.MirrorDataTable.AcceptChanges();
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.ToString());
            }
        }

        /// <summary>
        /// Opens a read-only grid of the mirror with rows colored by state. If a form is already
        /// open its grid is rebound to the current mirror and nothing else happens. Without a
        /// mirror, an error is logged and no form is created.
        /// </summary>
        public void ShowMirrorVisualizer()
        {
            if (mirrorVisualizerForm != null)
            {
                if (CurrentSession != null && CurrentSession.MirrorDataTable != null)
                    ((DataGridView)mirrorVisualizerForm.Controls["mirrorDataGridView"]).DataSource =
                        CurrentSession.MirrorDataTable;
                return;
            }
            if (CurrentSession.MirrorDataTable == null)
            {
                WelralinDebug.Instance.WriteLine("MirrorDataTable is null. Creating of MirrorVisualizer failed.", WELRALINTraceStatus.Error);
                return;
            }
            mirrorVisualizerForm = new Form {Text = "Mirror View"};
            mirrorVisualizerForm.FormClosed += (sender, args) =>
            {
                mirrorVisualizerForm.Dispose();
                mirrorVisualizerForm = null;
            };
            mirrorDataGridView = new DataGridView
            {
                Dock = DockStyle.Fill,
                DataSource = CurrentSession.MirrorDataTable,
                ReadOnly = true,
                AllowUserToAddRows = false,
                Name = "mirrorDataGridView"
            };
            // Each later change to a mirror row recolors its grid row through
            // MirrorDataTable_RowChanged.
            CurrentSession.MirrorDataTable.RowChanged += MirrorDataTable_RowChanged;
            mirrorVisualizerForm.Controls.Add(mirrorDataGridView);
            FlowLayoutPanel panel = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                Height = 20,
                BackColor = System.Drawing.Color.FromArgb(255, 91, 91, 91),
                ForeColor = System.Drawing.Color.FromArgb(255, 255, 255, 255),
                WrapContents = false
            };
            panel.Controls.Add(new Panel
            {
                BackColor = System.Drawing.Color.FromArgb(255, 255, 255, 255),
                Height = 16,
                Width = 16
            });
            panel.Controls.Add(new Label
            {
                Text = "Unchanged",
                Height = 20,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            });
            panel.Controls.Add(new Panel
            {
                BackColor = System.Drawing.Color.FromArgb(255, 254, 253, 158),
                Height = 16,
                Width = 16
            });
            panel.Controls.Add(new Label
            {
                Text = "Added",
                Height = 20,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            });
            panel.Controls.Add(new Panel
            {
                BackColor = System.Drawing.Color.FromArgb(255, 186, 254, 158),
                Height = 16,
                Width = 16
            });
            panel.Controls.Add(new Label
            {
                Text = "Modified",
                Height = 20,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            });
            mirrorVisualizerForm.Controls.Add(panel);
            // Sending the panel to the back makes it dock first, so the grid's Fill takes the
            // space under it.
            panel.SendToBack();
            mirrorVisualizerForm.Show();
            // Colors match the legend: white for Unchanged, then the Added and Modified colors;
            // Deleted and Detached rows are left alone.
            for (int i = 0; i < CurrentSession.MirrorDataTable.Rows.Count; i++)
            {
                try
                {
                    switch (CurrentSession.MirrorDataTable.Rows[i].RowState)
                    {
                        case DataRowState.Detached:
                            break;
                        case DataRowState.Unchanged:
                            mirrorDataGridView.Rows[i].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 255, 255, 255);
                            break;
                        case DataRowState.Added:
                            mirrorDataGridView.Rows[i].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 254, 253, 158);
                            break;
                        case DataRowState.Deleted:
                            break;
                        case DataRowState.Modified:
                            mirrorDataGridView.Rows[i].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 186, 254, 158);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Recolors the grid row of one changed mirror row. The index is taken among visible rows,
        /// the order in which the bound grid lists them. Any error, such as no grid having been
        /// created, is ignored.
        /// </summary>
        private void MirrorDataTable_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            try
            {
                int index =
                        CurrentSession.MirrorDataTable.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).IndexOf(
                            e.Row);
                switch (e.Row.RowState)
                {
                    case DataRowState.Detached:
                        break;
                    case DataRowState.Unchanged:
                        mirrorDataGridView.Rows[index].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 255, 255, 255);
                        break;
                    case DataRowState.Added:
                        mirrorDataGridView.Rows[index].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 254, 253, 158);
                        break;
                    case DataRowState.Deleted:
                        break;
                    case DataRowState.Modified:
                        mirrorDataGridView.Rows[index].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 186, 254, 158);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the session under key through CurrentSession.Save; with no session nothing is
        /// saved. Failures are logged and rethrown as WelralinException.
        /// </summary>
        public void SaveSession(string key)
        {
            try
            {
                if (CurrentSession != null)
                {
                    CurrentSession.Save(this, key);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(
                    string.Format("SaveSession failed to save session {0}, Reason:{1}", key, ex.Message), WELRALINTraceStatus.Error);
                throw new WelralinException(ex.ToString());
            }
        }

        /// <summary>
        /// False when there is no session; otherwise the session's own check decides.
        /// </summary>
        public bool VerifyCurrentSession()
        {
            return CurrentSession != null && CurrentSession.VerifySession();
        }

        /// <summary>
        /// Restores a saved session and writes its mirror back into the table on the saved sheet.
        /// The static resume flag and disabled events keep the writes from being taken as user
        /// edits. A missing sheet clears CurrentSession; every failure is rethrown as
        /// WelralinException, and the finally puts events and the flag back.
        /// </summary>
        public void ResumeSession(string key)
        {
            using (new WelralinSwitchCulture())
            {
                Worksheet activeWorksheet = null;
                try
                {
                    // Cancel & bypass events monitoring during session resume
                    _resumingSession = true;
                    CurrentDocument.Application.EnableEvents = false;
                    CurrentSession = WorkingSession.Resume(this, key);
                    try
                    {
                        activeWorksheet = CurrentDocument.Worksheets[CurrentSession.ActiveSheetName];
                    }
                    catch (Exception ex)
                    {
                        string missingSheetName = CurrentSession.ActiveSheetName;
                        WelralinDebug.Instance.WriteLine(
                            string.Format("Missing worksheet {0}", missingSheetName), WELRALINTraceStatus.Error);
                        CurrentSession = null;
                        throw new Exception(
                            string.Format("Missing worksheet {0}\r\nReason:{1}", missingSheetName, ex));

                    }
                    if (activeWorksheet != null)
                    {
                        TargetTable = activeWorksheet.ListObjects[CurrentSession.TargetTableName];
                        ListObject dataTableListObject = ExcelHelper.InsertDataTable(
                            CurrentSession.MirrorDataTable,
                            TargetTable,
                            this);
                        if (dataTableListObject == null)
                        {
                            WelralinDebug.Instance.WriteLine("Resume session failed", WELRALINTraceStatus.Warning);
                            throw new Exception("Resume session failed, target Excel table missing");
                        }
                        else
                        {
                            TargetTable = dataTableListObject;
                        }

                        ExcelHelper.BindMetadata(CurrentSession.SessionMetadata, TargetTable, this);
                        // Default formulas are written into each row again after the table is
                        // rebuilt; plain defaults are skipped because the resume flag is set.
                        foreach (ListRow row in TargetTable.ListRows)
                        {
                            SetRowDefaultValues(row.Range);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine(string.Format("Resume session failed, reason:\r\n\r\n{0}", ex), WELRALINTraceStatus.Error);
                    throw new WelralinException(string.Format(Resources.msgResumeSessionFailed, ex));
                }
                finally
                {
                    CurrentDocument.Application.EnableEvents = true;
                    _resumingSession = false;
                }
            }
        }

        /// <summary>
        /// Deletes the saved session stored under key; errors are rethrown as WelralinException.
        /// </summary>
        public void RemoveSession(string key)
        {
            try
            {
                using (new WelralinSwitchCulture())
                {
                    WorkingSession.Remove(key);
                }
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.ToString());
            }
        }

        /// <summary>
        /// Only sets a flag; the metadata is replaced at the next OnlineInitialize or InitFromLocal
        /// that finds existing metadata.
        /// </summary>
        public void ClearMetadata()
        {
            _clearMetadataFlag = true;
        }

        /// <summary>
        /// True when the mirror has any row that BindingObjectHelper.GetChanges returns; false with
        /// no session or mirror.
        /// </summary>
        public bool HasPendingChanges()
        {
            try
            {
                if (CurrentSession != null && CurrentSession.MirrorDataTable != null && BindingObjectHelper.GetChanges(CurrentSession.MirrorDataTable).Count() > 0)
                    return true;
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Like Initialize, but the table data comes from the sheet through InitFromLocal. The
        /// baseline is the table's current row count, so existing rows are not read as new. There
        /// is no DB result check, and a WelralinException is shown in a message box like any other
        /// error.
        /// </summary>
        public bool InitializeFromLocal(
            String sql,
                ListObject targetTable,
                String callbackMethodName, string itemsToHide = null)
        {
            using (new WelralinSwitchCulture())
            {
                lock (targetTable)
                {
                    try
                    {
                        targetTable.Application.EnableEvents = false;
                        String key = ((_Workbook)targetTable.Application.ActiveWorkbook).FullName + "~" + targetTable.Name;

                        if (BindingObjects.ContainsKey(key))
                        {
                            try
                            {
                                BindingObject bobj = BindingObjects[key];
                                if (!bobj.Equals(this))
                                {
                                    bobj.Dispose();
                                    BindingObjects.Remove(key);
                                    BindingObjects.Add(key, this);
                                }
                            }
                            catch (Exception ex)
                            {
                                WelralinDebug.Instance.WriteLine("Disposing previous BindingObject failed. Reason:\n" + ex.Message, WELRALINTraceStatus.Error);
                            }
                        }
                        else
                        {
                            BindingObjects.Add(key, this);
                        }

                        CurrentSession.Command = sql;
                        TargetTable = targetTable;
                        // The baseline is set before InitFromLocal, so the rows already in the
                        // sheet are the starting point for change detection.
                        CurrentSession.PreviousRowCount = targetTable.ListRows.Count;
                        
                        CurrentSession.TargetTableName = targetTable.Name;
                        CurrentSession.ActiveSheetName =
                            ((Worksheet)TargetTable.Parent).Name;

                        if (!ExcelHelper.MacroExist(callbackMethodName))
                            throw new NotSupportedException(
                                string.Format(
                                    "BindingObject requires a valid callback method in order to continue. " +
                                    "Callback method {0} could not be located in the workbook.",
                                    callbackMethodName));

                        CurrentSession.CallbackMethodName = callbackMethodName;


                        if (!string.IsNullOrEmpty(itemsToHide))
                        {
                            List<string> hiddenColumns = itemsToHide.Split(',').ToList();
                            for (int i = 0; i < hiddenColumns.Count; i++)
                            {
                                hiddenColumns[i] = hiddenColumns[i].Trim().Replace(" ", string.Empty);
                            }

                            InitFromLocal(hiddenColumns);
                        }
                        else
                        {
                            InitFromLocal();
                        }

                        CurrentSession.Initialized = true;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (ex is InvalidComObjectException)
                        {
                            CurrentSession.Initialized = true;
                            return true;
                        }
                        MessageBox.Show(string.Format("{0}\r\nThe operation cannot continue...",
                                                        ex.Message),
                                        string.Empty,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                        throw new WelralinException(ex.ToString());
                    }
                    finally
                    {
                        TargetTable.Application.EnableEvents = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a 1-based data row as an UpdatedDataRow. The index must be at least 1 and within
        /// both the Excel rows and the mirror's visible rows. Deleted rows are not visible, so the
        /// state is NEW, MODIFY or UNCHANGED. Errors are rethrown with their message only.
        /// </summary>
        public UpdatedDataRow GetRow(int index)
        {
            try
            {
                if (index <= 0)
                {
                    throw new Exception("Index must be starting from 1");
                }
                if (TargetTable.ListRows.Count < index)
                {
                    throw new Exception("Index out of range.");
                }
                Range item = TargetTable.ListRows[index].Range;
                if (CurrentSession == null || CurrentSession.MirrorDataTable == null)
                {
                    throw new Exception("BindingObject is not initialized");
                }
                if (CurrentSession.MirrorDataTable.AsEnumerable().Count(r => r.RowState != DataRowState.Deleted) < index)
                {
                    throw new Exception("MirrorDataTable in CurrentSession does not contain row with given index");
                }
                DataRow row = CurrentSession.MirrorDataTable.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted).ToList()[index - 1];
                RowState rowState = RowState.UNCHANGED;
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        rowState = RowState.NEW;
                        break;
                    case DataRowState.Modified:
                        rowState = RowState.MODIFY;
                        break;
                    case DataRowState.Unchanged:
                        rowState = RowState.UNCHANGED;
                        break;
                }
                return item.ItemArrayToListOfUpdatedRecords(row, rowState, index - 1, this);
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Turns a 1-based column number into Excel letters, counting in base 26 with no zero
        /// digit. Example: 28 gives modulo 1, "B", then dividend 1 gives modulo 0, "A", so "AB".
        /// Zero or a negative number gives an empty string.
        /// </summary>
        private string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;

            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = ((dividend - modulo) / 26);
            }

            return columnName;
        }

        #endregion

        #region Common methods

        /// <summary>
        /// Hidden from COM; returns the type name from object.ToString.
        /// </summary>
        [ComVisible(false)]
        public override string ToString()
        {
            return base.ToString();
        }

        [ComVisible(false)]
        //for comvisible we rehide the interfaceclass default
        public override bool Equals(object obj)
        {
            // Reference equality, which Initialize uses to tell a new binding from the one already
            // registered for a table.
            return base.Equals(obj);
        }

        [ComVisible(false)]
        //for comvisible we rehide the interfaceclass default
        public override int GetHashCode()
        {
            // base.ToString returns the type's full name, so all instances share one hash code;
            // this still fits Equals, which is reference equality.
            return ToString().GetHashCode();

        }
        #endregion
    }
}
