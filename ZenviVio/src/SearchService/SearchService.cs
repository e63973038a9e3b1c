/*
 * Exposed to COM, this opens a search window next to a worksheet cell and writes the chosen result
 * into that cell. A caller sets the mode, query parts and target cell, then calls Search. The
 * starter window is built lazily for the current mode and cell, and stays cached until the mode or
 * cell changes, the window closes or a workbook closes. The last shown window is kept in a static
 * property shared by all instances, so every Search first closes whatever window any instance had
 * open.
 */
namespace ZenviVio.SearchService
{
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using ZenviVio.SearchService.Abstractions;
    using ZenviVio.SearchService.GUI;
    using Microsoft.Office.Interop.Excel;
    using Application = System.Windows.Application;
    using Point = System.Drawing.Point;
    using Window = System.Windows.Window;

    [ComVisible(true)]
    [Guid("44BDB204-3B3C-4755-9A43-5718D3644523")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ISearchService))]
    public class SearchService : ISearchService
    {
        private static SearchServiceManager ActiveDialog { get; set; }
        private SearchServiceMode _mode;

        public SearchService()
        {
            // A workbook that closes takes the search dialogs with it.
            if (JaltaRix.Globals.ApplicationObject is AppEvents_Event excel)
                excel.WorkbookBeforeClose += OnWorkbookBeforeClose;
        }

        internal SearchServiceMode Mode
        {
            get => _mode;
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    // Dropping the cached window makes the next Search build one for the new mode.
                    _searchDialogStarter = null;
                }
            }
        }

        internal string Columns { get; set; }
        internal string From { get; set; }
        internal string Where { get; set; }
        internal string OrderBy { get; set; }
        internal string ResultColumn { get; set; }
        internal System.Windows.Controls.SelectionMode SelectionMode { get; set; }

        private SearchServiceManager _searchDialogStarter;
        private SearchServiceManager SearchDialogStarter
        {
            // The window captures the target cell when it is built, so it must be rebuilt before
            // results can go to a different cell.
            get => _searchDialogStarter ?? (_searchDialogStarter = CreateStarterDialogFor(Mode, _targetCell));
            set => _searchDialogStarter = value;
        }

        private Range _targetCell;

        public SearchService SetTargetCell(Range targetCellRange)
        {
            // The result goes to this cell; a dialog built for another cell is dropped.
            _targetCell = targetCellRange;
            _searchDialogStarter = null;
            return this;
        }

        public void Search()
        {
            // Closing the previous window runs its Closing handler, which clears this cache when
            // it was this instance's window; a closed WPF window cannot be shown again, so the
            // getter below then builds a fresh one.
            CloseAllRunningDialogs();
            ActiveDialog = SearchDialogStarter;
            if (Application.Current != null)
            {
                var activeWindow = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
                SearchDialogStarter.Owner = activeWindow;
            }
            SearchDialogStarter.Show();
        }

        public void CloseAllRunningDialogs()
        {
            InternalCloseAllRunningDialogs();
        }

        private static void InternalCloseAllRunningDialogs()
        {
            if (ActiveDialog != null)
            {
                ActiveDialog.Close();
            }
        }

        private SearchServiceManager CreateStarterDialogFor(SearchServiceMode mode, Range targetCellRange = null)
        {
            var dialog = new SearchServiceManager(mode, this);

            // On close, the result callback is detached, the static reference cleared and the cached
            // dialog dropped, so a late result never reaches the cell and the next Search builds a new one.
            dialog.Closing += (sender, args) => { (sender as SearchServiceManager).OnResult = null; ActiveDialog = null; if (_searchDialogStarter == sender) _searchDialogStarter = null; };
            // Results always go to the cell that was current when this window was built.
            dialog.OnResult = r => targetCellRange.Value = r;
            SetUpWindowLocation(dialog, targetCellRange);
            
            return dialog;
        }

        private void SetUpWindowLocation(Window window, Range targetCellRange)
        {
            var rightTopCoordinates = GetRightTopCoordinatesOfRange(targetCellRange);
            Rect workArea = SystemParameters.WorkArea;
            // Places the window's top-left corner one pixel right of and one pixel above the
            // cell's top-right corner, offset by the work area origin.
            window.Left = workArea.X + rightTopCoordinates.X + 1;
            window.Top = workArea.Y + rightTopCoordinates.Y - 1;
            window.Topmost = false;
        }

        #region Window location coordinates

        private Point GetRightTopCoordinatesOfRange(Range targetCellRange)
        {
            bool freezePanes = targetCellRange.Application.ActiveWindow.FreezePanes;
            var scrollColumn = targetCellRange.Application.ActiveWindow.ActivePane.ScrollColumn;
            var scrollRow = targetCellRange.Application.ActiveWindow.ActivePane.ScrollRow;

            Pane ap = targetCellRange.Application.ActiveWindow.ActivePane;
            Pane p1 = targetCellRange.Application.ActiveWindow.Panes[1];

            var leftInPoints = (double)targetCellRange.Left;
            var topInPoints = (double)targetCellRange.Top;

            // With frozen panes, a cell left of the scroll column or above the scroll row lies in
            // the frozen part and is converted through the first pane; otherwise the active pane
            // does the conversion.
            var ptsToPxlsX = freezePanes && targetCellRange.Column < scrollColumn ? p1.PointsToScreenPixelsX((int)leftInPoints) : ap.PointsToScreenPixelsX((int)leftInPoints);
            var ptsToPxlsY = freezePanes && targetCellRange.Row < scrollRow ? p1.PointsToScreenPixelsY((int)topInPoints) : ap.PointsToScreenPixelsY((int)topInPoints);

            var zoom = System.Convert.ToInt32(targetCellRange.Application.ActiveWindow.Zoom);
            // Reads the screen DPI through a non-public static SystemParameters property and
            // scales it against 96, so 144 DPI gives 1.5.
            var resolutionScale = (float)(int)typeof(SystemParameters).GetProperty("DpiX", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null, null) / 96.0f;
            // Converts points to pixels as 4/3 per point times zoom/100 times the DPI scale: a
            // 48-point cell at 100% zoom gives 64 pixels, or 96 at 144 DPI.
            var columnWidth = System.Convert.ToInt32(System.Math.Round((double)targetCellRange.Width * 4 * zoom / 300 * resolutionScale, System.MidpointRounding.AwayFromZero));

            return new Point(ptsToPxlsX + columnWidth, ptsToPxlsY);
        }

        #endregion

        private void OnWorkbookBeforeClose(Workbook wb, ref bool cancel)
        {
            // Runs for any workbook being closed, not only the one holding the target cell.
            CloseAllRunningDialogs();
            ActiveDialog = null;
            // This goes through the setter, so the cache is cleared without building a new window.
            SearchDialogStarter = null;
        }
    }
}
