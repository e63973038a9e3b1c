using JaltaRix.ApplicationAPI;
using JaltaRix.Helpers;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace JaltaRix.Tests
{
    // 012's named custom XML parts kept in the current Word document or Excel workbook.
    [Collection("ERP")]
    public class CustomXMLPartsHelperTests
    {
        // Storing content that is not well-formed under a name in use fails and keeps what was stored before.
        [Theory]
        [InlineData("word")]
        [InlineData("excel")]
        public void FailedStoreKeepsThePartStoredBefore(string host)
        {
            IApplicationApi api;
            if (host == "word")
            {
                var word = new Word.ApplicationClass();
                ((Word.DocumentsClass)word.Documents).Open("Sessions.docx", false);
                api = new WordApi(word);
            }
            else
            {
                var excel = new Excel.ApplicationClass();
                excel.Workbooks.Add();
                api = new ExcelApi(excel);
            }
            var kept = Globals.Instance.ApplicationApi;
            Globals.Instance.ApplicationApi = api;
            try
            {
                Assert.True(api.Store("WorkingSession[1]", "<session>1</session>"));

                Assert.False(api.Store("WorkingSession[1]", "<session>"));

                Assert.Equal("<session>1</session>", api.Retrieve("WorkingSession[1]").OuterXml);
            }
            finally
            {
                Globals.Instance.ApplicationApi = kept;
            }
        }
    }
}
