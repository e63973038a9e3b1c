/*
 * Common entry point for formatters that rewrite one Word table cell.
 */
using Microsoft.Office.Interop.Word;

namespace Jalveza.TemplateBuilder.GUI.GridQueryFormat
{
    internal interface IGridQueryFormat
    {
        void FormatRange(Cell cell);
    }
}
