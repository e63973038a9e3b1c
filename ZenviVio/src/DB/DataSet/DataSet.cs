/*
 * Wraps a System.Data.DataTable for COM callers. It is filled either by copying a named table from
 * the active Excel workbook, or by starting empty and adding columns and rows. Reads return rows
 * as lists of DataField, each carrying the column name, the value, and a type code that is vbNull
 * for DBNull cells. DataRow(int) moves a row cursor that CurrentRow then reads. Most members
 * rethrow any exception as a WelralinException with the same message. On a table never set, the
 * counts, GetFields and the row and cell reads return 0, empty or null, while DataRows,
 * GetFieldsNamesWithTypes, AddColumn and NewRow throw.
 */
using JaltaRix;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Application = Microsoft.Office.Interop.Excel.Application;
using DataTable = System.Data.DataTable;

namespace ZenviVio.DB.DataSet
{
    /// <summary>
    /// AutoDual exposes the members in a dual interface whose layout follows member order, so
    /// reordering public members changes it for early-bound COM callers.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IDataSet))]
    [System.Runtime.InteropServices.Guid("B9A610DB-EA6A-417f-ABC3-F6ACD304A1B9")]
    public sealed class DataSet : IDataSet
    {
        /// <summary>
        /// Null until it is set by the table constructor, by InitializeFromExcel finding its table,
        /// or by InitializeEmpty. Each of these replaces the table rather than adding to it.
        /// </summary>
        private System.Data.DataTable _dataTable;

        /// <summary>
        /// Row index read by CurrentRow. It starts at 0 and only DataRow(int) with an in-range
        /// index moves it. It is not reset when the table is replaced, so it may then lie past the
        /// end, in which case CurrentRow returns null.
        /// </summary>
        private int _rowCursor;

        public DataSet()
        {
        }

        /// <summary>
        /// Keeps the given table itself, not a copy, so later changes made through either reference
        /// show in both.
        /// </summary>
        public DataSet(DataTable tbl)
        {
            _dataTable = tbl;
        }

