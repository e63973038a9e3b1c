/*
 * Converts between .NET types, the DataType enum and Excel ranges, and reshapes table rows for a
 * sheet. RangeToDataTable reads a range into an untyped table. DataTableTo2DArray produces a
 * header row plus data rows limited to visible columns. The ItemArrayToListOfUpdatedRecords
 * extensions wrap one row's values as UpdatedDataField entries. Both of these and GetVisibleItems
 * pair values with owner.CurrentSession.SessionMetadata by index, so table column order must
 * follow session metadata order.
 */
using System;
using System.Data;
using System.Linq;
using Welralin.Fnd.Base;
using JaltaRix;
using ZenviVio.Bindings.Interfaces;
using ZenviVio.PreBuildEvents.PreCompiledLogic;
using Microsoft.Office.Interop.Excel;
using DataTable = System.Data.DataTable;

namespace ZenviVio.Bindings.BindingObject
{
   [System.Runtime.InteropServices.ComVisible(false)]
   public static class Conversion
    {
        /// <summary>
        /// Accepts only string, date and decimal, in any case. GetViewStructure first maps the
        /// server's other names onto these. Any other name throws NotImplementedException.
        /// </summary>
        public static DataType ConvertStringToFndDataType(string value)
        {
            switch (value.ToLower())
            {
                case "string":
                        {
                            return DataType.Text;
                        }
                case "date":
                    {
                        return DataType.TimeStamp;
                    }
                case "decimal":
                    {
                        return DataType.Number;
                    }
                default:
                    throw new NotImplementedException($"TYPE {value} IS NOT IMPLEMENTED");
            }
        }

        /// <summary>
        /// Number becomes double, not decimal. A table built by GetViewStructure therefore maps
        /// back to Number through ConvertToFndDataType(typeof(double)). Any unlisted value throws.
        /// </summary>
        public static Type ConvertFndDataTypeToManagedDataType(DataType value)
        {
            switch (value)
            {
                case DataType.Text:
                    {
                        return typeof(string);
                    }
                case DataType.TimeStamp:
                    {
                        return typeof(DateTime);
                    }
                case DataType.Number:
                    {
                        return typeof(double);
                    }
                default:
                    throw new NotImplementedException($"TYPE {value} IS NOT IMPLEMENTED");
            }
        }

        /// <summary>
        /// Compares exact types, so decimal, long, float, nullable types and any other type give
        /// Unknown. A Type argument binds to this overload, not the object one.
        /// </summary>
        public static  DataType ConvertToFndDataType(Type type)
        {
            if (type == typeof(string))
            {
                return DataType.Text;
            }
            if (type == typeof(int))
            {
                return DataType.Integer;
            }
            if (type == typeof(double))
            {
                return DataType.Number;
            }
            if (type == typeof(bool))
            {
                return DataType.Boolean;
            }
            if (type == typeof(DateTime))
            {
                return DataType.TimeStamp;
            }
            if (type == typeof (System.Byte[]))
            {
                return DataType.Binary;
            }
            return DataType.Unknown;
        }

        /// <summary>
        /// Tests the runtime type of a value. Null, DBNull.Value and unlisted boxed types such as
        /// decimal give Unknown.
        /// </summary>
        public static DataType ConvertToFndDataType(Object managedType)
    {
        if (managedType is string)
        {
            return DataType.Text;
        }
        if (managedType is int)
        {
            return DataType.Integer;
        }
        if (managedType is double)
        {
            return DataType.Number;
        }
        if (managedType is bool)
        {
            return DataType.Boolean;
        }
        if (managedType is DateTime)
        {
            return DataType.TimeStamp;
        }
        if (managedType is Byte[])
        {
            return DataType.Binary;
        }
        return DataType.Unknown;
    }

