using System.ComponentModel;
using System.Resources;
using Dorvalin.DocMan.Properties;

namespace Dorvalin.DocMan.GUI.DocManTaskPane
{
    /// <summary>The add-in's resource strings by key, for LocExtension bindings in the pane's views.</summary>
    public class LocalizationResourcesProvider : INotifyPropertyChanged
    {
        private readonly ResourceManager _resManager = Resources.ResourceManager;

        public static LocalizationResourcesProvider Instance { get; } = new LocalizationResourcesProvider();

        public string this[string key] => _resManager.GetString(key, Resources.Culture);

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
