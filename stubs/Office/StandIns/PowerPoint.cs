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
            FileContent = System.IO.File.Exists(fullName) ? System.IO.File.ReadAllBytes(fullName) : new byte[0];
        }

        /// <summary>The file's bytes as opened; SaveAs writes them under the new name.</summary>
        public byte[] FileContent { get; set; }

        public bool CanCheckIn() => false;
        public void CheckIn(bool SaveChanges, object Comments, object MakePublic) => throw StandIn.NotModelled();
        public void Close()
        {
            ((PresentationsClass)Application.Presentations).Items.Remove(this);
            StandIn.Record("Presentation.Close " + FullName);
        }

        public DocumentWindow NewWindow() => throw StandIn.NotModelled();
        public void Save()
        {
            Saved = MsoTriState.msoTrue;
            StandIn.Record("Presentation.Save " + FullName);
        }

        public void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts)
        {
            FullName = FileName;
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
        public Slides Slides { get; set; }
        public PageSetup PageSetup { get; set; }
        public DocumentWindows Windows { get; set; }
        public object BuiltInDocumentProperties { get; } = new DocumentPropertiesClass("Title", "Subject", "Author", "Keywords", "Comments", "Category", "Manager", "Company", "Creation Date", "Last Save Time");
        public object CustomDocumentProperties { get; } = new DocumentPropertiesClass();
        public CustomXMLParts CustomXMLParts { get; } = new CustomXMLPartsClass();
    }
}
