using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using WelveVia.Library.FindDocumentService.Entities;
using WelveVia.UI.Helpers.DataVirtualization;
using WelveVia.UI.Properties;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic;
using Xunit;
using static JaltaRix.Globals;

namespace WelveVia.UI.Tests
{
    // The settings of the ERP stand-in's environment, as the programs read them: ERP_DATABASE_URL, else this machine.
    internal static class Erp
    {
        public static void LogOn(JaltaRix.DataAccess data)
        {
            using (var env = Registry.CurrentUser.CreateSubKey(WelralinRegistry.EnvironmentRoot + @"\ErpStandIn"))
            {
                env.SetValue("DatabaseURL", Environment.GetEnvironmentVariable("ERP_DATABASE_URL") ?? "Host=localhost;Port=5432;Database=erp");
                env.SetValue("AppOwner", "IFSAPP");
                env.SetValue("IFSVersion", "IFS10");
                env.SetValue("User", Environment.GetEnvironmentVariable("ERP_USER") ?? "oasuser");
                env.SetValue("ConfigDefault", "True");
            }
            if (AGlobal._gConnection == null)
                AGlobal._gConnection = new WelralinConnection(true, false) { Password = Environment.GetEnvironmentVariable("ERP_PASSWORD") ?? "oasuser" };
            Assert.True(data.LogOn(false), data.GetLastError());
        }
    }

    // The search dialog's document jobs through DocsManager, against the ERP stand-in (stubs/erp/setup.sh):
    // the view models themselves hold WPF types (tab pages, SizeToContent) that Mono can't load.
    [Collection("ERP")]
    public class DocumentSearchTests
    {
        private readonly JaltaRix.DataAccess _data = new JaltaRix.DataAccess();

        public DocumentSearchTests() => Erp.LogOn(_data);

        // A document of a new class, checked out to the user.
        private WelralinDocumentInfo CheckedOutDocument()
        {
            string cls = "WV" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant(), folder = Path.Combine(Path.GetTempPath(), cls + "\\");
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Search'); " +
                "INSERT INTO &AO.EDM_APPLICATION (document_type, file_type, file_extension, description) SELECT 'ORIGINAL', 'WORD', 'DOCX', 'Word' FROM dual WHERE NOT EXISTS (SELECT 1 FROM &AO.EDM_APPLICATION WHERE file_extention = 'DOCX'); end;" };
            cmd.Columns.Add(new DBAttribute("C", cls, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "report.docx"), "text");
            var doc = new WelralinDocumentInfo { Class = cls, LocalPath = folder, LocalFileName = "report.docx", OriginalFileName = "report.docx", FileExt = "DOCX", Title = cls + " report", FormatSize = "A4", Language = "en" };
            Assert.True(_data.CreateAndCheckInDocument(doc, "", "", out bool canceled) && !canceled, _data.GetLastError());
            Assert.True(_data.CheckInAndOutDocument(doc, "CHECK_OUT", string.Empty), _data.GetLastError());
            return doc;
        }

        [Fact]
        public void PredefinedCheckedOutSearchCountsAndPagesTheUsersDocuments()
        {
            var doc = CheckedOutDocument();
            // As PredefinedViewModel.RunPredefinedQuery sets it up.
            var options = new SearchOptions { ApplicationType = ADDOMSOType.Word, PreDefinedCondition = "CheckedOut", UseAnyTime = true };

            var provider = new DocumentInfoProvider(DocsManager.Instance, options);
            var found = provider.FetchAllItems();

            Assert.Contains(found, d => d.Class == doc.Class && d.No == doc.No);
            Assert.True(found.All(d => d.FileState == "Checked Out"));
            Assert.Equal(found.Count, DocsManager.Instance.GetSelectRecordsCount(options));
            Assert.Single(provider.FetchRange(0, 1));
            Assert.DoesNotContain(new DocumentInfoProvider(DocsManager.Instance, new SearchOptions { ApplicationType = ADDOMSOType.Excel, PreDefinedCondition = "CheckedOut", UseAnyTime = true }).FetchAllItems(), d => d.Class == doc.Class);
        }

        [Fact]
        public void RevisionHistoryListsTheDocumentsRevisions()
        {
            var doc = CheckedOutDocument();

            var revisions = DocsManager.Instance.GetDocumentRevisions(doc.No);

            Assert.Contains(revisions, r => r.Class == doc.Class && r.Rev == doc.Rev);
        }
    
        [Fact]
        public void CheckInAndUndoCheckOutRefuseWhatIsNotCheckedOutToTheFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "wvui2-checkout");
            Directory.CreateDirectory(folder);
            var checkedIn = new DocInfo { Class = "C", No = "1", Sheet = "1", Rev = "A1", FileState = "Checked In" };
            try
            {
                WelralinRegistry.WriteCurrentUser("Configuration", "CheckOutFolder", folder);
                Assert.Equal(Resources.errorDocumentInfoNull, DocsManager.Instance.CheckInExisting(null).ErrorMessage);
                Assert.Equal(Resources.errorFileNotCheckedOut, DocsManager.Instance.CheckInExisting(checkedIn).ErrorMessage);
                Assert.Equal(Resources.errorFileNotCheckedOut, DocsManager.Instance.UndoCheckOutDocument(checkedIn).ErrorMessage);

                WelralinRegistry.WriteCurrentUser("Configuration", "CheckOutFolder", Path.Combine(folder, "missing"));
                Assert.Equal(Resources.errorIfsFolderNotExists, DocsManager.Instance.UndoCheckOutDocument(checkedIn).ErrorMessage);
            }
            finally
            {
                WelralinRegistry.WriteCurrentUser("Configuration", "CheckOutFolder", string.Empty);
            }
        }
    }
}
