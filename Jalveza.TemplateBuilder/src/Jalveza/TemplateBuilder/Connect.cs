/*
 * Connects the add-in to an Office host: OnConnection wraps the host object in an IApplicationApi,
 * and the ribbon callbacks then work out labels, tips, images, visibility and enabled state from
 * resources, registry values, configuration objects and that wrapper. Ribbon buttons fetch, clear
 * and clean document information through the wrapper and the current task pane. TaskPaneControl is
 * the pane of the active document, and _taskPanes holds every pane created, one per document on
 * Word, PowerPoint and newer Visio and Excel. Word content-control handlers and Excel sheet
 * handlers let users edit metadata in place, sharing state from entry to exit and from
 * double-click to change. Most handlers log exceptions and return instead of throwing into the
 * host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using WelralinSwitchCulture = Welralin.Fnd.Base.WelralinSwitchCulture;
using ImgConverter = Jalveza.TemplateBuilder.GUI.ImgConverter;
using static JaltaRix.Globals;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using DocumentFormat.OpenXml.Packaging;
using Extensibility;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;
using Welralin.Fnd.Office;
using Microsoft.Office.Interop.Word;
using Jalveza.TemplateBuilder.GUI;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services;
using Task = System.Threading.Tasks.Task;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using BookmarkStart = DocumentFormat.OpenXml.Wordprocessing.BookmarkStart;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;
using MessageBoxIcon = WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon;

namespace Jalveza.TemplateBuilder
{
    [GuidAttribute("4E6340C3-3ED6-43ED-98A2-2BCBB1CDF841"), ProgId("Jalveza.TemplateBuilder.Connect")]
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        /// <summary>
        /// User name and environment of the connection seen at the previous logon. OnLogon compares
        /// the current connection against them to detect a switch and overwrites them at the end of
        /// every call.
        /// </summary>
        private string _previousUser;
        private string _previousEnvironment;

        #region Fields

        /// <summary>
        /// Host wrapper created in OnConnectionImpl. It stays null in embedded mode, for an unknown
        /// host, or when creation failed. Many handlers cast it to WordApi or ExcelApi, so they
        /// only work while it wraps the matching host.
        /// </summary>
        private IApplicationApi _applicationObject;
        /// <summary>
        /// Every pane created by AddCustomTaskPane. On per-document hosts there is one entry per
        /// document id, looked up by DocumentId. Entries leave through OnDocumentClose and through
        /// the stale-pane pruning in RefreshCustomTaskPane.
        /// </summary>
        private readonly List<IAutomationAssistant> _taskPanes = new List<IAutomationAssistant>();
        /// <summary>
        /// Raw host object passed to OnConnection. It is kept so that Group_GetVisible can run
        /// OnConnectionImpl again when the first initialisation left _applicationObject null.
        /// </summary>
        private object _officeApplication;
        /// <summary>
        /// Host type, set first in OnConnection. Excel-only features (task pane flags, helper
        /// sheets, the _Excel resource variants) and the per-document pane rule depend on it.
        /// </summary>
        private ADDOMSOType _appType;
        /// <summary>
        /// Major Office version of the host. It is used for the theme lookup and for the pane rule:
        /// Visio above 12 and Excel above 14 get one pane per document.
        /// </summary>
        private int _appVersion;
        /// <summary>
        /// Theme read from the registry for _appVersion and refreshed by OnThemeChanged. Only its
        /// Value is used, in Button_GetImage, where it is compared with the name "Black".
        /// </summary>
        private KeyValuePair<int, string> _appTheme;
        /// <summary>
        /// Ribbon handle, set by Ribbon_OnLoad and null before that. Invalidate makes Office call
        /// the get* callbacks again; InvalidateControl does so for one control id.
        /// </summary>
        private IRibbonUI _ribbon;
        /// <summary>
        /// Factory handed over by Office through CTPFactoryAvailable. While it is null,
        /// AddCustomTaskPane builds a WpfPaneHost that is not placed in any Office task pane.
        /// </summary>
        private ICTPFactory _ctpFactory;
        /// <summary>
        /// Group_GetVisible shows the ribbon group only while this flag is true.
        /// </summary>
        private bool _licenseValid;
        /// <summary>
        /// Result of the last logon. OnLogon invalidates the ribbon only when a new result differs
        /// from this value, so repeated identical logons cause no ribbon refresh.
        /// </summary>
        private bool _connectionValid;
        /// <summary>
        /// Pane of the active document. It can be null: BtnTaskPane_OnClick and OnDocumentClose set
        /// it to null, and RefreshCustomTaskPane may fail to create one.
        /// </summary>
        public IAutomationAssistant TaskPaneControl { get; set; }
        /// <summary>
        /// Property currently being edited in an Excel cell. OnSheetBeforeDoubleClick sets it and
        /// OnSheetChange consumes and clears it. While it is null, sheet changes are not treated as
        /// property edits.
        /// </summary>
        private WelralinDocProperty _welralinProperty;
        /// <summary>
        /// Single cell taken from the active cell at double-click time. OnSheetChange writes the
        /// =PropertyName formula back into this row and column, whatever cell the change event
        /// reports.
        /// </summary>
        private Excel.Range _cell;
        /// <summary>
        /// Set just before OnSheetChange writes the formula back, and reset at the end of the same
        /// call. The write-back branch only runs while it is false.
        /// </summary>
        private bool _isUpdated;
        /// <summary>
        /// Base name of the last *_RNG sheet left, for example "Costs" after leaving "Costs_RNG".
        /// OnSheetActivate uses it, then clears it once the matching names are deleted.
        /// </summary>
        private string _previousSheetName;
        /// <summary>
        /// Text each editable content control held when entered, keyed "documentId|title", for
        /// example "D1|DOC_TITLE". Exit compares against it, restores it on rejection, and updates
        /// it after a write.
        /// </summary>
        private readonly Dictionary<string, string> _contentControls = new Dictionary<string, string>();
        /// <summary>
        /// True from the start of a report reload in BtnGetInfo_OnClick until
        /// TaskPaneControlOnOnReportsLoaded runs. Btn_GetEnabled_Info reads it to disable the Get
        /// Info button in between.
        /// </summary>
        private bool _dataLoading;
        /// <summary>
        /// Lookups of ribbon texts built from control ids plus suffixes such as "_Label" or
        /// "_Screentip". GetString returns null for a key that has no resource.
        /// </summary>
        private static readonly System.Resources.ResourceManager ResourceManager =
            new System.Resources.ResourceManager(typeof(Properties.Resources));
        #endregion
        #region Private Const
        private const int StyleItemWidth = 200;
        private const int StyleItemHeight = 120;
        /// <summary>
        /// Name shared by the Word bookmark added in CreateTemplateButton_Click and the Open XML
        /// lookup in CreateTableTemplateStyle. Both must use the same value, or the marked table is
        /// not found in the copy.
        /// </summary>
        private const string BookmarkName = "_TemporaryBookmark";
#endregion
        #region Private Member Variable

        /// <summary>
        /// False until a connected state has been recorded by RefreshCustomTaskPane.
        /// BtnClearInfo_OnClick calls RefreshCustomTaskPane again while it is false.
        /// </summary>
        private bool _loginStatus;
        /// <summary>
        /// Excel-only flag. It is set when a double-click happens with the pane visible and cleared
        /// by the next sheet change.
        /// </summary>
        private bool _taskPaneDisabled;
        #endregion
        #region Constructor

        /// <summary>
        /// The connection may already exist when the add-in is created. Seeding the previous user
        /// and environment from it means the first OnLogon compares against that connection.
        /// Without one, both are empty and OnLogon skips its reload block.
        /// </summary>
        public Connect()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            if (AGlobal.Connection != null)
            {
                _previousEnvironment = AGlobal.Connection.Environment;
                _previousUser = AGlobal.Connection.UserName;
            }
            else
            {
                _previousEnvironment = string.Empty;
                _previousUser = string.Empty;
            }
        }

        #endregion

        public static bool CleanAfterUnsuccessfulAttempt { get; set; }

        #region Implementation of IDTExtensibility2

        /// <summary>
        /// In embedded mode the add-in does nothing; every host type returns without initialising.
        /// </summary>
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            // Stored before the embedded-mode check, so that Group_GetVisible always has the host
            // object for its own initialisation attempt.
            _officeApplication = application;
            // Host type is resolved before anything else, because both paths and all later
            // handlers branch on it.
            _appType = Globals.Instance.GetApplicationType(application);

            if (Globals.Instance.IsRunningInEmbeddedMode(application))
            {
                switch (_appType)
                {
                    case ADDOMSOType.typWord:
                        break;
                    case ADDOMSOType.typExcel:
                        break;
                    case ADDOMSOType.typPowerPoint:
                        break;
                    case ADDOMSOType.typVisio:
                        break;
                    default:
                        break;
                }

                return;
            }

            // Ordinary, non-embedded start: the real initialisation.
            OnConnectionImpl(application, connectMode, addInInst, ref custom);
        }


        /// <summary>
        /// Runs from OnConnection and again from Group_GetVisible while _applicationObject is null,
        /// so it can be called more than once. Each call with a known host creates a new API
        /// object. Any exception is logged, which can leave _applicationObject null for the next
        /// retry.
        /// </summary>
        public void OnConnectionImpl(object application, ext_ConnectMode connectMode, object addInInst,
            ref Array custom)
        {
            try
            {
                WelralinDebug.Instance.Host(_appType);

                // Only known host types get an API object; for typUnknown the field keeps its
                // previous value.
                if (_appType != ADDOMSOType.typUnknown)
                    _applicationObject = Globals.Instance.CreateApplicationApi(application);

                // For an unknown host no API object exists, and the add-in stays inactive.
                if (_applicationObject == null) return;
                // Version and theme are read once per initialisation. OnThemeChanged re-reads only
                // the theme later.
                _appVersion = _applicationObject.OfficeVersion();
                _appTheme = WelralinRegistry.Theme(_appVersion);

                // The supported object list is global, so it is fetched only when it is null or
                // empty. A second initialisation in the same process reuses it.
                if (AGlobal.SupportedIFSObjects.IFSObjects == null || AGlobal.SupportedIFSObjects.IFSObjects.Count == 0)
                    _applicationObject.GetSupportedIFSObjects();
                // When loaded after startup, Office does not call OnStartupComplete, so it is
                // called here.
                if (connectMode == ext_ConnectMode.ext_cm_AfterStartup)
                    OnStartupComplete(ref custom);
            }
            catch (Exception ex)
            {
                // Errors are written to the debug trace as message plus stack trace. The same
                // pattern is used by the handlers below, none of which rethrow.
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Required by IDTExtensibility2 and left empty.
        /// </summary>
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

        /// <summary>
        /// Required by IDTExtensibility2 and left empty.
        /// </summary>
        public void OnAddInsUpdate(ref Array custom)
        {
        }

        /// <summary>
        /// Second half of a pair with ApplicationObject_OnPreGetDocumentInfo: that one clears the
        /// pane's building blocks, and this one loads them again. Nothing happens when no pane
        /// exists.
        /// </summary>
        private void ApplicationObject_OnPostGetDocumentInfo()
        {
            TaskPaneControl?.ReloadBuildingBlocks();
        }

        /// <summary>
        /// Ensures a pane exists for the active document without refilling its tree, then empties
        /// its building blocks. The await must finish first so that the clear reaches the pane of
        /// this document.
        /// </summary>
        private async Task ApplicationObject_OnPreGetDocumentInfo()
        {
            await RefreshCustomTaskPane(false);
            TaskPaneControl?.ClearBuildingBlocks();
        }

        /// <summary>
        /// Stops a document from closing while reports are reloading. Temporary documents opened to
        /// read building blocks are exempt.
        /// </summary>
        private void Application_DocumentBeforeClose(Document doc, ref bool cancel)
        {
            // All three conditions must hold. A temporary building-block document, a missing pane,
            // or a pane that is not reloading lets the close go ahead.
            if (!IsBuildingBlockTempDocument(doc) && TaskPaneControl != null &&
                TaskPaneControl.ReportsReloading)
            {
                // Setting cancel keeps the document open. The user is then told that reports are
                // still executing.
                cancel = true;
                OfficeDialog.ShowMessage(
                    string.Format("Closing the document \"{0}\"canceled due to: {1}",
                        doc.Name, Properties.Resources.msgReportsExecuting), icon: MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Returns false when there is no host wrapper.
        /// </summary>
        private bool IsBuildingBlockTempDocument(Document doc)
        {
            var appApi = (WordApi)_applicationObject;
            if (appApi == null) return false;
            // Temporary building-block documents are recognised by a name starting with "tmp", and
            // only while that retrieval is running.
            return appApi.IsRetrievingDocumentContentForDocumentBlocks && doc.Name.StartsWith("tmp");
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }

        /// <summary>
        /// The same ribbon XML resource is returned for every ribbon id.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            return Properties.Resources.Ribbon;
        }

        /// <summary>
        /// Kept for AddCustomTaskPane. Until Office calls this, panes are created without a
        /// factory.
        /// </summary>
        public void CTPFactoryAvailable(ICTPFactory ctpFactoryInst)
        {
            _ctpFactory = ctpFactoryInst;
        }
        /// <summary>
        /// Remembers the base name of a *_RNG sheet as it is left. OnSheetActivate can then find
        /// out whether that sheet was deleted.
        /// </summary>
        private void OnSheetDeactivate(object sh)
        {
            try
            {
                // The cast assumes a worksheet. Other sheet kinds throw, and the catch logs that.
                var sheet = (Excel.Worksheet)sh;
                // Replace removes every "_RNG" in the name. For "Sales_RNG" the remembered base is
                // "Sales".
                if (sheet.Name.EndsWith("_RNG"))
                    _previousSheetName = sheet.Name.Replace("_RNG", string.Empty);
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// When no sheet starting with the remembered name is left, the workbook names ending in
        /// _RNG or _ID that contain that name are deleted, so no named range points to a deleted
        /// sheet.
        /// </summary>
        private void OnSheetActivate(object sh)
        {
            try
            {
                // Nothing to check unless an *_RNG sheet was left before this activation.
                if (string.IsNullOrEmpty(_previousSheetName)) return;

                var workbook = (Excel.Workbook)_applicationObject.CurrentDocument();
                // SingleOrDefault throws if more than one sheet starts with the name. The catch
                // below logs that, and _previousSheetName is kept.
                Excel.Worksheet sheet = workbook.Sheets.Cast<Excel.Worksheet>()
                    .Where(ws => ws.Name.StartsWith(_previousSheetName)).SingleOrDefault();
                // Matching is by prefix, so any remaining sheet whose name starts with the base
                // counts as present, and no names are deleted.
                if (null != sheet) return;
                using (new WelralinSwitchCulture())
                {
                    // Every workbook-level name is scanned. The name must end in _RNG or _ID and
                    // contain the base anywhere, so with base "Sales" both "Sales_ID" and
                    // "Sales2_RNG" are deleted.
                    foreach (Excel.Name name in workbook.Names)
                    {
                        if (name.Name.EndsWith("_RNG") || name.Name.EndsWith("_ID"))
                        {
                            if (!name.Name.Contains(_previousSheetName))
                                continue;
                            name.Delete();
                        }
                    }

                    // Cleared only after the deletion pass. When the sheet still exists, the base
                    // stays remembered and is checked again at the next activation.
                    _previousSheetName = string.Empty;
                }
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }
        
        /// <summary>
        /// Records the control's text on entry, keyed by document id and title, so that
        /// OnContentControlExit can detect changes and restore the old value. Placeholder text is
        /// stored as empty.
        /// </summary>
        private void OnContentControlEnter(ContentControl contentControl)
        {
            try
            {
                // While the Word API has events switched off, entry is not recorded, and the
                // matching exit is ignored as well.
                if (!((WordApi)_applicationObject).EnableEvents) return;

                // Picture controls are not tracked in the cache. They only tell the pane to focus
                // the picture of that title, and exit clears the focus again.
                if (contentControl.Tag == "ADDOIMAGE")
                {
                    if (TaskPaneControl != null)
                        TaskPaneControl.FocusPictureControl(contentControl.Title, true);
                    return;
                }

                // Only titles listed as editable properties are cached. Exit returns early for all
                // other titles.
                if (!WordApi.EditableProperties.Contains(contentControl.Title)) return;

                // The document id in the key keeps controls with the same title in different open
                // documents apart.
                var key = _applicationObject.DocumentId() + "|" + contentControl.Title;
                var ccContent = (contentControl.Range.Text == WordApi.GetDefaultTextForContentControl())
                    ? string.Empty
                    : contentControl.Range.Text;
                // Adds the first value or overwrites an earlier one, so the entry always holds the
                // text from the most recent entry into that control.
                if (!_contentControls.ContainsKey(key))
                {
                    _contentControls.Add(key, ccContent);
                }
                else
                {
                    _contentControls[key] = ccContent;
                }
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Runs when the cursor leaves a content control. It handles removal of marked reports,
        /// refreshes picture controls, and writes edited metadata back to the database and to
        /// document properties, then copies the new text to every control with the same title in
        /// the body, headers and footers.
        /// </summary>
        private void OnContentControlExit(ContentControl contentControl, ref bool cancel)
        {
            // A failure anywhere in the exit handling is logged, leaving the control and cache as
            // far as they got.
            try
            {
                // AddFieldOrClear suppresses exactly one exit event. It is reset here so the next
                // exit is processed normally.
                if (!((WordApi)_applicationObject).EnableEvents || ((WordApi)_applicationObject).AddFieldOrClear)
                {
                    ((WordApi)_applicationObject).AddFieldOrClear = false;
                    return;
                }

                #region Check for removing marked report

                // A report control whose text no longer starts with a paragraph mark is treated as
                // having had its content removed. The user either restores the content or deletes
                // the control while keeping its contents.
                if (TaskPaneControl != null && TaskPaneControl.Context.QuickReportsList.Any(r => r.ReportId == contentControl.Title)
                    && !contentControl.Range.Text.StartsWith("\r"))
                {
                    // OK deletes the control while keeping its contents, and Cancel tries to move
                    // the table back inside the control.
                    var result = OfficeDialog.ShowMessage(Properties.Resources.contentControlRemovalQuestion,
                        buttons: MessageBoxButton.OKCancel,
                        icon: MessageBoxIcon.Question);
                    if (result == MessageBoxResult.Cancel)
                    {
                        try
                        {
                            // fix unwillingly removed marked content of CC
                            contentControl.Range.Tables[1].Range.Cut();
                            // Word's Tables collection is 1-based. When the control's range holds
                            // no table, Tables[1] throws and the inner catch only logs it.
                            contentControl.Range.Paste();
                        }
                        catch (Exception exc)
                        {
                            // Failure here is logged without a dialog, and exit processing
                            // continues with the property checks below.
                            WelralinDebug.Instance.WriteLine("Fixing content control is failed. Reason: " + exc.Message,
                                WELRALINTraceStatus.Error);
                        }
                    }
                    else
                        contentControl.Delete(true);
                }

                #endregion

                #region Fill file control

                // Picture controls end exit handling here, before any metadata handling.
                if (contentControl.Tag == "ADDOIMAGE")
                {
                    if (TaskPaneControl != null)
                        TaskPaneControl.FocusPictureControl(contentControl.Title, false);
                    return;
                }

                // Controls whose title is not an editable property are left alone, so the sync and
                // database steps below never touch them.
                if (!WordApi.EditableProperties.Contains(contentControl.Title))
                    return;

                // Same key format as OnContentControlEnter, so an entry recorded on entry is found
                // again here.
                var key = _applicationObject.DocumentId() + "|" + contentControl.Title;
                // A StringBuilder is used so the text can be shortened, blanked or replaced in
                // place. Every later comparison and write uses this value.
                var sbText = new StringBuilder(contentControl.Range.Text);

                // Only controls whose value was recorded by OnContentControlEnter are handled.
                // Without the entry value there is nothing to compare against or to roll back to.
                if (!_contentControls.ContainsKey(key)) return;

                #endregion

                // The database limits DOC_TITLE to 250 characters and DOC_TITLE_INFO to 2000.
                // Longer text is cut to the limit; a 260-character title keeps its first 250.
                if (contentControl.Title == "DOC_TITLE" && sbText.Length > 250 ||
                    contentControl.Title == "DOC_TITLE_INFO" && sbText.Length > 2000)
                {
                    // The user is told about the limit before the cut. The shortened text is what
                    // is later compared and saved.
                    OfficeDialog.ShowMessage(
                        string.Format(Properties.Resources.msgLengthLimitationForDocTitleAndTitleInfo,
                            contentControl.Title, contentControl.Title == "DOC_TITLE" ? 250 : 2000),
                        icon: MessageBoxIcon.Warning);
                    // The title decides the limit again: DOC_TITLE gives 250, and DOC_TITLE_INFO
                    // gives 2000.
                    var removeToIndx = contentControl.Title == "DOC_TITLE" ? 250 : 2000;
                    // Remove starts at the limit and drops the remainder. A 2100-character info
                    // text becomes Remove(2000, 100).
                    sbText.Remove(removeToIndx, sbText.Length - removeToIndx);
                }
                // The placeholder text Word shows for an empty control is treated as an empty
                // value.
                if (contentControl.Range.Text == WordApi.GetDefaultTextForContentControl())
                    sbText.Replace(sbText.ToString(), string.Empty);

                // An empty title is rejected, and the value captured on entry is put back into the
                // control.
                if (contentControl.Title == "DOC_TITLE" && string.IsNullOrEmpty(sbText.ToString()))
                {
                    // The warning is shown and the value from entry is written back into this one
                    // control only. Sibling controls are not touched, because the method returns
                    // before the sync.
                    OfficeDialog.ShowMessage(Properties.Resources.EmptyTitleNotAllowed,
                        icon: MessageBoxIcon.Warning);
                    contentControl.Range.Text = _contentControls[key];
                    return;
                }

                // Nothing is written when the text matches the value captured on entry.
                if (_contentControls[key] == sbText.ToString())
                    return;

                // The global property collection of the current document supplies the number,
                // class, revision and sheet used to identify the record.
                var properties = AGlobal._docProp.PropertyCollection;

                // The document number property is looked up by name. A missing property ends the
                // exit without a question.
                var noProperty = properties.Cast<WelralinDocProperty>().FirstOrDefault(prop => prop.Name == "Welralin_DocNo");
                // Without a document number there is no record to update, so the edit stays local
                // and unconfirmed.
                if (noProperty == null) return;

                // A null value is treated like an empty number.
                var no = noProperty.Value != null ? noProperty.Value.ToString() : string.Empty;
                if (string.IsNullOrEmpty(no)) return;
                
                // The confirmation shows the number, the old value and the new value. Yes writes
                // to the database first, and No updates only the local property and cache.
                if (OfficeDialog.ShowMessage(
                    string.Format(Properties.Resources.msgMetadataUpdated, no, _contentControls[key], sbText),
                    buttons: MessageBoxButton.YesNo,
                    icon: MessageBoxIcon.Question) == MessageBoxResult.Yes)
                {
                    // A fresh data access object is used for this single update.
                    var de = new DataAccess();

                    // For class, revision and sheet, the first property with that name and a
                    // non-empty value is used. When none exists, an empty string goes into the
                    // record key.
                    var propertyClass = properties.Cast<WelralinDocProperty>()
                        .FirstOrDefault(prop => prop.Name == "DOC_CLASS" && !string.IsNullOrEmpty((string)prop.Value));
                    var docClass = (propertyClass != null) ? propertyClass.Value.ToString() : string.Empty;
                    var propertyRevision = properties.Cast<WelralinDocProperty>()
                        .FirstOrDefault(prop => prop.Name == "DOC_REVISION" && !string.IsNullOrEmpty((string)prop.Value));
                    var rev = (propertyRevision != null) ? propertyRevision.Value.ToString() : string.Empty;
                    var propertySheet = properties.Cast<WelralinDocProperty>()
                        .FirstOrDefault(prop => prop.Name == "DOC_SHEET" && !string.IsNullOrEmpty((string)prop.Value));
                    var docSheet = (propertySheet != null) ? propertySheet.Value.ToString() : string.Empty;
                    // Only these three titles map to database field names. Any other editable
                    // title leaves fieldName empty, and that empty name is passed to
                    // UpdateDocField.
                    string fieldName = string.Empty;

                    switch (contentControl.Title)
                    {
                        case "DOC_TITLE":
                            fieldName = "TITLE";
                            break;
                        case "DOC_TITLE_INFO":
                            fieldName = "INFO";
                            break;
                        case "DOC_LETTER_DATE":
                            fieldName = "LETTER_DATE";
                            break;
                    }

                    // These four values together identify the document record whose field is
                    // updated.
                    var docInfo = new WelralinDocumentInfo
                    {
                        Class = docClass,
                        Rev = rev,
                        Sheet = docSheet,
                        No = no
                    };
                    
                    // Only a successful database update changes the local property and the cached
                    // entry value. On failure the text falls back to the entry value, and that
                    // value is then copied to the sibling controls below.
                    if (de.UpdateDocField(docInfo, fieldName, sbText.ToString()))
                    {
                        // The property is only assigned when the collection has an item with this
                        // title. Item may return null, and that case skips the assignment.
                        if (AGlobal._docProp.PropertyCollection.Item(contentControl.Title) != null)
                            if (AGlobal._docProp.PropertyCollection.Item(contentControl.Title).Type == WELRALINDocPropType.typDate)
                            {
                                // Date properties are parsed with the current culture, then stored
                                // as a date truncated to the day by formatting as yyyy.MM.dd and
                                // parsing again. Unparsable text gives DateTime.MinValue.
                                DateTime.TryParse(sbText.ToString(), out DateTime time);
                                AGlobal._docProp.PropertyCollection.Item(contentControl.Title).Value = DateTime.Parse(time.ToString("yyyy.MM.dd"));
                            }
                            else
                                AGlobal._docProp.PropertyCollection.Item(contentControl.Title).Value = sbText.ToString();
                        // The tree is refilled without clearing it first (false), so the new value
                        // appears in the pane.
                        if (TaskPaneControl != null)
                            TaskPaneControl.FillTreeControl(false);
                        // Updating the cache means that leaving the control again without typing
                        // finds no change and asks nothing.
                        _contentControls[key] = sbText.ToString();
                    }
                    else
                    {
                        // The database error text is shown to the user.
                        OfficeDialog.ShowMessage("Property was not updated. Reason:\n" + de.GetLastError(),
                            icon: MessageBoxIcon.Error);
                        // The builder is emptied and refilled with the entry value, so the sync
                        // below writes the old text back into every matching control.
                        sbText.Length = 0;
                        sbText.Append(_contentControls[key]);
                    }
                }
                else
                {
                    // When the user declines, the local property is still set to the new text, but
                    // the database keeps its old value.
                    if (AGlobal._docProp.PropertyCollection.Item(contentControl.Title) != null)
                        if (AGlobal._docProp.PropertyCollection.Item(contentControl.Title).Type == WELRALINDocPropType.typDate)
                        {
                            DateTime.TryParse(sbText.ToString(), out DateTime time);
                            // Same date handling as the confirmed path: current-culture parse,
                            // then truncation to the day through the yyyy.MM.dd round trip.
                            AGlobal._docProp.PropertyCollection.Item(contentControl.Title).Value = DateTime.Parse(time.ToString("yyyy.MM.dd"));
                        }
                        else
                            AGlobal._docProp.PropertyCollection.Item(contentControl.Title).Value = sbText.ToString();
                    // As in the confirmed path, the pane tree is refreshed without clearing it.
                    if (TaskPaneControl != null)
                        TaskPaneControl.FillTreeControl(false);
                    // After the cache is updated, the declined text counts as the current value
                    // from now on.
                    _contentControls[key] = sbText.ToString();
                }

                #region Sync Content Controls

                // The same property can appear in several controls, in the body and in the primary
                // header and footer of every section. All of them are filled with the final text
                // so they stay consistent.
                var doc = contentControl.Range.Document;
                // The body collection includes the control just left, so it is also refilled,
                // which puts a trimmed or restored text into it.
                foreach (
                    var cc2 in doc.ContentControls.Cast<ContentControl>().Where(cc => cc.Title == contentControl.Title))
                    ((WordApi)_applicationObject).FillContentControl(cc2, sbText.ToString());
                // Only the primary header and footer of each section are visited. First-page and
                // even-page headers and footers are not searched.
                foreach (Section sec in doc.Sections)
                {
                    foreach (
                        var cc2 in
                            sec.Headers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.ContentControls
                                .Cast<ContentControl>()
                                .Where(cc => cc.Title == contentControl.Title))
                        ((WordApi)_applicationObject).FillContentControl(cc2, sbText.ToString());
                    foreach (
                        var cc2 in
                            sec.Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.ContentControls
                                .Cast<ContentControl>()
                                .Where(cc => cc.Title == contentControl.Title))
                        ((WordApi)_applicationObject).FillContentControl(cc2, sbText.ToString());
                }

                #endregion

                // The info text is also stored on the current document info object, after the
                // controls are synced.
                if (contentControl.Title == "DOC_TITLE_INFO")
                    _applicationObject.CurrentDocumentInfo().SetDocTitleInfo(sbText.ToString());
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// In a view other than normal view, while the primary header or footer is being edited,
        /// runs OnContentControlExit for every control in that header or footer of each section.
        /// The cancel flag is passed through unchanged by this method.
        /// </summary>
        private void OnWindowBeforeDoubleClick(Selection sel, ref bool cancel)
        {
            // The active window decides the view and seek mode. They are checked once per section,
            // not per control.
            Window w = sel.Application.ActiveWindow;
            // Every section is processed. Each header or footer control therefore goes through the
            // full exit logic, including confirmation dialogs.
            foreach (Section section in sel.Application.ActiveDocument.Sections)
            {
                try
                {
                    // In normal view headers and footers cannot be edited in place, so nothing is
                    // replayed.
                    if (w.View.Type != WdViewType.wdNormalView)
                    {
                        // Only primary header and footer editing is handled. Other seek views,
                        // such as the main document, do nothing.
                        if (w.View.SeekView == WdSeekView.wdSeekPrimaryHeader)
                        {
                            foreach (
                                ContentControl cc in section.Headers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range
                                    .ContentControls)
                                OnContentControlExit(cc, ref cancel);
                        }
                        else if (w.View.SeekView == WdSeekView.wdSeekPrimaryFooter)
                        {
                            // The footer case mirrors the header case.
                            foreach (ContentControl cc in section.Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary]
                                .Range.ContentControls)
                                OnContentControlExit(cc, ref cancel);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs before a content control is deleted. Linked input variables and picture entries are
        /// cleaned up before the control disappears.
        /// </summary>
        private void OnContentControlBeforeDelete(ContentControl oldContentControl, bool inUndoRedo)
        {
            try
            {
                // Only top-level controls are checked for input variables. Controls nested inside
                // another control skip the question.
                if (oldContentControl.ParentContentControl == null)
                {
                    // The question is asked only while the registry setting still reads "False".
                    // The dialog is given the same key name through regKey.
                    if (TaskPaneControl.InputVariablesExist(oldContentControl.Title) &&
                        WelralinRegistry.ReadCurrentUser("Configuration", "RemoveLinkedVariables", "False", false)
                            .Equals("False"))
                    {
                        if (MessageBoxResult.Yes ==
                            OfficeDialog.ShowMessage(
                                String.Format(Properties.Resources.questionClearInputVariables),
                                buttons: MessageBoxButton.YesNo,
                                icon: MessageBoxIcon.Question,
                                regKey: "RemoveLinkedVariables",
                                checkBoxText:
                                string.Format(Properties.Resources.chkClearInputValues, "\n\n")))
                        {
                            // Variables are removed only after an explicit Yes. With No, they stay
                            // linked to the title.
                            TaskPaneControl.RemoveInputVariables(oldContentControl.Title);
                        }
                    }
                }

                // A deleted picture control also removes its picture entry from the pane,
                // independent of the variable question above.
                if (oldContentControl.Tag == "ADDOIMAGE" && TaskPaneControl != null)
                    TaskPaneControl.DeletePictureControl(oldContentControl.Title);
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Second half of in-cell property editing. OnSheetBeforeDoubleClick replaces the formula
        /// with the raw value; this handler confirms the edit, saves it, and puts the =PropertyName
        /// formula back.
        /// </summary>
        private void OnSheetChange(object sh, Excel.Range target)
        {
            // Any failure is logged. The edit state fields then keep their values until the next
            // change.
            try
            {
                using (new WelralinSwitchCulture())
                {
                    // The first sheet change after a double-click clears the Excel task pane flag
                    // again.
                    if (_taskPaneDisabled)
                        EnableTaskPane();

                    // No double-click edit is in progress, so an ordinary change is ignored.
                    if (_welralinProperty == null) return;
                    // An unchanged value only restores the formula. EnableEvents is switched off
                    // around the write so that this handler does not fire again.
                    if (target.FormulaLocal.ToString() == _welralinProperty.Value.ToString())
                    {
                        ((Application)_applicationObject.Application()).EnableEvents = false;
                        ((Application)_applicationObject.Application()).Cells[_cell.Cells.Row, _cell.Cells.Column] =
                            "=" + _welralinProperty.Name;
                        ((Application)_applicationObject.Application()).EnableEvents = true;
                        // The edit ends here without a question, because nothing changed.
                        _welralinProperty = null;
                        return;
                    }
                    // The global property collection supplies the document number and, later, the
                    // record key.
                    var properties = AGlobal._docProp.PropertyCollection;
                    // First throws when Welralin_DocNo is missing. The outer catch logs that, and
                    // _welralinProperty stays set for the next change.
                    var no = properties.Cast<WelralinDocProperty>().First(prop => prop.Name == "Welralin_DocNo").Value
                        .ToString();

                    // A date cell is turned into a short date string in the current culture. Any
                    // other cell contributes its local formula text, which after editing is the
                    // typed value.
                    var sbValue =
                        new StringBuilder(target.get_Value(Type.Missing) is DateTime
                            ? ((DateTime) target.get_Value(Type.Missing)).ToShortDateString()
                            : target.FormulaLocal.ToString());

                    // _isUpdated guards against re-entry while this edit is being processed. A
                    // document without a number is not written back.
                    if (!_isUpdated && !string.IsNullOrEmpty(no))
                    {
                        // Here _welralinProperty.Value is written back to undo an empty title.
                        if (string.IsNullOrEmpty(sbValue.ToString()) && _welralinProperty.Name == "DOC_TITLE")
                        {
                            // The empty title is rejected here, before the length check and the
                            // question.
                            OfficeDialog.ShowMessage(Properties.Resources.EmptyTitleNotAllowed,
                                icon: MessageBoxIcon.Warning);
                            // Events are on at this point, so this write raises SheetChange again.
                            // The cell then equals the property value, and the unchanged branch
                            // restores the formula.
                            target.FormulaLocal = _welralinProperty.Value;
                            // The state is deliberately kept for that second change event.
                            return;
                        }

                        // Same limits as in the Word path: 250 characters for DOC_TITLE and 2000
                        // for DOC_TITLE_INFO.
                        if (_welralinProperty.Name == "DOC_TITLE" && sbValue.Length > 250 ||
                            _welralinProperty.Name == "DOC_TITLE_INFO" && sbValue.Length > 2000)
                        {
                            OfficeDialog.ShowMessage(
                                string.Format(Properties.Resources.msgLengthLimitationForDocTitleAndTitleInfo,
                                    _welralinProperty.Name,
                                    _welralinProperty.Name == "DOC_TITLE" ? 250 : 2000), icon: MessageBoxIcon.Warning);
                            var removeToIndx = _welralinProperty.Name == "DOC_TITLE" ? 250 : 2000;
                            // A 300-character title becomes Remove(250, 50), keeping the first
                            // 250.
                            sbValue.Remove(removeToIndx, sbValue.Length - removeToIndx);
                        }
                        // The question shows the number, the current property value and the new
                        // value. Both answers update the local and workbook properties; only Yes
                        // touches the database.
                        var result =
                            OfficeDialog.ShowMessage(
                                string.Format(Properties.Resources.msgMetadataUpdated,
                                    no, _welralinProperty.Value, sbValue),
                                buttons: MessageBoxButton.YesNo, icon: MessageBoxIcon.Question);
                        // Wrapper used to write the workbook custom property. The workbook is held
                        // as object because SetCustomProperty takes it by ref.
                        var doc = new WelralinDocument(_applicationObject.Application());
                        object workbook = ((Application)_applicationObject.Application()).ActiveWorkbook;

                        #region Save to Jalveza DataBase

                        // Yes also writes to the database. A database failure still lets the local
                        // and workbook updates below go ahead.
                        if (result == MessageBoxResult.Yes)
                        {
                            // A fresh data access object is used for this single update.
                            var de = new DataAccess();

                            // First() throws if DOC_CLASS, DOC_REVISION or DOC_SHEET is missing or
                            // empty. The outer catch then logs the error, and the cell keeps the
                            // typed value.
                            var docClass = (properties.Cast<WelralinDocProperty>()
                                .First(
                                    prop =>
                                        prop.Name == "DOC_CLASS" &&
                                        prop.Value.ToString() != string.Empty)).Value
                                .ToString();
                            var rev = (properties.Cast<WelralinDocProperty>()
                                .First(
                                    prop =>
                                        prop.Name == "DOC_REVISION" &&
                                        prop.Value.ToString() != string.Empty)).Value
                                .ToString();
                            var docSheet = (properties.Cast<WelralinDocProperty>()
                                .First(
                                    prop =>
                                        prop.Name == "DOC_SHEET" &&
                                        prop.Value.ToString() != string.Empty)).Value
                                .ToString();
                            // Only these three names map to database fields. Other editable
                            // properties leave fieldName empty.
                            var fieldName = string.Empty;
                            switch (_welralinProperty.Name)
                            {
                                case "DOC_TITLE":
                                    fieldName = "TITLE";
                                    break;
                                case "DOC_TITLE_INFO":
                                    fieldName = "INFO";
                                    break;
                                case "DOC_LETTER_DATE":
                                    fieldName = "LETTER_DATE";
                                    break;
                            }
                            // Class, revision, sheet and number identify the record to update.
                            var docInfo = new WelralinDocumentInfo
                            {
                                Class = docClass,
                                Rev = rev,
                                Sheet = docSheet,
                                No = no
                            };

                            // A database failure only shows the error. The local property and the
                            // workbook property are still updated afterwards.
                            if (!de.UpdateDocField(docInfo, fieldName, sbValue.ToString()))
                                MessageBox.Show(de.GetLastError());

                            // The existence check uses DocProperties and the assignment uses
                            // _docProp. Both must refer to the same property for the assignment to
                            // take effect.
                            if (AGlobal.DocProperties.PropertyCollection.Item(_welralinProperty.Name) != null)
                                if (AGlobal._docProp.PropertyCollection.Item(_welralinProperty.Name).Type ==
                                    WELRALINDocPropType.typDate)
                                {
                                    // Unparsable text gives DateTime.MinValue, which is then
                                    // stored truncated to the day.
                                    DateTime.TryParse(sbValue.ToString(), out DateTime date);
                                    AGlobal._docProp.PropertyCollection.Item(_welralinProperty.Name).Value =
                                        DateTime.Parse(date.ToString("yyyy.MM.dd"));
                                }
                                else
                                    AGlobal._docProp.PropertyCollection.Item(_welralinProperty.Name).Value = sbValue.ToString();

                            ((Application)_applicationObject.Application()).EnableEvents = false;
                            // The workbook property is always written as a text property,
                            // including for date properties, and while events are off.
                            doc.SetCustomProperty(ref workbook, _welralinProperty.Name, sbValue.ToString(),
                                WELRALINDocPropType.typText);

                            // The pane tree is refreshed without clearing it first.
                            if (TaskPaneControl != null)
                                TaskPaneControl.FillTreeControl(false);
                        }
                        else
                        {
                            // When declined, the same local and workbook updates happen, but the
                            // database keeps its old value.
                            if (AGlobal.DocProperties.PropertyCollection.Item(_welralinProperty.Name) != null)
                                if (AGlobal._docProp.PropertyCollection.Item(_welralinProperty.Name).Type ==
                                    WELRALINDocPropType.typDate)
                                {
                                    // Same date handling as the confirmed path.
                                    DateTime.TryParse(sbValue.ToString(), out DateTime date);
                                    AGlobal._docProp.PropertyCollection.Item(_welralinProperty.Name).Value =
                                        DateTime.Parse(date.ToString("yyyy.MM.dd"));
                                }
                                else
                                    AGlobal._docProp.PropertyCollection.Item(_welralinProperty.Name).Value =
                                        sbValue.ToString();

                            ((Application)_applicationObject.Application()).EnableEvents = false;
                            // Events are switched off before this write too, so the formula
                            // restore below does not trigger SheetChange.
                            doc.SetCustomProperty(ref workbook, _welralinProperty.Name, sbValue.ToString(),
                                WELRALINDocPropType.typText);

                            // The pane tree is refreshed without clearing it first.
                            if (TaskPaneControl != null)
                                TaskPaneControl.FillTreeControl(false);
                        }

                        #endregion Save to Jalveza DataBase

                        // Events are still disabled at this point from the SetCustomProperty step,
                        // so restoring the formula does not raise SheetChange.
                        _isUpdated = true;
                        ((Application)_applicationObject.Application()).Cells[_cell.Cells.Row, _cell.Cells.Column] =
                            "=" + _welralinProperty.Name;
                        ((Application)_applicationObject.Application()).EnableEvents = true;
                    }

                    // State is cleared after every change event, so only the first change
                    // following a double-click is treated as a property edit.
                    _welralinProperty = null;
                    // Reset together with the property, so the next double-click starts a new edit
                    // cleanly.
                    _isUpdated = false;
                }
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Double-clicking a cell whose formula is =EditableProperty starts an edit. The cell and
        /// the property are remembered, and the formula is replaced by the property's current value
        /// for the user to change.
        /// </summary>
        private void OnSheetBeforeDoubleClick(object sh, Excel.Range target, ref bool cancel)
        {
            try
            {
                // Double-clicking while the pane is visible sets the Excel task pane flag.
                // OnSheetChange clears it again.
                if (TaskPaneControl != null && TaskPaneControl.Visible) DisableTaskPane();
                // The empty-formula check comes first, because Substring(1) would throw on an
                // empty string. "=DOC_TITLE" gives the lookup name "DOC_TITLE"; plain values and
                // other formulas are ignored.
                if (string.IsNullOrEmpty(target.FormulaLocal.ToString()) ||
                    !ExcelApi.EditableProperties.Contains(target.FormulaLocal.ToString().Substring(1))) return;
                using (new WelralinSwitchCulture())
                {
                    // The property is looked up under the same name. When it does not exist,
                    // nothing is remembered and the cell keeps its formula.
                    var docProperty =
                        AGlobal.DocProperties.PropertyCollection.Item(target.FormulaLocal.ToString().Substring(1));
                    if (docProperty != null)
                    {
                        // Only the first cell of the active cell range is remembered, so a merged
                        // or larger selection is edited through its top-left cell.
                        _cell = (Excel.Range)((Application)_applicationObject.Application()).ActiveCell.Cells[1, 1];
                        // Remembering the property marks an edit as in progress for OnSheetChange.
                        _welralinProperty = docProperty;
                        ((Application)_applicationObject.Application()).EnableEvents = false;
                        ((Application)_applicationObject.Application()).ActiveCell.Cells[1, 1] = docProperty.Value.ToString();
                        ((Application)_applicationObject.Application()).EnableEvents = true;
                    }
                }
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// The flag is only set on Excel; other hosts return without changing it.
        /// </summary>
        private void DisableTaskPane()
        {
            if (_appType != ADDOMSOType.typExcel)
                return;
            _taskPaneDisabled = true;
        }

        /// <summary>
        /// Counterpart of DisableTaskPane, again limited to Excel.
        /// </summary>
        private void EnableTaskPane()
        {
            if (_appType != ADDOMSOType.typExcel)
                return;
            _taskPaneDisabled = false;
        }

        /// <summary>
        /// Forwards the preview request to the current pane. Nothing happens when there is no pane,
        /// and errors are logged.
        /// </summary>
        private void TemplateBuilder_PreviewWelvoroReports(bool generating)
        {
            try
            {
                TaskPaneControl?.PreviewWelvoroReports(generating);
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        #endregion
        #region Implementation of IRibbonExtensibility

        /// <summary>
        /// Stores the handle Office gives when the ribbon loads. Every Invalidate call in this
        /// class depends on it.
        /// </summary>
        public void Ribbon_OnLoad(IRibbonUI ribbonUi)
        {
            _ribbon = ribbonUi;
        }

        /// <summary>
        /// Ribbon callbacks can come before initialisation finished, for example when OnConnection
        /// failed. Initialisation is then retried here and the ribbon invalidated so its state is
        /// evaluated again.
        /// </summary>
        public bool Group_GetVisible(IRibbonControl control)
        {
            // Retry only when initialisation left no API object and the host is not embedded. In
            // embedded mode the add-in stays inactive.
            if (_applicationObject == null && !Globals.Instance.IsRunningInEmbeddedMode(_officeApplication))
            {
                // The parameter is passed by ref, so a one-element array is built.
                // OnConnectionImpl hands it on to OnStartupComplete in after-startup mode.
                Array dummy = new string[] { "telbera" };
                OnConnectionImpl(_officeApplication, ext_ConnectMode.ext_cm_AfterStartup, null, ref dummy);
                // Invalidating makes Office evaluate this callback again. If initialisation keeps
                // failing, each evaluation retries it.
                _ribbon?.Invalidate();
            }

            // Visibility needs the configuration list to be loaded and to contain the
            // WELRALIN_INFO_MERGER object.
            var visible = Globals.Instance.ConfigObjects != null &&
                          Globals.Instance.ConfigObjects.Any(
                              co => co.ConfigItem == "WELRALIN_INFO_MERGER");
            if (!visible)
                WelralinDebug.Instance.WriteLine(
                    "Button group for file control has been hidden due to missing access to WELRALIN_INFO_MERGER presentation object");

            // The group needs the WELRALIN_INFO_MERGER config object and a valid licence.
            return visible && _licenseValid;
        }

        /// <summary>
        /// Ribbon callback form; it delegates to the string overload below.
        /// </summary>
        public string Group_GetLabel(IRibbonControl control)
        {
            return Group_GetLabel(control.Id);
        }

        /// <summary>
        /// The label key is the control id plus "_Label", for example "grpMain" gives
        /// "grpMain_Label". A missing resource returns null.
        /// </summary>
        public string Group_GetLabel(string controlId)
        {
            return ResourceManager.GetString(controlId + "_Label");
        }

        /// <summary>
        /// Handles the result of a logon. The ribbon is invalidated only when the connection state
        /// changes. A different user or environment clears cached variables and properties, and
        /// reloads info when the guideline version is 0 or unknown.
        /// </summary>
        private void OnLogon(bool success)
        {
            try
            {
                #region Invalidating ribbon

                // The ribbon is invalidated only when the connection state changes, so buttons
                // that depend on it are evaluated again.
                if (_connectionValid != success)
                {
                    _connectionValid = success;
                    if (_ribbon != null)
                    {
                        try
                        {
                            _ribbon.Invalidate();
                        }
                        catch
                        {
                            // A failed invalidation is logged and does not stop the rest of the
                            // logon handling.
                            WelralinDebug.Instance.WriteLine("OnLogOn ==> Invalidating ribbon operation failed");
                        }
                    }
                }

                #endregion
                #region Check guideline version

                // A document flagged for a revision update gets it as soon as a logon result
                // arrives, whether or not the logon succeeded.
                if (_applicationObject.CurrentDocumentInfo() != null &&
                    _applicationObject.CurrentDocumentInfo().UpdateRevision)
                    _applicationObject.UpdateDocumentRevision();
                // The protection property is read only when document properties exist.
                var protProp = (AGlobal.DocProperties != null)
                    ? AGlobal.DocProperties.PropertyCollection.Item(@"Welralin_DocProtection")
                    : null;
                // Reload work needs a successful logon and an existing pane.
                if (success && TaskPaneControl != null)
                {
                    // A document whose protection value is "READ", compared in upper case, skips
                    // the reload block completely.
                    if (protProp == null || protProp.Value.ToString().ToUpper() != "READ")
                    {
                        // Skipped on the first logon, when no previous user or environment is
                        // known.
                        if (!string.IsNullOrEmpty(_previousUser) || !string.IsNullOrEmpty(_previousEnvironment))

                            TaskPaneControl.RunAction(async () =>
                            {
                                // Multi-select is switched off and categories are reloaded after
                                // every later logon, even when the user and environment did not
                                // change.
                                TaskPaneControl.MultiSelect = false;
                                TaskPaneControl.LoadCategories();
                                // A different environment or user invalidates everything cached
                                // for the old connection.
                                if (AGlobal.Connection.Environment != _previousEnvironment ||
                                    _previousUser != AGlobal.Connection.UserName)
                                {
                                    // The pane's XML variables belong to the old connection and
                                    // are discarded.
                                    TaskPaneControl.Context.XmlVars.Clear();
                                    if (AGlobal.DocProperties != null)
                                    {
                                        // Document properties are cleared only when the collection
                                        // exists.
                                        AGlobal.DocProperties.Clear();
                                    }

                                    // && binds tighter than ||, so info is fetched when there is
                                    // no API object or the stored version parses to 0. "0"
                                    // fetches, while "3", an empty value or non-numeric text does
                                    // not.
                                    if (_applicationObject == null
                                        || int.TryParse(_applicationObject.GetDocumentUpdated(), out var guidelineVersion)
                                        && guidelineVersion == 0)
                                    {
                                        // Runs the whole Get Info flow, including its logon and
                                        // validation steps.
                                        await BtnGetInfo_OnClick(null);
                                    }

                                    // After a user or environment switch the pane is hidden.
                                    if (TaskPaneControl.Visible)
                                        TaskPaneControl.Visible = false;
                                }
                            });
                    }
                }

                #endregion

                // Saved on every call, so the next logon compares against this one.
                _previousUser = AGlobal.Connection.UserName;
                _previousEnvironment = AGlobal.Connection.Environment;
            }
            catch (Exception ex)
            {
                string err = "Exception (WelralinTemplateBuilder) '" + ex.Message + "' " + ex.StackTrace;
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Re-evaluating the ribbon re-reads every label from resources, and each pane in
        /// _taskPanes translates its own texts. An exception from one pane stops the remaining ones
        /// and is logged.
        /// </summary>
        private void OnTranslate()
        {
            try
            {
                _ribbon?.Invalidate();

                _taskPanes.ForEach(i => i.Translate());
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// The theme is read again for the stored version. Invalidating makes Button_GetImage pick
        /// the matching icon.
        /// </summary>
        private void OnThemeChanged()
        {
            _appTheme = WelralinRegistry.Theme(_appVersion);
            _ribbon?.Invalidate();
        }

        /// <summary>
        /// Makes Office evaluate all ribbon callbacks again.
        /// </summary>
        private void OnRibbonUpdate()
        {
            _ribbon?.Invalidate();
        }

        /// <summary>
        /// Makes sure the active document has a pane, then refills its tree, reports and building
        /// blocks. Without a pane, only the post-info macro runs.
        /// </summary>
        private async Task OnGetInfo()
        {
            await RefreshCustomTaskPane(false);

            if (TaskPaneControl != null)
            {
                TaskPaneControl.FillTreeControl(true);
                TaskPaneControl.ReloadReportData();
                TaskPaneControl.ReloadBuildingBlocks();
            }
            else
            {
                _applicationObject.RunMacro(@"WelralinPostGetInfo");
            }
        }

        /// <summary>
        /// The guideline counter starts at "1" for documents without one. It is incremented only
        /// when a value existed before GetDocumentInfo ran.
        /// </summary>
        private void OnPerformGetInfo()
        {
            // Example: with no stored version, "1" is written and no increment follows. With "4"
            // stored, IncrementDocumentUpdated receives "4" after GetDocumentInfo has run.
            try
            {
                string guidelineVersion = _applicationObject.GetDocumentUpdated();
                if (string.IsNullOrEmpty(guidelineVersion))
                    _applicationObject.SetDocumentUpdated(@"1");

                _applicationObject.GetDocumentInfo();

                if (!string.IsNullOrEmpty(guidelineVersion))
                    _applicationObject.IncrementDocumentUpdated(guidelineVersion);
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Switching windows rebinds TaskPaneControl to the pane of the newly active document.
        /// reloadData decides whether its tree is refilled.
        /// </summary>
        private async Task OnWindowActivate(bool reloadData)
        {
            await RefreshCustomTaskPane(reloadData);
        }

        /// <summary>
        /// Releases the pane of the document being closed. On per-document hosts the pane is always
        /// dropped; on others only when RemoveContextId reports that no document still uses it.
        /// </summary>
        private void OnDocumentClose(string id)
        {
            try
            {
                // Only a close of the document bound to the current pane releases anything. Panes
                // of other documents stay in _taskPanes until RefreshCustomTaskPane prunes them.
                if (!string.IsNullOrEmpty(id) && TaskPaneControl != null)
                {
                    if (TaskPaneControl.DocumentId != id)
                    {
                        WelralinDebug.Instance.WriteLine("TaskPaneControl.DocumentId != id");
                        return;
                    }

                    // Outlook panes are never released here.
                    if (_appType != ADDOMSOType.typOutlook)
                    {
                        // This host and version test must match the one in RefreshCustomTaskPane.
                        // Otherwise panes are created per document but never released, or the
                        // other way round.
                        if (_appType == ADDOMSOType.typWord || _appType == ADDOMSOType.typPowerPoint ||
                            _appType == ADDOMSOType.typVisio && _appVersion > 12 ||
                            _appType == ADDOMSOType.typExcel && _appVersion > 14)
                        {
                            TaskPaneControl.ReleaseTaskPaneObject();
                            _taskPanes.Remove(TaskPaneControl);
                            TaskPaneControl = null;
                        }
                        else
                        {
                            // A shared pane is released only when RemoveContextId returns true for
                            // this id.
                            if (TaskPaneControl.RemoveContextId(id))
                            {
                                TaskPaneControl.ReleaseTaskPaneObject();
                                _taskPanes.Remove(TaskPaneControl);
                                TaskPaneControl = null;
                            }
                        }
                    }
                }
                // Helper sheets are hidden whether or not a pane was released. The call returns at
                // once on non-Excel hosts.
                SetSheetsVisibility(false);
                // Invalidation lets Btn_GetEnabled and the other callbacks see the new document
                // count.
                _ribbon.Invalidate();
            }
            catch (Exception ex)
            {
                string err = "Exception (WelralinTemplateBuilder) '" + ex.Message + "' " + ex.StackTrace;
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        #endregion

        #region Custom TaskPane
        /// <summary>
        /// Keeps the ribbon toggle, the *_RNG helper sheets and the WPF panel in step with the
        /// pane's visibility. Helper sheets are made very hidden so users cannot unhide them from
        /// the sheet menu.
        /// </summary>
        private void CtpVisibleStateChange(CustomTaskPane customTaskPaneInst)
        {
            try
            {
                // The toggle button re-reads its pressed state from BtnTaskPane_Pressed.
                _ribbon.InvalidateControl("btnTaskPane");

                // SetSheetsVisibility only changes unprotected sheets whose name contains _RNG.
                // The loop below uses EndsWith and does not skip protected sheets, so those also
                // follow the pane.
                SetSheetsVisibility(customTaskPaneInst.Visible);

                using (new WelralinSwitchCulture())
                {
                    if (_applicationObject is ExcelApi)
                    {
                        foreach (Excel.Worksheet sheet
                            in ((Excel.Workbook)_applicationObject.CurrentDocument()).Sheets)
                        {
                            if (sheet.Name.EndsWith("_RNG"))
                            {
                                sheet.Visible = customTaskPaneInst.Visible
                                    ? Excel.XlSheetVisibility.xlSheetVisible
                                    : Excel.XlSheetVisibility.xlSheetVeryHidden;
                            }
                        }
                    }
                }

                try
                {
                    // The content control is only a WpfPaneHost when the pane was built from that
                    // ProgID. Otherwise pane is null and the panel calls are skipped.
                    var pane = customTaskPaneInst.ContentControl as WpfPaneHost;

                    if (customTaskPaneInst.Visible)
                    {
                        pane?.ShowPanel();
                    }
                    else
                    {
                        pane?.HidePanel();
                    }
                }
                catch(Exception ex)
                {
                    // Panel show or hide failures are logged only, so they do not reach the outer
                    // catch and its dialog.
                    WelralinDebug.Instance.WriteLine(ex.Message);
                }
            }
            catch (Exception ex)
            {
                string err = "Exception (WelralinTemplateBuilder) '" + ex.Message + "' " + ex.StackTrace;
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
                // Unlike most handlers, this one also shows the error text to the user.
                OfficeDialog.ShowMessage(err);
            }
        }

        /// <summary>
        /// Looks up or creates the pane for the active document, binds it to that document id and
        /// optionally refreshes its tree. Nothing happens when the document has no id. Errors are
        /// logged and not rethrown, so callers can find TaskPaneControl still null afterwards.
        /// </summary>
        private async Task RefreshCustomTaskPane(bool reloadData)
        {
            try
            {
                // The document id decides which pane is used and what SetContextId binds.
                var docId = _applicationObject.DocumentId();
                if (string.IsNullOrEmpty(docId))
                {
                    WelralinDebug.Instance.WriteLine(@"docId is NULL or string.Empty", WELRALINTraceStatus.Error);
                    return;
                }

                // On these host and version combinations each document gets its own pane, kept in
                // _taskPanes by document id. Other hosts reuse the single TaskPaneControl.
                if (_appType == ADDOMSOType.typWord || _appType == ADDOMSOType.typPowerPoint ||
                    _appType == ADDOMSOType.typVisio && _appVersion > 12 ||
                    _appType == ADDOMSOType.typExcel && _appVersion > 14)
                {
                    // Set on every refresh for the per-document hosts.
                    DataAccess.IsOfficeApp = true;
                    // Looks up an existing pane for this document before a new one is created.
                    var pane = _taskPanes.FirstOrDefault(pane1 => pane1.DocumentId == docId);

                    // Until a logon has been seen, the pane cached for this document is dropped so
                    // that a new pane is built once the connection exists. _loginStatus then
                    // follows the connection state.
                    if (!_loginStatus)//Office 365 Task Pane and Logon Issue
                    {
                        pane?.ReleaseTaskPaneObject();
                        _taskPanes.Remove(pane);
                        pane = _taskPanes.FirstOrDefault(pane1 => pane1.DocumentId == docId);

                        _loginStatus = AGlobal._gConnection.Connected;
                    }

                    // AddCustomTaskPane returns null on failure. SetContextId below then throws
                    // into the catch, and TaskPaneControl stays null.
                    TaskPaneControl = pane ?? await AddCustomTaskPane();

                    // More panes than open documents means a document closed without its pane
                    // being released. Only one stale pane is removed per call, and the loop breaks
                    // at once because removing from a List during foreach would throw.
                    if (_taskPanes.Count > _applicationObject.DocumentsCount())
                    {
                        // Ids of all open documents; any pane whose id is not among them is stale.
                        var docIdsList = _applicationObject.DocumentsIdList();
                        foreach (var pane1 in _taskPanes)
                        {
                            if (!docIdsList.Contains(pane1.DocumentId))
                            {
                                pane1.ReleaseTaskPaneObject();
                                _taskPanes.Remove(pane1);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Hosts without per-document panes keep one pane for all documents and only
                    // create it once.
                    if (TaskPaneControl == null)
                        TaskPaneControl = await AddCustomTaskPane();
                }

                // Binds the pane to the active document. Per-document lookups by DocumentId depend
                // on this call having run.
                TaskPaneControl.SetContextId(docId);

                // The tree is refilled and cleared only when the caller asks for it.
                if (reloadData)
                    TaskPaneControl.FillTreeControl(true);

                // In refresh mode (003's administrative Refresh XML) the document was opened only to have its XML map
                // refreshed: it is saved and closed once refreshed, and its Close event opens the next one.
                if (AGlobal.RefreshXmlMode)
                {
                    TaskPaneControl.RefreshXmlMap();
                    var document = (Document)_applicationObject.CurrentDocument();
                    document.Save();
                    document.Close();
                }
                // The ribbon is evaluated again so buttons reflect the newly bound pane.
                _ribbon?.Invalidate();
            }
            catch (Exception ex)
            {
                var err =
                    $"Exception (WelralinTemplateBuilder) '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        public async Task<IAutomationAssistant> AddCustomTaskPane()
        {
            // Stays null when creation fails, and callers then see no pane.
            IAutomationAssistant result = null;
            try
            {
                CustomTaskPane ctp;
                if (_ctpFactory != null)
                {
                    // The factory creates the content control from this ProgID and shows the
                    // caption from resources.
                    ctp = _ctpFactory.CreateCTP(
                        "Jalveza.TemplateBuilder.GUI.AutomationAssistant.WpfPaneHost",
                        Properties.Resources.taskPaneCaption_Text);
                    // The pane is docked on the right with a width of 340.
                    ctp.Width = 340;
                    ctp.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                    // The content control is created by ProgID inside the task pane. The cast
                    // fails if that ProgID does not resolve to WpfPaneHost.
                    result = (WpfPaneHost)ctp.ContentControl;
                }
                else
                {
                    // Without a CTP factory the pane is a detached WpfPaneHost that is never
                    // docked, so sheet visibility is left untouched.
                    ctp = null;
                    // No factory: the pane object exists but has no Office task pane, so ctp stays
                    // null.
                    result = new WpfPaneHost();
                }

                // Awaiting an empty task on the current synchronization context yields one turn to
                // the UI thread, so the newly created pane can finish loading before it is used.
                await Task.Factory.StartNew(() => { }, CancellationToken.None, TaskCreationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());

                // Initialize runs before the pane is added or its events are hooked, as the
                // interface requires it before use. The pane's DocumentId is set later by
                // SetContextId.
                result.Initialize(ctp, _applicationObject);
                // Visibility changes of the Office pane drive CtpVisibleStateChange, which keeps
                // the ribbon toggle and helper sheets in step.
                if (ctp != null) ctp.VisibleStateChange += CtpVisibleStateChange;
                // The pane is added even without a factory, so per-document lookups can find it.
                _taskPanes.Add(result);
                // Helper sheets start in the pane's initial visibility state.
                if (ctp != null) SetSheetsVisibility(ctp.Visible);
            }
            catch (Exception ex)
            {
                string err = "Exception (WelralinTemplateBuilder) '" + ex.Message + "' " + ex.StackTrace;
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }

            // Either the new pane or null when an exception occurred.
            return result;
        }

        /// <summary>
        /// Shows or very-hides the unprotected *_RNG helper sheets of the active workbook, and
        /// activates the first one when shown. Protected sheets are left as they are.
        /// </summary>
        private void SetSheetsVisibility(bool visible)
        {
            try
            {
                // Only Excel has helper sheets; other hosts return at once.
                if (_appType != ADDOMSOType.typExcel)
                    return;
                // Falls back to the host's active workbook when the API reports no current
                // document.
                var wb = ((Microsoft.Office.Interop.Excel.Workbook)_applicationObject.CurrentDocument()) ??
                        ((Application)_applicationObject.Application()).ActiveWorkbook;

                using (new WelralinSwitchCulture())
                {
                    // ToList fixes the set of sheets before any visibility changes.
                    var workSheets = wb.Sheets.Cast<Excel.Worksheet>()
                        .Where(sh => sh.Name.Contains(@"_RNG") && !sh.ProtectContents).ToList();

                    foreach (var sh in workSheets)
                        sh.Visible = visible
                            ? Excel.XlSheetVisibility.xlSheetVisible
                            : Excel.XlSheetVisibility.xlSheetVeryHidden;

                    // When shown, the first helper sheet in workbook order becomes active.
                    if (visible && workSheets.Count() > 0)
                        workSheets.ElementAt(0).Activate();
                }
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }
        #endregion

        #region Button Actions

        /// <summary>
        /// Ribbon callback form; any error gives an empty label instead of an exception to Office.
        /// </summary>
        public string Button_GetLabel(IRibbonControl control)
        {
            try
            {
                return Button_GetLabel(control.Id);
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// Plain label lookup; a missing resource gives null.
        /// </summary>
        public string Button_GetLabel(string controlId)
        {
            return ResourceManager.GetString(controlId + "_Label");
        }

        /// <summary>
        /// Excel reads a separate resource: "btnGetInfo" gives "btnGetInfo_Label_Excel", while
        /// other hosts get "btnGetInfo_Label".
        /// </summary>
        public string Button_GetLabel_WordExcel(IRibbonControl control)
        {
            try
            {
                return (_appType == ADDOMSOType.typExcel)
                    ? ResourceManager.GetString(control.Id + "_Label_Excel")
                    : ResourceManager.GetString(control.Id + "_Label");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// btnGetInfoExcel shares the screentip of btnGetInfo, so only "btnGetInfo_Screentip" has
        /// to exist for both.
        /// </summary>
        public string Button_GetScreentip(IRibbonControl control)
        {
            try
            {
                var id = control.Id;
                if (id == "btnGetInfoExcel")
                    id = "btnGetInfo";
                return ResourceManager.GetString(id + "_Screentip");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// Same Excel suffix rule as the labels, using "_Screentip_Excel" or "_Screentip".
        /// </summary>
        public string Button_GetScreentip_WordExcel(IRibbonControl control)
        {
            try
            {
                return (_appType == ADDOMSOType.typExcel)
                    ? ResourceManager.GetString(control.Id + "_Screentip_Excel")
                    : ResourceManager.GetString(control.Id + "_Screentip");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// Like the screentip, btnGetInfoExcel reuses the btnGetInfo supertip.
        /// </summary>
        public string Button_GetSupertip(IRibbonControl control)
        {
            try
            {
                var id = control.Id;
                if (id == "btnGetInfoExcel")
                    id = "btnGetInfo";
                return ResourceManager.GetString(id + "_Supertip");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// Same Excel suffix rule, using "_Supertip_Excel" or "_Supertip".
        /// </summary>
        public string Button_GetSupertip_WordExcel(IRibbonControl control)
        {
            try
            {
                return (_appType == ADDOMSOType.typExcel)
                    ? ResourceManager.GetString(control.Id + "_Supertip_Excel")
                    : ResourceManager.GetString(control.Id + "_Supertip");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// The field codes button uses fixed resource names instead of the control id, with an
        /// Excel variant.
        /// </summary>
        public string BtnFieldCodes_GetLabel(IRibbonControl control)
        {
            try
            {
                return (_appType == ADDOMSOType.typExcel)
                    ? ResourceManager.GetString("btnFieldCodes_Label_Excel")
                    : ResourceManager.GetString("btnFieldCodes_Label");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// Fixed screentip names with an Excel variant.
        /// </summary>
        public string BtnFieldCodes_GetScreentip(IRibbonControl control)
        {
            try
            {
                return (_appType == ADDOMSOType.typExcel)
                    ? ResourceManager.GetString("btnFieldCodes_Screentip_Excel")
                    : ResourceManager.GetString("btnFieldCodes_Screentip");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// Fixed supertip names with an Excel variant.
        /// </summary>
        public string BtnFieldCodes_GetSupertip(IRibbonControl control)
        {
            try
            {
                return (_appType == ADDOMSOType.typExcel)
                    ? ResourceManager.GetString("btnFieldCodes_Supertip_Excel")
                    : ResourceManager.GetString("btnFieldCodes_Supertip");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// The clear info texts follow the same fixed-name pattern as the field codes button.
        /// </summary>
        public string BtnClearInfo_GetScreentip(IRibbonControl control)
        {
            try
            {
                return (_appType == ADDOMSOType.typExcel)
                    ? ResourceManager.GetString("btnClearInfo_Screentip_Excel")
                    : ResourceManager.GetString("btnClearInfo_Screentip");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// Fixed supertip names with an Excel variant.
        /// </summary>
        public string BtnClearInfo_GetSupertip(IRibbonControl control)
        {
            try
            {
                return (_appType == ADDOMSOType.typExcel)
                    ? ResourceManager.GetString("btnClearInfo_Supertip_Excel")
                    : ResourceManager.GetString("btnClearInfo_Supertip");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// The clean button texts follow the same fixed-name pattern.
        /// </summary>
        public string BtnClean_GetScreentip(IRibbonControl control)
        {
            try
            {
                return (_appType == ADDOMSOType.typExcel)
                    ? ResourceManager.GetString("btnClean_Screentip_Excel")
                    : ResourceManager.GetString("btnClean_Screentip");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// Fixed supertip names with an Excel variant.
        /// </summary>
        public string BtnClean_GetSupertip(IRibbonControl control)
        {
            try
            {
                return (_appType == ADDOMSOType.typExcel)
                    ? ResourceManager.GetString("btnClean_Supertip_Excel")
                    : ResourceManager.GetString("btnClean_Supertip");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a built-in Office image name instead of a bitmap; Excel gets the workbook
        /// variant.
        /// </summary>
        public string BtnGetInfo_GetImage(IRibbonControl control)
        {
            return _appType != ADDOMSOType.typExcel
                ? "UpgradeDocument"
                : "UpgradeWorkbook";
        }

        /// <summary>
        /// Choice of pane icon: Office 16 and later use a dark or light variant depending on
        /// whether the theme is Black; older versions use the 2013 image.
        /// </summary>
        public stdole.IPictureDisp Button_GetImage(IRibbonControl control)
        {
            // Stays null for control ids other than the two handled below.
            stdole.IPictureDisp result = null;
            var officeVersion = _applicationObject.OfficeVersion();
            switch (control.Id)
            {
                case "btnTaskPane":
                    // Version 16 with theme "Black" gives the O365 icon, and version 16 with any
                    // other theme gives O365W. Version 15 and older versions both fall back to the
                    // O13 icon.
                    if (officeVersion >= 16 && _appTheme.Value == Themes16.Black.ToString())
                        result = ImgConverter.Convert(Properties.Resources.AutomationAssistantO365);
                    else if (officeVersion >= 16 && _appTheme.Value != Themes16.Black.ToString())
                        result = ImgConverter.Convert(Properties.Resources.AutomationAssistantO365W);
                    else if (officeVersion == 15)
                        result = ImgConverter.Convert(Properties.Resources.AutomationAssistantO13);
                    else
                        result = ImgConverter.Convert(Properties.Resources.AutomationAssistantO13);
                    break;
                case "btnClearInfo":
                    // Version 14 or older gets ClearInfoSO10, and later versions get
                    // ClearInfoSO13, converted the same way as the pane icon.
                    var bmp = (_applicationObject.OfficeVersion() <= 14)
                        ? Properties.Resources.ClearInfoSO10
                        : Properties.Resources.ClearInfoSO13;
                    result = ImgConverter.Convert(bmp);
                    break;
            }
            return result;
        }

        /// <summary>
        /// The registry value ShowAllButtons = "1" shows the button for everyone. Otherwise the
        /// configuration list must contain the button's own object. Errors hide the button.
        /// </summary>
        public bool Button_FieldCodes_Visible(IRibbonControl control)
        {
            try
            {
                return WelralinRegistry.ReadCurrentUser("Ribbon", "ShowAllButtons", "0") == "1" ||
                        Globals.Instance.ConfigObjects != null &&
                        Globals.Instance.ConfigObjects.Any(
                            co => co.ConfigItem == "WELRALIN_INFORMATION_MERGER_btnShowFormulas");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return false;
        }

        /// <summary>
        /// Same rule as the field codes button, with the btnClearInfo configuration object.
        /// </summary>
        public bool Button_ClearInfo_Visible(IRibbonControl control)
        {
            try
            {
                return WelralinRegistry.ReadCurrentUser("Ribbon", "ShowAllButtons", "0") == "1" ||
                        Globals.Instance.ConfigObjects != null &&
                        Globals.Instance.ConfigObjects.Any(
                            co => co.ConfigItem == "WELRALIN_INFORMATION_MERGER_btnClearInfo");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return false;
        }

        /// <summary>
        /// Same rule, with the btnDeleteProperties configuration object.
        /// </summary>
        public bool Button_DeleteProperties_Visible(IRibbonControl control)
        {
            try
            {
                return WelralinRegistry.ReadCurrentUser("Ribbon", "ShowAllButtons", "0") == "1" ||
                        Globals.Instance.ConfigObjects != null &&
                        Globals.Instance.ConfigObjects.Any(
                            co => co.ConfigItem == "WELRALIN_INFORMATION_MERGER_btnDeleteProperties");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return false;
        }

        /// <summary>
        /// Same rule, with the btnAutomationAssistant configuration object.
        /// </summary>
        public bool Button_TaskPane_Visible(IRibbonControl control)
        {
            try
            {
                return WelralinRegistry.ReadCurrentUser("Ribbon", "ShowAllButtons", "0") == "1" ||
                        Globals.Instance.ConfigObjects != null &&
                        Globals.Instance.ConfigObjects.Any(
                            co => co.ConfigItem == "WELRALIN_INFORMATION_MERGER_btnAutomationAssistant");
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return false;
        }

        /// <summary>
        /// Buttons are enabled only while at least one document is open.
        /// </summary>
        public bool Btn_GetEnabled(IRibbonControl control)
        {
            try
            {
                // Throws while _applicationObject is null; the catch then disables the button.
                return _applicationObject.DocumentsCount() > 0;
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return false;
        }

        public bool Btn_GetEnabled_Properties(IRibbonControl control)
        {
            try
            {
                // Download-only is a flag in the document type. The bit test disables the button
                // even when other flags are set too.
                var dType = Globals.GetDocumentType();
                return _applicationObject.DocumentsCount() > 0 &&
                        ((dType & DocType.DownloadOnly) != DocType.DownloadOnly);
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return false;
        }

        /// <summary>
        /// Disabled for download-only documents and while report data is still loading, which
        /// prevents a second fetch starting before OnReportsLoaded.
        /// </summary>
        public bool Btn_GetEnabled_Info(IRibbonControl control)
        {
            try
            {
                var dType = Globals.GetDocumentType();
                // Also false while _dataLoading is set, until the reload handler has run.
                return _applicationObject.DocumentsCount() > 0 &&
                        ((dType & DocType.DownloadOnly) != DocType.DownloadOnly) && !_dataLoading;
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return false;
        }

        /// <summary>
        /// Reports the visibility of the current pane, and false when there is none.
        /// </summary>
        public bool BtnTaskPane_Pressed(IRibbonControl control)
        {
            try
            {
                if (TaskPaneControl == null)
                    return false;
                return TaskPaneControl.Visible;
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return false;
        }

        /// <summary>
        /// TaskPaneControl is cleared first, so RefreshCustomTaskPane picks the pane that belongs
        /// to the active document.
        /// </summary>
        public async Task BtnTaskPane_OnClick(IRibbonControl control, bool pressed)
        {
            // Runs before the try, so an Excel cell edit is ended before the pane lookup.
            QuitEnterMode();
            try
            {
                TaskPaneControl = null;
                await RefreshCustomTaskPane(false);
                // The pressed state of the toggle becomes the pane's visibility. Without a pane
                // nothing happens.
                TaskPaneControl?.SetVisible(pressed);
            }
            catch (Exception ex)
            {
                string err = "Exception (WelralinTemplateBuilder) '" + ex.Message + "' " + ex.StackTrace;
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(
                    String.Format(Properties.Resources.msgErrorThrown, err),
                    icon: MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Fetch flow: log on, validate the Excel table layout, refuse while reports are reloading
        /// or a logon is running, then load document info and start the report reload. _dataLoading
        /// is cleared by TaskPaneControlOnOnReportsLoaded.
        /// </summary>
        public async Task BtnGetInfo_OnClick(IRibbonControl control)
        {
            // A failed or cancelled logon ends the fetch before anything is changed.
            if (!new DataAccess().LogOn())
                return;

            WordServices.RemoveBlankPages();

            #region Checking excel worksheet for possible data lose

            if (_applicationObject is ExcelApi)
            {
                // The active sheet of the current workbook is checked. A missing workbook passes
                // null to the validation.
                var validationResult = ExcelServices.ValidateTablePositions(
                 (((Microsoft.Office.Interop.Excel.Workbook)_applicationObject.CurrentDocument())?.ActiveSheet) as Microsoft.Office.Interop.Excel.Worksheet);
                if (!validationResult)
                    return;
            }

            #endregion

            // When the user has chosen removal of linked variables, unmapped reports are cleaned
            // before the fetch.
            if (WelralinRegistry.ReadCurrentUser("Configuration", "RemoveLinkedVariables", "False", false) != "False" && TaskPaneControl != null)
            {
                TaskPaneControl.CleanUnmappedReports();
            }

            // A running reload blocks a second fetch with a warning.
            if (TaskPaneControl != null && TaskPaneControl.ReportsReloading)
            {
                OfficeDialog.ShowMessage(Properties.Resources.msgReportsExecuting, icon: MessageBoxIcon.Warning);
                return;
            }

            // Leaving Excel cell edit mode first, because object model calls fail while a cell is
            // being edited.
            QuitEnterMode();

            #region Check AFW Autoran operation status

            // A logon already in progress also blocks the fetch.
            if (AGlobal._gConnection != null && AGlobal._gConnection.LogonInProgress)
            {
                OfficeDialog.ShowMessage(Properties.Resources.msgAutoLogonInProgress_Text,
                    icon: MessageBoxIcon.Warning);
                return;
            }

            #endregion

            try
            {
                #region Change cursor type for Windows

                // The wait cursor is reset at the end of the try; on an exception it is not reset
                // here.
                Cursor.Current = Cursors.WaitCursor;

                #endregion

                #region TaskPane data

                if (TaskPaneControl != null)
                {
                    // An existing pane is refilled and cleared first.
                    TaskPaneControl.FillTreeControl(true);
                }
                // Without a pane one is looked up or created for the active document.
                if (TaskPaneControl == null)
                    await RefreshCustomTaskPane(false);

                // While this is true, closing the document is cancelled, and further fetches are
                // refused. The finally block resets it when this method finishes.
                if (TaskPaneControl != null)
                    TaskPaneControl.ReportsReloading = true;

                #endregion

                #region Get Document Info

                // Same version handling as OnPerformGetInfo: an empty value is set to "1", and
                // only an existing value is incremented afterwards.
                string guidelineVersion = _applicationObject?.GetDocumentUpdated();
                if (_applicationObject != null && string.IsNullOrEmpty(guidelineVersion))
                    _applicationObject.SetDocumentUpdated(@"1");

                // The macro runs before the document info is retrieved; silent mode is taken from
                // the global connection.
                _applicationObject?.RunMacro(@"WelralinPreGetInfo");
                _applicationObject?.GetDocumentInfo(AGlobal._gConnection.SilentMode);

                if (!string.IsNullOrEmpty(guidelineVersion))
                    _applicationObject?.IncrementDocumentUpdated(guidelineVersion);

                #endregion

                #region TaskPane operations

                if (TaskPaneControl != null)
                {
                    // The flag and the button invalidation together disable Get Info until the
                    // reload handler runs.
                    _dataLoading = true;
                    _ribbon.InvalidateControl(@"btnGetInfo");
                    // The handler detaches itself after the reload finishes. It is also called
                    // from the catch block below so the button is re-enabled after an error.
                    TaskPaneControl.OnReportsLoaded += TaskPaneControlOnOnReportsLoaded;
                    // This macro runs before the tree and report data are reloaded.
                    _applicationObject?.RunMacro(@"WelralinPreGridQuery");
                    // The default argument clears the tree before refilling it.
                    TaskPaneControl.FillTreeControl();
                    TaskPaneControl.ReloadReportData();

                    #region Check for Ctrl pressing

                    // Holding Ctrl while clicking replaces all mapped properties with stubs.
                    if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
                        _applicationObject?.ReplaceAllMappedPropertiesWithStub();

                    #endregion
                }
                else
                {
                    // Without a pane no reload happens, so the post-info macro runs directly.
                    _applicationObject?.RunMacro(@"WelralinPostGetInfo");
                }

                // Status bar reset and ribbon update run on both paths.
                _applicationObject?.ResetStatusBar();
                Events.Instance.InvokeOnRibbonUpdate();
                #endregion

                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                // The handler re-enables the button and unsubscribes itself, even though the
                // reload may never have started.
                TaskPaneControlOnOnReportsLoaded();
                var err =
                    $"Exception (WelralinTemplateBuilder) '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(
                    string.Format(Properties.Resources.msgErrorThrown, err),
                    icon: MessageBoxIcon.Error);
            }
            finally
            {
                // Always reset, so a later fetch or close is not blocked by this one.
                if (TaskPaneControl != null)
                    TaskPaneControl.ReportsReloading = false;
            }
            // Screen updating is switched back on after every run that gets this far.
            if (_applicationObject != null)
                _applicationObject.ScreenUpdating = true;

            // TaskPaneControl can still be null here when pane creation failed, and these calls
            // then throw out of the handler.
            if (_applicationObject != null)
                TaskPaneControl.RemoveMedia();
            TaskPaneControl.ExpandDocumentProperties();
        }

        private void TaskPaneControlOnOnReportsLoaded()
        {
            // The flag is cleared and the button refreshed first, so Get Info is enabled again
            // even if the rest fails.
            _dataLoading = false;
            _ribbon.InvalidateControl(@"btnGetInfo");
            try
            {
                if(_applicationObject != null)
                {
                    // Only Word documents have tables of contents to update; other hosts skip
                    // this.
                    if (_applicationObject.CurrentDocument() is Document doc)
                    {
                        // Tables of contents are updated from last to first.
                        for (int i = doc.TablesOfContents.Count; i > 0; i--)
                            doc.TablesOfContents[i].Update();
                    }
                }
                // Unsubscribing means the next fetch adds exactly one handler again.
                TaskPaneControl.OnReportsLoaded -= TaskPaneControlOnOnReportsLoaded;
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// The toggle state comes straight from the host API.
        /// </summary>
        public bool BtnFieldCodes_Pressed(IRibbonControl control)
        {
            try
            {
                return _applicationObject.ShowFieldCodes();
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return false;
        }

        /// <summary>
        /// While Excel is editing a cell the toggle is not applied. Invalidating makes Office
        /// re-read the pressed state, which undoes the click.
        /// </summary>
        public void BtnFieldCodes_OnClick(IRibbonControl control, bool pressed)
        {
            try
            {
                if (_applicationObject is ExcelApi && _applicationObject.IsInEditMode())
                {
                    _ribbon.InvalidateControl("btnFieldCodes");
                    return;
                }

                _applicationObject.ToggleFieldCodes(pressed);
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(
                    String.Format(Properties.Resources.msgErrorThrown, err),
                    icon: MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Clears report data, building blocks and document info, then refreshes the pane. The wait
        /// cursor is always reset in finally.
        /// </summary>
        public async Task BtnClearInfo_OnClick(IRibbonControl control)
        {
            try
            {
                // The Excel edit is ended before the table validation reads the sheet.
                QuitEnterMode();

                #region Checking excel worksheet for possible data lose

                if (_applicationObject is ExcelApi)
                {
                    var validationResult = ExcelServices.ValidateTablePositions(
                    (((Microsoft.Office.Interop.Excel.Workbook)_applicationObject.CurrentDocument())?.ActiveSheet) as Microsoft.Office.Interop.Excel.Worksheet);
                    if (!validationResult)
                        return;
                }

                #endregion
                // A return inside the try still runs finally, so ShowNormalCursor also runs after
                // a failed validation, before ShowWaitCursor.
                _applicationObject.ShowWaitCursor();
                // The flag is cleared so a blocked reload does not prevent closing the document
                // afterwards.
                if (TaskPaneControl != null)
                    TaskPaneControl.ReportsReloading = false;
                // A missing pane and a missing login each trigger a refresh, so both conditions
                // together refresh twice.
                if (TaskPaneControl == null)
                    await RefreshCustomTaskPane(false);
                if (!_loginStatus)
                        await RefreshCustomTaskPane(false);

                // The pre macro runs before anything is cleared, and the post macro after all
                // clearing.
                _applicationObject.RunMacro("WelralinPreClearInfo");

                if (TaskPaneControl != null)
                {
                    // Pane data is cleared before the document info, while the pane still matches
                    // the document.
                    TaskPaneControl.ClearReportData();
                    TaskPaneControl.ClearBuildingBlocks();
                }

                #region Clear Document Info

                // Clearing document info goes through the host API on every host.
                _applicationObject.ClearDocumentInfo();

                #endregion

                #region TaskPane clean up

                if (TaskPaneControl != null)
                {
                    // The default argument clears the tree before refilling it from the now empty
                    // info.
                    TaskPaneControl.FillTreeControl();
                    TaskPaneControl.ClearMediaTab();
                    TaskPaneControl.ClearHyperlinks();
                }
                _applicationObject?.ResetStatusBar();
                Events.Instance.InvokeOnRibbonUpdate();

                #endregion
                _applicationObject.RunMacro("WelralinPostClearInfo");
                // Tables of contents are updated last, after the post macro. This only happens on
                // Word.
                Cleara_TablesOfContents();
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(
                    String.Format(Properties.Resources.msgErrorThrown, err),
                    icon: MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on success, error and early return alike.
                _applicationObject.ShowNormalCursor();
            }
        }

        /// <summary>
        /// Updates every table of contents of the current Word document, from first to last. It
        /// does nothing on other hosts.
        /// </summary>
        public void Cleara_TablesOfContents()
        {
            if (_appType == ADDOMSOType.typWord)
            {
                var wd = (Document) _applicationObject.CurrentDocument();
                if (wd.TablesOfContents.Count > 0)
                {
                    for (int i = 1; i <= wd.TablesOfContents.Count; i++)
                    {
                        wd.TablesOfContents[i].Update();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while Excel is editing a cell. Otherwise properties are deleted without a
        /// question.
        /// </summary>
        public void BtnClean_OnClick(IRibbonControl control)
        {
            try
            {
                if (_applicationObject is ExcelApi && _applicationObject.IsInEditMode()) return;
                _applicationObject.DeleteDocumentProperties();
                if (TaskPaneControl != null)
                    TaskPaneControl.FillTreeControl(true);
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(
                     string.Format(Properties.Resources.msgErrorThrown, err),
                    icon: MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Also returns silently during Excel cell editing. The full deletion (true) needs a Yes.
        /// </summary>
        public void OnBtnDeleteProperties_All_OnClick(IRibbonControl control)
        {
            try
            {
                if (_applicationObject is ExcelApi && _applicationObject.IsInEditMode()) return;
                if (OfficeDialog.ShowMessage(Properties.Resources.questionDeleteAllProperties,
                    buttons: MessageBoxButton.YesNo, icon: MessageBoxIcon.Question) == MessageBoxResult.Yes)
                {
                    _applicationObject.DeleteDocumentProperties(true);
                    if (TaskPaneControl != null)
                        TaskPaneControl.FillTreeControl(true);
                }
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(
                    String.Format(Properties.Resources.msgErrorThrown, err),
                    icon: MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Removes reports no longer mapped in the document. Nothing happens without a pane.
        /// </summary>
        public void OnBtnDeleteReports_OnClick(IRibbonControl control)
        {
            try
            {
                if (TaskPaneControl != null)
                {
                    TaskPaneControl.CleanUnmappedReports();
                }
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(
                    String.Format(Properties.Resources.msgErrorThrown, err),
                    icon: MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// The pressed state is read from the global flag, so it stays correct across documents.
        /// </summary>
        public bool BtnAutoMacro_Pressed(IRibbonControl control)
        {
            try
            {
                return AGlobal.DisableAutoMacro;
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            return false;
        }

        public void BtnAutoMacro_OnClick(IRibbonControl control, bool pressed)
        {
            try
            {
                // pressed is ignored; the global flag is flipped, and the button then shows it
                // through BtnAutoMacro_Pressed.
                AGlobal.DisableAutoMacro = !AGlobal.DisableAutoMacro;
            }
            catch (Exception ex)
            {
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(
                    String.Format(Properties.Resources.msgErrorThrown, err),
                    icon: MessageBoxIcon.Error);
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Ends Excel cell editing by sending ENTER, then selects the edited cell again so the
        /// selection stays on it.
        /// </summary>
        private void QuitEnterMode()
        {
            // Only Excel has a cell edit mode to leave.
            if (_appType != ADDOMSOType.typExcel) return;
            if (IsInEditMode())
            {
                // The cell is captured before ENTER, because pressing ENTER normally moves the
                // active cell.
                var cell = ((Excel.Worksheet)((Excel.Workbook)_applicationObject.CurrentDocument()).ActiveSheet).Application.ActiveCell;
                // Pending keys are processed first, so the ENTER is not mixed with earlier input.
                // SendWait then waits until it has been handled.
                System.Windows.Forms.SendKeys.Flush();
                System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                cell.Select();
            }
        }

        /// <summary>
        /// Excel disables FileNewDefault while a cell is being edited, so a disabled command means
        /// edit mode. Any failure counts as not editing, and the command bars COM object is
        /// released on both paths.
        /// </summary>
        private static bool IsInEditMode()
        {
            using (new WelralinSwitchCulture())
            {
                CommandBars commandBar = null;
                try
                {
                    // The static method reaches the host through the global API instance rather
                    // than the _applicationObject field.
                    var application = (Application) Globals.Instance.ApplicationApi.Application();
                    commandBar = application.CommandBars;
                    bool value = (!commandBar.GetEnabledMso("FileNewDefault"));
                    Marshal.ReleaseComObject(commandBar);
                    return value;
                }

                catch
                {
                    if (commandBar != null) Marshal.ReleaseComObject(commandBar);
                    return false;
                }
            }
        }

        /// <summary>
        /// Captures the layout of the selected report table as a reusable template. The document
        /// must be saved first because the template is read from a copy of the saved file.
        /// </summary>
        private void CreateTemplateButton_Click(CommandBarButton ctrl, ref bool cancelDefault)
        {
            // Templates are only supported in Word; other hosts return without a message.
            var wApi = _applicationObject as WordApi;
            if (wApi == null)
                return;
            var activeDoc = (Document)wApi.CurrentDocument();
            try
            {
                // An unsaved document is saved only after a Yes. With No the operation is aborted
                // and the user is told so.
                if (!activeDoc.Saved)
                {
                    if (MessageBoxResult.Yes != OfficeDialog.ShowMessage(
                        Properties.Resources.questionSaveDocument, buttons: MessageBoxButton.YesNo,
                        icon: MessageBoxIcon.Question))
                    {
                        OfficeDialog.ShowMessage(Properties.Resources.msgOperationAborted,
                            icon: MessageBoxIcon.Information);
                        return;
                    }
                    activeDoc.Save();
                }

                // Stale temporary bookmarks are removed first, so the Open XML lookup finds
                // exactly the marked table. ShowHidden is needed because names starting with '_'
                // are hidden bookmarks.
                activeDoc.Bookmarks.ShowHidden = true;
                // Where is lazy, so Count() re-reads the live collection after each Delete, and
                // the loop ends when no bookmark of that name is left.
                var bookmarks = activeDoc.Bookmarks.Cast<Bookmark>().Where(b => b.Name == BookmarkName);
                while (bookmarks.Count() > 0)
                    bookmarks.First().Delete();
                // The selection must be inside a table, otherwise Tables[1] throws and the catch
                // shows the error. The whole table range is bookmarked.
                var bookmark = activeDoc.Application.Selection.Tables[1].Range.Bookmarks.Add(BookmarkName);
                // Word's table ID becomes the key under which the template is stored.
                var tableId = activeDoc.Application.Selection.Tables[1].ID;

                // The report id is taken from the first tagged content control in the table.
                // First() throws when there is none, and the catch below reports it.
                var reportId = activeDoc.Application.Selection.Tables[1].Range.ContentControls.Cast<ContentControl>()
                .Where(cc => !String.IsNullOrEmpty(cc.Tag)).First().Tag;
                
                // A true result means the style was stored; the table XML is then updated and the
                // styles gallery re-evaluated.
                if (CreateTableTemplateStyle(tableId,reportId))
                {
                    OfficeDialog.ShowMessage(Properties.Resources.msgTableSchemaCreated,
                        icon: MessageBoxIcon.Information);
                    wApi.UpdateTableTemplatesXml();
                    _ribbon.InvalidateControl("galStyles");
                }
                // The bookmark is removed and the document saved again, so the marker does not
                // remain in the file.
                bookmark.Delete();
                activeDoc.Bookmarks.ShowHidden = false;
                activeDoc.Save();
            }
            catch (Exception ex)
            {
                // On error the hidden bookmarks are hidden again. The temporary bookmark may stay
                // in the document.
                activeDoc.Bookmarks.ShowHidden = false;
                OfficeDialog.ShowMessage(ex.Message, icon: MessageBoxIcon.Error);
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Reads the table marked with the temporary bookmark from a temp copy of the saved file,
        /// and stores its style under the Word table id, replacing any earlier entry. Returns false
        /// when the table is not found or on error; the temp copy is always deleted.
        /// </summary>
        private bool CreateTableTemplateStyle(string tableId, string reportId)
        {
            // The document must be Word's current document, the one that holds the bookmarked
            // table.
            var wdoc = (Document)_applicationObject.CurrentDocument();
            // GetTempFileName creates an empty file and returns its full path. Combining with the
            // temp path keeps that path, and adding the document extension gives a different name,
            // so the empty file stays behind.
            var tempFile = Path.Combine(Path.GetTempPath(), Path.GetTempFileName() + Path.GetExtension(wdoc.Name));
            try
            {
                #region Save a copy of an active document

                // Saving first puts the temporary bookmark into the file on disk, where the copy
                // is taken from.
                if (!wdoc.Saved)
                    wdoc.Save();

                if (File.Exists(tempFile))
                    File.Delete(tempFile);
                // The saved file is copied, and the copy is opened read-only (false) with Open
                // XML.
                File.Copy(wdoc.FullName, tempFile);

                #endregion

                using (var document = WordprocessingDocument.Open(tempFile, false))
                {
                    var body = document.MainDocumentPart.Document.Body;

                    // Descendants returns elements in document order, so an outer table containing
                    // the bookmark comes before any nested table and is the one chosen.
                    var openXmlTable = body.Descendants<Table>()
                                                                .Where(t => t.Descendants<BookmarkStart>().Any
                                                                (b => b.Name.Value == BookmarkName))
                                                                .FirstOrDefault();
                    if (openXmlTable != null)
                    {
                        // Single throws when no report or more than one report has this id; the
                        // catch shows and logs it.
                        var columns = TaskPaneControl.Context.QuickReportsList
                            .Single(r => r.ReportId == reportId).ColumnsData;
                        // Maps each column name to its position in ColumnsData. Duplicate column
                        // names make ToDictionary throw.
                        var colNames = columns.ToDictionary(column => column.Name, column => columns.ToList().IndexOf(column));

                        // The style is built from the Open XML table and the column map.
                        var wordTableStyle = new TableTemplate.WordTableStyle(openXmlTable, colNames);
                        // An existing entry under the same table id is removed first, so the new
                        // style replaces it.
                        if (_applicationObject.CurrentDocumentInfo().TableTemplateList.ContainsKey(tableId))
                        {
                            _applicationObject.CurrentDocumentInfo().TableTemplateList.Remove(tableId);
                        }

                        _applicationObject.CurrentDocumentInfo().TableTemplateList.Add(tableId, wordTableStyle);

                        // finally still runs and deletes the temporary copy after this return.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                OfficeDialog.ShowMessage(ex.Message, icon: MessageBoxIcon.Error);
                string err = String.Format("Exception (WelralinTemplateBuilder) '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Error);
            }
            finally
            {
                if (File.Exists(tempFile))
                    File.Delete(tempFile);
            }
            // Reached when no table carries the bookmark or an exception occurred.
            return false;
        }
        #endregion

        /// <summary>
        /// The numeric values are compared through their names; only Black is checked against the
        /// registry theme.
        /// </summary>
        private enum Themes16
        {
            Colorful = 0,
            LightGray = 1,
            DarkGray1 = 2,
            DarkGray = 3,
            Black = 4,
            White = 5
        }
    }
}
