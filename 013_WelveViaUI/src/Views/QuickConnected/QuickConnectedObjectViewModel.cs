using WelralinFndWPF.Infrastructure;
using Welralin.Fnd.Base;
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

        public QuickConnectedObjectViewModel(ConnectedObject connectedObject)
        {
            ConnectedObject = connectedObject;
        }

        public ConnectedObject ConnectedObject { get; }
        public bool IsSearchByKeyEnabled { get; set; }
        public string SearchHint { get; set; }
        /// <summary>The key the user typed in the slot's search box.</summary>
        public string SearchText { get; set; }

        public WelralinConnectionObject SelectedConnectedObject
        {
            get => _selectedConnectedObject;
            set
            {
                _selectedConnectedObject = value;
                RaisePropertyChanged(() => SelectedConnectedObject);
            }
        }
    }
}
