/*
 * Connects the owner's database access to column metadata. ExecuteSql returns a query's rows as a
 * table with changes accepted. GetViewStructure asks Globals.QuickReportApiGetDataTypes for column
 * types and builds an empty typed table from the reply. BuildMetadata turns table columns into
 * ColumnMetadata, and VerifyMetadata compares such a list with the session metadata position by
 * position. Type mapping in both directions goes through Conversion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JaltaRix;
using ZenviVio.Bindings.Interfaces;
using ZenviVio.PreBuildEvents.PreCompiledLogic;

namespace ZenviVio.Bindings.BindingObject
{
   [System.Runtime.InteropServices.ComVisible(false)]
    internal static class BindingObjectHelper
    {
        /// <summary>
        /// Returns Added, Modified and Deleted rows. ToList fixes which rows are in the list, so a
        /// later AcceptChanges does not change it. For a table straight from ExecuteSql the result
        /// is empty.
        /// </summary>
        public static IEnumerable<DataRow> GetChanges(DataTable table)
        {
            return table.AsEnumerable().Where(tbl => tbl.RowState != DataRowState.Unchanged).ToList();
        }

        /// <summary>
        /// Builds one entry per column, in table order. The type mapping matches exact types only,
        /// so a decimal or long column gets DataType.Unknown. itemsToHide is checked with
        /// List.Contains, so names must match case exactly.
        /// </summary>
        public static List<ColumnMetadata> BuildMetadata(DataTable inputTable,List<string> itemsToHide = null)
        {
            var output = new List<ColumnMetadata>();

            foreach (DataColumn column in inputTable.Columns)
            {
                var metadataColumn = new ColumnMetadata(column.ColumnName, Conversion.ConvertToFndDataType(column.DataType));
                
                if (column.ColumnName == "OBJID" || column.ColumnName == "OBJVERSION") //Default Application Views always include OBJID and OBJVERSION columns
                {
                    metadataColumn.VisibleInExcel = false;
                }

                if (itemsToHide != null && itemsToHide.Contains(column.ColumnName))
                {
                    metadataColumn.VisibleInExcel = false;
                }
                 
                output.Add(metadataColumn);
            }

            return output;
        }

        /// <summary>
        /// Identical needs equal lengths and, at every index, the same ColumnName (case-sensitive)
        /// and FndType, so the same columns in another order are a Mismatch. A null list is a
        /// Mismatch. Any exception, such as a null session or a null column name, gives Unknown
        /// instead of propagating.
        /// </summary>
        public static VerificationResult VerifyMetadata(List<ColumnMetadata> input,BindingObject owner)
        {
            try
            {
                if (input == null || input.Count != owner.CurrentSession.SessionMetadata.Count)
                {
                    return VerificationResult.Mismatch;
                }

                for (int colIndex = 0; colIndex < input.Count; colIndex++)
                {
                    if (!owner.CurrentSession.SessionMetadata[colIndex].ColumnName.Equals(input[colIndex].ColumnName))
                    {
                        return VerificationResult.Mismatch;
                    }
                    if (!owner.CurrentSession.SessionMetadata[colIndex].FndType.Equals(input[colIndex].FndType))
                    {
                        return VerificationResult.Mismatch;
                    }
                }

                return VerificationResult.Identical;
            }
            catch
            {
                return VerificationResult.Unknown;
            }
        }

        /// <summary>
        /// Returns a DataTable with all the rows and columns that the Sql statement has returned in a select
        /// </summary>
        public static DataTable ExecuteSql(string sql, BindingObject owner)
        {
            var result = new ZenviVio.DB.DataSet.DataSet();
            if (owner.DBClient.ExecuteSQL(sql, ref result))
            {
                var table = result.GetDataTable();
                // AcceptChanges marks every row Unchanged, so GetChanges reports only edits made
                // after this call.
                table.AcceptChanges();
                return table;
            }

            // The caller always gets a DataException on failure, never a null table, and it
            // carries the client's message when there is one.
            if (!string.IsNullOrEmpty(owner.DBClient.Result.Message))
            {
                throw new DataException($"The server returned response: {owner.DBClient.Result.Message}");
            }

            throw new DataException("The server returned no response.");
        }

        public static DataTable GetViewStructure(string sql, BindingObject sender)
        {
            try
            {
                string response;

                // The session's MetadataSelect wins over the sql argument. @APPOWNER must be
                // replaced before every other @ becomes &, or it would already read &APPOWNER and
                // never match.
                if (sender != null && sender.CurrentSession != null && !string.IsNullOrEmpty(sender.CurrentSession.MetadataSelect))
                {
                    response = Globals.QuickReportApiGetDataTypes(sender.CurrentSession.MetadataSelect.Replace("@APPOWNER", Globals.AGlobal._gConnection.AppOwner, StringComparison.OrdinalIgnoreCase).Replace("@", "&"));
                }
                else
                {
                    response = Globals.QuickReportApiGetDataTypes(sql.Replace("@APPOWNER",Globals.AGlobal._gConnection.AppOwner, StringComparison.OrdinalIgnoreCase).Replace("@","&"));
                }
               
                var tableOut = new DataTable();
                // Success is read from the global data-access result. On failure the caller gets a
                // table with no columns, not an exception.
                if (!Globals.AGlobal._gDbAccess.DataAccess._result.Success)
                {
                    return tableOut;
                }

                var dic = new Dictionary<string, DataType>();
                // The first line is skipped. Each later line must split on '=' into exactly two
                // parts, or it is ignored. Trim also strips a trailing \r. The name then loses its
                // first character. For example, 'xQTY = NUMBER' gives column QTY with type number,
                // which becomes decimal, then Number, then double.
                string[] responseLines = response.Split('\n');
                if (responseLines.Length > 1)
                {
                    for (int i = 1; i < responseLines.Length; i++)
                    {
                        var temp = responseLines[i].Split('=');
                        if (temp.Length == 2)
                        {
                            string columnName = temp[0].Trim().Substring(1);
                            string type = temp[1].Trim().ToLower();
                            switch (type)
                            {
                                case "number":
                                    {
                                        type = "decimal";
                                    }
                                    break;
                                case "rowid":
                                    {
                                        type = "string";
                                    }
                                    break;
                                case "other":
                                    {
                                        type = "string";
                                    }
                                    break;
                            }


                            // A repeated column name makes Dictionary.Add throw. A type left
                            // outside string, date and decimal makes the conversion throw. Both
                            // failures end in the catch below.
                            dic.Add(columnName, Conversion.ConvertStringToFndDataType(type));
                        }
                    }
                }

                foreach (var key in dic)
                {
                    tableOut.Columns.Add(key.Key, Conversion.ConvertFndDataTypeToManagedDataType(key.Value));
                }

                return tableOut;
            }
            catch(Exception e)
            {
                // Callers see a plain Exception whose message is the inner message with a prefix.
                throw new Exception("GetViewStructure has failed:\n" + e.Message);
            }
        }
    }
}
