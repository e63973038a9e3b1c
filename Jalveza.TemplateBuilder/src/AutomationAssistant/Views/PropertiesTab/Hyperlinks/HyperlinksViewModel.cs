using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.PropertiesTabMessages;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Hyperlinks
{
    /// <summary>The hyperlinks section of the properties tab: one link to a form, dragged into the document.</summary>
    public class HyperlinksViewModel : ViewModelBase
    {
        public HyperlinksViewModel(Messenger messenger)
        {
            messenger.Register<ClearHyperlinksMessage>(this, m => HyperlinkToFormVm.Clear());
        }

        public HyperlynkToFormViewModel HyperlinkToFormVm { get; } = new HyperlynkToFormViewModel();
    }
}