        /// <summary>
        /// Looks up the table by exact, case-sensitive name in the active workbook. If nothing
        /// matches, the previous table stays as it was and no error is raised. Otherwise a new
        /// table gets one column per list column in order, and one row per list row.
        /// </summary>
        public void InitializeFromExcel(string tblName)
        {
            try
            {
                // All reading happens inside the WelralinSwitchCulture scope, which is disposed
                // when the block ends, including when an exception leaves it.
                using (var saveCulture = new JaltaRix.ApplicationAPI.WelralinSwitchCulture())
                {
                    var targetObj =
                        ((Application) JaltaRix.Globals.Instance.ApplicationApi.Application()).ActiveWorkbook.Tables()
                        .FirstOrDefault(t => t.Name == tblName);
                    if (targetObj != null)
                    {
                        _dataTable = new System.Data.DataTable(tblName);
                        foreach (ListColumn xlsCol in targetObj.ListColumns)
                        {
                            // Date columns become Int32, and currency and number columns become
                            // Decimal. Every other list type keeps the DataTable column default,
                            // string.
                            var listDataFormat = xlsCol.ListDataFormat;
                            var col = _dataTable.Columns.Add(xlsCol.Name);
                            if (listDataFormat.Type == XlListDataType.xlListDataTypeDateTime)
                            {
                                col.DataType = Type.GetType("System.Int32");
                            }
                            else if (listDataFormat.Type == XlListDataType.xlListDataTypeCurrency)
                            {
                                col.DataType = Type.GetType("System.Decimal");
                            }
                            else if (listDataFormat.Type == XlListDataType.xlListDataTypeNumber)
                            {
                                col.DataType = Type.GetType("System.Decimal");
                            }
                        }

                        foreach (ListRow listRow in targetObj.ListRows)
                        {
                            var fields = new List<object>();
                            var range = listRow.Range;
                            // Cells[1, colIndex] is 1-based within the row's range, so colIndex
                            // runs from 1 to Count and the values land in DataTable columns 0 to
                            // Count - 1.
                            for (var colIndex = 1; colIndex <= targetObj.ListColumns.Count; colIndex++)
                            {
                                var cell = (Range) range.Cells[1, colIndex];
                                // Value2 gives the raw value without currency or date conversion.
                                // An empty cell gives null, which Rows.Add replaces with the
                                // column default, DBNull here.
                                fields.Add(cell.Value2);
                            }

                            // Values go in by position. A cell value that cannot convert to the
                            // column type makes Add throw, and the catch below turns that into a
                            // WelralinException.
                            _dataTable.Rows.Add(fields.ToArray());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is written to the debug output and then rethrown as a
                // WelralinException. Only the message text is carried over, not the original type
                // or stack.
                global::Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Throws an exception in InitializeFromExcel: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Replaces any existing table with one that has no columns, so AddColumn must run before
        /// SetValue can store anything.
        /// </summary>
        public void InitializeEmpty(string tblName)
        {
            try
            {
                _dataTable = new DataTable(tblName);
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        public int RowCount
        {
            get
            {
                try
                {
                    return _dataTable == null ? 0 : _dataTable.Rows.Count;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        public int ColCount
        {
            get
            {
                try
                {
                    return _dataTable == null ? 0 : _dataTable.Columns.Count;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the live table, not a copy; it is null before any initialization.
        /// </summary>
        public DataTable GetDataTable()
        {
            return _dataTable;
        }

        /// <summary>
        /// Sizes the array from ColCount, so an unset table gives an empty array rather than an
        /// error.
        /// </summary>
        public string[] GetFields()
        {
            try
            {
                var len = ColCount;
                var t = new string[len];
                for (var colIndex = 0; colIndex < len; colIndex++)
                {
                    t[colIndex] = _dataTable.Columns[colIndex].ColumnName;
                }

                return t;
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Value holds the CLR type name rather than a cell value, e.g. "Decimal" for a number
        /// column; Type comes from DataField.OfType.
        /// </summary>
        public DataField[] GetFieldsNamesWithTypes()
        {
            try
            {
                return _dataTable.Columns.Cast<DataColumn>().Select(column => new DataField
                {
                    Name = column.ColumnName,
                    Value = column.DataType.Name,
                    Type = DataField.OfType(column)
                }).ToArray();
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Builds every row afresh on each call and leaves _rowCursor unchanged.
        /// </summary>
        public DataRow[] DataRows()
        {
            try
            {
                var rows = new List<DataRow>();
                foreach (System.Data.DataRow dataRow in _dataTable.Rows)
                {
                    var fields = new List<DataField>();
                    for (var colIndex = 0; colIndex < _dataTable.Columns.Count; colIndex++)
                    {
                        // A DBNull cell gets the type vbNull (1) instead of its column's type, so
                        // callers can tell empty cells apart; Value still holds the DBNull object.
                        var field = new DataField
                        {
                            Name = _dataTable.Columns[colIndex].ColumnName,
                            Value = dataRow.ItemArray[colIndex],
                            Type = Convert.IsDBNull(dataRow.ItemArray[colIndex])
                                ? Welralin.vbNull
                                : DataField.OfType(_dataTable.Columns[colIndex])
                        };
                        fields.Add(field);
                    }

                    rows.Add(new DataRow(fields));
                }

                return rows.ToArray();
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Reads the row at _rowCursor. It returns null when no table is set or the cursor is
        /// outside the rows, e.g. cursor 0 on an empty table.
        /// </summary>
        public DataRow CurrentRow()
        {
            try
            {
                if (_dataTable == null || _rowCursor < 0 || _rowCursor >= _dataTable.Rows.Count) return null;
                var fields = new List<DataField>();
                for (var colIndex = 0; colIndex < ColCount; colIndex++)
                {
                    var field = new DataField
                    {
                        Name = _dataTable.Columns[colIndex].ColumnName,
                        Value = _dataTable.Rows[_rowCursor][colIndex],
                        Type = Convert.IsDBNull(_dataTable.Rows[_rowCursor][colIndex])
                            ? Welralin.vbNull
                            : DataField.OfType(_dataTable.Columns[colIndex])
                    };
                    fields.Add(field);
                }

                return new DataRow(fields);
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Builds the row the same way as CurrentRow. An out-of-range index returns null and leaves
        /// the cursor where it was.
        /// </summary>
        public DataRow DataRow(int rowIndex)
        {
            try
            {
                if (_dataTable == null || rowIndex < 0 || rowIndex >= _dataTable.Rows.Count) return null;
                var fields = new List<DataField>();
                for (var colIndex = 0; colIndex < ColCount; colIndex++)
                {
                    var field = new DataField
                    {
                        Name = _dataTable.Columns[colIndex].ColumnName,
                        Value = _dataTable.Rows[rowIndex][colIndex],
                        Type = Convert.IsDBNull(_dataTable.Rows[rowIndex][colIndex])
                            ? Welralin.vbNull
                            : DataField.OfType(_dataTable.Columns[colIndex])
                    };
                    fields.Add(field);
                }

                var row = new DataRow(fields);
                // The cursor moves only after all fields were read, so a failure while building
                // leaves it unchanged, and a later CurrentRow returns this same row.
                _rowCursor = rowIndex;
                return row;
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Indices are 0-based. An out-of-range row or column, or an unset table, gives null
        /// instead of an error, while a DBNull cell comes back as DBNull, not null.
        /// </summary>
        public object GetValue(int row, int col)
        {
            try
            {
                if (_dataTable == null || row < 0 || row >= _dataTable.Rows.Count ||
                    col < 0 || col >= _dataTable.Columns.Count)
                    return null;
                return _dataTable.Rows[row][col];
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        public string GetStringValue(int row, int col)
        {
            try
            {
                var variant = GetValue(row, col);
                // Null from a bad index becomes an empty string, and DBNull.ToString() is also
                // empty, so empty cells and bad indices look the same here.
                return variant == null ? string.Empty : variant.ToString();
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Returns false without changes when a column of that name exists.
        /// DataColumnCollection.Contains ignores case, so "Name" and "name" count as the same
        /// column.
        /// </summary>
        public bool AddColumn(string colName, DataType colType)
        {
            try
            {
                if (_dataTable.Columns.Contains(colName))
                    return false;
                var dataColumn = new DataColumn(colName);
                // Every DataType member has a case; an integer outside the enum matches none and
                // keeps the DataColumn default, string.
                switch (colType)
                {
                    case DataType.Unknown:
                    case DataType.Text:
                        dataColumn.DataType = typeof(string);
                        break;
                    case DataType.Integer:
                        dataColumn.DataType = typeof(int);
                        break;
                    // Number is stored as decimal, as InitializeFromExcel does for number columns,
                    // so fractional values keep their fraction.
                    case DataType.Number:
                        dataColumn.DataType = typeof(decimal);
                        break;
                    case DataType.Boolean:
                        dataColumn.DataType = typeof(bool);
                        break;
                    // Date, Time and TimeStamp all map to DateTime, so the column does not keep
                    // which of the three it was.
                    case DataType.Date:
                    case DataType.Time:
                    case DataType.TimeStamp:
                        dataColumn.DataType = typeof(DateTime);
                        break;
                    case DataType.Binary:
                        dataColumn.DataType = typeof(byte[]);
                        break;
                }

                _dataTable.Columns.Add(dataColumn);
                return true;
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Appends a row whose cells hold each column's default, DBNull unless one was set; a
        /// caller then fills it with SetValue at row RowCount - 1.
        /// </summary>
        public void NewRow()
        {
            try
            {
                var newRow = _dataTable.NewRow();
                _dataTable.Rows.Add(newRow);
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Returns false for an unset table or an out-of-range index, and true once the cell is
        /// assigned. A value the column type cannot take, e.g. "abc" into an int column, throws as
        /// a WelralinException.
        /// </summary>
        public bool SetValue(int row, int col, object value)
        {
            try
            {
                if (_dataTable == null || row < 0 || row >= _dataTable.Rows.Count ||
                    col < 0 || col >= _dataTable.Columns.Count)
                    return false;
                try
                {
                    _dataTable.Rows[row][col] = value;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }
    }
}
