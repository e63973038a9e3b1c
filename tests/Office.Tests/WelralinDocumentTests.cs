/*
 * Exercises WelralinDocument's handling of custom and built-in properties on Word and Excel
 * documents through the Office interop types. The constructor opens one Word document and keeps it
 * in _doc, which the property methods take by ref. The Custom helper reads that document's custom
 * property collection directly, so each write can be checked against Word's own values. Further
 * tests cover filling properties from DataTable rows, updating fields, and GetLUInformation's
 * error reporting.
 */
using System;
using System.Data;
using Microsoft.Office.Core;
using Welralin.Fnd.Base;
using Welralin.Fnd.Office;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace Office.Tests
{
    public class WelralinDocumentTests
    {
        private readonly Word.ApplicationClass _word = new Word.ApplicationClass();
        private readonly WelralinDocument _aDoc;
        private object _doc;

        public WelralinDocumentTests()
        {
            _aDoc = new WelralinDocument(_word);
            // Each test gets its own instance and opens the document again; the false argument is
            // ConfirmConversions.
            _doc = ((Word.DocumentsClass)_word.Documents).Open(@"C:\docs\Letter.docx", false);
        }

        private DocumentProperties Custom => (DocumentProperties)((Word.Document)_doc).CustomDocumentProperties;

        [Fact]
        public void CustomProperty_IsSetOverwrittenReadAndDeleted()
        {
            _aDoc.SetCustomProperty(ref _doc, "Welralin_DocNo", "1001");
            // Names match without regard to case, so this overwrites the property rather than
            // adding a second one.
            _aDoc.SetCustomProperty(ref _doc, "welralin_docno", "1002");

            Assert.Equal(1, Custom.Count);
            Assert.Equal("1002", _aDoc.GetCustomProperty(_doc, "Welralin_DocNo"));
            // Called through the base type with a null document, ReadCustomDocumentProperty still
            // finds the open document's value.
            Assert.Equal("1002", ((WelralinDocumentBase)_aDoc).ReadCustomDocumentProperty(null, "Welralin_DocNo"));

            _aDoc.DeleteCustomProperty(ref _doc, "Welralin_DocNo");
            // After deletion the two readers differ: GetCustomProperty gives an empty string,
            // while ReadCustomDocumentProperty gives null.
            Assert.Equal(string.Empty, _aDoc.GetCustomProperty(_doc, "Welralin_DocNo"));
            Assert.Null(_aDoc.ReadCustomDocumentProperty(_doc, "Welralin_DocNo"));
        }

        [Fact]
        public void TypedProperty_ReadsInvariantTextAndReplacesAPropertyOfAnotherType()
        {
            // The date is passed as invariant-culture text and stored as a real date property, so
            // Value compares equal to the DateTime.
            _aDoc.AddCustomProperty(ref _doc, "Welralin_Today", new DateTime(2026, 12, 13).ToString(System.Globalization.CultureInfo.InvariantCulture), WELRALINDocPropType.DATE);
            Assert.Equal(MsoDocProperties.msoPropertyTypeDate, Custom["Welralin_Today"].Type);
            Assert.Equal(new DateTime(2026, 12, 13), Custom["Welralin_Today"].Value);

            // Setting a string on a date property replaces it with a string property instead of
            // failing on the type mismatch.
            _aDoc.SetCustomProperty(ref _doc, "Welralin_Today", "today");
            Assert.Equal(MsoDocProperties.msoPropertyTypeString, Custom["Welralin_Today"].Type);
            Assert.Equal("today", _aDoc.GetCustomProperty(_doc, "Welralin_Today"));
        }

        [Fact]
        public void QueryRows_BecomePropertiesAndAnEmptyResultClearsThem()
        {
            var props = new WelralinDocumentProperties();
            var table = new DataTable();
            table.Columns.Add("PERSON_ID");
            table.Columns.Add("PERS_NAME");
            // The first row's PERS_NAME is DBNull, which is stored as an empty string.
            table.Rows.Add("P1", DBNull.Value);
            table.Rows.Add("P2", "Second");

            // The values come from the first row (P1), not the second, and props records the same
            // values as the document.
            _aDoc.AddCustomPropertyColl(ref _doc, table, ref props);
            Assert.Equal("P1", _aDoc.GetCustomProperty(_doc, "PERSON_ID"));
            Assert.Equal(string.Empty, _aDoc.ReadCustomDocumentProperty(_doc, "PERS_NAME"));
            Assert.Equal("P1", props.PropertyCollection.Value("PERSON_ID"));

            // For approval properties, the second row's PERS_NAME lands under the numbered name
            // PERS_NAME_2.
            _aDoc.AddApprovalPropertyColl(ref _doc, table, ref props);
            Assert.Equal("Second", _aDoc.GetCustomProperty(_doc, "PERS_NAME_2"));

            table.Rows.Clear();
            // With no rows, existing properties are emptied rather than deleted, both in the
            // document and in props.
            _aDoc.AddCustomPropertyColl(ref _doc, table, ref props);
            Assert.Equal(string.Empty, _aDoc.ReadCustomDocumentProperty(_doc, "PERSON_ID"));
            Assert.Equal(string.Empty, props.PropertyCollection.Value("PERSON_ID"));
        }

        [Fact]
        public void BuiltInPropertiesAndFields_AreWrittenOnWordAndExcel()
        {
            _aDoc.SetBuiltInProperty(ref _doc, "Title", "Offer");
            // An unknown built-in name is accepted without an exception.
            _aDoc.SetBuiltInProperty(ref _doc, "NoSuchProperty", "x");
            // UpdateDocFieldCodes updates the document's Fields collection once, which UpdateCount
            // counts.
            _aDoc.UpdateDocFieldCodes(_doc);

            Assert.Equal("Offer", ((DocumentProperties)((Word.Document)_doc).BuiltInDocumentProperties)["Title"].Value);
            Assert.Equal(1, ((Word.FieldsClass)((Word.Document)_doc).Fields).UpdateCount);

            var excel = new Excel.ApplicationClass();
            excel.Workbooks.Open(@"C:\docs\Budget.xlsx");
            var excelDoc = new WelralinDocument(excel);
            // With workbook null, the property goes to the application's active workbook, and the
            // integer 0 is stored as text.
            object workbook = null;
            excelDoc.SetCustomProperty(ref workbook, "Welralin_DocUpdated", 0, WELRALINDocPropType.Text);
            Assert.Equal("0", excelDoc.GetCustomProperty(excel.ActiveWorkbook, "Welralin_DocUpdated"));
        }

        [Fact]
        public void LUInformation_ReportsAnUnknownUnitAndAMissingConnection()
        {
            var api = new WelralinCommonApi(_word, null);

            // An unknown logical unit is reported through Result.DisplayErrorMessage, which names
            // the unit, rather than by an exception.
            api.GetLUInformation("NoSuchUnit", null, _doc);
            Assert.Contains("NoSuchUnit", api.Result.DisplayErrorMessage);

            // Clearing the global data access makes the Person lookup return no rows and an error
            // message.
            Welralin.Fnd.Globals.WelralinGlobals.Instance()._gDbAccess = null;
            api.GetLUInformation("Person", null, _doc);
            Assert.Equal(0, api.Result.RowCount);
            Assert.NotEmpty(api.Result.DisplayErrorMessage);
        }
    }
}
