/*
 * A WinForms control that stacks a text box over a grid. The grid binds to a DataView over
 * InputDataTable. Every text change rebuilds the view's RowFilter as a case of LIKE tests on each
 * column, joined by OR. Choosing rows raises OnDataRowSelected with one row, and OnRowSelected
 * with first-column values joined by ";". Escape raises OnClose.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace ZenviVio.Bindings.GUI
{
    /// <summary>
    /// A filter box over a grid of values: typing filters the rows on every column, Enter or a
    /// double-click chooses the current row (with multi-selection, every selected row), Escape closes.
    /// </summary>
    public class SearchableDataPresenter : UserControl
    {
        private DataTable _inputDataTable;

        public event Action<string> OnRowSelected;
        public event Action<DataGridViewRow> OnDataRowSelected;
        public event EventHandler OnClose;

        public TextBox TextInput { get; } = new TextBox { Dock = DockStyle.Top };
        /// <summary>
        /// Added to Controls before the text box, so the docked text box is laid out first at the
        /// top and the grid fills the rest.
        /// </summary>
        public DataGridView DataGridViewObject { get; } = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect
        };

        /// <summary>The value the target cell holds; chosen values are added to it with multi-selection.</summary>
        public string TextInCell { get; set; }

        public bool HasMultiSelection
        {
            get => DataGridViewObject.MultiSelect;
            set => DataGridViewObject.MultiSelect = value;
        }

        public bool DroppedDown
        {
            get => DataGridViewObject.Visible;
            set => DataGridViewObject.Visible = value;
        }

        public DataTable InputDataTable
        {
            get => _inputDataTable;
            set
            {
                _inputDataTable = value;
                // A new view is created for each table, and null clears the grid. ApplyFilter then
                // applies the current text to the new data.
                DataGridViewObject.DataSource = value == null ? null : new DataView(value);
                ApplyFilter();
            }
        }

        public override string Text
        {
            get => TextInput.Text;
            set => TextInput.Text = value;
        }

        public SearchableDataPresenter()
        {
            Controls.Add(DataGridViewObject);
            Controls.Add(TextInput);
            TextInput.TextChanged += (s, e) => ApplyFilter();
            TextInput.KeyDown += OnKeyDown;
            DataGridViewObject.KeyDown += OnKeyDown;
            // Double-clicks on the header row, whose index is -1, are ignored.
            DataGridViewObject.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) SelectCurrent(); };
        }

        private void ApplyFilter()
        {
            if (!(DataGridViewObject.DataSource is DataView view))
                return;
            // A single quote is doubled for the string literal, and [, * and % are bracketed so
            // they match literally in LIKE. For example, "50%" becomes "50[%]".
            string text = TextInput.Text.Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]");
            // Empty text clears the filter. Otherwise each column is converted to text, so for
            // columns A and B and the text "ab" the filter reads CONVERT([A], 'System.String')
            // LIKE '%ab%' OR the same test on [B].
            view.RowFilter = text.Length == 0 ? string.Empty : string.Join(" OR ",
                _inputDataTable.Columns.Cast<DataColumn>().Select(c => $"CONVERT([{c.ColumnName}], 'System.String') LIKE '%{text}%'"));
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Marked handled so the text box or grid does not also act on the key.
                e.Handled = true;
                SelectCurrent();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                OnClose?.Invoke(this, EventArgs.Empty);
            }
        }

        private void SelectCurrent()
        {
            // Selected rows are taken in reversed order. If none is selected, the current row is
            // used; with neither, nothing is raised.
            var rows = DataGridViewObject.SelectedRows.Cast<DataGridViewRow>().Reverse().ToList();
            if (rows.Count == 0 && DataGridViewObject.CurrentRow != null)
                rows.Add(DataGridViewObject.CurrentRow);
            if (rows.Count == 0)
                return;
            OnDataRowSelected?.Invoke(rows[0]);
            // Only the first cell of each row is used. A null value becomes an empty string.
            var values = rows.Select(r => Convert.ToString(r.Cells[0].Value));
            // With multi-selection, the cell's existing text is kept in front: TextInCell "A" and
            // rows X and Y give "A;X;Y".
            if (HasMultiSelection && !string.IsNullOrWhiteSpace(TextInCell))
                values = new[] { TextInCell }.Concat(values);
            OnRowSelected?.Invoke(string.Join(";", values));
        }
    }
}
