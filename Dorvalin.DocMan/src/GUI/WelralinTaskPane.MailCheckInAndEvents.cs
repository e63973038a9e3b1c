/*
 * Builds the grid that lists a mail and its attachments for check-in as new revisions, checks the
 * whole mail or one attachment into the document store, and handles the pane's sender, link and
 * quick-connection events. CreateMailCheckInNewRevisionModeControls fills _thisContext.MailItems
 * with stored records for the message id when that list is empty. It then matches each grid row
 * against those records. CheckInMailItemFtp and CheckInAttachmentFtp refuse an item that already
 * has a record, save it to a temp file, fill a WelralinDocumentInfo and call
 * CreateAndCheckInDocument. On success they append the re-read record to the same
 * _thisContext.MailItems list, and on most failures they leave the reason in _error.
 */
namespace Dorvalin.DocMan.GUI
{
    #region using


    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.IO;
    using System.Windows.Forms;
    using JaltaRix;
    using JaltaRix.ApplicationAPI;
    using JaltaRix.GUI;
    using JaltaRix.Helpers;
    using WelveVia.Library.Entities;
    using Welralin.Fnd.Base;
    using WelveVia.UI.Windows.ObjectConnectionWindow;
    using Dorvalin.DocMan.Properties;
    using Microsoft.Office.Interop.Outlook;
    using OutlookApi = JaltaRix.ApplicationAPI.OutlookApi;
    using System.Windows.Threading;
    using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;

    #endregion

    public partial class WelralinTaskPane : UserControl, IDocManTaskPane
    {
        #region Private methods

