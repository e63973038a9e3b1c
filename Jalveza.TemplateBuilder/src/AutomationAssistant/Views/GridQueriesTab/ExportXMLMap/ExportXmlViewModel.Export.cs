using System.IO;
using System.Linq;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.GridQueriesTab.ExportXMLMap
{
    public partial class ExportXmlViewModel
    {
        /// <summary>
        /// Writes the XML map data of every checked report to "&lt;report&gt;.xml" in FilePath; an existing
        /// file is replaced only when OverwriteFilesChecked is set.
        /// </summary>
        private void OnExportCommand()
        {
            if (string.IsNullOrEmpty(FilePath) || !Directory.Exists(FilePath)) return;
            foreach (var item in ExportXmlListItems.Where(i => i.IsChecked))
            {
                var report = QuickReports.FirstOrDefault(r => r.OriginalReportName == item.ReportName);
                if (report?.ReportXmlMap == null) continue;
                string file = Path.Combine(FilePath, item.ReportName + ".xml");
                if (File.Exists(file) && !OverwriteFilesChecked) continue;
                report.ReportXmlMap.Export(file, OverwriteFilesChecked);
            }
            OnCancelCommand();
        }
    }
}
