// Stand-in for Microsoft.Office.Interop.Word: only the types and members the suite calls.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Declares Word's automation objects as COM-imported interfaces together with the enums their
    /// members take, so that the suite compiles and calls Word through them. Application names
    /// ApplicationClass as its coclass. The interfaces reach one another through properties, for
    /// example Document to Range, Tables, Fields and MailMerge, and Range to Font, Cells and Find.
    /// </summary>
    [ComImport, Guid("00020970-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application
    {
        Application Application { get; }
        Document ActiveDocument { get; }
        string ActivePrinter { get; set; }
        Window ActiveWindow { get; }
        Core.CommandBars CommandBars { get; }
        int Height { get; set; }
        int Left { get; set; }
        int Top { get; set; }
        int Width { get; set; }
        Options Options { get; }
        bool ScreenUpdating { get; set; }
        Selection Selection { get; }
        string StatusBar { get; set; }
        SystemObject System { get; }
        string Version { get; }
        object Run(string MacroName, object varg1 = null, object varg2 = null, object varg3 = null, object varg4 = null, object varg5 = null, object varg6 = null, object varg7 = null, object varg8 = null, object varg9 = null, object varg10 = null, object varg11 = null, object varg12 = null, object varg13 = null, object varg14 = null, object varg15 = null, object varg16 = null, object varg17 = null, object varg18 = null, object varg19 = null, object varg20 = null, object varg21 = null, object varg22 = null, object varg23 = null, object varg24 = null, object varg25 = null, object varg26 = null, object varg27 = null, object varg28 = null, object varg29 = null, object varg30 = null);
    }

    public partial interface _Application
    {
        Document ActiveDocument { get; }
        void Activate();
    }

    public partial interface Documents
    {
        int Count { get; }
        Application Application { get; }
        Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null);
    }

    [ComImport, Guid("0002096B-0000-0000-C000-000000000046")]
    public interface Document : _Document
    {
        string FullName { get; }
        string Path { get; }
        bool Saved { get; set; }
        new dynamic CustomDocumentProperties { get; }
        bool Undo([Optional] ref object Times);
        bool ReadOnly { get; }
        bool HasVBProject { get; }
        object BuiltInDocumentProperties { get; }
        Core.CustomXMLParts CustomXMLParts { get; }
        Window ActiveWindow { get; }
        Bookmarks Bookmarks { get; }
        Range Content { get; }
        ContentControls ContentControls { get; }
        Fields Fields { get; }
        InlineShapes InlineShapes { get; }
        MailMerge MailMerge { get; }
        Sections Sections { get; }
        Tables Tables { get; }
        TablesOfContents TablesOfContents { get; }
        Hyperlinks Hyperlinks { get; }
        object CommandBars { get; }
        Variables Variables { get; }
        void Activate();
        bool CanCheckin();
        void CheckIn(bool SaveChanges = true, object Comments = null, bool MakePublic = false);
        void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, [Optional] bool OpenAfterExport, [Optional] WdExportOptimizeFor OptimizeFor, [Optional] WdExportRange Range, [Optional] int From, [Optional] int To, [Optional] WdExportItem Item, [Optional] bool IncludeDocProps, [Optional] bool KeepIRM, [Optional] WdExportCreateBookmarks CreateBookmarks, [Optional] bool DocStructureTags, [Optional] bool BitmapMissingFonts, [Optional] bool UseISO19005_1, [Optional] ref object FixedFormatExtClassPtr);
        Range GoTo([Optional] ref object What, [Optional] ref object Which, [Optional] ref object Count, [Optional] ref object Name);
        void PrintOut([Optional] ref object Background, [Optional] ref object Append, [Optional] ref object Range, [Optional] ref object OutputFileName, [Optional] ref object From, [Optional] ref object To, [Optional] ref object Item, [Optional] ref object Copies, [Optional] ref object Pages, [Optional] ref object PageType, [Optional] ref object PrintToFile, [Optional] ref object Collate, [Optional] ref object ActivePrinterMacGX, [Optional] ref object ManualDuplexPrint, [Optional] ref object PrintZoomColumn, [Optional] ref object PrintZoomRow, [Optional] ref object PrintZoomPaperWidth, [Optional] ref object PrintZoomPaperHeight);
        Range Range([Optional] ref object Start, [Optional] ref object End);
        void Save();
        void SaveAs2(object FileName = null, object FileFormat = null, object LockComments = null, object Password = null, object AddToRecentFiles = null, object WritePassword = null, object ReadOnlyRecommended = null, object EmbedTrueTypeFonts = null, object SaveNativePictureFormat = null, object SaveFormsData = null, object SaveAsAOCELetter = null, object Encoding = null, object InsertLineBreaks = null, object AllowSubstitutions = null, object LineEnding = null, object AddBiDiMarks = null, object CompatibilityMode = null);
        void UndoClear();
        void Unprotect([Optional] ref object Password);
    }

    public partial interface _Document
    {
        ContentControls ContentControls { get; }
        Fields Fields { get; }
        Tables Tables { get; }
        void Save();
    }

    [ComImport, Guid("11E6F4BA-5735-DD18-D39D-BBD736560555")]
    public interface Window { string Caption { get; } Selection Selection { get; } int Left { get; set; } int Top { get; set; } int Height { get; set; } int UsableWidth { get; } void ToggleRibbon(); View View { get; } Application Application { get; } WdWindowState WindowState { get; set; } }

    [ComImport, Guid("1ECE9178-989B-A202-E857-5F399D5DF9A1")]
    public interface View { bool ShowFieldCodes { get; set; } WdViewType Type { get; set; } WdSeekView SeekView { get; set; } }

    [ComImport, Guid("325AE321-C7D9-19BB-1737-1A1E70C40204")]
    public interface Options { bool Pagination { get; set; } }

    [ComImport, Guid("46E21F04-2DA7-FD85-BA6C-4877430BC560")]
    public interface SystemObject { WdCursorType Cursor { get; set; } }

    [ComImport, Guid("00020975-0000-0000-C000-000000000046")]
    public interface Selection
    {
        Application Application { get; }
        Document Document { get; }
        Range Range { get; }
        Tables Tables { get; }
        Hyperlinks Hyperlinks { get; }
        Fields Fields { get; }
        Font Font { get; }
        ParagraphFormat ParagraphFormat { get; }
        InlineShapes InlineShapes { get; }
        void Collapse([Optional] ref object Direction);
        int Delete([Optional] ref object Unit, [Optional] ref object Count);
        Range GoTo([Optional] ref object What, [Optional] ref object Which, [Optional] ref object Count, [Optional] ref object Name);
    }

    [ComImport, Guid("0002095E-0000-0000-C000-000000000046")]
    public interface Range
    {
        Application Application { get; }
        bool InRange(Range Range);
        Document Document { get; }
        string Text { get; set; }
        PageSetup PageSetup { get; }
        Find Find { get; }
        Words Words { get; }
        Paragraphs Paragraphs { get; }
        Hyperlinks Hyperlinks { get; }
        Bookmarks Bookmarks { get; }
        int Start { get; set; }
        int End { get; set; }
        int Bold { get; set; }
        int Italic { get; set; }
        Font Font { get; set; }
        ParagraphFormat ParagraphFormat { get; set; }
        object Style { get; set; }
        Tables Tables { get; }
        Cells Cells { get; }
        Fields Fields { get; }
        ContentControls ContentControls { get; }
        InlineShapes InlineShapes { get; }
        Shading Shading { get; }
        void PasteAndFormat(WdRecoveryType Type);
        void Copy();
        void Cut();
        void Paste();
        int Delete([Optional] ref object Unit, [Optional] ref object Count);
        void InsertAfter(string Text);
        void InsertBreak([Optional] ref object Type);
        void Select();
    }

    [ComImport, Guid("F8674671-1602-0AC4-AF17-8283BE9F6A3B")]
    public interface Bookmark { string Name { get; } Range Range { get; } void Delete(); }

    [ComImport, Guid("29335F14-CA99-104D-D902-04D34B78ACA9")]
    public interface Bookmarks : IEnumerable { int Count { get; } bool ShowHidden { get; set; } Bookmark Add(string Name, [Optional] ref object Range); }

    [ComImport, Guid("1FD4CA42-ED02-F339-BC95-FA9E0E69D51B")]
    public interface Chart { ChartData ChartData { get; } }

    [ComImport, Guid("C3EF541A-3EFA-0AD4-EFA4-DFA3FC03E9C3")]
    public interface ChartData { object Workbook { get; } }

    [ComImport, Guid("C278DDAF-CA87-BB64-1A97-F9BE76799D24")]
    public interface ContentControl
    {
        string ID { get; }
        string Tag { get; set; }
        string Title { get; set; }
        bool LockContentControl { get; set; }
        bool LockContents { get; set; }
        ContentControl ParentContentControl { get; }
        Range Range { get; }
        void Delete(bool DeleteContents = false);
        void SetPlaceholderText(object BuildingBlock = null, object Range = null, object Text = null);
    }

    [ComImport, Guid("C4E3D5DF-78D7-183C-2448-7ED92A880A9A")]
    public interface ContentControls : IEnumerable { int Count { get; } ContentControl this[object Index] { get; } ContentControl Add(WdContentControlType Type, [Optional] ref object Range); }

    [ComImport, Guid("1F40718D-A75F-498C-9059-B72221152C92")]
    public interface Field { bool ShowCodes { get; set; } Range Code { get; } void Update(); }

    [ComImport, Guid("00020930-0000-0000-C000-000000000046")]
    public interface Fields : IEnumerable { int Count { get; } int Update(); Field Add(Range Range, [Optional] ref object Type, [Optional] ref object Text, [Optional] ref object PreserveFormatting); }

    [ComImport, Guid("6665070E-447C-A7E4-DDEE-D7EEA738EAC0")]
    public interface Font
    {
        int AllCaps { get; set; } WdAnimation Animation { get; set; } int Bold { get; set; } WdColor Color { get; set; } int DoubleStrikeThrough { get; set; }
        int Emboss { get; set; } WdEmphasisMark EmphasisMark { get; set; } int Engrave { get; set; } int Hidden { get; set; } int Italic { get; set; }
        string Name { get; set; } int Outline { get; set; } int Scaling { get; set; } int Shadow { get; set; } float Size { get; set; }
        int SmallCaps { get; set; } int StrikeThrough { get; set; } int Subscript { get; set; } int Superscript { get; set; }
        WdUnderline Underline { get; set; } WdColor UnderlineColor { get; set; }
    }

    [ComImport, Guid("72246E9A-B2AD-7652-D19A-18CD17B147AB")]
    public interface ParagraphFormat { int PageBreakBefore { get; set; } WdParagraphAlignment Alignment { get; set; } }

    [ComImport, Guid("BB36E221-14FD-BBC9-9AA4-DDC18ED8EA76")]
    public interface InlineShape { Range Range { get; } OLEFormat OLEFormat { get; } string Title { get; set; } Chart Chart { get; } Core.MsoTriState HasChart { get; } float Height { get; set; } float Width { get; set; } void Delete(); }

    [ComImport, Guid("7A4529FD-0C00-69FF-2C4A-7C260E6662A1")]
    public interface InlineShapes : IEnumerable { int Count { get; } InlineShape this[int Index] { get; } InlineShape AddOLEObject([Optional] ref object ClassType, [Optional] ref object FileName, [Optional] ref object LinkToFile, [Optional] ref object DisplayAsIcon, [Optional] ref object IconFileName, [Optional] ref object IconIndex, [Optional] ref object IconLabel, [Optional] ref object Range); InlineShape AddPicture(string FileName, object LinkToFile = null, object SaveWithDocument = null, object Range = null); }

    [ComImport, Guid("4F2BA127-936D-6E24-6F9E-27BEABB4FFC6")]
    public interface MailMerge
    {
        MailMergeDataSource DataSource { get; }
        MailMergeFields Fields { get; }
        WdMailMergeMainDocType MainDocumentType { get; set; }
        int ViewMailMergeFieldCodes { get; set; }
        void OpenDataSource(string Name, [Optional] ref object Format, [Optional] ref object ConfirmConversions, [Optional] ref object ReadOnly, [Optional] ref object LinkToSource, [Optional] ref object AddToRecentFiles, [Optional] ref object PasswordDocument, [Optional] ref object PasswordTemplate, [Optional] ref object Revert, [Optional] ref object WritePasswordDocument, [Optional] ref object WritePasswordTemplate, [Optional] ref object Connection, [Optional] ref object SQLStatement, [Optional] ref object SQLStatement1, [Optional] ref object OpenExclusive, [Optional] ref object SubType);
    }

    [ComImport, Guid("B39105C2-249D-986E-5E43-7D23304B5B20")]
    public interface MailMergeDataSource { string QueryString { get; set; } WdMailMergeActiveRecord ActiveRecord { get; set; } }

    [ComImport, Guid("34C8D72D-B6DC-FD07-A499-96D6B3DD89AD")]
    public interface MailMergeField { Range Code { get; } WdFieldType Type { get; } void Delete(); }

    [ComImport, Guid("958D4F53-D82B-F282-EFBF-87DFED83CF5E")]
    public interface MailMergeFields : IEnumerable { int Count { get; } MailMergeField Add(Range Range, string Name); }

    [ComImport, Guid("89669D6A-73EE-040C-1DFD-E719194DDD6B")]
    public interface Table { void Select(); bool AllowPageBreaks { get; set; } void AutoFitBehavior(WdAutoFitBehavior Behavior); string ID { get; set; } Borders Borders { get; } Cell Cell(int Row, int Column); void Delete(); Columns Columns { get; } Rows Rows { get; } Range Range { get; } object Parent { get; } }

    [ComImport, Guid("7777326C-469E-0384-9E2A-9703C2F49E2E")]
    public interface Tables : IEnumerable { int Count { get; } Table this[int Index] { get; } Table Add(Range Range, int NumRows, int NumColumns, [Optional] ref object DefaultTableBehavior, [Optional] ref object AutoFitBehavior); }

    [ComImport, Guid("EF06DE04-E587-E231-02F9-0FF30501A867")]
    public interface TablesOfContents : IEnumerable { int Count { get; } TableOfContents this[int Index] { get; } }

    [ComImport, Guid("A42BC922-43F6-CBB8-CB4F-6AE7C865A27A")]
    public interface TableOfContents { void Update(); }

    [ComImport, Guid("B1CCEBF7-17B9-57FD-0FE9-6CB326FA9816")]
    public interface Cell { int RowIndex { get; } int ColumnIndex { get; } Range Range { get; } float LeftPadding { get; set; } float RightPadding { get; set; } float Width { get; set; } Shading Shading { get; } }

    [ComImport, Guid("9130B117-3E92-FCA5-21BE-F230BB7F33A3")]
    public interface Cells : IEnumerable { int Count { get; } Cell this[int Index] { get; } Shading Shading { get; } }

    [ComImport, Guid("D165AC47-DB50-587D-23DF-BC99FDBF84A1")]
    public interface Column { int Index { get; } Cells Cells { get; } }

    [ComImport, Guid("F0943BAF-AD6F-7080-6FB7-FF6574AF124B")]
    public interface Columns : IEnumerable { int Count { get; } Column this[int Index] { get; } }

    [ComImport, Guid("8C56E796-50BA-7C5A-DEB7-AB349CF68734")]
    public interface Row { Range Range { get; } Cells Cells { get; } void Delete(); }

    [ComImport, Guid("6674A68D-A9F9-5191-F6F4-D9608709EBF3")]
    public interface Rows : IEnumerable { int Count { get; } Row First { get; } Row Last { get; } Row this[int Index] { get; } Row Add([Optional] ref object BeforeRow); }

    [ComImport, Guid("90204201-3788-FC33-A98A-C3DCB08571D0")]
    public interface Shading { WdColorIndex BackgroundPatternColorIndex { get; set; } WdColor ForegroundPatternColor { get; set; } WdTextureIndex Texture { get; set; } WdColor BackgroundPatternColor { get; set; } }

    [ComImport, Guid("36EEA7F2-98E9-6F19-2C11-B3990AEB6DAA")]
    public interface Style { }

    [ComImport, Guid("85758D92-7A11-B856-4338-E960D70E5BC6")]
    public interface Hyperlink { string Address { get; set; } string SubAddress { get; set; } string ScreenTip { get; set; } string TextToDisplay { get; set; } Range Range { get; } }

    [ComImport, Guid("66D0A5F6-543A-E2F7-B75A-1DFB660D2428")]
    public interface Hyperlinks : IEnumerable { int Count { get; } Hyperlink Add(object Anchor, [Optional] ref object Address, [Optional] ref object SubAddress, [Optional] ref object ScreenTip, [Optional] ref object TextToDisplay, [Optional] ref object Target); }

    [ComImport, Guid("B53F2AEB-722B-653E-BE0D-BC54ED089EB9")]
    public interface Section { HeadersFooters Headers { get; } HeadersFooters Footers { get; } }

    [ComImport, Guid("1DB02B90-7B29-83C5-464D-DCC4500D5689")]
    public interface Sections : IEnumerable { int Count { get; } }

    [ComImport, Guid("19E52A7E-B9E7-E9BB-F1B9-4471A1D1C41B")]
    public interface HeaderFooter { Range Range { get; } }

    [ComImport, Guid("AC80F1D5-EE91-8E42-C6F9-574FB6D0FC1F")]
    public interface HeadersFooters : IEnumerable { HeaderFooter this[WdHeaderFooterIndex Index] { get; } }

    [ComImport, Guid("D167AEB1-3F2B-93C2-C7B0-6F3B5C7EE8F1")]
    public interface Paragraph { Range Range { get; } }

    [ComImport, Guid("624DE69C-3392-E211-EEF3-68FF79DBD122")]
    public interface Paragraphs : IEnumerable { int Count { get; } WdParagraphAlignment Alignment { get; set; } Paragraph this[int Index] { get; } Paragraph Add([Optional] ref object Range); }

    [ComImport, Guid("ECD32B91-8B2D-8486-BFA6-714EC9A6CB1C")]
    public interface OLEFormat { string ProgID { get; } void Activate(); }

    [ComImport, Guid("8D9DC283-A7E2-F719-0B7F-DA00765FB9DC")]
    public interface Find { bool Execute([Optional] ref object FindText, [Optional] ref object MatchCase, [Optional] ref object MatchWholeWord, [Optional] ref object MatchWildcards, [Optional] ref object MatchSoundsLike, [Optional] ref object MatchAllWordForms, [Optional] ref object Forward, [Optional] ref object Wrap, [Optional] ref object Format, [Optional] ref object ReplaceWith, [Optional] ref object Replace, [Optional] ref object MatchKashida, [Optional] ref object MatchDiacritics, [Optional] ref object MatchAlefHamza, [Optional] ref object MatchControl); }

    [ComImport, Guid("B92084AE-10C9-7CB0-9141-45FBA3EBE4F6")]
    public interface Words : IEnumerable { int Count { get; } Range First { get; } Range Last { get; } }

    [ComImport, Guid("836CD515-87E3-E21C-1DD7-E63C2A76D5F1")]
    public interface PageSetup { TextColumns TextColumns { get; } }

    [ComImport, Guid("DE6D078A-9681-8F29-242D-9660DEB096E4")]
    public interface TextColumns : IEnumerable { int Count { get; } }

    [ComImport, Guid("8B9FD9B1-0DAA-0A01-D6AC-8380EFF7FCF3")]
    public interface Borders : IEnumerable { int Enable { get; set; } WdLineStyle InsideLineStyle { get; set; } WdLineStyle OutsideLineStyle { get; set; } }

    [ComImport, Guid("4CE20B17-216F-5A4E-7BFA-12D3739C0D97")]
    public interface Variables : IEnumerable { int Count { get; } }

    /// <summary>
    /// Each enum in this stub declares only a few members, and those members take the implicit
    /// values 0, 1, 2 and so on in declaration order. In the Word interop, each member carries
    /// Word's own number instead. So a value converted to or from int, or compared with a number
    /// from Word, does not match Word here.
    /// </summary>
    public enum WdAutoFitBehavior { wdAutoFitWindow }

    public enum WdBreakType { wdSectionBreakContinuous }

    public enum WdBuiltInProperty { wdPropertyTimeLastSaved }

    public enum WdColor { wdColorBlack, wdColorGray20, wdColorGray50, wdColorRed, wdColorWhite }

    public enum WdColorIndex { wdGray25 }

    public enum WdContentControlType { wdContentControlDate, wdContentControlPicture, wdContentControlRichText }

    public enum WdCursorType { wdCursorNormal, wdCursorWait }

    public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks }

    public enum WdExportFormat { wdExportFormatPDF }

    public enum WdExportItem { wdExportDocumentContent }

    public enum WdExportOptimizeFor { wdExportOptimizeForOnScreen, wdExportOptimizeForPrint }

    public enum WdExportRange { wdExportAllDocument }

    public enum WdFieldType { wdFieldMergeField }

    public enum WdGoToDirection { wdGoToFirst }

    public enum WdGoToItem { wdGoToField, wdGoToLine }

    public enum WdHeaderFooterIndex { wdHeaderFooterFirstPage, wdHeaderFooterPrimary }

    public enum WdLineStyle { wdLineStyleSingle }

    public enum WdMailMergeActiveRecord { wdFirstRecord, wdLastRecord, wdNextRecord, wdPreviousRecord }

    public enum WdMailMergeMainDocType { wdNotAMergeDocument, wdMailingLabels }

    public enum WdParagraphAlignment { wdAlignParagraphCenter }

    public enum WdRecoveryType { wdPasteDefault }

    public enum WdReplace { wdReplaceAll }

    public enum WdSaveFormat { wdFormatDocumentDefault, wdFormatHTML, wdFormatText, wdFormatXMLDocumentMacroEnabled }

    public enum WdSaveOptions { wdDoNotSaveChanges }

    public enum WdSeekView { wdSeekPrimaryFooter, wdSeekPrimaryHeader }

    public enum WdTextureIndex { wdTextureNone }
    public enum WdUnderline { wdUnderlineNone, wdUnderlineSingle }
    public enum WdAnimation { wdAnimationNone }
    public enum WdEmphasisMark { wdEmphasisMarkNone }

    public enum WdViewType { wdNormalView }

    public enum WdWindowState { wdWindowStateMinimize }

}
