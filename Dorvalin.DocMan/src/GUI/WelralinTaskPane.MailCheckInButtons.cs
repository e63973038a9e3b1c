/*
 * Checks an Outlook mail or its attachments into the document store from the task pane, either one
 * item at a time from the mail-mode panel buttons or as a batch from the selected rows of the
 * items grid. Both paths build a WelralinDocumentInfo from the chosen title, class and format and
 * call CheckInMailItemFtp or CheckInAttachmentFtp, depending on whether the button or row Tag
 * holds a MailItem or an Attachment. When a check-in fails, the message to show is read afterwards
 * from the shared _error field. After at least one success, the mail gets the checked-in category
 * and is saved. The file also opens the document info page for a checked-in link and keeps the
 * grid height matched to the pane.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Notifications;
using Microsoft.Office.Interop.Outlook;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using Dorvalin.DocMan.Properties;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.Helpers;

namespace Dorvalin.DocMan.GUI
{
  /// <summary>
  /// Controls for option panel integrated in Outlook item properties.
  /// </summary>
  public partial class WelralinTaskPane : UserControl, IDocManTaskPane
  {
    #region Private Methods

    private void BtnCheckinItemClick(object sender, EventArgs e)
    {
      var btn = (Button)sender;
      // The first three characters of the button name are dropped and the rest is the row suffix,
      // so a button whose suffix is "2" is paired with the controls named txt2, cls2, fmt2 and
      // red2 in the same panel.
      var number = btn.Name.Substring(3);
      var txtTitle = (TextBox)pnlMailMode.Controls["txt" + number];
      var clsClass = (ComboBox)pnlMailMode.Controls["cls" + number];
      var fmtFormat = (ComboBox)pnlMailMode.Controls["fmt" + number];
      var redMarker = (PictureBox)pnlMailMode.Controls["red" + number];
      // Without any loaded document classes nothing can be checked in, so a message naming the
      // configured ribbon (default "Office Automation") is shown before any field is validated.
      if (_docClasses == null || _docClasses.Count == 0)
      {
        var ribbonName = WelralinRegistry.ReadLocalMachine("Configuration", "RibbonName", "Office Automation");
        OfficeDialog.ShowMessage(string.Format(Resources.msgNoDefaultClasses, ribbonName), null,
          MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Information);
        return;
      }
      // Title and class are mandatory while format is optional and becomes an empty string; on a
      // missing field the red marker for that row is shown and kept visible.
      if (string.IsNullOrEmpty(txtTitle.Text) || (clsClass.SelectedItem == null))
      {
        redMarker.Visible = true;
        OfficeDialog.ShowMessage(Resources.msgMissingMandatoryField_Text, null, MessageBoxButton.OK,
          null, null, WelralinDialog.MessageBoxIcon.Exclamation);
        return;
      }
      var documentInfo = new WelralinDocumentInfo
      {
        Class = ((DocClass)clsClass.SelectedItem).Value,
        FormatSize = fmtFormat.SelectedItem != null ? ((DocFormat)fmtFormat.SelectedItem).Value : string.Empty,
        Title = txtTitle.Text,
        Type = "ORIGINAL",
        LuName = "DocTitle"
      };
      // The single-item path always passes false for release, so items checked in from these
      // buttons are never released here.
      var mail = ((OutlookApi)_applicationObject).GetMailItem();
      bool success;
      MailItemProperties mailItemProperties;
      if (btn.Tag is MailItem)
      {
        success = CheckInMailItemFtp(mail, documentInfo, false, out mailItemProperties);
      }
      else
      {
        success = CheckInAttachmentFtp(mail, (Attachment)btn.Tag, documentInfo, false, false, out mailItemProperties);
      }
      if (success)
      {
        ((OutlookApi)_applicationObject).CreateCategory();
        // The category is added only once: an empty category list becomes just the checked-in
        // category, and a list such as "Red" becomes "Red," followed by the checked-in category.
        if (string.IsNullOrEmpty(mail.Categories))
        {
          mail.Categories = Globals.CheckedInCategory;
        }
        else if (!mail.Categories.Contains(Globals.CheckedInCategory))
        {
          mail.Categories = string.Concat(mail.Categories, ",", Globals.CheckedInCategory);
        }
        // A failed save is only logged, so the check-in itself still counts as done and the panel
        // is rebuilt even when the category was not persisted.
        try
        {
          mail.Save();
        }
        catch (System.Exception ex)
        {
          WelralinDebug.Instance.WriteLine(ex.Message);
        }
        // Rebuilding the mail-mode controls refreshes the panel so it reflects the item that was
        // just checked in.
        CreateMailModeControls();
      }
      else
      {
        // A failed check-in that left _error empty ends silently, with no dialog.
        if (!string.IsNullOrEmpty(_error))
        {
          OfficeDialog.ShowMessage(_error, null, MessageBoxButton.OK,
            null, null, WelralinDialog.MessageBoxIcon.Error);
        }
      }
    }

    private static void LnkCheckedLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // The link's Tag carries the MailItemProperties stored when the item was checked in, and its
      // document id properties build the info URL; an empty URL does nothing.
      var mailItemProperties = (MailItemProperties)((System.Windows.Forms.LinkLabel)sender).Tag;
      var uri = UrlConfig.DocumentInfoUrl(mailItemProperties.DocIdProperties());
      WelralinDebug.Instance.WriteLine(string.Format("Hyperlink: {0}", uri));
      if (!string.IsNullOrEmpty(uri))
      {
        try
        {
          ProcessTools.LaunchUrl(uri, "");
        }
        catch (System.Exception ex)
        {
          // A launch failure is treated as a configuration problem: the user sees the
          // invalid-settings message and the full exception is logged as an error.
          OfficeDialog.ShowInfo(Resources.msgInvalidSettings);
          WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
        }
      }
    }

    private void WelralinTaskPaneSizeChanged(object sender, EventArgs e)
    {
      if (_taskPaneControl != null)
      {
        // The grid fills the pane below its own top, less a 24-pixel margin scaled by DPI; with
        // _dpiY 1.5 and a 500-pixel pane the margin is 36, pHeight is 464, and a grid at Y 100
        // gets height 364.
        int heightDpi = (int)(24f * _dpiY);

        var pHeight = _taskPaneControl.Height - heightDpi;
        dgvOutlookItems1.InvokeControlAction(obj => obj.Height = (pHeight - dgvOutlookItems1.Location.Y));
      }
    }

    private void CheckInOutlookItems(bool toRelease)
    {
      bool connectionCheckPassed = true;
      bool objectConnectionCheck = false;
      var countMissingConnections = 0;
      int countUnsupportedFile = 0;
      int countErrorUpdateMeta = 0;

      // This query serves only the early exit when nothing is selected; the loop below re-reads
      // the selection from every row.
      var checkedRows = dgvOutlookItems1.Rows.Cast<DataGridViewRow>().Where(row => (bool)row.Cells["colSelect"].Value);

      if (!checkedRows.Any())
      {
        OfficeDialog.ShowMessage(Resources.msgNoItemsSelected);
        return;
      }
      // The grid's Tag holds the mail the rows belong to; without it the method returns with no
      // message.
      var mail = dgvOutlookItems1.Tag as MailItem;

      if (mail == null)
        return;

      var countSucceeded = 0;
      var itemsProcessed = 0;
      var missingMandatoryField = false;

      var notification = new Notification(Resources.msgOfficeAutomationSuite_Text, Resources.titleCheckinMail);
      notification.Show();
      // The key is each new WelralinDocumentInfo instance, so two rows with equal values still give
      // two entries, and the processing order follows the grid order.
      var documentsList = new Dictionary<WelralinDocumentInfo, DataGridViewRow>();
      foreach (DataGridViewRow row in dgvOutlookItems1.Rows)
      {
        // Rows whose number cell already holds MailItemProperties were checked in before and are
        // skipped even when selected.
        if ((bool)((DataGridViewCheckBoxCell)row.Cells["colSelect"]).Value && !(row.Cells["colNumber"].Tag is MailItemProperties))
        {
          var docClassFormat = row.Cells["colClassFormat"].Value as DocClassFormat;
          var title = row.Cells["colTitle"].Value as string;
          // A missing title or class only sets a flag so that the whole selection is scanned
          // before the batch is rejected.
          if (string.IsNullOrEmpty(title) || (docClassFormat == null) || string.IsNullOrEmpty(docClassFormat.DocClass.Value))
          {
            missingMandatoryField = true;
          }
          else
          {
            var documentInfo = new WelralinDocumentInfo
            {
              Type = "ORIGINAL",
              LuName = "DocTitle",
              Title = title,
              Class = docClassFormat.DocClass.Value,
              FormatSize = docClassFormat.DocFormat != null ? docClassFormat.DocFormat.Value : string.Empty,
              PostTypeDb = "IN"
            };
            var dataGridViewConnectionrow = row.Cells["colConnections"] as DataGridViewTextBoxButtonCell;
            if (dataGridViewConnectionrow != null)
            {
              if (dataGridViewConnectionrow.ObjectsList != null)
                foreach (var obj in dataGridViewConnectionrow.ObjectsList)
                {
                  // Connections from the connections column and the quick-connections column are
                  // merged, and a pair with the same object name and key is kept once, the first
                  // one seen.
                  if (!documentInfo.ObjectConnections.Any(c => (c.ObjectNameValue == obj.ObjectNameValue) && (c.ObjectKeyValue == obj.ObjectKeyValue)))
                    documentInfo.ObjectConnections.Add(obj);
                }
            }
            var dataGridViewQuickConnectionrow = row.Cells["colQuickConnections"] as DataGridViewTextBoxButtonCell;
            if (dataGridViewQuickConnectionrow != null)
            {
              if (dataGridViewQuickConnectionrow.ObjectsList != null)
                foreach (var obj in dataGridViewQuickConnectionrow.ObjectsList)
                {
                  if (!documentInfo.ObjectConnections.Any(c => (c.ObjectNameValue == obj.ObjectNameValue) && (c.ObjectKeyValue == obj.ObjectKeyValue)))
                    documentInfo.ObjectConnections.Add(obj);
                }

            }

            documentsList.Add(documentInfo, row);
          }
        }
      }
      // One incomplete row aborts the whole batch before anything is checked in, and the
      // notification completes with all counters still zero.
      if (missingMandatoryField)
      {
        OfficeDialog.ShowMessage(Resources.errorOutlookCheckinMissingValues);
        notification.SetCompleted(NotificationProgressState.Warning,
          string.Format(Resources.msgTotalItemsProcessed_Text, itemsProcessed, countSucceeded,
            countMissingConnections, countUnsupportedFile, countErrorUpdateMeta));
        notification.StatusMessage = Resources.CheckInCompleted;
        notification.Timeout = 1000;
        return;
      }
      using (new WelralinSwitchCursor<WelralinTaskPane>(this))
      {
        DataAccess dataAccessManager = new DataAccess();
        using (new WelralinSwitchGlobalCursor(false))
        {
          foreach (var item in documentsList)
          {
            var documentInfo = item.Key;
            var row = item.Value;
            // The connection flags are reset per row so one row's result never carries over to the
            // next.
            connectionCheckPassed = true;
            objectConnectionCheck = false;
            notification.Message = string.Format(Resources.msgProcessing_Text, ++itemsProcessed,
              documentsList.Count);
            // Only a release with no object connections asks whether the class needs them. If the
            // class requires one and the business rule applies, the row is blocked as a missing
            // connection. If ObjectConnectionRequired returns false, the row is also skipped, but
            // it is later counted as an extension or metadata failure instead.
            if (toRelease && documentInfo.ObjectConnections.Count == 0)
            {
              bool useBizRule = true;
              connectionCheckPassed = dataAccessManager.ObjectConnectionRequired(documentInfo.Class, ref useBizRule);
              if (connectionCheckPassed)
              {
                objectConnectionCheck = false;
                if (useBizRule)
                {
                  objectConnectionCheck = true;
                  connectionCheckPassed = false;
                }
              }
            }
            // A row that is skipped, or whose Tag is neither a MailItem nor an Attachment, keeps
            // success false and is reported as failed.
            var success = false;
            MailItemProperties mailItemProperties = null;
            if (connectionCheckPassed)
            {
              if (row.Tag is MailItem)
              {
                success = CheckInMailItemFtp(mail, documentInfo, toRelease, out mailItemProperties);
              }
              else if (row.Tag is Attachment)
              {
                success = CheckInAttachmentFtp(mail, (Attachment)row.Tag, documentInfo, true, toRelease,
                  out mailItemProperties);
              }
            }
            if (success)
            {
              countSucceeded++;
              dgvOutlookItems1.UpdateItemRow(row, mailItemProperties);
            }
            else
            {
              // Failures are sorted into one counter each: a missing connection first, then, for
              // attachments, an unsupported file extension, and otherwise a metadata error that
              // shows the text from _error.
              string errorMsg = _error;
              if (row.Tag is Attachment)
              {
                var attachment = (Attachment)row.Tag;
                if (objectConnectionCheck)
                {
                  countMissingConnections++;
                  errorMsg = Resources.msgMissingObjectConnection;
                }
                else if (dataAccessManager.IsValidExtension(Path.GetExtension(attachment.FileName)) == false)
                {
                  countUnsupportedFile++;
                  errorMsg = Resources.msgUnsupportedFileExtention;
                }
                else
                {
                  countErrorUpdateMeta++;
                }
              }
              else if (objectConnectionCheck)
              {
                countMissingConnections++;
                errorMsg = Resources.msgMissingObjectConnection;
              }
              else
              {
                countErrorUpdateMeta++;
              }

              dgvOutlookItems1.UpdateItemRowFailed(row, errorMsg);
            }
            // Progress is the share of rows handled so far, for example 3 of 4 rows gives 75.
            notification.ProgressInfo.Progress =
              (int)((float)(itemsProcessed) / (float)documentsList.Count * (float)100);
          }
          if (countSucceeded > 0)
          {

            ((OutlookApi)_applicationObject).CreateCategory();
            // The category is set only when the mail has an EntryID, but saving is still
            // attempted, with failures only logged.
            if (mail.EntryID != null)
            {
              if (string.IsNullOrEmpty(mail.Categories))
              {
                mail.Categories = Globals.CheckedInCategory;
              }
              else if (!mail.Categories.Contains(Globals.CheckedInCategory))
              {
                mail.Categories = string.Concat(mail.Categories, ",", Globals.CheckedInCategory);
              }
            }
            try
            {
              mail.Save();
            }
            catch (System.Exception ex)
            {
              WelralinDebug.Instance.WriteLine(ex.Message);
            }
          }
        }
      }
      // Partial failure keeps the notification for 8 seconds with the per-reason counts; in silent
      // mode the same summary is also shown in a dialog. Full success shows the success count for
      // 3 seconds.
      if (countSucceeded < documentsList.Count)
      {
        notification.Message = string.Format(Resources.msgTotalItemsProcessed_Text,
          itemsProcessed,
          countSucceeded,
          countMissingConnections,
          countUnsupportedFile,
          countErrorUpdateMeta
            );
        notification.SetCompleted(NotificationProgressState.OK,
          Resources.msgCheckInCompletedWithErrors);
        notification.Timeout = 8000;
        if (Globals.AGlobal._gConnection.SilentMode)
          OfficeDialog.ShowMessage(Resources.msgCheckInCompletedWithErrors +
                                   "\n\n" +
                                   string.Format(Resources.msgTotalItemsProcessed_Text,
                                     itemsProcessed,
                                     countSucceeded,
                                     countMissingConnections,
                                     countUnsupportedFile,
                                     countErrorUpdateMeta
                                       ));
      }
      else
      {
        notification.Message = string.Format(Resources.msgSuccessTotalItemProcessed, countSucceeded);
        notification.SetCompleted(NotificationProgressState.Succeeded,
          Resources.CheckInCompleted);
        notification.Timeout = 3000;
      }
      // Progress is set to 100 at the end so the bar is full whatever the last computed value was.
      notification.ProgressInfo.Progress = 100;
    }

    #endregion
  }
}
