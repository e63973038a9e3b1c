using WelralinFndWPF.Infrastructure;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.ModifyReport
{
    /// <summary>The SQL and comments of the report being modified.</summary>
    public class ModifyReportViewModel : ViewModelBase
    {
        public string SqlExpression { get; set; }
        public string Comments { get; set; }
    }
}
