/*
 * Checks that a WordTools.Word created without arguments works on the active document of the Word
 * registered through CreateApplicationApi, reading and writing its custom document properties.
 */
using Microsoft.Office.Core;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace ZenviVio.Tests
{
    // The Word tool a document's macro creates, on the Word that a Word add-in handed to JaltaRix.
    public class WordToolTests
    {
        [Fact]
        public void PropertiesOfTheActiveDocumentAreReadAndSet()
        {
            var word = new Word.ApplicationClass();
            var document = ((Word.DocumentsClass)word.Documents).Open("Offer.docx", false);
            ((DocumentProperties)document.CustomDocumentProperties).Add("CUSTOMER", false, MsoDocProperties.msoPropertyTypeString, "Ann", null);
            var api = JaltaRix.Globals.Instance.CreateApplicationApi(word);

            var tool = new WordTools.Word();
            Assert.Equal("Ann", tool.GetProperty("CUSTOMER"));
            tool.SetProperty("ORDER_NO", "17");
            Assert.True(tool.Result.Success, tool.Result.Message);
            // A second tool instance reads the value, so it is stored in the document rather than
            // in the tool.
            Assert.Equal("17", new WordTools.Word().GetProperty("ORDER_NO"));
            Assert.Same(api, JaltaRix.Globals.Instance.ApplicationApi);
        }
    }
}
