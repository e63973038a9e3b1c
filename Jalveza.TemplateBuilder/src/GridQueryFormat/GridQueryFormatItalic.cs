/*
 * Turns each <i>…</i> pair in a Word table cell into italic inner text, matching
 * case-insensitively. It repeats until no closing tag follows an opening one.
 */
using Microsoft.Office.Interop.Word;

namespace Jalveza.TemplateBuilder.GUI.GridQueryFormat
{
    internal class GridQueryFormatItalic : IGridQueryFormat
    {
        public void FormatRange(Cell cell)
        {
            // Each pass reads cell.Range again, so the search covers the whole cell after the
            // previous pair's tags were removed.
            while (ApplyFormat(cell.Range)) { }
        }

        private bool ApplyFormat(Range range)
        {
            var start = range.Text.IndexOf("<i>", System.StringComparison.InvariantCultureIgnoreCase);
            var end = start >= 0 ? range.Text.IndexOf("</i>", start, System.StringComparison.InvariantCultureIgnoreCase) : -1;
            if (end >= 0)
            {
                range.Start = range.Start + start;
                range.End = range.Start + (end - start) + 4; //4 = </i>
                range.Text = range.Text.Substring(3, (end - start) - 3); //Remove the <i> and </i> as well as returning the text
                range.Italic = 1;
            }
            return end >= 0;
        }
    }
}
