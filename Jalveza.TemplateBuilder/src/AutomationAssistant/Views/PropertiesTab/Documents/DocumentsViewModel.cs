/*
 * Lets the user pick a document through a search dialog and then drag a hyperlink to it into the
 * active host document. The search command filters by the application name stored through
 * ApplicationSelectedCommand, keeps the chosen document and its revisions, and builds the link.
 * The opening-mode and revision-mode commands change two string mode fields and rebuild the link.
 * Every HyperLink assignment goes through GetHyperLinkToDoc, which also switches which options are
 * enabled. PreDrag and PostDrag bracket a drag: PreDrag raises the current document's drag-drop
 * flag, and PostDrag inserts the link if the drop lands on an editable document.
 */
using WelveVia.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using JaltaRix;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.PropertiesTabMessages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.LinkWrapExtensions;
using JaltaRix.GUI.SelectMediaLibraryForm;
using JaltaRix.GUI;
using Document = Microsoft.Office.Interop.Word.Document;
using Jalveza.TemplateBuilder.Handlers;
using Task = System.Threading.Tasks.Task;
using Jalveza.TemplateBuilder.Services;
using JaltaRix.GUI.HtmlLibrary;
using JaltaRix.GUI.DragTextBox;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Common.LinkHelperExtensions;
using Welralin.Fnd.Base;
using WelveVia.Library.FindDocumentService;
using WelveVia.Library.FindDocumentService.Entities;
using Microsoft.Office.Interop.Excel;
using JaltaRix.ApplicationAPI;
using static JaltaRix.Globals;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Documents
{
    public class DocumentsViewModel : ViewModelBase, IDragable
    {
        /// <summary>
        /// Application name from ApplicationSelectedCommand; OnSearchDocumentCommand maps "Word",
        /// "PDF", "Excel", "PowerPoint" and "Outlook" to ADDOMSOType, and any other value,
        /// including the default "Any", searches with aatAny.
        /// </summary>
        private string _appType;
        private bool _isDragable;
        private bool _isDragging;
        private string _hyperLink;
        /// <summary>
        /// Opening mode; GetHyperLinkToDoc recognises "LinkToForm", "OpenForView" and
        /// "OpenForEdit", and any other value yields a null link.
        /// </summary>
        private string _hypelinkMode;
        /// <summary>
        /// Revision mode; "RevisionNumber" and "LatestReleased" pick a revision, and any other
        /// value, such as the default "LatestRevision", keeps the document's own Rev.
        /// </summary>
        private string _hypelinkRevision;
        private DocInfo _selectedDocInfo;
        private string _hyperLinkText;
        private string _documentTitle;
        /// <summary>
        /// Auto-property with no change notification, so the search command raises PropertyChanged
        /// for it by hand after assigning it.
        /// </summary>
        public IList<DocInfoRevision> SelectedDocRevisions { get; set; }
        /// <summary>
        /// Read by GetHyperLinkToDoc only in "RevisionNumber" mode; setting it does not rebuild
        /// HyperLink by itself.
        /// </summary>
        public DocInfoRevision SelectedHyperlinkRevision { get; set; }
        /// <summary>
        /// Captured once at construction from the global instance and used for every drag.
        /// </summary>
        private readonly IApplicationApi _applicationObject = Globals.Instance.ApplicationApi;
        private bool _isOptionOpenForEditEnabled = true;
        private bool _isOptionLatestReleasedEnabled = true;

        /// <summary>
        /// Defaults: link to the form, latest revision, any application.
        /// </summary>
        public DocumentsViewModel()
        {
            _hypelinkMode = "LinkToForm";
            _hypelinkRevision = "LatestRevision";
            _appType = "Any";
        }


        /// <summary>
        /// Each read of a command property builds a new RelayCommand; the string parameter becomes
        /// _appType.
        /// </summary>
        public ICommand ApplicationSelectedCommand
        {
            get { return new RelayCommand<string>(OnApplicationSelectedCommand); }
        }

        /// <summary>
        /// The parameter becomes _hypelinkMode and the link is rebuilt at once.
        /// </summary>
        public ICommand OpenningModeCommand
        {
            get { return new RelayCommand<string>(OnOpenningModeCommand); }
        }

        /// <summary>
        /// The parameter becomes _hypelinkRevision and the link is rebuilt at once.
        /// </summary>
        public ICommand RevisionModeCommand
        {
            get { return new RelayCommand<string>(OnRevisionModeCommand); }
        }


        public ICommand SearchDocumentCommand
        {
            get { return new RelayCommand(OnSearchDocumentCommand); }
        }


        public bool IsDragable
        {
            get { return _isDragable; }
            set
            {
                if (_isDragable != value)
                {
                    _isDragable = value;
                    RaisePropertyChanged(() => IsDragable);
                }
            }
        }

        public bool IsDragging
        {
            get { return _isDragging; }
            set
            {
                if (_isDragging != value)
                {
                    _isDragging = value;
                    RaisePropertyChanged(() => IsDragging);
                }
            }
        }

        public string HyperLinkText
        {
            get
            {
                return _hyperLinkText;
            }
            set
            {
                if (_hyperLinkText != value)
                {
                    _hyperLinkText = value;
                    RaisePropertyChanged(() => HyperLinkText);
                    // Dragging is enabled only when both text and link are non-empty; this check
                    // runs only when the text changes, so HyperLink must be set before
                    // HyperLinkText, as the search command does.
                    IsDragable = !string.IsNullOrEmpty(HyperLinkText) && !string.IsNullOrEmpty(HyperLink);
                }
            }
        }

        public string HyperLink
        {
            get { return _hyperLink; }
            set
            {
                if (_hyperLink != value)
                {
                    _hyperLink = value;
                    RaisePropertyChanged(() => HyperLink);
                }
            }
        }

        public string DocumentTitle
        {
            get
            {
                return _documentTitle;
            }
            set
            {
                if (_documentTitle != value)
                {
                    _documentTitle = value;
                    RaisePropertyChanged(() => DocumentTitle);
                }
            }
        }

        public bool IsOptionOpenForEditEnabled
        {
            get { return _isOptionOpenForEditEnabled; }
            set
            {
                if (_isOptionOpenForEditEnabled != value)
                {
                    _isOptionOpenForEditEnabled = value;
                    RaisePropertyChanged(() => IsOptionOpenForEditEnabled);
                }
            }
        }

        public bool IsOptionLatestReleasedEnabled
        {
            get { return _isOptionLatestReleasedEnabled; }
            set
            {
                if (_isOptionLatestReleasedEnabled != value)
                {
                    _isOptionLatestReleasedEnabled = value;
                    RaisePropertyChanged(() => IsOptionLatestReleasedEnabled);
                }
            }
        }
        
        /// <summary>
        /// Runs when a drag ends: restores Excel alerts, reads the document bounds and cursor
        /// position, clears the drag-drop flag, and inserts the hyperlink only if the cursor is
        /// inside the document and the document is not read-only. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        public void PostDrag()
        {
            try
            {
                _applicationObject.CurrentDocumentInfo().DragDropFlag = true;
                if (_applicationObject is ExcelApi)
                    ((Application) _applicationObject.Application()).DisplayAlerts = false;
                if (_applicationObject is ExcelApi)
                    ((Application) _applicationObject.Application()).DisplayAlerts = true;

                double documentLeft, documentRight, documentTop, documentBottom, cursorX, cursorY;

                DocumentCoordinatesService.GetDocumentAndCursorCoordinates(out documentLeft, out documentTop,
                    out documentRight, out documentBottom, out cursorX, out cursorY);

                // The flag is cleared before the hyperlink is inserted, so insertion runs outside
                // drag-drop mode.
                _applicationObject.CurrentDocumentInfo().DragDropFlag = false;

                if (DocumentCoordinatesService.IsOnDocument(documentLeft, documentTop, documentRight,
                        documentBottom,
                        cursorX, cursorY) && !_applicationObject.CurrentDocumentInfo().IsReadOnly)
                {
                    _applicationObject.AddHyperLink(HyperLinkText, HyperLink, Jalveza.TemplateBuilder.Properties.Resources.lnkToolTips, false);

                    // The simulated left click is skipped for the PDF host.
                    if (!(_applicationObject is PdfApi))
                        SendInputSimulator.MouseLeftClick();
                }


            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Drag-drop property exception: " + e);
            }  

        }

        /// <summary>
        /// Runs before a drag: marks the current document as in drag-drop mode and, for Excel,
        /// turns off alerts until PostDrag turns them back on.
        /// </summary>
        public void PreDrag()
        {
            _applicationObject.CurrentDocumentInfo().DragDropFlag = true;
            if (_applicationObject is ExcelApi)
                ((Application) _applicationObject.Application()).DisplayAlerts = false;
        }

        /// <summary>
        /// Opens the document search for the chosen application type; on a selection it stores the
        /// document and its revisions, preselects the first revision, and fills the link, title and
        /// link text.
        /// </summary>
        private void OnSearchDocumentCommand()
        {
            ADDOMSOType appType = ADDOMSOType.aatAny;

            // The swapped cursor covers only the type mapping; it is restored before the dialog
            // opens.
            using (new WelralinSwitchGlobalCursor())
            {
                if (_appType == "Word")
                    appType = ADDOMSOType.aatWord;
                else if (_appType == "PDF")
                    appType = ADDOMSOType.aatAdobe;
                else if (_appType == "Excel")
                    appType = ADDOMSOType.aatExcel;
                else if (_appType == "PowerPoint")
                    appType = ADDOMSOType.aatPowerPoint;
                else if (_appType == "Outlook")
                    appType = ADDOMSOType.aatOutlook;
            }

            var searchResult = SearchDialog.SearchDocuments(true, appType);

            // A null result is taken to mean the search window is already open, and the user is
            // told so.
            if (searchResult == null)
            {
                OfficeDialog.ShowMessage(Jalveza.TemplateBuilder.Properties.Resources.msgWindowAlreadyOpen);
            }
            else if (searchResult.HasResults)
            {

                if (searchResult.DocumentSearchResult != null)
                {
                    var documentResult = searchResult.DocumentSearchResult;

                    // Without a selected document the command returns and leaves the previous
                    // selection untouched.
                    if(documentResult?.SelectedDocumentInfo == null)
                        return;

                    _selectedDocInfo = documentResult.SelectedDocumentInfo;
                    SelectedDocRevisions = documentResult.DocumentRevisions;

                    RaisePropertyChanged(() => SelectedDocRevisions);

                    // The first revision in list order becomes the default; an empty or null list
                    // leaves SelectedHyperlinkRevision unchanged.
                    if (SelectedDocRevisions?.Count > 0)
                    {
                        SelectedHyperlinkRevision = SelectedDocRevisions[0];
                    }

                    HyperLink = GetHyperLinkToDoc();
                    // Title and NoRev are joined by a space, e.g. "Spec" and "A1" give "Spec A1".
                    DocumentTitle = _selectedDocInfo.Title + " " + _selectedDocInfo.NoRev;
                    HyperLinkText = _selectedDocInfo.Title;  // Default the name 
                }
            }
        }

        private void OnOpenningModeCommand(string mode)
        {
            _hypelinkMode = mode;
            HyperLink = GetHyperLinkToDoc();
        }

        private void OnRevisionModeCommand(string mode)
        {
            _hypelinkRevision = mode;
            HyperLink = GetHyperLinkToDoc();
        }

        private void OnApplicationSelectedCommand(string app)
        {
            _appType = app;
        }

        /// <summary>
        /// Builds the URL for the selected document from the current opening and revision modes. It
        /// first updates the two option-enabled flags, then returns null when nothing is selected
        /// or the mode is unknown.
        /// </summary>
        private string GetHyperLinkToDoc()
        {
            // Opening for edit is unavailable while "LatestReleased" is chosen, and
            // "LatestReleased" is unavailable while opening for edit.
            IsOptionOpenForEditEnabled = _hypelinkRevision != "LatestReleased";
            // A null revision list leaves "LatestReleased" enabled, while a loaded list without
            // any "Released" entry disables it. These flags update even when no document is
            // selected.
            IsOptionLatestReleasedEnabled = (_hypelinkMode != "OpenForEdit") && (SelectedDocRevisions==null || SelectedDocRevisions.Any(rev => rev.DocumentState == "Released"));

            if (_selectedDocInfo == null)
                return null;

            string revision = _selectedDocInfo.Rev;

            // In "RevisionNumber" mode with no revision chosen, the document's own Rev is used.
            if (_hypelinkRevision == "RevisionNumber")
            {
                if (SelectedHyperlinkRevision != null)
                {
                    revision = SelectedHyperlinkRevision.Rev;
                }
            }
            else if (_hypelinkRevision == "LatestReleased")
            {
                // Find the revision meeting criteria.
                var revision1 = SelectedDocRevisions?.FirstOrDefault(rev => rev.DocumentState == "Released");

                // FirstOrDefault takes the first "Released" entry in list order; with none, or
                // with no list, the document's own Rev stays.
                if (revision1 != null)
                {
                    revision = revision1.Rev;
                }
            }


            // The URL arguments: class, number, the chosen revision, sheet and type of the
            // selected document.
            var urlArgs = new Hashtable
            {
                {"Welralin_DocClass", (_selectedDocInfo).Class},
                {"Welralin_DocNo", (_selectedDocInfo).No},
                {"Welralin_DocRevision", revision},
                {"Welralin_DocSheet", (_selectedDocInfo).Sheet},
                {"Welralin_DocType", (_selectedDocInfo).DocumentType}
            };

            if (_hypelinkMode == "LinkToForm")
            {
                return JaltaRix.UrlConfig.DocumentInfoUrl(urlArgs);
            }
            if (_hypelinkMode == "OpenForView")
            {
                return UrlConfig.GetProcessUrl(urlArgs, "VIEW");
            }
            if (_hypelinkMode == "OpenForEdit")
            {
                // Example: mode "LatestRevision" or "LatestReleased" gives CHECKOUT;
                // "RevisionNumber" with a "Preliminary" revision gives CHECKOUT; "RevisionNumber"
                // with any other state, or with no revision chosen, gives VIEW.
                string action = _hypelinkRevision != "RevisionNumber" || SelectedHyperlinkRevision?.DocumentState == "Preliminary" ? "CHECKOUT" : "VIEW";
                return UrlConfig.GetProcessUrl(urlArgs, action);
            }
            return null;
        }

    }
}
