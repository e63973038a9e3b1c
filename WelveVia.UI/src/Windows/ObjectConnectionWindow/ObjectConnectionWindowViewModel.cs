/*
 * Builds and drives the view model of a tabbed search window whose tabs depend on the kind of
 * connected object being searched. The constructor creates the Advanced query, Selected and
 * Recently Used tabs, applies the starting object through OnSelectedConnectionViewChanged, and
 * subscribes to tab activation requests on a private Messenger. OnSelectedConnectionViewChanged
 * swaps in find-document, equipment or document-folder tabs, or sizes the window by column count.
 * DisplayResultsPanel and DisplaySearchPanel move the window between its result and search modes.
 * Window size, location and result column widths go to the shared WelralinGlobals instance, which
 * later windows read back; CleanUp writes them and then cleans up every registered child view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing; 
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using Welralin.Fnd.Base;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Library;
using WelveVia.Library;
using WelveVia.Library.Entities;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;
using WelveVia.UI.Properties;
using WelveVia.UI.SearchDialogLogic.Messages;
using WelveVia.UI.Views;
using WelveVia.UI.Views.Predefined;
using WelveVia.UI.Views.Query;
using WelveVia.UI.Views.Results;
using WelveVia.UI.Views.Selected;
using WelveVia.UI.Views.SearchByField;
using WelveVia.UI.Views.SearchByObject;
using WelveVia.UI.Views.SearchTab.DocumentFolderView;
using WelveVia.UI.Views.SearchTab.EquipmentObjectsView;
using WelveVia.UI.Views.MostRecentlyUsed;
using Forms = System.Windows.Forms;
using JaltaRix.ApplicationAPI;
using JaltaRix;
using Newtonsoft.Json.Utilities;
using WelveVia.UI.Helpers;

namespace WelveVia.UI.Windows.ObjectConnectionWindow
{
    public class ObjectConnectionWindowViewModel : ViewModelBase
    {
        //==========================================================================
        private readonly WelralinTabControl.WelralinTabPage _selectedTabPage;

        private readonly IApplicationApi _applicationObject =
            Globals.Instance.ApplicationApi;

        /// <summary>
        /// The connected object last applied by OnSelectedConnectionViewChanged; it is compared by
        /// reference to skip re-applying the same object, and DisplaySearchPanel reads its column
        /// count.
        /// </summary>
        private ConnectedObject _targetConnectedObject;

        private DataAccess _da = new DataAccess();
        /// <summary>
        /// Shared settings object that holds the saved search window size, location and result
        /// column widths, so a new window can reopen with the layout of the previous one.
        /// </summary>
        private WelralinGlobals _globals = WelralinGlobals.Instance(false);

        /// <summary>
        /// Whether or not the window is opened for the file selection dialog context
        /// </summary>
        private bool _isFileSelecting;
        /// <summary>
        /// Should the results dialog simply grab the first result?
        /// </summary>
        private bool _selectMRUDocument;

        private ADDOMSOType _applicationType;
        private bool _enableWindowOpen; 
        private bool _isCheckInWindow; 
        private SearchByFieldViewModel ResultWindowForCheckIn;
        /// <summary>
        /// Child view models whose CleanUp is awaited, in the order they were added, when this
        /// window's CleanUp runs.
        /// </summary>
        private readonly List<SearchDialogBaseViewModel>
            _viewModelsToCleanUpCollection =
                new List<SearchDialogBaseViewModel>();


        private ObservableCollection<WelralinTabControl.WelralinTabPage> _tabPages;
        private WelralinTabControl.WelralinTabPage _selectedTab;

        private ResultsViewModel _resultsViewModel;
        private bool _hasSelectedResults;

        private SearchDocumentBaseViewModel
            _searchDocumentContext;


        public string _selectedObject;
        private string _subtitle;
        private MainWindowMode _windowMode;

        /// <summary>
        /// Both sizes start at the minimums, so SetWindowLocation in the constructor centres a 650
        /// by 296 window.
        /// </summary>
        private int _windowHeight = MinWindowHeight;
        private int _windowWidth = MinWindowWidth;
        private const int MinWindowHeight = 296;
        private const int MinWindowWidth = 650;
        private SizeToContent _windowSizeToContent;

        #region Construction and Properties

        public ObjectConnectionWindowViewModel(
            ADDOMSOType applicationType,
            ConnectedObject targetConnectionObject = null,
            bool singleSelection = false, 
            bool fileSelecting = false, 
            List<WelralinConnectionObject> selectedObjects = null, string builtinQuery = null, string cmdParameters = null, bool executeSearch = false, bool enableWindowOpen = true, 
            bool isCheckInWindow = false, 
            bool selectMRUDocument = false)
        {
            try
            {
                this.MessengerInstance = new Messenger();
                this.WindowMode =
                    MainWindowMode.Search;

                this.TabPages =
                       new ObservableCollection<
                           WelralinTabControl.WelralinTabPage>();
                this.SingleSelection = singleSelection;
                this.CommandLineParameters = cmdParameters;
                this._isFileSelecting = fileSelecting;
                this._selectMRUDocument = selectMRUDocument;
                this._isCheckInWindow = isCheckInWindow; 
                this._enableWindowOpen = enableWindowOpen; 
                this._applicationType = applicationType; 
                // An object described as "document revision" in any letter case gets an empty
                // label; with no target object the null-conditional yields null, which differs
                // from the literal, so SelectedObject becomes null.
                this.SelectedObject = targetConnectionObject?.ObjectNameDescription.ToLower() != "document revision" ?  targetConnectionObject?.ObjectNameDescription : String.Empty;

                // Add Selected page first (don't add it within the View? Add it here instead)
                var selectedVm = new SelectedViewModel(this);

                this._selectedTabPage =
                    new WelralinTabControl.WelralinTabPage(
                        Resources.titleSelected,
                        selectedVm, typeof(SelectedView));
                selectedVm.TabPageBoundedToThisViewModel = this._selectedTabPage;

                // The Selected tab is shown only when it starts with at least one object; an empty
                // or null list keeps it collapsed.
                if (selectedObjects != null)
                { 
                    selectedVm.SelectedConnectedObjectsList.AddRange(
                        selectedObjects);
                    this._selectedTabPage.Visibility =
                        selectedObjects.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    this._selectedTabPage.Visibility = Visibility.Collapsed;
                }

                OasVersion = "OAS " + WelralinRegistry.ReadLocalMachine("Configuration", "SetupVersion", "", true); 
                 
                // Runs before any mode change, so the fallback centring uses the minimum window
                // size.
                this.SetWindowLocation();


                var queryViewModel =
                    new QueryViewModel(this, targetConnectionObject,
                        builtinQuery, executeSearch);

                this.ObjectConnectionResultsViewModel =
                    new ResultsViewModel(this);

                // A DOC_FOLDER view is given its own view name as base view name before the mode
                // checks in OnSelectedConnectionViewChanged run.
                if (targetConnectionObject != null && targetConnectionObject.ViewName.ToUpper() == "DOC_FOLDER")
                {
                    targetConnectionObject.BaseViewName = targetConnectionObject.ViewName;
                }
                if (!string.IsNullOrEmpty(targetConnectionObject?.ViewName))
                {
                    // Runs while TabPages is still empty, so any find-document, equipment or
                    // folder tabs inserted at index 0 end up before the Advanced, Selected and
                    // Recently Used tabs added below. For a find-document object the order is By
                    // Field, By Object, Predefined, Advanced, Selected, Recently Used.
                    this.OnSelectedConnectionViewChanged(
                        targetConnectionObject, queryViewModel);
                }
                
                WelralinTabControl.WelralinTabPage
                    mruTab = null; 
                // The Recently Used tab is omitted for the SUPPLIER_CUSTOMER_LOV view and hidden
                // when a built-in query is passed in.
                if (targetConnectionObject?.ViewName != "SUPPLIER_CUSTOMER_LOV")
                {
                    var mruVm = new MRUMainViewModel(this, _isFileSelecting, _selectMRUDocument);

                    mruTab
                        = new WelralinTabControl.WelralinTabPage(
                            Properties.Resources.titleRecentlyUsed,
                            mruVm,
                               typeof(MRUMainView));
                    mruVm.TabPageBoundedToThisViewModel = mruTab; 

                    if (!string.IsNullOrEmpty(builtinQuery))
                    {
                        mruTab.Visibility = Visibility.Collapsed;
                    }

                    this._viewModelsToCleanUpCollection.Add(mruVm);
                }

                var queryTab
                    = new WelralinTabControl.WelralinTabPage(
                        Properties.Resources.tabAdvanced,
                        queryViewModel,
                        typeof(QueryView));
                queryViewModel.TabPageBoundedToThisViewModel = queryTab; 

                this.TabPages.Add(queryTab);
                this.TabPages.Add(this._selectedTabPage);
                if (mruTab != null)
                    this.TabPages.Add(mruTab);
                this._viewModelsToCleanUpCollection.Add(queryViewModel);
                this._viewModelsToCleanUpCollection.Add(this.ObjectConnectionResultsViewModel);
                this._viewModelsToCleanUpCollection.Add(selectedVm);
                
                // Use Messenger to activate a specific tab instead of Message Bus.
                // Message Bus solution is not suitable since it may cause a wrong 
                // cast exception if there are 2 or more instances of this class 
                // registered for messages of this type.
                MessengerInstance.Register<SetActiveTabMessage>(this, SetActiveTabPage);
            }
            catch (Exception ex)
            {
                // Any failure while building is logged and shown to the user; the window keeps
                // whatever tabs and state were set up before the exception.
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.DISPLAYMESSAGE);

                WelralinDialog.ShowMessage(ex.Message,
                    Resources.titleOAS, MessageBoxButton.OK
                    );
            }
        }

        

        /// <summary>
        /// Returns the index of the first screen whose bounds contain the point, or 0 when no
        /// screen contains it.
        /// </summary>
        private int GetScreenIndex(System.Drawing.Point mousePoint)
        {
            for (int i = 0; i < Forms.Screen.AllScreens.Count(); i++)
            {
                Rectangle screen = Forms.Screen.AllScreens[i].Bounds;
                if (screen.Contains(mousePoint))
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Places the window at the saved location, or centres it on the screen under the mouse
        /// cursor. Each coordinate falls back on its own when its saved value is 0. Example: a
        /// cursor screen with left 1920 and width 1920 and a 650 wide window gives 1920 + (1920 -
        /// 650) / 2 = 2555, using integer division.
        /// </summary>
        public void SetWindowLocation()
        {
            //Placing window based on mouse cursor position
            var screen = Forms.Screen.FromPoint(Forms.Cursor.Position);
            int currentScreen = GetScreenIndex(Forms.Cursor.Position);
            double fixWindowWidth = SystemParameters.VirtualScreenWidth / Forms.Screen.AllScreens.Count();

            //subtraction for aligning the window in the middle of different resolution screens both vertically and horizontally 
            this.LocationLeft = _globals.SearchWindowLocation.Item1 != 0 ? _globals.SearchWindowLocation.Item1 :
                 screen.Bounds.Left + (screen.Bounds.Width - WindowWidth) / 2;
            this.LocationTop = _globals.SearchWindowLocation.Item2 != 0 ? _globals.SearchWindowLocation.Item2 :
                 screen.Bounds.Top + (screen.Bounds.Height - WindowHeight) / 2;

            // If the left edge is before the virtual screen's left, or the right edge passes the
            // virtual screen width, the window is centred horizontally across the whole virtual
            // screen instead.
            if (this.LocationLeft < SystemParameters.VirtualScreenLeft ||
                this.LocationLeft + this.WindowWidth > SystemParameters.VirtualScreenWidth)
            {
                this.LocationLeft = (SystemParameters.VirtualScreenWidth - this.WindowWidth) / 2d;
            }

            if (this.LocationTop < SystemParameters.VirtualScreenTop ||
                this.LocationTop + this.WindowHeight > SystemParameters.VirtualScreenHeight)
            {
                this.LocationTop = (SystemParameters.VirtualScreenHeight - this.WindowHeight) / 2d;
            }
        }

        public ObservableCollection
                <WelralinFndWPF.Controls.WelralinTabControl.WelralinTabPage> TabPages
        {
            get
            {
                return this._tabPages;
            }

            set
            {
                this._tabPages = value;
                RaisePropertyChanged(() => TabPages);
            }
        }

        public WelralinTabControl.WelralinTabPage SelectedTab
        {
            get
            {
                return this._selectedTab;
            }

            set
            {
                // Assigning the tab that is already selected does nothing, so no duplicate
                // SelectedTabWasChangedMessage is sent.
                if (this._selectedTab != value)
                {
                    this._selectedTab = value;
                    RaisePropertyChanged(() => SelectedTab);

                    // Delegate Update selection functionality to its VM
                    // so it would perform proper actions which required to reflect
                    // changes in the UI.
                    this.MessengerInstance.Send(
                        new SelectedTabWasChangedMessage(this._selectedTab));
                }
            }
        }

        

        public ResultsViewModel ObjectConnectionResultsViewModel
        {
            get { return _resultsViewModel; }
            set
            {
                _resultsViewModel = value;
                RaisePropertyChanged(() => ObjectConnectionResultsViewModel);
            }
        }

        /// <summary>
        /// Besides storing the flag, shows or collapses the Selected tab to match, but only once
        /// some tab has been selected.
        /// </summary>
        public bool HasSelectedResults
        {
            get { return _hasSelectedResults; }
            set
            {
                _hasSelectedResults = value;
                RaisePropertyChanged(() => HasSelectedResults);

                if (_selectedTab != null)
                {
                    this._selectedTabPage.Visibility =
                        _hasSelectedResults ? Visibility.Visible : Visibility.Collapsed;
                }
                
            }
        }
         
       
        public SearchDocumentBaseViewModel
            FindDocumentResultViewModel
        {
            get { return this._searchDocumentContext; }
            set
            {
                this._searchDocumentContext = (SearchDocumentBaseViewModel) value;
                RaisePropertyChanged(() => this.FindDocumentResultViewModel);
            }
        }

        public string OasVersion { get; set; } 

        public string Title
        {
            get { return Resources.titleSearchFind; }
        }

        public string SelectedObject
        {
            get { return _selectedObject; }
            set
            {
                this._selectedObject = value;
                RaisePropertyChanged(() => SelectedObject);
            }
        }

        /// <summary>
        /// Title is raised too, so bindings on the title refresh whenever the subtitle changes.
        /// </summary>
        public string Subtitle
        {
            get { return _subtitle; }
            set
            {
                this._subtitle = value;
                RaisePropertyChanged(() => Subtitle);
                RaisePropertyChanged(() => Title);
            }
        }

        public bool SingleSelection { get; private set; }

        public string CommandLineParameters { get; private set; }

        public Messenger MessengerInstance { get; private set; }

        public MainWindowMode WindowMode
        {
            get { return _windowMode; }
            set
            {
                _windowMode = value;

                RaisePropertyChanged(() => WindowMode);
            }
        }

        /// <summary>
        /// The size setters raise PropertyChanged only for a value that differs from the current
        /// one.
        /// </summary>
        public int WindowHeight
        {
            get { return this._windowHeight; }
            set
            {
                if (value != this._windowHeight)
                {
                    this._windowHeight = value;
                    RaisePropertyChanged(() => WindowHeight);
                }
            }
        }

        public int WindowWidth
        {
            get { return this._windowWidth; }
            set
            {
                if (value != this._windowWidth)
                {
                    this._windowWidth = value;
                    RaisePropertyChanged(() => WindowWidth);
                }
            }
        }

        public SizeToContent WindowSizeToContent
        {
            get { return _windowSizeToContent; }
            set
            {
                if (value != _windowSizeToContent)
                {
                    _windowSizeToContent = value;
                    RaisePropertyChanged(() => this.WindowSizeToContent);
                }
            }
        }
        
        /// <summary>
        /// Plain auto-properties with no change notification; the view writes them back and CleanUp
        /// saves them as the window location.
        /// </summary>
        public double LocationLeft { get; set; }
        public double LocationTop { get; set; }

        #endregion

        #region Public methods
        
        /// <summary>
        /// Ensures that correct tab will be selected
        /// </summary>
        /// <param name="message"><see cref="SetActiveTabMessage"/></param>
        private void SetActiveTabPage(SetActiveTabMessage message)
        {
            if (message.NewActiveTab != null)
            {
                this.SelectedTab = message.NewActiveTab;
            }
        }

        /// <summary>
        /// Adds search by business object tab
        /// </summary>
        /// <param name="queryViewModel">Query object</param>
        private void AddFindDocumentTabs(QueryViewModel queryViewModel)
        {
            try
            {
                var byFieldVm =
                    new SearchByFieldViewModel(
                                    this, queryViewModel, this._isFileSelecting, 
                        this._applicationType, this._enableWindowOpen, false);
                var byObjectVm =
                    new SearchByObjectViewModel(
                        this, queryViewModel,
                        this._isFileSelecting, this._applicationType);
                var predefinedVm =
                    new PredefinedViewModel(
                        this, queryViewModel,
                        this._isFileSelecting, this._applicationType);

                _viewModelsToCleanUpCollection.Add(byFieldVm);
                _viewModelsToCleanUpCollection.Add(byObjectVm);
                _viewModelsToCleanUpCollection.Add(predefinedVm);

                var searchByFields =
                    new WelralinTabControl.WelralinTabPage(Resources.SearchByField,
                        byFieldVm, typeof(SearchByFieldView));

                var searchByObject =
                    new WelralinTabControl.WelralinTabPage(Resources.SearchByObject,
                        byObjectVm, typeof(SearchByObjectView));

                var predefinedTab =
                    new WelralinTabControl.WelralinTabPage(Resources.tabPredefined,
                        predefinedVm, typeof(PredefinedView));

                this.TabPages.Insert(0, searchByFields);
                this.TabPages.Insert(1, searchByObject);
                this.TabPages.Insert(2, predefinedTab);

                this.SelectedTab = searchByFields;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.DISPLAYMESSAGE);

                WelralinDialog.ShowMessage(ex.Message,
                    Resources.titleOAS, MessageBoxButton.OK
                    );
            }
        }

        /// <summary>
        /// For the check-in window the By Field view model is created once with no tab of its own.
        /// The third argument is always true here, and later calls reuse the first instance.
        /// DisplayResultsPanel falls back to it when no By Field tab exists.
        /// </summary>
        private void AddDocumentResultWindowForCheckIn(QueryViewModel queryViewModel)
        {
            if (ResultWindowForCheckIn == null)
            {
                ResultWindowForCheckIn =
                    new SearchByFieldViewModel(
                        this, queryViewModel, true, 
                        _applicationType, _enableWindowOpen, _isCheckInWindow);
                _viewModelsToCleanUpCollection.Add(ResultWindowForCheckIn);
            }
        }

        /// <summary>
        /// Removes search by business object tab
        /// </summary>
        private void RemoveFindDocumentTabs()
        {
            try
            {
                var searchByFieldTab = this.TabPages.FirstOrDefault(
                    page => page.Header == Resources.SearchByField);

                if (searchByFieldTab != null)
                {
                    this.TabPages.Remove(searchByFieldTab);
                }

                var searchByObjectTab = this.TabPages.FirstOrDefault(
                    page => page.Header == Resources.SearchByObject);

                if (searchByObjectTab != null)
                {
                    this.TabPages.Remove(searchByObjectTab);
                }

                var predefinedTab = this.TabPages.FirstOrDefault(
                    page => page.Header == Resources.tabPredefined);

                if (predefinedTab != null)
                {
                    this.TabPages.Remove(predefinedTab);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.DISPLAYMESSAGE);
                     WelralinDialog.ShowMessage(ex.Message,
                    Resources.titleOAS, MessageBoxButton.OK
                    );
            }
        }

        /// <summary>
        /// Inserts one Search tab for the current target object at the front and selects it.
        /// </summary>
        private void AddEquipmentObjectTabs()
        {
            try
            {
                var searchVm =
                              new EquipmentObjectsViewModel(this,
                                  this._targetConnectedObject);
                var searchTab =
                     new WelralinTabControl.WelralinTabPage(Resources.Search,
                         searchVm, typeof(EquipmentObjectsView));

                this.TabPages.Insert(0, searchTab);

                this.SelectedTab = searchTab;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message,
                    WELRALINTraceStatus.DISPLAYMESSAGE);
                 WelralinDialog.ShowMessage(ex.Message,
                    Resources.titleOAS,
                    MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Removes equipment object tabs
        /// </summary>
        private void RemoveEquipmentObjectTabs()
        {
            try
            {
                var searchTab = this.TabPages.FirstOrDefault(
                    page => page.Header == Resources.Search);
                if (searchTab != null)
                {
                    this.TabPages.Remove(searchTab);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message,
                     WELRALINTraceStatus.DISPLAYMESSAGE);
                     WelralinDialog.ShowMessage(ex.Message,
                    Resources.titleOAS,
                    MessageBoxButton.OK);
            }
        }
        //Document Folder related 
        private void AddDocumentFolderTabs()
        {
            try
            {
                var FolderVm =
                    new DocumentFolderViewModel(this,
                        this._targetConnectedObject);
                var foldersearchTab =
                    new WelralinTabControl.WelralinTabPage(Resources.Search,
                        FolderVm, typeof(DocumentFolderView));

                this.TabPages.Insert(0, foldersearchTab);

                this.SelectedTab = foldersearchTab;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message,
                    WELRALINTraceStatus.DISPLAYMESSAGE);
                WelralinDialog.ShowMessage(
                    ex.Message,
                    Resources.titleOAS,
                    MessageBoxButton.OK);
            }
        }

        private void RemoveDocumentFolderTabs()
        {
            try
            {
                var searchTab = this.TabPages.FirstOrDefault(
                    page => page.Header == Resources.Search);
                if (searchTab != null)
                {
                    this.TabPages.Remove(searchTab);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message,
                    WELRALINTraceStatus.DISPLAYMESSAGE);
                WelralinDialog.ShowMessage(ex.Message,
                    Resources.titleOAS,
                    MessageBoxButton.OK);
            }
        }


        /// <summary>
        /// Executed if ConnectedObject has been changed
        /// </summary>
        /// <param name="selectedConnectedObject">
        /// New selected <see cref="ConnectedObject"/>
        /// </param>
        /// <param name="queryViewModel">
        /// <see cref="QueryViewModel"/>
        /// </param>
        public void OnSelectedConnectionViewChanged(
            ConnectedObject selectedConnectedObject, QueryViewModel queryViewModel)
        {
            try
            {
                if (selectedConnectedObject == null ||
                    selectedConnectedObject == this._targetConnectedObject)
                {
                    return;
                }

                this._targetConnectedObject = selectedConnectedObject;

                // An empty base view name is replaced by the "<Temporary>" marker so the mode
                // checks see a non-empty value. It is cleared again only in the final branch.
                if (string.IsNullOrEmpty(selectedConnectedObject.BaseViewName))
                {
                    selectedConnectedObject.BaseViewName = "<Temporary>";
                }

                if (selectedConnectedObject.MatchesToFindDocumentMode())
                {

                    // Apply Predefined object view model with several tabs
                    this.RemoveFindDocumentTabs();
                    this.RemoveEquipmentObjectTabs();
                    // The check-in window gets no search tabs, only the hidden By Field view model
                    // used for its results.
                    if(!_isCheckInWindow)
                        this.AddFindDocumentTabs(queryViewModel);
                    else
                        this.AddDocumentResultWindowForCheckIn(queryViewModel);
                }
                    
                else if (selectedConnectedObject.MatchesToEquipmentObjectMode())
                {
                    this.RemoveFindDocumentTabs();
                    this.RemoveEquipmentObjectTabs();
                    this.AddEquipmentObjectTabs();
                }
                else if (selectedConnectedObject.MatchesToDocumentFolderMode()) /* Add for Document Folder related */
                {
                    this.RemoveFindDocumentTabs();
                    // Removing Search tabs also removes an equipment tab here, because both kinds
                    // share that header.
                    this.RemoveDocumentFolderTabs();
                    this.AddDocumentFolderTabs();
                }
                else
                {
                    // A plain business object restores the empty base view name only when the
                    // marker is still there, drops every mode-specific tab and sizes the window
                    // from its column count.
                    if (selectedConnectedObject.BaseViewName == "<Temporary>")
                    {
                        selectedConnectedObject.BaseViewName = string.Empty;
                    }

                    this.RemoveFindDocumentTabs();
                    this.RemoveDocumentFolderTabs();
                    this.RemoveEquipmentObjectTabs();
                    SetWindowHeight(selectedConnectedObject.Columns.Count);
                }

            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message,
                    WELRALINTraceStatus.DISPLAYMESSAGE);

                WelralinDialog.ShowMessage(ex.Message,
                    Resources.titleOAS, MessageBoxButton.OK
                    );
            }
        }


        /// <summary>
        /// Up to 12 fields lets the window fit its height to the content; more fields give a fixed
        /// 480 height. The field is assigned and the notification raised directly, so the view is
        /// told even when the value is unchanged. Example: 1 field first gives Height, then Manual;
        /// 20 fields give Manual and 480; 0 fields give Height.
        /// </summary>
        public void SetWindowHeight(int countFields)
        {
            if (countFields <= 12)
            {
                //Avoids a crash when you select no in 'Are you sure you want to unassign..' dialog or Yes if attachment was deleted before
                _windowSizeToContent = SizeToContent.Height;
                this.RaisePropertyChanged(() => this.WindowSizeToContent);
            }
            else
            {
                this.WindowSizeToContent = SizeToContent.Manual;
                this.WindowHeight = 480;
            }

            if (countFields == 1)
            {
                // this is to ensure the seach auto pops when the connected object 
                //only have one column :/
                this.WindowSizeToContent = SizeToContent.Manual;
                this.RaisePropertyChanged(() => this.WindowSizeToContent);
            }
        }


        /// <summary>
        /// Switches the window to results mode; an empty object name leaves everything unchanged.
        /// "DocIssue" selects find-document results and every other name selects business object
        /// results.
        /// </summary>
        public void DisplayResultsPanel(string selectedConnectedObjectName, string selectedConnectedObjectDescription = "")
        {
            if (string.IsNullOrEmpty(selectedConnectedObjectName))
            {
                return;
            }

            this.SelectedObject = selectedConnectedObjectDescription;

            if (selectedConnectedObjectName == "DocIssue")
            {
                // This operation is performed by tab page view model so we leave here getting
                // search doc context pending.
                var vm = this.SelectedTab.ViewModel
                    as SearchDocumentBaseViewModel;
                if (vm != null)
                {
                    vm.FilterText = string.Empty;
                }

                // Otherwise the By Field tab's view model is used, or the check-in view model when
                // that tab is absent, which may still be null.
                if (vm == null)
                {
                    var resultWindowForFindDocumentsVM = this.TabPages.FirstOrDefault(
                        w => w.Header == Properties.Resources.SearchByField);
                    if (resultWindowForFindDocumentsVM != null)
                        vm = (SearchDocumentBaseViewModel) resultWindowForFindDocumentsVM.ViewModel;
                    else
                        vm = this.ResultWindowForCheckIn; 
                }


                this.FindDocumentResultViewModel = vm;
                this.WindowMode = MainWindowMode.FindDocumentResults;
            }
            else
            {
                this.WindowMode = MainWindowMode.BussinessObjectResults;
            }

            // Width comes from the saved result size, or 1000 when none is saved.
            WindowWidth = _globals.SearchWindowSize.Item1 != 0 ? _globals.SearchWindowSize.Item1 : 1000;

            // A saved height fixes the window size. Without one the height fits the content, but
            // is capped at 500 once the current WindowHeight is above 500.
            if (this._globals.SearchWindowSize.Item2 != 0)
            {
                this.WindowSizeToContent = SizeToContent.Manual;
                this.WindowHeight = this._globals.SearchWindowSize.Item2;
            }
            else
            {
                this.WindowSizeToContent = SizeToContent.Height;
                if (this.WindowHeight > 500)
                {
                    this.WindowSizeToContent = SizeToContent.Manual;
                    this.WindowHeight = 500;
                }
            }
        }

        /// <summary>
        /// Returns to search mode. The result size is saved first so the next DisplayResultsPanel
        /// reopens at it, and then the width is reset to the minimum of 650.
        /// </summary>
        public void DisplaySearchPanel()
        {
            this._globals.SearchWindowSize =
                new Tuple<int, int>(this.WindowWidth, this.WindowHeight);
            this.WindowMode = MainWindowMode.Search;
            this.WindowWidth = ObjectConnectionWindowViewModel.MinWindowWidth;

            // With no target object the height goes back to 296. Otherwise objects with up to 12
            // columns fit to content, and larger ones get a height of 480.
            if (this._targetConnectedObject == null)
            {
                this.WindowHeight = ObjectConnectionWindowViewModel.MinWindowHeight;
            }
            else
            {
                // Take carea of window sizing here.
                if (this._targetConnectedObject.Columns.Count <= 12)
                {
                    this.WindowSizeToContent = SizeToContent.Height;
                }
                else
                {
                    this.WindowHeight = 480;
                }
            }
        }
        #endregion
        /// <summary>
        /// Saves the window layout to the shared globals, then awaits each registered child view
        /// model's CleanUp one at a time in registration order, and finally clears all Messenger
        /// registrations.
        /// </summary>
        public async Task CleanUp()
        {
            // Save main window size in globals in order to restore it properly later
            if (this.WindowMode !=
                MainWindowMode.Search)
            {
                this._globals.SearchWindowSize =
                    new Tuple<int, int>(this.WindowWidth, this.WindowHeight);
            }
            // The location is always saved, truncated to whole pixels, so 2555.7 becomes 2555. A
            // saved coordinate of 0 is treated as unset by SetWindowLocation, which then centres
            // the window on that axis.
            _globals.SearchWindowLocation = new Tuple<int, int>((int)this.LocationLeft, (int)this.LocationTop);
            var origVm = this.FindDocumentResultViewModel;
            if (origVm != null)
            {
                // Result column widths are saved only when a find-document result view model has
                // been shown.
                _globals.SearchWindowResultCol = new Tuple<int, int, int, int, int, int, int>(origVm.Col1Width,
                    origVm.Col2Width,
                    origVm.Col3Width, origVm.Col4Width, origVm.Col5Width, origVm.Col6Width, origVm.Col7Width);
            }

            foreach (SearchDialogBaseViewModel _viewModel in this._viewModelsToCleanUpCollection)
            {
                await _viewModel.CleanUp();
            }

            this.MessengerInstance.ResetAll();
        }
    }
}
