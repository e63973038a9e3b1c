using System;
using System.Linq;
using JaltaRix;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.GridQueryMessages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.PropertiesTabMessages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.GridQueriesTab;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Properties;
using Welralin.Fnd.Base;
using WelralinFndWPF.Messanger;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Jalveza.TemplateBuilder.Tests
{
    // The pane's jobs below its views: a property dragged into the document, the grid-queries tab's messages.
    public class PaneJobTests
    {
        [Fact]
        public void APropertyDroppedOnTheWorkbookBecomesAFormulaInTheActiveCell()
        {
            var excel = new Excel.ApplicationClass { Left = -10, Top = -10, UsableWidth = 100000, Height = 100000 };
            excel.Workbooks.Add(Type.Missing);
            Globals.Instance.CreateApplicationApi(excel);
            Globals.GetDocumentType(); // the enabled check, which registers the workbook
            Globals.AGlobal._docProp = new WelralinDocumentProperties();
            Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty("DOC_TITLE", "Offer", WELRALINDocPropType.typText));
            var messenger = new Messenger();
            var tree = new PropertiesViewModel(messenger);
            messenger.Send(new FillDocumentPropertiesInProperiesTreeMessage(true));
            IDragable title = tree.PropertiesTreeViewCollection.SelectMany(g => g.Children).SelectMany(g => g.Children).Single(p => p.Name == "DOC_TITLE");

            Assert.True(title.IsDragable);
            Assert.False(tree.PropertiesTreeViewCollection[0].IsDragable);
            title.PreDrag();
            title.PostDrag();

            Assert.Equal("=DOC_TITLE", excel.ActiveCell.Formula);
        }

        [Fact]
        public void TheTabListsTheDocumentsReportsByCategoryAndSendsTheSelectedOneToBeEdited()
        {
            PaneTests.NewDocument();
            var api = Globals.Instance.CreateApplicationApi(PaneTests.SharedWord);
            api.UpdateCustomXmlPart("Welralin_ReportsId", "<Root>" + string.Concat(new[] { ("Sales", "Orders"), ("Sales", "Offers"), ("Stock", "Parts") }.Select(r =>
                $"<QuickReport><ReportId>{r.Item1}_{r.Item2}</ReportId><ReportName>{r.Item2}</ReportName><CategoryName>{r.Item1}</CategoryName><SqlQuery>select 1 from dual</SqlQuery><Columns>ONE=decimal=One;</Columns></QuickReport>")) + "</Root>");
            var messenger = new Messenger();
            var tab = GridQueriesTabViewModel.Create(messenger, true);
            QuickReport edited = null;
            messenger.Register<EditSelectedReportMessage>(this, m => edited = m.Report);

            messenger.Send(new LoadCategoriesMessage());
            Assert.Equal(new[] { "Sales: Orders, Offers", "Stock: Parts" }, tab.Categories.Select(c => c.Title + ": " + string.Join(", ", c.Children.Select(r => r.Title))));
            Assert.Equal("One", tab.Categories[1].Children[0].Children.Single().Title);
            Assert.False(tab.EditReportCommand.CanExecute(null));
            tab.Categories[0].Children[1].IsSelected = true;
            tab.EditReportCommand.Execute(null);

            Assert.Equal("Sales_Offers", edited.ReportId);
        }
    }
}
