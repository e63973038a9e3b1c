/*
 * Checks the active office document into the document server in one of three modes: continue,
 * release or close. The three public methods only choose the flags for CheckInDocument.
 * CheckInDocument validates the input and reports progress through the shared check-in
 * notification. It then gets a document info from CreateWelralinDocumentInfo and passes it to the
 * data access check-in, and in continue mode checks the document out again and reopens it.
 * CreateWelralinDocumentInfo puts temp copies in a list that CheckInDocument's finally block
 * deletes. It also sets _copySaved, which CheckInDocument reads afterwards to decide whether to
 * delete the local files.
 */
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Dorvalin.DocMan.Properties;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.GUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace Dorvalin.DocMan.GUI.DocManTaskPane.Services
{
    public class CheckInService : ICheckInService
    {
        private readonly IApplicationApi _applicationObject;
        /// <summary>
        /// Reset to false by every CreateWelralinDocumentInfo call; becomes true only when the
        /// document had no file on disk and was written out with SaveCopy. While true,
        /// CheckInDocument skips Globals.DeleteLocalFilesAfterCheckin.
        /// </summary>
        private bool _copySaved;

        public CheckInService(IApplicationApi applicationObject)
        {
            _applicationObject = applicationObject;
        }

        public void CheckInAndContinue(CheckInOptions options)
        {
            CheckInDocument(toContinue: true, toRelease: false, options: options);
        }

        public void CheckInAndRelease(CheckInOptions options)
        {
            CheckInDocument(toContinue: false, toRelease: true, options: options);
        }

        public void CheckInAndClose(CheckInOptions options)
        {
            // Close mode: both flags false. This is the only mode that offers to open the document
            // info page after a successful check-in.
            CheckInDocument(toContinue: false, toRelease: false, options: options);
        }

        /// <summary>
        /// The public entry points never pass toContinue and toRelease both true. The notification
        /// text, the check-in type and the follow-up steps are all chosen from these two flags.
        /// </summary>
        private void CheckInDocument(bool toContinue, bool toRelease, CheckInOptions options)
        {
            var title = options.Title;
            var connectedObjects = options.ConnectedObjects;
            var quickConnectedObjects = options.QuickConnectedObjects;
            var docClassFormat = options.DocClassFormat;
            var senderReceiver = options.SenderReceiver;
            var letterDate = options.LetterDate;
            var language = options.Language;
            var postType = options.PostType;
            var senderReceiverIdentity = options.SenderReceiverIdentity;
            var senderReceiverPartyTypeDb = options.SenderReceiverPartyTypeDb;
            var createViewCopy = options.CreateViewCopy;
            var securityClass = options.SecurityClass;
            var archiveNo = options.ArchiveNo;
            var archiveStatus = options.ArchiveStatus;
            var attention = options.Attention;
            var reference = options.Reference;
            var lastResponseDate = options.LastResponseDate;
            var responsiblePerson = options.ResponsiblePerson;


            // Empty means success: the finally block picks the success or failure notification
            // solely from whether this is still empty.
            string lastErrorMessage = string.Empty;

            // This return happens before the try, so the finally block does not run and the
            // notification is left as it was. The warning dialog shown by ValidateInput is the
            // only feedback.
            if (!ValidateInput(title, docClassFormat))
            {
                lastErrorMessage = "Validation failed";
                return;
            }

            // Filled by CreateWelralinDocumentInfo with the temp copies it makes; the finally
            // block deletes them even when an exception escapes.
            var tmpFileNames = new List<string>();
            Globals.Instance.CheckinNotification.Reset();
            Globals.Instance.CheckinNotification.Subheading = Resources.CreatingDocumentTitle;

            var cancel = false;
            try
            {
                if (toContinue)
                {
                    Globals.Instance.CheckinNotification.Message = Resources.msgCreateAndContinue;
                }
                else if (toRelease)
                {
                    Globals.Instance.CheckinNotification.Message = Resources.msgCreateAndRelease;
                }
                else
                {
                    Globals.Instance.CheckinNotification.Message = Resources.msgCreateAndClose;
                }
                Globals.Instance.CheckinNotification.Show();
                // Cleared at the start of every run and set to "Complete" only in close mode, just
                // before the user is asked about opening the info page.
                CheckInComplete.Complete = "";

                var objDataAccess = new JaltaRix.DataAccess();

                // Document up on server
                if (string.IsNullOrEmpty(_applicationObject.GetDocumentUpdated()))
                {
                    // An empty document-updated value is replaced with "0"; any other value is
                    // left unchanged.
                    _applicationObject.SetDocumentUpdated("0");
                }

                // Ensure that the original file name is set. This is used during last named lookup.
                _applicationObject.OriginalFileName = title;
                _applicationObject.EnsureSaved(_applicationObject.CurrentDocument(), true);


                // Short-circuit order: a PDF is only attempted when createViewCopy is set, and the
                // question is only shown when SaveAsPdf returns false. Any answer other than Yes
                // sets cancel, so the check-in is skipped and the finally block shows the canceled
                // message.
                if (createViewCopy && !Globals.Instance.SaveAsPdf() && MessageBoxResult.Yes != OfficeDialog.ShowQuestion(Resources.msgCouldNotCreatePDF))
                {
                    cancel = true;
                }

                // Get document information for checkin
                if (!cancel)
                {
                    WelralinDocumentInfo docInfo = CreateWelralinDocumentInfo(title, connectedObjects,
                        quickConnectedObjects, docClassFormat,
                        senderReceiver, letterDate, tmpFileNames, out var docActive, out var docFileName,
                        language, postType,
                        senderReceiverIdentity, senderReceiverPartyTypeDb,
                        securityClass, archiveNo, archiveStatus, attention, reference, lastResponseDate, responsiblePerson
                        );
                    // Release mode sends "RELEASE"; continue and close both send "PRELIMINARY".
                    var type = toRelease ? "RELEASE" : "PRELIMINARY";

                    // Try to checkin document
                    if (objDataAccess.CreateAndCheckInDocument(docInfo, type, string.Empty, ref cancel, false))
                    {
                        // Success branch. cancel is passed by ref and may come back true even
                        // here. Returning then skips closing the document, and the finally block
                        // reports the run as canceled.
                        lastErrorMessage = string.Empty;
                        if (cancel)
                        {
                            return;
                        }

                        // The URL is built from docInfo's id properties before the document
                        // closes; it is used only in close mode.
                        string url = UrlConfig.GetDocumentUrl("info", UrlConfig.DocIdProperties(docInfo));
                        // Closes the document that CreateWelralinDocumentInfo captured as active;
                        // continue mode reopens a freshly checked-out copy further down.
                        _applicationObject.Close(docActive);

                        // Launch IFS4 Doc Info window
                        if (!toContinue && !toRelease && !string.IsNullOrEmpty(url))
                        {
                            // Any failure while asking or launching is shown and logged but leaves
                            // lastErrorMessage empty, so the check-in is still reported as done.
                            try
                            {
                                CheckInComplete.Complete = "Complete";
                                if (OfficeDialog.ShowMessage(string.Format(Resources.questionGoToIFS_Text, docInfo.No), null, MessageBoxButton.YesNo, null, null, WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Question)
                                    == MessageBoxResult.Yes)
                                {
                                    // Launch url based on URL_GROUP registry key.
                                    var urlGroup = Globals.ReadUrlGroup();
                                    // The URL group chooses the launcher. "IFS_AURENA" passes the
                                    // URL to ProcessTools.LaunchUrl with "chrome". "IFS_C" and
                                    // "IFS_EE" hand it to rundll32 with dfshim. Any other value
                                    // opens an 800x600 PageRunner window using the application's
                                    // window handle.
                                    if (urlGroup == "IFS_AURENA")
                                    {
                                        ProcessTools.LaunchUrl(url, "chrome");
                                    }
                                    else if (urlGroup == "IFS_C" || urlGroup == "IFS_EE")
                                    {
                                        Process.Start("rundll32.exe", "dfshim.dll,ShOpenVerbApplication " + url);
                                    }
                                    else
                                    {
                                        var appBoundingBox = _applicationObject.GetWindowHandle();
                                        PageRunner pageRunner = new PageRunner();
                                        pageRunner.ShowScreen(url, appBoundingBox, new System.Drawing.Size(800, 600), "Sjekk inn dokument");
                                    }
                                }
                            }
                            catch(Exception ex)
                            {
                                OfficeDialog.ShowInfo(Resources.CheckInCompleted + "   " + Resources.msgInvalidSettings);
                                WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
                            }
                        }

                        if (toContinue)
                        {
                            // Stays empty unless a checkout path is found; an empty value skips
                            // the checkout below.
                            var localFileName = string.Empty;
                            string folderPath = WelralinRegistry.IFSCheckOutFolder(false);
                            if (!Directory.Exists(folderPath))
                            {
                                lastErrorMessage = Resources.errorIfsFolderNotExist;
                            }
                            else
                            {
                                var fileName = objDataAccess.GetCheckOutFileName(docInfo);
                                // OriginalFileName receives the full name from the server before
                                // any trimming below.
                                _applicationObject.OriginalFileName = fileName;
                                // Drops leading characters until the combined path is at most 255
                                // characters. With a 200-character folder, the separator and a
                                // 60-character name, the total is 261, so the first 6 characters
                                // of the name are removed.
                                while (Path.Combine(WelralinRegistry.IFSCheckOutFolder(false), fileName).Length > 255)
                                    fileName = fileName.Remove(0, 1);
                                // An empty name from GetCheckOutFileName is treated as a data
                                // access failure and its last error is recorded.
                                if (!string.IsNullOrEmpty(fileName))
                                {
                                    localFileName = Path.Combine(WelralinRegistry.IFSCheckOutFolder(false), fileName);
                                }
                                else
                                {
                                    lastErrorMessage = objDataAccess.GetLastError();
                                }
                            }
                            Globals.Instance.CheckinNotification.Message += "\n" + Resources.msgCheckingOutNewDoc_Text;

                            if (!String.IsNullOrEmpty(localFileName))
                            {
                                // docInfo still points at the temp copy; it is redirected to the
                                // checkout folder and the trimmed name before CheckOut, which
                                // takes docInfo by ref.
                                docInfo.LocalPath = folderPath;
                                docInfo.LocalFileName = Path.GetFileName(localFileName);

                                // On a failed checkout, lastErrorMessage is set only if the data
                                // access reports an error text; otherwise the run still counts as
                                // successful.
                                if (objDataAccess.CheckOut(ref docInfo, false))
                                {
                                    _applicationObject.OpenDocument(localFileName, false);
                                    Events.Instance.InvokeOnCheckinContinue();
                                    Events.Instance.InvokeOnRibbonUpdate();
                                    Globals.Instance.CheckinNotification.Subheading = Resources.CheckInAndOutCompleted;
                                    Globals.Instance.CheckinNotification.Message = string.Format(Resources.msgCheckInAndContinue, docInfo.LocalFileName);

                                    // Local files are removed only when the document came from a
                                    // file on disk. After a SaveCopy there was no such file to
                                    // clean up.
                                    if (!_copySaved)
                                    {
                                        Globals.DeleteLocalFilesAfterCheckin(docFileName, docInfo?.ViewExt);
                                    }
                                }
                                else if (!string.IsNullOrEmpty(objDataAccess.GetLastError()))
                                {
                                    lastErrorMessage = objDataAccess.GetLastError();
                                }
                            }
                        }

                        else if (!_copySaved)
                        {
                            Globals.DeleteLocalFilesAfterCheckin(docFileName, docInfo?.ViewExt);
                        }

                        // When lastErrorMessage stays empty, the finally block replaces both of
                        // these texts.
                        if(toRelease)
                        {
                            Globals.Instance.CheckinNotification.Subheading = Resources.msgCheckInAndRelease;
                            Globals.Instance.CheckinNotification.Message = Resources.CheckInCompleted;

                        }
                    }
                    else
                    {
                        // Failure branch: the data access error is logged, along with the global
                        // data access LastMessage2 when it has one.
                        lastErrorMessage = objDataAccess.GetLastError();

                        WelralinDebug.Instance.WriteLine($"Check in failed. Reason: {objDataAccess.GetLastError()}", WELRALINTraceStatus.Warning);
                        if (!string.IsNullOrEmpty(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2))
                        {
                            WelralinDebug.Instance.WriteLine(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2, WELRALINTraceStatus.Warning);
                        }

                        // An unsupported extension replaces the server error with a dedicated
                        // message.
                        if (!objDataAccess.IsValidExtension(Path.GetExtension(docInfo.LocalFileName)))
                        {
                            lastErrorMessage = Resources.msgUnsupportedFileExtention;
                        }
                        // The ORA-20110 test is a substring match on the text left after the
                        // extension test, and maps that error to a message about the required
                        // object connection.
                        if (lastErrorMessage.Contains("ORA-20110: Object reference is required by document revision"))
                        {
                            lastErrorMessage = Resources.msgObjectConnectionRequired;
                        }

                        OfficeDialog.ShowMessage(Resources.msgFailed_Text + "\n" + lastErrorMessage, null, MessageBoxButton.OK, null, null, WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // Recorded and rethrown: the finally block still deletes the temp files and shows
                // the failed notification before the exception reaches the caller.
                lastErrorMessage = ex.ToString();
                throw;
            }
            finally
            {
                // Where(File.Exists) skips entries that are already gone, so missing temp files
                // cause no error.
                foreach (var tmpFileName in tmpFileNames.Where(File.Exists))
                {
                    File.Delete(tmpFileName);
                }

                // Success or cancel shows for 2000; failure stays up for 7000 with a mode-specific
                // text.
                if (String.IsNullOrEmpty(lastErrorMessage))
                {
                    Globals.Instance.CheckinNotification.Subheading = Resources.msgReady;
                    if (!cancel)
                    {
                        Globals.Instance.CheckinNotification.Message = toContinue ?
                            Resources.CheckInAndOutCompleted : 
                            (toRelease ? Resources.msgCheckInAndReleaseDone_Text : Resources.msgCheckInDone_Text);
                    }
                    else
                    {
                        Globals.Instance.CheckinNotification.Message = Resources.msgCheckinCanceled;
                    }
                        
                    Globals.Instance.CheckinNotification.Timeout = 2000;
                }
                else
                {
                    Globals.Instance.CheckinNotification.Subheading = Resources.msgFailed_Text;
                    Globals.Instance.CheckinNotification.Message = toContinue ?
                        Resources.msgCheckInAndContinueFailed_Text : 
                        (toRelease ? Resources.msgCheckInAndReleaseFailed_Text : Resources.msgCheckInFailed_Text);
                    Globals.Instance.CheckinNotification.Timeout = 7000;
                }
            }
        }

        /// <summary>
        /// Builds the document info for the check-in from the dialog values and a temp copy of the
        /// active document. It returns the active document and its local path through docActive and
        /// docFileName so the caller can close it and later delete its files. Every temp file made
        /// is added to tmpFileNames, and _copySaved is set when SaveCopy had to be used.
        /// </summary>
        private WelralinDocumentInfo CreateWelralinDocumentInfo(
            string title, 
            IEnumerable<WelralinConnectionObject> connectedObjects,
            IEnumerable<WelralinConnectionObject> quickConnectedObjects,
            DocClassFormat docClassFormat,
            string senderReceiver,
            DateTime letterDate, 
            List<string> tmpFileNames, 
            out object docActive, 
            out string docFileName, string language,
            string postType = "",
            string senderReceiverIdentity = "", string senderReceiverPartyTypeDb = "", string securityClass = "",
            string archiveNo = "", string archiveStatus = "", string attention = "", string reference = "", string lastResponseDate ="", string responsiblePerson = ""
            )
        {
            _copySaved = false;
            // DocClass must be non-null here; a missing DocFormat gives an empty FormatSize, and a
            // null language becomes empty.
            var docInfo = new WelralinDocumentInfo
            {
                Class = docClassFormat.DocClass.Value,
                FormatSize = docClassFormat.DocFormat != null ? docClassFormat.DocFormat.Value : string.Empty,
                Title = title,
                Type = "ORIGINAL",
                LuName = "DocTitle",
                Language = language != null ? language : string.Empty,
                SecurityClass = securityClass
            };
            // A null post type leaves the info's default; an empty string is still assigned.
            if (postType != null)
            {
                docInfo.PostTypeDb = postType;
            }
            
            
            // Add connected information
            if (connectedObjects != null)
            {
                // Duplicates are detected by the ObjectNameValue and ObjectKeyValue pair, so the
                // first occurrence wins and later copies are dropped.
                foreach (var obj in connectedObjects)
                {
                    if (!docInfo.ObjectConnections.Any(c => c.ObjectNameValue == obj.ObjectNameValue && c.ObjectKeyValue == obj.ObjectKeyValue))
                    {
                        docInfo.ObjectConnections.Add(obj);
                    }
                }
            }

            // Add Quick connect objects
            foreach (WelralinConnectionObject co in quickConnectedObjects)
            {
                // Null quick-connect entries and entries with an empty key are skipped. The rest
                // are deduplicated against both lists by the same name and key pair.
                if (!string.IsNullOrEmpty(co?.ObjectKeyValue) && !docInfo.ObjectConnections.Any(c => c.ObjectNameValue == co.ObjectNameValue && c.ObjectKeyValue == co.ObjectKeyValue))
                {
                    docInfo.ObjectConnections.Add(co);
                }
            }

            // Path.GetTempFileName creates an empty file to reserve a unique name. The file is
            // deleted below, and only the name is reused with the document's extension, for
            // example tmpAB12.tmp becomes tmpAB12.docx.
            var localFile = Path.GetTempFileName();

            // Get active document
            docActive = _applicationObject.CurrentDocument();

            // The save is skipped when the extension contains "xls" in any case, such as ".xlsx"
            // or ".xlsm".
            if (!_applicationObject.FileExtension.ToLower().Contains("xls"))
            {
                _applicationObject.EnsureSaved(docActive, true);
            }
            File.Delete(localFile);

            var filename = _applicationObject.FileName(docActive, true);
            // The application's file name may be a URI; this gives the local path that is copied
            // and later deleted.
            docFileName = WelralinRegistry.UriToLocalFilePath(filename, default(DateTime));
            // views to file different from original file. Need to keep views file extension, so new extension
            localFile = Path.ChangeExtension(localFile, Path.GetExtension(docFileName));

            // Office 2003 has the same docinfo path as working file. Need to copy to temp else delete is unable to delete working file in finally block
            if (File.Exists(docFileName))
            {
                // The copy is recorded first so the finally block in CheckInDocument deletes it
                // even if the copy itself throws.
                tmpFileNames.Add(localFile);
                File.Copy(docFileName, localFile);
            }
            else
            {
                // The document has no file on disk, so the application writes a copy straight to
                // the temp path.
                _applicationObject.SaveCopy(localFile);
                _copySaved = true;
            }

            try
            {
                // Only runs when the document exists on disk. Every file in its folder with the
                // same base name and another extension, such as a view copy, is copied next to the
                // temp file.
                if (!_copySaved)
                {
                    foreach (var file in Directory.GetFiles(Path.GetDirectoryName(docFileName), string.Format("{0}.*", Path.GetFileNameWithoutExtension(docFileName))))
                    {
                        // The comparison ignores case so that the document itself is never copied
                        // a second time.
                        if (file.ToLower() != docFileName.ToLower())
                        {
                            // localFile is already a full path, so Path.Combine returns it
                            // unchanged; the result is the temp name with the sibling's extension,
                            // e.g. Report.pdf becomes tmpAB12.pdf.
                            var tmpFile = Path.Combine(Path.GetDirectoryName(localFile), Path.ChangeExtension(localFile, Path.GetExtension(file)));
                            tmpFileNames.Add(tmpFile);
                            // File.Copy without overwrite throws if the target exists, so any
                            // leftover file is removed first.
                            if (File.Exists(tmpFile))
                            {
                                File.Delete(tmpFile);
                            }
                            File.Copy(file, tmpFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Copy errors for sibling files are only logged; the check-in goes ahead with
                // whatever was copied.
                WelralinDebug.Instance.WriteLine("File copy error for view copies: " + ex.Message, WELRALINTraceStatus.Warning);
            }

            // The extension is stored without its dot and in upper case, so ".docx" becomes
            // "DOCX". The local name and path point at the temp copy, while OriginalFileName keeps
            // the document's own name.
            docInfo.FileExt = Path.GetExtension(localFile).TrimStart('.').ToUpper();
            docInfo.LocalFileName = Path.GetFileName(localFile);
            docInfo.OriginalFileName = Path.GetFileName(docFileName);
            docInfo.LocalPath = Path.GetDirectoryName(localFile);
            docInfo.SetLetterDate(letterDate);

            // The null checks leave the info's defaults in place, but empty strings are still
            // assigned.
            if(archiveNo != null)
            {
                docInfo.ArchiveNo = archiveNo;
            }

            if (archiveStatus != null)
            {
                docInfo.ArchiveStatus = archiveStatus;
            }

            if (attention != null)
            {
                docInfo.Attention = attention;
            }

            if (reference != null)
            {
                docInfo.Reference = reference;
            }

            if (!string.IsNullOrEmpty(lastResponseDate))
            {
                // Parsed with the current culture and rewritten as "yyyy-MM-dd HH:mm:ss".
                // Unparsable text throws FormatException, which CheckInDocument records and
                // rethrows.
                docInfo.LastResponseDate = DateTime.Parse(lastResponseDate).ToString("yyyy-MM-dd HH:mm:ss");
            }

            if (responsiblePerson != null)
            {
                docInfo.ResponsiblePerson = responsiblePerson;
            }

            // Add correnspondce if any
            if (!String.IsNullOrEmpty(senderReceiver))
            {
                // The sender identity and party type are set only when a sender/receiver name is
                // given; otherwise they are ignored.
                docInfo.Sender = Globals.EscapeCorrespondentValue(senderReceiver);
                docInfo.SenderId = senderReceiverIdentity;
                docInfo.PartyTypeDB = senderReceiverPartyTypeDb;
            }
            return docInfo;
        }


        /// <summary>
        /// A missing title and a null class format show the same warning. A title that
        /// BaseFunctions.GetDocIDFromFileName accepts as a document id is rejected; only its
        /// boolean result is used.
        /// </summary>
        private bool ValidateInput(string title, DocClassFormat docClassFormat)
        {
            if (string.IsNullOrEmpty(title))
            {
                OfficeDialog.ShowWarning(Resources.msgMissingMandatoryField_Text);
                return false;
            }

            if (docClassFormat == null)
            {
                OfficeDialog.ShowWarning(Resources.msgMissingMandatoryField_Text);
                return false;
            }

            if (BaseFunctions.GetDocIDFromFileName(title, out _, out _, out _, out _, out _))
            {
                OfficeDialog.ShowWarning(Resources.msgTitleIncorrectFormat);
                return false;
            }
            return true;
        }
    }
}
