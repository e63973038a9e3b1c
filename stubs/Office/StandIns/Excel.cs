// Stand-in for the Excel application: an in-memory Excel holding workbooks (saving writes an .xlsx's custom properties into its file) with sheets of cells (values, formulas as text, notes,
// validation), defined names, tables (ListObjects), embedded files and the macros a test gives it; it raises the save and cell-change
// events and records what the code did (StandIn.Log).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Excel: workbooks opened or added, the active one, application-wide names, and Quit.</summary>
    public class ApplicationClass : Application, AppEvents_Event
    {
        public event AppEvents_WindowActivateEventHandler WindowActivate;
        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_SheetDeactivateEventHandler SheetDeactivate;
        public event AppEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
        public event AppEvents_SheetChangeEventHandler SheetChange;
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;

        internal void OnBeforeSave(Workbook workbook, bool saveAsUI)
        {
            bool cancel = false;
            // The Cancel flag set by a handler is ignored: Save and SaveAs go on whatever a
            // handler sets it to, unlike Excel, where setting Cancel to true stops the save.
            WorkbookBeforeSave?.Invoke(workbook, saveAsUI, ref cancel);
        }

        public ApplicationClass()
        {
            Application = this;
            Workbooks = new WorkbooksClass(this);
        }

        /// <summary>
        /// Only recorded in this stub; no formula is evaluated, unlike Excel, which recalculates
        /// the open workbooks.
        /// </summary>
        public void Calculate() => StandIn.Record("Excel.Calculate");
        /// <summary>
        /// Only recorded; workbooks stay open and no application closes, unlike Excel.
        /// </summary>
        public void Quit() => StandIn.Record("Excel.Quit");
        /// <summary>The overlap of two ranges on one sheet, or null.</summary>
        public Range Intersect(Range Arg1, Range Arg2, object Arg3, object Arg4, object Arg5, object Arg6, object Arg7, object Arg8, object Arg9, object Arg10, object Arg11, object Arg12, object Arg13, object Arg14, object Arg15, object Arg16, object Arg17, object Arg18, object Arg19, object Arg20, object Arg21, object Arg22, object Arg23, object Arg24, object Arg25, object Arg26, object Arg27, object Arg28, object Arg29, object Arg30)
        {
            // Ranges on different sheets give null here, unlike Excel, which raises an error. Only
            // Arg1 and Arg2 are used, whereas Excel intersects every range given.
            if (!(Arg1 is RangeClass a) || !(Arg2 is RangeClass b) || a.Sheet != b.Sheet) return null;
            int r1 = Math.Max(a.R1, b.R1), c1 = Math.Max(a.C1, b.C1), r2 = Math.Min(a.R2, b.R2), c2 = Math.Min(a.C2, b.C2);
            return r1 <= r2 && c1 <= c2 ? new RangeClass(a.Sheet, r1, c1, r2, c2) : null;
        }

        /// <summary>Runs a macro of the active workbook (WorkbookClass.Macros) with the arguments given, failing as Excel does when it is missing or takes another number of them.</summary>
        public object Run(object Macro, object Arg1, object Arg2, object Arg3, object Arg4, object Arg5, object Arg6, object Arg7, object Arg8, object Arg9, object Arg10, object Arg11, object Arg12, object Arg13, object Arg14, object Arg15, object Arg16, object Arg17, object Arg18, object Arg19, object Arg20, object Arg21, object Arg22, object Arg23, object Arg24, object Arg25, object Arg26, object Arg27, object Arg28, object Arg29, object Arg30)
        {
            // Any workbook name before the '!' is dropped, and the macro is looked up only in the
            // active workbook, unlike Excel, which runs it in the workbook named.
            string name = ((string)Macro).Substring(((string)Macro).IndexOf('!') + 1);
            if (!(((WorkbookClass)ActiveWorkbook)?.Macros.TryGetValue(name, out Delegate macro) ?? false))
                throw new COMException($"Cannot run the macro '{name}'. The macro may not be available in this workbook or all macros may be disabled.", -2146827284);
            object[] args = new[] { Arg1, Arg2, Arg3, Arg4, Arg5, Arg6, Arg7, Arg8, Arg9, Arg10, Arg11, Arg12, Arg13, Arg14, Arg15, Arg16, Arg17, Arg18, Arg19, Arg20, Arg21, Arg22, Arg23, Arg24, Arg25, Arg26, Arg27, Arg28, Arg29, Arg30 }
                .TakeWhile(a => a != null && a != Type.Missing).ToArray();
            if (macro.Method.GetParameters().Length != args.Length)
                throw new COMException("Number of parameters specified does not match the expected number.", -2147352561);
            StandIn.Record("Excel.Run " + name);
            return macro.DynamicInvoke(args);
        }

        internal void OnSheetChange(Worksheet sheet, Range target)
        {
            if (EnableEvents) SheetChange?.Invoke(sheet, target);
        }
        public Application Application { get; set; }
        public Workbook ActiveWorkbook => ((WorkbooksClass)Workbooks).Items.LastOrDefault(w => w.Active) ?? ((WorkbooksClass)Workbooks).Items.LastOrDefault();
        public dynamic ActiveSheet { get => ((WorkbookClass)ActiveWorkbook)?.ActiveSheet; set => ((WorkbookClass)ActiveWorkbook).ActiveSheet = value; }
        private Range _activeCell;
        private object _selection;
        /// <summary>The cell last selected on the active sheet (A1 at first).</summary>
        public Range ActiveCell { get => _activeCell != null && _activeCell.Worksheet == ActiveWorksheet ? _activeCell : (Range)(object)ActiveWorksheet?.Cells[1, 1]; set => _activeCell = value; }
        private Worksheet ActiveWorksheet => (object)((WorkbookClass)ActiveWorkbook)?.ActiveSheet as Worksheet;
        public Range Cells => ActiveWorksheet?.Cells;
        public Window ActiveWindow { get; set; }
        public Workbooks Workbooks { get; }
        public Sheets Sheets => ActiveWorkbook?.Sheets;
        public Names Names => ActiveWorkbook?.Names;
        /// <summary>References resolve on the active sheet, or on the sheet or defined name they give.</summary>
        public Range Range => ActiveWorksheet?.Range;
        public CommandBars CommandBars { get; set; } = new CommandBarsClass();
        public dynamic Selection { get => _selection ?? ActiveCell; set => _selection = value; }
        public WorksheetFunction WorksheetFunction { get; } = new WorksheetFunctionClass();
        public bool Interactive { get; set; }
        public bool CellDragAndDrop { get; set; }
        public bool Visible { get; set; }
        public bool ScreenUpdating { get; set; }
        public bool EnableEvents { get; set; } = true;
        public bool DisplayAlerts { get; set; }
        public dynamic StatusBar { get; set; }
        public XlCalculation Calculation { get; set; }
        public XlWindowState WindowState { get; set; }
        /// <summary>
        /// A fixed version string, whatever Excel the real code would meet; Excel reports the
        /// version installed.
        /// </summary>
        public string Version { get; set; } = "16.0";
        public int Hwnd { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double UsableWidth { get; set; }
        public double UsableHeight { get; set; }
    }

    public class WorkbooksClass : Workbooks
    {
        internal readonly List<WorkbookClass> Items = new List<WorkbookClass>();
        private readonly ApplicationClass _application;

        internal WorkbooksClass(ApplicationClass application) => _application = application;

        public int Count => Items.Count;

        /// <summary>
        /// No WorkbookOpen event is raised here. The file is not read as a workbook: a missing file
        /// gives an empty workbook instead of Excel's error. Every opened workbook gets one new
        /// sheet, Sheet1, whatever the file holds.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            var workbook = new WorkbookClass(_application, Filename) { ReadOnly = ReadOnly is bool readOnly && readOnly };
            Items.Add(workbook);
            workbook.Activate();
            StandIn.Record("Workbooks.Open " + Filename);
            return workbook;
        }

        /// <summary>
        /// Template is ignored, so the new workbook never copies a template as Excel's Add does.
        /// </summary>
        public Workbook Add(object Template) => Open("Book" + (Items.Count + 1), null, null, null, null, null, null, null, null, null, null, null, null, null, null);

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    /// <summary>A workbook: its file name, custom and built-in properties, names, custom XML parts, and what was done to it.</summary>
    public class WorkbookClass : Workbook
    {
        internal bool Active;

        public WorkbookClass(ApplicationClass application, string fullName)
        {
            Application = application;
            FullName = fullName;
            FileContent = System.IO.File.Exists(fullName) ? System.IO.File.ReadAllBytes(fullName) : new byte[0];
            ((DocumentPropertiesClass)CustomDocumentProperties).Load(FileContent, DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open);
            Names = new NamesClass { Workbook = this };
            SheetItems = new SheetsClass(this);
            SheetItems.Add(null, null, null, null);
        }

        internal readonly SheetsClass SheetItems;

        /// <summary>The workbook's macros (its VBA) by name, for Application.Run.</summary>
        public Dictionary<string, Delegate> Macros { get; } = new Dictionary<string, Delegate>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The file's bytes as opened; saving writes them with the custom properties (an .xlsx's docProps/custom.xml).</summary>
        public byte[] FileContent { get; set; }

        public void Activate()
        {
            ((WorkbooksClass)Application.Workbooks).Items.ForEach(w => w.Active = w == this);
            StandIn.Record("Workbook.Activate " + Name);
        }

        /// <summary>
        /// Always false in this stub, whatever the workbook's server state.
        /// </summary>
        public bool CanCheckIn() => false;
        public void CheckIn(object SaveChanges, object Comments, object MakePublic) => throw StandIn.NotModelled();
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            ((WorkbooksClass)Application.Workbooks).Items.Remove(this);
            StandIn.Record("Workbook.Close " + FullName);
        }

        public void Save()
        {
            ((ApplicationClass)Application).OnBeforeSave(this, false);
            // Only the custom document properties are written back into the bytes read at open;
            // sheets, names and tables are not saved, unlike Excel. A workbook whose file does not
            // exist is just marked saved, with nothing written.
            if (System.IO.File.Exists(FullName))
                Write();
            Saved = true;
            StandIn.Record("Workbook.Save " + FullName);
        }

        private void Write()
        {
            FileContent = ((DocumentPropertiesClass)CustomDocumentProperties).SaveInto(FileContent, DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open);
            System.IO.File.WriteAllBytes(FullName, FileContent);
        }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            ((ApplicationClass)Application).OnBeforeSave(this, false);
            // FileFormat, passwords and the other options are ignored; the file gets the opened
            // bytes with the custom properties, never a conversion.
            FullName = (string)Filename;
            Write();
            Saved = true;
            StandIn.Record("Workbook.SaveAs " + FullName);
        }

        public void Unprotect(object Password) => throw StandIn.NotModelled();
        public void ExportAsFixedFormat(XlFixedFormatType Type, object Filename, object Quality, object IncludeDocProperties, object IgnorePrintAreas, object From, object To, object OpenAfterPublish, object FixedFormatExtClassPtr) => throw StandIn.NotModelled();
        public Application Application { get; }
        public string Name => System.IO.Path.GetFileName(FullName);
        public string FullName { get; private set; }
        public string Path => System.IO.Path.GetDirectoryName(FullName) ?? string.Empty;
        public bool Saved { get; set; } = true;
        public bool ReadOnly { get; set; }
        public bool HasVBProject { get; set; }
        public Microsoft.Vbe.Interop.VBProject VBProject { get; set; }
        public dynamic ActiveSheet { get; set; }
        public Sheets Sheets => SheetItems;
        public Sheets Worksheets => SheetItems;
        public Names Names { get; }
        public XmlMaps XmlMaps => _xmlMaps ??= new XmlMapsClass(this);
        private XmlMapsClass _xmlMaps;
        /// <summary>
        /// Only these built-in property names exist, each without a value as the workbook is
        /// opened, unlike Excel, which fills them from the file.
        /// </summary>
        public object BuiltinDocumentProperties { get; } = new DocumentPropertiesClass("Title", "Subject", "Author", "Keywords", "Comments", "Category", "Manager", "Company", "Creation Date", "Last Save Time");
        public object CustomDocumentProperties { get; } = new DocumentPropertiesClass();
        public CustomXMLParts CustomXMLParts { get; } = new CustomXMLPartsClass();
    }

    /// <summary>A workbook window: whether it shows formulas; panes and layout are not modelled.</summary>
    public class WindowClass : Window
    {
        public Application Application => throw StandIn.NotModelled();
        public bool DisplayFormulas { get; set; }
        public bool FreezePanes { get; set; }
        public double Zoom { get; set; } = 100;
        public Pane ActivePane => throw StandIn.NotModelled();
        public Panes Panes => throw StandIn.NotModelled();
    }

    /// <summary>The defined names of a workbook; Add replaces a name of the same text, as Excel does.</summary>
    public class NamesClass : Names
    {
        internal readonly List<NameClass> Items = new List<NameClass>();
        internal WorkbookClass Workbook;

        public int Count => Items.Count;

        /// <summary>
        /// An unknown name gives null here, unlike Excel, which raises an error. An index out of
        /// range throws the list's own exception, not a COMException.
        /// </summary>
        public Name Item(object Index, object IndexLocal, object RefersTo) =>
            Index is int i ? Items[i - 1] : Items.FirstOrDefault(n => string.Equals(n.Name, Index as string ?? IndexLocal as string, StringComparison.OrdinalIgnoreCase));

        public Name Add(object Name, object RefersTo, object Visible, object MacroType, object ShortcutKey, object Category, object NameLocal, object RefersToLocal, object CategoryLocal, object RefersToR1C1, object RefersToR1C1Local)
        {
            Items.RemoveAll(n => string.Equals(n.Name, (string)Name, StringComparison.OrdinalIgnoreCase));
            string refersTo = (string)RefersTo;
            // A bare address is taken on the active sheet, as Excel qualifies it.
            if (refersTo != null && System.Text.RegularExpressions.Regex.IsMatch(refersTo, @"^=\$?[A-Za-z]{1,3}\$?[0-9]+(:\$?[A-Za-z]{1,3}\$?[0-9]+)?$") && (object)Workbook?.ActiveSheet is WorksheetClass sheet)
                refersTo = "=" + sheet.Name + "!" + refersTo.Substring(1);
            var name = new NameClass(this) { Name = (string)Name, RefersTo = refersTo, Visible = !(Visible is bool visible) || visible };
            Items.Add(name);
            StandIn.Record($"Names.Add {Name}{name.RefersTo}");
            return name;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    /// <summary>A defined name; its Value is the formula it refers to ("=..."), as in Excel.</summary>
    public class NameClass : Name
    {
        private readonly NamesClass _owner;

        internal NameClass(NamesClass owner) => _owner = owner;

        public string Name { get; set; }
        public string Comment { get; set; } = string.Empty;
        public string RefersTo { get; set; }
        public string Value { get => RefersTo; set => RefersTo = value; }
        /// <summary>The range the name refers to; a name holding a constant throws, as in Excel.</summary>
        public Range RefersToRange
        {
            get
            {
                var sheet = (WorksheetClass)((object)_owner.Workbook.ActiveSheet ?? throw StandIn.NotModelled());
                string reference = (RefersTo ?? string.Empty).TrimStart('=');
                if (string.Equals(reference, Name, StringComparison.OrdinalIgnoreCase)) throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
                return ((RangeClass)sheet.Cells).Resolve(reference);
            }
        }
        public bool Visible { get; set; }

        public void Delete()
        {
            _owner.Items.Remove(this);
            StandIn.Record("Name.Delete " + Name);
        }
    }
}

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>What a cell holds: its value or formula, note and validation.</summary>
    internal class CellData
    {
        public object Value;
        public string Formula;
        public CommentClass Comment;
        public ValidationClass Validation;
        public readonly Dictionary<string, object> Interior = new Dictionary<string, object>();
    }

    /// <summary>A workbook's sheets, indexed from 1 or by name; Add appends "SheetN" and activates it.</summary>
    public class SheetsClass : Sheets
    {
        internal readonly List<WorksheetClass> Items = new List<WorksheetClass>();
        private readonly WorkbookClass _workbook;
        private int _added;

        internal SheetsClass(WorkbookClass workbook) => _workbook = workbook;

        public int Count => Items.Count;

        public dynamic this[object Index] =>
            (Index is string name ? Items.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
                : Items.ElementAtOrDefault(Convert.ToInt32(Index) - 1))
            ?? throw new COMException("Subscript out of range", unchecked((int)0x8002000B));

        /// <summary>
        /// Before, After, Count and Type are ignored: one worksheet is always appended last, unlike
        /// Excel, which by default inserts it before the active sheet.
        /// </summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            var sheet = new WorksheetClass(_workbook, "Sheet" + ++_added);
            Items.Add(sheet);
            _workbook.ActiveSheet = sheet;
            StandIn.Record("Sheets.Add " + sheet.Name);
            return sheet;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    /// <summary>A worksheet: its cells (kept by row and column), hidden rows and columns, and tables.</summary>
    public class WorksheetClass : Worksheet
    {
        internal const int MaxRow = 1048576, MaxColumn = 16384;
        internal readonly Dictionary<(int Row, int Column), CellData> CellMap = new Dictionary<(int, int), CellData>();
        internal readonly HashSet<int> HiddenRows = new HashSet<int>(), HiddenColumns = new HashSet<int>();
        internal readonly WorkbookClass Workbook;
        internal readonly OLEObjectsClass OleObjects = new OLEObjectsClass();

        internal WorksheetClass(WorkbookClass workbook, string name)
        {
            Workbook = workbook;
            Name = name;
            ListObjects = new ListObjectsClass(this);
        }

        internal CellData Cell(int row, int column, bool create)
        {
            if (!CellMap.TryGetValue((row, column), out var cell) && create)
                CellMap[(row, column)] = cell = new CellData();
            return cell;
        }

        public Application Application => Workbook.Application;
        public string Name { get; set; }
        public object Parent => Workbook;
        public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;
        public bool ProtectContents { get; private set; }
        public Range Cells => new RangeClass(this, 1, 1, MaxRow, MaxColumn);
        public Range Range => Cells;
        public Range UsedRange => CellMap.Count == 0 ? new RangeClass(this, 1, 1, 1, 1)
            : new RangeClass(this, CellMap.Keys.Min(k => k.Row), CellMap.Keys.Min(k => k.Column), CellMap.Keys.Max(k => k.Row), CellMap.Keys.Max(k => k.Column));
        public Hyperlinks Hyperlinks { get; } = new HyperlinksClass();
        public ListObjects ListObjects { get; }
        public Shapes Shapes => throw StandIn.NotModelled();

        public void Activate() => Workbook.ActiveSheet = this;

        /// <summary>
        /// The last sheet can be deleted here, leaving none, unlike Excel, which refuses to delete
        /// a workbook's only visible sheet.
        /// </summary>
        public void Delete()
        {
            Workbook.SheetItems.Items.Remove(this);
            if ((object)Workbook.ActiveSheet == this) Workbook.ActiveSheet = Workbook.SheetItems.Items.FirstOrDefault();
            StandIn.Record("Worksheet.Delete " + Name);
        }

        public void Paste(object Destination, object Link) => throw StandIn.NotModelled();
        public object OLEObjects(object Index) => Index == null || Index == Type.Missing ? (object)OleObjects : OleObjects.Items.First(o => o.Name == (string)Index);
        public object PivotTables(object Index) => throw StandIn.NotModelled();
        public void ExportAsFixedFormat(XlFixedFormatType Type, object Filename, object Quality, object IncludeDocProperties, object IgnorePrintAreas, object From, object To, object OpenAfterPublish, object FixedFormatExtClassPtr) => throw StandIn.NotModelled();
        /// <summary>
        /// Only sets the flag; the password is ignored and writes to cells still succeed, unlike
        /// Excel, which refuses changes to locked cells of a protected sheet. Unprotect likewise
        /// ignores the password.
        /// </summary>
        public void Protect(object Password, object DrawingObjects, object Contents, object Scenarios, object UserInterfaceOnly, object AllowFormattingCells, object AllowFormattingColumns, object AllowFormattingRows, object AllowInsertingColumns, object AllowInsertingRows, object AllowInsertingHyperlinks, object AllowDeletingColumns, object AllowDeletingRows, object AllowSorting, object AllowFiltering, object AllowUsingPivotTables) => ProtectContents = true;
        public void Unprotect(object Password) => ProtectContents = false;
    }

    /// <summary>
    /// A rectangle of cells on a sheet. It enumerates and counts cells, rows or columns (Cells, Rows, Columns); its
    /// indexer takes a cell (row, column or a running number), an address or two corners, or, reached through
    /// Offset or Resize, moves or sizes the rectangle as Excel's Offset[] and Resize[] do.
    /// </summary>
    public class RangeClass : Range
    {
        private enum Unit { Cells, Rows, Columns, Offset, Resize }

        internal readonly WorksheetClass Sheet;
        internal readonly int R1, C1, R2, C2;
        private readonly Unit _unit;

        internal RangeClass(WorksheetClass sheet, int r1, int c1, int r2, int c2) : this(sheet, r1, c1, r2, c2, Unit.Cells) { }

        private RangeClass(WorksheetClass sheet, int r1, int c1, int r2, int c2, Unit unit)
        {
            if (r1 < 1 || c1 < 1 || r2 > WorksheetClass.MaxRow || c2 > WorksheetClass.MaxColumn)
                throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
            Sheet = sheet;
            R1 = r1; C1 = c1; R2 = r2; C2 = c2;
            _unit = unit;
        }

        private int RowCount => R2 - R1 + 1;
        private int ColumnCount => C2 - C1 + 1;
        internal IEnumerable<RangeClass> EachCell() { for (int r = R1; r <= R2; r++) for (int c = C1; c <= C2; c++) yield return new RangeClass(Sheet, r, c, r, c); }
        internal CellData Data(bool create = false) => Sheet.Cell(R1, C1, create);

        public dynamic this[object RowIndex, object ColumnIndex]
        {
            get
            {
                object column = ColumnIndex == Type.Missing ? null : ColumnIndex;
                switch (_unit)
                {
                    case Unit.Offset:
                        int dr = Convert.ToInt32(RowIndex ?? 0), dc = Convert.ToInt32(column ?? 0);
                        return new RangeClass(Sheet, R1 + dr, C1 + dc, R2 + dr, C2 + dc);
                    case Unit.Resize:
                        // A size of 0 or less is not rejected here and gives a rectangle whose
                        // last row or column comes before its first, unlike Excel, which raises an
                        // error.
                        return new RangeClass(Sheet, R1, C1, R1 + Convert.ToInt32(RowIndex ?? RowCount) - 1, C1 + Convert.ToInt32(column ?? ColumnCount) - 1);
                }
                if (RowIndex is string address)
                    return column == null ? Resolve(address) : Span(Resolve(address), column is RangeClass r ? r : Resolve((string)column));
                if (RowIndex is RangeClass first)
                    return column is RangeClass second ? Span(first, second) : first;
                int index = Convert.ToInt32(RowIndex);
                if (column != null)
                    return new RangeClass(Sheet, R1 + index - 1, C1 + Convert.ToInt32(column) - 1, R1 + index - 1, C1 + Convert.ToInt32(column) - 1);
                if (_unit == Unit.Rows) return new RangeClass(Sheet, R1 + index - 1, C1, R1 + index - 1, C2);
                if (_unit == Unit.Columns) return new RangeClass(Sheet, R1, C1 + index - 1, R2, C1 + index - 1);
                int width = ColumnCount;
                return new RangeClass(Sheet, R1 + (index - 1) / width, C1 + (index - 1) % width, R1 + (index - 1) / width, C1 + (index - 1) % width);
            }
            set { ((RangeClass)(object)this[RowIndex, ColumnIndex]).Value = (object)value; }
        }

        private static RangeClass Span(RangeClass a, RangeClass b) =>
            new RangeClass(a.Sheet, Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2));

        /// <summary>A reference: "A1", "$A$1:$B$2", "A:B", "3:3", "Sheet1!A1", "'My sheet'!A1", "[Book1]Sheet1!A1" or a defined name.</summary>
        internal RangeClass Resolve(string reference)
        {
            reference = reference.Trim().TrimStart('=');
            int bang = reference.LastIndexOf('!');
            if (bang >= 0)
            {
                string sheetName = reference.Substring(0, bang).Trim('\''), bookName = sheetName.StartsWith("[") ? sheetName.Substring(1, sheetName.IndexOf(']') - 1) : null;
                sheetName = sheetName.Substring(sheetName.IndexOf(']') + 1);
                var book = bookName == null ? Sheet.Workbook : ((WorkbooksClass)Sheet.Application.Workbooks).Items.FirstOrDefault(w => w.Name == bookName);
                var sheet = book?.SheetItems.Items.FirstOrDefault(s => s.Name == sheetName)
                            ?? throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
                return new RangeClass(sheet, 1, 1, WorksheetClass.MaxRow, WorksheetClass.MaxColumn).Resolve(reference.Substring(bang + 1));
            }
            var name = ((NamesClass)Sheet.Workbook.Names).Items.FirstOrDefault(n => string.Equals(n.Name, reference, StringComparison.OrdinalIgnoreCase));
            if (name != null)
                return (RangeClass)name.RefersToRange;
            var corners = reference.Split(':').Select(ParseCorner).ToArray();
            if (corners.Length > 2 || corners.Any(c => c == null))
                throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
            var (ra, ca) = corners[0].Value;
            var (rb, cb) = corners[corners.Length - 1].Value;
            return new RangeClass(Sheet, R1 - 1 + (ra ?? 1), C1 - 1 + (ca ?? 1), R1 - 1 + (rb ?? WorksheetClass.MaxRow), C1 - 1 + (cb ?? WorksheetClass.MaxColumn));
        }

        private static (int? Row, int? Column)? ParseCorner(string text)
        {
            var match = System.Text.RegularExpressions.Regex.Match(text.Replace("$", string.Empty).ToUpperInvariant(), "^([A-Z]{0,3})([0-9]{0,7})$");
            if (!match.Success || text.Replace("$", string.Empty).Length == 0) return null;
            int? column = match.Groups[1].Length == 0 ? (int?)null : match.Groups[1].Value.Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);
            int? row = match.Groups[2].Length == 0 ? (int?)null : int.Parse(match.Groups[2].Value);
            return (row, column);
        }

        internal static string ColumnLetters(int column)
        {
            string letters = string.Empty;
            for (; column > 0; column = (column - 1) / 26) letters = (char)('A' + (column - 1) % 26) + letters;
            return letters;
        }

        public Application Application => Sheet.Application;
        public object Parent => Sheet;
        public Worksheet Worksheet => Sheet;
        public ListObject ListObject => ((ListObjectsClass)Sheet.ListObjects).Items.FirstOrDefault(t => t.Contains(R1, C1));
        public Range Cells => new RangeClass(Sheet, R1, C1, R2, C2, Unit.Cells);
        public Range Rows => new RangeClass(Sheet, R1, C1, R2, C2, Unit.Rows);
        public Range Columns => new RangeClass(Sheet, R1, C1, R2, C2, Unit.Columns);
        public Range EntireRow => new RangeClass(Sheet, R1, 1, R2, WorksheetClass.MaxColumn);
        public Range EntireColumn => new RangeClass(Sheet, 1, C1, WorksheetClass.MaxRow, C2);
        public Range Offset => new RangeClass(Sheet, R1, C1, R2, C2, Unit.Offset);
        public Range Resize => new RangeClass(Sheet, R1, C1, R2, C2, Unit.Resize);
        public int Count => _unit == Unit.Rows ? RowCount : _unit == Unit.Columns ? ColumnCount : RowCount * ColumnCount;
        public int Row => R1;
        public int Column => C1;
        public dynamic Address => get_Address(null, null, XlReferenceStyle.xlA1, null, null);

        public string get_Address(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External, object RelativeTo)
        {
            // ReferenceStyle and RelativeTo are ignored, so xlR1C1 still gives an A1 address,
            // unlike Excel. The external form never quotes sheet or book names that contain
            // spaces.
            string row = RowAbsolute is bool r && !r ? string.Empty : "$", column = ColumnAbsolute is bool c && !c ? string.Empty : "$";
            string Corner(int ro, int co) => column + ColumnLetters(co) + row + ro;
            string address = R1 == R2 && C1 == C2 ? Corner(R1, C1) : Corner(R1, C1) + ":" + Corner(R2, C2);
            return External is bool e && e ? $"[{Sheet.Workbook.Name}]{Sheet.Name}!{address}" : address;
        }

        public dynamic Value
        {
            get
            {
                if (RowCount == 1 && ColumnCount == 1) return Data()?.Value;
                var values = Array.CreateInstance(typeof(object), new[] { RowCount, ColumnCount }, new[] { 1, 1 });
                foreach (var cell in Sheet.CellMap.Where(k => Contains(k.Key.Row, k.Key.Column)))
                    values.SetValue(cell.Value.Value, cell.Key.Row - R1 + 1, cell.Key.Column - C1 + 1);
                return values;
            }
            set
            {
                object given = value;
                if (given is Array array && array.Rank == 2)
                    foreach (var cell in EachCell().Where(c => c.R1 - R1 < array.GetLength(0) && c.C1 - C1 < array.GetLength(1)))
                        cell.Set(array.GetValue(cell.R1 - R1 + array.GetLowerBound(0), cell.C1 - C1 + array.GetLowerBound(1)));
                else if (given is Array row)
                    foreach (var cell in EachCell().Where(c => c.C1 - C1 < row.Length))
                        cell.Set(row.GetValue(cell.C1 - C1 + row.GetLowerBound(0)));
                else if (given == null)
                    foreach (var key in Sheet.CellMap.Keys.Where(k => Contains(k.Row, k.Column)).ToList())
                        Sheet.CellMap[key].Value = Sheet.CellMap[key].Formula = null;
                else
                    foreach (var cell in EachCell()) cell.Set(given);
                ((ApplicationClass)Application).OnSheetChange(Sheet, this);
            }
        }

        private void Set(object value)
        {
            var data = Data(true);
            data.Formula = value is string text && text.StartsWith("=") ? text : null;
            // A formula is stored as text only: reading Value or Value2 of a formula cell gives
            // null here, unlike Excel, which gives its calculated result.
            data.Value = data.Formula == null ? value : null;
        }

        internal bool Contains(int row, int column) => row >= R1 && row <= R2 && column >= C1 && column <= C2;

        public dynamic Value2
        {
            get { object value = Value; return value is DateTime date ? date.ToOADate() : value; }
            set { Value = value; }
        }

        public dynamic Formula
        {
            get => Data()?.Formula ?? Convert.ToString(Data()?.Value, System.Globalization.CultureInfo.InvariantCulture);
            set { Value = value; }
        }

        /// <summary>
        /// The formula text is the same as Formula, without translating function names or
        /// separators to the user's language as Excel does.
        /// </summary>
        public dynamic FormulaLocal { get => Formula; set => Formula = value; }
        public dynamic FormulaR1C1 { get => throw StandIn.NotModelled(); set => throw StandIn.NotModelled(); }
        public dynamic HasFormula => Data()?.Formula != null;
        /// <summary>
        /// NumberFormat and column width play no part, and a formula cell reads as empty text,
        /// unlike Excel, which shows the formatted result.
        /// </summary>
        public dynamic Text => Data()?.Value is bool b ? (b ? "TRUE" : "FALSE") : Convert.ToString(Data()?.Value) ?? string.Empty;

        public dynamic Hidden
        {
            get => C1 == 1 && C2 == WorksheetClass.MaxColumn ? Enumerable.Range(R1, RowCount).All(Sheet.HiddenRows.Contains) : Enumerable.Range(C1, ColumnCount).All(Sheet.HiddenColumns.Contains);
            // A range that is neither whole rows nor whole columns hides its columns here, unlike
            // Excel, which raises an error.
            set
            {
                bool hide = (bool)(object)value;
                var set = C1 == 1 && C2 == WorksheetClass.MaxColumn ? Sheet.HiddenRows : Sheet.HiddenColumns;
                foreach (int i in set == Sheet.HiddenRows ? Enumerable.Range(R1, RowCount) : Enumerable.Range(C1, ColumnCount))
                    if (hide) set.Add(i); else set.Remove(i);
            }
        }

        /// <summary>Reading gives the defined name that refers to exactly this range; setting defines one.</summary>
        public dynamic Name
        {
            get => ((NamesClass)Sheet.Workbook.Names).Items.FirstOrDefault(n => n.RefersTo?.TrimStart('=') == $"{Sheet.Name}!{get_Address(null, null, XlReferenceStyle.xlA1, null, null)}")
                   ?? throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
            set { Sheet.Workbook.Names.Add((string)(object)value, $"={Sheet.Name}!{get_Address(null, null, XlReferenceStyle.xlA1, null, null)}"); }
        }

        public Comment Comment => Data()?.Comment;
        /// <summary>
        /// A cell that already has a comment gets its comment replaced, unlike Excel, where
        /// AddComment then raises an error.
        /// </summary>
        public Comment AddComment(object Text) => Data(true).Comment = new CommentClass(Convert.ToString(Text));
        public void ClearComments() { foreach (var cell in Sheet.CellMap.Where(k => Contains(k.Key.Row, k.Key.Column))) cell.Value.Comment = null; }
        public object ClearContents() => Value = null;
        /// <summary>
        /// Only recorded; stored number formats, alignment and fills keep their values, unlike
        /// Excel.
        /// </summary>
        public object ClearFormats() { StandIn.Record("Range.ClearFormats " + get_Address(null, null, XlReferenceStyle.xlA1, null, null)); return true; }

        /// <summary>The top-left cell's validation, shared by every cell of the range that has none.</summary>
        public Validation Validation
        {
            get
            {
                var validation = Data()?.Validation ?? new ValidationClass();
                foreach (var cell in EachCell()) cell.Data(true).Validation = cell.Data(true).Validation ?? validation;
                return Data().Validation;
            }
        }

        /// <summary>
        /// The sheet is not activated, and a range on an inactive sheet can be selected, unlike
        /// Excel, which raises an error there.
        /// </summary>
        public object Select()
        {
            ((ApplicationClass)Application).Selection = this;
            ((ApplicationClass)Application).ActiveCell = new RangeClass(Sheet, R1, C1, R1, C1);
            return true;
        }

        /// <summary>Deleting whole rows moves the rows below up (the only deletion the code asks for).</summary>
        public object Delete(object Shift)
        {
            if (C1 != 1 || C2 != WorksheetClass.MaxColumn) throw StandIn.NotModelled();
            // Rows are deleted without raising SheetChange. Hidden rows and tables keep their row
            // numbers while the cells move, unlike Excel, which shifts them too.
            foreach (var entry in Sheet.CellMap.OrderBy(k => k.Key.Row).ToList())
            {
                Sheet.CellMap.Remove(entry.Key);
                if (entry.Key.Row > R2) Sheet.CellMap[(entry.Key.Row - RowCount, entry.Key.Column)] = entry.Value;
                else if (entry.Key.Row < R1) Sheet.CellMap[entry.Key] = entry.Value;
            }
            return true;
        }

        public IEnumerator GetEnumerator() =>
            (_unit == Unit.Rows ? Enumerable.Range(1, RowCount).Select(i => (object)this[i, null])
                : _unit == Unit.Columns ? Enumerable.Range(1, ColumnCount).Select(i => (object)this[i, null]) : EachCell()).ToList().GetEnumerator();

        public dynamic HorizontalAlignment { get; set; }
        public dynamic VerticalAlignment { get; set; }
        public dynamic WrapText { get; set; }
        public dynamic Orientation { get; set; }
        public dynamic AddIndent { get; set; }
        public dynamic IndentLevel { get; set; }
        public dynamic ShrinkToFit { get; set; }
        public dynamic ReadingOrder { get; set; }
        public dynamic MergeCells { get; set; }
        public dynamic NumberFormat { get; set; }
        public dynamic Locked { get; set; }
        /// <summary>
        /// Positions and sizes assume every column is 48 points wide and every row 15 points high,
        /// whatever width or height a sheet would really have.
        /// </summary>
        public dynamic Left => (C1 - 1) * 48.0;
        public dynamic Top => (R1 - 1) * 15.0;
        public dynamic Width => ColumnCount * 48.0;
        public dynamic Height => RowCount * 15.0;
        public dynamic Font => throw StandIn.NotModelled();
        public Interior Interior => new InteriorClass(this);
        public Hyperlinks Hyperlinks => throw StandIn.NotModelled();
        public object get_Value(object RangeValueDataType) => Value;
        public object Cut(object Destination) => throw StandIn.NotModelled();
        public object AutoFilter(object Field, object Criteria1, XlAutoFilterOperator Operator, object Criteria2, object VisibleDropDown) => throw StandIn.NotModelled();
        public object Copy(object Destination) => throw StandIn.NotModelled();
        /// <summary>Inserting whole rows moves the rows below down; a table they fall in grows.</summary>
        public object Insert(object Shift, object CopyOrigin)
        {
            if (C1 != 1 || C2 != WorksheetClass.MaxColumn) throw StandIn.NotModelled();
            foreach (var entry in Sheet.CellMap.Where(k => k.Key.Row >= R1).OrderByDescending(k => k.Key.Row).ToList())
            {
                Sheet.CellMap.Remove(entry.Key);
                Sheet.CellMap[(entry.Key.Row + RowCount, entry.Key.Column)] = entry.Value;
            }
            // Only a table the new rows fall inside grows. Tables wholly below keep their rows
            // while their cells move down. SheetChange is not raised, unlike Excel.
            foreach (var table in ((ListObjectsClass)Sheet.ListObjects).Items.Where(t => t.Top < R1 && t.Bottom >= R1)) table.Bottom += RowCount;
            return true;
        }
        public object PasteSpecial(XlPasteType Paste, XlPasteSpecialOperation Operation, object SkipBlanks, object Transpose) => throw StandIn.NotModelled();
        public Range Find(object What, object After, object LookIn, object LookAt, object SearchOrder, XlSearchDirection SearchDirection, object MatchCase, object MatchByte, object SearchFormat) => throw StandIn.NotModelled();
        public Range FindNext(object After) => throw StandIn.NotModelled();
        public Range SpecialCells(XlCellType Type, object Value) => throw StandIn.NotModelled();

        public override bool Equals(object obj) => obj is RangeClass r && r.Sheet == Sheet && r.R1 == R1 && r.C1 == C1 && r.R2 == R2 && r.C2 == C2;
        public override int GetHashCode() => (R1, C1, R2, C2).GetHashCode();
    }

    public class CommentClass : Comment
    {
        private string _text;

        internal CommentClass(string text)
        {
            _text = text;
            Shape = new CommentShapeClass(this);
        }

        /// <summary>Without a text (null or Missing) it reads the comment; with one it replaces it.</summary>
        public string Text(object Text, object Start, object Overwrite) => Text == null || Text == Type.Missing ? _text : _text = Convert.ToString(Text);
        /// <summary>
        /// Only the text is cleared; the cell still holds the comment, so Range.Comment stays
        /// non-null, unlike Excel, where Delete removes it.
        /// </summary>
        public object Delete() => _text = null;
        public bool Visible { get; set; }
        /// <summary>
        /// The login name of the process, not the author stored with the comment as in Excel.
        /// </summary>
        public string Author => Environment.UserName;
        public Shape Shape { get; }
        /// <summary>The positions (from 1) of the characters set bold.</summary>
        internal readonly HashSet<int> Bold = new HashSet<int>();
    }

    /// <summary>A comment's box: its size, margins and characters.</summary>
    public class CommentShapeClass : Shape, TextFrame
    {
        private readonly CommentClass _comment;

        internal CommentShapeClass(CommentClass comment) => _comment = comment;

        public TextFrame TextFrame => this;
        public string Name { get; set; }
        public string Title { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; } = 96;
        public float Height { get; set; } = 55.5f;
        public float MarginLeft { get; set; } = 3.6f;
        public float MarginTop { get; set; } = 3.6f;
        public Characters Characters(object Start, object Length) => new CharactersClass(_comment, Start is int start ? start : 1, Length is int length ? length : int.MaxValue);
        public void Delete() => _comment.Delete();
    }

    /// <summary>Characters of a comment; their Font.Bold reads or sets them bold.</summary>
    public class CharactersClass : Characters
    {
        private readonly CommentClass _comment;
        private readonly IEnumerable<int> _positions;

        internal CharactersClass(CommentClass comment, int start, int length)
        {
            _comment = comment;
            string text = comment.Text(null, null, null) ?? string.Empty;
            _positions = Enumerable.Range(start, Math.Max(0, Math.Min(length, text.Length - start + 1)));
            Text = text.Substring(Math.Min(start - 1, text.Length), _positions.Count());
        }

        public dynamic Font => this;
        public string Text { get; set; }
        public bool Bold
        {
            get => _positions.All(_comment.Bold.Contains);
            set { foreach (int position in _positions) if (value) _comment.Bold.Add(position); else _comment.Bold.Remove(position); }
        }
    }

    /// <summary>The fill of a range's cells: set on each cell, read from the first.</summary>
    public class InteriorClass : Interior
    {
        private readonly RangeClass _range;

        internal InteriorClass(RangeClass range) => _range = range;

        private object Get([CallerMemberName] string name = null) => _range.Data()?.Interior.TryGetValue(name, out object value) == true ? value : null;
        private void Set(object value, [CallerMemberName] string name = null) { foreach (var cell in _range.EachCell()) cell.Data(true).Interior[name] = value; }

        public dynamic PatternColorIndex { get => Get(); set => Set((object)value); }
        public dynamic ThemeColor { get => Get(); set => Set((object)value); }
        public dynamic TintAndShade { get => Get(); set => Set((object)value); }
        public dynamic PatternTintAndShade { get => Get(); set => Set((object)value); }
        public dynamic Pattern { get => Get(); set => Set((object)value); }
        public dynamic Color { get => Get(); set => Set((object)value); }
        public dynamic ColorIndex { get => Get(); set => Set((object)value); }
    }

    /// <summary>
    /// The worksheet functions the suite calls, on the sheets' cells. IsError takes a formula cell's value from its formula where
    /// that is made of numbers, text, error values, references, IF, ISERROR, NA and VLOOKUP; other formulas are not modelled.
    /// </summary>
    public class WorksheetFunctionClass : WorksheetFunction
    {
        /// <summary>The values Excel gives for cells holding an error (CVErr codes), by the error's text.</summary>
        internal static readonly Dictionary<string, int> Errors = new Dictionary<string, int>
        {
            ["#NULL!"] = -2146826288, ["#DIV/0!"] = -2146826281, ["#VALUE!"] = -2146826273, ["#REF!"] = -2146826265, ["#NAME?"] = -2146826259, ["#NUM!"] = -2146826252, ["#N/A"] = -2146826246
        };

        public bool IsError(object Arg1) => IsErrorValue(Arg1 is RangeClass range ? ValueOf(range) : Arg1);

        /// <summary>Exact lookup (the last argument false) in the first column; Excel fails the call when the value is not there.</summary>
        public object VLookup(object Arg1, object Arg2, object Arg3, object Arg4)
        {
            object found = Lookup(Arg1 is RangeClass key ? ValueOf(key) : Arg1, (RangeClass)Arg2, Convert.ToInt32(Arg3), Arg4);
            return IsErrorValue(found) ? throw new COMException("Unable to get the VLookup property of the WorksheetFunction class", unchecked((int)0x800A03EC)) : found;
        }

        private static bool IsErrorValue(object value) => value is int code && Errors.ContainsValue(code);

        private static object ValueOf(RangeClass cell)
        {
            var data = cell.Data();
            return data?.Formula == null ? data?.Value : new FormulaReader(data.Formula.Substring(1), cell).Result();
        }

        private static object Lookup(object key, RangeClass table, int column, object exact)
        {
            if (!(exact is bool b && !b))
                throw StandIn.NotModelled();
            foreach (var (row, _) in table.Sheet.CellMap.Keys.Where(k => k.Column == table.C1 && table.Contains(k.Row, k.Column)).OrderBy(k => k.Row))
                if (Same(ValueOf(new RangeClass(table.Sheet, row, table.C1, row, table.C1)), key))
                    return ValueOf(new RangeClass(table.Sheet, row, table.C1 + column - 1, row, table.C1 + column - 1));
            return Errors["#N/A"];
        }

        private static bool Same(object a, object b) =>
            a is string || b is string ? string.Equals(Convert.ToString(a), Convert.ToString(b), StringComparison.OrdinalIgnoreCase)
            : a != null && b != null && Convert.ToDouble(a) == Convert.ToDouble(b);

        /// <summary>Reads and evaluates a formula's text (without its =) on the sheet of its cell.</summary>
        private class FormulaReader
        {
            private readonly string _text;
            private readonly RangeClass _cell;
            private int _at;

            public FormulaReader(string text, RangeClass cell)
            {
                _text = text;
                _cell = cell;
            }

            public object Result() => Value(Next());

            private static object Value(object operand) => operand is RangeClass range ? ValueOf(range) : operand;

            private object Next()
            {
                while (_text[_at] == ' ') _at++;
                if (_text[_at] == '"')
                {
                    int end = _at;
                    do end = _text.IndexOf('"', end + 1) + 1; while (end < _text.Length && _text[end] == '"');
                    string literal = _text.Substring(_at + 1, end - _at - 2).Replace("\"\"", "\"");
                    _at = end;
                    return literal;
                }
                string error = Errors.Keys.FirstOrDefault(e => string.Compare(_text, _at, e, 0, e.Length, StringComparison.OrdinalIgnoreCase) == 0);
                if (error != null)
                {
                    _at += error.Length;
                    return Errors[error];
                }
                int stop = _text.IndexOfAny(new[] { '(', ',', ')' }, _at);
                string word = _text.Substring(_at, (stop < 0 ? _text.Length : stop) - _at).Trim();
                _at = stop < 0 ? _text.Length : stop;
                if (_at < _text.Length && _text[_at] == '(')
                {
                    var arguments = new List<object>();
                    while (_text[_at++] != ')')
                        if (_text[_at] != ')')
                            arguments.Add(Next());
                    return Call(word.ToUpperInvariant(), arguments);
                }
                if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                    return number;
                if (bool.TryParse(word, out bool truth))
                    return truth;
                return word.IndexOfAny("+-*/&^<>=%".ToCharArray()) < 0
                    ? new RangeClass(_cell.Sheet, 1, 1, WorksheetClass.MaxRow, WorksheetClass.MaxColumn).Resolve(word) : throw StandIn.NotModelled(word);
            }

            private object Call(string function, List<object> arguments)
            {
                switch (function)
                {
                    case "NA": return Errors["#N/A"];
                    case "ISERROR": return IsErrorValue(Value(arguments[0]));
                    case "VLOOKUP": return Lookup(Value(arguments[0]), (RangeClass)arguments[1], Convert.ToInt32(Value(arguments[2])), arguments.Count > 3 ? Value(arguments[3]) : true);
                    case "IF":
                        object condition = Value(arguments[0]);
                        return IsErrorValue(condition) ? condition
                            : condition is bool b ? (b ? Value(arguments[1]) : arguments.Count > 2 ? Value(arguments[2]) : false)
                            : Convert.ToDouble(condition) != 0 ? Value(arguments[1]) : arguments.Count > 2 ? Value(arguments[2]) : false;
                    default: throw StandIn.NotModelled(function);
                }
            }
        }
    }

    /// <summary>Data validation of cells; reading Type before Add throws, as Excel does.</summary>
    public class ValidationClass : Validation
    {
        private XlDVType? _type;

        public string Formula1 { get; private set; }
        public int Type => (int)(_type ?? throw new COMException("Application-defined or object-defined error", unchecked((int)0x800A03EC)));
        public bool IgnoreBlank { get; set; }
        public bool InCellDropdown { get; set; }
        public string InputTitle { get; set; }
        public string InputMessage { get; set; }
        public string ErrorTitle { get; set; }
        public string ErrorMessage { get; set; }
        public bool ShowError { get; set; }
        public bool ShowInput { get; set; }

        /// <summary>
        /// Validation already on the cell is simply overwritten, unlike Excel, where Add then
        /// raises an error. AlertStyle, Operator and Formula2 are ignored.
        /// </summary>
        public void Add(XlDVType Type, object AlertStyle, object Operator, object Formula1, object Formula2)
        {
            _type = Type;
            this.Formula1 = Convert.ToString(Formula1);
        }

        /// <summary>
        /// Only the type is cleared; Formula1, the messages and the flags keep their values, unlike
        /// Excel.
        /// </summary>
        public void Delete() => _type = null;
    }

    /// <summary>The tables (ListObjects) of a sheet.</summary>
    public class ListObjectsClass : ListObjects
    {
        internal readonly List<ListObjectClass> Items = new List<ListObjectClass>();
        private readonly WorksheetClass _sheet;

        internal ListObjectsClass(WorksheetClass sheet) => _sheet = sheet;

        public int Count => Items.Count;
        public ListObject this[object Index] => Index is string name ? Items.First(t => t.Name == name) : Items[Convert.ToInt32(Index) - 1];

        /// <summary>A table over the given range, its first row the headers (an empty header cell gets "ColumnN").</summary>
        public ListObject Add(XlListObjectSourceType SourceType, object Source, object LinkSource, XlYesNoGuess XlListObjectHasHeaders, object Destination, object TableStyleName)
        {
            // XlListObjectHasHeaders is ignored: the first row is always the header row. A range
            // overlapping another table is not rejected as in Excel.
            var range = (RangeClass)Source;
            for (int c = range.C1; c <= range.C2; c++)
                if (string.IsNullOrEmpty(Convert.ToString(_sheet.Cell(range.R1, c, false)?.Value)))
                    _sheet.Cell(range.R1, c, true).Value = "Column" + (c - range.C1 + 1);
            var table = new ListObjectClass(_sheet, range.R1, range.C1, range.R2, range.C2) { Name = "Table" + (_sheet.Workbook.SheetItems.Items.Sum(s => s.ListObjects.Count) + 1) };
            Items.Add(table);
            StandIn.Record("ListObjects.Add " + table.Name);
            return table;
        }

        public ListObject AddEx(XlListObjectSourceType SourceType, object Source, object LinkSource, XlYesNoGuess XlListObjectHasHeaders, object Destination, object TableStyleName) =>
            Add(SourceType, Source, LinkSource, XlListObjectHasHeaders, Destination, TableStyleName);

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    /// <summary>A table: a header row and data rows on its sheet; adding or deleting a row moves the cells below within its columns.</summary>
    public class ListObjectClass : ListObject
    {
        internal readonly WorksheetClass Sheet;
        internal readonly int Top, LeftColumn, RightColumn;
        internal int Bottom;

        internal ListObjectClass(WorksheetClass sheet, int top, int left, int bottom, int right)
        {
            Sheet = sheet;
            Top = top; LeftColumn = left; Bottom = bottom; RightColumn = right;
        }

        internal bool Contains(int row, int column) => row >= Top && row <= Bottom && column >= LeftColumn && column <= RightColumn;

        /// <summary>Moves the cells of the table's columns from the given row down by one (count 1) or up (count -1).</summary>
        internal void Shift(int fromRow, int count)
        {
            var moved = Sheet.CellMap.Where(k => k.Key.Row >= fromRow && k.Key.Column >= LeftColumn && k.Key.Column <= RightColumn).OrderBy(k => count * -k.Key.Row).ToList();
            foreach (var entry in moved)
            {
                Sheet.CellMap.Remove(entry.Key);
                if (count > 0 || entry.Key.Row > fromRow) Sheet.CellMap[(entry.Key.Row + count, entry.Key.Column)] = entry.Value;
            }
            Bottom += count;
        }

        public Application Application => Sheet.Application;
        public object Parent => Sheet;
        public string Name { get; set; }
        public string DisplayName { get => Name; set => Name = value; }
        public Range Range => new RangeClass(Sheet, Top, LeftColumn, Bottom, RightColumn);
        public Range DataBodyRange => Bottom > Top ? new RangeClass(Sheet, Top + 1, LeftColumn, Bottom, RightColumn) : null;
        /// <summary>
        /// Always null, and ShowTotals adds no totals row, unlike Excel.
        /// </summary>
        public Range TotalsRowRange => null;
        public ListColumns ListColumns => new ListColumnsClass(this);
        public ListRows ListRows => new ListRowsClass(this);
        public AutoFilter AutoFilter => throw StandIn.NotModelled();
        /// <summary>The XML map its columns are mapped to (ListColumn.XPath.SetValue), by column index.</summary>
        internal readonly Dictionary<int, (XmlMapClass Map, string Path)> XPaths = new Dictionary<int, (XmlMapClass, string)>();
        public XmlMap XmlMap => XPaths.Values.Select(x => x.Map).FirstOrDefault();
        public bool ShowTotals { get; set; }
        public object TableStyle { get; set; }

        public void Delete()
        {
            ((ListObjectsClass)Sheet.ListObjects).Items.Remove(this);
            Range.ClearContents();
        }

        /// <summary>A table keeps its header row and columns; its last row follows the range given.</summary>
        public void Resize(Range Range)
        {
            var range = (RangeClass)Range;
            if (range.R1 != Top || range.C1 != LeftColumn || range.C2 != RightColumn) throw StandIn.NotModelled();
            Bottom = range.R2;
        }
    }

    public class ListColumnsClass : ListColumns
    {
        private readonly ListObjectClass _table;

        internal ListColumnsClass(ListObjectClass table) => _table = table;

        public int Count => _table.RightColumn - _table.LeftColumn + 1;

        public ListColumn this[object Index]
        {
            get
            {
                int index = Index is string name
                    ? Enumerable.Range(1, Count).FirstOrDefault(i => string.Equals(Convert.ToString(_table.Sheet.Cell(_table.Top, _table.LeftColumn + i - 1, false)?.Value), name, StringComparison.OrdinalIgnoreCase))
                    : Convert.ToInt32(Index);
                if (index < 1 || index > Count) throw new COMException("Subscript out of range", unchecked((int)0x8002000B));
                return new ListColumnClass(_table, index);
            }
        }

        public ListColumn Add(object Position) => throw StandIn.NotModelled();
        public IEnumerator GetEnumerator() => Enumerable.Range(1, Count).Select(i => this[i]).ToList().GetEnumerator();
    }

    public class ListColumnClass : ListColumn
    {
        private readonly ListObjectClass _table;

        internal ListColumnClass(ListObjectClass table, int index)
        {
            _table = table;
            Index = index;
        }

        private int Column => _table.LeftColumn + Index - 1;

        public int Index { get; }
        public string Name { get => Convert.ToString(_table.Sheet.Cell(_table.Top, Column, false)?.Value); set => _table.Sheet.Cell(_table.Top, Column, true).Value = value; }
        public Range Range => new RangeClass(_table.Sheet, _table.Top, Column, _table.Bottom, Column);
        public Range DataBodyRange => _table.Bottom > _table.Top ? new RangeClass(_table.Sheet, _table.Top + 1, Column, _table.Bottom, Column) : null;
        public XPath XPath => new XPathClass(_table, Index);
        public ListDataFormat ListDataFormat => throw StandIn.NotModelled();
        public void Delete() => throw StandIn.NotModelled();
    }

    public class ListRowsClass : ListRows
    {
        private readonly ListObjectClass _table;

        internal ListRowsClass(ListObjectClass table) => _table = table;

        public int Count => _table.Bottom - _table.Top;

        public ListRow this[object Index]
        {
            get
            {
                int index = Convert.ToInt32(Index);
                if (index < 1 || index > Count) throw new COMException("Subscript out of range", unchecked((int)0x8002000B));
                return new ListRowClass(_table, index);
            }
        }

        /// <summary>Inserts an empty row at the position (1 = first data row), or appends one.</summary>
        public ListRow AddEx(object Position, object AlwaysInsert)
        {
            int index = Position == null || Position == Type.Missing ? Count + 1 : Convert.ToInt32(Position);
            _table.Shift(_table.Top + index, 1);
            return new ListRowClass(_table, index);
        }

        public IEnumerator GetEnumerator() => Enumerable.Range(1, Count).Select(i => this[i]).ToList().GetEnumerator();
    }

    public class ListRowClass : ListRow
    {
        private readonly ListObjectClass _table;

        internal ListRowClass(ListObjectClass table, int index)
        {
            _table = table;
            Index = index;
        }

        public int Index { get; }
        public object Parent => _table;
        public Range Range => new RangeClass(_table.Sheet, _table.Top + Index, _table.LeftColumn, _table.Top + Index, _table.RightColumn);
        public void Delete() => _table.Shift(_table.Top + Index, -1);
    }
}

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>The files embedded in a workbook (Add takes a file name and keeps its bytes).</summary>
    public class OLEObjectsClass : OLEObjects
    {
        internal readonly List<OLEObjectClass> Items = new List<OLEObjectClass>();

        public int Count => Items.Count;

        public OLEObject Add(object ClassType, object Filename, object Link, object DisplayAsIcon, object IconFileName, object IconIndex, object IconLabel, object Left, object Top, object Width, object Height)
        {
            var ole = new OLEObjectClass(this, System.IO.File.ReadAllBytes((string)Filename)) { Name = "Object " + (Items.Count + 1) };
            Items.Add(ole);
            StandIn.Record($"OLEObjects.Add {Filename}");
            return ole;
        }

        public object Delete()
        {
            Items.Clear();
            return true;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class OLEObjectClass : OLEObject
    {
        private readonly OLEObjectsClass _owner;

        internal OLEObjectClass(OLEObjectsClass owner, byte[] content)
        {
            _owner = owner;
            Content = content;
        }

        public byte[] Content { get; }
        public string Name { get; set; }
        public object Delete() => _owner.Items.Remove(this);
        public object Verb(XlOLEVerb Verb) => throw StandIn.NotModelled();
    }

    /// <summary>A sheet's hyperlinks: the cell each sits on, its address, sub-address, tip and text.</summary>
    public class HyperlinksClass : Hyperlinks
    {
        internal readonly List<Hyperlink> Items = new List<Hyperlink>();

        public int Count => Items.Count;

        /// <summary>
        /// The anchor cell's value is left unchanged, unlike Excel, which writes TextToDisplay, or
        /// else the address, into the cell.
        /// </summary>
        public object Add(object Anchor, string Address, object SubAddress, object ScreenTip, object TextToDisplay)
        {
            var link = new HyperlinkClass(this, Anchor as Range) { Address = Address, SubAddress = SubAddress as string, ScreenTip = ScreenTip as string, TextToDisplay = TextToDisplay as string };
            Items.Add(link);
            return link;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class HyperlinkClass : Hyperlink
    {
        private readonly HyperlinksClass _owner;

        internal HyperlinkClass(HyperlinksClass owner, Range range) { _owner = owner; Range = range; }

        public string Address { get; set; }
        public string SubAddress { get; set; }
        public string ScreenTip { get; set; }
        public string TextToDisplay { get; set; }
        public Range Range { get; }
        public void Delete() => _owner.Items.Remove(this);
    }

    /// <summary>A workbook's XML maps; Add names a map after its schema's root element, as Excel does.</summary>
    public class XmlMapsClass : XmlMaps
    {
        internal readonly List<XmlMapClass> Items = new List<XmlMapClass>();
        private readonly WorkbookClass _workbook;

        internal XmlMapsClass(WorkbookClass workbook) => _workbook = workbook;

        public int Count => Items.Count;

        public XmlMap Add(string Schema, object RootElementName)
        {
            // RootElementName is ignored; the first top-level element declaration of the schema
            // always names the map.
            var root = System.Xml.Linq.XDocument.Parse(Schema).Root.Elements().First(e => e.Name.LocalName == "element").Attribute("name").Value;
            var map = new XmlMapClass(_workbook) { Name = root + "_Map" };
            Items.Add(map);
            return map;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    /// <summary>An XML map: ImportXml fills the table columns mapped to it, one table row per repeating element.</summary>
    public class XmlMapClass : XmlMap
    {
        private readonly WorkbookClass _workbook;

        internal XmlMapClass(WorkbookClass workbook) => _workbook = workbook;

        private IEnumerable<ListObjectClass> Tables => _workbook.SheetItems.Items.SelectMany(s => ((ListObjectsClass)s.ListObjects).Items).Where(t => t.XPaths.Values.Any(x => x.Map == this));

        public string Name { get; set; }
        public object Parent => _workbook;

        public void Delete()
        {
            ((XmlMapsClass)_workbook.XmlMaps).Items.Remove(this);
            foreach (var table in Tables.ToList()) table.XPaths.Clear();
        }

        public XlXmlExportResult Export(string Url, object Overwrite) => throw StandIn.NotModelled();

        /// <summary>
        /// Overwrite is ignored: the mapped tables' data always get replaced, unlike Excel, which
        /// appends when Overwrite is false. The result is always success, and SheetChange is not
        /// raised.
        /// </summary>
        public XlXmlImportResult ImportXml(string XmlData, object Overwrite)
        {
            var rows = System.Xml.Linq.XDocument.Parse(XmlData).Root.Elements().ToList();
            foreach (var table in Tables)
            {
                foreach (var key in table.Sheet.CellMap.Keys.Where(k => k.Row > table.Top && k.Row <= table.Bottom && k.Column >= table.LeftColumn && k.Column <= table.RightColumn).ToList())
                    table.Sheet.CellMap.Remove(key);
                table.Bottom = table.Top + Math.Max(1, rows.Count);
                foreach (var column in table.XPaths)
                    for (int i = 0; i < rows.Count; i++)
                        table.Sheet.Cell(table.Top + 1 + i, table.LeftColumn + column.Key - 1, true).Value = rows[i].Element(column.Value.Path.Substring(column.Value.Path.LastIndexOf('/') + 1))?.Value;
            }
            StandIn.Record("XmlMap.ImportXml " + Name);
            return XlXmlImportResult.xlXmlImportSuccess;
        }
    }

    /// <summary>The XML path a table column is mapped to (null when it has none).</summary>
    public class XPathClass : XPath
    {
        private readonly ListObjectClass _table;
        private readonly int _column;

        internal XPathClass(ListObjectClass table, int column)
        {
            _table = table;
            _column = column;
        }

        public string Value => _table.XPaths.TryGetValue(_column, out var path) ? path.Path : null;

        /// <summary>
        /// SelectionNamespace and Repeating are ignored; the path's last step, as a child element
        /// name, is all ImportXml uses.
        /// </summary>
        public void SetValue(XmlMap Map, string XPath, object SelectionNamespace, object Repeating) => _table.XPaths[_column] = ((XmlMapClass)Map, XPath);
    }
}