        public static System.Data.DataTable RangeToDataTable(Range inputRange, bool firstRowIsHeading = false)
        {
            using (new ApplicationAPI.WelralinSwitchCulture())
            {
                var output = new DataTable();

                // Columns are named 1, 2, 3 and so on with the invariant culture, and hold untyped
                // values.
                for (int i = 1; i <= inputRange.Columns.Count; i++)
                {
                    output.Columns.Add(i.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }

                int count = 0;
                foreach (Range row in inputRange.Rows)
                {
                    var dr = output.NewRow();
                    // A row of several cells yields a one-row object[,] indexed from 1. A
                    // single-cell row yields a scalar, which is used only for a one-column table.
                    if (row.Value2 is object[,])
                    {
                        object[,] arrVals = (object[,]) row.Value2;
                        for (int i = 0; i < output.Columns.Count; i++)
                        {
                            dr[i] = arrVals[1, i + 1];
                        }
                    }
                    else if (output.Columns.Count < 2)
                    {
                        dr[0] = row.Value2;
                    }

                    if (firstRowIsHeading)
                    {
                        // Non-empty heading cells rename their columns, and empty ones keep the
                        // number. Example: A1:B3 with A1 'Name' and B1 empty gives columns Name
                        // and 2 with two data rows. A heading of '2' in A1 would clash with column
                        // 2 and make DataTable throw DuplicateNameException.
                        if (count == 0)
                        {
                            for (int i = 0; i < dr.ItemArray.Length; i++)
                            {
                                if (!string.IsNullOrEmpty(dr.ItemArray[i].ToString()))
                                {
                                    output.Columns[i].ColumnName = dr.ItemArray[i].ToString();
                                }
                            }
                        }
                    }

                    // The first row is dropped only when it holds the headings.
                    if (!firstRowIsHeading || count > 0)
                    {
                        output.Rows.Add(dr);
                    }

                    count++;
                }

                return output;
            }
        }

        /// <summary>
        /// Each value becomes a field bound to the session metadata at the same index. Its FndType
        /// comes from the runtime value, not from that metadata, so a DBNull value is typed
        /// Unknown.
        /// </summary>
        public static UpdatedDataRow ItemArrayToListOfUpdatedRecords(this Range excelRow, DataRow item, RowState state, int rowNumber, BindingObject owner)
        {
            var etDataRow = new  UpdatedDataRow {ReferenceRow = item, ExcelRow = excelRow, RowState = state};
            for (int colIndex = 0; colIndex < item.ItemArray.Length; colIndex++)
            {
                var updatedField = new UpdatedDataField
                {
                    ColumnMetadata = owner.CurrentSession.SessionMetadata[colIndex],
                    FndType = ConvertToFndDataType(item.ItemArray[colIndex]),
                    RowState = state,
                    Value = item.ItemArray[colIndex],
                    RowReference = rowNumber,
                    ColReference = colIndex,
                    Owner = owner
                };
                etDataRow.Add(updatedField);
            }
            return etDataRow;
        }

        /// <summary>
        /// Works like the Range overload but reads values from customItemArray and leaves ExcelRow
        /// unset. item is kept only as ReferenceRow.
        /// </summary>
        public static UpdatedDataRow ItemArrayToListOfUpdatedRecords(this object[] customItemArray, DataRow item, RowState state, int rowNumber, BindingObject owner)
        {
            var etDataRow = new UpdatedDataRow { ReferenceRow = item, RowState = state };
            for (int colIndex = 0; colIndex < customItemArray.Length; colIndex++)
            {
                var updatedField = new UpdatedDataField
                {
                    ColumnMetadata = owner.CurrentSession.SessionMetadata[colIndex],
                    FndType = ConvertToFndDataType(customItemArray[colIndex]),
                    RowState = state,
                    Value = customItemArray[colIndex],
                    RowReference = rowNumber,
                    ColReference = colIndex,
                    Owner = owner
                };
                etDataRow.Add(updatedField);
            }
            return etDataRow;
        }

        /// <summary>
        /// This method converts the DataTable to a 2d array (only visible in Excel columns are included)
        /// </summary>
        public static object[,] DataTableTo2DArray(DataTable inputTable,BindingObject owner)
        {
            using (new ApplicationAPI.WelralinSwitchCulture())
            {
                // Row 0 of the output holds headers and the following rows hold non-deleted table
                // rows reduced to visible columns. Example: three session columns with the middle
                // one hidden and two live rows give a 3 by 2 array. Row values a, b, c are written
                // as a, c.
                int visibleColumns = owner.CurrentSession.SessionMetadata.Count(col => col.VisibleInExcel == true);
                var tableContent = inputTable.AsEnumerable().Where(row => row.RowState != DataRowState.Deleted).ToArray();
                object[,] output = new object[tableContent.Length + 1, visibleColumns];
                var columns = new object[visibleColumns];              
               
                var tempArray = new object[tableContent.Length*columns.Length];
                int colIndexInArray = 0;
                if (inputTable.Columns.Count > 0)
                {
                    for (int colIndex = 0; colIndex < owner.CurrentSession.SessionMetadata.Count; colIndex++)
                    {
                        if (owner.CurrentSession.SessionMetadata[colIndex].VisibleInExcel == true)
                        {
                            ColumnMetadata columnMetadata;
                            try
                            {
                                // The session index is reused as the table column index. That
                                // column's name must match exactly one owner.Metadata entry,
                                // ignoring case. Zero or several matches log an error and return
                                // null instead of an array.
                                columnMetadata =
                                    owner.Metadata.Cast<ColumnMetadata>()
                                        .Single(m => m.ColumnName.ToUpper() == inputTable.Columns[colIndex].ColumnName.ToUpper());
                            }
                            catch (Exception)
                            {
                                var message =
                                $"Error inserting data into an Excel table.\r\nThere is a discrepancy between the Excel table and the saved session object.";

                              WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.ERROR);
                                return null;
                            }
                            // The header is the display name when there is one, else ColumnName.
                            // The default lookup below matches against this same text.
                            columns[colIndexInArray] = string.IsNullOrEmpty(columnMetadata.DisplayColumnName) ? columnMetadata.ColumnName : columnMetadata.DisplayColumnName;
                            colIndexInArray++;
                        }
                    }
                }
              
                // tempArray stores visible values row after row, so row i, visible column c sits
                // at i * visible count + c.
                for (int i = 0; i < tableContent.Length; i++)
                {
                    (GetVisibleItems(tableContent[i].ItemArray, owner)).CopyTo(tempArray, i*columns.Length);
                }

                for (int colIndex = 0; colIndex < columns.Length; colIndex++)
                {
                    output[0, colIndex] = columns[colIndex];
                    for (int i = 0; i < tempArray.Length / columns.Length; i++)
                    {
                        if (owner.HasMetadata)
                        {
                           
                            // Looks up metadata by the header text with a case-sensitive match,
                            // using the display name, or ColumnName when that is empty. When
                            // nothing is found the default stays an empty string.
                            var metadata =
                                owner.Metadata.ToArray()
                                    .Cast<ColumnMetadata>()
                                    .SingleOrDefault(m => (string.IsNullOrEmpty(m.DisplayColumnName) ? m.ColumnName : m.DisplayColumnName) == columns[colIndex].ToString());
                            object defaultValue = string.Empty;
                            if (metadata != null)
                            {
                                if (metadata.DefaultValue != null || metadata.ObjDefaultValue != null)
                                {
                                    defaultValue = metadata.ObjDefaultValue ?? metadata.DefaultValue;
                                }
                            }
                            
                            // DBNull and empty strings both print as empty, so such cells take the
                            // column default: ObjDefaultValue first, then DefaultValue, else an
                            // empty string. Example: a DBNull quantity with ObjDefaultValue 0 is
                            // written as 0.
                            output[i + 1, colIndex] = tempArray[i*columns.Length + colIndex].ToString() == string.Empty ? defaultValue : tempArray[i*columns.Length + colIndex];
                        }
                        else
                        {
                            // Without metadata, values are copied unchanged, DBNull included.
                            output[i + 1, colIndex] = tempArray[i*columns.Length + colIndex];
                        }



                    }
                }

                return output;
            }
        }

