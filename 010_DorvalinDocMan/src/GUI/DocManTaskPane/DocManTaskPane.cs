using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Dorvalin.DocMan.GUI.DocManTaskPane.CheckInNew;
using Dorvalin.DocMan.GUI.DocManTaskPane.DocumentInfo;
using Dorvalin.DocMan.GUI.DocManTaskPane.Messages;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Microsoft.Office.Core;
using WelralinFndWPF.Messanger;

namespace Dorvalin.DocMan.GUI.DocManTaskPane
{
    /// <summary>
    /// The task pane of Word, Excel and PowerPoint: a WinForms control (what Office hosts) that shows the WPF
    /// document-information view or the check-in view, and tells their view models which document and mode
    /// they are for.
    /// </summary>
    [Guid("6B0E2D51-3C7A-4F19-8E62-A4D5C9B0F217"), ProgId("Dorvalin.DocMan.GUI.DocManTaskPane.DocManTaskPane"), ComVisible(true)]
    public class DocManTaskPane : UserControl, IDocManTaskPane
    {
        private readonly Messenger _messagesService = new Messenger();
        private readonly ElementHost _host = new ElementHost { Dock = DockStyle.Fill, Visible = false };
        private CustomTaskPane _taskPane;
        private IApplicationApi _applicationObject;
        private DocumentInfoView _documentInfoView;
        private CheckInNewView _checkInNewView;
        private TaskPaneMode _mode = TaskPaneMode.DocumentProperties;

        public DocManTaskPane()
        {
            Controls.Add(_host);
            // A logon is announced on the shared messenger; the pane's views hear it on their own.
            Messenger.Instance.Register<Welralin.GUI.WPF.Messages.LogOnMessage>(this, _messagesService.Send);
        }

        public string DocumentId { get; set; }

        public TaskPaneMode Mode
        {
            get => _mode;
            set
            {
                _mode = value;
                ShowView();
            }
        }

        public new bool Visible
        {
            get => _taskPane != null && _taskPane.Visible;
            set
            {
                if (_taskPane != null)
                    _taskPane.Visible = value;
            }
        }

        public void Initialize(CustomTaskPane taskPane, IApplicationApi application)
        {
            _taskPane = taskPane;
            _applicationObject = application;
        }

        public void ShowPanel()
        {
            ShowView();
            _host.Visible = true;
        }

        public void HidePanel()
        {
            _messagesService.Send(new SaveContextMessage());
            _host.Visible = false;
        }

        public void SetContextId(string id)
        {
            if (DocumentId != null && DocumentId != id)
                _messagesService.Send(new SaveContextMessage());
            DocumentId = id;
            if (TaskPaneContextService<DocManTaskPaneContext>.GetContext(id) == null)
                TaskPaneContextService<DocManTaskPaneContext>.AddContext(id);
            SendContext();
        }

        public void ResetContext()
        {
            var context = TaskPaneContextService<DocManTaskPaneContext>.GetContext(DocumentId);
            if (context != null)
                context.Initialized = false;
        }

        public void NotifyLogOn()
        {
        }

        public void ReleaseTaskPaneObject()
        {
            _messagesService.ResetAll();
            var context = TaskPaneContextService<DocManTaskPaneContext>.GetContext(DocumentId);
            if (context != null)
                TaskPaneContextService<DocManTaskPaneContext>.RemoveContext(context);
            _taskPane?.Delete();
            _taskPane = null;
        }

        public void SetVisible() => SetVisible(true);

        public void SetVisible(bool visible) => SetVisible(visible, false);

        public void SetVisible(bool visible, bool refresh)
        {
            if (visible || refresh)
                SendContext();
            Visible = visible;
        }

        public void SetVisible(bool visible, TaskPaneMode mode)
        {
            Mode = mode;
            SetVisible(visible);
        }

        /// <summary>
        /// Reads the document's archive keys and its state in the archive into its context once (as the mail pane's
        /// LoadContext does), then has the view models load that context.
        /// </summary>
        private void SendContext()
        {
            var context = TaskPaneContextService<DocManTaskPaneContext>.GetContext(DocumentId);
            if (context != null && !context.Initialized && _applicationObject?.CurrentDocumentInfo() is JaltaRix.ApplicationAPI.DocumentInfo info)
            {
                context.DocClass.Value = info.DocClass;
                context.DocNumber = info.DocNumber;
                context.DocSheet = info.DocSheet;
                context.DocRevision = info.DocRevision;
                context.DocCheckedOut = info.IsCheckedOut;
                var row = string.IsNullOrEmpty(info.DocNumber) ? null : new DataAccess().GetExtendedProperties(info.DocNumber, info.DocClass, info.DocRevision, info.DocSheet);
                context.Connected = row != null;
                if (row != null)
                {
                    context.DocFormat.Value = row["FORMAT_SIZE"].ToString();
                    context.DocFormat.Description = row["FORMAT_DESCRIPTION"].ToString();
                    context.DocClass.Description = row["CLASS_DESCRIPTION"].ToString();
                    context.DocState = row["STATE"].ToString();
                    context.UserCheckedOut = row["CHECKED_OUT_BY"].ToString();
                    context.UserCheckedIn = row["CHECKED_IN_BY"].ToString();
                    context.DateTimeCheckedOut = row["CHECKED_OUT_DATE"] is System.DateTime date ? date.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
                }
                context.Initialized = true;
            }
            if (DocumentId != null)
                _messagesService.Send(new LoadTaskPaneContextMessage(DocumentId));
        }

        /// <summary>Puts the mode's view in the host and has its view model load the data of that mode.</summary>
        private void ShowView()
        {
            if (_mode == TaskPaneMode.CheckInNew)
            {
                if (_checkInNewView == null)
                    _checkInNewView = new CheckInNewView { DataContext = CheckInNewViewModel.Create(_messagesService) };
                _host.Child = _checkInNewView;
            }
            else
            {
                if (_documentInfoView == null)
                    _documentInfoView = new DocumentInfoView { DataContext = DocumentInfoViewModel.Create(_messagesService) };
                _host.Child = _documentInfoView;
            }
            if (DocumentId != null)
                SendContext();
            _messagesService.Send(new LoadTaskPaneDataMessage(_mode));
        }
    }
}
