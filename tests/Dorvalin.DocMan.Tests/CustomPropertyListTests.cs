/*
 * Tests PropListViewModel against an Excel application object. A workbook gets one custom property
 * and three names, and the model's GridData must list the property first, then only the names
 * whose comment holds the tag, with Ids numbered in order.
 */
using System.Linq;
using Dorvalin.DocMan.GUI.CustomPropertyList.ViewModels;
using Microsoft.Office.Core;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Dorvalin.DocMan.Tests
{
    // The custom property list (btnCustomPropertyList): the document's custom properties, then the workbook's names tagged WelralinOAS.
    public class CustomPropertyListTests
    {
        [Fact]
        public void TheListHoldsTheCustomPropertiesThenTheTaggedNamesWithoutTheirFormulaSigns()
        {
            var excel = new Excel.ApplicationClass();
            var book = excel.Workbooks.Add();
            ((DocumentProperties)book.CustomDocumentProperties).Add("Welralin_DocNo", false, MsoDocProperties.msoPropertyTypeString, "1001");
            book.Names.Add("Customer", "=\"Acme\"").Comment = "WelralinOAS";
            // A comment that only starts with the tag still counts; "Answers" below has no comment
            // and is left out.
            book.Names.Add("Total", "=42").Comment = "WelralinOAS field";
            book.Names.Add("Answers", "=Sheet1!$D$1");

            var model = new PropListViewModel(excel);

            Assert.Equal(Enumerable.Range(0, model.GridData.Count), model.GridData.Select(g => g.Id));
            // The leading "=" and the quotes are dropped: "=\"Acme\"" shows as Acme and "=42" as
            // 42.
            Assert.Equal(new[] { "Welralin_DocNo 1001", "Customer Acme", "Total 42" },
                model.GridData.Where(g => g.Name != "Welralin_DocID").Select(g => $"{g.Name} {g.Val}")); // the document's id is given when it is first read
        }

        [Fact]
        public void WithNoWorkbookOpenTheListIsEmpty()
        {
            var model = new PropListViewModel(new Excel.ApplicationClass());

            Assert.Empty(model.GridData);
        }
    }
}
