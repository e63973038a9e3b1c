/*
 * WPF binding that reads the localized string for a key, one-way, through the shared
 * LocalizationResourcesProvider indexer.
 */
using System.Windows.Data;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant
{
    public class LocExtension : Binding
    {
        public LocExtension(string name) : base("[" + name + "]")
        {
            Mode = BindingMode.OneWay;
            Source = LocalizationResourcesProvider.Instance;
        }
    }
}
