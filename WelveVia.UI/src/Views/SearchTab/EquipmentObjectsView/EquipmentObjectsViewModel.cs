/*
 * Builds a lazily loaded tree of equipment objects for one target connected object and lets the
 * user pick a row from it. The constructor stores the window view model, takes the tree definition
 * named EQUIPMENT_OBJECT from the service and calls LoadEquipmentObject. That method clears old
 * column filters, sets the company and contract filter flags from the user's company and site, and
 * starts InitialLoadEquipmentObject, which composes the query and fills the tree with first-level
 * folders. Each folder is given TreeExpanded and TreeSelected callbacks, so expanding a folder
 * fetches its children and clicking one records SelectedFolderItem. The select command resolves
 * the chosen row into the target object, returns the window to its search panel and sends
 * ConnectedObjectWasSelectedMessage through the window's messenger; the other command opens the
 * row's URL.
 */
namespace WelveVia.UI.Views.SearchTab.EquipmentObjectsView
{
    #region Using Directives

    using System;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using Welralin.Fnd.Base;
    using Welralin.Fnd.DataAccess.SavedQueryManager;
    using Welralin.Fnd.Globals;
    using WelralinFndWPF.Infrastructure;

    using JaltaRix;

    using WelveVia.Library.ConnectedObjectsServices;
    using WelveVia.Library.ConnectedObjectsServices.Enums;
    using WelveVia.Library.Entities;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;
    using WelveVia.UI.SearchDialogLogic.Messages;

    #endregion

    public class EquipmentObjectsViewModel : SearchDialogBaseViewModel
    {
        #region Private Fields

        private Windows.ObjectConnectionWindow.ObjectConnectionWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Chosen once in the constructor and passed to every query, folder and child request; its
        /// FolderId names the row column that serves as a folder's key.
        /// </summary>
        private readonly Library.ConnectedObjectsServices.Entites.TreeFolderDefinition _treeViewDefinition;

        /// <summary>
        /// Both filters start true, so the true branches in LoadEquipmentObject leave the values
        /// unchanged and their setters start no load.
        /// </summary>
        private bool _filterCompany = true;
        private bool _filterContract = true;
        /// <summary>
        /// Set only by LoadEquipmentObject, to true when the user has a company or a site value
        /// respectively.
        /// </summary>
        private bool _filterCompanyIsEnabled;
        private bool _filterContractIsEnabled;

        /// <summary>
        /// Collapsed at the start of each load and set Visible afterwards only when the user has no
        /// site; a load that stops on an empty query or on null folders leaves it collapsed.
        /// </summary>
        private Visibility _defaultSiteToolTipVisibility;

        /// <summary>
        /// One service instance per view model; each reload overwrites its Query property, and the
        /// same instance serves the folder and child requests.
        /// </summary>
        private readonly ConnectedObjectsAsyncService _connectedObjectServiceForEquipmentObject;

        private ICommand _openTreeViewSelectedItemInIfsExplorer;
        private ICommand _buttonSelectClickCommand;

        /// <summary>
        /// The target passed to the constructor: its column filter values are cleared on load, it
        /// shapes the query, and it is the object sent on selection.
        /// </summary>
        private readonly ConnectedObject _equipmentObject;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Rejects a null target before any state is set; the tree collection and the service must
        /// exist before LoadEquipmentObject runs, because the load clears the collection and
        /// queries through the service.
        /// </summary>
        public EquipmentObjectsViewModel(Windows.ObjectConnectionWindow.ObjectConnectionWindowViewModel mainWindowViewModel, ConnectedObject targetConnectedObject)
        {
            if (targetConnectedObject == null)
            {
                throw new NullReferenceException("Equipment Objects View model: targetConnectedObject is null");
            }

            MainWindowViewModel = mainWindowViewModel;

            EquipmentObjectTree = new ObservableCollection<Library.ConnectedObjectsServices.Entites.TreeViewFolderItem>();

            _connectedObjectServiceForEquipmentObject = new ConnectedObjectsAsyncService();

            // FirstOrDefault yields null when no definition has that view name, and that null is
            // then passed on to every query and folder call.
            _treeViewDefinition = _connectedObjectServiceForEquipmentObject.TreeDefinition.FirstOrDefault(t => t.ViewName == "EQUIPMENT_OBJECT");

            _equipmentObject = targetConnectedObject;

            // LoadEquipmentObject and the load it starts are async void, so the constructor
            // returns once the first folder request awaits, and errors reach ShowError instead of
            // the caller.
            LoadEquipmentObject();
        }
        #endregion

