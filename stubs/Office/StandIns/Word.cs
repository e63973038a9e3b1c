// Stand-in for the Word application: an in-memory Word holding documents (saving writes a .docx's custom properties into its file); it records what the code did (StandIn.Log).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>Word: documents opened or added, the active one, and Quit.</summary>
    public class ApplicationClass : Application, ApplicationEvents4_Event
    {
        public event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
        public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public event ApplicationEvents4_WindowBeforeDoubleClickEventHandler WindowBeforeDoubleClick;
        public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        public event ApplicationEvents4_MailMergeBeforeMergeEventHandler MailMergeBeforeMerge;
        public event ApplicationEvents4_MailMergeBeforeRecordMergeEventHandler MailMergeBeforeRecordMerge;
        public event ApplicationEvents4_MailMergeAfterRecordMergeEventHandler MailMergeAfterRecordMerge;
        public event ApplicationEvents4_MailMergeAfterMergeEventHandler MailMergeAfterMerge;

        public ApplicationClass()
        {
            Application = this;
            Documents = new DocumentsClass(this);
        }

        public object Run(string MacroName, object varg1, object varg2, object varg3, object varg4, object varg5, object varg6, object varg7, object varg8, object varg9, object varg10, object varg11, object varg12, object varg13, object varg14, object varg15, object varg16, object varg17, object varg18, object varg19, object varg20, object varg21, object varg22, object varg23, object varg24, object varg25, object varg26, object varg27, object varg28, object varg29, object varg30) => throw StandIn.NotModelled();
        public Application Application { get; set; }
        /// <summary>
        /// With no document open this gives null, unlike Word, which raises an error; otherwise it
        /// gives the last document flagged active, or else the last one added.
        /// </summary>
        public Document ActiveDocument => ((DocumentsClass)Documents).Items.LastOrDefault(d => d.Active) ?? ((DocumentsClass)Documents).Items.LastOrDefault();
        public string ActivePrinter { get; set; }
        public Window ActiveWindow { get; set; }
        public CommandBars CommandBars { get; set; }
        public int Height { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public Options Options { get; set; }
        public bool ScreenUpdating { get; set; }
        private Selection _selection;
        /// <summary>The selection; setting it is the user moving it, which raises WindowSelectionChange.</summary>
        public Selection Selection { get => _selection; set { _selection = value; WindowSelectionChange?.Invoke(value); } }
        public string StatusBar { get; set; }
        public SystemObject System { get; set; }
        /// <summary>
        /// Fixed at 16.0 here, unlike Word, which reports the version actually installed.
        /// </summary>
        public string Version { get; set; } = "16.0";
        public void Activate() => StandIn.Record("Word.Activate");
        /// <summary>
        /// Only records the call: SaveChanges is ignored and no document is saved, closed or
        /// removed, unlike Word, which closes its documents and exits.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) => StandIn.Record("Word.Quit");
        public string Name => "Microsoft Word";
        public Documents Documents { get; }
        public bool Visible { get; set; }
    }

    public class DocumentsClass : Documents
    {
        internal readonly List<DocumentClass> Items = new List<DocumentClass>();

        internal DocumentsClass(ApplicationClass application) => Application = application;

        public int Count => Items.Count;
        public Application Application { get; }

        /// <summary>
        /// All four arguments are ignored. The new document is always blank and has no file behind
        /// it, whereas Word bases it on the given template; its name is Document followed by one
        /// more than the number currently open.
        /// </summary>
        public Document Add(object Template, object NewTemplate, object DocumentType, object Visible) => Open("Document" + (Items.Count + 1), false);

        /// <summary>
        /// Only FileName and ReadOnly are used. A file that does not exist opens here as an empty
        /// document, where Word raises an error.
        /// </summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument, ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform) =>
            Open((string)FileName, ReadOnly is bool readOnly && readOnly);

        /// <summary>Opens (or, for a name without a file, adds) a document and makes it the active one.</summary>
        public DocumentClass Open(string fileName, bool readOnly)
        {
            var document = new DocumentClass((ApplicationClass)Application, fileName) { ReadOnly = readOnly };
            Items.Add(document);
            document.Activate();
            StandIn.Record("Documents.Open " + fileName);
            return document;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    /// <summary>A document: its file name, custom and built-in properties, custom XML parts, fields, and what was done to it.</summary>
    public class DocumentClass : Document, DocumentEvents2_Event
    {
        private DocumentEvents2_CloseEventHandler _close;
        event DocumentEvents2_CloseEventHandler DocumentEvents2_Event.Close { add => _close += value; remove => _close -= value; }
        public event DocumentEvents2_ContentControlOnEnterEventHandler ContentControlOnEnter;
        public event DocumentEvents2_ContentControlOnExitEventHandler ContentControlOnExit;
        public event DocumentEvents2_ContentControlBeforeDeleteEventHandler ContentControlBeforeDelete;

        internal bool Active;

        public DocumentClass(ApplicationClass application, string fullName)
        {
            Application = application;
            FullName = fullName;
            FileContent = System.IO.File.Exists(fullName) ? System.IO.File.ReadAllBytes(fullName) : new byte[0];
            ((DocumentPropertiesClass)CustomDocumentProperties).Load(FileContent, DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open);
            ContentControls = new ContentControlsClass { Document = this };
        }

        /// <summary>The file's bytes as opened; saving writes them with the custom properties (a .docx's docProps/custom.xml).</summary>
        public byte[] FileContent { get; set; }

        /// <summary>
        /// Raises no DocumentChange, unlike Word, which raises it when a document is opened,
        /// created or activated.
        /// </summary>
        public void Activate()
        {
            ((DocumentsClass)Application.Documents).Items.ForEach(d => d.Active = d == this);
            StandIn.Record("Document.Activate " + Name);
        }

        public bool CanCheckin() => false;
        public void CheckIn(bool SaveChanges, object Comments, bool MakePublic) => throw StandIn.NotModelled();
        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport, WdExportOptimizeFor OptimizeFor, WdExportRange Range, int From, int To, WdExportItem Item, bool IncludeDocProps, bool KeepIRM, WdExportCreateBookmarks CreateBookmarks, bool DocStructureTags, bool BitmapMissingFonts, bool UseISO19005_1, ref object FixedFormatExtClassPtr) => throw StandIn.NotModelled();
        public bool Undo(ref object Times) => throw StandIn.NotModelled();
        public Range GoTo(ref object What, ref object Which, ref object Count, ref object Name) => throw StandIn.NotModelled();
        public void PrintOut(ref object Background, ref object Append, ref object Range, ref object OutputFileName, ref object From, ref object To, ref object Item, ref object Copies, ref object Pages, ref object PageType, ref object PrintToFile, ref object Collate, ref object ActivePrinterMacGX, ref object ManualDuplexPrint, ref object PrintZoomColumn, ref object PrintZoomRow, ref object PrintZoomPaperWidth, ref object PrintZoomPaperHeight) => throw StandIn.NotModelled();
        public Range Range(ref object Start, ref object End) => throw StandIn.NotModelled();
        /// <summary>
        /// Raises no DocumentBeforeSave, unlike Word. A document with no file on disk is only
        /// marked saved, where Word would ask for a file name.
        /// </summary>
        public void Save()
        {
            if (System.IO.File.Exists(FullName))
                Write();
            Saved = true;
            StandIn.Record("Document.Save " + FullName);
        }

        private void Write()
        {
            FileContent = ((DocumentPropertiesClass)CustomDocumentProperties).SaveInto(FileContent, DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open);
            System.IO.File.WriteAllBytes(FullName, FileContent);
        }

        /// <summary>
        /// Only FileName is used. The bytes are written in their opened format with the custom
        /// properties updated, whatever FileFormat asks for, unlike Word, which converts to that
        /// format.
        /// </summary>
        public void SaveAs2(object FileName, object FileFormat, object LockComments, object Password, object AddToRecentFiles, object WritePassword, object ReadOnlyRecommended, object EmbedTrueTypeFonts, object SaveNativePictureFormat, object SaveFormsData, object SaveAsAOCELetter, object Encoding, object InsertLineBreaks, object AllowSubstitutions, object LineEnding, object AddBiDiMarks, object CompatibilityMode) => SaveAs((string)FileName);
        public void UndoClear() => StandIn.Record("Document.UndoClear");
        public void Unprotect(ref object Password) => throw StandIn.NotModelled();
        public string FullName { get; private set; }
        public string Path => System.IO.Path.GetDirectoryName(FullName) ?? string.Empty;
        public string Name => System.IO.Path.GetFileName(FullName);
        public bool Saved { get; set; } = true;
        public bool ReadOnly { get; set; }
        public bool HasVBProject { get; set; }
        public object BuiltInDocumentProperties { get; } = new DocumentPropertiesClass("Title", "Subject", "Author", "Keywords", "Comments", "Category", "Manager", "Company", "Creation Date", "Last Save Time");
        public CustomXMLParts CustomXMLParts { get; } = new CustomXMLPartsClass();
        public Window ActiveWindow { get; set; }
        public Bookmarks Bookmarks { get; set; }
        public Range Content { get; set; }
        public ContentControls ContentControls { get; set; }
        public Fields Fields { get; } = new FieldsClass();
        public InlineShapes InlineShapes { get; set; } = new InlineShapesClass();
        public MailMerge MailMerge { get; set; }
        public Sections Sections { get; } = new SectionsClass();
        public Tables Tables { get; set; }
        public TablesOfContents TablesOfContents { get; set; }
        public Hyperlinks Hyperlinks { get; set; }
        public object CommandBars { get; set; }
        public Variables Variables { get; set; }
        /// <summary>
        /// SaveChanges is ignored, so nothing is saved. DocumentBeforeClose is not raised, unlike
        /// Word; only the document's own Close event runs.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            _close?.Invoke();
            ((DocumentsClass)Application.Documents).Items.Remove(this);
            StandIn.Record("Document.Close " + FullName);
        }

        /// <summary>
        /// Only FileName is used; every other argument, the format included, is ignored.
        /// </summary>
        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password, ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding, ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks) => SaveAs((string)FileName);
        public Application Application { get; }
        public object CustomDocumentProperties { get; } = new DocumentPropertiesClass();

        private void SaveAs(string fileName)
        {
            FullName = fileName;
            Write();
            Saved = true;
            StandIn.Record("Document.SaveAs " + fileName);
        }
    }

    /// <summary>The fields of a document; Update only counts, since no field is modelled.</summary>
    public class FieldsClass : Fields
    {
        public int UpdateCount { get; private set; }
        /// <summary>
        /// Always 0, and Update always returns 0, since no field is held; Word counts the
        /// document's actual fields.
        /// </summary>
        public int Count => 0;

        public int Update()
        {
            UpdateCount++;
            StandIn.Record("Fields.Update");
            return 0;
        }

        public Field Add(Range Range, ref object Type, ref object Text, ref object PreserveFormatting) => throw StandIn.NotModelled();
        public IEnumerator GetEnumerator() => Enumerable.Empty<Field>().GetEnumerator();
    }

    /// <summary>No section is modelled: a document's fields are all in its body.</summary>
    public class SectionsClass : Sections
    {
        /// <summary>
        /// Always 0, unlike Word, where every document has at least one section.
        /// </summary>
        public int Count => 0;
        public IEnumerator GetEnumerator() => Enumerable.Empty<Section>().GetEnumerator();
    }

    /// <summary>A document's content controls, in the order they were added.</summary>
    public class ContentControlsClass : ContentControls
    {
        private readonly List<ContentControlClass> _items = new List<ContentControlClass>();
        internal Document Document;

        public int Count => _items.Count;
        public ContentControl this[object Index] => _items[System.Convert.ToInt32(Index) - 1];

        /// <summary>
        /// Type and Range are ignored: the control is appended with an empty range rather than
        /// placed at Range as in Word.
        /// </summary>
        public ContentControl Add(WdContentControlType Type, ref object Range)
        {
            var control = new ContentControlClass();
            ((RangeClass)control.Range).Document = Document;
            _items.Add(control);
            return control;
        }

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    /// <summary>A content control: title, tag, locks and its range (text and tables).</summary>
    public class ContentControlClass : ContentControl
    {
        public string ID { get; } = System.Guid.NewGuid().ToString("N");
        public string Tag { get; set; }
        public string Title { get; set; }
        public bool LockContentControl { get; set; }
        public bool LockContents { get; set; }
        public ContentControl ParentContentControl { get; set; }
        public Range Range { get; } = new RangeClass();
        public void Delete(bool DeleteContents) => throw StandIn.NotModelled();
        public void SetPlaceholderText(object BuildingBlock, object Range, object Text) => throw StandIn.NotModelled();
    }

    /// <summary>A range: its text, font and alignment, the tables in it and its document; layout is not modelled.</summary>
    public class RangeClass : Range
    {
        public RangeClass() => Tables = new TablesClass(this);

        public string Text { get; set; } = string.Empty;
        public Tables Tables { get; }
        public Application Application => throw StandIn.NotModelled();
        public bool InRange(Range Range) => throw StandIn.NotModelled();
        public Document Document { get; internal set; }
        public PageSetup PageSetup => throw StandIn.NotModelled();
        public Find Find => throw StandIn.NotModelled();
        public Words Words => throw StandIn.NotModelled();
        public Paragraphs Paragraphs => throw StandIn.NotModelled();
        public Hyperlinks Hyperlinks => throw StandIn.NotModelled();
        public Bookmarks Bookmarks => throw StandIn.NotModelled();
        public int Start { get; set; }
        public int End { get; set; }
        public int Bold { get; set; }
        public int Italic { get; set; }
        public Font Font { get; set; } = new FontClass();
        public ParagraphFormat ParagraphFormat { get; set; } = new ParagraphFormatClass();
        public object Style { get; set; }
        public Cells Cells => throw StandIn.NotModelled();
        public Fields Fields => throw StandIn.NotModelled();
        public ContentControls ContentControls => throw StandIn.NotModelled();
        public InlineShapes InlineShapes { get; } = new InlineShapesClass();
        public Shading Shading { get; } = new ShadingClass();
        public void PasteAndFormat(WdRecoveryType Type) => throw StandIn.NotModelled();
        public void Copy() => throw StandIn.NotModelled();
        public void Cut() => throw StandIn.NotModelled();
        public void Paste() => throw StandIn.NotModelled();
        public int Delete(ref object Unit, ref object Count) => throw StandIn.NotModelled();
        public void InsertAfter(string Text) => this.Text += Text;
        public void InsertBreak(ref object Type) => throw StandIn.NotModelled();
        public void Select() => throw StandIn.NotModelled();
    }

    public class FontClass : Font
    {
        public int AllCaps { get; set; }
        public WdAnimation Animation { get; set; }
        public int Bold { get; set; }
        public WdColor Color { get; set; }
        public int DoubleStrikeThrough { get; set; }
        public int Emboss { get; set; }
        public WdEmphasisMark EmphasisMark { get; set; }
        public int Engrave { get; set; }
        public int Hidden { get; set; }
        public int Italic { get; set; }
        public string Name { get; set; } = "Calibri";
        public int Outline { get; set; }
        public int Scaling { get; set; } = 100;
        public int Shadow { get; set; }
        public float Size { get; set; } = 11;
        public int SmallCaps { get; set; }
        public int StrikeThrough { get; set; }
        public int Subscript { get; set; }
        public int Superscript { get; set; }
        public WdUnderline Underline { get; set; }
        public WdColor UnderlineColor { get; set; }
    }

    public class ParagraphFormatClass : ParagraphFormat
    {
        public int PageBreakBefore { get; set; }
        public WdParagraphAlignment Alignment { get; set; }
    }

    public class ShadingClass : Shading
    {
        public WdColorIndex BackgroundPatternColorIndex { get; set; }
        public WdColor ForegroundPatternColor { get; set; }
        public WdTextureIndex Texture { get; set; }
        public WdColor BackgroundPatternColor { get; set; }
    }

    /// <summary>A document's window: its view (field codes shown or not); layout is not modelled.</summary>
    public class WindowClass : Window
    {
        public string Caption => throw StandIn.NotModelled();
        public Selection Selection => throw StandIn.NotModelled();
        public int Left { get; set; }
        public int Top { get; set; }
        public int Height { get; set; }
        public int UsableWidth => throw StandIn.NotModelled();
        public void ToggleRibbon() => StandIn.Record("Window.ToggleRibbon");
        public View View { get; } = new ViewClass();
        public Application Application => throw StandIn.NotModelled();
        public WdWindowState WindowState { get; set; }
    }

    public class ViewClass : View
    {
        public bool ShowFieldCodes { get; set; }
        public WdViewType Type { get; set; }
        public WdSeekView SeekView { get; set; }
    }

    /// <summary>The tables of a range; Add makes a table of empty cells in the range's document.</summary>
    public class TablesClass : Tables
    {
        private readonly List<TableClass> _items = new List<TableClass>();
        private readonly RangeClass _range;

        internal TablesClass(RangeClass range) => _range = range;

        public int Count => _items.Count;
        public Table this[int Index] => _items[Index - 1];

        public Table Add(Range Range, int NumRows, int NumColumns, ref object DefaultTableBehavior, ref object AutoFitBehavior)
        {
            // The Range argument and both behaviour arguments are ignored. The table is kept only
            // in this range's list instead of being inserted at Range as Word does.
            var table = new TableClass(NumRows, NumColumns) { Parent = _range.Document };
            _items.Add(table);
            return table;
        }

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    /// <summary>A table of rows of cells (1-based, as Word counts); its columns are the cells at one position of each row.</summary>
    public class TableClass : Table
    {
        private readonly RowsClass _rows = new RowsClass();

        public TableClass(int rows, int columns)
        {
            for (int r = 0; r < rows; r++)
                _rows.Items.Add(new RowClass(_rows, columns));
        }

        public Rows Rows => _rows;
        public Cell Cell(int Row, int Column) => _rows[Row].Cells[Column];
        public void Select() => throw StandIn.NotModelled();
        public bool AllowPageBreaks { get; set; }
        public void AutoFitBehavior(WdAutoFitBehavior Behavior) => throw StandIn.NotModelled();
        public string ID { get; set; }
        public Borders Borders => throw StandIn.NotModelled();
        public void Delete() => throw StandIn.NotModelled();
        public Columns Columns => new ColumnsClass(_rows);
        public Range Range => throw StandIn.NotModelled();
        public object Parent { get; internal set; }
    }

    public class ColumnsClass : Columns
    {
        private readonly RowsClass _rows;

        internal ColumnsClass(RowsClass rows) => _rows = rows;

        public int Count => _rows.Items.Count == 0 ? 0 : _rows.Items[0].Cells.Count;
        public Column this[int Index] => new ColumnClass(Index, _rows);
        public IEnumerator GetEnumerator() => Enumerable.Range(1, Count).Select(i => this[i]).ToList().GetEnumerator();
    }

    public class ColumnClass : Column
    {
        private readonly CellsClass _cells = new CellsClass();

        internal ColumnClass(int index, RowsClass rows)
        {
            Index = index;
            _cells.Items.AddRange(rows.Items.Select(r => (CellClass)r.Cells[index]));
        }

        public int Index { get; }
        public Cells Cells => _cells;
    }

    public class RowsClass : Rows
    {
        internal readonly List<RowClass> Items = new List<RowClass>();

        public int Count => Items.Count;
        public Row First => Items.First();
        public Row Last => Items.Last();
        public Row this[int Index] => Items[Index - 1];
        /// <summary>Appends a row of empty cells as wide as the last one.</summary>
        public Row Add(ref object BeforeRow)
        {
            // BeforeRow is ignored, so the row is always appended at the end, whereas Word inserts
            // it before that row.
            var row = new RowClass(this, Items.Last().Cells.Count);
            Items.Add(row);
            return row;
        }
        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class RowClass : Row
    {
        private readonly RowsClass _rows;
        private readonly CellsClass _cells = new CellsClass();

        internal RowClass(RowsClass rows, int columns)
        {
            _rows = rows;
            for (int c = 0; c < columns; c++)
                _cells.Items.Add(new CellClass());
        }

        public Cells Cells => _cells;
        public Range Range => throw StandIn.NotModelled();
        public void Delete() => _rows.Items.Remove(this);
    }

    public class CellsClass : Cells
    {
        internal readonly List<CellClass> Items = new List<CellClass>();

        public int Count => Items.Count;
        public Cell this[int Index] => Items[Index - 1];
        public Shading Shading => throw StandIn.NotModelled();
        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class CellClass : Cell
    {
        public Range Range { get; } = new RangeClass();
        public int RowIndex => throw StandIn.NotModelled();
        public int ColumnIndex => throw StandIn.NotModelled();
        public float LeftPadding { get; set; }
        public float RightPadding { get; set; }
        public float Width { get; set; }
        public Shading Shading => throw StandIn.NotModelled();
    }

    /// <summary>The pictures of a range or document: AddPicture keeps the file's bytes.</summary>
    public class InlineShapesClass : InlineShapes
    {
        internal readonly List<InlineShapeClass> Items = new List<InlineShapeClass>();

        public int Count => Items.Count;
        public InlineShape this[int Index] => Items[Index - 1];
        public InlineShape AddOLEObject(ref object ClassType, ref object FileName, ref object LinkToFile, ref object DisplayAsIcon, ref object IconFileName, ref object IconIndex, ref object IconLabel, ref object Range) => throw StandIn.NotModelled();

        public InlineShape AddPicture(string FileName, object LinkToFile, object SaveWithDocument, object Range)
        {
            // Only FileName is read; LinkToFile, SaveWithDocument and Range are ignored. Height
            // and Width stay 0 instead of taking the picture's size as in Word.
            var shape = new InlineShapeClass(this, System.IO.File.ReadAllBytes(FileName));
            Items.Add(shape);
            StandIn.Record("InlineShapes.AddPicture " + FileName);
            return shape;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class InlineShapeClass : InlineShape
    {
        private readonly InlineShapesClass _owner;

        internal InlineShapeClass(InlineShapesClass owner, byte[] content)
        {
            _owner = owner;
            Content = content;
        }

        /// <summary>The picture file's bytes.</summary>
        public byte[] Content { get; }
        public Range Range => throw StandIn.NotModelled();
        public OLEFormat OLEFormat => throw StandIn.NotModelled();
        public string Title { get; set; }
        public Chart Chart => throw StandIn.NotModelled();
        /// <summary>
        /// Always msoFalse, since no chart is modelled.
        /// </summary>
        public MsoTriState HasChart => MsoTriState.msoFalse;
        public float Height { get; set; }
        public float Width { get; set; }
        public void Delete() => _owner.Items.Remove(this);
    }

    /// <summary>A mail merge: the record shown and whether field codes are shown.</summary>
    public class MailMergeClass : MailMerge
    {
        public MailMergeDataSource DataSource { get; } = new MailMergeDataSourceClass();
        public MailMergeFields Fields => throw StandIn.NotModelled();
        public WdMailMergeMainDocType MainDocumentType { get; set; }
        public int ViewMailMergeFieldCodes { get; set; }
        public void OpenDataSource(string Name, ref object Format, ref object ConfirmConversions, ref object ReadOnly, ref object LinkToSource, ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument, ref object WritePasswordTemplate, ref object Connection, ref object SQLStatement, ref object SQLStatement1, ref object OpenExclusive, ref object SubType) => throw StandIn.NotModelled();
    }

    /// <summary>The data source of a mail merge; ActiveRecord is the record number shown (1 = first).</summary>
    public class MailMergeDataSourceClass : MailMergeDataSource
    {
        public string QueryString { get; set; }
        public WdMailMergeActiveRecord ActiveRecord { get; set; } = (WdMailMergeActiveRecord)1;
    }
}
