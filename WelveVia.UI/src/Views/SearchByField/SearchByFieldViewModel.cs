/*
 * Holds the search-by-field form state and runs document searches over it. InitializeDefaults
 * fills dates, check boxes, release levels and a date-label text from per-user registry values,
 * and may queue a search at once from command-line parameters. SearchCommand and CountCommand both
 * build a SearchOptions from the current properties plus the registry's UseCreationSearch value.
 * SearchCommand loads the results into a paged virtual collection and opens the results panel.
 * CountCommand asks for a record count first and, if the user answers Yes, runs the search
 * command. ClearCommand empties the text fields and reruns InitializeDefaults, so registry
 * defaults are applied again.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using WelveVia.Library.DataVirtualization;
using WelveVia.Library.FindDocumentService.Entities;
using WelveVia.UI.Helpers.DataVirtualization;
using WelveVia.UI.Properties;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Entities;
using WelveVia.UI.Views.Query;
using WelveVia.UI.Windows;
using ObjectConnectionWindow = WelveVia.UI.Windows.ObjectConnectionWindow;
using Properties = WelveVia.UI.Properties;

namespace WelveVia.UI.Views.SearchByField
{
    public class SearchByFieldViewModel : SearchDocumentBaseViewModel
    {
        #region ( Fields )

        #region ( Commands )

        private ICommand _buttonCountResultsCommand; //Add Button Count specified In XAML
        private ICommand _buttonClearCommand; //Add Button Clear specified In XAML
        private ICommand _buttonSearchCommand; //Add Button Search specified In XAML

        #endregion

        #region ( Variables )

        private DateTime _fromDate;
        private DateTime _maxDate;
        private bool _isAnyDate;

        private ObservableCollection<ReleasedLevel> _releaseLevelCollection;
        private string _searchOraContentText;
        private string _searchKeyAttribText;
        private ReleasedLevel _selectedReleaseLevel;
        private DateTime _toDate;
        private bool _isRankVisible;
        private bool _isUserInvolved = true;
        private string _datesRefer;

        #endregion

        #endregion ( Fields )

        #region ( RelayCommands )

        /// <summary>
        /// The defaults are applied here, after the base constructor, because InitializeDefaults
        /// reads MainWindowViewModel.CommandLineParameters.
        /// </summary>
        public SearchByFieldViewModel(ObjectConnectionWindow.ObjectConnectionWindowViewModel mainWindowViewModel, QueryViewModel queryViewModel,
            bool fileSelecting, ADDOMSOType applicationType,
            bool enableDialogOpen = true,
            bool selectAsObject = false)
            : base(mainWindowViewModel, queryViewModel, fileSelecting, applicationType, enableDialogOpen, selectAsObject)
        {
            InitializeDefaults();
        }

        /// <summary>
        /// Raises no change notification, so a view binding sees only the value set during
        /// construction; InitializeDefaults sets it to true when MoreSection is True and nothing
        /// sets it back to false.
        /// </summary>
        public bool IsViewExpanded { get; set; } = false;

        public bool IsUserInvolved
        {
            get
            {
                return _isUserInvolved;
            }
            set
            {
                _isUserInvolved = value; RaisePropertyChanged(() => IsUserInvolved);
            }
        }

        public string SearchKeyAttribText
        {
            get { return _searchKeyAttribText; }
            set
            {
                _searchKeyAttribText = value;
                RaisePropertyChanged(() => SearchKeyAttribText);
            }
        }

        public string DatesRefer
        {
            get { return _datesRefer; }
            set
            {
                _datesRefer = value;
                RaisePropertyChanged(() => DatesRefer);
            }
        }

        /// <summary>
        /// Setting any non-empty text makes the rank visible, and null or "" hides it; for example
        /// Clear sets "" and so IsRankVisible becomes false.
        /// </summary>
        public string SearchOraContentText
        {
            get { return _searchOraContentText; }
            set
            {
                _searchOraContentText = value;
                IsRankVisible = !string.IsNullOrEmpty(SearchOraContentText);
                RaisePropertyChanged(() => SearchOraContentText);
            }
        }

        public bool IsAnyDate
        {
            get
            {
                return _isAnyDate;
            }
            set
            {
                _isAnyDate = value;
                RaisePropertyChanged(() => IsAnyDate);
            }
        }

        public ObservableCollection<ReleasedLevel> ReleaseLevelCollection
        {
            get
            {
                return _releaseLevelCollection;
            }
            set
            {
                _releaseLevelCollection = value;
                RaisePropertyChanged(() => ReleaseLevelCollection);
            }
        }

        public ReleasedLevel SelectedReleaseLevel
        {
            get
            {
                return _selectedReleaseLevel;
            }
            set
            {
                _selectedReleaseLevel = value;
                RaisePropertyChanged(() => SelectedReleaseLevel);
            }
        }

        public bool IsRankVisible
        {
            get
            {
                return _isRankVisible;
            }
            set
            {
                _isRankVisible = value;
                RaisePropertyChanged(() => IsRankVisible);
            }
        }

        /// <summary>
        /// Counts the matching documents
        /// </summary>
        public ICommand ButtonCountResultsCommand
        {
            get
            {
                // The command is created on first read and the same instance is returned
                // afterwards; the other two command properties work the same way.
                return _buttonCountResultsCommand ?? (_buttonCountResultsCommand = new RelayCommand(CountCommand));
            }
        }

        /// <summary>
        /// Get the SearchDocuments
        /// </summary>
        public ICommand ButtonSearchCommand
        {
            get
            {
                return _buttonSearchCommand ?? (_buttonSearchCommand = new RelayCommand(SearchCommand));
            }
        }

        /// <summary>
        /// Clear Object
        /// </summary>
        public ICommand ButtonClearCommand
        {
            get
            {
                return _buttonClearCommand ?? (_buttonClearCommand = new RelayCommand(ClearCommand));
            }
        }

        public DateTime FromDate
        {
            get { return _fromDate; }
            // The range check is skipped while MaxDate still holds DateTime.MinValue, so MaxDate
            // has to be set before the dates for the limit to apply.
            set
            {
                // A value at or past MaxDate is not stored as given; FromDate instead takes the
                // current ToDate down to the second, with a random millisecond from 0 to 998.
                if (MaxDate != DateTime.MinValue && value >= MaxDate)
                {
                    _fromDate = new DateTime(_toDate.Year, _toDate.Month, _toDate.Day, _toDate.Hour, _toDate.Minute, _toDate.Second, new Random().Next(999));
                }
                else
                {
                    _fromDate = value;
                }
                RaisePropertyChanged(() => FromDate);
            }
        }

        public DateTime ToDate
        {
            get { return _toDate; }
            set
            {
                // A value at or past MaxDate is dropped, and ToDate keeps its previous date and
                // time to the second, with a random millisecond from 0 to 998.
                if (MaxDate != DateTime.MinValue && value >= MaxDate)
                {
                    _toDate = new DateTime(_toDate.Year, _toDate.Month, _toDate.Day, _toDate.Hour, _toDate.Minute, _toDate.Second, new Random().Next(999));
                }
                else
                {
                    _toDate = value;
                }
                RaisePropertyChanged(() => ToDate);
            }
        }

        public DateTime MaxDate
        {
            get { return _maxDate; }
            set
            {
                _maxDate = value;
                RaisePropertyChanged(() => MaxDate);
            }
        }
        /// <summary>
        /// Read on demand from the two dates; FromDate 90 days before ToDate gives 90 days.
        /// </summary>
        public TimeSpan TimeSpan { get { return ToDate - FromDate; } }

        #endregion

        public override Task CleanUp()
        {
            // The messenger registration is removed before the base clean-up runs.
            MainWindowViewModel.MessengerInstance.Unregister(this);
            return base.CleanUp();
        }

        #region ( Implementation )

        private void InitializeDefaults()
        {
            // MaxDate is set first so the two date setters below check against it; with the
            // current time T, MaxDate is T+1 day, ToDate is T, and FromDate is T-90 days, all
            // below the limit.
            MaxDate = DateTime.Now.AddDays(1);
            ToDate = DateTime.Now;
            // Uses the ToDate just stored, so this line must stay after the ToDate assignment.
            FromDate = ToDate.AddDays(-90);
            if (WelralinRegistry.ReadCurrentUser("Configuration", "MoreSection", "False") == "True")
                IsViewExpanded = true;

            // IsUserInvolved is only ever set to false here, so after a Clear it keeps whatever
            // the user chose unless UntickOnly is True.
            if (WelralinRegistry.ReadCurrentUser("Configuration", "UntickOnly", "False") == "True")
                IsUserInvolved = false;

            if (WelralinRegistry.ReadCurrentUser("Configuration", "TickAnyDate", "False") == "True")
                IsAnyDate = true;

            //DOCUMENTS
            ReleasedLevel releaseLevelAll = new ReleasedLevel()
            {
                Value = string.Empty,
                Description = string.Empty
            };
            // Only the text of the date explanation label depends on this value; the search reads
            // the same registry value again on its own in SearchOptions.DateRefer.
            if (WelralinRegistry.ReadCurrentUser("Configuration", "UseCreationSearch", "False") == "True")
                DatesRefer = Resources.lblDateExplain;
            else
                DatesRefer = Resources.lblDateCreationExplain;

            ReleasedLevel releaseLevelLatest = new ReleasedLevel()
            {
                Value = "Latest",
                Description = Properties.Resources.cbxLatest
            };
            ReleasedLevel releaseLevelLatestReleased = new ReleasedLevel()
            {
                Value = "Latest_released",
                Description = Properties.Resources.cbxLatestReleased
            };

            // Any stored value other than the exact string "False", including "True", selects
            // "Latest_released".
            if (WelralinRegistry.ReadCurrentUser("Configuration", "ReleaseLevel", "False") == "False")
                SelectedReleaseLevel = releaseLevelLatest;
            else
                SelectedReleaseLevel = releaseLevelLatestReleased;

            // The selected level is one of the three instances placed in this new collection, so
            // the selection matches an item of the list; each call of InitializeDefaults builds
            // new instances.
            ReleaseLevelCollection = new ObservableCollection<ReleasedLevel>(new[]
            {
                releaseLevelAll, releaseLevelLatest, releaseLevelLatestReleased
            });

            // Without command-line parameters, set-up ends here and no search is queued.
            if (string.IsNullOrEmpty(MainWindowViewModel.CommandLineParameters))
            {
                return;
            }
            // The parameters go into the key attribute text, and the search is posted at
            // Background priority so it runs after construction and after dispatcher work of
            // higher priority. Because Clear reruns this method, Clear also fills the text again
            // and queues a new search.
            SearchKeyAttribText = MainWindowViewModel.CommandLineParameters;
                //Setting up the search info from Command Line Parmeters
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    SearchCommand();
                }));
        }

        public delegate void SearchCaller();
        /// <summary>
        /// As an async void method it cannot pass exceptions back to the command, so all errors,
        /// such as a null SelectedReleaseLevel, are caught below, logged and shown.
        /// </summary>
        private async void SearchCommand()
        {
            try
            {
                // The busy context covers building the options and awaiting the first page; it is
                // disposed before the no-result message is shown.
                using (MainWindowViewModel.GetBusyContext())
                { 
                    BuildConnectedObjectFromQueryViewModelData();

                    SearchOptions option = new SearchOptions
                    {
                        FromDate = FromDate,
                        ToDate = ToDate,
                        SearchKeyAttribText = SearchKeyAttribText,
                        SearchOraContentText = SearchOraContentText,
                        ReleaseLevel = SelectedReleaseLevel.Value,
                        ApplicationType = ApplicationType,
                        UseTimeSpan = !IsAnyDate,
                        UseAnyTime = IsAnyDate,
                        UserInvolved = IsUserInvolved,
                    };

                    string dateRef = WelralinRegistry.ReadCurrentUser("Configuration", "UseCreationSearch", "False");
                    // Convert.ToBoolean accepts only "True" or "False", in any letter case; any
                    // other registry text throws, and the catch below reports it.
                    option.DateRefer = Convert.ToBoolean(dateRef);

                    IDataItemsProvider<DocInfo> itemsProvider = new DocumentInfoProvider(DocsManager.Instance, option);
                    // Results are fetched page by page through the provider; each search replaces
                    // the previous collection.
                    SearchResults = new AsyncVirtualObservableCollection<DocInfo>(itemsProvider, SearchDialogLogic.SearchDialogConstants.AsyncCollectionPageSize);
                    // The handler copies the collection's Status into RowsCountStatus and its
                    // IsLoading into IsBusy, so later page loads keep the status line and busy
                    // flag up to date.
                    SearchResults.PropertyChanged += (o, args) =>
                    {
                        if (args.PropertyName == "Status")
                        {
                            RowsCountStatus = SearchResults.Status;
                        }
                        if (args.PropertyName == "IsLoading")
                        {
                            IsBusy = SearchResults.IsLoading;
                        }
                    };
                    // The second argument is passed as true; the returned flag decides between the
                    // not-found message and the results panel.
                    HasResults = await SearchResults.LoadFirstPage(option, true);
                }
                if (HasResults == false)
                {
                    WelralinDialog.ShowMessage(Resources.msgDocumentsNotFound, Resources.titleSearchDocuments,
                        MessageBoxButton.OK, Resources.titleOAS);
                    return;
                }
                // Display Search Results
                MainWindowViewModel.DisplayResultsPanel("DocIssue", "");
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// The connected object is built on the UI thread before the busy context opens; the
        /// options and the count query then run on a pool thread through Task.Run.
        /// </summary>
        private async void CountCommand()
        {
            try
            {
                BuildConnectedObjectFromQueryViewModelData();
                int iCount;
                using (MainWindowViewModel.GetBusyContext())
                {
                    iCount = await Task.Run(() =>
                    {
                        SearchOptions option = new SearchOptions
                        {
                            FromDate = FromDate,
                            ToDate = ToDate,
                            SearchKeyAttribText = SearchKeyAttribText,
                            SearchOraContentText = SearchOraContentText,
                            ReleaseLevel = SelectedReleaseLevel.Value,
                            ApplicationType = ApplicationType,
                            UseTimeSpan = !IsAnyDate,
                            UseAnyTime = IsAnyDate,
                            UserInvolved = IsUserInvolved,
                        };

                        string dateRef = WelralinRegistry.ReadCurrentUser("Configuration", "UseCreationSearch", "False");
                        option.DateRefer = Convert.ToBoolean(dateRef);

                        return DocsManager.Instance.GetSelectRecordsCount(option);
                    });
                }
                string messageQuestion = string.Format(Resources.questionExecuteSearch, iCount);
                MessageBoxButton buttonSelection = MessageBoxButton.YesNo;
                // A count of zero or less shows an OK-only message, which can never return Yes, so
                // the method ends without searching.
                if (iCount <= 0)
                {
                    messageQuestion = Resources.msgNoItemsFound;
                    buttonSelection = MessageBoxButton.OK;
                }
                if (WelralinDialog.ShowMessage(messageQuestion, Resources.titleOAS,
                        buttonSelection, Resources.titleOAS) != MessageBoxResult.Yes)
                {
                    return;
                }
                // The search runs through the command only if it can execute, so a count of 12
                // answered Yes leads to the same path as pressing the search button.
                if (ButtonSearchCommand.CanExecute(null))
                {
                    ButtonSearchCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        private void ClearCommand()
        {
            SearchKeyAttribText = string.Empty;
            SearchOraContentText = string.Empty;
            // IsAnyDate is cleared first, but InitializeDefaults sets it true again when
            // TickAnyDate is True, and it also resets the dates, the release level and the date
            // label.
            IsAnyDate = false;
            InitializeDefaults();
        }

        #endregion
    }
}
