/*
 * Tests the EDM helpers in Methods against the database, logged on through the global JaltaRix
 * connection. The constructor sets _gConnection and _gDbAccess, logs on and seeds a fresh class
 * with an A4 format, its own language, two issues and a template row on the later revision.
 * Dispose logs off. xUnit builds a new instance for every test, so each test gets its own class
 * and data.
 */
using System;
using System.IO;
using System.Linq;
using JaltaRix;
using Microsoft.Win32;
using Selrador.OfficeAutomationCore.GUI;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Xunit;

namespace Selrador.OfficeAutomationCore.Tests
{
    // The EDM helpers of the administrative tasks against the ERP stand-in (stubs/erp/setup.sh), logged on as the
    // add-in does: the global connection of JaltaRix.Globals.
    public class EdmTests : IDisposable
    {
        private readonly WelralinDataAccess _db;
        /// <summary>
        /// "T" plus eight upper-case GUID hex digits; it is used as both the class and the document
        /// number, and in lower case as the language code.
        /// </summary>
        private readonly string _class = "T" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
        private string Language => _class.ToLowerInvariant();

        public EdmTests()
        {
            ErpStandIn.WriteSettings();
            Globals.AGlobal._gConnection = ErpStandIn.Connection();
            // The same WelralinDataAccess becomes the global one, so Methods calls that read the
            // global see this logon.
            _db = Globals.AGlobal._gDbAccess = new WelralinDataAccess(Globals.AGlobal._gConnection);
            Assert.True(_db.LogOn(false), _db.DataAccess._result.LastErrorMessage);

            // A template (revision A1 then A2, titled by its latest issue) in a language of its own on A4; nothing for format A3.
            var cmd = new DBCommand
            {
                CommandString = "begin INSERT INTO &AO.DOC_CLASS_FORMAT (doc_class, format_size) VALUES (:C, 'A4'); " +
                                "INSERT INTO &AO.APPLICATION_LANGUAGE (language_code) VALUES (:L); " +
                                "INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev, title, objversion) VALUES (:C, :C, '1', 'A1', 'Old title', '1'); " +
                                "INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev, title, objversion) VALUES (:C, :C, '1', 'A2', 'Offer letter', '2'); " +
                                "INSERT INTO &AO.EDM_FILE_TEMPLATE (doc_class, doc_no, doc_sheet, doc_rev, format_size, language_code) VALUES (:C, :C, '1', 'A2', 'A4', :L); end;"
            };
            cmd.Columns.Add(new DBAttribute("C", _class, WELRALINAttrType.String, WELRALINAttrDirection.Input));
            cmd.Columns.Add(new DBAttribute("L", Language, WELRALINAttrType.String, WELRALINAttrDirection.Input));
            // The whole seed runs as one PL/SQL block; a failure fails the test before any
            // assertion, with the database's last error as the message.
            Assert.True(_db.RunPLSQLCommand(cmd), _db.DataAccess._result.LastErrorMessage);
        }

        public void Dispose() => _db.LogOff();

        [Fact]
        public void TemplatesAreListedWithTheTitleOfTheirLatestIssue()
        {
            // Single fails if the class is listed twice or not at all, so the template must come
            // back once with the title of revision A2.
            EDMFile file = Methods.GetEDMRecords(_db).Single(f => f.Class == _class);

            Assert.Equal(new[] { _class, "A4", Language, "Offer letter" }, new[] { file.Number, file.Format, file.Language, file.Title });
        }

        [Fact]
        public void NewEntriesNeedAKnownClassFormatPairAndLanguage()
        {
            // The allowed class, format and language pairs are read once, and each check is made
            // against that list.
            ClassFormatLanguage allowed = Methods.GetDBClassFormatLanguageForNewEntry(_db);
            bool Check(string format, string language) =>
                Methods.CheckClassFormatLanguageForNewEntry(new WelralinDocumentInfo { Class = _class, FormatSize = format, Language = language }, allowed);

            Assert.True(Check("A4", Language));
            // A3 has no DOC_CLASS_FORMAT row for the class.
            Assert.False(Check("A3", Language));
            // "xx" was never inserted as a language.
            Assert.False(Check("A4", "xx"));
        }

        // A template is made from a file and downloaded again, under the class it was made in.
        [Fact]
        public void NewTemplateIsDownloadedWithItsFileAndName()
        {
            string file = Path.Combine(Path.GetTempPath(), _class + ".docx");
            // Four arbitrary bytes are compared unchanged after the round trip.
            File.WriteAllBytes(file, new byte[] { 80, 75, 0, 255 });
            // The constructor adds no DOC_CLASS row, so this test adds the one the check-in needs.
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Templates'); end;" };
            cmd.Columns.Add(new DBAttribute("C", _class, WELRALINAttrType.String, WELRALINAttrDirection.Input));
            Assert.True(_db.RunPLSQLCommand(cmd), _db.DataAccess._result.LastErrorMessage);
            var doc = new WelralinDocumentInfo { Class = _class, LocalPath = file, OriginalFileName = "offer.docx", FileExt = "DOCX", Title = "Offer", FormatSize = "A4", Language = Language };
            Assert.True(Methods.CreateAndCheckInDocument(doc, _db), _db.DataAccess._result.LastErrorMessage);

            // The class passed is "ANY", yet the assertions below hold, so the template is found
            // by doc.No, which the check-in filled in.
            Template template = Methods.GetTemplate(_db, "ANY", doc.No);

            Assert.Equal(new byte[] { 80, 75, 0, 255 }, template.FileData);
            Assert.Equal("offer.docx", template.FileName);
        }

        // A number with no template row gives back the template without a file instead of throwing.
        [Fact]
        public void UnknownTemplateNumberGivesATemplateWithoutAFile()
        {
            Template template = Methods.GetTemplate(_db, _class, "NONE" + _class);

            Assert.Equal((_class, "NONE" + _class), (template.DocClass, template.DocNumber));
            Assert.Null(template.FileData);
        }

        [Fact]
        public void NextRevisionRaisesTheFirstNumber()
        {
            // Example: "B09" gives "B10", "A1-1" gives "A2-2", and null gives an empty string
            // instead of throwing.
            Assert.Equal("B10", Methods.GetNextRevision("B09"));
            Assert.Equal("A2-2", Methods.GetNextRevision("A1-1"));
            Assert.Equal(string.Empty, Methods.GetNextRevision(null));
        }
    }
}
