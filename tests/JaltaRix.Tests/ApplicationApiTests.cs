using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JaltaRix.ApplicationAPI;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Welralin.Fnd.Base;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace JaltaRix.Tests
{
    // 012's host adapters (ApplicationAPI), the document info they keep and the quick reports' filters.
    [Collection("ERP")]
    public class ApplicationApiTests
    {
        // A quick report's AutoFilter is stored as text and read back; array criteria keep their items.
        [Fact]
        public void FilterArraysComeBackAsTheyWereStored()
        {
            var filter = new ExcelFilter { Criteria1 = new[] { "Open", "Planned" }, Criteria2 = new[] { "North" }, Operator = XlAutoFilterOperator.xlFilterValues };

            var read = new ExcelFilter(filter.ToString());

            Assert.Equal(new[] { "Open", "Planned" }, read.Criteria1);
            Assert.Equal(new[] { "North" }, read.Criteria2);
            Assert.Equal(filter.ToString(), read.ToString());
        }

        // A document whose number property has no value is read as one without a number.
        [Fact]
        public void DocumentNumberWithoutValueIsReadAsEmpty()
        {
            var info = new DocumentInfo(Guid.NewGuid().ToString(), "letter.docx");
            info.PropertiesList.PropertyCollection.Add(new WelralinDocProperty("Welralin_DocClass", "LETTER", WELRALINDocPropType.Text));
            info.PropertiesList.PropertyCollection.Add(new WelralinDocProperty("Welralin_DocNo", null, WELRALINDocPropType.Text));

            info.SetProperties();

            Assert.Equal(string.Empty, info.DocNumber);
        }

        // Removing a connected object's properties leaves those of an object whose name starts with the same text.
        [Fact]
        public void RemovingAnObjectsPropertiesKeepsThoseOfALongerNamedObject()
        {
            var word = new Word.ApplicationClass();
            var properties = (DocumentProperties)((Word.DocumentsClass)word.Documents).Open("Offer.docx", false).CustomDocumentProperties;
            var kept = Globals.AGlobal._docProp;
            Globals.AGlobal._docProp = new WelralinDocumentProperties();
            try
            {
                foreach (var name in new[] { "DocConn_Customer_NAME", "DocConn_CustomerOrder_ORDER_NO", "Custom_CustomerOrder_STATE" })
                {
                    properties.Add(name, false, MsoDocProperties.msoPropertyTypeString, "x", null);
                    Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty(name, "x", WELRALINDocPropType.Text));
                }

                new WordApi(word).DeleteCustomPropertiesByLuName("Customer");

                Assert.Equal(new[] { "DocConn_CustomerOrder_ORDER_NO", "Custom_CustomerOrder_STATE" }, properties.Cast<DocumentProperty>().Select(p => p.Name));
                Assert.Equal(new[] { "DocConn_CustomerOrder_ORDER_NO", "Custom_CustomerOrder_STATE" },
                    Globals.AGlobal._docProp.PropertyCollection.Cast<WelralinDocProperty>().Select(p => p.Name));
            }
            finally
            {
                Globals.AGlobal._docProp = kept;
            }
        }

        // An adapter's background worker (a private DoWork handler) run as BackgroundWorker runs it; the task gives its result.
        private static Task<object> RunWorker(object api, string worker, object argument)
        {
            var method = api.GetType().GetMethod(worker, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            return Task.Run(() =>
            {
                var e = new DoWorkEventArgs(argument);
                method.Invoke(api, new object[] { null, e });
                return e.Result;
            });
        }

        // The watch after a Save As on a workbook ends when the workbook is closed, and still sees a Save As the user completes.
        [Fact]
        public void ExcelSaveAsWatchEndsWhenTheWorkbookClosesAndSeesACompletedSaveAs()
        {
            var excel = new ApplicationClass();
            var api = new ExcelApi(excel);
            var docFullName = typeof(ExcelApi).GetField("_docFullName", BindingFlags.NonPublic | BindingFlags.Instance);
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                var closed = excel.Workbooks.Add();
                docFullName.SetValue(api, closed.FullName);
                var watch = RunWorker(api, "CheckSavedState", closed);
                closed.Close();
                Assert.True(watch.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(docFullName.GetValue(api), watch.Result);

                var renamed = excel.Workbooks.Add();
                docFullName.SetValue(api, renamed.FullName);
                watch = RunWorker(api, "CheckSavedState", renamed);
                renamed.SaveAs(target, null, null, null, null, null, XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);
                Assert.True(watch.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(target, watch.Result);
            }
            finally
            {
                File.Delete(target);
            }
        }

        // A Save As that can't write the file asked for tells the caller, instead of leaving it to find no file there.
        [Fact]
        public void ExcelSaveAsThatCantWriteTheFileThrows()
        {
            var excel = new ApplicationClass();
            var workbook = excel.Workbooks.Add();
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Book.xlsx");

            Assert.ThrowsAny<IOException>(() => new ExcelApi(excel).EnsureSavedAs(workbook, target));
            Assert.False(File.Exists(target));
        }

        // The watch after a Save As on an edited document ends when the document is closed unsaved, and still sees a Save As the user completes.
        [Fact]
        public void WordSaveAsWatchEndsWhenTheDocumentClosesAndSeesACompletedSaveAs()
        {
            var word = new Word.ApplicationClass();
            var api = new WordApi(word);
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
            object none = null;
            try
            {
                var closed = ((Word.DocumentsClass)word.Documents).Open("Minutes.docx", false);
                closed.Saved = false;
                var watch = RunWorker(api, "CheckSavedState", closed);
                closed.Close(ref none, ref none, ref none);
                Assert.True(watch.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal("Minutes.docx", watch.Result);

                var renamed = ((Word.DocumentsClass)word.Documents).Open("Agenda.docx", false);
                renamed.Saved = false;
                watch = RunWorker(api, "CheckSavedState", renamed);
                renamed.SaveAs2(target, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
                Assert.True(watch.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(target, watch.Result);
            }
            finally
            {
                File.Delete(target);
            }
        }

        // Reading a presentation's document state that keeps failing ends after its attempts, with no presentation for the completion.
        [Fact]
        public void PowerPointDocumentStateWorkerEndsWhenItKeepsFailing()
        {
            var api = new PowerPointApi(new Microsoft.Office.Interop.PowerPoint.ApplicationClass());
            var gone = new DocumentInfo(Guid.NewGuid().ToString(), "Deck.pptx");

            var worker = RunWorker(api, "DocumentState_DoWork", gone);

            Assert.True(worker.Wait(TimeSpan.FromSeconds(30)));
            Assert.Null(worker.Result);
        }
    }
}
