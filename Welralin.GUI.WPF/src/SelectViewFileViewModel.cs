/*
 * Backs a dialog for picking one view file from a list passed in by the caller. Each settable
 * property raises change notification so bindings update, and setting SelectedItem also updates
 * IsOkButtonEnabled. OK copies the selected item's FileName into DialogResult and then calls
 * CloseAction. Cancel only calls CloseAction. CloseAction must be assigned before either command
 * runs; the window assigns one if none is set.
 */
using System;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Library;
using WelralinFndWPF.Infrastructure;

namespace Welralin.GUI.WPF
{
    public class SelectViewFileViewModel : ViewModelBase
    {
        private string _title;
        private string _dialogResult;
        private ViewFileData _selectedItem;
        private System.Collections.ObjectModel.ObservableCollection<ViewFileData> _viewFileList;
        private bool _isOkButtonEnabled;

        public System.Action CloseAction { get; set; }

        public string OasVersion { get; set; }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Holds the chosen file name rather than a bool, and callers read it after the dialog
        /// closes. It stays null unless OK ran or a caller set it.
        /// </summary>
        public string DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                _dialogResult = value;
                RaisePropertyChanged(() => DialogResult);
            }
        }

        public ViewFileData SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
                // OK is enabled only while an item is selected.
                IsOkButtonEnabled = _selectedItem != null;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ViewFileData> ViewFileList
        {
            get
            {
                return _viewFileList;
            }
            set
            {
                _viewFileList = value;
                RaisePropertyChanged(() => ViewFileList);
            }
        }

        public bool IsOkButtonEnabled
        {
            get
            {
                return _isOkButtonEnabled;
            }
            set
            {
                _isOkButtonEnabled = value;
                RaisePropertyChanged(() => IsOkButtonEnabled);
            }
        }

        public SelectViewFileViewModel(System.Collections.Generic.List<ViewFileData> viewFileList)
        {
            OasVersion = "OAS " + WelralinRegistry.ReadLocalMachine("Configuration", "SetupVersion", "", true, false);

            // The caller's list is copied into a new collection, so later changes to that list are
            // not reflected here.
            ViewFileList = new System.Collections.ObjectModel.ObservableCollection<ViewFileData>(viewFileList);
        }

        private System.Windows.Input.ICommand _okCommand;
        private System.Windows.Input.ICommand _cancelCommand;

        public System.Windows.Input.ICommand OkCommand
        {
            get
            {
                // CanExecute always returns true. IsOkButtonEnabled is the only state here that
                // tracks whether a selection exists.
                return _okCommand ?? (_okCommand = new RelayCommand(OnOkCommand, () => true));
            }
        }

        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(OnCancelCommand, () => true));
            }
        }

        private void OnOkCommand()
        {
            // Reads SelectedItem, which is non-null whenever IsOkButtonEnabled is true.
            DialogResult = SelectedItem.FileName;
            CloseAction.Invoke();
        }

        private void OnCancelCommand()
        {
            // DialogResult is left unchanged, so after Cancel it holds whatever it already had,
            // null by default.
            CloseAction.Invoke();
        }
    }
}
