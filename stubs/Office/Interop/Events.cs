// Stand-in for the event interfaces of the Office interop assemblies (Word, Excel, PowerPoint, Outlook): the events the suite subscribes to.
namespace Microsoft.Office.Interop.Word
{
    public delegate void ApplicationEvents4_DocumentChangeEventHandler();
    public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
    public delegate void ApplicationEvents4_WindowBeforeDoubleClickEventHandler(Selection Sel, ref bool Cancel);
    public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void ApplicationEvents4_MailMergeBeforeMergeEventHandler(Document Doc, int StartRecord, int EndRecord, ref bool Cancel);
    public delegate void ApplicationEvents4_MailMergeBeforeRecordMergeEventHandler(Document Doc, ref bool Cancel);
    public delegate void ApplicationEvents4_MailMergeAfterRecordMergeEventHandler(Document Doc);
    public delegate void ApplicationEvents4_MailMergeAfterMergeEventHandler(Document Doc, Document DocResult);

    /// <summary>
    /// Unlike the Word interop assembly, whose event interface carries ComEventInterface so that +=
    /// subscribes at Word's connection point, this plain interface leaves raising each event to the
    /// class that implements it.
    /// </summary>
    public interface ApplicationEvents4_Event
    {
        event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
        event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        event ApplicationEvents4_WindowBeforeDoubleClickEventHandler WindowBeforeDoubleClick;
        event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        event ApplicationEvents4_MailMergeBeforeMergeEventHandler MailMergeBeforeMerge;
        event ApplicationEvents4_MailMergeBeforeRecordMergeEventHandler MailMergeBeforeRecordMerge;
        event ApplicationEvents4_MailMergeAfterRecordMergeEventHandler MailMergeAfterRecordMerge;
        event ApplicationEvents4_MailMergeAfterMergeEventHandler MailMergeAfterMerge;
    }

    public delegate void DocumentEvents2_CloseEventHandler();
    public delegate void DocumentEvents2_ContentControlOnEnterEventHandler(ContentControl ContentControl);
    public delegate void DocumentEvents2_ContentControlOnExitEventHandler(ContentControl ContentControl, ref bool Cancel);
    public delegate void DocumentEvents2_ContentControlBeforeDeleteEventHandler(ContentControl OldContentControl, bool InUndoRedo);

    public interface DocumentEvents2_Event
    {
        event DocumentEvents2_CloseEventHandler Close;
        event DocumentEvents2_ContentControlOnEnterEventHandler ContentControlOnEnter;
        event DocumentEvents2_ContentControlOnExitEventHandler ContentControlOnExit;
        event DocumentEvents2_ContentControlBeforeDeleteEventHandler ContentControlBeforeDelete;
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_WorkbookDeactivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_SheetDeactivateEventHandler(object Sh);
    public delegate void AppEvents_SheetBeforeDoubleClickEventHandler(object Sh, Range Target, ref bool Cancel);
    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);

    /// <summary>
    /// As with Word above, a plain interface without ComEventInterface, so nothing here links these
    /// events to Excel itself.
    /// </summary>
    public interface AppEvents_Event
    {
        event AppEvents_WindowActivateEventHandler WindowActivate;
        event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;
        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        event AppEvents_SheetActivateEventHandler SheetActivate;
        event AppEvents_SheetDeactivateEventHandler SheetDeactivate;
        event AppEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
        event AppEvents_SheetChangeEventHandler SheetChange;
        event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public delegate void EApplication_WindowActivateEventHandler(Presentation Pres, DocumentWindow Wn);
    public delegate void EApplication_PresentationCloseEventHandler(Presentation Pres);

    /// <summary>
    /// PowerPoint's and Outlook's event interfaces here likewise lack ComEventInterface.
    /// </summary>
    public interface EApplication_Event
    {
        event EApplication_WindowActivateEventHandler WindowActivate;
        event EApplication_PresentationCloseEventHandler PresentationClose;
    }
}

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
    }
}
