/*
 * Keeps the list of connected objects picked in the search dialog and ends the dialog. The
 * constructor registers for selection and clear messages on the window's messenger. A selection
 * adds the object unless an equal one is already listed, makes it current, and fills its
 * SenderReceiver from the row. Remove and clear only mark objects Removed. Select prunes the
 * marked objects, sends the result and closes the window, while cancel unmarks them and closes.
 * CleanUp undoes the registrations.
 */
namespace WelveVia.UI.Views.Selected
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using Welralin.Fnd.Base;
    using Welralin.Fnd.Globals;
    using Welralin.Fnd.WPF;

    using WelralinFndWPF.Infrastructure;

    using WelveVia.Library.Entities;
    using WelveVia.UI.SearchDialogLogic.Messages;

    #endregion

    public class SelectedViewModel : SearchDialogBaseViewModel
    {
        #region Private Fields
        private readonly Windows.ObjectConnectionWindow.ObjectConnectionWindowViewModel _mainWindowViewModel;

        private ObservableCollection<ConnectedObject> _selectedConnectedObjectsList;

        private ConnectedObject _selectedObject;

        private ICommand _buttonRemoveCommand;
        private ICommand _buttonClearCommand;
        private ICommand _buttonSelectCommand;
        private ICommand _buttonCancelCommand;

        #endregion

        #region Constructors and Destructors

        public SelectedViewModel(Windows.ObjectConnectionWindow.ObjectConnectionWindowViewModel mainWindowViewModel)
        {
            _mainWindowViewModel = mainWindowViewModel;
            // Assigning through the property attaches the CollectionChanged handler that keeps the
            // window's HasSelectedResults in step with the list.
            SelectedConnectedObjectsList = new ObservableCollection<ConnectedObject>();

            // Both registrations are keyed on this instance, which CleanUp later passes to
            // Unregister.
            _mainWindowViewModel.MessengerInstance.Register<ConnectedObjectWasSelectedMessage>(
                this,
                OnConnectedObjectSelected);

            // A clear message only drops the current object; the list itself is left as it is.
            _mainWindowViewModel.MessengerInstance.Register<ConnectedObjectWasClearedMessage>(this, m =>
                {
                    SelectedObject = null;

                });
        }
        #endregion

        #region 

        public ObservableCollection<ConnectedObject> SelectedConnectedObjectsList
        {
            get
            {
                return _selectedConnectedObjectsList;
            }

            // Raises a notification on every assignment, with no equality check; a null value
            // leaves no handler attached and makes IsAnyObjectExist false.
            set
            {
                _selectedConnectedObjectsList = value;
                RaisePropertyChanged(() => SelectedConnectedObjectsList);

                if(_selectedConnectedObjectsList!=null)
                {
                    _selectedConnectedObjectsList.CollectionChanged += (d, e) =>
                    {
                        if (_mainWindowViewModel != null)
                        {
                            // For example, when the last item is removed, HasSelectedResults
                            // becomes false and, if the window has tabs, its first tab is
                            // activated.
                            _mainWindowViewModel.HasSelectedResults = _selectedConnectedObjectsList.Any();
                            if(_mainWindowViewModel.TabPages.Any() && !_mainWindowViewModel.HasSelectedResults)
                                _mainWindowViewModel.MessengerInstance.Send(new SetActiveTabMessage(_mainWindowViewModel.TabPages.FirstOrDefault()));
                        }
                };
                }
            }
        }

        // Convenience property that returns single connected object rather than having to return a single item from the collection
        public ConnectedObject SelectedObject
        {
            get
            {
                return _selectedObject;
            }

            set
            {
                // IsObjectSelected is derived from this value, so it is notified alongside it.
                if (_selectedObject != value)
                {
                    _selectedObject = value;
                    RaisePropertyChanged(() => SelectedObject);
                    RaisePropertyChanged(() => IsObjectSelected);
                }
            }
        }

        // Convenience property that has response to connected object selected event rather than accessing SelectedConnectedObject property directly
        public bool IsObjectSelected
        {
            get
            {
                return SelectedObject != null;
            }
        }

        // returns true if there are any connected objects present in the collection object
        public bool IsAnyObjectExist
        {
            get
            {
                // Computed on each read, but notified only where ClearAll and
                // OnSelectButtonCommand raise it, not on every collection change.
                return SelectedConnectedObjectsList != null && SelectedConnectedObjectsList.Count > 0;
            }
        }

        // Button commands

        public ICommand ButtonRemoveCommand => _buttonRemoveCommand ?? (_buttonRemoveCommand = new RelayCommand(ButtonRemoveClick));

        public ICommand ButtonClearCommand => _buttonClearCommand ?? (_buttonClearCommand = new RelayCommand(ButtonClearClick));

        /// <summary>
        /// Select is enabled while the list is non-null and holds at least one object, even if
        /// every object in it is marked Removed.
        /// </summary>
        public ICommand SelectButtonCommand => _buttonSelectCommand ?? (_buttonSelectCommand =
                                                   new RelayCommand(OnSelectButtonCommand, () => SelectedConnectedObjectsList != null && SelectedConnectedObjectsList.Count > 0));

        public ICommand CancelButtonCommand => _buttonCancelCommand ?? (_buttonCancelCommand = 
                                                   new RelayCommand(OnCancelButtonCommand));

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Removes every messenger registration made for this instance and returns an already
        /// completed task.
        /// </summary>
        public override System.Threading.Tasks.Task CleanUp()
        {
            _mainWindowViewModel.MessengerInstance.Unregister(this);
            return System.Threading.Tasks.Task.FromResult(0);
        }
        #endregion

        #region Methods

        /// <summary>
        /// If an entry with the same key description, key value, name description and name value is
        /// already listed, that entry becomes current instead of the incoming object.
        /// </summary>
        private void OnConnectedObjectSelected(ConnectedObjectWasSelectedMessage message)
        {
            try
            {
                var passedCo = message.ConnectedObject;

                var ourCo = SelectedConnectedObjectsList.FirstOrDefault(
                    w => w.ObjectKeyDescription == passedCo.ObjectKeyDescription
                         && w.ObjectKeyValue == passedCo.ObjectKeyValue
                         && w.ObjectNameDescription == passedCo.ObjectNameDescription
                         && w.ObjectNameValue == passedCo.ObjectNameValue);

                if (ourCo == null)
                {
                    SelectedConnectedObjectsList.Add(passedCo);
                    SelectedObject = passedCo;
                }
                else
                {
                    SelectedObject = ourCo;
                }

                // fill SenderReceiver object manually
                if (SelectedObject.SenderReceiver != null)
                {
                    // For example, a key value of KEY=X1^ splits into KEY and X1, so the name is
                    // X1; any other number of parts falls back to the key description with
                    // trailing commas and spaces trimmed.
                    var idAndDescription = SelectedObject.ObjectKeyValue.Split(new[] { '=', '^' }, StringSplitOptions.RemoveEmptyEntries);
                    var name = idAndDescription.Length == 2 ? idAndDescription[1] : SelectedObject.ObjectKeyDescription.TrimEnd(',', ' ');
                    SelectedObject.SenderReceiver.Name = name;
                    // Identity and party type are read by column position from the message row, so
                    // the row needs at least four columns; a shorter row throws, and the exception
                    // is reported through ShowError.
                    SelectedObject.SenderReceiver.Identity = message.Row[0].ToString();
                    SelectedObject.SenderReceiver.PartyTypeDB = message.Row[3].ToString();
                }

                // In single-selection mode the current list is reported as the dialog result at
                // once; in both branches the tab bound to this view model is then activated.
                if (SelectedObject != null && _mainWindowViewModel.SingleSelection)
                {
                    _mainWindowViewModel.MessengerInstance.Send(
                        new SearchDialogResultDeterminatedMessage(SelectedConnectedObjectsList));

                    _mainWindowViewModel.MessengerInstance.Send(new SetActiveTabMessage(this.TabPageBoundedToThisViewModel));
                }
                else
                {
                    _mainWindowViewModel.MessengerInstance.Send(new SetActiveTabMessage(this.TabPageBoundedToThisViewModel));
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Only marks the current object Removed; it stays in the list until the select command
        /// prunes it or cancel sets it back to None.
        /// </summary>
        private void ButtonRemoveClick()
        {
            if (SelectedObject != null)
            {
                SelectedObject.State = ObjectConnectionState.Removed;
            }
        }

        private void ButtonClearClick()
        {
            foreach (var co in SelectedConnectedObjectsList)
            {
                co.State = ObjectConnectionState.Removed;
            }
        }

        /// <summary>
        /// Drops the whole list, clears the current object and broadcasts a clear message with a
        /// null argument.
        /// </summary>
        private void ClearAll()
        {
            SelectedConnectedObjectsList = null;
            SelectedObject = null;
            _mainWindowViewModel.MessengerInstance.Send(new ConnectedObjectWasClearedMessage(null));
            RaisePropertyChanged(() => IsAnyObjectExist);
        }

        /// <summary>
        /// Prunes the objects marked Removed, then sends the remaining list as the dialog result
        /// and asks the window to close.
        /// </summary>
        private void OnSelectButtonCommand()
        {
            // remove Removed objects
            for (var i = SelectedConnectedObjectsList.Count - 1; i >= 0; i--)
            {
                // Running from the end means a removal shifts only items already visited; for
                // three items with the first and last marked, index 2 goes, index 1 stays, then
                // index 0 goes.
                var item = SelectedConnectedObjectsList[i];
                if (item.State == ObjectConnectionState.Removed)
                {
                    SelectedConnectedObjectsList.Remove(item);
                }
            }

            // Each removal also fires the CollectionChanged handler, so emptying the list here
            // activates the first tab before the result is sent.
            RaisePropertyChanged(() => IsAnyObjectExist);

            _mainWindowViewModel.MessengerInstance.Send(
                new SearchDialogResultDeterminatedMessage(SelectedConnectedObjectsList));
            _mainWindowViewModel.MessengerInstance.Send(new CloseWindowMessage());
        }

        /// <summary>
        /// Sets every object marked Removed back to None, leaves the list unchanged, and sends
        /// CloseRevisionWindowMessage instead of the CloseWindowMessage that select uses.
        /// </summary>
        private void OnCancelButtonCommand()
        {
            foreach (var co in SelectedConnectedObjectsList)
            {
                if (co.State == ObjectConnectionState.Removed)
                {
                    co.State = ObjectConnectionState.None;
                }
            }

            _mainWindowViewModel.MessengerInstance.Send(new CloseRevisionWindowMessage());
        }

        #endregion
    }
}
