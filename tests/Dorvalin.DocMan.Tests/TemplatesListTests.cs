/*
 * Checks the create-from-template list for a Word host. Two templates are inserted under one fresh
 * class, one with a Word extension and one with an Excel extension. The view model must list only
 * the Word one. When that template is picked and the get-template command runs, the OK callback
 * must fire and the template's keys must be exposed.
 */
using System;
using System.Linq;
using Dorvalin.DocMan.GUI.TemplatesList.ViewModels;
using JaltaRix;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace Dorvalin.DocMan.Tests
{
    // Create from template: the templates of the host's document type, from the ERP stand-in (stubs/erp/setup.sh).
    public class TemplatesListTests
    {
        [Fact]
        public void TheHostsTemplatesAreListedAndThePickedOneIsHandedOn()
        {
            var data = Erp.LogOn();
            // The class also serves as the document number, because :A fills both columns below;
            // :B and :C give the two templates their extensions.
            string cls = "T" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant(), word = "DOCX", excel = "XLSX";
            data.Execute("begin INSERT INTO &AO.DOC_TITLE (doc_class, doc_no, title) VALUES (:A, :A, 'Offer'); " +
                         "INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev, title) VALUES (:A, :A, '1', 'A1', 'Offer letter'); " +
                         "INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev, title) VALUES (:A, :A, '1', 'A2', 'Price list'); " +
                         "INSERT INTO &AO.EDM_FILE_TEMPLATE (doc_class, doc_no, doc_sheet, doc_rev, format_size, language_code, file_extension) VALUES (:A, :A, '1', 'A1', 'A4', 'en', :B); " +
                         "INSERT INTO &AO.EDM_FILE_TEMPLATE (doc_class, doc_no, doc_sheet, doc_rev, format_size, language_code, file_extension) VALUES (:A, :A, '1', 'A2', 'A4', 'en', :C); end;",
                         cls, word, excel);
            // A Word adapter is registered so the list is built for a Word host.
            Globals.Instance.CreateApplicationApi(new Word.ApplicationClass());

            var model = new TemplatesListViewModel(false, true);
            bool ok = false;
            model.OnButtonOkClicked = () => ok = true;
            // Single both picks the template and proves that only one of the class's two templates
            // is listed: the XLSX one is left out for a Word host.
            model.SelectedTemplate = model.Templates.Single(t => t.ClassValue == cls);
            model.GetTemplateCommand.Execute(null);

            Assert.True(ok);
            Assert.Equal(TemplatesListViewModel.ClickedButtonEnum.GetTemplate, model.ClickedButton);
            // The expected values trace the A1 row: the number equals the class, sheet 1, A4,
            // DOCX, and the issue's title 'Offer letter' rather than the document title 'Offer'.
            Assert.Equal(new[] { cls, "1", "A1", "A4", word, "Offer letter" }, new[] { model.No, model.Sheet, model.Rev, model.Format, model.Extension, model.Title });
        }
    }
}
