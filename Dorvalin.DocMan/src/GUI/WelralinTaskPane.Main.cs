/*
 * Keeps one context per document in the task pane, switches the pane between its modes, and routes
 * button clicks to the right check-in. SaveContext copies the pane's inputs into the current
 * context, and RefreshContext puts them back. LoadContext reads the archive state once per
 * context, then marks it initialized so later calls do nothing. SetVisible applies the mode's
 * layout through ShowMode before showing the pane. The _loading flag is raised while the code
 * itself sets controls, so the change handlers ignore those changes and do not mark the pane
 * dirty.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using JaltaRix;
using Dorvalin.DocMan.Properties;

namespace Dorvalin.DocMan.GUI
{
    /// <summary>
    /// The pane's contexts (one per document), its visibility and the handlers its controls are wired to.
    /// </summary>
    public partial class WelralinTaskPane
    {
        private void OnTaskPaneVisibleChanged()
        {
            TaskPaneVisibleChanged?.Invoke(this, EventArgs.Empty);
        }

        private DocManTaskPaneContext AddNewContext(string id)
        {
            // Each new context is appended to _contextList and returned, so the caller can make it
            // the current one.
            var context = new DocManTaskPaneContext { DocumentId = id };
            _contextList.Add(context);
            return context;
        }

        /// <summary>Keeps what the user typed in the pane in the current document's context.</summary>
        private void SaveContext()
        {
            // Without a current context nothing is saved.
            if (_thisContext == null)
                return;
            _thisContext.Visible = _visible;
            _thisContext.TxtTitleText = txtTitle.Text;
            _thisContext.DtLetterDate = dtLetterDate.Value;
            _thisContext.SenderReceiver = txtSenderReceiver.Text;
            // A selection that is not a DocClassFormat is stored as null.
            _thisContext.ClassFormatSelected = cboClassFormat.SelectedItem as DocClassFormat;
        }

        /// <summary>Puts the values kept in the current context back into the pane.</summary>
        private void RefreshContext()
        {
            // Expects _thisContext to be set; unlike SaveContext it has no null check.
            txtTitle.Text = _thisContext.TxtTitleText;
            // The date is clamped because a DateTimePicker throws on a value above MaxDate. A
            // stored date past MaxDate is shown as MaxDate.
            dtLetterDate.Value = _thisContext.DtLetterDate > dtLetterDate.MaxDate ? dtLetterDate.MaxDate : _thisContext.DtLetterDate;
            txtSenderReceiver.Text = _thisContext.SenderReceiver;
        }

        /// <summary>Reads the document's archive keys and its state in the archive into the current context.</summary>
        private void LoadContext(string fileName)
        {
            // Once a context is initialized, later calls return here and reuse what was loaded.
            if (_thisContext == null || _thisContext.Initialized)
                return;
            // _loading is set while controls are filled programmatically, and the finally block
            // clears it even when loading throws.
            _loading = true;
            try
            {
                LoadCoreProperties();
                LoadExtendedProperties();
                // When no title is stored, the file name without its extension is used and also
                // kept in _oldTitle: "C:\docs\Offer.docx" gives "Offer".
                if (string.IsNullOrEmpty(_thisContext.TxtTitleText))
                    _thisContext.TxtTitleText = _oldTitle = System.IO.Path.GetFileNameWithoutExtension(fileName ?? string.Empty);
                RefreshContext();
                lblDocTitle.Text = _thisContext.TxtTitleText;
                linkNumberValue.Text = _thisContext.DocNumber;
                lblClassValue.Text = _thisContext.DocClass.Description;
                lblFormatValue.Text = _thisContext.DocFormat.Description;
                lblStateValue.Text = _thisContext.DocState;
                lblRevisionValue.Text = _thisContext.DocRevision;
                lblCheckoutValue.Text = _thisContext.UserCheckedOut;
                _thisContext.Initialized = true;
            }
            finally
            {
                _loading = false;
            }
        }

        private void Translate()
        {
            lblTitle.Text = Resources.lblTitle_Label;
            lblClassFormat.Text = Resources.lblClassFormat_Text;
            lblFormat.Text = Resources.lblFormat_Label;
            lblConnections.Text = Resources.lblObjectConnections_Label;
            grpArchive.Text = Resources.grpArchive_Text;
            grpDocId.Text = Resources.grpDocID_Text;
            grpLocal.Text = Resources.grpLocal_Text;
            grpState.Text = Resources.grpState_Text;
            grpLetterInfo.Text = Resources.grpSenderReceiver_Text;
            btnCancel.Text = Resources.btnCancel_Label;
            btnUserDefinedAttributes.Text = Resources.btnUserDefinedAttributes_Label;
            SetToolTips();
        }

        public void SetVisible() => SetVisible(true);

        public void SetVisible(bool visible) => SetVisible(visible, false);

        /// <summary>Shows or hides the pane; with refresh, the document's context is read again first.</summary>
        public void SetVisible(bool visible, bool refresh)
        {
            // A call made while another is still running returns at once, and the finally block
            // always clears the guard.
            if (_executingSetVisible)
                return;
            _executingSetVisible = true;
            try
            {
                if (visible)
                {
                    // Hiding the pane skips both the context reset and the mode layout.
                    if (refresh)
                        ResetContext();
                    ShowMode();
                }
                Visible = visible;
            }
            finally
            {
                _executingSetVisible = false;
            }
        }

        public void SetVisible(bool visible, TaskPaneMode mode)
        {
            // The mode is set before showing, so ShowMode lays out that mode.
            Mode = mode;
            SetVisible(visible, false);
        }

        /// <summary>Shows the panel of the current mode: the mails, the new revisions of the mails, a document's check-in or its properties.</summary>
        private void ShowMode()
        {
            // Mail shows the mail and edit panels with dgvOutlookItems1. MailCheckInNewRevision
            // shows the same panels with dgvCheckinNewRevs. DocumentProperties shows only the view
            // panel. CheckInNew shows only the edit panel.
            pnlMailMode.Visible = Mode == TaskPaneMode.Mail || Mode == TaskPaneMode.MailCheckInNewRevision;
            pnlEditMode.Visible = Mode != TaskPaneMode.DocumentProperties;
            pnlViewMode.Visible = Mode == TaskPaneMode.DocumentProperties;
            dgvOutlookItems1.Visible = Mode == TaskPaneMode.Mail;
            dgvCheckinNewRevs.Visible = Mode == TaskPaneMode.MailCheckInNewRevision;
            if (Mode == TaskPaneMode.Mail || Mode == TaskPaneMode.CheckInNew)
            {
                LoadClassAndFormat();
                // The pane's picker offers the classes (cboFormat their formats), the grid's rows the classes and formats.
                _loading = true;
                cboClassFormat.DisplayMember = DocClassFormat.TitleDescription;
                cboClassFormat.DataSource = _docClasses.Select(c => new DocClassFormat(c, null)).ToList();
                cboClassFormat.SelectedIndex = -1;
                _loading = false;
                if (Mode == TaskPaneMode.Mail)
                {
                    dgvOutlookItems1.SetData(_docClasses, _docFormats);
                    CreateMailModeControls();
                }
            }
            else if (Mode == TaskPaneMode.MailCheckInNewRevision)
                CreateMailCheckInNewRevisionModeControls();
            else
            {
                LoadLocalOnlySymbol();
                LoadArchiveSymbol();
            }
        }

        private void BtnCheckinCloseClick(object sender, EventArgs e) => CheckIn(toContinue: false, toRelease: false);

        private void BtnCheckinContinueClick(object sender, EventArgs e) => CheckIn(toContinue: true, toRelease: false);

        private void BtnCheckinReleaseClick(object sender, EventArgs e) => CheckIn(toContinue: false, toRelease: true);

        private void CheckIn(bool toContinue, bool toRelease)
        {
            // The mode picks the check-in path; toContinue is used only by the document check-in.
            if (Mode == TaskPaneMode.Mail)
                CheckInOutlookItems(toRelease);
            else if (Mode == TaskPaneMode.MailCheckInNewRevision)
                CheckInNewRevision(toRelease);
            else
                CheckInDocument(toContinue, toRelease);
        }

        private void BtnCancelClick(object sender, EventArgs e) => SetVisible(false);

        private void BtnUserDefinedAttributesClick(object sender, EventArgs e)
        {
            using (DataTable udaDataTable = _applicationObject.GetTechnicalCharacteristics())
            {
                // The characteristics are filled only when the table has rows, and the using block
                // disposes the table afterwards.
                if (udaDataTable != null && udaDataTable.Rows.Count > 0)
                    _applicationObject.FillCharacteristics(udaDataTable);
            }
        }

        private void CboClassFormatSelectedValueChanged(object sender, EventArgs e)
        {
            if (_loading)
                return;
            var classFormat = cboClassFormat.SelectedItem as DocClassFormat;
            _dirty = true;
            // The format list is narrowed to the chosen class; with no class chosen it is cleared.
            cboFormat.DataSource = classFormat == null ? null : _docFormats.Where(f => f.DocClass == classFormat.DocClass.Value).ToList();
            DocumentClassFormatChanged(classFormat);
            if (Mode == TaskPaneMode.Mail)
                UpdateOutlookClassFormat(classFormat);
        }

        private void CboFormatSelectedIndexChanged(object sender, EventArgs e)
        {
            // The chosen format is stored on the selected class entry, so a single DocClassFormat
            // carries both choices.
            if (!_loading && cboClassFormat.SelectedItem is DocClassFormat classFormat)
                classFormat.DocFormat = cboFormat.SelectedItem as DocFormat;
        }

        private void CboClassSelectedIndexChanged(object sender, EventArgs e)
        {
            _dirty = true;
        }

        private void LinkNumberLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var url = UrlConfig.DocumentInfoUrl(_applicationObject.Properties(), false);
            // With an empty URL nothing is opened.
            if (!string.IsNullOrEmpty(url))
                System.Diagnostics.Process.Start(url);
        }

        private void TxtObjectConnectionClick(object sender, EventArgs e)
        {
            // The search dialog opens with the current connections. A cancelled or empty result
            // leaves the list unchanged.
            var result = WelveVia.UI.SearchDialog.ShowDialog(null, false, true, _thisContext.ObjectsList);
            if (result == null || !result.HasResults)
                return;
            _thisContext.ObjectsList = result.SelectedConnectionObjectsResult.ToList();
            SetConnectionsNumber();
        }
    }
}
