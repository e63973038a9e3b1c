/*
 * Drives the Connect add-in the way an Office host does: it is connected at startup to a Word or
 * Outlook application object, asked for its ribbon XML, and has its ribbon callbacks called
 * directly. Several tests log on to the ERP and insert rows under names made unique with a fresh
 * Guid, then delete them in a finally block. Private members such as
 * GetDynamicDialogStartupConditions, CheckInSyncFolderAttachments and the Qat helpers are reached
 * through reflection. The Office objects' shared call log is cleared before an action, so that
 * assertions on it see only what that action recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Dorvalin.DocMan.Properties;
using Dorvalin.DocMan.Qat;
using Extensibility;
using JaltaRix;
using Microsoft.Office.Interop;
using Microsoft.Office.Core;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using Xunit;
using Word = Microsoft.Office.Interop.Word;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Dorvalin.DocMan.Tests
{
    // The add-in as the host joins it: connected to a stand-in application, asked for its ribbon, its callbacks called.
    public class ConnectTests
    {
        /// <summary>
        /// Startup mode with a null add-in instance and an empty custom array; every test that
        /// needs a connected add-in goes through here.
        /// </summary>
        private static Connect Connected(object application)
        {
            var connect = new Connect();
            // OnConnection takes custom by ref, so it has to be a local variable.
            Array custom = new object[0];
            connect.OnConnection(application, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            return connect;
        }

        [Fact]
        public void BothRibbonsNameOnlyCallbacksThatConnectHas()
        {
            var methods = typeof(Connect).GetMethods(BindingFlags.Public | BindingFlags.Instance).Select(m => m.Name).ToList();
            foreach (var xml in new[] { Resources.Ribbon, Resources.Ribbon2010 })
            {
                // Any attribute whose name starts with "on" or "get" counts as a callback, e.g.
                // onAction="BtnX" or getLabel="Button_GetLabel". Only method names are compared,
                // not their signatures.
                var callbacks = XDocument.Parse(xml).Descendants().SelectMany(e => e.Attributes())
                    .Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get")).Select(a => a.Value).Distinct().ToList();
                Assert.NotEmpty(callbacks);
                // Except leaves the callback names that Connect lacks, so an empty result means
                // every one resolves.
                Assert.Empty(callbacks.Except(methods));
            }
        }

        [Fact]
        public void EachHostsRibbonHoldsItsOwnControlsAndEveryLabelIsFound()
        {
            // Each host is paired with the ribbon id it asks for.
            foreach (var (application, ribbonId) in new (object, string)[] { (new Word.ApplicationClass(), "Microsoft.Word.Document"), (new Outlook.ApplicationClass(), "Microsoft.Outlook.Explorer") })
            {
                var connect = Connected(application);
                var controls = XDocument.Parse(connect.GetCustomUI(ribbonId)).Descendants().Where(e => e.Attribute("id") != null).ToList();

                // The new-mail check-in button must appear in Outlook's ribbon and be absent from
                // Word's.
                Assert.Equal(application is Outlook.ApplicationClass, controls.Any(e => (string)e.Attribute("id") == "btnCheckInNewMailItems"));
                // A null label becomes "", so the assertion fails cleanly instead of throwing on
                // null.
                Assert.All(controls.Where(e => e.Attribute("getLabel") != null), e => Assert.NotEmpty(connect.Button_GetLabel((string)e.Attribute("id")) ?? ""));
            }
        }

        [Fact]
        public void DocumentButtonsShowInWordAndNotInOutlook()
        {
            var control = new RibbonControlClass("btnCreateNewDocument");

            Assert.True(Connected(new Word.ApplicationClass()).Button_GetVisible(control));
            Assert.False(Connected(new Outlook.ApplicationClass()).Button_GetVisible(control));
        }

        [Fact]
        public void ALogonShowsTheButtonsWhosePresentationObjectsTheErpGrantsTheUser()
        {
            var connect = Connected(new Word.ApplicationClass());
            // Loading the ribbon first gives the logon event a ribbon to invalidate.
            connect.Ribbon_OnLoad(new RibbonUIClass());
            var data = Erp.LogOn();
            // A fresh role name keeps repeated runs from colliding. The same role is granted the
            // presentation object of btnRelease.
            string role = "R" + Guid.NewGuid().ToString("N");
            data.Execute("begin INSERT INTO &AO.FND_USER_ROLE (identity, role) VALUES (:A, :B); " +
                         "INSERT INTO &AO.PRES_OBJECT_GRANT (po_id, role) VALUES ('WELRALIN_DOCMAN_btnRelease', :B); end;", Globals.AGlobal._gConnection.UserID, role);
            try
            {
                Globals.InvalidateEnvironment();
                // Clearing the log just before the logon means a Ribbon.Invalidate found
                // afterwards came from the logon.
                StandIn.Log.Clear();
                Events.Instance.InvokeOnLogon(true);

                Assert.Contains("Ribbon.Invalidate", StandIn.Log);
                Assert.True(connect.Button_GetVisible_Release(new RibbonControlClass("btnRelease")));
                // This test grants nothing for the connection-objects button, and it is expected
                // to be hidden.
                Assert.False(connect.Button_GetVisible_ObjectConnection(new RibbonControlClass("btnConnectionObjects")));
            }
            finally
            {
                // The role row is removed by its unique name even when an assertion failed.
                data.Execute("begin DELETE FROM &AO.FND_USER_ROLE WHERE role = :A; end;", role);
                Globals.InvalidateEnvironment();
            }
        }

        // The check-in dialog kept in the user's profile (section User/Telbera/DynamicDialog) is what new documents and check-ins get.
        [Fact]
        public void TheDialogStoredInTheUsersProfileIsTheOneLoaded()
        {
            var data = Erp.LogOn();
            string profile = "P" + Guid.NewGuid().ToString("N");
            // A profile row for the user plus one value, DYNAMIC_DIALOG_XML = "<DynamicDialog/>",
            // under section User/Telbera/DynamicDialog.
            data.Execute("begin INSERT INTO &AO.FNDRR_USER_CLIENT_PROFILE (identity, profile_id) VALUES (:A, :B); INSERT INTO &AO.FNDRR_CLIENT_PROFILE_VALUE " +
                         "(profile_id, profile_section, profile_entry, profile_value) VALUES (:B, 'User/Telbera/DynamicDialog', 'DYNAMIC_DIALOG_XML', '<DynamicDialog/>'); end;",
                         Globals.AGlobal._gConnection.UserID, profile);
            try
            {
                // The private method is invoked on a fresh Connect with the logged-on data object,
                // and must return the stored XML unchanged.
                var conditions = (DynamicDialogStartupConditions)typeof(Connect).GetMethod("GetDynamicDialogStartupConditions", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(new Connect(), new object[] { data });
                Assert.Equal("<DynamicDialog/>", conditions.DYNAMIC_DIALOG_XML);
            }
            finally { data.Execute("begin DELETE FROM &AO.FNDRR_USER_CLIENT_PROFILE WHERE profile_id = :A; end;", profile); }
        }

        [Fact]
        public void QuickAccessToolbarIsMergedOncePerUserAndKeepsTheOtherUsersMarks()
        {
            // The registry value starts with another user's mark only, overwriting any mark left
            // by an earlier run.
            WelralinRegistry.WriteCurrentUser("Ribbon", "WordQatInjected", "someone=True", false, "");

            new WordQat(null).Inject();

            // Inject appends this user's mark to the ", "-separated list, e.g. "someone=True"
            // becomes "someone=True, <user>=True".
            Assert.Equal(new[] { "someone=True", Environment.UserName + "=True" },
                WelralinRegistry.ReadCurrentUser("Ribbon", "WordQatInjected").Split(new[] { ", " }, StringSplitOptions.None));
        }

        // Each of our toolbar's controls joins the user's toolbar beside the user's own control (if any), and merging again adds none twice.
        [Fact]
        public void MergingTheToolbarKeepsTheUsersControlsAndAddsEachOfOursOnce()
        {
            // OurQat is read anew on each call, so every merge gets an unchanged copy of our
            // toolbar.
            XDocument Ours() => (XDocument)typeof(BaseQat).GetMethod("OurQat", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { "Qat" });
            // The two-XDocument overload of Merge is picked by its parameter types. Merge changes
            // its first argument, which the assertion then reads.
            var merge = typeof(BaseQat).GetMethod("Merge", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(XDocument), typeof(XDocument) }, null);
            string[] Controls(XDocument qat) => qat.Descendants().Where(e => e.Name.LocalName == "control").Select(e => (string)e.Attribute("idQ")).ToArray();
            // Two cases: a user toolbar with no controls, and one holding mso:FileSave.
            foreach (var users in new[] { new string[0], new[] { "mso:FileSave" } })
            {
                var theirs = Ours();
                var shared = theirs.Descendants().Single(e => e.Name.LocalName == "sharedControls");
                // The user's controls reuse the element name of our first shared control, so they
                // carry the same namespace.
                var name = shared.Elements().First().Name;
                shared.RemoveNodes();
                foreach (var id in users)
                    shared.Add(new XElement(name, new XAttribute("idQ", id), new XAttribute("visible", "true")));

                merge.Invoke(null, new object[] { theirs, Ours() });
                // The second merge must add nothing, which the equality below checks.
                merge.Invoke(null, new object[] { theirs, Ours() });

                // The expected order is the user's controls first, then ours, e.g. mso:FileSave
                // followed by each of our controls.
                Assert.Equal(users.Concat(Controls(Ours())), Controls(theirs));
            }
        }

        [Fact]
        public void CheckingTheUnreadMailsMarksThoseTheArchiveHoldsUnderTheirMessageId()
        {
            var data = Erp.LogOn();
            var outlook = new Outlook.ApplicationClass();
            var connect = Connected(outlook);
            Array custom = new object[0];
            connect.OnStartupComplete(ref custom);
            // The document class is "M" plus 8 hex characters, and the mail folder in the temp
            // path carries the same name.
            string cls = "M" + Guid.NewGuid().ToString("N").Substring(0, 8), folder = Path.Combine(Path.GetTempPath(), cls);
            data.Execute("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:A, 'Mails'); end;", cls);
            Directory.CreateDirectory(folder);
            Outlook.MailItemClass Received(string subject, bool filed)
            {
                var mail = new Outlook.MailItemClass { Subject = subject, SenderName = "Ann", SenderEmailAddress = "ann@example.com" };
                outlook.Receive(mail);
                if (filed)
                {
                    // Filed as 010's check-in files a mail: saved as .msg and checked in under its message id.
                    mail.SaveAs(Path.Combine(folder, subject + ".msg"), Outlook.OlSaveAsType.olMSG);
                    // The saved .msg file is described as an ORIGINAL of that class; the check-in
                    // below uses state PRELIMINARY.
                    var doc = new WelralinDocumentInfo { Class = cls, Title = subject, LocalPath = folder, LocalFileName = subject + ".msg", FileExt = "MSG", Type = "ORIGINAL" };
                    doc.SetMailId(Globals.GetMessageId(mail), string.Empty);
                    // On failure the assertion message is the data object's last error.
                    Assert.True(data.CreateAndCheckInDocument(doc, "PRELIMINARY", string.Empty, out _), data.GetLastError());
                }
                return mail;
            }
            var filedUnread = Received("Order 7", true);
            var filedRead = Received("Order 8", true);
            var unfiled = Received("Order 9", false);
            // The filed mail that has been read must be skipped by the check.
            filedRead.UnRead = false;

            connect.BtnCheckMailUnreadOnAction(null);

            // Only the filed unread mail gets the checked-in category; the read one and the
            // unfiled one keep no categories.
            Assert.Equal(new[] { Globals.CheckedInCategory, null, null }, new[] { filedUnread, filedRead, unfiled }.Select(m => m.Categories));
        }

        // A sync folder's attachment that the archive refuses takes the attachment mark off its mail, and only that mark.
        [Fact]
        public void ARefusedAttachmentTakesOnlyItsMarkOffTheMail()
        {
            Erp.LogOn();
            string file = Path.Combine(Path.GetTempPath(), "notes" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".xyz");
            File.WriteAllText(file, "notes");
            var mail = new Outlook.MailItemClass { Subject = "Notes", Categories = Globals.CheckedInAttachmentCategory + ", Urgent" };
            var attachment = mail.Attachments.Add(file, null, null, null);
            // The file name is made unique with part of a Guid.
            var info = new WelralinDocumentInfo { Class = "TP", Title = Path.GetFileNameWithoutExtension(file), FileExt = ".xyz" };

            // The arguments are positional: the attachment list, the matching document info list,
            // the message id, two flags, the mail and null.
            typeof(Connect).GetMethod("CheckInSyncFolderAttachments", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new Connect(), new object[]
                { new System.Collections.Generic.List<Outlook.Attachment> { attachment }, new System.Collections.Generic.List<WelralinDocumentInfo> { info }, "<notes@example.com>", false, true, mail, null });

            // "<attachment category>, Urgent" split on commas and trimmed must leave ["Urgent"],
            // so the other category survives.
            Assert.Equal(new[] { "Urgent" }, mail.Categories.Split(',').Select(c => c.Trim()));
        }
    }
}
