// Stand-in for the PowerPoint application: an in-memory PowerPoint holding presentations; it records what the code did (StandIn.Log).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>PowerPoint: presentations opened, the active one, and Quit.</summary>
    public class ApplicationClass : Application, EApplication_Event
    {
        public event EApplication_WindowActivateEventHandler WindowActivate;
        public event EApplication_PresentationCloseEventHandler PresentationClose;

        public ApplicationClass() => Presentations = new PresentationsClass(this);

        public void Activate() => StandIn.Record("PowerPoint.Activate");
        public void Quit() => StandIn.Record("PowerPoint.Quit");
        /// <summary>
        /// With no presentation open this returns null, whereas PowerPoint raises an error when
        /// there is no active presentation.
        /// </summary>
        public Presentation ActivePresentation => ((PresentationsClass)Presentations).Items.LastOrDefault();
        public DocumentWindow ActiveWindow { get; set; }
        public Presentations Presentations { get; }
        public CommandBars CommandBars { get; set; }
        public string Version { get; set; } = "16.0";
        public int HWND { get; set; }
        public MsoTriState Visible { get; set; }
        public float Top { get; set; }
        public float Left { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }

    public class PresentationsClass : Presentations
    {
        internal readonly List<PresentationClass> Items = new List<PresentationClass>();
        private readonly ApplicationClass _application;

        internal PresentationsClass(ApplicationClass application) => _application = application;

        public int Count => Items.Count;
        public Presentation this[object Index] => Index is int i ? Items[i - 1] : Items.First(p => p.Name == (string)Index);

        /// <summary>Opens a presentation and makes it the active (last) one.</summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            // Untitled and WithWindow are ignored; only ReadOnly is kept.
            var presentation = new PresentationClass(_application, FileName) { ReadOnly = ReadOnly };
            Items.Remove(presentation);
            Items.Add(presentation);
            StandIn.Record("Presentations.Open " + FileName);
            return presentation;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    /// <summary>A presentation: its file name, custom and built-in properties, custom XML parts, and what was done to it.</summary>
    public class PresentationClass : Presentation
    {
        public PresentationClass(ApplicationClass application, string fullName)
        {
            Application = application;
            FullName = fullName;
            // A file that does not exist opens as an empty presentation here, while PowerPoint
            // fails to open it.
            FileContent = System.IO.File.Exists(fullName) ? System.IO.File.ReadAllBytes(fullName) : new byte[0];
        }

        /// <summary>The file's bytes as opened; SaveAs writes them under the new name.</summary>
        public byte[] FileContent { get; set; }

        /// <summary>
        /// CanCheckIn always returns false, whatever the presentation's server location.
        /// </summary>
        public bool CanCheckIn() => false;
        public void CheckIn(bool SaveChanges, object Comments, object MakePublic) => throw StandIn.NotModelled();
        public void Close()
        {
            ((PresentationsClass)Application.Presentations).Items.Remove(this);
            StandIn.Record("Presentation.Close " + FullName);
        }

        public DocumentWindow NewWindow() => throw StandIn.NotModelled();
        /// <summary>
        /// Save only marks the presentation saved and writes nothing to disk, unlike PowerPoint.
        /// </summary>
        public void Save()
        {
            Saved = MsoTriState.msoTrue;
            StandIn.Record("Presentation.Save " + FullName);
        }

        public void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts)
        {
            FullName = FileName;
            // The bytes read at Open are written unchanged whatever FileFormat asks for, and
            // EmbedTrueTypeFonts is ignored; PowerPoint converts to the requested format.
            System.IO.File.WriteAllBytes(FullName, FileContent);
            Saved = MsoTriState.msoTrue;
            StandIn.Record("Presentation.SaveAs " + FileName);
        }

        public void ExportAsFixedFormat(string Path, PpFixedFormatType FixedFormatType, PpFixedFormatIntent Intent, MsoTriState FrameSlides, PpPrintHandoutOrder HandoutOrder, PpPrintOutputType OutputType, MsoTriState PrintHiddenSlides, PrintRange PrintRange, PpPrintRangeType RangeType, string SlideShowName, bool IncludeDocProperties, bool KeepIRMSettings, bool DocStructureTags, bool BitmapMissingFonts, bool UseISO19005_1, object ExternalExporter) => throw StandIn.NotModelled();
        public Application Application { get; }
        public string Name => System.IO.Path.GetFileName(FullName);
        public string FullName { get; private set; }
        public string Path => System.IO.Path.GetDirectoryName(FullName) ?? string.Empty;
        public MsoTriState Saved { get; set; } = MsoTriState.msoTrue;
        public MsoTriState ReadOnly { get; set; }
        public Slides Slides { get; set; } = new SlidesClass();
        public PageSetup PageSetup { get; set; }
        public DocumentWindows Windows { get; set; }
        public object BuiltInDocumentProperties { get; } = new DocumentPropertiesClass("Title", "Subject", "Author", "Keywords", "Comments", "Category", "Manager", "Company", "Creation Date", "Last Save Time");
        public object CustomDocumentProperties { get; } = new DocumentPropertiesClass();
        public CustomXMLParts CustomXMLParts { get; } = new CustomXMLPartsClass();
    }

    /// <summary>The slides of a presentation; Add appends an empty one.</summary>
    public class SlidesClass : Slides
    {
        internal readonly List<SlideClass> Items = new List<SlideClass>();

        public int Count => Items.Count;
        public Slide this[object Index] => Items[System.Convert.ToInt32(Index) - 1];

        public SlideClass Add()
        {
            var slide = new SlideClass(Items.Count + 1);
            Items.Add(slide);
            return slide;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class SlideClass : Slide
    {
        internal SlideClass(int index) => SlideIndex = index;

        public int SlideIndex { get; }
        public Shapes Shapes { get; } = new ShapesClass();
    }

    /// <summary>The shapes of a slide; AddTable places a table of empty cells.</summary>
    public class ShapesClass : Shapes
    {
        internal readonly List<ShapeClass> Items = new List<ShapeClass>();

        public int Count => Items.Count;
        public Shape this[object Index] => Index is string name ? Items.First(s => s.Name == name) : Items[System.Convert.ToInt32(Index) - 1];
        public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height) => throw StandIn.NotModelled();
        public Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height) => throw StandIn.NotModelled();

        public ShapeClass AddTable(int rows, int columns)
        {
            var shape = new ShapeClass { Name = "Table " + (Items.Count + 1), Table = new TableClass(rows, columns) };
            Items.Add(shape);
            return shape;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    /// <summary>A shape: a table, or a table cell's text box.</summary>
    public class ShapeClass : Shape
    {
        private readonly TextRangeClass _text = new TextRangeClass();

        public string Name { get; set; }
        public string Title { get; set; }
        public string AlternativeText { get; set; }
        public MsoShapeType Type => throw StandIn.NotModelled();
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public MsoTriState HasTextFrame => Table == null ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        public MsoTriState HasTable => Table != null ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        /// <summary>
        /// HasChart is always false here.
        /// </summary>
        public MsoTriState HasChart => MsoTriState.msoFalse;
        public TextFrame TextFrame => _text;
        public TextFrame2 TextFrame2 => _text;
        public Table Table { get; internal set; }
        public Chart Chart => throw StandIn.NotModelled();
        public PlaceholderFormat PlaceholderFormat => throw StandIn.NotModelled();
        public Tags Tags => throw StandIn.NotModelled();
        public void Delete() => throw StandIn.NotModelled();
    }

    /// <summary>A text box's text, reached through TextFrame and TextFrame2 alike; a hyperlink on a click is kept.</summary>
    public class TextRangeClass : TextFrame, TextFrame2, TextRange, TextRange2, ActionSettings, ActionSetting, Hyperlink
    {
        public MsoTriState HasText => string.IsNullOrEmpty(Text) ? MsoTriState.msoFalse : MsoTriState.msoTrue;
        public TextRange TextRange => this;
        TextRange2 TextFrame2.TextRange => this;
        public ActionSettings ActionSettings => this;
        public ActionSetting this[PpMouseActivation Index] => this;
        public Hyperlink Hyperlink => this;
        public string Address { get; set; }
        public string SubAddress { get; set; }
        public string ScreenTip { get; set; }
        public string Text { get; set; } = string.Empty;
        public int Length => Text.Length;
        public Font Font => throw StandIn.NotModelled();
        /// <summary>
        /// InsertAfter returns the whole text rather than a range covering only the inserted text,
        /// which is what PowerPoint returns.
        /// </summary>
        public TextRange InsertAfter(string NewText)
        {
            Text += NewText;
            return this;
        }
    }

    /// <summary>A table of rows of cells, each cell a text box (1-based, as PowerPoint counts).</summary>
    public class TableClass : Table
    {
        internal readonly List<List<CellClass>> Cells = new List<List<CellClass>>();

        internal TableClass(int rows, int columns)
        {
            for (int r = 0; r < rows; r++) Cells.Add(Enumerable.Range(0, columns).Select(c => new CellClass()).ToList());
        }

        public string Title { get; set; }
        public Columns Columns => new ColumnsClass(this);
        public Rows Rows => new RowsClass(this);
        public Cell Cell(int Row, int Column) => Cells[Row - 1][Column - 1];
    }

    public class CellClass : Cell
    {
        public Shape Shape { get; } = new ShapeClass();
    }

    public class CellRangeClass : CellRange
    {
        private readonly List<CellClass> _cells;

        internal CellRangeClass(IEnumerable<CellClass> cells) => _cells = cells.ToList();

        public int Count => _cells.Count;
        public Cell this[int Index] => _cells[Index - 1];
        public IEnumerator GetEnumerator() => _cells.ToList().GetEnumerator();
    }

    public class ColumnsClass : Columns
    {
        private readonly TableClass _table;

        internal ColumnsClass(TableClass table) => _table = table;

        public int Count => _table.Cells.Count == 0 ? 0 : _table.Cells[0].Count;
        public Column this[int Index] => new ColumnClass(new CellRangeClass(_table.Cells.Select(r => r[Index - 1])));
        public IEnumerator GetEnumerator() => Enumerable.Range(1, Count).Select(i => this[i]).ToList().GetEnumerator();
    }

    public class ColumnClass : Column
    {
        internal ColumnClass(CellRange cells) => Cells = cells;

        public CellRange Cells { get; }
    }

    /// <summary>The rows of a table; Add appends a row of empty cells, Delete removes one.</summary>
    public class RowsClass : Rows
    {
        private readonly TableClass _table;

        internal RowsClass(TableClass table) => _table = table;

        public int Count => _table.Cells.Count;
        public Row this[int Index] => new RowClass(_table, _table.Cells[Index - 1]);

        public Row Add(int BeforeRow)
        {
            var cells = Enumerable.Range(0, _table.Cells[0].Count).Select(c => new CellClass()).ToList();
            _table.Cells.Insert(BeforeRow < 1 ? _table.Cells.Count : BeforeRow - 1, cells);
            return new RowClass(_table, cells);
        }

        public IEnumerator GetEnumerator() => Enumerable.Range(1, Count).Select(i => this[i]).ToList().GetEnumerator();
    }

    public class RowClass : Row
    {
        private readonly TableClass _table;
        private readonly List<CellClass> _cells;

        internal RowClass(TableClass table, List<CellClass> cells)
        {
            _table = table;
            _cells = cells;
        }

        public CellRange Cells => new CellRangeClass(_cells);
        public void Delete() => _table.Cells.Remove(_cells);
    }
}

