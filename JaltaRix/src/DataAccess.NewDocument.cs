/*
 * Checks a new document into the document store and handles the related local files.
 * BLCheckInNewDocument copies the source file, either the host office application's active
 * document or doc.FullFileName, to a temporary file, calls CreateAndCheckInDocument, and then may
 * offer the document's info page. It also closes, or checks out again and reopens, the document in
 * the host application, reporting progress through one Notification that its finally block brings
 * to a final state. GetCheckOutFileName asks the database for a checkout file name.
 * AddViewFileAndSetDocType, LookupAndAddViewFile and ContinueCheckin choose a viewable companion
 * file with the same base name and warn when it is older than the original, and
 * ReadAllBytesNonBlocking loads that file's bytes. Failures are passed on through GetLastError and
 * the shared AGlobal._gDbAccess.DataAccess._result.
 */
using Welralin.Fnd.Base;
using Welralin.Fnd.Base.Enums;
using Welralin.Fnd.Base.Exceptions;
using Welralin.Fnd.Base.Office;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Welralin.Fnd.Logic;
using Welralin.Fnd.Logic.Enums;
using static WelralinFndWPF.Controls.WelralinDialog;
using Welralin.GUI.WPF;
using Welralin.GUI.WPF.UC.DocInfo;
using Welralin.GUI.WPF.UC.Search;
using WelralinFndWPF.Notifications;
using JaltaRix.GUI;
using DocumentFormat.OpenXml.Packaging;
using static JaltaRix.Globals;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using zxing;
using ApplicationApi = JaltaRix.ApplicationAPI;

namespace JaltaRix
{
    public partial class DataAccess
    {
        /// <summary>
        /// Returns an empty string when LogOn fails or the command does not execute. Otherwise it
        /// returns the SUFFIX output of the resource command, bound to the document's class,
        /// number, sheet and revision.
        /// </summary>
        public string GetCheckOutFileName(WelralinDocumentInfo doc)
        {
            string fileName = string.Empty;
            if (LogOn())
            {
                // The command text comes from a resource whose {owner} placeholder is replaced by
                // the connection's application owner, which qualifies the database objects it
                // names.
                var sb = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.GetCheckOutFileName);
                sb.Replace("{owner}", AGlobal._gConnection.AppOwner);
                var cmd = new DBCommand();

                cmd.CommandString = sb.ToString();
                cmd.Columns.Add(
                    new DBAttribute("DOC_CLASS_", doc.Class, WELRALINAttrType.WELRALIN_ATTR_STRING,
                        WELRALINAttrDirection.WELRALIN_INPUT));
                cmd.Columns.Add(
                    new DBAttribute("DOC_NO_", doc.No, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_INPUT));
                cmd.Columns.Add(
                    new DBAttribute("DOC_SHEET_", doc.Sheet, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_INPUT));
                cmd.Columns.Add(
                    new DBAttribute("DOC_REV_", doc.Rev, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_INPUT));
                // The type is fixed to ORIGINAL, so the name returned is for the original file and
                // not for a view file.
                cmd.Columns.Add(
                    new DBAttribute("DOC_TYPE_", "ORIGINAL", WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_INPUT));
                // SUFFIX is the sixth attribute added, at index 5 in Columns. The read below
                // depends on this, so adding or reordering attributes above it breaks the result.
                cmd.Columns.Add(new DBAttribute("SUFFIX", "", WELRALINAttrType.WELRALIN_ATTR_STRING,
                    WELRALINAttrDirection.WELRALIN_OUTPUT));
                if (ExecuteDbCommand(cmd))
                {
                    fileName = ((DBAttribute) cmd.Columns[5]).Value.ToString();
                }

                cmd = null;
                sb = null;
            }
            return fileName;
        }

