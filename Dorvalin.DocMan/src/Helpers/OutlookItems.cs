/*
 * Checks Outlook mail into the document manager through Connect, along two paths. AddItem_Startup
 * scans a folder's existing mails on a worker thread and checks in each sent mail that is not yet
 * stored. ItemAdded handles one new item by putting its check-in on a static blocking queue, which
 * the loop started by the constructor drains. Both paths act only when the global connection's
 * environment matches the sync folder's selected environment. Both keep a per-folder-path counter
 * in Connect.CheckinMailObjs; when that counter is zero, they clear the folder's entries in
 * Connect.CheckinMailDocsList before raising it. Folder and outlookSyncFolder must be set before
 * AddItem_Startup, because the scan reads both.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using _Application = Microsoft.Office.Interop.Outlook._Application;
using Welralin.Fnd.Base;
using ObdeTra;
using Dorvalin.DocMan.Properties;
using System.Windows.Threading;
using System.Threading.Tasks;
using WelveVia;
using Microsoft.Office.Core;
using WelralinFndWPF.Notifications;
using JaltaRix;
using static JaltaRix.Globals;

namespace Dorvalin.DocMan.Helpers
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using ObdeTra;

    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Outlook;

    public partial class OutlookItems
    {
        public List<OutlookItems> ListOutlookItems = new List<OutlookItems>();
        private List<MailItem> _mailItems = new List<MailItem>();
        /// <summary>
        /// Holds the folder's Items collection as read by AddItem_Startup.
        /// </summary>
        private Items items = null;
        public MAPIFolder Folder { get; set; }

        public Items notcheckedinMailItems { get; set; }

        /// <summary>
        /// Written by SetDetails and by the startup scan, which sets it back to null when it
        /// finishes, so queued work must not read this field later.
        /// </summary>
        public OutlookSyncCheckinProperties outlookSyncCheckinProperties;

        public string MessageId { get; set; }

        public WelralinOutlookSync outlookSyncFolder { get; set; }

        public OutlookItems()
        {
            // Each construction starts another endless consumer loop on the thread pool, and all
            // loops take from the same static queue, so a queued entry is run by whichever loop
            // takes it first.
            Task.Run(
                () =>
                    {
                        ProcessNewItems();
                    });
        }

        public async System.Threading.Tasks.Task AddItem_Startup(bool alwaysdefault, string folderPath, WelralinOutlookSync syncFolder)
        {
            // Reads the Items collection on the calling thread; the scan then runs on a pool
            // thread, and the returned task completes once the scan's check-in calls have
            // returned.
            items = Folder?.Items;
            await Task.Run(() => GetAllItemsNotcheckedin(items, alwaysdefault, folderPath, syncFolder));
        }

        #region Handle Sub-Route of MainWindow

        /// <summary>
        /// Get notification if a new Outlook mail item is created.
        /// Check if the item is a mailitem and if autocheckin of mails enabled.
        /// </summary>
        /// <param name="Item">the new Outlook item</param>
        /// <param name="syncFolder">the corresponding connector Outlook folder</param>
        private void ItemAdded(object Item, string folderPath, WelralinOutlookSync syncFolder)
        {
            Connect connect = new Connect();
            // Settings are reloaded for folderPath on every new item; a null result leaves
            // outlookSyncFolder unchanged for the environment comparison, after which the method
            // returns before doing anything else.
            WelralinOutlookSync syncFolder1 = connect.ReloadSyncFolders(folderPath);
            if (syncFolder1 != null)
                this.outlookSyncFolder = syncFolder1;

            if (AGlobal._gConnection.Environment == this.outlookSyncFolder.SelectedEnvironment)
            {

                if (syncFolder1 == null)
                    return;

                if (Item is MailItem == false)
                {

                    // Any item that is not a MailItem ends here with a not-supported notification
                    // that closes after 4000 ms.
                    var message = new WelralinFndWPF.Notifications.Notification(Dorvalin.DocMan.Properties.Resources.msgOfficeAutomationSuite_Text, null, Dorvalin.DocMan.Properties.Resources.msgItemNotSupported);
                    message.Show();
                    message.Timeout = 4000;
                    return;
                }

                MailItem mail = Item as MailItem;

                // Wenn die E-Mail noch NICHT verschickt wurde,...

                if (mail.Sent == false)
                {
                    // An unsent mail, such as a draft, is logged as an error and shown in an error
                    // notification, and is not checked in.
                    string message = string.Format(Dorvalin.DocMan.Properties.Resources.msgMailNotSent, mail.Subject);
                    WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.ATS_ERROR);
                    var notification = new WelralinFndWPF.Notifications.Notification(Dorvalin.DocMan.Properties.Resources.msgOfficeAutomationSuite_Text, "", null);
                    notification.Show();
                    notification.SetCompleted(WelralinFndWPF.Notifications.NotificationProgressState.Error, message);
                    notification.Timeout = 4000;
                    return;
                }

                JaltaRix.DataAccess dataAccess = new JaltaRix.DataAccess();
                var messageId = JaltaRix.Globals.GetMessageId(mail);
                // The message ID is the lookup key: a non-null result means the mail is already
                // stored, and then nothing further happens for this item.
                JaltaRix.MailItemProperties mailProperties = dataAccess.GetMailItem(messageId, string.Empty);
                // AlwaysUseDefaultValues is a string: null or empty counts as "false", "true" and
                // "false" parse in any case, and any other text makes Convert.ToBoolean throw
                // FormatException.
                bool alwaysDefault = Convert.ToBoolean(!string.IsNullOrEmpty(this.outlookSyncFolder.AlwaysUseDefaultValues) ? this.outlookSyncFolder.AlwaysUseDefaultValues : "false");



                if (mailProperties == null)
                {
                    if (!alwaysDefault)
                    {

                        // Counter per folder path of mails waiting for check-in. For example, a
                        // counter of 0 means the last batch is done, so the folder's old
                        // CheckinMailDocsList entries are removed and the counter then becomes 1
                        // for this mail.
                        CheckInMailObject checkInMailObject = Connect.CheckinMailObjs?.FirstOrDefault(x => x?.FolderPath == folderPath);

                        if (checkInMailObject != null)
                        {
                            //reset count if it approches zero
                            if (checkInMailObject.CheckInMailCount == 0)
                            {
                                Connect.CheckinMailDocsList?.RemoveAll(x => x?.DocFolderPath == folderPath);
                            }
                        }
                        else
                        {
                            //intialize new if it doesn't exist.
                            checkInMailObject = new CheckInMailObject()
                            {
                                FolderPath = folderPath,
                                CheckInMailCount = 0
                            };
                            Connect.CheckinMailObjs?.Add(checkInMailObject);
                        }

                        // Raised before SetDetails, which takes it back down when check-in is
                        // disabled.
                        checkInMailObject.CheckInMailCount++;

                        SetDetails(outlookSyncFolder, Item, folderPath);
                    }
                    else
                    {
                        // With default values always used, nothing is added to the counter here,
                        // yet SetDetails still lowers an existing counter when check-in is
                        // disabled.
                        SetDetails(outlookSyncFolder, Item, folderPath);
                    }
                }


            }
        }

        /// <summary>
        /// Sets the Details to check-in the mail item
        /// </summary>
        /// <param name="outlookSyncFolder">the current associated Outlook folder</param>
        /// <param name="Item">the Outlook item</param>
        /// <param name="folderPath">the associated Document Manager folder</param>
        private void SetDetails(WelralinOutlookSync outlookSyncFolder, object Item, string folderPath)
        {
            // Reads the settings fresh from the sync folder on each call and stores them in the
            // shared field.
            outlookSyncCheckinProperties = outlookSyncFolder.GetSyncProperties();

            if (outlookSyncCheckinProperties.Enabled)
            {

                // The queued lambda captures this local copy, so the work keeps these settings
                // even after the field is replaced, or set to null by the startup scan.
                var checkinProperties = outlookSyncCheckinProperties;
                // Only enqueues: a consumer loop runs the check-in later on the thread pool, so
                // ItemAdded returns without waiting for it.
                _newItemsCollection.Add(() => MailCheckinOnAction(checkinProperties, Item, folderPath));
            }
            else
            {
                // Check-in is disabled, so the increment made by ItemAdded for this folder path is
                // taken back; for example, 0 before the mail, 1 after ItemAdded, and 0 again here.
                CheckInMailObject checkInMailObject = Connect.CheckinMailObjs?.FirstOrDefault(x => x?.FolderPath == folderPath);
                if (checkInMailObject != null)
                    checkInMailObject.CheckInMailCount = checkInMailObject.CheckInMailCount - 1;
            }
        }

        /// <summary>
        /// Static, so items from every instance land in one queue in arrival order; each entry is a
        /// factory that starts the check-in task when it is invoked.
        /// </summary>
        private static BlockingCollection<Func<Task>> _newItemsCollection = new BlockingCollection<Func<Task>>();

        /// <summary>
        /// Creates a loop to handle new Outlook items
        /// </summary>
        private static async void ProcessNewItems()
        {
            while (true)
            {
                try
                {
                    // Take blocks this pool thread until an entry arrives, and Task.Run invokes
                    // the factory and unwraps its task; awaiting it means each loop runs one
                    // check-in at a time.
                    var th = Task.Run(_newItemsCollection.Take());
                    await th;
                }
                catch (System.Exception ex)
                {
                    // A failing check-in is only logged, and the loop goes on with the next entry.
                    WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.ATS_ERROR);
                }
            }

        }

        private async System.Threading.Tasks.Task MailCheckinOnAction(OutlookSyncCheckinProperties outlookSyncCheckinProperties, Object Item, string folderPath)
        {
            Connect connect = new Connect();
            // Passes false as the second argument, where the startup scan passes true.
            connect.MailCheckinOnAction(outlookSyncCheckinProperties, false, Item, folderPath);
        }
        #endregion

        #region Get Notcheckedin Items on startup

        private void GetAllItemsNotcheckedin(Items items, bool alwaysdefault, string folderPath, WelralinOutlookSync syncFolder)
        {
            // Does nothing when the global connection's environment differs from this sync
            // folder's selected environment.
            if (AGlobal._gConnection.Environment == syncFolder.SelectedEnvironment)
            {

                _dataAccess = new JaltaRix.DataAccess();
                // Settings come from the outlookSyncFolder property, not the syncFolder argument,
                // and the caller's alwaysdefault value overrides the one they carry.
                this.outlookSyncCheckinProperties = outlookSyncFolder.GetSyncProperties();
                outlookSyncCheckinProperties.AlwaysUseDefault = alwaysdefault;
                if (outlookSyncCheckinProperties.Enabled)
                {
                    Connect connect = new Connect();

                    // Mails are collected during the scan and checked in only after it, so the
                    // folder's counter already includes every collected mail when the first
                    // check-in starts.
                    List<MailItem> _notcheckedinMailItems = new List<MailItem>();

                    // Only MailItems of the folder are scanned; other item types are skipped.
                    foreach (MailItem mail in items.OfType<MailItem>())
                    {

                        if (mail.Sent == false)

                        {
                            WelralinDebug.Instance.WriteLine(string.Format(Dorvalin.DocMan.Properties.Resources.msgMailNotSent, mail.Subject), WELRALINTraceStatus.ATS_ERROR);
                            continue;
                        }


                        var messageId = JaltaRix.Globals.GetMessageId(mail);

                        if (_dataAccess.GetMailItem(messageId, string.Empty) == null)
                        {

                            // The counting path applies unless default values are used for whole
                            // mails; with alwaysdefault set and attachments-only check-in off, the
                            // mail is collected without touching the counter, and both branches
                            // collect it.
                            if (!alwaysdefault || (alwaysdefault && outlookSyncCheckinProperties.CheckinAttachmentsOnly == true))
                            {

                                // Works like the counter in ItemAdded, and raises it once for each
                                // collected mail; for example, three new mails take it from 0 to
                                // 3.
                                CheckInMailObject checkInMailObject = Connect.CheckinMailObjs.FirstOrDefault(x => x.FolderPath == folderPath);

                                if (checkInMailObject != null)
                                {
                                    //reset count if it approches zero
                                    if (checkInMailObject.CheckInMailCount == 0)
                                    {
                                        Connect.CheckinMailDocsList.RemoveAll(x => x.DocFolderPath == folderPath);
                                    }
                                }
                                else
                                {
                                    //intialize new if it doesn't exist.
                                    checkInMailObject = new CheckInMailObject()
                                    {
                                        FolderPath = folderPath,
                                        CheckInMailCount = 0
                                    };
                                    Connect.CheckinMailObjs.Add(checkInMailObject);
                                }

                                checkInMailObject.CheckInMailCount++;

                                _notcheckedinMailItems.Add(mail);
                            }
                            else
                            {
                                _notcheckedinMailItems.Add(mail);
                            }
                        }
                        else
                        {
                            // An already stored mail without Outlook categories raises an error
                            // notification saying it is already checked in; one with categories is
                            // passed over silently.
                            if (string.IsNullOrEmpty(mail.Categories))
                            {
                                var notification = new WelralinFndWPF.Notifications.Notification(Dorvalin.DocMan.Properties.Resources.msgOfficeAutomationSuite_Text, "", null);
                                notification.Show();
                                notification.SetCompleted(WelralinFndWPF.Notifications.NotificationProgressState.Error, Dorvalin.DocMan.Properties.Resources.errorMailCheckedIn);
                                notification.Timeout = 4000;
                            }
                        }
                    }

                    if (_notcheckedinMailItems != null && _notcheckedinMailItems.Count > 0)
                    {
                        foreach (MailItem mailitem in _notcheckedinMailItems)
                        {
                            // Each collected mail is checked in on this worker thread in scan
                            // order, with true as the second argument.
                            connect.MailCheckinOnAction(outlookSyncCheckinProperties, true, mailitem, folderPath);
                        }
                    }
                }

                // Cleared whenever the environments match, whether or not check-in was enabled.
                outlookSyncCheckinProperties = null;
            }
        }
        #endregion
    }
}
