// ReSharper disable RedundantUsingDirective
// ReSharper disable InconsistentNaming
#region Using-directives

using ObdeTra;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Dorvalin.DocMan.Properties;
using JaltaRix.Helpers.Functional;
using Welralin.Fnd.Base;
using Dorvalin.DocMan.GUI;
using ImgConverter = Dorvalin.DocMan.GUI.ImgConverter;
using Welralin.Fnd.Library;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using Office = Microsoft.Office.Core;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;

#endregion

namespace Dorvalin.DocMan
{
    /// <summary>
    /// The object for implementing an Add-in.
    /// </summary>
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        #region IDTExtensibility2 Members

        /// <summary>
        /// Runs when a pane created by AddCustomTaskPane is shown or hidden. It first invalidates
        /// the task-pane button and the two check-in buttons so Office asks their getters again.
        /// Then, except in Outlook, it casts the hosted control to DocManTaskPane and calls
        /// ShowPanel or HidePanel to match the pane's new Visible value.
        /// </summary>
        private void CtpVisibleStateChange(CustomTaskPane customTaskPaneInst)
        {
            try
            {
                _ribbon.InvalidateControl(BtnTaskPaneName);
                _ribbon.InvalidateControl("btnCheckInNewIfs");
                _ribbon.InvalidateControl("btnCheckInNewRevOutlook");
                // In Outlook the content control is not cast or told about the change; only the
                // ribbon invalidation above applies.
                if (_appType != ADDOMSOType.acOutlook)
                {
                    GUI.DocManTaskPane.DocManTaskPane ucDocManTaskPane = (GUI.DocManTaskPane.DocManTaskPane) customTaskPaneInst.ContentControl;
                    if (customTaskPaneInst.Visible)
                    {
                        ucDocManTaskPane.ShowPanel();
                    }
                    else
                    {
                        ucDocManTaskPane.HidePanel();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only written to the debug log and swallowed, so the exception never
                // leaves the callback. Most handlers below do the same, and the visibility getters
                // then return their default.
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }
        }

        /// <summary>
        /// Handles new-mail notifications, which arrive as one comma-separated string of entry IDs.
        /// Nothing happens until _connectionValid is set. Empty pieces are dropped, so "A,,B"
        /// yields two checks, for A and B.
        /// </summary>
        private void Office_NewMailEx(string entryIdCollection)
        {
            try
            {
                if (!_connectionValid) { return; }

                var outlookApi = (OutlookApi)_applicationObject;
                foreach (var strItemId in entryIdCollection.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // CheckAllMail is read again for every entry. It is the flag that the fourth
                    // command-bar button toggles in ToolBar2007ButtonInvoke, so when it is off,
                    // new mail passes through unchecked.
                    if (outlookApi.CheckAllMail)
                    {
                        outlookApi.CheckMailItem(strItemId, Globals.CheckedInCategory);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }
        }

        /// <summary>
        /// Detaches _outlookEmailHandler from the NewMailEx event through the
        /// ApplicationEvents_11_Event interface.
        /// </summary>
        private void Outlook_Shutdown()
        {
            try
            {
                if (_outlookEmailHandler != null)
                {
                    new ComAwareEventInfo(typeof(ApplicationEvents_11_Event), "NewMailEx").RemoveEventHandler(((Application)_applicationObject.Application()).Application, _outlookEmailHandler);
                    // Clearing the field makes a second shutdown call skip the removal.
                    _outlookEmailHandler = null;
                }
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }
        }

        /// <summary>
        /// Enables or disables the four mail-check command-bar buttons together. It returns at once
        /// if the bar was never built.
        /// </summary>
        private void Update2007ButtonsAvailability()
        {
            try
            {
                if (_chkMailCmdBar == null) { return; }

                bool bIsSet;
                // The buttons are enabled only when no status bar object exists and the connection
                // is valid. Any other combination disables all four.
                if ((_statusBar == null) && _connectionValid)
                {
                    // The chained assignment yields the assigned value, so bIsSet holds true here
                    // and false in the else branch, and _chkMailAll then copies it.
                    bIsSet = (_chkMailUnread.Enabled = _chkMailRead.Enabled = _chkMailIncoming.Enabled = true);
                    _chkMailAll.Enabled = bIsSet;
                }
                else
                {
                    bIsSet = (_chkMailUnread.Enabled = _chkMailRead.Enabled = _chkMailIncoming.Enabled = false);
                    _chkMailAll.Enabled = bIsSet;
                }
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }
        }

        /// <summary>
        /// Builds one command-bar button: it adds the control, sets its style, caption, picture,
        /// mask and tag, attaches the click handler and makes it visible.
        /// </summary>
        private static CommandBarButton Create2007Button(ref CommandBar cmdBar, MsoControlType type, MsoButtonStyle style, string caption, string tag, Bitmap icon, Bitmap mask, _CommandBarButtonEvents_ClickEventHandler clickHandler)
        {
            // The final true is the Temporary argument of CommandBarControls.Add, so Office does
            // not keep the button after the application closes.
            var btnCmdBar = (CommandBarButton)cmdBar.Controls.Add(type, Type.Missing, Type.Missing, Type.Missing, true);
            btnCmdBar.Style = style;
            btnCmdBar.Caption = caption;
            // Icon and mask go through ImgConverter before they are assigned to the Picture and
            // Mask properties.
            btnCmdBar.Picture = ImgConverter.Convert((Image)icon);
            btnCmdBar.Mask = ImgConverter.Convert((Image)mask);
            btnCmdBar.Tag = tag;
            btnCmdBar.Click += clickHandler;
            btnCmdBar.Visible = true;
            return btnCmdBar;
        }

        /// <summary>
        /// Dispatches command-bar clicks by the control's 1-based Index on the bar. The meaning of
        /// each case therefore depends on the order in which the buttons were added, and any other
        /// index does nothing.
        /// </summary>
        private void ToolBar2007ButtonInvoke(CommandBarButton control, ref bool cancelDefault)
        {
            try
            {
                if (control == null) { return; }

                switch (control.Index)
                {
                    case 1:
                        BtnCheckMailMainOnAction(null);
                        break;
                    case 2:
                        BtnCheckMailUnreadOnAction(null);
                        break;
                    case 3:
                        BtnCheckMailReadOnAction(null);
                        break;
                    case 4:
                        var outlookApi = (OutlookApi)_applicationObject;
                        // CheckAllMail is set from the state before the toggle. A button that was
                        // down sets false and becomes up. A button that was up sets true and goes
                        // down. Afterwards the button is down exactly when all incoming mail is
                        // checked.
                        outlookApi.CheckAllMail = !(control.State == MsoButtonState.msoButtonDown);
                        control.State = control.State == MsoButtonState.msoButtonDown ? MsoButtonState.msoButtonUp : MsoButtonState.msoButtonDown;
                        break;
                }
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
                // Unlike the other handlers, a failed click also shows the error to the user in a
                // dialog.
                OfficeDialog.ShowMessage(string.Format(Resources.msgErrorThrown, message));
            }
        }
        #endregion IDTExtensibility2 Members

        #region ICustomTaskPaneConsumer Members

        /// <summary>
        /// Points the task pane at the active document, creating a pane when needed. With
        /// reloadData it also resets the pane's context and, if the pane is visible, hides and
        /// re-shows it. The method ends by invalidating the ribbon.
        /// </summary>
        private async Task RefreshCustomTaskPane(bool reloadData = false)
        {
            try
            {
                var docId = _applicationObject.DocumentId();
                // Without a document id there is nothing to bind the pane to. This return happens
                // before the PowerPoint lock is taken, so the lock stays as it was.
                if (string.IsNullOrEmpty(docId))
                {
                    WelralinDebug.Instance.WriteLine("string.IsNullOrEmpty(docId)");
                    return;
                }

                // In PowerPoint, _lockTaskpanePptx blocks a second refresh that starts while one
                // is still running, including one that resumes after the await below. Other hosts
                // never set it.
                if (_lockTaskpanePptx) { return; }

                if (_appType == ADDOMSOType.acPowerPoint)
                {
                    _lockTaskpanePptx = true;
                }

                // Word, Outlook, PowerPoint with _appVersion above 12 and Excel with _appVersion
                // above 14 get one pane per document. For example, Excel at 15 takes this branch,
                // while Excel at 14 falls to the single shared pane in the else branch.
                if (_appType == ADDOMSOType.acWord || _appType == ADDOMSOType.acOutlook || ((_appType == ADDOMSOType.acPowerPoint) && _appVersion > 12) || ((_appType == ADDOMSOType.acExcel) && _appVersion > 14))
                {
                    var taskPane = _taskPanes.FirstOrDefault(pane => pane.DocumentId == docId);
                    if (taskPane == null)
                    {
                        // AddCustomTaskPane also adds the new pane to _taskPanes, so a later
                        // refresh for the same document finds it by DocumentId.
                        taskPane = await AddCustomTaskPane();
                    }
                    TaskPaneControl = taskPane;

                    // When there are more panes than open documents, the first pane whose
                    // DocumentId is missing from the document list is released and removed. For
                    // example, with 3 panes and 2 documents, one pane goes.
                    if (_taskPanes.Count > _applicationObject.DocumentsCount())
                    {
                        var docList = _applicationObject.DocumentsIdList();
                        foreach (var pane in _taskPanes)
                            if (!docList.Contains(pane.DocumentId))
                            {
                                pane.ReleaseTaskPaneObject();
                                _taskPanes.Remove(pane);
                                // The break is required because removing from _taskPanes during
                                // the foreach would make the next iteration throw. As a result, at
                                // most one stale pane is dropped per refresh.
                                break;
                            }
                    }
                }
                else
                {
                    // Other hosts reuse the single TaskPaneControl once it exists, only rebinding
                    // it to the current document id below.
                    if (TaskPaneControl == null)
                    {
                        TaskPaneControl = await AddCustomTaskPane();
                    }
                }

                // The context id is set on every refresh, not only for new panes, so a reused pane
                // follows the active document.
                TaskPaneControl.SetContextId(docId);
                if (reloadData)
                {
                    TaskPaneControl.ResetContext();
                }

                // refresh the DocInfo
                if (reloadData && TaskPaneControl.Visible)
                {
                    // The off-then-on toggle runs only for a pane that is already visible, so a
                    // hidden pane is not opened by a reload.
                    TaskPaneControl.SetVisible(false);
                    TaskPaneControl.SetVisible();
                }

                // The lock is released both here and in the catch, so a failed PowerPoint refresh
                // does not block every later one.
                _lockTaskpanePptx = false;
                _ribbon?.Invalidate();
            }
            catch (Exception ex)
            {
                _lockTaskpanePptx = false;
                WelralinDebug.Instance.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        ///     Add a new Custom TaskKPane to the WindowFrame and get the instance of the UserControl
        /// </summary>
        /// <returns>The Usercontrol, hosted in the custom TaskPane.</returns>
        public async Task<IDocManTaskPane> AddCustomTaskPane()
        {
            // Creates a TaskPaneDocMan, awaits CreateCtp for the host application and wires the
            // pane's visibility event. It then binds the pane to the current document, sets its
            // start visibility and registers it in _taskPanes. The returned control is the same
            // object that was registered.
            var _taskPanesDocMan = new TaskPaneDocMan();
            await _taskPanesDocMan.CreateCtp(_applicationObject);
            var ctpInst = _taskPanesDocMan.Ctp;
            // The handler is attached before Visible is assigned below, so a change caused by that
            // assignment already reaches CtpVisibleStateChange.
            ctpInst.VisibleStateChange += CtpVisibleStateChange;
            // The pane knows its document before it first shows it.
            _taskPanesDocMan.TaskPaneControl.SetContextId(_applicationObject.DocumentId());
                // Outlook panes start hidden; in every other host the pane is shown as soon as it
                // is created.
                ctpInst.Visible = !(_applicationObject.ApplicationType == ADDOMSOType.acOutlook);
                _taskPanes.Add(_taskPanesDocMan.TaskPaneControl);
                return _taskPanesDocMan.TaskPaneControl;

        }

        #endregion ICustomTaskPaneConsumer Members

        #region Enable & Disable Menu & Buttons & Menuitems

        /// <summary>
        /// Determines whether the Refresh button is visible.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool Button_GetVisible(IRibbonControl control)
        {
            // The only rule is the host: the button is hidden in Outlook and visible everywhere
            // else.
            return _appType != ADDOMSOType.acOutlook;
        }

        public bool btnDocumentOverview_MyDocumentsUnderWork_GetVisible(IRibbonControl control)
        {
            bool retVal = false;
            try
            {
                // Visibility comes only from the SPP URL group setting, and the button stays
                // hidden if reading it throws.
                retVal = Globals.IsSppUrlGroup();
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
        }

        public bool BtnDocumentOverview_Thirty_GetVisible(IRibbonControl control)
        {
            bool retVal = false;
            try
            {
                // This is the inverse of the IFS web URL group check. It is false on error.
                retVal = !Globals.IsIfsWebUrlGroup();
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the SendAndCheckIn mail item is visible.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool ButtonSendCheckIn_GetVisible(IRibbonControl control)
        {
            // Only Outlook can show this button. It appears for a mail item that has not been sent
            // yet, while the active window is not an Explorer. The null and Sent states are logged
            // before the decision.
            bool retVal = false;
            try
            {
                if (_appType == ADDOMSOType.acOutlook)
                {
                    var outlookApp = (Application)_applicationObject.Application();
                    var mailItem = ((OutlookApi)_applicationObject).GetMailItem();
                    WelralinDebug.Instance.WriteLine("[ButtonSendCheckIn_GetVisible] MailItem is NULL: " + (mailItem == null));

                    if (mailItem != null)
                    {
                        WelralinDebug.Instance.WriteLine("[ButtonSendCheckIn_GetVisible] MailItem was sent: " + mailItem.Sent);
                    }
                    retVal = mailItem != null && !mailItem.Sent && !(outlookApp.ActiveWindow() is Explorer);
                }
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the check in new Document as revision button is visible in Outlook.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool ButtonCheckInNewRevOutlook_GetVisible(IRibbonControl control)
        {
            // IsSppUrlGroup is evaluated first in every case. The button then needs the sent-mail
            // conditions of ButtonCheckInOutlook_GetVisible and no SPP URL group.
            bool sppUrlGroup = Globals.IsSppUrlGroup();
            return ButtonCheckInOutlook_GetVisible(control) && !sppUrlGroup;
        }

        /// <summary>
        /// Determines whether the CheckInAsNewRevOutlook mail item button is visible.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool ButtonCheckInOutlook_GetVisible(IRibbonControl control)
        {
            // This is the counterpart of ButtonSendCheckIn_GetVisible: it needs a mail item that
            // has been sent. For the same item and window, at most one of the two getters returns
            // true.
            bool retVal = false;
            try
            {
                if (_appType == ADDOMSOType.acOutlook)
                {
                    var outlookApp = (Application)_applicationObject.Application();
                    var mailItem = ((OutlookApi)_applicationObject).GetMailItem();
                    retVal = mailItem != null && mailItem.Sent && !(outlookApp.ActiveWindow() is Explorer);
                }
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the CheckInAsNewRev button is visible.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool BtnCheckInNewSpp_GetVisible(IRibbonControl control)
        {
            // Decides the SPP "check in new" button. With no open documents only the SPP URL group
            // counts, and the Outlook exclusion below is not applied on that path.
            bool retVal = false;
            try
            {
                if (_applicationObject.DocumentsCount() == 0)
                {
                    retVal = Globals.IsSppUrlGroup();
                    return retVal;
                }

                var docType = Globals.GetDocumentType();
                // docType is a flag set tested bit by bit. For example, Spp|Folder gives sppItem
                // true and isDir true, so the button is hidden, while Spp alone outside Outlook
                // shows it.
                bool sppItem = ((docType & DocType.Spp) == DocType.Spp) || Globals.IsSppUrlGroup();
                bool isDir = (docType & DocType.Folder) == DocType.Folder;
                retVal = (_appType != ADDOMSOType.acOutlook) && sppItem && !isDir;
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
            }

        /// <summary>
        /// Determines whether the mails check in button is visible in Outlook.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool BtnOutlookSyn_GetVisible(IRibbonControl control)
        {
            // The context is cast to an Outlook Folder without a try block. Its path is also
            // stored in _selectedFolderPath.
            var folderPath = ((Folder)control.Context).FullFolderPath;
            _selectedFolderPath = folderPath;
            var inbox = mapiNameSpace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            // InboxLevels from the current user's registry sets how deep under the Inbox folders
            // are collected. Empty or above 9 falls back to 3, so "5" gives 5, "12" gives 3, and a
            // missing value gives 3.
            FolderLevel = WelralinRegistry.ReadCurrentUser("SyncFolders", "InboxLevels");
            if (FolderLevel.IsNullOrEmpty() || Convert.ToInt16(FolderLevel) > 9)
            {
                level = 3;
            }
            else
            {
                level = Convert.ToInt16(FolderLevel);
            }

            // This is a substring test on the full folder path. Only paths containing the Inbox
            // name go on to the exact comparison.
            if (folderPath.Contains(inbox.Name))
            {
                inbox = mapiNameSpace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
                // The list is recreated empty right before EnumerateFolders, so only folders added
                // during this call can match the selected path.
                listFoldersSelection = new List<Folder>();
                EnumerateFolders(inbox, level, true);
                var selectedInbox = listFoldersSelection.Where(x=>x.FullFolderPath == folderPath).FirstOrDefault();
               
                if (selectedInbox != null)
                {
                    return true;
                }

                return false;
            }

            return false;
    }

        /// <summary>
        /// Determines whether the mails check in buttons are visible in Outlook.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool ButtonOutlook_GetVisible(IRibbonControl control)
        {
            // Starts as visible and turns false on the first selected item that is not a MailItem.
            // The loop runs from 1 because Outlook collections are 1-based. An empty selection, or
            // a context that is not a Selection, leaves the button visible.
            bool retVal = true;
            try
            {
                if (control.Context is Selection)
                {
                    var selItems = control.Context as Selection;
                    for (int idx = 1; idx <= selItems.Count; idx++)
                    {
                        if (!(selItems[idx] is MailItem))
                        {
                            retVal = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the CheckInAsNewIfs button is visible.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool BtnCheckInNewIfs_GetVisible(IRibbonControl control)
        {
            // Mirrors BtnCheckInNewSpp_GetVisible for IFS. With no documents it is visible unless
            // an SPP URL group exists. Otherwise it needs a non-Outlook host, no Spp bit, no SPP
            // URL group and no Folder bit.
            bool retVal = false;
            try
            {
                if (_applicationObject.DocumentsCount() == 0)
                {
                    retVal = !Globals.IsSppUrlGroup()
                        ;
                    return retVal;
                }

                var docType = Globals.GetDocumentType();
                bool sppItem = ((docType & DocType.Spp) == DocType.Spp) || Globals.IsSppUrlGroup();
                bool isDir = (docType & DocType.Folder) == DocType.Folder;
                retVal = (_appType != ADDOMSOType.acOutlook) && !sppItem && !isDir;
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the CheckInAsNewRev button is visible.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool BtnCheckInAsRev_GetVisible(IRibbonControl control)
        {
            // Requires both the IFS check-in conditions and no SPP URL group.
            bool sppUrlGroup = Globals.IsSppUrlGroup();
            return BtnCheckInNewIfs_GetVisible(control) && !sppUrlGroup;
        }

        /// <summary>
        /// Determines whether the Existing document button is visible.
        /// Checks if the Sharepoint Portal Server document is selected.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool Button_SppExistVisible(IRibbonControl control)
        {
            // Needs both the Spp and the Folder bit. For example, Spp|Folder shows the button and
            // Spp alone hides it. With no documents it returns false.
            bool retVal = false;
            try
            {
                if (_applicationObject.DocumentsCount() == 0) { return false; }

                var docType = Globals.GetDocumentType();
                retVal = ((((docType & DocType.Spp) == DocType.Spp) && ((docType & DocType.Folder) == DocType.Folder)));
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the Existing document button is visible.
        /// Checks if the IFS document is selected.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool Button_IfsExistVisible(IRibbonControl control)
        {
            // Same rule as Button_SppExistVisible with the Ifs bit: both Ifs and Folder must be
            // set.
            bool retVal = false;
            try
            {
                if (_applicationObject.DocumentsCount() == 0) { return false; }

                var docType = Globals.GetDocumentType();
                retVal = (((docType & DocType.Ifs) == DocType.Ifs) && ((docType & DocType.Folder) == DocType.Folder));
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the Existing document button is visible.
        /// Checks if the Sharepoint Portal Server document is selected or if the SPP Url group is defined.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool Button_SppVisible(IRibbonControl control)
        {
            // Visible for a document with the Spp bit. It is also visible for a document without
            // the Ifs bit when an SPP URL group exists. For example, docType with neither bit plus
            // a group shows it, while the Ifs bit plus a group hides it.
            bool retVal = false;
            try
            {
                if (_applicationObject.DocumentsCount() == 0) { return false; }

                var docType = Globals.GetDocumentType();
                bool ifsUrlGroup = (((docType & DocType.Ifs) != DocType.Ifs) && (Globals.IsSppUrlGroup()));
                retVal = (((docType & DocType.Spp) == DocType.Spp) || ifsUrlGroup);
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the Existing document button is visible.
        /// Checks if the IFS document is selected or if the IFS Url group is defined.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool Button_IfsVisible(IRibbonControl control)
        {
            // Despite its name, sppUrlGroup here is true when the document lacks the Spp bit and
            // no SPP URL group exists. The button shows for the Ifs bit or for that case, so a
            // plain document shows it only without an SPP URL group.
            bool retVal = false;
            try
            {
                if (_applicationObject.DocumentsCount() == 0) { return false; }

                var docType = Globals.GetDocumentType();
                bool sppUrlGroup = (((docType & DocType.Spp) != DocType.Spp) && (!Globals.IsSppUrlGroup()));
                retVal = (((docType & DocType.Ifs) == DocType.Ifs) || sppUrlGroup);
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the Search table is visible.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool ButtonSearch_GetVisible(IRibbonControl control)
        {
            // The search executable is looked for next to this assembly. If the directory is null,
            // the bare file name is checked. Both a ButtonSearch config entry and the file must be
            // present.
            bool retVal = false;
            try
            {
                string srgExeLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", "WelveVia.UI.exe");
                retVal = (Globals.Instance.ConfigObjects != null && Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == ConfigItems.ButtonSearch) && File.Exists(srgExeLocation));
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the Search table is visible.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool ButtonSearchUrl_GetVisible(IRibbonControl control)
        {
            // Complements ButtonSearch_GetVisible. It shows when ButtonSearch is configured but
            // the executable is missing, or for an SPP document or a non-IFS document in an SPP
            // URL group. Unlike most getters, it does not check DocumentsCount first.
            bool retVal = false;
            try
            {
                string srgExeLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", "WelveVia.UI.exe");
                var docType = Globals.GetDocumentType();
                bool sppDocument = ((docType & DocType.Spp) == DocType.Spp);
                bool sppUrlGroupDocument = (((docType & DocType.Ifs) != DocType.Ifs) && (Globals.IsSppUrlGroup()));
                retVal = ((Globals.Instance.ConfigObjects != null && Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == ConfigItems.ButtonSearch) &&
                                    !File.Exists(srgExeLocation))
                           || (sppDocument || sppUrlGroupDocument));
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the properties button in the calling application (not Outlook) is visible.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool Button_IfsModeVisible(IRibbonControl control)
        {
            // Uses the same rule as Button_IfsVisible when documents are open. The difference is
            // that with no documents it shows unless an SPP URL group exists, instead of returning
            // false.
            bool isVisible = false;
            try
            {
                if (_applicationObject.DocumentsCount() == 0)
                {
                    isVisible = !Globals.IsSppUrlGroup();
                    return isVisible;
                }

                var docType = Globals.GetDocumentType();
                bool ifsItem = ((docType & DocType.Spp) != DocType.Spp) && (!Globals.IsSppUrlGroup());
                isVisible = (((docType & DocType.Ifs) == DocType.Ifs) || ifsItem);
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return isVisible;
        }

        /// <summary>
        /// Determines whether the properties button in Outlook is visible.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool ButtonPropertiesOutlook_GetVisible(IRibbonControl control)
        {
            // Setting ShowAllButtons to "1" under Ribbon in the current user's registry lifts the
            // config requirement; its default is "0". Outside Outlook, or when there is no mail
            // item, the result stays false.
            bool PoButtonIsVisible = false;
            try
            {
                bool PoAlwaysVisible = (WelralinRegistry.ReadCurrentUser("Ribbon", "ShowAllButtons", "0") == "1");
                // Inside the Outlook branch below poName is always the Outlook properties name;
                // the other value is never used there.
                string poName = (_appType == ADDOMSOType.acOutlook) ? "WELRALIN_DOCMAN_btnDocOutlookProperties" : "WELRALIN_DOCMAN_btnDocumentProperties";
                if (_appType == ADDOMSOType.acOutlook)
                {
                    var outlookApp = (Application)_applicationObject.Application();
                    var mailItem = ((OutlookApi)_applicationObject).GetMailItem();
                    if (mailItem == null)
                        WelralinDebug.Instance.WriteLine("[ButtonProperties_GetVisible] MailItem is null.", WELRALINTraceStatus.Warning);

                    if (mailItem != null)
                    {
                        // Needs the registry override or a config entry with that name, and in
                        // both cases a sent mail item in a window that is not an Explorer.
                        PoButtonIsVisible = (PoAlwaysVisible ||
                            (Globals.Instance.ConfigObjects != null && Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == poName))) &&
                            mailItem.Sent && !(outlookApp.ActiveWindow() is Explorer);
                        return PoButtonIsVisible;
                    }
                }
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return PoButtonIsVisible;
        }

        /// <summary>
        /// Determines whether the Existing document button is visible.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool Button_GetVisible_Release(IRibbonControl control)
        {
            bool retVal = false;
            try
            {
                // Hidden in Outlook. Elsewhere it needs a config entry for either of the two
                // release items.
                retVal = (_appType != ADDOMSOType.acOutlook) &&
                                    (Globals.Instance.ConfigObjects != null &&
                                     Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == ConfigItems.ButtonRelease || co.ConfigItem == ConfigItems.ButtonRelease2));
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the Existing document button is visible.
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool Button_GetVisible_ObjectConnection(IRibbonControl control)
        {
            bool retVal = false;
            try
            {
                // Hidden in Outlook. Elsewhere it needs the ButtonConnectionObjects config entry.
                retVal = (_appType != ADDOMSOType.acOutlook) &&
                     (Globals.Instance.ConfigObjects != null &&
                      Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == ConfigItems.ButtonConnectionObjects));
            }
            catch (Exception ex)
            {
                string message = $@"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message);
            }

            return retVal;
        }

        /// <summary>
        /// Determines whether the customProperty List button is visible.
        /// Only available, if ShowAllButtons
        /// </summary>
        /// <param name="control">The <see cref="IRibbonControl"/></param>
        /// <returns>True, if the ribbon button is visible; otherwise false.</returns>
        public bool BtnCustomPropertyList_GetVisible(IRibbonControl control)
        {
            // The result depends only on a ComboDocManTask entry in ConfigObjects; no registry
            // setting is read. This getter has no try block.
            if (Globals.Instance.ConfigObjects != null)
                return Globals.Instance.ConfigObjects.Any(co => (co.ConfigItem == ConfigItems.ComboDocManTask));
            else
                return false;
        }

        #endregion Enable & Disable Menu & Buttons & Menuitems

        #region Text for Menu & Buttons
        public string Button_GetLabel(IRibbonControl control)
        {
            // Forwards the control's Id to the string overload, so labels are looked up by ribbon
            // control id.
            return Button_GetLabel(control.Id);
        }
        #endregion Text for Menu & Buttons
    }
}
