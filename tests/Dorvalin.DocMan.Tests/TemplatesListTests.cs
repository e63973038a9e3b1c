using System;
using System.Linq;
using Dorvalin.DocMan.GUI.TemplatesList.ViewModels;
using JaltaRix;
using DataAccess = JaltaRix.DataAccess;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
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
            using (var env = Registry.CurrentUser.CreateSubKey(WelralinRegistry.EnvironmentRoot + @"\ErpStandIn"))
            {
                env.SetValue("DatabaseURL", Environment.GetEnvironmentVariable("ERP_DATABASE_URL") ?? "Host=localhost;Port=5432;Database=erp");
                env.SetValue("AppOwner", "IFSAPP");
                env.SetValue("IFSVersion", "IFS10");
                env.SetValue("User", Environment.GetEnvironmentVariable("ERP_USER") ?? "oasuser");
                env.SetValue("ConfigDefault", "True");
            }
            Globals.AGlobal._gConnection = new WelralinConnection(true, false) { Password = Environment.GetEnvironmentVariable("ERP_PASSWORD") ?? "oasuser" };
            var data = new DataAccess();
            Assert.True(data.LogOn(false), data.GetLastError());
            string cls = "T" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant(), word = "W" + cls, excel = "X" + cls;
            var cmd = new DBCommand
            {
                CommandString = "begin INSERT INTO &AO.EDM_APPLICATION (document_type, file_extension) VALUES ('WORD', :W); " +
                                "INSERT INTO &AO.EDM_APPLICATION (document_type, file_extension) VALUES ('EXCEL', :X); " +
                                "INSERT INTO &AO.DOC_TITLE (doc_class, doc_no, title) VALUES (:C, :C, 'Offer'); " +
                                "INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev, title) VALUES (:C, :C, '1', 'A1', 'Offer letter'); " +
                                "INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev, title) VALUES (:C, :C, '1', 'A2', 'Price list'); " +
                                "INSERT INTO &AO.EDM_FILE_TEMPLATE (doc_class, doc_no, doc_sheet, doc_rev, format_size, language_code, file_extension) VALUES (:C, :C, '1', 'A1', 'A4', 'en', :W); " +
                                "INSERT INTO &AO.EDM_FILE_TEMPLATE (doc_class, doc_no, doc_sheet, doc_rev, format_size, language_code, file_extension) VALUES (:C, :C, '1', 'A2', 'A4', 'en', :X); end;"
            };
            cmd.Columns.Add(new DBAttribute("C", cls, WELRALINAttrType.String, WELRALINAttrDirection.Input));
            cmd.Columns.Add(new DBAttribute("W", word, WELRALINAttrType.String, WELRALINAttrDirection.Input));
            cmd.Columns.Add(new DBAttribute("X", excel, WELRALINAttrType.String, WELRALINAttrDirection.Input));
            Assert.True(data.ExecuteDbCommand(cmd), data.GetLastError());
            Globals.Instance.CreateApplicationApi(new Word.ApplicationClass());

            var model = new TemplatesListViewModel(false, true);
            bool ok = false;
            model.OnButtonOkClicked = () => ok = true;
            model.SelectedTemplate = model.Templates.Single(t => t.ClassValue == cls);
            model.GetTemplateCommand.Execute(null);

            Assert.True(ok);
            Assert.Equal(TemplatesListViewModel.ClickedButtonEnum.GetTemplate, model.ClickedButton);
            Assert.Equal(new[] { cls, "1", "A1", "A4", word, "Offer letter" }, new[] { model.No, model.Sheet, model.Rev, model.Format, model.Extension, model.Title });
        }
    }
}
