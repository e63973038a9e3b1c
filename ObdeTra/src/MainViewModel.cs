/*
 * Drives the check-in dialog: a new-document tab and a new-revision tab work over the same
 * DocumentViewModel rows, and the buttons act on whichever tab is selected. The constructor reads
 * window placement and structured-document preferences, builds and selects the tabs, and hooks
 * UpdateButtons and UpdateStructured onto DocumentViewModel's static checkbox events. It then
 * starts an asynchronous logon that loads the new-document tab and fills its data on the UI
 * dispatcher. The check-in commands delegate to the selected TabViewModel, then recompute which
 * buttons are enabled and visible. For Outlook, a mail already filed can be checked in again as a
 * new item, with ExecuteCheckinAsNewCommand swapping each row's mail properties;
 * SaveCheckInDialogSettings must run on close to unhook the static events and persist size,
 * position and column widths.
 */
namespace ObdeTra {
    using System.Windows.Forms;
    using System.Windows.Threading;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Threading.Tasks;
    using ObdeTra;
    using Welralin.Fnd.Base;
    using Welralin.Fnd.Globals;
    using Welralin.Fnd.Library;
    using static WelralinFndWPF.Controls.WelralinTabControl;
    using WelralinFndWPF.Infrastructure;
    using JaltaRix;
    using JaltaRix.ApplicationAPI;
    using JaltaRix.Dialogs;
    using ObdeTra.Controls;

    public class MainViewModel : ViewModelBase
    {
        ObservableCollection<WelralinTabPage> _tabPages;
        WelralinTabPage _selectedTab;
        string _targetEnvironment;
        int _windowHeight;
        int _windowWidth;
        bool _structuredDocuments;
        bool _enabledstructuredDocuments;
        bool _structuredDocumentsVisible;
        bool _checkinAsNewItem;
        bool _showDialogPending;
        /// <summary>
        /// These three flags are static, so every MainViewModel instance shares them and a new
        /// dialog starts with whatever the last one left; because the setters compare against that
        /// shared value, setting the same value again raises no change notification.
        /// </summary>
        static bool _checkinAsNewItemVisible;
        static bool _checkinAsNewItemAvailable;
        static bool _checkinAsNewItemError;
        /// <summary>
        /// Singleton holding the saved window size, position and column widths; SetWindowLocation
        /// reads it during construction and SaveCheckInDialogSettings writes it back on close.
        /// </summary>
        WelralinGlobals _globals = WelralinGlobals.Instance();
        bool _firstTime = true;
        /// <summary>
        /// Outlook or Desktop; it picks the config item names, whether check-in as new item and the
        /// structured-documents visibility apply, and which buttons ShowOrHideButtons considers.
        /// </summary>
        ADDOMSOType _applicationType;
        /// <summary>
        /// When true the dialog creates from a template: the title changes, the check-in buttons
        /// are hidden, the desktop Create button can show, and LogonAsync preselects the template's
        /// class and format.
        /// </summary>
        bool _createFromTemplate;
        /// <summary>
        /// Commands are created on first access and cached, so the view always binds to the same
        /// instances.
        /// </summary>
        ICommand _close;
        ICommand _checkInAndClose;
        ICommand _createAndContinue;
        ICommand _checkInAndRelease;
        // The handlers this dialog puts on DocumentViewModel's static events; the window's
        // closing removes them in SaveCheckInDialogSettings.
        EventHandler _updateButtons;
        EventHandler _updateStructured;

        public string OasVersion { get; set; }
        public string Title { get; private set; }

        public string StructureTitle
        {
            get { return Properties.Resources.StructuredDocuments_Text; }
        }

        public string CheckinAsNewTitle
        {
            get { return Properties.Resources.CheckinAsNewItem_Text; }
        }

        public string ReleaseTitle
        {
            get { return Properties.Resources.btnCheckinRelease_Text; }
        }

        public string CheckinTitle
        {
            get { return Properties.Resources.btnCheckin_Text; }
        }

        public string CreateTitle
        {
            get { return Properties.Resources.btnCreate_Text; }
        }

        /// <summary>
        /// Set by UpdateButtons: the close text once anything is checked in, the cancel text before
        /// that; the private setter raises nothing, so UpdateButtons raises the notification
        /// itself.
        /// </summary>
        public string CloseButtonCaption
        {
            get; private set;
        }

        /// <summary>
        /// Computed in UpdateButtons, which raises their change notifications by hand because these
        /// auto-properties do not.
        /// </summary>
        public bool CheckinButtonEnabled { get; private set; }
        public bool CreateButtonEnabled { get; private set; }
        /// <summary>
        /// Filled by ShowOrHideButtons from the configuration items; on Outlook
        /// CreateButtonIsVisible is never set there and keeps its default false.
        /// </summary>
        public bool CheckinButtonIsVisible { get; set; }
        public bool CreateButtonIsVisible { get; set; }
        public bool CheckinReleaseButtonIsVisible { get; set; }

        public ObservableCollection<WelralinTabPage> TabPages
        {
            get { return _tabPages; }
            set
            {
                _tabPages = value;
                RaisePropertyChanged(() => TabPages);
            }
        }

