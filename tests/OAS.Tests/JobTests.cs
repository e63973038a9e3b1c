/*
 * Runs steps of the GET_TEMPLATE, CREATE_PDF, CREATE_MEETING and CREATE_EMAIL jobs against the ERP
 * database that ErpStandIn connects to, calling the commands' private methods by reflection in the
 * order their runs use them. The constructor writes the connection settings, creates the shared
 * AGlobal._gConnection only once, and logs a DataAccess on for every test. Sql then seeds rows
 * through that session. Each test uses fresh temp folders and random class or profile names, so
 * rows left from earlier runs do not collide.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using JaltaRix.ApplicationAPI;
using Microsoft.Office.Interop;
using Microsoft.Win32;
using Oas.Commands;
using Oas.Model;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using WelralinFndWPF.Notifications;
using Xunit;
using static JaltaRix.Globals;

namespace OAS.Tests
{
    // The jobs' steps that Mono runs (the methods that hold WelralinDialog or a toast's Show can't be compiled without WPF),
    // through OAS's own command and model classes, against the ERP stand-in (stubs/erp/setup.sh) and the Office stand-in.
    public class JobTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own session and logs
        /// on again.
        /// </summary>
        private readonly JaltaRix.DataAccess _data = new JaltaRix.DataAccess();

        public JobTests()
        {
            ErpStandIn.WriteSettings();
            // The connection is static and kept across tests; only the first test to run creates
            // it.
            if (AGlobal._gConnection == null)
                AGlobal._gConnection = ErpStandIn.Connection();
            // Logon must succeed before any Sql call or document operation. On failure the message
            // shown is the data layer's last error.
            Assert.True(_data.LogOn(false), _data.GetLastError());
        }

        /// <summary>
        /// Runs a PL/SQL block with string input binds given as (name, value) pairs; for example,
        /// ("C", cls) binds :C.
        /// </summary>
        private void Sql(string plsql, params (string, string)[] binds)
        {
            var cmd = new DBCommand { CommandString = plsql };
            foreach (var (name, value) in binds) cmd.Columns.Add(new DBAttribute(name, value, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
        }

        /// <summary>
        /// A Type target calls a static method with a null instance, and any other object calls an
        /// instance method on itself. GetMethod by name throws for an overloaded name and returns
        /// null for a missing one, so Invoke then fails, and a renamed method breaks the test here.
        /// </summary>
        internal static object Call(object target, string method, params object[] args) =>
            (target as Type ?? target.GetType()).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(target is Type ? null : target, args);

        /// <summary>
        /// Each call makes a new, uniquely named directory under the temp path.
        /// </summary>
        private static string Folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "oas-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void GET_TEMPLATE_finds_the_classes_template_copies_it_and_writes_the_CP_parameters_as_properties()
        {
            // The random eight-character class name keeps the inserted DOC_CLASS row apart from
            // rows of earlier runs.
            string cls = "T" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant(), folder = Folder();
            Sql("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Offers'); end;", ("C", cls));
            // Writes an empty but valid .docx, so the checked-in template has real bytes to
            // compare with the downloaded copy.
            using (var word = WordprocessingDocument.Create(Path.Combine(folder, "offer.docx"), WordprocessingDocumentType.Document))
                word.AddMainDocumentPart().Document = new DocumentFormat.OpenXml.Wordprocessing.Document(new DocumentFormat.OpenXml.Wordprocessing.Body());
            var template = new WelralinDocumentInfo { Class = cls, LocalPath = folder + "\\", LocalFileName = "offer.docx", OriginalFileName = "offer.docx", FileExt = "DOCX", Title = "Offer template", FormatSize = "A4", Language = "en" };
            // Check-in fills template.No, Sheet and Rev, which the EDM_FILE_TEMPLATE row below
            // needs to point at this document.
            Assert.True(_data.CreateAndCheckInDocument(template, "", "", out _), _data.GetLastError());
            Sql("begin INSERT INTO &AO.EDM_FILE_TEMPLATE (doc_class, doc_no, doc_sheet, doc_rev, format_size, language_code, file_extension) VALUES (:C, :N, :S, :R, 'A4', 'en', 'DOCX'); end;",
                ("C", cls), ("N", template.No), ("S", template.Sheet), ("R", template.Rev));
            // CP_Project and CP_PROJECT differ only in case. Both reach the command, and the
            // second is expected to overwrite the property the first one created.
            var command = new GetTemplateCommand(new Dictionary<string, string> { { "CMD", "GET_TEMPLATE" }, { "DOC_CLASS", cls }, { "DOC_FORMAT", "A4" }, { "DOC_LANGUAGE", "en" },
                { "DOC_TITLE", "Offer 7" }, { "CP_Project", "P1" }, { "CP_PROJECT", "P2" } }, _data, new string[0]);

            // CreateAndCheckoutCommand.Run's lookup and copy (Run itself asks and toasts through WPF).
            WelralinDocumentInfo doc = _data.GetEdmFileTemplate(command.DocClass, command.DocFormat, command.DocLanguage);
            // GetDocument downloads into LocalPath, so a second fresh folder keeps the copy apart
            // from the original file.
            doc.LocalPath = Folder() + "\\";
            Assert.True(_data.GetDocument(ref doc), _data.GetLastError());
            Assert.Equal(template.No, doc.No);
            // Byte equality shows the downloaded copy is the checked-in file, unchanged.
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "offer.docx")), doc.BinaryDataOriginal);

            // StandIn.Log records the Office calls. It is cleared so that only this step's
            // property calls are compared.
            StandIn.Log.Clear();
            Call(command, "UpdateOrInsertCustomProperties", doc.FullFileName);
            // The CP_ prefix is dropped from the name. The first key adds Project=P1; the second
            // matches it without regard to case and sets its value to P2, so one property remains.
            Assert.Equal(new[] { "DocumentProperties.Add Project=P1", "DocumentProperty.Value Project=P2" }, StandIn.Log.Where(l => l.StartsWith("DocumentPropert")));
            using (var copy = WordprocessingDocument.Open(doc.FullFileName, false))
                Assert.Equal(new[] { "Project=P2" }, copy.CustomFilePropertiesPart.Properties.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>().Select(p => p.Name + "=" + p.InnerText));
        }

        /// <summary>
        /// Each LOCK mode gives the fields left in the output. With Filled, the filled PROJECT and
        /// NAME are flattened and the empty OTHER stays; All flattens every field; None keeps all
        /// three, listed in name order.
        /// </summary>
        [Theory]
        [InlineData("Filled", new[] { "OTHER" })]
        [InlineData("All", new string[0])]
        [InlineData("None", new[] { "NAME", "OTHER", "PROJECT" })]
        public void CREATE_PDF_fills_fields_from_the_properties_and_sql_txt_and_locks_them_as_LOCK_says(string lockMode, string[] fieldsLeft)
        {
            string template = Path.Combine(Folder(), "form.pdf"), result = Path.ChangeExtension(template, ".out.pdf");
            using (var stream = File.Create(template))
            {
                var document = new Document();
                var writer = PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(new Paragraph("Order form"));
                // There are three text fields at different heights. PROJECT is filled from a
                // document-info entry, NAME from the query, and OTHER from nothing.
                foreach (var (name, y) in new[] { ("PROJECT", 700), ("NAME", 650), ("OTHER", 600) })
                    writer.AddAnnotation(new TextField(writer, new Rectangle(50, y, 300, y + 20), name).GetTextField());
                // The embedded sql.txt holds the query, and &USER is the placeholder that the
                // PARAM_USER parameter is meant to fill.
                writer.AddFileAttachment("query", Encoding.UTF8.GetBytes("select description name from fnd_user where identity = upper(&USER)"), "sql.txt", "sql.txt");
                // A document-info entry named like the field, so the custom properties carry
                // PROJECT=P-7.
                writer.Info.Put(new PdfName("PROJECT"), new PdfString("P-7"));
                document.Close();
            }
            // PARAM_USER already carries its quotes, so the query reads upper('user id') once
            // &USER is replaced.
            var command = new CreatePdfCommand(new Dictionary<string, string> { { "CMD", "CREATE_PDF" }, { "LOCK", lockMode }, { "PARAM_USER", "'" + AGlobal._gConnection.UserID + "'" } }, _data, new string[0]);

            // PopulateTemplate's and GetCustomProperties' steps in their order (both report their errors through WPF).
            var pdf = new PdfApplication();
            // The cast to PdfApi gives access to SetDocumentInfoSequentially, which reads the
            // file's info into pdf.CustomProperties.
            var api = (PdfApi)Instance.CreateApplicationApi(pdf);
            pdf.OpenFile(template);
            api.SetDocumentInfoSequentially();
            // The properties are captured before CloseFile.
            PdfPropertiesProvider properties = pdf.CustomProperties;
            pdf.CloseFile();
            var reader = new PdfReader(template);
            using (var output = File.Create(result))
            using (var stamper = new PdfStamper(reader, output))
            {
                // The stamper is put into the private _pdfStamper field, which the Apply methods
                // write through.
                typeof(CreatePdfCommand).GetField("_pdfStamper", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, stamper);
                Call(command, "ApplyCustomProperties", properties.Properties.CustomProperties);
                // PopAttachment is static and takes the reader, so Call is given the Type; it
                // returns the attachment's text.
                string query = (string)Call(typeof(CreatePdfCommand), "PopAttachment", reader, "sql.txt");
                // The query is first given its parameters and then run. The row it returns fills
                // NAME through the column alias name.
                Call(command, "ApplyQuery", Call(command, "ReplaceQueryByParameters", query));
                Assert.Equal("P-7", stamper.AcroFields.GetField("PROJECT"));
                Assert.Equal("Office automation user", stamper.AcroFields.GetField("NAME"));
                // Flattening must be set before the stamper is disposed, because PdfStamper
                // applies it when it closes.
                stamper.FormFlattening = command.LockFields == Oas.Helpers.LockFields.Filled || command.LockFields == Oas.Helpers.LockFields.All;
            }
            reader.Close();

            var filled = new PdfReader(result);
            // The keys are sorted because the expected lists are in name order.
            Assert.Equal(fieldsLeft, filled.AcroFields.Fields.Keys.Cast<string>().OrderBy(k => k));
            // A null here shows the sql.txt attachment was taken out of the output.
            Assert.Null(Call(typeof(CreatePdfCommand), "PopAttachment", filled, "sql.txt"));
            filled.Close();
        }

        [Fact]
        public void CREATE_MEETING_and_CREATE_EMAIL_read_their_attachments_with_the_profiles_DocList_for_the_quoted_key()
        {
            // A random profile id keeps each run's client-profile rows apart.
            string profile = "P" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The DocList entry holds a query with a :key_no_ bind and an {APPOWNER} token. It
            // returns one row whose file name is the key plus .txt.
            Sql("begin INSERT INTO &AO.FNDRR_CLIENT_PROFILE (profile_id, description) VALUES (:P, :P); " +
                "INSERT INTO &AO.FNDRR_CLIENT_PROFILE_VALUE (profile_id, profile_section, profile_entry, profile_value) VALUES (:P, 'User/Telbera/OAS', 'DocList', :Q); end;",
                ("P", profile), ("Q", "select :key_no_ || '.txt' file_name, description from {APPOWNER}.fnd_user where identity = upper('" + AGlobal._gConnection.UserID + "')"));
            var model = new EmailModel();
            // The model's own logon (LoginService) and its toast are WPF: the logged-on state it would reach is set here.
            foreach (var (field, value) in new (string, object)[] { ("da", _data), ("_loggedOn", true), ("simpleNotification", new Notification("", "")) })
                typeof(EmailModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, value);

            // Program.CreateCommandParser's order: post-run update, profile, key, BCC, attachments, exchange.
            DataTable attachments = model.GetAttachmentsListDetails(new[] { "FALSE", profile, "O'Brien 7", "", "TRUE", "" });

            // Single fails if the query returned no row or more than one.
            Assert.Equal("O'Brien 7.txt", attachments.Rows.Cast<DataRow>().Single()[0]);
        }
    }
}
