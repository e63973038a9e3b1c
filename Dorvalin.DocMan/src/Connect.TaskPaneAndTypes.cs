/*
 * Handles the request to show document information from the ribbon. It first logs on through a new
 * DataAccess and, if that fails, refreshes only the task pane button and stops. In Outlook it
 * reads the selected mail and its attachments and shows them in a separate properties window. In
 * other hosts it creates the custom task pane when none exists yet, then either shows it or, if it
 * is already visible, switches it to document properties and refreshes the ribbon. Any exception
 * on the way is written to the debug trace and shown to the user with its stack trace.
 */
using System;
using System.Collections.Generic;
using Extensibility;
using Microsoft.Office.Core;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Welralin.Fnd.Base;
using Dorvalin.DocMan.GUI;
using Dorvalin.DocMan.Properties;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using Task = System.Threading.Tasks.Task;

namespace Dorvalin.DocMan
{
    /// <summary>
    ///   The object for implementing an Add-in.
    /// </summary>
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        /// <summary>
        /// Four integer edge coordinates, left and top through right and bottom, as plain public
        /// fields.
        /// </summary>
        public struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        #region Callbacks

        /// <summary>
        /// Signature for a callback that receives the Outlook items to check in, the login
        /// folder-check setting as a string, and a boolean named alwaysdefault.
        /// </summary>
        public delegate void CheckinAutomaticCaller(List<Dorvalin.DocMan.Helpers.OutlookItems> listOutlookItems,
                                                    string isCheckFoldersOnLogin, bool alwaysdefault);
        #endregion Callbacks

        private delegate void RunActivateTab();

        private enum Themes16
        {
            Colorful, LightGray, DarkGray1, DarkGray, Black, White
        };

        #region Event methods
        /// <summary>
        /// Event to display Custom taskpane
        /// </summary>
        private async Task ShowTaskPaneIfClosedOrActivateIt()
        {
            try
            {
                #region Show document information
                var dataAccess = new DataAccess();
                // The result is kept in the shared field _connectionValid rather than a local, so
                // other members of the partial class see the state of the last logon.
                _connectionValid = dataAccess.LogOn();
                if (!_connectionValid) //Invalidated if we could not login!
                {
                    // Only the task pane button is invalidated, so the ribbon re-queries that one
                    // control's state after a failed logon.
                    _ribbon.InvalidateControl(BtnTaskPaneName);
                    return;
                }
                #region Outlook has own properties window.
                if (_appType == ADDOMSOType.Outlook)
                {
                    IList<MailItemProperties> mi;
                    // The using block confines the cursor switch to the time spent reading the
                    // mail and ends it even if the fetch throws.
                    using (new WelralinSwitchGlobalCursor(false))
                    {
                        MailItem item = ((OutlookApi)_applicationObject).GetMailItem();
                        mi = dataAccess.GetMailWithAttachments(item);
                    }
                    // Success is judged by DataAccess reporting no last error, not by the returned
                    // list, so an empty list with no error still opens the window.
                    if (string.IsNullOrEmpty(dataAccess.GetLastError()))
                        ShowPropertiesWindow(mi);

                    else                        
                        OfficeDialog.ShowMessage(Resources.msgFailedToFetchInformationForSelectedMessage);

                    // Outlook returns here, so the task pane code below runs only for the other
                    // hosts.
                    if (_ribbon != null)
                        _ribbon.Invalidate();
                    return;
                }
                #endregion Outlook Properties Window
                else
                {
                    // The pane is created lazily; false is passed through to
                    // RefreshCustomTaskPane.
                    if (TaskPaneControl == null)
                        await RefreshCustomTaskPane(false);
                }
                #endregion Document Info
                // Checked again because the refresh may leave TaskPaneControl null, in which case
                // nothing is shown.
                if (TaskPaneControl != null)
                {
                    // For a visible pane, Mode is set and the whole ribbon is invalidated; for a
                    // hidden pane, SetVisible shows it and sets the same mode in one call.
                    if (TaskPaneControl.Visible)
                    {
                        // If task pane already was visible content should be refreshed, and also Ribbon icon updated
                        TaskPaneControl.Mode = TaskPaneMode.DocumentProperties;
                        _ribbon.Invalidate();
                    }
                    else
                        TaskPaneControl.SetVisible(true, TaskPaneMode.DocumentProperties);
                }
            }
            catch (Exception exception)
            {
                // The awaited refresh is inside the try, so its exceptions land here too; message
                // and stack trace go both to the trace as a failure and into the dialog text.
                string msg = string.Format("Exception (DocMan) - '{0}' {1}", 
                    exception.Message, exception.StackTrace);
                WelralinDebug.Instance.WriteLine(msg, WELRALINTraceStatus.Fail);
                OfficeDialog.ShowMessage(string.Format(Resources.msgErrorThrown, msg));
            }
        }
        #endregion Event methods
    }
}
