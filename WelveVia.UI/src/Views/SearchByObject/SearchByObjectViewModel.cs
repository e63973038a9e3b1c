/*
 * View model of the By Object tab. The user picks an object type from DocsManager's connected
 * objects, then a key through a nested object-connection window. Search turns type and key into
 * SearchOptions and loads the first page of a virtualized document list before showing the results
 * panel. Apply lets a request from outside set the application, type and key and start the same
 * search. Setting the type clears the key, so the key must always be set after the type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using WelveVia.Library.DataVirtualization;
using WelveVia.Library.FindDocumentService.Entities;
using WelveVia.UI.Helpers.DataVirtualization;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic;
using WelveVia.UI.Views.Query;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;

namespace WelveVia.UI.Views.SearchByObject
{
    /// <summary>
    /// The By Object tab: finds the documents connected to one business object, picked by its type
    /// and key in the object-connection window.
    /// </summary>
    public class SearchByObjectViewModel : SearchDocumentBaseViewModel
    {
        /// <summary>
        /// Backing field of SelectedObjectType; its setter also resets the key fields.
        /// </summary>
        private ConnectedObject _selectedObjectType;
        private string _searchKeyRef;
        private string _searchKeyDescription;
        private ICommand _selectObjectCommand;
        private ICommand _searchCommand;
        private ICommand _clearCommand;

        public SearchByObjectViewModel(ObjectConnectionWindowViewModel mainWindowViewModel, QueryViewModel queryViewModel,
            bool fileSelecting, ADDOMSOType applicationType)
            : base(mainWindowViewModel, queryViewModel, fileSelecting, applicationType)
        {
        }

        /// <summary>
        /// Read from DocsManager.Instance on every access.
        /// </summary>
        public IList<ConnectedObject> ObjectTypes => DocsManager.Instance.ConnectedObjects;

        public ConnectedObject SelectedObjectType
        {
            get { return _selectedObjectType; }
            // Changing the type, even to the same value, clears the key reference and description,
            // so a key picked for one type never stays paired with another.
            set
            {
                _selectedObjectType = value;
                SearchKeyRef = null;
                SearchKeyDescription = null;
                RaisePropertyChanged(() => SelectedObjectType);
            }
        }

        /// <summary>The key reference of the chosen object ("KEY=value^").</summary>
        public string SearchKeyRef
        {
            get { return _searchKeyRef; }
            set
            {
                _searchKeyRef = value;
                RaisePropertyChanged(() => SearchKeyRef);
            }
        }

        public string SearchKeyDescription
        {
            get { return _searchKeyDescription; }
            set
            {
                _searchKeyDescription = value;
                RaisePropertyChanged(() => SearchKeyDescription);
            }
        }

        /// <summary>
        /// Picking an object is possible only once a type is chosen.
        /// </summary>
        public ICommand SelectObjectCommand => _selectObjectCommand ?? (_selectObjectCommand = new RelayCommand(SelectObject, () => SelectedObjectType != null));

        /// <summary>
        /// The search is enabled only with a key reference. Apply relies on this check rather than
        /// testing the key itself.
        /// </summary>
        public ICommand ButtonSearchCommand => _searchCommand ?? (_searchCommand = new RelayCommand(Search, () => !string.IsNullOrEmpty(SearchKeyRef)));

        /// <summary>
        /// Clearing the type also clears the key and description through the SelectedObjectType
        /// setter.
        /// </summary>
        public ICommand ButtonClearCommand => _clearCommand ?? (_clearCommand = new RelayCommand(() => SelectedObjectType = null));

        /// <summary>
        /// Opens a second, modal object-connection window for the chosen type and takes only its
        /// first result. A cancel or an empty result leaves the current key unchanged.
        /// </summary>
        private void SelectObject()
        {
            var type = SelectedObjectType;
            var window = new Windows.ObjectConnectionWindow.ObjectConnectionWindow(new ConnectedObject(type.ObjectNameValue, type.ObjectNameDescription, type.ViewName), true);
            window.ShowDialog();
            if (window.Result == null || window.Result.Count == 0)
                return;
            SearchKeyRef = window.Result[0].ObjectKeyValue;
            SearchKeyDescription = window.Result[0].ObjectKeyDescription;
        }

        /// <summary>The search options of this tab: the object's type and key, any date, all release levels.</summary>
        public SearchOptions BuildSearchOptions()
        {
            // LuName is null when no type is chosen. UseAnyTime lifts any date limit, and no
            // release level is set here.
            return new SearchOptions
            {
                ApplicationType = ApplicationType,
                LuName = SelectedObjectType?.ObjectNameValue,
                SearchKeyRef = SearchKeyRef,
                UseAnyTime = true
            };
        }

        /// <summary>Runs a search handed on by OAS (SearchPipeProtocol.ObjectSearch): its application, object type and key.</summary>
        public void Apply(SearchOptions options)
        {
            // The request's application type replaces the tab's own before the search runs.
            ApplicationType = options.ApplicationType;
            // An unknown name leaves the type null. The key set next still enables the search,
            // which then runs with LuName null.
            SelectedObjectType = ObjectTypes.FirstOrDefault(t => string.Equals(t.ObjectNameValue, options.LuName, StringComparison.OrdinalIgnoreCase));
            SearchKeyRef = options.SearchKeyRef;
            if (ButtonSearchCommand.CanExecute(null))
                ButtonSearchCommand.Execute(null);
        }

        /// <summary>
        /// Async void, so every failure is caught here: nothing outside can observe it. The busy
        /// context ends once the first page is awaited. Later page loads report through IsBusy and
        /// RowsCountStatus, forwarded by the handler below.
        /// </summary>
        private async void Search()
        {
            try
            {
                using (MainWindowViewModel.GetBusyContext())
                {
                    IDataItemsProvider<DocInfo> docProvider = new DocumentInfoProvider(DocsManager.Instance, BuildSearchOptions());
                    // Each search replaces the collection, so handlers on an earlier collection
                    // keep updating the same properties.
                    SearchResults = new AsyncVirtualObservableCollection<DocInfo>(docProvider);
                    SearchResults.PropertyChanged += (o, args) =>
                    {
                        if (args.PropertyName == nameof(SearchResults.Status))
                            RowsCountStatus = SearchResults.Status;
                        if (args.PropertyName == nameof(SearchResults.IsLoading))
                            IsBusy = SearchResults.IsLoading;
                    };
                    // Only the first page decides whether anything was found.
                    HasResults = await SearchResults.LoadFirstPage();
                }

                if (!HasResults)
                {
                    WelralinDialog.ShowMessage(Properties.Resources.msgDocumentsNotFound, Properties.Resources.titleSearchDocuments,
                        MessageBoxButton.OK, Properties.Resources.titleOAS);
                    return;
                }

                // The results panel opens only when documents were found, showing the document
                // revision type that SearchDocuments also targets.
                MainWindowViewModel.DisplayResultsPanel("DocIssue", "");
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }
    }
}
