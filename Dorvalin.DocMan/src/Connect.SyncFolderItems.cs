/*
 * Checks Outlook mail items and their attachments into the document store, and handles related
 * ribbon, task pane and log-on events. CheckInSyncFolderItems tags a mail with the checked-in
 * category, fills the shared _doc from the mail's headers, sender, recipients and received time,
 * and passes it to CheckInMailItemFtp. If anything throws, it removes the tag again.
 * CheckInSyncFolderAttachments saves each attachment to a temp file, creates one document per
 * attachment, and can link it under a main document. It reports through _notificationCheckin
 * unless existing items are being checked in. Both paths share the instance fields _doc,
 * _docStatus and _error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Welralin.Fnd.Base;
using Dorvalin.DocMan.Properties;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using WelralinFndWPF.Notifications;
using Dorvalin.DocMan.Helpers;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Dorvalin.DocMan
{
    public partial class Connect
    {
        /// <summary>
        /// Because this list is static, every Connect instance reads and writes the same list.
        /// </summary>
        public static List<CheckInMailObject> CheckinMailObjs { get; set; } = new List<CheckInMailObject>();

        /// <summary>
        /// Each attachment becomes its own document, matched to its entry in attachmentInfo. When
        /// checkinExistingItems is true, no notifications are shown. When mi is given, a failed
        /// check-in removes the attachment category from that mail. When mainDoc is given, each
        /// document that is checked in and not continued is linked under it as a sub document.
        /// </summary>
        void CheckInSyncFolderAttachments(List<Microsoft.Office.Interop.Outlook.Attachment> attachments, List<Welralin.Fnd.Base.WelralinDocumentInfo> attachmentInfo, string msgId, bool toContinue, bool checkinExistingItems = false, Microsoft.Office.Interop.Outlook.MailItem mi = null, Welralin.Fnd.Base.WelralinDocumentInfo mainDoc = null)
        {
            foreach (var attachment in attachments)
            {
                var title = string.Empty;
                var isContinue = false;
                // The match needs Title to equal the name without extension and FileExt to equal
                // the extension with its dot. For example, "report.pdf" needs Title "report" and
                // FileExt ".pdf", so attachmentInfo must hold an entry for every attachment.
                var ai = attachmentInfo.FirstOrDefault(x => x.Title == Path.GetFileNameWithoutExtension(attachment.FileName) && x.FileExt == Path.GetExtension(attachment.FileName));
                ai.Type = "ORIGINAL";
                ai.LuName = "DocTitle";
                ai.SetMailId(msgId, attachment.FileName);
                // This keeps the display name before FileExt is rewritten below, so failure
                // messages show "report.pdf" and not "reportPDF".
                title = ai.Title + ai.FileExt;
                // GetTempFileName creates an empty .tmp file. Deleting it and swapping the
                // extension gives a path such as tmp1A2B.pdf that SaveAsFile writes fresh, which
                // keeps the attachment's type visible to the store.
                var tempFile = System.IO.Path.GetTempFileName();
                File.Delete(tempFile);
                tempFile = System.IO.Path.ChangeExtension(tempFile, Path.GetExtension(attachment.FileName));
                attachment.SaveAsFile(tempFile);
                // FileExt is stored upper case without the dot, so ".pdf" becomes "PDF". A file
                // with no extension gives an empty string.
                ai.FileExt = (Path.GetExtension(tempFile) ?? ".").TrimStart('.').ToUpper();
                ai.LocalFileName = System.IO.Path.GetFileName(tempFile);
                ai.OriginalFileName = System.IO.Path.GetFileName(attachment.FileName);
                ai.LocalPath = System.IO.Path.GetDirectoryName(tempFile);

                if (!checkinExistingItems)
                {
                    // A new notification is made for each attachment and replaces the one in the
                    // shared field, so the finally block always updates the current attachment's
                    // notification.
                    _notificationCheckin = new Notification(Resources.msgOfficeAutomationSuite_Text, string.Empty, null);
                    _notificationCheckin.Show(_navShortFadeout);
                    _notificationCheckin.Subheading = Resources.CreatingDocumentTitle;
                }

                try
                {
                    if (!checkinExistingItems)
                    {
                        if (_docStatus)
                        {
                            _notificationCheckin.Message = Resources.msgCreateAndRelease;
                        }
                        else
                        {
                            _notificationCheckin.Message = Resources.msgCreateAndClose;
                        }
                    }

                    var da = new DataAccess();
                    // _docStatus decides both the status sent to the store and which create, done
                    // or failed messages are shown.
                    var statusMessage = _docStatus ? "RELEASE" : "PRELIMINARY";
                    // isContinue is passed by reference. If the call sets it, no sub link is made
                    // and the finally block reports the check-in as canceled.
                    if (da.CreateAndCheckInDocument(ai, statusMessage, string.Empty, ref isContinue, false, false))
                    {
                        // The temp copy is deleted only after a successful check-in. On failure it
                        // stays in the temp folder.
                        File.Delete(tempFile);

                        if (!isContinue)
                        {
                            if (!checkinExistingItems)
                            {
                                if (_docStatus)
                                {
                                    JaltaRix.Globals.Instance.CheckinNotification.Subheading = Resources.msgCheckInAndRelease;
                                    JaltaRix.Globals.Instance.CheckinNotification.Message = Resources.CheckInCompleted;
                                }
                            }

                            if (mainDoc != null)
                            {
                                da.CheckInSub(mainDoc, ai);
                            }
                        }

                        _error = string.Empty;
                    }
                    else
                    {
                        // Removing the attachment category and saving means the mail no longer
                        // shows its attachments as checked in after a failure.
                        if(mi != null)
                        {
                            mi.Categories = RemoveCategory(mi?.Categories, JaltaRix.Globals.CheckedInAttachmentCategory);
                            mi.Save();
                        }
                        _error = da.GetLastError();
                        WelralinDebug.Instance.WriteLine($"Check in failed. Reason: {da.GetLastError()}", WELRALINTraceStatus.WELRALIN_TR_ERROR);
                        // This logs the data layer's secondary message when there is one, next to
                        // the primary error.
                        if (!string.IsNullOrEmpty(JaltaRix.Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2))
                        {
                            WelralinDebug.Instance.WriteLine(JaltaRix.Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2, WELRALINTraceStatus.WELRALIN_TR_ERROR);
                        }

                        // Path.GetExtension returns the dot form here, e.g. ".pdf", because
                        // LocalFileName is the temp file name. An unsupported type replaces the
                        // store's error text with a fixed message.
                        if (!da.IsValidExtension(Path.GetExtension(ai.LocalFileName)))
                        {
                            _error = "Unsupported file type";
                        }

                    }
                    ai = null;
                }
                finally
                {
                    if (!checkinExistingItems)
                    {
                        // _error decides success or failure. An empty value counts as success, so
                        // the done or canceled message shows with the short fade-out, and failure
                        // uses the long one.
                        if (string.IsNullOrEmpty(_error))
                        {
                            _notificationCheckin.Subheading = Resources.msgReady;
                            if (!isContinue)
                            {
                                if (_docStatus)
                                {
                                    _notificationCheckin.Message = Resources.msgCheckInAndReleaseDone_Text;
                                }
                                else
                                {
                                    _notificationCheckin.Message = Resources.msgCheckInDone_Text;
                                }
                            }
                            else
                            {
                                _notificationCheckin.Message = Resources.msgCheckinCanceled;
                            }

                            _notificationCheckin.Timeout = _navShortFadeout;
                        }
                        else
                        {
                            _notificationCheckin.Subheading = string.Format(Resources.msgCheckInFailedWithFile, title);
                            if (_docStatus)
                            {
                                _notificationCheckin.Message = string.Format(Resources.msgCheckInAndReleaseNotDoneWithFile, title);
                            }
                            else
                            {
                                _notificationCheckin.Message = string.Format(Resources.msgCheckInNotDoneWithFile, title);
                            }

                            _notificationCheckin.Timeout = _navLongFadeout;
                        }
                    }

                    // Clearing _error after each attachment stops one failure from marking the
                    // next attachment as failed.
                    _error = string.Empty;
                }
            }
            
        }

        /// <summary>
        /// The flag is compared to "true" without regard to case, and it does not depend on the
        /// item. Either every item is re-added with its folder path and sync folder, or none is.
        /// </summary>
        private void CheckinExisting(List<OutlookItems> listOutlookItems, string isCheckFoldersOnLogin, bool alwaysdefault)
        {
            foreach (var item in listOutlookItems)
            {
                if (!string.IsNullOrEmpty(isCheckFoldersOnLogin) && isCheckFoldersOnLogin.ToLower() == "true")
                {
                    item.AddItem_Startup(alwaysdefault, item.Folder.FullFolderPath, item.outlookSyncFolder);
                }
            }
        }

        private void CheckInSyncFolderItems(object item, bool isCheckinExistingItems = false)
        {
            // The cast is outside the try, so a non-mail item throws to the caller instead of
            // reaching the catch block.
            var mi = (Outlook.MailItem)item;
            try
            {
                var subject = mi.Subject;
                _applicationObject = JaltaRix.Globals.Instance.ApplicationApi;
                ((OutlookApi)_applicationObject).CreateCategory();
                // Contains is a substring test on the whole category string. For example,
                // categories "Red" become "Red,<checked-in category>", and a mail that already has
                // the category is left as it is.
                if (string.IsNullOrEmpty(mi.Categories))
                {
                    mi.Categories = JaltaRix.Globals.CheckedInCategory;
                }
                else if (!mi.Categories.Contains(JaltaRix.Globals.CheckedInCategory))
                {
                    mi.Categories += $",{JaltaRix.Globals.CheckedInCategory}";
                }
                // The category is saved before the check-in starts, and the catch block removes it
                // again if the check-in throws.
                mi.Save();
                _doc.Type = "ORIGINAL";
                _doc.LuName = "DocTitle";
                // Mails with transport headers are filed as "IN" and those without as "OUT".
                _doc.PostTypeDb = GetPostType(mi);
                var sender = GetSenderSMTPAddress(mi);
                if (!string.IsNullOrEmpty(sender))
                {
                    // The sender is cut to at most 100 characters. A 120-character address keeps
                    // its first 100.
                    _doc.Reference = sender.Substring(0, Math.Min(sender.Length, 100));
                }
                var receivedTime = mi.ReceivedTime;
                _doc.SetLetterDateWithTime(mi.ReceivedTime);
                if (!string.IsNullOrEmpty(mi.To))
                {
                    // The To line is stored in FromAddress, also cut to 100 characters.
                    _doc.FromAddress = mi.To.Substring(0, Math.Min(mi.To.Length, 100));
                }

                WelralinDebug.Instance.WriteLine($"[Application_ItemSend] Format: {_doc.FormatSize}");

                // The success notification and the document URL log appear only when
                // CheckInMailItemFtp returns true. A false return leaves the category set.
                if (CheckInMailItemFtp(mi, _doc, _docStatus, out MailItemProperties mip, isCheckinExistingItems))
                {
                    var notification = new Notification(Resources.msgOfficeAutomationSuite_Text, Resources.titleCheckinMail,
                        null);
                    notification.Show(_navShortFadeout);
                    notification.Message = string.Format(Resources.msgCheckedInMailItem, mi.Subject, _doc.No);
                    notification.SetCompleted(NotificationProgressState.Success, Resources.CheckInCompleted);
                    
                    WelralinDebug.Instance.WriteLine("[Application_ItemSend] Item checked in.");
                    string viewUrl = UrlConfig.DocumentInfoUrl(UrlConfig.DocIdProperties(_doc), false);
                    WelralinDebug.Instance.WriteLine($"ItemSend: {viewUrl}", default(WELRALINTraceStatus));
                }

            }
            catch (Exception ex)
            {
                // This undoes the category added above and saves, so a mail that failed check-in
                // is not shown as checked in.
                mi.Categories = RemoveCategory(mi?.Categories, JaltaRix.Globals.CheckedInCategory);
                mi.Save();
                string msg = string.Format("Exception (DocMan) - '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(msg, WELRALINTraceStatus.WELRALIN_TR_ERROR);
            }
        }

        /// <summary>
        /// Only received mail carries transport message headers, so any non-empty header text means
        /// "IN". If the property is missing, the COM exception is treated as no headers, which
        /// gives "OUT".
        /// </summary>
        private string GetPostType(Outlook.MailItem mail)
        {
            const string PR_TRANSPORT_MESSAGE_HEADERS = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";

            Outlook.PropertyAccessor pa = mail.PropertyAccessor;
            string headers = null;
            try
            {
                headers = (string)pa.GetProperty(PR_TRANSPORT_MESSAGE_HEADERS);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                headers = null;
            }
            if (!string.IsNullOrEmpty(headers))
            {
                return "IN";
            }
            return "OUT";
        }

        /// <summary>
        /// Entries are trimmed only for the comparison and are kept as they were. For example,
        /// removing "X" from "Red, X, Blue" splits it into "Red", " X" and " Blue", drops " X", and
        /// returns "Red, Blue". Null or empty input is returned unchanged.
        /// </summary>
        private static string RemoveCategory(string categories, string category)
        {
            if (string.IsNullOrEmpty(categories))
            {
                return categories;
            }
            return string.Join(",", categories.Split(',').Where(c => c.Trim() != category));
        }

        private string GetSenderSMTPAddress(Outlook.MailItem mail)
        {
            const string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
            if (mail == null)
            {
                throw new ArgumentNullException();
            }

            // For "EX" senders, SenderEmailAddress holds an Exchange distinguished name rather
            // than an SMTP address, so the address is resolved through the sender's address entry.
            if (mail.SenderEmailType == "EX")
            {
                Outlook.AddressEntry sender = mail.Sender;
                if (sender != null)
                {
                    if (sender.AddressEntryUserType == Outlook.OlAddressEntryUserType.olExchangeUserAddressEntry ||
                        sender.AddressEntryUserType == Outlook.OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                    {
                        // Exchange users and remote users give PrimarySmtpAddress. Any other entry
                        // type falls back to reading the SMTP address property through MAPI.
                        Outlook.ExchangeUser exchUser = sender.GetExchangeUser();
                        return exchUser?.PrimarySmtpAddress;
                    }
                    else
                    {
                        return sender.PropertyAccessor.GetProperty(PR_SMTP_ADDRESS) as string;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return mail.SenderEmailAddress;
            }
        }

        /// <summary>
        /// The saved sync folder list is reloaded into OutlookSyncFolders, and the first folder
        /// whose path matches exactly, case included, is returned. It returns null when none match.
        /// </summary>
        public WelralinOutlookSync ReloadSyncFolders(string folderPath)
        {
            OutlookSyncFolders = new ObservableCollection<WelralinOutlookSync>(JaltaRix.OutlookSyncFolders.LoadOutlookSyncFolders());
            foreach (var syncFolder in OutlookSyncFolders)
            {
                if(syncFolder.FolderPath == folderPath)
                {
                    return syncFolder;
                }
            }
            return null;
        }

        private async void ThisAddIn_WindowActivate(bool data)
        {
            await OnWindowActivate(data);
        }

        private void DocMan_ExecuteQuickReportStarted()
        {
            // The flag is set before Invalidate so the ribbon's callbacks see the running report
            // when Office re-queries the controls.
            _isAnyQuickReportExecuting = true;
            if (_ribbon != null)
            {
                _ribbon.Invalidate();
            }
        }

        private void DocMan_ExecuteQuickReportCompleted()
        {
            // This clears the flag set when the report started and refreshes the ribbon again.
            _isAnyQuickReportExecuting = false;
            if (_ribbon != null)
            {
                _ribbon.Invalidate();
            }
        }

        private void DocMan_ExecuteSearchGridStarted()
        {
            // This works like the quick report handlers, but for the search grid flag.
            _isAnyGridQueryExecuting = true;
            if (_ribbon != null)
            {
                _ribbon.Invalidate();
            }
        }

        private void DocMan_ExecuteSearchGridCompleted()
        {
            _isAnyGridQueryExecuting = false;
            if (_ribbon != null)
            {
                _ribbon.Invalidate();
            }
        }

        private void _applicationObject_OnLogOff()
        {
            // The lists are emptied before the references are dropped, so any code still holding
            // the old lists sees them empty. DocFormats is cleared only when DocClasses is not
            // null.
            if (_applicationObject.DocClasses != null)
            {
                _applicationObject.DocClasses.Clear();
                _applicationObject.DocFormats.Clear();
            }

            _applicationObject.DocClasses = null;
            _applicationObject.DocFormats = null;
        }

        private void QatWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on the background worker's thread.
            _qat.Inject();
        }

        private async void _applicationObject_LogOnCompleted()
        {
            // The task pane's context is reset and the log-on is signalled before the pane is
            // hidden and refreshed, so the refresh starts from a clean state.
            TaskPaneControl.ResetContext();
            TaskPaneControl.NotifyLogOn();
            TaskPaneControl.SetVisible(false, true);
            await RefreshCustomTaskPane(true);
        }
    }
}
