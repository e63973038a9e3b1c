using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Dorvalin.DocMan.GUI.DocManTaskPane.CheckInNew;
using Dorvalin.DocMan.GUI.DocManTaskPane.DocumentInfo;
using Dorvalin.DocMan.GUI.DocManTaskPane.Messages;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Microsoft.Office.Core;
using ObdeTra.Controls;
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
            // The views' commands are asked again whenever WPF suggests it, as in the suite's windows.
            WelralinFndWPF.Helpers.WpfHelper.HookCommandRequery();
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
                context.Read(info);
            if (DocumentId != null)
                _messagesService.Send(new LoadTaskPaneContextMessage(DocumentId));
        }

        /// <summary>Puts the mode's view in the host and has its view model load the data of that mode.</summary>
        private void ShowView()
        {
            if (_mode == TaskPaneMode.CheckInNewRevision)
            {
                // The new revision is typed into 011's check-in window, on its new-revision tab (as Outlook's button
                // opens it); the pane then shows the document's properties.
                _applicationObject.EnsureSaved(_applicationObject.CurrentDocument(), true);
                var document = TaskPaneContextService<DocManTaskPaneContext>.GetContext(DocumentId).NewRevisionDocument(_applicationObject);
                new ObdeTra.MainWindow(new List<DocumentViewModel> { document }, _applicationObject.ApplicationType, true, application: _applicationObject).ShowDialog();
                _mode = TaskPaneMode.DocumentProperties;
                ResetContext();
            }
            if (_mode == TaskPaneMode.CheckInNew)
            {
                if (_checkInNewView == null)
                    _checkInNewView = new CheckInNewView { DataContext = CheckInNewViewModel.Create(_messagesService) };
                _host.Child = _checkInNewView;
            }
            else
            {
                if (_documentInfoView == null)
                {
                    // The view's update button asks its view model about the document as soon as it binds: the context goes first.
                    var documentInfo = DocumentInfoViewModel.Create(_messagesService);
                    SendContext();
                    _documentInfoView = new DocumentInfoView { DataContext = documentInfo };
                }
                _host.Child = _documentInfoView;
            }
            if (DocumentId != null)
                SendContext();
            _messagesService.Send(new LoadTaskPaneDataMessage(_mode));
        }
    }
}
