/*
 * Builds and maintains the rows of the grid for checking in mails and attachments as new revisions
 * of existing documents. CreateItemRow adds one row per mail or attachment, prefilled from saved
 * properties when they exist. Editing the number cell, clicking the find cell, or a saved number
 * at row creation all lead to LoadRevisions. LoadRevisions fills the revision and reason-for-issue
 * combo boxes from the archive. After a check-in, UpdateItemRow turns the row's new-revision cell
 * into a link and locks the title and number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JaltaRix;
using Microsoft.Office.Interop.Outlook;
using Welralin.Fnd.Base;
using WelveVia.Library.FindDocumentService;
using WelveVia.Library.FindDocumentService.Entities;
using static JaltaRix.Helpers.SafetyTools;

namespace Dorvalin.DocMan.GUI
{
    /// <summary>
    /// The grid of the Outlook pane's "check in as new revision" mode: one row per mail and attachment, in the
    /// columns select, image, type, title, document number, find, revision, new revision, revision text, reason
    /// for issue. Typing a document number (or clicking find with one) loads its revisions and reasons for issue.
    /// </summary>
    public class DataGridViewDocManCheckInNewRevision : DataGridViewDocMan
    {
        /// <summary>
        /// These indexes must match the order in which CreateItemRow adds cells: 0 select, 1 image,
        /// 2 type, 3 title, 4 number, 5 find, 6 revision, 7 new revision, 8 revision text, 9
        /// reason, followed by one more text cell at index 10.
        /// </summary>
        private const int ColTitle = 3, ColNumber = 4, ColFind = 5, ColRevision = 6, ColNewValue = 7, ColReason = 9;

        public DataGridViewDocManCheckInNewRevision()
        {
            // Header clicks have RowIndex -1 and are ignored on the find column.
            CellEndEdit += (s, e) => { if (e.ColumnIndex == ColNumber) LoadRevisions(Rows[e.RowIndex]); };
            CellClick += (s, e) => { if (e.RowIndex >= 0 && e.ColumnIndex == ColFind) LoadRevisions(Rows[e.RowIndex]); };
        }

        /// <summary>
        /// `new` hides the base method, so a call made through a DataGridViewDocMan reference runs
        /// the base version instead of this one.
        /// </summary>
        public new void CreateItemRow(object item, MailItemProperties mailprops)
        {
            Image image;
            string type, title;
            // Any item that is neither a mail nor an attachment adds no row.
            if (item is MailItem mail)
            {
                image = Properties.Resources.img_icon_mailitem;
                type = Properties.Resources.typeAttachmentEMail;
                title = mail.Subject;
            }
            else if (item is Attachment att)
            {
                image = ImgConverter.GetImageByExtension(Path.GetExtension(att.FileName));
                type = Properties.Resources.typeAttachment;
                title = Path.GetFileNameWithoutExtension(att.DisplayName);
            }
            else
                return;

            var row = new DataGridViewRow { Tag = item };
            // A row starts selected only when saved mail properties exist for the item.
            row.Cells.Add(new DataGridViewCheckBoxCell { Value = mailprops != null });
            row.Cells.Add(new DataGridViewImageCell { Value = image, ImageLayout = DataGridViewImageCellLayout.Zoom });
            row.Cells.Add(new DataGridViewTextBoxCell { Value = type });
            // A saved title takes precedence over the mail subject or the attachment's name.
            row.Cells.Add(new DataGridViewTextBoxCell { Value = mailprops != null ? mailprops.Title : title });
            row.Cells.Add(new DataGridViewTextBoxCell { Value = mailprops?.DocNumber ?? string.Empty });
            row.Cells.Add(new DataGridViewImageCell { Value = Properties.Resources.zoom_2, ImageLayout = DataGridViewImageCellLayout.Zoom });
            row.Cells.Add(new DataGridViewComboBoxCell());
            row.Cells.Add(new DataGridViewTextBoxCell());
            row.Cells.Add(new DataGridViewTextBoxCell());
            row.Cells.Add(new DataGridViewComboBoxCell());
            row.Cells.Add(new DataGridViewTextBoxCell());
            this.InvokeControlAction(obj => obj.Rows.Add(row));
            // With a saved document number, revisions load at once, just as if the number had been
            // typed.
            if (!string.IsNullOrEmpty(mailprops?.DocNumber))
                LoadRevisions(row);
        }

        /// <summary>Shows the new revision as a link to the document once it is checked in.</summary>
        public void UpdateItemRow(DataGridViewRow row, WelralinDocumentInfo docInfo)
        {
            // Nothing happens for a null row or document, or for a row that no longer belongs to
            // this grid.
            if (row == null || docInfo == null || !Rows.Contains(row))
                return;
            row.Cells[0].Value = false;
            // The plain cell is replaced by a link cell whose Tag carries the checked-in document.
            row.Cells[ColNewValue] = new DataGridViewLinkCell { Value = docInfo.Rev, Tag = docInfo };
            row.Cells[ColTitle].ReadOnly = row.Cells[ColNumber].ReadOnly = true;
        }

        private void LoadRevisions(DataGridViewRow row)
        {
            var number = row.Cells[ColNumber].Value?.ToString();
            // For an empty number the combo boxes keep whatever they held before.
            if (string.IsNullOrEmpty(number))
                return;
            IList<DocInfoRevision> revisions = new FindDocumentService().GetDocumentRevisions(number);
            var revisionCell = (DataGridViewComboBoxCell)row.Cells[ColRevision];
            revisionCell.Tag = revisions;
            revisionCell.DataSource = revisions.Select(r => r.Rev).ToList();
            // The first revision the service returns is taken as the current one. When there is
            // none, the reasons are not loaded.
            var latest = revisions.FirstOrDefault();
            if (latest == null)
                return;
            revisionCell.Value = latest.Rev;
            // The title is filled only when it is empty, so text the user typed is kept.
            if (string.IsNullOrEmpty(row.Cells[ColTitle].Value?.ToString()))
                row.Cells[ColTitle].Value = latest.Title;
            // Reasons for issue are looked up per class of that revision. A null table gives an
            // empty list, and each row's columns 0 and 1 build one ReasonForIssue.
            var table = new DataAccess().GetReasonForIssueList(latest.Class);
            var reasons = table == null ? new List<ReasonForIssue>()
                : table.Rows.Cast<DataRow>().Select(r => new ReasonForIssue(r[0].ToString(), r[1].ToString())).ToList();
            var reasonCell = (DataGridViewComboBoxCell)row.Cells[ColReason];
            // The Tag keeps the full objects while the combo box shows only descriptions, so a
            // chosen description can be matched back through the Tag.
            reasonCell.Tag = reasons;
            reasonCell.DataSource = reasons.Select(r => r.ReasonDescription).ToList();
        }
    }
}
