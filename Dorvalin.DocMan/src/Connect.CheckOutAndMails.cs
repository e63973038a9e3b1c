/*
 * Ribbon callbacks of the add-in's Connect class that move the open document or selected Outlook
 * mails into the document management system, and that start an Outlook mail linking to the current
 * document. Each button handler first logs on through a new DataAccess and stops when that fails.
 * Checkout reads the Welralin_* document properties into a WelralinDocumentInfo and runs either
 * the SharePoint-group checks or the plain DataAccess checkout, then closes the document and
 * reopens the checked-out copy. Mail filing finds the folder of the selection. In a folder marked
 * WelralinOAS that matches a sync folder of the current environment, each mail goes straight to
 * MailCheckinOnAction; otherwise the mails become DocumentViewModels shown in the MainWindow.
 * Errors are written to WelralinDebug and shown with OfficeDialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using ObdeTra;
using ObdeTra.Controls;
using static WelralinFndWPF.Controls.WelralinDialog;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using static JaltaRix.Globals;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Interop.Word;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Welralin.Fnd.Office;
using Welralin.Fnd.WPF;
using Welralin.GUI.WPF;
using Window = System.Windows.Window;
using Exception = System.Exception;
using DataAccess = JaltaRix.DataAccess;
using Microsoft.Office.Interop.Outlook;

namespace Dorvalin.DocMan
{
    /// <summary>
    ///   The object for implementing an Add-in.
    /// </summary>
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        /// <summary>
        /// Checks out the active document. The checkout folder from the registry must exist, and in
        /// the SharePoint group the server must allow the checkout and the edit. The open document
        /// is closed before the checkout, and the checked-out file is opened in its place.
        /// </summary>
        public void BtnCheckOut_OnAction(IRibbonControl control)
        {
            var dataAccess = new DataAccess();
            // _connectionValid is a field, so the result stays available to other ribbon
            // callbacks. On failure the ribbon is invalidated so its controls are queried again,
            // and nothing else happens.
            _connectionValid = dataAccess.LogOn();
            if (!_connectionValid)
            {
                _ribbon.Invalidate();
                return;
            }

            // The folder is checked before anything is saved or closed. When it is missing, the
            // user is told and the document stays open unchanged.
            var ifsCheckOutFolder = WelralinRegistry.IFSCheckOutFolder();
            if (!Directory.Exists(ifsCheckOutFolder))
            {
                OfficeDialog.ShowMessage(Properties.Resources.errorIfsFolderNotExist);
                _ribbon.Invalidate();
                return;
            }

            var currentFileName = _applicationObject.FileName();
            // The extension keeps its leading dot here; the dot is stripped when FileExt is filled
            // below.
            var documentExtension = (Path.GetExtension(currentFileName) ?? string.Empty);

            // The document is saved before its properties are read and before it is closed further
            // down.
            _applicationObject.EnsureSaved(null, false);

            // FileExt drops the dot and upper-cases the rest, so "report.docx" gives "DOCX".
            // LocalPath starts as the registry checkout folder, and Type is always ORIGINAL.
            var docinfo = new Welralin.Fnd.Base.WelralinDocumentInfo
            {
                Class = AGlobal._docProp.PropertyCollection.Item("Welralin_DocClass").Value.ToString(),
                No = AGlobal._docProp.PropertyCollection.Item("Welralin_DocNo").Value.ToString(),
                Sheet = AGlobal._docProp.PropertyCollection.Item("Welralin_DocSheet").Value.ToString(),
                Rev = AGlobal._docProp.PropertyCollection.Item("Welralin_DocRevision").Value.ToString(),
                LocalFileName = Path.GetFileName(currentFileName),
                LocalPath = ifsCheckOutFolder,
                FileExt = documentExtension.Substring(1).ToUpper(),
                Type = "ORIGINAL"
            };

            // sppUrlGroup is read once and picks the route for the permission checks, the edit
            // check and the checkout itself.
            var sppUrlGroup = Globals.IsSppUrlGroup();

            if (sppUrlGroup)
            {
                try
                {
                    // The switch turns the returned code into an outcome. 0 lets the checkout go
                    // on, 1 and 2 report missing access, and 3 and 4 each report their own
                    // refusal. Any other value ends the handler without a message.
                    var action = dataAccess.CheckOutAllowedCode(docinfo);
                    switch (action)
                    {
                        case 0:
                            // Even with code 0 the EDM row is checked. When OBJSTATE equals
                            // Checked Out, ignoring case, the user is shown the holder from
                            // CHECKED_OUT_BY and the handler stops. A null table, or one with no
                            // rows, lets the checkout go on.
                            var dt = dataAccess.LoadEdmInformation(docinfo);
                            if (dt != null)
                            {
                                if (dt.Rows.Count > 0)
                                {
                                    var objState = dt.Rows[0]["OBJSTATE"].ToString();
                                    var approver = dt.Rows[0]["CHECKED_OUT_BY"].ToString();
                                    if (string.Compare(objState, "Checked Out", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        OfficeDialog.ShowMessage(
                                            string.Format(
                                                Properties.Resources.errorCheckOut_Checkedout,
                                                approver));
                                        return;
                                    }
                                }
                            }
                            break;
                        case 1:
                        case 2:
                            OfficeDialog.ShowMessage(Properties.Resources.errorCheckOut_Access);
                            return;
                        case 3:
                            OfficeDialog.ShowMessage(Properties.Resources.errorCheckOut_Release);
                            return;
                        case 4:
                            OfficeDialog.ShowMessage(Properties.Resources.errorCheckOut_Approved);
                            return;
                        default:
                            return;
                    }
                }
                catch (Exception e)
                {
                    // An exception from the permission checks is logged and shown. Because nothing
                    // has been closed yet, the document stays open.
                    WelralinDebug.Instance.WriteLine(string.Format("[Dorvalin.DocMan] LoadEdmInformation exception: '{0}'", e.Message), WELRALINTraceStatus.Error);
                    OfficeDialog.ShowMessage(string.Format(Properties.Resources.msgErrorThrown, e.Message));
                    return;
                }
            }

            // This is a second check, made only in the SharePoint group. When editing is refused,
            // the message comes from GetLastError of the same DataAccess instance.
            if (sppUrlGroup && (!dataAccess.IsEditAllowed(docinfo.No, docinfo.Class, docinfo.Rev, docinfo.Sheet)))
            {
                OfficeDialog.ShowMessage(dataAccess.GetLastError());
                return;
            }

            try
            {
                // The document is closed before the checkout so the checked-out copy can be opened
                // in its place. After this point no path reopens the original: a failure only logs
                // and reports.
                _applicationObject.Close(null);
                if (sppUrlGroup)
                {
                    // CheckoutDocument returns the path of the downloaded copy. An empty or null
                    // result opens nothing and shows no message.
                    var downloadedFile = SharePointApi.CheckoutDocument(docinfo);
                    if (!string.IsNullOrEmpty(downloadedFile))
                    {
                        _applicationObject.OpenDocument(downloadedFile, true);
                    }
                }
                else
                {
                    if (!Directory.Exists(WelralinRegistry.IFSCheckOutFolder()))
                    {
                        OfficeDialog.ShowMessage(Properties.Resources.errorIfsFolderNotExist);
                        return;
                    }

                    // CheckOut takes docinfo by ref, so the file that is opened is built from the
                    // LocalPath and LocalFileName the call leaves in it.
                    if (dataAccess.CheckOut(ref docinfo))
                    {
                        // A relative LocalPath is placed under the root of drive C. For example,
                        // "Checkout\Docs" becomes "C:\Checkout\Docs", while "D:\Checkout" is kept
                        // as it is.
                        var localPath = Path.IsPathRooted(docinfo.LocalPath) ? docinfo.LocalPath : Path.Combine("C:\\", docinfo.LocalPath);
                        WelralinDebug.Instance.WriteLine(string.Format("Checkout for '{0}' succeeded.", docinfo.LocalFileName), WELRALINTraceStatus.Info);
                        _applicationObject.OpenDocument(Path.Combine(localPath, docinfo.LocalFileName));
                    }
                    else
                    {
                        // The reason from GetLastError is logged, plus LastMessage2 of the global
                        // data access result when it has text. The user then sees msgFailed_Text
                        // followed by that reason on a new line.
                        WelralinDebug.Instance.WriteLine(string.Format("Checkout failed. Reason: {0}", dataAccess.GetLastError()), WELRALINTraceStatus.Error);
                        if (!string.IsNullOrEmpty(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2))
                        {
                            WelralinDebug.Instance.WriteLine(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2, WELRALINTraceStatus.Error);
                        }
                        OfficeDialog.ShowMessage(Properties.Resources.msgFailed_Text + "\n" + dataAccess.GetLastError());
                    }
                }
            }
            catch (Exception exc)
            {
                // The same text, with message and stack trace, goes both to the trace log and into
                // the dialog.
                string text = string.Format("Exception (DocMan) - '{0}' {1}", exc.Message, exc.StackTrace);
                WelralinDebug.Instance.WriteLine(text, WELRALINTraceStatus.Error);
                
                OfficeDialog.ShowMessage(string.Format(Properties.Resources.msgErrorThrown, text));
            }
        }

        /// <summary>
        /// Files the given mails. Mails in a folder marked WelralinOAS whose path and environment
        /// match a sync folder are checked in at once with that folder's sync properties. All other
        /// mails go to the check-in window. The list must not be empty, because First() is called
        /// on it.
        /// </summary>
        private void CheckInNewMailItems(List<MailItem> mailItems)
        {
            // The Outlook category is created on every call, before either branch runs.
            try
            {
                ((OutlookApi)_applicationObject).CreateCategory();
                //check if this is a OAS synced folder
                var currentFolder = mailItems.First().Parent as MAPIFolder;
                // A folder counts as synchronised when it has a user-defined property named
                // WelralinOAS.
                if (currentFolder?.UserDefinedProperties.Find("WelralinOAS") != null)
                {
                    // Because of the break, only the first sync folder whose environment equals
                    // the connection's and whose FolderPath equals the folder's full path is used.
                    // A WelralinOAS folder with no such match files nothing and opens no window.
                    var outlookSyncFolders = JaltaRix.OutlookSyncFolders.LoadOutlookSyncFolders();
                    foreach (var outlookSyncFolder in outlookSyncFolders)
                    {
                        if (Globals.AGlobal._gConnection.Environment == outlookSyncFolder.SelectedEnvironment)
                            if (currentFolder.FullFolderPath == outlookSyncFolder.FolderPath)
                            {
                                var syncProps = outlookSyncFolder.GetSyncProperties();
                                // Earlier entries for this folder are dropped before the new one
                                // is added, so the list holds one entry for the folder while its
                                // mails are checked in. CheckInMailCount is the number of mails
                                // given, e.g. 4 for four mails.
                                CheckinMailObjs.RemoveAll(x => x.FolderPath == currentFolder.FullFolderPath);
                                var checkInMailObj = new CheckInMailObject
                                {
                                    FolderPath = currentFolder.FullFolderPath,
                                    CheckInMailCount = mailItems.Count,
                                };
                                CheckinMailObjs?.Add(checkInMailObj);
                                foreach (var mailItem in mailItems)
                                {
                                        MailCheckinOnAction(syncProps, false, mailItem, currentFolder.FullFolderPath);
                                }
                                // The entry is removed once every mail has gone through
                                // MailCheckinOnAction. An exception inside the loop goes straight
                                // to the catch below without reaching this line.
                                CheckinMailObjs?.Remove(checkInMailObj);
                                break;
                            }
                    }
                }
                else
                {
                    // Mails outside a synchronised folder get one DocumentViewModel each. The
                    // MainWindow opens modally, so the method returns only after the window is
                    // closed.
                    var documentViewModels = new List<DocumentViewModel>();
                    foreach (var mailItem in mailItems)
                    {
                        DocumentViewModel docView = new DocumentViewModel();
                        docView.SetMailItem(mailItem);
                        documentViewModels.Add(docView);
                    }

                    // Initiate the MainWindow and let it know the action type
                    MainWindow mainWin = new MainWindow(documentViewModels, ADDOMSOType.Outlook);
                    mainWin.ShowDialog();
                    return;
                }
            }
            catch (Exception exc)
            {
                string text = string.Format("Exception (DocMan) - '{0}' {1}", exc.Message, exc.StackTrace);
                WelralinDebug.Instance.WriteLine(text, WELRALINTraceStatus.Error);

                OfficeDialog.ShowMessage(string.Format(Properties.Resources.msgErrorThrown, text));
            }
        }

        /// <summary>
        /// Returns the folder of the first mail, which stands for the whole selection. In
        /// conversation view, the first MailItem of the first conversation header is used;
        /// otherwise the first selected MailItem. First throws when there is no MailItem, and the
        /// callers' catch blocks report that.
        /// </summary>
        private MAPIFolder GetCurrentFolder(Microsoft.Office.Interop.Outlook.Selection selection)
        {
            var itemSelection = selection.GetSelection(OlSelectionContents.olConversationHeaders);
            if (itemSelection.Count >= 1)
            {
                IEnumerable<MailItem> itemList = (itemSelection?.OfType<ConversationHeader>().First()
                .GetItems().OfType<MailItem>());
                var item = itemList?.First();
                var parentFolder = item?.Parent as MAPIFolder;
                return parentFolder;
            }
            else
            {
                var item = selection?.OfType<MailItem>().First().Parent;
                return item as MAPIFolder;
            }
        }

        /// <summary>
        /// Files the Outlook selection passed as the ribbon context. After logon, it splits on two
        /// questions: whether the selection holds conversation headers, and whether the folder is a
        /// matching WelralinOAS sync folder. Mails in a matching folder are checked in at once with
        /// its sync properties; all others are shown in the MainWindow. A context that is not a
        /// Selection does nothing.
        /// </summary>
        public void BtnCheckInNewMailItems_OnAction(IRibbonControl control)
        {
            try
            {
                // A failed logon returns without a message and, unlike the checkout handler,
                // leaves _connectionValid and the ribbon as they are.
                var logOnOk =  new DataAccess().LogOn();
                if (!logOnOk)
                    return;

                // PreserveFullTitle is read once and applied to each view model below.
                var preserveFullTitleString = WelralinRegistry.ReadCurrentUser("Configuration", "PreserveFullTitle");

                if (control.Context is Microsoft.Office.Interop.Outlook.Selection)
                {
                    // With no connection yet, a logon dialog opens and cancelling it ends the
                    // handler. After a successful logon, the environment is invalidated, the
                    // application cleans up, and the logon and translate events are raised, in
                    // this order, before any mail is handled.
                    if (AGlobal.Connection == null)
                    {
                        //display login dialog
                        var logon = new WelralinLogon();
                        WindowInteropHelper helper = new WindowInteropHelper(logon);
                        // Giving the WPF dialog the Office window handle as its owner keeps it in
                        // front of the Office window.
                        helper.Owner = _applicationObject.GetWindowHandle();
                        var result = logon.ShowDialog();
                        if (result != true)
                        {
                            return;
                        }

                        Globals.InvalidateEnvironment();
                        _applicationObject.OnLogonCleanup();
                        // The flag passed is true only when a global connection exists and reports
                        // Connected.
                        Events.Instance.InvokeOnLogon(Globals.AGlobal._gConnection != null && Globals.AGlobal._gConnection.Connected);
                        Events.Instance.InvokeOnTranslate();
                    }

                    ((OutlookApi)_applicationObject).CreateCategory();
                    var dmViews = new List<DocumentViewModel>();
                    var mailItems = (Microsoft.Office.Interop.Outlook.Selection)control.Context;
                    bool outlookOasFolder = false;
                    MAPIFolder currentFolder = null;
                    currentFolder = GetCurrentFolder(mailItems);
                    // The WelralinOAS user property marks a synchronised folder; a null folder
                    // counts as not marked.
                    outlookOasFolder = currentFolder?.UserDefinedProperties.Find("WelralinOAS") != null;
                    if (outlookOasFolder)
                    {
                        // In a marked folder, a missing or disconnected database access or no
                        // internet connection adds one to DataAccess.CountLoginDlgPopup. The
                        // handler still goes on.
                        if (AGlobal._gDbAccess == null || !AGlobal._gDbAccess.Connected() || !Globals.ConnectedToInternet())
                        {
                            DataAccess.CountLoginDlgPopup++;
                        }
                    }
                    // A non-empty conversation-header selection means mails are taken from the
                    // conversations. An empty one means plain selected items, which are handled in
                    // the outer else branch.
                    var itemSelection = mailItems.GetSelection(OlSelectionContents.olConversationHeaders);
                    if (itemSelection.Count >= 1)
                    {
                        //if in Welralin OAS folder do not open any progress msg box and put all emails from all conversations into one synchronization row
                        if (outlookOasFolder)
                        {
                            // Every mail of every selected conversation is collected into one
                            // list. The whole selection is therefore filed as one batch under a
                            // single CheckInMailObject for the folder.
                            var outlookSyncFolders = JaltaRix.OutlookSyncFolders.LoadOutlookSyncFolders();
                            bool matchedEnvironmentAndFolder = false;
                            foreach (var outlookSyncFolder in outlookSyncFolders)
                            {
                                if (Globals.AGlobal._gConnection.Environment == outlookSyncFolder.SelectedEnvironment)
                                    if (currentFolder != null)
                                        if (currentFolder.FullFolderPath == outlookSyncFolder.FolderPath)
                                        {
                                            matchedEnvironmentAndFolder = true;
                                            var syncProps = outlookSyncFolder.GetSyncProperties();
                                            List<MailItem> mailItemsTobOAS = new List<MailItem>();
                                            foreach (ConversationHeader ch in itemSelection)
                                            {
                                                var items = ch.GetItems();
                                                // Outlook collections count from 1, so the loop runs
                                                // from 1 to Count inclusive. Items that are not a
                                                // MailItem are skipped.
                                                for (int i = 1; i <= items.Count; i++)
                                                {
                                                    if (items[i] is MailItem)
                                                    {
                                                        mailItemsTobOAS.Add(items[i] as MailItem);
                                                    }
                                                }
                                            }
                                            // As in CheckInNewMailItems, the folder's older
                                            // entries are removed first and the new entry lives
                                            // only while MailCheckinOnAction runs. The count is
                                            // the total across conversations: two conversations of
                                            // 3 and 2 mails give 5.
                                            CheckinMailObjs.RemoveAll(x => x.FolderPath == currentFolder.FullFolderPath);
                                            var checkinMailObj = new CheckInMailObject
                                            {
                                                FolderPath = currentFolder.FullFolderPath,
                                                CheckInMailCount = mailItemsTobOAS.Count,
                                            };
                                            CheckinMailObjs?.Add(checkinMailObj);
                                            foreach (var mailItem in mailItemsTobOAS)
                                            {
                                                    MailCheckinOnAction(syncProps, false, mailItem, currentFolder.FullFolderPath);
                                            }
                                            CheckinMailObjs?.Remove(checkinMailObj);
                                            break;
                                        }
                            }
                            //if has selected email items not in an Welralin OAS folder 
                            if (!matchedEnvironmentAndFolder)
                            {
                                // No sync folder matched, so the marked folder is handled like any
                                // other and its mails go to a modal MainWindow.
                                foreach (ConversationHeader ch in itemSelection)
                                {
                                    var items = ch.GetItems();
                                    for (int i = 1; i <= items.Count; i++)
                                    {
                                        if (items[i] is MailItem)
                                        {
                                            var mailItem = items[i] as MailItem;
                                            var docView = new DocumentViewModel();
                                            docView.SetMailItem(mailItem);
                                            bool preserveFullTitle;
                                            // The title is replaced only when PreserveFullTitle
                                            // parses as true. An empty, missing or unparseable
                                            // value, or False, keeps the title that SetMailItem
                                            // produced.
                                            if ((bool.TryParse(preserveFullTitleString, out preserveFullTitle) &&
                                                    !string.IsNullOrEmpty(preserveFullTitleString))
                                                    ? preserveFullTitle
                                                    : false)
                                            {
                                                // The file name becomes the title with each slash
                                                // encoded, so "Q1/Q2 plan.msg" gives "Q1%2FQ2
                                                // plan.msg".
                                                docView.DocumentTitle = docView.FileName.Replace("/", "%2F");
                                            }

                                            dmViews.Add(docView);
                                        }
                                    }
                                }
                                MainWindow mainWin = new MainWindow(dmViews, ADDOMSOType.Outlook);
                                mainWin.ShowDialog();
                            }
                        }
                        else
                        {
                            // Outside a marked folder, every MailItem of the selected
                            // conversations becomes a view model.
                            foreach (ConversationHeader ch in itemSelection)
                            {
                                var items = ch.GetItems();
                                for (int i = 1; i <= items.Count; i++)
                                {
                                    if (items[i] is MailItem)
                                    {
                                        var mailItem = items[i] as MailItem;
                                        var docView = new DocumentViewModel();
                                        docView.SetMailItem(mailItem);
                                        bool preserveFullTitle;
                                        if ((bool.TryParse(preserveFullTitleString, out preserveFullTitle) &&
                                                !string.IsNullOrEmpty(preserveFullTitleString))
                                                ? preserveFullTitle
                                                : false)
                                        {
                                            docView.DocumentTitle = docView.FileName.Replace("/", "%2F");
                                        }

                                        dmViews.Add(docView);
                                    }
                                }
                            }
                            MainWindow mainWin = new MainWindow(dmViews, ADDOMSOType.Outlook);
                            // KeepCheckInDialogFocus decides whether the window is modal. A
                            // missing or unparseable value counts as true and opens it with
                            // ShowDialog. False opens it modeless with Show, so the handler
                            // returns while the window stays open.
                            string defaultToMinimize = WelralinRegistry.ReadCurrentUser("Configuration", "KeepCheckInDialogFocus");
                            if (((!string.IsNullOrEmpty(defaultToMinimize) &&
                                  bool.TryParse(defaultToMinimize, out bool parsedValue))
                                    ? parsedValue
                                    : true))
                            {
                                mainWin.ShowDialog();
                            }
                            else
                            {
                                mainWin.Show();
                            }
                        }
                    }
                    //if activeconversation is null user process with selected email(s) 
                    else
                    {
                        // Plain selection without conversation headers follows the same split
                        // between a matching sync folder and the MainWindow, but uses the selected
                        // MailItems directly.
                        if (outlookOasFolder)
                        {
                            bool matchedEnvironmentAndFolder = false;
                            var outlookSyncFolders = JaltaRix.OutlookSyncFolders.LoadOutlookSyncFolders();
                            foreach (var outlookSyncFolder in outlookSyncFolders)
                            {
                                if (Globals.AGlobal._gConnection.Environment == outlookSyncFolder.SelectedEnvironment)
                                    if (currentFolder?.FullFolderPath == outlookSyncFolder.FolderPath)
                                    {
                                        matchedEnvironmentAndFolder = true;
                                        var syncProps = outlookSyncFolder.GetSyncProperties();
                                        List<MailItem> mailItemsTobOAS = new List<MailItem>();
                                        // Selected items that are not a MailItem are skipped.
                                        foreach (MailItem selectedMailItem in mailItems.OfType<MailItem>())
                                        {
                                            mailItemsTobOAS.Add(selectedMailItem);
                                        }
                                        // All selected mails share one CheckInMailObject whose
                                        // count equals the number of selected MailItems.
                                        CheckinMailObjs.RemoveAll(x => x.FolderPath == currentFolder.FullFolderPath);
                                        var checkinMailObj = new CheckInMailObject
                                        {
                                            FolderPath = currentFolder.FullFolderPath,
                                            CheckInMailCount = mailItemsTobOAS.Count,
                                        };
                                        CheckinMailObjs?.Add(checkinMailObj);
                                        foreach (var mailItem in mailItemsTobOAS)
                                        {
                                                MailCheckinOnAction(syncProps, false, mailItem, currentFolder.FullFolderPath);
                                        }
                                        CheckinMailObjs?.Remove(checkinMailObj);
                                        break;
                                    }
                            }
                            //if has selected email items not in an Welralin OAS folder 
                            if (!matchedEnvironmentAndFolder)
                            {
                                foreach (MailItem mailItem in mailItems.OfType<MailItem>())
                                {
                                    var docView = new DocumentViewModel();
                                    docView.SetMailItem(mailItem);
                                    bool preserveFullTitle;
                                    if ((bool.TryParse(preserveFullTitleString, out preserveFullTitle) &&
                                            !string.IsNullOrEmpty(preserveFullTitleString))
                                            ? preserveFullTitle
                                            : false)
                                    {
                                        docView.DocumentTitle = docView.FileName.Replace("/", "%2F");
                                    }

                                    dmViews.Add(docView);
                                }
                                MainWindow mainWin = new MainWindow(dmViews, ADDOMSOType.Outlook);
                                mainWin.ShowDialog();
                            }
                        }
                        else
                        {
                            foreach (MailItem mailItem in mailItems.OfType<MailItem>())
                            {
                                var docView = new DocumentViewModel();
                                docView.SetMailItem(mailItem);
                                bool preserveFullTitle;
                                if ((bool.TryParse(preserveFullTitleString, out preserveFullTitle) &&
                                        !string.IsNullOrEmpty(preserveFullTitleString))
                                        ? preserveFullTitle
                                        : false)
                                {
                                    docView.DocumentTitle = docView.FileName.Replace("/", "%2F");
                                }

                                dmViews.Add(docView);
                            }
                            // This is the only route that checks for an already open MainWindow.
                            // If one exists, the user gets a warning and the view models just
                            // built are not shown.
                            if (System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault() != null)
                            {
                                OfficeDialog.ShowMessage(Properties.Resources.warningWindowAlreadyOpen, null, MessageBoxButton.OK, null, null, MessageBoxIcon.Warning, null, true);
                            }
                            else
                            {
                                MainWindow mainWin = new MainWindow(dmViews, ADDOMSOType.Outlook);
                                string defaultToMinimize = WelralinRegistry.ReadCurrentUser("Configuration", "KeepCheckInDialogFocus");
                                if (((!string.IsNullOrEmpty(defaultToMinimize) &&
                                      bool.TryParse(defaultToMinimize, out bool parsedValue))
                                        ? parsedValue
                                        : true))
                                {
                                    mainWin.ShowDialog();
                                }
                                else
                                {
                                    mainWin.Show();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                string text = string.Format("Exception (DocMan) - '{0}' {1}", exc.Message, exc.StackTrace);
                WelralinDebug.Instance.WriteLine(text, WELRALINTraceStatus.Error);

                OfficeDialog.ShowMessage(string.Format(Properties.Resources.msgErrorThrown, text));
            }
        }

        /// <summary>
        /// Opens a new Outlook mail whose subject and HTML body link to the current document. It is
        /// shown modally so the user can finish and send it.
        /// </summary>
        public void BtnDocumentEmail_OnAction(IRibbonControl control)
        {
            var dataAccess = new DataAccess();
            _connectionValid = dataAccess.LogOn();
            if (!_connectionValid)
            {
                _ribbon.Invalidate();
                return;
            }

            try
            {
                Microsoft.Office.Interop.Outlook.Application oApp;

                try
                {
                    // When an OUTLOOK process runs, the existing instance is fetched from the
                    // running object table; otherwise a new instance is created from the class id.
                    // A failure either way is logged, shown and ends the handler.
                    if (Process.GetProcessesByName("OUTLOOK").Any())
                    {
                        oApp = (Microsoft.Office.Interop.Outlook.Application)Marshal.GetActiveObject("Outlook.Application");
                    }
                    else
                    {
                        var outlookType = Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046"));
                        oApp = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(outlookType);
                    }
                }
                catch (Exception exc)
                {
                    var text = "Could not get instance of Outlook application" + Environment.NewLine + exc.Message;
                    WelralinDebug.Instance.WriteLine(text);
                    OfficeDialog.ShowMessage(text);
                    return;
                }

                var oMsg = (MailItem)oApp.CreateItem(OlItemType.olMailItem);
                var docInfo = _applicationObject.CurrentDocumentInfo();
                // The title comes from the DOC_TITLE property. When that is null or empty, it is
                // fetched through DataAccess by document class and number.
                var docTitle = (string)AGlobal._docProp.PropertyCollection.Value("DOC_TITLE");
                if (string.IsNullOrEmpty(docTitle))
                    docTitle = (new DataAccess()).GetFileTitle(docInfo.DocClass, docInfo.DocNumber);

                // The subject is the resource prefix, a colon, then number, revision and title
                // separated by spaces, e.g. "<prefix>: 1001 A Pump layout".
                oMsg.Subject = Properties.Resources.mailHyperlink_Subject + @": " + docInfo.DocNumber + @" " + docInfo.DocRevision + @" " + docTitle;

                // Only spaces are encoded in the link address, each as %20.
                var url = UrlConfig.EmailDocumentUrl(_applicationObject.Properties()).Replace(" ", "%20");

                // The inserted HTML holds three paragraphs: the body resource text, a link whose
                // text is number, revision and title, and an empty one.
                var msgBody = @"<p class=MsoNormal>" + Properties.Resources.mailHyperlink_Body + "</p>";
                msgBody += @"<p class=MsoNormal><a href=""" + url + @""">" + docInfo.DocNumber + @" " + docInfo.DocRevision + @" " + docTitle + @"</a></p>";
                msgBody += @"<p></p>";

                // The inspector is activated before HTMLBody is read and changed, so the insertion
                // works on the body as it stands once the mail window is open.
                oMsg.GetInspector.Activate();
                // The insert point is just after the first > that follows the first <body, found
                // ignoring case. For "<html><body lang=EN>..." the text goes right after
                // "lang=EN>". Without a <body tag, or without a > after it, the text is put in
                // front of the whole body.
                var bodyPos = oMsg.HTMLBody.IndexOf(@"<body", StringComparison.InvariantCultureIgnoreCase);
                if (bodyPos >= 0)
                    bodyPos = oMsg.HTMLBody.IndexOf(@">", bodyPos, StringComparison.InvariantCultureIgnoreCase);

                if (bodyPos >= 0)
                    // insert mail text after body tag
                    oMsg.HTMLBody = oMsg.HTMLBody.Insert(bodyPos + 1, msgBody);
                else
                    // insert mail text on top
                    oMsg.HTMLBody = msgBody + oMsg.HTMLBody;

                // The mail is set to low importance, and Display(true) shows it modally, so the
                // handler waits until the mail window is closed.
                oMsg.Importance = OlImportance.olImportanceLow;
                oMsg.Display(true);
                return;
            }
            catch (Exception exc)
            {
                WelralinDebug.Instance.WriteLine(exc.ToString(), WELRALINTraceStatus.Error);
                // An exception whose message says an Outlook dialog box is open is shown as a
                // warning with its own text. Every other error uses the msgErrorThrown template.
                if (exc.Message.Contains("Outlook can't do this because a dialog box is open"))
                {
                    OfficeDialog.ShowMessage(exc.Message, buttons: MessageBoxButton.OK, icon: MessageBoxIcon.Warning);
                }
                else
                {
                    OfficeDialog.ShowMessage(string.Format(Properties.Resources.msgErrorThrown, exc.Message));
                }
            }
        }
    }
}
