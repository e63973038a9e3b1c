/*
 * Drives the query tab of the object-connection window: it picks the object view to search, loads
 * its columns and saved queries, and turns them into a query for the results panel. The
 * constructor subscribes to the main window's messenger, so a LogOnMessage triggers
 * SetConnectedObjectsAsync. That fills ConnectedObjectsList and sets SelectedConnectionView, which
 * calls LoadInformationAbout to fetch columns and saved queries. Choosing a saved query runs
 * PopulateColumnsFromSavedQuery, which pulls out its where clause and any &-variables. Search and
 * ButtonCountClick then ask for variable values, compose the SQL, store it in the shared
 * ConnObjServiceAsync.Query and post messages that the main window acts on. CleanUp saves the
 * filter settings and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using Welralin.Fnd.DataAccess.SavedQueryManager;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Logging;
using WelveVia.Library;
using WelveVia.Library.ConnectedObjectsServices;
using WelveVia.Library.ConnectedObjectsServices.Entites;
using WelveVia.Library.Entities;
using WelveVia.UI.SearchDialogLogic.Messages;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using WelveVia.UI.Views.Results;
using static JaltaRix.Globals;
using Newtonsoft.Json.Utilities;
using WelveVia.UI.Helpers;
using System.Text.RegularExpressions;

namespace WelveVia.UI.Views.Query
{
    /// <summary>
    /// View model behind the query tab; it talks to the main window only through
    /// _mainWindowViewModel and its MessengerInstance.
    /// </summary>
    public class QueryViewModel : SearchDialogBaseViewModel
    {
        /// <summary>
        /// When true, every completed LoadInformationAbout ends by calling Search, so a preset
        /// target can run its search with no click; nothing shown resets it.
        /// </summary>
        private bool _executeSearch;
        private readonly ObjectConnectionWindowViewModel _mainWindowViewModel;
        private ObservableCollection<ConnectedObject> _connectionViews;
        private bool _filterCompany;
        private bool _filterContract;
        /// <summary>
        /// Predefined query text; when set, Search sends the composed SQL as a
        /// SearchQueryWasSetMessage instead of opening results, and it is always passed to
        /// ComposeSelectQuery.
        /// </summary>
        private string _builtinQuery;
        private bool _genericMode;
        private bool _matchCase;
        /// <summary>
        /// Set by the FilterCompany and FilterContract setters; CleanUp writes the registry only
        /// when it is true.
        /// </summary>
        private bool _saveSettings;
        /// <summary>
        /// Every saved query fetched for the current object; the SavedQueries property returns a
        /// filtered copy built from it.
        /// </summary>
        private ObservableCollection<SavedQuery> _savedQueries;
        private ConnectedObject _targetConnectionObject;
        private ConnectedObject _selectedConnectionView;
        private SavedQuery _selectedSavedQuery;
        private TreeFolderDefinition _treeFolder;
        private string _savedQueryCustomWhereExpression;
        private string _whereExpressionForegroundBrush;
        private bool _searchEnabled;
        private string _savedQueryCustomWhereExpressionReplaced;
        private string _savedQueryCustomOrderByExpression;
        private bool _savedQueryHasCustomExpression;
        private string _savedQueryNote;
        private bool _savedQueryHasNote;
        private bool _isDefaultBtn;
        /// <summary>
        /// Filled by LoadConnectableObjects only when the connection version is not FND; otherwise
        /// it stays empty and the TreeFolder setter leaves _folderFilter empty.
        /// </summary>
        private string _excludeFilter = string.Empty;
        /// <summary>
        /// Folder condition built by the TreeFolder setter and passed to both the count and the
        /// select composition.
        /// </summary>
        private string _folderFilter = string.Empty;
        /// <summary>
        /// Colour string for a where expression that can run; the constructor replaces it with the
        /// InputTextDisabled resource when one exists.
        /// </summary>
        private string _inputTextDisabled = "#919191";
        /// <summary>
        /// Variables found in the current saved query's where clause; a non-empty list makes Search
        /// and ButtonCountClick show the variables dialog first.
        /// </summary>
        private ObservableCollection<QueryVariable> _queryVariables = new ObservableCollection<QueryVariable>();

        public QueryViewModel()
        {
        }

        public QueryViewModel(ObjectConnectionWindowViewModel mainWindowViewModel, ConnectedObject targetConnectionObject = null, string builtinQuery = null, bool executeSearch = false)
        {
            // Store the flag before the LogOnMessage handler is registered, because the load that
            // handler starts reads it.
            _executeSearch = executeSearch;
            _mainWindowViewModel = mainWindowViewModel;
            _mainWindowViewModel.MessengerInstance.Register<LogOnMessage>(this, message =>
            {
                // Each log-on reloads the connectable objects through the UI scheduler.
                SetConnectedObjectsAsync();
            });
            _savedQueries = new ObservableCollection<SavedQuery>();
            _targetConnectionObject = targetConnectionObject;
            IsDefaultBtn = true;
            IsDropDownOpen = false;
            var filterCompany = WelralinRegistry.ReadCurrentUser("Configuration", "FilterByCompany", string.Empty);
            // A missing or empty registry value counts as true, so both filters start on until the
            // user turns them off. These assignments go through the setters, so _saveSettings is
            // already true after construction and CleanUp writes both values back.
            FilterCompany  = string.IsNullOrEmpty(filterCompany) || WelralinString.StrToBoolT(filterCompany);
            var filterContract = WelralinRegistry.ReadCurrentUser("Configuration", "FilterBySite", string.Empty);
            FilterContract = string.IsNullOrEmpty(filterContract) || WelralinString.StrToBoolT(filterContract);
            this.ConnectedObjectsList = new ObservableCollection<ConnectedObject>();
            _builtinQuery = builtinQuery;
            _mainWindowViewModel.MessengerInstance.Register<SelectedTabWasChangedMessage>(this, message =>
            {
                // Resizes the window to fit the target's columns only when this tab is the one
                // selected and the target is in find-document mode.
                if (message.SelectedTab == this.TabPageBoundedToThisViewModel && _targetConnectionObject != null && _targetConnectionObject.MatchesToFindDocumentMode())
                {
                    _mainWindowViewModel.SetWindowHeight(_targetConnectionObject.Columns.Count);
                }
            });

            // Falls back to the same literal used as the field's initial value when the resource
            // is not found.
            var inputDisabledOAS = Application.Current.TryFindResource("InputTextDisabled") ?? "#919191";
            _inputTextDisabled = inputDisabledOAS.ToString();
            WhereExpressionForegroundBrush = _inputTextDisabled;
            SearchEnabled = true;
        }

        public void GetConnectableObjects()
        {
            // With no target view name the tab is in generic mode and lists every connectable
            // object; with one it shows only that target and selects it, which starts the
            // information load through the SelectedConnectionView setter.
            if (string.IsNullOrEmpty(_targetConnectionObject?.ViewName))
            {
                this.GenericMode = true;
                this.LoadConnectableObjects();
            }
            else
            {
                this.ConnectedObjectsList.Add(this._targetConnectionObject);
                this.SelectedConnectionView = _targetConnectionObject;
            }
        }

        public Task SetConnectedObjectsAsync()
        {
            try
            {
                // Runs GetConnectableObjects on the UI thread so the observable collections are
                // changed there.
                return Task.Factory.StartNew(GetConnectableObjects, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch
            {
                // TaskScheduler.FromCurrentSynchronizationContext throws when the calling thread
                // has no synchronization context, for example in tests, so the work moves to the
                // thread pool instead.
                return Task.Factory.StartNew(GetConnectableObjects, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            }
        }

        public async Task<TotalResultCount> Count(ConnectedObject connectedObject = null)
        {
            // The busy context is disposed only after the await finishes, so the window stays busy
            // for the whole count.
            using (this._mainWindowViewModel.GetBusyContext())
            {
                // The company and contract filters count only when EquipmentObjectVisibility is
                // Visible, which means the tree folder's view is EQUIPMENT_OBJECT; if no object is
                // passed, the selected view is counted.
                return await ConnObjServiceAsync.GetResultCountAsync(SelectedSavedQuery, connectedObject ?? SelectedConnectionView, _folderFilter, MatchCase, FilterCompany && EquipmentObjectVisibility == Visibility.Visible, FilterContract && EquipmentObjectVisibility == Visibility.Visible);
            }
        }

        public bool GenericMode
        {
            get { return _genericMode; }
            set
            {
                _genericMode = value;
                RaisePropertyChanged(() => this.GenericMode);
            }
        }

        public ObservableCollection<ConnectedObject> ConnectedObjectsList
        {
            get { return _connectionViews; }
            set
            {
                _connectionViews = value;
                RaisePropertyChanged(() => this.ConnectedObjectsList);
            }
        }

        public ConnectedObject SelectedConnectionView
        {
            get { return _selectedConnectionView; }
            set
            {
                _selectedConnectionView = value;
                // Clearing the selection stores null and returns without raising change
                // notifications or touching the main window.
                if (_selectedConnectionView == null)
                {
                    return;
                }

                _mainWindowViewModel.Subtitle = _selectedConnectionView.ObjectNameDescription;
                // Document revisions leave SelectedObject empty; the description is compared in
                // lower case, so any casing of "Document Revision" matches.
                _mainWindowViewModel.SelectedObject = _selectedConnectionView.ObjectNameDescription.ToLower() != "document revision"
                    ? _selectedConnectionView.ObjectNameDescription
                    : string.Empty;
                // Setting TreeFolder also rebuilds _folderFilter, so the folder filter always
                // follows the selected view.
                this.TreeFolder = ConnObjServiceAsync.TreeDefinition.FirstOrDefault(t => t.ViewName == _selectedConnectionView.ViewName);

                // While the dropdown is open the load is deferred, so stepping through the list
                // does not start a server call per item; LoadInformation loads the current
                // selection later.
                if (!IsDropDownOpen)
                {
                    LoadInformationAbout(_selectedConnectionView);
                }
            }
        }

        /// <summary>
        /// Reloads columns and saved queries for the current selection; does nothing when there is
        /// none.
        /// </summary>
        public async void LoadInformation()
        {
            if (_selectedConnectionView != null)
            {
                this.LoadInformationAbout(_selectedConnectionView);
            }
        }

        public ObservableCollection<SavedQuery> SavedQueries
        {
            get
            {
                // Issue views and objects without an ObjectNameValue return null, which also makes
                // SavedQueriesEnabled false.
                if (SelectedConnectionView == null || SelectedConnectionView.BaseViewName == "DOC_ISSUE")
                {
                    return null;
                }

                if (SelectedConnectionView == null || string.IsNullOrEmpty(SelectedConnectionView.ObjectNameValue))
                {
                    return null;
                }

                // Matches on Entity first and falls back to TargetTableName only when Entity gives
                // nothing, so the two lists are never mixed.
                var result = _savedQueries.Where(x => x.Entity == SelectedConnectionView.BaseViewName).ToList();
                if (result.Count == 0)
                {
                    result = _savedQueries.Where(x => x.TargetTableName == SelectedConnectionView.BaseViewName).ToList();
                }
                if (result.Count > 0)
                {
                    // A blank SavedQuery is put at the top as the "no saved query" choice; for
                    // example two matches give a list of three.
                    result.Insert(0, new SavedQuery());
                }

                // A new collection is built on every read, so changes made to the returned list
                // are not kept.
                return  new ObservableCollection<SavedQuery>(result);
            }
        }

        public bool SavedQueriesEnabled => SavedQueries != null && SavedQueries.Count > 0;

        public SavedQuery SelectedSavedQuery
        {
            get
            {
                return _selectedSavedQuery;
            }
            set
            {
                // Resets the hash-tag error state from PopulateColumnsFromSavedQuery before the
                // new query is applied.
                WhereExpressionForegroundBrush = _inputTextDisabled;
                SearchEnabled = true;
                SavedQueryHasCustomExpression = false;
                _selectedSavedQuery = value;
                // Variables from the previous query are dropped first;
                // PopulateColumnsFromSavedQuery finds them again for the new one.
                _queryVariables.Clear();
                RaisePropertyChanged(()=>this.SelectedSavedQuery);

                if (value != null)
                {
                    // Must run before the loop below, because it sets every column back to
                    // editable.
                    PopulateColumnsFromSavedQuery(value);
                }
                
                if (SelectedConnectionView?.Columns != null)
                {
                    foreach (ConnectedObjectColumn column in SelectedConnectionView.Columns)
                    {
                        // Columns are read-only only when the selected query has a Name; a null
                        // selection leaves them editable.
                        column.IsReadOnly = _selectedSavedQuery?.Name != null;
                    }
                }
            }
        }

        public static List<string> Filters => ConnectedObjectColumn.Filters;

        public TreeFolderDefinition TreeFolder {
            get { return _treeFolder; }
            set
            {
                this._treeFolder = value;
                // The folder filter is the folder's FilterDescription with the exclude filter put
                // into its {0} slot, and is empty unless both are non-empty; for example "A {0}"
                // with exclude "B" gives "A B".
                this._folderFilter = this._treeFolder != null && !string.IsNullOrEmpty(this._treeFolder.FilterDescription) &&
                                     !string.IsNullOrEmpty(this._excludeFilter)
                    ? string.Format(this._treeFolder.FilterDescription, this._excludeFilter)
                    : string.Empty;

                // Raised here because EquipmentObjectVisibility is computed from TreeFolder.
                RaisePropertyChanged(() => this.EquipmentObjectVisibility);
            }
        }
        
        public bool MatchCase
        {
            get { return _matchCase; }
            set {
                _matchCase = value;
                RaisePropertyChanged(() => this.MatchCase);
            }
        }

        /// <summary>
        /// Visible only when the tree folder's view is EQUIPMENT_OBJECT; this also decides whether
        /// the company and contract filters are applied.
        /// </summary>
        public Visibility EquipmentObjectVisibility
        {
            get
            {
                if (TreeFolder == null || TreeFolder.ViewName != "EQUIPMENT_OBJECT")
                {
                    return Visibility.Collapsed;
                }
                
                return Visibility.Visible;
            }
        }

        public bool FilterCompany
        {
            get { return _filterCompany; }
            set
            {
                _filterCompany = value;
                this._saveSettings = true;
                RaisePropertyChanged(()=>this.FilterCompany);
            }
        }

        public bool FilterContract
        {
            get { return _filterContract; }
            set
            {
                _filterContract = value;
                this._saveSettings = true;
                RaisePropertyChanged(()=> this.FilterContract);
            }
        }

        public string SavedQueryCustomWhereExpression 
        {
            get 
            { 
                return _savedQueryCustomWhereExpression;
            }
            set 
            { 
                _savedQueryCustomWhereExpression = value; 
                RaisePropertyChanged(()=>this.SavedQueryCustomWhereExpression); 
            }
        }

        public string WhereExpressionForegroundBrush
        {
            get {return _whereExpressionForegroundBrush; }
            set
            {
                // Skips the change notification when the colour is unchanged.
                if (_whereExpressionForegroundBrush == value)
                {
                    return;
                }
                _whereExpressionForegroundBrush = value;
                RaisePropertyChanged(()=>this.WhereExpressionForegroundBrush);
            }
        }

        public bool SearchEnabled
        {
            get {return _searchEnabled; }
            set { _searchEnabled = value; RaisePropertyChanged(()=>this.SearchEnabled);}
        }

        public string SavedQueryCustomWhereExpressionReplaced 
        {
            get 
            { 
                return _savedQueryCustomWhereExpressionReplaced; 
            }
            set 
            { 
                _savedQueryCustomWhereExpressionReplaced = value; 
                RaisePropertyChanged(()=>this.SavedQueryCustomWhereExpressionReplaced); 
            }
        }
        public string SavedQueryCustomOrderByExpression 
        {
            get 
            { 
                return _savedQueryCustomOrderByExpression; 
            }
            set 
            { 
                _savedQueryCustomOrderByExpression = value; 
                RaisePropertyChanged(()=>this.SavedQueryCustomOrderByExpression); 
            }
        }

        public bool SavedQueryHasCustomExpression 
        {
            get { return _savedQueryHasCustomExpression; }
            set
            {
                _savedQueryHasCustomExpression = value;
                RaisePropertyChanged(() => this.SavedQueryHasCustomExpression);
            }
        }
        
        public string SavedQueryNote 
        {
            get { return _savedQueryNote; }
            set
            {
                _savedQueryNote = value;
                RaisePropertyChanged(()=>this.SavedQueryNote);
            }
        }

        public bool SavedQueryHasNote 
        {
            get { return _savedQueryHasNote; }
            set
            {
                _savedQueryHasNote = value;
                RaisePropertyChanged(()=>this.SavedQueryHasNote);
            }
        }

        public bool IsDefaultBtn
        {
            get{return _isDefaultBtn; }
            set{_isDefaultBtn = value; RaisePropertyChanged(()=>this.IsDefaultBtn);}
        }

        /// <summary>
        /// Plain auto-property with no notification; the SelectedConnectionView setter reads it to
        /// defer loading.
        /// </summary>
        public bool IsDropDownOpen { get; set; }

        private ICommand _buttonSearchCommand;
        public ICommand ButtonSearchCommand
        {
            get
            {
                // Created on first use and cached; it can run only while a connection view is
                // selected.
                return _buttonSearchCommand ?? (_buttonSearchCommand =
                           new RelayCommand(ButtonSearchClick,
                               delegate
                               {
                                   return SelectedConnectionView != null;
                               }));
            }
        }

        private ICommand _buttonCountCommand;
        public ICommand ButtonCountCommand
        {
            get
            {
                return _buttonCountCommand ?? (_buttonCountCommand =
                           new RelayCommand(ButtonCountClick,
                               delegate
                               {
                                   return SelectedConnectionView != null;
                               }));
            }
        }

        private ICommand _buttonClearCommand;
        public ICommand ButtonClearCommand
        {
            get
            {
                return _buttonClearCommand ?? (_buttonClearCommand =
                           new RelayCommand(ButtonClearClick,
                               delegate
                               {
                                   return SelectedConnectionView != null;
                               }));
            }
        }
        private ICommand _buttonCancelCommand;
        public ICommand ButtonCancelCommand
        {
            get
            {
                // Cancel can always run; it only asks the main window to close.
                return _buttonCancelCommand ?? (_buttonCancelCommand = new RelayCommand(ButtonCancelClick));
            }
        }

        private async void LoadConnectableObjects()
        {
            try
            {
                using (_mainWindowViewModel.GetBusyContext())
                {
                    // The busy indicator lasts until the list is loaded; a null list leaves the
                    // current items unchanged.
                    IList<ConnectedObject> list = await ConnectedObjectsAsyncService.GetAllConnectableObjectsListAsync();
                    if (list != null)
                    {
                        if (AGlobal.Connection.IFSVersion != ADDOIFSVersion.FND)
                        {
                            // The exclude filter is read before TreeFolder is next set, because
                            // that setter combines it into _folderFilter.
                            _excludeFilter = JaltaRix.Globals.ReadExcludeFilter();
                        }
                        ConnectedObjectsList.Clear();
                        ConnectedObjectsList.AddRange(list);
                    }
                }
            }
            catch(Exception e)
            {
                // Load failures are logged with their stack trace and shown to the user as the
                // message text only.
                WelralinDebug.Instance.WriteLine($"{e.Message} \n {e.StackTrace}", WELRALINTraceStatus.ERROR);
                this.ShowError($"{e.Message}");
            }
        }


        private async void LoadInformationAbout(ConnectedObject connectedObject)
        {
            try
            {
                using (_mainWindowViewModel.GetBusyContext())
                {
                    // A null result ends the load silently, with no notifications and no search.
                    ConnectedObjectInformation connectedObjectResult = await ConnObjServiceAsync.GetInformationAboutAsync(connectedObject);
                    if (connectedObjectResult == null)
                    {
                        return;
                    }
                    // The fetched details are copied onto the passed object itself, so the same
                    // instance held in ConnectedObjectsList gains the columns, keys and view
                    // names.
                    connectedObject.Columns.Clear();
                    connectedObject.Columns.AddRange(connectedObjectResult.Columns);
                    connectedObject.KeyNames = connectedObjectResult.KeyNames;
                    if (!string.IsNullOrEmpty(connectedObjectResult?.MruObjIds))
                    {
                        connectedObject.SetMostRecentlyUsed(connectedObjectResult.MruObjIds);
                    }
                    connectedObject.ViewName = connectedObjectResult.ViewName;

                    connectedObject.BaseViewName = connectedObjectResult.BaseViewName;
                    connectedObject.MruColumns = connectedObjectResult.MruColumns;
                    connectedObject.MruViewName = connectedObjectResult.MruViewName;

                    // Saved queries are fetched only when the connection has a profile id;
                    // otherwise the earlier list is kept.
                    if (!string.IsNullOrEmpty(AGlobal._gConnection.ProfileID))
                    {
                        List<SavedQuery> result = await ConnObjServiceAsync.GetSavedQueriesListAsync(connectedObject.ObjectNameValue, connectedObject.BaseViewName);
                        if (result != null)
                        {
                            _savedQueries = new ObservableCollection<SavedQuery>(result);
                            RaisePropertyChanged(() => SavedQueries);
                        }
                    }

                    if (connectedObject.Columns == null || connectedObject.Columns.Count == 0)
                    {
                        WelralinDebug.Instance.WriteLine(Properties.Resources.errorNoFieldsAvailable + " " + connectedObject.ObjectNameDescription, WELRALINTraceStatus.ERROR);
                    }

                    // The notifications and messages come after every field is copied, so
                    // listeners see the complete object.
                    RaisePropertyChanged(() => this.SelectedConnectionView);
                    RaisePropertyChanged(()=>SavedQueries);
                    RaisePropertyChanged(()=>SavedQueriesEnabled);
                    _mainWindowViewModel.OnSelectedConnectionViewChanged(SelectedConnectionView, this);
                    _mainWindowViewModel.MessengerInstance.Send(new ConnectedObjectWasInitializedMessage(SelectedConnectionView));
                    
                    // Runs the search automatically when the view model was created with
                    // executeSearch.
                    if(_executeSearch)
                    {
                        this.Search();
                    }
                }
            }
            catch(Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.Message + " \n " + e.StackTrace,WELRALINTraceStatus.ERROR);

                // An insufficient-privileges database error is replaced by a localized message;
                // any other error shows its own text.
                this.ShowError(e.Message.Contains("ORA-01031: insufficient privileges") ? Properties.Resources.msgInsufficientPrivileges : e.Message);
            }
        }

        public override Task CleanUp()
        {
            if (_saveSettings)
            {
                WelralinRegistry.WriteCurrentUser("Configuration", "FilterByCompany", WelralinString.BoolToString(FilterCompany));
                WelralinRegistry.WriteCurrentUser("Configuration", "FilterBySite", WelralinString.BoolToString(FilterContract));
            }
            // Clearing the shared query means the repeat-query check in Search cannot match a
            // query from before this cleanup.
            ConnObjServiceAsync.Query = null;
            // Removes every messenger subscription this instance registered in the constructor.
            _mainWindowViewModel.MessengerInstance.Unregister(this);
            return Task.FromResult(0);
        }

        private bool ShowVariablesDialog()
        {
            // The dialog edits the _queryVariables instances directly, so their values are read
            // back after it closes.
            var varWnd = new AddVariablesWindow(new AddVariablesViewModel(_queryVariables));
            Window window = null;
            if (Application.Current != null)
            {
                // The active window becomes the owner so the dialog is centred on it; without one
                // it opens at screen centre.
                window = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            }
            if (window != null)
            {
                varWnd.Owner = window;
                varWnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                varWnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            bool? result = varWnd.ShowDialog();
            string query = SavedQueryCustomWhereExpression;
            // A cancelled dialog or any variable left empty aborts with false, and the saved query
            // is not changed.
            if (_queryVariables.Any(p => string.IsNullOrEmpty(p.VarValue)) || result == false)
            {
                return false;
            }
            foreach (QueryVariable param in _queryVariables)
            {
                // Each "&Name" token is replaced by its value; for example "X = &P" with P set to
                // 5 becomes "X = 5".
                query = query.Replace($"&{param.VarName}", param.VarValue);
            }

            // The resolved SQL is written back onto the selected saved query, where later query
            // composition can read it.
            SelectedSavedQuery.GeneratedWhereSql = query;
            if (SelectedConnectionView.MatchesToFindDocumentMode())
            {
                // In find-document mode the "Dir." prefixes added by AddSqlPrefix are removed from
                // the text that is displayed.
                SavedQueryCustomWhereExpressionReplaced = query.Replace("Dir.", string.Empty);
            }
            else
            {
                SavedQueryCustomWhereExpressionReplaced = query;
            }

            return true;
        }

        private  void ButtonSearchClick()
        {
            Search();
        }

        private void Search()
        {
            // Set to true below for folder-based tree views.
            var foldersView = false;
            // Stays false here; ButtonCountClick passes true instead.
            var removeQuotesFromInput = false;

            if (_queryVariables.Count > 0)
            {
                // Variables must be filled in first; if the dialog is cancelled or incomplete,
                // nothing is searched.
                if (ShowVariablesDialog())
                {
                    _mainWindowViewModel.MessengerInstance.Send(new SearchClickedOnQueryTabSavedSearchMessage(SelectedSavedQuery));
                }
                else
                {
                    return;
                }

                // In find-document mode the saved-search message is the whole search, so no select
                // query is composed.
                if (SelectedConnectionView.MatchesToFindDocumentMode())
                {
                    return;
                }
            }

            // Without a built-in query, find-document mode skips composition and goes straight to
            // the final message.
            if (!string.IsNullOrEmpty(_builtinQuery) || !SelectedConnectionView.MatchesToFindDocumentMode())
            {
                if (TreeFolder != null)
                {
                        // Equipment-object and document-folder trees are searched as folder views.
                        if (TreeFolder.ViewName == "EQUIPMENT_OBJECT" || TreeFolder.ViewName == "DOC_FOLDER")
                        {
                            foldersView = true;
                        }
                }

                var query = ConnObjServiceAsync.ComposeSelectQuery(SelectedSavedQuery, SelectedConnectionView, MatchCase, 
                    this.FilterCompany && EquipmentObjectVisibility == Visibility.Visible, 
                    this.FilterContract && EquipmentObjectVisibility == Visibility.Visible,
                    _folderFilter, TreeFolder, foldersView, _builtinQuery, true, removeQuotesFromInput);

                // An empty composed query stops the search with no message.
                if (string.IsNullOrEmpty(query))
                {
                    return;
                }
                
                if (!string.IsNullOrEmpty(_builtinQuery))
                {
                    _mainWindowViewModel.MessengerInstance.Send(new SearchQueryWasSetMessage(query));
                    return;
                }
                else
                {
                    // When the same query already has results, the user may show those again
                    // instead of searching once more.
                    if (ConnObjServiceAsync.Query != null && ConnObjServiceAsync.Query.Equals(query) && !ResultsViewModel.IsResultNull)
                    {                        
                        if (WelralinDialog.ShowMessage(Properties.Resources.questionDisplayPreviousResults, Properties.Resources.titleOAS, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            _mainWindowViewModel.DisplayResultsPanel(SelectedConnectionView.ObjectNameValue, "");
                            return;
                        }
                    }

                    // Stored in the shared slot before the message, because the results side runs
                    // the query from ConnObjServiceAsync.Query.
                    ConnObjServiceAsync.Query = query;
                }
            }
            _mainWindowViewModel.MessengerInstance.Send(new SearchClickedOnQueryTabMessage(SelectedConnectionView));
        }

        private async void ButtonCountClick()
        {
            // Unlike Search, a cancelled variables dialog does not stop the count; only the
            // saved-search count message is skipped.
            if (_queryVariables.Count > 0)
            {
                if (ShowVariablesDialog())
                {
                    _mainWindowViewModel.MessengerInstance.Send(new CountClickedOnQueryTabSavedSearchMessage(SelectedSavedQuery));
                }
                if (SelectedConnectionView.MatchesToFindDocumentMode())
                {
                    return;
                }
            }

            // Find-document mode leaves the counting to whoever handles the message.
            if (SelectedConnectionView.MatchesToFindDocumentMode())
            {
                _mainWindowViewModel.MessengerInstance.Send(new CountClickedOnQueryTabMessage(SelectedConnectionView));
                return;
            }

            

            try
            {
                // A null count ends quietly; a total of zero shows the no-records message.
                TotalResultCount totalResultCount = await Count();
                if (totalResultCount == null)
                {
                    return;
                }

                if (totalResultCount.Total == 0)
                {
                    WelralinDialog.ShowMessage(Properties.Resources.msgQueryExtractNoRecords, Properties.Resources.titleOAS);
                    return;
                }

                // The prompt wording depends on whether any matched rows are locked; the total
                // fills the message's format slot.
                var result = WelralinDialog.ShowMessage(
                    string.Format(totalResultCount.Locked > 0 ? Properties.Resources.questionCopyMatchedRecords : Properties.Resources.questionCopyReceivedRecords, totalResultCount.Total),
                    Properties.Resources.titleOAS,
                    MessageBoxButton.YesNo);

                if(result == MessageBoxResult.Yes)
                {
                    // Here every tree view except EQUIPMENT_OBJECT counts as a folder view, which
                    // differs from the rule in Search.
                    bool foldersView = TreeFolder != null && TreeFolder.ViewName != "EQUIPMENT_OBJECT";
                    string query = ConnObjServiceAsync.ComposeSelectQuery(SelectedSavedQuery, SelectedConnectionView, MatchCase, this.FilterCompany && EquipmentObjectVisibility == Visibility.Visible,
                        this.FilterContract && EquipmentObjectVisibility == Visibility.Visible, _folderFilter, TreeFolder, foldersView, _builtinQuery, false, true);
                    
                    if (string.IsNullOrEmpty(query))
                    {
                        return;
                    }
                    // The parent-node placeholder is filled with "is not null", so the query is
                    // not limited to one parent.
                    query = query.Replace("{PARENT_NODE_CONDITION}", "is not null");
                    ConnObjServiceAsync.Query = query;

                    // send string because we want to have populated grid as result and we have two logical cause
                    // for filter view and for menu query
                    _mainWindowViewModel.MessengerInstance.Send(query);
                    // Sent after the raw query string so the results grid is already filled when
                    // the search message arrives.
                    _mainWindowViewModel.MessengerInstance.Send(new SearchClickedOnQueryTabMessage(SelectedConnectionView));
                }
            }
            catch(Exception e)
            {
                // Count errors are logged with the stack trace and shown with the message only.
                WelralinDebug.Instance.WriteLine($"{e.Message} \n {e.StackTrace}", WELRALINTraceStatus.ERROR);
                this.ShowError($"{e.Message}");
            }
        }
        
        private void ButtonClearClick()
        {
            // With no view or no columns there is nothing to reset.
            if (SelectedConnectionView == null || SelectedConnectionView.Columns == null)
            {
                return;
            }
            
            // Clearing the saved query first runs its setter, which resets variables, colour and
            // search state.
            SelectedSavedQuery = null;
            SavedQueryNote = null;
            SavedQueryCustomOrderByExpression = null;
            SavedQueryCustomWhereExpression = null;
            SavedQueryCustomWhereExpressionReplaced = null;
            SavedQueryHasNote = false;
            SavedQueryHasCustomExpression = false;
            foreach (ConnectedObjectColumn column in SelectedConnectionView.Columns)
            {
                column.FilterValue = string.Empty;
            }
            // Document revisions and single-selection windows keep their object; any other view is
            // deselected and the window is told it was cleared.
            if (_selectedConnectionView?.ObjectNameDescription.ToLower() != "document revision" && !_mainWindowViewModel.SingleSelection)
            {
                SelectedConnectionView = null;
                RaisePropertyChanged(() => this.SelectedConnectionView);
                _mainWindowViewModel.MessengerInstance.Send(new ConnectedObjectWasClearedMessage(null));
                _mainWindowViewModel.SelectedObject = string.Empty;
            }
            // LoadInformation then reloads the still-selected view, and does nothing if the view
            // was just cleared.
            ClearSavedQueries();
            LoadInformation();
            // Shrinks the window back to the height used for one column.
            _mainWindowViewModel.SetWindowHeight(1);
        }
        
        private void ClearSavedQueries()
        {
            _savedQueries?.Clear();
            // SavedQueries returns a new copy on each read, so this call does not change
            // _savedQueries.
            SavedQueries?.Clear();
            RaisePropertyChanged(() => SavedQueries);
        }
        
        private void ButtonCancelClick()
        {
            _mainWindowViewModel.MessengerInstance.Send(new CloseWindowMessage());
        }

        /// <summary>
        /// Collects the distinct "&amp;name" variables in a where clause, ignoring case; for
        /// example "a=&amp;X or b=&amp;x and c=&amp;Y" gives X and Y, keeping the first spelling
        /// seen. A null or empty query keeps the current list.
        /// </summary>
        protected void FindSqlVariables(string query)
        {
            if (!string.IsNullOrEmpty(query))
            {
                _queryVariables.Clear();

                MatchCollection matches = Regex.Matches(query, @"&[\w]+");
                for (int i = 0; i < matches.Count; i++)
                {
                    // Drops the leading "&" so that VarName matches the token ShowVariablesDialog
                    // later replaces.
                    string varName = matches[i].Value.Substring(1);
                    if (_queryVariables.FirstOrDefault(v => v.VarName.ToUpper() == varName.ToUpper()) ==  null)
                    {
                        var param = new QueryVariable {VarName = varName, VarValue = string.Empty};
                        _queryVariables.Add(param);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the "&amp;ao" token, in any case, with the connection's application owner;
        /// PopulateColumnsFromSavedQuery calls it before FindSqlVariables so that "&amp;ao" is not
        /// offered as a variable.
        /// </summary>
        private string ReplaceAppOwner(string query)
        {
            if (!string.IsNullOrEmpty(query))
            {

                MatchCollection matches = Regex.Matches(query, @"&[\w]+");
                for (int i = 0; i < matches.Count; i++)
                {
                    // Replace with referenced AppOwner
                    if ( string.Compare(matches[i].Value.Substring(1), "ao", StringComparison.InvariantCultureIgnoreCase) == 0 ) {

                        // "&ao.." is replaced first so its double dot becomes one; with owner OWN,
                        // "&ao..TAB" becomes "OWN.TAB" and a bare "&ao" becomes "OWN".
                        query = query.Replace(matches[i].Value+"..", AGlobal.Connection.AppOwner+".").Replace(matches[i].Value, AGlobal.Connection.AppOwner) ;
                    }
                }
            }
            return query;
        }

        /// <summary>
        /// Adds "Dir." in front of each column name that is followed by a space or "="; for example
        /// with column STATE, "STATE = 'A'" becomes "Dir.STATE = 'A'". It reads
        /// SelectedConnectionView.Columns, so a view must be selected.
        /// </summary>
        private string AddSqlPrefix(string query)
        {
            foreach (WelralinDataColumn column in SelectedConnectionView.Columns)
            {
                var columnName = column.Name + " ";
                var columnEqualName = column.Name + "=";
                query = query.Replace(columnName, "Dir." + columnName);
                query = query.Replace(columnEqualName, "Dir." + columnEqualName);
            }

            return query;
        }

        private void PopulateColumnsFromSavedQuery(SavedQuery savedQuery)
        {
            // Every saved-query field is reset first, so a rejected or failed query leaves nothing
            // from the previous one.
            SavedQueryCustomWhereExpression = null;
            SavedQueryCustomWhereExpressionReplaced = null;
            SavedQueryCustomOrderByExpression = null;
            SavedQueryNote = null;
            SavedQueryHasNote = false;

            if (SelectedConnectionView?.Columns != null)
            {
                foreach (ConnectedObjectColumn column in SelectedConnectionView.Columns)
                {
                    column.IsReadOnly = false;
                    column.FilterValue = string.Empty;
                }
            }
            
            // The blank first entry and any query without an entity or condition stop here, after
            // the columns have been reset.
            if (savedQuery == null || string.IsNullOrEmpty(savedQuery.Entity) || savedQuery.Condition == null || SelectedConnectionView == null || SelectedConnectionView.Columns == null)
            {
                return;
            }

            try
            {
                SavedQueryNote = savedQuery.Note;
                if (!string.IsNullOrEmpty(SavedQueryNote))
                {
                    SavedQueryHasNote = true;
                }
                // A custom where statement wins over the generated SQL; the unprocessed text is
                // kept in the Replaced property for display.
                var generatedSql = savedQuery.Condition.CustomWhereStatement ?? savedQuery.GeneratedWhereSql;
                string currentQuery = generatedSql;
                SavedQueryCustomWhereExpressionReplaced = generatedSql;
                SavedQueryCustomWhereExpression = currentQuery;
                
                

                // Expressions containing "#" cannot be run, so search is disabled, the text turns
                // the error colour and the message is shown above the expression. The finally
                // block still sets SavedQueryHasCustomExpression. When both sources are null,
                // Contains throws and the catch ends the method.
                if (SavedQueryCustomWhereExpression.Contains("#"))
                {
                    SearchEnabled = false;
                    // Falls back to the literal colour when the ValidationErrorBackground resource
                    // is missing.
                    var brushOAS = Application.Current.TryFindResource("ValidationErrorBackground") ?? "#F06666";
                    WhereExpressionForegroundBrush = brushOAS.ToString();
                    SavedQueryCustomWhereExpressionReplaced = Properties.Resources.msgHashTagsNotSupported;
                    SavedQueryCustomWhereExpressionReplaced += Environment.NewLine + SavedQueryCustomWhereExpression;
                    return;
                }
                


                // Order matters: the owner token is resolved before variables are collected, and
                // the "Dir." prefixes are added only after both.
                SavedQueryCustomWhereExpression = ReplaceAppOwner(SavedQueryCustomWhereExpression);
                FindSqlVariables(SavedQueryCustomWhereExpression);
                if (SelectedConnectionView.MatchesToFindDocumentMode() && !string.IsNullOrEmpty(SavedQueryCustomWhereExpression))
                {
                    SavedQueryCustomWhereExpression = this.AddSqlPrefix(SavedQueryCustomWhereExpression);
                }
                SavedQueryCustomOrderByExpression = savedQuery.Condition.CustomOrderByStatement;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // Runs on every exit after the guard, including the hash-tag return and caught
                // errors, so the flag always matches whatever expressions were set.
                SavedQueryHasCustomExpression = !string.IsNullOrEmpty(SavedQueryCustomWhereExpression) || !string.IsNullOrEmpty(SavedQueryCustomOrderByExpression);
            }
        }
    }
}
