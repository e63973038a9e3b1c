/*
 * Shows a borderless drop-down window over an Excel cell and lets the user pick the cell's value
 * from a list. The list comes either from a worksheet range or from a SQL query whose rows are
 * counted first. When a query gives more rows than Threshold, or none, the window shows a search
 * box instead of the list. Each search wraps the query in a LIKE filter on the value and display
 * columns, counts the rows again and loads them. Key presses on the collapsed button edit the
 * target cell directly and keep InitialValue in step with it. The choice is written back through
 * TargetRange.Value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using JaltaRix.ApplicationAPI;
using ZenviVio.Bindings.BindingObject;
using ZenviVio.DB;
using ZenviVio.DB.DataSet;
using ZenviVio.DB.DBCommand;
using ZenviVio.Properties;
using Microsoft.Office.Interop.Excel;
using JaltaRix;
using Application = Microsoft.Office.Interop.Excel.Application;
using DataSet = ZenviVio.DB.DataSet.DataSet;
using DataTable = System.Data.DataTable;
using Form = System.Windows.Forms.Form;
using Point = System.Drawing.Point;

namespace ZenviVio.Bindings.GUI
{
    [ComVisible(false)]
    public class LovDialog : Form
    {
        /// <summary>
        /// Which panel the expanded window shows: the search box (RedefineSearch) or the list
        /// (SelectLov).
        /// </summary>
        public enum DialogState
        {
            RedefineSearch,
            SelectLov,
            Loading,
            Unknown
        }

        /// <summary>
        /// Whether the drop-down is open; OnDropDownStateChanged accepts only Expanded, Collapsed
        /// and Unknown.
        /// </summary>
        public enum DropDownState
        {
            Expanded,
            Collapsed,
            Loading,
            Unknown
        }

        /// <summary>
        /// Largest row count that is still listed directly; with 150, a query giving 151 rows
        /// switches to RedefineSearch.
        /// </summary>
        private int _threshold = 150;
        /// <summary>
        /// True until the first character is typed; the first key typed while collapsed replaces
        /// the existing cell text instead of appending to it.
        /// </summary>
        private bool _isFirstOccurence = true;
        /// <summary>
        /// Starts as Loading so InitializeData runs its count check for the query constructor; the
        /// range constructor sets SelectLov at once.
        /// </summary>
        private DialogState _state = DialogState.Loading;
        private DropDownState _viewState = DropDownState.Loading;
        private bool dataSourceIsRange;
        private const int EXPANDED_SELECT_LOV_WIDTH = 325;
        private const int EXPANDED_SELECT_LOV_HEIGHT = 255;
        private const int EXPANDED_REDEFINE_SEARCH_WIDTH = 325;
        private const int EXPANDED_REDEFINE_SEARCH_HEIGHT = 65;
        private string _initialValue;
        /// <summary>
        /// Set while InitializeData triggers the first full search, so OnExecuteRedefinedSearch
        /// skips its recount and does not call InitializeData back; it is cleared after each
        /// search.
        /// </summary>
        private bool _isFromInitializeData = false;
        /// <summary>
        /// Guards OnExpanded so the search button is clicked automatically only once; without it,
        /// OnExecuteRedefinedSearch calling OnExpanded would loop.
        /// </summary>
        private bool _mustRedefineSearch = false;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBoxSearch;
        private System.Windows.Forms.Button buttonSearch;
        private System.Windows.Forms.Panel panelSearch;
        private System.Windows.Forms.Label labelSearchDescription;
        private System.Windows.Forms.CheckBox buttonDropDown;
        private SearchableDataPresenter searchableDataPresenter;

        /// <summary>
        /// Range-backed constructor: converts dataRange to a table once. Column 0 becomes
        /// DisplayMember, and column 1, if present, becomes ValueMember. Setting State to SelectLov
        /// makes InitializeData return at once, so no count or query ever runs.
        /// </summary>
        public LovDialog(Range target, Range dataRange, BindingObject.BindingObject bObject,
            Workbook currentDocument, string initialValue = null)
        {
            if (target == null)
                throw new ArgumentException("LovDialog requires a Range object to work with. The execution will stop.");

            TargetRange = target;
            TargetRangeCoordinates = GetRangeCoordinates(target);

            DataRange = dataRange;
            BObject = bObject;

            CurrentDocument = currentDocument;

            // Passes true to RangeToDataTable, the same flag the rest of the setup relies on for
            // named columns.
            var dataTable = Conversion.RangeToDataTable(dataRange, true);
            DataSource = dataTable;
            RecordCount = dataTable.Rows.Count;

            State = DialogState.SelectLov;
            dataSourceIsRange = true;

            // InitialValue is set before InitializeComponent, so its setter finds textBoxSearch
            // null and skips it; OnLovDialogLoad copies the value into the box later.
            if (!string.IsNullOrEmpty(initialValue))
                InitialValue = initialValue;



            if (dataTable.Columns.Count > 1)
            {
                ValueMember = dataTable.Columns[1].ColumnName;
            }

            DisplayMember = dataTable.Columns[0].ColumnName;

            InitializeComponent();
        }

        public LovDialog(Range target, DBCommand command, BindingObject.BindingObject bObject,
            Workbook currentDocument, string initialValue)
        {

            if (target == null)
                throw new ArgumentException("LovDialog requires a Range object to work with. The execution will stop.");

            if (command == null || string.IsNullOrEmpty(command.CommandString))
                throw new ArgumentException(
                    "LovDialog requires a valid DBCommand with a valid query. The execution will stop.");

            TargetRange = target;
            TargetRangeCoordinates = GetRangeCoordinates(target);

            TargetCommand = command;
            BObject = bObject;

            CurrentDocument = currentDocument;

            // Counts the rows of the unfiltered query; InitializeData later compares this count
            // with Threshold.
            RecordCount = CountRecords(command);

            var structureTable = BindingObjectHelper.GetViewStructure(command.CommandString, bObject);

            try
            {
                // Turns line breaks into spaces so a FROM on its own line still matches " FROM ".
                // For "SELECT id, name FROM t", removing 7 characters leaves "id, name FROM t"; "
                // FROM " starts at 15 in the cleaned text, and removing from 15-7=8 leaves "id,
                // name", split into "id" and " name".
                var cleanedQuery = Regex.Replace(command.CommandString, "[\\r\\n]+", " ");
                var splittedValue =
                    cleanedQuery.Remove(0, 7).Remove(cleanedQuery.IndexOf(" FROM ", StringComparison.InvariantCultureIgnoreCase) - 7)
                        .Split(',');

                if (splittedValue.Length > 1)
                {
                    // The val group takes the first run of non-space characters, so " name" gives
                    // "name" and "id AS x" gives "id".
                    Regex regex = new Regex("(?<val>\\S+)[\\s+AS\\.*]?", RegexOptions.IgnoreCase);

                    var valueMemberSource = regex.Match(splittedValue[0]).Groups["val"].Value;
                    var displayMemberSource = regex.Match(splittedValue[1]).Groups["val"].Value;

                    // If the select list has only one item, both members stay unset, and
                    // OnExecuteRedefinedSearch then runs the query with no filter.
                    ValueMember = valueMemberSource;
                    DisplayMember = displayMemberSource;
                }
            }
            catch
            {
                // Reached when parsing throws, for example when there is no " FROM " and IndexOf
                // returns -1, so Remove gets a negative index; here column 1 becomes ValueMember
                // and column 0 DisplayMember.
                if (structureTable.Columns.Count > 1)
                {
                    ValueMember = structureTable.Columns[1].ColumnName;
                    DisplayMember = structureTable.Columns[0].ColumnName;
                }
            }

            if (!string.IsNullOrEmpty(initialValue))
                InitialValue = initialValue;

            InitializeComponent();
        }

        private DBCommand TargetCommand { get; set; }
        private DataTable DataSource { get; set; }
        private Range DataRange { get; set; }
        public Range TargetRange { get; set; }

        public Point TargetRangeCoordinates { get; set; }
        public int Threshold
        {
            get { return _threshold; }
            set { _threshold = value; }
        }
        public int RecordCount { get; private set; }
        public bool HasMultiSelection { get; set; }

        public DialogState State
        {
            get { return _state; }
            set
            {
                _state = value;
            }
        }

        public DropDownState ViewState
        {
            get { return _viewState; }
            set
            {
                _viewState = value;
            }
        }

        /// <summary>
        /// The setter mirrors the value into the search box once that box exists; key handlers use
        /// it to keep the box in step with the cell text.
        /// </summary>
        public string InitialValue
        {
            get { return _initialValue; }
            private set
            {
                _initialValue = value;

                if (textBoxSearch != null)
                    textBoxSearch.Text = _initialValue ?? string.Empty;
            }
        }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public BindingObject.BindingObject BObject { get; set; }

        /// <summary>
        /// Adds extra class-style and extended-style bits to the base window parameters before the
        /// borderless window is created.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ClassStyle |= 0x20000;
                createParams.ExStyle |= 128;
                return createParams;
            }
        }


        /// <summary>
        /// Runs once the window handle exists. SetSize gives the cell's pixel width, used to place
        /// the window Width+1 pixels right of the cell's left edge; for a cell at x=200 that is 64
        /// pixels wide, X is 265. It then shrinks to the button's size. The events are wired after
        /// InitializeData, so a first search cannot raise them.
        /// </summary>
        private void OnLovDialogLoad(object sender, EventArgs e)
        {
            SetSize();
            SetDesktopLocation(TargetRangeCoordinates.X + Width + 1, TargetRangeCoordinates.Y);
            Height = buttonDropDown.Height;
            Width = buttonDropDown.Width;


            InitializeData(false);


            if (!string.IsNullOrEmpty(InitialValue))
                textBoxSearch.Text = InitialValue;

            searchableDataPresenter.OnRowSelected += searchableDataPresenter_OnRowSelected;

            searchableDataPresenter.OnClose += (o, args) =>
            {
                Close();
            };
        }

        /// <summary>
        /// Writes the chosen row into the cell inside a WelralinSwitchCulture scope, then drops the
        /// presenter reference before closing the window.
        /// </summary>
        void searchableDataPresenter_OnRowSelected(string selectedData)
        {
            using (new WelralinSwitchCulture())
            {
                TargetRange.Value = selectedData;

                searchableDataPresenter = null;

                Close();
            }
        }

        /// <summary>
        /// The first click detaches the preview handler, so after that, arrows, Tab and Enter reach
        /// the list instead of closing the window.
        /// </summary>
        private void ButtonDropDownClick(object sender, EventArgs e)
        {
            buttonDropDown.PreviewKeyDown -= buttonDropDown_PreviewKeyDown;
            OnDropDownStateChanged(buttonDropDown.Checked ? DropDownState.Expanded : DropDownState.Collapsed);
        }

        /// <summary>
        /// A mouse-opened list starts unfiltered: OnExpanded will not copy InitialValue into the
        /// presenter's text.
        /// </summary>
        private void buttonDropDown_MouseDown(object sender, MouseEventArgs e)
        {
            IgnoreInitialValue = true;
        }

        private void buttonSearch_Click(object sender, EventArgs e)
        {
            ExecuteRedefinedSearchThread();
        }

        private void ExecuteRedefinedSearchThread()
        {
            OnExecuteRedefinedSearch(textBoxSearch.Text);
        }

        /// <summary>
        /// Decides the dialog state from RecordCount. For example, 0 rows or 200 rows (with
        /// Threshold at 150) give RedefineSearch; 40 rows give SelectLov. For a query source, it
        /// first loads all rows through an empty-lookup search, unless ignoreGetAll is set.
        /// OnExecuteRedefinedSearch passes true, which keeps it from starting another search.
        /// </summary>
        private void InitializeData(bool ignoreGetAll = false)
        {
            // A range source always has State set to SelectLov by its constructor, so this returns
            // at once for ranges.
            if (DataRange != null && State != DialogState.Loading)
            {
                return;
            }

            if ((RecordCount > Threshold) || (RecordCount == 0))
            {
                State = DialogState.RedefineSearch;
                return;
            }

            if (DataRange == null)
            {
                _isFromInitializeData = true;

                if (!ignoreGetAll)
                    OnExecuteRedefinedSearch(string.Empty);
            }

            State = DialogState.SelectLov;
        }

        /// <summary>
        /// Loading falls to the default branch and throws; the callers here pass only Expanded or
        /// Collapsed.
        /// </summary>
        private void OnDropDownStateChanged(DropDownState state)
        {
            ViewState = state;
            switch (state)
            {
                case DropDownState.Expanded:
                    OnExpanded();
                    break;
                case DropDownState.Collapsed:
                    OnCollapsed();
                    break;
                case DropDownState.Unknown:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }

        private bool IsExpanded { get; set; }

        /// <summary>
        /// Rebuilds the expanded layout for the current State, on the UI thread. It does nothing
        /// while the window is hidden, so a search run from Load does not lay anything out. The
        /// finally block restores the cursor even when layout throws.
        /// </summary>
        private void OnExpanded()
        {
            if (!Visible)
                return;
            try
            {
                Invoke((MethodInvoker)(() => { SetCursor(Cursors.WaitCursor.Handle); }));
                Invoke((MethodInvoker)
                    (() =>
                     {
                         buttonDropDown.Image = Resources.expandup;

                         // The first expansion in search mode runs a search with whatever text is
                         // in the box; that search may switch State to SelectLov, and the list
                         // branch below then also runs.
                         if (State == DialogState.RedefineSearch)
                         {
                             panelSearch.Visible = true;

                             if (!_mustRedefineSearch)
                             {
                                 _mustRedefineSearch = true;
                                 buttonSearch_Click(null, null);
                             }

                             labelSearchDescription.Text = string.Format("{0} hits, enter query:", RecordCount);
                             searchableDataPresenter.Visible = false;
                             Height = EXPANDED_REDEFINE_SEARCH_HEIGHT;
                             Width = EXPANDED_REDEFINE_SEARCH_WIDTH;
                             textBoxSearch.Focus();
                         }

                         if (State == DialogState.SelectLov)
                         {
                             panelSearch.Visible = false;
                             labelSearchDescription.Text = string.Empty;
                             searchableDataPresenter.HasMultiSelection = HasMultiSelection;
                             searchableDataPresenter.TextInCell = InitialValue;
                             searchableDataPresenter.InputDataTable = DataSource;
                             searchableDataPresenter.Visible = true;
                             Height = EXPANDED_SELECT_LOV_HEIGHT;
                             Width = EXPANDED_SELECT_LOV_WIDTH;


                             // A single space counts as empty here, so a blank cell does not
                             // pre-filter the list.
                             if (!string.IsNullOrEmpty(InitialValue) && InitialValue != " " && !IgnoreInitialValue)
                                 searchableDataPresenter.Text = InitialValue;

                             if (IgnoreInitialValue)
                                 IgnoreInitialValue = false;

                             searchableDataPresenter.DroppedDown = true;
                             IsExpanded = true;


                             searchableDataPresenter.TextInput.Focus();
                             searchableDataPresenter.TextInput.SelectionStart =
                                 searchableDataPresenter.TextInput.TextLength;

                             // Clears the grid's default cell highlight so no row looks chosen
                             // until the user moves to one.
                             if (searchableDataPresenter.DataGridViewObject.CurrentCell != null)
                                 searchableDataPresenter.DataGridViewObject.CurrentCell.Selected = false;
                         }
                     }));
            }
            finally
            {
                Invoke((MethodInvoker)(() => { SetCursor(Cursors.Default.Handle); }));
            }
        }

        /// <summary>
        /// Shrinks the window back to the 17x17 button and hides the list.
        /// </summary>
        private void OnCollapsed()
        {
            buttonDropDown.Image = Resources.dropdown;
            Height = buttonDropDown.Height;
            Width = buttonDropDown.Width;
            searchableDataPresenter.Visible = false;
        }

        /// <summary>
        /// Runs one filtered query with the form disabled, using BObject's client and logging on
        /// when needed. For "SELECT id, name FROM t ORDER BY name" with lookup "ab", the filter is
        /// placed before ORDER BY: "... FROM t  WHERE upper(id || name) LIKE upper('%ab%') ORDER BY
        /// name". Without ORDER BY it is appended to the end. AND is used instead of WHERE when the
        /// lowercased command contains "where" anywhere.
        /// </summary>
        private void OnExecuteRedefinedSearch(string lookup)
        {
            try
            {
                Invoke((MethodInvoker)(() =>
                                       {
                                           SetCursor(Cursors.WaitCursor.Handle);
                                           Enabled = false;
                                       }));
                var dbClient = BObject.DBClient;
                var dbSet = new DataSet();
                var dbLogon = false;

                if (!dbClient.LoggedOn)
                {
                    dbLogon = dbClient.LogOn();
                }

                if (dbClient.LoggedOn | dbLogon)
                {
                    // Doubles single quotes so the lookup stays inside the '%...%' literal;
                    // "O'Neil" becomes "O''Neil".
                    string escapedLookup = lookup == null ? null : lookup.Replace("'", "''");
                    string cmd = string.Empty;
                    if (TargetCommand.CommandString.ToLower().Contains("order by"))
                    {
                        int orderByPosition = TargetCommand.CommandString.ToLower().IndexOf("order by", StringComparison.Ordinal);
                        string filter =
                            TargetCommand.CommandString.ToLower().Contains(("where"))
                                ? " AND "
                                : " WHERE ";

                        cmd = !string.IsNullOrEmpty(ValueMember) && !string.IsNullOrEmpty(DisplayMember)
                            ? TargetCommand.CommandString.Substring(0, orderByPosition) + filter +
                              "upper(" + ValueMember + " || " + DisplayMember + ") LIKE upper('%" + escapedLookup + "%') " +
                              TargetCommand.CommandString.Substring(orderByPosition)
                            : TargetCommand.CommandString;
                    }
                    else
                    {
                        string filter =
                            TargetCommand.CommandString.ToLower().Contains(("where"))
                                ? " AND "
                                : " WHERE ";

                        cmd = !string.IsNullOrEmpty(ValueMember) && !string.IsNullOrEmpty(DisplayMember)
                            ? string.Format("{0} {3} upper({1} || {4}) LIKE upper('%{2}%')",
                                TargetCommand.CommandString, ValueMember, escapedLookup, filter, DisplayMember)
                            : TargetCommand.CommandString;
                    }

                    // Each @name found in the base command is replaced with the quoted value from
                    // that metadata column's cell in the target row; names with no matching column
                    // are left as typed.
                    if (cmd.Contains("@"))
                    {
                        foreach (Match match in Regex.Matches(TargetCommand.CommandString, @"@[\w]+"))
                        {
                            if (BObject != null)
                            {
                                var colMeta =
                                    BObject.Metadata.Cast<ColumnMetadata>()
                                        .SingleOrDefault(m => m.ColumnName == match.Value.Replace("@", string.Empty));

                                if (colMeta != null)
                                {
                                    var val = ExcelExtensions.Value((Range)colMeta.ExcelColumn.DataBodyRange.EntireColumn.Cells[TargetRange.Row, Type.Missing]);
                                    cmd = ReplaceOutsideLiterals(cmd, match.Value, "\'" + (val != null ? val.ToString().Replace("'", "''") : null) + "\'");
                                }
                            }
                        }
                    }

                    // A user search recounts the filtered query and lets InitializeData pick the
                    // state from that count; the first full search from InitializeData skips both
                    // steps, since its count is already known.
                    if (!_isFromInitializeData)
                    {
                        RecordCount = CountRecords(new DBCommand { CommandString = cmd });
                    }

                    if (!_isFromInitializeData)
                    {
                        InitializeData(true);
                    }

                    _isFromInitializeData = false;

                    // Rows are fetched only when the count is positive, so a search with no hits
                    // keeps the previous DataSource.
                    if (RecordCount > 0)
                    {
                        dbClient.ExecuteSQL(cmd, ref dbSet);

                        System.Data.DataTable dataTable = dbSet.GetDataTable();

                        DataSource = dataTable;
                    }

                    // Refreshes the open window so the new state and rows show up right away.
                    if (ViewState == DropDownState.Expanded)
                        OnExpanded();
                }
            }
            finally
            {
                Invoke((MethodInvoker)(() =>
                                       {
                                           Enabled = true;
                                           SetCursor(Cursors.Default.Handle);
                                       }));
            }
        }

        private int CountRecords(DBCommand command)
        {
            var query = string.Format("select count(*) from ({0})", command.CommandString);
            if (query.Contains("@"))
            {
                foreach (Match match in Regex.Matches(query, @"@[\w]+"))
                {
                    if (BObject != null)
                    {
                        var colMeta =
                            BObject.Metadata.Cast<ColumnMetadata>()
                                .SingleOrDefault(m => m.ColumnName == match.Value.Replace("@", string.Empty));

                        if (colMeta != null)
                        {
                            var val = ExcelExtensions.Value((Range)colMeta.ExcelColumn.Range.EntireColumn.Cells[TargetRange.Row, 1]);
                            query = ReplaceOutsideLiterals(query, match.Value, "\'" + (val != null ? val.ToString().Replace("'", "''") : null) + "\'");
                        }
                    }
                }
            }

            var table = PerformQuery(new DBCommand { CommandString = query });

            if (table == null)
                return 0;

            return Convert.ToInt32(table.Rows[0][0]);
        }

        private static string ReplaceOutsideLiterals(string sql, string token, string replacement)
        {
            var result = new System.Text.StringBuilder(sql.Length);
            bool inLiteral = false;
            int i = 0;
            while (i < sql.Length)
            {
                if (sql[i] == '\'')
                {
                    inLiteral = !inLiteral;
                    result.Append(sql[i]);
                    i++;
                }
                else if (!inLiteral && string.CompareOrdinal(sql, i, token, 0, token.Length) == 0)
                {
                    result.Append(replacement);
                    i += token.Length;
                }
                else
                {
                    result.Append(sql[i]);
                    i++;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Converts the cell's top-left corner from points to screen pixels. With frozen panes, a
        /// cell above the scroll row or left of the scroll column lies in the frozen first pane, so
        /// that pane converts it; otherwise the active pane does.
        /// </summary>
        private Point GetRangeCoordinates(Range target)
        {
            var freezepanes = ((Application)target.Application).ActiveWindow.FreezePanes;
            var scrollColumn = ((Application)target.Application).ActiveWindow.ActivePane.ScrollColumn;
            var scrollRow = ((Application)target.Application).ActiveWindow.ActivePane.ScrollRow;
            var activePane = ((Application)target.Application).ActiveWindow.ActivePane;
            var firstPane = ((Application)target.Application).ActiveWindow.Panes[1];

            double left = (double)target.Left;
            double top = (double)target.Top;
            var x = freezepanes && target.Column < scrollColumn ? firstPane.PointsToScreenPixelsX((int)left) : activePane.PointsToScreenPixelsX((int)left);

            var y = freezepanes && target.Row < scrollRow ? firstPane.PointsToScreenPixelsY((int)top) : activePane.PointsToScreenPixelsY((int)top);

            return new Point(x, y);
        }

        /// <summary>
        /// Scales the cell size from points to pixels: ×4/3 for points, ×zoom/100 and ×DPI/96. A
        /// 48-point-wide cell at 100% zoom and 96 DPI gives 48·4·100/300·1 = 64 pixels; at 150%
        /// zoom it gives 96.
        /// </summary>
        private void SetSize()
        {
            int zoom = Convert.ToInt32(TargetRange.Application.ActiveWindow.Zoom);
            float dpiX;

            Graphics graphics = CreateGraphics();
            dpiX = graphics.DpiX / 96;

            var width = Convert.ToInt32(Math.Round((double)TargetRange.Width * 4 * zoom / 300 * dpiX, MidpointRounding.AwayFromZero));
            var height = Convert.ToInt32(Math.Round((double)TargetRange.Height * 4 * zoom / 300 * dpiX, MidpointRounding.AwayFromZero));
            Height = height;
            Width = width;
        }

        /// <summary>
        /// Runs a command on a new DB.DB client, logging on if needed. It returns the table, or
        /// null when logon or execution fails. Only when both range bounds are positive is a
        /// row-bounded command sent; CountRecords uses the defaults, so it always sends the command
        /// unchanged.
        /// </summary>
        private DataTable PerformQuery(DBCommand command, int rangeStart = -1, int rangeEnd = -1)
        {
            UseWaitCursor = true;

            var iDbClient = new DB.DB();
            var dbSet = new DataSet();

            var dbLogon = false;

            if (!iDbClient.LoggedOn)
            {
                dbLogon = iDbClient.LogOn();
            }

            if (iDbClient.LoggedOn | dbLogon)
            {
                string cmd = string.Format("{0} AND WHERE ROWNUM BETWEEN {1} AND {2}", command.CommandString, rangeStart, rangeEnd);
                bool status;
                if (rangeStart > 0 && rangeEnd > 0)
                {
                    status = iDbClient.ExecuteSQL(cmd, ref dbSet);
                }
                else
                {
                    status = iDbClient.ExecuteSQL(command.CommandString, ref dbSet);
                }

                UseWaitCursor = false;

                return !status ? null : dbSet.GetDataTable();
            }

            return null;
        }

        public Workbook CurrentDocument { get; set; }
        public bool IgnoreInitialValue { get; set; }

        /// <summary>
        /// Key handling while the collapsed button has focus. Space is swallowed so it cannot
        /// toggle the button. Ctrl+C copies the cell and Ctrl+V pastes into it; any other Ctrl
        /// chord just closes the window. Alt+Down opens the list unfiltered. Delete clears the
        /// cell, and Escape closes.
        /// </summary>
        private void buttonDropDown_KeyDown(object sender, KeyEventArgs e)
        {
            using (new WelralinSwitchCulture())
            {
                if (e.KeyCode == Keys.Space && !IsExpanded)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }

                if (e.Control && (e.KeyCode == Keys.C || e.KeyCode == Keys.V))
                {
                    if (e.KeyCode == Keys.C)
                        TargetRange.Copy(Type.Missing);
                    else
                    {
                        // Detaching the KeyPress handler keeps the character produced by the Ctrl
                        // chord from being appended to the cell before the window closes.
                        buttonDropDown.KeyPress -= buttonDropDown_KeyPress;

                        TargetRange.PasteSpecial(XlPasteType.xlPasteAll, XlPasteSpecialOperation.xlPasteSpecialOperationNone);
                    }

                    Close();
                }
                else if (e.Control && e.KeyCode != Keys.ControlKey)
                {
                    buttonDropDown.KeyPress -= buttonDropDown_KeyPress;
                    Close();
                }

                if (e.Alt && e.KeyCode == Keys.Down)
                {
                    IgnoreInitialValue = true;
                    buttonDropDown.Checked = true;
                    ButtonDropDownClick(null, null);
                    return;
                }

                if (e.KeyCode == Keys.Delete)
                {
                    TargetRange.Value = null;
                    InitialValue = string.Empty;

                    return;
                }

                if (e.KeyCode == Keys.Escape)
                    Close();
            }
        }

        /// <summary>
        /// Navigation keys with no modifier, and also Escape, Enter and Shift+Tab, close the window
        /// and give focus back to the workbook, so Excel handles the key. This handler is removed
        /// on the first drop-down click.
        /// </summary>
        private void buttonDropDown_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (((e.Modifiers == 0 && (e.KeyCode == Keys.Tab || e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown || e.KeyCode == Keys.Home || e.KeyCode == Keys.Left || e.KeyCode == Keys.Up || e.KeyCode == Keys.Right || e.KeyCode == Keys.Down)) || (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Enter || (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Tab))))
            {
                using (new WelralinSwitchCulture())
                {
                    Close();
                    CurrentDocument.Activate();
                }
            }
        }

        /// <summary>
        /// Enter in the search box runs the search; Handled stops the default handling of the
        /// carriage return.
        /// </summary>
        private void textBoxSearch_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                buttonSearch.PerformClick();
            }
        }

        /// <summary>
        /// Lets the user type into the cell through the focused button. Backspace drops the last
        /// character, and clears the cell when one or no character is left. The first key typed
        /// while collapsed overwrites the existing value; later keys append, with carriage returns
        /// removed. InitialValue is updated afterwards, so a later expansion filters on the typed
        /// text.
        /// </summary>
        private void buttonDropDown_KeyPress(object sender, KeyPressEventArgs e)
        {
            using (new WelralinSwitchCulture())
            {
                if (e.KeyChar == (char)Keys.Back && TargetRange.Value != null)
                {
                    string value = TargetRange.Value.ToString();

                    if (value.Length > 1)
                    {
                        TargetRange.Value = value.Remove(TargetRange.Value.ToString().Length - 1);
                        InitialValue = TargetRange.Value.ToString();
                    }
                    else
                    {
                        TargetRange.Value = null;
                        InitialValue = string.Empty;
                    }

                    return;
                }



                if (TargetRange.Value != null)
                {
                    if (IsExpanded == false && _isFirstOccurence)
                    {
                        TargetRange.Value = string.Empty;
                    }

                    _isFirstOccurence = false;
                    object currentValue = ExcelExtensions.Value(TargetRange);
                    string data = (currentValue != null ? currentValue.ToString() : null) + e.KeyChar;

                    if (data.Contains("\r"))
                    {
                        data = data.Replace("\r", string.Empty);
                    }

                    TargetRange.Value = data;
                }
                else
                {
                    // On an empty cell, Backspace and Enter are not written as characters.
                    if (e.KeyChar != (char)Keys.Back && e.KeyChar != (char)Keys.Enter)
                    {
                        TargetRange.Value = e.KeyChar.ToString();
                    }

                    _isFirstOccurence = false;
                }

                if (TargetRange.Value != null)
                {
                    InitialValue = TargetRange.Value.ToString();
                }
            }
        }

        private void LovDialog_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                Close();
        }

        /// <summary>
        /// Leaving the form closes it, just as choosing a row does.
        /// </summary>
        private void LovDialog_Leave(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the 17x17 toggle button, the hidden search panel and the hidden list. It wires
        /// the key and mouse handlers above, with KeyPreview on so the form sees Escape on key up.
        /// </summary>
        private void InitializeComponent()
        {
            textBoxSearch = new System.Windows.Forms.TextBox();
            buttonSearch = new System.Windows.Forms.Button();
            panelSearch = new System.Windows.Forms.Panel();
            labelSearchDescription = new System.Windows.Forms.Label();
            buttonDropDown = new System.Windows.Forms.CheckBox();
            searchableDataPresenter = new SearchableDataPresenter();
            panelSearch.SuspendLayout();
            SuspendLayout();

            // textBoxSearch
            textBoxSearch.Dock = DockStyle.Fill;
            textBoxSearch.Location = new Point(0, 13);
            textBoxSearch.Name = "textBoxSearch";
            textBoxSearch.Size = new Size(297, 20);
            textBoxSearch.TabIndex = 1;
            textBoxSearch.KeyPress += textBoxSearch_KeyPress;

            // buttonSearch
            buttonSearch.Dock = DockStyle.Right;
            buttonSearch.FlatAppearance.BorderColor = Color.Black;
            buttonSearch.FlatAppearance.BorderSize = 0;
            buttonSearch.FlatStyle = FlatStyle.Popup;
            buttonSearch.Image = Resources.magnifying_glass1;
            buttonSearch.Location = new Point(297, 13);
            buttonSearch.MaximumSize = new Size(23, 20);
            buttonSearch.MinimumSize = new Size(23, 20);
            buttonSearch.Name = "buttonSearch";
            buttonSearch.Size = new Size(23, 20);
            buttonSearch.TabIndex = 2;
            buttonSearch.UseVisualStyleBackColor = true;
            buttonSearch.Click += buttonSearch_Click;

            // panelSearch
            panelSearch.Controls.Add(textBoxSearch);
            panelSearch.Controls.Add(buttonSearch);
            panelSearch.Controls.Add(labelSearchDescription);
            panelSearch.Dock = DockStyle.Top;
            panelSearch.Location = new Point(0, 17);
            panelSearch.MaximumSize = new Size(0, 37);
            panelSearch.Name = "panelSearch";
            panelSearch.Size = new Size(320, 37);
            panelSearch.TabIndex = 4;
            panelSearch.Visible = false;

            // labelSearchDescription
            labelSearchDescription.AutoSize = true;
            labelSearchDescription.Dock = DockStyle.Top;
            labelSearchDescription.Location = new Point(0, 0);
            labelSearchDescription.Name = "labelSearchDescription";
            labelSearchDescription.Size = new Size(35, 13);
            labelSearchDescription.TabIndex = 3;
            labelSearchDescription.Text = "label1";

            // buttonDropDown
            buttonDropDown.Appearance = System.Windows.Forms.Appearance.Button;
            buttonDropDown.AutoSize = true;
            buttonDropDown.Dock = DockStyle.Top;
            buttonDropDown.FlatStyle = FlatStyle.Popup;
            buttonDropDown.Image = Resources.dropdown;
            buttonDropDown.Location = new Point(0, 0);
            buttonDropDown.MaximumSize = new Size(17, 17);
            buttonDropDown.MinimumSize = new Size(17, 17);
            buttonDropDown.Name = "buttonDropDown";
            buttonDropDown.Size = new Size(17, 17);
            buttonDropDown.TabIndex = 5;
            buttonDropDown.UseVisualStyleBackColor = true;
            buttonDropDown.Click += ButtonDropDownClick;
            buttonDropDown.KeyDown += buttonDropDown_KeyDown;
            buttonDropDown.KeyPress += buttonDropDown_KeyPress;
            buttonDropDown.MouseDown += buttonDropDown_MouseDown;
            buttonDropDown.PreviewKeyDown += buttonDropDown_PreviewKeyDown;

            // searchableDataPresenter
            searchableDataPresenter.Dock = DockStyle.Fill;
            searchableDataPresenter.DroppedDown = true;
            searchableDataPresenter.InputDataTable = null;
            searchableDataPresenter.Location = new Point(0, 54);
            searchableDataPresenter.Name = "searchableDataPresenter";
            searchableDataPresenter.Size = new Size(320, 199);
            searchableDataPresenter.TabIndex = 6;
            searchableDataPresenter.TextInCell = null;
            searchableDataPresenter.Visible = false;

            // LovDialog
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            ClientSize = new Size(320, 253);
            Controls.Add(searchableDataPresenter);
            Controls.Add(panelSearch);
            Controls.Add(buttonDropDown);
            FormBorderStyle = FormBorderStyle.None;
            KeyPreview = true;
            Name = "LovDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "LovDialog";
            Load += OnLovDialogLoad;
            KeyUp += LovDialog_KeyUp;
            Leave += LovDialog_Leave;
            panelSearch.ResumeLayout(false);
            panelSearch.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Native cursor change, used around searches and layout so the wait cursor shows while the
        /// UI thread is busy.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetCursor(IntPtr cursorHandle);
    }
}
