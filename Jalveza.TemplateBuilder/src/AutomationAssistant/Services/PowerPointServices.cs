/*
 * Fills and checks PowerPoint tables that carry quick report data. A table belongs to a report
 * when its shape is named "ADDOTABLE" and its table Title equals the report's ReportId; both
 * methods visit every such table on every slide. FillReport grows the table to fit the rows and
 * writes each data column under the header cell whose text equals that column's display name in
 * the report. It also turns HTML links into clickable hyperlinks. TableAndReportColumnsMatch
 * compares those header texts with the report's column names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using JaltaRix;
using Microsoft.Office.Interop.PowerPoint;

using Table = Microsoft.Office.Interop.PowerPoint.Table;
using Welralin.Fnd.Base;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services
{
  /// <summary>
  /// Microsoft PowerPoint services
  /// </summary>
  internal class PowerPointServices
  {
    /// <summary>
    /// Fills the report.
    /// </summary>
    /// <param name="report">The report.</param>
    /// <param name="dataTable">The data table.</param>
    /// <param name="presentation">The presentation.</param>
    internal static void FillReport(QuickReport report, DataTable dataTable, Presentation presentation)
    {
      foreach (Slide slide in presentation.Slides)
      {
        foreach (Shape shape in slide.Shapes)
        {
          if (shape.HasTable == Microsoft.Office.Core.MsoTriState.msoTrue && shape.Name == "ADDOTABLE" && shape.Table.Title == report.ReportId)
          {
            Table table = shape.Table;

            // Row 1 is the header, so the table needs data rows + 1 rows: 5 data rows in a 2-row
            // table add 4 rows. A table that is already large enough gets no new rows, and none
            // are removed.
            int rowsToAdd = dataTable.Rows.Count - table.Rows.Count + 1;

            for (int i = 0; i < rowsToAdd; i++)
            {
              table.Rows.Add();
            }

            foreach (Column c in table.Columns)
            {
              foreach (DataColumn dcol in dataTable.Columns)
              {
                var header = report.ColumnsData.FirstOrDefault(x => x.OriginalName == dcol.ColumnName);

                // The header match goes through the report: the data column's OriginalName selects
                // the report column, whose Name must equal the text of this column's first cell.
                if (header != null && c.Cells[1].Shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue && c.Cells[1].Shape.TextFrame2.TextRange.Text == header.Name)
                {
                  for (int i = 0; i < dataTable.Rows.Count; i++)
                  {
                    var cellText = dataTable.Rows[i][dcol].ToString();

                    // Text holding an HTML anchor is split by ExtractLinks. The cell shows the
                    // "keywords" entry, or the url when that entry is empty, and a click opens the
                    // url.
                    if (cellText.Contains("<a href"))
                    {
                      Dictionary<string, string> matches = ZenviVio.DB.DBHelper.ExtractLinks(cellText);

                      if (matches.Count > 0)
                      {
                        // Cells are 1-based and cell 1 is the header, so data row i goes into cell
                        // i + 2.
                        c.Cells[i + 2].Shape.TextFrame.TextRange.Text = !string.IsNullOrEmpty(matches["keywords"]) ? matches["keywords"] : matches["url"];
                        c.Cells[i + 2].Shape.TextFrame.TextRange.ActionSettings[PpMouseActivation.ppMouseClick].Hyperlink.Address = !string.IsNullOrEmpty(matches["url"]) ? matches["url"] : string.Empty;
                      }
                      else
                      {
                        c.Cells[i + 2].Shape.TextFrame.TextRange.Text = cellText;
                      }
                    }
                    else
                    {
                      c.Cells[i + 2].Shape.TextFrame.TextRange.Text = cellText;
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    internal static bool TableAndReportColumnsMatch(QuickReport report, Presentation presentation)
    {
      try
      {
        foreach (Slide slide in presentation.Slides)
        {
          foreach (Shape shape in slide.Shapes)
          {
            if (shape.HasTable == Microsoft.Office.Core.MsoTriState.msoTrue && shape.Name == "ADDOTABLE" && shape.Table.Title == report.ReportId)
            {
              Table table = shape.Table;

              // A column count mismatch fails at once. Otherwise header texts and report names are
              // compared as sorted lists, so their order does not matter.
              if (table.Columns.Count == report.ColumnsData.Count)
              {
                List<string> loadedColumnsName = (from c in (table.Columns).Cast<Column>() select c.Cells[1].Shape.TextFrame.TextRange.Text).ToList();
                List<string> reportColumns = (from c in report.ColumnsData select c.Name).ToList();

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
          }
        }

        // Also true when no table matches the report, and after an exception, which is only
        // logged.
        return true;
      }
      catch (Exception ex)
      {
        WelralinDebug.Instance.WriteLine("TableAndReportColumnsMatch: " + ex.Message, WELRALINTraceStatus.Bug);
        return true;
      }
    }
  }
}
