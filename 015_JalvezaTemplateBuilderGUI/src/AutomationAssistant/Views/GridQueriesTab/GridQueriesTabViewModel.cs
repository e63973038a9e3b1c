using System.Collections.Generic;
using System.Linq;
using JaltaRix;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.GridQueryMessages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.GridQueriesTab
{
    /// <summary>
    /// The grid-queries tab: reloads the document's reports (each run through the pane's report queue),
    /// clears their data and drops those no longer placed in the document, as the ribbon asks through the messenger.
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
            _messagesService.Register<ReportLoadedByExecuteReportToolMessage>(this, m => { if (m.ReportsLeft == 0) _messagesService.Send(new ReportLoadingCompletedMessage()); });
        }

        public bool LicenseAvailable { get; }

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
            if (LicenseAvailable) LoadReports();
            // With nothing to run the reload is complete at once; else the last finished report completes it.
            if (!LicenseAvailable || _quickReports.Count == 0)
            {
                _messagesService.Send(new ReportLoadingCompletedMessage());
                return;
            }
            foreach (var report in _quickReports.ToList())
            {
                _messagesService.Send(new TriggerReportLoadingMessage { Report = report, SqlEpression = report.SqlExpression, IsMapped = QuickReportServices.IsReportMappedLight(report) });
            }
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
