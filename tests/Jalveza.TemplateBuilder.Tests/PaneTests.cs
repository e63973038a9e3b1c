/*
 * Tests the template builder pane's view models. TreeOf fills the global document properties and
 * sends the message that builds the properties tree. Other tests save and delete custom queries,
 * ask the block dialog for a default query and clear report tables. Tests that use Word open a new
 * uniquely named document in the one shared Word application, and those that reach the ERP log on
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvalin.DocMan.Tests;
using JaltaRix;
using Jalveza.TemplateBuilder.GUI;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.GridQueryMessages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.PropertiesTabMessages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.GridQueriesTab;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Properties;
using Jalveza.TemplateBuilder.GUI.CustomQueryDialog;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using WelralinConnection = Welralin.Fnd.DataAccess.WelralinConnection;
using Welralin.Fnd.Library;
using WelralinFndWPF.Messanger;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace Jalveza.TemplateBuilder.Tests
{
    // The pane's jobs as the ribbon reaches them: messages to the tabs' view models, on a stand-in Word document.
    public class PaneTests
    {
        /// <summary>
        /// Takes alternating names and values; ("DOC_TITLE", "Offer") gives one text property, so
        /// the count has to be even.
        /// </summary>
        private static PropertiesViewModel TreeOf(params string[] namesAndValues)
        {
            // Replacing the global collection drops properties left behind by an earlier test.
            Globals.AGlobal._docProp = new WelralinDocumentProperties();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty(namesAndValues[i], namesAndValues[i + 1], WELRALINDocPropType.typText));
            var messenger = new Messenger();
            var tree = new PropertiesViewModel(messenger);
            // The tree is built only when this message reaches it through the messenger it was
            // given.
            messenger.Send(new FillDocumentPropertiesInProperiesTreeMessage(true));
            return tree;
        }

        // One Word for all: the report services keep the first host adapter they see.
        internal static readonly Word.ApplicationClass SharedWord = new Word.ApplicationClass();

        /// <summary>
        /// Each call opens a document under a new Guid-based name in the shared Word.
        /// </summary>
        internal static Word.Document NewDocument() => ((Word.DocumentsClass)SharedWord.Documents).Open("Offer" + Guid.NewGuid().ToString("N") + ".docx", false);

        [Fact]
        public void GetInfoFillsTheTreeAndACustomQueryTakesOverItsObjectsGroup()
        {
            // Four properties: a title, DocConn_ columns for CustomerOrder and Person, and a
            // Custom_ column for CustomerOrder.
            var tree = TreeOf("DOC_TITLE", "Offer", "DocConn_CustomerOrder_STATE", "Planned", "DocConn_Person_NAME", "Ann", "Custom_CustomerOrder_TOTAL", "12");

            // In the regular group, the custom query takes over CustomerOrder: the group becomes a
            // CustomGroup holding only the Custom_ property, and the DocConn_ state is no longer
            // listed.
            var custom = tree.PropertiesTreeViewCollection.Single(g => g.ItemType == PropertiesTreeItemType.RegularGroup);
            var order = custom.Children.Single(g => g.Name == "CustomerOrder");
            Assert.Equal(PropertiesTreeItemType.CustomGroup, order.ItemType);
            Assert.Equal(new[] { "Custom_CustomerOrder_TOTAL" }, order.Children.Select(p => p.Name));
            // Person has no custom query and stays a regular group.
            Assert.Equal(PropertiesTreeItemType.RegularGroup, custom.Children.Single(g => g.Name == "Person").ItemType);
            // The title is found among the children of the first top-level group's groups.
            Assert.Equal("Offer", tree.PropertiesTreeViewCollection[0].Children.SelectMany(g => g.Children).Single(p => p.Name == "DOC_TITLE").Value);
        }

        [Fact]
        public void ACustomQueryIsTriedOnTheErpStoredInTheDocumentReadBackAndDeletedFromTheTree()
        {
            var data = Erp.LogOn();
            NewDocument();
            var api = Globals.Instance.CreateApplicationApi(SharedWord);
            // The saved text is compared as written, so {APPOWNER} and :ORDER_NO must come back
            // unchanged.
            const string query = "select t.state Custom_CustomerOrder_STATE from {APPOWNER}.customer_order t where t.order_no = :ORDER_NO";

            new CustomQueryVm("CustomerOrder", PropertiesTreeItemType.CustomGroup, api) { Query = query }.SaveQuery.Execute(null);
            // A fresh dialog for the same LU reads the query back, which shows that saving stored
            // it.
            Assert.Equal(query, new CustomQueryVm("CustomerOrder", PropertiesTreeItemType.CustomGroup, api).Query);

            var tree = TreeOf("Custom_CustomerOrder_STATE", "Planned");
            // The regular group's only child is the CustomerOrder custom group, and it is passed
            // as the selected item.
            tree.DeleteCustomQueryForSelectedItem.Execute(tree.PropertiesTreeViewCollection.Single(g => g.ItemType == PropertiesTreeItemType.RegularGroup).Children.Single());
            // After deletion, a fresh dialog reads an empty query.
            Assert.Equal(string.Empty, new CustomQueryVm("CustomerOrder", PropertiesTreeItemType.CustomGroup, api).Query);
        }

        // The block dialog builds its default query from the chosen class; with none chosen yet the query stays as it was.
        [Fact]
        public void ABlocksDefaultQueryBeforeAClassIsChosenLeavesTheQuery()
        {
            Erp.LogOn();
            // An empty class list means no class is chosen.
            var dialog = new CustomQueryVm(new DocumentBlock { BlockName = "Offers", BlockQuery = "select 1 from dual" }, new List<string>());

            dialog.GetDefaultQuery.Execute(null);

            Assert.Equal("select 1 from dual", dialog.Query);
        }

        [Fact]
        public void ClearInfoEmptiesTheTablesOfTheDocumentsReportsOnly()
        {
            var document = NewDocument();
            var api = Globals.Instance.CreateApplicationApi(SharedWord);
            var report = new QuickReport { CategoryName = "Sales", ReportName = "Orders" };
            // The custom XML part ties this report's ReportId to its query; only a content control
            // titled with that id counts as the report's table.
            api.UpdateCustomXmlPart("Welralin_ReportsId", "<Root><QuickReport><ReportId>" + report.ReportId + "</ReportId><ReportName>Orders</ReportName>" +
                                                          "<CategoryName>Sales</CategoryName><SqlQuery>select 1 from dual</SqlQuery></QuickReport></Root>");
            object missing = Type.Missing;
            // Builds a 4 by 2 table inside a rich-text content control with the given title, with
            // the text x in every cell.
            Word.Table TableIn(string title)
            {
                var control = document.ContentControls.Add(Word.WdContentControlType.wdContentControlRichText, ref missing);
                control.Title = title;
                var table = control.Range.Tables.Add(control.Range, 4, 2, ref missing, ref missing);
                foreach (Word.Row row in table.Rows)
                    foreach (Word.Cell cell in row.Cells) cell.Range.Text = "x";
                return table;
            }
            Word.Table reportTable = TableIn(report.ReportId), otherTable = TableIn("Notes");
            var messenger = new Messenger();
            // The tab view model is created on this messenger before the message is sent, so that
            // something handles the message.
            GridQueriesTabViewModel.Create(messenger, true);

            messenger.Send(new ClearReportsMessage());

            // The report table shrinks from 4 rows to 2: the first row keeps its x texts and the
            // second row is blank.
            Assert.Equal(2, reportTable.Rows.Count);
            Assert.Equal(new[] { "x", "x", "", "" }, reportTable.Rows.Cast<Word.Row>().SelectMany(r => r.Cells.Cast<Word.Cell>()).Select(c => c.Range.Text));
            // The Notes table belongs to no report and keeps all 4 rows.
            Assert.Equal(4, otherTable.Rows.Count);
        }
    }
}
