/*
 * Runs a predefined document search when its command fires with a condition string, and routes the
 * outcome to the main window. The command hands the condition to RunPredefinedQuery. That method
 * builds search options and wraps a document provider in a virtualizing collection stored in the
 * inherited SearchResults. It mirrors the collection's status and loading flags into inherited
 * properties and awaits the first page. With documents it switches the main window to the results
 * panel; otherwise it shows a not-found message and stays put.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using WelveVia.Library.DataVirtualization;
using WelveVia.Library.FindDocumentService.Entities;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using WelveVia.UI.Views.Query;
using WelveVia.UI.Helpers.DataVirtualization;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic;

namespace WelveVia.UI.Views.Predefined
{
    /// <summary>
    /// Business logic for Predefined page.
    /// </summary>
    public class PredefinedViewModel : SearchDocumentBaseViewModel
    {
        #region Attributes
        /// <summary>
        /// Created on the first read of RunPredefinedCommand and reused by every later read.
        /// </summary>
        private ICommand _runPredefinedCommand;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor. Takes the main view model which controls the other view
        /// model objects.
        /// </summary>
        /// <param name="mainWindowViewModel"></param>
        /// <param name="queryViewModel"></param>
        /// <param name="fileSelecting"></param>
        /// <param name="applicationType"></param>
        public PredefinedViewModel(ObjectConnectionWindowViewModel mainWindowViewModel, 
                                    QueryViewModel queryViewModel, 
                                    bool fileSelecting, 
                                    ADDOMSOType applicationType) 
        : 
                                    base(mainWindowViewModel, 
                                    queryViewModel, 
                                    fileSelecting, 
                                    applicationType, 
                                    true, 
                                    false)
        {            
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the command that runs a predefined query.
        /// </summary>
        public ICommand RunPredefinedCommand
        {
            get
            {
                // The command parameter is the predefined condition string, passed unchanged to
                // RunPredefinedQuery.
                return this._runPredefinedCommand ?? (this._runPredefinedCommand = new RelayCommand<string>(this.RunPredefinedQuery));
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Executes the query and displays a message if no docs are found.
        /// </summary>
        private async void RunPredefinedQuery(string condition)
        {
            // The method is async void, so every failure must be caught here; it is logged as an
            // error and shown to the user rather than reaching the caller.
            try
            {
                // The busy context covers only the search and the first page load; it is disposed
                // before any message box or panel switch.
                using (MainWindowViewModel.GetBusyContext())
                {
                    // Only these three options are set, and the condition comes straight from the
                    // command parameter.
                    SearchOptions SearchOptions = new SearchOptions
                    {
                        ApplicationType = this.ApplicationType,                        
                        PreDefinedCondition = condition, 
                        UseAnyTime = true                 
                    };
                    
                    // The provider reads documents through the shared DocsManager instance using
                    // these options, and the collection pages through that provider.
                    IDataItemsProvider<DocInfo> docProvider = new DocumentInfoProvider(DocsManager.Instance, SearchOptions);
                    SearchResults = new AsyncVirtualObservableCollection<DocInfo>(docProvider);

                    // Each run builds a new collection, so the handler is attached to that fresh
                    // instance; it copies Status into RowsCountStatus and IsLoading into IsBusy as
                    // paging proceeds.
                    SearchResults.PropertyChanged += (o, args) =>
                    {
                        if (args.PropertyName == nameof(SearchResults.Status))
                        {
                            RowsCountStatus = SearchResults.Status;
                        }
                        if (args.PropertyName == nameof(SearchResults.IsLoading))
                        {
                            IsBusy = SearchResults.IsLoading;
                        }
                    };

                    // HasResults records whether the first page returned documents, and it alone
                    // decides the branch below.
                    HasResults = await SearchResults.LoadFirstPage();
                }

                // With no documents the user stays on the current panel after the message.
                if (!HasResults)
                {
                    WelralinDialog.ShowMessage(
                        Properties.Resources.msgDocumentsNotFound,
                        Properties.Resources.titleSearchDocuments,
                        MessageBoxButton.OK,
                        Properties.Resources.titleOAS);
                    return;
                }

                MainWindowViewModel.DisplayResultsPanel("DocIssue", "");
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }
        #endregion

    }
}
