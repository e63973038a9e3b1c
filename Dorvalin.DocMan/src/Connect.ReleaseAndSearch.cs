/*
 * Ribbon button handlers for an Office add-in that works with a document management back end. The
 * release handler logs on and marks the open document Released. It builds a WelralinDocumentInfo
 * from the custom document properties, asks the user to confirm and may export a PDF view copy. It
 * then closes the document and checks it in, releases it, or approves and releases it. Every path
 * that is cancelled, fails or throws after the state change puts the state back to Preliminary and
 * reopens a closed file. The search handlers open either a search dialog or a browser URL, chosen
 * by the configured URL group. BtnSwirl signs on if needed and brings the add-in tab forward.
 */
using JaltaRix.ApplicationAPI;
using Dorvalin.DocMan.Properties;
using System.Diagnostics;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using Welralin.Fnd.Base;
using WelralinFndWPF.Notifications;
using System.Windows;
using Word = Microsoft.Office.Interop.Word;
using JaltaRix;
using System;
using System.IO;
using Microsoft.Office.Interop.Word;
using WelralinFndWPF;
using WelralinFndWPF.Controls;
using System.Reflection;
using Welralin.Fnd.Library;
using Welralin.Fnd.DataAccess;


namespace Dorvalin.DocMan
{
    /// <summary>The object for implementing an Addin.</summary>
    /// <seealso class="IDTExtensibility2" />
    public partial class Connect : Object, Extensibility.IDTExtensibility2, Office.IRibbonExtensibility, Office.ICustomTaskPaneConsumer
     {
        #region Button Actions

