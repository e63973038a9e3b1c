/*
 * A one-way WPF binding whose path indexes LocalizationResourcesProvider.Instance by name, so
 * "Save" becomes "[Save]".
 */
using System.Windows.Data;

namespace Dorvalin.DocMan.GUI.DocManTaskPane
{
    public class LocExtension : Binding
    {
        public LocExtension(string name) : base("[" + name + "]")
        {
            this.Mode = BindingMode.OneWay;
            this.Source = LocalizationResourcesProvider.Instance;
        }
    }
}
