// Stand-in for Microsoft.Office.Interop.Excel: only the types and members the suite calls.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Excel's interop Application also inherits AppEvents_Event, so its events can be subscribed
    /// on it directly; this one extends only _Application, so subscribing needs a cast to
    /// AppEvents_Event.
    /// </summary>
    [ComImport, Guid("000208D5-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application { }

    [ComImport, Guid("7DFC17BB-8DCD-A30D-30B9-936752117ECC")]
    public interface _Application
    {
        Application Application { get; }
        Range Cells { get; }
        Workbook ActiveWorkbook { get; }
        dynamic ActiveSheet { get; }
        Range ActiveCell { get; }
        Window ActiveWindow { get; }
        Workbooks Workbooks { get; }
        Sheets Sheets { get; }
        Names Names { get; }
        /// <summary>
        /// In Excel, Range is a parameterized property taking Cell1 and Cell2; here it is a plain
        /// property, so Range[a, b] goes to the returned Range's own indexer as RowIndex and
        /// ColumnIndex.
        /// </summary>
        Range Range { get; }
        Core.CommandBars CommandBars { get; }
        dynamic Selection { get; }
        WorksheetFunction WorksheetFunction { get; }
        bool Interactive { get; set; }
        bool CellDragAndDrop { get; set; }
        bool Visible { get; set; }
        bool ScreenUpdating { get; set; }
        bool EnableEvents { get; set; }
        bool DisplayAlerts { get; set; }
        dynamic StatusBar { get; set; }
        XlCalculation Calculation { get; set; }
        XlWindowState WindowState { get; set; }
        string Version { get; }
        int Hwnd { get; }
        double Top { get; set; }
        double Left { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        double UsableWidth { get; }
        double UsableHeight { get; }
        void Calculate();
        void Quit();
        Range Intersect(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null, object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null, object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null);
        object Run(object Macro = null, object Arg1 = null, object Arg2 = null, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null, object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null, object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null);
    }

    [ComImport, Guid("DAF3C400-A2D9-A8F1-A6EF-BD91817CB7E9")]
    public interface Workbooks : IEnumerable
    {
        int Count { get; }
        Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null, object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null);
        Workbook Add(object Template = null);
    }

    /// <summary>
    /// Excel's Workbook also inherits WorkbookEvents_Event; this one does not.
    /// </summary>
    [ComImport, Guid("D339D233-C425-A66D-8176-E4EC848D9FBE")]
    public interface Workbook : _Workbook { }

    [ComImport, Guid("735DD335-14CE-A874-2C12-9B03F0965755")]
    public interface _Workbook
    {
        Application Application { get; }
        string Name { get; }
        string FullName { get; }
        string Path { get; }
        bool Saved { get; set; }
        bool ReadOnly { get; }
        bool HasVBProject { get; }
        Microsoft.Vbe.Interop.VBProject VBProject { get; }
        dynamic ActiveSheet { get; }
        Sheets Sheets { get; }
        Sheets Worksheets { get; }
        Names Names { get; }
        XmlMaps XmlMaps { get; }
        object BuiltinDocumentProperties { get; }
        dynamic CustomDocumentProperties { get; }
        Core.CustomXMLParts CustomXMLParts { get; }
        void Activate();
        bool CanCheckIn();
        void CheckIn(object SaveChanges = null, object Comments = null, object MakePublic = null);
        void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
        void Save();
        void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null, object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange, object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null);
        void Unprotect(object Password = null);
        void ExportAsFixedFormat(XlFixedFormatType Type, object Filename = null, object Quality = null, object IncludeDocProperties = null, object IgnorePrintAreas = null, object From = null, object To = null, object OpenAfterPublish = null, object FixedFormatExtClassPtr = null);
    }

    /// <summary>
    /// Excel's Worksheet also inherits DocEvents_Event; this one does not.
    /// </summary>
    [ComImport, Guid("A9B4D162-0B41-C762-45E6-F6855E83C152")]
    public interface Worksheet : _Worksheet { }

    [ComImport, Guid("2CA87D0D-AA62-E0F0-2E81-33341B69C205")]
    public interface _Worksheet
    {
        Application Application { get; }
        string Name { get; set; }
        object Parent { get; }
        XlSheetVisibility Visible { get; set; }
        bool ProtectContents { get; }
        Range Cells { get; }
        /// <summary>
        /// A plain property, as on _Application, not Excel's parameterized Range(Cell1, Cell2).
        /// </summary>
        Range Range { get; }
        Range UsedRange { get; }
        Hyperlinks Hyperlinks { get; }
        ListObjects ListObjects { get; }
        Shapes Shapes { get; }
        void Activate();
        void Delete();
        void Paste(object Destination = null, object Link = null);
        object OLEObjects(object Index = null);
        object PivotTables(object Index = null);
        void ExportAsFixedFormat(XlFixedFormatType Type, object Filename = null, object Quality = null, object IncludeDocProperties = null, object IgnorePrintAreas = null, object From = null, object To = null, object OpenAfterPublish = null, object FixedFormatExtClassPtr = null);
        void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null, object UserInterfaceOnly = null, object AllowFormattingCells = null, object AllowFormattingColumns = null, object AllowFormattingRows = null, object AllowInsertingColumns = null, object AllowInsertingRows = null, object AllowInsertingHyperlinks = null, object AllowDeletingColumns = null, object AllowDeletingRows = null, object AllowSorting = null, object AllowFiltering = null, object AllowUsingPivotTables = null);
        void Unprotect(object Password = null);
    }

    [ComImport, Guid("5622B660-2042-6110-78F9-AB3E280FDF72")]
    public interface Sheets : IEnumerable { int Count { get; } dynamic this[object Index] { get; } object Add(object Before = null, object After = null, object Count = null, object Type = null); }

    [ComImport, Guid("7509A185-CFDF-5A0C-377B-924DBD942662")]
    public interface Range : IEnumerable
    {
        dynamic this[object RowIndex, object ColumnIndex = null] { get; set; }
        Application Application { get; }
        object Parent { get; }
        Worksheet Worksheet { get; }
        ListObject ListObject { get; }
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range EntireRow { get; }
        Range EntireColumn { get; }
        dynamic Text { get; }
        dynamic Hidden { get; set; }
        dynamic HorizontalAlignment { get; set; }
        dynamic VerticalAlignment { get; set; }
        dynamic WrapText { get; set; }
        dynamic Orientation { get; set; }
        dynamic AddIndent { get; set; }
        dynamic IndentLevel { get; set; }
        dynamic ShrinkToFit { get; set; }
        dynamic ReadingOrder { get; set; }
        dynamic MergeCells { get; set; }
        dynamic Name { get; set; }
        /// <summary>
        /// Excel's Offset and Resize take row and column arguments; here they are plain properties,
        /// so Offset[r, c] indexes the returned Range through this[RowIndex, ColumnIndex] instead.
        /// </summary>
        Range Offset { get; }
        Range Resize { get; }
        int Count { get; }
        int Row { get; }
        int Column { get; }
        dynamic Address { get; }
        dynamic Value { get; set; }
        dynamic Value2 { get; set; }
        dynamic Formula { get; set; }
        dynamic FormulaLocal { get; set; }
        dynamic FormulaR1C1 { get; set; }
        dynamic NumberFormat { get; set; }
        dynamic HasFormula { get; }
        dynamic Locked { get; set; }
        dynamic Left { get; }
        dynamic Top { get; }
        dynamic Width { get; }
        dynamic Height { get; }
        Comment Comment { get; }
        dynamic Font { get; }
        Interior Interior { get; }
        Hyperlinks Hyperlinks { get; }
        Validation Validation { get; }
        string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null);
        object get_Value(object RangeValueDataType = null);
        Comment AddComment(object Text = null);
        void ClearComments();
        object ClearContents();
        object ClearFormats();
        object Cut(object Destination = null);
        object AutoFilter(object Field = null, object Criteria1 = null, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlAnd, object Criteria2 = null, object VisibleDropDown = null);
        object Copy(object Destination = null);
        object Delete(object Shift = null);
        object Insert(object Shift = null, object CopyOrigin = null);
        object PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone, object SkipBlanks = null, object Transpose = null);
        object Select();
        Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null, XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null, object MatchByte = null, object SearchFormat = null);
        Range FindNext(object After = null);
        Range SpecialCells(XlCellType Type, object Value = null);
    }

    [ComImport, Guid("DB6EEB57-E9B1-BC1D-BFBE-66C280B4B557")]
    public interface Name { string Name { get; set; } string Comment { get; set; } string Value { get; set; } string RefersTo { get; set; } Range RefersToRange { get; } bool Visible { get; set; } void Delete(); }

    [ComImport, Guid("1A184147-6A58-A8A1-2CD5-75D36BF4B3C9")]
    public interface Names : IEnumerable { int Count { get; } Name Item(object Index = null, object IndexLocal = null, object RefersTo = null); Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null, object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null); }

    [ComImport, Guid("6CEE64E6-EF3B-B39F-B6C9-86B8D5ACB5E3")]
    public interface Window { Application Application { get; } bool DisplayFormulas { get; set; } bool FreezePanes { get; set; } double Zoom { get; set; } Pane ActivePane { get; } Panes Panes { get; } }

    public interface Pane { int PointsToScreenPixelsX(int Points); int PointsToScreenPixelsY(int Points); int ScrollColumn { get; set; } int ScrollRow { get; set; } }

    public interface Panes : IEnumerable { int Count { get; } Pane this[int Index] { get; } }

    [ComImport, Guid("ECA4CA8A-2D2C-0498-898B-88EB6BFEBF7F")]
    public interface ListObject
    {
        Application Application { get; }
        object Parent { get; }
        string Name { get; set; }
        string DisplayName { get; set; }
        Range Range { get; }
        Range DataBodyRange { get; }
        Range TotalsRowRange { get; }
        ListColumns ListColumns { get; }
        ListRows ListRows { get; }
        AutoFilter AutoFilter { get; }
        XmlMap XmlMap { get; }
        bool ShowTotals { get; set; }
        object TableStyle { get; set; }
        void Delete();
        void Resize(Range Range);
    }

    [ComImport, Guid("733DD978-2248-1E50-30CF-99097CBFCDA9")]
    public interface ListObjects : IEnumerable { int Count { get; } ListObject this[object Index] { get; } ListObject Add(XlListObjectSourceType SourceType = XlListObjectSourceType.xlSrcRange, object Source = null, object LinkSource = null, XlYesNoGuess XlListObjectHasHeaders = XlYesNoGuess.xlGuess, object Destination = null, object TableStyleName = null); ListObject AddEx(XlListObjectSourceType SourceType = XlListObjectSourceType.xlSrcRange, object Source = null, object LinkSource = null, XlYesNoGuess XlListObjectHasHeaders = XlYesNoGuess.xlGuess, object Destination = null, object TableStyleName = null); }

    [ComImport, Guid("993B5AA2-13F0-876D-7186-14E952B20F96")]
    public interface ListColumn { void Delete(); int Index { get; } string Name { get; set; } Range Range { get; } Range DataBodyRange { get; } XPath XPath { get; } ListDataFormat ListDataFormat { get; } }

    [ComImport, Guid("A8CFD257-E2B8-85A1-4D01-3B832B89E62E")]
    public interface ListColumns : IEnumerable { int Count { get; } ListColumn this[object Index] { get; } ListColumn Add(object Position = null); }

    [ComImport, Guid("1630A33D-5C2C-7794-D04F-066AAE504F4D")]
    public interface ListRow { int Index { get; } object Parent { get; } Range Range { get; } void Delete(); }

    [ComImport, Guid("252979C2-DA77-AAFD-3397-CD0B371FB097")]
    public interface ListRows : IEnumerable { int Count { get; } ListRow this[object Index] { get; } ListRow AddEx(object Position = null, object AlwaysInsert = null); }

    [ComImport, Guid("BCFB4581-CB1F-7E7E-B3E0-D0BA3BE2AA52")]
    public interface ListDataFormat { XlListDataType Type { get; } }

    [ComImport, Guid("C283E674-D7B7-7ADB-6340-4A904E29C630")]
    public interface XPath { string Value { get; } void SetValue(XmlMap Map, string XPath, object SelectionNamespace = null, object Repeating = null); }

    [ComImport, Guid("C41206D3-74C2-F934-6EF5-E7626CCA6CC7")]
    public interface XmlMap { string Name { get; set; } object Parent { get; } void Delete(); XlXmlExportResult Export(string Url, object Overwrite = null); XlXmlImportResult ImportXml(string XmlData, object Overwrite = null); }

    public enum XlXmlImportResult { xlXmlImportSuccess, xlXmlImportElementsTruncated, xlXmlImportValidationFailed }

    public enum XlXmlExportResult { xlXmlExportSuccess, xlXmlExportValidationFailed }

    [ComImport, Guid("519E5470-DDFC-E96C-8CF4-8C240D19F720")]
    public interface XmlMaps : IEnumerable { int Count { get; } XmlMap Add(string Schema, object RootElementName = null); }

    [ComImport, Guid("96B8E091-9D60-D7FC-7546-5E5B08CE9CCF")]
    public interface AutoFilter { Filters Filters { get; } void ShowAllData(); }

    [ComImport, Guid("57F42BD6-0C33-8E7C-058C-BAA0F1D6164F")]
    public interface Filter { bool On { get; } dynamic Criteria1 { get; } dynamic Criteria2 { get; } XlAutoFilterOperator Operator { get; } }

    [ComImport, Guid("E251F328-788A-5288-B68F-54141016E6B8")]
    public interface Filters : IEnumerable { int Count { get; } Filter this[int Index] { get; } }

    [ComImport, Guid("16CA875A-22D2-683E-FB5A-68C97B39ECD5")]
    public interface Hyperlink { string Address { get; set; } string SubAddress { get; set; } string ScreenTip { get; set; } string TextToDisplay { get; set; } Range Range { get; } void Delete(); }

    [ComImport, Guid("1653C9DF-5244-8CD2-0DD6-A08C542AEA15")]
    public interface Hyperlinks : IEnumerable { int Count { get; } object Add(object Anchor, string Address, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null); }

    public interface TextFrame { float MarginLeft { get; set; } float MarginTop { get; set; } Characters Characters(object Start = null, object Length = null); }

    public interface Characters { dynamic Font { get; } string Text { get; set; } }

    [ComImport, Guid("237BBD94-B823-52FE-EB6A-C2C0BF8DD124")]
    public interface Shape { TextFrame TextFrame { get; } string Name { get; set; } string Title { get; set; } float Left { get; set; } float Top { get; set; } float Width { get; set; } float Height { get; set; } void Delete(); }

    [ComImport, Guid("32F7693B-04AA-953E-3D3E-260B6831CDBD")]
    public interface Shapes : IEnumerable { int Count { get; } Shape AddPicture(string Filename, Core.MsoTriState LinkToFile, Core.MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height); }

    [ComImport, Guid("679351C3-E5EB-044D-E0AA-B01C5F2F3BBD")]
    public interface PivotTable { string Name { get; set; } object RefreshTable(); }

    [ComImport, Guid("690F856F-630B-E822-22F2-A38A39F41D8A")]
    public interface PivotTables : IEnumerable { int Count { get; } }

    [ComImport, Guid("E4A3BB1D-D229-893A-326E-6E66AC749C4F")]
    public interface OLEObject { string Name { get; set; } object Delete(); object Verb(XlOLEVerb Verb = XlOLEVerb.xlVerbPrimary); }

    [ComImport, Guid("3E1E2C51-7A0B-4C9E-9A7F-0F2C8B3D6E41")]
    public interface OLEObjects : IEnumerable { int Count { get; } OLEObject Add(object ClassType = null, object Filename = null, object Link = null, object DisplayAsIcon = null, object IconFileName = null, object IconIndex = null, object IconLabel = null, object Left = null, object Top = null, object Width = null, object Height = null); object Delete(); }

    public enum XlOLEVerb { xlVerbPrimary = 1, xlVerbOpen = 2 }

    [ComImport, Guid("10B10109-7248-5704-019D-04DA4FD1C23A")]
    public interface Comment { string Text(object Text = null, object Start = null, object Overwrite = null); object Delete(); bool Visible { get; set; } string Author { get; } Shape Shape { get; } }

    [ComImport, Guid("70FA5056-02C0-845D-7AD8-ECE5E5842E6C")]
    public interface Interior { dynamic PatternColorIndex { get; set; } dynamic ThemeColor { get; set; } dynamic TintAndShade { get; set; } dynamic PatternTintAndShade { get; set; } dynamic Pattern { get; set; } dynamic Color { get; set; } dynamic ColorIndex { get; set; } }

    [ComImport, Guid("E74E6456-C4D9-9262-40F8-4394E6A80833")]
    public interface Validation
    {
        int Type { get; }
        bool IgnoreBlank { get; set; }
        bool InCellDropdown { get; set; }
        string InputTitle { get; set; }
        string InputMessage { get; set; }
        string ErrorTitle { get; set; }
        string ErrorMessage { get; set; }
        bool ShowError { get; set; }
        bool ShowInput { get; set; }
        void Add(XlDVType Type, object AlertStyle = null, object Operator = null, object Formula1 = null, object Formula2 = null);
        void Delete();
    }

    public interface WorksheetFunction { bool IsError(object Arg1); object VLookup(object Arg1, object Arg2, object Arg3, object Arg4 = null); }

    [ComImport, Guid("CF36FA81-DC2D-6304-82A7-C689C40EC498")]
    public interface FileDialog { }

    [ComImport, Guid("26FF7436-B42A-5C00-5EBC-0051A00B19F4")]
    public interface Sheet { }

    /// <summary>
    /// Numbered 0 to 6 in declaration order here, whereas in Excel xlAnd is 1 and xlFilterValues is
    /// 7.
    /// </summary>
    public enum XlAutoFilterOperator { xlAnd, xlBottom10Items, xlBottom10Percent, xlFilterDynamic, xlFilterValues, xlTop10Items, xlTop10Percent }

    /// <summary>
    /// This and most single-member enums below take the default value 0, where Excel gives other
    /// values: xlCalculationManual is -4135, xlPasteAll -4104, xlA1 1 and xlNext 1.
    /// </summary>
    public enum XlCalculation { xlCalculationManual }

    public enum XlCellType { xlCellTypeFormulas }

    public enum XlColorIndex { xlColorIndexAutomatic }

    public enum XlDVAlertStyle { xlValidAlertStop }

    public enum XlDVType { xlValidateList }

    /// <summary>
    /// xlShiftToLeft and xlShiftUp are 0 and 1 here but -4159 and -4162 in Excel; the insert
    /// directions below differ too, Excel's xlShiftDown being -4121.
    /// </summary>
    public enum XlDeleteShiftDirection { xlShiftToLeft, xlShiftUp }

    /// <summary>
    /// 0, 1 and 2 here; Excel's values for these formats are 51, 52 and 20.
    /// </summary>
    public enum XlFileFormat { xlOpenXMLWorkbook, xlOpenXMLWorkbookMacroEnabled, xlTextWindows }

    public enum XlFileDialogType { msoFileDialogOpen = 1, msoFileDialogSaveAs, msoFileDialogFilePicker, msoFileDialogFolderPicker }

    public enum XlFixedFormatType { xlTypePDF, xlTypeXPS }

    public enum Constants { xlContext = -5002 }

    public enum XlFindLookIn { xlValues }

    public enum XlFormatConditionOperator { xlBetween }

    public enum XlHAlign { xlHAlignGeneral }

    public enum XlInsertFormatOrigin { xlFormatFromLeftOrAbove }

    public enum XlInsertShiftDirection { xlShiftDown, xlShiftToRight }

    public enum XlListDataType { xlListDataTypeCurrency, xlListDataTypeDateTime, xlListDataTypeNumber }

    public enum XlListObjectSourceType { xlSrcRange }

    public enum XlLookAt { xlPart }

    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone }

    public enum XlPasteType { xlPasteAll }

    /// <summary>
    /// xlPatternNone is 0 here, -4142 in Excel; xlPatternSolid is 1 in both.
    /// </summary>
    public enum XlPattern { xlPatternNone, xlPatternSolid }

    public enum XlReferenceStyle { xlA1 }

    public enum XlSaveAsAccessMode { xlNoChange }

    public enum XlSearchDirection { xlNext }

    public enum XlSearchOrder { xlByRows }

    /// <summary>
    /// Hidden, VeryHidden and Visible are 0, 1 and 2 here; in Excel they are 0, 2 and -1.
    /// </summary>
    public enum XlSheetVisibility { xlSheetHidden, xlSheetVeryHidden, xlSheetVisible }

    public enum XlThemeColor { xlThemeColorAccent6 }

    public enum XlVAlign { xlVAlignBottom }

    /// <summary>
    /// 0 and 1 here; Excel's xlMaximized is -4137 and xlMinimized -4140.
    /// </summary>
    public enum XlWindowState { xlMaximized, xlMinimized }

    /// <summary>
    /// xlNo is 1 and xlYes 2 here; Excel has xlYes 1 and xlNo 2, only xlGuess (0) agreeing.
    /// </summary>
    public enum XlYesNoGuess { xlGuess, xlNo, xlYes }

    /// <summary>get_Range(Cell1, Cell2), the accessor form of Excel's indexed Range property.</summary>
    public static class RangeAccessor
    {
        /// <summary>
        /// Excel's interop declares get_Range on _Application and _Worksheet themselves; here it is
        /// an extension that goes through the plain Range property's indexer, so Cell1 and Cell2
        /// reach this stub's Range as RowIndex and ColumnIndex.
        /// </summary>
        public static Range get_Range(this _Application app, object Cell1, object Cell2 = null) => (Range)(object)app.Range[Cell1, Cell2];
        public static Range get_Range(this _Worksheet sheet, object Cell1, object Cell2 = null) => (Range)(object)sheet.Range[Cell1, Cell2];
    }
}
