/*
 * Turns the Outlook mails in the dialog's "mails" parameter into grid rows and hands the checked
 * ones to the check-in script. OnUIReady fills the rows, each tagged with its MailObject, and only
 * then wires the grid events. Selecting a row copies its title into the dialog's text boxes.
 * SaveCurrentRowState writes the row's edits and the dialog's class, format and project back into
 * that tag. AddToCommonParams publishes the checked rows not yet checked in, and UpdateRowsState
 * locks them afterwards, so a later check-in skips them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Properties;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    /// <summary>
    /// The mails handed in as the dynamic parameter "mails" and their attachments, one row each,
    /// to be checked in: a check box, the title (kept in step with the dialog's title text box),
    /// the connected objects and the state. The current row's choices are saved into its
    /// MailObject, which the check-in script gets as CommonParams["mails"].
    /// </summary>
    public class EmailList : DataGridView, IGeneratedControl
    {
        public EmailList()
        {
            // Rows come only from OnUIReady. The fill mode splits the width by the FillWeight
            // values below, 10:50:25:15, so the title takes about half.
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            Size = new System.Drawing.Size(496, 150);
            Columns.Add(new DataGridViewCheckBoxColumn { Name = "Check", HeaderText = string.Empty, FillWeight = 10 });
            Columns.Add(new DataGridViewTextBoxColumn { Name = "Title", HeaderText = Resources.hdrTitle, FillWeight = 50 });
            // Being read-only, the picker column's text cannot be typed over; its cells open the
            // connection window on click instead.
            Columns.Add(new DataGridViewTextBoxButtonColumn { Name = "ConObjects", HeaderText = Resources.hdrConObject, ReadOnly = true, FillWeight = 25 });
            Columns.Add(new DataGridViewTextBoxColumn { Name = "State", HeaderText = Resources.hdrState, ReadOnly = true, FillWeight = 15 });
        }

        public bool UIReady { get; private set; }
        public DynamicMapping DynamicMapping { get; private set; }
        public GeneratedUI GeneratedUI { get; private set; }

        public void OnUIReady(DynamicMapping dynamicMapping, GeneratedUI ui)
        {
            DynamicMapping = dynamicMapping;
            GeneratedUI = ui;

            // IDs run on across mails and attachments in row order: two mails with one attachment
            // each give 0, 1 (attachment), 2 and 3 (attachment).
            int id = 0;
            // Anything other than a sequence of MailItem leaves the grid empty.
            if (ui.DynamicParameters.TryGetValue("mails", out object mails) && mails is IEnumerable<MailItem> mailItems)
            {
                foreach (MailItem mail in mailItems)
                {
                    var mailObject = new MailObject { ID = id++, Title = mail.Subject, Content = mail, IsChecked = true, IsVisibleFromList = true };
                    AddRow(mailObject);
                    foreach (Attachment attachment in mail.Attachments)
                    {
                        // Only the mail row is set checked here. Each attachment gets its own row
                        // and is also kept under its mail's Attachments.
                        var attachmentObject = new MailObject { ID = id++, Title = attachment.FileName, Content = attachment, IsVisibleFromList = true };
                        mailObject.Attachments.Add(attachmentObject);
                        AddRow(attachmentObject);
                    }
                }
            }

            // The handlers are attached after the rows are filled, so filling the grid raises no
            // OnChange.
            CellValueChanged += (sender, args) => OnChange?.Invoke(DynamicMapping);
            // Committing at once makes a check box click raise CellValueChanged immediately, not
            // only when the cell is left.
            CurrentCellDirtyStateChanged += (sender, args) => CommitEdit(DataGridViewDataErrorContexts.Commit);
            SelectionChanged += (sender, args) => ShowCurrentTitle();
            UIReady = true;
        }

        private void AddRow(MailObject mailObject)
        {
            // Values follow the column order, with the connected objects and state starting empty.
            // Every other member casts this tag back to MailObject.
            int index = Rows.Add(mailObject.IsChecked, mailObject.Title, string.Empty, string.Empty);
            Rows[index].Tag = mailObject;
        }

        /// <summary>
        /// The dialog's title text boxes show the current row's title, without echoing it back.
        /// </summary>
        private void ShowCurrentTitle()
        {
            if (CurrentRow == null)
            {
                return;
            }

            foreach (var textBox in GeneratedControlHelper.ControlsOf<TextBoxControl>(GeneratedUI))
            {
                textBox.SetValue(Convert.ToString(CurrentRow.Cells["Title"].Value));
            }
        }

        /// <summary>
        /// Sets a column of the current row, for example "title".
        /// </summary>
        public void SetValue(string propertyName, string value)
        {
            // Does nothing when there is no current row or the column name is unknown.
            if (CurrentRow != null && Columns.Contains(propertyName))
            {
                CurrentRow.Cells[propertyName].Value = value;
            }
        }

        /// <summary>
        /// Saves the current row's title, check box and connected objects, and the class, format
        /// and project chosen in the dialog, into the row's MailObject.
        /// </summary>
        public void SaveCurrentRowState()
        {
            var mailObject = CurrentRow?.Tag as MailObject;
            if (mailObject == null)
            {
                return;
            }

            mailObject.Title = Convert.ToString(CurrentRow.Cells["Title"].Value);
            mailObject.IsChecked = Convert.ToBoolean(CurrentRow.Cells["Check"].Value);
            // The button cell holds the links picked in its window; this is null when none was
            // ever chosen.
            mailObject.ConnectedObjects = ((DataGridViewTextBoxButtonCell)CurrentRow.Cells["ConObjects"]).ObjectsList;
            var classControl = GeneratedControlHelper.ControlsOf<DocumentClassFormatControl>(GeneratedUI).FirstOrDefault();
            var formatControl = GeneratedControlHelper.ControlsOf<DocumentFormatControl>(GeneratedUI).FirstOrDefault();
            mailObject.DocClass = Convert.ToString(classControl?.GetValue());
            // Only the first chosen format is kept. DocFormat is null when the dialog has no
            // format control, and DocClass becomes an empty string without a class control.
            mailObject.DocFormat = ((string[])formatControl?.GetValue())?.FirstOrDefault();
            // project_value is the parameter PtLov writes on each selection.
            mailObject.Project = GeneratedUI.DynamicParameters.TryGetValue("project_value", out object project) ? Convert.ToString(project) : null;
        }

        public void AddToCommonParams()
        {
            // Overwrites the shared static entry, so the script sees only the list from the latest
            // call.
            CompilerContext.CompilerBase.CommonParams["mails"] = GetValue();
        }

        /// <summary>
        /// After a check-in the checked rows are marked checked in and locked.
        /// </summary>
        public void UpdateRowsState()
        {
            foreach (DataGridViewRow row in Rows)
            {
                var mailObject = (MailObject)row.Tag;
                // Goes by the saved IsChecked, not the check box, so a row's state has to be saved
                // before this runs. Rows already disabled are skipped, and the "checkedin" tag
                // makes the picker cell ignore clicks.
                if (mailObject.IsChecked && !mailObject.IsDisabled)
                {
                    mailObject.IsDisabled = true;
                    row.Cells["State"].Tag = "checkedin";
                    row.Cells["State"].Value = Resources.strCheckedInBy.Trim();
                    row.ReadOnly = true;
                }
            }
        }

        private IEnumerable<DataGridViewRow> CheckedRows()
        {
            // A check box cell with no value converts to false and counts as unchecked.
            return Rows.Cast<DataGridViewRow>().Where(r => Convert.ToBoolean(r.Cells["Check"].Value) && !((MailObject)r.Tag).IsDisabled);
        }

        public object GetValue()
        {
            return CheckedRows().Select(r => (MailObject)r.Tag).ToList();
        }

        /// <summary>
        /// "selecteditem": the current row's MailObject; "isAllTitlesFilled": whether every checked
        /// row has a title.
        /// </summary>
        public object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "selecteditem":
                    return CurrentRow?.Tag;
                case "isAllTitlesFilled":
                    // True when no row is checked, since All holds on an empty sequence.
                    return CheckedRows().All(r => !string.IsNullOrWhiteSpace(Convert.ToString(r.Cells["Title"].Value)));
                default:
                    return GetValue();
            }
        }

        public IValidator Validator
        {
            get { return new BasicStringValidator(); }
        }

        public bool ValidateControl(DynamicMapping dynamicMapping, string callingControl)
        {
            return ValidationHelper.ValidateControl(this, callingControl);
        }

        /// <summary>
        /// The grid keeps no state, so GetState gives null and RestoreState does nothing.
        /// </summary>
        public bool SupportsStateOperations
        {
            get { return false; }
        }

        public IGeneratedControlState GetState()
        {
            return null;
        }

        public void RestoreState(IGeneratedControlState state)
        {
        }

        /// <summary>
        /// Raised with this grid's mapping on every cell value change after OnUIReady.
        /// </summary>
        public event Action<DynamicMapping> OnChange;
    }
}
