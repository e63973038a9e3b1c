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
        // Storing or replacing content with content that is not well-formed fails and keeps what was stored before.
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

                // The same for a part replaced by name, as the quick reports' input variables are.
                api.UpdateCustomXmlPart("Welralin_InputVariablesId", "<Root>1</Root>");
                Assert.ThrowsAny<System.Exception>(() => api.UpdateCustomXmlPart("Welralin_InputVariablesId", "<Root>"));
                Assert.Equal("<Root>1</Root>", api.GetCustomXmlPart(api.GetCustomXmlPartProperty("Welralin_InputVariablesId"))?.XML);
            }
            finally
            {
                Globals.Instance.ApplicationApi = kept;
            }
        }
    }
}