        private void CreateMailCheckInNewRevisionModeControls()
        {
            try
            {
                
                // Casting _applicationObject to OutlookApi requires an Outlook host; an
                // InvalidCastException here lands in the catch below and is shown as a message.
                var mailItem = ((OutlookApi)_applicationObject).GetMailItem();

                var msgid = Globals.GetMessageId(mailItem);

                WelralinDebug.Instance.WriteLine("[CreateMailNewRevisionModeControls] MessageId: " + msgid);

                // Stored records are fetched only when the cache is empty and the mail has an id;
                // a list that is already filled is reused as is.
                if (_thisContext.MailItems.Count == 0 && !string.IsNullOrEmpty(msgid))
                {
                    var dsAccess = new DataAccess();
                    _thisContext.MailItems = dsAccess.GetMailItems(msgid);
                    // An error is only shown, not returned, so the grid is still built from
                    // whatever GetMailItems returned.
                    string error = dsAccess.GetLastError();
                    if (!String.IsNullOrEmpty(error))
                    {
                        OfficeDialog.ShowMessage(error);
                    }
                }

                // Existing rows and controls are cleared first so that calling this again rebuilds
                // the grid instead of adding duplicate rows.
                pnlMailMode.Controls.Clear();
                pnlMailChecked.Controls.Clear();
                dgvCheckinNewRevs.Rows.Clear();
                // The grid's Tag keeps the current mail item alongside the per-row items.
                dgvCheckinNewRevs.InvokeControlAction((obj) => obj.Tag = mailItem);

                // The mail body's record is the one with an empty FileName, matching the empty
                // name CheckInMailItemFtp passes to SetMailId; mip is null when the mail was never
                // checked in.
                var mip = _thisContext.MailItems.FirstOrDefault(en => en.FileName == string.Empty);
                dgvCheckinNewRevs.CreateItemRow(mailItem, mip);

                foreach (Attachment at in mailItem.Attachments)
                {
                    var fname = at.FileName;
                    MailItemProperties att;
                    // Names of up to 100 characters are matched on FileName and longer ones on
                    // UserFileName, so a 120-character attachment name is compared only with
                    // UserFileName.
                    if (fname.Length <= 100)
                    {
                        att = _thisContext.MailItems.FirstOrDefault(en => en.FileName == fname);
                    }
                    else
                    {
                        att = _thisContext.MailItems.FirstOrDefault(en => en.UserFileName == fname);
                    }
                    dgvCheckinNewRevs.CreateItemRow(at, att);
                }

                // Sums the widths of the first ten columns; a grid with fewer than ten columns
                // throws here and ends in the catch below.
                int widthCalc = 0;
                for (int i = 0; i < 10; i++)
                {
                    widthCalc += dgvCheckinNewRevs.Columns[i].Width;
                }

                dgvCheckinNewRevs.InvokeControlAction((obj) => obj.Visible = !Globals.IsSppUrlGroup());
                // One 22-pixel row, scaled by _dpiY, for the mail plus one per attachment, e.g.
                // header 25, three attachments, _dpiY 1.5 gives 25 + 4 * 33 = 157.
                dgvCheckinNewRevs.InvokeControlAction((obj) => obj.Height = dgvCheckinNewRevs.ColumnHeadersHeight + (mailItem.Attachments.Count + 1) * (int)(22 * _dpiY));

                pnlMailMode.InvokeControlAction((obj) => obj.Visible = false);

                if (_taskPaneControl != null)
                {
                    // The pane is sized to end 24 scaled pixels below the grid, and gets 16 more
                    // scaled pixels when it is narrower than the summed column widths.
                    _taskPaneControl.Height = dgvCheckinNewRevs.Location.Y + dgvCheckinNewRevs.Height + (int)(24 * _dpiY);
                    if (_taskPaneControl.Width < widthCalc)
                        _taskPaneControl.Height += (int)(16 * _dpiY);
                }
            }
            catch (System.Exception ex)
            {
                // Any failure while building the grid is reported with message and stack trace
                // instead of being rethrown.
                OfficeDialog.ShowMessage(string.Format("{0}\n{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns true only when check-in succeeds without changesSaved and the re-read record
        /// comes back without error; mailprops then holds that record, otherwise it stays null.
        /// </summary>
        private bool CheckInMailItemFtp(MailItem mi, WelralinDocumentInfo doc, bool toRelease, out MailItemProperties mailprops)
        {
            _error = string.Empty;
            var dsAccess = new DataAccess();
            string msgId = Globals.GetMessageId(mi);
            WelralinDebug.Instance.WriteLine("[CheckInMailItem] MessageId: " + msgId);

            bool result = false;
            using (new WelralinSwitchGlobalCursor(false))
            {
                mailprops = null;

                // A record keyed by message id and an empty file name means the mail is already
                // checked in; it is still added to the cache so the pane can show it.
                var att = dsAccess.GetMailItem(msgId, string.Empty);
                if (att != null)
                {
                    _error = Resources.errorMailCheckedIn;
                    _thisContext.MailItems.Add(att);
                    return false;
                }

                // GetTempFileName creates an empty file, which is deleted; only its unique name is
                // reused with a .msg extension for the saved mail.
                string tempName = Path.GetTempFileName();
                File.Delete(tempName);
                tempName = Path.ChangeExtension(tempName, ".msg");

                try
                {
                    // A save failure is shown at once and returns false without setting _error.
                    mi.SaveAs(tempName, OlSaveAsType.olMSG);
                    Globals.Instance.SaveMailBodyAsPdfIfRequired(mi, tempName, doc.Class);
                }
                catch (System.Exception e)
                {
                    OfficeDialog.ShowMessage(e.Message);
                    return false;
                }

                // OriginalFileName comes from the host's current document name, not from the temp
                // path.
                var currentDocument = _applicationObject.CurrentDocument();
                var fileName = _applicationObject.FileName(currentDocument, true);

                doc.OriginalFileName = Path.GetFileName(fileName);
                // Turns ".msg" into "MSG"; the ?? fallback yields an empty string if no extension
                // is found.
                doc.FileExt = (Path.GetExtension(tempName) ?? ".").Substring(1).ToUpper();
                doc.LocalFileName = Path.GetFileName(tempName);
                doc.LocalPath = Path.GetDirectoryName(tempName);

                ((TraceListener)WelralinDebug.Instance).WriteLine("[CheckInMailItem] Format: " + doc.FormatSize);

                // Sender and letter date are written only when the sender field is known to be
                // installed; text equal to the resource placeholder is treated as empty and not
                // copied.
                if (_isSenderFieldInstalled.HasValue && _isSenderFieldInstalled.Value)
                {
                    if (txtSenderReceiver.Text != Resources.txtSenderReceiver_Text)
                    {                        
                        doc.Sender = Globals.EscapeCorrespondentValue(txtSenderReceiver.Text);
                    }
                    doc.SetLetterDate(dtLetterDate.Value);
                }

                // The empty file name marks this record as the mail body, the same key used in the
                // lookups before and after check-in.
                doc.SetMailId(msgId, string.Empty);

                // Sender names containing "/" are not copied to FromAddress.
                if (!mi.SenderName.Contains("/"))
                    doc.FromAddress = mi.SenderName;

                // Joins the To recipients whose address has no "/", each followed by "; ", so a@x
                // and b@y give "a@x; b@y; "; CC and BCC recipients are left out.
                doc.ToAddress = mi.Recipients.Cast<Recipient>().Where(rcp => !rcp.Address.Contains("/") && rcp.Type == (int)OlMailRecipientType.olTo).Aggregate(string.Empty,
                                        (current, rcp) =>
                                        current + (rcp.Address + "; "));
                bool changesSaved = false;
                // toRelease chooses the "RELEASE" status, otherwise "PRELIMINARY".
                if (dsAccess.CreateAndCheckInDocument(doc, toRelease ? "RELEASE" : "PRELIMINARY", string.Empty, ref changesSaved, false, false))
                {
                    // A successful call that reports changesSaved returns false with _error left
                    // empty.
                    if (!changesSaved)
                    {
                        // The record is re-read so the cache holds the stored version rather than
                        // the local document info.
                        att = dsAccess.GetMailItem(msgId, string.Empty);
                        string error = dsAccess.GetLastError();
                        if (!String.IsNullOrEmpty(error))
                        {
                            _error = error;
                        }
                        else
                        {
                            _thisContext.MailItems.Add(att);
                            mailprops = att;
                            result = true;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    _error = dsAccess.GetLastError();
                }

                // Removes the temp .msg on every path that gets past the save step.
                File.Delete(tempName);
            }
            return result;
        }

        /// <summary>
        /// Follows the same steps as CheckInMailItemFtp, but every lookup and the mail id are keyed
        /// by the attachment's FileName instead of an empty name.
        /// </summary>
        private bool CheckInAttachmentFtp(MailItem mi, Attachment item, WelralinDocumentInfo doc, bool silent, bool toRelease, out MailItemProperties mailprops)
        {
            _error = string.Empty;
            var dsAccess = new DataAccess();
            string msgId = Globals.GetMessageId(mi);

            bool result = false;
            using (new WelralinSwitchGlobalCursor(false))
            {
                mailprops = null;
                var att = dsAccess.GetMailItem(msgId, item.FileName);
                if (att != null)
                {
                    _error = Resources.errorAttachmentCheckedIn;
                    _thisContext.MailItems.Add(att);
                    return false;
                }

                var tempName = Path.GetTempFileName();
                File.Delete(tempName);
                string attExt = Path.GetExtension(item.FileName);
                // The temp file takes the attachment's extension, and a null argument strips it
                // when the attachment has none, e.g. "report.pdf" gives "...tmp.pdf".
                tempName = Path.ChangeExtension(tempName, string.IsNullOrEmpty(attExt) ? null : attExt);
                item.SaveAsFile(tempName);

                // TrimStart is used because an empty extension gives "" here, which stays ""
                // instead of throwing as Substring(1) would; "report.pdf" gives "PDF".
                doc.FileExt = (Path.GetExtension(tempName) ?? ".").TrimStart('.').ToUpper();
                doc.LocalFileName = Path.GetFileName(tempName);
                // OriginalFileName is the attachment's own name, unlike the mail path, which uses
                // the host document name.
                doc.OriginalFileName = Path.GetFileName(item.FileName);
                doc.LocalPath = Path.GetDirectoryName(tempName);

                if (_isSenderFieldInstalled.HasValue && _isSenderFieldInstalled.Value)
                {
                    if (txtSenderReceiver.Text != Resources.txtSenderReceiver_Text)
                    {                     
                        doc.Sender = Globals.EscapeCorrespondentValue(txtSenderReceiver.Text);
                    }
                    doc.SetLetterDate(dtLetterDate.Value);
                }

                // Keying the id by the attachment's file name lets the lookups before and after
                // check-in find this exact record.
                doc.SetMailId(msgId, item.FileName);

                if (!mi.SenderName.Contains("/"))
                    doc.FromAddress = mi.SenderName;

                doc.ToAddress = mi.Recipients.Cast<Recipient>().Where(rcp => !rcp.Address.Contains("/") && rcp.Type == (int)OlMailRecipientType.olTo).Aggregate(string.Empty,
                                        (current, rcp) =>
                                        current + (rcp.Address + "; "));
                bool changesSaved = false;
                if (dsAccess.CreateAndCheckInDocument(doc, toRelease ? "RELEASE" : "PRELIMINARY", string.Empty, ref changesSaved, false, false))
                {
                    if (!changesSaved)
                    {
                        att = dsAccess.GetMailItem(msgId, item.FileName);
                        string error = dsAccess.GetLastError();
                        if (!String.IsNullOrEmpty(error))
                        {
                            _error = error;
                        }
                        else
                        {
                            _thisContext.MailItems.Add(att);
                            mailprops = att;
                            result = true;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    _error = dsAccess.GetLastError();
                }

                File.Delete(tempName);
            }
            return result;
        }
        #endregion

        #region UI Events

        /// <summary>
        /// Sender/Receiver
        /// </summary>
        private void TxtSenderReceiverEnter(object sender, EventArgs e)
        {
            // Selecting everything on entry lets typing replace the placeholder or the previous
            // value.
            txtSenderReceiver.SelectAll();
        }

        private void TxtSenderReceiverEnter_OnButtonClick(object sender, EventArgs e)
        {
            // Opens a lookup over the supplier/customer list; only the first selected entry is
            // copied into the text box.
            var connectionEntity = new WelveVia.Library.Entities.ConnectedObject("NAME", "Supplier Customers",
                                                                                          "SUPPLIER_CUSTOMER_LOV");

            var connectionWindow = new WelveVia.UI.Windows.ObjectConnectionWindow.ObjectConnectionWindow(connectionEntity);
            connectionWindow.ShowDialog();
            
            if (connectionWindow.Result != null && connectionWindow.Result.Count > 0)
            {
                txtSenderReceiver.Text = connectionWindow.Result[0].ObjectKeyDescription;
            }
        }

        private void TxtSenderReceiverTextChanged(object sender, EventArgs e)
        {
            // _dirty is set on every change, but _senderReceiverChanged only outside loading, so
            // text filled in while loading does not count as a user edit.
            _dirty = true;

            if (!_loading)
                _senderReceiverChanged = true;
        }

        /// <summary>
        /// Only rows whose Tag is an Attachment react; the attachment is saved to a temp file with
        /// its own extension and opened through the shell's file association.
        /// </summary>
        private void DgvOutlookItems1ImageDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (!(sender is DataGridView))
                return;
            var grd = (DataGridView)sender;
            if (e.RowIndex < 0)
                return;

            var tag = grd.Rows[e.RowIndex].Tag;
            if (tag is Attachment)
            {
                var at = (Attachment) tag;

                string tempName = Path.GetTempFileName();
                File.Delete(tempName);
                tempName = Path.ChangeExtension(tempName, Path.GetExtension(at.FileName));

                at.SaveAsFile(tempName);
                Process.Start(tempName);
            }
        }

        /// <summary>
        /// Reads the clicked cell's Tag rather than the row's; only cells holding
        /// MailItemProperties open the document info URL built from its id properties.
        /// </summary>
        private void DgvOutlookItems1LinkClick(object sender, DataGridViewCellEventArgs e)
        {
            if (!(sender is DataGridView))
                return;
            var grd = (DataGridView)sender;
            if (e.RowIndex < 0)
                return;

            var tag = grd[e.ColumnIndex, e.RowIndex].Tag;
            if (tag is MailItemProperties)
            {
                string url = UrlConfig.DocumentInfoUrl(((MailItemProperties) tag).DocIdProperties(), false);

                WelralinDebug.Instance.WriteLine(string.Format("Hyperlink: {0}", url));

                if (!string.IsNullOrEmpty(url))
                {
                    try
                    {
                        // A launch failure shows the invalid-settings notice and logs the
                        // exception rather than propagating it.
                        ProcessTools.LaunchUrl(url, "");
                    }
                    catch (System.Exception ex)
                    {
                        OfficeDialog.ShowInfo(Resources.msgInvalidSettings);
                        WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Works only for a TextButton whose Tag holds a ConnectedObject; after a selection the Tag
        /// is replaced by the chosen result and the connection count is refreshed.
        /// </summary>
        private void TxtFastConnectionClick(object sender, EventArgs e)
        {
            var ctrl = sender as TextButton;
            var connectionEntity = ctrl?.Tag as ConnectedObject;
            if (connectionEntity == null)
                return;

            using (new WelralinSwitchCursor<WelralinTaskPane>(this))
            {
                var connectionWindow = new ObjectConnectionWindow(connectionEntity);
                var connectionWindowHelper = new System.Windows.Interop.WindowInteropHelper(connectionWindow);
                // Parents the WPF dialog to the host application's window.
                connectionWindowHelper.Owner = _applicationObject.GetWindowHandle();
                connectionWindow.ShowDialog();
                if (connectionWindow.Result != null && connectionWindow.Result.Count > 0)
                {
                    ctrl.Tag = connectionWindow.Result[0];
                    ctrl.Text = connectionWindow.Result[0].ObjectKeyDescription;
                    SetConnectionsNumber();
                }
            }
        }

        private void QuickConnectionClearItemClick(object sender, EventArgs e)
        {
            // Finds the matching label by replacing the source control's three-character name
            // prefix with "lbl", e.g. "txtProject" gives "lblProject"; its Tag is copied back to
            // undo the selection.
            var lbl = (Label)pnlEditMode.Controls["lbl" + quickConnectionContextMenu.SourceControl.Name.Substring(3)];
            quickConnectionContextMenu.SourceControl.Tag = lbl.Tag;
            quickConnectionContextMenu.SourceControl.Text = string.Empty;
            SetConnectionsNumber();
        }

        private void QuickConnectionContextMenuOpening(object sender, CancelEventArgs e)
        {
            // Clear is offered only while the Tag holds an WelralinConnectionObject rather than the
            // label's original value.
            quickConnectionClearItem.Enabled = (quickConnectionContextMenu.SourceControl.Tag is WelralinConnectionObject);
        }

        #endregion

        #region Methods

        /// <summary>
        /// True only when the document is checked out or has a checked-in user and the technical
        /// characteristics table has at least one row; the table is disposed after the check.
        /// </summary>
        private bool UdaExists()
        {
            bool result = _thisContext.DocCheckedOut || !String.IsNullOrEmpty(_thisContext.UserCheckedIn);
            if (result)
            {
                using (var dt = _applicationObject.GetTechnicalCharacteristics())
                {
                    result = dt != null && dt.Rows.Count > 0;
                }
            }
            return result;
        }

        public void Invoke(System.Action action)
        {
            // Dispatcher.CurrentDispatcher belongs to the calling thread, so the action runs
            // synchronously on the thread that calls this method.
            Dispatcher.CurrentDispatcher.Invoke(action);
        }

        /// <summary>
        /// Disposes the designer's components container before the base control releases its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
