using System.Linq;
using WelralinFndWPF.Infrastructure;
using Welralin.Fnd.Base;
using WelveVia.Library.ConnectedObjectsServices;
using WelveVia.Library.Entities;

namespace WelveVia.UI
{
    /// <summary>
    /// One quick-connection slot of a check-in pane: the object type set up for the document's class
    /// and format, and the object the user picked for it (null until one is picked).
    /// </summary>
    public class QuickConnectedObjectViewModel : ViewModelBase
    {
        private WelralinConnectionObject _selectedConnectedObject;
        private string _searchText;

        public QuickConnectedObjectViewModel(ConnectedObject connectedObject)
        {
            ConnectedObject = connectedObject;
        }

        public ConnectedObject ConnectedObject { get; }
        public bool IsSearchByKeyEnabled { get; set; }
        public string SearchHint { get; set; }
        /// <summary>The key the user typed in the slot's search box; leaving the box (Tab) picks the object of that key.</summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                SelectedConnectedObject = string.IsNullOrEmpty(value) ? null : FindByKey(value);
            }
        }

        public WelralinConnectionObject SelectedConnectedObject
        {
            get => _selectedConnectedObject;
            set
            {
                _selectedConnectedObject = value;
                RaisePropertyChanged(() => SelectedConnectedObject);
            }
        }

        /// <summary>
        /// The object of the slot's type whose first key holds the text, found by the connected-objects search of the
        /// type's view (the By Object tab's filter on the key column); null unless exactly one object matches.
        /// </summary>
        private WelralinConnectionObject FindByKey(string key)
        {
            var found = new ConnectedObject(ConnectedObject.ObjectNameValue, ConnectedObject.ObjectNameDescription, ConnectedObject.ViewName, ConnectedObject.BaseViewName)
            {
                KeyNames = ConnectedObject.KeyNames,
                MruViewName = ConnectedObject.MruViewName
            };
            foreach (var name in ConnectedObject.KeyNames)
                found.Columns.Add(new ConnectedObjectColumn(name, name)
                {
                    FilterValue = name == ConnectedObject.KeyNames.First() ? key : null,
                    FilterValueMetadata = ConnectedObject.Columns.FirstOrDefault(c => c.Name == name)?.FilterValueMetadata
                });
            var service = new ConnectedObjectsService();
            service.Query = service.ComposeSelectQuery(null, found, false, false, false, null, null, false, null);
            var rows = service.GetQueryResult();
            if (rows?.Count != 1 || service.SetKeyRefFromDataRowFor(found, rows[0].Row))
                return null;
            return found;
        }
    }
}
