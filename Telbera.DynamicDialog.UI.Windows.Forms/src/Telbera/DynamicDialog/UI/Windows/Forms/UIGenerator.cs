/*
 * Turns a dynamic dialog model into a fixed-size form by placing the top-level items in an outer
 * table by their Column. A group becomes a bordered or plain box of label and control rows, and a
 * bare control becomes a one-row table. Every control built is registered in the returned
 * GeneratedUI as a DynamicMapping, in creation order. Generated controls that raise OnChange call
 * ui.ValidateAll with their own key. Excluded groups and controls get no mapping, and a block left
 * with no rows is dropped without taking a cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telbera.DynamicDialog.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Controls;
using Telbera.DynamicDialog.UI.Windows.Forms.Converters;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using WindowsFormsUIs.Controls;
using DialogSizeType = Telbera.DynamicDialog.Models.SizeType;
using SizeType = System.Windows.Forms.SizeType;

namespace Telbera.DynamicDialog.UI.Windows.Forms
{
    /// <summary>
    /// Builds the form of a dynamic dialog: one table cell per group (or top-level control) in the
    /// group's Column, and inside it a label and a generated control per row, ordered by Sequence.
    /// Every control's OnChange validates the whole dialog with the control's key as the caller.
    /// </summary>
    public class UIGenerator : IUIGenerator<GeneratedUI>
    {
        private readonly UIControlConverter _converter = new UIControlConverter();

        public GeneratedUI Generate(DynamicDialog.Models.DynamicDialog dynamicDialog, IList<int> excludeGroupsList = null, IList<string> excludeControlsList = null)
        {
            var ui = new GeneratedUI { OwnerDynamicDialog = dynamicDialog, DynamicMappings = new List<DynamicMapping>() };
            // Only groups are filtered by excludeGroupsList; bare controls always pass here and
            // are excluded later by key in CreateTable.
            var items = (dynamicDialog.Controls ?? new List<UIControlBase>())
                .Where(i => !(i is UIGroup group) || excludeGroupsList == null || !excludeGroupsList.Contains(group.Id)).ToList();

            var layout = new DoubleBufferedTableLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            // Makes enough columns for both the declared styles and the highest Column used. For
            // example, one style and items in columns 0 and 2 give Math.Max(1, 3) = 3, and no
            // items give at least 1.
            layout.ColumnCount = Math.Max(dynamicDialog.ColumnStyles?.Count ?? 0, items.Select(ColumnOf).DefaultIfEmpty(0).Max() + 1);
            foreach (var style in dynamicDialog.ColumnStyles ?? new List<DialogColumnStyle>())
            {
                layout.ColumnStyles.Add(new ColumnStyle(Convert(style.SizeType), style.SizeValue));
            }
            foreach (var style in dynamicDialog.RowStyles ?? new List<DialogRowStyle>())
            {
                layout.RowStyles.Add(new RowStyle(Convert(style.SizeType), style.SizeValue));
            }

            // Holds the next free row per column, so items stack downward in their column in list
            // order; TryGetValue leaves row at 0 for a column not seen yet.
            var nextRow = new Dictionary<int, int>();
            foreach (var item in items)
            {
                var group = item as UIGroup;
                Control block = group != null
                    ? CreateGroup(ui, group, excludeControlsList)
                    : CreateTable(ui, new List<UIControl> { (UIControl)item }, excludeControlsList);
                // A block whose controls were all excluded is skipped before it takes a row.
                if (block == null)
                {
                    continue;
                }

                int column = ColumnOf(item);
                nextRow.TryGetValue(column, out int row);
                layout.Controls.Add(block, column, row);
                nextRow[column] = row + 1;
                if (group != null && group.ColumnSpan > 1)
                {
                    // A span of 1 or less leaves the block in its single column.
                    layout.SetColumnSpan(block, group.ColumnSpan);
                }
            }

            var form = new WelralinForm
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
            };
            form.Controls.Add(layout);
            ui.WelralinForm = form;
            ui.GenerationCompleted = true;
            return ui;
        }

        private static int ColumnOf(UIControlBase item)
        {
            return item is UIGroup group ? group.Column : ((UIControl)item).Column;
        }

        private static SizeType Convert(DialogSizeType sizeType)
        {
            // Percents maps to Percent; any other size type falls back to AutoSize.
            return sizeType == DialogSizeType.Absolute ? SizeType.Absolute
                : sizeType == DialogSizeType.Percents ? SizeType.Percent : SizeType.AutoSize;
        }

        private Control CreateGroup(GeneratedUI ui, UIGroup group, IList<string> excludeControlsList)
        {
            Control table = CreateTable(ui, group.Controls ?? new List<UIControl>(), excludeControlsList);
            if (table == null)
            {
                return null;
            }

            // A borderless group gets a plain Panel, so its Label is not shown; otherwise the
            // Label becomes the GroupBox caption.
            Control box = group.Borderless ? (Control)new Panel() : new GroupBox { Text = group.Label };
            box.AutoSize = true;
            box.Dock = DockStyle.Fill;
            box.Controls.Add(table);
            return box;
        }

        /// <summary>
        /// Returns null when every control is excluded.
        /// </summary>
        private Control CreateTable(GeneratedUI ui, IList<UIControl> controls, IList<string> excludeControlsList)
        {
            // Column 0 sizes to the widest label and column 1 takes all remaining width for the
            // controls.
            var table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            // OrderBy is stable, so controls with equal Sequence keep their list order.
            foreach (UIControl metadata in controls.OrderBy(c => c.Sequence))
            {
                if (excludeControlsList != null && excludeControlsList.Contains(metadata.Key))
                {
                    continue;
                }

                Control label = _converter.GetLabelControl(metadata);
                Control control = _converter.ConvertType(metadata);
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Left;
                // Center maps to no anchor, which centres the control in its cell; anything but
                // Right or Center anchors left.
                control.Anchor = metadata.Alignment == Alignment.Right ? AnchorStyles.Right
                    : metadata.Alignment == Alignment.Center ? AnchorStyles.None : AnchorStyles.Left;
                // Label and control are shown or hidden together.
                label.Visible = control.Visible = metadata.Visibility == Visibility.Visible;
                if (control is TextBox textBox && metadata.Length > 0)
                {
                    textBox.MaxLength = metadata.Length;
                }

                // RowCount starts at 0 and serves as the index of the next row before it is
                // incremented, so each control lands one row below the previous one.
                table.Controls.Add(label, 0, table.RowCount);
                table.Controls.Add(control, 1, table.RowCount);
                table.RowCount++;

                string key = metadata.Key;
                ui.DynamicMappings.Add(new DynamicMapping(key, new ControlHolder(key, label, control), metadata));
                if (control is IGeneratedControl generatedControl)
                {
                    // key is a fresh local on each pass, so every handler validates with its own
                    // control's key as the caller.
                    generatedControl.OnChange += mapping => ui.ValidateAll(key);
                }
            }

            // RowCount stays 0 only when every control was excluded or the list was empty.
            return table.RowCount == 0 ? null : table;
        }
    }
}
