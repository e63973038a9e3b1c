/*
 * Handles the ribbon commands that check mails and Office documents into the document store, and
 * the private helpers behind them. BtnCheckInNew logs on and then picks a route: the SharePoint
 * route (BtnCheckInNewSpp) or BtnCheckInNewIfs. BtnCheckInOutlook uses the BtnCheckInNewIfs route
 * too. CheckInMailItemFtp saves a mail to a temporary .msg file, fills the document info from it
 * and creates the document through DataAccess. CheckInExistingDocument saves and closes the open
 * document before checking it in, and reopens it when that fails. The methods share the Connect
 * fields _error, _applicationObject, _ribbon, _appType and the notification state.
 */
namespace Dorvalin.DocMan
{
    using ObdeTra;
    using ObdeTra.Controls;
    using WelralinFndWPF.Controls;
    using WelralinFndWPF.Notifications;
    using JaltaRix;
    using JaltaRix.ApplicationAPI;
    using JaltaRix.GUI;
    using Welralin.Fnd.Base;
    using WelralinSwitchCulture = Welralin.Fnd.Base.WelralinSwitchCulture;
    using Welralin.Fnd.Library;
    using Telbera.DynamicDialog;
    using Telbera.DynamicDialog.UI.Windows.Forms;
    using Dorvalin.DocMan.GUI;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Excel;
    using Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Interop.PowerPoint;
    using Microsoft.Office.Interop.Word;
    using Office = Microsoft.Office.Core;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Extensibility;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using WindowsInput;
    using System.Windows;
    using System.Windows.Interop;
    using Welralin.Fnd.Globals;
    using System.Web;
    using Dorvalin.DocMan;
    using Clipboard = System.Windows.Clipboard;
    using Globals = JaltaRix.Globals;
    using Keyboard = System.Windows.Input.Keyboard;
    using MessageBox = WelralinFndWPF.Controls.WelralinDialog;
    using Exception = System.Exception;


    public partial class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        #region Private functions


