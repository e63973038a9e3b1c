/*
 * Manages the mail-merge fields of a Word document and turns fields bound to collection-valued
 * properties into real Word tables. ExpandTableFields replaces each such MERGEFIELD with a
 * bookmarked two-row table whose header cells carry per-column bookmarks. RenderTableFields later
 * finds those tables again only by parsing bookmark names, so the naming scheme built in one must
 * match the regexes in the other. While results are previewed, rendering fills the body rows from
 * the current record's nested records; otherwise it shrinks each table back to a header plus one
 * blank row. Per-property caches of the last rendered record index and preview state let repeated
 * calls skip tables that are already up to date.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using JaltaRix.Welvoro.Api;
using JaltaRix.Welvoro.Api.Events;
using JaltaRix.Welvoro.Annotations;
using JaltaRix.Welvoro.Impl.Events;
using JaltaRix.Helpers.Assertions;
using JaltaRix.Helpers.Reflection;
using JaltaRix.Helpers.Strings;
using JaltaRix.Helpers.Functional;
using JaltaRix.Helpers.Office;
using Microsoft.Office.Interop.Word;

namespace JaltaRix.Welvoro.Impl
{
    public partial class MergeFields : IMergeFields
    {
        public Merge Merge { get; private set; }
        IMerge IMergeFields.Merge { get { return this.Merge; } }

        /// <summary>
        /// These resolve through Merge on every access, so they always follow the document the
        /// owning Merge currently holds.
        /// </summary>
        private Application app { get { return ad.Application; } }
        private Document ad { get { return Merge.Document; } }
        private MailMerge mm { get { return ad.MailMerge; } }
        public MailMergeFields Native { get { return mm.Fields; } }

        private MergeDataSource ds { get { return Merge.DataSource; } }
        private MergeNavigator nav { get { return Merge.Navigator; } }

        /// <summary>
        /// Re-entrancy guards: each is set while its method runs, so a call made while that method
        /// is already running returns at once.
        /// </summary>
        private bool _expandingTableFields = false;
        private bool _renderingTableFields = false;
        /// <summary>
        /// Keyed by table property, these hold the record index and preview flag from that table's
        /// last render; RenderTableFields compares against them to decide whether the table is
        /// stale.
        /// </summary>
        private Dictionary<PropertyInfo, int?> _lastRenderedIndices = new Dictionary<PropertyInfo, int?>();
        private Dictionary<PropertyInfo, bool?> _lastRenderedPreviews = new Dictionary<PropertyInfo, bool?>();

        IEnumerator IEnumerable.GetEnumerator() { return this.GetEnumerator(); }
        public IEnumerator<IMergeField> GetEnumerator()
        {
            // A new MergeField wrapper is built for every native field on each enumeration, so
            // wrappers are not shared between enumerations.
            return (from MailMergeField mmf in mm.Fields select (IMergeField)new MergeField(this, mmf)).GetEnumerator();
        }

        public IMergeFields Add(Range range, string name)
        {
            // The name must match some schema property's display name with spaces turned into
            // underscores, ignoring case: a property shown as "Due Date" accepts "due_date".
            AssertionHelper.AssertTrue(schema.Any(pi => string.Compare(MergeMetadataRegistry.MergeDisplayName(pi).Replace(" ", "_"), name, true) == 0));
            mm.Fields.Add(range, name);
            return this;
        }

        public IMergeFields Delete(IMergeField field)
        {
            field.Delete();
            return this;
        }

        private ReadOnlyCollection<PropertyInfo> schema { get { return ds.Schema; } }
        private void ExpandTableFields()
        {
            // The finally below clears the flag even if a Word call throws, so a failed expansion
            // does not block later ones.
            if (_expandingTableFields) { return; }

            try
            {
                _expandingTableFields = true;
                // Materialised before any field is deleted, so the deletions below do not disturb
                // the list and index i stays aligned with p.
                var table_fields = this.Where(f => MergeMetadataRegistry.IsTableMergeProperty(f.Schema)).ToReadOnly();
                table_fields.Select(f => f.Schema).ForEach((p, i) =>
                {
                    object _unit = WdGoToItem.wdGoToField; object _direction = WdGoToDirection.wdGoToFirst; object _count = 1;
                    object _name = "MERGEFIELD " + MergeMetadataRegistry.MergeDisplayName(p).Replace(" ", "_");
                    // Finds the first MERGEFIELD of this name; the bookmark below is placed on
                    // that range.
                    var fieldRange = ad.GoTo(ref _unit, ref _direction, ref _count, ref _name);
                    // The four-character suffix keeps bookmark names distinct when the same
                    // property is expanded more than once; hyphens become underscores because Word
                    // bookmark names allow only letters, digits and underscores. Example:
                    // "mf-Items-tbl-3f9a" becomes "mf_Items_tbl_3f9a".
                    var f_id = Guid.NewGuid().ToString().Slice(0, 4);
                    var tbl_name = string.Format("mf-{0}-tbl-{1}", MergeMetadataRegistry.MergeFieldName(p), f_id);
                    tbl_name = tbl_name.Replace("-", "_");
                    object _selection = fieldRange;
                    var bml = ad.Bookmarks.Add(tbl_name, ref _selection);
                    // The MERGEFIELD is deleted after the bookmark is placed, so the bookmark
                    // marks where the table goes.
                    table_fields[i].Delete();
                    var nested_schema = MergeMetadataRegistry.MergeSchema(p.PropertyType.GetEnumerableElement());
                    // This return only leaves the lambda: a property whose element type has no
                    // merge schema keeps its bookmark but gets no table, and the loop moves on.
                    if (nested_schema == null) { return; }
                    object _missing = Type.Missing;
                    // Two rows: row 1 is the header with column bookmarks, and row 2 is the body
                    // row that RenderTableFields grows, fills or clears.
                    var tbl = ad.Tables.Add(bml.Range, 2, nested_schema.Count(), ref _missing, ref _missing);
                    tbl.Rows.First.Cells.Shading.BackgroundPatternColorIndex = WdColorIndex.wdGray25;
                    tbl.Rows.First.Range.Bold = 1;
                    tbl.Rows.First.Range.Paragraphs.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    tbl.Borders.Enable = 1;
                    nested_schema.ForEach((p_nested, j) =>
                    {
                        // Column bookmarks follow "mf_{table}_col_{column}_{suffix}", the shape
                        // RenderTableFields parses to map each header cell back to a nested
                        // property.
                        var nested_name = string.Format("mf-{0}-col-{1}-{2}", MergeMetadataRegistry.MergeFieldName(p), MergeMetadataRegistry.MergeFieldName(p_nested), f_id);
                        nested_name = nested_name.Replace("-", "_");
                        object cell_range = tbl.Cell(1, j + 1).Range;
                        var nested_bml = ad.Bookmarks.Add(nested_name, ref cell_range);
                        nested_bml.Range.InsertAfter(MergeMetadataRegistry.MergeDisplayName(p_nested));
                    });
                }
                );
                // Renders at once, so newly built tables show the current record when results are
                // previewed.
                RenderTableFields();
            }
            finally { _expandingTableFields = false; }
        }

        private void ExpandTableFieldsOnSelectionChange(Selection sel)
        {
            this.ExpandTableFields();
        }

        private void RenderTableFields()
        {
            this.RenderTableFields(false);
        }

        public void RenderTableFields(bool forced)
        {
            if (_renderingTableFields) { return; }

            try
            {
                _renderingTableFields = true;
                foreach (Bookmark bml in ad.Bookmarks)
                {
                    var curr = Merge.Navigator.Current;
                    var isPreviewing = Merge.IsPreviewingResults;
                    // Only table bookmarks yield a property name here; bookmarks not named in the
                    // table shape give null and are skipped.
                    var s_tbl_prop = (bml.Name).Extract("^mf_(?<tbl_prop>.*)_tbl_.*$");
                    if (s_tbl_prop != null)
                    {
                        var tbl_prop = schema.SingleOrDefault2(p => MergeMetadataRegistry.MergeFieldName(p) == s_tbl_prop);
                        if (tbl_prop == null) { continue; }
                        // A table is re-rendered when forced, when the preview state changed since
                        // its last render, or (next line) when the current record changed.
                        var dirty = forced || isPreviewing != _lastRenderedPreviews.GetOrDefault(tbl_prop);
                        try
                        {
                            if ((curr != _lastRenderedIndices.GetOrDefault(tbl_prop)) || dirty)
                            {
                                // The rows come from the navigator's current record; a missing
                                // table list or a bookmark range without exactly one Word table
                                // skips the property.
                                var tbl = ds.Nth(nav.Current).Tables[tbl_prop];
                                if (tbl == null) { continue; }

                                var tbl_type = tbl_prop.PropertyType.GetEnumerableElement();
                                var nested_schema = MergeMetadataRegistry.MergeSchema(tbl_type);
                                if (nested_schema == null) { continue; }

                                var wdTbl = bml.Range.Tables.Cast<Table>().SingleOrDefault2();
                                if (wdTbl == null) { continue; }

                                if (isPreviewing)
                                {
                                    // Builds a map from column index to nested property by
                                    // finding, in each header cell, the one non-table bookmark
                                    // lying in exactly that cell; a column with no such bookmark
                                    // maps to null and renders empty.
                                    var map = new Dictionary<int, PropertyInfo>();
                                    wdTbl.Columns.Cast<Column>().ForEach((col, i) =>
                                    {
                                        var col_cell = wdTbl.Cell(1, i + 1);
                                        var col_bml = col_cell.Range.Bookmarks.Cast<Bookmark>().SingleOrDefault2(wb_bml =>
                                        {
                                            var wb_tbl_prop = (wb_bml.Name).Extract("^mf_(?<tbl_prop>.*)_tbl_.*$");
                                            if (wb_tbl_prop != null) { return false; }
                                            var wb_bml_cell = wb_bml.Range.Cells.Cast<Cell>().ToReadOnly().SingleOrDefault2();
                                            if (wb_bml_cell == null) { return false; }
                                            return wb_bml_cell.RowIndex == col_cell.RowIndex && wb_bml_cell.ColumnIndex == col_cell.ColumnIndex;
                                        });
                                        var s_col_prop = (col_bml == null) ? null : (col_bml.Name).Extract("^mf_.*_col_(?<col_prop>.*)_.*$");
                                        var col_prop = nested_schema.SingleOrDefault2(p => MergeMetadataRegistry.MergeFieldName(p) == s_col_prop);
                                        map.Add(col.Index, col_prop);
                                    });

                                    object _missing = Type.Missing;
                                    // lastRow is the count of body rows, since row 1 is the
                                    // header. Rows are added toward the record count, and trailing
                                    // rows are deleted but never below one body row (Math.Max(tgt,
                                    // 1)), so a record with no nested rows keeps a single row,
                                    // which the next line blanks.
                                    var lastRow = wdTbl.Rows.Count - 1;
                                    var tgt = tbl.Count();
                                    lastRow.UpTo(tgt - 1).ForEach(_ => wdTbl.Rows.Add(ref _missing));
                                    lastRow.DownTo(Math.Max(tgt, 1) + 1).ForEach(_ => wdTbl.Rows.Last.Delete());
                                    if (tgt == 0) { wdTbl.Columns.Cast<Column>().ForEach((col, j) => { wdTbl.Cell(2, j + 1).Range.Text = string.Empty; }); }
                                    // Record i goes to table row i + 2 because row 1 is the
                                    // header; a column mapped to null gets null text.
                                    tbl.ForEach((r, i) =>
                                    {
                                        wdTbl.Columns.Cast<Column>().ForEach((col, j) =>
                                        {
                                            var col_prop = map[col.Index];
                                            var val = (col_prop == null) ? null : r.Fields[col_prop];
                                            wdTbl.Cell(i + 2, j + 1).Range.Text = val;
                                        });
                                    });
                                }
                                else
                                {
                                    // Outside preview the table is cut back to the header and one
                                    // body row, and that row is blanked, matching the shape
                                    // ExpandTableFields creates.
                                    3.UpTo(wdTbl.Rows.Count).ForEach(_ => wdTbl.Rows.Last.Delete());
                                    wdTbl.Columns.Cast<Column>().ForEach((col, i) => { wdTbl.Rows.Last.Cells[i + 1].Range.Text = string.Empty; });
                                }
                            }
                        }
                        finally
                        {
                            // Runs even on the continue paths above, so a skipped table is still
                            // marked as rendered for this record and preview state and is not
                            // retried until one of them changes.
                            _lastRenderedIndices[tbl_prop] = curr;
                            _lastRenderedPreviews[tbl_prop] = isPreviewing;
                        }
                    }
                }
            }
            finally
            {
                _renderingTableFields = false;
            }
        }

        private void RenderTableFieldsOnPreviewChange(bool old, bool @new)
        {
            RenderTableFields();
        }

        private void RenderTableFieldsOnRecordChange(int old, int @new)
        {
            RenderTableFields();
        }
    }
}
