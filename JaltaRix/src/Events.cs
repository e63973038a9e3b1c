using System;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace JaltaRix
{
    /// <summary>
    /// The suite's event hub: the host adapters and the add-ins raise events here and the panes and ribbons listen.
    /// </summary>
    public class Events
    {
        public delegate void WindowActivateDelegate(bool reloadData);
        public delegate void DocumentCloseDelegate(string guid);
        public delegate void LogonDelegate(bool success);
        public delegate void ContentControlExitDelegate(Word.ContentControl contentControl, ref bool cancel);
        public delegate void ContentControlBeforeDeleteDelegate(Word.ContentControl contentControl, bool inUndoRedo);
        public delegate void SheetBeforeDoubleClickDelegate(object sheet, Excel.Range target, ref bool cancel);
        public delegate void WindowBeforeDoubleClickDelegate(Word.Selection selection, ref bool cancel);

        public static Events Instance { get; } = new Events();

        public event LogonDelegate OnLogon;
        public event Action OnRibbonUpdate;
        public event Action OnGetInfo;
        public event Action OnTranslate;
        public event Action OnThemeChanged;
        public event Action OnCheckinContinue;
        public event Action OnGridQueriesExecutionStarted;
        public event Action OnGridQueriesExecutionFinished;
        public event Action<bool> OnPreviewWelvoroReports;
        public event Action<Word.ContentControl> OnContentControlEnter;
        public event ContentControlExitDelegate OnContentControlExit;
        public event ContentControlBeforeDeleteDelegate OnContentControlBeforeDelete;
        public event Action<Word.ContentControl> OnSmsUpdate;
        public event WindowBeforeDoubleClickDelegate OnWindowBeforeDoubleClick;
        public event Action<object> OnSheetActivate;
        public event Action<object> OnSheetDeactivate;
        public event Action<object, Excel.Range> OnSheetChange;
        public event SheetBeforeDoubleClickDelegate OnSheetBeforeDoubleClick;

        public void InvokeOnLogon(bool success) => OnLogon?.Invoke(success);
        public void InvokeOnRibbonUpdate() => OnRibbonUpdate?.Invoke();
        public void InvokeOnGetInfo() => OnGetInfo?.Invoke();
        public void InvokeOnTranslate() => OnTranslate?.Invoke();
        public void InvokeOnThemeChanged() => OnThemeChanged?.Invoke();
        public void InvokeOnCheckinContinue() => OnCheckinContinue?.Invoke();
        public void InvokeOnGridQueriesExecutionStarted() => OnGridQueriesExecutionStarted?.Invoke();
        public void InvokeOnGridQueriesExecutionFinished() => OnGridQueriesExecutionFinished?.Invoke();
        public void InvokeOnPreviewWelvoroReports(bool preview) => OnPreviewWelvoroReports?.Invoke(preview);
        public void InvokeOnContentControlEnter(Word.ContentControl contentControl) => OnContentControlEnter?.Invoke(contentControl);
        public void InvokeOnContentControlExit(Word.ContentControl contentControl, ref bool cancel) => OnContentControlExit?.Invoke(contentControl, ref cancel);
        public void InvokeOnContentControlBeforeDelete(Word.ContentControl contentControl, bool inUndoRedo) => OnContentControlBeforeDelete?.Invoke(contentControl, inUndoRedo);
        public void InvokeOnSmsUpdate(Word.ContentControl contentControl) => OnSmsUpdate?.Invoke(contentControl);
        public void InvokeOnWindowBeforeDoubleClick(Word.Selection selection, ref bool cancel) => OnWindowBeforeDoubleClick?.Invoke(selection, ref cancel);
        public void InvokeOnSheetActivate(object sheet) => OnSheetActivate?.Invoke(sheet);
        public void InvokeOnSheetDeactivate(object sheet) => OnSheetDeactivate?.Invoke(sheet);
        public void InvokeOnSheetChange(object sheet, Excel.Range target) => OnSheetChange?.Invoke(sheet, target);
        public void InvokeOnSheetBeforeDoubleClick(object sheet, Excel.Range target, ref bool cancel) => OnSheetBeforeDoubleClick?.Invoke(sheet, target, ref cancel);
    }
}
