/*
 * Runs the data-access look-ups on a logged-on database connection: object-connection columns and
 * key references, statement variable substitution, quick report changes, and finding mail
 * documents by Message-ID. Tests that insert rows use a fresh key from DataAccessJobTests.Unique
 * so runs do not collide. Each insert and look-up passes GetLastError as its assertion message, so
 * a failure reports why. FileNameTests needs no connection and checks copy-name detection alone.
 */
using System.IO;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Xunit;

namespace JaltaRix.Tests
{
    // The look-ups the searches (017, 013) and the mail check-in (009, 010, 011) call on JaltaRix.DataAccess.
    [Collection("ERP")]
    public class LookupTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own DataAccess,
        /// logged on by the constructor.
        /// </summary>
        private readonly DataAccess _data = new DataAccess();

        public LookupTests() => Erp.LogOn(_data);

        [Fact]
        public void PickedRowGivesItsKeyReferenceAndDescription()
        {
            string order = DataAccessJobTests.Unique("CO");
            // The order number is bound as :O rather than written into the statement text.
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:O, 'Planned'); end;" };
            cmd.Columns.Add(new DBAttribute("O", order, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
            var columns = _data.LoadObjectConnectionColumns("CustomerOrder");
            Assert.True(columns != null, _data.GetLastError());
            // The view and key names come back in upper case, although the object is named
            // CustomerOrder.
            Assert.Equal(("CUSTOMER_ORDER", "ORDER_NO"), (columns.ViewName, columns.KeyNames));
            Assert.Contains("STATE", columns.ColNames.Split(','));
            string objKey = _data.RunSqlQuery(_data.Replace_Stmt_Value("SELECT objkey FROM &AO.customer_order WHERE order_no = '" + order + "'")).Rows[0][0].ToString();

            // Besides the object name, the row's objkey is the only input given; null is passed
            // for the second argument.
            string keyRef = _data.GetKeyReference("CustomerOrder", null, objKey);
            // The key reference joins KEY=value pairs, each ended by a caret; for this single-key
            // view, that is ORDER_NO=<order>^.
            Assert.Equal("ORDER_NO=" + order + "^", keyRef);
            // A customer order's description here is its order number.
            Assert.Equal(order, _data.GetObjectConnectionDescription("CustomerOrder", keyRef));
            Assert.Null(_data.LoadObjectConnectionColumns("UserFinance")); // a view without OBJKEY cannot be picked
            // A null result leaves its reason in GetLastError, which names the missing OBJKEY.
            Assert.Contains("OBJKEY", _data.GetLastError());
        }

        [Fact]
        public void StatementVariablesBecomeTheSessionsValues()
        {
            // #USER_ID# is replaced in the WHERE clause but left as it is inside the quoted
            // literal, and #TODAY# must become a value that compares with SYSDATE.
            var table = _data.RunSqlQuery(_data.Replace_Stmt_Value("SELECT identity, '#USER_ID#' text FROM &AO.fnd_user WHERE identity = #USER_ID# AND #TODAY# <= SYSDATE"));
            Assert.True(table != null, _data.GetLastError());
            // The first column is the logged-on identity; the second is the literal, still
            // unreplaced.
            Assert.Equal(new object[] { "OASUSER", "#USER_ID#" }, table.Rows[0].ItemArray);
        }

        // The template builder's "modify report" (015): the report is found by its category and name, its SQL and comments rewritten.
        [Fact]
        public void QuickReportIsModifiedByCategoryAndName()
        {
            string id = DataAccessJobTests.Unique("QR");
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.QUICK_REPORT (quick_report_id, category_description, description, sql_expression) VALUES (:I, 'Sales', :I, 'SELECT 1 FROM dual'); end;" };
            cmd.Columns.Add(new DBAttribute("I", id, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
            // Only the original category and name are set; ModifyQuickReport finds the row by
            // them.
            var report = new QuickReport { OriginalCategoryName = "Sales", OriginalReportName = id };

            Assert.True(_data.ModifyQuickReport(report, "SELECT order_no FROM customer_order", "open orders"), _data.GetLastError());
            var row = _data.RunSqlQuery(_data.Replace_Stmt_Value("SELECT sql_expression, comments, objversion FROM &AO.QUICK_REPORT WHERE quick_report_id = '" + id + "'")).Rows[0];
            // report.Version must equal the row's objversion after the update, so the call writes
            // the new version back into the object.
            Assert.Equal(new object[] { "SELECT order_no FROM customer_order", "open orders", report.Version }, row.ItemArray);
        }

        // A mail's documents are found by its Message-ID (split over two columns past 100 characters), the mail itself or one attachment.
        [Fact]
        public void MailDocumentsAreFoundByMessageIdAndAttachment()
        {
            // The id runs past 120 characters, beyond the 100 at which it is split over two
            // columns; the trailing separator makes LocalPath a folder.
            string cls = DataAccessJobTests.Unique("M"), folder = Path.Combine(Path.GetTempPath(), cls + "\\"), id = "<" + cls + new string('y', 120) + "@mail>";
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Mails'); end;" };
            cmd.Columns.Add(new DBAttribute("C", cls, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
            Directory.CreateDirectory(folder);
            // The mail itself is checked in with an empty attachment name; the attachment is
            // checked in under its own file name.
            foreach (var (file, attachment) in new[] { ("mail.msg", ""), ("offer.pdf", "offer.pdf") })
            {
                File.WriteAllText(Path.Combine(folder, file), file);
                // FileExt is the extension without its dot, in upper case: MSG and PDF.
                var doc = new WelralinDocumentInfo { Class = cls, LocalPath = folder, LocalFileName = file, FileExt = Path.GetExtension(file).Substring(1).ToUpperInvariant(), Title = file, FormatSize = "A4", Language = "en" };
                doc.SetMailId(id, attachment);
                // Each check-in must succeed without being canceled, so that both documents exist
                // for the look-ups below.
                Assert.True(_data.CreateAndCheckInDocument(doc, "", "", out bool canceled) && !canceled, _data.GetLastError());
            }

            Assert.Equal(2, _data.GetMailItems(id).Count);
            Assert.Equal("mail.msg", _data.GetMailItem(id).Title);
            Assert.Equal("offer.pdf", _data.GetMailItem(id, "offer.pdf").Title);
            // The first 100 characters alone match nothing, so the look-up compares the whole id
            // across both columns, not just the first part.
            Assert.Null(_data.GetMailItem(id.Substring(0, 100)));
            Assert.Empty(_data.GetMailItems(id.Substring(0, 100)));
        }
    }

    public class FileNameTests
    {
        // A copy the file system made gets the "enter a new title" prompt instead of its name (010's check-in).
        [Fact]
        public void CopiesAreToldFromOriginals()
        {
            // Each of the three copy forms counts: a ' - Copy' suffix, a 'Copy of' prefix and a
            // number in parentheses.
            Assert.True(Globals.CopyOfDetected(@"C:\docs\Offer - Copy.docx") && Globals.CopyOfDetected("Copy of Offer.docx") && Globals.CopyOfDetected("Offer (2).docx"));
            // A word that merely starts with Copy, or a bare trailing number, does not mark a
            // copy.
            Assert.False(Globals.CopyOfDetected("Copyright notice.docx") || Globals.CopyOfDetected("Offer 2.docx"));
        }
    }
}
