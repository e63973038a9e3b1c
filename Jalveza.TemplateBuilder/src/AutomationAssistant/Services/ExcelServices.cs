/*
 * Reshapes the Excel ListObjects that back quick reports, and checks them against the report
 * definitions. QuickInsertRowsInTable grows a table by inserting whole sheet rows. ClearExcelTable
 * empties a table, first saving its filters and its unmapped preset values into the report, then
 * writes those values back. FillChartReport writes a DataTable column by column into the first
 * table of the workbook's first sheet. TableAndReportColumnsMatch compares header names as sorted
 * lists, and ValidateTablePositions rejects tables stacked with no empty row between them; every
 * method is static and shares only the digit set.
 */
using WelralinFndWPF.Controls;

using JaltaRix;

using Microsoft.Office.Interop.Excel;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

using Jalveza.TemplateBuilder.Properties;

using Welralin.Fnd.Base;



namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services
{
    /// <summary>
    /// Microsoft Excel services
    /// </summary>
    internal class ExcelServices
    {
        /// <summary>
        /// Digits mark where the column letters of an A1 reference end, e.g. in "B3" the first
        /// digit is at index 1.
        /// </summary>
        private static readonly char[] numbers = "0123456789".ToCharArray();

        /// <summary>
        /// Quick inserts rows in table.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="rowsCountInTable">The rows count in table.</param>
        internal static void QuickInsertRowsInTable(ListObject table, int rowsCountInTable)
        {
            // The insert below adds rowsCountInTable - 1 sheet rows, so a count of 0 or 1 returns
            // without touching the sheet.
            if (rowsCountInTable < 2)
            {
                return;
            }

            // Relative A1 address of the whole table including the header, such as "B3:F5"; the
            // parsing below relies on this "letters digits:letters digits" form.
            string tableRangeAddress = table.Range.get_Address(false, false,
                XlReferenceStyle.xlA1, Type.Missing, Type.Missing);

            // For "B3:F5": columnStart = 1 (the "3"), columnEndStart = 3 (just past ':'),
            // columnEnd = 4 (the "5").
            int columnStart = tableRangeAddress.IndexOfAny(numbers);
            int columnEndStart = tableRangeAddress.IndexOf(":") + 1;
            int columnEnd = tableRangeAddress.IndexOfAny(numbers, columnEndStart);

            // Cutting at those indexes yields the first and last column letters, "B" and "F" in
            // the example.
            string startColmunAddress = tableRangeAddress.Remove(columnStart);
            string endColmunAddress = tableRangeAddress.Substring(columnEndStart, columnEnd - columnEndStart);

            Worksheet activeSheet = table.Range.Worksheet;

            // Rows[2] is the first row under the header, so firstRow is the row after it: header
            // at row 3 gives firstRow 5.
            int firstRow = (int)(table.Range.Rows[2] as Range).Row + 1;
            // The insert covers lastRow - firstRow + 1 = rowsCountInTable - 1 rows; with 4
            // requested rows and the header at row 3, rows 5 to 7 are inserted.
            int lastRow = firstRow + rowsCountInTable - 2;
            // EntireRow inserts full sheet rows, so cells beside the table on those rows shift
            // down as well.
            Range fromRow = activeSheet.Range[startColmunAddress + firstRow, startColmunAddress + lastRow].EntireRow;
            fromRow.Insert(Microsoft.Office.Interop.Excel.XlInsertShiftDirection.xlShiftDown);

            // firstRow - 2 is the header row, so the range runs from the header to lastRow: B3:F7
            // in the example, the header plus rowsCountInTable data rows.
            fromRow = activeSheet.Range[startColmunAddress + (firstRow - 2), endColmunAddress + lastRow];
            table.Resize(fromRow);
        }

        /// <summary>
        /// Determines whether [is table and report columns match] [the specified table].
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="report">The report.</param>
        /// <returns>
        ///   <c>true</c> if [is table and report columns match] [the specified table]; otherwise, <c>false</c>.
        /// </returns>
        internal static bool TableAndReportColumnsMatch(ListObject table, QuickReport report)
        {
            try
            {
                // A null report has nothing to compare against and counts as a match.
                if (report != null)
                {
                    if (table.ListColumns.Count == report.ColumnsData.Count)
                    {
                        List<string> loadedColumnsName = (from c in (table.ListColumns).Cast<ListColumn>() select c.Name).ToList();
                        List<string> reportColumns = (from c in report.ColumnsData select c.Name).ToList();

                        // Sorting makes the comparison ignore column order while still counting
                        // duplicates: [B, A] matches [A, B], but [A, A] does not match [A, B].
                        loadedColumnsName.Sort();
                        reportColumns.Sort();

                        if (!loadedColumnsName.SequenceEqual(reportColumns))
                        {
                            WelralinDebug.Instance.WriteLine("Loaded columns differ from report's columns.\nPossibly, report has been changed.", WELRALINTraceStatus.Error);
                            return false;
                        }
                    }
                    else
                    {
                        WelralinDebug.Instance.WriteLine("Loaded columns differ from report's columns.\nPossibly, report has been changed.", WELRALINTraceStatus.Error);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("TableAndReportColumnsMatch: " + ex.Message, WELRALINTraceStatus.Bug);
                // An exception from the Excel calls is logged as a bug, and the result is the same
                // as a successful match.
                return true;
            }
        }

        /// <summary>
        /// Clears the excel table.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="report">The report.</param>
        /// <param name="quickReports">The quick report collection.</param>
        internal static void ClearExcelTable(ListObject table, QuickReport report, List<QuickReport> quickReports)
        {
            try
            {
                // A table with no data rows is left as it is, and the report's Cleared flag and
                // filters are not updated either.
                if (table.DataBodyRange != null)
                {
                    // Stays null without a report, so nothing is written back after clearing.
                    Dictionary<string, string> presetValues = null;

                    if (report != null)
                    {
                        presetValues = new Dictionary<string, string>();

                        foreach (ListColumn col in table.ListColumns)
                        {
                            // Columns with no XML mapping that have a value in the first data row
                            // keep that cell's Formula text, which is the plain value for a
                            // constant cell.
                            if (string.IsNullOrEmpty(col.XPath.Value) && (col.DataBodyRange.Cells[1, 1] as Range).Value2 != null)
                            {
                                presetValues.Add(col.Name, (col.DataBodyRange.Cells[1, 1] as Range).Formula.ToString());
                            }
                        }

                        report.Cleared = "1";

                        if (table.AutoFilter != null)
                        {
                            int i = 0;

                            // One saved entry per item of Filters, in collection order, so index i
                            // lines up with the i-th filter.
                            report.ExcelFilters = new ExcelFilter[table.AutoFilter.Filters.Count];

                            foreach (Filter filter in table.AutoFilter.Filters)
                            {
                                report.ExcelFilters[i] = new ExcelFilter();

                                // Reading a criterion can throw. Each failed read is stored as
                                // Type.Missing, so the remaining filters are still saved.
                                try
                                {
                                    report.ExcelFilters[i].Criteria1 = filter.Criteria1;
                                }
                                catch
                                {
                                    report.ExcelFilters[i].Criteria1 = Type.Missing;
                                }
                                try
                                {
                                    report.ExcelFilters[i].Criteria2 = filter.Criteria2;
                                }
                                catch
                                {
                                    report.ExcelFilters[i].Criteria2 = Type.Missing;
                                }
                                try
                                {
                                    report.ExcelFilters[i].Operator = filter.Operator;

                                    // Top/bottom 10 and dynamic operators are stored as xlAnd
                                    // instead of the operator that was read.
                                    if (report.ExcelFilters[i].Operator == XlAutoFilterOperator.xlBottom10Items ||
                                        report.ExcelFilters[i].Operator == XlAutoFilterOperator.xlTop10Items ||
                                        report.ExcelFilters[i].Operator == XlAutoFilterOperator.xlTop10Percent ||
                                        report.ExcelFilters[i].Operator == XlAutoFilterOperator.xlBottom10Percent ||
                                        report.ExcelFilters[i].Operator == XlAutoFilterOperator.xlFilterDynamic)
                                    {
                                        report.ExcelFilters[i].Operator = XlAutoFilterOperator.xlAnd;
                                    }
                                }
                                catch
                                {
                                    // If the operator cannot be read, xlFilterValues is stored.
                                    report.ExcelFilters[i].Operator = XlAutoFilterOperator.xlFilterValues;
                                }

                                i++;
                            }
                        }

                        // Saves the Cleared flag and the filters of every report in the
                        // collection, before any rows are removed.
                        QuickReportServices.UpdateReportQueriesXml(quickReports);
                    }

                    // When Excel rejects the probe in isExcelInteractive, the pending keystrokes
                    // are flushed and ENTER is sent to the active window before the object-model
                    // calls below.
                    if (!ExcelServices.isExcelInteractive(table))
                    {
                        System.Windows.Forms.SendKeys.Flush();
                        System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                    }

                    // Screen updating is off only for the filter reset and the row delete. It is
                    // turned back on right after them, or in the catch if they throw.
                    table.Application.ScreenUpdating = false;
                    // Filters are cleared only after they were copied into the report above, so
                    // the saved state is the one the user had set.
                    if (table.AutoFilter != null)
                    {
                        table.AutoFilter.ShowAllData();
                    }

                    Worksheet activeSheet = table.Range.Worksheet;
                    var rowsCount = table.DataBodyRange.Rows.Count;
                    // These values span the whole data body: data in rows 4 to 9 gives firstRow 4
                    // and rowsCount 6, and rows 4 to 9 are then deleted.
                    var firstRow = (int)(table.DataBodyRange.Rows[1, Type.Missing] as Range).Row;

                    // EntireRow deletes full sheet rows, so anything else on those rows, inside or
                    // outside the table, is removed as well.
                    activeSheet.Range["A" + firstRow, "A" + (firstRow + rowsCount - 1)].EntireRow.Delete(XlDeleteShiftDirection.xlShiftUp);

                    table.Application.ScreenUpdating = true;

                    if (presetValues != null && presetValues.Count > 0)
                    {
                        // Adds an empty data row to receive the saved values.
                        table.ListRows.AddEx(Type.Missing, Type.Missing);

                        // If the table then has two rows, the second is deleted, so one data row
                        // remains for the preset values.
                        if (table.ListRows.Count == 2)
                        {
                            table.ListRows[2].Delete();
                        }

                        foreach (var col in presetValues)
                        {
                            // Assigns the saved text to the column's data body, which is a single
                            // row by now; text starting with '=' is entered by Excel as a formula.
                            table.ListColumns[col.Key].DataBodyRange.Cells.Value2 = col.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Turns screen updating back on, since the failure may have come after it was
                // disabled, and then shows the error in a dialog.
                table.Application.ScreenUpdating = true;
                OfficeDialog.ShowMessage(ex.Message, null, System.Windows.MessageBoxButton.OK, null, null, WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Error, null, false);
            }
        }

        /// <summary>
        /// Determines whether [is excel interactive] [the specified table].
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns>
        ///   <c>true</c> if [is excel interactive] [the specified table]; otherwise, <c>false</c>.
        /// </returns>
        static bool isExcelInteractive(ListObject table)
        {
            try
            {
                // Assigning the property to itself changes nothing. It only tests whether Excel
                // accepts an object-model call at this moment, and a throw is reported as not
                // interactive.
                table.Application.Interactive = table.Application.Interactive;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fills the chart report.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="dataTable">The data table.</param>
        /// <param name="workbook">The workbook.</param>
        /// <param name="resultMessage">The result message.</param>
        /// <returns>A <see cref="bool"/> value indicating whether chart report has been filled.</returns>
        internal static bool FillChartReport(QuickReport report, System.Data.DataTable dataTable, Workbook workbook, ref string resultMessage)
        {
            // Stays true unless the load failed or an exception occurs; a missing table returns
            // false directly.
            bool fillResult = true;

            try
            {
                // The chart source is the first table on the workbook's first sheet.
                Worksheet sheet = workbook.Sheets[1] as Worksheet;

                ListObject chartReportTable = sheet?.ListObjects[1];

                if (chartReportTable == null)
                {
                    // resultMessage collects lines across calls, so each outcome appends one line
                    // and never replaces earlier text.
                    resultMessage += $"Source table not found for chart report {report.ReportName}.\n";

                    return false;
                }

                if (dataTable != null)
                {
                    // Existing data rows are removed before writing; when there is no data body,
                    // the delete is skipped.
                    chartReportTable.DataBodyRange?.Delete(XlDeleteShiftDirection.xlShiftUp);

                    foreach (ListColumn chartColumn in chartReportTable.ListColumns)
                    {
                        // columnIndex is the position of dcol in dataTable.Columns and selects the
                        // value read from each row.
                        int columnIndex = 0;

                        foreach (DataColumn dcol in dataTable.Columns)
                        {
                            // Find Column Name matching with Original Column Name
                            var colName = report.ColumnsData.FirstOrDefault(c => c.OriginalName == dcol.ColumnName);

                            // Get match column from the report
                            if (colName != null && chartColumn.XPath.Value != null && chartColumn.XPath.Value.Substring(chartColumn.XPath.Value.LastIndexOf('/') + 1) == colName.Name)
                            {
                                // A data column fits this chart column when its report entry's
                                // Name equals the last XPath segment, e.g. ".../Amount" and
                                // "Amount". The values are copied into an n x 1 array so the
                                // column is written in one assignment.
                                object[,] values = new object[dataTable.Rows.Count, 1];

                                for (int i = 0; i < dataTable.Rows.Count; i++)
                                {
                                    values[i, 0] = dataTable.Rows[i][columnIndex];
                                }

                                // chartColumn.Range.Row is the header row, so the values start
                                // just below it: with the header at row 1 and 5 rows, rows 2 to 6
                                // are filled.
                                var origin = sheet.Cells[chartColumn.Range.Row + 1, chartColumn.Range.Column];
                                var dest = sheet.Cells[chartColumn.Range.Row + dataTable.Rows.Count, chartColumn.Range.Column];
                                sheet.Range[origin, dest].Value2 = values;

                                // Each chart column takes its data from at most one data column.
                                break;
                            }
                            columnIndex++;
                        }
                    }

                    var start = chartReportTable.Range[1, 1];
                    // The end cell is counted from the sheet's A1, not from the table: 10 rows and
                    // 3 columns give C11, which is the header plus 10 rows when the table starts
                    // at A1.
                    var end = sheet.Cells[dataTable.Rows.Count + 1, dataTable.Columns.Count];
                    chartReportTable.Resize(sheet.Range[start, end]);

                    resultMessage += string.Format(Resources.loadReportsToastDetails_ReportsProcessedNameResult, report.ReportName, dataTable.Rows.Count) + "\n";
                }
                else
                {
                    // A null DataTable with NoDataLoaded set means an empty result and still
                    // counts as filled. Otherwise the run failed and the method returns false.
                    if (report.NoDataLoaded)
                    {
                        WelralinDebug.Instance.WriteLine($"Report {report.ReportName} executed, no data found");
                        resultMessage += string.Format(Resources.loadReportsToastDetails_ReportsProcessedNameResult, report.ReportName, "0") + "\n";
                    }
                    else
                    {
                        WelralinDebug.Instance.WriteLine($"Report {report.ReportName} execution failed");
                        resultMessage += string.Format(Resources.loadReportsToastDetails_ReportsProcessedNameResult, report.ReportName, "0") + "\n";
                        fillResult = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and added to resultMessage with the report name, and the
                // method returns false.
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Bug);
                resultMessage += $"Report {report.ReportName} execution failed: {ex.Message}" + "\n";
                fillResult = false;
            }

            return fillResult;
        }

        /// <summary>
        /// Requires at least one empty row between any two tables on the sheet. Only row spans are
        /// compared, so tables placed side by side on the same rows also fail. A null sheet passes,
        /// and the first conflict found shows a warning and returns false.
        /// </summary>
        internal static bool ValidateTablePositions(Worksheet sheet)
        {
            if (sheet == null)
            {
                return true;
            }

            foreach (ListObject table1 in sheet.ListObjects)
            {
                // Last sheet row of the table: Row 3 with 5 rows gives 7.
                int row1LastRow = table1.Range.Row + table1.Range.Rows.Count - 1;

                foreach (ListObject table2 in sheet.ListObjects)
                {
                    // Tables are told apart by name, so a table is not compared with itself; each
                    // pair is checked in both orders.
                    if (table1.Name != table2.Name)
                    {
                        int row2LastRow = table2.Range.Row + table2.Range.Rows.Count - 1;

                        // The first test catches table2 starting inside table1 or on the row right
                        // after it: for table1 on rows 3 to 7, a start at 8 fails and a start at 9
                        // passes. The second test catches table2 starting at or above table1 and
                        // reaching the row just before it.
                        if ((table2.Range.Row >= table1.Range.Row && table2.Range.Row <= row1LastRow + 1) ||
                            (table2.Range.Row <= table1.Range.Row && row2LastRow >= table1.Range.Row - 1))
                        {
                            OfficeDialog.ShowMessage(Resources.wrnTablePosition, null, System.Windows.MessageBoxButton.OK, null, null, WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Warning, null, false);

                            return false;
                        }
                    }
                }
            }

            return true;
        }
    }
}
