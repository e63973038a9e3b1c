/*
 * Wraps one Excel table (ListObject) in a COM-visible class that reads, fills, reshapes and
 * formats it through Excel interop. Initialize finds an existing table by display name, and Create
 * builds a new one on a sheet from a DataSet. Both store the result in _table, which nearly every
 * other member checks first. Column metadata supplied through SetTableProperty is kept apart from
 * the sheet in _tableProperties and used later for headings and hiding. Most methods clear the
 * inherited Result and set its Message and Success; they log failures and rethrow them as
 * WelralinException. Excel calls run inside a WelralinSwitchCulture scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Welralin.Fnd.Base;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using ZenviVio.DB;
using ZenviVio.Properties;
using Microsoft.Office.Interop.Excel;
using static System.String;

namespace ZenviVio.ExcelTools
{
    /// <inheritdoc cref="ITable" />
    /// <summary>
    /// Excel Table data class.
    /// </summary>
    /// <seealso cref="ITable" />
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComSourceInterfaces(typeof(ITable))]
    [Guid("2BB265AA-DACD-4b25-8422-20079A5EA86C")]
    public sealed class Table : PowerToolsBaseExcel, ITable, IComInterface
    {
        /// <summary>
        /// The Excel table that every instance member works on. Only Initialize and Create assign
        /// it. Until one of them succeeds, methods that need it throw with Resources.tableNull, and
        /// the row and column properties return -1, 0 or false.
        /// </summary>
        private ListObject _table;
        /// <summary>
        /// Column metadata keyed by column name, filled only through SetTableProperty and
        /// independent of the sheet's columns. Property reads it by name or by 1-based position in
        /// enumeration order. CreateColumnHeadings projects its descriptions, and HideColumns hides
        /// the columns flagged ColumnHidden.
        /// </summary>
        private readonly Dictionary<string, TableProperty> _tableProperties;
        /// <summary>
        /// Raised by ClearContents with the table name and the workbook name before anything is
        /// deleted. Because the event is static, one subscription receives it from every Table
        /// instance. Exceptions thrown by handlers are swallowed at the call site.
        /// </summary>
        public static event Action<string, string> OnTableClearContents;

        /// <summary>
        /// Get and Sets Current document (Workbook).
        /// </summary>
        public Workbook CurrentDocument { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="Table"/> class.
        /// </summary>
        public Table()
        {
            // Both branches require CreateApplicationApi to return an ExcelApi and throw
            // otherwise. MsExcelDocument is taken from CurrentDocument() only when Globals already
            // held an ApplicationApi before this call; the first branch does not assign it. The
            // methods below check MsExcelDocument, not the CurrentDocument property declared
            // above.
            if (Globals.Instance.ApplicationApi == null)
            {
                if (!(Globals.Instance.CreateApplicationApi(MsExcelApplication) is ExcelApi))
                    throw new WelralinException("PowerTools can be used in Excel only.");
            }
            else
            {
                if (!(Globals.Instance.CreateApplicationApi(MsExcelApplication) is ExcelApi))
                    throw new WelralinException("PowerTools can be used in Excel only.");
                MsExcelDocument = (Workbook)Globals.Instance.ApplicationApi.CurrentDocument();
            }
            // Starts empty, so no column metadata exists until SetTableProperty is called.
            _tableProperties = new Dictionary<string, TableProperty>();
        }

        /// <summary>
        /// Sets the cell formula.
        /// </summary>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="columnIndex">Index of the column.</param>
        /// <param name="formula">The formula.</param>
        /// <exception cref="WelralinException"> </exception>
        public void SetCellFormula(int rowIndex, int columnIndex, string formula)
        {
            // This method has no outer catch. The WelralinExceptions thrown below, and any interop
            // error, reach the caller without being wrapped or logged.
            Result.Clear();
            using (new WelralinSwitchCulture())
            {
                if (_table == null)
                {
                    Result.Message = Resources.tableNull;
                    throw new WelralinException(Result.Message);
                }

                // rowIndex and columnIndex are 1-based within the data body, so (2, 3) is the
                // body's second row, third column. Without a body, both indexes are shifted by one
                // and taken from the whole table range, whose first row is the header. Range.Cells
                // accepts indexes past the range's edge, so this lookup alone can land outside the
                // table.
                var targetCell = _table.DataBodyRange != null
                    ? (Microsoft.Office.Interop.Excel.Range) _table.DataBodyRange.Cells[rowIndex, columnIndex]
                    : (Microsoft.Office.Interop.Excel.Range) _table.Range.Cells[rowIndex + 1, columnIndex + 1];
                // This intersection is what rejects a cell outside the data body, such as row 8 of
                // a five-row body, before anything is written.
                if (_table.Application.Intersect(_table.DataBodyRange, targetCell) == null)
                {
                    Result.Message = "Given cell does not belongs to the current table.";
                    throw new WelralinException(Result.Message);
                }

                // The formula is written by a new Excel helper instance. Its Message and Success
                // are copied into this object's Result, so callers read the outcome in one place.
                var resultHolder = new Excel().SetFormula(targetCell, formula);
                Result.Message = resultHolder.Message;
                Result.Success = resultHolder.Success;
            }
        }

        /// <summary>
        /// Gets the Table property.
        /// </summary>
        /// <param name="index">Index starts from 1
        /// <para>Index or Column Name</para></param>
        /// <returns></returns>
        /// <exception cref="WelralinException"> </exception>
        public TableProperty Property(object index)
        {
            // Two nested handlers wrap this lookup. The inner one records the exception text in
            // Result.Message, the outer one writes it to the debug log, and both rethrow as
            // WelralinException.
            try
            {
                Result.Clear();

                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        int id;
                        // Any index whose text parses as an integer is treated as a position, not
                        // a name, so a column literally named "2024" cannot be reached by name. A
                        // name that is empty or not stored falls through to return null, with
                        // Success still false and no exception.
                        if (!int.TryParse(index.ToString(), out id))
                        {
                            string columnName = index.ToString();
                            if (!IsNullOrEmpty(columnName) && _tableProperties.ContainsKey(columnName))
                            {
                                var property = _tableProperties[columnName];
                                Result.Success = true;
                                return property;
                            }
                        }
                        else
                        {
                            // Position 0 is rejected with an exception. Other positions go to
                            // ElementAtOrDefault, so a negative or too-large position yields the
                            // default pair's null Value while Success is still set true. Position
                            // 1 is the first entry in the dictionary's enumeration.
                            if (id == 0)
                            {
                                Result.Message = "Index starts from 1";
                                throw new WelralinException(Result.Message);
                            }
                            var property = _tableProperties.ElementAtOrDefault(id - 1).Value;
                            Result.Success = true;
                            return property;
                        }
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Sets the <see cref="TableProperty"/>.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <exception cref="WelralinException"> </exception>
        public void SetTableProperty(TableProperty property)
        {
            try
            {
                // An existing entry keeps its stored object and gets five fields copied from the
                // argument, so a TableProperty already returned by Property sees the change. A new
                // name stores the given object itself. Keys use the dictionary's default string
                // comparer, which is case-sensitive. Result is not cleared or set here.
                if (_tableProperties.ContainsKey(property.ColumnName))
                {
                    _tableProperties[property.ColumnName].ColumnDescription = property.ColumnDescription;
                    _tableProperties[property.ColumnName].ColumnHidden = property.ColumnHidden;
                    _tableProperties[property.ColumnName].ColumnLov = property.ColumnLov;
                    _tableProperties[property.ColumnName].LovRange = property.LovRange;
                    _tableProperties[property.ColumnName].LovSheet = property.LovSheet;
                }
                else
                {
                    _tableProperties.Add(property.ColumnName, property);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }

        }

        /// <summary>
        /// Looks the table up across the whole workbook by DisplayName and makes it the current
        /// table, replacing any earlier one. A missing workbook or a name with no match ends in a
        /// WelralinException.
        /// </summary>
        public ListObject Initialize(string name)
        {
            try
            {
                Result.Clear();

                using (new WelralinSwitchCulture())
                {
                    if (MsExcelDocument == null)
                    {
                        Result.Message = "CurrentDocument is null. Please, set it to ActiveWorkbook";
                        throw new WelralinException(Result.Message);
                    }

                    // The match is on DisplayName and ignores case. More than one match makes
                    // SingleOrDefault throw, and the catch below turns that into a
                    // WelralinException.
                    var listObject = MsExcelDocument.Tables().SingleOrDefault(t => t.DisplayName.ToLower() == name.ToLower());
                    if (listObject != null)
                    {
                        _table = listObject;
                        Result.Success = true;
                        return _table;
                    }
                }
                // Reached only when no table matched. The throw sits outside the culture scope and
                // is wrapped again by the catch below with the same message.
                Result.Message = "Table with that name wasn't found";
                throw new WelralinException(Result.Message);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }

        }

        /// <summary>
        /// Builds a new table at the top-left cell of range on targetSheet from a DataSet. It
        /// removes a same-named table that has data, checks the area is blank, and adds the
        /// ListObject. It then names and formats the columns, writes the data rows in one array
        /// assignment, and turns cells containing "href" into hyperlinks. The new table becomes
        /// current last. worksheet may be a Worksheet, a sheet name or a short index; range may be
        /// a Range or an address string.
        /// </summary>
        public bool Create(object worksheet, object range, DB.DataSet.DataSet ds, string tableName = null)
        {
            #region Variables declaration

            //Initializing to one blank row in the even the the DataSet is null or the Datasource does not
            //contains data.
            var rowCount = 1;
            var colCount = 1;
            // Set when the DataTable has exactly one row and the range was grown to two rows. It
            // triggers the row deletion after the data is written.
            var flag = false;

            #endregion


            try
            {
                using (new WelralinSwitchCulture())
                {
                    Result.Clear();

                    Microsoft.Office.Interop.Excel.Range targetCell;
                    // The target cell is resolved before the sheet. A string address goes through
                    // Application.Range, which resolves an unqualified address on the active
                    // sheet, while targetSheet only determines where the ListObject is added.
                    if (range is Microsoft.Office.Interop.Excel.Range)
                    {
                        targetCell = (Microsoft.Office.Interop.Excel.Range) range;
                    }
                    else if (range is string)
                    {
                        try
                        {
                            targetCell = MsExcelDocument.Application.Range[range];
                        }
                        catch
                        {
                            Result.Message = "Cell address is not correct";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    else
                    {
                        Result.Message = Resources.msgReferenceIsNotCorrect;
                        throw new WelralinException(Result.Message);
                    }
                    Worksheet targetSheet;
                    if (worksheet is Worksheet)
                    {
                        targetSheet = (Worksheet) worksheet;
                    }
                    else if (worksheet is string || worksheet is short)
                    {
                        if (IsNullOrEmpty(worksheet.ToString()))
                        {
                            Result.Message = "Sheet name or index cannot be empty";
                            throw new WelralinException(Result.Message);
                        }

                        // A string is looked up as a sheet name and a short as a sheet index. Any
                        // lookup failure becomes "Sheet with given name or index was not found".
                        try
                        {
                            targetSheet = (Worksheet) MsExcelDocument.Sheets[worksheet];
                        }
                        catch
                        {
                            Result.Message = "Sheet with given name or index was not found";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    else
                    {
                        Result.Message = Resources.msgReferenceIsNotCorrect;
                        throw new WelralinException(Result.Message);
                    }


                    // A null DataSet skips all of the work below; the else branch handles that
                    // case.
                    if (ds != null)
                    {
                        var table = ds.GetDataTable();
                        Microsoft.Office.Interop.Excel.Range r = null;
                        Microsoft.Office.Interop.Excel.Range rc = null;
                        try
                        {
                            // Only the first table on targetSheet whose Name equals tableName
                            // exactly is considered. It is deleted only if it has a data body; a
                            // same-named table without a body is left in place.
                            foreach (ListObject item in targetSheet.ListObjects
                                .Cast<ListObject>()
                                .Where(item => item.Name == tableName))
                            {
                                if (item.DataBodyRange != null)
                                {
                                    item.Delete();
                                }
                                break;
                            }

                            // xlTable is the single anchor cell where the new table's header row
                            // starts.
                            var xlTable = (Microsoft.Office.Interop.Excel.Range) targetCell.Cells[1, 1];
                            // The range size comes from the DataTable: rowCount rows including the
                            // header, and colCount columns. A one-row DataTable is widened to two
                            // rows so the range holds a header and one body row; for example, 1×4
                            // becomes a 2×4 range. Without a DataTable, the 1×1 defaults remain.
                            if (table != null)
                            {
                                rowCount = table.Rows.Count;
                                if (rowCount == 1)
                                {
                                    rowCount += 1;
                                    flag = true;
                                }

                                colCount = table.Columns.Count;
                            }

                            // Application.Range[first, last] spans from the anchor to the cell
                            // rowCount rows down and colCount columns across. For example, anchor
                            // B2 with 3 rows and 4 columns gives B2:E4.
                            Microsoft.Office.Interop.Excel.Range tableRange = xlTable.Application.Range[xlTable,
                                xlTable.Cells[rowCount, colCount]];
                            // Value2 of a multi-cell range is a 2-D object array, and any non-null
                            // element means existing content, which stops the method before the
                            // table is added. A single-cell range returns a scalar, so the cast
                            // gives null and this check does not apply.
                            var cellValue = tableRange.Value2 as object[,];
                            if (cellValue != null)
                            {
                                if (cellValue.Cast<object>().AsEnumerable().Any(data => data != null))
                                {
                                    Result.Message = "The table cannot overlap another data";
                                    throw new WelralinException(Result.Message);
                                }
                            }

                            // The range becomes a ListObject. Names longer than 64 characters are
                            // cut to their first 64, so a 70-character name keeps characters 1 to
                            // 64.
                            var listObject = targetSheet.ListObjects.Add(XlListObjectSourceType.xlSrcRange, tableRange,
                                true, XlYesNoGuess.xlGuess, tableRange);
                            if (!IsNullOrEmpty(tableName))
                                listObject.Name = tableName.Length > 64 ? tableName.Remove(64) : tableName;

                            if (table != null)
                            {
                                // With a DataTable, the name is set again. It uses tableName, cut
                                // to 64 characters, when one is given; otherwise it uses the
                                // DataTable's TableName.
                                listObject.Name = IsNullOrEmpty(tableName)
                                    ? table.TableName
                                    : tableName.Length > 64 ? tableName.Remove(64) : tableName;

                                // Header cells take the DataTable's column names by position;
                                // ListColumns is 1-based and Columns is 0-based. Formats apply
                                // only when a column has a body. DateTime columns get the current
                                // culture's short date pattern plus ";@", e.g. "M/d/yyyy;@" under
                                // en-US. OBJVERSION gets the text format "@", so Excel keeps its
                                // values as text. All other columns get General.
                                for (var i = 0; i < listObject.ListColumns.Count; i++)
                                {
                                    listObject.ListColumns[i + 1].Name = table.Columns[i].ColumnName;
                                    if (table.Columns[i].DataType == typeof(DateTime))
                                    {
                                        if (listObject.ListColumns[i + 1].DataBodyRange != null)
                                            listObject.ListColumns[i + 1].DataBodyRange.NumberFormat = Thread
                                                .CurrentThread
                                                .CurrentCulture.DateTimeFormat.ShortDatePattern + ";@";
                                    }
                                    else if (table.Columns[i].ColumnName == "OBJVERSION")
                                    {
                                        if (listObject.ListColumns[i + 1].DataBodyRange != null)
                                            listObject.ListColumns[i + 1].DataBodyRange.NumberFormat = "@";
                                    }
                                    else
                                    {
                                        if (listObject.ListColumns[i + 1].DataBodyRange != null)
                                            listObject.ListColumns[i + 1].DataBodyRange.NumberFormat = "General";
                                    }
                                }


                                // The values come from ds.DataRows, not from the DataTable. They
                                // are copied into one object[rows, fields] array sized by the
                                // first row's field count. A single Value2 assignment then writes
                                // them, which is one interop call instead of one per cell. Nothing
                                // is written when there are no rows.
                                var rows = ds.DataRows().ToList();
                                var rCount = rows.Count();
                                var colCountDs = rCount > 0 ? rows[0].Fields.Count() : 0;
                                var arr = new object[rCount, colCountDs];
                                for (var i = 0; i < rCount; i++)
                                {
                                    for (var j = 0; j < colCountDs; j++)
                                    {
                                        arr[i, j] = rows[i].Field(j).Value;
                                    }
                                }
                                if (rCount > 0)
                                    listObject.DataBodyRange.Value2 = arr;

                                // After the data is written, the row of colCount cells starting at
                                // the anchor is deleted with shift-up, and flag is reset.
                                if (flag) //delete empty row if any
                                {
                                    ((Microsoft.Office.Interop.Excel.Range) xlTable.Application
                                            .Range[xlTable, xlTable.Cells[1, colCount]])
                                        .Delete(XlDeleteShiftDirection.xlShiftUp);
                                    flag = false;
                                }

                                // Searches the body for cells whose value contains "href", using a
                                // partial, case-insensitive match. rc holds the first hit, and r
                                // is advanced with FindNext before each cell is processed. The
                                // loop ends when FindNext wraps back to rc's address. With hits A
                                // then B, B is processed first, then A on the wrap, and the next
                                // round sees A again and breaks, so each hit is handled once.
                                var missing = Type.Missing;
                                r = ((Microsoft.Office.Interop.Excel.Range) listObject.DataBodyRange).Find("href", missing,
                                    XlFindLookIn.xlValues, XlLookAt.xlPart, XlSearchOrder.xlByRows,
                                    XlSearchDirection.xlNext, false, Type.Missing, Type.Missing);
                                while (r != null)
                                {
                                    if (rc == null)
                                    {
                                        rc = r;
                                    }
                                    else
                                    {
                                        var address = r.get_Address(Type.Missing, Type.Missing);
                                        var firstAddress = rc.get_Address(Type.Missing, Type.Missing);
                                        if (address == firstAddress)
                                            break;
                                    }
                                    r = (Microsoft.Office.Interop.Excel.Range) listObject.DataBodyRange.FindNext(r);
                                    var hrefString = ((object) r.Value2).ToString();
                                    // DBHelper.ExtractLinks parses the cell text. When it returns
                                    // entries, the cell gets a hyperlink whose address is the
                                    // "url" entry and whose display text is "keywords", falling
                                    // back to the url when keywords is empty.
                                    var dic = DBHelper.ExtractLinks(hrefString);
                                    if (dic.Count > 0)
                                        r.Hyperlinks.Add((Microsoft.Office.Interop.Excel.Range) r,
                                            !IsNullOrEmpty(dic["url"]) ? dic["url"] : Empty,
                                            missing, missing,
                                            !IsNullOrEmpty(dic["keywords"]) ? dic["keywords"] : dic["url"]);
                                    dic.Clear();
                                }
                            }
                            // The new table becomes current only after every step above succeeded.
                            // AddEx is then called on its rows before Success is set.
                            _table = listObject;
                            _table.ListRows.AddEx();
                            Result.Success = true;
                        }
                        catch (Exception ex)
                        {
                            Result.Message = ex.Message;
                            throw new WelralinException(Result.Message);
                        }
                        finally
                        {
                            // r and rc are passed to DBHelper.Release on both the success and the
                            // failure path.
                            DBHelper.Release(r);
                            DBHelper.Release(rc);
                        }
                    }
                    else
                    {
                        // With no DataSet, nothing is added to the sheet and _table keeps its
                        // earlier value. The method returns true while Result.Success stays false;
                        // only the message and an info trace report the case.
                        Result.Message =
                            "Excel Table created but supplied DataSet is empty (null), so the Excel table is empty as well.";
                        WelralinDebug.Instance.WriteLine(Result.Message, WELRALINTraceStatus.Info);
                        return true;
                    }
                    return Result.Success;
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }
        
        /// <summary>
        /// Returns the ColumnDescription of each stored TableProperty in the dictionary's
        /// enumeration order, one per name given to SetTableProperty. It requires a current table
        /// even though the headings come only from _tableProperties. An empty dictionary gives an
        /// empty array.
        /// </summary>
        public string[] CreateColumnHeadings()
        {
            try
            {
                Result.Clear();

                using (new WelralinSwitchCulture())
                {
                    if (_table == null)
                    {
                        Result.Message = Resources.tableNull;
                        throw new WelralinException(Result.Message);
                    }
                    try
                    {
                        return _tableProperties.Select(p => p.Value.ColumnDescription).ToArray();
                    }
                    catch (Exception ex)
                    {
                        throw new WelralinException(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Searches every worksheet of MsExcelDocument, not only the current table's sheet, and
        /// stops at the first sheet holding a match. ListObject names are compared
        /// case-insensitively. A miss returns false with a message instead of throwing, and _table
        /// is not changed.
        /// </summary>
        public bool Exist(string name)
        {
            try
            {
                Result.Clear();

                if (MsExcelDocument == null)
                {
                    Result.Message = "CurrentDocument is null. Please, set it to ActiveWorkbook";
                    throw new WelralinException(Result.Message);
                }

                foreach (var worksheet in MsExcelDocument.Sheets.Cast<Worksheet>())
                {
                    Result.Success = Exist(worksheet, name);
                    if (Result.Success)
                        break;
                }
                if (!Result.Success)
                {
                    Result.Message = "Table with given name not exists";
                }
                return Result.Success;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// index is a 1-based data row. It is capped at the table range's row count minus the
        /// header: a header plus five body rows gives 5, so 9 becomes 5. An index of 0 or less, or
        /// a table without list rows, returns null with the message set instead of throwing.
        /// </summary>
        public ListRow Row(int index)
        {
            try
            {
                using (new WelralinSwitchCulture())
                {
                    Result.Clear();

                    if (_table == null)
                    {
                        Result.Message = Resources.tableNull;
                        throw new WelralinException(Result.Message);
                    }
                    var cnt = _table.Range.Rows.Count - 1;
                    if (index > cnt)
                        index = cnt;

                    var listRow = index > 0 && _table.ListRows.Count > 0 ? _table.ListRows[index] : null;
                    if (listRow == null)
                    {
                        Result.Message = "Row was not found on given index";
                    }
                    else
                    {
                        Result.Success = true;
                    }

                    return listRow;
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Null or empty position becomes Type.Missing. Its text does not parse as a number, so it
        /// reaches AddEx unchanged. Numbers above RowCount + 1 are capped and 0 becomes 1: with
        /// RowCount 4, "10" becomes 5. Other values keep their original object, so a string "3"
        /// reaches AddEx as a string. Result.Success is not set on this path.
        /// </summary>
        public ListRow AddRow(object position = null)
        {

            try
            {
                Result.Clear();

                if (_table == null)
                {
                    Result.Message = Resources.tableNull;
                    throw new WelralinException(Result.Message);
                }
                if (position == null || IsNullOrEmpty(position.ToString()))
                    position = Type.Missing;
                using (new WelralinSwitchCulture())
                {
                    int idx;
                    if (int.TryParse(position.ToString(), out idx))
                    {
                        if (idx > RowCount + 1)
                            position = RowCount + 1;
                        if (idx == 0)
                            position = 1;
                    }
                    var listRw = _table.ListRows.AddEx(position, true);
                    // When the table holds a single list row after the first insertion, AddEx runs
                    // again at the same position, and the row from that second call is returned.
                    if (_table.ListRows.Count == 1)
                    {
                        //in case it is copied
                        listRw = _table.ListRows.AddEx(position, true);
                    }
                    return listRw;
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Looks the column up by header name through ListColumns[name] and returns its 1-based
        /// Index within the table, not the sheet column number. Any failure of that lookup becomes
        /// "Column was not found". Result is cleared first, so a caller that uses this partway
        /// through, such as Copy, DeleteColumn or DataRowCount, has its own Result reset at that
        /// point.
        /// </summary>
        public int GetColumnIndex(string name)
        {
            try
            {
                Result.Clear();

                if (_table == null)
                {
                    Result.Message = Resources.tableNull;
                    throw new WelralinException(Result.Message);
                }

                var columnNumber = 0;

                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        columnNumber = _table.ListColumns[name].Index;
                        Result.Success = true;
                    }
                    catch
                    {
                        Result.Message = "Column was not found";
                        throw new WelralinException(Result.Message);
                    }
                }

                return columnNumber;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// The two flags choose whether formats and comments are cleared. The interior pattern and
        /// shading reset below runs whenever the table has a data body. An empty body returns early
        /// after a trace, with Success left false and no exception.
        /// </summary>
        public void ClearCommentsAndFormats(bool comments = true, bool formats = true)
        {
            try
            {
                Result.Clear();

                if (_table == null)
                {
                    Result.Message = Resources.tableNull;
                    throw new WelralinException(Result.Message);
                }
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        if(_table.DataBodyRange == null)
                        {
                            WelralinDebug.Instance.WriteLine("Ignored Clear comments and formats on an empty table databody range");
                            return;
                        }
                        if (formats)
                            _table.DataBodyRange.ClearFormats();
                        if (comments)
                            _table.DataBodyRange.ClearComments();
                        _table.DataBodyRange.Interior.Pattern = XlPattern.xlPatternNone;
                        _table.DataBodyRange.Interior.TintAndShade = 0;
                        _table.DataBodyRange.Interior.PatternTintAndShade = 0;
                        Result.Success = true;
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        public void ClearContents()
        {
            try
            {
                if(MsExcelDocument == null) throw new WelralinException("Workbook is null.");
                // Handlers run before the table itself is checked. Any exception they throw is
                // discarded, so it cannot stop the clear.
                if (OnTableClearContents != null)
                {
                    try
                    {
                        OnTableClearContents.Invoke(_table.Name, MsExcelDocument.Name);
                    }
                    catch
                    {
                    }
                }

                Result.Clear();

                if (_table == null)
                {
                    Result.Message = Resources.tableNull;
                    throw new WelralinException(Result.Message);
                }
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        // Screen updating is switched off for the delete. It is restored both on
                        // success and in the catch before rethrowing.
                        _table.Application.ScreenUpdating = false;
                        if (_table.DataBodyRange != null)
                        {
                            // Any active filter is cleared first, so every body row is visible
                            // when the body is deleted.
                            if (_table.AutoFilter != null)
                                _table.AutoFilter.ShowAllData();
                            // The whole body is deleted with shift-up and AddEx is called on the
                            // rows. If two list rows exist afterwards, the second is deleted.
                            _table.DataBodyRange.Delete(XlDeleteShiftDirection.xlShiftUp);
                            _table.ListRows.AddEx();
                            if (_table.ListRows.Count == 2)
                                _table.ListRows[2].Delete();
                        }
                        Result.Success = true;
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        _table.Application.ScreenUpdating = true;
                        throw new WelralinException(Result.Message);
                    }
                    _table.Application.ScreenUpdating = true;
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Copies the current table to targetCell, given as a Range or an address, and names the
        /// copy tableName. copyHeaders chooses between the whole range and the data body.
        /// skipEmptyRows copies only rows whose mandatoryDataCol cell is filled, using an
        /// AutoFilter. Occupied target cells are first pushed right and down by inserting cells.
        /// The totals row is hidden for the duration, and its original state is restored on the
        /// return, success and failure paths.
        /// </summary>
        public bool Copy(object targetCell, string tableName, bool copyHeaders, bool skipEmptyRows, string mandatoryDataCol)
        {
            var totals = false;

            try
            {

                if (_table != null)
                {
                    totals = _table.ShowTotals;
                    _table.ShowTotals = false;
                }

                Result.Clear();

                if (_table == null)
                {
                    Result.Message = Resources.tableNull;
                    throw new WelralinException(Result.Message);
                }

                using (new WelralinSwitchCulture())
                {
                    Microsoft.Office.Interop.Excel.Range startCell;
                    // The user's selection is saved so it can be reselected after the
                    // skipEmptyRows path selects the table for copying.
                    var selection = _table.Application.Selection as Microsoft.Office.Interop.Excel.Range;

                    if (targetCell is Microsoft.Office.Interop.Excel.Range)
                    {
                        startCell = (Microsoft.Office.Interop.Excel.Range) targetCell;
                    }
                    else if (targetCell is string)
                    {
                        try
                        {
                            startCell = MsExcelDocument.Application.Range[targetCell];
                        }
                        catch
                        {
                            Result.Message = "Cell address is not correct";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    else
                    {
                        Result.Message = Resources.msgReferenceIsNotCorrect;
                        throw new WelralinException(Result.Message);
                    }

                    try
                    {
                        if (startCell == null)
                        {
                            Result.Message = "targetCell cannot be null";
                            throw new WelralinException(Result.Message);
                        }

                        // When DataRowCount finds no leading row with a filled mandatoryDataCol
                        // cell, copying stops without an exception. The message is set, totals are
                        // restored, and the method returns.
                        if (DataRowCount(mandatoryDataCol) <= 0)
                        {
                            Result.Message = $@"Excel table ""{_table.Name}"" is empty." +
                                                "Aborting Copy Table";
                            _table.ShowTotals = totals;
                            return Result.Success;
                        }
                        var xlTable = (Microsoft.Office.Interop.Excel.Range) startCell.Cells[1, 1];
                        var xlRange = xlTable.get_Address(Type.Missing, Type.Missing);
                        // rows is the height of the target area. With skipEmptyRows, it counts
                        // every body row whose mandatory cell is filled, anywhere in the body,
                        // plus one for the header when copied: filled, empty, filled gives 2, or 3
                        // with headers. Otherwise it is RowCount + 2 with headers and RowCount + 1
                        // without, e.g. 7 or 6 for five body rows.
                        int rows;
                        if (skipEmptyRows)
                        {
                            var r = 0;
                            foreach (Microsoft.Office.Interop.Excel.Range row in _table.DataBodyRange.Rows)
                            {
                                if (!((Microsoft.Office.Interop.Excel.Range) row.Cells[1, GetColumnIndex(mandatoryDataCol)]).IsEmpty())
                                    r++;
                            }
                            rows = copyHeaders ? r + 1 : r;
                        }
                        else
                        {
                            rows = copyHeaders ? RowCount + 2 : RowCount + 1;
                        }
                        var columns = ColumnCount;
                        var targetRange = xlTable.Worksheet.Range[xlTable, xlTable.Cells[rows, columns]];
                        // When the target area holds data, cells are inserted at the anchor. The
                        // first loop shifts right up to columns times and the second shifts down
                        // up to rows times, each stopping as soon as the target area reads empty.
                        // Each finally block rebuilds xlTable from xlRange, the anchor address
                        // saved earlier, and targetRange is then recomputed from it.
                        if (!targetRange.IsEmpty())
                        {
                            try
                            {
                                for (var i = 0; i < columns; i++)
                                {
                                    xlTable.Insert(XlInsertShiftDirection.xlShiftToRight, XlInsertFormatOrigin.xlFormatFromLeftOrAbove);
                                    if (targetRange.IsEmpty())
                                        break;
                                }
                            }
                            finally
                            {
                                xlTable = xlTable.Worksheet.Range[xlRange, xlTable];
                            }

                            try
                            {
                                for (var i = 0; i < rows; i++)
                                {
                                    xlTable.Insert(XlInsertShiftDirection.xlShiftDown, XlInsertFormatOrigin.xlFormatFromLeftOrAbove);
                                    if (targetRange.IsEmpty())
                                        break;
                                }
                            }
                            finally
                            {
                                xlTable = xlTable.Worksheet.Range[xlRange];
                            }

                            targetRange = xlTable.Worksheet.Range[xlTable, xlTable.Cells[rows, columns]];
                        }

                        // If inserting cells did not clear the area, the copy is refused.
                        if (!targetRange.IsEmpty())
                        {
                            Result.Message = "The table cannot overlap another data";
                            throw new WelralinException(Result.Message);
                        }

                        if (copyHeaders)
                        {
                            // _table.Range covers the header and body; the totals row was hidden
                            // earlier, so it is not included in the copy.
                            if (!skipEmptyRows)
                                _table.Range.Copy(targetRange);
                            else
                            {
                                // The filter keeps only rows whose mandatory cell text appears in
                                // lstCriteria, the texts of all filled cells in that column, which
                                // hides rows where that cell is empty. The table is selected and
                                // the selection copied; Excel copies only the visible cells of a
                                // filtered range. The user's selection is then restored, and
                                // passing Type.Missing as criteria removes the filter on that
                                // column.
                                var colIndex = GetColumnIndex(mandatoryDataCol);
                                var lstCriteria = new List<string>();
                                foreach (Microsoft.Office.Interop.Excel.Range crit in ((Microsoft.Office.Interop.Excel.Range)_table.DataBodyRange.Columns[colIndex, Type.Missing]).Cells)
                                {
                                    if (!crit.IsEmpty())
                                        lstCriteria.Add(crit.Value.ToString());
                                }

                                _table.Range.AutoFilter(colIndex, lstCriteria.ToArray(), XlAutoFilterOperator.xlFilterValues, Type.Missing, Type.Missing);
                                _table.Range.Select();
                                ((Microsoft.Office.Interop.Excel.Range)_table.Range.Application.Selection).Copy(targetRange);
                                selection.Select();
                                _table.Range.AutoFilter(colIndex, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                                // If the pasted cells are not already a table, they become one
                                // with xlYes, which treats their first row as headers. The copy
                                // then gets the source's totals setting.
                                if (targetRange.ListObject == null)
                                    targetRange.Worksheet.ListObjects.Add(XlListObjectSourceType.xlSrcRange, targetRange, Type.Missing, XlYesNoGuess.xlYes, targetRange);
                                targetRange.ListObject.ShowTotals = totals;
                            }

                        }
                        else
                        {
                            if (!skipEmptyRows)
                                _table.DataBodyRange.Copy(targetRange);
                            else
                            {
                                // Uses the same filtered copy as the header branch, but only the
                                // data body is selected and copied.
                                var colIndex = GetColumnIndex(mandatoryDataCol);
                                var lstCriteria = new List<string>();
                                foreach (Microsoft.Office.Interop.Excel.Range crit in ((Microsoft.Office.Interop.Excel.Range)_table.DataBodyRange.Columns[colIndex, Type.Missing]).Cells)
                                {
                                    if (!crit.IsEmpty())
                                        lstCriteria.Add(crit.Value.ToString());
                                }

                                _table.Range.AutoFilter(colIndex, lstCriteria.ToArray(), XlAutoFilterOperator.xlFilterValues, Type.Missing, Type.Missing);
                                _table.DataBodyRange.Select();
                                ((Microsoft.Office.Interop.Excel.Range)_table.Range.Application.Selection).Copy(targetRange);
                                selection.Select();
                                _table.Range.AutoFilter(colIndex, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                                // Without headers, the pasted body becomes a table with xlNo, so
                                // its first row is not taken as a header. Unlike the header
                                // branch, this Add runs without first checking for an existing
                                // ListObject.
                                targetRange.Worksheet.ListObjects.Add(XlListObjectSourceType.xlSrcRange, targetRange, Type.Missing, XlYesNoGuess.xlNo, targetRange);
                                if (targetRange.ListObject != null)
                                {
                                    targetRange.ListObject.ShowTotals = totals;
                                }
                            }
                        }
                        // The copy gets tableName when no table in the workbook uses that name.
                        // Otherwise it is suffixed with "_" and the number of exact matches plus
                        // one, so an existing "Orders" gives "Orders_2". A target that is not a
                        // table gets a defined name chosen the same way.
                        if (targetRange.ListObject != null)
                            targetRange.ListObject.Name = MsExcelDocument.Tables().All(t => t.Name != tableName)
                                ? tableName
                                : tableName + "_" + (MsExcelDocument.Tables().Count(t => t.Name == tableName) + 1);
                        else
                            targetRange.Name = MsExcelDocument.DefinedNames().All(n => n.Name != tableName)
                                ? tableName
                                : tableName + "_" + (MsExcelDocument.DefinedNames().Count(n => n.Name == tableName) + 1);
                        Result.Success = true;

                        _table.ShowTotals = totals;
                    }
                    catch (Exception ex)
                    {
                        _table.ShowTotals = totals;
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }

                    return Result.Success;
                }
            }
            catch (Exception ex)
            {
                if (_table != null)
                    _table.ShowTotals = totals;
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Hides, one at a time through HideColumn, each column whose stored TableProperty has
        /// ColumnHidden set. Columns are found by ColumnName, so a stored name with no matching
        /// header makes HideColumn throw and stops the loop; columns already hidden stay hidden.
        /// </summary>
        public void HideColumns()
        {
            try
            {
                Result.Clear();

                if (_table == null)
                {
                    Result.Message = Resources.tableNull;
                    throw new WelralinException(Result.Message);
                }
                using (new WelralinSwitchCulture())
                {
                    foreach (var column in _tableProperties.Values.Where(p => p.ColumnHidden))
                    {
                        HideColumn(column.ColumnName);
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Cell addressing and the body check match SetCellFormula, with 1-based indexes within the
        /// data body. Only the formats listed in the switch change the cell; any other
        /// WelralinCellFormat value leaves it unchanged and still reports success.
        /// </summary>
        public bool SetCellFormat(int rowIndex, int columnIndex, WelralinCellFormat format = WelralinCellFormat.Neutral)
        {
            try
            {
                using (new WelralinSwitchCulture())
                {
                    Result.Clear();

                    if (_table == null)
                    {
                        Result.Message = Resources.tableNull;
                        throw new WelralinException(Result.Message);
                    }
                    var targetCell = _table.DataBodyRange != null
                        ? (Microsoft.Office.Interop.Excel.Range) _table.DataBodyRange.Cells[rowIndex, columnIndex]
                        : (Microsoft.Office.Interop.Excel.Range) _table.Range.Cells[rowIndex + 1, columnIndex + 1];

                    if (_table.Range.Application.Intersect(_table.DataBodyRange, targetCell) == null)
                    {
                        Result.Message = "Given cell does not belong to table.";
                        throw new WelralinException(Result.Message);
                    }

                    try
                    {
                        // NewValue and Update only make the text bold. UpdateSpecial also adds a
                        // solid fill in theme accent 6 at the given tint. Neutral removes bold,
                        // italic and the fill pattern. ErrorMsg sets a solid fill with a fixed
                        // Color value and does not change the font.
                        switch (format)
                        {
                            case WelralinCellFormat.NewValue:
                            case WelralinCellFormat.Update:
                                targetCell.Font.Bold = true;
                                break;

                            case WelralinCellFormat.UpdateSpecial:
                                targetCell.Font.Bold = true;
                                targetCell.Interior.Pattern = XlPattern.xlPatternSolid;
                                targetCell.Interior.PatternColorIndex = XlColorIndex.xlColorIndexAutomatic;
                                targetCell.Interior.ThemeColor = XlThemeColor.xlThemeColorAccent6;
                                targetCell.Interior.TintAndShade = 0.399975585192419;
                                targetCell.Interior.PatternTintAndShade = 0;
                                break;

                            case WelralinCellFormat.Neutral:
                                targetCell.Font.Bold = false;
                                targetCell.Font.Italic = false;
                                targetCell.Interior.Pattern = XlPattern.xlPatternNone;
                                targetCell.Interior.TintAndShade = 0;
                                targetCell.Interior.PatternTintAndShade = 0;
                                break;
                            case WelralinCellFormat.ErrorMsg:
                                targetCell.Interior.Pattern = XlPattern.xlPatternSolid;
                                targetCell.Interior.PatternColorIndex = XlColorIndex.xlColorIndexAutomatic;
                                targetCell.Interior.Color = 8420607;
                                targetCell.Interior.TintAndShade = 0;
                                targetCell.Interior.PatternTintAndShade = 0;
                                break;
                        }

                        Result.Success = true;
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }

                    return Result.Success;
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// The duplicate check compares header names case-sensitively with !=. A position below 1
        /// or past the last column appends instead: with three columns, 0 or 7 becomes 4. The new
        /// column is inserted at that position, shifting later columns right, and is then renamed
        /// there.
        /// </summary>
        public bool AddColumn(string name, int position)
        {
            try
            {
                Result.Clear();

                if (_table == null)
                {
                    Result.Message = Resources.tableNull;
                    throw new WelralinException(Result.Message);
                }
                using (new WelralinSwitchCulture())
                {
                    foreach (ListColumn listColumn in _table.ListColumns)
                    {
                        if (listColumn.Name != name) continue;
                        Result.Message = "Column with given name exists in the table. Please, change the column's name.";
                        throw new WelralinException(Result.Message);
                    }
                    position = position < 1 || position > _table.ListColumns.Count ? _table.ListColumns.Count + 1 : position;
                    _table.ListColumns.Add(position);
                    _table.ListColumns[position].Name = name;
                    Result.Success = true;
                    return Result.Success;
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// column must be a string name or a boxed short index; a boxed int is refused with
        /// Resources.columnNameOrIndex. A name is resolved through GetColumnIndex, which throws
        /// when the name is unknown. An index past the last column is set to 0 and reported as not
        /// found.
        /// </summary>
        public bool DeleteColumn(object column)
        {
            try
            {
                Result.Clear();

                if (_table == null)
                {
                    Result.Message = Resources.tableNull;
                    throw new WelralinException(Result.Message);
                }

                if (!(column is string) && !(column is short))
                {
                    Result.Message = Resources.columnNameOrIndex;
                    throw new WelralinException(Result.Message);
                }
                using (new WelralinSwitchCulture())
                {
                    var columnIndex = column is string ? GetColumnIndex(column.ToString()) : Convert.ToInt32(column);

                    if (columnIndex > 0 && columnIndex > _table.ListColumns.Count) columnIndex = 0;

                    if (columnIndex == 0)
                    {
                        Result.Message = Resources.columnNotFound;
                        throw new WelralinException(Result.Message);
                    }

                    // Deletes the column's cells from header through totals and shifts the cells
                    // to their right leftward.
                    _table.ListColumns[columnIndex].Range.Delete(XlDeleteShiftDirection.xlShiftToLeft);
                    Result.Success = true;
                }

                return Result.Success;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Reads one data-body cell by 1-based row and column, with the same addressing and body
        /// check as SetCellFormula. An empty cell gives null, as does a value whose text equals the
        /// literal compared on the return line. Any other value is returned as Range.Value reports
        /// it.
        /// </summary>
        public object Value(int rowIndex, int columnIndex)
        {
            try
            {
                using (new WelralinSwitchCulture())
                {
                    Result.Clear();

                    if (_table == null)
                    {
                        Result.Message = Resources.tableNull;
                        throw new WelralinException(Result.Message);
                    }

                    var targetCell = _table.DataBodyRange != null
                        ? (Microsoft.Office.Interop.Excel.Range) _table.DataBodyRange.Cells[rowIndex, columnIndex]
                        : (Microsoft.Office.Interop.Excel.Range) _table.Range.Cells[rowIndex + 1, columnIndex + 1];

                    if (_table.Range.Application.Intersect(_table.DataBodyRange, targetCell) == null)
                    {
                        Result.Message = "Given cell does not belong to table.";
                        throw new WelralinException(Result.Message);
                    }

                    try
                    {
                        var value = ((Microsoft.Office.Interop.Excel.Range) targetCell.Cells[1, 1]).Value;
                        Result.Success = true;
                        return value != null && value.ToString() != "-2146826246" ? value : null;
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Writes value as given into one body cell after two checks: an intersection with the data
        /// body, and a bounds test against the table's first and last sheet rows and columns. A
        /// cell failing the intersection throws. A cell failing the bounds test is skipped without
        /// an error, and the method returns false.
        /// </summary>
        public bool SetCellValue(int rowIndex, int columnIndex, string value)
        {
            try
            {
                Result.Clear();

                if (_table == null)
                {
                    Result.Message = Resources.tableNull;
                    throw new WelralinException(Result.Message);
                }

                using (new WelralinSwitchCulture())
                {
                    var targetCell = _table.DataBodyRange != null
                        ? (Microsoft.Office.Interop.Excel.Range) _table.DataBodyRange.Cells[rowIndex, columnIndex]
                        : (Microsoft.Office.Interop.Excel.Range) _table.Range.Cells[rowIndex + 1, columnIndex + 1];

                    try
                    {
                        if (_table.Range.Application.Intersect(_table.DataBodyRange, targetCell) == null)
                        {
                            Result.Message = "Given cell does not belong to table.";
                            throw new WelralinException(Result.Message);
                        }

                        var xStartCell = (Microsoft.Office.Interop.Excel.Range) targetCell.Cells[1, 1];
                        // The table's first and last sheet rows and columns are read from its
                        // whole range, header and totals included.
                        var targetRow = ((Microsoft.Office.Interop.Excel.Range) _table.Range.Cells[1, 1]).Row;
                        var targetColumn = ((Microsoft.Office.Interop.Excel.Range) _table.Range.Cells[1, 1]).Column;
                        var targetEndRow = ((Microsoft.Office.Interop.Excel.Range) _table.Range.Cells[_table.Range.Rows.Count, 1]).Row;
                        var targetEndColumn = ((Microsoft.Office.Interop.Excel.Range) _table.Range.Cells[1, _table.Range.Columns.Count]).Column;

                        // The row must lie strictly below the header row and no lower than the
                        // table's last row; column bounds are inclusive. For a table on B3:E10,
                        // rows 4 to 10 and columns B to E pass.
                        if (xStartCell.Row > targetRow && xStartCell.Row <= targetEndRow &&
                            xStartCell.Column >= targetColumn && xStartCell.Column <= targetEndColumn)
                        {
                            xStartCell.Value = value;
                            Result.Success = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }

                    return Result.Success;
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Hides the whole worksheet column through EntireColumn, so cells outside the table in
        /// that column are hidden too. It accepts a string name or a boxed short, and an index past
        /// the last column is reported with Resources.columnNotFound.
        /// </summary>
        public void HideColumn(object column)
        {
            try
            {
                Result.Clear();

                if (_table == null)
                {
                    Result.Message = Resources.tableNull;
                    throw new WelralinException(Result.Message);
                }

                if (!(column is string) && !(column is short))
                {
                    Result.Message = Resources.columnNameOrIndex;
                    throw new WelralinException(Result.Message);
                }
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        var columnIndex = column is string ? GetColumnIndex(column.ToString()) : Convert.ToInt32(column);
                        if (columnIndex > 0 && columnIndex > _table.ListColumns.Count) columnIndex = 0;

                        if (columnIndex > 0)
                        {
                            _table.ListColumns[columnIndex].Range.EntireColumn.Hidden = true;
                            Result.Success = true;
                        }
                        else
                        {
                            throw new WelralinException(Resources.columnNotFound);
                        }
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Moves one column so it ends up directly left of beforeColumn. It inserts an empty
        /// column, cuts the moved column into it, and deletes the cells it left. For example, with
        /// A, B, C, D, moving 4 before 2 inserts at 2 (A, new, B, C, D), cuts D from position 5 and
        /// pastes it at B's saved address. It then deletes D's old cells, giving A, D, B, C.
        /// </summary>
        public void MoveColumnBefore(object column, object beforeColumn)
        {
            try
            {
                Result.Clear();

                if (_table == null)
                {
                    Result.Message = Resources.tableNull;
                    throw new WelralinException(Result.Message);
                }

                if (!(column is string) && !(column is short))
                {
                    Result.Message = Resources.columnNameOrIndex;
                    throw new WelralinException(Result.Message);
                }

                if (!(beforeColumn is string) && !(beforeColumn is short))
                {
                    Result.Message = Resources.columnNameOrIndex;
                    throw new WelralinException(Result.Message);
                }

                // beforeColumn is resolved and checked before column. Both checks run outside the
                // culture scope.
                var beforeColumnIndex = beforeColumn is string
                    ? GetColumnIndex(beforeColumn.ToString())
                    : Convert.ToInt32(beforeColumn);

                if (beforeColumnIndex > 0 && beforeColumnIndex > _table.ListColumns.Count)
                    beforeColumnIndex = 0;

                if (beforeColumnIndex == 0)
                {
                    Result.Message = Resources.columnNotFound;
                    throw new WelralinException(Result.Message);
                }

                var columnIndex = column is string ? GetColumnIndex(column.ToString()) : Convert.ToInt32(column);
                if (columnIndex > 0 && columnIndex > _table.ListColumns.Count) columnIndex = 0;
                if (columnIndex == 0)
                {
                    Result.Message = Resources.columnNotFound;
                    throw new WelralinException(Result.Message);
                }
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        // The target address is read before the insertion. After the insertion
                        // shifts that column right, the address points at the new empty column
                        // that receives the paste.
                        var beforeColumnRange = _table.ListColumns[beforeColumnIndex].Range;
                        var pasteAddress = beforeColumnRange.get_Address(Type.Missing, Type.Missing);
                        // Adding a column at beforeColumnIndex shifts that column and every later
                        // one right by one. When the column to move sat at or after that position,
                        // it now sits at columnIndex + 1, which is why the next line adds one in
                        // that case.
                        beforeColumnRange.ListObject.ListColumns.Add(beforeColumnIndex);

                        var columnToDelete = _table.ListColumns[columnIndex >= beforeColumnIndex ? columnIndex + 1 : columnIndex].Range;
                        // deleteAddress is captured before the cut, so the emptied cells can still
                        // be found and deleted after the paste.
                        var deleteAddress = columnToDelete.get_Address(Type.Missing, Type.Missing);
                        columnToDelete.Cut();

                        // The paste and the delete go through worksheet addresses rather than list
                        // column indexes, because the insertion and the cut have already shifted
                        // the columns.
                        var columnRange = _table.Range.Worksheet.get_Range(pasteAddress);
                        _table.Range.Worksheet.Paste(columnRange);

                        columnRange = _table.Range.Worksheet.get_Range(deleteAddress);
                        columnRange.Delete();
                        Result.Success = true;

                        // When the moved column lands first and totals are shown, the value in the
                        // totals row's second cell moves into its first cell, overwriting it, and
                        // the second cell is cleared. The totals content that led the row before
                        // the move therefore stays in front.
                        if (beforeColumnIndex == 1 && _table.ShowTotals)
                        {
                            var val = ((Microsoft.Office.Interop.Excel.Range) _table.TotalsRowRange.Cells[1, 2]).Value;
                            ((Microsoft.Office.Interop.Excel.Range) _table.TotalsRowRange.Cells[1, 2]).Value = null;
                            ((Microsoft.Office.Interop.Excel.Range) _table.TotalsRowRange.Cells[1, 1]).Value = val;
                        }
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Moves a column to the right end. It saves the column's full Range.Value, header and
        /// totals included, deletes the column, appends an empty one, and writes the saved values
        /// into it, so the header text comes back as the column name. A one-column table returns at
        /// once with Success false.
        /// </summary>
        public void MoveColumnToEnd(object column)
        {
            try
            {
                using (new WelralinSwitchCulture())
                {
                    Result.Clear();

                    if (_table == null)
                    {
                        Result.Message = Resources.tableNull;
                        throw new WelralinException(Result.Message);
                    }
                    try
                    {
                        if (_table.ListColumns.Count == 1)
                            return;
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }

                    if (!(column is string) && !(column is short))
                    {
                        Result.Message = Resources.columnNameOrIndex;
                        throw new WelralinException(Result.Message);
                    }
                    var columnIndex = column is string ? GetColumnIndex(column.ToString()) : Convert.ToInt32(column);
                    if (columnIndex > 0 && columnIndex > _table.ListColumns.Count) columnIndex = 0;
                    if (columnIndex == 0)
                    {
                        Result.Message = Resources.columnNotFound;
                        throw new WelralinException(Result.Message);
                    }
                    try
                    {
                        // colValues is the 2-D array of the column's header, body and, when shown,
                        // totals cells, which the new column receives unchanged.
                        var colValues = _table.ListColumns[columnIndex].Range.Value;

                        //Delete the column where the value it is
                        _table.ListColumns[columnIndex].Delete();

                        var listcolumn = _table.ListColumns.Add();

                        listcolumn.Range.Value = colValues;
                        // With totals shown, the last totals cell now holds the moved column's
                        // saved totals value. That value moves into the first totals cell,
                        // overwriting it, and the last cell is cleared.
                        if (_table.ShowTotals)
                        {
                            var val =
                                ((Microsoft.Office.Interop.Excel.Range)
                                        _table.TotalsRowRange.Cells[1,
                                            _table.TotalsRowRange.Cells.Count])
                                    .Value;
                            ((Microsoft.Office.Interop.Excel.Range)
                                    _table.TotalsRowRange.Cells[1,
                                        _table.TotalsRowRange.Cells.Count])
                                .Value = null;
                            ((Microsoft.Office.Interop.Excel.Range) _table.TotalsRowRange.Cells[1, 1]).Value = val;
                        }
                        Result.Success = true;
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Sets or clears the AutoFilter on one column, chosen by name or short index. An empty
        /// filter value clears that column's filter by passing Type.Missing; any other value is
        /// used as a single criterion. Result.Success is not set by this method.
        /// </summary>
        public void FilterTable(object filterColumn, object filterValue)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    if (_table == null)
                    {
                        Result.Message = Resources.tableNull;
                        throw new WelralinException(Result.Message);
                    }

                    if (RowCount < 0)
                    {
                        Result.Message = "No rows in the table \"" + _table.Name + "\"";
                        throw new WelralinException(Result.Message);
                    }

                    if (!(filterColumn is string) && !(filterColumn is short))
                    {
                        Result.Message = Resources.columnNameOrIndex;
                        throw new WelralinException(Result.Message);
                    }
                    var columnIndex = filterColumn is string
                        ? GetColumnIndex(filterColumn.ToString())
                        : Convert.ToInt32(filterColumn);
                    if (columnIndex > 0 && _table.ListColumns.Count < columnIndex) columnIndex = 0;
                    if (columnIndex == 0)
                    {
                        Result.Message = Resources.columnNotFound;
                        throw new WelralinException(Result.Message);
                    }

                    // The value's text decides the branch. Anything whose ToString is empty
                    // becomes Empty, which selects the clearing branch below.
                    filterValue = IsNullOrEmpty(filterValue.ToString()) ? Empty : filterValue;
                    if (filterValue.ToString() == "")
                    {
                        _table.Range.AutoFilter(columnIndex, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                    }
                    else
                    {
                        _table.Range.AutoFilter(columnIndex, filterValue, XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Resets alignment, wrapping, orientation, indentation, shrink-to-fit, reading order,
        /// merging and bold to Excel's plain settings. The reset covers the whole table range,
        /// including the header and any totals row.
        /// </summary>
        public void SetProperTableCellFormat()
        {
            try
            {
                Result.Clear();

                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        if (_table == null )
                        {
                            Result.Message = Resources.tableNull;
                            throw new WelralinException(Result.Message);
                        }
                        _table.Range.HorizontalAlignment = XlHAlign.xlHAlignGeneral;
                        _table.Range.VerticalAlignment = XlVAlign.xlVAlignBottom;
                        _table.Range.WrapText = false;
                        _table.Range.Orientation = 0;
                        _table.Range.AddIndent = false;
                        _table.Range.IndentLevel = 0;
                        _table.Range.ShrinkToFit = false;
                        _table.Range.ReadingOrder = (int)Constants.xlContext;
                        _table.Range.MergeCells = false;
                        _table.Range.Font.Bold = false;
                        Result.Success = true;
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Compares each ListObject Name with name after ToLower on both, so "Sales" matches
        /// "SALES". Unlike Initialize, this check uses Name, not DisplayName.
        /// </summary>
        private static bool Exist(Worksheet sheet, string name)
        {
            try
            {
                using (new WelralinSwitchCulture())
                {
                    foreach (ListObject item in sheet.ListObjects)
                    {
                        if (item.Name.ToLower() != name.ToLower()) continue;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Returns -1 without a table, 0 for a table with no data body, and otherwise the number of
        /// body rows. The totals row is not part of DataBodyRange, so it is never counted. Copy,
        /// AddRow and FilterTable all use this value.
        /// </summary>
        public int RowCount
        {
            get
            {
                try
                {
                    using (new WelralinSwitchCulture())
                    {
                        if (_table == null)
                            return -1;
                        if (_table.TotalsRowRange != null && _table.DataBodyRange != null)
                        {
                            return _table.DataBodyRange.Rows.Count;
                        }
                        return _table.DataBodyRange == null ? 0 : _table.DataBodyRange.Rows.Count;
                    }
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                    throw new WelralinException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Unlike RowCount, an empty body also gives -1, so -1 here does not distinguish a missing
        /// table from an empty one.
        /// </summary>
        public int GetMaxRows
        {
            get
            {
                try
                {
                    using (new WelralinSwitchCulture())
                    {
                        if (_table == null)
                            return -1;
                        if (_table.DataBodyRange != null)
                        {
                            return _table.DataBodyRange.Rows.Count;
                        }
                        return -1;
                    }
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                    throw new WelralinException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns a worksheet row number, not a table index, or -1 without a table or body. With a
        /// totals row it is the row just above the totals; otherwise it is the last body row. A
        /// body starting at sheet row 4 with 5 rows gives 8, and with totals at row 9 the first
        /// branch also gives 8.
        /// </summary>
        public int LastDataRow
        {
            get
            {
                try
                {
                    using (new WelralinSwitchCulture())
                    {
                        if (_table == null || _table.DataBodyRange == null)
                            return -1;

                        return _table.TotalsRowRange != null
                            ? _table.TotalsRowRange.Row - 1
                            : _table.DataBodyRange.Row + _table.DataBodyRange.Rows.Count - 1;
                    }
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                    throw new WelralinException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns 0 when no table is set; otherwise the table's column count, hidden columns
        /// included.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                try
                {
                    using (new WelralinSwitchCulture())
                    {
                        return _table?.ListColumns.Count ?? 0;
                    }
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                    throw new WelralinException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads false and ignores writes while no table is set.
        /// </summary>
        public bool ShowTotalsRow
        {
            get
            {
                try
                {
                    using (new WelralinSwitchCulture())
                    {
                        return _table != null && _table.ShowTotals;
                    }
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                    throw new WelralinException(ex.Message);
                }
            }
            set
            {
                try
                {
                    using (new WelralinSwitchCulture())
                    {
                        if (_table != null)
                            _table.ShowTotals = value;
                    }
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                    throw new WelralinException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Counts body rows from the top until the first row whose mandatoryColumn cell is empty,
        /// so values A, B, empty, C give 2. The column is a name or short index, validated as in
        /// DeleteColumn. With no current table the result is 0 and no check runs. Copy uses this
        /// count to decide whether there is anything to copy.
        /// </summary>
        public int DataRowCount(object mandatoryColumn)
        {
            try
            {
                if (_table == null)
                {
                    return 0;
                }

                if (!(mandatoryColumn is string) && !(mandatoryColumn is short))
                {
                    Result.Message = Resources.columnNameOrIndex;
                    throw new WelralinException(Result.Message);
                }
                var columnIndex = mandatoryColumn is string
                    ? GetColumnIndex(mandatoryColumn.ToString())
                    : Convert.ToInt32(mandatoryColumn);
                if (columnIndex > 0 && columnIndex > _table.ListColumns.Count) columnIndex = 0;
                if (columnIndex == 0)
                {
                    Result.Message = Resources.columnNotFound;
                    throw new WelralinException(Result.Message);
                }

                var i = 0;
                using (new WelralinSwitchCulture())
                {
                    foreach (ListRow lRow in _table.ListRows)
                    {
                        if (((Microsoft.Office.Interop.Excel.Range) lRow.Range.Cells[1, columnIndex]).IsEmpty())
                        {
                            return i;
                        }
                        i++;
                    }
                }
                return i;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the sheet row at the table's bottom: the totals row when present, otherwise the
        /// last row of the whole range. A range B3:E10 without totals gives 3 + 8 - 1 = 10; -1
        /// means no table.
        /// </summary>
        public int EndRow
        {
            get
            {
                try
                {
                    using (new WelralinSwitchCulture())
                    {
                        var endRow = -1;
                        if (_table == null) return endRow;
                        if (_table.TotalsRowRange != null)
                        {
                            endRow = _table.TotalsRowRange.Row;
                        }
                        else
                        {
                            endRow = _table.Range.Row + _table.Range.Rows.Count - 1;
                        }
                        return endRow;
                    }
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                    throw new WelralinException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the sheet row of the header row, which is the top of the table range, or -1
        /// without a table.
        /// </summary>
        public int StartRow
        {
            get
            {
                try
                {
                    using (new WelralinSwitchCulture())
                    {
                        if (_table == null) return -1;
                        return _table.Range.Row;
                    }
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                    throw new WelralinException(ex.Message);
                }
            }
        }
    }

}
