using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Welralin.Fnd.Base;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.GridQueriesTab.ExportXMLMap;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.GridQueryMessages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.GridQueriesTab
{
    /// <summary>
    /// The grid-queries tab: reloads the document's reports (each run through the pane's report queue),
    /// clears their data and drops those no longer placed in the document, as the ribbon asks through the messenger;
    /// it shows the document's reports by category with their columns, to edit one in the ERP or export the XML maps.
    /// </summary>
    public class GridQueriesTabViewModel : ViewModelBase
    {
        private readonly Messenger _messagesService;
        private readonly List<QuickReport> _quickReports = new List<QuickReport>();

        private GridQueriesTabViewModel(Messenger messenger, bool licenseAvailable)
        {
            _messagesService = messenger;
            LicenseAvailable = licenseAvailable;
            _messagesService.Register<ReloadReportDataMessage>(this, m => OnReloadReportData());
            _messagesService.Register<ClearReportsMessage>(this, m => OnClearReports());
            _messagesService.Register<CleanUnmappedReports>(this, m => OnCleanUnmappedReports());
            _messagesService.Register<ReportLoadedByExecuteReportToolMessage>(this, OnReportLoaded);
            _messagesService.Register<LoadCategoriesMessage>(this, m => OnLoadCategories());
            _messagesService.Register<PreviewWelvoroReportsMessage>(this, m => { if (m.Generating && LicenseAvailable) RunReports(r => r.IsWelvoroReport()); });
            _messagesService.Register<RefreshXmlMapMessage>(this, m => OnRefreshXmlMap());
            EditReportCommand = new RelayCommand(() => _messagesService.Send(new EditSelectedReportMessage { Report = SelectedReport }), () => SelectedReport != null);
            ExportXmlCommand = new RelayCommand(() => new ExportXmlViewModel().ShowExportXmlDialog(_quickReports.Where(r => r.ReportXmlMap != null).ToList(), _quickReports),
                () => Globals.Instance.ApplicationApi is ExcelApi);
        }

        public bool LicenseAvailable { get; }

        /// <summary>The document's reports under their categories, each with its columns.</summary>
        public ObservableCollection<GridQueryTreeItem> Categories { get; } = new ObservableCollection<GridQueryTreeItem>();

        public RelayCommand EditReportCommand { get; }

        public RelayCommand ExportXmlCommand { get; }

        private QuickReport SelectedReport => Categories.SelectMany(c => c.Children).FirstOrDefault(r => r.IsSelected)?.Report;

        public static GridQueriesTabViewModel Create(Messenger messenger, bool licenseAvailable)
        {
            return new GridQueriesTabViewModel(messenger, licenseAvailable);
        }

        private void LoadReports()
        {
            _quickReports.Clear();
            QuickReportServices.LoadReportsFromXmlInToReports(_quickReports, new Dictionary<string, string>());
        }

        private void OnReloadReportData()
        {
            OnLoadCategories();
            // With nothing to run the reload is complete at once; else the last finished report completes it.
            if (!LicenseAvailable || _quickReports.Count == 0)
            {
                _messagesService.Send(new ReportLoadingCompletedMessage());
                return;
            }
            RunReports(r => true);
        }

        /// <summary>Each report runs with the current values of the document's input variables in its query.</summary>
        private void RunReports(Func<QuickReport, bool> which)
        {
            var variables = new List<XmlVariable>();
            QuickReportServices.LoadXmlVariablesTo(variables, new Dictionary<string, string>(), _quickReports);
            foreach (var report in _quickReports.Where(which).ToList())
            {
                _messagesService.Send(new TriggerReportLoadingMessage { Report = report, SqlEpression = QuickReportServices.QueryWithInputValues(report, variables), IsMapped = QuickReportServices.IsReportMappedLight(report) });
            }
        }

        private void OnLoadCategories()
        {
            LoadReports();
            Categories.Clear();
            foreach (var category in _quickReports.GroupBy(r => r.OriginalCategoryName))
            {
                var node = new GridQueryTreeItem { Title = category.Key, ItemType = GridQueryTreeItemType.Category };
                foreach (var report in category)
                {
                    var reportNode = new GridQueryTreeItem { Title = report.OriginalReportName, ItemType = GridQueryTreeItemType.Report, Report = report };
                    foreach (var column in report.ColumnsData)
                        reportNode.Children.Add(new GridQueryTreeItem { Title = column.OriginalName, ItemType = GridQueryTreeItemType.Column });
                    node.Children.Add(reportNode);
                }
                Categories.Add(node);
            }
        }

        /// <summary>Writes the document's reports and input variables back in the current form (old numeric report ids renamed).</summary>
        private void OnRefreshXmlMap()
        {
            _quickReports.Clear();
            var oldReportIds = new Dictionary<string, string>();
            QuickReportServices.LoadReportsFromXmlInToReports(_quickReports, oldReportIds);
            if (_quickReports.Count == 0) return;
            var variables = new List<XmlVariable>();
            QuickReportServices.LoadXmlVariablesTo(variables, oldReportIds, _quickReports);
            QuickReportServices.UpdateReportQueriesXml(_quickReports);
            QuickReportServices.UpdateInputVariablesXml(variables);
        }

        /// <summary>A finished report's data goes into the document; the last one completes the reload.</summary>
        private void OnReportLoaded(ReportLoadedByExecuteReportToolMessage message)
        {
            if (message.Report.ReportData != null)
                FillDocument(message.Report, Globals.Instance.ApplicationApi);
            else
                WelralinDebug.Instance.WriteLine($"Report {message.Report.ReportId} brought no data: {message.Report.ExecutionData?.ErrorMessage}", WELRALINTraceStatus.Error);
            if (message.ReportsLeft == 0) _messagesService.Send(new ReportLoadingCompletedMessage());
        }

        /// <summary>
        /// Writes the report's data where the document holds the report: Word tables in content controls titled with its id,
        /// PowerPoint tables titled with it, Excel tables of its XML map; its chart's source table when it has one.
        /// </summary>
        internal static void FillDocument(QuickReport report, IApplicationApi api)
        {
            string message = string.Empty;
            if (report.ChartWorkbook != null)
                ExcelServices.FillChartReport(report, report.ReportData, report.ChartWorkbook, ref message);
            if (api is WordApi)
            {
                var wordReport = new WordReport { ReportId = report.ReportId, IsWelvoro = report.IsWelvoroReport(), ReportData = report.ReportData };
                wordReport.Tables.AddRange(((Word.Document)api.CurrentDocument()).ContentControls.Cast<Word.ContentControl>()
                    .Where(cc => cc.Title == report.ReportId && cc.Range.Tables.Count > 0).Select(cc => cc.Range.Tables[1]));
                WordServices.FillWordReport(wordReport, out message);
            }
            else if (api is PowerPointApi)
                PowerPointServices.FillReport(report, report.ReportData, (PowerPoint.Presentation)api.CurrentDocument());
            else if (api is ExcelApi && report.ReportXmlMap != null)
            {
                foreach (Excel.Worksheet sheet in ((Excel.Workbook)api.CurrentDocument()).Worksheets)
                    foreach (Excel.ListObject table in sheet.ListObjects)
                        if (table.XmlMap != null && table.XmlMap.Name == report.ReportId)
                            ExcelServices.QuickInsertRowsInTable(table, report.ReportData.Rows.Count);
                report.ExecutionData.Xml = ReportXml(report);
                report.ReportXmlMap.ImportXml(report.ExecutionData.Xml, true);
            }
            if (!string.IsNullOrEmpty(message))
                WelralinDebug.Instance.WriteLine(message);
        }

        /// <summary>The report's rows as its XML map's schema has them: /category/report/column, by the columns' original names.</summary>
        private static string ReportXml(QuickReport report)
        {
            var columns = report.ReportData.Columns.Cast<DataColumn>()
                .Select(c => (Column: c, Name: report.ColumnsData.FirstOrDefault(n => n.OriginalName == c.ColumnName)?.Name)).Where(c => c.Name != null).ToList();
            return new XElement(Globals.EscapeXmlKey(report.CategoryName), report.ReportData.Rows.Cast<DataRow>().Select(row =>
                new XElement(Globals.EscapeXmlKey(report.ReportName), columns.Where(c => row[c.Column] != DBNull.Value).Select(c =>
                    new XElement(c.Name, row[c.Column] is DateTime date ? XmlConvert.ToString(date, XmlDateTimeSerializationMode.Unspecified) : Convert.ToString(row[c.Column], System.Globalization.CultureInfo.InvariantCulture)))))).ToString();
        }

        private void OnClearReports()
        {
            LoadReports();
            QuickReportServices.ClearReportData(_quickReports);
        }

        /// <summary>Removes the reports that no table of the document maps, with their input variables.</summary>
        private void OnCleanUnmappedReports()
        {
            LoadReports();
            var unmapped = _quickReports.Where(r => !QuickReportServices.IsReportMappedLight(r)).ToList();
            if (unmapped.Count == 0) return;
            var variables = new List<XmlVariable>();
            QuickReportServices.LoadXmlVariablesTo(variables, new Dictionary<string, string>(), _quickReports);
            QuickReportServices.UpdateReportQueriesXml(_quickReports.Except(unmapped).ToList());
            QuickReportServices.UpdateInputVariablesXml(variables.Where(v => unmapped.All(r => r.ReportId != v.ReportID)).ToList());
        }
    }
}