        /// <summary>
        /// Opens the file with FileShare.ReadWrite so it can be read while another process still
        /// has it open for writing. On an IOException, including files over Int32.MaxValue bytes,
        /// it records the message, logs it, shows a warning and returns null.
        /// </summary>
        public static byte[] ReadAllBytesNonBlocking(string path)
        {
            byte[] buffer = null;
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var index = 0;
                    var fileLength = fs.Length;
                    if (fileLength > Int32.MaxValue)
                    {
                        throw new IOException("File too long");
                    }

                    var count = (int) fileLength;
                    buffer = new byte[count];
                    // Read may return fewer bytes than requested, so the loop advances index and
                    // reduces count until the whole length has been read.
                    while (count > 0)
                    {
                        var n = fs.Read(buffer, index, count);
                        if (n == 0)
                        {
                            // This exception is not an IOException, so it is not caught below and
                            // reaches the caller, for example when the file shrinks while it is
                            // being read.
                            throw new InvalidOperationException("End of file reached before expected");
                        }

                        index += n;
                        count -= n;
                    }
                }
            }
            catch (IOException ex)
            {
                // Replaces the shared result object so that its LastMessage holds this read error
                // for code that inspects it later.
                AGlobal._gDbAccess.DataAccess._result = new DBResult
                {
                    LastMessage = ex.Message
                };
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.WELRALIN_ERROR);
                OfficeDialog.ShowWarning(ex.Message);
            }
            return buffer;
        }

        /// <summary>
        /// Prepares a temporary copy of the source file, checks it in, then handles the host
        /// application and the notification. The temporary copy is removed in finally on every exit
        /// path. lastError decides whether the final notification reports success or failure, and
        /// isCheckInByFile set by CreateAndCheckInDocument suppresses all follow-up work and
        /// notification updates.
        /// </summary>
        public void BLCheckInNewDocument(WelralinDocumentInfo doc, string setState, WelralinDocOperation operation,
            JaltaRix.ApplicationAPI.IApplicationApi application)
        {
            // GetTempFileName creates a zero-byte file with a unique name; only the name is kept.
            var tempFile = Path.GetTempFileName();
            string lastError = string.Empty;
            
            // A single notification is created here and updated throughout the method; the finally
            // block gives it its last subheading and message.
            var notification = new Notification(Properties.Resources.msgOfficeAutomationSuite_Text, Properties.Resources.CreatingDocumentTitle,null);
            // Initialised before the try because finally reads it even if an exception occurs
            // before CreateAndCheckInDocument sets it.
            bool isCheckInByFile = false;

            try
            {
                File.Delete(tempFile);  // Delete file to exclude Multiple File naming
                string originalFile;
                object inApp = null;
                bool doClose = true; 
                if (application != null &&  doc.FullFileName == string.Empty)
                {
                    // Started from inside an office app with an empty document.
                    // Check in the active document in the app.
                    inApp = application.CurrentDocument();
                    application.EnsureSaved(inApp, true);
                    originalFile = application.FileName(inApp, true);
                }
                else
                {
                    // Started outside the app or from inside the app with a file given.
                    // Check in the supplied file.
                    originalFile = doc.FullFileName;
                }

                // The comparison ignores case, so "C:\Docs\A.docx" and "c:\docs\a.docx" count as
                // the loaded document and doClose stays true.
                if ( application != null && !string.Equals(originalFile, application.FileName(inApp,true),
                         StringComparison.InvariantCultureIgnoreCase))
                {
                    // The found document is not the same as the loaded document.
                    // Don't close found document.
                    doClose = false;
                }

                // Setting lastError before returning makes finally show the failure notification;
                // the return still runs finally.
                if (!File.Exists(originalFile))
                {
                    OfficeDialog.ShowMessage($"File with name {originalFile} is not found. Operation is canceled",
                        null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error, null, false,
                        null);
                    lastError = $"File with name {originalFile} is not found. Operation is canceled";
                    return;
                }

                var ext = Path.GetExtension(originalFile) ?? "";

                // With a temp name "C:\Temp\tmpA1B2.tmp" and ext ".docx" the copy target becomes
                // "C:\Temp\tmpA1B2.docx"; the source file itself is never checked in directly.
                tempFile = Path.ChangeExtension(tempFile, ext);
                File.Copy(originalFile, tempFile);
                // ext includes the leading dot, so ".docx" becomes "DOCX".
                doc.FileExt = ext.Substring(1).ToUpper();
                // From here the document points at the temporary copy for its local name and path,
                // while OriginalFileName keeps the source name.
                doc.LocalFileName = Path.GetFileName(tempFile);
                doc.OriginalFileName = Path.GetFileName(originalFile);
                doc.LocalPath = Path.GetDirectoryName(tempFile);

                // Only these three operations show the progress notification at this point, with a
                // message chosen per operation; other operations leave it unshown here.
                if (operation == WelralinDocOperation.CheckInAndContinue ||
                    operation == WelralinDocOperation.CheckInAndRelease || operation == WelralinDocOperation.CheckIn)
                {
                    if (operation == WelralinDocOperation.CheckInAndContinue)
                    {
                        notification.Message = Properties.Resources.msgCreateAndContinue;
                    }
                    else if (operation == WelralinDocOperation.CheckInAndRelease)
                    {
                        notification.Message = Properties.Resources.msgCreateAndRelease;
                    }
                    else
                    {
                        notification.Message = Properties.Resources.msgCreateAndClose;
                    }

                    notification.Show(-1);
                }

                // When the check-in is done by file, isCheckInByFile comes back true and the info
                // page prompt, closing, checkout and the final notification updates are all
                // skipped.
                if (CreateAndCheckInDocument(doc, setState, string.Empty, out isCheckInByFile, false, false))
                {
                    if (!isCheckInByFile)
                    {
                        // The prompt is offered only for a plain CheckIn and only when an info URL
                        // could be built from the document's identifying properties.
                        string url = UrlConfig.GetDocumentUrl("info", UrlConfig.DocIdProperties(doc));
                        if (!string.IsNullOrEmpty(url) && operation == WelralinDocOperation.CheckIn)
                        {
                            try
                            {
                                if (OfficeDialog.ShowMessage(
                                        string.Format(Properties.Resources.questionGoToIFS_Text, doc.No), null,
                                        MessageBoxButton.YesNo, null,
                                        null, MessageBoxIcon.Question, null, false, null) == MessageBoxResult.Yes)
                                {
                                    string urlGroup = Globals.ReadUrlGroup();
                                    // For the IFS_C and IFS_EE URL groups, or when there is no
                                    // host application, the page opens outside the application.
                                    // Any other group shows it in an 800x600 PageRunner window
                                    // owned by the host window.
                                    if (urlGroup == "IFS_C" ||
                                        urlGroup == "IFS_EE" || application == null)
                                    {
                                        if (url.Contains("Ifs.Fnd.Explorer.application"))
                                        {
                                            // A URL naming Ifs.Fnd.Explorer.application is handed
                                            // to the ClickOnce shell handler through rundll32 and
                                            // dfshim; other URLs go to LaunchUrl with "chrome".
                                            Process.Start("rundll32.exe",
                                                "dfshim.dll,ShOpenVerbApplication " + url);
                                        }
                                        else
                                        {
                                            ProcessTools.LaunchUrl(url, "chrome");
                                        }
                                    }
                                    else
                                    {
                                        var post = new PageRunner();
                                        post.ShowScreen(url, application.GetWindowHandle(), new System.Drawing.Size(800, 600),
                                            "Sjekk inn nytt dokument");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure here does not set lastError, so the check-in is still
                                // reported as done. The user sees the completion text combined
                                // with the invalid-settings message, and the exception is logged
                                // as a warning.
                                OfficeDialog.ShowMessage(
                                    Properties.Resources.CheckInCompleted + "   " +
                                    Properties.Resources.msgInvalidSettings,
                                    null, MessageBoxButton.OK, null,
                                    null, MessageBoxIcon.Hand, null, false, null);
                                WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.WELRALIN_WARNING);
                            }
                        }

                        // Host-application follow-up runs only when the method was called from
                        // inside an office application.
                        if (application != null)
                        {
                            if (doClose)
                            {
                                application.Close(inApp);
                            }
                            

                            // CheckInAndContinue checks the new document out again into the
                            // checkout folder and opens it in the host application.
                            if (operation == WelralinDocOperation.CheckInAndContinue)
                            {
                                string checkOutFile = String.Empty;
                                string folder = WelralinRegistry.IFSCheckOutFolder(false);

                                // A missing checkout folder sets lastError and leaves checkOutFile
                                // empty, so no checkout is attempted below.
                                if (!Directory.Exists(folder))
                                {
                                    lastError = Properties.Resources.errorIfsFolderNotExists;
                                }
                                else
                                {
                                    string filename = GetCheckOutFileName(doc);

                                    // Leading characters are removed until the full path is at
                                    // most 255 characters. A 40-character folder plus a separator
                                    // and a 220-character name gives 261, so six characters are
                                    // cut from the front.
                                    while (Path.Combine(WelralinRegistry.IFSCheckOutFolder(false), filename).Length > 255)
                                    {
                                        filename = (filename).Remove(0, 1);
                                    }

                                    checkOutFile = Path.Combine(WelralinRegistry.IFSCheckOutFolder(false), filename);
                                }

                                notification.Message = notification.Message + "\n" +
                                                       Properties.Resources.msgCheckingOutNewDoc_Text;

                                if (!string.IsNullOrEmpty(checkOutFile))
                                {
                                    // The document is repointed from the temporary copy to the
                                    // checkout location before CheckOut, which receives doc by
                                    // reference.
                                    doc.LocalPath = folder;
                                    doc.LocalFileName = Path.GetFileName(checkOutFile);
                                    if (CheckOut(ref doc, false))
                                    {
                                        application.OpenDocument(checkOutFile, false);
                                        application.SetDocumentUpdated("0");
                                    }
                                    else
                                    {
                                        // A failed checkout is recorded in lastError only when
                                        // GetLastError returns text.
                                        if (!string.IsNullOrEmpty(GetLastError()))
                                        {
                                            lastError = GetLastError();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // For other operations in a host application, the local source
                                // files are removed, and the view extension is passed along with
                                // the original path.
                                Globals.DeleteLocalFilesAfterCheckin(originalFile, doc?.ViewExt);
                            }
                        }

                        // Intermediate texts for the two operations that need them; the finally
                        // block then sets the final message.
                        switch (operation)
                        {
                            case WelralinDocOperation.CheckInAndContinue:
                                notification.Subheading = Properties.Resources.CheckInAndOutCompleted;
                                notification.Message = string.Format(Properties.Resources.msgCheckInAndContinue,
                                    doc.LocalFileName);
                                break;
                            case WelralinDocOperation.CheckInAndRelease:
                                notification.Subheading = Properties.Resources.msgCheckInAndRelease;
                                notification.Message = Properties.Resources.CheckInCompleted;
                                break;
                        }
                    }
                }
                else
                {
                    // On a failed check-in, the error is logged together with any LastMessage2
                    // from the shared result and shown to the user. The non-empty lastError then
                    // makes finally show the failure notification.
                    lastError = GetLastError();
                    WelralinDebug.Instance.WriteLine("CheckIn error:" + lastError, WELRALINTraceStatus.WELRALIN_ERROR);
                    if (!string.IsNullOrEmpty(AGlobal._gDbAccess.DataAccess._result.LastMessage2))
                        WelralinDebug.Instance.WriteLine(AGlobal._gDbAccess.DataAccess._result.LastMessage2,
                            WELRALINTraceStatus.WELRALIN_ERROR);
                    OfficeDialog.ShowMessage(Properties.Resources.msgFailed_Text + "\n" + GetLastError(), null,
                        MessageBoxButton.OK, null,
                        null, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Records the message so finally reports failure, then rethrows with the original
                // stack trace.
                lastError = ex.Message;
                throw;
            }
            finally
            {
                // The temporary copy is deleted on every exit path, including the early return and
                // exceptions.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }

                // A check-in done by file leaves the notification untouched.
                if (!isCheckInByFile)
                {
                    if (string.IsNullOrEmpty(lastError))
                    {
                        notification.Subheading = Properties.Resources.msgReady;
                        switch (operation)
                        {
                            case WelralinDocOperation.CheckInAndContinue:
                                notification.Message = Properties.Resources.CheckInAndOutCompleted;
                                break;
                            case WelralinDocOperation.CheckInAndRelease:
                                notification.Message = Properties.Resources.msgCheckInAndReleaseDone_Text;
                                break;
                            default:
                                notification.Message = Properties.Resources.msgCheckInDone_Text;
                                break;
                        }

                        // On success the notification gets a 2000 timeout, while the failure
                        // branch below shows it with 7000 and sets an operation-specific message.
                        notification.Timeout = 2000;
                    }
                    else
                    {
                        notification.SetCompleted(NotificationProgressState.Error,
                            Properties.Resources.msgFailed_Text);
                        notification.Show(7000);
                        switch (operation)
                        {
                            case WelralinDocOperation.CheckInAndContinue:
                                notification.Message = Properties.Resources.msgCheckInAndContinueFailed_Text;
                                break;
                            case WelralinDocOperation.CheckInAndRelease:
                                notification.Message = Properties.Resources.msgCheckInAndReleaseFailed_Text;
                                break;
                            default:
                                notification.Message = Properties.Resources.msgCheckInFailed_Text;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the view file for the document from candidate paths whose document type equals
        /// docType. Inside an office application with several candidates and AutoAddViewFiles off,
        /// two or more matches open a selection window, one match is used directly, and none
        /// changes nothing. Otherwise the first candidate is used if it matches. It returns false
        /// when the user cancels or declines the age warning, and exceptions are logged and leave
        /// the current result.
        /// </summary>
        private bool LookupAndAddViewFile(WelralinDocumentInfo doc, List<string> fileNames, string docType, 
            bool useStreaming)
        {
            bool retVal = true;
            try
            {
                //If this is executed from an office app and more than 1 viewable document is found.
                bool isInOffice = Process.GetCurrentProcess().MainWindowHandle != IntPtr.Zero;
                if (isInOffice && (fileNames.Count > 1) && !doc.AutoAddViewFiles)
                {
                    //Show selection window                     
                    var selectViewWindowArgs = new List<ViewFileData>();
                    foreach (string fileName in fileNames)
                    {
                        string fileExt = GetDocTypeFromExt(fileName);
                        // The display name is the original name with the candidate's extension, so
                        // original "Report.docx" and candidate "tmp1.pdf" show as "Report.pdf".
                        string origFileName = Path.ChangeExtension(doc.OriginalFileName,Path.GetExtension(fileName));
                        if (fileExt==docType)
                        {
                            selectViewWindowArgs.Add(new ViewFileData
                            {
                                FileName = fileName,
                                DisplayFileName = !string.IsNullOrEmpty(origFileName)?origFileName:Path.GetFileName(fileName),                                
                                FileType = GetFileFormat(fileName)
                            });
                        }
                    }
                    if (selectViewWindowArgs.Count > 1)
                    {
                        var vm = new SelectViewFileViewModel(selectViewWindowArgs);
                        var selectViewFileWindow = new SelectViewFileWindow(vm);
                        selectViewFileWindow.ShowDialog();
                        if (!string.IsNullOrEmpty(vm.DialogResult))
                        {
                            // ViewExt is set from the chosen path, for example "C:\x\tmp1.pdf"
                            // gives "PDF", before ContinueCheckin and the read of doc.FullViewName
                            // use the view file.
                            doc.ViewExt = Path.GetExtension(vm.DialogResult).Substring(1).ToUpper();
                            retVal = ContinueCheckin(doc);
                            // With streaming the bytes are not loaded here; otherwise
                            // BinaryDataView holds the view file's content, or null if the read
                            // failed.
                            if (!useStreaming)
                            {
                                doc.BinaryDataView = ReadAllBytesNonBlocking(doc.FullViewName);
                            }
                            
                        }
                        else
                        {
                            retVal = false; //User cancelled
                        }
                    }
                    else if (selectViewWindowArgs.Count == 1)
                    {
                        string fName = selectViewWindowArgs.FirstOrDefault().FileName;
                        doc.ViewExt = Path.GetExtension(fName).Substring(1).ToUpper();
                        retVal = ContinueCheckin(doc);
                        if (!useStreaming)
                        {
                            doc.BinaryDataView = ReadAllBytesNonBlocking(doc.FullViewName);
                        }
                    }
                }
                else
                {
                    //Outside an office application , or only 1 viewable document exist or autoAdd is true. 
                    string doctypeFile = fileNames.FirstOrDefault();
                    if (GetDocTypeFromExt(doctypeFile) == docType)
                    {
                        doc.ViewExt = Path.GetExtension(doctypeFile).Substring(1).ToUpper();
                        // Outside an office application the age warning is not asked, and the
                        // result stays true.
                        if (isInOffice)
                        {
                            retVal = ContinueCheckin(doc);
                        }

                        if (!useStreaming)
                        {
                            doc.BinaryDataView = ReadAllBytesNonBlocking(doc.FullViewName);
                        }
                    }
                }                           
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.WELRALIN_ERROR);
            }

            return retVal;
        }

        /// <summary>
        /// Returns false only when the view file is more than five seconds older than the original
        /// and the user does not answer Yes. A view written at 12:00:00 and an original at 12:00:06
        /// gives 12:00:05 &lt; 12:00:06, so the question is asked; at 12:00:04 it is not.
        /// </summary>
        private bool ContinueCheckin(WelralinDocumentInfo doc)
        {
            DateTime viewDate = File.GetLastWriteTime(doc.FullViewName);
            DateTime origDate = File.GetLastWriteTime(doc.FullFileName);
            if (viewDate.AddSeconds(5) < origDate)
            {
                if (MessageBoxResult.Yes != OfficeDialog.ShowQuestion(Properties.Resources.msgViewFileIsOlder))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets doc.Type from the original file's extension and, for ORIGINAL documents with
        /// companion files, looks for a VIEW file. The candidates are every file in LocalPath that
        /// shares LocalFileName's base name, so "tmpA1B2.docx" also matches "tmpA1B2.pdf".
        /// LocalPath must be an existing directory because GetFiles runs before the other checks.
        /// </summary>
        private bool AddViewFileAndSetDocType(WelralinDocumentInfo doc, bool useStreaming)
        {
            bool retVal = true;
            string docType = GetDocTypeFromExt(doc.FullFileName);
            var fileNames = Directory.GetFiles(doc.LocalPath,
                    string.Format("{0}.*", Path.GetFileNameWithoutExtension(doc.LocalFileName))).ToList();

            // Without an existing original file or a recognised document type, doc.Type is left
            // unchanged and true is returned.
            if (!string.IsNullOrEmpty(doc.FullFileName) && File.Exists(doc.FullFileName) &&
                !string.IsNullOrEmpty(docType))
            {
                doc.Type = docType;
                if (docType == "ORIGINAL" && fileNames.Count > 1)
                {
                    // The original is removed from the candidate list by exact path comparison, so
                    // only companion files are offered as view files.
                    retVal = LookupAndAddViewFile(doc, fileNames.Where(x => x != doc.FullFileName).ToList(), "VIEW", useStreaming);
                }
            }

            return retVal;
        }
    }
}