        #region

        // Collection of connected objects that appear in the Tree View control
        public ObservableCollection<Library.ConnectedObjectsServices.Entites.TreeViewFolderItem> EquipmentObjectTree { get; set; }

        // TreeView DataTemplate bound properties

        // The currently selected folder from the tree
        public Library.ConnectedObjectsServices.Entites.TreeViewFolderItem SelectedFolderItem { get; set; }

        #endregion

        #region Commands

        /// <summary>
        /// Both commands are built on first access and then cached; the select command can execute
        /// only while a tree item is selected.
        /// </summary>
        public ICommand OpenTreeViewSelectedItemInIfsExplorer => _openTreeViewSelectedItemInIfsExplorer ?? (_openTreeViewSelectedItemInIfsExplorer = new RelayCommand(OnOpenTreeViewSelectedItemInIfsExplorer));
        public ICommand ButtonSelectClickCommand => _buttonSelectClickCommand ?? (_buttonSelectClickCommand = new RelayCommand(ButtonSelectClick, () => SelectedFolderItem != null));

        #endregion

        #region Public Properties
        // Need to know about the Main Window View Model in case we need to hack - not good but needed
        public Windows.ObjectConnectionWindow.ObjectConnectionWindowViewModel MainWindowViewModel
        {
            get
            {
                return _mainWindowViewModel;
            }

            set
            {
                if(_mainWindowViewModel!=value)
                {
                    _mainWindowViewModel = value;
                    RaisePropertyChanged(() => MainWindowViewModel);
                }
            }
        }

        public bool FilterCompany
        {
            get
            {
                return _filterCompany;
            }

            set
            {
                // A real change reloads the tree with the new flag; because the reload is async
                // void, PropertyChanged fires while the folder request is still pending.
                if (_filterCompany != value)
                {
                    _filterCompany = value;
                    InitialLoadEquipmentObject();
                    RaisePropertyChanged(() => FilterCompany);
                }
            }
        }

        public bool FilterContract
        {
            get
            {
                return _filterContract;
            }

            set
            {
                if (_filterContract != value)
                {
                    _filterContract = value;
                    InitialLoadEquipmentObject();
                    RaisePropertyChanged(() => FilterContract);
                }
            }
        }

        public bool FilterCompanyIsEnabled
        {
            get
            {
                return _filterCompanyIsEnabled;
            }

            set
            {
                if (_filterCompanyIsEnabled != value)
                {
                    _filterCompanyIsEnabled = value;
                    RaisePropertyChanged(() => FilterCompanyIsEnabled);
                }
            }
        }

        public bool FilterContractIsEnabled
        {
            get
            {
                return _filterContractIsEnabled;
            }

            set
            {
                if (_filterContractIsEnabled != value)
                {
                    _filterContractIsEnabled = value;
                    RaisePropertyChanged(() => FilterContractIsEnabled);
                }
            }
        }

        public Visibility DefaultSiteToolTipVisibility
        {
            get
            {
                return _defaultSiteToolTipVisibility;
            }

            set
            {
                if (_defaultSiteToolTipVisibility != value)
                {

                    _defaultSiteToolTipVisibility = value;
                    RaisePropertyChanged(() => DefaultSiteToolTipVisibility);
                }
            }
        }

        #endregion

        #region Non-Public Methods

