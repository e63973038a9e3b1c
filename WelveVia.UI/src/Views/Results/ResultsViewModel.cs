/*
 * Shows the records of a connected object chosen on the query tab, either as a paged list or as a
 * folder tree loaded on demand, and lets the user pick one or open it through a URL. The
 * constructor subscribes ExecuteSearch to SearchClickedOnQueryTabMessage on the main window's
 * messenger, and CleanUp removes that subscription. ExecuteSearch sets ConnectionViewItem, which
 * looks up the matching TreeFolder. IsResultPresentedAsTree then chooses between filling
 * RecordsCollection and ColumnsToShow, or filling ObjectTree, whose items call back into
 * TreeExpanded and TreeSelected. Picking a row or folder returns to the search panel and sends
 * ConnectedObjectWasSelectedMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using JaltaRix;
using WelveVia.Library;
using WelveVia.Library.DataVirtualization;
using WelveVia.Library.Entities;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;
using WelveVia.Library.FindDocumentService.Entities;
using WelveVia.UI.SearchDialogLogic.Messages;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using WelveVia.UI.Helpers.DataVirtualization;
using WelveVia.Library.ConnectedObjectsServices.Entites;
using WelveVia.Library.ConnectedObjectsServices.Enums;
using static JaltaRix.Globals;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using WelveVia.Library.ConnectedObjectsServices;

namespace WelveVia.UI.Views.Results
{
    /// <summary>
    /// Business logic for the results page.
    /// </summary>
    public class ResultsViewModel : SearchDialogBaseViewModel
    {
        #region Attributes
        /// <summary>
        /// Static, so one value is shared by every instance; ExecuteSearch resets it to false on
        /// each run and sets it to true only when a list query yields no columns.
        /// </summary>
        public static bool IsResultNull = false;
        private DataRowView _selectedObject;
        private ObservableCollection<ConnectedObjectColumn> _columns;
        private ICommand _sortCommand;
        private string _rowNum;
        private bool _isAllItemsFetched;
        private string _isSortedListStatus;

        /// <summary>
        /// Null while results are shown as a tree; replaced by a new collection on every list
        /// search.
        /// </summary>
        private AsyncVirtualObservableCollection<DataRowView> _recordsCollection;
        private ConnectedObject _connectionViewItem;
        private WelveVia.Library.ConnectedObjectsServices.Entites.TreeFolderDefinition _treeFolder;
        /// <summary>
        /// Shared by ShowEquipmentObjectAsStructure and ShowDocumentFolderAsStructure, so setting
        /// either one changes what the other returns.
        /// </summary>
        private bool _showAsStructure;
        private Visibility _showAsStructureVisibility;
        /// <summary>
        /// Reached both through the MainWindowViewModel property and directly; the constructor sets
        /// it before the messenger subscription that reads it.
        /// </summary>
        private ObjectConnectionWindowViewModel _mainWindowViewModel;
        private ICommand _listDoubleClickCommand;
        private ICommand _buttonSelectClickCommand;
        private ICommand _backCommand;
        private ICommand _buttonOpenInIfsExplorer;
        private ICommand _openTreeViewSelectedItemInIfsExplorer;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor. Takes the main view model
        /// </summary>
        /// <param name="mainWindowViewModel"></param>
        public ResultsViewModel(ObjectConnectionWindowViewModel mainWindowViewModel)
        {
            if (mainWindowViewModel == null)
            {
                // The main view model supplies the messenger subscription, the busy contexts and
                // the panel switching, so construction stops without it.
                throw new NullReferenceException("A reference to the main window VM is required.");
            }

            this.MainWindowViewModel = mainWindowViewModel;

            this.ColumnsToShow = new ObservableCollection<ConnectedObjectColumn>();
            this.ObjectTree = new ObservableCollection<TreeViewFolderItem>();
            // Assigning through the setter writes the current global value back to the registry
            // and raises a change notification.
            this.DisplayLockedFolders = AGlobal.ShowLockedFolders;
            string showFoldersId = WelralinRegistry.ReadCurrentUser("Configuration", "ShowFolderId", false);
            // A missing or empty registry value counts as true; for example, with nothing stored,
            // the setter then writes true as the stored value.
            DisplayFoldersId = string.IsNullOrEmpty(showFoldersId) ? true : WelralinString.StrToBoolT(showFoldersId);

            // This must come after the property assignment above, because the registration goes
            // through _mainWindowViewModel; CleanUp undoes it.
            this._mainWindowViewModel.MessengerInstance.Register<SearchClickedOnQueryTabMessage>(this, this.ExecuteSearch);
        }
        #endregion

        #region Public Properties
        public DataRowView SelectedObject
        {
            get
            {
                return this._selectedObject;
            }
            set
            {
                this._selectedObject = value;
                // Choosing a new list row clears the row id held on the connected object; no
                // property change is raised for that.
                ConnectionViewItem.SelectedRowObjId = null;
            }
        }
        public TreeViewFolderItem SelectedFolderItem { get; set; }

        /// <summary>
        /// gets the SortCommand, which sorts the collection on Column
        /// </summary>
        public ICommand SortCommand
        {
            get
            {
                // The command parameter names the property to sort by and is passed to
                // OnSortCommand.
                return this._sortCommand ?? (this._sortCommand = new RelayCommand<string>(this.OnSortCommand));
            }
        }

        /// <summary>
        /// Enables or disables loading data.
        /// </summary>
        public bool CanLoadData
        {
            set
            {
                // Before any list search, or while results are shown as a tree, RecordsCollection
                // is null and the value is ignored.
                if (this.RecordsCollection != null)
                {
                    this.RecordsCollection.CanLoad = !value;
                }
            }
        }

        public string RowsCountStatus
        {
            get { return _rowNum; }
            set
            {
                if (this._rowNum != value)
                {
                    this._rowNum = value;
                    base.RaisePropertyChanged(() => this.RowsCountStatus);
                }
            }
        }
        public bool IsAllItemsFetched
        {
            get { return _isAllItemsFetched; }
            set
            {
                if (this._isAllItemsFetched != value)
                {
                    this._isAllItemsFetched = value;
                    base.RaisePropertyChanged(() => this.IsAllItemsFetched);
                }
            }
        }
        public string ItemsListStatus
        {
            get { return _isSortedListStatus; }
            set
            {
                if (this._isSortedListStatus != value)
                {
                    this._isSortedListStatus = value;
                    base.RaisePropertyChanged(() => this.ItemsListStatus);
                }
            }
        }

        public ObservableCollection<ConnectedObjectColumn> ColumnsToShow
        {
            get { return this._columns; }
            set
            {
                this._columns = value;
                base.RaisePropertyChanged(() => ColumnsToShow);
            }
        }

        /// <summary>
        /// Gets a collection of folder trees
        /// </summary>
        public ObservableCollection<TreeViewFolderItem> ObjectTree { get; set; }

        /// <summary>
        /// Gets, sets the collection of result records.
        /// </summary>
        public AsyncVirtualObservableCollection<DataRowView> RecordsCollection
        {
            get { return this._recordsCollection; }
            set
            {
                if (this._recordsCollection != value)
                {
                    this._recordsCollection = value;
                    base.RaisePropertyChanged(() => this.RecordsCollection);
                }
            }
        }

        /// <summary>
        /// Gets or sets the connected object
        /// </summary>
        public ConnectedObject ConnectionViewItem
        {
            get
            {
                return this._connectionViewItem;
            }
            set
            {
                if (this._connectionViewItem != value)
                {
                    _connectionViewItem = value;
                    // The cast exposes TreeDefinition. The first definition whose ViewName matches
                    // the new item's view becomes TreeFolder. When none matches it is null, and
                    // IsResultPresentedAsTree then returns false, so results show as a list.
                    TreeFolder = ((ConnectedObjectsService)ConnObjServiceAsync).TreeDefinition.FirstOrDefault(t => t.ViewName == _connectionViewItem.ViewName);

                    // Only the equipment object view offers the show-as-structure toggle.
                    if (this.TreeFolder != null && this.TreeFolder.ViewName == "EQUIPMENT_OBJECT")
                    {
                        ShowEquipmentObjectAsStructureVisibility = Visibility.Visible;
                    }
                    else
                    {
                        ShowEquipmentObjectAsStructureVisibility = Visibility.Collapsed;
                    }

                    base.RaisePropertyChanged(() => ConnectionViewItem);
                    // DocumentFolderVisibility is computed from TreeFolder, so it is refreshed
                    // together with the item.
                    base.RaisePropertyChanged(() => DocumentFolderVisibility);
                }
            }
        }

        public WelveVia.Library.ConnectedObjectsServices.Entites.TreeFolderDefinition TreeFolder
        {
            get
            {
                return _treeFolder;
            }

            set
            {
                if (_treeFolder != value)
                {
                    _treeFolder = value;
                    // Both visibilities are derived from IsResultPresentedAsTree, which reads
                    // TreeFolder, so they must be re-read whenever it changes.
                    base.RaisePropertyChanged(() => ListViewVisibility);
                    base.RaisePropertyChanged(() => TreeViewVisibility);
                }
            }
        }

        /// <summary>
        /// Always the opposite of TreeViewVisibility, so exactly one of the list and the tree is
        /// visible.
        /// </summary>
        public Visibility ListViewVisibility
        {
            get
            {
                if(IsResultPresentedAsTree())
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility TreeViewVisibility
        {
            get
            {
                if (!IsResultPresentedAsTree())
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility DocumentFolderVisibility
        {
            get
            {
                // Visible only when the tree definition belongs to the document folder view.
                if (this.TreeFolder != null && this.TreeFolder.ViewName == "DOC_FOLDER")
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public bool DisplayLockedFolders
        {
            // Backed by the global setting rather than a field, so every reader sees the same
            // value.
            get { return AGlobal.ShowLockedFolders; }
            set
            {
                AGlobal.ShowLockedFolders = value;
                // Persists the new value under the current user's Configuration key, then notifies
                // bindings.
                WelralinRegistry.WriteCurrentUser(
                    "Configuration",
                    "ShowLockedFolders",
                    WelralinString.BoolToString(DisplayLockedFolders),
                    false,
                    "");
                base.RaisePropertyChanged(() => this.DisplayLockedFolders);
            }
        }

        public bool DisplayFoldersId
        {
            get
            {
                // Read from the registry on every get, with no cached field; a missing or empty
                // value means true.
                string showFoldersId = WelralinRegistry.ReadCurrentUser("Configuration", "ShowFolderId", false);
                return string.IsNullOrEmpty(showFoldersId) ? true : WelralinString.StrToBoolT(showFoldersId);
            }
            set
            {
                WelralinRegistry.WriteCurrentUser(
                    "Configuration", 
                    "ShowFolderId", 
                    WelralinString.BoolToString(value),
                    false,
                    "");
                base.RaisePropertyChanged(() => this.DisplayFoldersId);
            }
        }

        public bool ShowEquipmentObjectAsStructure
        {
            get
            {
                return this._showAsStructure;
            }
            set
            {
                if (this._showAsStructure != value)
                {
                    this._showAsStructure = value;
                    // Only switching on rebuilds the tree; switching off just raises the
                    // visibility changes so the list shows again.
                    if (this._showAsStructure)
                    {
                        ShowEquipmentObjectAsTree();
                    }

                    base.RaisePropertyChanged(() => ShowEquipmentObjectAsStructure);
                    base.RaisePropertyChanged(() => TreeViewVisibility);
                    base.RaisePropertyChanged(() => ListViewVisibility);
                }
            }
        }

        /// <summary>
        /// Reads and writes the same field as ShowEquipmentObjectAsStructure, but raises no
        /// notification and builds no tree.
        /// </summary>
        public bool ShowDocumentFolderAsStructure
        {
            get
            {
                return this._showAsStructure;
            }
            set
            {
                this._showAsStructure = value;
            }
        }

        public Visibility ShowEquipmentObjectAsStructureVisibility
        {
            get
            {
                return this._showAsStructureVisibility;
            }
            set
            {
                if (this._showAsStructureVisibility != value)
                {
                    _showAsStructureVisibility = value;
                    base.RaisePropertyChanged(() => ShowEquipmentObjectAsStructureVisibility);
                }
            }
        }

        public ObjectConnectionWindowViewModel MainWindowViewModel
        {
            get
            {
                return this._mainWindowViewModel;
            }
            set
            {
                _mainWindowViewModel = value;
                base.RaisePropertyChanged(() => MainWindowViewModel);
            }
        }

        public ICommand ListDoubleClickCommand
        {
            get
            {
                // Double click selects the list row directly, without the tree or list check that
                // the Select button performs.
                return this._listDoubleClickCommand ?? (this._listDoubleClickCommand = new RelayCommand(this.ListDoubleClick));
            }
        }

        public ICommand ButtonSelectClickCommand
        {
            get
            {
                return this._buttonSelectClickCommand ?? (this._buttonSelectClickCommand = new RelayCommand(
                                                this.ButtonSelectClick, () => SelectedObject != null || SelectedFolderItem != null));
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return this._backCommand ?? (this._backCommand = new RelayCommand(this.ButtonBackClick));
            }
        }

        public ICommand OpenInIfsExplorer
        {
            get
            {
                // The handler opens the currently selected list row.
                return this._buttonOpenInIfsExplorer ?? (this._buttonOpenInIfsExplorer = new RelayCommand<DataRowView>(this.OnOpenInIfsExplorer));
            }
        }
        public ICommand OpenTreeViewSelectedItemInIfsExplorer
        {
            get
            {
                return this._openTreeViewSelectedItemInIfsExplorer ?? (this._openTreeViewSelectedItemInIfsExplorer = new RelayCommand(this.OnOpenTreeViewSelectedItemInIfsExplorer));
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Executes query and prepares grid columns and data
        /// </summary>
        public async void ExecuteSearch(SearchClickedOnQueryTabMessage message)
        {
            // Reset before anything else, so an earlier empty result does not carry over.
            IsResultNull = false;

            try
            {
                ConnectedObject passedConnectionViewItem = message.SelectedConnectedObject;

                // Objects that match find-document mode are not handled by this view; the search
                // ends without touching the current results.
                if (passedConnectionViewItem.MatchesToFindDocumentMode())
                {
                    return;
                }

                using (this.MainWindowViewModel.GetBusyContext())
                {
                    // Both views are cleared before ConnectionViewItem changes, so no rows or
                    // folders from the previous object remain.
                    ObjectTree.Clear();

                    ColumnsToShow.Clear();
                    // This assignment sets TreeFolder, which the branch below depends on.
                    ConnectionViewItem = passedConnectionViewItem;

                    if (IsResultPresentedAsTree())
                    {
                        // Dropping the collection hides stale list data; the tree query then fills
                        // ObjectTree instead.
                        RecordsCollection = null;
                        await ExecuteTreeQuery();
                    }
                    else
                    {
                        // The provider reads rows for ConnectionViewItem through the inherited
                        // service, and the collection pages through it for the list.
                        var recordsProvider = new RecordsListProvider(ConnObjServiceAsync, ConnectionViewItem);
                        RecordsCollection = new AsyncVirtualObservableCollection<DataRowView>(recordsProvider);

                        // Status and IsLoading changes are forwarded to RowsCountStatus and IsBusy
                        // for as long as this collection is in use.
                        RecordsCollection.PropertyChanged += (o, args) => 
                        {
                            if (args.PropertyName == nameof(RecordsCollection.Status))
                            {
                                RowsCountStatus = RecordsCollection.Status;
                            }
                            if (args.PropertyName == nameof(RecordsCollection.IsLoading))
                            {
                                IsBusy = RecordsCollection.IsLoading;
                            }
                        };


                        // The provider's columns are read only after the first page load has
                        // completed.
                        await RecordsCollection.LoadFirstPage();

                        // Get the column models for the columns from the records provider.
                        if (recordsProvider.ColumnsToShow.Count > 0)
                        {
                            foreach (ConnectedObjectColumn col in recordsProvider.ColumnsToShow)
                            {
                                this.ColumnsToShow.Add(col);
                            }
                        }
                        else
                        {
                            // No columns counts as no records. The flag is set and a message is
                            // shown, and returning here skips the results panel.
                            IsResultNull = true;
                            WelralinDialog.ShowMessage(Properties.Resources.msgQueryExtractNoRecords, Properties.Resources.titleOAS, MessageBoxButton.OK);
                            return;
                        }
                    }
                }

                // Reached for both tree and list results; the panel is titled with the object's
                // name value and description.
                MainWindowViewModel.DisplayResultsPanel(passedConnectionViewItem.ObjectNameValue, passedConnectionViewItem.ObjectNameDescription);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }                       
        }

         
        /// <summary>
        /// Awaitable, unlike the async void handlers. It only adds first-level folders, and it
        /// expects TreeFolder to be set already.
        /// </summary>
        public async Task ExecuteTreeQuery()
        {
            try
            {
                // Initialize columns overriding folder properties
                var overrideFolderProperties = this.ColumnsToShow == null || this.ColumnsToShow.Count == 0 || this.ColumnsToShow.Any(col => col.Name == this.TreeFolder.FolderDescription);

                var objects = await ConnObjServiceAsync.GetFirstLevelFoldersAsync(TreeFolder, overrideFolderProperties);

                // A null answer leaves the tree empty without any error.
                if (objects == null)
                {
                    return;
                }

                foreach (TreeViewFolderItem obj in objects)
                {
                    // Wiring the callbacks lets each folder load its own children when expanded
                    // and report itself as the selection.
                    obj.OnTreeViewFolderItemExpanded = this.TreeExpanded;
                    obj.OnTreeViewFolderItemSelected = this.TreeSelected;
                    this.ObjectTree.Add(obj);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        public override Task CleanUp()
        {
             // Stops ExecuteSearch from receiving further search messages; nothing is awaited, so
             // a completed task is returned.
             _mainWindowViewModel.MessengerInstance.Unregister(this);
            return Task.FromResult(0);
        }
        #endregion

        #region Private Methods
        private void ListDoubleClick()
        {
            // Acts on the list only; with no selected row nothing happens.
            if (SelectedObject != null)
            {
                this.SelectConnectionObject(SelectedObject.Row);
            }
        }

        private void ButtonSelectClick()
        {
            // Uses the selection that matches the visible view, so a leftover selection in the
            // hidden view is ignored.
            if (IsResultPresentedAsTree())
            {
                if (SelectedFolderItem != null)
                {
                    this.SelectConnectionObject(SelectedFolderItem.Row);
                }
            }
            else
            {
                if (SelectedObject != null)
                {
                    this.SelectConnectionObject(SelectedObject.Row);
                }
            }
        }

        private async void SelectConnectionObject(DataRow row)
        {
            try
            {
                // The inherited call decides whether the row can be taken as the object's key
                // values. When it returns false, the user goes back to the search panel and no
                // selection is announced.
                bool selected = await SetKeyValueDescriptionFor(ConnectionViewItem, row);

                if (!selected)
                {
                    MainWindowViewModel.DisplaySearchPanel();
                    return;
                }

                // The panel switches before the message goes out; the message carries both the
                // connected object and the raw row.
                this.MainWindowViewModel.DisplaySearchPanel();

                this._mainWindowViewModel.MessengerInstance.Send(new ConnectedObjectWasSelectedMessage(ConnectionViewItem, row));
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        private async void TreeExpanded(TreeViewFolderItem folder)
        {
            try
            {
                // Initialize columns overriding folder properties
                var overrideFolderProperties = this.ColumnsToShow == null
                                               || this.ColumnsToShow.Count == 0
                                               || this.ColumnsToShow.Any(col => col.Name == this.TreeFolder.FolderDescription);

                // Only the Expanded state triggers a load; other state changes reported by the
                // folder are ignored.
                if (folder.State == TreeViewFolderState.Expanded)
                {
                    // Children are cleared and fetched again on each expand, so reopening a folder
                    // reloads it.
                    folder.ChildrenFolders.Clear();

                    // The structure flag is passed only for the equipment object view.
                    bool showEquipObjStructure = this.TreeFolder.ViewName == "EQUIPMENT_OBJECT" && this.ShowEquipmentObjectAsStructure;
                    folder.State = TreeViewFolderState.Downloading;
                    // The folder id is read from the folder's row, using the column named by
                    // FolderId. For example, a row whose FolderId column holds 42 asks for the
                    // children of "42".
                    var objects = await ConnObjServiceAsync.GetFolderChildernAsync(
                                                            folder.Row[this.TreeFolder.FolderId].ToString(),
                                                            TreeFolder,
                                                            overrideFolderProperties,
                                                            showEquipObjStructure);
                    if (objects == null)
                    {
                        // With no answer the folder returns to Collapsed, so the user can expand
                        // it again.
                        folder.State = TreeViewFolderState.Collapsed;
                        return;
                    }

                    foreach (TreeViewFolderItem obj in objects)
                    {
                        obj.OnTreeViewFolderItemExpanded = this.TreeExpanded;
                        obj.OnTreeViewFolderItemSelected = this.TreeSelected;
                        folder.ChildrenFolders.Add(obj);
                    }

                    // Downloaded is set only after every child has been added.
                    folder.State = TreeViewFolderState.Downloaded;
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        private void TreeSelected(TreeViewFolderItem sender)
        {
            // Only records the folder; ButtonSelectClick and the tree's open command read it
            // later.
            SelectedFolderItem = sender;
        }


        /// <summary>
        /// Switches the main tab's selected item to the Query Tab.
        /// </summary>
        private void ButtonBackClick()
        {
            MainWindowViewModel.DisplaySearchPanel();
        }

        private async void OnOpenInIfsExplorer(DataRowView selectedRow)
        {
            try
            {
                // Works on SelectedObject; nothing happens when no list row is selected.
                if (this.SelectedObject == null)
                {
                    return;
                }

                await OpenConnectedObjectInIfs(SelectedObject.Row);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        private async void OnOpenTreeViewSelectedItemInIfsExplorer()
        {
            try
            {
                if (this.SelectedFolderItem == null)
                {
                    return;
                }

                // Uses the folder last reported through TreeSelected; nothing happens when none
                // has been selected.
                await OpenConnectedObjectInIfs(SelectedFolderItem.Row);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }

        }

        private async Task OpenConnectedObjectInIfs(DataRow selectedRow)
        {
            try
            {
                using (this.MainWindowViewModel.GetBusyContext())
                {
                    // Loads the row's key values into ConnectionViewItem first, because the URL
                    // below is built from them; a false result ends here.
                    bool selected = await SetKeyValueDescriptionFor(ConnectionViewItem, selectedRow);

                    if (!selected)
                    {
                        return;
                    }

                    // The key names and their values become the parameter string of the URL.
                    string keys = ConnectedObjectHelpers.GetParametersStringForUrl(ConnectionViewItem.ObjectKeyValue,
                        ConnectionViewItem.KeyNames);
                    // The view name loses a trailing "_CFV" before it goes into the URL.
                    var url = UrlConfig.DocumentInfoUrlForViewWithData(this.TrimEnd(this.ConnectionViewItem.ViewName, "_CFV"),
                        ConnectionViewItem.ObjectNameValue, keys);

                    WelralinDebug.Instance.WriteLine(url, WELRALINTraceStatus.Info);
                    // A null or empty URL opens nothing.
                    if (!string.IsNullOrEmpty(url))
                    {
                        // A URL naming this application manifest is launched through dfshim.dll's
                        // open verb via rundll32, the ClickOnce launcher. Other URLs go through
                        // ProcessTools.LaunchUrl.
                        if (url.Contains("Ifs.Fnd.Explorer.application"))
                        {
                            System.Diagnostics.Process.Start("rundll32.exe", "dfshim.dll,ShOpenVerbApplication " + url);
                            return;
                        }
                        ProcessTools.LaunchUrl(url);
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
        /// Strips value only when source ends with it. For example, "ORDER_CFV" with "_CFV" gives
        /// "ORDER", while "ORDER" comes back unchanged. Since the suffix is the last occurrence of
        /// value, LastIndexOf finds exactly that position.
        /// </summary>
        private string TrimEnd(string source, string value)
        {
            // check if it ends with _CFV
            if (!source.EndsWith(value))
            {
                // if it does not, then return the source
                return source;
            }
            // if it does, return the part of the view without _CFV          
            return source.Remove(source.LastIndexOf(value));
        }

        private bool OldIsResultPresentedAsTree()
        {
            if (this.TreeFolder == null)
            {
                return false;
            }

            return this.TreeFolder.ViewName != "EQUIPMENT_OBJECT" || this.ShowEquipmentObjectAsStructure;
        }

        /// <summary>
        /// True only for the equipment object view with ShowEquipmentObjectAsStructure set, or for
        /// the document folder view with ShowDocumentFolderAsStructure set. A null TreeFolder or
        /// any other view gives false, so the results show as a list.
        /// </summary>
        private bool IsResultPresentedAsTree()
        {
            bool res = false;
            if (this.TreeFolder!=null && this.TreeFolder.ViewName == "EQUIPMENT_OBJECT")
            {
                res|=this.ShowEquipmentObjectAsStructure ;
            }

            if(this.TreeFolder!=null && this.TreeFolder.ViewName== "DOC_FOLDER")
            {
                res|=this.ShowDocumentFolderAsStructure ;
            }

            return res;
        }

        /// <summary>
        /// Called from the ShowEquipmentObjectAsStructure setter when it turns on; the tree is
        /// rooted at the currently selected list row.
        /// </summary>
        private async void ShowEquipmentObjectAsTree()
        {
            try
            {
                // Without a selected row there is no root, so nothing is loaded and ObjectTree
                // keeps its current content.
                if (SelectedObject == null)
                {
                    return;
                }

                if (this.TreeFolder == null || this.TreeFolder.ViewName != "EQUIPMENT_OBJECT")
                {
                    // Turning the flag off goes back through the setter, which raises the
                    // visibility changes but builds no tree because the value is now false.
                    ShowEquipmentObjectAsStructure = false;
                    return;
                }

                ObjectTree.Clear();
                var rootObjectId = SelectedObject.Row[this.TreeFolder.FolderId].ToString();
                // The children of the selected object become the top level of ObjectTree, loaded
                // with no folder property override and with structure display on.
                var objects = await ConnObjServiceAsync.GetFolderChildernAsync(rootObjectId, 
                    TreeFolder, false, true);

                if (objects == null)
                {
                    return;
                }

                foreach (TreeViewFolderItem obj in objects)
                {
                    obj.OnTreeViewFolderItemExpanded = this.TreeExpanded;
                    obj.OnTreeViewFolderItemSelected = this.TreeSelected;
                    this.ObjectTree.Add(obj);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        private async void OnSortCommand(string byProp)
        {
            try
            {
                // CanLoad is false for the duration of the sort and set back to true once
                // SortAsync completes.
                RecordsCollection.CanLoad = false;
                await RecordsCollection.SortAsync(byProp);
                RecordsCollection.CanLoad = true;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        #endregion

    }
}
