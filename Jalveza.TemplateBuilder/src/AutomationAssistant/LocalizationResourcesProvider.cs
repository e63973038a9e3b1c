/*
 * Serves localized strings from the project resources by key, letting a version-specific variant
 * win. When the culture changes it tells bindings to refresh every value; LocExtension binds to
 * the static Instance.
 */
using System.ComponentModel;
using System.Globalization;
using System.Resources;

using Jalveza.TemplateBuilder.Properties;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant
{
    public class LocalizationResourcesProvider:INotifyPropertyChanged
    {
        #region fields
        private readonly ResourceManager _resManager = Resources.ResourceManager;
        private CultureInfo _currentCulture;
        #endregion

        #region singelton
        public LocalizationResourcesProvider() {}
        public static LocalizationResourcesProvider Instance { get; } = new LocalizationResourcesProvider();
        #endregion

        #region properties
        public string this[string key]
        {
            get
            {
                // With OfficeVersion 15, a key such as Title is first looked up as Title_2015; if
                // that resource is missing GetString returns null and plain Title is used.
                var value = OfficeVersion == 15 ? _resManager.GetString(key + "_2015", _currentCulture) : null;
                if (value == null)
                {
                    value = _resManager.GetString(key, _currentCulture);
                }
                return value;
            }
        }

        public CultureInfo CurrentCulture
        {
            get { return _currentCulture; }
            set
            {
                if (_currentCulture != value)
                {
                    _currentCulture = value;
                    // An empty property name signals that all properties changed, so every indexer
                    // binding re-reads its string in the new culture.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
                }
            }
        }

        public int OfficeVersion { get; set; }

        #endregion

        #region event communication
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
