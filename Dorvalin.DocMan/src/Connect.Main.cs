/*
 * Connects the add-in to the host Office application and serves the ribbon callbacks. OnConnection
 * wraps the host in an application API, records its type, version and theme, subscribes to the
 * logon, grid-query and report-preview events, and picks the quick-access-toolbar helper for that
 * host. OnStartupComplete then fills that toolbar on a background worker and, in Outlook, hooks
 * new mail and starts watching the sync folders. GetCustomUI hands out the ribbon XML, and
 * Ribbon_OnLoad keeps the ribbon so that handlers can call Invalidate and have Office query the
 * enabled and pressed states again. OnDisconnection releases every task pane created.
 * RibbonPressedItem keeps one remembered control id for each ribbon instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml.Linq;
using Dorvalin.DocMan.GUI;
using Dorvalin.DocMan.GUI.DocManTaskPane;
using Dorvalin.DocMan.Properties;
using Dorvalin.DocMan.Qat;
using Extensibility;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Microsoft.Office.Core;
using ObdeTra.Controls;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using WelralinFndWPF.Notifications;
using Outlook = Microsoft.Office.Interop.Outlook;

[assembly: InternalsVisibleTo("Dorvalin.DocMan.Tests")]

namespace Dorvalin.DocMan
{
    /// <summary>
    /// The add-in's entry: the host creates it by its ProgId, connects it, asks for the ribbon and hands it the
    /// task pane factory. The other pieces of this class hold the ribbon callbacks and the jobs.
    /// </summary>
    [Guid("3E1C5B2A-6F0D-4B8E-9A57-D0C7A1E4B310"), ProgId("Dorvalin.DocMan.Connect"), ComVisible(true)]
    public partial class Connect
    {
        public delegate void ShowMainWindowCaller(List<DocumentViewModel> docs);
        public delegate void ShowMainWindowForAttachmentsCaller(List<DocumentViewModel> docs);

        /// <summary>
        /// Static, so every Connect instance in the process sees the same list.
        /// </summary>
        public static List<DocumentViewModel> CheckinMailDocsList { get; } = new List<DocumentViewModel>();

        private IApplicationApi _applicationObject;
        private IRibbonUI _ribbon;
        /// <summary>
        /// TaskPaneControl is the pane the callbacks act on, while _taskPanes holds every pane so
        /// that OnDisconnection can release each one.
        /// </summary>
        private IDocManTaskPane TaskPaneControl;
        private readonly List<IDocManTaskPane> _taskPanes = new List<IDocManTaskPane>();
        private ADDOMSOType _appType;
        private int _appVersion;
        private KeyValuePair<int, string> _appTheme;
        /// <summary>
        /// Rewritten on every logon result and on each DataAccess().LogOn() call in the handlers
        /// below, so it reflects the most recent attempt.
        /// </summary>
        private bool _connectionValid;
        private bool _lockTaskpanePptx;
        private bool _isTaskPaneControlVisible;
        /// <summary>
        /// Read by BtnCheckInNew_GetEnabled; set and cleared by the quick-report and grid-query
        /// start and finish handlers subscribed in OnConnection.
        /// </summary>
        private bool _isAnyQuickReportExecuting;
        private bool _isAnyGridQueryExecuting;
        /// <summary>
        /// Both values are passed to Notification.Show.
        /// </summary>
        private const int _navShortFadeout = 3000;
        private const int _navLongFadeout = 8000;
        private string _error;
        private Notification simpleNotification;
        private Notification _notificationCheckin;
        private IQat _qat;
        /// <summary>
        /// Taken from the thread that runs OnConnection, and set only when every earlier step of
        /// OnConnection succeeds.
        /// </summary>
        private Dispatcher Dispatcher;

        // the state of one automatic check-in of a sync folder (MailCheckinOnAction and its helpers)
        private WelralinDocumentInfo _doc;
        private bool _docStatus;
        private DynamicDialogStartupConditions _dynamicConditions;
        private List<WelralinConnectionObject> _objConnectionsList;
        private List<Outlook.Attachment> _outlookAttachments;
        private List<WelralinDocumentInfo> _welralinDocumentInfo;
        private string _docClass;
        private ObservableCollection<DocFormat> _docFormatsCollection;
        private int _docFormatSelectedIndex;
        private string _selectedClassFormatDescription;
        private string _objectKeyDescription;
        private bool objectMissing;
        private string _selectedFolderPath;

        // Outlook: new-mail check, the Office 2007 command bar, the sync folders
        private Outlook.ApplicationEvents_11_NewMailExEventHandler _outlookEmailHandler;
        private CommandBar _chkMailCmdBar;
        private CommandBarButton _chkMailUnread, _chkMailRead, _chkMailIncoming, _chkMailAll;
        private object _statusBar;
        private Outlook.NameSpace mapiNameSpace;
        private string FolderLevel;
        private int level;
        private List<Outlook.Folder> listFolders = new List<Outlook.Folder>();
        private List<Outlook.Folder> listFoldersSelection = new List<Outlook.Folder>();
        private List<Helpers.OutlookItems> _outlookItems = new List<Helpers.OutlookItems>();
        private ObservableCollection<WelralinOutlookSync> OutlookSyncFolders;

        private static ResourceManager ResourceManager => Resources.ResourceManager;

        /// <summary>The id of the ribbon button that shows the document's properties pane.</summary>
        private string BtnTaskPaneName => _appType == ADDOMSOType.acOutlook ? "btnDocumentPropertiesOutlook" : "btnDocumentInfo_Properties";

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            try
            {
                // When no API can be built for the host, the method returns here: no event is
                // subscribed and _qat stays null.
                _applicationObject = Globals.Instance.CreateApplicationApi(application);
                if (_applicationObject == null)
                    return;
                _appType = _applicationObject.ApplicationType;
                _appVersion = _applicationObject.OfficeVersion();
                _appTheme = WelralinRegistry.Theme(_appVersion);
                SetVersion();

                _applicationObject.OnWindowActivate += ThisAddIn_WindowActivate;
                // On a logon result the flag is stored and the ribbon is invalidated so button
                // states follow it. A failed logon runs the log-off handling, and a successful one
                // finishes the logon only when a pane already exists.
                Events.Instance.OnLogon += success =>
                {
                    _connectionValid = success;
                    _ribbon?.Invalidate();
                    if (!success) _applicationObject_OnLogOff();
                    else if (TaskPaneControl != null) _applicationObject_LogOnCompleted();
                };
                Events.Instance.OnGridQueriesExecutionStarted += DocMan_ExecuteSearchGridStarted;
                Events.Instance.OnGridQueriesExecutionFinished += DocMan_ExecuteSearchGridCompleted;
                // A single event reports both the start (true) and the end (false) of a report
                // preview.
                Events.Instance.OnPreviewWelvoroReports += started =>
                {
                    if (started) DocMan_ExecuteQuickReportStarted();
                    else DocMan_ExecuteQuickReportCompleted();
                };
                Events.Instance.OnRibbonUpdate += () => _ribbon?.Invalidate();

                // Hosts other than Word, Excel, PowerPoint and Outlook leave _qat null, and
                // OnStartupComplete checks for that.
                switch (_appType)
                {
                    case ADDOMSOType.acWord: _qat = new WordQat(_applicationObject); break;
                    case ADDOMSOType.acExcel: _qat = new ExcelQat(_applicationObject); break;
                    case ADDOMSOType.acPowerPoint: _qat = new PowerPointQat(_applicationObject); break;
                    case ADDOMSOType.acOutlook: _qat = new OutlookQat(_applicationObject); break;
                }
                Dispatcher = Dispatcher.CurrentDispatcher;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failure here does not stop the host
                // from loading the add-in.
                WelralinDebug.Instance.WriteLine($"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}", WELRALINTraceStatus.Error);
            }
        }

        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
            // Outlook's own shutdown runs first. The panes are then released and the list cleared,
            // and TaskPaneControl is nulled so that the null checks in later callbacks hold.
            if (_appType == ADDOMSOType.acOutlook)
                Outlook_Shutdown();
            foreach (var pane in _taskPanes)
                pane.ReleaseTaskPaneObject();
            _taskPanes.Clear();
            TaskPaneControl = null;
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
            try
            {
                if (_qat != null)
                {
                    // The toolbar work runs on a BackgroundWorker, so startup returns without
                    // waiting for it.
                    var qatWorker = new BackgroundWorker();
                    qatWorker.DoWork += QatWorker_DoWork;
                    qatWorker.RunWorkerAsync();
                }

                if (_appType == ADDOMSOType.acOutlook)
                {
                    var outlook = (Outlook.Application)_applicationObject.Application();
                    // The delegate is kept in a field, so the same instance stays referenced for
                    // as long as it is subscribed.
                    _outlookEmailHandler = Office_NewMailEx;
                    ((Outlook.ApplicationEvents_11_Event)outlook).NewMailEx += _outlookEmailHandler;
                    // Must be set before StartSyncFolders, because FindFolder searches this MAPI
                    // namespace.
                    mapiNameSpace = outlook.GetNamespace("MAPI");
                    StartSyncFolders();
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine($"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}", WELRALINTraceStatus.Error);
            }
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }

        public string GetCustomUI(string ribbonID)
        {
            try
            {
                // A host whose executable has major file version 12 (Office 2007) gets the Ribbon
                // resource; every other version gets Ribbon2010.
                var ribbon = XDocument.Parse(Process.GetCurrentProcess().MainModule.FileVersionInfo.FileMajorPart == 12 ? Resources.Ribbon : Resources.Ribbon2010);
                // Outlook's own controls (tagged "Outlook") and its folder menu belong to Outlook's ribbons only.
                if (ribbonID == null || !ribbonID.StartsWith("Microsoft.Outlook."))
                    ribbon.Descendants().Where(e => (string)e.Attribute("tag") == "Outlook" || e.Name.LocalName == "contextMenus").ToList().Remove();
                return ribbon.ToString();
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine($"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}", WELRALINTraceStatus.Error);
            }
            // Any parse failure is logged, and the host then receives an empty ribbon string.
            return string.Empty;
        }

        public void CTPFactoryAvailable(ICTPFactory ctpFactoryInst)
        {
            // Stored in a static member of TaskPaneDocMan, so the factory is shared rather than
            // kept per Connect instance.
            TaskPaneDocMan.Factory = ctpFactoryInst;
        }

        public void Ribbon_OnLoad(IRibbonUI ribbonUi)
        {
            _ribbon = ribbonUi;
        }

        /// <summary>
        /// Watches the Outlook sync folders of the current environment: new mails there are checked in by
        /// MailCheckinOnAction, and the mails that came while Outlook was closed are checked in once at start.
        /// </summary>
        private void StartSyncFolders()
        {
            // The logon result is stored in _connectionValid inside the condition. Without a valid
            // connection no folder is watched and no mail is checked in.
            if (!(_connectionValid = new DataAccess().LogOn()))
                return;
            var environment = Globals.AGlobal._gConnection.Environment;
            // Only sync folders configured for the current environment are watched. A configured
            // path that FindFolder cannot resolve is skipped without notice.
            foreach (var sync in JaltaRix.OutlookSyncFolders.LoadOutlookSyncFolders().Where(s => s.SelectedEnvironment == environment))
            {
                var folder = Helpers.OutlookItems.FindFolder(mapiNameSpace, sync.FolderPath);
                if (folder != null)
                    _outlookItems.Add(new Helpers.OutlookItems(folder, sync));
            }
            if (_outlookItems.Count > 0)
                CheckinExisting(_outlookItems, "true", false);
        }

        private async Task OnWindowActivate(bool reloadData)
        {
            await RefreshCustomTaskPane(reloadData);
        }

        /// <summary>Leaves the cell that Excel is editing, so that the workbook can be saved and closed.</summary>
        private void QuitEnterMode()
        {
            // Sends an ESC key press only in Excel; in the other hosts the method does nothing.
            if (_appType == ADDOMSOType.acExcel)
                WindowsInput.InputSimulator.SimulateKeyPress(WindowsInput.VirtualKeyCode.ESCAPE);
        }

        /// <summary>Shows (or hides) the pane of the open mail in the given mode.</summary>
        private async void ShowMailPane(bool visible, TaskPaneMode mode)
        {
            // The pane is refreshed first, so that TaskPaneControl refers to the current window's
            // pane before it is shown.
            await RefreshCustomTaskPane();
            TaskPaneControl?.SetVisible(visible, mode);
            _ribbon?.Invalidate();
        }

        private void ShowPropertiesWindow(IList<MailItemProperties> mailItems)
        {
            var window = new FrmDocumentProperties(mailItems);
            window.ShowDialog();
        }

        public async void BtnCheckInNewIfs_OnAction(IRibbonControl control, bool pressed)
        {
            await CheckInNew(control, pressed);
        }

        public async void BtnDocumentProperties_OnAction(IRibbonControl control, bool pressed)
        {
            // Acts as a toggle: releasing the button while the pane is visible hides it, and any
            // other state shows the pane or activates it.
            if (!pressed && TaskPaneControl != null && TaskPaneControl.Visible)
            {
                TaskPaneControl.SetVisible(false);
                return;
            }
            await ShowTaskPaneIfClosedOrActivateIt();
        }

        public async void BtnCheckInAsRev_OnAction(IRibbonControl control, bool pressed)
        {
            if (!pressed && TaskPaneControl != null && TaskPaneControl.Visible)
            {
                TaskPaneControl.SetVisible(false);
                return;
            }
            await ShowCheckInNewRevisionPane();
        }

        public void BtnCheckInExisting_OnAction(IRibbonControl control)
        {
            BtnCheckInExisting_OnAction(control, createViewCopy: false);
        }

        /// <summary>Checks the open document in as a new version of the revision it was checked out from.</summary>
        public void BtnCheckInExisting_OnAction(IRibbonControl control, bool createViewCopy)
        {
            // Must run before EnsureSaved, because Excel cannot save while a cell is being edited.
            QuitEnterMode();
            try
            {
                // Saving first ensures the file on disk holds the latest content before its path
                // is read and checked in.
                _applicationObject.EnsureSaved();
                string filePath = WelralinRegistry.UriToLocalFilePath(_applicationObject.FileName());
                string extension = Path.GetExtension(filePath) ?? string.Empty;
                // The archive keys come from the document's custom properties. A null Value makes
                // ToString throw, which lands in the catch and is shown to the user. FileExt is
                // derived from the path: "C:\work\plan.docx" gives ".docx", then "DOCX".
                var doc = new WelralinDocumentInfo
                {
                    Class = Globals.AGlobal._docProp.PropertyCollection["Welralin_DocClass"].Value.ToString(),
                    No = Globals.AGlobal._docProp.PropertyCollection["Welralin_DocNo"].Value.ToString(),
                    Sheet = Globals.AGlobal._docProp.PropertyCollection["Welralin_DocSheet"].Value.ToString(),
                    Rev = Globals.AGlobal._docProp.PropertyCollection["Welralin_DocRevision"].Value.ToString(),
                    LocalFileName = Path.GetFileName(filePath),
                    LocalPath = Path.GetDirectoryName(filePath),
                    FileExt = extension.TrimStart('.').ToUpper(),
                    Type = "ORIGINAL"
                };
                // For a view copy the document is saved again and a PDF is written before the
                // check-in runs.
                if (createViewCopy)
                {
                    _applicationObject.EnsureSaved(null, true);
                    Globals.Instance.SaveAsPdf();
                }
                var progress = new Notification(Resources.grpDocumentManagement_Label, Resources.tstCheckInExistingDocument, null);
                progress.Show(_navShortFadeout);
                // The notification is shown before the check-in and is then marked succeeded or
                // failed from the check-in's result.
                if (CheckInExistingDocument(doc, filePath, out _))
                    progress.SetCompleted(NotificationProgressState.Succeeded);
                else
                    progress.SetCompleted(NotificationProgressState.Failed);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine($"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}", WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(string.Format(Resources.msgErrorThrown, ex.Message));
            }
            // The ribbon is invalidated whether the check-in succeeded, failed or threw.
            _ribbon?.Invalidate();
        }

        public bool BtnCheckInNew_GetEnabled(IRibbonControl control)
        {
            // Checking in a new document stays disabled while any quick report or grid query is
            // running.
            return !_isAnyQuickReportExecuting && !_isAnyGridQueryExecuting;
        }

        public bool BtnCheckInOutlook_GetEnabled(IRibbonControl control)
        {
            // Because && short-circuits, the cast to OutlookApi happens only when the host is
            // Outlook.
            return _appType == ADDOMSOType.acOutlook && ((OutlookApi)_applicationObject).GetMailItem() != null;
        }

        /// <summary>
        /// The argument null means all mails, true only the unread ones, and false only the read
        /// ones.
        /// </summary>
        public void BtnCheckMailMainOnAction(IRibbonControl control) => CheckMails(null);

        public void BtnCheckMailUnreadOnAction(IRibbonControl control) => CheckMails(true);

        public void BtnCheckMailReadOnAction(IRibbonControl control) => CheckMails(false);

        /// <summary>Whether each new mail is checked against the archive as it comes in (Office_NewMailEx).</summary>
        public void BtnCheckMailIncomingOnAction(IRibbonControl control, bool pressed) => ((OutlookApi)_applicationObject).CheckAllMail = pressed;

        public bool BtnCheckMailIncoming_GetPressed(IRibbonControl control) => (_applicationObject as OutlookApi)?.CheckAllMail == true;

        /// <summary>Checks in the mails of the sync folder picked in the folder menu (BtnOutlookSyn_GetVisible) that are not checked in yet.</summary>
        public void BtnOutlookSync_OnAction(IRibbonControl control)
        {
            // The logon result is stored in the condition. Only the watched folders whose full
            // path equals the one picked in the folder menu are checked in.
            if (_connectionValid = new DataAccess().LogOn())
                CheckinExisting(_outlookItems.Where(items => items.Folder.FullFolderPath == _selectedFolderPath).ToList(), "true", false);
        }

        public void BtnSendCheckIn_OnAction(IRibbonControl control)
        {
            // The dialog is disposed once it closes.
            using (var window = new GUI.SendCheckinWPF.SendCheckIn_WPF(new WelralinFndWPF.Messanger.Messenger()))
                window.ShowDialog();
        }

        /// <summary>Marks the mails of the current folder that are in the archive (all, or only the unread or read ones).</summary>
        private void CheckMails(bool? unread)
        {
            if (!(_connectionValid = new DataAccess().LogOn()))
                return;
            var outlookApi = (OutlookApi)_applicationObject;
            // Either the explorer or its folder may be missing; in that case nothing is marked.
            var folder = ((Outlook.Application)_applicationObject.Application()).ActiveExplorer()?.CurrentFolder;
            if (folder == null)
                return;
            // OfType skips items that are not mails. The filtered list is materialised first, so
            // the loop works on a fixed snapshot while the mails are marked.
            foreach (var mail in folder.Items.OfType<Outlook.MailItem>().Where(m => unread == null || m.UnRead == unread.Value).ToList())
                outlookApi.CheckMailItem(mail.EntryID, Globals.CheckedInCategory);
        }
    }
}

namespace Dorvalin.DocMan
{
    /// <summary>Which ribbon control a job last marked as the pressed one (the way a revision is delivered).</summary>
    internal static class RibbonPressedItem
    {
        /// <summary>
        /// The table holds one single-element array per ribbon instance, so each ribbon keeps its
        /// own value. An entry is dropped when its ribbon is garbage-collected.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<IRibbonUI, string[]> Pressed =
            new System.Runtime.CompilerServices.ConditionalWeakTable<IRibbonUI, string[]>();

        /// <summary>
        /// The array is created on first access; when no id has been set, an empty string is
        /// returned instead of null.
        /// </summary>
        public static string GetPressedItemControlText(this IRibbonUI ribbon) => Pressed.GetValue(ribbon, r => new string[1])[0] ?? string.Empty;

        public static void SetPressedItemControlText(this IRibbonUI ribbon, string controlId) => Pressed.GetValue(ribbon, r => new string[1])[0] = controlId;
    }
}
