/*
 * Shows a folder tree for one connected object and lets the user either hand the chosen folder row
 * back to the main window or open it through a launched URL. The view model's constructor picks
 * the tree definition whose ViewName matches the object, then starts an async load of the
 * first-level folders into DocumentFolderTree. Each loaded item, root or child, gets the
 * TreeExpanded and TreeSelected callbacks, so expanding fetches children on demand and selecting
 * sets SelectedFolderItem, which both commands read. Two display flags are persisted through
 * WelralinRegistry under the Configuration key as they are set.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using WelralinFndWPF.Controls;
using Welralin.Fnd.Base;
using JaltaRix;
using Welralin.Fnd.Library;
using WelralinFndWPF.Infrastructure;
using WelveVia.Library.ConnectedObjectsServices;
using WelveVia.Library.ConnectedObjectsServices.Entites;
using WelveVia.Library.ConnectedObjectsServices.Enums;
using WelveVia.Library.Entities;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using WelveVia.UI.SearchDialogLogic.Messages;
using static JaltaRix.Globals;
using Welralin.Fnd.DataAccess;

namespace WelveVia.UI.Views.SearchTab.DocumentFolderView
{
    /// <summary>
    /// Interaction logic for DocumentFolderView.xaml
    /// </summary>
    public partial class DocumentFolderView
    {
        public DocumentFolderView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Construction requires a non-null connected object and a tree definition matching its
    /// ViewName; if either is missing, a NullReferenceException is thrown before any loading
    /// starts.
    /// </summary>
    public class DocumentFolderViewModel : SearchDialogBaseViewModel
    {
        private ObjectConnectionWindowViewModel _mainWindowViewModel;

        private readonly TreeFolderDefinition _treeViewDefinition;
        /// <summary>
        /// Holds the Query composed in LoadDocumentFolders and serves both the first-level and the
        /// child folder fetches.
        /// </summary>
        private readonly ConnectedObjectsAsyncService _connectedObjectServiceForDocumentFolders;
        private ICommand _openTreeViewSelectedItemInIfsExplorer;
        private ICommand _buttonSelectClickCommand;

        /// <summary>
        /// The caller's object itself, not a copy: its column filters are cleared during loading,
        /// and its key values feed the URL and the selection message.
        /// </summary>
        private readonly ConnectedObject _documentFolderObject;

        public DocumentFolderViewModel(ObjectConnectionWindowViewModel mainWindowViewModel, ConnectedObject targetConnectedObject)
        {
            if (targetConnectedObject == null)
                throw new NullReferenceException("Document Folder View model: targetConnectedObject is null");

            _documentFolderObject = targetConnectedObject;

            MainWindowViewModel = mainWindowViewModel;

            _connectedObjectServiceForDocumentFolders = new ConnectedObjectsAsyncService();
            // FirstOrDefault yields null when no definition has the same ViewName, which the check
            // below turns into an exception.
            _treeViewDefinition = _connectedObjectServiceForDocumentFolders.TreeDefinition.FirstOrDefault(t => t.ViewName == _documentFolderObject.ViewName);

            if (_treeViewDefinition == null)
            {
                throw new NullReferenceException("TreeViewDefinition for Document folder is Null");
            }

            DocumentFolderTree = new ObservableCollection<TreeViewFolderItem>();

            // LoadDocumentFolders is async void, so the constructor returns before any folders
            // arrive, and load failures surface through ShowError rather than to whoever created
            // this view model.
            LoadDocumentFolders();
        }

        /// <summary> Gets the tree.</summary>
        public ObservableCollection<TreeViewFolderItem> DocumentFolderTree { get; set; }


        /// <summary> Gets the selected folder item.</summary>
        public TreeViewFolderItem SelectedFolderItem { get; set; }

        /// <summary>
        /// Open  treeView selected item Url In Ifs Explorer
        /// </summary>
        public ICommand OpenTreeViewSelectedItemInIfsExplorer
        {
            // Created once on first access with no CanExecute, so it is always enabled; the
            // handler itself ignores a missing selection.
            get { return _openTreeViewSelectedItemInIfsExplorer ?? (_openTreeViewSelectedItemInIfsExplorer = new RelayCommand(OnOpenTreeViewSelectedItemInIfsExplorer)); }
        }

        /// <summary> Gets the select button command.</summary>
        public ICommand ButtonSelectClickCommand
        {
            get
            {
                // The CanExecute delegate keeps the select button disabled until TreeSelected has
                // stored a folder item.
                return _buttonSelectClickCommand ?? (_buttonSelectClickCommand = new RelayCommand(ButtonSelectClick,
                    () => SelectedFolderItem != null));
            }
        }
        // ------------------------------------------------------------------------

        /// <summary> Gets or sets the main window view model.</summary>
        public ObjectConnectionWindowViewModel MainWindowViewModel
        {
            get { return _mainWindowViewModel; }
            set
            {
                _mainWindowViewModel = value;
                RaisePropertyChanged(() => MainWindowViewModel);
            }
        }

        /// <summary>
        /// Backed by AGlobal.ShowLockedFolders rather than a field, so any other reader of that
        /// global sees the same value.
        /// </summary>
        public bool DisplayLockedFolders
        {
            get
            {
                return AGlobal.ShowLockedFolders;
            }
            set
            {
                AGlobal.ShowLockedFolders = value;

                // Runs after the assignment above, so reading DisplayLockedFolders here already
                // yields the new value.
                WelralinRegistry.WriteCurrentUser("Configuration", "ShowLockedFolders",
                    WelralinString.BoolToString(DisplayLockedFolders), false);
                RaisePropertyChanged(() => DisplayLockedFolders);
            }

        }

        public bool DisplayFoldersId
        {
            get
            {
                // The setting is read on every get; a missing or empty value counts as true, so
                // folder ids are shown by default, and any other string is parsed by StrToBoolT.
                var value = WelralinRegistry.ReadCurrentUser("Configuration", "ShowFolderId", false);
                return (string.IsNullOrEmpty(value) ? true : WelralinString.StrToBoolT(value));
            }
            set
            {
                WelralinRegistry.WriteCurrentUser("Configuration", "ShowFolderId",
                    WelralinString.BoolToString(value), false);
                RaisePropertyChanged(() => DisplayFoldersId);
            }
        }


        /// <summary>
        /// Loads the folder tree.
        /// </summary>
        private async void LoadDocumentFolders()
        {
            try
            {
                // When the connection's IFSVersion equals the value tested below, excludeFilter
                // stays empty, so FilterDescription is formatted with an empty argument.
                string excludeFilter = String.Empty;
                if (AGlobal.Connection.IFSVersion != ADDOIFSVersion.Aurena)
                {
                    excludeFilter = Globals.ReadExcludeFilter();
                }
                var filterFolder = string.Format(_treeViewDefinition.FilterDescription, excludeFilter);

                // Clears every non-empty column filter value on the shared connected object before
                // the query is composed.
                foreach (var col in _documentFolderObject.Columns.Where(col => !string.IsNullOrEmpty(col.FilterValue)))
                    col.FilterValue = string.Empty;

                _connectedObjectServiceForDocumentFolders
                        .Query = _connectedObjectServiceForDocumentFolders.ComposeSelectQuery(null, _documentFolderObject, false, false, false, filterFolder, _treeViewDefinition, true, string.Empty, true, true);

                // An empty query ends the load without an error, and the tree is left as it was
                // because the Clear below has not yet run.
                if (string.IsNullOrEmpty(_connectedObjectServiceForDocumentFolders.Query))
                    return;

                // The busy context is disposed when this block exits, including on the early
                // return after a null result or on an exception.
                using (MainWindowViewModel.GetBusyContext())
                {
                    // Clearing before the fetch keeps a repeated load from adding the roots twice.
                    DocumentFolderTree.Clear();

                    var firstLevelFolders = await _connectedObjectServiceForDocumentFolders.GetFirstLevelFoldersAsync(_treeViewDefinition, true);

                    if (firstLevelFolders == null)
                        return;

                    foreach (var folder in firstLevelFolders)
                    {
                        // The same two callbacks are attached to children in TreeExpanded, so
                        // every level of the tree reports expansion and selection back to this
                        // view model.
                        folder.OnTreeViewFolderItemExpanded = TreeExpanded;
                        folder.OnTreeViewFolderItemSelected = TreeSelected;

                        DocumentFolderTree.Add(folder);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are caught here because this async void method has no Task through which
                // a caller could observe them.
                WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.ERROR);
                ShowError(e.Message);
            }
        }

        /// <summary>
        /// Trees the expanded.
        /// </summary>
        /// <param name="folder">The folder.</param>
        private async void TreeExpanded(TreeViewFolderItem folder)
        {
            try
            {
                // Only an Empty folder fetches; because State becomes Loading before the await, a
                // second expand during the fetch skips the load instead of adding the children
                // twice.
                if (folder.State == TreeViewFolderState.Empty)
                {
                    folder.ChildrenFolders.Clear();
                    folder.State = TreeViewFolderState.Loading;

                    // Children are requested by the row's value in the definition's FolderId
                    // column, converted with ToString.
                    var children = await _connectedObjectServiceForDocumentFolders.GetFolderChildernAsync(folder.Row[_treeViewDefinition.FolderId].ToString(), _treeViewDefinition, true, false);
                    if (children == null)
                    {
                        // A null result marks the folder NoChildren, and since that is no longer
                        // Empty, later expands do not fetch again.
                        folder.State = TreeViewFolderState.NoChildren;
                        return;
                    }
                    foreach (var child in children)
                    {
                        child.OnTreeViewFolderItemExpanded = TreeExpanded;
                        child.OnTreeViewFolderItemSelected = TreeSelected;

                        folder.ChildrenFolders.Add(child);
                    }
                    // Full is set only after every child is added, so an expand of the same folder
                    // afterwards does nothing.
                    folder.State = TreeViewFolderState.Full;

                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.ERROR);
                ShowError(e.Message);
            }
        }

        /// <summary>
        /// Called when [open selected item in ifs explorer].
        /// </summary>
        private async void OnOpenTreeViewSelectedItemInIfsExplorer()
        {
            // No selection means nothing is opened and no message is shown.
            if (SelectedFolderItem == null)
                return;
            await OpenConnectedObjectInIfs(SelectedFolderItem.Row);
        }

        /// <summary>
        /// Opens connected object in ifs.
        /// </summary>
        /// <param name="selectedRow">The selected row.</param>
        /// <returns>Task.</returns>
        private async Task OpenConnectedObjectInIfs(DataRow selectedRow)
        {
            try
            {
                using (MainWindowViewModel.GetBusyContext())
                {
                    // Awaited first because the URL below is built from the object's
                    // ObjectKeyValue, KeyNames and ObjectNameValue; a false result stops before
                    // any URL is built.
                    if (!await SetKeyValueDescriptionFor(_documentFolderObject, selectedRow))
                        return;

                    // Get Parameters String.
                    var parametersForUrl = ConnectedObjectHelpers.GetParametersStringForUrl(_documentFolderObject.ObjectKeyValue, _documentFolderObject.KeyNames);

                    // Get Url by module, view, keys
                    var url = UrlConfig.DocumentInfoUrlForViewWithData(_documentFolderObject.ViewName, _documentFolderObject.ObjectNameValue, parametersForUrl);

                    // Open IfsExplorer
                    if (!string.IsNullOrEmpty(url))
                    {
                        // An empty URL from UrlConfig launches nothing and shows no error.
                        ProcessTools.LaunchUrl(url);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.ERROR);
                ShowError(e.Message);
            }
        }

        /// <summary>
        /// Buttons the select click.
        /// </summary>
        private async void ButtonSelectClick()
        {
            try
            {
                if (SelectedFolderItem != null)
                {
                    if (!await SetKeyValueDescriptionFor(_documentFolderObject, SelectedFolderItem.Row))
                    {
                        // On failure the search panel is still shown, but no selection message is
                        // sent.
                        MainWindowViewModel.DisplaySearchPanel();
                        return;
                    }

                    // Display search panel.
                    MainWindowViewModel.DisplaySearchPanel();

                    // Pass selected data to main view model.
                    _mainWindowViewModel.MessengerInstance.Send(new ConnectedObjectWasSelectedMessage(_documentFolderObject, SelectedFolderItem.Row));
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.ERROR);
                ShowError(e.Message);
            }
        }

        /// <summary>
        /// Assigned to every folder item as its selection callback; it only records the item for
        /// the select and open commands to read later.
        /// </summary>
        private void TreeSelected(TreeViewFolderItem sender)
        {
            SelectedFolderItem = sender;
        }

    }
}
