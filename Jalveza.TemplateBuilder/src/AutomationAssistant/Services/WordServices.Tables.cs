/*
 * Fills and clears Word tables that show report data. Both fill methods read the column titles
 * from the header row, map them to data columns, and pass the map to FillRows. FillRows reduces
 * the table to the header and the template row, writes one table row per data row, and then maps
 * the non-text elements. The regular variant also records the fonts of the header and template
 * rows and re-applies the header properties once the rows are written. The Welvoro variant
 * uppercases the titles and keeps no fonts.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using Microsoft.Office.Interop.Word;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services
{
    internal partial class WordServices
    {
        // A report table is a header row (column titles) and one template row whose formatting
        // every data row takes; the data rows replace the template row.

        private static void FillWordTableRegular(WordReport wordReport, Table table, bool lockBlocks)
        {
            var cols = table.Columns.Cast<Column>().Select(c => new WordColumn
            {
                Title = c.Cells[1].Range.Text.TrimEnd('\r', '\a'),
                Header = new WordColumn.RangeProperties { RangeFont = FillRangeFont(c, 1) },
                Column = table.Rows.Count > 1 ? new WordColumn.RangeProperties { RangeFont = FillRangeFont(c, 2) } : null
            }).ToList();
            FillRows(wordReport, table, GetColumnIndices(wordReport.ReportData, cols));
            for (int i = 0; i < cols.Count; i++)
                SetHeaderProperties(cols[i], table.Cell(1, i + 1).Range);
        }

        private static void FillWordTableWelvoro(WordReport wordReport, Table table, bool lockBlocks)
        {
            var cols = table.Columns.Cast<Column>().Select(c => new WordColumnWelvoro { Title = c.Cells[1].Range.Text.TrimEnd('\r', '\a').ToUpper() }).ToList();
            FillRows(wordReport, table, GetColumnIndicesWelvoro(wordReport.ReportData, cols));
        }

        /// <summary>
        /// indices maps a zero-based table column to a data column; a negative value marks a title
        /// with no matching column, and that column is skipped.
        /// </summary>
        private static void FillRows(WordReport wordReport, Table table, Dictionary<int, int> indices)
        {
            while (table.Rows.Count > 2) table.Rows[table.Rows.Count].Delete();
            if (table.Rows.Count < 2) table.Rows.Add();
            DataRowCollection rows = wordReport.ReportData.Rows;
            for (int r = 0; r < rows.Count; r++)
            {
                // The first data row fills the template row, and each further row is appended, so
                // 3 data rows fill table rows 2, 3 and 4. With no data rows the template row stays
                // as it was.
                if (r > 0) table.Rows.Add();
                foreach (var pair in indices.Where(p => p.Value >= 0))
                    table.Cell(r + 2, pair.Key + 1).Range.Text = rows[r][pair.Value]?.ToString();
            }
            MapNonTextElementsIfExist(wordReport, table, indices.Values.Where(v => v >= 0).ToList());
        }

        /// <summary>Leaves the header row and one empty template row of the report's table.</summary>
        internal static void ClearWordTableRegular(Document document, ContentControl cc)
        {
            Table table = cc.Range.Tables[1];
            while (table.Rows.Count > 2) table.Rows[table.Rows.Count].Delete();
            // A header-only table has nothing to clear.
            if (table.Rows.Count == 2)
                foreach (Cell cell in table.Rows[2].Cells) cell.Range.Text = string.Empty;
        }

        internal static void ClearWordTableWelvoro(Document document, ContentControl cc) => ClearWordTableRegular(document, cc);

        /// <summary>Finds the column whose header names media item ids (1-based index).</summary>
        private static bool HandleMediaItemIdColumn(Table table, out int index)
        {
            index = 0;
            for (int i = 1; i <= table.Columns.Count; i++)
                if (table.Cell(1, i).Range.Text.TrimEnd('\r', '\a').ToUpper().Contains("ITEM_ID"))
                {
                    index = i;
                    return true;
                }
            return false;
        }
    }
}
