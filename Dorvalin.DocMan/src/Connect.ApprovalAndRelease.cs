/*
 * Ribbon handlers for document approval, access, connections and release, plus the check-in helper
 * that several of them share. Each handler either logs on through JaltaRix.DataAccess or reads the
 * document keys from the Welralin_Doc* custom properties, or both. It then opens a page or
 * application for the configured URL group, or runs a sequence of save, check-in and server call.
 * The approval-start handlers and the release handler depend on EnsureDocumentCheckedIn, which
 * saves the open document, refreshes the local file fields of the WelralinDocumentInfo it receives
 * by ref, and checks it in only when the document type carries both the Save_As and Check_IN
 * flags. Handler errors are logged through WelralinDebug, and the outer catch blocks also show
 * them in a dialog with message and stack trace.
 */
using Dorvalin.DocMan.Properties;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows;

using Welralin.Fnd.Base;
using static WelralinFndWPF.Controls.WelralinDialog;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.GUI;
using WelralinFndWPF.Notifications;

using WelveVia.UI.ObjectConnectionsOfDocumentDialog;

using Extensibility;
using Globals = JaltaRix.Globals;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using PageRunner = JaltaRix.GUI.PageRunner;
using Size = System.Drawing.Size;


namespace Dorvalin.DocMan
{
    /// <summary>
    ///  Connect object that provides controltowers for actions in Ribbon gui.
    /// </summary>
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        #region Ribbon Controller

