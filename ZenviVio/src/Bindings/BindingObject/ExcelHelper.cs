/*
 * Moves data between a session's column metadata and Excel tables through the Excel interop API.
 * BindMetadata checks whether the target table's column count still matches the visible metadata
 * columns. When it does not, or the owner's clear flag is set, it rebuilds the table through
 * InsertDataTable and stores the new table back on the owner. It then attaches each visible
 * metadata entry to its Excel column, using GetNewColumnIndex to turn a visible position into a
 * metadata index. MacroExist stands apart and checks for a named macro by calling it.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using Welralin.Fnd.Base;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Microsoft.Office.Interop.Excel;

namespace ZenviVio.Bindings.BindingObject
{
    [ComVisible(false)]
    public static class ExcelHelper
    {
        public static bool MacroExist(string methodName)
        {
            // Existence is decided by running the macro through Application.Run with ten
            // placeholder arguments and the rest missing, so a macro that exists also executes. A
            // call that completes returns true; failures are sorted by error code or message text.
            try
            {
                ((_Application)(Application)Globals.Instance.ApplicationApi.Application()).Run(methodName,
                    1, 2, 3, 4, 5, 6, 7, 8, 9, "abc", Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing);
                return true;
            }
            catch (COMException cex)
            {
                // This error code is treated as a missing macro and logged at Info level.
                if (cex.ErrorCode == -2146827284)
                {
                    WelralinDebug.Instance.WriteLine(
                        $"Macro '{methodName}' does not exist ", WELRALINTraceStatus.Info);
                    return false;
                }

                // This error code also counts as proof that the macro exists.
                if (cex.ErrorCode == -2147352561)
                {
                    return true;
                }
                WelralinDebug.Instance.WriteLine(
                    $"## MacroExist exception, msg: '{cex.Message}', code: {cex.ErrorCode}", WELRALINTraceStatus.Warning);
                return false;
            }
            catch (Exception e)
            {
                string errMsg = e.Message;
                // Non-COM failures are classified by message text, so a message whose wording
                // differs from these falls through to the warning branch and returns false.
                if (errMsg.Contains("The macro may not be available in this workbook or all macros may be disabled."))
                {
                    WelralinDebug.Instance.WriteLine($"Macro '{methodName}' does not exist ", WELRALINTraceStatus.Info);
                    return false;
                }
                // A parameter-count mismatch means the macro was found but rejected the
                // placeholder arguments, so it counts as existing; two wordings of that message
                // are checked.
                if (errMsg.Contains("Number of parameters specified does not match the expected number.") ||
                    errMsg.Contains("Angitt antall parametere tilsvarer ikke forventet antall.")
                    )
                {
                    return true;
                }
                // The inner exception's message, if there is one, is logged in the code slot.
                string message = string.Empty;
                if (e.InnerException != null)
                {
                    message = e.InnerException.Message;
                }
                WelralinDebug.Instance.WriteLine(
                    $"## MacroExist exception, msg: '{e.Message}', code: '{message}'", WELRALINTraceStatus.Warning);
                return false;
            }
        }

        /// <summary>
        /// Fill targetListObject with content from table
        /// </summary>
        /// <param name="inputTable">Source table</param>
        /// <param name="targetListObject">Target listObject</param>
        public static ListObject InsertDataTable(DataTable inputTable,
            ListObject targetListObject, BindingObject owner)
        {
            using (WelralinSwitchCulture swC = new WelralinSwitchCulture())
            {
                try
                {
                    // Name, style and totals setting are read before the old table is deleted, so
                    // the rebuilt table can take them back at the end.
                    Worksheet worksheet = (Worksheet)targetListObject.Parent;
                    string tableName = targetListObject.Name;
                    object tableStyle = targetListObject.TableStyle;
                    bool hasTotals = targetListObject.ShowTotals;

                    // The sheet width is the count of visible metadata columns, however many
                    // columns inputTable has.
                    int dtVisibleColumnsCount = owner
                        .CurrentSession.SessionMetadata.ToArray()
                        .Count(col => col.VisibleInExcel);

                    // Deleted rows are skipped, and the remaining count sets the body height.
                    var rows = inputTable.AsEnumerable().Where(
                        row => row.RowState != DataRowState.Deleted).ToArray();

                    // One extra row holds the header. Example: 3 live rows and 4 visible columns
                    // give a 4 by 4 range from the old table's top-left cell.
                    Range range = targetListObject.Range.Resize[rows.Length + 1, dtVisibleColumnsCount];

                    // Row 0 of this array is read as the header and rows 1 onward as data; a null
                    // result returns null before the old table is touched.
                    object[,] data = Conversion.DataTableTo2DArray(inputTable, owner);
                    if (data == null) return null;
                    System.Collections.Generic.Dictionary<int, object> formulas = new System.Collections.Generic.Dictionary<int, object>();

                    // Formulas are collected while the old table's columns still exist and are
                    // keyed by each visible column's Excel index.
                    foreach (var formulaColumn in owner.CurrentSession.SessionMetadata
                        .Where(w => w.VisibleInExcel))
                    {
                        if (!string.IsNullOrEmpty(formulaColumn.DefaultFormula))
                        {
                            string formula = formulaColumn.DefaultFormula;

                            // Rewrites structured references from internal names to display names,
                            // e.g. '=[Price]*[Qty]' with Price shown as 'Unit price' becomes
                            // '=[Unit price]*[Qty]'.
                            foreach (ColumnMetadata col in owner
                                .CurrentSession
                                .SessionMetadata
                                .Where(metadata =>
                                    formula.Contains($"[{metadata.ColumnName}]")))
                            {
                                formula =
                                    formula.Replace($"[{col.ColumnName}]", $"[{col.DisplayColumnName}]");
                            }

                            // A duplicate index or a failing ExcelColumn read drops that formula
                            // without stopping the rebuild.
                            try
                            {
                                if (formulaColumn.ExcelColumn != null)
                                {
                                    formulas.Add(formulaColumn.ExcelColumn.Index, formula);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }

                    try
                    {
                        // The old table is removed so its cells can be reused for the new one.
                        targetListObject.Delete();
                    }
                    catch (Exception e)
                    {
                        // check if the sheet is protected
                        if (e.ToString()
                            .Contains("a protected worksheet"))
                        {
                            // On a protected sheet, protection is removed with no password
                            // argument and the delete is retried.
                            worksheet.Unprotect(Type.Missing);
                            targetListObject.Delete();
                        }
                        else
                        {
                            // Other failures go to the outer catch, which wraps them.
                            throw e;
                        }
                    }

                    // Header values come from row 0 of the converted array.
                    var heading = new object[data.GetLength(1)];
                    for (var i = 0; i < heading.Count(); i++)
                    {
                        heading[i] = data[0, i];
                    }

                    ((Range)range.Rows[1, Type.Missing]).Value2 = heading;

                    // xlYes makes Excel use the first row of range, just filled with the header,
                    // as the header row.
                    ListObject newList = worksheet.ListObjects
                        .AddEx(XlListObjectSourceType.xlSrcRange, range,
                            Type.Missing,
                            XlYesNoGuess.xlYes, Type.Missing, Type.Missing);
                    // ListColumns is 1-based and holds only visible columns, so this counter moves
                    // only on visible entries; SessionMetadata is indexed by the same position as
                    // inputTable.Columns.
                    int excelColumnsCounter = 0;
                    for (int column = 0; column < inputTable.Columns.Count; column++)
                    {
                        if (owner.CurrentSession.SessionMetadata[column].VisibleInExcel)
                        {
                            excelColumnsCounter++;
                            // String columns flagged FormatAsDataType get the '@' text format
                            // before values are written, so Excel keeps numeric-looking strings as
                            // text.
                            if (owner.CurrentSession.SessionMetadata[column].FormatAsDataType
                                &&
                                inputTable.Columns[column].DataType == Type.GetType("System.String"))
                            {
                                newList.ListColumns[excelColumnsCounter].DataBodyRange.NumberFormat
                                    = "@";
                            }
                        }
                    }

                    // The captured name, style and totals setting are applied to the new table.
                    newList.Name = tableName;
                    newList.TableStyle = tableStyle;
                    newList.ShowTotals = hasTotals;

                    // The header row is dropped: dataRows[i, c] is data[i + 1, c].
                    object[,] dataRows = new object[rows.Length, dtVisibleColumnsCount];

                    for (int i = 0; i < dataRows.GetLength(0); i++)
                    {
                        for (int c = 0; c < dataRows.GetLength(1); c++)
                        {
                            dataRows[i, c] = data[i + 1, c];
                        }
                    }

                    // With no live rows, the body write is skipped.
                    if (dataRows.Length > 0)
                        newList.DataBodyRange.Value = dataRows;

                    // Formulas go in last, so they overwrite the values just written in their
                    // columns; a column without a body range is skipped.
                    foreach (var form in formulas)
                    {
                        if (newList.ListColumns[form.Key].DataBodyRange != null)
                            newList.ListColumns[form.Key].DataBodyRange.Formula = form.Value;
                    }
                    return newList;
                }
                catch (Exception e)
                {
                    // Any failure, including during delete, is reported as a WelralinException
                    // carrying only the original message.
                    string errMsg =
                        $"Error inserting data into an Excel table.\r\n{e.Message}";
                    WelralinDebug.Instance.WriteLine(errMsg, WELRALINTraceStatus.Warning);
                    throw new WelralinException(errMsg);
                }
            }
        }

        // return index of column for new DB view
        public static int GetNewColumnIndex(int oldIndex, BindingObject owner)
        {
            // Maps a position among visible columns to an index in the full metadata list.
            // Example: A (visible), B (hidden), C (visible) with oldIndex 1 picks C and returns 2.
            // An oldIndex at or past the visible count throws.
            ColumnMetadata tempcolumn = owner.CurrentSession.SessionMetadata.Where(meta => meta.VisibleInExcel).ToArray()[oldIndex];
            return owner.CurrentSession.SessionMetadata.IndexOf(tempcolumn);
        }

        /// <summary>
        /// Create ColumnMetadata objects for the columns in a List
        /// </summary>
        public static void BindMetadata(System.Collections.Generic.List<ColumnMetadata> metadataList,
            ListObject targetTable, BindingObject owner)
        {
            using (WelralinSwitchCulture swC = new WelralinSwitchCulture())
            {
                try
                {
                    // Only visible entries are counted, matching the table width that
                    // InsertDataTable builds.
                    int metadataColumnsCount = metadataList.ToArray().Count(col => col.VisibleInExcel);
                    if (targetTable.ListColumns.Count != metadataColumnsCount ||
                        owner._clearMetadataFlag)
                    {
                        WelralinDebug.Instance.WriteLine(
                            owner._clearMetadataFlag
                                ? "Excel table will be changed because of flag clearMetadata is true"
                                : "Excel table will be changed because of count of columns in the targetTable differs from number visible column in metadata");
                        // The table is rebuilt from the session command's view structure. The
                        // result replaces both owner.TargetTable and the local reference, so the
                        // binding below uses it. The flag is then cleared so the next call does
                        // not rebuild again.
                        DataTable dataTable = BindingObjectHelper.GetViewStructure(owner.CurrentSession.Command, owner);
                        owner.TargetTable = InsertDataTable(dataTable, targetTable, owner);
                        targetTable = owner.TargetTable;
                        owner._clearMetadataFlag = false;
                    }

                    for (int i = 0; i < metadataColumnsCount; i++)
                    {
                        // The index comes from SessionMetadata but is used on metadataList, so
                        // both lists must share the same order.
                        int tableColumnIndex = GetNewColumnIndex(i, owner);
                        var columnMetadata = metadataList[tableColumnIndex];
                        ListColumn excelTableColumn = targetTable.ListColumns[i + 1];
                        columnMetadata.ExcelColumn = excelTableColumn;
                        // These self-assignments run the DisplayColumnName and Hidden setters
                        // again now that ExcelColumn is set.
                        columnMetadata.DisplayColumnName = columnMetadata.DisplayColumnName;
                        columnMetadata.Hidden = columnMetadata.Hidden;
                    }
                }
                catch (Exception e)
                {
                    // Failures, including those from InsertDataTable, are wrapped again with an
                    // added prefix.
                    string errMsg =
                        $"Error binding metadata.\r\n{e.Message}";
                    WelralinDebug.Instance.WriteLine(errMsg, WELRALINTraceStatus.Warning);
                    throw new WelralinException(errMsg);
                }
            }
        }
    }
}
