/*
 * Checks Outlook mail items from a synchronised folder into the document store, driven by
 * per-folder check-in settings. MailCheckinOnAction validates the mail and its settings, then
 * takes one of four paths: default check-in of new attachments only, a review window for new
 * attachments, a review window for the whole mail, or direct check-in of the mail and optionally
 * its attachments. AssignDocDetails fills each document's class, format and object connections. It
 * also sets shared fields (_objConnectionsList, _selectedClassFormatDescription,
 * _docFormatSelectedIndex) that the review models copy afterwards. The review paths gather models
 * in CheckinMailDocsList and open a MainWindow on the UI dispatcher only when the folder's pending
 * mail count reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Extensibility;
using Microsoft.Office.Core;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using ObdeTra;
using ObdeTra.Service;
using ObdeTra.Controls;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Notifications;
using WelralinFndWPF.Messanger;
using Microsoft.Office.Interop.Outlook;
using WelveVia.Library.Entities;
using Application = System.Windows.Application;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;
using Exception = System.Exception;
namespace Dorvalin.DocMan
{
    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        #region "MailCheckinOnAction"
        /// <summary>
        /// Handles one mail item from the folder at folderPath. checkinExistingItems marks a batch
        /// run over items already in the folder: it suppresses toasts and dialogs and writes to the
        /// debug log instead, so every notification step below is guarded by it. item must be an
        /// Outlook MailItem, because it is cast without a check.
        /// </summary>
        public void MailCheckinOnAction(OutlookSyncCheckinProperties outlookSyncCheckinProperties, bool checkinExistingItems, object item, string folderPath)
        {
            DataAccess da;
            string msgId;
            string message;
            // Both lists start null and are filled by LoadClassAndFormat through ref; df is later
            // searched by AssignDocDetails.
            List<DocClass> dc = null;
            List<DocFormat> df = null;
            // Without at least one connected object in the folder settings nothing is checked in;
            // the else branch at the end only raises an alert.
            if (!string.IsNullOrEmpty(outlookSyncCheckinProperties?.ObjectList))
            {
                Messenger _msgr = new Messenger();
                // _docStatus is read later by ShowMainWindow and ShowMainWindowAttachments, so it
                // must be set before either window is opened.
                _docStatus = outlookSyncCheckinProperties.AlwaysReleaseDocs;
                try
                {
                    da = new DataAccess();

                    // A failed log-on leaves the method silently, with no toast and no log entry.
                    if (da.LogOn())
                    {
                        MailItem mi = (MailItem)item;
                        #region if clause for mail attachments and classes etc
                        // msgId keys the lookup of earlier check-ins of this mail and is passed on
                        // to the attachment check-in.
                        msgId = Globals.GetMessageId(mi);

                        // A mail with no recipients is rejected: interactively with a dialog, and
                        // in a batch run only with an info log line.
                        if (mi.Recipients.Count == 0)
                        {
                            if (!checkinExistingItems)
                                OfficeDialog.ShowMessage(Properties.Resources.msgRecipientsListEmpty);
                            else
                            {
                                message = string.Format(Properties.Resources.msgRecipientsListEmpty);
                                WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.Info);
                            }
                            return;
                        }
                        // LevelHigh blocks check-in. The refusal goes through the application
                        // dispatcher, which runs it on the UI thread and waits for it to finish.
                        if (outlookSyncCheckinProperties.LevelHigh)
                        {
                            //My security class is not allowd 
                            Application.Current.Dispatcher.Invoke(() => Globals.AccessForbidden());
                            return;
                        }
                        else
                        {
                            if (!checkinExistingItems)
                            {
                                // The toast created here is reused and closed by the later
                                // branches. It exists only when checkinExistingItems is false,
                                // which is why each later use carries the same guard.
                                simpleNotification = new Notification(Properties.Resources.grpDocumentManagement_Label, Properties.Resources.toastCheckinInProgress, $"{Properties.Resources.toastDetailsLoading}\n{Properties.Resources.toastPleaseWait}");
                                simpleNotification.Show(_navShortFadeout);
                            }
                        }
                        // dc and df come back filled. mips lists the records already stored for
                        // this message and is used below to skip attachments that already have a
                        // document number.
                        da.LoadClassAndFormat(ref dc, ref df);
                        List<MailItemProperties> mips = da.GetMailItems(msgId);
                        // Maps the configured class value to its display description, which the
                        // review models show as the selected class.
                        _docClass = dc.FirstOrDefault(d => d.Value.ToString().Equals(outlookSyncCheckinProperties?.ClassName)).ValueDescription;
                        _docFormatsCollection = new ObservableCollection<DocFormat>();
                        var usedefaultValue = outlookSyncCheckinProperties.AlwaysUseDefault;

                        #region AttachmentsOnly
                        // Four paths follow: defaults with attachments only (this block),
                        // attachments only with review, whole mail with review, and whole mail
                        // with defaults.
                        if (outlookSyncCheckinProperties.CheckinAttachmentsOnly && usedefaultValue)
                        {
                            if (mi.Attachments.Count > 0)
                            {
                                //outlook attachments
                                _outlookAttachments = new List<Attachment>();
                                _welralinDocumentInfo = new List<WelralinDocumentInfo>();
                                //welralin Attachmnets 
                                for (int j = 1; j <= mi.Attachments.Count; j++)
                                {
                                    // An attachment counts as new unless a stored record matches
                                    // it and carries a document number. Names of up to 100
                                    // characters are compared with FileName and longer ones with
                                    // UserFileName; for example, a 120-character name is matched
                                    // only against UserFileName.
                                    if (string.IsNullOrEmpty(mips?.FirstOrDefault(
                                                mip =>
                                                (mi.Attachments[j].FileName.Length <= 100
                                                    ? mip.FileName
                                                    : mip.UserFileName) ==
                                                mi.Attachments[j].FileName)?.DocNumber))
                                    {
                                        _outlookAttachments.Add(mi.Attachments[j]);
                                        // _doc is a shared field. It is filled, stored in the list
                                        // and cleared for each attachment, so it holds nothing
                                        // once the loop ends.
                                        _doc = new WelralinDocumentInfo
                                        {
                                            Title = Path.GetFileNameWithoutExtension(mi.Attachments[j].FileName),
                                            FileExt = Path.GetExtension(mi.Attachments[j].FileName)
                                        };
                                        // Passes the attachment and no mail item, so the document
                                        // gets the folder's class, format and object connections.
                                        AssignDocDetails(outlookSyncCheckinProperties, da, df, _doc, null, mi.Attachments[j]);
                                        _welralinDocumentInfo.Add(_doc);
                                        _doc = null;
                                    }
                                }
                                if (_outlookAttachments != null && _outlookAttachments.Any())
                                {
                                    // The category is registered through the Outlook API before it
                                    // is put on the mail.
                                    _applicationObject = Globals.Instance.ApplicationApi;
                                    ((OutlookApi)_applicationObject).CreateCategory();
                                    // Adds the checked-in category to the comma-separated
                                    // Categories string only if it is absent, so repeated runs do
                                    // not duplicate it. A mail that already has one category gets
                                    // the new one appended after a comma.
                                    if (string.IsNullOrEmpty(mi.Categories))
                                        mi.Categories = Globals.CheckedInAttachmentCategory;
                                    else if (!mi.Categories.Contains(Globals.CheckedInAttachmentCategory))
                                        mi.Categories += $",{Globals.CheckedInAttachmentCategory}";
                                    // The category change is saved before the check-in starts.
                                    mi.Save();
                                    // Only attachments without a document number are handed over,
                                    // paired by index with their document infos.
                                    CheckInSyncFolderAttachments(_outlookAttachments, _welralinDocumentInfo, msgId, false, false, mi);
                                }
                                if (!checkinExistingItems)
                                {
                                    simpleNotification.Subheading = Properties.Resources.CheckInCompleted;
                                    simpleNotification.Message = string.Empty;
                                }
                            }

                            // Closes the toast even when the mail had no attachments, in which
                            // case it never showed completion.
                            if (!checkinExistingItems)
                            {
                                simpleNotification.Close();
                            }
                        }
                        #endregion AttachmentsOnly

                        #region EntireMailItem including attachments
                        else
                        {
                            // The mail item's own details are assigned first; AssignDocDetails
                            // also fills the shared fields such as _objConnectionsList and
                            // _selectedClassFormatDescription that the review models below copy.
                            _doc = new WelralinDocumentInfo { Title = mi?.Subject };
                            // Runs for all three whole-mail paths. The attachments-only review
                            // path uses only the shared fields set here and not _doc.
                            AssignDocDetails(outlookSyncCheckinProperties, da, df, _doc, mi, null);
                            #region if ForceDefault and CheckAttachmentsUnselected
                            // Attachments only without defaults: each new attachment becomes a
                            // review model, and the user confirms the models in a window instead
                            // of an automatic check-in.
                            if (!usedefaultValue && outlookSyncCheckinProperties.CheckinAttachmentsOnly)
                            {
                                List<DocumentViewModel> outMailDocs = new List<DocumentViewModel>();
                                // Same value as msgId; each model keeps it to tie the attachment
                                // back to its mail.
                                var messageId = Globals.GetMessageId(mi);
                                if (mi.Attachments.Count > 0)
                                {
                                    for (int j = 1; j <= mi.Attachments.Count; j++)
                                    {
                                        if (string.IsNullOrEmpty(mips?.FirstOrDefault(
                                                mip =>
                                                (mi.Attachments[j].FileName.Length <= 100
                                                    ? mip.FileName
                                                    : mip.UserFileName) ==
                                                mi.Attachments[j].FileName)?.DocNumber))
                                        {
                                            var attachmentModel = new DocumentViewModel();

                                            attachmentModel.MailAttachment = mi.Attachments[j];
                                            attachmentModel.FileName = mi.Attachments[j].FileName;
                                            // Class, format description and connections come from
                                            // the shared fields, so every attachment model starts
                                            // with the folder's defaults.
                                            attachmentModel.SelectedDocClassText = _docClass;
                                            attachmentModel.SelectedConnectedObjectsDescription = _objectKeyDescription;
                                            attachmentModel.SelectedClassFormatDescription = _selectedClassFormatDescription;
                                            attachmentModel.ConnectionObjects = _objConnectionsList;
                                            attachmentModel.MessageId = messageId;
                                            attachmentModel.MailItemofAttachment = mi;
                                            attachmentModel.DocFolderPath = folderPath;
                                            // No separate mail model exists in this path, so each
                                            // attachment model is its own parent.
                                            attachmentModel.ParentMailModel = attachmentModel;
                                            // Looks up the same stored record again; here it is
                                            // either null or a record with an empty document
                                            // number.
                                            attachmentModel.SetMailProperties(mips?.FirstOrDefault(
                                                mip =>
                                                (mi.Attachments[j].FileName.Length <= 100
                                                    ? mip.FileName
                                                    : mip.UserFileName) ==
                                                mi.Attachments[j].FileName));
                                            // Models not yet checked in start selected, so the
                                            // review window preselects them.
                                            attachmentModel.Selected = !attachmentModel.IsCheckedIn; outMailDocs.Add(attachmentModel);
                                        }
                                    }
                                }
                                if (!checkinExistingItems)
                                {
                                    simpleNotification.Subheading = Properties.Resources.toastLooadingCompleted;
                                    simpleNotification.Message = string.Empty;
                                    simpleNotification.Close();
                                }
                                try
                                {
                                    // CheckinMailDocsList gathers models across calls, so all
                                    // mails of one folder share one review window.
                                    CheckinMailDocsList.AddRange(outMailDocs);
                                    var doc = CheckinMailObjs?.FirstOrDefault(x => x.FolderPath == folderPath);
                                    // CheckinMailObjs holds a pending mail count per folder, and
                                    // each call takes one off. With a count of 3, the first two
                                    // calls only add their models and the third opens the window
                                    // with all of them.
                                    if (doc != null)
                                        doc.CheckInMailCount--;
                                    // If the folder has no entry, doc is null, the comparison is
                                    // false and the models stay in the list.
                                    if (doc?.CheckInMailCount == 0 && CheckinMailDocsList.Any(x => x.DocFolderPath == folderPath))
                                    {

                                        ShowMainWindowForAttachmentsCaller showMain = new ShowMainWindowForAttachmentsCaller(ShowMainWindowAttachments);
                                        // Runs on the UI dispatcher and waits. The models for this
                                        // folder are shown oldest e-mail first and are then
                                        // removed, so the next batch for this folder starts empty.
                                        Application.Current.Dispatcher.Invoke(showMain, CheckinMailDocsList.Where(x => x.DocFolderPath == folderPath).OrderBy(x => x.EmailDate).ToList());
                                        CheckinMailDocsList.RemoveAll(x => x.DocFolderPath == folderPath);
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Errors here are logged and also shown in a dialog, even
                                    // during a batch run, unlike the outer handler.
                                    string exceptionMessage = string.Format("Exception (DocMan) - '{0}' {1}", ex1.Message, ex1.StackTrace);
                                    WelralinDebug.Instance.WriteLine(exceptionMessage, WELRALINTraceStatus.Info);
                                    OfficeDialog.ShowMessage(string.Format(Properties.Resources.msgErrorThrown, exceptionMessage));
                                }
                                // Returning here skips the direct check-in path below.
                                return;
                            }
                            #endregion

                            #region if ForceDefault
                            // Whole mail without defaults: one model for the mail, reviewed in an
                            // Outlook-type window.
                            if (!usedefaultValue)
                            {
                                List<DocumentViewModel> outMailDocs = new List<DocumentViewModel>();
                                DocumentViewModel mailModel = new DocumentViewModel
                                {
                                    SelectedDocClassText = _docClass,
                                    SelectedClassFormatDescription = _selectedClassFormatDescription,
                                    SelectedConnectedObjectsDescription = _objectKeyDescription,
                                    ConnectionObjects = _objConnectionsList,
                                    DocFolderPath = folderPath
                                };
                                mailModel.SetMailItem(mi, true, mailModel);
                                outMailDocs.Add(mailModel);
                                if (!checkinExistingItems)
                                {
                                    simpleNotification.Subheading = Properties.Resources.toastLooadingCompleted;
                                    simpleNotification.Message = string.Empty;
                                    simpleNotification.Close();
                                }
                                try
                                {
                                    CheckinMailDocsList.AddRange(outMailDocs);
                                    var doc = CheckinMailObjs?.FirstOrDefault(x => x.FolderPath == folderPath);
                                    if (doc != null)
                                        doc.CheckInMailCount--;
                                    // outMailDocs always holds the mail model at this point, so
                                    // only the folder count decides when the window opens.
                                    if (doc?.CheckInMailCount == 0 && outMailDocs.Any())
                                    {

                                        ShowMainWindowCaller showMain = new ShowMainWindowCaller(ShowMainWindow);
                                        Application.Current.Dispatcher.Invoke(showMain, CheckinMailDocsList.Where(x => x.DocFolderPath == folderPath).OrderBy(x => x.EmailDate).ToList());
                                        CheckinMailDocsList.RemoveAll(x => x.DocFolderPath == folderPath);
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    string exceptionMessage = string.Format("Exception (DocMan) - '{0}' {1}", ex1.Message, ex1.StackTrace);
                                    WelralinDebug.Instance.WriteLine(exceptionMessage, WELRALINTraceStatus.Info);
                                    OfficeDialog.ShowMessage(string.Format(Properties.Resources.msgErrorThrown, exceptionMessage));
                                }
                                return;
                            }
                            #endregion

                            // StructuredDocuments is read from the current user first, and from
                            // the local machine only if that gives an empty string; "False" is the
                            // default value passed to both reads.
                            string str = WelralinRegistry.ReadCurrentUser("Configuration", "StructuredDocuments", "False", false);
                            if (string.IsNullOrEmpty(str))
                                str = WelralinRegistry.ReadLocalMachine("Configuration", "StructuredDocuments", "False", false, false);
                            // Only a non-empty value that StrToBoolT accepts as true turns on
                            // separate check-in of attachments.
                            bool isChecked = !string.IsNullOrEmpty(str) && WelralinString.StrToBoolT(str);
                            // The mail itself is checked in first, in both interactive and batch
                            // runs.
                            CheckInSyncFolderItems(item, checkinExistingItems);//items CheckInSyncFolderItems
                            //Outlook attachments
                            if (isChecked)
                            {
                                // Keeps the mail's document info before the loop overwrites and
                                // clears _doc, so the attachment check-in can be given the mail's
                                // record.
                                WelralinDocumentInfo doc1 = _doc;
                                if (mi.Attachments.Count > 0)
                                {
                                    _outlookAttachments = new List<Attachment>();
                                    _welralinDocumentInfo = new List<WelralinDocumentInfo>();
                                    for (int j = 1; j <= mi.Attachments.Count; j++)
                                    {
                                        if (string.IsNullOrEmpty(mips?.FirstOrDefault(
                                                mip =>
                                                (mi.Attachments[j].FileName.Length <= 100
                                                    ? mip.FileName
                                                    : mip.UserFileName) ==
                                                mi.Attachments[j].FileName)?.DocNumber))
                                        {
                                            _outlookAttachments.Add(mi.Attachments[j]);
                                            _doc = new WelralinDocumentInfo
                                            {
                                                Title = Path.GetFileNameWithoutExtension(mi.Attachments[j].FileName),
                                                FileExt = Path.GetExtension(mi.Attachments[j].FileName)
                                            };
                                            AssignDocDetails(outlookSyncCheckinProperties, da, df, _doc, null, mi.Attachments[j]);
                                            _welralinDocumentInfo.Add(_doc);
                                            _doc = null;
                                        }
                                    }
                                    if (_outlookAttachments != null && _outlookAttachments.Any())
                                    {
                                        // Same category tagging and save as in the
                                        // attachments-only path.
                                        if (string.IsNullOrEmpty(mi.Categories))
                                            mi.Categories = Globals.CheckedInAttachmentCategory;
                                        else if (!mi.Categories.Contains(Globals.CheckedInAttachmentCategory))
                                            mi.Categories += $",{Globals.CheckedInAttachmentCategory}";
                                        mi.Save();
                                        // doc1 is passed as the extra argument that the
                                        // attachments-only path leaves out.
                                        CheckInSyncFolderAttachments(_outlookAttachments, _welralinDocumentInfo, msgId, false, false, mi, doc1);
                                    }
                                }
                            }

                            if (!checkinExistingItems)
                            {
                                // The shared objectMissing flag, read here but not written by this
                                // method, selects the failure or the completion heading.
                                if (objectMissing)
                                {
                                    simpleNotification.Subheading = Properties.Resources.CheckInFailed;
                                }
                                else
                                {
                                    simpleNotification.Subheading = Properties.Resources.CheckInCompleted;
                                }
                                simpleNotification.Message = string.Empty;
                                // Here the toast is left to fade out after _navShortFadeout
                                // instead of being closed at once.
                                simpleNotification.Timeout = _navShortFadeout;
                            }
                        }
                        #endregion EntireMailItem including attachments
                        #endregion if clause for mail attachments and classes etc
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the steps above ends here. Interactively, the toast shows
                    // the message before closing, and the details always go to the debug log.
                    if (!checkinExistingItems)
                    {
                        simpleNotification.Heading = Properties.Resources.grpDocumentManagement_Label;
                        simpleNotification.Subheading = string.Empty;
                        simpleNotification.Message = string.Format(Properties.Resources.msgErrorThrown, ex.Message);
                        simpleNotification.Close();
                    }
                    string exMessage = string.Format("Exception (DocMan) - '{0}' {1}", ex.Message, ex.StackTrace);
                    WelralinDebug.Instance.WriteLine(exMessage, WELRALINTraceStatus.Info);
                }
            }
            else
            {
                // Alerts that the folder, named by the last segment of folderPath, has no object
                // connection; a path ending in "\Projects" is reported as Projects.
                simpleNotification = new Notification(Properties.Resources.msgOfficeAutomationSuite_Text, "");
                simpleNotification.Show(_navLongFadeout);
                simpleNotification.SetCompleted(NotificationProgressState.Alert, string.Format(Properties.Resources.errorObjectconnectionisMissing, Path.GetFileName(folderPath)));
            }
        }
        #endregion MailCheckinOnAction
        /// <summary>
        /// Opens the review window for whole mails and is invoked through the application
        /// dispatcher. Its errors are only logged, so a failure to open leaves no visible message.
        /// </summary>
        public void ShowMainWindow(List<DocumentViewModel> docs)
        {
            try
            {
                MainWindow mw = new MainWindow(docs, ADDOMSOType.adoMsoTypeOutlook, _docStatus, true, true, false, _applicationObject);
                mw.Show();
            }
            catch (Exception ex1)
            {
                string exceptionMessage = string.Format("Exception (DocMan) - '{0}' {1}", ex1.Message, ex1.StackTrace);
                WelralinDebug.Instance.WriteLine(exceptionMessage, WELRALINTraceStatus.Info);
            }
        }

        /// <summary>
        /// Same as ShowMainWindow, but opens the window with the normal document type for
        /// attachment models.
        /// </summary>
        public void ShowMainWindowAttachments(List<DocumentViewModel> docs)
        {
            try
            {
                MainWindow mw = new MainWindow(docs, ADDOMSOType.adoMsoTypeNormal, _docStatus, true, true, false, _applicationObject);
                mw.Show();
            }
            catch (Exception ex1)
            {
                string exceptionMessage = string.Format("Exception (DocMan) - '{0}' {1}", ex1.Message, ex1.StackTrace);
                WelralinDebug.Instance.WriteLine(exceptionMessage, WELRALINTraceStatus.Info);
            }
        }

        /// <summary>
        /// Fills _doc for one mail or attachment. It also sets the shared fields
        /// _docFormatSelectedIndex, _selectedClassFormatDescription and _objConnectionsList, which
        /// the review models read afterwards.
        /// </summary>
        private void AssignDocDetails(OutlookSyncCheckinProperties outlookSyncCheckinProperties, DataAccess da, List<DocFormat> formats, WelralinDocumentInfo _doc, MailItem mi = null, Attachment attachment = null)
        {
            _doc.Class = outlookSyncCheckinProperties.ClassName;
            // Every document gets the check-out folder from the registry as its local path.
            _doc.LocalPath = WelralinRegistry.IFSCheckOutFolder(false);
            // A missing class format becomes an empty string rather than null.
            _doc.FormatSize = outlookSyncCheckinProperties?.ClassFormat != null ? outlookSyncCheckinProperties?.ClassFormat : string.Empty;
            // When no format matches, FirstOrDefault gives null and IndexOf then looks for a null
            // entry, which gives -1 in a list without nulls.
            _docFormatSelectedIndex = formats.IndexOf(formats.Where(X => X.ValueDescription == outlookSyncCheckinProperties?.DocFormat).FirstOrDefault());
            _selectedClassFormatDescription = outlookSyncCheckinProperties?.DocFormat;
            // The connection list is rebuilt only when ObjectList is set; otherwise the list from
            // an earlier call stays in place.
            if (!string.IsNullOrEmpty(outlookSyncCheckinProperties?.ObjectList))
            {
                // ObjectList holds entries separated by ';', each with five '|'-separated fields:
                // row id, key value, key description, name description and name value, as in
                // "12|K7|Key|Project|P1".
                var connectionObjectsArray = outlookSyncCheckinProperties?.ObjectList?.Split(';').ToList();
                _objConnectionsList = new List<WelralinConnectionObject>();
                foreach (var connectionObject in connectionObjectsArray)
                {
                    // Empty entries, such as the one after a trailing ';', are skipped.
                    if (!string.IsNullOrEmpty(connectionObject))
                    {
                        string[] connObjects = connectionObject.Split('|');
                        _objConnectionsList.Add(new ConnectedObject
                        {
                            SelectedRowObjId = connObjects[0],
                            ObjectKeyValue = connObjects[1],
                            ObjectKeyDescription = connObjects[2],
                            ObjectNameDescription = connObjects[3],
                            ObjectNameValue = connObjects[4]
                        });
                    }
                }
            }
            if (_objConnectionsList != null)
            {
                foreach (var obj in _objConnectionsList)
                {
                    // Connections are merged by name value and key value, so a pair already on the
                    // document is not added twice.
                    if (!_doc.ObjectConnections.Any(c => c.ObjectNameValue == obj.ObjectNameValue && c.ObjectKeyValue == obj.ObjectKeyValue))
                    {
                        _doc.ObjectConnections.Add(obj);
                    }
                }
            }

            var objconnReq = false;
            // The requirement is checked only outside the SPP URL group and only when the document
            // has no connections.
            if (!Globals.IsSppUrlGroup() && _doc.ObjectConnections.Count == 0)
            {
                var isobjectReq = true;
                // If the lookup call fails, the connection is treated as required; otherwise the
                // flag it returns decides.
                if (da.ObjectConnectionRequired(_doc.Class, ref isobjectReq))
                {
                    objconnReq = isobjectReq;
                }
                else
                    objconnReq = true;
            }
            if (objconnReq)
            {
                // This message is shown even in batch runs, because this method has no
                // checkinExistingItems flag; the details already set on _doc are kept.
                OfficeDialog.ShowMessage(Properties.Resources.msgMissingObjectConnection);
                return;
            }
        }
    }
}