        /// <summary>
        /// Composes the query from the target object, the two filter flags and the tree definition,
        /// then replaces the tree's contents with fresh first-level folders. Any exception is
        /// logged and shown through ShowError; nothing is rethrown to the caller.
        /// </summary>
        private async void InitialLoadEquipmentObject()
        {
            try
            {
                var onlyMainObject = true;
                DefaultSiteToolTipVisibility = Visibility.Collapsed;

                // The query string is stored on the shared service; the positional arguments pass
                // the current FilterCompany and FilterContract values, with onlyMainObject as the
                // last argument.
                _connectedObjectServiceForEquipmentObject.Query =
                    _connectedObjectServiceForEquipmentObject.ComposeSelectQuery(
                        null,
                        _equipmentObject,
                        false,
                        FilterCompany,
                        FilterContract,
                        null,
                        _treeViewDefinition,
                        true,
                        string.Empty,true, onlyMainObject);

                // again we might have a null query so we will check it here
                if (string.IsNullOrEmpty(_connectedObjectServiceForEquipmentObject.Query))
                {
                    return;
                }

                // The using block disposes the busy context even when the method returns early on
                // null folders.
                using (MainWindowViewModel.GetBusyContext())
                {
                    // Execute the query and get the results
                    EquipmentObjectTree.Clear();
                    // Run the query with the populated columns and pass in a callback to be executed when query is complete
                    var firstLevelFolders =
                        await _connectedObjectServiceForEquipmentObject.GetFirstLevelFoldersAsync(_treeViewDefinition, true);

                    // Because the tree was cleared before the await, null folders leave it empty,
                    // and the tooltip update below is skipped.
                    if (firstLevelFolders == null)
                    {
                        return;
                    }

                    // Deal with tree structure
                    foreach (var folderItem in firstLevelFolders)
                    {
                        // These callbacks make expanding a folder load its children through
                        // TreeExpanded and clicking it set SelectedFolderItem through
                        // TreeSelected.
                        folderItem.OnTreeViewFolderItemExpanded = TreeExpanded;
                        folderItem.OnTreeViewFolderItemSelected = TreeSelected;
                        EquipmentObjectTree.Add(folderItem);
                    }
                }


                // Same rule as in LoadEquipmentObject: the default-site tooltip shows only when
                // the user has no site.
                if (!string.IsNullOrEmpty(ConnectedObjectsService.userSite))
                {
                    DefaultSiteToolTipVisibility = Visibility.Collapsed; ;
                }
                else
                {
                    DefaultSiteToolTipVisibility = Visibility.Visible;

                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        
        /// <summary>
        /// Resets the target's column filters, sets the filter flags and their enabled state from
        /// the user's company and site, then starts the single initial load. For example, a user
        /// with a company but no site keeps FilterCompany true and enabled, gets FilterContract
        /// false and disabled with the tooltip visible, and the tree loads once, filtered by
        /// company only.
        /// </summary>
        private async void LoadEquipmentObject()
        {
            try
            {
                foreach (var col in _equipmentObject.Columns.Where(col => !string.IsNullOrEmpty(col.FilterValue)))
                {
                    // Clear old search values. When we set the query CalculateAdditionalSearchCriteria will repopulate the fields. 
                    col.FilterValue = string.Empty;
                }

                // A filter can only be turned on when the user has a matching company or site.
                // The values are set here without a reload; the tree is loaded once below.
                if (!string.IsNullOrEmpty(ConnectedObjectsService.userCompany))
                {

                    // FilterCompany is already true from its initializer, so this assignment
                    // leaves the value unchanged and its setter starts no reload; FilterContract
                    // below works the same way.
                    FilterCompany = true;
                    FilterCompanyIsEnabled = true;
                }
                else
                {
                    // Writing the field and raising the notification by hand bypasses the setter
                    // and its reload.
                    _filterCompany = false;
                    RaisePropertyChanged(() => FilterCompany);
                    FilterCompanyIsEnabled = false;
                }

                if (!string.IsNullOrEmpty(ConnectedObjectsService.userSite))
                {
                    FilterContract = true;
                    FilterContractIsEnabled = true;
                    DefaultSiteToolTipVisibility = Visibility.Collapsed;
                }
                else
                {
                    _filterContract = false;
                    RaisePropertyChanged(() => FilterContract);
                    FilterContractIsEnabled = false;
                    DefaultSiteToolTipVisibility = Visibility.Visible;

                }

                // When first loading the control set up the fitlers. Event handlers are used to subsequently reload the connected objects if the calculated filters have changed.
                InitialLoadEquipmentObject();
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Gets the child items of a tree item and adds them to the folder's children
        /// </summary>
        /// <param name="folder">The treeview folder.</param>
        private async void TreeExpanded(Library.ConnectedObjectsServices.Entites.TreeViewFolderItem folder)
        {
            try
            {
                // ensure we only have one populate at once per tree and not get trigger on collapse

                if (folder.State != TreeViewFolderState.Collapsed)
                {
                    return;
                }

                // Only a Collapsed folder gets this far, so Loading, Expanded and Empty folders
                // are never fetched again; any children already present are dropped before the
                // fetched ones are added.
                folder.ChildrenFolders.Clear();

                // The folder's key is read from the row column named by the definition's FolderId;
                // the request starts here and is awaited below.
                var loadFolder = _connectedObjectServiceForEquipmentObject.GetFolderChildernAsync(folder.Row[_treeViewDefinition.FolderId].ToString(), _treeViewDefinition, true);
                // State becomes Loading before the await, so an expand event that arrives while
                // the request is pending fails the Collapsed check and returns.
                folder.State = TreeViewFolderState.Loading;

                // Look for folder children and populate the folder
                var folderItems = await loadFolder;
                if (folderItems == null)
                {
                    // Empty is not Collapsed, so a folder with no children is not fetched again
                    // when it is expanded later.
                    folder.State = TreeViewFolderState.Empty;
                    return;
                }

                foreach (var folderItem in folderItems)
                {
                    // Children get the same callbacks, so expansion and selection work at every
                    // depth of the tree.
                    folderItem.OnTreeViewFolderItemExpanded = TreeExpanded;
                    folderItem.OnTreeViewFolderItemSelected = TreeSelected;
                    folder.ChildrenFolders.Add(folderItem);
                }

                folder.State = TreeViewFolderState.Expanded;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        #endregion

        #region Button Methods

        /// <summary>
        /// Does nothing when no tree item is selected; otherwise opens that item's row through
        /// OpenConnectedObjectInIfs.
        /// </summary>
        private async void OnOpenTreeViewSelectedItemInIfsExplorer()
        {
            if (SelectedFolderItem == null)
            {
                return;
            }
            await OpenConnectedObjectInIfs(SelectedFolderItem.Row);
        }

        /// <summary>
        /// Resolves the target's key values from the row, builds a URL from the view name, the
        /// object name and the key parameters, and launches it. The whole sequence runs inside the
        /// window's busy context; a failed resolve or an empty URL ends it without launching
        /// anything.
        /// </summary>
        private async System.Threading.Tasks.Task OpenConnectedObjectInIfs(DataRow selectedRow)
        {
            try
            {
                using (MainWindowViewModel.GetBusyContext())
                {

                    if (!await SetKeyValueDescriptionFor(_equipmentObject, selectedRow))
                    {
                        return;
                    }

                    var parameterString = ConnectedObjectHelpers.GetParametersStringForUrl(_equipmentObject.ObjectKeyValue, _equipmentObject.KeyNames);

                    var url = UrlConfig.DocumentInfoUrlForViewWithData(_equipmentObject.ViewName, _equipmentObject.ObjectNameValue, parameterString);
                    if (!string.IsNullOrEmpty(url))
                    {
                        ProcessTools.LaunchUrl(url, "");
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
        /// Resolves the selected row into the target object, returns the window to its search panel
        /// and broadcasts the selection; if resolving fails, the panel is still shown but no
        /// message is sent.
        /// </summary>
        private async void ButtonSelectClick()
        {
            try
            {
                if (SelectedFolderItem != null)
                {
                    // finally we grab the selected equipmentobject data as the final selected object and send it to the SelectedObjects
                    var ok = await SetKeyValueDescriptionFor(_equipmentObject, SelectedFolderItem.Row);
                    if (!ok)
                    {
                        MainWindowViewModel.DisplaySearchPanel();
                        return;
                    }

                    MainWindowViewModel.DisplaySearchPanel();

                    // Every selection sends the same _equipmentObject instance together with the
                    // chosen row; SelectedViewModel registers for this message type.
                    _mainWindowViewModel.MessengerInstance.Send(
                        new ConnectedObjectWasSelectedMessage(_equipmentObject, SelectedFolderItem.Row));
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }
        #endregion

        #region TreeView Selected Item methods

        /// <summary>
        /// Only records the clicked item; SelectedFolderItem is an auto-property, so no change
        /// notification is raised.
        /// </summary>
        private void TreeSelected(Library.ConnectedObjectsServices.Entites.TreeViewFolderItem sender)
        {
            SelectedFolderItem = sender;
        }

        #endregion
    }
}
