/*
 * Holds the named query variables for a dialog and tracks whether every one has a value.
 * QueryVariable raises a static event whenever any instance's VarValue is set. Each
 * AddVariablesViewModel subscribes to it in its constructor and recomputes IsVariablesProvided. OK
 * sets DialogResult to true and then calls CloseAction. Cancel only calls CloseAction, so
 * CloseAction must be assigned before either command runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Welralin.Fnd.Library;
using WelralinFndWPF;
using WelralinFndWPF.Infrastructure;

namespace WelveVia.UI.Views.Query
{
    public class QueryVariable : ViewModelBase
    {
        private string _varName;
        private string _varValue;
        /// <summary>
        /// Static, so a value change on any QueryVariable instance notifies every subscriber,
        /// including ones that do not hold that instance.
        /// </summary>
        public static event EventHandler VarValueUpdated;

        public string VarName
        {
            get => _varName;
            set { _varName = value; RaisePropertyChanged(()=> VarName); }
        }
        public string VarValue
        {
            get => _varValue;
            set { _varValue = value; RaisePropertyChanged(() => VarValue); VarValueUpdated?.Invoke(this, null); }
        }


        /// <summary>
        /// Equality uses VarName alone, so two variables with the same name but different values
        /// count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is QueryVariable))
                return false;
            return VarName == ((QueryVariable)obj).VarName;
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }
    }

    public class AddVariablesViewModel : ViewModelBase
    {
        private ObservableCollection<QueryVariable> _queryVariablesList;
        private bool _isVariablesProvided;
        private bool? _dialogResult;
        public string OasVersion { get; set; }
        public Action CloseAction { get; set; }

        public AddVariablesViewModel(ObservableCollection<QueryVariable> queryVariablesList)
        {
            _queryVariablesList = queryVariablesList;
            // Prefixes "OAS " to the SetupVersion value returned by
            // WelralinRegistry.ReadLocalMachine.
            OasVersion = "OAS " + WelralinRegistry.ReadLocalMachine("Configuration", "SetupVersion", "", true, false);
            // The handler ignores the sender and rechecks the whole list.
            QueryVariable.VarValueUpdated += (sender, args) => { UpdateButtons(); };
            // Needed for the initial state, because no event fires until some value is set.
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // An empty list yields true. For values "a" and "", the result is false.
            IsVariablesProvided = _queryVariablesList.All(p => !string.IsNullOrEmpty(p.VarValue));
        }

        public ObservableCollection<QueryVariable> QueryVariablesList
        {
            get => _queryVariablesList;
            set { _queryVariablesList = value; RaisePropertyChanged(() => QueryVariablesList); }
        }

        public bool IsVariablesProvided
        {
            get => _isVariablesProvided;
            set { _isVariablesProvided = value; RaisePropertyChanged(() => IsVariablesProvided); }
        }
        public bool? DialogResult
        {
            get => _dialogResult;
            set { _dialogResult = value; RaisePropertyChanged(() => DialogResult); }
        }

        #region OkCommand

        ICommand _okCommand;

        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    // CanExecute always returns true, so OK stays enabled even when
                    // IsVariablesProvided is false.
                    _okCommand = new RelayCommand(OnOkCommand,
                        () => { return true; });
                }
                return _okCommand;
            }
        }

        #endregion OkCommand

        #region CancelCommand

        ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(OnCancelCommand,
                        () => { return true; });
                }
                return _cancelCommand;
            }
        }

        #endregion CancelCommand

        private void OnOkCommand()
        {
            // Cancel leaves DialogResult at its current value, null unless set earlier.
            DialogResult = true;
            CloseAction.Invoke();
        }

        private void OnCancelCommand()
        {
            CloseAction.Invoke();
        }
    }
}
