/*
 * Tests the ZenviVio.ExcelTools wrappers against a real Excel application. The constructor starts
 * Excel, adds a workbook, takes its active sheet and hands the application to Connect.OnConnection
 * in startup mode. The tool objects that the tests create afterwards (Excel, Name, Range,
 * Validate, Table) take no workbook argument and act on that workbook, so its default names appear
 * in the expected results. xUnit builds a new instance for each test, so each test works on a new
 * application and workbook.
 */
using System;
using Microsoft.Office.Interop.Excel;
using Xunit;
using ZenviVio.ExcelTools;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace ZenviVio.Tests
{
    // The COM tools a workbook macro creates, on the in-memory Excel that the add-in host handed to the add-in.
    public class ExcelToolTests
    {
        private readonly Workbook _book;
        private readonly Worksheet _sheet;

        public ExcelToolTests()
        {
            var excel = new ApplicationClass();
            _book = excel.Workbooks.Add();
            // ActiveSheet is cast through object to reach the Worksheet interface.
            _sheet = (Worksheet)(object)_book.ActiveSheet;
            // OnConnection takes this array by ref; an empty one is passed.
            Array custom = new object[0];
            new Connect().OnConnection(excel, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
        }

        [Fact]
        public void SheetsAreCreatedHiddenAndDeletedButTheLastVisibleStays()
        {
            var excel = new ExcelTools.Excel();
            Assert.True(excel.CreateSheet("Orders"));
            // The sheet is found by its lower-case name, so the lookup ignores case.
            Assert.True(excel.SheetExist("orders"));
            Assert.True(excel.HideSheet("Orders"));
            Assert.Equal(XlSheetVisibility.xlSheetHidden, ((Worksheet)(object)_book.Sheets["Orders"]).Visible);
            // Sheet1 is the last visible sheet once Orders is hidden, and hiding it throws
            // WelralinException instead of returning false.
            Assert.Throws<global::Welralin.Fnd.Base.WelralinException>(() => excel.HideSheet("Sheet1"));
            Assert.True(excel.DeleteSheet("Orders"));
            Assert.False(excel.SheetExist("Orders"));
        }

        [Fact]
        public void NamesHoldAValueOrACellAndGiveWhatTheyReferTo()
        {
            _sheet.Range["B2"].Value = "Oslo";
            var name = new ExcelTools.Name();
            // A name can point at a cell or hold a formula constant; Get returns the cell's value
            // for one and the constant for the other.
            Assert.True(name.Set("City", "Sheet1!$B$2"));
            Assert.True(name.Set("Rate", "=\"7.5\""));
            Assert.Equal("Oslo", name.Get("City"));
            Assert.Equal("7.5", name.Get("Rate"));
            // The reference includes the workbook name in brackets ahead of the sheet address.
            Assert.Equal("[Book1]Sheet1!$B$2", name.GetReference("City"));
            Assert.True(name.UpdateCell("City", "Bergen"));
            Assert.Equal("Bergen", _sheet.Range["B2"].Value);
            Assert.True(name.Delete("City"));
            // After Delete, Get returns an empty string instead of throwing.
            Assert.Equal(string.Empty, name.Get("City"));
        }

        [Fact]
        public void RangeIsNamedAddressedAndCleared()
        {
            _sheet.Range["A1"].Value = 1;
            var range = new ExcelTools.Range();
            // GetAddress, IsEmpty, Clear and Delete take no name, so they act on the range created
            // here.
            Assert.True(range.Create("Block", "Sheet1!$A$1:$B$2"));
            Assert.True(range.Exist("block"));
            Assert.Equal("[Book1]Sheet1!$A$1:$B$2", range.GetAddress());
            Assert.False(range.IsEmpty());
            Assert.True(range.Clear());
            // A1 was the only filled cell; clearing empties the whole block.
            Assert.True(range.IsEmpty());
            Assert.True(range.Delete());
            Assert.False(range.Exist("Block"));
        }

        [Fact]
        public void ValidationAddsAListAndChecksCells()
        {
            _sheet.Range["D1"].Value = "NO";
            _book.Names.Add("Answers", "=Sheet1!$D$1:$D$2");
            var validate = new Validate();
            // AddCombo returns the list formula it set, built from the name with a leading "=".
            Assert.Equal("=Answers", validate.AddCombo("Sheet1!A1", "Answers", "Pick", null, null, null));
            var validation = (ValidationClass)_sheet.Range["A1"].Validation;
            Assert.Equal((int)XlDVType.xlValidateList, validation.Type);
            Assert.Equal("=Answers", validation.Formula1);

            string status = string.Empty;
            bool valid = true;
            _sheet.Range["A2"].Value = "too long";
            // "too long" has 8 characters, which is over the limit of 3, so valid becomes false
            // and status mentions the limit.
            validate.CellStringLength("A2", 3, ref status, ref valid);
            Assert.False(valid);
            Assert.Contains("3 characters", status);
        }

        [Fact]
        public void ComboOnACellWithoutValidationGetsItsTitlesMessagesAndDropdown()
        {
            _sheet.Range["D1"].Value = "NO";
            _book.Names.Add("Answers", "=Sheet1!$D$1:$D$2");
            var validate = new Validate();
            validate.AddCombo("Sheet1!A1", "Answers", "Pick", "Choose one", "Wrong", "Not in the list");
            var validation = (ValidationClass)_sheet.Range["A1"].Validation;
            Assert.Equal("Pick", validation.InputTitle);
            Assert.Equal("Choose one", validation.InputMessage);
            Assert.Equal("Wrong", validation.ErrorTitle);
            Assert.Equal("Not in the list", validation.ErrorMessage);
            Assert.True(validation.InCellDropdown);
            Assert.True(validation.ShowInput);
            // When the titles and messages are given, the input prompt, the error alert and the
            // in-cell dropdown are all turned on.
            Assert.True(validation.ShowError);
        }

        // A filled cell passes its own number type's check: a whole number as Integer, a decimal as Number.
        [Theory]
        [InlineData(42, DataType.Integer)]
        [InlineData(1.5, DataType.Number)]
        public void NumberCellHoldingAValueOfItsTypeIsValid(object value, DataType dataType)
        {
            _sheet.Range["A1"].Value = value;
            var validate = new Validate();
            string status = string.Empty;
            // valid starts false, so a passing test shows that CellDataType sets it to true;
            // status stays empty.
            bool valid = false;
            validate.CellDataType("A1", dataType, ref status, ref valid);
            Assert.True(valid);
            Assert.Equal(string.Empty, status);
        }

        [Fact]
        public void TableRowsAreAddedAndTheirCellsWrittenAndRead()
        {
            _sheet.Range["A1:B1"].Value2 = new[] { "NO", "NAME" };
            _sheet.Range["A2:B2"].Value2 = new object[] { 1, "First" };
            _sheet.ListObjects.Add(XlListObjectSourceType.xlSrcRange, _sheet.Range["A1:B2"], null, XlYesNoGuess.xlYes).Name = "Orders";
            var table = new Table();
            // The table is looked up by its lower-case name, so the lookup ignores case.
            table.Initialize("orders");
            // Column indexes count from 1, so NAME, the second column, is 2.
            Assert.Equal(2, table.GetColumnIndex("NAME"));
            table.AddRow();
            // Row and column count within the table's data. The row added here is data row 2,
            // which is sheet row 3 under the header, as the check of B3 shows.
            Assert.True(table.SetCellValue(2, 2, "Second"));
            Assert.Equal("Second", table.Value(2, 2));
            Assert.Equal("First", ((Range)table.Row(1).Range.Cells[1, 2]).Value);
            Assert.Equal("Second", _sheet.Range["B3"].Value);
        }

        [Fact]
        public void CommentsAreSetHiddenWithABoldFirstLineReadWithOrWithoutTheAuthorAndCleared()
        {
            var excel = new ExcelTools.Excel();
            excel.SetComment("B2", Environment.UserName + ":\nCheck the rate");
            var comment = _sheet.Range["B2"].Comment;
            Assert.False(comment.Visible);
            // The first UserName.Length + 1 characters, the user name and its colon, must be bold.
            Assert.True(comment.Shape.TextFrame.Characters(1, Environment.UserName.Length + 1).Font.Bold);
            Assert.Equal(Environment.UserName + ":\nCheck the rate", excel.GetComment("B2", false));
            // Passing true drops the author line and returns only the text after it.
            Assert.Equal("Check the rate", excel.GetComment("B2", true));
            excel.ClearComments("B2");
            Assert.Equal(string.Empty, excel.GetComment("B2", false));
        }

        [Fact]
        public void LookupGivesTheValueBesideTheKeyAndFailsForAMissingKey()
        {
            _sheet.Range["A1:B2"].Value2 = new object[,] { { 7, "Oslo" }, { "K8", "Bergen" } };
            var excel = new ExcelTools.Excel();
            // The key "7" finds the numeric 7, and "k8" finds "K8", so keys are compared as text
            // ignoring case. A missing key throws WelralinException.
            Assert.Equal("Oslo", excel.GetLookupValue("7", "A1:B2", 2));
            Assert.Equal("Bergen", excel.GetLookupValue("k8", "A1:B2", 2));
            Assert.Throws<global::Welralin.Fnd.Base.WelralinException>(() => excel.GetLookupValue("9", "A1:B2", 2));
        }

        [Fact]
        public void HideErrorWrapsAFormulaThatGivesAnErrorAndLeavesAnyOtherAlone()
        {
            _sheet.Range["A1"].Value = "K8";
            _sheet.Range["B1"].Value = "Bergen";
            _sheet.Range["C1"].Formula = "=VLOOKUP(\"K9\",A1:B1,2,FALSE)";
            _sheet.Range["C2"].Formula = "=VLOOKUP(\"K8\",A1:B1,2,FALSE)";
            var excel = new ExcelTools.Excel();
            // C1 looks up a key that is missing and gives an error, so it is wrapped in
            // IF(ISERROR(...)) with "none". C2 finds Bergen, so it is left as it is and HideError
            // returns false.
            Assert.True(excel.HideError("C1", "none"));
            Assert.False(excel.HideError("C2", "none"));
            Assert.Equal("=IF(ISERROR(VLOOKUP(\"K9\",A1:B1,2,FALSE)),\"none\",VLOOKUP(\"K9\",A1:B1,2,FALSE))", _sheet.Range["C1"].Formula);
            Assert.Equal("=VLOOKUP(\"K8\",A1:B1,2,FALSE)", _sheet.Range["C2"].Formula);
        }

        [Fact]
        public void FormulaWithAComparisonButNoEqualsSignGetsOne()
        {
            var excel = new ExcelTools.Excel();
            // The semicolons become commas, the single quotes become double quotes, and a leading
            // "=" is added.
            excel.SetCellFormula("C1", "IF(A1>=2;'big';'small')");
            Assert.Equal("=IF(A1>=2,\"big\",\"small\")", _sheet.Range["C1"].Formula);
        }
    }
}
