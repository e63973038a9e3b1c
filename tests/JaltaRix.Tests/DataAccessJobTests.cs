/*
 * Runs DataAccess's document jobs against an ERP database: create and check in, check out, undo,
 * read back, object connections, release, approval, quick reports, mail ids, class lists and pick
 * lists. Each test's constructor logs on through Erp.LogOn, and every test inserts its own rows
 * with &AO-prefixed SQL under names from Unique, so tests do not depend on each other's data.
 * Files are written into a per-test folder under the temp path. Results are read back either
 * through DataAccess or through direct queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using JaltaRix.ApplicationAPI;
using Welralin.Fnd.Library;
using Welralin.Fnd.Office;
using Xunit;
using static JaltaRix.Globals;

namespace JaltaRix.Tests
{
    // The settings of the ERP stand-in's environment, as the programs read them: ERP_DATABASE_URL, else this machine.
    internal static class Erp
    {
        /// <summary>
        /// Writes the settings, creates the shared AGlobal connection only the first time, then
        /// logs the given DataAccess on; a failed logon fails the test with its last error.
        /// </summary>
        public static void LogOn(DataAccess data)
        {
            ErpStandIn.WriteSettings();
            if (AGlobal._gConnection == null)
                AGlobal._gConnection = ErpStandIn.Connection();
            Assert.True(data.LogOn(false), data.GetLastError());
        }
    }

    // 012's document jobs through JaltaRix.DataAccess, against the ERP stand-in (stubs/erp/setup.sh).
    [Collection("ERP")]
    public class DataAccessJobTests
    {
        private readonly DataAccess _data = new DataAccess();

        /// <summary>
        /// xUnit builds the class once per test, so every test logs on its own DataAccess.
        /// </summary>
        public DataAccessJobTests() => Erp.LogOn(_data);

        /// <summary>
        /// Eight upper-case hex digits of a new Guid follow the prefix, as in "J" plus "3F9A0C12",
        /// so reruns do not collide with old rows.
        /// </summary>
        internal static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();

        /// <summary>
        /// Every bind is passed as a string input, and a failing block fails the test with
        /// DataAccess's last error.
        /// </summary>
        private void Sql(string plsql, params (string, string)[] binds)
        {
            var cmd = new DBCommand { CommandString = plsql };
            foreach (var (name, value) in binds) cmd.Columns.Add(new DBAttribute(name, value, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
        }

        [Fact]
        public void DocumentIsCreatedCheckedOutCheckedInReadBackAndConnected()
        {
            string cls = Unique("J"), order = Unique("CO"), folder = Path.Combine(Path.GetTempPath(), cls + "\\"); // the jobs write Windows folders: "...\\"
            Sql("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Letters'); INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:O, 'Planned'); end;", ("C", cls), ("O", order));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "letter.docx"), "first version");
            var doc = new WelralinDocumentInfo { Class = cls, LocalPath = folder, LocalFileName = "letter.docx", OriginalFileName = "letter.docx", FileExt = "DOCX", Title = "A letter", FormatSize = "A4", Language = "en" };

            Assert.True(_data.CreateAndCheckInDocument(doc, "", "", out bool canceled), _data.GetLastError());
            // The out flag reports a cancel; it must stay false.
            Assert.False(canceled);
            // The check-in writes the assigned document number into doc.
            Assert.False(string.IsNullOrEmpty(doc.No));

            // CheckOut's server step (its replace-file question is WPF, which Mono lacks).
            Assert.True(_data.CheckInAndOutDocument(doc, "CHECK_OUT", string.Empty), _data.GetLastError());
            Assert.True(_data.IsCheckedOutToMe(doc));
            // The check-out brings the stored bytes back in BinaryDataOriginal.
            Assert.Equal("first version", System.Text.Encoding.UTF8.GetString(doc.BinaryDataOriginal));
            // A second check-out by the same user is refused with the info message
            // msgCheckOutByYou.
            Assert.False(_data.CheckInAndOutDocument(doc, "CHECK_OUT", string.Empty));
            Assert.Equal(Properties.Resources.msgCheckOutByYou, _data.GetLastErrorAsInfoMessage());
            File.WriteAllText(doc.FullFileName, "second version");
            // Checking in the changed file ends the check-out, and a second check-in of the same
            // kind is refused with msgAlreadyCheckIn.
            Assert.True(_data.CheckInExisting(doc, "", false, out canceled), _data.GetLastError());
            Assert.False(_data.IsCheckedOutToMe(doc));
            Assert.False(_data.CheckInAndOutDocument(doc, "CHECK_IN_EXISTING", string.Empty));
            Assert.Equal(Properties.Resources.msgAlreadyCheckIn, _data.GetLastErrorAsInfoMessage());

            Assert.True(_data.CheckInAndOutDocument(doc, "CHECK_OUT", string.Empty));
            File.WriteAllText(doc.FullFileName, "discarded");
            // UndoCheckOut takes doc by ref and removes the local copy, so neither the check-out
            // nor the discarded text survives.
            Assert.True(_data.UndoCheckOut(ref doc), _data.GetLastError());
            Assert.False(_data.IsCheckedOutToMe(doc) || File.Exists(doc.FullFileName));

            Assert.True(_data.GetFileNameAndData(doc.Class, doc.No, doc.Sheet, doc.Rev, out byte[] data, out string fileName, "ORIGINAL"));
            // The stored original is still the second version, not the discarded one.
            Assert.Equal("second version", System.Text.Encoding.UTF8.GetString(data));

            // Object keys use the "NAME=value^" form, as in "ORDER_NO=CO1A2B3C4D^".
            _data.AddObjectConnection(doc, "CustomerOrder", "ORDER_NO=" + order + "^");
            Assert.Equal(new[] { "CustomerOrder|ORDER_NO=" + order + "^" },
                _data.GetObjectConnections(doc).Rows.Cast<DataRow>().Select(r => r["LU_NAME"] + "|" + r["KEY_REF"]));

            // Get Info as the hosts run it: the document's properties name it, the connections are read into its info.
            var info = new DocumentInfo(Guid.NewGuid().ToString(), "letter.docx");
            // Class, number, sheet and revision are each added as a text property, which
            // SetProperties then applies to the info.
            foreach (var (name, value) in new[] { ("Welralin_DocClass", doc.Class), ("Welralin_DocNo", doc.No), ("Welralin_DocSheet", doc.Sheet), ("Welralin_DocRevision", doc.Rev) })
                info.PropertiesList.PropertyCollection.Add(new WelralinDocProperty(name, value, WELRALINDocPropType.Text));
            info.SetProperties();
            var api = new WelralinCommonApi(null, null);
            api.GetConnectedObjects(ref info);
            // A single row: the one connection added above.
            Assert.Equal(1, api.Result.RowCount);
            Assert.Equal("ORDER_NO=" + order + "^", info.GetConnectedObjectValue("CustomerOrder"));
            Assert.True(info.GetConnectedObject("CustomerOrder").IsSupported);

            Assert.NotEqual("Released", _data.GetDocumentState(doc));
            Assert.True(_data.ApproveAndReleaseDocument(doc), _data.GetLastError());
            // ApproveAndReleaseDocument moves the state to Released from whatever it was before.
            Assert.Equal("Released", _data.GetDocumentState(doc));
        }

        // A check-in the ERP refuses (a file of no file type) with a work order to connect: the retry with the two-argument
        // object check (its work-order cursor) gives the server's reason again, and the pane's extension check says why.
        [Fact]
        public void ARefusedCheckInConnectedToAWorkOrderGivesTheServersReason()
        {
            string cls = Unique("X"), wo = Unique("WO"), folder = Path.Combine(Path.GetTempPath(), cls + "\\");
            Sql("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Reports'); INSERT INTO &AO.ACTIVE_SEPARATE (wo_no) VALUES (:W); end;", ("C", cls), ("W", wo));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "report.xyz"), "text");
            var doc = new WelralinDocumentInfo { Class = cls, LocalPath = folder, LocalFileName = "report.xyz", FileExt = "XYZ", Title = "Report" };
            doc.ObjectConnections.Add(new WelralinConnectionObject { ObjectNameValue = "ActiveSeparate", ObjectKeyValue = "WO_NO=" + wo + "^" });

            Assert.False(_data.CreateAndCheckInDocument(doc, "", "", out _));
            // The message starts with the server's NOFILETYPE reason, naming the extension XYZ.
            Assert.StartsWith("NOFILETYPE: No file type is defined for the extension XYZ", _data.GetLastError());
            // IsValidExtension is given ".xyz", with its dot, and also refuses it.
            Assert.False(_data.IsValidExtension(Path.GetExtension(doc.LocalFileName)));
        }

        // Check in and continue: the name asked for first is the file the check-out writes into the check-out folder;
        // a revision the user may not view is neither copied nor checked out.
        [Fact]
        public void TheCheckOutWritesTheNamedFileAndNotARevisionTheUserMayNotView()
        {
            string cls = Unique("K"), folder = Path.Combine(Path.GetTempPath(), cls + "\\");
            Sql("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Letters'); end;", ("C", cls));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "letter.docx"), "kept");
            var doc = new WelralinDocumentInfo { Class = cls, LocalPath = folder, LocalFileName = "letter.docx", FileExt = "DOCX", Title = "Letter" };
            Assert.True(_data.CreateAndCheckInDocument(doc, "", "", out _), _data.GetLastError());

            // The name is asked for before the check-out and put into LocalFileName.
            string name = _data.GetCheckOutFileName(doc);
            doc.LocalFileName = name;
            // CheckOut's server step (its file writing asks WPF questions, which Mono lacks): the file it writes is LocalFileName.
            Assert.True(_data.CheckInAndOutDocument(doc, "CHECK_OUT", string.Empty), _data.GetLastError());
            // The check-out keeps the name it was given.
            Assert.Equal(name, doc.LocalFileName);

            Assert.True(_data.UndoCheckOut(ref doc), _data.GetLastError());
            // Deleting the class's access rows takes away the user's view right for this revision.
            Sql("begin DELETE FROM &AO.DOCUMENT_ISSUE_ACCESS WHERE doc_class = :C; end;", ("C", cls));
            // Both reading the document and checking it out are refused with msgNoViewAccess.
            Assert.False(_data.GetDocument(ref doc));
            Assert.Equal(Properties.Resources.msgNoViewAccess, _data.GetLastErrorAsInfoMessage());
            Assert.False(_data.CheckInAndOutDocument(doc, "CHECK_OUT", string.Empty));
            Assert.Equal(Properties.Resources.msgNoViewAccess, _data.GetLastErrorAsInfoMessage());
        }

        [Fact]
        public void QuickReportSqlIsWrittenAndTheNewVersionKept()
        {
            string id = Unique("QR");
            Sql("begin INSERT INTO &AO.QUICK_REPORT (quick_report_id, description, sql_expression) VALUES (:I, 'Orders', 'SELECT 1 FROM dual'); end;", ("I", id));
            // The unique id is interpolated into the version query, which tells WriteQuickReport
            // which row to update.
            string versionSelect = $"SELECT objid, objversion FROM &AO.QUICK_REPORT WHERE quick_report_id = '{id}'";
            var report = new QuickReport();

            Assert.True(_data.WriteQuickReport(report, versionSelect, "SELECT order_no FROM customer_order"), _data.GetLastError());
            var row = _data.RunSqlQuery($"SELECT sql_expression, objversion FROM &AO.QUICK_REPORT WHERE quick_report_id = '{id}'").Rows[0];
            Assert.Equal("SELECT order_no FROM customer_order", row[0]);
            // The report keeps the objversion that the write produced.
            Assert.Equal(row[1], report.Version);
            // A version query that fails makes the write fail too.
            Assert.False(_data.WriteQuickReport(report, "SELECT objid FROM &AO.NO_SUCH_VIEW", "x"));
        }

        // Outlook marks the mails whose id a revision holds (ids over 100 characters are split in two columns).
        [Fact]
        public void CheckedInMailsAreFoundByTheirIds()
        {
            string cls = Unique("M"), folder = Path.Combine(Path.GetTempPath(), cls + "\\");
            Sql("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Mails'); end;", ("C", cls));
            Directory.CreateDirectory(folder);
            // The short id holds a quote. The long one, built from "<", the class, 120 x's and
            // "@mail>", is over 100 characters and so uses the split columns.
            string shortId = "<" + cls + "'short@mail>", longId = "<" + cls + new string('x', 120) + "@mail>";
            foreach (var id in new[] { shortId, longId })
            {
                File.WriteAllText(Path.Combine(folder, "mail.msg"), id);
                var doc = new WelralinDocumentInfo { Class = cls, LocalPath = folder, LocalFileName = "mail.msg", FileExt = "MSG", Title = "Mail", FormatSize = "A4", Language = "en" };
                doc.SetMailId(id, string.Empty);
                Assert.True(_data.CreateAndCheckInDocument(doc, "", "", out bool canceled) && !canceled, _data.GetLastError());
            }

            // The id that was never checked in is left out, and ordering by length puts the long
            // id first.
            Assert.Equal(new[] { longId, shortId }, _data.IsCheckedInMail(new List<string> { shortId, "<" + cls + "other@mail>", longId }).OrderByDescending(i => i.Length));
        }

        // A check-in as the panes send it (CheckInService), with streaming: the file is uploaded after the record and the check-in notification shows its progress.
        [Fact]
        public void AStreamedCheckInStoresTheFileAndShowsItsProgress()
        {
            string cls = Unique("S"), folder = Path.Combine(Path.GetTempPath(), cls + "\\");
            Sql("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Letters'); end;", ("C", cls));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "letter.docx"), "streamed");
            var doc = new WelralinDocumentInfo { Class = cls, LocalPath = folder, LocalFileName = "letter.docx", FileExt = "DOCX", Title = "Letter", Type = "ORIGINAL", LuName = "DocTitle" };
            bool canceled = false;

            // Here canceled goes by ref, and the trailing true asks for the streamed upload.
            Assert.True(_data.CreateAndCheckInDocument(doc, "PRELIMINARY", string.Empty, ref canceled, true), _data.GetLastError());
            Assert.True(_data.GetFileNameAndData(doc.Class, doc.No, doc.Sheet, doc.Rev, out byte[] data, out _, "ORIGINAL"));
            Assert.Equal("streamed", System.Text.Encoding.UTF8.GetString(data));
            // After the upload, the shared check-in notification's message reads "100%".
            Assert.Equal("100%", Instance.CheckinNotification.Message);
        }

        // A streamed check-in from temporary copies: the view file goes up as the view, not the original again.
        [Fact]
        public void AStreamedCheckInFromTemporaryCopiesUploadsTheViewFile()
        {
            string cls = Unique("V"), folder = Path.Combine(Path.GetTempPath(), cls + "\\");
            Sql("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Letters'); end;", ("C", cls));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "letter.docx"), "first version");
            var doc = new WelralinDocumentInfo { Class = cls, LocalPath = folder, LocalFileName = "letter.docx", FileExt = "DOCX", Title = "Letter", Type = "ORIGINAL" };
            Assert.True(_data.CreateAndCheckInDocument(doc, "", "", out _), _data.GetLastError());
            // Gives the revision a VIEW file row named letter.pdf, so a view can be uploaded for
            // it.
            Sql("begin INSERT INTO &AO.EDM_FILE (doc_class, doc_no, doc_sheet, doc_rev, doc_type, file_name) VALUES (:C, :N, :S, :R, 'VIEW', 'letter.pdf'); end;",
                ("C", doc.Class), ("N", doc.No), ("S", doc.Sheet), ("R", doc.Rev));
            doc.ViewExt = "PDF";
            Assert.True(_data.CheckInAndOutDocument(doc, "CHECK_OUT", string.Empty), _data.GetLastError());
            File.WriteAllText(doc.FullFileName, "second version");
            // Changing the extension gives the view's path next to the original, as letter.docx
            // becomes letter.PDF.
            File.WriteAllText(Path.ChangeExtension(doc.FullFileName, doc.ViewExt), "the view");

            Assert.True(_data.CheckInAndOutDocument(doc, "CHECK_IN_EXISTING", string.Empty, true, true), _data.GetLastError());
            Assert.True(_data.GetFileNameAndData(doc.Class, doc.No, doc.Sheet, doc.Rev, out byte[] view, out _, "VIEW"));
            // Reading the VIEW type returns the view file's text, not the original's.
            Assert.Equal("the view", System.Text.Encoding.UTF8.GetString(view));
        }

        // A field of a document the ERP has no title for: the update fails with the reason instead of throwing.
        [Fact]
        public void UpdatingAFieldOfAnUnknownDocumentFailsWithTheReason()
        {
            // Class and number come from Unique, so no title exists for them.
            var doc = new WelralinDocumentInfo { Class = Unique("U"), No = Unique("N"), Sheet = "1", Rev = "A1" };

            Assert.False(_data.UpdateDocField(doc, "TITLE", "A letter"));
            // DataAccess reports the missing OBJID and OBJVERSION as its last error.
            Assert.Equal("Cannot obtain OBJID and OBJVERSION to update document.", _data.GetLastError());
        }

        // A quick report the version query does not find: nothing is written, so the write fails.
        [Fact]
        public void WritingAQuickReportThatIsNotFoundFails()
        {
            string versionSelect = $"SELECT objid, objversion FROM &AO.QUICK_REPORT WHERE quick_report_id = '{Unique("QR")}'";

            Assert.False(_data.WriteQuickReport(new QuickReport(), versionSelect, "SELECT order_no FROM customer_order"));
        }

        // The class list leaves out the excluded classes and, with ApplyFilter, keeps those of the user's default company.
        [Fact]
        public void ClassListLeavesOutTheExcludedClassesAndThoseOfOtherCompanies()
        {
            // shown and hidden share the company prefix; hidden's description "Old letters"
            // matches the exclude filter, and other carries a different prefix.
            string company = Unique("CO"), shown = company + "-V", hidden = company + "-H", other = Unique("V");
            Sql("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:V, 'Visible letters'), (:H, 'Old letters'), (:O, 'Letters'); " +
                "DELETE FROM &AO.USER_FINANCE WHERE userid = :U; INSERT INTO &AO.USER_FINANCE (userid, company) VALUES (:U, :C); end;",
                ("V", shown), ("H", hidden), ("O", other), ("U", AGlobal._gConnection.UserID), ("C", company));
            // Written under the local machine's DocMan key, which the finally block deletes again.
            using (var key = Registry.LocalMachine.CreateSubKey(WelralinRegistry.Root + @"\DocMan")) key.SetValue("ExcludeFilter", "Old ");
            try
            {
                // Without ApplyFilter, a class with another prefix is still listed.
                Assert.Contains(_data.LoadDocClassList(), c => c.Value == other);
                using (var key = Registry.LocalMachine.CreateSubKey(WelralinRegistry.Root + @"\DocMan")) key.SetValue("ApplyFilter", "True");
                // With ApplyFilter only shown remains: hidden is still excluded, and other does
                // not belong to the user's company.
                Assert.Equal(new[] { (shown, "Visible letters") }, _data.LoadDocClassList().Select(c => (c.Value, c.Description)));
            }
            finally { Registry.LocalMachine.DeleteSubKeyTree(WelralinRegistry.Root + @"\DocMan", false); }
        }

        // A class that needs an object connection: releasing a new unconnected document is refused before anything is written.
        [Fact]
        public void ReleaseOfAnUnconnectedDocumentIsRefusedWhereTheClassNeedsAConnection()
        {
            string cls = Unique("R"), folder = Path.Combine(Path.GetTempPath(), cls + "\\");
            // obj_conn_req_db set to TRUE marks the class as needing an object connection.
            Sql("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name, obj_conn_req_db) VALUES (:C, 'Contracts', 'TRUE'); end;", ("C", cls));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "contract.docx"), "text");
            var doc = new WelralinDocumentInfo { Class = cls, LocalPath = folder, LocalFileName = "contract.docx", FileExt = "DOCX", Title = "Contract", FormatSize = "A4", Language = "en" };

            // Asked with "RELEASE" and no connection given, the check-in is refused with
            // msgObjConnReq.
            Assert.False(_data.CreateAndCheckInDocument(doc, "RELEASE", "", out bool canceled));
            Assert.Equal(Properties.Resources.msgObjConnReq, _data.GetLastError());
            // count(*) comes back as a long; zero titles for the class show that nothing was
            // written.
            Assert.Equal(0L, _data.RunSqlQuery($"SELECT count(*) FROM &AO.DOC_TITLE WHERE doc_class = '{cls}'").Rows[0][0]);
        }

        // The check-in pane's pick lists and the class's archiving type, as the ERP holds them.
        [Fact]
        public void CheckInPickListsAndArchivingTypeAreReadFromTheErp()
        {
            string code = Unique("L");
            // The same code keys all four pick lists and names a class whose archiving type is
            // AUTOMATIC.
            Sql("begin INSERT INTO &AO.DOC_POST_TYPE_LOV VALUES (:C, 'Post'); INSERT INTO &AO.DOC_ARCHIVE_LOV VALUES (:C, 'Archive'); " +
                "INSERT INTO &AO.DOC_ARCHIVE_STATUS_LOV VALUES (:C, 'Status'); INSERT INTO &AO.DOC_SECURITY_CLASS_LOV VALUES (:C, 'Secret'); " +
                "INSERT INTO &AO.DOC_CLASS (doc_class, doc_name, archiving_type) VALUES (:C, 'Archived', 'AUTOMATIC'); end;", ("C", code));

            Assert.Equal(new[] { "Post", "Archive", "Status", "Secret" },
                new[] { _data.LoadPostType(), _data.LoadArchiveNo(), _data.LoadArchiveStatus(), _data.LoadSecurityClasses() }.Select(list => list[code]));
            // AUTOMATIC gives true; an unknown class gives false.
            Assert.True(SharePointApi.GetDocumentArchivingType(code));
            Assert.False(SharePointApi.GetDocumentArchivingType(Unique("N")));
        }

        // Approve (the block that DataAccess.ApproveDocument runs; its messages are WPF): 0 when the person's step is
        // approved, with the approvers still to come, 2 when the current step is another's; the last step approves the revision.
        [Fact]
        public void ApprovalTakesThePersonsStepsInTurnAndTheLastOneApprovesTheRevision()
        {
            // key_ref lists class, number, revision and sheet as "NAME=value^" pairs in that
            // order.
            string no = Unique("AP"), group = Unique("G"), key = "DOC_CLASS=AP^DOC_NO=" + no + "^DOC_REV=A1^DOC_SHEET=1^";
            // Step 1 belongs to the logged-on person, step 2 to OTHER, and step 3 to a group the
            // person is a member of.
            Sql("begin INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev) VALUES ('AP', :N, '1', 'A1'); " +
                "INSERT INTO &AO.APPROVAL_ROUTING (lu_name, key_ref, step_no, person_id, group_id) VALUES ('DocIssue', :K, 1, :P, NULL), ('DocIssue', :K, 2, 'OTHER', NULL), ('DocIssue', :K, 3, NULL, :G); " +
                "INSERT INTO &AO.DOCUMENT_GROUP_MEMBERS (group_id, person_id) VALUES (:G, :P); end;", ("N", no), ("K", key), ("P", AGlobal._gConnection.PersonID), ("G", group));
            var doc = new WelralinDocumentInfo { Class = "AP", No = no, Sheet = "1", Rev = "A1" };
            (int, string, string) Approve()
            {
                var cmd = new DBCommand { CommandString = Welralin.Fnd.Logic.Properties.Resources.ApproveDocument };
                foreach (var (name, value) in new[] { ("DOC_CLASS", doc.Class), ("DOC_NO", doc.No), ("DOC_SHEET", doc.Sheet), ("DOC_REV", doc.Rev) })
                    cmd.Columns.Add(new DBAttribute(name, value, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
                // The three outputs follow the four inputs, so they sit at Columns 4, 5 and 6.
                cmd.Columns.Add(new DBAttribute("RESULT", 0, WELRALINAttrType.Integer, WELRALINAttrDirection.Output));
                cmd.Columns.Add(new DBAttribute("APPROVE_PERSON", string.Empty, WELRALINAttrType.STRING, WELRALINAttrDirection.Output));
                cmd.Columns.Add(new DBAttribute("APPROVE_GROUP", string.Empty, WELRALINAttrType.STRING, WELRALINAttrDirection.Output));
                Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
                return (Convert.ToInt32(((DBAttribute)cmd.Columns[4]).Value), ((DBAttribute)cmd.Columns[5]).Value.ToString(), ((DBAttribute)cmd.Columns[6]).Value.ToString());
            }

            // First call: step 1 is approved with result 0, and OTHER and the group are still to
            // approve.
            Assert.Equal((0, "OTHER", group), Approve());
            // Second call: the current step is OTHER's, so the result is 2 with the same
            // approvers.
            Assert.Equal((2, "OTHER", group), Approve());
            // Step 2 is approved directly in the table, making step 3 current.
            Sql("begin UPDATE &AO.APPROVAL_ROUTING SET approval_status = 'Approved' WHERE key_ref = :K AND step_no = 2; end;", ("K", key));
            Assert.NotEqual("Approved", _data.GetDocumentState(doc));
            // Third call: step 3 is taken through the group membership, giving result 0 with no
            // one left, and the revision becomes Approved.
            Assert.Equal((0, "", ""), Approve());
            Assert.Equal("Approved", _data.GetDocumentState(doc));
        }
    }
}
