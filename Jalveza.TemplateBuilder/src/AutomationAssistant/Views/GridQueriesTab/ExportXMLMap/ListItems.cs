/*
 * Row model for the export checklist, holding a report name and a tick that defaults to true.
 */
namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.GridQueriesTab.ExportXMLMap
{
    public class ListItems
    {
        public string ReportName { get; set; }
        public bool IsChecked { get; set; } = true;
    }
}
