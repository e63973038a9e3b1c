using System;
using System.Linq;
using JaltaRix;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.GridQueryMessages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.GridQueriesTab;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using WelralinFndWPF.Messanger;
using Xunit;
using DataAccess = JaltaRix.DataAccess;
using Word = Microsoft.Office.Interop.Word;

namespace Jalveza.TemplateBuilder.Tests
{
    // A grid query's data on its way from the ERP into the document's report table.
    public class ReportFillTests
    {
        [Fact]
        public void AReportRunOnTheErpFillsItsWordTableWhenItsThreadFinishes()
        {
            ErpStandIn.WriteSettings();
            if (Globals.AGlobal._gConnection?.Connected != true)
                Globals.AGlobal._gConnection = ErpStandIn.Connection();
            var data = new DataAccess();
            Assert.True(data.LogOn(false), data.GetLastError());
            string order = "RF" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:O || '-1', 'Planned'); INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:O || '-2', 'Released'); end;" };
            cmd.Columns.Add(new DBAttribute("O", order, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(data.ExecuteDbCommand(cmd), data.GetLastError());
            var document = PaneTests.NewDocument();
            var report = new QuickReport { CategoryName = "Sales", ReportName = "Orders", SqlExpression = $"select order_no, state from ifsapp.customer_order where order_no like '{order}%' order by order_no" };
            object missing = Type.Missing;
            var control = document.ContentControls.Add(Word.WdContentControlType.wdContentControlRichText, ref missing);
            control.Title = report.ReportId;
            var table = control.Range.Tables.Add(control.Range, 2, 3, ref missing, ref missing);
            table.Cell(1, 1).Range.Text = "STATE";
            table.Cell(1, 2).Range.Text = "ORDER_NO";
            table.Cell(1, 3).Range.Text = "Note";
            Globals.Instance.CreateApplicationApi(PaneTests.SharedWord);
            var messenger = new Messenger();
            GridQueriesTabViewModel.Create(messenger, true);
            bool completed = false;
            messenger.Register<ReportLoadingCompletedMessage>(this, m => completed = true);

            // What the report's run leaves (its dispatcher round trips need WPF's Dispatcher.Invoke, which Mono lacks).
            using (var access = new WelralinDataAccess(Globals.AGlobal._gConnection))
                typeof(QuickReport).GetProperty(nameof(QuickReport.ReportData)).SetValue(report, access.RunSQLQuery(report.SqlExpression));
            messenger.Send(new ReportLoadedByExecuteReportToolMessage(report, 0));

            Assert.True(completed);
            Assert.Equal(new[] { "STATE", "ORDER_NO", "Note", "Planned", order + "-1", "", "Released", order + "-2", "" },
                table.Rows.Cast<Word.Row>().SelectMany(r => r.Cells.Cast<Word.Cell>()).Select(c => c.Range.Text));
        }
    }
}
