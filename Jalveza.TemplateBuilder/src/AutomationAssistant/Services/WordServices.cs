/*
 * Fills Word tables that sit inside content controls titled with a report's id, then turns text
 * left in their cells into Word objects: hyperlinks from anchor markup, pictures from binary
 * fields, and pictures loaded for numeric media item ids. FillWordReport is the entry point: it
 * pairs each table with a content control and passes both to FillWordTable, which unlocks them,
 * calls the Welvoro or regular fill and re-locks when Welralin_LockBlocks is true. Most helpers
 * read document custom properties afresh on each call and share the static HeightValue and
 * _applicationObject. RemoveBlankPages is a separate public step that rewrites manual page breaks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using Microsoft.Office.Interop.Word;
using Welralin.Fnd.Office;
using Welralin.Fnd.Base;
using System.Data;
using JaltaRix;
using System.IO;
using JaltaRix.Helpers.Functional;
using System.Drawing;
using System.Drawing.Imaging;
using Font = Microsoft.Office.Interop.Word.Font;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services
{
    internal partial class WordServices
    {
        #region Variables

        /// <summary>
        /// Last picture height read from the Welralin_Height document property; AdjustHeight writes
        /// it and the picture sizing code reads it just after calling AdjustHeight in the same
        /// condition.
        /// </summary>
        public static float HeightValue;
        /// <summary>
        /// Application API handle shared by the property readers; most of them reassign it from
        /// Globals before use, but IgnoreHeightForItemIdColumn reads it as last set by another
        /// method.
        /// </summary>
        private static JaltaRix.ApplicationAPI.IApplicationApi _applicationObject;

        #endregion

        #region Methods

        /// <summary>
        /// Returns through errorMessage an empty string on success or the exception's message on
        /// failure, after logging it; either way the report's data table is disposed and its table
        /// list cleared, so a WordReport can be filled only once.
        /// </summary>
        internal static void FillWordReport(WordReport wordReport, out string errorMessage)
        {
            try
            {

                int index = 0;
                // The row count test does not depend on the table, so an empty ReportData skips
                // every table; ToList takes a snapshot before any table is filled.
                foreach (Table table in wordReport.Tables.Where(t => t != null && wordReport.ReportData.Rows.Count != 0).ToList())
                {
                    // When more than one content control carries the report id, tables are paired
                    // with those controls in order: the index-th table on this path gets the
                    // index-th matching control, and index only advances here, so more such tables
                    // than controls throws and ends the loop through the catch.
                    if (table.Parent is Document docContainingTable && docContainingTable.ContentControls.Cast<ContentControl>().Where(cc => cc.Title == wordReport.ReportId).ToList().Count > 1)
                    {
                        ContentControl ccOuter = docContainingTable.ContentControls.Cast<ContentControl>()
                            .Where(cc => cc.Title == wordReport.ReportId).ToList()[index];
                        FillWordTable(wordReport, table, ccOuter);
                        index++;
                    }
                    else
                    {
                        // A single match or none: the first matching control, or null, which
                        // FillWordTable accepts. A table whose parent is not a Document makes this
                        // cast throw.
                        ContentControl ccOuter = ((Document)table.Parent).ContentControls.Cast<ContentControl>().FirstOrDefault(cc => cc.Title == wordReport.ReportId);
                        FillWordTable(wordReport, table, ccOuter);
                    }
                }
                errorMessage = String.Empty;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                WelralinDebug.Instance.WriteLine($"{ex.Message}\n{ex.StackTrace}");
            }
            finally
            {
                // Runs after a failure too, so tables left unfilled after an exception are dropped
                // together with the data.
                wordReport.ReportData.Dispose();
                wordReport.Tables.Clear();
            }
        }

        /// <summary>
        /// Order matters: the outer control and the first-row controls must be unlocked before the
        /// fill writes into them, and only the outer control is locked again, and only when
        /// Welralin_LockBlocks parses as true.
        /// </summary>
        private static void FillWordTable(WordReport wordReport, Table table, ContentControl ccOuter)
        {
            // Refreshes the shared handle so that later property readers in this fill see the
            // current application.
            _applicationObject = Globals.Instance.ApplicationApi;
            // A missing or non-boolean Welralin_LockBlocks value parses as false, so blocks are
            // then left unlocked.
            bool.TryParse(
                new WelralinDocument(_applicationObject.Application()).GetCustomProperty(
                    _applicationObject.CurrentDocument(), "Welralin_LockBlocks"), out bool lockBlocks);

            //Unlock cc
            if (ccOuter != null)
            {
                // Both flags are cleared: one allows the control to be deleted, the other allows
                // its contents to be edited.
                ccOuter.LockContentControl = false;
                ccOuter.LockContents = false;
            }

            // After this call the first-row controls stay unlocked; nothing in this method locks
            // them again.
            LockTableContentControls(table, false);

            if (wordReport.IsWelvoro)
                FillWordTableWelvoro(wordReport, table, lockBlocks);
            else
                FillWordTableRegular(wordReport, table, lockBlocks);

            //Lock cc
            if (lockBlocks && ccOuter != null)
            {
                ccOuter.LockContentControl = true;
                ccOuter.LockContents = true;
            }
        }

        /// <summary>
        /// Sets both lock flags on the first content control of each cell in the table's first row;
        /// cells without a control are skipped, and further controls in the same cell are left as
        /// they are.
        /// </summary>
        private static void LockTableContentControls(Table table, bool toLock)
        {
            try
            {
                // Word collections are 1-based, so Rows[1] is the first row; ToList collects the
                // controls before any of them is changed.
                if (table != null && table.Rows.Count > 0)
                    foreach (ContentControl cc in
                        table.Rows[1].Cells.Cast<Cell>().Where(cell => cell.Range.ContentControls.Count > 0)
                            .Select(cell => cell.Range.ContentControls[1]).ToList())
                    {
                        cc.LockContentControl = toLock;
                        cc.LockContents = toLock;
                    }
            }
            catch (Exception ex)
            {
                // A failure is only logged, so some controls may already be changed and the fill
                // still goes on.
                WelralinDebug.Instance.WriteLine($"Locking content controls failed. Reason:\n{ex.Message}", WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Compares the first table in range against the report's columns by header text, ignoring
        /// order: headers "B","A" against report columns "A","B" match, while a different column
        /// count fails at once. It returns true when range is null or holds no table, and also when
        /// an exception occurs, so only a found mismatch yields false.
        /// </summary>
        internal static bool TableAndReportColumnsMatch(QuickReport report, Range range)
        {
            try
            {
                if (range != null && range.Tables.Count > 0)
                {
                    Table table = range.Tables[1];
                    if (table.Columns.Count == report.ColumnsData.Count)
                    {
                        // Cells[1] of each column is its first-row cell; Word ends cell text with
                        // a paragraph mark and an end-of-cell mark, which are trimmed so only the
                        // header text is compared.
                        List<string> tableCols = table.Columns.Cast<Column>().Select(c => c.Cells[1].Range.Text.TrimEnd('\r', '\a')).ToList();
                        List<string> reportCols = report.ColumnsData.Select(c => c.Name).ToList();

                        // Sorting both lists makes the comparison independent of column order, but
                        // duplicates still count: "A","A" does not match "A","B".
                        tableCols.Sort();
                        reportCols.Sort();

                        if (!tableCols.SequenceEqual(reportCols))
                        {
                            WelralinDebug.Instance.WriteLine(
                                $"Loaded columns differ from report's columns.\nPossibly, report has been changed.",
                                WELRALINTraceStatus.Warning);

                            return false;
                        }
                    }
                    else
                    {
                        // Reached when the column counts differ; logs the same warning as a name
                        // mismatch.
                        WelralinDebug.Instance.WriteLine(
                            $"Loaded columns differ from report's columns.\nPossibly, report has been changed.",
                            WELRALINTraceStatus.Warning);

                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine($"TableAndReportColumnsMatch: {ex.Message}", WELRALINTraceStatus.Error);
                // A failed check is treated as a match, so the caller continues with the existing
                // table.
                return true;
            }

            return true;
        }

        /// <summary>
        /// Applies the column's stored formatting to the application's current Selection, not to
        /// range; range only supplies the Application, so the selection must already be where the
        /// text will go. Only properties that have a value are written, and the rest keep Word's
        /// current setting.
        /// </summary>
        private static void SetColumnProperties(WordColumn wordColumn, Range range)
        {
            if (wordColumn.Column == null) return;

            Application application = range.Application;
            // Formatting the Selection affects the text typed there next, which is why the
            // selection's Font and ParagraphFormat are used instead of the range's.
            Selection currentSelection = application.Selection;
            Font font = currentSelection.Font;
            ParagraphFormat textParagraph = currentSelection.ParagraphFormat;

            // Each nullable setting is applied only when it has a value, so a default
            // WordColumn.Column changes nothing.
            if (wordColumn.Column.RangeFont.Size.HasValue)
                font.Size = wordColumn.Column.RangeFont.Size.Value;

            if (wordColumn.Column.RangeFont.Color.HasValue)
                font.Color = wordColumn.Column.RangeFont.Color.Value;

            if (!string.IsNullOrEmpty(wordColumn.Column.RangeFont.FontFamily))
                font.Name = wordColumn.Column.RangeFont.FontFamily;

            if (wordColumn.Column.RangeFont.Italic.HasValue)
                font.Italic = wordColumn.Column.RangeFont.Italic.Value;

            if (wordColumn.Column.RangeFont.StrikeThrough.HasValue)
                font.StrikeThrough = wordColumn.Column.RangeFont.StrikeThrough.Value;

            if (wordColumn.Column.RangeFont.Underline.HasValue)
                font.Underline = wordColumn.Column.RangeFont.Underline.Value;

            if (wordColumn.Column.RangeFont.UnderlineColor.HasValue)
                font.UnderlineColor = wordColumn.Column.RangeFont.UnderlineColor.Value;

            if (wordColumn.Column.RangeFont.Alignment.HasValue)
                textParagraph.Alignment = wordColumn.Column.RangeFont.Alignment.Value;

            if (wordColumn.Column.RangeFont.Bold.HasValue)
                font.Bold = wordColumn.Column.RangeFont.Bold.Value;

            if (wordColumn.Column.RangeFont.AllCaps.HasValue)
                font.AllCaps = wordColumn.Column.RangeFont.AllCaps.Value;

            if (wordColumn.Column.RangeFont.Animation.HasValue)
                font.Animation = wordColumn.Column.RangeFont.Animation.Value;

            if (wordColumn.Column.RangeFont.DoubleStrikeThrough.HasValue)
                font.DoubleStrikeThrough = wordColumn.Column.RangeFont.DoubleStrikeThrough.Value;

            if (wordColumn.Column.RangeFont.Emboss.HasValue)
                font.Emboss = wordColumn.Column.RangeFont.Emboss.Value;

            if (wordColumn.Column.RangeFont.EmphasisMark.HasValue)
                font.EmphasisMark = wordColumn.Column.RangeFont.EmphasisMark.Value;

            if (wordColumn.Column.RangeFont.Engrave.HasValue)
                font.Engrave = wordColumn.Column.RangeFont.Engrave.Value;

            if (wordColumn.Column.RangeFont.Hidden.HasValue)
                font.Hidden = wordColumn.Column.RangeFont.Hidden.Value;

            if (wordColumn.Column.RangeFont.Outline.HasValue)
                font.Outline = wordColumn.Column.RangeFont.Outline.Value;

            if (wordColumn.Column.RangeFont.Scaling.HasValue)
                font.Scaling = wordColumn.Column.RangeFont.Scaling.Value;

            if (wordColumn.Column.RangeFont.Shadow.HasValue)
                font.Shadow = wordColumn.Column.RangeFont.Shadow.Value;

            if (wordColumn.Column.RangeFont.SmallCaps.HasValue)
                font.SmallCaps = wordColumn.Column.RangeFont.SmallCaps.Value;

            if (wordColumn.Column.RangeFont.Subscript.HasValue)
                font.Subscript = wordColumn.Column.RangeFont.Subscript.Value;

            if (wordColumn.Column.RangeFont.Superscript.HasValue)
                font.Superscript = wordColumn.Column.RangeFont.Superscript.Value;

            // The font and paragraph wrappers are fully released, while the selection and
            // application are released once; none of the four may be used through these variables
            // after this point.
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(textParagraph);
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(font);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(currentSelection);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(application);
        }

        /// <summary>
        /// Maps each position in cols to the index of the data column with the same title, or -1
        /// when none matches. Example: if cols[0] matches data column 2 and cols[1] matches
        /// nothing, the result is {0: 2, 1: -1}.
        /// </summary>
        private static Dictionary<int, int> GetColumnIndices(DataTable dataTable, List<WordColumn> cols)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();

            for (int colIndex = 0; colIndex < cols.Count; colIndex++)
            {
                int searchedIndex = -1;
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    // Both sides are upper-cased, so the match ignores case; the data column name
                    // is escaped by Globals.EscapeXmlKey and single quotes are trimmed from its
                    // ends before comparing. The first matching data column wins.
                    if (Globals.EscapeXmlKey(dataTable.Columns[i].ColumnName.ToUpper()).Trim('\'') == cols[colIndex].Title.ToUpper())
                    {
                        searchedIndex = i;
                        break;
                    }
                }
                // Keys are 0 to cols.Count - 1 in order, so Add cannot meet a duplicate key.
                result.Add(colIndex, searchedIndex);
            }
            return result;
        }

        /// <summary>
        /// Writes the header formatting straight onto the given cell range, unlike
        /// SetColumnProperties, which works through the Selection. Does nothing when the column has
        /// no header settings.
        /// </summary>
        private static void SetHeaderProperties(WordColumn wordColumn, Range cell)
        {
            if (wordColumn.Header == null) return;

            Font font = cell.Font;
            ParagraphFormat textParagraph = cell.ParagraphFormat;

            if (wordColumn.Header.RangeFont.Size != null)
                font.Size = (float)wordColumn.Header.RangeFont.Size;

            // Colour is only written when it differs from the cell's current colour; the other
            // properties are written whenever they are set.
            if (wordColumn.Header.RangeFont.Color != null && wordColumn.Header.RangeFont.Color != font.Color)
                font.Color = (WdColor)wordColumn.Header.RangeFont.Color;

            if (wordColumn.Header.RangeFont.Bold != null)
                font.Bold = (int)wordColumn.Header.RangeFont.Bold;

            if (wordColumn.Header.RangeFont.Italic != null)
                font.Italic = (int)wordColumn.Header.RangeFont.Italic;

            if (!string.IsNullOrEmpty(wordColumn.Header.RangeFont.FontFamily))
                font.Name = wordColumn.Header.RangeFont.FontFamily;

            if (wordColumn.Header.RangeFont.StrikeThrough != null)
                font.StrikeThrough = (int)wordColumn.Header.RangeFont.StrikeThrough;

            if (wordColumn.Header.RangeFont.Underline != null)
                font.Underline = (WdUnderline)wordColumn.Header.RangeFont.Underline;

            if (wordColumn.Header.RangeFont.UnderlineColor != null)
                font.UnderlineColor = (WdColor)wordColumn.Header.RangeFont.UnderlineColor;

            if (wordColumn.Header.RangeFont.Alignment != null)
                textParagraph.Alignment = (WdParagraphAlignment)wordColumn.Header.RangeFont.Alignment;

            if (wordColumn.Header.RangeFont.AllCaps != null)
                font.AllCaps = (int)wordColumn.Header.RangeFont.AllCaps;

            if (wordColumn.Header.RangeFont.Animation != null)
                font.Animation = (WdAnimation)wordColumn.Header.RangeFont.Animation;

            if (wordColumn.Header.RangeFont.DoubleStrikeThrough != null)
                font.DoubleStrikeThrough = (int)wordColumn.Header.RangeFont.DoubleStrikeThrough;

            if (wordColumn.Header.RangeFont.Emboss != null)
                font.Emboss = (int)wordColumn.Header.RangeFont.Emboss;

            if (wordColumn.Header.RangeFont.EmphasisMark != null)
                font.EmphasisMark = (WdEmphasisMark)wordColumn.Header.RangeFont.EmphasisMark;

            if (wordColumn.Header.RangeFont.Engrave != null)
                font.Engrave = (int)wordColumn.Header.RangeFont.Engrave;

            if (wordColumn.Header.RangeFont.Hidden != null)
                font.Hidden = (int)wordColumn.Header.RangeFont.Hidden;

            if (wordColumn.Header.RangeFont.Outline != null)
                font.Outline = (int)wordColumn.Header.RangeFont.Outline;

            if (wordColumn.Header.RangeFont.Scaling != null)
                font.Scaling = (int)wordColumn.Header.RangeFont.Scaling;

            if (wordColumn.Header.RangeFont.Shadow != null)
                font.Shadow = (int)wordColumn.Header.RangeFont.Shadow;

            if (wordColumn.Header.RangeFont.SmallCaps != null)
                font.SmallCaps = (int)wordColumn.Header.RangeFont.SmallCaps;

            if (wordColumn.Header.RangeFont.Subscript != null)
                font.Subscript = (int)wordColumn.Header.RangeFont.Subscript;

            if (wordColumn.Header.RangeFont.Superscript != null)
                font.Superscript = (int)wordColumn.Header.RangeFont.Superscript;

            // Releases the wrappers taken from cell; cell itself stays with the caller.
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(textParagraph);
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(font);
        }

        /// <summary>
        /// Reads the background colour, foreground colour and texture of the index-th (1-based)
        /// cell of column c; any failure, such as a missing cell, yields a Shading with default
        /// values instead of an exception.
        /// </summary>
        private static WordColumn.RangeProperties.Shading FillRangeShading(Column c, int index, Style style = null)
        {
            try
            {
                return new WordColumn.RangeProperties.Shading
                {
                    BackColor = c.Cells[index].Shading.BackgroundPatternColor,
                    ForeColor = c.Cells[index].Shading.ForegroundPatternColor,
                    Texture = c.Cells[index].Shading.Texture
                };
            }
            catch
            {
                return new WordColumn.RangeProperties.Shading();
            }
        }

        /// <summary>
        /// Takes a snapshot of the font settings and paragraph alignment of the index-th (1-based)
        /// cell of column c. There is no catch here, so a missing cell throws to the caller.
        /// </summary>
        private static WordColumn.RangeProperties.Font FillRangeFont(Column c, int index)
        {
            return new WordColumn.RangeProperties.Font()
            {
                Bold = c.Cells[index].Range.Font.Bold,
                Color = c.Cells[index].Range.Font.Color,
                Italic = c.Cells[index].Range.Font.Italic,
                FontFamily = c.Cells[index].Range.Font.Name,
                Size = c.Cells[index].Range.Font.Size,
                StrikeThrough = c.Cells[index].Range.Font.StrikeThrough,
                Underline = c.Cells[index].Range.Font.Underline,
                UnderlineColor = c.Cells[index].Range.Font.UnderlineColor,
                Alignment = c.Cells[index].Range.ParagraphFormat.Alignment,
                AllCaps = c.Cells[index].Range.Font.AllCaps,
                Animation = c.Cells[index].Range.Font.Animation,
                DoubleStrikeThrough = c.Cells[index].Range.Font.DoubleStrikeThrough,
                Emboss = c.Cells[index].Range.Font.Emboss,
                EmphasisMark = c.Cells[index].Range.Font.EmphasisMark,
                Engrave = c.Cells[index].Range.Font.Engrave,
                Hidden = c.Cells[index].Range.Font.Hidden,
                Outline = c.Cells[index].Range.Font.Outline,
                Scaling = c.Cells[index].Range.Font.Scaling,
                Shadow = c.Cells[index].Range.Font.Shadow,
                SmallCaps = c.Cells[index].Range.Font.SmallCaps,
                Subscript = c.Cells[index].Range.Font.Subscript,
                Superscript = c.Cells[index].Range.Font.Superscript,
            };
        }

        /// <summary>
        /// Same mapping as GetColumnIndices, but only the data column name is upper-cased; Title is
        /// compared as given, so a Title in lower or mixed case does not match and gets -1.
        /// </summary>
        private static Dictionary<int, int> GetColumnIndicesWelvoro(DataTable dataTable, List<WordColumnWelvoro> cols)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();

            for (int colIndex = 0; colIndex < cols.Count; colIndex++)
            {
                int searchedIndex = -1;
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    if (Globals.EscapeXmlKey(dataTable.Columns[i].ColumnName.ToUpper()).Trim('\'') == cols[colIndex].Title)
                    {
                        searchedIndex = i;
                        break;
                    }
                }
                result.Add(colIndex, searchedIndex);
            }
            return result;
        }

        /// <summary>
        /// Returns the style of the index-th (1-based) cell of column c.
        /// </summary>
        private static Style FillRangeProperties(Column c, int index)
        {
            Cell firstCell = c.Cells[index];
            Range firstRange = firstCell.Range;
            Style style = (Style)firstRange.Style;

            // Only the cell and range wrappers are released; the returned style belongs to the
            // caller.
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(firstRange);
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(firstCell);

            return style;
        }

        /// <summary>
        /// Runs the three conversions in a fixed order: hyperlinks when any data field contains
        /// anchor markup, pictures from binary fields when any field is a byte array, and pictures
        /// from media item ids when HandleMediaItemIdColumn finds such a column.
        /// </summary>
        private static void MapNonTextElementsIfExist(WordReport wordReport, Table nTable, List<int> listIndexCoulumns)
        {
            if (HandleHyperlinks(wordReport))
                MapHyperLinks(nTable);

            if (HandleMediaBinaryData(wordReport))
            {
                MapMediaBinaryElements(wordReport, nTable, listIndexCoulumns);
            }

            // The column index comes from HandleMediaItemIdColumn through its out argument and is
            // used on nTable.Columns.
            if (HandleMediaItemIdColumn(nTable, out int mediaItemIdIndex))
            {
                ReplaceMediaItemsIdWithPictures(nTable.Columns[mediaItemIdIndex]);
            }
        }

        /// <summary>
        /// For each cell of the column, reads semicolon-separated ids, loads the media item of each
        /// numeric id and, when at least one loaded item has image data, clears the cell and
        /// inserts the pictures in id order.
        /// </summary>
        private static void ReplaceMediaItemsIdWithPictures(Column itemsIdColumn)
        {
            foreach (Cell itemCell in itemsIdColumn.Cells.Cast<Cell>())
            {
                // Cells whose text contains ITEM_ID are left unchanged, as are cells with no text.
                if (!string.IsNullOrEmpty(itemCell.Range.Text) && !itemCell.Range.Text.Trim('\r', '\a').Contains("ITEM_ID"))
                {
                    // Word's end-of-cell marks are trimmed first; RemoveEmptyEntries drops empty
                    // parts, so "12;;15;" gives the ids 12 and 15.
                    string[] itemIds = itemCell.Range.Text.Trim('\r', '\a').Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    Dictionary<string, MediaLibraryItem> imagesDical = new Dictionary<string, MediaLibraryItem>();
                    foreach (string id in itemIds)
                    {
                        // Ids that are not integers are skipped and never reach the dictionary, so
                        // they disappear when the cell is cleared later.
                        if (int.TryParse(id, out int _))
                        {
                            DataAccess dataAccess = new DataAccess();
                            MediaLibraryItem value = dataAccess.GetMediaLibraryItem(DataAccess.MediaSource.ItemID, id);

                            // Because of short-circuit order, AdjustHeight runs only when the item
                            // is found and height is not ignored, and it reloads HeightValue
                            // before the HeightValue > 0 test reads it.
                            if (value != null && !IgnoreHeightForItemIdColumn() && AdjustHeight() && HeightValue > 0)
                            {
                                // Example: ScaledWidth 400, ScaledHeight 200, cell width 150 and
                                // HeightValue 60 give ratio 2, width 150 and height 75; as 400 >
                                // 150, ScaledWidth becomes 150 and ScaledHeight becomes 60.
                                double ratio = (double)value.ScaledWidth / (double)value.ScaledHeight;
                                int width = Convert.ToInt32(itemCell.Width);
                                int height = Convert.ToInt32(itemCell.Width / ratio);

                                if (value.ScaledWidth > width)
                                {
                                    value.ScaledWidth = width;
                                    height = Convert.ToInt32(HeightValue);
                                    width = Convert.ToInt32(height * ratio);
                                }
                                value.ScaledHeight = height;
                            }

                            // A null item is stored too, so its id is written back as text later;
                            // the same id twice in one cell makes Add throw.
                            imagesDical.Add(id, value);
                        }
                    }

                    // Without at least one item that has image data, the cell keeps its original
                    // id text.
                    if (imagesDical.Values.Any(m => m != null && m.BlobSize > 0))
                    {
                        // The cell is cleared once, before any picture is inserted.
                        itemCell.Range.Text = String.Empty;
                        int camp = 1;
                        foreach (var mediaItem in imagesDical)
                        {
                            if (mediaItem.Value != null)
                            {
                                Image image = mediaItem.Value.GetImage();
                                if (image != null)
                                {
                                    string fileName = mediaItem.Value.GetTempFileName();
                                    image.Save(fileName);
                                    // Welralin_Media_Br chooses the layout: each picture in its
                                    // own paragraph, or all pictures straight into the cell range.
                                    if (AddBreakAfterMediaItem())
                                    {
                                        if (camp == 1)
                                        {
                                            // The first picture goes into the cell's existing
                                            // first paragraph, and later ones go into paragraphs
                                            // added with Paragraphs.Add.
                                            Paragraph para1 = itemCell.Range.Paragraphs[1];

                                            InlineShape picture = para1.Range.InlineShapes.AddPicture(fileName);

                                            // Example: a 300 x 200 picture in a 150-wide cell with
                                            // HeightValue 60 has ratio 1.5, becomes 150 x 100,
                                            // then, as 100 >= 60, 90 x 60.
                                            float ratio = picture.Width / picture.Height;
                                            if (RemoveCellPadding())
                                            {
                                                itemCell.LeftPadding = 0;
                                                itemCell.RightPadding = 0;
                                            }

                                            if (picture.Width > itemCell.Width)
                                            {
                                                picture.Width = itemCell.Width;
                                                picture.Height = itemCell.Width / ratio;
                                            }

                                            // The ratio from before any resizing keeps the aspect;
                                            // the height cap applies only when
                                            // Welralin_Media_Item_Id_Ignore_Height is not true and
                                            // Welralin_Height is a positive integer.
                                            if (!IgnoreHeightForItemIdColumn() && AdjustHeight() && picture.Height >= HeightValue)
                                            {
                                                float width = HeightValue * ratio;
                                                picture.Height = HeightValue;
                                                picture.Width = width;
                                            }
                                            // Adds a line break after the picture so the next
                                            // picture starts on a new line.
                                            para1.Range.InsertAfter("\r\n");
                                        }
                                        else
                                        {
                                            // Pictures after the first get a new paragraph each;
                                            // camp counts pictures in this layout only.
                                            Paragraph para = itemCell.Range.Paragraphs.Add();

                                            InlineShape picture = para.Range.InlineShapes.AddPicture(fileName);

                                            float ratio = picture.Width / picture.Height;
                                            if (RemoveCellPadding())
                                            {
                                                itemCell.LeftPadding = 0;
                                                itemCell.RightPadding = 0;
                                            }

                                            if (picture.Width > itemCell.Width)
                                            {
                                                picture.Width = itemCell.Width;
                                                picture.Height = itemCell.Width / ratio;
                                            }

                                            if (!IgnoreHeightForItemIdColumn() && AdjustHeight() && picture.Height >= HeightValue)
                                            {
                                                float width = HeightValue * ratio;
                                                picture.Height = HeightValue;
                                                picture.Width = width;
                                            }
                                            para.Range.InsertAfter("\r\n");
                                        }
                                        camp++;
                                    }
                                    else
                                    {
                                        // Without breaks, each picture is added to the cell's
                                        // range and sized by the same rules as in the other
                                        // branches.
                                        InlineShape picture = itemCell.Range.InlineShapes.AddPicture(fileName);
                                        float ratio = picture.Width / picture.Height;
                                        if (RemoveCellPadding())
                                        {
                                            itemCell.LeftPadding = 0;
                                            itemCell.RightPadding = 0;
                                        }

                                        if (picture.Width > itemCell.Width)
                                        {
                                            picture.Width = itemCell.Width;
                                            picture.Height = itemCell.Width / ratio;
                                        }

                                        if (!IgnoreHeightForItemIdColumn() && AdjustHeight() && picture.Height >= HeightValue)
                                        {
                                            float width = HeightValue * ratio;
                                            picture.Height = HeightValue;
                                            picture.Width = width;
                                        }
                                    }
                                    // The temporary file is only needed while Word inserts the
                                    // picture and is deleted right after.
                                    File.Delete(fileName);
                                }
                            }
                            else
                            {
                                // Setting the cell text replaces everything already in the cell,
                                // pictures included, with the id of the item that was not found.
                                itemCell.Range.Text = mediaItem.Key;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns every cell containing anchor markup into a hyperlink that covers the whole cell.
        /// The url and keywords come from ZenviVio.DB.DBHelper.ExtractLinks; a non-empty dictionary
        /// without one of these keys makes the indexer throw.
        /// </summary>
        private static void MapHyperLinks(Table nTable)
        {
            foreach (Cell nCell in nTable.Range.Cells.Cast<Cell>())
            {
                if (nCell.Range.Text.Contains("<a href"))
                {
                    Dictionary<string, string> hrefDictionary = ZenviVio.DB.DBHelper.ExtractLinks(nCell.Range.Text);
                    if (hrefDictionary.Count > 0)
                    {
                        // A null or empty url becomes an empty address.
                        object url = !string.IsNullOrEmpty(hrefDictionary["url"]) ? hrefDictionary["url"] : string.Empty;
                        object keywords = !string.IsNullOrEmpty(hrefDictionary["keywords"]) ? hrefDictionary["keywords"] : hrefDictionary["url"];
                        // The fifth argument is the text to display: keywords when set, otherwise
                        // the url itself; the other optional arguments are left out with
                        // Type.Missing.
                        nCell.Range.Hyperlinks.Add(nCell.Range, ref url, Type.Missing, Type.Missing, ref keywords, Type.Missing);
                    }
                }
            }
        }

        /// <summary>
        /// True when any field of any row, in its string form, contains anchor markup; an empty
        /// table gives false.
        /// </summary>
        private static bool HandleHyperlinks(WordReport wordReport)
        {
            return wordReport.ReportData.Rows.Cast<DataRow>().SelectMany(row => row.ItemArray).Any(item => item.ToString().Contains("<a href"));
        }

        private static bool HandleMediaBinaryData(WordReport wordReport)
        {
            // True when any field holds a byte array, found by its runtime type name.
            return wordReport.ReportData.Rows.Cast<DataRow>().SelectMany(row => row.ItemArray, (row, item) => item.GetType().Name).Any(dataType => dataType == "Byte[]");
        }

        /// <summary>
        /// Reads Welralin_Media as a boolean; a missing, empty or non-boolean value gives false.
        /// Parsing ignores case, so "True" and "true" both give true.
        /// </summary>
        private static bool ReplaceMediaItemIdWithPicture()
        {
            _applicationObject = Globals.Instance.ApplicationApi;
            string property = new WelralinDocument(_applicationObject.Application()).GetCustomProperty(_applicationObject.CurrentDocument(), "Welralin_Media");
            if (property != null && !string.IsNullOrEmpty(property) && bool.TryParse(property, out bool result))
            {
                return result;
            }
            return false;
        }

        /// <summary>
        /// Reads Welralin_Media_Br on every call, so a change to the document property takes effect
        /// at the next picture; anything that is not a boolean gives false.
        /// </summary>
        private static bool AddBreakAfterMediaItem()
        {
            _applicationObject = Globals.Instance.ApplicationApi;
            string property = new WelralinDocument(_applicationObject.Application()).GetCustomProperty(_applicationObject.CurrentDocument(), "Welralin_Media_Br");
            if (property != null && !string.IsNullOrEmpty(property) && bool.TryParse(property, out bool result))
            {
                return result;
            }
            return false;
        }

        /// <summary>
        /// Reads Welralin_Media_Remove_Cell_Padding on every call; when true, each cell that
        /// receives a picture loses its left and right padding.
        /// </summary>
        private static bool RemoveCellPadding()
        {
            _applicationObject = Globals.Instance.ApplicationApi;
            string property = new WelralinDocument(_applicationObject.Application()).GetCustomProperty(_applicationObject.CurrentDocument(), "Welralin_Media_Remove_Cell_Padding");
            if (property != null && !string.IsNullOrEmpty(property) && bool.TryParse(property, out bool result))
            {
                return result;
            }
            return false;
        }

        /// <summary>
        /// Has a side effect: it reloads the static HeightValue from Welralin_Height on every call.
        /// It returns false when conversion throws, for example on non-numeric or missing (empty)
        /// text, and when the height is not above 0, so no picture is sized to a zero height.
        /// </summary>
        private static bool AdjustHeight()
        {
            try
            {
                _applicationObject = Globals.Instance.ApplicationApi;
                // A null property converts to 0 and gives false without an exception; when
                // conversion throws, HeightValue keeps its previous value.
                HeightValue = Convert.ToInt32(new WelralinDocument(_applicationObject.Application()).GetCustomProperty(_applicationObject.CurrentDocument(), "Welralin_Height"));
                return HeightValue > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads Welralin_Media_Item_Id_Ignore_Height; when true, the picture-sizing conditions
        /// stop before AdjustHeight, so pictures are only fitted to cell width. It uses
        /// _applicationObject as last assigned elsewhere and does not refresh it.
        /// </summary>
        private static bool IgnoreHeightForItemIdColumn()
        {
            string property = new WelralinDocument(_applicationObject.Application()).GetCustomProperty(_applicationObject.CurrentDocument(), "Welralin_Media_Item_Id_Ignore_Height");
            if (property != null && !string.IsNullOrEmpty(property) && bool.TryParse(property, out bool result))
            {
                return result;
            }
            return false;
        }

        /// <summary>
        /// Puts pictures from binary fields into table cells. Fields are counted row by row, only
        /// in the listed columns, and the columnsCount cells of the first row are skipped, so each
        /// byte array lands in the cell at that position in Word's row-by-row cell order.
        /// </summary>
        private static void MapMediaBinaryElements(WordReport wordReport, Table sourceTable, List<int> listIndexCoulumns)
        {
            Cells cellsCollection = sourceTable.Range.Cells;
            int mediaElementPosition = 0;
            int columnsCount = sourceTable.Columns.Count;
            foreach (DataRow row in wordReport.ReportData.Rows)
            {
                // Pairs each field with its 0-based column index so it can be checked against
                // listIndexCoulumns.
                foreach (var (item, column) in row.ItemArray.Select((value, i) => (value, i)))
                {
                    // Only the items of the listed columns are counted.
                    if (listIndexCoulumns.Contains(column))
                    {
                        mediaElementPosition++;
                        if (item.GetType().Name == "Byte[]")
                        {
                            // Example: with 3 table columns and listed columns 0 and 2, the fields
                            // of a second row are counted as 3 and 4, so a byte array in that
                            // row's column 2 goes to cell 4 + 3 = 7.
                            int position = mediaElementPosition + columnsCount;
                            byte[] binaryData = (byte[])item;

                            int index = 0;
                            foreach (Cell cell in cellsCollection.Cast<Cell>())
                            {
                                index++;
                                if (index == position)
                                {
                                    cell.Range.Text = string.Empty;
                                    MapMediaElement(binaryData, cell);
                                }
                                else
                                {
                                    // Any other cell still showing the text System.Byte[] is also
                                    // cleared and given this item's picture, so no cell with that
                                    // text is left for later items.
                                    if (cell.Range.Text.Contains("System.Byte[]"))
                                    {
                                        cell.Range.Text = string.Empty;
                                        MapMediaElement(binaryData, cell);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a picture made from image bytes into a cell, sized by the same width and height
        /// rules as media item pictures. Null data does nothing; data that is not an image makes
        /// Image.FromStream throw to the caller.
        /// </summary>
        private static void MapMediaElement(byte[] data, Cell mapTo)
        {
            if (data != null)
            {
                // GetTempFileName creates an empty file, which is deleted at once; only its unique
                // name is reused with a new extension.
                var tempFileName = Path.GetTempFileName();
                string mimeType = System.Web.MimeMapping.GetMimeMapping(tempFileName);
                File.Delete(tempFileName);

                // The extension is set again once the image format is known.
                tempFileName = Path.ChangeExtension(tempFileName, "png");

                var ms = new MemoryStream(data);
                ms.Write(data, 0, data.Length);

                ms.Position = 0;
                var imageData = Image.FromStream(ms);
                ImageFormat format = imageData.RawFormat;
                // Only JPEG, PNG and GIF get a file extension matching their format.
                if (ImageFormat.Jpeg.Equals(format))
                {
                    tempFileName = Path.ChangeExtension(tempFileName, "JPEG");
                }
                else if (ImageFormat.Png.Equals(format))
                {
                    tempFileName = Path.ChangeExtension(tempFileName, "PNG");
                }
                else if (ImageFormat.Gif.Equals(format))
                {
                    tempFileName = Path.ChangeExtension(tempFileName, "GIF");
                }
                else
                {
                    // Any other format returns without inserting anything, and the cell, which the
                    // caller has already emptied, stays blank.
                    return;
                }

                // RemovePropertyItem throws when the id is absent, so the property list is checked
                // first.
                if (Array.IndexOf(imageData.PropertyIdList, 274) > -1)
                {
                    imageData.RemovePropertyItem(274);
                }

                imageData.Save(tempFileName);
                InlineShape picture = mapTo.Range.InlineShapes.AddPicture(tempFileName);

                // Width-over-height ratio of the inserted picture, taken before resizing so both
                // resize steps keep its aspect.
                float ratio = picture.Width / picture.Height;
                if (RemoveCellPadding())
                {
                    mapTo.LeftPadding = 0;
                    mapTo.RightPadding = 0;
                }

                if (picture.Width > mapTo.Width)
                {
                    picture.Width = mapTo.Width;
                    picture.Height = mapTo.Width / ratio;
                }

                if (!IgnoreHeightForItemIdColumn() && AdjustHeight() && picture.Height >= HeightValue)
                {
                    float width = HeightValue * ratio;
                    picture.Height = HeightValue;
                    picture.Width = width;
                }
                // Deletes the temporary file after Word has inserted the picture.
                File.Delete(tempFileName);
            }
        }

        /// <summary>
        /// When Welralin_RemoveBlankPages is "true", replaces every manual page break in the
        /// document with two paragraph marks. Returns true only when that replacement ran.
        /// </summary>
        public static bool RemoveBlankPages()
        {
            try
            {
                _applicationObject = Globals.Instance.ApplicationApi;
                string property = new WelralinDocument(_applicationObject.Application()).GetCustomProperty(_applicationObject.CurrentDocument(), "Welralin_RemoveBlankPages");
                // The property value is lower-cased, so "True" and "TRUE" also enable the
                // replacement; a null value throws here and ends in the catch, which returns
                // false.
                if (property.ToLower() == "true")
                {
                    Document document = (Document)Globals.Instance.ApplicationApi.CurrentDocument();
                    object _missing = System.Reflection.Missing.Value;
                    object findText = "^m";
                    object replaceWith = "^p^p";

                    document
                        .Range()
                        .Find
                        .Execute(ref findText, true, true, true, ref _missing, ref _missing, ref _missing, ref _missing, ref _missing, ref replaceWith, WdReplace.wdReplaceAll, ref _missing, ref _missing, ref _missing, ref _missing);
                    return true;
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine($"{Properties.Resources.msgError_RemoveBlankPages}\n{ex.Message}", WELRALINTraceStatus.Error);
                // Any failure is logged with a resource message and reported as false, the same
                // result as when the property is not true.
                return false;
            }

            return false;
        }

        #endregion
    }
}
