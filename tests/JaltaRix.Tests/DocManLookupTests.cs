using System.IO;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Xunit;

namespace JaltaRix.Tests
{
    // What the document-management add-in (010) reads through JaltaRix: titles, the SharePoint revision keys and release status.
    [Collection("ERP")]
    public class DocManLookupTests
    {
        private readonly DataAccess _data = new DataAccess();

        public DocManLookupTests() => Erp.LogOn(_data);

        private void Run(string sql, string no)
        {
            var cmd = new DBCommand { CommandString = "begin " + sql + "; end;" };
            cmd.Columns.Add(new DBAttribute("N", no, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
        }

        // The e-mail link's subject takes the title by class and number; the SharePoint release asks for the revision's state.
        [Fact]
        public void TitleKeysAndReleaseStatusFollowTheRevision()
        {
            string no = DataAccessJobTests.Unique("D");
            Run("INSERT INTO &AO.DOC_TITLE (doc_class, doc_no, title) VALUES ('CLS', :N, 'Offer letter')", no);
            Run("INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev) VALUES ('CLS', :N, '1', 'A1')", no);
            var doc = new WelralinDocumentInfo { Class = "CLS", No = no, Sheet = "1", Rev = "A1" };

            Assert.Equal("Offer letter", _data.GetFileTitle("CLS", no));
            Assert.Equal(string.Empty, _data.GetFileTitle("CLS", no + "X"));
            string keys = SharePointApi.GetSppDocumentUrl("CLS", no, "1", "A1");
            Assert.Contains("OBJID=", keys);
            Assert.Contains("OBJVERSION=", keys);
            Assert.DoesNotContain("OBJID", SharePointApi.GetSppDocumentUrl("CLS", no, "1", "B1"));
            Assert.Equal("TRUE", SharePointApi.IsReleasePossibleUsingKeys(doc));
            Run("UPDATE &AO.DOC_ISSUE SET state = 'Released' WHERE doc_no = :N", no);
            Assert.Equal("6", SharePointApi.IsReleasePossibleUsingKeys(doc));
        }
    }

    public class DocManRulesTests
    {
        // A sync folder's settings are read as text; the automatic check-in takes them as flags, class value and format value.
        [Fact]
        public void SyncFolderSettingsBecomeTheCheckInProperties()
        {
            var folder = new WelralinOutlookSync { SelectedDocClassVal = "MAIL", SelectedDocClassFormat = "A4", DocFormat = "A4 paper",
                Objectconnection = "CustomerOrder", AlwaysReleaseDocument = "True", Enabled = "true", AlwaysUseDefaultValues = "false", LevelHigh = null };
            var props = folder.GetSyncProperties();
            Assert.Equal(("MAIL", "A4", "A4 paper", "CustomerOrder"), (props.ClassName, props.ClassFormat, props.DocFormat, props.ObjectList));
            Assert.Equal((true, true, false, false, false), (props.AlwaysReleaseDocs, props.Enabled, props.AlwaysUseDefault, props.LevelHigh, props.CheckinAttachmentsOnly));
        }

        // The SharePoint check-in numbers a name until it is free in the copy cache, and counts the cached file's removal as filed.
        [Fact]
        public void CopyCacheHoldsWhatWasSavedUnderItsName()
        {
            string file = Path.Combine(Path.GetTempPath(), DataAccessJobTests.Unique("spp") + ".docx");
            File.WriteAllText(file, "x");
            Assert.False(SharePointApi.DocumentExists(file));
            SharePointApi.SaveDocument(file);
            Assert.True(SharePointApi.DocumentExists(file));
            File.Delete(Path.Combine(SharePointApi.CopyCacheFolder, Path.GetFileName(file)));
            Assert.False(SharePointApi.DocumentExists(file));
        }
    }
}
