// Stand-in for Microsoft.Office.Interop.PowerPoint: only the types and members the suite calls.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    [ComImport, Guid("91493442-5A91-11CF-8700-00AA0060263B"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application { }

    [ComImport, Guid("C2EA5DF6-D918-220D-9543-694A07E234FE")]
    public interface _Application
    {
        Presentation ActivePresentation { get; }
        DocumentWindow ActiveWindow { get; }
        Presentations Presentations { get; }
        Core.CommandBars CommandBars { get; }
        string Version { get; }
        int HWND { get; }
        Core.MsoTriState Visible { get; set; }
        float Top { get; set; }
        float Left { get; set; }
        float Width { get; set; }
        float Height { get; set; }
        void Activate();
        void Quit();
    }

    [ComImport, Guid("05D890A3-CF3E-12D1-7089-16F2E02B06B9")]
    public interface Presentations : IEnumerable
    {
        int Count { get; }
        Presentation this[object Index] { get; }
        Presentation Open(string FileName, Core.MsoTriState ReadOnly = Core.MsoTriState.msoFalse, Core.MsoTriState Untitled = Core.MsoTriState.msoFalse, Core.MsoTriState WithWindow = Core.MsoTriState.msoTrue);
    }

    [ComImport, Guid("2B673355-2B89-C42A-EB55-2681EC3078F8")]
    public interface Presentation : _Presentation { }

    [ComImport, Guid("53F01F55-880A-C351-4E79-D9D103FE0CEE")]
    public interface _Presentation
    {
        Application Application { get; }
        string Name { get; }
        string FullName { get; }
        string Path { get; }
        Core.MsoTriState Saved { get; set; }
        Core.MsoTriState ReadOnly { get; }
        Slides Slides { get; }
        PageSetup PageSetup { get; }
        DocumentWindows Windows { get; }
        object BuiltInDocumentProperties { get; }
        dynamic CustomDocumentProperties { get; }
        Core.CustomXMLParts CustomXMLParts { get; }
        bool CanCheckIn();
        void CheckIn(bool SaveChanges = true, object Comments = null, object MakePublic = null);
        void Close();
        DocumentWindow NewWindow();
        void Save();
        /// <summary>
        /// FileFormat defaults to ppSaveAsOpenXMLPresentation here, while PowerPoint defaults it to
        /// ppSaveAsDefault.
        /// </summary>
        void SaveAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsOpenXMLPresentation, Core.MsoTriState EmbedTrueTypeFonts = Core.MsoTriState.msoFalse);
        void ExportAsFixedFormat(string Path, PpFixedFormatType FixedFormatType, PpFixedFormatIntent Intent = PpFixedFormatIntent.ppFixedFormatIntentScreen, Core.MsoTriState FrameSlides = Core.MsoTriState.msoFalse, PpPrintHandoutOrder HandoutOrder = PpPrintHandoutOrder.ppPrintHandoutVerticalFirst, PpPrintOutputType OutputType = PpPrintOutputType.ppPrintOutputSlides, Core.MsoTriState PrintHiddenSlides = Core.MsoTriState.msoFalse, PrintRange PrintRange = null, PpPrintRangeType RangeType = PpPrintRangeType.ppPrintAll, string SlideShowName = "", bool IncludeDocProperties = false, bool KeepIRMSettings = true, bool DocStructureTags = true, bool BitmapMissingFonts = true, bool UseISO19005_1 = false, object ExternalExporter = null);
    }

    [ComImport, Guid("89814086-04AF-942A-91AC-CC9CAE2F3ABA")]
    public interface Slide : _Slide { }

    [ComImport, Guid("63007971-F996-C5D2-B198-2E70BA4E5DCD")]
    public interface _Slide { int SlideIndex { get; } Shapes Shapes { get; } }

    [ComImport, Guid("482A1D8F-4FCD-535C-155F-F92A16627658")]
    public interface Slides : IEnumerable { int Count { get; } Slide this[object Index] { get; } }

    [ComImport, Guid("6BA03EA5-A5BD-F52A-FF7F-C18DF5267CFB")]
    public interface SlideRange : IEnumerable { int Count { get; } Shapes Shapes { get; } }

    [ComImport, Guid("2413435D-758C-0B0B-E884-5A50FF9CE6FE")]
    public interface Shape
    {
        string Name { get; set; }
        string Title { get; set; }
        string AlternativeText { get; set; }
        Core.MsoShapeType Type { get; }
        float Left { get; set; }
        float Top { get; set; }
        float Width { get; set; }
        float Height { get; set; }
        Core.MsoTriState HasTextFrame { get; }
        Core.MsoTriState HasTable { get; }
        Core.MsoTriState HasChart { get; }
        TextFrame TextFrame { get; }
        TextFrame2 TextFrame2 { get; }
        Table Table { get; }
        Chart Chart { get; }
        PlaceholderFormat PlaceholderFormat { get; }
        Tags Tags { get; }
        void Delete();
    }

    [ComImport, Guid("80C9D2D1-C12A-D2BF-EF9F-0B9B3266FBC8")]
    public interface Shapes : IEnumerable
    {
        int Count { get; }
        Shape this[object Index] { get; }
        Shape AddTextbox(Core.MsoTextOrientation Orientation, float Left, float Top, float Width, float Height);
        Shape AddPicture(string FileName, Core.MsoTriState LinkToFile, Core.MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1);
    }

    [ComImport, Guid("B4F45624-2225-D4F7-E60D-157764BC8694")]
    public interface PlaceholderFormat { PpPlaceholderType Type { get; } }

    [ComImport, Guid("682BF5D4-34A1-2339-0CD7-AE414B9FEAF7")]
    public interface Tags { string this[string Name] { get; } void Add(string Name, string Value); void Delete(string Name); }

    [ComImport, Guid("3E280367-2680-A033-5CAB-0D4B456C2E7D")]
    public interface TextFrame { Core.MsoTriState HasText { get; } TextRange TextRange { get; } }

    [ComImport, Guid("615DD23B-9A5A-9E4E-04E4-D8BCFDAA43D3")]
    public interface TextRange { ActionSettings ActionSettings { get; } string Text { get; set; } int Length { get; } Font Font { get; } TextRange InsertAfter(string NewText = ""); }

    [ComImport, Guid("94F5EA6A-FF12-B831-72F1-37B83A124189")]
    public interface TextFrame2 { TextRange2 TextRange { get; } }

    [ComImport, Guid("A10FDE76-F215-B405-F985-A19BF2B288AC")]
    public interface TextRange2 { string Text { get; set; } }

    [ComImport, Guid("D1B00A5B-151F-4893-09CE-313E1E588F3A")]
    public interface Font { string Name { get; set; } float Size { get; set; } Core.MsoTriState Bold { get; set; } }

    [ComImport, Guid("19984751-D0C1-CECA-D9A7-EB70DEA8AAB3")]
    public interface Table { string Title { get; set; } Columns Columns { get; } Rows Rows { get; } Cell Cell(int Row, int Column); }

    [ComImport, Guid("784CC10F-1EB2-00AE-3222-CE52483C06F1")]
    public interface Column { CellRange Cells { get; } }

    [ComImport, Guid("C69628F2-2E46-FEB1-7F9F-BCC7F6D7125B")]
    public interface Columns : IEnumerable { int Count { get; } Column this[int Index] { get; } }

    [ComImport, Guid("76A72147-3D2E-FE9B-33D6-952E297D73AE")]
    public interface Row { CellRange Cells { get; } void Delete(); }

    [ComImport, Guid("27518AB7-77A5-74E9-C796-C385FB10CB18")]
    public interface Rows : IEnumerable { int Count { get; } Row this[int Index] { get; } Row Add(int BeforeRow = -1); }

    [ComImport, Guid("B9D22522-ECA5-A4F4-0100-A9C507B9A65B")]
    public interface Cell { Shape Shape { get; } }

    [ComImport, Guid("A50E40BA-CB60-0B57-3EC2-2674CE95FD7F")]
    public interface CellRange : IEnumerable { int Count { get; } Cell this[int Index] { get; } }

    [ComImport, Guid("6C49679C-0476-1487-86B1-F81146787495")]
    public interface Chart { ChartData ChartData { get; } }

    [ComImport, Guid("B1A594D9-2F63-2C34-82D1-5721C0EB5699")]
    public interface ChartData { object Workbook { get; } void Activate(); }

    [ComImport, Guid("04FEFAD3-1B0B-7E61-6A34-772F21D57397")]
    public interface DocumentWindow { Selection Selection { get; } Pane ActivePane { get; } Panes Panes { get; } View View { get; } int HWND { get; } int PointsToScreenPixelsX(float Points); int PointsToScreenPixelsY(float Points); float Left { get; set; } float Top { get; set; } float Width { get; set; } float Height { get; set; } void Close(); }

    [ComImport, Guid("36E2C134-F9E9-9DBA-A08C-9BDB5AC06FC6")]
    public interface ActionSettings { ActionSetting this[PpMouseActivation Index] { get; } }

    [ComImport, Guid("7D4DA4DD-864F-EC12-1DDD-B9B3E9345853")]
    public interface ActionSetting { Hyperlink Hyperlink { get; } }

    [ComImport, Guid("91033F61-E21D-24AB-5DC5-0ED71DFA141C")]
    public interface Hyperlink { string Address { get; set; } string SubAddress { get; set; } string ScreenTip { get; set; } }

    [ComImport, Guid("A309BD66-5E5A-D7BE-A41E-A4C16B28571E")]
    public interface DocumentWindows : IEnumerable { int Count { get; } DocumentWindow this[int Index] { get; } }

    [ComImport, Guid("9B51094F-154C-2AF0-93C9-0BDD225B1803")]
    public interface Pane { PpViewType ViewType { get; } void Activate(); }

    [ComImport, Guid("A9F0FE6B-0283-4F24-66B0-8F077A59C022")]
    public interface Panes : IEnumerable { int Count { get; } Pane this[int Index] { get; } }

    [ComImport, Guid("6B919263-7C80-27AE-D531-1924A5511A93")]
    public interface View { int Zoom { get; set; } }

    [ComImport, Guid("C67E0E5F-1E07-6410-E2B3-2CAFBE918CC2")]
    public interface PageSetup { float SlideWidth { get; set; } float SlideHeight { get; set; } }

    [ComImport, Guid("9B51094F-154C-2AF0-93C9-0BDD225B1803")]
    public interface Selection { SlideRange SlideRange { get; } }

    [ComImport, Guid("F528D9C4-6F87-C60E-CA88-B28236F461C8")]
    public interface PrintRange { }

    /// <summary>
    /// Print is 0 and Screen 1 here; PowerPoint uses Screen 1 and Print 2.
    /// </summary>
    public enum PpFixedFormatIntent { ppFixedFormatIntentPrint, ppFixedFormatIntentScreen }

    /// <summary>
    /// ppFixedFormatTypePDF is 0 here but 2 in PowerPoint.
    /// </summary>
    public enum PpFixedFormatType { ppFixedFormatTypePDF }

    /// <summary>
    /// ppMouseClick is 0 here but 1 in PowerPoint.
    /// </summary>
    public enum PpMouseActivation { ppMouseClick }

    /// <summary>
    /// ppPlaceholderObject is 0 here but 7 in PowerPoint.
    /// </summary>
    public enum PpPlaceholderType { ppPlaceholderObject }

    /// <summary>
    /// ppPrintHandoutVerticalFirst is 0 here but 1 in PowerPoint.
    /// </summary>
    public enum PpPrintHandoutOrder { ppPrintHandoutVerticalFirst }

    /// <summary>
    /// ppPrintOutputSlides is 0 here but 1 in PowerPoint.
    /// </summary>
    public enum PpPrintOutputType { ppPrintOutputSlides }

    /// <summary>
    /// ppPrintAll is 0 here but 1 in PowerPoint.
    /// </summary>
    public enum PpPrintRangeType { ppPrintAll }

    /// <summary>
    /// ppSaveAsOpenXMLPresentation is 0 here but 24 in PowerPoint.
    /// </summary>
    public enum PpSaveAsFileType { ppSaveAsOpenXMLPresentation }

    /// <summary>
    /// ppViewNormal is 0 and ppViewSlide 1 here; PowerPoint gives ppViewNormal 9 and ppViewSlide 1.
    /// </summary>
    public enum PpViewType { ppViewNormal, ppViewSlide }
}
