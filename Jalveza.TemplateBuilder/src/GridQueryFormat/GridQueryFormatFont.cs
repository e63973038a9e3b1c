/*
 * Turns each <font …>…</font> span in a Word table cell into its inner text, coloured from the
 * tag's color attribute. Passes repeat until no span remains, and other attributes are ignored. A
 * color value is resolved first as a WdColor name, then as a known colour name, then as a hex RGB
 * string.
 */
using System;
using System.Drawing;
using Microsoft.Office.Interop.Word;

namespace Jalveza.TemplateBuilder.GUI.GridQueryFormat
{
    internal class GridQueryFormatFont : IGridQueryFormat
    {
        public void FormatRange(Cell cell)
        {
            while (ApplyFormat(cell.Range)) { }
        }

        private bool ApplyFormat(Range range)
        {
            var start = range.Text.IndexOf("<font", System.StringComparison.InvariantCultureIgnoreCase);
            var endAction = start >= 0 ? range.Text.IndexOf(">", start, System.StringComparison.InvariantCultureIgnoreCase) : -1;
            var end = start >= 0 ? range.Text.IndexOf("</font>", endAction, System.StringComparison.InvariantCultureIgnoreCase) : -1;
            if (end >= 0)
            {
                // Example: "<font color=red>x</font>" gives start 0, endAction 15, end 17; the tag
                // text is " color=red", and the range spans 24 characters and becomes "x".
                var uFormatTag = range.Text.Substring(start + 5, endAction - start - 5);

                range.Start = range.Start + start;
                range.End = range.Start + (end - start) + 7;
                range.Text = range.Text.Substring(endAction - start + 1, end - endAction - 1); //Remove the tags
                // Splitting on spaces and '=' turns "color=red" into the pair "color", "red";
                // quotes around a value are trimmed before the colour lookup.
                var parts = uFormatTag.Split(new[] {' ', '='}, System.StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < parts.Length; i++)
                {
                    if (parts[i].ToLower() == "color")
                    {
                        // Steps to the value after the color key; a trailing key with no value is
                        // skipped.
                        i++;
                        if (i < parts.Length)
                        {
                            range.Font.Color = ConvertToWordColor(parts[i].Trim('"', '\''));
                        }
                    }
                }
            }
            return end >= 0;
        }

        private WdColor ConvertToWordColor(string text)
        {
            WdColor color;
            if (!Enum.TryParse(text, true, out color))
            {
                var knownColor = Color.FromName(text);
                if (knownColor.IsKnownColor)
                {
                    // Word colours put blue in the high byte: red (255,0,0) becomes 255, and hex
                    // 00FF00 becomes 65280.
                    color = (WdColor)(knownColor.R + 256 * knownColor.G + 65536 * knownColor.B);
                }
                else
                {
                    var otherColor = ColorTranslator.FromHtml("#" + text);
                    color = (WdColor)(otherColor.R + 256 * otherColor.G + 65536 * otherColor.B);
                }
            }
            return color;
        }
    }
}
