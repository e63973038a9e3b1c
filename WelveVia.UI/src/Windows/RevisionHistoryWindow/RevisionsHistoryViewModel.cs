/*
 * Loads every revision of one document number on a background task and exposes the revisions, a
 * fixed column set and per-row commands to a WPF view. Each command gets a NoRev string from the
 * view, finds the matching revision in DocumentRevisions and hands it to DocsManager.Instance.
 * Most calls run off the UI thread inside a busy context, taken either from this view model or
 * from the owning ObjectConnectionWindowViewModel. When the global ApplicationApi is set, some
 * commands then close the window by sending a message through the owner's messenger. Icon paths
 * are picked from the office version read once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Notifications;
using static JaltaRix.Globals;
using WelveVia.Library.FindDocumentService.Entities;
using WelveVia.UI.Properties;
using WelveVia.UI.SearchDialogLogic.Messages;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic;
using Enums = WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Enums;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using Welralin.Fnd.Base;

namespace WelveVia.UI.Windows.RevisionHistoryWindow
{
    /// <summary>
    /// State is filled in asynchronously after construction, so bindings see DocumentRevisions,
    /// ListTitle and DocumentInfo change from null to loaded values.
    /// </summary>
    public class RevisionsHistoryViewModel : ViewModelBase
    {
        private ICommand _checkOutDocument;
        private DocInfoRevision _documentInfo;
        private IList<DocInfoRevision> _documentRevisions;
        private string _listTitle;
        private ICommand _openInWebDocumentInfo;
        private ICommand _openOriginalDocument;
        private ICommand _undoCheckOutCommand;
        private ICommand _checkInExistingCommand;
        private ICommand _showConnectedObjectDialogCommand;
        private const int OfficeVersion = 15;
        private IList<WelralinDataColumn> _searchResultColumns;
        /// <summary>
        /// Read once from AGlobal in the constructor and never refreshed. Each image getter maps
        /// the values 14, 15 and 16 to a file, and any other value takes its default branch.
        /// </summary>
        private int _officeVersion;
        private KeyValuePair<int, string> _officeTheme;
        private ICommand _viewPdfCommand;

        /// <summary>
        /// mainWindowViewModel must be non-null before any command runs, because several handlers
        /// use its busy context and messenger. documentRevision only selects the list title.
        /// </summary>
        public RevisionsHistoryViewModel(string documentNumber, string documentRevision,
            ObjectConnectionWindowViewModel mainWindowViewModel)
        {
            MainWindowViewModel = mainWindowViewModel;

            _officeVersion = AGlobal.OfficeVersion;
            _officeTheme = AGlobal.OfficeTheme;
            // The first argument of each column names a data field and the second is its localized
            // header. The list is built once here and replaced only through the
            // SearchResultColumns setter.
            SearchResultColumns = new List<WelralinDataColumn>
                                  {
                                      new WelralinDataColumn("FileExtension", Resources.hdrType),
                                      new WelralinDataColumn("Rev", Resources.hdrRevision),
                                      new WelralinDataColumn("RevisionComments", Resources.hdrRevisionComments),
                                      new WelralinDataColumn("ReasonForIssuePlusDescription",
                                                             Resources.hdrReasonsForIssue),
                                      new WelralinDataColumn("DocumentState", Resources.hdrState),
                                      new WelralinDataColumn("RevisionDate", Resources.hdrRevisionDate),
                                  };

            // LoadRevisions is async void and is not awaited, so the constructor returns while
            // loading continues. DocumentRevisions stays null until the background fetch
            // completes.
            LoadRevisions(documentNumber, documentRevision);
        }

        public IList<DocInfoRevision> DocumentRevisions
        {
            get { return _documentRevisions; }
            // The comparison is by reference, so assigning the same list instance again raises no
            // notification even if its items changed.
            set
            {
                if (_documentRevisions == value)
                {
                    return;
                }

                _documentRevisions = value;
                RaisePropertyChanged(() => DocumentRevisions);
            }
        }

        public DocInfoRevision DocumentInfo
        {
            get { return _documentInfo; }
            set
            {
                if (_documentInfo != value)
                {
                    _documentInfo = value;
                    RaisePropertyChanged(() => DocumentInfo);
                }
            }
        }

        public IList<WelralinDataColumn> SearchResultColumns
        {
            get { return _searchResultColumns; }
            // Unlike the other setters, this one has no equality check, so every assignment raises
            // PropertyChanged.
            set
            {
                _searchResultColumns = value;
                RaisePropertyChanged(() => SearchResultColumns);
            }
        }

        public string ListTitle
        {
            get { return _listTitle; }
            set
            {
                if (_listTitle != value)
                {
                    _listTitle = value;
                    RaisePropertyChanged(() => ListTitle);
                }
            }
        }

        public string ImageCheckOut
        {
            get
            {
                // The values 14 and 15 share one image and 16 has its own. Any other value,
                // including 0, falls through to the default file.
                switch (_officeVersion)
                {
                    case 14:
                        return @"/Welralin.Fnd.Resources;component/Images/CheckOutO13.png";
                    case 15:
                        return @"/Welralin.Fnd.Resources;component/Images/CheckOutO13.png";
                    case 16:
                        return @"/Welralin.Fnd.Resources;component/Images/CheckOutO365Ws.png";
                    default:
                        return @"/Welralin.Fnd.Resources;component/Images/check_out.png";
                }
            }
        }

        public string ImageCheckOutReadonly
        {
            get
            {
                switch (_officeVersion)
                {
                    case 14:
                        return @"/Welralin.Fnd.Resources;component/Images/CancelO13.png";
                    case 15:
                        return @"/Welralin.Fnd.Resources;component/Images/CancelO13.png";
                    case 16:
                        return @"/Welralin.Fnd.Resources;component/Images/ReleaseO365Ws.png";
                    default:
                        return @"/Welralin.Fnd.Resources;component/Images/Check_out_read.png";
                }
            }
        }


        public string ImageOpenViewCopy
        {
            get
            {
                // Only value 16 resolves the image from the Welralin.Fnd.Resources assembly. Every
                // other value uses the same file name from the WelveVia.UI assembly.
                switch (_officeVersion)
                {
                    case 14:
                        return @"/WelveVia.UI;component/Images/OpenViewO365Ws.png";
                    case 15:
                        return @"/WelveVia.UI;component/Images/OpenViewO365Ws.png";
                    case 16:
                        return @"/Welralin.Fnd.Resources;component/Images/OpenViewO365Ws.png";
                    default:
                        return @"/WelveVia.UI;component/Images/OpenViewO365Ws.png";
                }
            }
        }

        public string ImageUndoCheckOut
        {
            get
            {
                switch (_officeVersion)
                {
                    case 14:
                        return @"/Welralin.Fnd.Resources;component/Images/UndoCheckOutO10.png";
                    case 15:
                        return @"/Welralin.Fnd.Resources;component/Images/UndoCheckOutO13.png";
                    case 16:
                        return @"/Welralin.Fnd.Resources;component/Images/UndoCheckOutO365Ws.png";
                    default:
                        return @"/Welralin.Fnd.Resources;component/Images/UndoCheckOutO10.png";
                }
            }
        }

        public string ImageCheckInExisting
        {
            get
            {
                switch (_officeVersion)
                {
                    case 14:
                        return @"/Welralin.Fnd.Resources;component/Images/CheckInO10.png";
                    case 15:
                        return @"/Welralin.Fnd.Resources;component/Images/CheckInO13.png";
                    case 16:
                        return @"/Welralin.Fnd.Resources;component/Images/CheckInO365Ws.png";
                    default:
                        return @"/Welralin.Fnd.Resources;component/Images/CheckInO10.png";
                }
            }
        }

        public string ImageObjectConnectionDialog
        {
            get
            {
                switch (_officeVersion)
                {
                    case 14:
                        return @"/Welralin.Fnd.Resources;component/Images/ObjectConnectionO10.png";
                    case 15:
                        return @"/Welralin.Fnd.Resources;component/Images/ObjectConnectionO13.png";
                    case 16:
                        return @"/Welralin.Fnd.Resources;component/Images/ObjectConnectionO365Ws.png";
                    default:
                        return @"/Welralin.Fnd.Resources;component/Images/ObjectConnectionO10.png";
                }
            }
        }

        /// <summary>
        /// Each command is created on first access and cached in its field, so bindings always get
        /// the same instance. Its string parameter is the row's NoRev key. This property is backed
        /// by the field named _openOriginalDocument.
        /// </summary>
        public ICommand OpenDocumentForViewCommand
        {
            get
            {
                return _openOriginalDocument ??
                       (_openOriginalDocument =
                        new RelayCommand<string>(OnOpenDocumentForViewCommand));
            }
        }

        public ICommand CheckOutDocumentCommand
        {
            get
            {
                return _checkOutDocument ?? (_checkOutDocument = new RelayCommand<string>(OnCheckOutDocument));
            }
        }

        public ICommand OpenDocumentInfoInWeb
        {
            get
            {
                return _openInWebDocumentInfo ??
                       (_openInWebDocumentInfo = new RelayCommand<string>(OnOpenInWebDocumentInfo));
            }
        }

        public ICommand ViewPdfCommand
        {
            get { return _viewPdfCommand ?? (_viewPdfCommand = new RelayCommand<string>(OnViewPdf)); }
        }

        public ICommand UndoCheckOutCommand
        {
            get { return _undoCheckOutCommand ?? (_undoCheckOutCommand = new RelayCommand<string>(OnUndoCheckOutCommand)); }
        }

        public ICommand CheckInExistingCommand
        {
            get { return _checkInExistingCommand ?? (_checkInExistingCommand = new RelayCommand<string>(OnCheckInExisting)); }
        }

        public ICommand ShowConnectedObjectDialogCommand
        {
            get { return _showConnectedObjectDialogCommand ?? (_showConnectedObjectDialogCommand = new RelayCommand<string>(OnShowConnectedObjectDialog)); }
        }

        /// <summary>
        /// Supplies the busy context for OnViewPdf, OnUndoCheckOutCommand and OnCheckInExisting,
        /// and the messenger used to close windows.
        /// </summary>
        public ObjectConnectionWindowViewModel MainWindowViewModel { get; set; }


        /// <summary>
        /// async void, so all failures are caught inside: they are written to the debug trace and
        /// shown in a dialog titled with titleOAS.
        /// </summary>
        private async void OnViewPdf(string noRev)
        {
            try
            {
                // The scheduler must be captured here, on the UI thread, so the background work
                // can hand UI actions back to it. Inside the StartNew lambda there is no UI
                // synchronization context to capture.
                var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                // Written inside the background lambda and read after the await. The await
                // completes only after the lambda has run, so the read sees the final value.
                var succeed = false;
                // The first revision whose NoRev matches wins. An unknown key silently ends the
                // command with no message.
                var docRev = DocumentRevisions.FirstOrDefault(d => d.NoRev == noRev);
                if (docRev == null)
                {

                    return;
                }

                // The busy context is disposed once the background open finishes, so the busy
                // state clears before any close message is sent.
                using (MainWindowViewModel.GetBusyContext())
                {
                    await Task.Factory.StartNew(() =>
                        {
                            // Unlike OpenDocumentForViewAsync, this copies ViewFile and asks for
                            // DocumentType.View rather than Original.
                            var docInfo = new DocInfo()
                                          {
                                              Class = docRev.Class,
                                              Rev = docRev.Rev,
                                              No = docRev.No,
                                              Sheet = docRev.Sheet,
                                              Language = docRev.LanguageCode,
                                              DocumentType = docRev.DocumentType,
                                              FileExtension = docRev.FileExtension,
                                              ViewFile = docRev.ViewFile,
                                          };
                            succeed = DocsManager.Instance.OpenDocForView(
                                Enums.DocumentType.View, docInfo,
                                uiScheduler);
                        } );
                }

                // The window closes only when ApplicationApi is set and the open reported success.
                // This path sends CloseWindowMessage, while CloseWindow sends
                // CloseRevisionWindowMessage.
                if (OpenedFromOffice())
                {
                    if (succeed)
                    {
                        MainWindowViewModel.MessengerInstance.Send(new CloseWindowMessage());
                    }
                }

            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                WelralinDialog.ShowMessage(ex.Message, Resources.titleOAS);
            }
        }

        /// <summary>
        /// Builds a DocInfo without ViewFile and opens it as DocumentType.Original on a background
        /// task. The boolean returned by OpenDocForView is discarded, so the returned Task carries
        /// no result.
        /// </summary>
        private Task OpenDocumentForViewAsync(DocInfoRevision docRev)
        {
            // Captured on the calling thread before StartNew for the same reason as in OnViewPdf.
            // This method must therefore be called from the UI thread.
            var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            return Task.Factory.StartNew(() =>
                {
                    var docInfo = new DocInfo()
                                  {
                                      Class = docRev.Class,
                                      Rev = docRev.Rev,
                                      No = docRev.No,
                                      Sheet = docRev.Sheet,
                                      Language = docRev.LanguageCode,
                                      DocumentType = docRev.DocumentType,
                                      FileExtension = docRev.FileExtension,
                                  };
                    DocsManager.Instance.OpenDocForView(
                        Enums.DocumentType.Original, docInfo,
                        uiScheduler);
                } );
        }

        /// <summary>
        /// This handler uses this view model's own busy context, not the owner's. It has no
        /// try/catch around the awaited open.
        /// </summary>
        private async void OnOpenDocumentForViewCommand(string noRev)
        {
            var docRev = DocumentRevisions.FirstOrDefault(d => d.NoRev == noRev);
            if (docRev == null)
            {

                return;
            }

            using (this.GetBusyContext())
            {
                await OpenDocumentForViewAsync(docRev);
            }

            // The window closes once the open task finishes, whatever the open returned, because
            // OpenDocumentForViewAsync exposes no outcome.
            if (OpenedFromOffice())
            {
                CloseWindow();
            }
        }


        /// <summary>
        /// Runs entirely on the UI thread without a busy context. Only Class, Rev, No and Sheet are
        /// copied into the DocInfo passed to OpenDocInWeb.
        /// </summary>
        private void OnOpenInWebDocumentInfo(string noRev)
        {

            var docRev = DocumentRevisions.FirstOrDefault(d => d.NoRev == noRev);
            if (docRev == null)
            {

                return;
            }
            var docInfo = new DocInfo()
                          {
                              Class = docRev.Class, Rev = docRev.Rev, No = docRev.No, Sheet = docRev.Sheet
                          };
            DocsManager.Instance.OpenDocInWeb(docInfo);

            if (OpenedFromOffice())
            {
                // Thread.Sleep blocks the UI thread for 2000 ms before the close message is sent,
                // so the window stays frozen for that time.
                Thread.Sleep(2000);
                CloseWindow();
            }
        }

        /// <summary>
        /// The check-out runs on a background task and returns a bool. The window is closed only
        /// for a successful check-out when ApplicationApi is set.
        /// </summary>
        private async void OnCheckOutDocument(string noRev)
        {

            var docRev = DocumentRevisions.FirstOrDefault(d => d.NoRev == noRev);
            if (docRev == null)
            {

                return;
            }

            bool succeed;
            using (this.GetBusyContext())
            {
                // The DocInfo is built inside the task from the captured docRev. Its fields are
                // Class, No, Sheet, Rev, FileExtension and DocumentType.
                succeed = await Task<bool>.Factory.StartNew(() =>
                    {
                        var doc = new DocInfo()
                                  {
                                      Class = docRev.Class,
                                      No = docRev.No,
                                      Sheet = docRev.Sheet,
                                      Rev = docRev.Rev,
                                      FileExtension = docRev.FileExtension,
                                      DocumentType = docRev.DocumentType
                                  };

                        return DocsManager.Instance.CheckOutDocument(doc);
                    } );
            }

            if (OpenedFromOffice())
            {
                if (succeed)
                {
                    // After the await the method resumes on the UI context, so this sleep also
                    // blocks the UI thread for 2000 ms before closing.
                    Thread.Sleep(2000);
                    CloseWindow();
                }
            }
        }

        /// <summary>
        /// Fetches the whole revision list by document number, then derives the title and the
        /// initially shown revision on the UI thread after the await.
        /// </summary>
        private async void LoadRevisions(string documentNumber, string documentRevision)
        {
            using (this.GetBusyContext())
            {
                await Task.Factory.StartNew(() =>
                    {
                        // This assignment runs on a background thread, so the setter raises
                        // PropertyChanged from that thread.
                        DocumentRevisions =
                            DocsManager.Instance.GetDocumentRevisions(documentNumber);
                    });

                // The null-conditional covers a null list from GetDocumentRevisions. If no
                // revision's Rev equals documentRevision, ListTitle stays unset.
                var docRev = DocumentRevisions?.FirstOrDefault(d => d.Rev == documentRevision);
                if (docRev != null)
                {
                    ListTitle = docRev.NoTitleRev;
                }

                if (DocumentRevisions != null)
                {
                    // Picks the first revision in list order, not the requested one. For a list
                    // [A, B, C] with documentRevision matching B, ListTitle comes from B but
                    // DocumentInfo is A. An empty list leaves DocumentInfo null.
                    DocumentInfo = DocumentRevisions.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation first; any result other than OK ends the command with no further
        /// action. Exceptions anywhere in the body, including inside the background task, are shown
        /// with errorUndoCheckout as title and traced.
        /// </summary>
        private async void OnUndoCheckOutCommand(string noRev)
        {
            try
            {
                var res = WelralinDialog.ShowMessage(Resources.questionUndoCheckout, Resources.titleMessageDialog,
                                                MessageBoxButton.OKCancel);
                if (res == MessageBoxResult.OK)
                {
                    OperationResult result;
                    using (MainWindowViewModel.GetBusyContext())
                    {
                        result = await Task.Run(() =>
                            {
                                // The lookup runs inside the task without a null check, so when no
                                // NoRev matches, null is passed to UndoCheckOutDocument.
                                var docRev = DocumentRevisions.FirstOrDefault(d => d.NoRev == noRev);
                                return DocsManager.Instance.UndoCheckOutDocument(docRev);
                            });
                    }

                    // Success is reported with a non-blocking Notification, while failure uses a
                    // dialog.
                    if (result.Succeed)
                    {
                        var notification = new Notification(Resources.Succeed, Resources.msgUndoCheckoutSucceeded);

                        notification.Show();
                    }
                    else
                    {
                        // A null or empty ErrorMessage becomes an empty string, so the dialog
                        // shows only its title.
                        WelralinDialog.ShowMessage(string.IsNullOrEmpty(result.ErrorMessage) ? "" : result.ErrorMessage,
                                              Resources.errorUndoCheckout);
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDialog.ShowMessage(ex.Message, Resources.errorUndoCheckout);

                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Same confirm, busy and background pattern as undo checkout, but there is no try/catch,
        /// and both outcomes are reported as notifications.
        /// </summary>
        private async void OnCheckInExisting(string noRev)
        {
            var res = WelralinDialog.ShowMessage(Resources.questionCheckinExisting, Resources.titleMessageDialog,
                                                MessageBoxButton.OKCancel);
            if (res == MessageBoxResult.OK)
            {
                OperationResult result;
                using (MainWindowViewModel.GetBusyContext())
                {
                    result = await Task.Run(() =>
                    {
                        // As in undo checkout, an unmatched NoRev yields null, which is passed on
                        // to CheckInExisting unchanged.
                        var docRev = DocumentRevisions.FirstOrDefault(d => d.NoRev == noRev);
                        return DocsManager.Instance.CheckInExisting(docRev);
                    });
                }

                if (!result.Succeed)
                {
                    // The failure notification passes ErrorMessage as a third argument, with null
                    // turned into an empty string.
                    var notification = new Notification(Resources.Failed, Resources.errorCheckinExisting,
                                                            string.IsNullOrEmpty(result.ErrorMessage)
                                                                ? ""
                                                                : result.ErrorMessage);

                    notification.Show();
                }
                else
                {
                    var notification = new Notification(Resources.Succeed, Resources.msgCheckinExistingSucceeded);

                    notification.Show();
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread with no busy context. Failures are shown with the
        /// errorObjectConnections title and written to the trace.
        /// </summary>
        private void OnShowConnectedObjectDialog(string noRev)
        {
            try
            {
                var docRev = DocumentRevisions.FirstOrDefault(d => d.NoRev == noRev);
                DocsManager.Instance.ShowConnectedObjectDialog(docRev);
            }
            catch (Exception ex)
            {
                WelralinDialog.ShowMessage(ex.Message, Resources.errorObjectConnections);

                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// virtual, so a derived class can change how the revision window closes. The default sends
        /// CloseRevisionWindowMessage through the owner's messenger.
        /// </summary>
        protected virtual void CloseWindow()
        {
            MainWindowViewModel.MessengerInstance.Send(new CloseRevisionWindowMessage());
        }

        /// <summary>
        /// True exactly when Globals.Instance.ApplicationApi is non-null. This is the only test the
        /// commands use to decide whether to close the window after acting.
        /// </summary>
        private bool OpenedFromOffice()
        {
            return JaltaRix.Globals.Instance.ApplicationApi != null;
        }
    }
}
