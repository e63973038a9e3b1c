using System.Collections.Generic;
using System.Threading.Tasks;
using WelveVia.Library;
using WelveVia.UI.SearchDialogLogic.Messages;
using WelveVia.UI.Views.MostRecentlyUsed.ConnectedObjects;
using WelveVia.UI.Views.MostRecentlyUsed.Documents;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;

namespace WelveVia.UI.Views.MostRecentlyUsed
{
    /// <summary>
    /// The Recently Used tab: shows the document panel for document revisions and the business-object
    /// panel for any other type (or the list across all types when none is chosen), and loads it when
    /// the tab is opened.
    /// </summary>
    public class MRUMainViewModel : SearchDialogBaseViewModel
    {
        private readonly ObjectConnectionWindowViewModel _mainWindowViewModel;
        private readonly bool _fileSelecting;
        private readonly bool _selectMRUDocument;
        private readonly List<MRUBaseViewModel> _panels = new List<MRUBaseViewModel>();
        private ConnectedObject _connectedObject;
        private MRUBaseViewModel _currentViewModel;

        public MRUMainViewModel(ObjectConnectionWindowViewModel mainWindowViewModel, bool fileSelecting, bool selectMRUDocument)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _fileSelecting = fileSelecting;
            _selectMRUDocument = selectMRUDocument;
            mainWindowViewModel.MessengerInstance.Register<ConnectedObjectWasInitializedMessage>(this, m =>
            {
                _connectedObject = m.ConnectedObject;
                Panel();
            });
            mainWindowViewModel.MessengerInstance.Register<SelectedTabWasChangedMessage>(this, async m =>
            {
                if (m.SelectedTab == TabPageBoundedToThisViewModel)
                    await ShowRecentlyUsed();
            });
        }

        public MRUBaseViewModel CurrentViewModel
        {
            get { return _currentViewModel; }
            private set
            {
                _currentViewModel = value;
                RaisePropertyChanged(() => CurrentViewModel);
            }
        }

        /// <summary>Picks the panel for the chosen object type and loads its list.</summary>
        public async Task ShowRecentlyUsed()
        {
            var panel = Panel();
            CurrentViewModel = panel;
            if (panel.SelectedConnectedObject != null)
                await panel.LoadRecentObjects();
            else
                await panel.LoadAllMruItems();
        }

        /// <summary>
        /// The panel for the chosen object type (each type keeps its panel), made when the type is chosen: it records the
        /// picks of every tab and closes a single-selection window on them, whether the tab is opened or not.
        /// </summary>
        private MRUBaseViewModel Panel()
        {
            bool documents = _connectedObject != null && _connectedObject.MatchesToFindDocumentMode();
            MRUBaseViewModel panel = documents
                ? (MRUBaseViewModel)_panels.Find(p => p is MRUDocumentObjectViewModel)
                : _panels.Find(p => p is MRUConnectedObjectsViewModel);
            if (panel == null)
            {
                panel = documents
                    ? (MRUBaseViewModel)new MRUDocumentObjectViewModel(_mainWindowViewModel, TabPageBoundedToThisViewModel, _connectedObject, _fileSelecting, _selectMRUDocument)
                    : new MRUConnectedObjectsViewModel(_mainWindowViewModel, TabPageBoundedToThisViewModel, _connectedObject);
                _panels.Add(panel);
            }
            else
            {
                panel.SelectedConnectedObject = _connectedObject;
            }

            return panel;
        }

        public override async Task CleanUp()
        {
            foreach (var panel in _panels)
                await panel.CleanUp();
            _mainWindowViewModel.MessengerInstance.Unregister(this);
        }
    }
}
