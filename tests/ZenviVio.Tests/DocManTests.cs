/*
 * Exercises the add-in's document-management, security and dictionary classes against the ERP
 * database. The constructor gives each test a workbook configured for an application named Budget
 * and connects the add-in at startup. Each test logs on through Erp, inserts its own rows under a
 * unique name and checks what DocMan, SecurityPresentationObjects or Dictionary reads or writes.
 * The revision test chains check-in, view, copy and release, so each step depends on the one
 * before.
 */
using System;
using System.IO;
using System.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Welralin.Fnd.Base;
using Xunit;
using ZenviVio.DocMan;
using static JaltaRix.Globals;

namespace ZenviVio.Tests
{
    // The document-management, security and dictionary tools a workbook macro creates, on the in-memory Excel the add-in was handed.
    [Collection("ERP")]
    public class DocManTests
    {
        private readonly Workbook _book;

        /// <summary>
        /// xUnit runs this per test, so every test starts with a new workbook and connection; the
        /// dictionary test reads the Budget entries set here.
        /// </summary>
        public DocManTests()
        {
            var excel = new ApplicationClass();
            _book = excel.Workbooks.Add();
            var part = _book.CustomXMLParts.Add("<PowerTools><RibbonConfig><P>Budget_SheetName=Sheet1</P><P>Budget_StatusTextPosition=C3</P>" +
                "<P>Budget_ApplicVersion=2.1</P></RibbonConfig></PowerTools>");
            ((DocumentProperties)_book.CustomDocumentProperties).Add("PowerToolsRibbonConfig", false, MsoDocProperties.msoPropertyTypeString, part.Id);
            Array custom = new object[0];
            new Connect().OnConnection(excel, ext_ConnectMode.ext_cm_Startup, null, ref custom);
        }

        [Fact]
        public void ClassesAndFormatsComeFromTheErp()
        {
            var data = Erp.LogOn();
            // A unique class keeps the single-match lookups below apart from rows left by other
            // runs.
            string cls = Erp.Unique("K");
            Erp.Run(data, "begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Budgets'); " +
                          "INSERT INTO &AO.DOC_CLASS_FORMAT (doc_class, format_size) VALUES (:C, 'A4'); end;", ("C", cls));
            var docMan = new DocMan.DocMan();
            // The class description comes from doc_name, and the format value from format_size.
            Assert.Equal("Budgets", docMan.GetDocClasses().Cast<DocClass>().Single(c => c.Value == cls).Description);
            Assert.Equal("A4", docMan.GetDocFormats().Cast<DocFormat>().Single(f => f.DocClass == cls).Value);
        }