        /// <summary>
        /// Keeps, in order, the items whose session metadata at the same index is visible. The
        /// result length is the visible count.
        /// </summary>
        private static object[] GetVisibleItems(object[] items, BindingObject owner)
        {
            var temp = new object[owner.CurrentSession.SessionMetadata.Count(col => col.VisibleInExcel == true)];
            int count = 0;
            for (int i = 0; i < items.Length; i++)
            {
                if (owner.CurrentSession.SessionMetadata[i].VisibleInExcel == true)
                {
                    temp[count] = items[i];
                    count++;
                }
            }
            return temp;
        }

        /// <summary>
        /// Takes the first N table columns, N being the session's visible count, without checking
        /// which of them are visible. It copies every row, and the headers are the table column
        /// names.
        /// </summary>
        public static object[,] DataTableTo2DArrayOLD(DataTable inputTable,BindingObject owner)
        {
            int visibleColumns = owner.CurrentSession.SessionMetadata.ToArray().Count(col => col.VisibleInExcel == true);
            object[,] returnVal = new object[inputTable.Rows.Count + 1, visibleColumns];
            var columns = new object[visibleColumns];
            var tempArray = new object[inputTable.Rows.Count * columns.Length];

            for (int count = 0; count < columns.Length; count++)
            {
                columns[count] = inputTable.Columns[count].ColumnName;
            }

            for (int count = 0; count < inputTable.Rows.Count; count++)
            {
                inputTable.Rows[count].ItemArray.Take(columns.Length).ToArray().CopyTo(tempArray, count * columns.Length);
            }

            for (int count = 0; count < columns.Length; count++)
            {
                
                returnVal[0, count] = columns[count];
                for (int rowIndex = 0; rowIndex < tempArray.Length / columns.Length; rowIndex++)
                {
                    returnVal[rowIndex + 1, count] = tempArray[rowIndex * columns.Length + count];
                }
            }

            return returnVal;
        }
     }
}
