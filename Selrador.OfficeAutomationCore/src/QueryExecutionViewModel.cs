/*
 * Backs a WPF query window: RunCommand takes the SQL text, optionally adds a rownum limit, runs it
 * over the shared global connection and publishes rows, a message, details and a colour, while
 * ClearCommand empties the query and grid. The plain auto-properties raise no notifications, so
 * each method raises PropertyChanged itself after changing them. A static busy flag with an
 * idle-priority dispatcher timer keeps a wait cursor up until the UI has caught up after a query.
 */
using WelralinFndWPF.Infrastructure;
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Welralin.Fnd.DataAccess;
using Application = System.Windows.Application;
using Mouse = System.Windows.Input.Mouse;


namespace Selrador.OfficeAutomationCore {
    class QueryExecutionViewModel : ViewModelBase {
        // Properties
        public string SqlQuery { get; set; }
        public DataTable Data { get; set; }
        public bool UseMaxRows { get; set; }
        public int MaxRows { get; set; }
        public bool ForceLocale { get; set; }
        public string DatabaseLocale { get; set; }
        public string ResultMessage { get; set; }
        public string ResultDetails { get; set; }
        public Brush ResultColor { get; set; }
        public string BuildNumber { get; set; }

        public Action<bool?> CloseAction { get; set; }

        // Commands
        private ICommand _runCommand;
        /// <summary>
        /// Created on first read and cached, so bindings always get the same command instance.
        /// </summary>
        public ICommand RunCommand {
            get {
                return _runCommand ?? (_runCommand = new RelayCommand(
                    () => RunSqlQuery()
                    ));
            }
        }
        private ICommand _clearCommand;
        public ICommand ClearCommand {
            get {
                return _clearCommand ?? (_clearCommand = new RelayCommand(
                    () => ClearData()
                    ));
            }
        }
        // CanExecute flag
        private bool _canExecute;
        public bool CanExecute {
            get { return _canExecute; }
            set {

                if ( _canExecute != value ) {
                    _canExecute = value; RaisePropertyChanged(() => isExecuted);
                }
            }
        }

        // Constructor
        public QueryExecutionViewModel() {
            this.UseMaxRows = true;
            this.MaxRows = 10;
            // Reads SetupVersion under Configuration from the local machine registry, with
            // "Unknown" as the fallback.
            this.BuildNumber = Welralin.Fnd.Library.WelralinRegistry.ReadLocalMachine("Configuration", "SetupVersion", "Unknown", false, false);
        }