        /// <summary>
        /// Checkin mail item
        /// </summary>
        /// <returns> returns a bool value value to check if the mail item was successfully checked in or not. </returns>
        private bool CheckInMailItemFtp(MailItem mi, WelralinDocumentInfo doc, bool toRelease, out MailItemProperties mailprops, bool isCheckinExistingItems = false)
        {
            // check stays false on every early return and on any exception. It becomes true only
            // when the check-in succeeded, send-to-each-recipient was not chosen, and DataAccess
            // reports no last error.
            bool             check = false;
            mailprops = null;
            try
            {
                // Clearing _error first means a caller reads only the error left by this call.
                _error = string.Empty;

                var da = new DataAccess();

                // The message id is the key used to find out whether this mail is already stored.
                string message_id = Globals.GetMessageId((MailItem)mi);

                WelralinDebug.Instance.WriteLine("[CheckInMailItem] MessageId: " + message_id);

                using (new WelralinSwitchGlobalCursor())
                {

                    // A non-null record means the mail was already checked in, so the method
                    // returns false without saving anything. When isCheckinExistingItems is set,
                    // _error stays empty, so a batch over known items passes without an error
                    // text.
                    var _mailItemProperties = da.GetMailItem(message_id);
                    if (_mailItemProperties != null)
                    {
                        if (!isCheckinExistingItems)
                        {
                            _error = Properties.Resources.CheckInNotDoneAlreadyExist;
                        }

                        return false;
                    }

                    var receivedTime = mi.ReceivedTime;
                    _doc.SetLetterDateWithTime(mi.ReceivedTime);

                    //update temp file to new name
                    var tempPath = Path.GetTempFileName();
                    // GetTempFileName creates an empty .tmp file. That file is deleted and only
                    // its unique name is reused with a .msg extension, so "tmpA1.tmp" becomes
                    // "tmpA1.msg" and no empty .tmp file is left behind.
                    File.Delete(tempPath);
                    tempPath = Path.ChangeExtension(tempPath, ".msg");
                    
                    // Outlook writes the whole mail in MSG format to that path. The file is
                    // deleted again after the check-in attempt.
                    mi.SaveAs(tempPath, OlSaveAsType.olMSG);

                    Globals.Instance.SaveMailBodyAsPdfIfRequired(mi, tempPath, doc.Class);

                    // FileInfo.Extension includes the leading dot, so Substring(1) drops it and
                    // ToUpper follows: ".msg" gives "MSG".
                    doc.FileExt = (new FileInfo(tempPath).Extension ?? ".").Substring(1).ToUpper();
                    // The check-in reads the file through these two values, which point at the
                    // temp file just written.
                    doc.LocalFileName = Path.GetFileName(tempPath);
                    doc.LocalPath = Path.GetDirectoryName(tempPath);

                    WelralinDebug.Instance.WriteLine("[CheckInMailItem] Format: " + doc.FormatSize);

                    doc.SetMailId(message_id, string.Empty);


                    // A default post type is set only outside SharePoint URL groups, and only when
                    // no type was set before.
                    if (!Globals.IsSppUrlGroup() && string.IsNullOrEmpty(doc.PostTypeDb))
                    {
                        doc.PostTypeDb = "OUT";
                    }

                    // A sender name is used only when it has no slash and no sender address was
                    // already filled in. An existing FromAddress is always kept.
                    if (!string.IsNullOrEmpty(mi.SenderName) && !mi.SenderName.Contains("/") && string.IsNullOrEmpty(doc.FromAddress))
                    {
                        doc.FromAddress = mi.SenderName;
                    }

                    if (string.IsNullOrEmpty(doc.FromAddress))
                    {
                        // When neither an earlier value nor the sender name gives an address, the
                        // name of the Outlook session's current user is used.
                        doc.FromAddress = mi.Session.CurrentUser.Name;
                    }

                    // Recipients whose address contains a slash are skipped. Each remaining
                    // address gets "; " appended, so a@x and b@y give "a@x; b@y; ". The result is
                    // an empty string when no recipient qualifies.
                    doc.ToAddress = mi.Recipients
                        .Cast<Recipient>()
                        .Where(rcp => !rcp.Address.Contains("/"))
                        .Aggregate(string.Empty, (current, rcp) => current + (rcp.Address + "; "));

                    bool isSendToEachRecipientChecked = false;
                    // The state passed is "RELEASE" when toRelease is set and "PRELIMINARY"
                    // otherwise. DataAccess may set the ref flag during the call.
                    if (da.CreateAndCheckInDocument(doc, toRelease ? "RELEASE" : "PRELIMINARY", string.Empty, ref isSendToEachRecipientChecked))
                    {
                        // When DataAccess reports that send-to-each-recipient was chosen, the
                        // result is false, with no error set and mailprops left null.
                        if (!isSendToEachRecipientChecked)
                        {
                            // The record is read again so that mailprops carries the properties
                            // stored for the new document.
                            _mailItemProperties = da.GetMailItem(message_id);

                            string errorMessage = da.GetLastError();
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                _error = errorMessage;
                            }
                            else
                            {
                                mailprops = _mailItemProperties;
                                check = true;
                            }
                        }
                        else
                        {
                            check = false;
                        }
                    }
                    else
                    {
                        // On failure the DataAccess error is kept in _error, both for the dialog
                        // below and for the caller.
                        _error = da.GetLastError();

                        // This exact text marks a removed or inaccessible target object. It sets
                        // objectMissing and turns the shared notification into an error state with
                        // the long fade-out time.
                        if (_error.Contains("It might have been removed or you may not have access to it any more"))
                        {
                            objectMissing = true;
                            simpleNotification.Message = string.Empty;
                            simpleNotification.SetCompleted(NotificationProgressState.Error,Dorvalin.DocMan.Properties.Resources.errorObjectconnectionisNotFound);
                            simpleNotification.Subheading = string.Empty;
                            simpleNotification.Timeout = Connect._navLongFadeout;
                        }

                        // Runs on the WPF UI thread: it removes the checked-in category from the
                        // mail, saves the mail and shows the failure with _error. Invoke blocks
                        // until this finishes, so the temp file is deleted only afterwards.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>

                        {
                                                 mi.Categories = RemoveCategory(mi.Categories, JaltaRix.Globals.CheckedInCategory);
                                                         mi.Save();  MessageBox.ShowError(string.Format(Properties.Resources.errorMailCheckInFailed, _error)); });
                    }

                    File.Delete(tempPath);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with its stack trace. _error is set only for normal
                // check-ins, and the method returns false.
                string error_message = $"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";

                WelralinDebug.Instance.WriteLine(error_message, WELRALINTraceStatus.Error);

                if (!isCheckinExistingItems)  _error = ex.Message;
            }

