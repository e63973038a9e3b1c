// Stand-in for the Excel application: an in-memory Excel holding workbooks; it records what the code did (StandIn.Log).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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

        public ApplicationClass()
        {
            Application = this;
            Workbooks = new WorkbooksClass(this);
        }

        public void Calculate() => StandIn.Record("Excel.Calculate");
        public void Quit() => StandIn.Record("Excel.Quit");
        public Range Intersect(Range Arg1, Range Arg2, object Arg3, object Arg4, object Arg5, object Arg6, object Arg7, object Arg8, object Arg9, object Arg10, object Arg11, object Arg12, object Arg13, object Arg14, object Arg15, object Arg16, object Arg17, object Arg18, object Arg19, object Arg20, object Arg21, object Arg22, object Arg23, object Arg24, object Arg25, object Arg26, object Arg27, object Arg28, object Arg29, object Arg30) => throw StandIn.NotModelled();
        public object Run(object Macro, object Arg1, object Arg2, object Arg3, object Arg4, object Arg5, object Arg6, object Arg7, object Arg8, object Arg9, object Arg10, object Arg11, object Arg12, object Arg13, object Arg14, object Arg15, object Arg16, object Arg17, object Arg18, object Arg19, object Arg20, object Arg21, object Arg22, object Arg23, object Arg24, object Arg25, object Arg26, object Arg27, object Arg28, object Arg29, object Arg30) => throw StandIn.NotModelled();
        public Application Application { get; set; }
        public Workbook ActiveWorkbook => ((WorkbooksClass)Workbooks).Items.LastOrDefault(w => w.Active) ?? ((WorkbooksClass)Workbooks).Items.LastOrDefault();
        public dynamic ActiveSheet { get; set; }
        public Range ActiveCell { get; set; }
        public Range Cells => (ActiveSheet as Worksheet)?.Cells;
        public Window ActiveWindow { get; set; }
        public Workbooks Workbooks { get; }
        public Sheets Sheets { get; set; }
        public Names Names => ActiveWorkbook?.Names;
        public Range Range { get; set; }
        public CommandBars CommandBars { get; set; }
        public dynamic Selection { get; set; }
        public WorksheetFunction WorksheetFunction { get; set; }
        public bool Interactive { get; set; }
        public bool CellDragAndDrop { get; set; }
        public bool Visible { get; set; }
        public bool ScreenUpdating { get; set; }
        public bool EnableEvents { get; set; }
        public bool DisplayAlerts { get; set; }
        public dynamic StatusBar { get; set; }
        public XlCalculation Calculation { get; set; }
        public XlWindowState WindowState { get; set; }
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

        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            var workbook = new WorkbookClass(_application, Filename) { ReadOnly = ReadOnly is bool readOnly && readOnly };
            Items.Add(workbook);
            workbook.Activate();
            StandIn.Record("Workbooks.Open " + Filename);
            return workbook;
        }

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
        }

        /// <summary>The file's bytes as opened; SaveAs writes them under the new name.</summary>
        public byte[] FileContent { get; set; }

        public void Activate()
        {
            ((WorkbooksClass)Application.Workbooks).Items.ForEach(w => w.Active = w == this);
            StandIn.Record("Workbook.Activate " + Name);
        }

        public bool CanCheckIn() => false;
        public void CheckIn(object SaveChanges, object Comments, object MakePublic) => throw StandIn.NotModelled();
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            ((WorkbooksClass)Application.Workbooks).Items.Remove(this);
            StandIn.Record("Workbook.Close " + FullName);
        }

        public void Save()
        {
            Saved = true;
            StandIn.Record("Workbook.Save " + FullName);
        }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            FullName = (string)Filename;
            System.IO.File.WriteAllBytes(FullName, FileContent);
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
        public Sheets Sheets { get; set; }
        public Sheets Worksheets { get; set; }
        public Names Names { get; } = new NamesClass();
        public XmlMaps XmlMaps { get; set; }
        public object BuiltinDocumentProperties { get; } = new DocumentPropertiesClass("Title", "Subject", "Author", "Keywords", "Comments", "Category", "Manager", "Company", "Creation Date", "Last Save Time");
        public object CustomDocumentProperties { get; } = new DocumentPropertiesClass();
        public CustomXMLParts CustomXMLParts { get; } = new CustomXMLPartsClass();
    }

    /// <summary>The defined names of a workbook; Add replaces a name of the same text, as Excel does.</summary>
    public class NamesClass : Names
    {
        internal readonly List<NameClass> Items = new List<NameClass>();

        public int Count => Items.Count;

        public Name Item(object Index, object IndexLocal, object RefersTo) =>
            Index is int i ? Items[i - 1] : Items.FirstOrDefault(n => string.Equals(n.Name, Index as string ?? IndexLocal as string, StringComparison.OrdinalIgnoreCase));

        public Name Add(object Name, object RefersTo, object Visible, object MacroType, object ShortcutKey, object Category, object NameLocal, object RefersToLocal, object CategoryLocal, object RefersToR1C1, object RefersToR1C1Local)
        {
            Items.RemoveAll(n => string.Equals(n.Name, (string)Name, StringComparison.OrdinalIgnoreCase));
            var name = new NameClass(this) { Name = (string)Name, RefersTo = (string)RefersTo, Visible = !(Visible is bool visible) || visible };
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
        public Range RefersToRange => throw StandIn.NotModelled();
        public bool Visible { get; set; }

        public void Delete()
        {
            _owner.Items.Remove(this);
            StandIn.Record("Name.Delete " + Name);
        }
    }
}
