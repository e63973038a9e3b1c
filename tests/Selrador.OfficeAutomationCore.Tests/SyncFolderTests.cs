/*
 * Builds the data the Outlook folder sync needs, then runs its count and download steps. A
 * logged-on DataAccess creates a document class and a customer order. A mail saved as .msg is
 * checked in under that class and connected to the order by its key, and an Inbox subfolder named
 * after the class is the target. SyncFolderViewModel gets the folder path, the object key, the
 * class and the format. CountCommand runs first, then DoWork is invoked directly with empty event
 * arguments.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using JaltaRix;
using Selrador.OfficeAutomationCore.GUI;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Selrador.OfficeAutomationCore.Tests
{
    // The Outlook folder sync against the ERP stand-in (stubs/erp/setup.sh) and the Outlook stand-in: the mails checked in
    // to the ERP and connected to the folder's object are counted, then downloaded and put into the folder.
    public class SyncFolderTests
    {
        [Fact]
        public void TheObjectsMailsAreCountedAndSyncedIntoTheFolder()
        {
            ErpStandIn.WriteSettings();
            // The shared connection is set again, and _gDbAccess is cleared, before a new
            // DataAccess logs on.
            Globals.AGlobal._gConnection = ErpStandIn.Connection();
            Globals.AGlobal._gDbAccess = null;
            var data = new JaltaRix.DataAccess();
            Assert.True(data.LogOn(false), data.GetLastError());
            // The class, order number and folder all come from one random name. For example,
            // S0A1B2C3D gives order COS0A1B2C3D and the folder S0A1B2C3D\ under the temp path.
            string cls = "S" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant(), order = "CO" + cls, folder = Path.Combine(Path.GetTempPath(), cls + "\\");
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Mails'); INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:O, 'Planned'); end;" };
            cmd.Columns.Add(new DBAttribute("C", cls, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            cmd.Columns.Add(new DBAttribute("O", order, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(data.ExecuteDbCommand(cmd), data.GetLastError());

            // A mail saved from Outlook, checked in and connected to the order.
            var outlook = new Outlook.ApplicationClass();
            var mail = (Outlook.MailItemClass)outlook.CreateItem(Outlook.OlItemType.olMailItem);
            mail.Subject = "Order " + order;
            Directory.CreateDirectory(folder);
            mail.SaveAs(Path.Combine(folder, "order.msg"), Outlook.OlSaveAsType.olMSG);
            // LocalPath already ends in a separator and is used as given.
            var doc = new WelralinDocumentInfo { Class = cls, LocalPath = folder, LocalFileName = "order.msg", OriginalFileName = "order.msg", FileExt = "MSG", Title = mail.Subject, FormatSize = "A4", Language = "en" };
            Assert.True(data.CreateAndCheckInDocument(doc, "", "", out bool canceled) && !canceled, data.GetLastError());
            // The key is written as KEY=value^, the same string the view model receives below, so
            // the sync finds this connection.
            data.AddObjectConnection(doc, "CustomerOrder", "ORDER_NO=" + order + "^");
            var target = (Outlook.MAPIFolder)outlook.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Folders.Add(cls);

            var sync = new SyncFolderViewModel(target.FullFolderPath, "ORDER_NO=" + order + "^", cls, "A4");
            sync.CountCommand.Execute(null);
            // Counting fills DownloadText from the resource format with the count, here one mail.
            Assert.Equal(string.Format(Properties.Resources.textCombinationCountNoFormat, 1), sync.DownloadText);
            // DoWork is the background worker's handler. Invoking it by reflection runs the
            // download on the test thread with no sender.
            typeof(SyncFolderViewModel).GetMethod("DoWork", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sync, new object[] { null, new DoWorkEventArgs(null) });

            // A finished run shows the completion text, progress at 100 and no error.
            Assert.Equal((Properties.Resources.textDownloadComplete, 100.0, string.Empty), (sync.DownloadText, sync.Progress, sync.ErrorText));
            Assert.Equal(new[] { mail.Subject }, target.Items.Cast<Outlook.MailItem>().Select(m => m.Subject));
        }
    }
}
