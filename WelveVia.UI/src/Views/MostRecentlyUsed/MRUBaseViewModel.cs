using System.Threading.Tasks;
using Welralin.Fnd.Library;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using WelveVia.Library.Entities;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;

namespace WelveVia.UI.Views.MostRecentlyUsed
{
    /// <summary>
    /// Base of the two Recently Used panels (documents and business objects): the owning window, the
    /// object type shown and the length the lists are cut to.
    /// </summary>
    public abstract class MRUBaseViewModel : SearchDialogBaseViewModel
    {
        private ConnectedObject _selectedConnectedObject;

        protected MRUBaseViewModel(ObjectConnectionWindowViewModel mainWindowViewModel, WelralinTabControl.WelralinTabPage tabPage, ConnectedObject connectedObject)
        {
            MainWindowViewModel = mainWindowViewModel;
            TabPageBoundedToThisViewModel = tabPage;
            _selectedConnectedObject = connectedObject;
            int limit;
            RecentNumberLimit = int.TryParse(WelralinRegistry.ReadCurrentUser("Configuration", "RecentlyUsedMaxCount", false), out limit) ? limit : 10;
        }

        public ObjectConnectionWindowViewModel MainWindowViewModel { get; private set; }

        /// <summary>The object type whose recent list is shown; null shows the list across all types.</summary>
        [DependentProperties("IsAllObjectsListVisible", "IsSelectedObjectListVisible")]
        public ConnectedObject SelectedConnectedObject
        {
            get { return _selectedConnectedObject; }
            set
            {
                _selectedConnectedObject = value;
                RaisePropertyChanged(() => SelectedConnectedObject);
            }
        }

        public int RecentNumberLimit { get; set; }

        public abstract Task LoadRecentObjects();

        public abstract Task LoadAllMruItems();
    }
}
