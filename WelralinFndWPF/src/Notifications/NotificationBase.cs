/*
 * Defines the progress model shared by a toast and its lines. NotificationBase gives each of them
 * a Message and its own ProgressInfo, and SubNotification adds a subheading and a cancel command.
 * Change notifications go through ViewModelBase, and the DependentProperties attributes on
 * Progress and State make every change to either one also raise IsIndeterminate.
 */
using System;
using System.Windows.Input;
using WelralinFndWPF.Infrastructure;

namespace WelralinFndWPF.Notifications
{
    public enum NotificationProgressState
    {
        Indeterminate = 0,
        /// <summary>
        /// Aliases share their number, so Running, Success or Alert compare equal to Indeterminate,
        /// Completed or Warning; no comparison can tell an alias from its base name.
        /// </summary>
        Running = Indeterminate,
        Completed = 1,
        Success = Completed,
        Succeeded = Completed,
        Ok = Completed,
        OK = Completed,
        Warning = 2,
        Alert = Warning,
        Error = 3,
        Failed = Error,
        Fatal = Error
    }

    /// <summary>
    /// The progress of a notification: a percentage and the state it is in.
    /// </summary>
    public class ProgressInfo : ViewModelBase
    {
        private int _progress;
        private NotificationProgressState _state;

        /// <summary>
        /// IsIndeterminate reads Progress, so it must be raised as well; for example, Progress
        /// going from 0 to 40 while State is Indeterminate turns IsIndeterminate from true to
        /// false.
        /// </summary>
        [DependentProperties(nameof(IsIndeterminate))]
        public int Progress
        {
            get { return _progress; }
            set
            {
                if (_progress == value) return;
                _progress = value;
                RaisePropertyChanged(() => Progress);
            }
        }

        /// <summary>
        /// Likewise, State going from Indeterminate to Completed while Progress is 0 turns
        /// IsIndeterminate false.
        /// </summary>
        [DependentProperties(nameof(IsIndeterminate))]
        public NotificationProgressState State
        {
            get { return _state; }
            set
            {
                if (_state == value) return;
                _state = value;
                RaisePropertyChanged(() => State);
            }
        }

        /// <summary>Running with no percentage yet.</summary>
        public bool IsIndeterminate => State == NotificationProgressState.Indeterminate && Progress == 0;
    }

    /// <summary>
    /// What a toast and each of its lines have: a message and a progress.
    /// </summary>
    public abstract class NotificationBase : ViewModelBase
    {
        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message == value) return;
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        /// <summary>
        /// The property is getter-only and set once per instance, so bindings keep the same object;
        /// Notification.Reset and SetCompleted change its fields rather than replacing it.
        /// </summary>
        public ProgressInfo ProgressInfo { get; } = new ProgressInfo();
    }

    /// <summary>
    /// A line of a toast, for one part of a longer job, optionally with a cancel button that
    /// raises CancelCommandAction.
    /// </summary>
    public class SubNotification : NotificationBase
    {
        private string _subheading;
        private bool _isCancelVisible;
        /// <summary>
        /// Cancel starts enabled but stays hidden until IsCancelVisible is set.
        /// </summary>
        private bool _isCancelEnabled = true;

        public SubNotification()
        {
            // Can-execute reads IsCancelEnabled; execute raises CancelCommandAction only when a
            // handler is attached, so with none it does nothing.
            CancelCommand = new RelayCommand(() => CancelCommandAction?.Invoke(), () => IsCancelEnabled);
        }

        public event Action CancelCommandAction;

        public ICommand CancelCommand { get; }

        public string Subheading
        {
            get { return _subheading; }
            set
            {
                if (_subheading == value) return;
                _subheading = value;
                RaisePropertyChanged(() => Subheading);
            }
        }

        public bool IsCancelVisible
        {
            get { return _isCancelVisible; }
            set
            {
                if (_isCancelVisible == value) return;
                _isCancelVisible = value;
                RaisePropertyChanged(() => IsCancelVisible);
            }
        }

        public bool IsCancelEnabled
        {
            get { return _isCancelEnabled; }
            set
            {
                if (_isCancelEnabled == value) return;
                _isCancelEnabled = value;
                RaisePropertyChanged(() => IsCancelEnabled);
                // Called after the new value is stored, because the command's can-execute reads
                // this flag.
                CommandRequery.Raise();
            }
        }
    }
}