        // Methods
        private void RunSqlQuery() {
            // Starts blue and is switched to red on each failure path below.
            this.ResultColor = new SolidColorBrush(Colors.Blue);

            if ( string.IsNullOrEmpty(this.SqlQuery) )
                this.ResultMessage = "Enter a valid SQL Statement and try again";
            else if ( JaltaRix.Globals.AGlobal._gConnection == null ) {
                this.ResultMessage = "You are not logged on to database, log on and try again.";
                ResultColor = new SolidColorBrush(Colors.Red);
            } else {
                this.ResultDetails = "No errors reported";
                try {
                    // An empty locale skips the call and leaves the connection's locale as it was.
                    if ( !string.IsNullOrEmpty(this.DatabaseLocale) ) {
                        JaltaRix.Globals.AGlobal._gConnection.ForceDBLocale(this.DatabaseLocale);
                    }
                    WelralinDataAccess dataAccess = new WelralinDataAccess(JaltaRix.Globals.AGlobal._gConnection, 0);
                    string strSql = this.SqlQuery;

                    if ( UseMaxRows ) {
                        // A non-positive limit is reset to 10 and written back to MaxRows without
                        // a change notification.
                        if ( MaxRows <= 0 )
                            MaxRows = 10;
                        // Only the exact spellings "order by" and "ORDER BY" are matched; any
                        // other casing takes the append branches.
                        if ( strSql.Contains("order by") || strSql.Contains("ORDER BY") ) {
                            string tempQuery = strSql;
                            string Orderby = string.Empty;
                            if ( strSql.Contains("order by") )
                                Orderby = "order by";
                            else
                                Orderby = "ORDER BY";

                            // The limit goes in before the ORDER BY clause: the text up to the
                            // character before it is kept, the condition is added, then the clause
                            // is appended. Example: "select * from t where a=1 order by a" with
                            // MaxRows 10 becomes "select * from t where a=1 and rownum <= 10 order
                            // by a".
                            int iOrderBy = tempQuery.IndexOf(Orderby);
                            int startWhereBefore = iOrderBy - 1;

                            if ( strSql.Contains("where") || strSql.Contains("WHERE") ) {
                                strSql = strSql.Substring(0, startWhereBefore) + $" and rownum <= {MaxRows} ";
                            } else {
                                strSql = strSql.Substring(0, startWhereBefore) + $" where rownum <= {MaxRows} ";
                            }

                            strSql += tempQuery.Substring(iOrderBy);
                        } else if ( strSql.Contains("where") || strSql.Contains("WHERE") ) {
                            strSql = strSql + $" and rownum <= {MaxRows}";
                        } else {
                            strSql = strSql + $" where rownum <= {MaxRows}";
                        }
                    }


                    // The wait cursor is turned off by the idle timer, not by this method, so it
                    // stays up until the dispatcher is idle again.
                    SetBusyState(true);
                    this.Data = dataAccess.RunSQLQuery(strSql);
                    // On success, a null table takes its message from LastMessage2; otherwise the
                    // row count picks the message.
                    if ( dataAccess.DataAccess._result.Success ) {
                        if ( this.Data == null )
                            this.ResultMessage = dataAccess.DataAccess._result.LastMessage2;
                        else if ( this.Data.Rows.Count > 0 )
                            this.ResultMessage = $"{this.Data.Rows.Count} rows fetched from database";
                        else if ( this.Data.Rows.Count == 0 )
                            this.ResultMessage = "No rows found";
                    }
                    this.ResultDetails = "Successful execution";

                    if ( !dataAccess.DataAccess._result.Success ) {
                        this.ResultMessage = "Execution failed, see the 'Error' tab for more information";
                        ResultColor = new SolidColorBrush(Colors.Red);

                        this.ResultDetails = $"Execution failed, reason:{Environment.NewLine}{dataAccess.DataAccess._result.LastErrorMessage}";
                        if ( dataAccess.DataAccess._result.LastMessage2 != "" )
                            this.ResultDetails += $"{Environment.NewLine}{dataAccess.DataAccess._result.LastMessage2}";
                    }
                } catch ( Exception ex ) {
                    // Exceptions only update the details and colour; ResultMessage is not set
                    // here.
                    this.ResultDetails = $"RunSqlQuery failed. Exception:\r\n{ex.Message}";
                    ResultColor = new SolidColorBrush(Colors.Red);
                }
            }
            // Raised on every branch, including the validation messages, so the view refreshes
            // whatever changed.
            this.RaisePropertyChanged(() => this.Data);
            this.RaisePropertyChanged(() => this.ResultMessage);
            this.RaisePropertyChanged(() => this.ResultDetails);
            this.RaisePropertyChanged(() => this.ResultColor);
        }
        private void ClearData() {
            this.SqlQuery = string.Empty;
            this.RaisePropertyChanged(() => this.SqlQuery);

            // Data is null until a query returns a table; clearing the columns as well removes the
            // previous result's layout.
            this.Data?.Clear();
            this.Data?.Columns?.Clear();
            this.RaisePropertyChanged(() => this.Data);
        }
        public bool isExecuted {
            get {
                if ( JaltaRix.Globals.AGlobal._gConnection.Connected )
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Static, so the busy state and cursor are shared by all instances of this view model.
        /// </summary>
        private static bool IsBusy;
        /// <summary>
        /// Acts only on a change of state. Turning busy on creates a zero-interval timer at
        /// ApplicationIdle priority, which starts at once but ticks only after higher-priority
        /// dispatcher work, such as rendering, is done.
        /// </summary>
        private static void SetBusyState(bool busy) {
            if ( busy != IsBusy ) {
                IsBusy = busy;
                Mouse.OverrideCursor = busy ? Cursors.Wait : null;

                if ( IsBusy ) {
                    new DispatcherTimer(TimeSpan.FromSeconds(0), DispatcherPriority.ApplicationIdle, dispatcherTimer_Tick, Application.Current.Dispatcher);
                }
            }
        }
        /// <summary>
        /// Clears the busy state and stops the timer so the tick runs once; a sender that is not a
        /// DispatcherTimer is ignored.
        /// </summary>
        private static void dispatcherTimer_Tick(object sender, EventArgs e) {
            var dispatcherTimer = sender as DispatcherTimer;
            if ( dispatcherTimer != null ) {
                SetBusyState(false);
                dispatcherTimer.Stop();
            }
        }
    }
}
