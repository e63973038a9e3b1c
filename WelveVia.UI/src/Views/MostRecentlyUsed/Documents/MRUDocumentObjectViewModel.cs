/*
 * Backs the document tab of the recently-used list in the object connection window. It loads the
 * recent documents for the selected connected object, picks icons by host version, and passes each
 * row command to DocsManager: view, open original, check out, undo check-out, check in, web info,
 * connected objects and revision history. Selecting a row either reports a connected-object
 * selection with a built DataRow, or fetches revisions and broadcasts a document-selected message.
 * Both paths, and document-selected messages arriving here, move that document to the front and
 * mark the list changed. CleanUp writes the reordered list back only when it changed, then clears
 * the service cache and unsubscribes from the messenger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using JaltaRix;
using JaltaRix.ApplicationAPI;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Notifications;
using WelralinFndWPF.Controls;
using WelveVia.Library;
using WelveVia.Library.ConnectedObjectsServices;
using WelveVia.Library.ConnectedObjectsServices.Entites;
using WelveVia.Library.Entities;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;
using WelveVia.Library.FindDocumentService.Entities;
using WelveVia.UI.SearchDialogLogic.Messages;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Enums;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Entities;
using System.Collections.ObjectModel;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using WelralinFndWPF;
using static WelralinFndWPF.Controls.WelralinTabControl;
using System.Linq;
using static JaltaRix.SearchPreferences;

using WelveVia.UI;

namespace WelveVia.UI.Views.MostRecentlyUsed.Documents
{
    /// <summary>
    /// Holds the recent-document list for one connected object, plus the flags that decide whether
    /// a click reports a selection and whether the window closes after an action.
    /// </summary>
    public class MRUDocumentObjectViewModel : MRUBaseViewModel
    {
        /// <summary>
        /// Set by ModifyMruCollection whenever a document is moved to the front. CleanUp saves only
        /// when this is true, so a plain reload in LoadRecentObjects never causes a write.
        /// </summary>
        private bool _hasDocumentsListChanged;
        ICommand _selectDocumentCommand;
        ICommand _openDocumentForViewCommand;
        ICommand _openViewDocumentCommand;
        ICommand _checkOutDocumentCommand;
        ICommand _openInWebDocumentInfo;
        ICommand _undoCheckOutCommand;
        ICommand _checkInExistingCommand;
        ICommand _showConnectedObjectDialogCommand;
        ICommand _showRevisionHistoryCommand;
        ICommand _viewPdfCommand;

        private ObservableCollection<DocInfo> _mostRecentlyUsedObjects;
        /// <summary>
        /// Captured once at construction. Only the ExcelApi type checks in the open, check-out and
        /// web commands read it.
        /// </summary>
        private readonly IApplicationApi _applicationObject = Globals.Instance.ApplicationApi;
        private const int OfficeVersion = 15;
        /// <summary>
        /// Effective host version chosen in the constructor; every Image property switches on this
        /// value.
        /// </summary>
        private int _officeVersion = 0;
        /// <summary>
        /// Assigned only when the constructor substitutes a default version; otherwise it keeps its
        /// default pair.
        /// </summary>
        private KeyValuePair<int, string> _officeTheme;
        /// <summary>
        /// Written by the KeepDialogOpen setter alongside KeepItOpen. Reads go through KeepItOpen
        /// instead of this field.
        /// </summary>
        private bool _keepDialogOpen;

        private ObservableCollection<WelralinDataColumn> _searchResultColumns;
        private bool _selectMRUDocument;
        private bool _showSelectButton;
        private bool _isSelectingMode;
    
        public MRUDocumentObjectViewModel(ObjectConnectionWindowViewModel mainWindowViewModel, WelralinTabPage tabPage, ConnectedObject connectedObject, bool fileSelecting, bool selectMRUDocument)
            : base(mainWindowViewModel, tabPage, connectedObject)
        {
            #region -- Set OfficeVersion=Word 2016 when Windows Services is used --

            // A stored version below 10 is treated as unset. For example, 0 becomes 16, and that
            // version and a theme are written back to the globals, so later readers see the same
            // substitution.
            _officeVersion = Globals.AGlobal.OfficeVersion;
            if (_officeVersion < 10)
            {
                _officeVersion = 16;
                // An existing global theme is kept only if its string value is non-empty; a set
                // key with an empty value still falls back to the pair below.
                if (!string.IsNullOrEmpty(Globals.AGlobal.OfficeTheme.Value))
                {
                    _officeTheme = Globals.AGlobal.OfficeTheme;
                }
                else
                {
                    _officeTheme = new KeyValuePair<int, string>(5, "White");
                }
                Globals.AGlobal.OfficeVersion = _officeVersion;
                Globals.AGlobal.OfficeTheme = _officeTheme;
            }
            #endregion

            // Non-short-circuit OR of two bools: the select button shows when either flag is true.
            // Only selectMRUDocument switches OnSelectDocumentFromMruCollection to the
            // connected-object path.
            ShowSelectButton = fileSelecting | selectMRUDocument;
            SelectMRUDocument = selectMRUDocument;
            MostRecentlyUsedDocuments = new ObservableCollection<DocInfo>();
            // The registry default is the text "False". Convert.ToBoolean accepts only true/false
            // text, case-insensitive, and throws FormatException for anything else, which this
            // constructor does not catch.
            KeepDialogOpen = Convert.ToBoolean(WelralinRegistry.ReadCurrentUser("Configuration", "KeepDocSearchOpen", "False"));
            // Subscribes to document-selected messages from any sender. CleanUp unregisters this
            // instance, so the subscription lasts until then.
            MainWindowViewModel.MessengerInstance.Register<SearchDialogLogic.Messages.DocumentWasSelectedMessage>(this, OnDocumentWasSelected);
            SearchResultColumns = ResultColumns.Default();
        }

        #region Properties
        /// <summary>
        /// Icon paths depend only on _officeVersion: 14 and 15 share one icon and 16 picks the
        /// O365Ws variant. Any other value, such as 10–13 or above 16 after the constructor's
        /// adjustment, uses the fallback.
        /// </summary>
        public string ImageCheckOut
        {
            get
            {
                switch (_officeVersion)
                {
                    case 14:
                        return "/Welralin.Fnd.Resources;component/Images/CheckOutO13.png";
                    case 15:
                        return "/Welralin.Fnd.Resources;component/Images/CheckOutO13.png";
                    case 16:
                        return "/Welralin.Fnd.Resources;component/Images/CheckOutO365Ws.png";
                    default:
                        return "/Welralin.Fnd.Resources;component/Images/check_out.png";
                }
            }
        }
        public string ImageCheckOutReadonly
        {
            get
            {
                switch (_officeVersion)
                {
                    case 14:
                        return "/Welralin.Fnd.Resources;component/Images/CancelO13.png";
                    case 15:
                        return "/Welralin.Fnd.Resources;component/Images/CancelO13.png";
                    case 16:
                        return "/Welralin.Fnd.Resources;component/Images/ReleaseO365Ws.png";
                    default:
                        return "/Welralin.Fnd.Resources;component/Images/CancelO13.png";
                }
            }
        }
        /// <summary>
        /// Every branch returns an OpenViewO365Ws image; only version 16 takes it from
        /// Welralin.Fnd.Resources, the rest from WelveVia.UI.
        /// </summary>
        public string ImageOpenViewCopy
        {
            get
            {
                switch (_officeVersion)
                {
                    case 14:
                        return "/WelveVia.UI;component/Images/OpenViewO365Ws.png";
                    case 15:
                        return "/WelveVia.UI;component/Images/OpenViewO365Ws.png";
                    case 16:
                        return "/Welralin.Fnd.Resources;component/Images/OpenViewO365Ws.png";
                    default:
                        return "/WelveVia.UI;component/Images/OpenViewO365Ws.png";
                }
            }
        }
        /// <summary>
        /// Unlike ImageCheckOut, versions 14 and 15 differ here: 14 maps to the O10 icon, 15 to O13
        /// and 16 to O365Ws, while the default repeats the O10 icon.
        /// </summary>
        public string ImageUndoCheckOut
        {
            get
            {
                switch (_officeVersion)
                {
                    case 14:
                        return "/Welralin.Fnd.Resources;component/Images/UndoCheckOutO10.png";
                    case 15:
                        return "/Welralin.Fnd.Resources;component/Images/UndoCheckOutO13.png";
                    case 16:
                        return "/Welralin.Fnd.Resources;component/Images/UndoCheckOutO365Ws.png";
                    default:
                        return "/Welralin.Fnd.Resources;component/Images/UndoCheckOutO10.png";
                }
            }
        }
        public string ImageCheckInExisting
        {
            get
            {
                switch (_officeVersion)
                {
                    case 14:
                        return "/Welralin.Fnd.Resources;component/Images/CheckInO10.png";
                    case 15:
                        return "/Welralin.Fnd.Resources;component/Images/CheckInO13.png";
                    case 16:
                        return "/Welralin.Fnd.Resources;component/Images/CheckInO365Ws.png";
                    default:
                        return "/Welralin.Fnd.Resources;component/Images/CheckInO10.png";
                }
            }
        }

        public string ImageObjectConnectionDialog
        {
            get
            {
                switch (_officeVersion)
                {
                    case 14:
                        return "/Welralin.Fnd.Resources;component/Images/ObjectConnectionO10.png";
                    case 15:
                        return "/Welralin.Fnd.Resources;component/Images/ObjectConnectionO13.png";
                    case 16:
                        return "/Welralin.Fnd.Resources;component/Images/ObjectConnectionO365Ws.png";
                    default:
                        return "/Welralin.Fnd.Resources;component/Images/ObjectConnectionO10.png";
                }
            }
        }
        /// <summary>
        /// Versions 14–16 use dedicated history icons; other values fall back to img_versions.png
        /// rather than a versioned variant.
        /// </summary>
        public string ImageRevisionHistory
        {
            get
            {
                switch (_officeVersion)
                {

                    case 14:
                        return "/Welralin.Fnd.Resources;component/Images/RevisionHistoryO13.png";
                    case 15:
                        return "/Welralin.Fnd.Resources;component/Images/RevisionHistoryO13.png";
                    case 16:
                        return "/Welralin.Fnd.Resources;component/Images/RevisionHistoryO365Ws.png";
                    default:
                        return "/Welralin.Fnd.Resources;component/Images/img_versions.png";
                }
            }
        }
        /// <summary>
        /// Each command is created on first read and cached in its field, so bindings always get
        /// the same instance; every one takes the row's DocInfo as its parameter.
        /// </summary>
        public ICommand OpenDocumentInfoInWeb
        {
            get { return _openInWebDocumentInfo ?? (_openInWebDocumentInfo = new RelayCommand<DocInfo>(OnOpenInWebDocumentInfo)); }
        }
        public ICommand UndoCheckOutCommand
        {
            get { return _undoCheckOutCommand ?? (_undoCheckOutCommand = new RelayCommand<DocInfo>(OnUndoCheckOutCommand)); }
        }
        public ICommand CheckInExistingCommand
        {
            get { return _checkInExistingCommand ?? (_checkInExistingCommand = new RelayCommand<DocInfo>(OnCheckInExisting)); }
        }
        public ICommand ShowConnectedObjectDialogCommand
        {
            get { return _showConnectedObjectDialogCommand ?? (_showConnectedObjectDialogCommand = new RelayCommand<DocInfo>(OnShowConnectedObjectDialog)); }
        }
        public ICommand ViewPdfCommand
        {
            get { return _viewPdfCommand ?? (_viewPdfCommand = new RelayCommand<DocInfo>(OnViewPdf)); }
        }
        public ICommand OpenDocumentForViewCommand
        {
            get { return _openDocumentForViewCommand ?? (_openDocumentForViewCommand = new RelayCommand<DocInfo>(OnOpenDocumentForView)); }
        }
        public ICommand OpenViewDocumentCommand
        {
            get { return _openViewDocumentCommand ?? (_openViewDocumentCommand = new RelayCommand<DocInfo>(OnOpenViewDocument)); }
        }
        public ICommand CheckOutDocumentCommand
        {
            get { return _checkOutDocumentCommand ?? (_checkOutDocumentCommand = new RelayCommand<DocInfo>(OnCheckOutDocument)); }
        }
        public ICommand ShowRevisionHistoryCommand
        {
            get { return _showRevisionHistoryCommand ?? (_showRevisionHistoryCommand = new RelayCommand<DocInfo>(OnShowRevisionsHistory)); }
        }

        public ICommand SelectDocumentFromMruCollectionCommand
        {
            get { return _selectDocumentCommand ?? (_selectDocumentCommand = new RelayCommand<DocInfo>(OnSelectDocumentFromMruCollection)); }
        }

        public ObservableCollection<WelralinDataColumn> SearchResultColumns
        {
            get
            {
                return _searchResultColumns;
            }
            set
            {
                _searchResultColumns = value;
                RaisePropertyChanged(() => SearchResultColumns);
            }
        }

        public bool SelectMRUDocument
        {
            get
            {
                return _selectMRUDocument;
            }
            set
            {
                _selectMRUDocument = value;
                RaisePropertyChanged(() => SelectMRUDocument);
            }
        }

        /// <summary>
        /// Also raises IsNotSelectingMode, because that property is computed from this one and has
        /// no setter of its own.
        /// </summary>
        public bool ShowSelectButton
        {
            get
            {
                return _showSelectButton;
            }
            set
            {
                _showSelectButton = value;
                RaisePropertyChanged(() => ShowSelectButton);
                RaisePropertyChanged(() => IsNotSelectingMode);

            }
        }

        /// <summary>
        /// Notifies only when the value actually changes, unlike the other setters here, which
        /// always notify.
        /// </summary>
        public bool IsSelectingMode
        {
            get
            {
                return _isSelectingMode;
            }
            set
            {
                if (_isSelectingMode != value)
                {
                    _isSelectingMode = value;
                    RaisePropertyChanged(() => IsSelectingMode);
                }
            }
        }

        public bool IsNotSelectingMode
        {
            get
            {
                return !ShowSelectButton;
            }
        }
        /// <summary>
        /// The load methods replace it wholesale, which raises one property notification.
        /// ModifyMruCollection instead edits it in place and relies on the collection's own change
        /// events.
        /// </summary>
        public ObservableCollection<DocInfo> MostRecentlyUsedDocuments
        {
            get { return _mostRecentlyUsedObjects; }
            set
            {
                _mostRecentlyUsedObjects = value;
                RaisePropertyChanged(() => MostRecentlyUsedDocuments);
            }
        }

        /// <summary>
        /// Reads return the base KeepItOpen, so the view and the close checks in the open commands
        /// see that value; the setter keeps the field and KeepItOpen in step.
        /// </summary>
        public bool KeepDialogOpen
        {
            get
            {
                return KeepItOpen;
            }
            set
            {
                _keepDialogOpen = value;
                KeepItOpen = _keepDialogOpen;
                RaisePropertyChanged(() => KeepDialogOpen);
            }
        }

        #endregion

        /// <summary>
        /// Replaces the list with a fresh collection from the service for the selected connected
        /// object. A null result leaves the current list untouched, and failures are logged and
        /// shown, not rethrown. The changed flag is not set, so loading alone never causes CleanUp
        /// to save.
        /// </summary>
        public async override Task LoadRecentObjects()
        {
            try
            {
                var mru = await ConnObjServiceAsync.GetRecentlyUsedDocumentsAsync(SelectedConnectedObject);
                if (mru != null)
                {
                    MostRecentlyUsedDocuments = new ObservableCollection<DocInfo>(mru.Documents);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        public async override Task LoadAllMruItems()
        {
            await Task.Run(() =>
            {
                //Note! Nothing should be executed here, since we don't need to load all MRU collection
            });
        }

        public override async Task CleanUp()
        {
            // Saving is skipped when nothing was reordered, or when the list is null or empty, so
            // an empty list is never written back.
            if (_hasDocumentsListChanged && MostRecentlyUsedDocuments != null && MostRecentlyUsedDocuments.Count > 0)
            {
                //Save updated list of Documents to DB - if the list has been altered
                await SaveChanges();
            }

            // Cache clearing and unregistering run after the optional save, even when no save is
            // needed; after this no document-selected messages reach this instance.
            ConnectedObjectsService.ClearCache();
            MainWindowViewModel.MessengerInstance.Unregister(this);
        }

        /// <summary>
        /// Sends the list's current order to the service as keys. When the service returns a
        /// non-empty key, it is recorded on the selected connected object. The busy context is
        /// disposed on every exit from the using block.
        /// </summary>
        async Task SaveChanges()
        {
            try
            {
                using (MainWindowViewModel.GetBusyContext())
                {
                    List<RecentlyUsedProfileValue> docs;
                    // The key depends on the connection: ObjId when IsIFSVersion7or8 is true,
                    // ObjKey otherwise, with two empty strings as the other values. For example, a
                    // list [A, B] yields two entries in that same order.
                    if (Globals.AGlobal._gConnection.IsIFSVersion7or8)
                        docs = MostRecentlyUsedDocuments.Select(d => new RecentlyUsedProfileValue(d.ObjId, "", "")).ToList();
                    else
                        docs = MostRecentlyUsedDocuments.Select(d => new RecentlyUsedProfileValue(d.ObjKey, "", "")).ToList();

                    var docObjKey = await ConnObjServiceAsync.UpdateMostRecentlyUsedForAsync(SelectedConnectedObject.ObjectNameValue, docs);

                    // A null or empty key leaves the connected object's recently-used value
                    // unchanged.
                    if (!string.IsNullOrEmpty(docObjKey))
                        SelectedConnectedObject.SetMostRecentlyUsed(docObjKey);
                }

            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                // Errors are logged and shown in a dialog titled with the recently-used resource.
                // They are not rethrown, so CleanUp still goes on to clear the cache and
                // unregister.
                WelralinDialog.ShowMessage(ex.Message, Properties.Resources.titleRecentlyUsed, MessageBoxButton.OK, null);
            }

        }

        #region MRU Object Events

        /// <summary>
        /// Row click handler with two modes chosen by SelectMRUDocument: report the row as a
        /// connected-object selection, or load its revisions and broadcast it as a selected
        /// document. A null document does nothing. Because the method is async void, exceptions
        /// must be caught here, which the try block does.
        /// </summary>
        private async void OnSelectDocumentFromMruCollection(DocInfo document)
        {
            if (document == null)
                return;

            try
            {
            if (SelectMRUDocument)
            {
                var documentObject = SelectedConnectedObject;
                // A null list ends the handler before any selection message is sent or the list is
                // reordered.
                if (MostRecentlyUsedDocuments == null)
                    return;

                // CreateRow fills only the identifying columns; the OBJKEY cell read back on the
                // next line comes from document.ObjKey.
                var row = CreateRow(document);
                documentObject.SelectedRowObjKey = row["OBJKEY"].ToString();

                // The key reference is resolved from SelectedRowObjId after SelectedRowObjKey has
                // been set. The reorder and the message follow only after this await completes.
                await ConnObjServiceAsync.SetKeyRefFromObjIdForAsync(documentObject, documentObject.SelectedRowObjId);

                ModifyMruCollection(document);
                // Listeners receive both the connected object and the one-row DataRow built above.
                MainWindowViewModel.MessengerInstance.Send(new ConnectedObjectWasSelectedMessage(documentObject, row));

            }
            else
            {
                var selectedDocumentArgs = new SelectedDocumentResult { SelectedDocumentInfo = document };

                using (MainWindowViewModel.GetBusyContext())
                {
                    // Revisions are fetched by document number in a separate task while the busy
                    // context is active, then attached to the result before it is sent.
                    var documentRevisions = await Task.Factory.StartNew(() => DocsManager.Instance.GetDocumentRevisions(selectedDocumentArgs.SelectedDocumentInfo.No));
                    selectedDocumentArgs.DocumentRevisions = documentRevisions;
                    // This is the same message type the constructor subscribes
                    // OnDocumentWasSelected to.
                    MainWindowViewModel.MessengerInstance.Send(new DocumentWasSelectedMessage(selectedDocumentArgs));
                }
            }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Reacts to document selections on the messenger: it reloads the list synchronously from
        /// the service, then moves the chosen document to the front. Messages without a selected
        /// document, or arriving while the list is null, are ignored.
        /// </summary>
        void OnDocumentWasSelected(DocumentWasSelectedMessage message)
        {
            if (message.SelectedDocumentResult?.SelectedDocumentInfo == null)
                return;

            if (MostRecentlyUsedDocuments == null)
                return;

            // The cast requires ConnObjServiceAsync to be a ConnectedObjectsService. A null result
            // keeps the existing list, which is then reordered.
            var mru = ((ConnectedObjectsService)ConnObjServiceAsync).GetRecentlyUsedDocumentsFor(SelectedConnectedObject);
            if (mru != null)
                MostRecentlyUsedDocuments = new ObservableCollection<DocInfo>(mru.Documents);

            var document = message.SelectedDocumentResult.SelectedDocumentInfo;
            ModifyMruCollection(document);

        }

        /// <summary>
        /// Moves a document to the front and marks the list changed. Remove matches by DocInfo
        /// equality, so a document already present is moved: [A, B, C] with B gives [B, A, C]. A
        /// document not found is simply inserted, growing the list by one.
        /// </summary>
        void ModifyMruCollection(DocInfo document)
        {
            _hasDocumentsListChanged = true;
            if (MostRecentlyUsedDocuments.Count > 0)
            {
                MostRecentlyUsedDocuments.Remove(document);
            }

            MostRecentlyUsedDocuments.Insert(0, document);
        }

        /// <summary>
        /// Opens the view rendition through DocsManager in a task started without an explicit
        /// scheduler. The UI scheduler is captured first, on the calling thread, and passed in with
        /// the document.
        /// </summary>
        async void OnViewPdf(DocInfo document)
        {
            try
            {
                var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                var succeed = false;
                using (MainWindowViewModel.GetBusyContext())
                {
                    await Task.Factory.StartNew(() =>
                    {
                        succeed = DocsManager.Instance.OpenDocForView(DocumentType.View, document, uiScheduler);
                    });
                }
                // The window closes only when an application API is present, keep-open is off and
                // the open succeeded; succeed stays false if the task never sets it.
                if (OpenedFromOffice() && !KeepDialogOpen && succeed)
                {
                   MainWindowViewModel.MessengerInstance.Send(new CloseWindowMessage()); 
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }

        }

        /// <summary>
        /// Same steps and the same DocumentType.View as OnViewPdf, so the two commands behave
        /// identically.
        /// </summary>
        async void OnOpenViewDocument(DocInfo document)
        {
            try
            {
                var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                var succeed = false;
                using (MainWindowViewModel.GetBusyContext())
                {
                    await Task.Factory.StartNew(() =>
                    {
                        succeed = DocsManager.Instance.OpenDocForView(DocumentType.View, document, uiScheduler);
                    }); 
                }
                if (OpenedFromOffice() && !KeepDialogOpen && succeed)
                {
                   MainWindowViewModel.MessengerInstance.Send(new CloseWindowMessage()); 
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }

        }

        /// <summary>
        /// Opens the original file instead of the view rendition; otherwise it follows the same
        /// busy, open and close steps as OnViewPdf.
        /// </summary>
        async void OnOpenDocumentForView(DocInfo document)
        {
            try
            {
                // if Excel uses Show() we have to consider this by PDF opening
                if (_applicationObject is ExcelApi && SearchDialog.UsingShowDialog && KeepDialogOpen)
                {
                    // Clearing the flag first means this hide-and-show runs once; later calls skip
                    // it until UsingShowDialog is set true again.
                    SearchDialog.UsingShowDialog = false;
                    SearchDialog.ActiveSearchWindow.Hide();
                    SearchDialog.ActiveSearchWindow.Show();
                }
                var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                var succeed = false;
                using (MainWindowViewModel.GetBusyContext())
                {
                    await Task.Factory.StartNew(() =>
                    {
                        succeed = DocsManager.Instance.OpenDocForView(DocumentType.Original, document, uiScheduler);
                    }); 
                }
                if (OpenedFromOffice() && !KeepDialogOpen && succeed)
                {
                   MainWindowViewModel.MessengerInstance.Send(new CloseWindowMessage()); 
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }

        }

        /// <summary>
        /// The check-out task is scheduled on the current synchronization context, so
        /// CheckOutDocument runs on the UI thread while the busy context is active. Result stays
        /// false if an exception is thrown.
        /// </summary>
        async void OnCheckOutDocument(DocInfo document)
        {
            try
            {
                var result = false;
                // if Excel uses Show() we have to consider this by PDF opening
                if (_applicationObject is ExcelApi && SearchDialog.UsingShowDialog && KeepDialogOpen)
                {
                    SearchDialog.UsingShowDialog = false;
                    SearchDialog.ActiveSearchWindow.Hide();
                    SearchDialog.ActiveSearchWindow.Show();
                }

                using (MainWindowViewModel.GetBusyContext())
                {
                    result = await Task.Factory.StartNew(() => DocsManager.Instance.CheckOutDocument(document),
                                                         CancellationToken.None,
                                                         TaskCreationOptions.None,
                                                         TaskScheduler.FromCurrentSynchronizationContext()); 
                }
                // Same close rule as the view commands: application API present, keep-open off and
                // check-out succeeded.
                if (OpenedFromOffice() && !KeepDialogOpen && result == true)
                {
                   MainWindowViewModel.MessengerInstance.Send(new CloseWindowMessage()); 
                }
                if (OpenedFromOffice() == false)
                    return;

                if (result == false)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the caller should stop and false to continue. The size of the ORIGINAL
        /// file comes back in bytes. A size of 0 with a privileges error asks whether to proceed
        /// without the check; a size above 40 MB asks about the large file.
        /// </summary>
        public bool CheckFileSize(DocInfo document)
        {
            var dal = new DataAccess();
            var fileSize = dal.GetFileSize(document.Class, document.No, document.Sheet, document.Rev, "ORIGINAL");
            int maxFileSize = 40;
            
            // A zero size without that error text goes to the else branch, where 0 MB is under the
            // limit and the method returns false.
            if (fileSize == 0 && Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage.Contains("You do not have privileges"))
            {
                if (WelralinDialog.ShowMessage(Properties.Resources.msgLargeFileSizeCheckFailed, Properties.Resources.msgWarning, MessageBoxButton.YesNo, null, WelralinDialog.MessageBoxIcon.Warning) != MessageBoxResult.Yes)
                {
                    return true;
                }
            }
            else
            {
                // Bytes to megabytes, rounded to two places. For example, 52,428,800 bytes gives
                // 50.00, which exceeds 40 and prompts; 41,943,040 bytes gives exactly 40.00 and
                // continues without a prompt.
                var fileSizeMB = Math.Round((float)fileSize / (1024 * 1024), 2);
                if (fileSizeMB > maxFileSize)
                {
                    // Answering Yes falls through to the final return false; any other answer
                    // cancels by returning true.
                    if (WelralinDialog.ShowMessage(Properties.Resources.msgLargeFileSize, Properties.Resources.msgWarning, MessageBoxButton.YesNo, null, WelralinDialog.MessageBoxIcon.Warning) != MessageBoxResult.Yes)
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }

            return false; //continue to check out
        }
        /// <summary>
        /// Only forwards the number and revision in a message; the history is displayed by whatever
        /// handles ShowRevisionHistoryClickedMessage.
        /// </summary>
        void OnShowRevisionsHistory(DocInfo document)
        {
            try
            {
                var docNumber = document.No;
                var docRevision = document.Rev;
                MainWindowViewModel.MessengerInstance.Send(new ShowRevisionHistoryClickedMessage { DocumentNumber = docNumber, DocumentRevision = docRevision });
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation, then shows a progress notification while the undo runs. Extended
        /// properties are refreshed only after a successful undo, inside the same task, so the
        /// notification completes after both.
        /// </summary>
        async void OnUndoCheckOutCommand(DocInfo document)
        {
            try
            {
                if (WelralinDialog.ShowMessage(Properties.Resources.questionUndoCheckout, Properties.Resources.titleMessageDialog, MessageBoxButton.OKCancel, null) == MessageBoxResult.OK)
                {
                    //show the notification
                    var notification = new Notification(Properties.Resources.hdrUndoCheckout, Properties.Resources.hdrStarted);
                    notification.ProgressInfo.State = NotificationProgressState.Indeterminate;
                    // The timeout is assigned only after SetCompleted, once the outcome is known.
                    notification.Show(-1);
                    OperationResult result;
                    using (MainWindowViewModel.GetBusyContext())
                    {
                        // Scheduled on the current synchronization context, so the undo runs on
                        // the UI thread; OnCheckInExisting uses Task.Run instead.
                        result = await Task.Factory.StartNew(() =>
                        {
                            var res = DocsManager.Instance.UndoCheckOutDocument(document);
                            if (res.Succeed)
                            {
                                DocsManager.Instance.UpdateExtendedProperties(document);
                            }
                            return res;
                        },
                                                        CancellationToken.None,
                                                        TaskCreationOptions.None,
                                                        TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    if (result.Succeed)
                    {
                        notification.SetCompleted(NotificationProgressState.Success, Properties.Resources.hdrDone);
                    }
                    else
                    {
                        // A null or empty error message appears as an empty string in both the
                        // notification and the dialog.
                        notification.SetCompleted(NotificationProgressState.Error, string.IsNullOrEmpty(result.ErrorMessage) ? "" : result.ErrorMessage);
                        WelralinDialog.ShowMessage(string.IsNullOrEmpty(result.ErrorMessage) ? "" : result.ErrorMessage, Properties.Resources.errorUndoCheckout, MessageBoxButton.OK, null);
                    }
                    notification.Timeout = 3000;
                }
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
            }
        }

        void OnShowConnectedObjectDialog(DocInfo document)
        {
            try
            {
                DocsManager.Instance.ShowConnectedObjectDialog(document);
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Same confirm, notify, run and report sequence as undo check-out, but the work runs
        /// through Task.Run and the failure branch is tested first.
        /// </summary>
        async void OnCheckInExisting(DocInfo document)
        {
            try
            {
                if (WelralinDialog.ShowMessage(Properties.Resources.questionCheckinExisting, Properties.Resources.titleMessageDialog, MessageBoxButton.OKCancel, null) == MessageBoxResult.OK)
                {
                    //show the notification
                    var notification = new Notification(Properties.Resources.hdrCheckinExisting, Properties.Resources.hdrStarted);
                    notification.ProgressInfo.State = NotificationProgressState.Indeterminate;
                    notification.Show(-1);
                    OperationResult result;
                    using (MainWindowViewModel.GetBusyContext())
                    {
                        result = await Task.Run(() =>
                        {
                            var res = DocsManager.Instance.CheckInExisting(document);
                            if (res.Succeed)
                            {
                                DocsManager.Instance.UpdateExtendedProperties(document);
                            }
                            return res;
                        }); 
                    }
                    if (!result.Succeed)
                    {
                        notification.SetCompleted(NotificationProgressState.Error, string.IsNullOrEmpty(result.ErrorMessage) ? "" : result.ErrorMessage);
                        WelralinDialog.ShowMessage(string.IsNullOrEmpty(result.ErrorMessage) ? "" : result.ErrorMessage, Properties.Resources.errorCheckinExisting, MessageBoxButton.OK, null);
                    }
                    else
                    {
                        notification.SetCompleted(NotificationProgressState.Success, Properties.Resources.hdrDone);
                    }
                    notification.Timeout = 3000;
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }

        }

        /// <summary>
        /// Opens the document on the web within the busy context. Unlike the other open commands,
        /// it closes the window whenever an application API is present, without checking
        /// KeepDialogOpen or a success value.
        /// </summary>
        void OnOpenInWebDocumentInfo(DocInfo document)
        {
            // if Excel uses Show() we have to consider this by PDF opening
            if (_applicationObject is ExcelApi && SearchDialog.UsingShowDialog && KeepDialogOpen)
            {
                SearchDialog.UsingShowDialog = false;
                SearchDialog.ActiveSearchWindow.Hide();
                SearchDialog.ActiveSearchWindow.Show();
            }
            try
            {
                using (MainWindowViewModel.GetBusyContext())
                {
                    DocsManager.Instance.OpenDocInWeb(document);
                }
                if (OpenedFromOffice())
                {
                   MainWindowViewModel.MessengerInstance.Send(new CloseWindowMessage()); 
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Reads the global application API on each call, whereas _applicationObject was captured
        /// once at construction.
        /// </summary>
        bool OpenedFromOffice()
        {
            return Globals.Instance.ApplicationApi != null;
        }

        // Create DataRow from DocInfo (only required columns)
        DataRow CreateRow(DocInfo document)
        {
            // Builds a fresh one-table schema on each call. Only seven of the thirteen columns are
            // filled below, and the rest stay DBNull.
            DataTable _docTable = new DataTable("DocumentTable")
            {
                Columns = {
                     {"DOC_CLASS", typeof(string)},
                     {"DOC_NO", typeof(string)},
                     {"DOC_SHEET", typeof(string)},
                     {"DOC_REV", typeof(string)},
                     {"TITLE", typeof(string)},
                     {"ALTERNATIVE_DOCUMENT_NUMBER", typeof(string)},
                     {"REV_NO", typeof(string)},
                     {"DOC_REV_TEXT", typeof(string)},
                     {"INFO", typeof(string)},
                     {"USER_CREATED", typeof(string)},
                     {"CORRESPONDENT", typeof(string)},
                     {"STATE", typeof(string)},
                     {"OBJKEY", typeof(string)}
                }
            };

            var newRow = _docTable.NewRow();

            newRow["DOC_CLASS"] = document.Class;
            newRow["DOC_NO"] = document.No;
            newRow["DOC_SHEET"] = document.Sheet;
            newRow["DOC_REV"] = document.Rev;
            newRow["TITLE"] = document.Title;
            // REV_NO takes NoRev, while Rev goes to DOC_REV.
            newRow["REV_NO"] = document.NoRev;
            newRow["OBJKEY"] = document.ObjKey;

            // Adding the row attaches it to the table, so the returned row has its Table set and
            // its cells can be read by column name.
            _docTable.Rows.Add(newRow);

            return newRow;
        }

        #endregion
    }
}
