/*
 * Exercises the ribbon buttons' work on Word and Excel documents through the API object from
 * Globals.Instance.CreateApplicationApi. That API is created for the shared Word application or
 * for a fresh Excel one. WordWith and WorkbookWith build documents whose custom properties or
 * workbook names each hold their own name plus "!". A value that survives or is cleared therefore
 * shows up directly in the assertions. The tests cover showing field codes, clearing fetched info,
 * and both strengths of property deletion in each host.
 */
using System;
using System.Linq;
using JaltaRix;
using Microsoft.Office.Core;
using Welralin.Fnd.Base;
using Xunit;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

namespace Jalveza.TemplateBuilder.Tests
{
    // What the ribbon's buttons do to the document, through the host adapter the add-in calls (the buttons' own methods need WPF).
    public class ButtonJobTests
    {
        /// <summary>
        /// Each property is a string whose value is its name followed by "!"; with no names nothing
        /// is added.
        /// </summary>
        private static Word.Document WordWith(params string[] names)
        {
            var document = PaneTests.NewDocument();
            foreach (string name in names)
                ((DocumentProperties)document.CustomDocumentProperties).Add(name, false, MsoDocProperties.msoPropertyTypeString, name + "!", null);
            return document;
        }

        /// <summary>
        /// Returns the names in the collection's order, which the assertions compare exactly.
        /// </summary>
        private static string[] NamesIn(object properties) => ((DocumentProperties)properties).Cast<DocumentProperty>().Select(p => p.Name).ToArray();

        private static Excel.Workbook WorkbookWith(Excel.ApplicationClass excel, params string[] taggedNames)
        {
            var workbook = excel.Workbooks.Add(Type.Missing);
            foreach (string name in taggedNames)
                workbook.Names.Add(name, "=\"" + name + "!\"", true).Comment = "WelralinOAS";
            return workbook;
        }

        [Fact]
        public void FieldCodesAreShownAndEditableControlsShadedUntilToggledBack()
        {
            var document = WordWith();
            ((Word.DocumentClass)document).ActiveWindow = new Word.WindowClass();
            object missing = Type.Missing;
            var lookup = document.ContentControls.Add(Word.WdContentControlType.wdContentControlRichText, ref missing);
            // Only the control titled WelralinPersonLookup is expected to be shaded; the "Notes"
            // control is the case that must stay unshaded.
            lookup.Title = "WelralinPersonLookup";
            var note = document.ContentControls.Add(Word.WdContentControlType.wdContentControlRichText, ref missing);
            note.Title = "Notes";
            var api = Globals.Instance.CreateApplicationApi(PaneTests.SharedWord);

            api.ToggleFieldCodes(true);
            Assert.True(api.ShowFieldCodes());
            Assert.Equal(Word.WdColor.wdColorGray20, lookup.Range.Shading.BackgroundPatternColor);
            Assert.NotEqual(Word.WdColor.wdColorGray20, note.Range.Shading.BackgroundPatternColor);

            // Toggling back sets the lookup control to white shading rather than to whatever
            // colour it had before.
            api.ToggleFieldCodes(false);
            Assert.False(api.ShowFieldCodes());
            Assert.Equal(Word.WdColor.wdColorWhite, lookup.Range.Shading.BackgroundPatternColor);
        }

        [Fact]
        public void FieldCodesInExcelShowTheFormulas()
        {
            // The Excel window reports formulas through DisplayFormulas, which the test reads
            // after the toggle.
            var excel = new Excel.ApplicationClass { ActiveWindow = new Excel.WindowClass() };
            WorkbookWith(excel);
            var api = Globals.Instance.CreateApplicationApi(excel);

            // A new workbook with no cell being edited is not in edit mode.
            Assert.False(api.IsInEditMode());
            api.ToggleFieldCodes(true);

            Assert.True(excel.ActiveWindow.DisplayFormulas);
            Assert.True(api.ShowFieldCodes());
        }

        [Fact]
        public void ClearInfoEmptiesTheFetchedPropertiesAndMarksTheDocumentNotUpdated()
        {
            var document = WordWith("Welralin_DocID", "DOC_TITLE", "Report_XML_GUID");
            var api = Globals.Instance.CreateApplicationApi(PaneTests.SharedWord);

            api.ClearDocumentInfo();

            var properties = (DocumentProperties)document.CustomDocumentProperties;
            // Only DOC_TITLE is emptied, the identity and XML GUID keep their "!" values, and a
            // fourth property holding "0" is appended as the updated flag.
            Assert.Equal(new[] { "Welralin_DocID!", "", "Report_XML_GUID!", "0" }, properties.Cast<DocumentProperty>().Select(p => p.Value));
            Assert.Equal("0", api.GetDocumentUpdated(null));
        }

        [Fact]
        public void CleanPropertiesDeletesAllButTheDocumentsIdentityAndXmlPartIdsAndUpdatesTheFields()
        {
            var document = WordWith("Welralin_DocID", "DOC_TITLE", "Custom_CustomerOrder_STATE", "Report_XML_GUID");
            // The field update count is taken before the delete, so the assertion can tell that
            // the delete refreshed the fields.
            int updates = ((Word.FieldsClass)document.Fields).UpdateCount;

            Globals.Instance.CreateApplicationApi(PaneTests.SharedWord).DeleteDocumentProperties();

            // The customer-order state property is deleted like DOC_TITLE; only the identity and
            // the XML part id remain, in their original order.
            Assert.Equal(new[] { "Welralin_DocID", "Report_XML_GUID" }, NamesIn(document.CustomDocumentProperties));
            Assert.True(((Word.FieldsClass)document.Fields).UpdateCount > updates);
        }

        [Fact]
        public void DeleteAllPropertiesDropsEvenTheDocumentsIdentity()
        {
            var document = WordWith("Welralin_DocID", "DOC_TITLE", "Report_XML_GUID");

            // Passing true removes every custom property, Welralin_DocID included.
            Globals.Instance.CreateApplicationApi(PaneTests.SharedWord).DeleteDocumentProperties(true);

            Assert.Empty(NamesIn(document.CustomDocumentProperties));
        }

        [Fact]
        public void InExcelCleanDeletesTheTaggedNamesOfKnownPropertiesAndDeleteAllEveryTaggedOne()
        {
            var excel = new Excel.ApplicationClass();
            var workbook = WorkbookWith(excel, "Welralin_DocID", "DOC_TITLE", "DOC_NO");
            workbook.Names.Add("Notes", "=\"x\"", true);
            var api = Globals.Instance.CreateApplicationApi(excel);
            Globals.GetDocumentType(); // the buttons' enabled check, which registers the workbook
            // Clean in Excel deletes tagged names matching a property in _docProp, here DOC_TITLE;
            // DOC_NO is tagged but not in the collection, so it stays.
            Globals.AGlobal._docProp = new WelralinDocumentProperties();
            Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty("DOC_TITLE", "Offer", WELRALINDocPropType.typText));

            api.DeleteDocumentProperties();
            Assert.Equal(new[] { "Welralin_DocID", "DOC_NO", "Notes" }, workbook.Names.Cast<Excel.Name>().Select(n => n.Name));

            // Delete all then also removes DOC_NO, while Welralin_DocID and the untagged Notes are
            // expected to remain.
            api.DeleteDocumentProperties(true);
            Assert.Equal(new[] { "Welralin_DocID", "Notes" }, workbook.Names.Cast<Excel.Name>().Select(n => n.Name));
        }
    }
}