            return check;
        }

        #endregion

        #region     Events


        public void BtnCheckInOutlook_OnAction(IRibbonControl control )
        {
            try
            {
                // The pane's visibility is kept in _isTaskPaneControlVisible. BtnCheckInNewIfs
                // gets true only when there is no pane or the pane is hidden.
                _isTaskPaneControlVisible = TaskPaneControl != null && TaskPaneControl.Visible;

                BtnCheckInNewIfs_OnAction(control, !_isTaskPaneControlVisible);

                
            }
            catch (Exception ex)
            {
                // Any exception is logged and also shown in a dialog together with its stack
                // trace.
                string message = $"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";

                WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(string.Format(Dorvalin.DocMan.Properties.Resources.msgErrorThrown, message));
            }
        }

        /// <summary>
        /// pressed is the toggle state of the ribbon button. Outside Outlook the handler does
        /// nothing.
        /// </summary>
        public void BtnCheckInNewRevOutlook_OnAction(IRibbonControl control, bool pressed)
        {
            if (_appType == ADDOMSOType.Outlook)
            {
                // In an open mail's window the button shows and hides its pane's new-revision mode (BtnCheckInNewRevOutlook_GetPressed).
                if (control.Context is Outlook.Inspector)
                {
                    ShowMailPane(pressed, TaskPaneMode.MailCheckInNewRevision);
                    return;
                }
                var documentsAssignedToWorkspace = new List<DocumentViewModel>();

                // From a list view the context is a Selection. In any other context the current
                // document, cast to MailItem, is used instead.
                var mailSelection = control.Context as Outlook.Selection;

                if (mailSelection != null)
                {
                    // Selected items that are not a MailItem are skipped.
                    foreach (MailItem itm in mailSelection.OfType<MailItem>())
                    {
                        var doc = new DocumentViewModel();
                        doc.SetMailItem(itm, false);
                        documentsAssignedToWorkspace.Add(doc);
                    }
                }
                else
                {
                    var doc = new DocumentViewModel();
                    doc.SetMailItem(_applicationObject.CurrentDocument() as MailItem,false);
                    documentsAssignedToWorkspace.Add(doc);
                }

                // The window gets every collected mail and is shown modally, so the handler
                // returns only after it closes.
                var emailCheckInForm
                    = new MainWindow(documentsAssignedToWorkspace,  ADDOMSOType.Outlook, true, false, false, false, null);

                emailCheckInForm.ShowDialog();
            }
        }


        /// <summary>
        /// Check in new document button event.
        /// </summary>
        public void BtnCheckInNew_OnAction(IRibbonControl control)
        {
            try
            {
                var da = new DataAccess();

                // On a failed logon the ribbon is invalidated so its controls refresh, and no
                // check-in starts.
                if (!da.LogOn())
                {
                    _ribbon.Invalidate();
                    return;
                }

                InputSimulator.SimulateKeyPress(VirtualKeyCode.ESCAPE);
                
                BtnSwirl_OnAction(control);

                using (new WelralinSwitchGlobalCursor())
                {
                    // The SharePoint route is taken when the document type has the ColorDisplay
                    // flag or the URL group is a SharePoint group. Otherwise BtnCheckInNewIfs runs
                    // with true.
                    if (((Globals.GetDocumentType() & DocType.ColorDisplay) == DocType.ColorDisplay ||
                            Globals.IsSppUrlGroup()))
                    {
                        BtnCheckInNewSpp_OnAction(control);
                    }
                    else
                    {
                        BtnCheckInNewIfs_OnAction(control, true);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = $"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";

                WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.Error);

                OfficeDialog.ShowMessage(string.Format(Dorvalin.DocMan.Properties.Resources.msgErrorThrown, message));
            }
        }

        public void BtnCheckInNewSpp_OnAction(IRibbonControl control)
        {
            // Without an internet connection the method stops before any file is saved or copied.
            if (!Globals.ConnectedToInternet())
            {
                JaltaRix.OfficeDialog.ShowMessage(Properties.Resources.msgServerUnavailable);
                return;
            }

            DocType docType = Globals.GetDocumentType();
            // GetTempFileName already creates a file at this path. The finally block deletes
            // whatever sppTempFilePath points to at the end, including when an early step fails.
            string sppTempFilePath = Path.GetTempFileName();

            try
            {
                string filename;

                _applicationObject.ClearAllCustomXmlParts();

                // savedState records whether the document counted as saved. It is restored at the
                // end when the check-in did not complete.
                var savedState = true;

                // For ColorDisplay documents the name is read before a copy is saved under a temp
                // name with the same extension, so filename keeps the document's own name.
                if ((docType & DocType.ColorDisplay) == DocType.ColorDisplay)
                {
                    filename = _applicationObject.FileName();
                    string extension = Path.GetExtension(filename);
                    var tempSaveAsFilename = Path.GetTempFileName();
                    tempSaveAsFilename = Path.ChangeExtension(tempSaveAsFilename, extension);
                    _applicationObject.EnsureSavedAs(null, tempSaveAsFilename);
                }
                else
                {
                    savedState = _applicationObject.EnsureSaved();

                    filename = _applicationObject.FileName();
                }

                if ((docType & DocType.ColorDisplay) == DocType.ColorDisplay &&
                    (docType & DocType.EditPossible) == DocType.EditPossible)
                {
                    var tempSaveAsFilename2 = Path.GetTempFileName();
                    File.Delete(tempSaveAsFilename2);
                    tempSaveAsFilename2 = Path.ChangeExtension(tempSaveAsFilename2, Path.GetExtension(filename));
                    _applicationObject.EnsureSavedAs(null, tempSaveAsFilename2);

                }
                // The name is made valid for SharePoint and then limited to 128 characters. Each
                // pass cuts from the character before the last dot and re-adds the extension, so
                // "report.docx" becomes "repor.docx", one character shorter per pass.
                string filenameInner = Globals.MakeValidSharePointName(Path.GetFileNameWithoutExtension(filename)) + Path.GetExtension(filename);
                while (filenameInner.Length > 128)
                {
                    filenameInner = filenameInner.Remove(filenameInner.LastIndexOf('.') - 1) + Path.GetExtension(filenameInner);
                }

                var da = new DataAccess();
                // The extension without its dot, such as "docx", is checked against the server's
                // list. When it is invalid, a warning lists the allowed extensions and nothing is
                // copied.
                string extNoDot = Path.GetExtension(filenameInner).Replace(".", "");

                if (!da.IsValidExtension(extNoDot))
                {
                    var validExtensions = da.GetValidExtensions();
                    OfficeDialog.ShowMessage(string.Format(Dorvalin.DocMan.Properties.Resources.msgInvalidExtension,
                            extNoDot,
                            string.Join(", ", validExtensions.ToArray())), icon: WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Warning);
                    return;
                }

                // 3841: Brukernavn med tegnet '#' (eller % eller &) hindrer innsjekk da WebClient ikke takler disse i Url-et. 
                string sppBasePath = Path.Combine(Path.GetTempPath(), Uri.EscapeDataString(filenameInner.Replace('#', ' ').Replace('%', ' ').Replace('&', ' ').Replace('~', ' ').Replace('{', ' ').Replace('}', ' '))).Replace("%20", " ");
                // The characters # % & ~ { } become spaces, then the name is escaped and "%20"
                // turned back into spaces. For example, "a#b c.docx" becomes "a b c.docx" in the
                // temp folder.
                sppTempFilePath = sppBasePath;

                int counter = 0;
                // The path must be free both on disk and in the SharePoint cache. Each pass
                // rebuilds the name from sppBasePath, so "x.docx" is tried as "x1.docx", then
                // "x2.docx", and numbers never stack.
                while (File.Exists(sppTempFilePath) || SharePointApi.DocumentExists(sppTempFilePath))
                {
                    sppTempFilePath = Path.Combine(Path.GetDirectoryName(sppTempFilePath) ?? "",
                                                   Path.GetFileNameWithoutExtension(sppBasePath)) + (++counter) +
                                      Path.GetExtension(sppBasePath);
                }

                // Plain documents and editable ColorDisplay documents are copied from the local
                // file and then saved into the cache. Read-only ColorDisplay documents go through
                // CopyDocument instead.
                string localFile = _applicationObject.FileName(null, true);
                if ((docType & DocType.ColorDisplay) != DocType.ColorDisplay)
                {
                    File.Copy(localFile, sppTempFilePath);

                    //Copy document to sharepoint copycache folder
                    SharePointApi.SaveDocument(sppTempFilePath);
                }
                else if ((docType & DocType.EditPossible) == DocType.EditPossible)
                {
                    File.Copy(localFile, sppTempFilePath);

                    //Copy document to sharepoint copycache folder
                    SharePointApi.SaveDocument(sppTempFilePath);
                }
                else
                {
                    SharePointApi.CopyDocument(localFile, sppTempFilePath);
                }

                // The web check-in page opens only when the copy reached the cache. The page is
                // owned by the Office window, and its exceptions are only logged.
                bool docExists = SharePointApi.DocumentExists(sppTempFilePath);
                if (docExists)
                {
                    string url = UrlConfig.CheckInDocumentUrl(_applicationObject.Properties(), Path.GetFileName(sppTempFilePath), filename);
                    WelralinDebug.Instance.WriteLine(string.Format("CheckIn Document URL: {0}", url), WELRALINTraceStatus.Debug);
                    if (!string.IsNullOrEmpty(url))
                    {
                        try
                        {
                            new PageRunner().ShowScreen(url,
                                    _applicationObject.GetWindowHandle(),
                                    new System.Drawing.Size(1205, 650),
                                    "Sjekk inn ny");

                        }
                        catch (Exception ex2)
                        {
                            WelralinDebug.Instance.WriteLine(ex2.ToString(), WELRALINTraceStatus.Error);
                        }
                    }
                
                }
                else
                {
                    JaltaRix.OfficeDialog.ShowMessage(Properties.Resources.errorSharePointCache);
                }

                // When the cache copy existed before the page and is gone afterwards, the document
                // counts as checked in: it is closed, and the local file is deleted when
                // configured, except for ColorDisplay documents. Otherwise a document that was
                // unsaved before is marked unsaved again.
                if (docExists && !SharePointApi.DocumentExists(sppTempFilePath))
                {
                    _applicationObject.Close();

                    if (Globals.DeleteCheckedInFile() && (docType & DocType.ColorDisplay) != DocType.ColorDisplay)
                    {
                        File.Delete(localFile);
                    }
                }
                else if (!savedState)
                {
                    _applicationObject.SetSavedState(false);
                }
            }
            catch (Exception ex)
            {
                // A PowerPoint document with both flags that fails with HRESULT 0x80004005 gets
                // its own message. Every other exception shows its plain message.
                if (_appType == ADDOMSOType.PowerPoint &&
                    (docType & DocType.ColorDisplay) == DocType.ColorDisplay &&
                    (docType & DocType.EditPossible) == DocType.EditPossible &&
                    ex.ToString().Contains("(0x80004005)"))
                {
                    JaltaRix.OfficeDialog.ShowMessage(Properties.Resources.errorSavePresentation);
                }
                else
                {
                    JaltaRix.OfficeDialog.ShowMessage(ex.Message);
                }
            }
            finally
            {
                // Runs on every path, so the temp copy never outlives the call.
                if (File.Exists(sppTempFilePath)) File.Delete(sppTempFilePath);
            }
        }
        /// <summary>
        /// Starts from default conditions and fills them from the server's dictionary. When the
        /// dictionary is null, the defaults are returned unchanged. FLEXIBLE_NUMBERING becomes true
        /// only for the value "ON", compared without case. The dialog XML is fetched only when its
        /// key is present, using the current user id and the returned profile id.
        /// </summary>
        private DynamicDialogStartupConditions GetDynamicDialogStartupConditions(DataAccess da)
        {
            DynamicDialogStartupConditions dynDialogStartupCond = new DynamicDialogStartupConditions();
            string profileId = null;
            Dictionary<string, string> dialogHashTable = DataContext.GetDialogStartupConditions(out profileId, da);

            if (dialogHashTable != null)
            {
                if (dialogHashTable.ContainsKey("FLEXIBLE_NUMBERING"))
                {
                    string flexibleNumbering = dialogHashTable["FLEXIBLE_NUMBERING"];
                    if (!string.IsNullOrEmpty(flexibleNumbering) && flexibleNumbering.ToUpper().Equals("ON"))
                    {
                        dynDialogStartupCond.FLEXIBLE_NUMBERING = true;
                    }
                }


                if (dialogHashTable.ContainsKey("DOC_NUMBER_DEFINITION_STRING"))
                {
                    dynDialogStartupCond.DOC_NUMBER_DEFINITION_STRING = dialogHashTable["DOC_NUMBER_DEFINITION_STRING"];
                }


                if (dialogHashTable.ContainsKey("CLIENT_CONFIGURATION"))
                {
                    dynDialogStartupCond.CLIENT_CONFIGURATION = dialogHashTable["CLIENT_CONFIGURATION"];
                }


                if (dialogHashTable.ContainsKey("DYNAMIC_DIALOG_XML"))
                {
                    dynDialogStartupCond.DYN_DIALOG_XML_EXIST = true;
                }


                if (!string.IsNullOrEmpty(profileId))
                {
                    dynDialogStartupCond.PROFILE_ID = profileId;
                }

                if (dynDialogStartupCond.DYN_DIALOG_XML_EXIST)
                {
                    dynDialogStartupCond.DYNAMIC_DIALOG_XML = da.GetDynamicDialogXML(Globals.AGlobal._gConnection.UserID, profileId);
                }
            }

            return dynDialogStartupCond;
        }

        /// <summary>
        /// Office is taken to be in edit mode when the FileNewDefault command is disabled. The
        /// CommandBars COM reference is released on both paths, and any exception gives false.
        /// </summary>
        private static bool IsInEditMode()
        {
            // 2419: Bruker riktig locale for å teste om MSO er i editeringsmodus..
            using (new WelralinSwitchCulture())
            {
                CommandBars cmdBars = null;

                try
                {
                    cmdBars = ((Microsoft.Office.Interop.Excel.Application)Globals.Instance.ApplicationApi.Application()).CommandBars;
                    var res = !cmdBars.GetEnabledMso("FileNewDefault");

                    Marshal.ReleaseComObject(cmdBars);

                    return res;
                }
                catch
                {
                    if (cmdBars != null)
                    {
                        Marshal.ReleaseComObject(cmdBars);
                    }
                }
                return false;
            }
        }

        #endregion

        #region Check in existing methods

        /// <summary>
        /// Runs the normal check-in of an existing document with createViewCopy set to true.
        /// </summary>
        public  void BtnCheckInExisting_CreatePdf_OnAction(IRibbonControl control)
        {
            BtnCheckInExisting_OnAction(control, createViewCopy: true);
        }

        #endregion

        #region Private functions with check in logic


        /// <summary>
        /// Returns true only when DataAccess checked the document in. A logon failure or a document
        /// not checked out to the current user returns false before the document is touched.
        /// canceled is false unless DataAccess sets it.
        /// </summary>
        private bool CheckInExistingDocument(WelralinDocumentInfo doc, string fileName, out bool canceled)
        {
            canceled = false;

            try
            {
                var da = new DataAccess();
                // The logon result is kept in _connectionValid, and the ribbon is invalidated when
                // it fails.
                _connectionValid = da.LogOn();

                if (!_connectionValid)
                {
                    _ribbon.Invalidate();
                    return false;
                }

                if (!da.IsCheckedOutToMe(doc))
                {
                    OfficeDialog.ShowMessage(Properties.Resources.msgDocumentNotCheckedOutToYou, icon: WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Error);
                    _ribbon.Invalidate();
                    return false;
                }

                // The document is saved and then closed before the check-in. On a failed check-in
                // further down it is reopened from fileName.
                _applicationObject.EnsureSaved(null, true);
                _applicationObject.Close();

                // 4936: Lukker søke-vinduet for å frigi evt. referanser til lukkede dokumenter.. 
                if (!SearchPreferences.KeepItOpen &&
                    WelveVia.UI.SearchDialog.ActiveSearchWindow != null)
                {
                   WelveVia.UI.SearchDialog.ActiveSearchWindow.Close();
                }

                    // DataAccess can return true with canceled set. In that case the document's
                    // Closed flag is reset and fileName is reopened, and the method still returns
                    // true.
                    if (da.CheckInExisting(doc, string.Empty, true, ref canceled))
                    {
                        if (canceled) // will happen when session is destroyed when checking-in
                        {
                            var currentDocInfo = _applicationObject?.CurrentDocumentInfo();
                            if (currentDocInfo != null)
                            {
                                currentDocInfo.Closed = false;
                            }
                                _applicationObject.OpenDocument(fileName, false);
                            
                        }

                        // Clears the cached template list of the Word, Excel or PowerPoint wrapper
                        // that matches _appType.
                        if (_applicationObject != null)
                        {
                            if (_appType == ADDOMSOType.Word)
                            {
                                ((WordApi)_applicationObject)._templateInfoList = null;
                            }
                            else if (_appType == ADDOMSOType.Excel)
                            {
                                ((ExcelApi)_applicationObject)._templateInfoList = null;
                            }
                            else if (_appType == ADDOMSOType.PowerPoint)
                            {
                                ((PowerPointApi)_applicationObject)._templateInfoList = null;
                            }
                        }
                    
                   
                    return true;
                    }

                // After a failed check-in, any DataAccess error is shown. The document is then
                // marked not closed and reopened, so the user can keep working on it.
                if (!string.IsNullOrEmpty(da.GetLastError()))
                {
                    OfficeDialog.ShowMessage(
                        Properties.Resources.msgFailed_Text + "\n" +
                        da.GetLastError(), icon: WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Error);
                }

                var documentInfo = _applicationObject.CurrentDocumentInfo();
                if (documentInfo != null)
                {
                    documentInfo.Closed = false;
                }

                _applicationObject.OpenDocument(fileName, false);
            }
            catch (Exception ex)
            {
                // An exception is logged and shown with its stack trace. The document is not
                // reopened on this path.
                string error_message = string.Format("Exception (DocMan)'{0}' {1}", ex.Message, ex.StackTrace);

                WelralinDebug.Instance.WriteLine(error_message, WELRALINTraceStatus.Error);

                OfficeDialog.ShowMessage(error_message, icon: WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Error);
                
                return false;
            }

            return false;
        }

        /// <summary>
        /// The CHECK_IN_FILE_NAME_MISMATCH marker is mapped to its localized text. Any other
        /// message is returned unchanged.
        /// </summary>
        private string TrapSpecificErrorMessage(string msg)
        {
            var message = msg;

            if (msg.Contains("CHECK_IN_FILE_NAME_MISMATCH"))
            {
                message = Properties.Resources.errorCheckInFileNameMismatch;
            }
            return message;
        }

        #endregion
    }
}