        /// <summary>
        /// Releases the active document; the three locals below record what the catch block must
        /// undo if an exception interrupts the sequence.
        /// </summary>
        public void BtnRelease_OnActionIfs()
        {
            // Passed by ref to CheckInExisting, which may set it.
            bool isStatusMatched = false;
            // True while the document carries the Released state but the back end has not
            // confirmed the release; the catch block uses it to restore Preliminary.
            bool stateReleased = false;
            // Holds the path only while the document is closed and not yet reopened, so the catch
            // block knows whether to reopen it.
            string closedFilePath = null;
            try
            {
                JaltaRix.DataAccess dataAccess = new JaltaRix.DataAccess();
                // The logon result is kept in the shared _connectionValid field; on failure the
                // ribbon is invalidated so its callbacks are queried again, and nothing has been
                // changed yet.
                _connectionValid = dataAccess.LogOn();
                if (!_connectionValid )
                {
                    _ribbon.Invalidate();
                    return;
                }

                // The state is changed before saving, and every later return that does not succeed
                // sets it back to Preliminary.
                _applicationObject.SetStateProperty("Released");
                stateReleased = true;

                _applicationObject.EnsureSaved();
                string localFileName = _applicationObject.FileName();
                string filePath = WelralinRegistry.UriToLocalFilePath(localFileName);
                string fileExtension = Path.GetExtension(filePath)??string.Empty;

                // For a file path C:\Docs\Spec.docx this gives LocalFileName "Spec.docx",
                // LocalPath "C:\Docs" and FileExt "DOCX"; Title receives the full path.
                var docInfo = new WelralinDocumentInfo()
                {
                    Class = Globals.AGlobal._docProp.PropertyCollection["Welralin_DocClass"].Value.ToString(),
                    No = Globals.AGlobal._docProp.PropertyCollection["Welralin_DocNo"].Value.ToString(),
                    Sheet = Globals.AGlobal._docProp.PropertyCollection["Welralin_DocSheet"].Value.ToString(),
                    Rev = Globals.AGlobal._docProp.PropertyCollection["Welralin_DocRevision"].Value.ToString(),
                    LocalFileName = Path.GetFileName(filePath),
                    LocalPath = Path.GetDirectoryName(filePath),
                    FileExt = fileExtension.Substring(1).ToUpper(),
                    Type = "ORIGINAL",
                    Title = filePath
                };
                // Captured before the document is closed, because its IsCheckedOut and IsApproved
                // flags later choose which back-end call is made.
                JaltaRix.ApplicationAPI.DocumentInfo docState = _applicationObject.CurrentDocumentInfo();

                // Each status part is Resources.txtNot when the condition is false and empty
                // otherwise, filling the placeholders of the question text; statusCheckedOut is
                // also reused as a flag in the failure branch.
                string statusCheckedOut = !docState.IsCheckedOut ? Resources.txtNot : string.Empty;
                string statusApproved = !docState.IsApproved ? Resources.txtNot : string.Empty;
                string releaseMessagePart = string.Format(Resources.msgReleaseQuestion, docInfo.LocalFileName, statusCheckedOut, statusApproved);

                // Any answer other than Yes cancels the release and restores the Preliminary
                // state.
                if (MessageBoxResult.Yes != OfficeDialog.ShowMessage(releaseMessagePart, null, MessageBoxButton.YesNo, null, null, WelralinDialog.MessageBoxIcon.Question))
                {
                    _applicationObject.SetStateProperty("Preliminary");
                    return;
                }
                
                // A PDF is needed when the document class requires a view copy, or when a PDF view
                // copy already exists on the server.
                bool exportPDFDuringRelease = false;
                {
                    string docClass = Globals.AGlobal._docProp.PropertyCollection["Welralin_DocClass"]?.Value.ToString();
                    exportPDFDuringRelease = Globals.Instance.GetViewCopyRequired(docClass);
                }

                //an existing PDF view copy is updated as well
                if (!exportPDFDuringRelease && dataAccess.ViewCopyExists(docInfo, "PDF"))
                {
                    exportPDFDuringRelease = true;
                }

                // SaveAsPdf runs only when a PDF is needed; if it fails, the user may cancel,
                // which restores Preliminary, or go on without a PDF.
                if (exportPDFDuringRelease && !Globals.Instance.SaveAsPdf())
                {
                  
                        if (MessageBoxResult.Yes != OfficeDialog.ShowQuestion(Resources.msgCouldNotCreatePDF))
                        {
                            _applicationObject.SetStateProperty("Preliminary");
                            return;
                        }

                        WelralinDebug.Instance.WriteLine("Failed to create PDF file, the user has chosen to proceed release anyway; no update view file will be made", WELRALINTraceStatus.Verbose);
                    
                }

                // From here until success or reopen, closedFilePath marks the document as closed.
                _applicationObject.Close();
                closedFilePath = filePath;
                

                //Check in, release or approve and release depending on the document state
                bool success = true;
                // Stays true for the release and approve branches, so the check-out retry below
                // applies only to a failed check-in.
                bool checkInSucceeded = true;

                // A checked-out document is checked in with the "RELEASE" option; if it is not
                // checked out, an approved document is released; otherwise it is approved and
                // released in one call.
                if (docState.IsCheckedOut)
                {
                    success = dataAccess.CheckInExisting(docInfo, "RELEASE", true, ref isStatusMatched);
                    checkInSucceeded = success;
                    
                }
                else if (docState.IsApproved)
                {
                    success = dataAccess.ReleaseDocument(docInfo);

                }
                else
                {
                    success = dataAccess.ApproveAndReleaseDocument(docInfo);
                }

                // On success both undo markers are cleared, so the catch block would neither
                // reopen the file nor reset the state.
                if (success)
                {
                    stateReleased = false;
                    closedFilePath = null;
                    Notification notification = new Notification(Resources.grpDocumentManagement_Label, Resources.msgCheckIn_Text, Resources.CheckInCompleted);
                    notification.Show(_navShortFadeout);
                }
                else
                {
                    
                    // After a failed check-in, and only when the streaming flag is set, the
                    // document is checked out again; the outcome is only logged.
                    if (!checkInSucceeded && Globals.ReadUseStreamingFlag())
                    {
                        bool checkOutDone = dataAccess.CheckOut(ref docInfo);
                        if (checkOutDone)
                        {
                            WelralinDebug.Instance.WriteLine("Document checked out after failed checkin attempt",
                                   WELRALINTraceStatus.Verbose);
                        }
                        else{
                            WelralinDebug.Instance.WriteLine(
                                string.Format("Checkout failed. Reason: {0}", dataAccess.GetLastError()),
                                WELRALINTraceStatus.Error);
                        }
                    }
                    // The document is reopened on every failure path, whichever back-end call
                    // failed.
                    _applicationObject.OpenDocument(filePath);
                    closedFilePath = null;

                    WelralinDebug.Instance.WriteLine(
                       string.Format("Release failed. Reason: {0}", dataAccess.GetLastError()),
                       WELRALINTraceStatus.Error);


                    // A second message from the global data access result is logged as extra
                    // detail when present.
                    if (!string.IsNullOrEmpty(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2))
                    {
                        WelralinDebug.Instance.WriteLine(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2,
                                WELRALINTraceStatus.Error);
                    }
                    //show the failure only when the document was not checked out
                    if (!string.IsNullOrEmpty(statusCheckedOut))
                    {
                        OfficeDialog.ShowMessage(Resources.msgFailed_Text + "\n" + dataAccess.GetLastError(), null, MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Error);
                    }

                    _applicationObject.SetStateProperty("Preliminary");
                }
            }
            catch (Exception ex)
            {
                // Besides logging and showing the error, the flags set above decide whether the
                // file is reopened and the state reset.
                string logMsg = string.Format("Exception (ZenviVio)'{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(logMsg, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(string.Format(Resources.msgErrorThrown, logMsg), null, MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Error);
                if (closedFilePath != null)
                    _applicationObject.OpenDocument(closedFilePath);
                if (stateReleased)
                    _applicationObject.SetStateProperty("Preliminary");
            }
        }

        /// <summary>
        /// Chooses the release flow by the configured URL group; the exception handler here mainly
        /// covers the other flow, since BtnRelease_OnActionIfs catches its own exceptions.
        /// </summary>
        public void BtnRelease_OnAction(Office.IRibbonControl control)
        {
            try
            {
                if (Globals.IsSppUrlGroup())
                {
                    BtnRelease_OnActionSpp();
                }
                else
                {
                    BtnRelease_OnActionIfs();
                }
            }
            catch (Exception ex)
            {
                string logMsg = string.Format("Exception (DocMan) - '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(logMsg, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(string.Format(Resources.msgErrorThrown, logMsg), null, MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Error);
            }
        }

        public void BtnSearch_OnAction(Office.IRibbonControl control)
        {
            // Excel documents always use the browser search; other non-Word documents use it when
            // the URL group matches. A Word document in that group falls through to the search
            // dialog, because the second test is false for Word.
            DocType docType = Globals.GetDocumentType();
            if (((docType & DocType.Excel) == DocType.Excel) ||
                ((docType & DocType.Word) != DocType.Word && Globals.IsSppUrlGroup()
                ))
            {
                Process.Start(UrlConfig.SearchUrlSpp());
                return;
            }
            // Without connectivity the error message shows the configured connection string.
            if (!Globals.ConnectedToInternet())
            {
                WelralinDialog.ShowError(string.Format(Resources.msgConnectionError, Globals.AGlobal.Connection.ConnectionString));
                return;
            }

            try
            {
                // The application type is 0 when no Office application API is available.
                var applicationType = OpenedFromOffice() ? Globals.Instance.ApplicationApi.ApplicationType : 0;
                WelveVia.UI.SearchDialog.ShowDialog(new WelveVia.Library.Entities.ConnectedObject("DocIssue", "Document Revision", "DOC_ISSUE_REFERENCE"), true, false, null, applicationType);
            }
            catch (Exception ex)
            {
                string logMsg = string.Format("Exception (DocMan) - '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(logMsg, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(string.Format(Resources.msgErrorThrown, logMsg), null, MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Error);
            }

        }

        
        /// <summary>
        /// Logs on, then opens a search page for whichever URL group matches first; a missing URL
        /// shows a warning, and if no group matches nothing is opened.
        /// </summary>
        public void BtnSearchUrl_OnAction(Office.IRibbonControl control)
        {
            try
            {
                JaltaRix.DataAccess dataAccess = new JaltaRix.DataAccess();
                _connectionValid = dataAccess.LogOn();
                if (!_connectionValid)
                {
                    _ribbon.Invalidate();
                    return;
                }

                string serverUrl = Globals.ReadServerUrl();

                if (Globals.IsIfsCenturaUrlGroup())
                {
                    if (!string.IsNullOrEmpty(serverUrl))
                    {
                        // The fixed path is appended without adding a slash, so serverUrl is used
                        // exactly as read.
                        string url = serverUrl + "frmDocumentContainer?%5F%5FSTARTUP=8";
                        ProcessTools.LaunchUrl(url, "");
                    }
                    else
                    {
                        OfficeDialog.ShowMessage(Resources.errorSearchUrlNotFound, null, MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Warning);
                    }
                }
                else if (Globals.IsIfsEeGroup())
                {
                    
                    if (!string.IsNullOrEmpty(serverUrl))
                    {
                        if(!serverUrl.EndsWith("/"))
                            serverUrl += "/";

                        ProcessTools.LaunchUrl(serverUrl + "client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf:tbwDocTitles", "");
                    }
                    else
                    {
                        OfficeDialog.ShowMessage(Resources.errorSearchUrlNotFound, null, MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Warning);
                    }
                }
                else if (Globals.IsIfsWebUrlGroup())
                {
                    string searchUrl = Globals.ReadSearchUrl();
                    if (!string.IsNullOrEmpty(searchUrl) && !string.IsNullOrEmpty(serverUrl))
                    {
                        
                        Process.Start($"{serverUrl.TrimEnd('/')}/{searchUrl.TrimStart('/')}");
                    }
                    else
                    {
                        OfficeDialog.ShowMessage(Resources.errorSearchUrlNotFound, null, MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Warning);
                    }

                }
            }
            catch (Exception ex)
            {
                string logMsg = string.Format("Exception (DocMan) - '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(logMsg, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(string.Format(Resources.msgErrorThrown, logMsg), null, MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Expands a minimized ribbon, performs single sign-on once if there is no global
        /// connection, then activates the add-in tab.
        /// </summary>
        public void BtnSwirl_OnAction(Office.IRibbonControl control)
        {
            try
            {
                // Expand a minimized ribbon
                if (_applicationObject.RibbonMinimized())
                {
                    // Ctrl+F1 toggles ribbon minimization in Office.
                    WindowsInput.InputSimulator.SimulateKeyDown(WindowsInput.VirtualKeyCode.CONTROL);
                    WindowsInput.InputSimulator.SimulateKeyPress(WindowsInput.VirtualKeyCode.F1);
                    WindowsInput.InputSimulator.SimulateKeyUp(WindowsInput.VirtualKeyCode.CONTROL);
                }

                // The connection object is assigned before logon is tried and kept even when the
                // method returns early, so a later click skips this block.
                if (Globals.AGlobal._gConnection == null)
                {
                    Globals.AGlobal._gConnection = new WelralinConnection(true, false);
                    // The cursor switch is undone when the using block ends, including on the
                    // early return.
                    using (new WelralinSwitchGlobalCursor(false))
                    {
                        JaltaRix.DataAccess dataAccess = new JaltaRix.DataAccess();
                        // Without single sign-on configured, or when logon fails, the method
                        // returns before the tab is activated and no logon event is raised.
                        if (Globals.AGlobal._gConnection.SingleSignon && dataAccess.LogOn())
                        {
                            WelralinDebug.Instance.WriteLine("Single signon done", WELRALINTraceStatus.Verbose);
                        }
                        else
                        {
                            return;
                        }
                    }

                    // The logon event receives whether the global connection reports itself
                    // connected.
                    Events.Instance.InvokeOnLogon(Globals.AGlobal._gConnection != null && Globals.AGlobal._gConnection.Connected);
                }

                // For application versions above 13 the tab is activated through the delegate's
                // BeginInvoke, so ActivateTab runs asynchronously on a thread pool thread;
                // otherwise key tips are typed: Alt, Y, A, Alt.
                if (_ribbon != null && _appVersion > 13)
                {
                    RunActivateTab runActivateTab = new RunActivateTab(ActivateTab);
                    runActivateTab.BeginInvoke(null, null);
                }
                else
                {
                    WindowsInput.InputSimulator.SimulateKeyPress(WindowsInput.VirtualKeyCode.MENU);
                    WindowsInput.InputSimulator.SimulateKeyPress(WindowsInput.VirtualKeyCode.VK_Y);
                    WindowsInput.InputSimulator.SimulateKeyPress(WindowsInput.VirtualKeyCode.VK_A);
                    WindowsInput.InputSimulator.SimulateKeyPress(WindowsInput.VirtualKeyCode.MENU);

                }
            }
            catch (Exception ex)
            {
                string logMsg = string.Format("Exception (DocMan) - '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(logMsg, WELRALINTraceStatus.Error);
                OfficeDialog.ShowMessage(string.Format(Resources.msgErrorThrown, logMsg), null, MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Repeats the version check because it runs asynchronously; exceptions are only logged, as
        /// no dialog is shown from here.
        /// </summary>
        private void ActivateTab()
        {
            try
            {
                if (_ribbon != null && _appVersion > 13)
                {
                    // The tab id is qualified by the namespace string of the add-in that owns the
                    // tab.
                    _ribbon.ActivateTabQ("tabOfficeAutomation", "Selrador.OfficeAutomationCore.Connect");
                }
                else
                {
                    WindowsInput.InputSimulator.SimulateKeyPress(WindowsInput.VirtualKeyCode.MENU);
                    WindowsInput.InputSimulator.SimulateKeyPress(WindowsInput.VirtualKeyCode.VK_Y);
                    WindowsInput.InputSimulator.SimulateKeyPress(WindowsInput.VirtualKeyCode.VK_A);
                    WindowsInput.InputSimulator.SimulateKeyPress(WindowsInput.VirtualKeyCode.MENU);

                }
            }
            catch (Exception ex)
            {
                string logMsg = string.Format("Exception (DocMan) - '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(logMsg, WELRALINTraceStatus.Error);
            }
        }

        #endregion

        #region "Private Methods"

        /// <summary>
        /// Registers the add-in version
        /// </summary>
        public void SetVersion()
        {

            try
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;

                string sVersion = String.Format("DocMan version {0}", version.ToString());
                Globals.AGlobal.AddVersion(sVersion);
            }
            catch (Exception ex)
            {
                string logMsg = string.Format("Exception (DocMan) - '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(logMsg, WELRALINTraceStatus.Error);
            }
        }


        /// <summary>
        /// Tells whether an Office application API is available
        /// </summary>
        private bool OpenedFromOffice()
        {
            return Globals.Instance.ApplicationApi != null;
        }

        /// <summary>
        /// Recursive function for enumerating all available outlook foldes
        /// </summary>
        /// <param name="folder">Passed folder in the function</param>
        private bool EnumerateFolders(Outlook.MAPIFolder folder, int level, bool selection = false, int currentLevel = 0)
        {
            // Walks the tree depth first. currentLevel grows by one for each level that has
            // children, and because it is passed by value, siblings share the same depth. In
            // selection mode only folders at depth up to level are added to listFoldersSelection,
            // but deeper folders are still visited. With level 1, children of the root are added
            // and grandchildren are skipped. Otherwise every folder is added to listFolders and
            // level is ignored. The method returns true in all cases.
            Outlook.Folders childFolders = folder.Folders;
            if (childFolders.Count > 0)
            {
                currentLevel++;
                foreach (Outlook.Folder childFolder in childFolders)
                {
                    // RECURSION 
                    if (selection)
                    {
                        if (currentLevel <= level)
                        {
                            listFoldersSelection.Add(childFolder);
                        }
                    }
                    else
                    {
                        listFolders.Add(childFolder);
                    }
                    EnumerateFolders(childFolder, level, selection, currentLevel);
                    
                }
            }
            return true;
        }

        #endregion
    }

}
