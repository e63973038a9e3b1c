using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.LabelsAndMailingsTab
{
    /// <summary>The labels and mailings tab; it offers its content only when the licence allows it.</summary>
    public class LabelsAndMailingTabViewModel : ViewModelBase
    {
        private LabelsAndMailingTabViewModel(bool licenseAvailable)
        {
            LicenseAvailable = licenseAvailable;
        }

        public bool LicenseAvailable { get; }

        public static LabelsAndMailingTabViewModel Create(Messenger messenger, bool licenseAvailable)
        {
            return new LabelsAndMailingTabViewModel(licenseAvailable);
        }
    }
}
