/*
 * Hosts the WPF automation assistant pane inside an Office custom task pane and exposes it to the
 * add-in as a COM-visible IAutomationAssistant. Most public methods only send a message on the
 * shared Messenger, which the view model built in Initialize also receives; the constructor
 * registers handlers for messages going the other way, such as running or editing a report.
 * Initialize has to run first, since it stores the task pane and application object and builds the
 * view and view model that SetVisible, HidePanel and the property methods dereference.
 * Per-document state lives in AutomationAssistantContext objects keyed by DocumentId, and
 * SetContextId switches between them.
 */
#region

using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using WelralinFndWPF.Notifications;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.GUI.Themes;
using WelveVia.GUI.BuildingBlock.Controls;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Task = System.Threading.Tasks.Task;
using Marshal = System.Runtime.InteropServices.Marshal;
using Resources = Jalveza.TemplateBuilder.Properties.Resources;
#endregion

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant
{
    /// <summary>
    ///     AutomationAssistantControl - Interface of AbstractPane.
    /// </summary>
    /// 
    [Guid("5CF3FEDF-C4C4-49EC-BCE8-782387D493F7"), ProgId("Jalveza.TemplateBuilder.GUI.AutomationAssistant.WpfPaneHost")]
    [ComVisible(true)]
    public partial class WpfPaneHost : UserControl, IAutomationAssistant
    {
        #region Private members

        /// <summary>
        /// Set in Initialize; whether it is a WordApi or an ExcelApi selects the host-specific
        /// branches in ReloadReportData and ReleaseTaskPaneObject.
        /// </summary>
        private ApplicationAPI.IApplicationApi _applicationObject;

        /// <summary>
        /// The Office pane hosting this control; null before Initialize and after
        /// ReleaseTaskPaneObject, cases that Visible and SetVisible check for.
        /// </summary>
        private CustomTaskPane _customTaskPane;

        /// <summary>
        /// A single messenger passed to the view model in Initialize, so messages sent here reach
        /// the view model's handlers and the handlers registered in the constructor receive the
        /// view model's messages.
        /// </summary>
        private readonly WelralinFndWPF.Messanger.Messenger _messagesService = new WelralinFndWPF.Messanger.Messenger();

        /// <summary>
        /// Handed to the view models through GlobalObjectsInitializedMessage in Initialize.
        /// </summary>
        private readonly Notification _notification = new Notification(string.Empty, string.Empty, null);

        /// <summary>
        /// Both remain null until Initialize builds them.
        /// </summary>
        private AutomationAssistantViewModel _taskPaneViewModel;
        private AutomationAssistantPane _taskPaneView;

        #endregion

        #region Constructors

        /// <summary>
        ///     Default constructor
        /// </summary>
        /// 
        public WpfPaneHost()
        {
            InitializeComponent();
            // The WPF host stays hidden until ShowPanel reveals it.
            elementHost1.Visible = false;
            // Each handler runs when the view models send that message type on the shared
            // messenger, until ReleaseTaskPaneObject resets the registrations.
            _messagesService.Register<Messages.GridQueryMessages.TriggerReportLoadingMessage>(this, OnTriggerReportLoading);
            _messagesService.Register<Messages.GridQueryMessages.ReportLoadingCompletedMessage>(this, OnReportLoadingCompleted);
            _messagesService.Register<Messages.PropertiesTabMessages.ExpandPropertiesTreeMessage>(this, OnExpandPropertiesTreeMessage);
            _messagesService.Register<Messages.PropertiesTabMessages.EditCustomQueryInPropertiesTreeMessage>(this, OnEditCustomQueryMessage);
            _messagesService.Register<Messages.GridQueryMessages.EditSelectedReportMessage>(this, OnEditReport);
        }

        #endregion

        #region Public methods and properties

        /// <summary>
        ///     DocumentGUID represents the current document from the open application: Word/Excel/PowerPoint
        ///     It so the same reference as the id from the Context.
        ///     Comment: Only for WelvoroExtension
        /// </summary>
        /// 
        public string DocumentId { get; set; }

        /// <summary>
        ///     true if the userclicks on reload button
        ///     and the flag is needed at documentchanged
        /// </summary>
        /// 
        public bool ReportsReloading { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether multiselect is on.
        /// </summary>
        /// 
        public bool MultiSelect { get; set; }

        /// <summary>
        ///     Assigns the Task pane window an ActiveDocumentContext.
        /// </summary>
        /// 
        public AutomationAssistantContext Context => DocumentId == null
            ? null
            : TaskPaneContextService<AutomationAssistantContext>.GetContext(DocumentId);

        public void ReloadBuildingBlocks()
        {
            // Like the other one-line methods here, this only forwards the request as a message;
            // the listening view model does the work.
            _messagesService.Send(new Messages.DocumentBlocks.ReloadBuildingBlocksMessage());
        }

        public void ClearBuildingBlocks()
        {
            _messagesService.Send(new Messages.DocumentBlocks.ClearBuildingBlocksMessage());
        }

        /// <summary>
        ///     Fills the tree control.
        /// </summary>
        /// 
        public void FillTreeControl(bool clear)
        {
            _messagesService.Send(new Messages.PropertiesTabMessages.FillDocumentPropertiesInProperiesTreeMessage(clear));
        }
        
        public void ClearMediaTab()
        {
            _messagesService.Send(new Messages.PropertiesTabMessages.ClearMediaTabMessage());
        }

        public void ClearHyperlinks()
        {
            _messagesService.Send(new Messages.PropertiesTabMessages.ClearHyperlinksMessage());
        }
      

        public void PreviewWelvoroReports(bool generating)
        {
            _messagesService.Send(new Messages.GridQueryMessages.PreviewWelvoroReportsMessage(generating));
        }

        /// <summary>
        ///     Runs the action.
        /// </summary>
        /// 
        public void RunAction(System.Action action)
        {
            // Off the UI thread the action is marshalled with Invoke, which blocks until it has
            // run on the control's thread; on the UI thread it runs directly.
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }

        public void LoadCategories()
        {
            _messagesService.Send(new Messages.GridQueryMessages.LoadCategoriesMessage());
        }

        /// <summary>
        ///     Translates this instance.
        /// </summary>
        /// 
        public object Translate()
        {
            // The localization provider takes the calling thread's UI culture, then the properties
            // tree is refilled with clear set to true so its texts use that culture.
            LocalizationResourcesProvider.Instance.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
            FillTreeControl(true);
            return this;
        }

        public void ReloadReportData()
        {
            if (Visible && _applicationObject is WordApi)
            {
                _applicationObject.IsConnected("CCcMassComObjectHead");
            }
            // OnReportsLoaded is raised when the grid-queries tab reports the reload complete, at
            // once when the pane has no such tab.
            _messagesService.Send(new Messages.GridQueryMessages.ReloadReportDataMessage());
            // The null-conditional also covers a call made before Initialize, when there is no
            // view model and the event is raised at once.
            if (_taskPaneViewModel?.GridQueriesTabVm == null)
                InvokeOnReportsLoaded();
        }

        public void ReleaseTaskPaneObject()
        {
            // Dropping every registration stops the constructor's handlers and the view model's
            // handlers from receiving further messages.
            _messagesService.ResetAll();

            // Only for Excel, reports still executing for the current workbook are removed; the
            // cast expects CurrentDocument to return a Workbook.
            if (_applicationObject is ExcelApi)
            { ExecuteReport.Instance(this).RemoveExecutingReports((Workbook)_applicationObject.CurrentDocument()); }

            if (_customTaskPane == null) return;

            // The pane is deleted, its COM reference fully released and the field cleared, so
            // Visible then reads false and its setter does nothing.
            _customTaskPane.Delete();
            Marshal.FinalReleaseComObject(_customTaskPane);
            _customTaskPane = null;
        }

        public bool RemoveContextId(string id)
        {
            // A mismatch is only logged: the pane is still hidden and the current Context removed,
            // whatever id was passed.
            if (Context == null || Context.DocumentId != id) WelralinDebug.Instance.WriteLine("_thisContext is NULL or _thisContext.DocumentId != id", WELRALINTraceStatus.Error);

            SetVisible(false);

            TaskPaneContextService<AutomationAssistantContext>.RemoveContext(Context);

            // True when this removal left no contexts in the service.
            return TaskPaneContextService<AutomationAssistantContext>.IsEmpty;
        }

        public bool InputVariablesExist(string id)
        {
            // Context must be set; a report has input variables when any XmlVars entry carries its
            // id.
            return Context.XmlVars.Exists(v => v.ReportID == id);
        }

        public void RemoveInputVariables(string id)
        {
            // For each quick report with this id, its column data is cleared, its XmlVars entries
            // removed and its XML map dropped; for example two matching reports with three
            // variables each leave six fewer XmlVars.
            foreach (var report in Context.QuickReportsList.FindAll(v => v.ReportId == id))
            {
                report.ColumnsData.Clear();

                var vars = Context.XmlVars.FindAll(v => v.ReportID == report.ReportId);
                Context.XmlVars.RemoveAll(vars.Contains);
                report.ReportXmlMap = null;
            }
        }

        public void SetContextId(string documentId)
        {
            // Nothing happens when the same document is set again.
            if (IsContextNullOrChanged(documentId))
            {
                // The outgoing context remembers whether the pane was visible, so switching back
                // restores it.
                if (Context != null) Context.Visible = Visible;

                // The save message is sent while DocumentId still names the outgoing document.
                _messagesService.Send(new Messages.SaveTaskPaneContextMessage(documentId));

                DocumentId = documentId;

                // A document seen for the first time gets a new context, filled with the blocks
                // read from that document.
                if (TaskPaneContextService<AutomationAssistantContext>.GetContext(DocumentId) == null)
                {
                    TaskPaneContextService<AutomationAssistantContext>.AddContext(documentId);
                    Services.DocumentBlocksServices.ReadBlocksFromDocument(Context);
                }

                // Restores the visibility stored in the incoming context, or hides the pane when
                // no context is found.
                Visible = Context?.Visible ?? false;

                _messagesService.Send(new Messages.LoadTaskPaneContextMessage(documentId));
            }
        }

        public void SetVisible(bool pressed)
        {
            // The Office theme is reapplied on every call, which requires Initialize to have built
            // the view.
            WpfThemeHelper.SetTaskPaneOfficeTheme(_taskPaneView.Resources, _applicationObject);

            // Opening enforces a minimum width of 340: a pane 250 wide becomes 340, while one 400
            // wide is kept.
            if (pressed && _customTaskPane != null && _customTaskPane.Width < 340)
            {
                _customTaskPane.Width = 340;
                elementHost1.Width = _customTaskPane.Width;
            }

            Visible = pressed;
        }

        public event Globals.ReportsLoadedDelegate OnReportsLoaded;

        public void ClearReportData()
        {
            _messagesService.Send(new Messages.GridQueryMessages.ClearReportsMessage());
        }

        public void CleanUnmappedReports()
        {
            _messagesService.Send(new Messages.GridQueryMessages.CleanUnmappedReports(false));
        }

        public void RefreshXmlMap()
        {
            _messagesService.Send(new Messages.GridQueryMessages.RefreshXmlMapMessage());
        }

        public void Initialize(CustomTaskPane ctp, ApplicationAPI.IApplicationApi applicationObject)
        {
            // The order matters: the view model is built before GlobalObjectsInitializedMessage is
            // sent so it is there to receive the notification, and Translate runs last to fill the
            // tree once everything exists.
            _customTaskPane = ctp;

            _applicationObject = applicationObject;

            // Without an application object the office version becomes 0.
            LocalizationResourcesProvider.Instance.OfficeVersion = _applicationObject?.OfficeVersion() ?? 0;

            WelralinFndWPF.Helpers.WpfHelper.HookCommandRequery();
            _taskPaneView = new AutomationAssistantPane();

            _taskPaneViewModel = new AutomationAssistantViewModel(_messagesService);

            _taskPaneView.DataContext = _taskPaneViewModel;

            _messagesService.Send(new Messages.GlobalObjectsInitializedMessage(_notification));

            elementHost1.Child = _taskPaneView;

            Translate();
        }
               
        public void ThreadFinished(QuickReport report, int reportsLeft)
        {
            // Passes the finished report and the count of reports still running on to the view
            // models.
            _messagesService.Send(new Messages.GridQueryMessages.ReportLoadedByExecuteReportToolMessage(report, reportsLeft));
        }

        public bool Visible
        {
            get
            {
                // Reads false whenever no task pane is attached.
                return _customTaskPane != null && _customTaskPane.Visible;
            }
            set
            {
                if (_customTaskPane == null) return;

                try
                {
                    // The pane is written only when its state differs from the requested one.
                    if (_customTaskPane.Visible != value)
                    {
                        _customTaskPane.Visible = value;
                    }
                }
                catch
                { 
                    //ignore, possibly RPC Server error -2147023170
                }
            }
        }

        public void FocusPictureControl(string title, bool focus)
        {
            // called by automation assistant
        }

        public void DeletePictureControl(string title)
        {
            // called by automation assistant
        }

        #endregion


        #region Private methods and event handling

        private void OnReportLoadingCompleted(Messages.GridQueryMessages.ReportLoadingCompletedMessage obj)
        {
            // The view model's completion message is turned into the public OnReportsLoaded event.
            InvokeOnReportsLoaded();
        }

        private void OnTriggerReportLoading(Messages.GridQueryMessages.TriggerReportLoadingMessage msg)
        {
            // The report, its XML map, SQL expression and mapped flag go to the ExecuteReport
            // instance for this host, along with the calling thread's UI culture.
            ExecuteReport.Instance(this).Run(Thread.CurrentThread.CurrentUICulture, msg.Report.ReportXmlMap, msg.Report, msg.SqlEpression, msg.IsMapped);
        }

        private void OnExpandPropertiesTreeMessage(Messages.PropertiesTabMessages.ExpandPropertiesTreeMessage message)
        {
            ExpandDocumentProperties();
        }

        public void ShowPanel()
        {
            // The grid-queries tab lists the document's reports as the pane shows.
            LoadCategories();
            // After a 500 millisecond delay the continuation shows the host and the pane on the
            // synchronization context captured here, so ShowPanel must be called from a thread
            // that has one, such as the UI thread.
            Task.Delay(500).ContinueWith(t =>
            {
                this.elementHost1.Show();
                (this.elementHost1.Child as AutomationAssistantPane)?.ShowPanel();
            },
            TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void HidePanel()
        {
            // Hiding also sets every top-level properties tree item to expanded, the same loop as
            // ExpandDocumentProperties.
            LoadCategories();
            (this.elementHost1.Child as AutomationAssistantPane)?.HidePanel();
            elementHost1.Hide();

            foreach (var propertiesTreeItem in _taskPaneViewModel.PropertiesTabVm.PropertiesVm.PropertiesTreeViewCollection)
            {
                propertiesTreeItem.IsExpanded = true;
            }
    }
        #endregion

        private bool IsContextNullOrChanged(string documentId)
        {
            // True when no context is active or the active one belongs to another document.
            return Context == null || Context.DocumentId != documentId;
        }

        private void OnEditReport(Messages.GridQueryMessages.EditSelectedReportMessage msg)
        {
            var report = msg.Report;
            // A message without a report is ignored.
            if (report == null) return;

            var modifyReportViewModel = new GUI.AutomationAssistant.Views.ModifyReport.ModifyReportViewModel
            {
                SqlExpression = report.SqlExpression,
                Comments = report.Comments
            };

            var w = new GUI.AutomationAssistant.Views.ModifyReport.ModifyReportWindow { DataContext = modifyReportViewModel };

            // Closing or cancelling the dialog leaves the report unchanged and shows no
            // notification.
            if (w.ShowDialog() != true) return;

            // A notification titled for the modify-report window stays open while the change is
            // written.
            var not = new Notification(Resources.msgOfficeAutomationSuite_Text, Resources.wndModifyReport_Title, report.ReportName);
            not.Show();

            var da = new DataAccess();
            // The report object takes the new SQL and comments only when ModifyQuickReport
            // succeeds; on failure it is left as it was and the notification shows the data
            // layer's last error.
            if (da.ModifyQuickReport(report, modifyReportViewModel.SqlExpression, modifyReportViewModel.Comments))
            {
                report.SqlExpression = modifyReportViewModel.SqlExpression;
                report.Comments = modifyReportViewModel.Comments;
                not.SetCompleted(NotificationProgressState.Completed, Resources.lblSucceeded);
            }
            else
            {
                not.SetCompleted(NotificationProgressState.Failed, Resources.lblFailed + ": " + da.GetLastError());
            }
            // The timeout is set after completion, once the final state is shown.
            not.Timeout = 2500;
        }

        private void OnEditCustomQueryMessage(Messages.PropertiesTabMessages.EditCustomQueryInPropertiesTreeMessage msg)
        {
            string objectId = msg.ConnectedObjectName;
            Model.PropertiesTreeItemType itemType = msg.ItemType;

            // Opens a modal dialog for the connected object, passing the application object and
            // the tree item type.
            var customQueryDialog = new CustomQueryDialog.CustomQueryDialog(objectId, _applicationObject, itemType);
            customQueryDialog.ShowDialog(); //note that this one will set for each PropertiesTreeItem (value or checkbox) the sql-select, just take the first.
        }
        private void InvokeOnReportsLoaded()
        {
            // Safe to call with no subscribers; nothing is raised then.
            OnReportsLoaded?.Invoke();
        }

        public void ExpandDocumentProperties()
        {
            // Requires Initialize, since it walks the view model's properties tree.
            foreach (var propertiesTreeItem in _taskPaneViewModel.PropertiesTabVm.PropertiesVm.PropertiesTreeViewCollection)
            {
                propertiesTreeItem.IsExpanded = true;
            }
        }

        public void RemoveMedia()
        {
            // The media tab is emptied field by field and dragging switched off, so nothing stale
            // can still be dropped.
            var vm = _taskPaneViewModel.PropertiesTabVm.MediaVm;
            vm.MediaName = string.Empty;
            vm.MediaSize = string.Empty;
            vm.MediaType = string.Empty;
            vm.IsDragable = false;
            vm.MediaImage = null;
            vm.Message = string.Empty;
        }
    }
}
