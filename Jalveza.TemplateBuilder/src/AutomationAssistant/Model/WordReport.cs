/*
 * Holds the data used to fill Word tables with a grid query's result. In FillDocument, a
 * WordReport gets the report's id, its Welvoro flag and its data. It also gets the first table of
 * each content control whose title equals that id and that contains a table. The report is then
 * passed to WordServices.FillWordReport. WordColumn and its nested types describe a column's title
 * and its header and body formatting, with every formatting value nullable.
 */
using System.Collections.Generic;
using System.Data;
using Microsoft.Office.Interop.Word;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model
{
    /// <summary>A grid query's result and the Word tables (under content controls titled with ReportId) it fills.</summary>
    public class WordReport
    {
        public string ReportId { get; set; }
        /// <summary>
        /// Set from the report's IsWelvoroReport() when the WordReport is built.
        /// </summary>
        public bool IsWelvoro { get; set; }
        public DataTable ReportData { get; set; }
        /// <summary>
        /// Getter-only and created empty, so callers add tables with AddRange rather than replacing
        /// the list, and it is never null on a new instance.
        /// </summary>
        public List<Table> Tables { get; } = new List<Table>();
    }

    /// <summary>A column of a regular report table: its title and the header and body formatting read from the template.</summary>
    public class WordColumn
    {
        public string Title { get; set; }
        public RangeProperties Header { get; set; }
        public RangeProperties Column { get; set; }

        public class RangeProperties
        {
            /// <summary>
            /// Created with the instance, so a new RangeProperties always has a Font to fill.
            /// </summary>
            public Font RangeFont { get; set; } = new Font();

            public class Font
            {
                /// <summary>
                /// Kept as int rather than bool because Word's interop Font exposes these flags as
                /// int values.
                /// </summary>
                public int? Bold { get; set; }
                public WdColor? Color { get; set; }
                public int? Italic { get; set; }
                public string FontFamily { get; set; }
                public float? Size { get; set; }
                public int? StrikeThrough { get; set; }
                public WdUnderline? Underline { get; set; }
                public WdColor? UnderlineColor { get; set; }
                public WdParagraphAlignment? Alignment { get; set; }
                public int? AllCaps { get; set; }
                public WdAnimation? Animation { get; set; }
                public int? DoubleStrikeThrough { get; set; }
                public int? Emboss { get; set; }
                public WdEmphasisMark? EmphasisMark { get; set; }
                public int? Engrave { get; set; }
                public int? Hidden { get; set; }
                public int? Outline { get; set; }
                public int? Scaling { get; set; }
                public int? Shadow { get; set; }
                public int? SmallCaps { get; set; }
                public int? Subscript { get; set; }
                public int? Superscript { get; set; }
            }

            public class Shading
            {
                public WdColor? BackColor { get; set; }
                public WdColor? ForeColor { get; set; }
                public WdTextureIndex? Texture { get; set; }
            }
        }
    }

    /// <summary>A column of a Welvoro report table, matched by its upper-case title.</summary>
    public class WordColumnWelvoro
    {
        public string Title { get; set; }
    }
}
