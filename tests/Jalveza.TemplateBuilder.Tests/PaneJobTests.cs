/*
 * Tests the pane's view models without their views, sending messages through a fresh Messenger as
 * the views would. One test drags a document property from the properties tree into an Excel
 * workbook. Another loads the grid-queries tab from the reports custom XML part and sends the
 * selected report for editing. The third previews a mail-merge record in a labels document and
 * reads back the barcode picture. That last test inserts rows into the ERP and so needs a
 * logged-on connection.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Dorvalin.DocMan.Tests;
using JaltaRix;
using Jalveza.TemplateBuilder.GUI;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.GridQueryMessages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.PropertiesTabMessages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.GridQueriesTab;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.LabelsAndMailingsTab;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Properties;
using Microsoft.Office.Core;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using ZXing;
using DataAccess = JaltaRix.DataAccess;
using Word = Microsoft.Office.Interop.Word;
using WelralinFndWPF.Messanger;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Jalveza.TemplateBuilder.Tests
{
    // The pane's jobs below its views: a property dragged into the document, the grid-queries tab's messages, labels.
    public class PaneJobTests
    {
        [Fact]
        public void APropertyDroppedOnTheWorkbookBecomesAFormulaInTheActiveCell()
        {
            var excel = new Excel.ApplicationClass { Left = -10, Top = -10, UsableWidth = 100000, Height = 100000 };
            excel.Workbooks.Add(Type.Missing);
            Globals.Instance.CreateApplicationApi(excel);
            Globals.GetDocumentType(); // the enabled check, which registers the workbook
            // The properties tree is filled from _docProp, so it holds DOC_TITLE once the fill
            // message is sent.
            Globals.AGlobal._docProp = new WelralinDocumentProperties();
            Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty("DOC_TITLE", "Offer", WELRALINDocPropType.typText));
            var messenger = new Messenger();
            var tree = new PropertiesViewModel(messenger);
            messenger.Send(new FillDocumentPropertiesInProperiesTreeMessage(true));
            // The tree has three levels, with group, subgroup and property, and DOC_TITLE sits on
            // the third.
            IDragable title = tree.PropertiesTreeViewCollection.SelectMany(g => g.Children).SelectMany(g => g.Children).Single(p => p.Name == "DOC_TITLE");

            Assert.True(title.IsDragable);
            // A group node cannot be dragged, only a property leaf.
            Assert.False(tree.PropertiesTreeViewCollection[0].IsDragable);
            // PreDrag and PostDrag are called directly instead of a mouse drag; the drop writes a
            // formula that refers to the property's name.
            title.PreDrag();
            title.PostDrag();

            Assert.Equal("=DOC_TITLE", excel.ActiveCell.Formula);
        }

        [Fact]
        public void TheTabListsTheDocumentsReportsByCategoryAndSendsTheSelectedOneToBeEdited()
        {
            PaneTests.NewDocument();
            var api = Globals.Instance.CreateApplicationApi(PaneTests.SharedWord);
            // Three reports in two categories are stored in the document's reports part; each has
            // one column, ONE, whose title is One.
            api.UpdateCustomXmlPart("Welralin_ReportsId", "<Root>" + string.Concat(new[] { ("Sales", "Orders"), ("Sales", "Offers"), ("Stock", "Parts") }.Select(r =>
                $"<QuickReport><ReportId>{r.Item1}_{r.Item2}</ReportId><ReportName>{r.Item2}</ReportName><CategoryName>{r.Item1}</CategoryName><SqlQuery>select 1 from dual</SqlQuery><Columns>ONE=decimal=One;</Columns></QuickReport>")) + "</Root>");
            var messenger = new Messenger();
            var tab = GridQueriesTabViewModel.Create(messenger, true);
            QuickReport edited = null;
            messenger.Register<EditSelectedReportMessage>(this, m => edited = m.Report);

            // Categories keep the order of the XML, and so do the reports within each category.
            messenger.Send(new LoadCategoriesMessage());
            Assert.Equal(new[] { "Sales: Orders, Offers", "Stock: Parts" }, tab.Categories.Select(c => c.Title + ": " + string.Join(", ", c.Children.Select(r => r.Title))));
            // Below each report its columns are listed by title.
            Assert.Equal("One", tab.Categories[1].Children[0].Children.Single().Title);
            // Nothing is selected yet, so the edit command cannot run.
            Assert.False(tab.EditReportCommand.CanExecute(null));
            tab.Categories[0].Children[1].IsSelected = true;
            tab.EditReportCommand.Execute(null);

            // The report sent for editing is the second one under Sales, Offers.
            Assert.Equal("Sales_Offers", edited.ReportId);
        }

        [Fact]
        public void ALabelsBarcodeShowsTheMailingQuerysRowOfTheRecordPreviewed()
        {
            var data = Erp.LogOn();
            // A random eight-character prefix keeps the two inserted orders apart from other rows,
            // and the mailing query picks them out with LIKE.
            string order = "LM" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.CUSTOMER_ORDER (order_no) VALUES (:O || '-1'); INSERT INTO &AO.CUSTOMER_ORDER (order_no) VALUES (:O || '-2'); end;" };
            cmd.Columns.Add(new DBAttribute("O", order, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(data.ExecuteDbCommand(cmd), data.GetLastError());
            var document = PaneTests.NewDocument();
            var api = Globals.Instance.CreateApplicationApi(PaneTests.SharedWord);
            // These properties mark the document as a mail-merge document and set the barcode's
            // format and size.
            foreach (var (name, value) in new[] { ("WelralinIsMailMergeDoc", "True"), ("WelralinBarcodeFormat", "QR_CODE"), ("WelralinBarcodeWidth", "100"), ("WelralinBarcodeHeight", "100") })
                ((DocumentProperties)document.CustomDocumentProperties).Add(name, false, MsoDocProperties.msoPropertyTypeString, value, null);
            api.UpdateCustomXmlPart("Welralin_MailingsId", "<Root><QuickReport><ReportName>Labels</ReportName><CategoryName>Sales</CategoryName>" +
                $"<SqlQuery>select order_no from ifsapp.customer_order where order_no like '{order}%' order by order_no</SqlQuery></QuickReport></Root>");
            object missing = Type.Missing;
            var label = document.ContentControls.Add(Word.WdContentControlType.wdContentControlPicture, ref missing);
            // The title holds three semicolon-separated parts: Barcode, the format and the column
            // ORDER_NO to encode.
            label.Title = "Barcode;QR_CODE;ORDER_NO";
            label.Tag = "«ORDER_NO»";
            string blank = Path.ChangeExtension(Path.GetTempFileName(), "png");
            // A blank 10 by 10 PNG gives the control a picture that the preview is expected to
            // replace.
            using (var bitmap = new Bitmap(10, 10)) bitmap.Save(blank);
            label.Range.InlineShapes.AddPicture(blank);
            ((Word.DocumentClass)document).MailMerge = new Word.MailMergeClass();
            // The second record is active, so the barcode should encode the second order, order +
            // "-2".
            document.MailMerge.DataSource.ActiveRecord = (Word.WdMailMergeActiveRecord)2;
            // The tab looks up its context by the document's full name, so a context is registered
            // under that name before loading.
            TaskPaneContextService<AutomationAssistantContext>.AddContext(document.FullName);
            var messenger = new Messenger();
            var tab = LabelsAndMailingTabViewModel.Create(messenger, true);

            messenger.Send(new LoadTaskPaneContextMessage(document.FullName));
            // Records counts the rows the mailing query returns, here the two inserted orders.
            Assert.Equal(2, tab.Records);
            PaneTests.SharedWord.Selection = null; // the user moves in the previewed record

            var picture = (Word.InlineShapeClass)label.Range.InlineShapes[1];
            // The picture's bytes are decoded with ZXing to read back the encoded text.
            using (var image = new Bitmap(new MemoryStream(picture.Content)))
                Assert.Equal(order + "-2", new BarcodeReader().Decode(image).Text);
        }
    }
}
