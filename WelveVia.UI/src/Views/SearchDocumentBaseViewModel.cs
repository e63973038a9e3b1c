/*
 * Turns the query tab's criteria into SQL where conditions, counts or pages through matching
 * documents with the documents manager, and exposes the results and per-document commands to the
 * view. Search and count requests arrive as messenger messages subscribed in the constructor. A
 * count asks the user first and then runs the search with the same conditions. A search fills
 * SearchResults with a virtualized collection that loads pages on demand and feeds its status and
 * loading state into RowsCountStatus and IsBusy. Document commands log on, may guard against large
 * files, run the manager call inside a busy context and may close the window afterwards, while a
 * static flag limits messenger subscription to one instance until CleanUp clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WelralinFndWPF.Controls;
using Welralin.Fnd.Library;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Notifications;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using WelveVia.Library.DataVirtualization;
using WelveVia.Library.Entities;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;
using WelveVia.Library.FindDocumentService.Entities;
using WelveVia.UI.SearchDialogLogic.Messages;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Entities;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Enums;
using WelveVia.UI.Views.Query;
using WelveVia.UI.Views.Results;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using WelveVia.UI.Helpers.DataVirtualization;
using Welralin.Fnd.Globals;
using WelralinFndWPF.Controls.Collections;
using WelveVia.Library;
using Welralin.Fnd.Base;

namespace WelveVia.UI.Views
{
    /// <summary>
    /// Base for document search views; ApplicationType and QueryViewModel are protected so
    /// subclasses can reach the host application type and the query tab.
    /// </summary>
    public class SearchDocumentBaseViewModel : SearchDialogBaseViewModel
    {
        /// <summary>
        /// Shared by every instance: it is set after the first construction and cleared only by
        /// CleanUp, so only an instance built while it is false subscribes to the search, count and
        /// log-on messages.
        /// </summary>
        private static bool _isRegisteredForSearchAndCount;
        /// <summary>
        /// Office version read from the globals at construction; values below 10 are replaced by
        /// 16, and this number picks every toolbar image path below.
        /// </summary>
        private int _officeVersion;
        /// <summary>
        /// Host application captured once at construction; the Excel-specific window handling tests
        /// it, while OpenedFromOffice reads the global again on each call.
        /// </summary>
        private readonly IApplicationApi _applicationObject = Globals.Instance.ApplicationApi;
        /// <summary>
        /// Theme pair written back to the globals together with the version when the version is
        /// raised to 16.
        /// </summary>
        private KeyValuePair<int, string> _officeTheme;
        private ICommand _backCommand;
        private ICommand _openDocumentForViewCommand;
        private ICommand _openViewDocumentCommand;
        private ICommand _showRevisionHistoryCommand;
        private ICommand _checkOutDocumentCommand;
        private ICommand _openInWebDocumentInfoCommand;
        private ICommand _selectDocumentCommand;
        private ICommand _undoCheckOutCommand;
        private ICommand _checkInExistingCommand;
        private ICommand _showConnectedObjectDialogCommand;
        private ICommand _sortCommand;
        private ICommand _viewPdfCommand;
        /// <summary>
        /// Current virtualized result list; it is replaced on every search and left assigned by
        /// BackAction.
        /// </summary>
        private AsyncVirtualObservableCollection<DocInfo> _searchResults;
        private DocInfo _selectedResult;
        private bool _hasSelectedResult;
        private bool _hasResults;
        private bool _isDisplayingPreview;
        /// <summary>
        /// Backs RowsCountStatus, which mirrors the Status text of SearchResults.
        /// </summary>
        private string _rowNum;
        private string _filterText;
        /// <summary>
        /// Backs ItemsListStatus despite its name.
        /// </summary>
        private string _isSortedListStatus;
        private string _listStatus;
        private bool _isSelectingMode;
        /// <summary>
        /// Written by the KeepDialogOpen setter but not read by its getter, which reads
        /// SearchPreferences instead.
        /// </summary>
        private bool _keepDialogOpen;
        private bool _enableDialogOpen;
        private bool _selectAsObject;
        private ObservableCollection<WelralinDataColumn> _searchResultColumns;
        /// <summary>
        /// Document manager singleton, used by every search, count and document command; the
        /// subscribed instance fetches it again on each LogOnMessage.
        /// </summary>
        private WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.DocsManager _docsManager;

        /// <summary>
        /// Field initializers run before the constructor body, so this is ready when
        /// SetSearchWindowResultColumnWidth runs first.
        /// </summary>
        WelralinGlobals _globals = WelralinGlobals.Instance(false);

        /// <summary>
        /// Order matters here: column widths come first, and the Office version fix-up happens
        /// before any image property is read. _docsManager is assigned whether or not this instance
        /// subscribes, so the document commands work even on an instance that receives no search
        /// messages.
        /// </summary>
        public SearchDocumentBaseViewModel(
            ObjectConnectionWindowViewModel mainWindowViewModel, 
            QueryViewModel queryViewModel,  
            bool fileSelecting,
            ADDOMSOType applicationType, 
            bool enableDialogOpen = true, 
            bool selectAsObject = false
        )
        {
            SetSearchWindowResultColumnWidth();
            MainWindowViewModel = mainWindowViewModel;
            QueryViewModel = queryViewModel;
            EnableDialogOpen = enableDialogOpen;
            SelectAsObject = selectAsObject;

            // Reads the user registry value, defaulting to the text "False". Convert.ToBoolean
            // accepts only "True" or "False" text in any case and throws FormatException for
            // anything else, which would abort construction. The setter also pushes the value into
            // SearchPreferences.KeepItOpen.
            KeepDialogOpen = Convert.ToBoolean(WelralinRegistry.ReadCurrentUser("Configuration", "KeepDocSearchOpen", "False"));
            _officeVersion = Globals.AGlobal.OfficeVersion;
            // Versions below 10, including 0 when unset, are treated as 16. For example, 0 becomes
            // 16 and the theme falls back to the pair (5, "White") unless the globals already hold
            // a non-empty theme name.
            if (_officeVersion < 10)
            {
                _officeVersion = 16;
                if (!string.IsNullOrEmpty(Globals.AGlobal.OfficeTheme.Value))
                {
                    _officeTheme = Globals.AGlobal.OfficeTheme;
                }
                else
                {
                    _officeTheme = new KeyValuePair<int, string>(5, "White");
                }
                // Written back so later readers of the globals see the same version and theme.
                Globals.AGlobal.OfficeVersion = _officeVersion;
                Globals.AGlobal.OfficeTheme = _officeTheme;
            }
            // Goes through the setter, which also raises IsNotSelectingMode when the value
            // changes.
            IsSelectingMode = fileSelecting;
            ApplicationType = applicationType;            
            SearchResultColumns = ResultColumns.Default();

            // Only an instance built while the shared flag is false subscribes. The handlers are
            // this instance's methods, so the messages drive Search, SearchSavedQuery, Count and
            // CountSavedSearch of that instance only.
            if (!_isRegisteredForSearchAndCount)
            {
                MainWindowViewModel.MessengerInstance.Register<SearchClickedOnQueryTabMessage>(this, Search);
                MainWindowViewModel.MessengerInstance.Register<SearchClickedOnQueryTabSavedSearchMessage>(this, SearchSavedQuery);
                MainWindowViewModel.MessengerInstance.Register<CountClickedOnQueryTabMessage>(this, Count);
                MainWindowViewModel.MessengerInstance.Register<CountClickedOnQueryTabSavedSearchMessage>(this, CountSavedSearch);
                // After each log-on the manager reference is refreshed from the singleton.
                MainWindowViewModel.MessengerInstance.Register<LogOnMessage>(this, message =>
                {
                    _docsManager = DocsManager.Instance;
                });
            }
            _docsManager = DocsManager.Instance;
            // Set after subscribing, so instances constructed before the next CleanUp skip the
            // subscription.
            _isRegisteredForSearchAndCount = true;
        }

        /// <summary>
        /// Result grid column widths, filled once by SetSearchWindowResultColumnWidth; as plain
        /// auto-properties they raise no change notification.
        /// </summary>
        public int Col1Width { get; set; }
        public int Col2Width { get; set; }
        public int Col3Width { get; set; }
        public int Col4Width { get; set; }
        public int Col5Width { get; set; }
        public int Col6Width { get; set; }
        public int Col7Width { get; set; }

        /// <summary>
        /// Commands are created lazily on first read and cached, so the view always binds to the
        /// same instance.
        /// </summary>
        public ICommand BackCommand =>
           _backCommand ?? (_backCommand = new RelayCommand(BackAction));

        public ICommand ViewPdfCommand => _viewPdfCommand ?? (_viewPdfCommand = new RelayCommand<DocInfo>(OnViewPdf));
        public ICommand OpenDocumentForViewCommand => _openDocumentForViewCommand ?? (_openDocumentForViewCommand = new RelayCommand<DocInfo>(OnOpenDocumentForView));
        public ICommand OpenViewDocumentCommand => _openViewDocumentCommand ?? (_openViewDocumentCommand = new RelayCommand<DocInfo>(OnOpenViewDocument));
        public ICommand ShowRevisionHistoryCommand => _showRevisionHistoryCommand ?? (_showRevisionHistoryCommand = new RelayCommand<DocInfo>(OnShowRevisionsHistory));
        public ICommand CheckOutDocumentCommand => _checkOutDocumentCommand ?? (_checkOutDocumentCommand = new RelayCommand<DocInfo>(OnCheckOutDocument));
        public ICommand OpenDocumentInfoInWebCommand => _openInWebDocumentInfoCommand ?? (_openInWebDocumentInfoCommand = new RelayCommand<DocInfo>(OnOpenInWebDocumentInfo));
        public ICommand SelectDocumentCommand => _selectDocumentCommand ?? (_selectDocumentCommand = new RelayCommand<DocInfo>(OnSelectDocument));
        /// <summary>
        /// Takes the name of the property to sort by as its parameter.
        /// </summary>
        public ICommand SortCommand => _sortCommand ?? (_sortCommand = new RelayCommand<string>(OnSortCommand));

        public ICommand UndoCheckOutCommand => _undoCheckOutCommand ??
                                               (_undoCheckOutCommand =
                                                   new RelayCommand<DocInfo>(OnUndoCheckOutCommand));

        public ICommand CheckInExistingCommand => _checkInExistingCommand ??
                                                  (_checkInExistingCommand =
                                                      new RelayCommand<DocInfo>(OnCheckInExisting));

        public ICommand ShowConnectedObjectDialogCommand => _showConnectedObjectDialogCommand ??
                                                            (_showConnectedObjectDialogCommand =
                                                                new RelayCommand<DocInfo>(OnShowConnectedObjectDialog));

        /// <summary>
        /// Assigning a new list clears the selection and hides the preview before notifying, so no
        /// row from the previous result stays selected.
        /// </summary>
        public AsyncVirtualObservableCollection<DocInfo> SearchResults
        {
            get { return _searchResults; }
            set
            {
                _searchResults = value;
                SelectedResult = null;
                IsDisplayingPreview = false;
                RaisePropertyChanged(() => SearchResults);
            }
        }

        /// <summary>
        /// Setting the selection also updates HasSelectedResult, which in turn gates
        /// IsDisplayingPreview.
        /// </summary>
        public DocInfo SelectedResult
        {
            get { return _selectedResult; }
            set
            {
                _selectedResult = value;
                RaisePropertyChanged(() => SelectedResult);

                HasSelectedResult = value != null;
            }
        }

        public bool HasSelectedResult
        {
            get { return _hasSelectedResult; }
            set
            {
                _hasSelectedResult = value;
                RaisePropertyChanged(() => HasSelectedResult);
            }
        }
        public ObservableCollection<WelralinDataColumn> SearchResultColumns
        {
            get { return _searchResultColumns; }
            set
            {
                _searchResultColumns = value;
                RaisePropertyChanged(() => SearchResultColumns);
            }
        }
        public bool HasResults
        {
            get { return _hasResults; }
            set
            {
                _hasResults = value;
                RaisePropertyChanged(() => HasResults);
            }
        }

        /// <summary>
        /// Reports true only when a result is selected and the preview flag is set. For example,
        /// after SelectedResult becomes null the getter returns false even though the stored flag
        /// may still be true.
        /// </summary>
        public bool IsDisplayingPreview
        {
            get { return _hasSelectedResult && _isDisplayingPreview; }
            set
            {
                _isDisplayingPreview = value;
                RaisePropertyChanged(() => IsDisplayingPreview);
            }
        }

        /// <summary>
        /// The getter reads SearchPreferences.KeepItOpen rather than the backing field, so it
        /// reflects whatever the preferences hold; the setter writes both.
        /// </summary>
        public bool KeepDialogOpen
        {
            get { return SearchPreferences.KeepItOpen; }
            set
            {
                _keepDialogOpen = value;
                SearchPreferences.KeepItOpen = _keepDialogOpen;
                RaisePropertyChanged(() => KeepDialogOpen);
            }
        }

        /// <summary>
        /// Initialized from the constructor argument, which defaults to true.
        /// </summary>
        public bool EnableDialogOpen
        {
            get { return _enableDialogOpen; }
            set
            {
                _enableDialogOpen = value;
                RaisePropertyChanged(() => EnableDialogOpen);
            }
        }

        /// <summary>
        /// When true, OnSelectDocument returns the choice as a connected object row instead of a
        /// document with its revisions.
        /// </summary>
        public bool SelectAsObject
        {
            get { return _selectAsObject; }
            set
            {
                _selectAsObject = value;
                RaisePropertyChanged(() => SelectAsObject);
            }
        }

        /// <summary>
        /// Fed from SearchResults.Status by the PropertyChanged handler attached in each search;
        /// setting an unchanged value raises no notification.
        /// </summary>
        public string RowsCountStatus
        {
            get { return _rowNum; }
            set
            {
                if (_rowNum != value)
                {
                    _rowNum = value;
                    RaisePropertyChanged(() => RowsCountStatus);
                }
            }
        }

        /// <summary>
        /// A non-empty filter turns off page loading on SearchResults, and an empty one turns it
        /// back on. SearchResults must already be assigned when the value changes, because it is
        /// dereferenced here. OnSortCommand restores CanLoad by the same rule.
        /// </summary>
        public string FilterText
        {
            get { return _filterText; }
            set
            {
                if (_filterText != value)
                {
                    _filterText = value;
                    SearchResults.CanLoad = string.IsNullOrEmpty(_filterText);
                    RaisePropertyChanged(() => FilterText);
                }
            }
        }

        public string ListStatus
        {
            get { return _listStatus; }
            set
            {
                if (_listStatus != value)
                {
                    _listStatus = value;
                    RaisePropertyChanged(() => ListStatus);
                }
            }
        }

        /// <summary>
        /// Raises both this property and its negation so bindings to either one update.
        /// </summary>
        public bool IsSelectingMode
        {
            get { return _isSelectingMode; }
            set
            {
                if (_isSelectingMode != value)
                {
                    _isSelectingMode = value;
                    RaisePropertyChanged(() => IsSelectingMode);
                    RaisePropertyChanged(() => IsNotSelectingMode);
                }
            }
        }

        public bool IsNotSelectingMode
        {
            get { return !IsSelectingMode; }
        }

        public string ItemsListStatus
        {
            get { return _isSortedListStatus; }
            set
            {
                if (_isSortedListStatus != value)
                {
                    _isSortedListStatus = value;
                    RaisePropertyChanged(() => ItemsListStatus);
                }
            }
        }

        /// <summary>
        /// Toolbar icon paths are picked from _officeVersion. Here 14 and 15 share one image, 16
        /// has its own, and any other value falls to the default. Because the constructor raises
        /// values below 10 to 16, the default is reached only for 10 to 13 or above 16.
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

        /// <summary>
        /// Unlike the revision and check-out icons, 14 and the default share an image here while 15
        /// differs.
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
        /// Only version 16 takes its image from the shared resources assembly here; every other
        /// version uses the image in this UI assembly.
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
        /// Version 16 uses a differently named image from all other versions here.
        /// </summary>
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
        /// Dialog host that supplies the messenger, the busy context and the panel switching used
        /// throughout.
        /// </summary>
        public ObjectConnectionWindowViewModel MainWindowViewModel { get; private set; }
        protected ADDOMSOType ApplicationType { get; set; }

        /// <summary>
        /// Query tab whose selected connection view supplies the columns, filter values and view
        /// name for each search. OnSelectDocument also writes SelectedRowObjKey on that view.
        /// </summary>
        protected QueryViewModel QueryViewModel;

        /// <summary>
        /// Runs a search only when the connected object carried by the message matches
        /// find-document mode. SearchDefault catches its own exceptions, so none escape this async
        /// void handler.
        /// </summary>
        public async void Search(SearchClickedOnQueryTabMessage message)
        {
            if (message.SelectedConnectedObject.MatchesToFindDocumentMode())
            {
                await SearchDefault();
            }
        }

        /// <summary>
        /// Unlike Search, the mode check uses the query tab's current selection rather than
        /// anything in the message.
        /// </summary>
        public async void SearchSavedQuery(SearchClickedOnQueryTabSavedSearchMessage message)
        {
            if (QueryViewModel.SelectedConnectionView.MatchesToFindDocumentMode())
                await SearchSavedQueryAsync(message);
        }

        /// <summary>
        /// Runs a saved query, whose stored where and order-by SQL replace the conditions built
        /// from the query tab. The cached query key is the where text prefixed with " AND "; for
        /// example, "STATE = 'Released'" is stored as " AND STATE = 'Released'".
        /// </summary>
        private async Task SearchSavedQueryAsync(SearchClickedOnQueryTabSavedSearchMessage message)
        {
            try
            {
                string saveQueryCl = message.CurrentSavedQuery.GeneratedWhereSql;
                string saveQueryOrderBy = message.CurrentSavedQuery.GeneratedOrderBySql;
                // The busy context covers building, comparing and the first page load. It is
                // disposed before the not-found dialog or the panel switch.
                using (MainWindowViewModel.GetBusyContext())
                {
                    // Used here only to name the result panel when previous results are shown
                    // again.
                    ConnectedObject connectedObject = BuildConnectedObjectFromQueryViewModelData();
                    string searchedCls = string.Format(" AND {0}", saveQueryCl);
                    // If the same query ran before and results still exist, the user may reuse
                    // them. Answering Yes shows the old panel and skips the new load.
                    if (ConnObjServiceAsync.Query != null && ConnObjServiceAsync.Query.Equals(searchedCls) && !ResultsViewModel.IsResultNull)
                    {
                        if (WelralinDialog.ShowMessage(Properties.Resources.questionDisplayPreviousResults, Properties.Resources.titleOAS, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            MainWindowViewModel.DisplayResultsPanel(connectedObject.ObjectNameValue);
                            return;
                        }
                    }
                    // Stored before loading, so the next identical request offers the previous
                    // results.
                    ConnObjServiceAsync.Query = searchedCls;
                    SearchOptions searchProps = new SearchOptions()
                    {
                        ExtraWhereConditions = new List<string>() { saveQueryCl },
                        ApplicationType = ApplicationType,
                        ExtraOrderByStatement = saveQueryOrderBy
                    };
                    // The provider fetches pages through the document manager with these options,
                    // and the collection requests them AsyncCollectionPageSize rows at a time.
                    IDataItemsProvider<DocInfo> dataItemsProvider = new DocumentInfoProvider(_docsManager, searchProps);
                    SearchResults = new AsyncVirtualObservableCollection<DocInfo>(dataItemsProvider, SearchDialogLogic.SearchDialogConstants.AsyncCollectionPageSize);
                    // Mirrors the collection's Status into RowsCountStatus and its IsLoading into
                    // IsBusy, so later page loads keep the status text and busy indicator current.
                    // The handler is attached to each new collection.
                    SearchResults.PropertyChanged += (o, args) =>
                    {
                        if (args.PropertyName == "Status")
                        {
                            RowsCountStatus = SearchResults.Status;
                        }
                        if (args.PropertyName == "IsLoading")
                        {
                            IsBusy = SearchResults.IsLoading;
                        }
                    };
                    // True when the first page returned rows; this decides between the not-found
                    // message and the results panel.
                    HasResults = await SearchResults.LoadFirstPage();
                }
                if (!HasResults)
                {
                    WelralinDialog.ShowMessage(Properties.Resources.msgDocumentsNotFound, Properties.Resources.titleSearchDocuments, MessageBoxButton.OK, Properties.Resources.titleOAS);
                    return;
                }
                // The results panel is shown under the fixed key "DocIssue", not under the object
                // name used when previous results are reused.
                MainWindowViewModel.DisplayResultsPanel("DocIssue");
            }
            catch (Exception ex)
            {
                // Any failure, whether from the provider, the service or a dialog, is logged and
                // shown, and nothing is rethrown.
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Runs a search built from the query tab. When conditions is null, they are generated from
        /// the selected view's columns and MatchCase; CountDefault passes its own list so the same
        /// conditions are counted and searched. A null list from GetColumnConditions ends the
        /// search silently.
        /// </summary>
        private async Task SearchDefault(List<string> conditions = null)
        {
            try
            {
                using (MainWindowViewModel.GetBusyContext())
                {
                    // Built even when explicit conditions are passed, because its object name and
                    // view name are still needed.
                    ConnectedObject connectedObject = BuildConnectedObjectFromQueryViewModelData();
                    var extraWhereConditionsList = conditions ??
                                                   ConnObjServiceAsync.GetColumnConditions(connectedObject,
                                                       QueryViewModel.MatchCase);
                    if (extraWhereConditionsList == null)
                        return;

                    // Conditions joined with " AND " form the cache key. For example, ["A = 1", "B
                    // = 2"] gives "A = 1 AND B = 2", and an empty list gives an empty string.
                    string query = string.Join(" AND ", extraWhereConditionsList);
                    if (ConnObjServiceAsync.Query != null && ConnObjServiceAsync.Query.Equals(query) && !ResultsViewModel.IsResultNull)
                    {
                        if (WelralinDialog.ShowMessage(Properties.Resources.questionDisplayPreviousResults, Properties.Resources.titleOAS, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            MainWindowViewModel.DisplayResultsPanel(connectedObject.ObjectNameValue);
                            return;
                        }
                    }
                    ConnObjServiceAsync.Query = query;
                    // Unlike a saved search, this one passes the view name and no order-by
                    // statement.
                    SearchOptions searchProps = new SearchOptions
                    {
                        ViewName = connectedObject.ViewName,
                        ExtraWhereConditions = extraWhereConditionsList,
                        ApplicationType = ApplicationType
                    };
                    IDataItemsProvider<DocInfo> dataItemsProvider = new DocumentInfoProvider(_docsManager, searchProps);
                    SearchResults = new AsyncVirtualObservableCollection<DocInfo>(dataItemsProvider, SearchDialogLogic.SearchDialogConstants.AsyncCollectionPageSize);
                    SearchResults.PropertyChanged += (o, args) =>
                    {
                        if (args.PropertyName == "Status")
                        {
                            RowsCountStatus = SearchResults.Status;
                        }
                        if (args.PropertyName == "IsLoading")
                        {
                            IsBusy = SearchResults.IsLoading;
                        }
                    };
                    HasResults = await SearchResults.LoadFirstPage();
                }

                if (!HasResults)
                {
                    WelralinDialog.ShowMessage(Properties.Resources.msgDocumentsNotFound,
                        Properties.Resources.titleSearchDocuments, MessageBoxButton.OK, Properties.Resources.titleOAS);
                    return;
                }
                MainWindowViewModel.DisplayResultsPanel("DocIssue");
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Count handler for saved searches, with the same mode check as SearchSavedQuery.
        /// </summary>
        private async void CountSavedSearch(CountClickedOnQueryTabSavedSearchMessage message)
        {
            if (QueryViewModel.SelectedConnectionView.MatchesToFindDocumentMode())
                await CountSavedSearchAsync(message);
        }

        /// <summary>
        /// Counts the rows of a saved query and then asks whether to run it. A count of zero or
        /// less replaces the question with a no-items message and an OK button, and the search runs
        /// only if the dialog returned Yes.
        /// </summary>
        private async Task CountSavedSearchAsync(CountClickedOnQueryTabSavedSearchMessage message)
        {
            try
            {
                string saveQueryCl = message.CurrentSavedQuery.GeneratedWhereSql;
                int documentsCount;
                using (MainWindowViewModel.GetBusyContext())
                {
                    // Task.Run moves the count to a thread-pool thread while the busy context
                    // stays open.
                    documentsCount = await Task.Run(() =>
                    {
                        var searchProps = new SearchOptions
                        {
                            ExtraWhereConditions = new List<string>() { saveQueryCl },
                            ApplicationType = ApplicationType
                        };
                        // Only the where condition and the application type are passed for the
                        // count; the saved order-by is left out.
                        return _docsManager.GetSelectRecordsCount(searchProps);
                    });
                }
                // The count fills the placeholder in questionExecuteSearch; for example, 42 is
                // shown in the question text.
                string promptText = string.Format(Properties.Resources.questionExecuteSearch, documentsCount);
                MessageBoxButton promptButtons = MessageBoxButton.YesNo;
                if (documentsCount <= 0)
                {
                    promptText = Properties.Resources.msgNoItemsFound;
                    promptButtons = MessageBoxButton.OK;
                }
                if (WelralinDialog.ShowMessage(promptText, Properties.Resources.titleOAS, promptButtons, Properties.Resources.titleOAS) != MessageBoxResult.Yes)
                    return;

                // A fresh search message is built from the same saved query and passed straight to
                // SearchSavedQueryAsync, bypassing the messenger and the mode check.
                SearchClickedOnQueryTabSavedSearchMessage messageToSend = new SearchClickedOnQueryTabSavedSearchMessage(message.CurrentSavedQuery);
                await SearchSavedQueryAsync(messageToSend);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Count handler for the query tab; like Search, it checks the connected object carried by
        /// the message.
        /// </summary>
        private async void Count(CountClickedOnQueryTabMessage message)
        {
            if (message.SelectedConnectedObject.MatchesToFindDocumentMode())
            {
                await CountDefault();
            }
        }

        /// <summary>
        /// Generates the conditions once, outside the busy context, counts with them on a
        /// thread-pool thread and, after confirmation, passes the same list to SearchDefault so it
        /// does not rebuild them.
        /// </summary>
        private async Task CountDefault()
        {
            try
            {
                ConnectedObject connectedObject = BuildConnectedObjectFromQueryViewModelData();
                var extraWhereConditionsList = ConnObjServiceAsync.GetColumnConditions(connectedObject,
                    QueryViewModel.MatchCase);
                // Null conditions end the count without any prompt.
                if (extraWhereConditionsList == null)
                    return;

                int documentsCount;

                using (MainWindowViewModel.GetBusyContext())
                {
                    documentsCount = await Task.Run(() =>
                    {
                        var searchProps = new SearchOptions
                        {
                            ApplicationType = ApplicationType,
                            ExtraWhereConditions = extraWhereConditionsList,
                            ViewName = connectedObject.ViewName
                        };

                        return _docsManager.GetSelectRecordsCount(searchProps);
                    });
                }

                string promptText = string.Format(Properties.Resources.questionExecuteSearch, documentsCount);
                MessageBoxButton promptButtons = MessageBoxButton.YesNo;
                if (documentsCount <= 0)
                {
                    promptText = Properties.Resources.msgNoItemsFound;
                    promptButtons = MessageBoxButton.OK;
                }
                if (
                    WelralinDialog.ShowMessage(promptText, Properties.Resources.titleOAS, promptButtons,
                        Properties.Resources.titleOAS) != MessageBoxResult.Yes)
                    return;

                await SearchDefault(extraWhereConditionsList);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Copies the selected view's columns into a new connected object, prefixing each name with
        /// "Dir." and carrying over the filter value and its metadata. For example, column TITLE
        /// becomes Dir.TITLE. With no selected view, the result has an empty column list and unset
        /// name and view.
        /// </summary>
        protected ConnectedObject BuildConnectedObjectFromQueryViewModelData()
        {
            ConnectedObject result = new ConnectedObject();
            result.Columns = new ObservableCollection<ConnectedObjectColumn>();
            if (QueryViewModel.SelectedConnectionView != null)
            {                
                foreach (ConnectedObjectColumn col in QueryViewModel.SelectedConnectionView.Columns)
                {
                    ConnectedObjectColumn connColumn = new ConnectedObjectColumn("Dir." + col.Name, col.Description);
                    connColumn.FilterValue = col.FilterValue;
                    connColumn.FilterValueMetadata = col.FilterValueMetadata;
                    result.Columns.Add(connColumn);
                }
                result.ObjectNameValue = QueryViewModel.SelectedConnectionView.ObjectNameValue;
                result.ViewName = QueryViewModel.SelectedConnectionView.ViewName;
            }
            return result;
        }

        /// <summary>
        /// Unsubscribes this instance from all messages and clears the shared flag, so the next
        /// instance constructed subscribes again.
        /// </summary>
        public override Task CleanUp()
        {
            MainWindowViewModel.MessengerInstance.Unregister(this);
            _isRegisteredForSearchAndCount = false;
            return base.CleanUp();
        }

        /// <summary>
        /// Opens the View rendition of a document. FromCurrentSynchronizationContext throws when no
        /// synchronization context exists, so this must run on the UI thread, and the scheduler is
        /// handed to OpenDocForView. Unlike OnViewPdf, this path does no log-on or file-size check.
        /// </summary>
        private async void OnOpenViewDocument(DocInfo document)
        {
            try
            {
                var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                var succeed = false;

                using (MainWindowViewModel.GetBusyContext())
                {
                    // The lambda writes succeed, which is read only after the await completes.
                    await Task.Factory.StartNew(() =>
                    {
                        succeed = _docsManager.OpenDocForView(DocumentType.View, document, uiScheduler);
                    });
                }
                // The window closes only when hosted in Office, keep-open is off and the open
                // succeeded.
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
        /// Same as OnOpenViewDocument, except that it logs on first and, when documents are not
        /// streamed, lets CheckFileSize cancel the open.
        /// </summary>
        private async void OnViewPdf(DocInfo document)
        {
            try
            {
                var dataAccess = new DataAccess();
                // Each command logs on again before acting, and a failed log-on ends the command
                // silently.
                if (!dataAccess.LogOn())
                    return;

                // A true result from CheckFileSize means the user declined, so nothing is opened.
                if (!Globals.AGlobal.Connection.UseDocumentsStreaming && CheckFileSize(document))
                    return;

                // Captured before the background call, while still on the UI thread.
                var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                var result = false;
                using (MainWindowViewModel.GetBusyContext())
                {

                    result = await Task.Run(() =>
                    {
                        // Runs on a thread-pool thread, with the UI scheduler passed along to
                        // OpenDocForView.
                        return _docsManager.OpenDocForView(DocumentType.View, document, uiScheduler);
                    });
                }
                if (OpenedFromOffice() && !KeepDialogOpen && result)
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
        /// Open Document for View
        /// </summary>
        private async void OnOpenDocumentForView(DocInfo document)
        {
            try
            {
                var dataAccess = new DataAccess();
                if (!dataAccess.LogOn())
                    return;

                // The check-out folder read from the registry must exist before the original file
                // can be opened; otherwise an error is shown.
                if (!Directory.Exists(WelralinRegistry.IFSCheckOutFolder(true)))
                {
                    ShowError(Properties.Resources.errorIfsFolderNotExists);
                    return;
                }

                if (!Globals.AGlobal.Connection.UseDocumentsStreaming && CheckFileSize(document))
                    return;

                // Applies only to Excel when the search window was shown via a dialog and
                // keep-open is on. The flag is cleared and the window is hidden and shown again,
                // so this runs once per such dialog.
                if (_applicationObject is JaltaRix.ApplicationAPI.ExcelApi && SearchDialog.UsingShowDialog && KeepDialogOpen)
                {
                    SearchDialog.UsingShowDialog = false;
                    SearchDialog.ActiveSearchWindow.Hide();
                    SearchDialog.ActiveSearchWindow.Show();
                }

                var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                var result = false;
                using (MainWindowViewModel.GetBusyContext())
                {
                    result = await Task.Run(() =>
                    {
                        // Opens the Original document type rather than the View rendition used by
                        // the other open commands.
                        return _docsManager.OpenDocForView(DocumentType.Original, document, uiScheduler);
                    });
                }
                if (OpenedFromOffice() && !KeepDialogOpen && result)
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
        /// Logs on, then sends the document number and revision through the messenger to request
        /// the revision history; nothing runs in the background here.
        /// </summary>
        private void OnShowRevisionsHistory(DocInfo document)
        {
            try
            {
                var dataAccess = new DataAccess();
                if (!dataAccess.LogOn())
                    return;
                string docNo = document.No;
                string docRev = document.Rev;

                MainWindowViewModel.MessengerInstance.Send(new ShowRevisionHistoryClickedMessage { DocumentNumber = docNo, DocumentRevision = docRev });
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Checks out the document after log-on and, when documents are not streamed, after the
        /// size check.
        /// </summary>
        private async void OnCheckOutDocument(DocInfo document)
        {
            try
            {
                var dataAccess = new DataAccess();
                if (!dataAccess.LogOn())
                    return;

                if (!Globals.AGlobal.Connection.UseDocumentsStreaming && CheckFileSize(document))
                    return;

                var result = false;

                if (_applicationObject is JaltaRix.ApplicationAPI.ExcelApi && SearchDialog.UsingShowDialog && KeepDialogOpen)
                {
                    SearchDialog.UsingShowDialog = false;
                    SearchDialog.ActiveSearchWindow.Hide();
                    SearchDialog.ActiveSearchWindow.Show();
                }

                using (MainWindowViewModel.GetBusyContext())
                {
                    // Because the scheduler comes from FromCurrentSynchronizationContext, this
                    // task runs on the UI thread rather than the thread pool, and the await
                    // resumes once CheckOutDocument returns.
                    result = await Task.Factory.StartNew(() =>
                    {
                        return _docsManager.CheckOutDocument(document);
                    },
                    CancellationToken.None,
                    TaskCreationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
                }
                if (OpenedFromOffice() && !KeepDialogOpen && result)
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
        /// Returns true when the open should be cancelled. It fetches the ORIGINAL file size,
        /// converts it to megabytes rounded to two places and compares that with a 40 MB limit. For
        /// example, 45,000,000 bytes gives 42.92 MB, so the user is asked, while 41,943,040 bytes
        /// gives exactly 40.00 and passes.
        /// </summary>
        public bool CheckFileSize(DocInfo document)
        {
            var size = new DataAccess().GetFileSize(document.Class, document.No, document.Sheet, document.Rev, "ORIGINAL");
            int maxFileSize = 40; //MB

            // A size of 0 together with a privileges error means the size could not be read, so
            // the user is warned and declining cancels. A size of 0 without that error counts as 0
            // MB and passes.
            if (size == 0 && Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage.Contains("You do not have privileges"))
            {
                if (WelralinDialog.ShowMessage(Properties.Resources.msgLargeFileSizeCheckFailed,
                            Properties.Resources.msgWarning, MessageBoxButton.YesNo, null, WelralinDialog.MessageBoxIcon.Warning) != MessageBoxResult.Yes)
                {
                    return true;
                }
            }

            else if (Math.Round((double)(size / 1024f / 1024f), 2) > maxFileSize)
            {
                // Above the limit the user must confirm, and any answer other than Yes cancels.
                if (WelralinDialog.ShowMessage(Properties.Resources.msgLargeFileSize,
                        Properties.Resources.msgWarning, MessageBoxButton.YesNo, null, WelralinDialog.MessageBoxIcon.Warning) != MessageBoxResult.Yes)
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
            // Reached when the user confirmed either warning.
            return false;
        }

        /// <summary>
        /// Undoes a check-out after log-on and confirmation, tracking progress in a notification.
        /// The notification is created before the try so the catch can lengthen its timeout, but it
        /// is shown only after the user confirms.
        /// </summary>
        private async void OnUndoCheckOutCommand(DocInfo document)
        {
            var notification = new Notification(WelveVia.UI.Properties.Resources.hdrUndoCheckout,
               WelveVia.UI.Properties.Resources.hdrStarted);
            try
            {
                DataAccess dataAccess = new DataAccess();
                if (!dataAccess.LogOn())
                    return;

                if (WelralinDialog.ShowMessage(WelveVia.UI.Properties.Resources.questionUndoCheckout, Properties.Resources.titleMessageDialog, MessageBoxButton.OKCancel) ==
               MessageBoxResult.OK)
                {
                    // The Running state is set before showing, so the notification opens already
                    // in progress.
                    notification.ProgressInfo.State = NotificationProgressState.Running;
                    notification.Show();
                    OperationResult result;
                    using (MainWindowViewModel.GetBusyContext())
                    {
                        // Runs on the UI thread scheduler like check-out. Extended properties are
                        // refreshed only after a successful undo.
                        result = await Task.Factory.StartNew(() =>
                        {
                            var operationResult = _docsManager.UndoCheckOutDocument(document);
                            if (operationResult.Succeed)
                                _docsManager.UpdateExtendedProperties(document);
                            return operationResult;
                        },
                               CancellationToken.None,
                               TaskCreationOptions.None,
                               TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    if (result.Succeed)
                    {
                        notification.SetCompleted(NotificationProgressState.Ok, WelveVia.UI.Properties.Resources.hdrDone);
                    }
                    else
                    {
                        // A null or empty error message becomes an empty string for both the
                        // notification and the dialog.
                        notification.SetCompleted(NotificationProgressState.Failed, string.IsNullOrEmpty(result.ErrorMessage) ? "" : result.ErrorMessage);
                        WelralinDialog.ShowMessage(string.IsNullOrEmpty(result.ErrorMessage) ? "" : result.ErrorMessage,
                            WelveVia.UI.Properties.Resources.errorUndoCheckout);
                    }
                    // Success and failure both get timeout 3000, while an exception sets 8000
                    // instead.
                    notification.Timeout = 3000;
                }
            }
            catch (Exception ex)
            {
                notification.Timeout = 8000;
                ShowError(ex.Message);
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Checks in the existing document after confirmation. Unlike undo, the manager call runs
        /// on a thread-pool thread through Task.Run, and the notification exists only inside the
        /// confirmed branch, so an exception does not touch it.
        /// </summary>
        private async void OnCheckInExisting(DocInfo document)
        {
            try
            {
                DataAccess dataAccess = new DataAccess();
                if (!dataAccess.LogOn())
                    return;
                if (WelralinDialog.ShowMessage(WelveVia.UI.Properties.Resources.questionCheckinExisting, Properties.Resources.titleMessageDialog, MessageBoxButton.OKCancel) ==
                MessageBoxResult.OK)
                {
                    var notification = new Notification(WelveVia.UI.Properties.Resources.hdrCheckinExisting,
                        WelveVia.UI.Properties.Resources.hdrStarted);
                    notification.ProgressInfo.State = NotificationProgressState.Running;
                    notification.Show();
                    OperationResult result;
                    using (MainWindowViewModel.GetBusyContext())
                    {
                        result = await Task.Run(() =>
                        {
                            // Extended properties are refreshed only when the check-in succeeded.
                            var operationResult = _docsManager.CheckInExisting(document);
                            if (operationResult.Succeed)
                                _docsManager.UpdateExtendedProperties(document);
                            return operationResult;
                        });
                    }
                    if (!result.Succeed)
                    {
                        notification.SetCompleted(NotificationProgressState.Failed, string.IsNullOrEmpty(result.ErrorMessage) ? "" : result.ErrorMessage);
                        WelralinDialog.ShowMessage(string.IsNullOrEmpty(result.ErrorMessage) ? "" : result.ErrorMessage,
                            WelveVia.UI.Properties.Resources.errorCheckinExisting);
                    }
                    else
                    {
                        notification.SetCompleted(NotificationProgressState.Ok, WelveVia.UI.Properties.Resources.hdrDone);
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
        /// Logs on and opens the connected-object dialog for the document synchronously on the
        /// calling thread.
        /// </summary>
        private void OnShowConnectedObjectDialog(DocInfo document)
        {
            try
            {
                var dataAccess = new DataAccess();
                if (!dataAccess.LogOn())
                    return;
                _docsManager.ShowConnectedObjectDialog(document);
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
            }
        }
        /// <summary>
        /// Opens the document's web page synchronously inside the busy context, with the same Excel
        /// window handling as the open commands. The window closes when hosted in Office and
        /// keep-open is off, without any success check.
        /// </summary>
        private void OnOpenInWebDocumentInfo(DocInfo document)
        {
            try
            {
                var dataAccess = new DataAccess();
                if (!dataAccess.LogOn())
                    return;

                if (_applicationObject is JaltaRix.ApplicationAPI.ExcelApi && SearchDialog.UsingShowDialog && KeepDialogOpen)
                {
                    SearchDialog.UsingShowDialog = false;
                    SearchDialog.ActiveSearchWindow.Hide();
                    SearchDialog.ActiveSearchWindow.Show();
                }

                using (MainWindowViewModel.GetBusyContext())
                {
                    _docsManager.OpenDocInWeb(document);
                }

                if (OpenedFromOffice() && !KeepDialogOpen)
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
        /// Hands the chosen document back to whoever opened the dialog; it does nothing outside
        /// selecting mode or for a null document.
        /// </summary>
        private async void OnSelectDocument(DocInfo document)
        {
            try
            {
                if (!IsSelectingMode)
                    return;

                if (document == null)
                    return;


                // In object selection, the document becomes a data row whose OBJKEY is stored on
                // the selected connection view. The key reference is then resolved, the search
                // panel is shown again and the row is broadcast.
                if (SelectAsObject)
                {
                    // This changes the query tab's selected view object itself.
                    ConnectedObject documentObject = QueryViewModel.SelectedConnectionView;
                    System.Data.DataRow row = CreateRow(document);
                    documentObject.SelectedRowObjKey = row["OBJKEY"].ToString();

                    await ConnObjServiceAsync.SetKeyRefFromObjIdForAsync(documentObject,
                        documentObject.SelectedRowObjId);
                    MainWindowViewModel.DisplaySearchPanel();
                    MainWindowViewModel.MessengerInstance.Send(new ConnectedObjectWasSelectedMessage(documentObject, row));
                }
                else
                {
                    // In document selection, the document is sent together with all revisions for
                    // its number, fetched while the busy context is open.
                    var selectedDocumentArgs = new SelectedDocumentResult
                    {
                        SelectedDocumentInfo = document,
                    };

                    using (MainWindowViewModel.GetBusyContext())
                    {
                        if (IsSelectingMode)
                        {

                            var revisioninfo =
                                await Task<IList<DocInfoRevision>>.Factory.StartNew(() =>
                                {
                                    return _docsManager.GetDocumentRevisions(selectedDocumentArgs.SelectedDocumentInfo.No);
                                });
                            selectedDocumentArgs.DocumentRevisions = revisioninfo;
                        }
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
        /// Stops page loading while the sort runs, then turns loading back on only when no filter
        /// text is set, the same rule FilterText applies.
        /// </summary>
        private async void OnSortCommand(string byProp)
        {
            try
            {
                SearchResults.CanLoad = false;
                await SearchResults.SortAsync(byProp);
                SearchResults.CanLoad = string.IsNullOrEmpty(FilterText);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// A non-null global application API is read here as hosting inside Office; every
        /// close-after-action check depends on this.
        /// </summary>
        private bool OpenedFromOffice()
        {
            return Globals.Instance.ApplicationApi != null;
        }

        /// <summary>
        /// Returns to the query panel, clearing the result flag, selection and preview; the
        /// previous SearchResults stay assigned.
        /// </summary>
        private void BackAction()
        {
            HasResults = false;
            SelectedResult = null;
            IsDisplayingPreview = false;
            MainWindowViewModel.DisplaySearchPanel();
        }

        /// <summary>
        /// Wraps the document in a row of a new single-row table with 13 string columns. Only seven
        /// columns are filled and the rest hold DBNull.Value. OnSelectDocument reads OBJKEY from
        /// this row.
        /// </summary>
        private System.Data.DataRow CreateRow(DocInfo document)
        {
            System.Data.DataTable table = new System.Data.DataTable("DocumentTable")
            {
                Columns =
                {
                    {"DOC_CLASS", typeof (string)},
                    {"DOC_NO", typeof (string)},
                    {"DOC_SHEET", typeof (string)},
                    {"DOC_REV", typeof (string)},
                    {"TITLE", typeof (string)},
                    {"ALTERNATIVE_DOCUMENT_NUMBER", typeof (string)},
                    { "REV_NO", typeof (string) },
                    { "DOC_REV_TEXT", typeof (string) },
                    { "INFO", typeof (string) },
                    { "USER_CREATED", typeof (string)},
                    { "CORRESPONDENT", typeof (string)},
                    { "STATE", typeof (string) },
                    { "OBJKEY", typeof (string) },
                }
            };

            var newRow = table.NewRow();
            newRow["DOC_CLASS"] = document.Class;
            newRow["DOC_NO"] = document.No;
            newRow["DOC_SHEET"] = document.Sheet;
            newRow["DOC_REV"] = document.Rev;
            newRow["TITLE"] = document.Title;
            newRow["REV_NO"] = document.NoRev;
            newRow["OBJKEY"] = document.ObjKey;
            // Adding the row attaches it to its table before it is returned.
            table.Rows.Add(newRow);
            return newRow;
        }

        /// <summary>
        /// Reads stored widths for the seven result columns, where 0 means unset and selects the
        /// default. For example, a stored Item2 of 0 gives 230, while a stored 250 stays 250.
        /// </summary>
        private void SetSearchWindowResultColumnWidth()
        {

            Col1Width = _globals.SearchWindowResultCol.Item1 != 0 ? _globals.SearchWindowResultCol.Item1 : 110;
            Col2Width = _globals.SearchWindowResultCol.Item2 != 0 ? _globals.SearchWindowResultCol.Item2 : 230;
            Col3Width = _globals.SearchWindowResultCol.Item3 != 0 ? _globals.SearchWindowResultCol.Item3 : 160;
            Col4Width = _globals.SearchWindowResultCol.Item4 != 0 ? _globals.SearchWindowResultCol.Item4 : 110;
            Col5Width = _globals.SearchWindowResultCol.Item5 != 0 ? _globals.SearchWindowResultCol.Item5 : 120;
            Col6Width = _globals.SearchWindowResultCol.Item6 != 0 ? _globals.SearchWindowResultCol.Item6 : 120;
            Col7Width = _globals.SearchWindowResultCol.Item7 != 0 ? _globals.SearchWindowResultCol.Item7 : 300;

        }


    }
}
