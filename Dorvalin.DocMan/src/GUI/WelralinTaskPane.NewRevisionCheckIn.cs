/*
 * Checks in the ticked rows of a grid as new revisions of existing documents; the grid's Tag holds
 * the Outlook mail, and each row's Tag holds either that mail or one of its attachments. A first
 * pass counts rows that are ticked and not yet done, and a second pass checks each such row's
 * document number, title, revision, new revision value and revision text, ending the whole run at
 * the first gap. Each row that passes is saved to a temporary file and described by a document
 * info object with addresses and extra attributes. That object goes to the data access layer's
 * new-revision check-in, while a notification tracks progress. If anything was checked in, the
 * mail gets the checked-in category and is saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.UI;
using System.Windows;
using System.Windows.Forms;
using JaltaRix.ApplicationAPI;
using JaltaRix.GUI;
using Microsoft.Office.Interop.Outlook;
using Code = WelralinFndWPF.Code;
using Control = System.Windows.Forms.Control;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;
using OutlookApi = JaltaRix.ApplicationAPI.OutlookApi;
using TextBox = System.Windows.Forms.TextBox;

namespace Dorvalin.DocMan.GUI
{
    public partial class WelralinTaskPane  : IDocManTaskPane
    {
        /// <summary>
        /// toRelease is passed unchanged to CheckinNewRevisionFile. Besides the grid, the method
        /// reads _applicationObject, _isSenderFieldInstalled, txtSenderReceiver and dtLetterDate,
        /// and it writes _error.
        /// </summary>
        private void CheckInNewRevision(bool toRelease = false)
        {
            var dgvRows = dgvCheckinNewRevs.Rows.Cast<DataGridViewRow>();

            // Each row's select cell must hold a bool, because a null value makes this cast throw.
            if (!dgvRows.Any(row => (bool)row.Cells[colNewRevSelect.Name].Value))
            {
                JaltaRix.OfficeDialog.ShowMessage(Properties.Resources.msgNoItemsSelected);
                return;
            }


            // processedItems drives the "n of total" message and the progress bar, while
            // checkedInItems and failedItems feed the final summary. Rows skipped with continue,
            // and cancelled check-ins, count in neither of the last two.
            var processedItems = 0;
            var checkedInItems = 0;
            var failedItems = 0;
            var totalItems = 0;

            var dataAccess = new JaltaRix.DataAccess();
            
            // Without a mail in the grid's Tag the method returns at once and shows no
            // notification.
            var item = dgvCheckinNewRevs.Tag as MailItem;
            
            if (item == null)
            {
                return;
            }
            // The message id is read once and used for every row, both in the duplicate lookups
            // and in SetMailId.
            var mailItemId = JaltaRix.Globals.GetMessageId(item);
            var notification = new WelralinFndWPF.Notifications.Notification(Properties.Resources.msgOfficeAutomationSuite_Text, Properties.Resources.titleCheckinMail);
            foreach (DataGridViewRow row in dgvCheckinNewRevs.Rows)
            {
                var checkBoxCell = ((DataGridViewCheckBoxCell)row.Cells[colNewRevSelect.Name]);
                // A row whose new-value cell has become a link cell counts as complete and is
                // skipped in both passes.
                var isComplete = (row.Cells[colNewRevNewValue.Name] is DataGridViewLinkCell);

                if ((bool)checkBoxCell.Value && !isComplete)
                {
                    totalItems ++;
                }
            }

            // This branch runs when every ticked row is already complete, so the summary reads 0,
            // 0, 0 with a Warning state.
            if (totalItems == 0)
            {
                notification.SetCompleted(WelralinFndWPF.Notifications.NotificationProgressState.Warning, string.Format(Properties.Resources.msgTotalItemProcessed, (checkedInItems + failedItems), checkedInItems, failedItems));
                notification.StatusMessage = Properties.Resources.CheckInCompleted;
                notification.Show(5000);
                return;
            }

            notification.Show(-1);
            notification.Subheading = Properties.Resources.titleCheckinMail;
            foreach (DataGridViewRow row in dgvCheckinNewRevs.Rows)
            {
                if ((bool)((DataGridViewCheckBoxCell)row.Cells[colNewRevSelect.Name]).Value && !(row.Cells[colNewRevNewValue.Name] is DataGridViewLinkCell))
                {
                

                    // Each check below shows a dialog, marks the notification failed and returns.
                    // Rows earlier in the grid may already be checked in, and the category and
                    // save step at the end does not run for them.
                    var docNumberCell = row.Cells[colNewRevDocNumber.Name];
                    if (docNumberCell.Value == null || string.IsNullOrEmpty(docNumberCell.Value.ToString()))
                    {
                        JaltaRix.OfficeDialog.ShowMessage(Properties.Resources.msgEnterDocumentNumer);
                        notification.SetCompleted(WelralinFndWPF.Notifications.NotificationProgressState.Failed, Properties.Resources.msgEnterDocumentNumer);
                        notification.Timeout = 1000;

                        return;
                    }

                    var titleCell = row.Cells[colNewRevTitle.Name];
                    if (titleCell.Value == null || string.IsNullOrEmpty(titleCell.Value.ToString()))
                    {
                        JaltaRix.OfficeDialog.ShowMessage(Properties.Resources.msgEnterDocumentTitle);
                        notification.SetCompleted(WelralinFndWPF.Notifications.NotificationProgressState.Failed, Properties.Resources.msgEnterDocumentTitle);
                        notification.Timeout = 1000;

                        return;
                    }

                    var revisionCell = row.Cells[colNewRevRevision.Name];
                    if (revisionCell.Value == null || string.IsNullOrEmpty(revisionCell.Value.ToString()))
                    {
                        JaltaRix.OfficeDialog.ShowMessage(Properties.Resources.msgChooseRevision);
                         notification.SetCompleted(WelralinFndWPF.Notifications.NotificationProgressState.Failed, Properties.Resources.msgChooseRevision);
                        notification.Timeout = 1000;

                        return;
                    }
                    var forRevision = revisionCell.Value.ToString();
                    WelveVia.Library.FindDocumentService.Entities.DocInfoRevision revision = null;
                    // The revision cell's Tag holds the list of revisions offered. The chosen text
                    // is matched against Rev and the first match is taken, so a Tag of another
                    // type or a missing match is handled as no revision chosen.
                    if (revisionCell.Tag != null)
                    {
                        var revisions = revisionCell.Tag as IList<WelveVia.Library.FindDocumentService.Entities.DocInfoRevision>;
                        if (revisions != null)
                            revision = revisions.FirstOrDefault(d => d.Rev == forRevision);
                    }
                    if (revision == null)
                    {
                        JaltaRix.OfficeDialog.ShowMessage(Properties.Resources.msgChooseRevision);
                        notification.SetCompleted(WelralinFndWPF.Notifications.NotificationProgressState.Failed, Properties.Resources.msgChooseRevision);
                        notification.Timeout = 1000;

                        return;
                    }

                    var revisionValueCell = row.Cells[colNewRevNewValue.Name];
                    if (revisionValueCell.Value == null || string.IsNullOrEmpty(revisionValueCell.Value.ToString()))
                    {
                        JaltaRix.OfficeDialog.ShowMessage(Properties.Resources.msgEnterNewRevision);
                        notification.SetCompleted(WelralinFndWPF.Notifications.NotificationProgressState.Failed, Properties.Resources.msgEnterNewRevision);
                        notification.Timeout = 1000;

                        return;
                    }
                    var revValue = revisionValueCell.Value.ToString();


                    var txtRevTextCell = row.Cells[colNewRevText.Name];
                    if (txtRevTextCell.Value == null || string.IsNullOrEmpty(txtRevTextCell.Value.ToString()))
                    {
                        JaltaRix.OfficeDialog.ShowMessage(Properties.Resources.msgEnterRevisionText);
                        notification.SetCompleted(WelralinFndWPF.Notifications.NotificationProgressState.Failed, Properties.Resources.msgEnterRevisionText);
                        notification.Timeout = 1000;

                        return;
                    }
                    var revText = txtRevTextCell.Value.ToString();

                    // The reason is optional and is matched by its description text. With no
                    // match, reason stays null and no reason attributes are added.
                    var reasonCell = row.Cells[colNewRevReasonForIssue.Name];
                    JaltaRix.ReasonForIssue reason = null;
                    if (reasonCell.Tag != null && reasonCell.Value != null)
                    {
                        var reasonDescription = reasonCell.Value.ToString();

                        var reasons = reasonCell.Tag as IList<JaltaRix.ReasonForIssue>;
                        if (reasons != null)
                            reason = reasons.FirstOrDefault(r => r.ReasonDescription == reasonDescription);
                    }
                    

                    // The counter is raised after validation but before check-in, so with 3 rows
                    // to do the first shows "1 of 3" even if it is later skipped as a duplicate.
                    notification.Message = string.Format(Properties.Resources.msgProcessing_Text, ++processedItems, totalItems);
                    var docInfo = new Welralin.Fnd.Base.WelralinDocumentInfo
                    {
                        Class = revision.Class,
                        No = revision.No,
                        Sheet = revision.Sheet,
                        Rev = revision.Rev,
                        Type = "ORIGINAL",
                        PostTypeDb = "IN"
                    };

                    var rowItem = row.Tag;
                    // GetTempFileName creates an empty file, and deleting it keeps only the unique
                    // name. The name then gets the right extension, and the file is written at
                    // that new path.
                    var tempFileName = Path.GetTempFileName();
                    File.Delete(tempFileName);
                    if (rowItem is MailItem)
                    {
                        docInfo.FileExt = "MSG";

                        tempFileName = Path.ChangeExtension(tempFileName, docInfo.FileExt);
                        // A record found for this message id with an empty attachment name means
                        // the mail itself was checked in earlier. The row is then skipped without
                        // touching the counters or the progress bar.
                        var mi = dataAccess.GetMailItem(mailItemId, string.Empty);
                        if (mi != null)
                        {
                            _error = Properties.Resources.errorMailCheckedIn;
                            JaltaRix.OfficeDialog.ShowMessage(mi.Title + "\n" + _error);
                            continue;
                        }
                        docInfo.SetMailId(mailItemId, string.Empty);
                        // If the application object gives no file name, the temp name plus ".MSG"
                        // is used as the original file name.
                        docInfo.OriginalFileName = _applicationObject.FileName(null, false);

                        if (string.IsNullOrEmpty(docInfo.OriginalFileName))
                            docInfo.OriginalFileName = Path.GetFileNameWithoutExtension(tempFileName) + ".MSG";

                        item.SaveAs(tempFileName, OlSaveAsType.olMSG);

                        //for final save body
                        JaltaRix.Globals.Instance.SaveMailBodyAsPdfIfRequired(item, tempFileName, docInfo.Class);

                    }
                    else if (rowItem is Attachment)
                    {
                        var viewAttachment = ((Attachment)rowItem);
                        // TrimStart('.') drops the leading dot of the extension, so "report.pdf"
                        // gives "pdf".
                        var itemExt = System.IO.Path.GetExtension(viewAttachment.FileName).TrimStart('.');

                        docInfo.FileExt = itemExt;

                        // For an attachment without an extension, such as "README", FileExt is
                        // empty and passing null strips the extension from the temp name.
                        tempFileName = Path.ChangeExtension(tempFileName, docInfo.FileExt.Length > 0 ? docInfo.FileExt : null);

                        // The duplicate test for an attachment uses the mail id together with the
                        // attachment's file name.
                        var resMailItem = dataAccess.GetMailItem(mailItemId, viewAttachment.FileName);
                        if (resMailItem != null)
                        {
                            _error = Properties.Resources.errorAttachmentCheckedIn;
                            JaltaRix.OfficeDialog.ShowMessage(resMailItem.Title + "\n" + _error);
                            continue;
                        }
                        viewAttachment.SaveAsFile(tempFileName);

                        docInfo.SetMailId(mailItemId, viewAttachment.FileName);
                        docInfo.OriginalFileName = System.IO.Path.GetFileName(viewAttachment.FileName);
                    }
                    else
                    {
                        // A row Tag that is neither a mail nor an attachment ends the whole run
                        // with no summary shown.
                        return;
                    }

                    // Sender and recipients share a slash test, so addresses containing "/" are
                    // left out. Two To recipients a@x and b@y give "a@x; b@y; ", with a trailing
                    // separator.
                    if (!item.SenderName.Contains("/"))
                    {
                        docInfo.FromAddress = item.SenderName;
                    }

                    //set ToAddress -> filter out non smtp addresses
                    docInfo.ToAddress = item.Recipients.Cast<Recipient>().Where(rcp => !rcp.Address.Contains("/") && rcp.Type == (int)OlMailRecipientType.olTo).Aggregate(string.Empty, (current, rcp) => current + rcp.Address + "; ");
                    
                    // The check-in finds the saved file through these two parts of the temp path.
                    docInfo.LocalFileName = Path.GetFileName(tempFileName);
                    docInfo.LocalPath = Path.GetDirectoryName(tempFileName);

                    // Attributes build up in one string through AddToAttr, and the reason goes in
                    // under both REASON_FOR_ISSUE and INFO.
                    var attrs = string.Empty;
                    if (reason != null)
                    {
                        attrs = Welralin.Fnd.Library.WelralinClientSys.AddToAttr(attrs, "REASON_FOR_ISSUE", reason.Reason);
                        attrs = Welralin.Fnd.Library.WelralinClientSys.AddToAttr(attrs, "INFO", reason.Reason);
                    }
                    // The sender and letter-date fields apply only when the flag is true; a null
                    // flag counts as false. Sender text equal to the placeholder resource means no
                    // correspondent was entered.
                    if (_isSenderFieldInstalled.HasValue && _isSenderFieldInstalled.Value)
                    {
                        if (txtSenderReceiver.Text != Properties.Resources.txtSenderReceiver_Text)
                        {
                            docInfo.Sender = JaltaRix.Globals.EscapeCorrespondentValue(txtSenderReceiver.Text);
                            attrs = Welralin.Fnd.Library.WelralinClientSys.AddToAttr(attrs, "CORRESPONDENT", docInfo.Sender);
                        }

                        docInfo.SetLetterDate(dtLetterDate.Value);
                        attrs = Welralin.Fnd.Library.WelralinClientSys.AddToAttr(attrs, "LETTER_DATE", docInfo.LetterDate);
                    }

                    var isCanceled = false;
                    // docInfo is passed by ref, so the version the callee may update is the one
                    // later given to UpdateItemRow. isCanceled is set by the callee, and a
                    // successful call that was cancelled counts as neither checked in nor failed.
                    if (dataAccess.CheckinNewRevisionFile(ref docInfo, revValue, revText, ref isCanceled, attrs, toRelease, false))
                    {
                        if (isCanceled == false)
                        {
                            if (rowItem is Attachment)
                            {
                                var viewAttachment = ((Attachment)rowItem);
                                // After an attachment check-in, the record is read again and the
                                // data access layer's last error is checked. Any error is shown
                                // with the record's title.
                                var resMailItem = dataAccess.GetMailItem(mailItemId, viewAttachment.FileName);
                                var err = dataAccess.GetLastError();

                                if (!string.IsNullOrEmpty(err))
                                {
                                    _error = err;
                                    JaltaRix.OfficeDialog.ShowMessage(resMailItem.Title + "\n" + _error);
                                }
                            }

                            checkedInItems++;
                            dgvCheckinNewRevs.UpdateItemRow(row, docInfo);
                        }
                        else
                        {
                            // This Failed state is overwritten by the final SetCompleted, which
                            // shows Completed unless some other row failed.
                            notification.SetCompleted(WelralinFndWPF.Notifications.NotificationProgressState.Failed, Properties.Resources.msgCheckinCanceled);
                        }
                    }
                    else
                    {
                        failedItems++;
                        notification.Subheading = Properties.Resources.msgFailed_Text;
                        // _error is not reset per row, so it may still hold a message set by an
                        // earlier skipped row.
                        JaltaRix.OfficeDialog.ShowMessage(dataAccess.GetLastError() + "\n" + _error);
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(dataAccess.GetLastError(), Welralin.Fnd.Base.WELRALINTraceStatus.Error);
                    }

                    // Float division keeps fractions: 2 of 4 processed gives 50. Rows skipped with
                    // continue do not move the bar.
                    var progressValue = ((float)processedItems / (float)totalItems) * 100f;

                    
                    notification.ProgressInfo.Progress = (int)progressValue;
                }
            }

            // The category is added only if at least one item was checked in, and CreateCategory
            // runs first. An existing list such as "Red" becomes "Red," followed by the category,
            // and the category is never added twice.
            if (checkedInItems > 0)
            {
                    ((OutlookApi)_applicationObject).CreateCategory();
                    // A mail that has never been saved has no EntryID, so its categories are left
                    // unchanged.
                    if (item.EntryID != null)
                    {
                        if (string.IsNullOrEmpty(item.Categories))
                            item.Categories = JaltaRix.Globals.CheckedInCategory;
                        else if (!item.Categories.Contains(JaltaRix.Globals.CheckedInCategory))
                            item.Categories = item.Categories + "," + JaltaRix.Globals.CheckedInCategory;
                    }

                // A failed save is only written to the debug log, and the summary below still
                // shows.
                try
                {
                    item.Save();
                }
                catch (Exception err)
                {
                  //Assume not important enough for info
                  Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(err.Message);
                }
            }

            // The processed count is checked-in plus failed, so 3 successes and 1 failure give 4,
            // 3, 1 with a Failed state.
            notification.Message = string.Format(Properties.Resources.msgTotalItemProcessed, (checkedInItems + failedItems), checkedInItems, failedItems);
            notification.SetCompleted(failedItems > 0 ? WelralinFndWPF.Notifications.NotificationProgressState.Failed : WelralinFndWPF.Notifications.NotificationProgressState.Completed);
            notification.Show(5000);
        }
    }


}
