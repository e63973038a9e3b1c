using System.IO;
using System.Linq;
using System.Reflection;
using JaltaRix;
using Selrador.OfficeAutomationCore.GUI;
using WelralinFndWPF.Notifications;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace Selrador.OfficeAutomationCore.Tests
{
    // The administrative Refresh XML in the Word stand-in. Its progress toast is WPF, and so is the template builder's (015)
    // refresh (its pane and the report services' dialogs): the test sets up what the run prepares behind the toast and does
    // 015's part, which saves and closes each document once it has refreshed it.
    public class RefreshXmlTests
    {
        [Fact]
        public void EachPreparedDocumentStaysOpenForTheTemplateBuilderAndItsCloseOpensTheNext()
        {
            var word = new Word.ApplicationClass();
            Globals.Instance.CreateApplicationApi(word);
            string[] files = { Path.Combine(Path.GetTempPath(), "LETTER--A4--en--Offer.docx"), Path.Combine(Path.GetTempPath(), "LETTER--A4--en--Order.docx") };
            var admin = new AdministrativeTasksViewModel();
            var templates = files.Select(f => new LocalDocument { Class = "LETTER", Format = "A4", Language = "en", FullName = f, FileName = Path.GetFileName(f), Extension = "DOCX" }).ToList();
            foreach (var (field, value) in new (string, object)[] { ("_notification", new Notification("", "")), ("preparedDocuments", AdministrativeTasksViewModel.PrepareDocument(templates)) })
                typeof(AdministrativeTasksViewModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(admin, value);
            Globals.AGlobal.RefreshXmlMode = true;

            typeof(AdministrativeTasksViewModel).GetMethod("RefreshDocument", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(admin, new object[] { 0 });

            foreach (string file in files)
            {
                Assert.True(Globals.AGlobal.RefreshXmlMode);
                Word.Document opened = word.ActiveDocument;
                Assert.Equal(file, opened.FullName);
                opened.Save();
                opened.Close();
            }
            Assert.False(Globals.AGlobal.RefreshXmlMode);
        }
    }
}
