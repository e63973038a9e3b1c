using System.Linq;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Welralin.Fnd.DataAccess;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services;
using Word = Microsoft.Office.Interop.Word;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.LabelsAndMailingsTab
{
    /// <summary>
    /// The labels and mailings tab; it offers its content only when the licence allows it. For a Word document with a
    /// mailing query it reads the query's rows from the ERP, and the labels' barcodes follow the mail merge's records.
    /// </summary>
    public class LabelsAndMailingTabViewModel : ViewModelBase
    {
        private LabelsAndMailingServices _services;
        private string _mailingReport;
        private int _records;

        private LabelsAndMailingTabViewModel(Messenger messenger, bool licenseAvailable)
        {
            LicenseAvailable = licenseAvailable;
            messenger.Register<LoadTaskPaneContextMessage>(this, m => OnLoadContext(m.DocumentId));
        }

        public bool LicenseAvailable { get; }

        /// <summary>The document's mailing query, as the ERP names it.</summary>
        public string MailingReport
        {
            get { return _mailingReport; }
            set { _mailingReport = value; RaisePropertyChanged(() => MailingReport); }
        }

        /// <summary>The rows the mailing query read.</summary>
        public int Records
        {
            get { return _records; }
            set { _records = value; RaisePropertyChanged(() => Records); }
        }

        public static LabelsAndMailingTabViewModel Create(Messenger messenger, bool licenseAvailable)
        {
            return new LabelsAndMailingTabViewModel(messenger, licenseAvailable);
        }

        private void OnLoadContext(string documentId)
        {
            _services?.Detach();
            _services = null;
            MailingReport = null;
            Records = 0;
            var context = TaskPaneContextService<AutomationAssistantContext>.GetContext(documentId);
            if (!LicenseAvailable || context == null || !(Globals.Instance.ApplicationApi is WordApi)) return;
            QuickReport report = QuickReportServices.GetMailingsQuery();
            if (report == null) return;
            context.ImageControls = ((Word.Document)Globals.Instance.ApplicationApi.CurrentDocument()).ContentControls.Cast<Word.ContentControl>()
                .Where(cc => cc.Title != null && cc.Title.StartsWith("Barcode")).ToList();
            using (var access = new WelralinDataAccess(Globals.AGlobal._gConnection))
            {
                var data = access.RunSQLQuery(report.SqlExpression);
                if (data == null) return;
                MailingReport = report.OriginalReportName;
                Records = data.Rows.Count;
                _services = new LabelsAndMailingServices(context, data);
            }
        }
    }
}