        /// <summary>
        /// Opens the document approval page.
        /// </summary>
        public void BtnDocumentApproval_OnAction(IRibbonControl control)
        {
            try
            {

                var dataaccess = new JaltaRix.DataAccess();
                // The logon result is stored in the shared _connectionValid field rather than a
                // local variable, so ribbon state that depends on it sees the latest outcome.
                _connectionValid = dataaccess.LogOn();
                if (!_connectionValid)
                {
                    // Invalidating the ribbon makes it query its callbacks again, so controls that
                    // depend on _connectionValid are redrawn after a failed logon.
                    _ribbon.Invalidate();
                    return;
                }
                // The URL is built from the open document's properties. An empty result ends the
                // handler after the URL has been logged, without showing any message.
                var url = JaltaRix.UrlConfig.DocumentApprovalUrl(_applicationObject.Properties());
                WelralinDebug.Instance.WriteLine(String.Format("Document Approval URL: {0}", url), WELRALINTraceStatus.Debug);
                if (string.IsNullOrEmpty(url))
                    return;

                var urlGroup = Globals.ReadUrlGroup();

                // The URL group decides how the URL is opened. The first two groups hand it to the
                // ClickOnce shim through rundll32, the third group opens it through
                // ProcessTools.LaunchUrl with a named browser, and every other group shows it in
                // an embedded PageRunner window.
                if (urlGroup == "IFS_C" || urlGroup == "IFS_EE")
                {
                    Process.Start("rundll32.exe", "dfshim.dll,ShOpenVerbApplication " + url);
                }
                else if (urlGroup == "IFS_AURENA")
                {
                    ProcessTools.LaunchUrl(url, "chrome");
                }
                else
                {
                    // This inner catch only logs a failure of the embedded page, so the user gets
                    // no error dialog for it, unlike failures caught by the outer catch.
                    try
                    {
                        var size = new Size(805, 610);
                        // The default window size is replaced by a wider, shorter one when
                        // Globals.IsSppUrlGroup reports true.
                        if (Globals.IsSppUrlGroup())
                        {
                            size = new Size(1330, 300);
                        }

                        new PageRunner().ShowScreen(url, _applicationObject.GetWindowHandle(), size, "Godkjenning");
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Exception);
                    }
                }
            }
            catch (Exception exception)
            {
                // The full stack trace goes both into the log and into the dialog text formatted
                // through Resources.msgErrorThrown.
                string message = String.Format("Exception (DocMan) - '{0}' {1}",
                    exception.Message, exception.StackTrace);
                WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.Exception);
                OfficeDialog.ShowMessage(String.Format(Resources.msgErrorThrown, message),
                    null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error, null, false, null);
            }
        }

        /// <summary>
        /// Starts document approval
        /// </summary>
        public void BtnDocumentStartApproval_OnAction(IRibbonControl control)
        {
            // The notification is created before the try block so that the finally block can
            // always set its timeout, whether the flow succeeds, fails or throws.
            var progress = new Notification(
                Resources.grpDocumentManagement_Label, Resources.tstStartApproval, null);
            try
            {
                progress.Show(_navShortFadeout);

                string filePath = _applicationObject.FileName();
                // GetExtension returns an empty string for a path without an extension, and
                // FileExt below is then left empty until the save-as flow sets it.
                string extension = Path.GetExtension(filePath) ?? string.Empty;

                // The four Welralin_Doc* custom properties are the document keys. If any of them is
                // missing, the Item or Value call throws, and the outer catch handles the error
                // before any save or check-in has taken place.
                var doc = new WelralinDocumentInfo()
                {
                    Class = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocClass").Value.ToString(),
                    No = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocNo").Value.ToString(),
                    Sheet = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocSheet").Value.ToString(),
                    Rev = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocRevision").Value.ToString(),
                    LocalFileName = Path.GetFileName(filePath),
                    LocalPath = Path.GetDirectoryName(filePath),
                    FileExt = extension.Length > 0 ? extension.Substring(1).ToUpper() : string.Empty,
                    Type = "ORIGINAL"
                };

                // The PDF view copy is refreshed before check-in. UpdatePdfViewCopy swallows its
                // own errors, so a failed export never stops the approval.
                UpdatePdfViewCopy(doc);

                progress.Subheading = Resources.tstCheckInExistingDocument;
                // Save_As is a bit flag. Masking with DocType.Save_As and comparing the result to
                // the flag is true whenever that bit is set, whatever other flags are combined
                // with it.
                var isSaveAsNew = ((Globals.GetDocumentType() & DocType.Save_As) == DocType.Save_As);
                bool versionChanged;

                // A save-as document goes through EnsureDocumentCheckedIn, which may rewrite
                // doc.LocalFileName, LocalPath and FileExt through the ref parameter. Any other
                // document goes through CheckInExistingDocument with the path read above.
                var result = isSaveAsNew
                    ? EnsureDocumentCheckedIn(ref doc)
                    : CheckInExistingDocument(doc, filePath, out versionChanged);

                if (result)
                {
                    // The save-as document is closed after a successful check-in and before the
                    // approval request is sent, so the request only needs the keys held in doc.
                    if (isSaveAsNew)
                        _applicationObject.Close(null);

                    progress.Message +=
                        "\n"
                        + Resources.CheckInCompleted
                        + "\n\n"
                        + Resources.tstStartApproval;

                    var dataAccess = new JaltaRix.DataAccess();
                    // When ApproveDocument returns false, the server's last error is shown only if
                    // it is non-empty. The notification is marked as failed in both cases.
                    if (dataAccess.ApproveDocument(doc))
                    {
                        progress.Message += "\n"
                        + Resources.tstStartingApprovalSucceeded
                        + "\n";
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(dataAccess.GetLastError()))
                        {
                            OfficeDialog.ShowMessage(
                                dataAccess.GetLastError(),
                                null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error, null, false, null);
                        }
                        progress.SetCompleted(
                            NotificationProgressState.Error,
                            Resources.tstStartingApprovalFailed);
                    }
                }
                else
                {
                    // A failed check-in stops the flow here, so no approval request is sent for a
                    // document that was not checked in.
                    progress.SetCompleted(
                        NotificationProgressState.Error,
                        Resources.tstStartingApprovalFailed);
                    progress.Message
                        += "\n"
                        + Resources.CheckInFailed
                        + "\n"
                        + Resources.tstApprovalProccessWasStopped;
                }
            }
            catch (Exception exception)
            {
                string message = String.Format("Exception (DocMan) - '{0}' {1}",
                    exception.Message, exception.StackTrace);
                WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.Exception);
                OfficeDialog.ShowMessage(String.Format(Resources.msgErrorThrown, message),
                    null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error, null, false, null);
            }
            finally
            {
                // Setting the timeout in finally lets the notification fade out after every
                // outcome, including an exception thrown before the check-in step.
                progress.Timeout = _navShortFadeout;
            }
        }

        /// <summary>
        /// Exports the open document to PDF again, but only when the server reports that a PDF view
        /// copy already exists for doc. The document is saved before the export. Any exception is
        /// logged with its message only and not rethrown, so callers carry on.
        /// </summary>
        void UpdatePdfViewCopy(WelralinDocumentInfo doc)
        {
            try
            {
                if (new JaltaRix.DataAccess().ViewCopyExists(doc, "PDF"))
                {
                    _applicationObject.EnsureSaved(null, true);
                    Globals.Instance.SaveAsPdf();
                }
            }
            catch (Exception innerException)
            {
                WelralinDebug.Instance.WriteLine(innerException.Message, WELRALINTraceStatus.Exception);
            }
        }

        /// <summary>
        /// Runs the same save, check-in and notification sequence as
        /// BtnDocumentStartApproval_OnAction, but does not refresh the PDF view copy and sends the
        /// request through DataAccess.StartApprovalOfDocument instead of ApproveDocument. Check-in
        /// failure, a false server result and exceptions are handled in the same way.
        /// </summary>
        public void BtnDocumentStartApproval_OnAction_(IRibbonControl control)
        {
            var progress = new Notification(
                Resources.grpDocumentManagement_Label, Resources.tstStartApproval, null);
            try
            {
                progress.Show(_navShortFadeout);

                string filePath = _applicationObject.FileName();
                string extension = Path.GetExtension(filePath) ?? string.Empty;

                var doc = new WelralinDocumentInfo()
                {
                    Class = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocClass").Value.ToString(),
                    No = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocNo").Value.ToString(),
                    Sheet = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocSheet").Value.ToString(),
                    Rev = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocRevision").Value.ToString(),
                    LocalFileName = Path.GetFileName(filePath),
                    LocalPath = Path.GetDirectoryName(filePath),
                    FileExt = extension.Length > 0 ? extension.Substring(1).ToUpper() : string.Empty,
                    Type = "ORIGINAL"
                };

                progress.Subheading = Resources.tstCheckInExistingDocument;
                // As in the handler above, a set Save_As bit routes the document through
                // EnsureDocumentCheckedIn and closes it after a successful check-in.
                var isSaveAsNew = ((Globals.GetDocumentType() & DocType.Save_As) == DocType.Save_As);
                bool versionChanged;

                var result = isSaveAsNew
                    ? EnsureDocumentCheckedIn(ref doc)
                    : CheckInExistingDocument(doc, filePath, out versionChanged);

                if (result)
                {
                    if (isSaveAsNew)
                        _applicationObject.Close(null);

                    progress.Message +=
                        "\n"
                        + Resources.CheckInCompleted
                        + "\n\n"
                        + Resources.tstStartApproval;

                    var dataAccess = new JaltaRix.DataAccess();
                    // A false result shows the non-empty last error from the server and marks the
                    // notification as failed. The document keeps whatever check-in state it
                    // reached.
                    if (dataAccess.StartApprovalOfDocument(doc))
                    {
                        progress.Message += "\n"
                        + Resources.tstStartingApprovalSucceeded
                        + "\n";
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(dataAccess.GetLastError()))
                        {
                            OfficeDialog.ShowMessage(
                                dataAccess.GetLastError(),
                                null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error, null, false, null);
                        }
                        progress.SetCompleted(
                            NotificationProgressState.Error,
                            Resources.tstStartingApprovalFailed);
                    }
                }
                else
                {
                    progress.SetCompleted(
                        NotificationProgressState.Error,
                        Resources.tstStartingApprovalFailed);
                    progress.Message
                        += "\n"
                        + Resources.CheckInFailed
                        + "\n"
                        + Resources.tstApprovalProccessWasStopped;
                }
            }
            catch (Exception exception)
            {
                string message = String.Format("Exception (DocMan) - '{0}' {1}",
                    exception.Message, exception.StackTrace);
                WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.Exception);
                OfficeDialog.ShowMessage(String.Format(Resources.msgErrorThrown, message),
                    null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error, null, false, null);
            }
            finally
            {
                progress.Timeout = _navShortFadeout;
            }
        }

        /// <summary>
        /// Ensures that the designated prime-object is accessible and also
        ///  updates the information about who has access to the object.
        /// </summary>
        /// <param name="control"></param>
        public void BtnDocumentAccess_OnAction(IRibbonControl control)
        {
            // Follows the same logon, URL and URL-group dispatch as BtnDocumentApproval_OnAction,
            // but uses DocumentAccessUrl and a different window title.
            try
            {
                var dataaccess = new JaltaRix.DataAccess();
                _connectionValid = dataaccess.LogOn();
                if (!_connectionValid)
                {
                    _ribbon.Invalidate();
                    return;
                }
                // An empty access URL ends the handler silently after it has been logged at Debug
                // level.
                var url = JaltaRix.UrlConfig.DocumentAccessUrl(_applicationObject.Properties());
                WelralinDebug.Instance.WriteLine(String.Format("Document Access URL: {0}", url), WELRALINTraceStatus.Debug);
                if (string.IsNullOrEmpty(url))
                    return;

                var urlGroup = Globals.ReadUrlGroup();

                if (urlGroup == "IFS_C" || urlGroup == "IFS_EE")
                {
                    Process.Start("rundll32.exe", "dfshim.dll,ShOpenVerbApplication " + url);
                }
                else if (urlGroup == "IFS_AURENA")
                {
                    ProcessTools.LaunchUrl(url, "chrome");
                }
                else
                {
                    try
                    {
                        var size = new Size(805, 610);
                        if (Globals.IsSppUrlGroup())
                        {
                            size = new Size(1330, 300);
                        }

                        // The embedded page is sized as in the approval handler: 805 by 610 by
                        // default, or 1330 by 300 when the SPP URL group is active.
                        new PageRunner().ShowScreen(url, _applicationObject.GetWindowHandle(), size, "Dokumenttilgang");
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Exception);
                    }
                }
            }
            catch (Exception exception)
            {
                string message = String.Format("Exception (DocMan) - '{0}' {1}",
                    exception.Message, exception.StackTrace);
                WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.Exception);
                OfficeDialog.ShowMessage(String.Format(Resources.msgErrorThrown, message),
                    null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error, null, false, null);
            }
        }

        /// <summary>
        /// Ensures that the designated prime-object is accessible and also
        ///  updates the information about connections with the object.
        /// </summary>
        /// <param name="btn"></param>
        public void BtnConnection_OnAction(IRibbonControl btn)
        {
            try
            {
                var dataaccess = new JaltaRix.DataAccess();
                _connectionValid = dataaccess.LogOn();
                if (!_connectionValid)
                {
                    _ribbon.Invalidate();
                    return;
                }

                // Only the four key properties are read. A missing custom property throws here,
                // before the URL-group branch, so the outer catch reports it even for groups that
                // only need a URL.
                var objDoc = new WelralinDocumentInfo()
                {
                    Class = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocClass").Value.ToString(),
                    No = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocNo").Value.ToString(),
                    Sheet = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocSheet").Value.ToString(),
                    Rev = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocRevision").Value.ToString(),
                };

                var urlGroup = Globals.ReadUrlGroup();
                // These three groups open a modal object-connection dialog built from the document
                // keys. ShowDialog blocks until the user closes it.
                if (urlGroup == "IFS_C" || urlGroup == "IFS_EE" || urlGroup == "IFS_AURENA")
                {
                    FrmObjectConnectionMaintenance tmp = new FrmObjectConnectionMaintenance(objDoc);
                    tmp.ShowDialog();
                }
                else
                {
                    // Every other group uses a fixed-size embedded page. A missing URL is logged
                    // at Debug level and the user sees nothing.
                    var url = JaltaRix.UrlConfig.DocumentConnectionUrl(_applicationObject.Properties());
                    WelralinDebug.Instance.WriteLine(String.Format("Document Connection URL: {0}", url), WELRALINTraceStatus.Debug);
                    if (!string.IsNullOrEmpty(url))
                    {
                        try
                        {
                            new PageRunner().ShowScreen(url, _applicationObject.GetWindowHandle(), new Size(1330, 650), "Dokumentkobling");
                        }
                        catch (Exception ex)
                        {
                            WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Exception);
                        }
                    }
                    else
                        WelralinDebug.Instance.WriteLine("Document Connection URL is not defined", WELRALINTraceStatus.Debug);
                }
            }
            catch (Exception exception)
            {
                string message = String.Format("Exception (DocMan) - '{0}' {1}",
                    exception.Message, exception.StackTrace);
                WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.Exception);
                OfficeDialog.ShowMessage(String.Format(Resources.msgErrorThrown, message),
                    null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error, null, false, null);
            }
        }

        /// <summary>
        /// Releases the open document, or hands it to an archive page when configured. Takes no
        /// ribbon control, unlike the other handlers. The release-status string from
        /// SharePointApi.IsReleasePossibleUsingKeys decides whether the release is blocked, allowed
        /// or refused.
        /// </summary>
        public void BtnRelease_OnActionSpp()
        {
            try
            {
                var doc = new WelralinDocumentInfo()
                {
                    Class = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocClass").Value.ToString(),
                    No = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocNo").Value.ToString(),
                    Sheet = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocSheet").Value.ToString(),
                    Rev = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocRevision").Value.ToString(),
                    Type = "ORIGINAL"
                };

                // The yes/no release question is asked unless the configuration item below is
                // present.
                bool askReleaseQuestion = true;

                // When the WELRALIN_DOCMAN_btnReleaseArchive configuration item exists, the
                // question is skipped. A false archiving type for the document class sends the
                // document to the archive page, while a true one falls through to the normal
                // release checks without asking.
                if (Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_DOCMAN_btnReleaseArchive"))
                {
                    askReleaseQuestion = false;

                    if (!SharePointApi.GetDocumentArchivingType(doc.Class))
                    {
                        var url = JaltaRix.UrlConfig.ReleaseArchiveDocumentUrl(_applicationObject.Properties());
                        // The document is checked in before the archive page opens. The document
                        // is closed only if ShowScreen returns without throwing, and the handler
                        // returns in both cases.
                        EnsureDocumentCheckedIn(ref doc);
                        WelralinDebug.Instance.WriteLine(String.Format("Document Archive URL: {0}", url), WELRALINTraceStatus.Debug);
                        try
                        {
                            new PageRunner().ShowScreen(url, _applicationObject.GetWindowHandle(), new Size(800, 600), "Frigi dokument");
                            _applicationObject.Close(null);
                        }
                        catch (Exception ex)
                        {
                            WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Exception);
                        }
                        return;
                    }
                }

                var releaseStatus = SharePointApi.IsReleasePossibleUsingKeys(doc);

                // A status of "6" ends the flow with the Resources.errorDocumentReleased message.
                // This check runs before the question, so the user is not asked anything.
                if (releaseStatus == "6")
                {
                    OfficeDialog.ShowInfo(Resources.errorDocumentReleased);
                    return;
                }

                if (askReleaseQuestion)
                {
                    // The question text is formatted with the file name and with Resources.txtNot
                    // inserted when the document is not approved. For an approved document the
                    // second placeholder becomes an empty string.
                    var isApproved = _applicationObject.CurrentDocumentInfo().IsApproved;
                    var notClause = String.Empty;
                    if (!isApproved)
                        notClause = Resources.txtNot;
                    var result = OfficeDialog.ShowMessage(
                            String.Format(Resources.msgReleaseQuestion, _applicationObject.FileName(null, false), notClause),
                            null, MessageBoxButton.YesNo, null, null, MessageBoxIcon.Question, null, false, null);
                    // Any answer other than Yes, including closing the dialog, cancels the release
                    // before anything is saved or checked in.
                    if (result != MessageBoxResult.Yes) return;
                }

                // Only the status strings "TRUE", "3" and "31" allow the release. Every other
                // status, including null, shows Resources.msgCannotRelease.
                if (releaseStatus == "TRUE" || releaseStatus == "3" || releaseStatus == "31")
                {
                    try
                    {
                        var releaseDocType = Globals.GetDocumentType();
                        // EnsureDocumentCheckedIn returns false whenever no check-in was needed,
                        // because it only sets its result flag inside the Save_As plus Check_IN
                        // branch. The failure is therefore treated as fatal only for documents
                        // that carry both flags. For example, an embedded document without
                        // Check_IN returns false and still gets released.
                        if (!EnsureDocumentCheckedIn(ref doc)
                            && (releaseDocType & DocType.Save_As) == DocType.Save_As
                            && (releaseDocType & DocType.Check_IN) == DocType.Check_IN)
                            throw new Exception("Check-in failed");
                        // The document is released, closed and then confirmed to the user with its
                        // number and revision. An exception at any of these steps reaches the
                        // inner catch, which shows Resources.msgDocNotReleased instead.
                        SharePointApi.ReleaseDocument(doc);
                        _applicationObject.Close(null);
                        OfficeDialog.ShowInfo(String.Format(Resources.msgDocReleased, doc.No, doc.Rev));
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Exception);
                        OfficeDialog.ShowMessage(Resources.msgDocNotReleased,
                            null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error, null, false, null);
                    }
                }
                else
                {
                    OfficeDialog.ShowInfo(Resources.msgCannotRelease);
                }
            }
            catch (Exception exception)
            {
                string message = String.Format("Exception (DocMan) - '{0}' {1}",
                    exception.Message, exception.StackTrace);
                WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.Exception);
                OfficeDialog.ShowMessage(String.Format(Resources.msgErrorThrown, message),
                    null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error, null, false, null);
            }
        }

        #region Internal tools



        /// <summary>
        /// Checks in existing document to the configured DMS software IF it is NOT checked in.
        /// </summary>
        /// <returns>True if check-in was successful, otherwise false.</returns>
        private bool EnsureDocumentCheckedIn(ref WelralinDocumentInfo doc)
        {
            // Stays false unless a check-in actually succeeds, so a document without both Save_As
            // and Check_IN, or any exception, yields false.
            bool flag = false;

            try
            {
                DocType docType = Globals.GetDocumentType();
                // A check-in is only attempted when both the Save_As and Check_IN bits are set.
                // The Embed bit is tested separately and only chooses how the document is saved.
                var documentNotEmbedded = ((docType & DocType.Save_As) == DocType.Save_As) &&
                                          ((docType & DocType.Check_IN) == DocType.Check_IN);

                if ((docType & DocType.Embed) == DocType.Embed)
                {
                    // GetTempFileName creates an empty file with a unique name. That file is
                    // deleted, and the name gets the open document's extension, so "tmp1234.tmp"
                    // becomes "tmp1234.xlsx" for a workbook. The document is then saved as that
                    // new file.
                    string fileName = Path.GetTempFileName();
                    File.Delete(fileName);
                    fileName = Path.ChangeExtension(fileName,
                        Path.GetExtension(_applicationObject.FileName(null, false)));
                    _applicationObject.EnsureSavedAs(null, fileName);
                }
                else
                {
                    _applicationObject.EnsureSaved(null, true);
                }

                // The name is read again after saving because a save-as may have moved the
                // document. FileExt is taken with its leading dot and original case, such as
                // ".docx", unlike the "DOCX" form built by the approval handlers.
                string currentFileName = _applicationObject.FileName();
                doc.LocalFileName = Path.GetFileName(currentFileName);
                doc.LocalPath = Path.GetDirectoryName(currentFileName);
                doc.FileExt = Path.GetExtension(currentFileName);

                bool excelCheckedIn = false;
                var dataAccess = new JaltaRix.DataAccess();

                if (documentNotEmbedded)
                {
                    // Check-in requires the document to be checked out to the current user.
                    // Otherwise the server's last error is shown and thrown, and the catch below
                    // turns it into a false result.
                    if (dataAccess.IsCheckedOutToMe(doc))
                    {
                        if (_appType == ADDOMSOType.excel)
                        {
                            // For Excel, the workbook's own check-in is tried first. CheckIn is
                            // called with SaveChanges true, the comment "CheckIn" and MakePublic
                            // false.
                            var workbook = (Excel.Workbook)_applicationObject.CurrentDocument();
                            if (workbook.CanCheckIn())
                            {
                                workbook.CheckIn(
                                    true, "CheckIn",
                                    false);

                                excelCheckedIn = true;
                                flag = true;
                            }
                        }

                        // When Excel did not check the workbook in, or the application is not
                        // Excel, the check-in goes through SharePointApi. An empty or null
                        // response is treated as a failure.
                        if (!excelCheckedIn)
                        {
                            var chkInRes = SharePointApi.CheckInDocument(doc);
                            if (string.IsNullOrEmpty(chkInRes))
                                throw new Exception("chkInRes is null or empty");
                            flag = true;
                        }
                    }
                    else
                    {
                        OfficeDialog.ShowMessage(dataAccess.GetLastError(), null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error, null, false, null);
                        throw new Exception(dataAccess.GetLastError());
                    }
                }
            }
            catch (Exception exception)
            {
                string message = String.Format("Exception (DocMan) - '{0}' {1}",
                    exception.Message, exception.StackTrace);
                // The exception is only logged here, without a dialog. Callers learn of the
                // failure solely through the false return value.
                WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.Exception);
            }

            return flag;
        }
        #endregion

        #endregion
    }

}