        /// <summary>
        /// Any tab switch refreshes the buttons and the selected tab's field flags. The value must
        /// be a tab whose ViewModel is a TabViewModel, since this setter and every command cast it
        /// without a check. The first assignment, in the constructor, always passes the inequality
        /// test because the field starts null.
        /// </summary>
        public WelralinTabPage SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                if(_selectedTab != value)
                {
                    _selectedTab = value;
                    RaisePropertyChanged(() => SelectedTab);
                    // After the buttons are refreshed, the new tab's field flags are recomputed
                    // with the same expressions Logon uses: sender/receiver needs the
                    // application's extra-fields config item plus a server check, which is only
                    // called when that item exists; ARLR needs any of four visible fields; archive
                    // needs either archive field.
                    UpdateButtons();
                    ((TabViewModel)SelectedTab.ViewModel).IsSenderReceiverEnabled = Globals.Instance.ConfigObjects != null &&
                                                                                    Globals.Instance.ConfigObjects.Any(co => co.ConfigItem ==
                                                                                    (_applicationType == ADDOMSOType.aOutlook
                                                                                    ? "WELRALIN_DOCMAN_OutlookExtraCheckInFields"
                                                                                    : "WELRALIN_DOCMAN_DesktopExtraCheckInFields")) && new DataAccess().IsSenderFieldAvailable();
                    ((TabViewModel)SelectedTab.ViewModel).IsARLREnabled = Globals.AGlobal.FieldVisibleAttention 
                        || Globals.AGlobal.FieldVisibleReference 
                        || Globals.AGlobal.FieldVisibleLastResponseDate
                        || Globals.AGlobal.FieldVisibleResponsiblePerson;
                    ((TabViewModel)SelectedTab.ViewModel).IsArchiveEnabled = Globals.AGlobal.FieldVisibleArchiveNo || Globals.AGlobal.FieldVisibleArchiveStatus;
                    // Only Outlook offers check-in as new item, and only after Logon found the
                    // mail already filed.
                    if (_applicationType == ADDOMSOType.aOutlook)
                    {
                        // Tabs are told apart by type name. Moving to the revision tab unticks the
                        // option, which through the CheckinAsNewItem setter reloads the filed
                        // properties, and hides it; returning to the new-document tab shows it
                        // again without reticking it.
                        if (SelectedTab.ViewModel.GetType().Name == "NewRevisionViewModel" && CheckinAsNewItemAvailable)
                        {
                            CheckinAsNewItem = false;
                            CheckinAsNewItemVisible = false;
                        }
                        if (SelectedTab.ViewModel.GetType().Name == "NewDocumentViewModel" && CheckinAsNewItemAvailable)
                        {
                            CheckinAsNewItemVisible = true;
                        }
                    }
                }
            }
        }

        public string TargetEnvironment
        {
            get { return _targetEnvironment; }
            set
            {
                if(_targetEnvironment != value)
                {
                    _targetEnvironment = value;
                    RaisePropertyChanged(() => TargetEnvironment);
                }
            }
        }

        /// <summary>
        /// Plain auto-properties with no change notification; SetWindowLocation fills both during
        /// construction and SaveCheckInDialogSettings stores them truncated to int.
        /// </summary>
        public double LocationLeft { get; set; }

        public double LocationTop { get; set; }

        public int WindowHeight
        {
            get { return _windowHeight; }
            set
            {
                if(value != _windowHeight)
                {
                    _windowHeight = value;
                    RaisePropertyChanged(() => WindowHeight);
                }
            }
        }

        public int WindowWidth
        {
            get { return _windowWidth; }
            set
            {
                if(value != _windowWidth)
                {
                    _windowWidth = value;
                    RaisePropertyChanged(() => WindowWidth);
                }
            }
        }

        /// <summary>
        /// User choice to check in mail attachments as structured documents; passed together with
        /// EnabledStructuredDocuments to the selected tab's check-in operations.
        /// </summary>
        public bool StructuredDocuments
        {
            get { return _structuredDocuments; }
            set
            {
                if(value != _structuredDocuments)
                {
                    _structuredDocuments = value;
                    RaisePropertyChanged(() => StructuredDocuments);
                }
            }
        }

        /// <summary>
        /// Becomes true once a mail with attachments is involved; set in the constructor and
        /// recomputed by UpdateStructured whenever a row checkbox changes.
        /// </summary>
        public bool EnabledStructuredDocuments
        {
            get { return _enabledstructuredDocuments; }
            set
            {
                if (value != _enabledstructuredDocuments)
                {
                    _enabledstructuredDocuments = value;
                    RaisePropertyChanged(() => EnabledStructuredDocuments);
                }
            }
        }

        public bool StructuredDocumentsVisible
        {
            get { return _structuredDocumentsVisible; }
            set
            {
                if (value != _structuredDocumentsVisible)
                {
                    _structuredDocumentsVisible = value;
                    RaisePropertyChanged(() => StructuredDocumentsVisible);
                }
            }
        }

        /// <summary>
        /// Every change reruns ExecuteCheckinAsNewCommand, which switches rows between their filed
        /// mail properties and the as-new properties; assigning the current value again does
        /// nothing.
        /// </summary>
        public bool CheckinAsNewItem
        {
            get { return _checkinAsNewItem; }
            set
            {
                if (value != _checkinAsNewItem)
                {
                    _checkinAsNewItem = value;
                    RaisePropertyChanged(() => CheckinAsNewItem);
                    ExecuteCheckinAsNewCommand();
                }
            }
        }       

        /// <summary>
        /// Backed by a static field, so its value carries over between dialog instances.
        /// </summary>
        public bool CheckinAsNewItemVisible
        {
            get { return _checkinAsNewItemVisible;}
            set
            {
                if(value != _checkinAsNewItemVisible)
                {
                    _checkinAsNewItemVisible = value;
                    RaisePropertyChanged(() => CheckinAsNewItemVisible);
                    WelralinDebug.Instance.WriteLine("Set ObdeTra CheckinAsNewItemVisible: " + CheckinAsNewItemVisible);
                }
            }
        }

        public bool CheckinAsNewItemAvailable
        {
            get { return _checkinAsNewItemAvailable; }
            set
            {
                if (value != _checkinAsNewItemAvailable)
                {
                    _checkinAsNewItemAvailable = value;
                    RaisePropertyChanged(() => CheckinAsNewItemAvailable);                    
                }
            }
        }
        
        /// <summary>
        /// Only changes when the application is Outlook; on Desktop it keeps whatever the shared
        /// static field holds. NewDocumentViewModel reports check-in failures into it through
        /// CheckInFailed, and the check-in commands read it to decide whether to untick
        /// CheckinAsNewItem.
        /// </summary>
        public bool CheckinAsNewItemError
        {
            get { return _checkinAsNewItemError; }
            set
            {
                if(value != _checkinAsNewItemError && _applicationType == ADDOMSOType.aOutlook)
                {
                    _checkinAsNewItemError = value;
                    RaisePropertyChanged(() => CheckinAsNewItemError);
                }
            }
        }

        public ObservableCollection<DocFormat> DocFormatsCollection { get; set; }

        /// <summary>
        /// The application type and template flag are stored first because the property setters and
        /// the SelectedTab assignment below read them. The tabs are built and selected before the
        /// checkbox handlers are attached, and logon starts last, so the constructor returns before
        /// the logon finishes.
        /// </summary>
        public MainViewModel(List<DocumentViewModel> documents, ADDOMSOType applicationType, bool revTabFocus = false, bool LoadByDefault = false, bool isLoadDefault=false ,bool createFromTemplate = false, IApplicationApi application = null) {

            _applicationType = applicationType;
            _createFromTemplate = createFromTemplate;

            StructuredDocumentsVisible = false;
            EnabledStructuredDocuments = false;

            OasVersion = "OAS " + WelralinRegistry.ReadLocalMachine("Configuration", "SetupVersion", "", true);
            SetWindowLocation();
            
            // Structured-documents visibility is read only for Outlook; on Desktop it stays false
            // as set above. An empty current-user value falls back to the local-machine one, and
            // an empty result from both gives false.
            if(applicationType == ADDOMSOType.aOutlook)
            {
                string structuredDocumentsVisible = WelralinRegistry.ReadCurrentUser("Configuration", "StructuredDocumentsVisible", "False");
                if (String.IsNullOrEmpty(structuredDocumentsVisible))
                {
                    structuredDocumentsVisible = WelralinRegistry.ReadLocalMachine("Configuration", "StructuredDocumentsVisible", "False");
                }
                StructuredDocumentsVisible = !String.IsNullOrEmpty(structuredDocumentsVisible) ? WelralinString.StrToBoolT(structuredDocumentsVisible) : false;
            }
            
            // Same current-user then local-machine lookup, done for both application types.
            string structuredDocuments = WelralinRegistry.ReadCurrentUser("Configuration", "StructuredDocuments", "False");
            if (String.IsNullOrEmpty(structuredDocuments))
            {
                structuredDocuments = WelralinRegistry.ReadLocalMachine("Configuration", "StructuredDocuments", "False");
            }
            StructuredDocuments = !String.IsNullOrEmpty(structuredDocuments) ? WelralinString.StrToBoolT(structuredDocuments) : false;

            // On Desktop every passed document starts selected.
            if (applicationType == ADDOMSOType.aDesktop)
            {
                foreach(var doc in documents)
                {
                    doc.Selected = true;
                }
            }
                
            // EnabledStructuredDocuments turns true at the first document with attachments, and
            // every document before it resets StructuredDocuments to false. Example: A without and
            // B with attachments give StructuredDocuments false and EnabledStructuredDocuments
            // true; with B first, the registry choice is kept. With no documents neither value
            // changes.
            foreach (DocumentViewModel dvm in documents)
            {
                if (dvm.AttachmentsList.Count > 0)
                {
                    EnabledStructuredDocuments = true;
                    break;
                }
                StructuredDocuments = false;
            }
            
            var newDocumentViewModel = new NewDocumentViewModel(documents, applicationType,LoadByDefault ,application);
            // Check-in failures reported by the new-document tab feed CheckinAsNewItemError, which
            // the command handlers read afterwards.
            newDocumentViewModel.CheckInFailed = failed => CheckinAsNewItemError = failed;
            var newDocument = new WelralinTabPage(Properties.Resources.expCheckInNew, newDocumentViewModel, typeof(NewDocumentTab));            
            var newRevisionViewModel = new NewRevisionViewModel(documents, applicationType);
            var newRevision = new WelralinTabPage(Properties.Resources.expCheckAsNewRevision, newRevisionViewModel, typeof(NewRevisionTab), _createFromTemplate);            
            // The order matters: SaveCheckInDialogSettings reads index 0 as the new-document tab
            // and index 1 as the revision tab.
            TabPages = new ObservableCollection<WelralinTabPage> {newDocument, newRevision};
            // Runs the SelectedTab setter, so buttons and field flags are first computed here,
            // before logon has run.
            SelectedTab = revTabFocus ? newRevision : newDocument;           
            if (_createFromTemplate)
            {
                Title = Properties.Resources.title_CreateDocument;
            }
            else
            {
                Title = Properties.Resources.title_CheckinDocument;
            }           
            // Create delegate to update Enable/Disable buttons
            _updateButtons = delegate(object sender, EventArgs args)
            {
                UpdateButtons();
            };
            // Because these are static events, the handlers keep this view model reachable until
            // SaveCheckInDialogSettings removes these same delegate instances.
            DocumentViewModel.CheckBoxUpdated += _updateButtons;
            DocumentViewModel.CheckBoxMailUpdated += _updateButtons;
            // Create delegate to update StructuredDocuments Enable
            _updateStructured = delegate (object sender, EventArgs args)
            {
                UpdateStructured();
            };
            // Each event calls UpdateButtons first and UpdateStructured second, in subscription
            // order.
            DocumentViewModel.CheckBoxUpdated += _updateStructured;
            DocumentViewModel.CheckBoxMailUpdated += _updateStructured;
            // Both paths log on through Logon; the default-data path skips the ifs10 flags and the
            // template class and format selection that LogonAsync applies.
            if (!isLoadDefault)
            {
                // The dispatcher of the constructing thread is captured here for the FillData step
                // after logon.
                LogonAsync(newDocumentViewModel, newRevisionViewModel, Dispatcher.CurrentDispatcher);
            }
            else
            {
                LogonAsyncLoadWithDefaultData(newDocumentViewModel, Dispatcher.CurrentDispatcher);
            }            
        }

        /// <summary>
        /// Leaves every field at its default; TabPages and SelectedTab stay null, so the commands
        /// and UpdateButtons cannot be used on such an instance.
        /// </summary>
        public MainViewModel() {
        }

        /// <summary>
        /// Saved sizes of 0 fall back to 1200 by 600, and each saved coordinate of 0 falls back to
        /// centring on its own, so a window saved at left 0 is re-centred horizontally but keeps
        /// its saved top.
        /// </summary>
        public void SetWindowLocation()
        {

            var screen = Screen.FromPoint(System.Windows.Forms.Cursor.Position);
            int screenIndex = GetScreenIndex(System.Windows.Forms.Cursor.Position);
            double spanningScreenWidth = SystemParameters.VirtualScreenWidth/ Screen.AllScreens.Count();
            WindowHeight = _globals.CheckinWindowSize.Item2 != 0 ? _globals.CheckinWindowSize.Item2 : 600;
            WindowWidth = _globals.CheckinWindowSize.Item1 != 0 ? _globals.CheckinWindowSize.Item1 : 1200;
            // Without a saved position the window is centred on the screen under the mouse cursor.
            // Example: a 1920 x 1080 screen at the origin and a 1200 x 600 window give left 360,
            // top 240; a screen's offset is added, so the window opens on that screen.
            LocationLeft = _globals.CheckinWindowLocation.Item1 != 0 ? _globals.CheckinWindowLocation.Item1 : screen.Bounds.X + (screen.Bounds.Width - WindowWidth) / 2;
            LocationTop = _globals.CheckinWindowLocation.Item2 != 0 ? _globals.CheckinWindowLocation.Item2 : screen.Bounds.Y + (screen.Bounds.Height - WindowHeight) / 2;

            // A window that runs past the virtual screen is centred across its whole width
            // instead. Example: a virtual screen from 0 and 3840 wide, with a saved left of 3000
            // and width 1200, ends at 4200, so left becomes (3840 - 1200) / 2 = 1320.
            if (LocationLeft < SystemParameters.VirtualScreenLeft || LocationLeft + WindowWidth > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth)
            {
                LocationLeft = (SystemParameters.VirtualScreenWidth - WindowWidth) / 2;
            }

            // Same test and centring for the vertical axis, using the virtual screen's top and
            // height.
            if (LocationTop < SystemParameters.VirtualScreenTop || LocationTop + WindowHeight > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
            {
                LocationTop = (SystemParameters.VirtualScreenHeight - WindowHeight) / 2;
            }

        }

        /// <summary>
        /// Returns the index of the first screen in Screen.AllScreens whose bounds contain the
        /// point, or 0 when none does.
        /// </summary>
        private int GetScreenIndex(System.Drawing.Point mousePoint)
        {
            for(var i = 0 ; i < Screen.AllScreens.Count(); i++)
            {
                var screenBounds = Screen.AllScreens[i].Bounds;
                if(screenBounds.Contains(mousePoint))
                {
                    return i;
                }
            }
            return 0;
        }


        /// <summary>
        /// Called as the window closes. It first takes this dialog's handlers off the static
        /// checkbox events, so a closed dialog no longer reacts to the rows of a later one. The
        /// save runs on a worker thread but only reads properties of the view models. TabPages[0] is
        /// always the new-document tab and TabPages[1] the revision tab, in the order the
        /// constructor builds them; the casts depend on that order.
        /// </summary>
        public async Task SaveCheckInDialogSettings()
        {
            DocumentViewModel.CheckBoxUpdated -= _updateButtons;
            DocumentViewModel.CheckBoxMailUpdated -= _updateButtons;
            DocumentViewModel.CheckBoxUpdated -= _updateStructured;
            DocumentViewModel.CheckBoxMailUpdated -= _updateStructured;
            await Task.Run(() =>
            {

                // The location doubles are truncated by the cast, so 360.7 is stored as 360.
                _globals.CheckinWindowSize = new Tuple<int, int>(WindowWidth, WindowHeight);
                _globals.CheckinWindowLocation =
                    new Tuple<int, int>((int)LocationLeft, (int)LocationTop);

                var newDocSetup = (NewDocumentViewModel)TabPages[0].ViewModel;
                _globals.CheckinNewDocTab = new Tuple<int, int, int, int, int, int>(
                    newDocSetup.Col1Width, newDocSetup.Col2Width, newDocSetup.Col3Width, newDocSetup.Col4Width,
                    newDocSetup.Col5Width, newDocSetup.Col6Width);
                // The revision tab stores seven column widths where the new-document tab stores
                // six.
                var revisionSetup = (NewRevisionViewModel)TabPages[1].ViewModel;
                _globals.CheckinNewRevTab = new Tuple<int, int, int, int, int, int, int>(
                    revisionSetup.Col1Width, revisionSetup.Col2Width, revisionSetup.Col3Width, revisionSetup.Col4Width,
                    revisionSetup.Col5Width, revisionSetup.Col6Width, revisionSetup.Col7Width);
            });
        }

        /// <summary>
        /// Runs on the synchronization context that was current when the logon path started, since
        /// both paths schedule it with TaskScheduler.FromCurrentSynchronizationContext. The counter
        /// is raised before every attempt, whatever the outcome. On success the new-document tab
        /// loads classes and formats and gets its field flags; on failure CloseAction closes the
        /// dialog, or nothing happens if the view has not set it yet.
        /// </summary>
        public void Logon(NewDocumentViewModel viewModel)
        {
            ++DataAccess.CountLoginDlgPopup;
           
            if (new DataAccess().LogOn())
            {   
                 viewModel.LoadClassAndFormat();
                viewModel.IsSenderReceiverEnabled = Globals.Instance.ConfigObjects != null && Globals.Instance.ConfigObjects.Any(co => co.ConfigItem ==
                                                    (_applicationType == ADDOMSOType.aOutlook
                                                    ? "WELRALIN_DOCMAN_OutlookExtraCheckInFields"
                                                    : "WELRALIN_DOCMAN_DesktopExtraCheckInFields")) && new DataAccess().IsSenderFieldAvailable();
                viewModel.IsARLREnabled = Globals.AGlobal.FieldVisibleAttention
                        || Globals.AGlobal.FieldVisibleReference
                        || Globals.AGlobal.FieldVisibleLastResponseDate
                        || Globals.AGlobal.FieldVisibleResponsiblePerson;
                viewModel.IsArchiveEnabled = Globals.AGlobal.FieldVisibleArchiveNo || Globals.AGlobal.FieldVisibleArchiveStatus;
                // A mail in the ERP already is shown filed and may be checked in again as a new item.
                CheckinAsNewItemAvailable = _applicationType == ADDOMSOType.aOutlook && viewModel.DocumentsList.Count > 0 && new Service.CheckInService().IsMailFiled(viewModel.DocumentsList[0]);
                // CheckinAsNewItem is still false at this point on a fresh dialog, so this call
                // takes the branch that loads the filed mail properties into the enabled rows.
                if (CheckinAsNewItemAvailable)
                {
                    ExecuteCheckinAsNewCommand();
                    // The option is shown only while the new-document tab is selected, the same
                    // rule the SelectedTab setter applies.
                    CheckinAsNewItemVisible = SelectedTab.ViewModel is NewDocumentViewModel;
                }
                UpdateButtons();
            }
            else
            {            
                CloseAction?.Invoke(false);
            }
        }

        /// <summary>
        /// Logon runs as a task on the captured scheduler and is awaited, so the rest resumes
        /// afterwards on the same context. The environment label then reads the connection Logon
        /// opened, and FillData runs on the dispatcher captured in the constructor.
        /// </summary>
        public async void LogonAsyncLoadWithDefaultData(NewDocumentViewModel viewModel, Dispatcher dispatcher)
        {
            await Task.Factory.StartNew(() => Logon(viewModel),
                CancellationToken.None,
                TaskCreationOptions.None,
                TaskScheduler.FromCurrentSynchronizationContext());
            TargetEnvironment = Properties.Resources.lblTargetEnvironment + " " + Globals.AGlobal._gConnection.Environment;            
            dispatcher.Invoke(() => {
            viewModel.FillData();
            // The tab takes the first document's format index, with any negative index turned into
            // -1: -3 gives -1 and 2 stays 2.
            if (viewModel.DocumentsList.Count > 0)
                viewModel.DocFormatSelectedIndex = viewModel.DocumentsList[0].DocFormatSelectedIndex >= 0 ? viewModel.DocumentsList[0].DocFormatSelectedIndex : -1;
            });
        }
        /// <summary>
        /// Same logon and label steps as LogonAsyncLoadWithDefaultData, plus the ifs10 flag on both
        /// tabs and, on the dispatcher, the class and format selection for the first document.
        /// </summary>
        public async void LogonAsync(NewDocumentViewModel viewModel, NewRevisionViewModel revisionviewmodel, Dispatcher dispatcher)
        {
            await Task.Factory.StartNew(() => Logon(viewModel),
                CancellationToken.None,
                TaskCreationOptions.None,
                TaskScheduler.FromCurrentSynchronizationContext());

            TargetEnvironment = Properties.Resources.lblTargetEnvironment + " " + Globals.AGlobal._gConnection.Environment;

            // Both tabs get IsIFSApplicationsTen true only when the connection reports ifs10; any
            // other version sets it false on both.
            if(Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.ifs10)
            {
                viewModel.IsIFSApplicationsTen = true;
                revisionviewmodel.IsIFSApplicationsTen = true;
            }
            else
            {
                viewModel.IsIFSApplicationsTen = false;
                revisionviewmodel.IsIFSApplicationsTen = false;
            }

            // Invoke runs the block synchronously on the dispatcher captured in the constructor.
            dispatcher.Invoke(() => { 
            viewModel.FillData();
            if (viewModel.DocumentsList.Count > 0)
            {
                // From a template, the tree item whose class text equals the first document's
                // selected class is applied (FirstOrDefault yields null when none matches), the
                // tab's format index is copied into the document, and then the matching child
                // items are marked selected.
                if (_createFromTemplate) 
                {

                    DocClassFormatTreeItem df = viewModel.DocumentsList[0].DocClassFormatCollection.FirstOrDefault(d => d.DocClass.ToString().Equals(viewModel.DocumentsList[0].SelectedDocClassText));
                    viewModel.DocumentsList[0].UpdateDocClassFormat(df, false);
                    viewModel.DocumentsList[0].DocFormatSelectedIndex = viewModel.DocFormatSelectedIndex;
                    foreach (DocClassFormatTreeItem docclassformat in viewModel.DocumentsList[0].DocClassFormatCollection)
                    {
                        // The break leaves only the inner loop, so at most one child per top-level
                        // item is marked and the outer loop keeps going.
                        foreach (DocClassFormatTreeItem df1 in docclassformat.Children)
                        {
                            if (df1.DocClass.ValueDescription.Equals(viewModel.DocumentsList[0].SelectedDocClassText) && df1.DocFormat.ValueDescription.Equals(viewModel.DocumentsList[0].DocClassFormat))
                            {
                                df1.IsSelected = true;
                                break;                            
                            }
                        } 
                    }
                }
                else
                {
                    // Bug-Id:78255: 28-04-2014 ... START
                    viewModel.DocumentsList[0].DocFormatSelectedIndex = -1;
                    // Otherwise the format selection is cleared in the first document and in the
                    // tab alike, then the class is reapplied.
                    viewModel.DocFormatSelectedIndex = viewModel.DocumentsList[0].DocFormatSelectedIndex;
                    // The saved CustomClassFormat is written back after the update, so the
                    // temporary false only affects UpdateDocClassFormat.
                    var customClassFormat = viewModel.DocumentsList[0].CustomClassFormat;
                    //This will allow to update DocClass instead of DocFormat in case when both docclass and docformat are same
                    viewModel.DocumentsList[0].CustomClassFormat = false;
                    DocClassFormatTreeItem docClassFormat = viewModel.DocumentsList[0].DocClassFormatCollection.FirstOrDefault(d => d.DocClass.ToString().Equals(viewModel.DocumentsList[0].SelectedDocClassText));
                    viewModel.DocumentsList[0].UpdateDocClassFormat(docClassFormat, false);
                    viewModel.DocumentsList[0].CustomClassFormat = customClassFormat;
                    // Bug-Id: 78255: 28-04-2014 ... END
                }
                    }
                });
        }

        public ICommand Close
        {
            get
            {
                return _close ?? (_close = new RelayCommand(OnClose));
            }
        }

        /// <summary>
        /// Set by the view to close the window; Close and a failed logon pass false, and a null
        /// value is skipped.
        /// </summary>
        public Action<bool?> CloseAction { get; set; }

        public ICommand CheckInAndClose
        {
            get
            {
                return _checkInAndClose ?? (_checkInAndClose = new RelayCommand(OnCheckInAndClose));
            }
        }

        public ICommand CreateAndContinue
        {
            get
            {
                return _createAndContinue ?? (_createAndContinue = new RelayCommand(OnCreateAndContinue));
            }
        }

        public ICommand CheckInAndRelease
        {
            get
            {
                return _checkInAndRelease ?? (_checkInAndRelease = new RelayCommand(OnCheckInAndRelease));
            }
        }

        void OnClose()
        {
            CloseAction?.Invoke(false);
        }

        /// <summary>
        /// Checks in from the selected tab with both structured-document flags, then refreshes the
        /// buttons; CloseAction is not called here. Unless the check-in reported a failure,
        /// CheckinAsNewItem is unticked, which reruns ExecuteCheckinAsNewCommand if it was ticked.
        /// </summary>
        void OnCheckInAndClose()
        {
            ((TabViewModel)SelectedTab.ViewModel).Checkin(StructuredDocuments, EnabledStructuredDocuments);
            UpdateButtons();
            if (!CheckinAsNewItemError)
            {
                CheckinAsNewItem = false;                
            }
        }

        /// <summary>
        /// Creates from the selected tab and refreshes the buttons; CheckinAsNewItem is left as it
        /// is.
        /// </summary>
        void OnCreateAndContinue()
        {
            ((TabViewModel)SelectedTab.ViewModel).CreateAndContinue();
            
            UpdateButtons();
        }

        /// <summary>
        /// Same steps as OnCheckInAndClose but with the tab's check-in-and-release operation.
        /// </summary>
        void OnCheckInAndRelease()
        {
            ((TabViewModel)SelectedTab.ViewModel).CheckinAndRelease(StructuredDocuments, EnabledStructuredDocuments);
            UpdateButtons();
            if (!CheckinAsNewItemError)
            {
                CheckinAsNewItem = false;
            }
        }

        /// <summary>
        /// anyChecked is true when any row or attachment is checked in. none is true when every row
        /// is checked in or unselected (neither Selected nor SelectedMail) and every attachment is
        /// checked in or unselected. Example: row A checked in and row B unselected with one
        /// selected, not checked-in attachment gives none false, so both buttons enable. Any row
        /// with SelectedAll enables them regardless.
        /// </summary>
        void UpdateButtons()
        {
            var viewModel = (TabViewModel)SelectedTab.ViewModel;
            List<DocumentViewModel> dvm = viewModel.DocumentsList;
            var anyChecked = dvm.Any(model => model.IsCheckedIn || model.AttachmentsList.Any(d => d.IsCheckedIn));
            var none = dvm.All(model =>
                (model.IsCheckedIn || !(model.Selected || model.SelectedMail)) &&
                model.AttachmentsList.All(d => d.IsCheckedIn || !(d.Selected)));

            CloseButtonCaption = anyChecked ? Properties.Resources.btnClose_Text : Properties.Resources.btnCancel_Text;
            RaisePropertyChanged(() => CloseButtonCaption);
            // Bug-Id: 81411  19-05-2014: 78255-G6 not all changes are reverted if all documents where deleted from the Checkin Window  ..START   
            CheckinButtonEnabled = !none;
            if (dvm.Any(model => model.SelectedAll))
            {
                CheckinButtonEnabled = true;
            }
            // Bug-Id: 81411  19-05-2014: 78255-G6 not all changes are reverted if all documents where deleted from the Checkin Window  ..END
            RaisePropertyChanged(() => CheckinButtonEnabled);
            // Bug-Id: 82240  19-05-2014: 78255-G6 Create button is disabled after deleting all selected documents ...START  
            CreateButtonEnabled = !none;
            if (dvm.Any(model => model.SelectedAll))
            {
                CreateButtonEnabled = true;
            }
            // Bug-Id: 82240   19-05-2014: 78255-G6 Create button is disabled after deleting all selected documents ..END
            RaisePropertyChanged(() => CreateButtonEnabled);

            // Button visibility depends only on configuration and the template flag, yet is
            // recomputed on every refresh.
            ShowOrHideButtons();
        }

        /// <summary>
        /// Does nothing unless a mail item is among the selected tab's rows; StructuredDocuments
        /// itself is only re-notified here, never changed.
        /// </summary>
        void UpdateStructured()
        {
            var viewModel = (TabViewModel)SelectedTab.ViewModel;
            List<DocumentViewModel> dvm = viewModel.DocumentsList;

            bool mailAvailable = false;
            foreach (DocumentViewModel model in dvm)
            {
                if (model.IsMailItem)
                {
                    mailAvailable = true;
                }
            }

            if (mailAvailable)
            {
                // The first row that is a selected mail with attachments, or a non-mail row whose
                // parent mail is checked in, enables the option and stops the walk; each row
                // before it sets it false, and with no match it ends false. Non-mail rows must
                // have a ParentMailModel here.
                foreach (DocumentViewModel model in dvm)
                {
                    if ((model.IsMailItem && (model.Selected || model.SelectedAll) && model.AttachmentsList.Count > 0) || 
                        (!model.IsMailItem && model.ParentMailModel.IsCheckedIn))
                    {

                        EnabledStructuredDocuments = true;
                                                
                        RaisePropertyChanged(() => EnabledStructuredDocuments);

                        break;
                    }
                    else 
                    {
                        EnabledStructuredDocuments = false;
                        
                        RaisePropertyChanged(() => StructuredDocuments);
                        RaisePropertyChanged(() => EnabledStructuredDocuments);

                    }
                }
            }
        }

        /// <summary>
        /// Each button shows only when its configuration item is present, and null ConfigObjects
        /// hides them all. Check-in and release need a non-template dialog, while the desktop
        /// Create button needs a template one and uses the same item as desktop check-in, so on
        /// Desktop the two are never visible together.
        /// </summary>
        void ShowOrHideButtons()
        {
            if (_applicationType == ADDOMSOType.aOutlook)
            {
                CheckinReleaseButtonIsVisible = Globals.Instance.ConfigObjects != null && !_createFromTemplate &&
                                                Globals.Instance.ConfigObjects.Any(co => co.ConfigItem ==
                                                    "WELRALIN_DOCMAN_btnOutlookCheckInRelease");
                RaisePropertyChanged(() => CheckinReleaseButtonIsVisible);

                CheckinButtonIsVisible = Globals.Instance.ConfigObjects != null && !_createFromTemplate &&
                                        Globals.Instance.ConfigObjects.Any(
                                            co => co.ConfigItem == "WELRALIN_DOCMAN_btnOutlookCheckIn");
                RaisePropertyChanged(() => CheckinButtonIsVisible);

            }
            else
            {
                CheckinReleaseButtonIsVisible = Globals.Instance.ConfigObjects != null && !_createFromTemplate &&
                                                Globals.Instance.ConfigObjects.Any(co => co.ConfigItem ==
                                                    "WELRALIN_DOCMAN_btnDesktopCheckInRelease");
                RaisePropertyChanged(() => CheckinReleaseButtonIsVisible);

            CheckinButtonIsVisible = Globals.Instance.ConfigObjects != null && !_createFromTemplate &&
                                        Globals.Instance.ConfigObjects.Any(co => co.ConfigItem ==
                                            "WELRALIN_DOCMAN_btnDesktopCheckIn");
                RaisePropertyChanged(() => CheckinButtonIsVisible);

                CreateButtonIsVisible = Globals.Instance.ConfigObjects != null && _createFromTemplate &&
                                        Globals.Instance.ConfigObjects.Any(co => co.ConfigItem ==
                                            "WELRALIN_DOCMAN_btnDesktopCheckIn");
                RaisePropertyChanged(() => CreateButtonIsVisible);
            }

        }

        /// <summary>
        /// Fetches the filed mail items for the first row's MessageId; with no rows the list stays
        /// empty and no row changes. Ticked: each disabled row whose filed item is found gets the
        /// as-new properties and is enabled. Unticked: each enabled row whose item is found gets
        /// the filed properties back and stays enabled.
        /// </summary>
        void ExecuteCheckinAsNewCommand()
        {
            DataAccess dataAccess = new DataAccess();
            var viewModel = (TabViewModel)SelectedTab.ViewModel;
            List<DocumentViewModel> dvm = viewModel.DocumentsList;
            string MessageId = "";
            List<MailItemProperties> mailItemProperties = new List<MailItemProperties>();
            if (dvm.Count > 0)
            {
                MessageId = dvm.FirstOrDefault().MessageId;
                mailItemProperties = dataAccess.GetMailItems(MessageId);
            }

            if (CheckinAsNewItem)
            {
                foreach (DocumentViewModel doc in dvm)
                {
                    if (mailItemProperties != null && !doc.IsEnabled)
                    {
                        // Candidates are tried greatest DocNumberAndRevision first. Rows with file
                        // names up to 100 characters match on FileName and longer ones on
                        // UserFileName, so a 120-character name is compared with UserFileName.
                        MailItemProperties mailItem = mailItemProperties.OrderByDescending(mip => mip.DocNumberAndRevision).FirstOrDefault(mip => ((doc.FileName.Length <= 100 ? mip.FileName : mip.UserFileName) == doc.FileName));
                        // The extension test is an exact match on "MSG". Such rows replace the
                        // file-name result with a title match and, when that fails for a
                        // checked-in row with title, result value and new revision, fall back to
                        // matching DocNumber and DocRevision.
                        if (doc.FileExtension == "MSG")
                        {
                            mailItem = mailItemProperties.OrderByDescending(mip => mip.DocNumberAndRevision).FirstOrDefault(mip => (mip.Title == doc.DocumentTitle));
                            if (mailItem == null)
                            {
                                if (doc.IsCheckedIn && !string.IsNullOrEmpty(doc.DocumentTitle) && !string.IsNullOrEmpty(doc.ResultValue) && !string.IsNullOrEmpty(doc.DocumentNewRevision))
                                {
                                    mailItem = mailItemProperties.OrderByDescending(mip => mip.DocNumberAndRevision).FirstOrDefault(mip => ((mip.DocNumber == doc.ResultValue) && mip.DocRevision == doc.DocumentNewRevision));
                                }
                            }
                        }
                        if (mailItem != null)
                        {                          
                            doc.SetMailPropertiesAsNew(mailItem);
                            doc.IsEnabled = true;                           
                        }
                    }
                }
            }
            else
            {
                foreach (DocumentViewModel doc in dvm)
                {
                    if (mailItemProperties != null && doc.IsEnabled)
                    {
                        // Same matching as the ticked branch, but MSG rows get no document-number
                        // fallback.
                        MailItemProperties mailItem = mailItemProperties.OrderByDescending(mip => mip.DocNumberAndRevision).FirstOrDefault(mip => ((doc.FileName.Length <= 100 ? mip.FileName : mip.UserFileName) == doc.FileName));
                        if (doc.FileExtension == "MSG")
                        {
                            mailItem = mailItemProperties.OrderByDescending(mip => mip.DocNumberAndRevision).FirstOrDefault(mip => (mip.Title == doc.DocumentTitle));
                        }
                        if (mailItem != null)
                            doc.SetMailProperties(mailItem);
                    }
                }
            }
            
        }

    }
}
