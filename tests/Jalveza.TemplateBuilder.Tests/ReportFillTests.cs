/*
 * Follows a grid query's result into the document for Word, Excel and PowerPoint. TwoOrders
 * inserts two customer orders under a fresh prefix. RunOrdersReport points a report at those
 * orders and lets the caller place the target table and create the host's API. It then builds a
 * GridQueriesTabViewModel on a new Messenger, runs the query with RunAsThePaneQueues and checks
 * that the tab reports completion. Each test reads the filled table afterwards. The Get info test
 * instead lets the tab send its own trigger message and answers it with the same run.
 */
using System;
using System.Linq;
using Dorvalin.DocMan.Tests;
using JaltaRix;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.GridQueryMessages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.GridQueriesTab;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using WelralinFndWPF.Messanger;
using Xunit;
using DataAccess = JaltaRix.DataAccess;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace Jalveza.TemplateBuilder.Tests
{
    // A grid query's data on its way from the ERP into the document's report table.
    public class ReportFillTests
    {
        // Two orders in the ERP, keyed by the returned prefix.
        private static string TwoOrders()
        {
            var data = Erp.LogOn();
            // RF plus eight hex digits of a new GUID gives a fresh prefix, so the reports' LIKE
            // queries pick out just these two rows.
            string order = "RF" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The first order is Planned and the second Released, and the ordered results keep
            // that order.
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:O || '-1', 'Planned'); INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:O || '-2', 'Released'); end;" };
            cmd.Columns.Add(new DBAttribute("O", order, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(data.ExecuteDbCommand(cmd), data.GetLastError());
            return order;
        }

        // What the report's run leaves (its dispatcher round trips need WPF's Dispatcher.Invoke, which Mono lacks); the tab is told it finished.
        private static void RunAsThePaneQueues(Messenger messenger, QuickReport report, string query)
        {
            using (var access = new WelralinDataAccess(Globals.AGlobal._gConnection))
                typeof(QuickReport).GetProperty(nameof(QuickReport.ReportData)).SetValue(report, access.RunSQLQuery(query));
            messenger.Send(new ReportLoadedByExecuteReportToolMessage(report, 0));
        }

        // The report on two orders, run as the pane's queue runs it.
        private static string RunOrdersReport(QuickReport report, Action<QuickReport> placeInDocument)
        {
            string order = TwoOrders();
            // Ordering by order_no returns -1 before -2, the row order every assertion expects.
            report.SqlExpression = $"select order_no, state from ifsapp.customer_order where order_no like '{order}%' order by order_no";
            // ExecutionData is built from the same query and XML map, with the current UI culture.
            report.ExecutionData = new ReportExecutionData(report.SqlExpression, report.ReportXmlMap, System.Globalization.CultureInfo.CurrentUICulture, true);
            // The caller's setup runs before the tab is created, so the table and the host's API
            // already exist when the result arrives.
            placeInDocument(report);
            var messenger = new Messenger();
            GridQueriesTabViewModel.Create(messenger, true);
            bool completed = false;
            // The messenger itself is the recipient here; completed turns true only when the tab
            // sends ReportLoadingCompletedMessage.
            messenger.Register<ReportLoadingCompletedMessage>(messenger, m => completed = true);

            RunAsThePaneQueues(messenger, report, report.SqlExpression);

            Assert.True(completed);
            return order;
        }

        [Fact]
        public void AFinishedReportFillsItsWordTableByColumnTitle()
        {
            var document = PaneTests.NewDocument();
            Word.Table table = null;
            string order = RunOrdersReport(new QuickReport { CategoryName = "Sales", ReportName = "Orders" }, report =>
            {
                object missing = Type.Missing;
                var control = document.ContentControls.Add(Word.WdContentControlType.wdContentControlRichText, ref missing);
                // The control is titled with the report's id, which is what ties the table to this
                // report.
                control.Title = report.ReportId;
                // A 2 by 3 table holds a header and one data row, one row short for two orders, so
                // the fill must add a row.
                table = control.Range.Tables.Add(control.Range, 2, 3, ref missing, ref missing);
                // Headers are matched to result columns by name: STATE before ORDER_NO reverses
                // the query's order, and Note matches nothing and stays empty.
                table.Cell(1, 1).Range.Text = "STATE";
                table.Cell(1, 2).Range.Text = "ORDER_NO";
                table.Cell(1, 3).Range.Text = "Note";
                Globals.Instance.CreateApplicationApi(PaneTests.SharedWord);
            });

            // Three rows of three cells: the header, then one row per order.
            Assert.Equal(new[] { "STATE", "ORDER_NO", "Note", "Planned", order + "-1", "", "Released", order + "-2", "" },
                table.Rows.Cast<Word.Row>().SelectMany(r => r.Cells.Cast<Word.Cell>()).Select(c => c.Range.Text));
        }

        // Get info on a report whose query takes the order from a document property through an input variable.
        [Fact]
        public void GetInfoListsTheReportsAndRunsEachWithItsInputVariablesValues()
        {
            string order = TwoOrders();
            var document = PaneTests.NewDocument();
            var api = Globals.Instance.CreateApplicationApi(PaneTests.SharedWord);
            // Each &amp; in the XML becomes & in the query, which therefore refers to &AO and to
            // the variable as &ORDER.
            api.UpdateCustomXmlPart("Welralin_ReportsId", "<Root><QuickReport><ReportId>Sales_Orders</ReportId><ReportName>Orders</ReportName><CategoryName>Sales</CategoryName>" +
                "<SqlQuery>select state from &amp;AO.customer_order where order_no like '&amp;ORDER%' order by order_no</SqlQuery></QuickReport></Root>");
            // The variable's value =ORDER_REF points at the ORDER_REF document property, which is
            // set below to the new prefix.
            api.UpdateCustomXmlPart("Welralin_InputVariablesId", "<Root><ReportVariable><ReportID>Sales_Orders</ReportID><ReportName>Orders</ReportName>" +
                "<VarName>order</VarName><VarType>STRING</VarType><VarValue>=ORDER_REF</VarValue></ReportVariable></Root>");
            Globals.AGlobal._docProp = new WelralinDocumentProperties();
            Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty("ORDER_REF", order, WELRALINDocPropType.typText));
            object missing = Type.Missing;
            var control = document.ContentControls.Add(Word.WdContentControlType.wdContentControlRichText, ref missing);
            control.Title = "Sales_Orders";
            // One header and one data row; two states fill it, so a row is added.
            var table = control.Range.Tables.Add(control.Range, 2, 1, ref missing, ref missing);
            table.Cell(1, 1).Range.Text = "STATE";
            var messenger = new Messenger();
            var tab = GridQueriesTabViewModel.Create(messenger, true);
            // Each trigger the tab sends is answered by running its SQL at once on the same
            // messenger.
            messenger.Register<TriggerReportLoadingMessage>(messenger, m => RunAsThePaneQueues(messenger, m.Report, m.SqlEpression));

            // Reloading lists the reports from the XML part and triggers each one with its input
            // variables filled in.
            messenger.Send(new ReloadReportDataMessage());

            Assert.Equal("Sales: Orders", string.Join("; ", tab.Categories.Select(c => c.Title + ": " + string.Join(", ", c.Children.Select(r => r.Title)))));
            // Only the first cell of each row is read, which is the STATE column.
            Assert.Equal(new[] { "STATE", "Planned", "Released" }, table.Rows.Cast<Word.Row>().Select(r => r.Cells[1].Range.Text));
        }

        [Fact]
        public void AFinishedReportFillsTheExcelTableOfItsXmlMapWithRoomForItsRows()
        {
            var excel = new Excel.ApplicationClass();
            var workbook = excel.Workbooks.Add(Type.Missing);
            Excel.Worksheet sheet = workbook.Sheets[1];
            // The headers sit in row 3, columns B and C, with a Total label two rows below in B5.
            sheet.Cells[3, 2] = "Order";
            sheet.Cells[3, 3] = "State";
            sheet.Cells[5, 2] = "Total";
            // The list object spans B3:C4, a header and one data row, directly above Total.
            Excel.ListObject table = sheet.ListObjects.Add(Excel.XlListObjectSourceType.xlSrcRange, sheet.Range["B3", "C4"]);
            var report = new QuickReport { CategoryName = "Sales", ReportName = "Orders" };
            // Two string columns, ORDER_NO and STATE, are declared for the report.
            report.DeserializeColumns("ORDER_NO=string=ORDER_NO;STATE=string=STATE;");
            // The schema declares only a Sales root; the list columns are mapped below it under
            // /Sales/Orders.
            report.ReportXmlMap = workbook.XmlMaps.Add("<xsd:schema xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><xsd:element name=\"Sales\" /></xsd:schema>");
            report.ReportXmlMap.Name = report.ReportId;
            // Each column's XPath is category, report name, then column: /Sales/Orders/ORDER_NO.
            table.ListColumns[1].XPath.SetValue(report.ReportXmlMap, "/Sales/Orders/ORDER_NO");
            table.ListColumns[2].XPath.SetValue(report.ReportXmlMap, "/Sales/Orders/STATE");
            string order = RunOrdersReport(report, r => Globals.Instance.CreateApplicationApi(excel));

            // Value reads the table row by row: the header, then each order with its state.
            Assert.Equal(new object[] { "Order", "State", order + "-1", "Planned", order + "-2", "Released" }, ((Array)table.Range.Value).Cast<object>());
            // The table grows by one row for the second order, which pushes Total from row 5 to
            // row 6 instead of overwriting it.
            Assert.Equal("Total", sheet.Cells[6, 2].Value);
        }

        [Fact]
        public void AFinishedReportFillsThePowerPointTableTitledWithItsId()
        {
            var powerPoint = new PowerPoint.ApplicationClass();
            // A new file name on each run gives a fresh presentation.
            var presentation = (PowerPoint.PresentationClass)powerPoint.Presentations.Open("Deck" + Guid.NewGuid().ToString("N") + ".pptx", Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
            var shape = ((PowerPoint.ShapesClass)((PowerPoint.SlidesClass)presentation.Slides).Add().Shapes).AddTable(2, 2);
            // The shape's name and the table's title, the report id, are both set before the run.
            shape.Name = "ADDOTABLE";
            shape.Table.Cell(1, 1).Shape.TextFrame.TextRange.Text = "STATE";
            shape.Table.Cell(1, 2).Shape.TextFrame.TextRange.Text = "ORDER_NO";
            var report = new QuickReport { CategoryName = "Sales", ReportName = "Orders" };
            report.DeserializeColumns("ORDER_NO=string=ORDER_NO;STATE=string=STATE;");
            shape.Table.Title = report.ReportId;
            string order = RunOrdersReport(report, r => Globals.Instance.CreateApplicationApi(powerPoint));

            // The 2 by 2 table gains a row, and cells follow the header order: STATE, then
            // ORDER_NO.
            Assert.Equal(new[] { "STATE", "ORDER_NO", "Planned", order + "-1", "Released", order + "-2" },
                shape.Table.Rows.Cast<PowerPoint.Row>().SelectMany(r => r.Cells.Cast<PowerPoint.Cell>()).Select(c => c.Shape.TextFrame.TextRange.Text));
        }
    }
}

