/*
 * Handles the document-management task pane's check-in of the open Office document and keeps its
 * class, format and quick-connection fields in step. CheckInDocument validates the pane's fields
 * and gathers object connections from the context and the six quick-connection buttons. It then
 * copies the saved file to a temporary path and creates and checks in the document through
 * DataAccess, reporting progress on the shared check-in notification. After that it either reopens
 * a freshly checked-out copy, offers the document's info page, or deletes the local files. The
 * loaders fill the shared _thisContext and the cached class and format lists, and
 * DocumentClassFormatChanged rebuilds the quick-connection rows whenever the chosen class and
 * format change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Data;
using System.Windows;
using System.Windows.Forms;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.Helpers;
using JaltaRix.GUI;
using WelveVia.Library.Entities;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using Welralin.Fnd.DataAccess;
using TextButton = JaltaRix.GUI.TextButton;
using MessageBoxIcon = WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon;
using Dorvalin.DocMan.Properties;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;
using WelralinFndWPF.Notifications;
using static WelralinFndWPF.Controls.WelralinDialog;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;
using DataAccess = JaltaRix.DataAccess;


namespace Dorvalin.DocMan.GUI
{
    /// <summary>
    /// Custom Task Panel for the document management system
    /// </summary>
    public partial class WelralinTaskPane : UserControl, IDocManTaskPane
    {
        /// <summary>
        /// toContinue chooses the check-out-again path and takes precedence over toRelease for the
        /// progress message. The server state, however, depends only on toRelease: RELEASE when
        /// set, PRELIMINARY otherwise. Each validation failure shows a message and returns before
        /// any file is touched.
        /// </summary>
        private void CheckInDocument(
            bool toContinue,
            bool toRelease)
        {
            // inneholder feltene satt i taskpane.
            if (_docClasses == null || _docClasses.Count == 0)
            {
                // The configured ribbon name, falling back to "Office Automation", is put into the
                // message so the user knows which add-in has no classes.
                String friendlyName = Welralin.Fnd.Library.WelralinRegistry.ReadLocalMachine("Configuration", "RibbonName", "Office Automation");
                OfficeDialog.ShowMessage(string.Format(Resources.msgNoDefaultClasses, friendlyName));
                return;
            }

            // The title is treated as missing when it still equals _oldTitle while drawn in a
            // colour other than black, or when it is empty.
            if ((txtTitle.Text == _oldTitle && txtTitle.ForeColor != Color.Black) || String.IsNullOrEmpty(txtTitle.Text))
            {
                pbExclamation.Visible = true;
                OfficeDialog.ShowMessage(Resources.msgMissingMandatoryField_Text);
                return;
            }

            DocClassFormat docClassFormat = cboClassFormat.SelectedItem as DocClassFormat;

            if (docClassFormat == null)
            {
                pbExclamationClass.Visible = true;
                OfficeDialog.ShowMessage(Resources.msgMissingMandatoryField_Text);
                return;
            }

            string dummy1, dummy2, dummy3, dummy4, dummy5;
            // A title that GetDocIDFromFileName manages to parse as a document ID file name is
            // rejected. The five parsed parts are discarded.
            if (BaseFunctions.GetDocIDFromFileName(txtTitle.Text, out dummy1, out dummy2, out dummy3, out dummy4, out dummy5))
            {
                OfficeDialog.ShowMessage(Resources.msgTitleIncorrectFormat);
                return;
            }

            // The new document always gets type ORIGINAL and the DocTitle LU name. A class format
            // without a DocFormat gives an empty FormatSize.
            WelralinDocumentInfo aDocCreateInfo = new WelralinDocumentInfo
            {
                Class = docClassFormat.DocClass.Value,
                FormatSize = docClassFormat.DocFormat == null ? string.Empty : docClassFormat.DocFormat.Value,
                Title = txtTitle.Text,
                Type = "ORIGINAL",
                LuName = "DocTitle"
            };

            // Context objects are added only if no connection with the same name and key pair is
            // already present, so duplicates in ObjectsList are dropped.
            if (_thisContext.ObjectsList != null)
                foreach (var obj in _thisContext.ObjectsList.Where(obj => !aDocCreateInfo.ObjectConnections.Any(c => c.ObjectNameValue == obj.ObjectNameValue && c.ObjectKeyValue == obj.ObjectKeyValue)))
                    aDocCreateInfo.ObjectConnections.Add(obj);

            // j runs from 1 to 6 to match the control names txtFastConnection1 to
            // txtFastConnection6. Buttons whose Tag has no key, or whose object is already
            // connected, are skipped.
            for (int j = 1; j < 7; j++)
            {
                var aTextButton = (TextButton)pnlEditMode.Controls["txtFastConnection" + j];
                var aObj = aTextButton.Tag as ConnectedObject;
                if (!string.IsNullOrEmpty(aObj?.ObjectKeyValue)
                    && !aDocCreateInfo.ObjectConnections.Any(
                        c => c.ObjectNameValue == aObj.ObjectNameValue && c.ObjectKeyValue == aObj.ObjectKeyValue))
                {
                    aDocCreateInfo.ObjectConnections.Add(aObj);
                }
            }
            // GetTempFileName creates an empty file. It is deleted below, and only its name is
            // reused, with the original's extension, for the copy that gets uploaded.
            var file = System.IO.Path.GetTempFileName();
            var urlDoc = _applicationObject.CurrentDocument();

            // Attempt to save the document if possible, no need to update properties with propose (0) since that does not help us now
            _applicationObject.EnsureSaved(urlDoc, true);
            System.IO.File.Delete(file); // Delete this temporary file
            // The API's recorded original file name is preferred. Only when it is empty is the
            // current document's URL converted to a local path.
            string originalFilename = Globals.Instance.ApplicationApi.OriginalFileName;
            if (string.IsNullOrEmpty(originalFilename))
            {
                originalFilename = WelralinRegistry.UriToLocalFilePath(_applicationObject.FileName(urlDoc));
            }
            if (!File.Exists(originalFilename))
            {
                OfficeDialog.ShowMessage(string.Format(Resources.msgUrlDidNotResolve, originalFilename));
                return;
            }

            // For example, a temp name ending in .tmp and an original ending in .docx give a copy
            // with the same base name ending in .docx, made from the original file.
            file = Path.ChangeExtension(file, Path.GetExtension(originalFilename));
            System.IO.File.Copy(originalFilename, file);
            // The leading dot is dropped; an original without extension gives an empty FileExt.
            aDocCreateInfo.FileExt = Path.GetExtension(file).TrimStart('.').ToUpper();
            // LocalFileName and LocalPath point at the temporary copy. OriginalFileName keeps only
            // the name part of the user's file.
            aDocCreateInfo.LocalFileName = Path.GetFileName(file);
            aDocCreateInfo.OriginalFileName = Path.GetFileName(originalFilename);
            aDocCreateInfo.LocalPath = Path.GetDirectoryName(file);

            #region document created and being checked in
            // The notification is shared through Globals, so it is reset before this check-in
            // writes its own subheading and message.
            Globals.Instance.CheckinNotification.Reset();
            Globals.Instance.CheckinNotification.Subheading = Resources.CreatingDocumentTitle;

            var showUrlInfo = false;
            // _error starts as the failure text. If an exception escapes before the create
            // succeeds, the finally block still shows the failed state, and the exception then
            // propagates.
            _error = Resources.msgFailed_Text;
            try
            {
                // display the checkin notification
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

                // -1: infinite so it wont be pushed away from saving doc info
                Globals.Instance.CheckinNotification.Show(-1);
                // Sender and letter date are sent only when the sender field is known to be
                // installed. A null flag counts as not installed.
                if (_isSenderFieldInstalled != null && _isSenderFieldInstalled.Value)
                {
                    // The sender is left unset while the box still shows its default resource
                    // text. Any other text is escaped through EscapeCorrespondentValue first.
                    if (txtSenderReceiver.Text != Resources.txtSenderReceiver_Text) //Should be from address book or "Ukjent"
                        aDocCreateInfo.Sender = Globals.EscapeCorrespondentValue(txtSenderReceiver.Text);
                    aDocCreateInfo.SetLetterDate(dtLetterDate.Value);
                }


                var access = new DataAccess();
                string aState = toRelease ? "RELEASE" : "PRELIMINARY";
                // showUrlInfo is passed by reference and may be set by the call even when it
                // reports success.
                if (access.CreateAndCheckInDocument(aDocCreateInfo, aState, string.Empty, ref showUrlInfo))
                {
                    #region created and or checkedin
                    _error = string.Empty;
                    if (showUrlInfo) return; // Something went wrong, we may no longer continue without restarting

                    // The info URL is built from the created document's ID properties, so it has
                    // to come after CreateAndCheckInDocument has filled them in.
                    var docUrl = UrlConfig.GetDocumentUrl("info", UrlConfig.DocIdProperties(aDocCreateInfo));

                    // The go-to-info prompt appears only for a plain check-in with a non-empty
                    // URL. Neither the continue path nor the release path asks.
                    if (!string.IsNullOrEmpty(docUrl) && !toContinue && !toRelease)
                    {
                        try
                        {
                            // no need to show the info page if Release has been chosen since it will show after the release operation has been done

                            if (OfficeDialog.ShowMessage(string.Format(Resources.questionGoToIFS_Text, aDocCreateInfo.No), null,
                                MessageBoxButton.YesNo, null, null, MessageBoxIcon.Question) == MessageBoxResult.Yes)
                            {
                                // The URL group decides how the page opens. Two groups use
                                // rundll32 with dfshim's ShOpenVerbApplication, one uses
                                // ProcessTools.LaunchUrl with a browser, and any other value uses
                                // an 800 by 600 PageRunner window owned by the Office window.
                                var urlGroup = Globals.ReadUrlGroup();
                                if (urlGroup == "IFS_C" || urlGroup == "IFS_EE")
                                {
                                    Process.Start("rundll32.exe", @"dfshim.dll,ShOpenVerbApplication " + docUrl);
                                }
                                else if (urlGroup == "IFS_AURENA")
                                {
                                    ProcessTools.LaunchUrl(docUrl, "chrome");
                                }
                                else
                                {
                                    new PageRunner().ShowScreen(docUrl, _applicationObject.GetWindowHandle(), new System.Drawing.Size(800, 600), "Sjekk inn dokument");
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // A failure to open the info page does not undo the check-in. It only
                            // tells the user the check-in finished but the settings are invalid,
                            // and logs a warning.
                            OfficeDialog.ShowInfo(Resources.CheckInCompleted + "   " + Resources.msgInvalidSettings);
                            WelralinDebug.Instance.WriteLine(exception.ToString(), WELRALINTraceStatus.Warning);
                        }
                    }
                    // Every successful path that gets past the showUrlInfo check closes the
                    // original document before any new copy is opened.
                    _applicationObject.Close(urlDoc);

                    // Continue editing? then we might no longer need to preserve the document but instead we need to open the new one (the temp dir should now by empty
                    // since all temporary files are being deleted after the close.)
                    if (toContinue)
                    {
                        string filename = string.Empty;
                        // If the check-out folder is missing, _error is set, so the finally block
                        // reports failure even though the document was already created.
                        string localPath = WelralinRegistry.IFSCheckOutFolder();

                        if (!Directory.Exists(localPath))
                        {
                            _error = Resources.errorIfsFolderNotExist;
                        }
                        else
                        {
                            // OriginalFileName gets the full check-out name before it is shortened
                            // for the local path.
                            var fileName = access.GetCheckOutFileName(aDocCreateInfo);
                            _applicationObject.OriginalFileName = fileName;
                            // Leading characters are cut until the full path fits in 255
                            // characters. For example, a folder "C:\Docs" and a 250-character name
                            // give 258, so three characters are removed from the front of the
                            // name.
                            while (Path.Combine(WelralinRegistry.IFSCheckOutFolder(), fileName).Length > 255)
                                fileName = fileName.Remove(0, 1);
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                filename = Path.Combine(WelralinRegistry.IFSCheckOutFolder(), fileName);
                            }
                            else
                            {
                                // An empty name after this step leaves filename empty, so no
                                // check-out is tried and the DataAccess error is shown instead.
                                _error = access.GetLastError();
                            }
                        }

                        var notification = Globals.Instance.CheckinNotification;
                        // The check-out step is appended to the existing message, so the user sees
                        // both the create step and the check-out step.
                        notification.Message = notification.Message + "\n" + Resources.msgCheckingOutNewDoc_Text;
                        if (!string.IsNullOrEmpty(filename))
                        {
                            // LocalPath and LocalFileName are pointed at the check-out folder and
                            // name before CheckOut, which receives the info object by reference.
                            aDocCreateInfo.LocalPath = localPath;
                            aDocCreateInfo.LocalFileName = Path.GetFileName(filename);

                            if (access.CheckOut(ref aDocCreateInfo, false))
                            {
                                // The document is opened only after a successful check-out. A
                                // failed check-out with no error text leaves _error empty, and the
                                // finally block then reports success.
                                _applicationObject.OpenDocument(filename, false);
                                _applicationObject.SetDocumentUpdated("0"); // no update, we did create document and check-ed out at once

                                JaltaRix.Events.Instance.InvokeOnCheckinContinue();

                                Globals.Instance.CheckinNotification.Subheading = Resources.CheckInAndOutCompleted;
                                Globals.Instance.CheckinNotification.Message =
                                    string.Format(Resources.msgCheckInAndContinue, aDocCreateInfo.LocalFileName);
                            }
                            else if (!string.IsNullOrEmpty(access.GetLastError()))
                            {
                                _error = access.GetLastError();
                            }
                        }
                    }

                    else
                    {
                        // Without continue, the local original and any files with the document's
                        // view extension are deleted, since the document now lives in the archive.
                        Globals.DeleteLocalFilesAfterCheckin(originalFilename, aDocCreateInfo?.ViewExt);
                    }

                    if (toRelease)
                    {
                        // In release mode these texts are set here, but the finally block
                        // overwrites them with the ready or failed text.
                        Globals.Instance.CheckinNotification.Subheading = Resources.msgCheckInAndRelease;
                        Globals.Instance.CheckinNotification.Message = Resources.CheckInCompleted;
                    }
                    #endregion
                }
                else
                {
                    // On failure, the DataAccess error and the database result's LastMessage2,
                    // when present, are logged before the error dialog is shown.
                    _error = access.GetLastError();
                    WelralinDebug.Instance.WriteLine(string.Format("Check in failed. Reason: {0}", _error), WELRALINTraceStatus.Error);

                    if (!string.IsNullOrEmpty(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2))
                    {
                        WelralinDebug.Instance.WriteLine(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2, WELRALINTraceStatus.Error);
                    }

                    OfficeDialog.ShowMessage(Resources.msgFailed_Text + "\n" + _error, null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error);
                }
            }
            finally
            {
                // The temporary copy is removed on every exit from the try block, including
                // exceptions and the early return after showUrlInfo.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }

                // _error is cleared only after a successful create, so a failure before that point
                // shows a failed state. A success shows for 2
                // seconds and a failure for 7.
                if (string.IsNullOrEmpty(_error))
                {
                    Globals.Instance.CheckinNotification.Subheading = Resources.msgReady;
                    if (!showUrlInfo)
                    {
                        Globals.Instance.CheckinNotification.Message =
                            toContinue ? Resources.CheckInAndOutCompleted :
                            toRelease ? Resources.msgCheckInAndReleaseDone_Text : Resources.msgCheckInDone_Text;
                    }
                    else
                    {
                        // This branch is reached when the create reported success but set
                        // showUrlInfo. The early return inside the try still runs this finally
                        // block, so the check-in is shown as cancelled.
                        Globals.Instance.CheckinNotification.Message = Resources.msgCheckinCanceled;
                    }
                    Globals.Instance.CheckinNotification.Timeout = 2000;
                }
                else
                {
                    Globals.Instance.CheckinNotification.Subheading = Resources.msgFailed_Text;
                    Globals.Instance.CheckinNotification.Message =
                        toContinue ? Resources.msgCheckInAndContinueFailed_Text :
                        toRelease ? Resources.msgCheckInAndReleaseFailed_Text : Resources.msgCheckInFailed_Text;

                    Globals.Instance.CheckinNotification.Timeout = 7000;
                }
            }
            #endregion
        }

        #region OutlookDocClassFormat
        /// <summary>
        /// The class format is pushed only to rows whose colNumber Tag is not MailItemProperties
        /// and whose connections cell exists and has not been marked as updated by the user.
        /// </summary>
        private void UpdateOutlookClassFormat(DocClassFormat classFormat)
        {
            foreach (DataGridViewRow row in dgvOutlookItems1.Rows)
            {
                var mailItemProperties = row.Cells["colNumber"].Tag as MailItemProperties;
                var dataGridViewTextBoxButtonCell = row.Cells["colConnections"] as DataGridViewTextBoxButtonCell;
                if (mailItemProperties == null && dataGridViewTextBoxButtonCell != null && dataGridViewTextBoxButtonCell.IsRowUpdated == false)
                {
                    var dataGridViewComboTreeCell = row.Cells["colClassFormat"] as DataGridViewComboTreeCell;
                    if (dataGridViewComboTreeCell != null)
                    {
                        dataGridViewComboTreeCell.SetSelected(classFormat);
                        dataGridViewTextBoxButtonCell.IsRowUpdated = false; // Connections count was trashed by cboClassFormat_SelectedIndexChanged
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the six quick-connection rows from the fast connections the server defines for
        /// the chosen class and format. Rows past the sixth are ignored, and a null classFormat
        /// hides all six rows. AutoScroll is off while the heights change and is turned back on at
        /// the end.
        /// </summary>
        private void DocumentClassFormatChanged(DocClassFormat classFormat)
        {
            pnlEditMode.AutoScroll = false;
            DataTable dt = null;
            if (classFormat != null)
            {
                using (new WelralinSwitchCursor<WelralinTaskPane>(this))
                {
                    var access = new DataAccess();
                    dt = access.GetFastConnections(classFormat.DocClass.Value, classFormat.DocFormat == null ? string.Empty : classFormat.DocFormat.Value);
                }
            }

            // y ends as the bottom edge of the last visible text button. It stays 0 when no rows
            // come back.
            int y = 0;
            int newRowCount = dt == null ? 0 : dt.Rows.Count;
            for (int j = 0; j < 6; j++)
            {
                var label = (Label)pnlEditMode.Controls["lblFastConnection" + (j + 1)];
                var textButton = (TextButton)pnlEditMode.Controls["txtFastConnection" + (j + 1)];
                if (j < newRowCount)
                {
                    label.Visible = textButton.Visible = true;
                    // The translated LU name becomes the label text, and the raw LU name goes into
                    // the label Tag. Each button gets a fresh ConnectedObject built from the LU
                    // name, its translation and the view name, so earlier keys are dropped.
                    label.Text = string.Format("{0}:", dt.Rows[j]["LU_NAME_TRANS"]);
                    label.Tag = dt.Rows[j]["LU_NAME"].ToString();

                    textButton.Tag = new ConnectedObject(dt.Rows[j]["LU_NAME"].ToString(), dt.Rows[j]["LU_NAME_TRANS"].ToString(), dt.Rows[j]["view_name"].ToString());
                    textButton.Text = string.Empty;
                    y = textButton.Location.Y + textButton.Size.Height;
                }
                else
                {
                    // Unused rows are hidden, and their Tags are nulled so the check-in loop and
                    // the connection count skip them.
                    label.Visible = textButton.Visible = false;

                    textButton.Text = string.Empty;
                    textButton.Tag = label.Tag = null;
                }
            }

            // Every button's text was just cleared, so the quick-connection part of the count is
            // passed as zero.
            SetConnectionsNumber(0);
            if (y == 0)
            {
                // With no rows, the panel is cut off at the top of the first quick-connection
                // button.
                pnlEditMode.Height = txtFastConnection1.Location.Y;
            }
            else
            {
                // The padding scales with DPI. For example, with _dpiY at 1.5 the panel ends 9
                // pixels below the last visible button.
                pnlEditMode.Height = y + (int)(6f * _dpiY);
            }

            if (_taskPaneControl != null)
            {
                // The hosting task pane is resized to end 21 DPI-scaled pixels below the panel,
                // when a host control exists.
                _taskPaneControl.Height = pnlEditMode.Location.Y + pnlEditMode.Height + (int)(21f * _dpiY);
            }

            pnlEditMode.AutoScroll = true;
            dt?.Dispose();
        }
        #endregion

        private void SetToolTips()
        {
            // Set any tooltips
            // Must set all tooltips at once to avoid bug in .net 
            _ttDocId.SetToolTip(lblStateValue, Resources.lblStateValue_Tooltip);
            _ttDocId.SetToolTip(lblAccessValue, Resources.lblAccessValue_Tooltip);
            _ttDocId.SetToolTip(lblLastsavedValue, Resources.lblLastsavedValue_Tooltip);
            _ttDocId.SetToolTip(lblSizeValue, Resources.lblSizeValue_Tooltip);
            _ttDocId.SetToolTip(lblCheckoutDate, Resources.lblCheckoutDate_Tooltip);
            _ttDocId.SetToolTip(lblClassValue, Resources.lblClassValue_Tooltip);
            _ttDocId.SetToolTip(lblFormatValue, Resources.lblFormatValue_Tooltip);
            _ttDocId.SetToolTip(linkNumberValue, Resources.linkNumberValue_Tooltip);
            _ttDocId.SetToolTip(lblRevisionValue, Resources.lblRevisionValue_Tooltip);
            _ttDocId.SetToolTip(picArchive, _dynToolTip);
            _ttDocId.SetToolTip(picLocalOnly, Resources.picLocalOnly_Tooltip);

            // AutomaticDelay is in milliseconds, so the tooltips wait about two seconds before
            // showing.
            _ttDocId.AutomaticDelay = 2000;

        }

        private void LoadLocalOnlySymbol()
        {
            try
            {
                // Office versions above 14 get the BO13 image set. Both property changes go
                // through SafetyTools.InvokeControlAction on the picture box.
                SafetyTools.InvokeControlAction(picLocalOnly, obj => obj.Image = (_applicationObject.OfficeVersion() > 14) ? Resources.DocStateUnknownBO13 : Resources.LocalOnly);
                SafetyTools.InvokeControlAction(picLocalOnly, obj => obj.SizeMode = PictureBoxSizeMode.StretchImage);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Failed to load state symbol, ignore and keep going. Exception: " + ex, WELRALINTraceStatus.Warning);
            }
        }

        /// <summary>
        /// A document number marks the document as archived. ReadWrite protection picks the
        /// checked-out image and any other protection value picks the read-only image. Without a
        /// number, the same local-only image as picLocalOnly is used. A failure only logs a
        /// warning.
        /// </summary>
        private void LoadArchiveSymbol()
        {
            try
            {
                Image image;
                if (!string.IsNullOrEmpty(_thisContext.DocNumber))
                {
                    image = _thisContext.DocProtection == "ReadWrite" ?
                        ((_applicationObject.OfficeVersion() > 14) ? Resources.DocCheckedOutBO13 : Resources.CheckedOut) :
                        ((_applicationObject.OfficeVersion() > 14) ? Resources.DocCheckedOutReadOnlyBO13 : Resources.CheckedOutReadOnly);
                }
                else
                {
                    image = (_applicationObject.OfficeVersion() > 14) ? Resources.DocStateUnknownBO13 : Resources.LocalOnly;
                }

                SafetyTools.InvokeControlAction(picArchive, obj => obj.Image = image);
                SafetyTools.InvokeControlAction(picArchive, obj => obj.SizeMode = PictureBoxSizeMode.StretchImage);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Failed to load Archive state symbol, ignore and keep going. Exception: " + ex, WELRALINTraceStatus.Warning);
            }
        }

        /// <summary>
        /// Both lists are fetched once and cached on _applicationObject. Because _docFormats and
        /// _docClasses hold the same list objects, the Sort and RemoveAll calls below also change
        /// the cached lists.
        /// </summary>
        private void LoadClassAndFormat()
        {
            // at startup, load the docFormat and DocClass first, so they are available for the comboBox

            bool applyFilter = Globals.ReadApplyFilterFlag();
            string filterExclude = Globals.ReadExcludeFilter();

            var dataaccess = new DataAccess();
            var filterCompany = string.Empty;

            // The user's default company is looked up only when the filter flag is on.
            if (applyFilter)
                filterCompany = dataaccess.GetDefaultCompanyFromUser();

            _applicationObject.DocFormats = _applicationObject.DocFormats ?? dataaccess.GetDocFormats();
            _docFormats = _applicationObject.DocFormats;

            _docFormats.Sort();
            if (!String.IsNullOrEmpty(filterExclude))
                _docFormats.RemoveAll(f => f.Description.Contains(filterExclude));

            _applicationObject.DocClasses = _applicationObject.DocClasses ?? dataaccess.GetDocClasses();
            _docClasses = _applicationObject.DocClasses;

            _docClasses.Sort();
            if (!String.IsNullOrEmpty(filterExclude))
                _docClasses.RemoveAll(c => c.Description.Contains(filterExclude));
            if (applyFilter && !String.IsNullOrEmpty(filterCompany))
                _docClasses.RemoveAll(c => !c.Value.StartsWith(filterCompany + "-"));

        }

        /// <summary>
        /// Mail modes return at once. Otherwise the seven Welralin_ document properties are copied
        /// into _thisContext, and a property that is missing (null) leaves the context value as it
        /// was.
        /// </summary>
        private void LoadCoreProperties()
        {
            if (Mode == TaskPaneMode.Mail || Mode == TaskPaneMode.MailCheckInNewRevision)
                return;

            // This will open only if connected to Welralin database. It will show document
            // status (edit rights) and information.
            object value = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass");
            if (value != null)
            {
                _thisContext.DocClass.Value = (string)value;
            }

            value = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocNo");
            if (value != null)
            {
                _thisContext.DocNumber = (string)value;
            }

            value = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocSheet");
            if (value != null)
            {
                _thisContext.DocSheet = (string)value;
            }

            value = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocRevision");
            if (value != null)
            {
                _thisContext.DocRevision = (string)value;
            }

            value = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocCheckedOutByApp");
            if (value != null)
            {
                _thisContext.DocCheckedOutApp = (string)value;
            }

            value = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocProtection");
            if (value != null)
            {
                _thisContext.DocProtection = (string)value;
            }
            value = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocFormatSize");
            if (value != null)
            {
                _thisContext.DocFormat.Value = (string)value;
            }
        }

        private void LoadExtendedProperties()
        {
            // Nothing happens without a document number. Otherwise Connected records whether the
            // server returned a row, and with no row the rest of the context is left unchanged.
            if (!String.IsNullOrEmpty(_thisContext.DocNumber))
            {
                var dataaccess = new DataAccess();
                var dataRow = dataaccess.GetExtendedProperties(_thisContext.DocNumber, _thisContext.DocClass.Value, _thisContext.DocRevision, _thisContext.DocSheet);

                _thisContext.Connected = dataRow != null;
                if (dataRow == null) return;

                _thisContext.DocFormat.Value = (string)dataRow["FORMAT_SIZE"];
                _thisContext.DocFormat.Description = (string)dataRow["FORMAT_DESCRIPTION"];
                _thisContext.DocClass.Description = (string)dataRow["CLASS_DESCRIPTION"];
                _thisContext.DocState = (string)dataRow["STATE"];
                // CHECKED_OUT_BY goes through ToString, so a database null becomes an empty
                // string.
                _thisContext.UserCheckedOut = dataRow["CHECKED_OUT_BY"].ToString();
                _thisContext.UserCheckedIn = (string)dataRow["CHECKED_IN_BY"];

                // A date whose text form is empty becomes an empty string. Any other date is
                // formatted with the invariant culture, so the stored text does not depend on the
                // user's locale.
                _thisContext.DateTimeCheckedOut = String.IsNullOrEmpty(dataRow["CHECKED_OUT_DATE"].ToString()) ? String.Empty
                    : ((DateTime)dataRow["CHECKED_OUT_DATE"]).ToString(CultureInfo.InvariantCulture);

                _thisContext.DateTimeCheckedIn = String.IsNullOrEmpty(dataRow["CHECKED_IN_DATE"].ToString()) ? String.Empty
                    : ((DateTime)dataRow["CHECKED_IN_DATE"]).ToString(CultureInfo.InvariantCulture);
            }
        }

        #region Quick connections
        /// <summary>
        /// A button is counted only when its Tag is a ConnectedObject with a non-empty key. Hidden
        /// rows have null Tags, so they are never counted.
        /// </summary>
        private void SetConnectionsNumber()
        {
            var count = 0;

            for (int j = 0; j < 6; j++)
            {
                if (!string.IsNullOrEmpty((pnlEditMode.Controls["txtFastConnection" + (j + 1)] as TextButton)?.Tag is ConnectedObject ? ((pnlEditMode.Controls["txtFastConnection" + (j + 1)] as TextButton).Tag as ConnectedObject).ObjectKeyValue : null))
                {
                    count++;
                }
            }
            SetConnectionsNumber(count);
        }

        /// <summary>
        /// The shown total is the context's object count plus the quick count. For example, two
        /// listed objects and three filled buttons show 5. A null ObjectsList counts as zero.
        /// </summary>
        private void SetConnectionsNumber(int quickCount)
        {
            var count = _thisContext.ObjectsList != null ? _thisContext.ObjectsList.Count : 0;
            txtObjectConnection.Text = string.Format(Resources.txtConnectionsNumber, count + quickCount);
        }
        #endregion
    }
}