        // Check-in of the workbook itself saves it through ExcelApi.EnsureSaved and check-out asks through a WPF box, which Mono lacks:
        // the revision here is made from a file, then copied, and released as the workbook holding it.
        [Fact]
        public void FileBecomesANewRevisionThatIsCopiedAndReleased()
        {
            var data = Erp.LogOn();
            string cls = Erp.Unique("K"), folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), cls)).FullName;
            Erp.Run(data, "begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Budgets'); end;", ("C", cls));
            File.WriteAllText(Path.Combine(folder, "budget.xlsx"), "first");
            var first = new WelralinDocumentInfo { Class = cls, LocalPath = folder, LocalFileName = "budget.xlsx", FileExt = "XLSX", Title = "Budget", FormatSize = "A4", Language = "en" };
            // The later steps read first.No, first.Sheet and first.Rev from this object after the
            // call.
            Assert.True(data.CreateAndCheckInDocument(first, "", "", out _), data.GetLastError());
            File.WriteAllText(Path.Combine(folder, "budget2.xlsx"), "second");

            var docMan = new DocMan.DocMan();
            // Checks in budget2.xlsx as revision A2 on top of first.Rev; success carries the new
            // revision and an object id.
            var result = docMan.CheckInFileAsNewRevision(first.No, cls, first.Sheet, Path.Combine(folder, "budget2.xlsx"), first.Rev, "Q2", "Budget", "A2");
            Assert.True(result.CheckedIn, result.ErrorMessage);
            Assert.Equal("A2", result.Rev);
            Assert.NotEqual(string.Empty, result.ObjId);

            Assert.True(docMan.ViewDocument(first.No, cls));
            // Viewing an unknown document number returns false.
            Assert.False(docMan.ViewDocument("0", cls));
            string copies = Path.Combine(folder, "copies");
            // GetCopy writes the file into the copies folder and puts its path in Result.Message,
            // so reading that path shows the new revision's content.
            Assert.True(docMan.ViewDocument(first.No, cls, ViewCommand.GetCopy, copies), docMan.Result.Message);
            Assert.Equal("second", File.ReadAllText(docMan.Result.Message));

            // ReleaseDocument takes no arguments, so these custom properties on the workbook are
            // what identify the document and revision to release.
            foreach (var (name, value) in new[] { ("Welralin_DocClass", cls), ("Welralin_DocNo", first.No), ("Welralin_DocSheet", first.Sheet), ("Welralin_DocRevision", "A2") })
                ((DocumentProperties)_book.CustomDocumentProperties).Add(name, false, MsoDocProperties.msoPropertyTypeString, value);
            docMan.ReleaseDocument();
            Assert.True(docMan.Result.Success, docMan.Result.Message);
            Assert.Equal("Released", data.GetDocumentState(new WelralinDocumentInfo { Class = cls, No = first.No, Sheet = first.Sheet, Rev = "A2" }));
        }

        [Fact]
        public void ACopyOfARevisionWithoutAFileIsRefusedWithTheReason()
        {
            var data = Erp.LogOn();
            string no = Erp.Unique("N");
            // A revision row is inserted with no file behind it.
            Erp.Run(data, "begin INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev) VALUES ('K', :N, '1', 'A1'); end;", ("N", no));
            var docMan = new DocMan.DocMan();
            Assert.False(docMan.ViewDocument(no, "K", ViewCommand.GetCopy, Path.GetTempPath()));
            // The refusal reason names the document number and the revision.
            Assert.Equal("No file in document " + no + " revision A1", docMan.Result.Message);
        }

        // The Exporter's loop (its window is WPF): up to ten exports at once through its one DataAccess; a file without content is not exported.
        [Fact]
        public void ParallelExportsWriteEachDocumentOnceWithItsOwnBytes()
        {
            var data = Erp.LogOn();
            string cls = Erp.Unique("X"), folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), cls)).FullName;
            // Creates 21 files whose contents read file 1 through file 21, then sets D21's data to
            // NULL so it has nothing to export.
            Erp.Run(data, "begin INSERT INTO &AO.EDM_FILE (doc_class, doc_no, doc_sheet, doc_rev, doc_type, file_name, file_data) SELECT :C, 'D' || n, '1', 'A1', 'ORIGINAL', " +
                          "'D' || n || '.docx', convert_to('file ' || n, 'UTF8') FROM generate_series(1, 21) n; UPDATE &AO.EDM_FILE SET file_data = NULL WHERE doc_class = :C AND doc_no = 'D21'; end;", ("C", cls));
            var written = new System.Collections.Concurrent.ConcurrentBag<string>();
            // Up to ten exports run at once through the one data object; each success writes its
            // bytes under a cleaned file name and records the name.
            System.Threading.Tasks.Parallel.ForEach(Enumerable.Range(1, 21), new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = 10 }, n =>
            {
                if (data.ExportDocuments(cls, "D" + n, "1", "A1", out byte[] bytes, out string fName, "ORIGINAL"))
                {
                    File.WriteAllBytes(Path.Combine(folder, JaltaRix.Globals.MakeValidFileName(fName)), bytes);
                    written.Add(fName);
                }
            });
            // Comparing the sorted lists shows D1 to D20 were each written exactly once and D21
            // was not exported.
            Assert.Equal(Enumerable.Range(1, 20).Select(n => "D" + n + ".docx").OrderBy(f => f), written.OrderBy(f => f));
            // Each file holds its own content, so concurrent exports did not mix up their results.
            Assert.All(Enumerable.Range(1, 20), n => Assert.Equal("file " + n, File.ReadAllText(Path.Combine(folder, "D" + n + ".docx"))));
        }

        [Fact]
        public void PresentationObjectExistsOnlyWhereARoleOfTheUserIsGrantedIt()
        {
            var data = Erp.LogOn();
            string role = Erp.Unique("R"), granted = Erp.Unique("PO_");
            // The user gets the new role, the role is granted one presentation object, and a
            // second object is granted only to a role the user doesn't hold.
            Erp.Run(data, "begin INSERT INTO &AO.FND_USER_ROLE (identity, role) VALUES (:U, :R); INSERT INTO &AO.PRES_OBJECT_GRANT (po_id, role) VALUES (:P, :R); " +
                          "INSERT INTO &AO.PRES_OBJECT_GRANT (po_id, role) VALUES (:P || '_OTHER', 'NOBODY'); end;",
                ("U", AGlobal._gConnection.UserID), ("R", role), ("P", granted));
            Instance.ConfigObjects = null; // read again at the next use, as after a logon
            var security = new SecurityPresentationObjects();
            Assert.True(security.Exists(granted));
            Assert.False(security.Exists(granted + "_OTHER"));
            // PresentationObjects also lists the granted id.
            Assert.Contains(granted, security.PresentationObjects);
        }

        [Fact]
        public void ApplicationPropertiesComeFromTheWorkbookConfiguration()
        {
            var dictionary = new Dictionary.Dictionary();
            // Before InitApplicationData no properties are known for Budget.
            Assert.Null(dictionary.GetApplicProperty("Budget"));
            dictionary.InitApplicationData("Budget");
            // Looking up budget in lowercase finds Budget, so names match regardless of case; the
            // fields come from the Budget_ entries, and ApplicName, which has no entry, is empty.
            var budget = dictionary.GetApplicProperty("budget");
            Assert.Equal(("Sheet1", "C3", "2.1", ""), (budget.SheetName, budget.StatusTextPosition, budget.ApplicVersion, budget.ApplicName));
        }
    }
}
