/*
 * Replaces each <b>…</b> pair in a Word table cell with its inner text set bold. Tags match
 * case-insensitively, and one pair is handled per pass until none is left.
 */
using Microsoft.Office.Interop.Word;

namespace Jalveza.TemplateBuilder.GUI.GridQueryFormat
{
    internal class GridQueryFormatBold : IGridQueryFormat
    {
        public void FormatRange(Cell cell)
        {
            while (ApplyFormat(cell.Range)) { }
        }

        private bool ApplyFormat(Range range)
        {
            var start = range.Text.IndexOf("<b>", System.StringComparison.InvariantCultureIgnoreCase);
            var end = start >= 0 ? range.Text.IndexOf("</b>", start, System.StringComparison.InvariantCultureIgnoreCase) : -1;
            if (end >= 0)
            {
                // Example: cell text "ab<b>cd</b>" gives start 2, end 7; the range covers the 9
                // characters "<b>cd</b>" and is rewritten to "cd".
                range.Start = range.Start + start;
                range.End = range.Start + (end - start) + 4; //4 = </b>
                //Set range to bold
                range.Text = range.Text.Substring(3, (end - start) - 3); //Remove the <b> and </b> as well as returning the text
                range.Bold = 1;
            }
            return end >= 0;
        }
    }
}
