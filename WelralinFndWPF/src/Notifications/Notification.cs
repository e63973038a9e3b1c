using System;
using System.Windows;
using WelralinFndWPF.Threading;

namespace WelralinFndWPF.Notifications
{
    /// <summary>
    /// A toast: a small window at the bottom right of the screen with a heading, a subheading,
    /// the message, a progress bar, a status line and sub-notifications. Timeout (ms) closes it
    /// that long after it is shown or after Timeout is set; -1 keeps it open until Close().
    /// </summary>
    public class Notification : NotificationBase
    {
        private string _heading;
        private string _subheading;
        private string _statusMessage;
        private int _timeout = -1;
        private bool _isClosed;
        private Action _closeWindow;

        public Notification(string heading, string subheading, string message = null)
        {
            _heading = heading;
            _subheading = subheading;
            Message = message;
        }

        public string Heading
        {
            get { return _heading; }
            set
            {
                if (_heading == value) return;
                _heading = value;
                RaisePropertyChanged(() => Heading);
            }
        }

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

        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                if (_statusMessage == value) return;
                _statusMessage = value;
                RaisePropertyChanged(() => StatusMessage);
            }
        }

        public int Timeout
        {
            get { return _timeout; }
            set
            {
                _timeout = value;
                RaisePropertyChanged(() => Timeout);
            }
        }

        public bool IsClosed
        {
            get { return _isClosed; }
            private set
            {
                if (_isClosed == value) return;
                _isClosed = value;
                RaisePropertyChanged(() => IsClosed);
            }
        }

        public DispatcherFriendlyObservableCollection<SubNotification> SubNotifications { get; } = new DispatcherFriendlyObservableCollection<SubNotification>();

        public SubNotification AddSubNotification()
        {
            return AddSubNotification(null, null);
        }

        public SubNotification AddSubNotification(string subheading, string message)
        {
            var sub = new SubNotification { Subheading = subheading, Message = message };
            SubNotifications.Add(sub);
            return sub;
        }

        /// <summary>
        /// Ends the progress in the given state; text, when given, becomes the status line.
        /// </summary>
        public void SetCompleted(NotificationProgressState state, string text = null)
        {
            ProgressInfo.State = state;
            ProgressInfo.Progress = 100;
            if (text != null) StatusMessage = text;
        }

        /// <summary>
        /// Makes the notification ready to be shown again for a new job.
        /// </summary>
        public void Reset()
        {
            ProgressInfo.State = NotificationProgressState.Indeterminate;
            ProgressInfo.Progress = 0;
            StatusMessage = null;
            SubNotifications.Clear();
        }

        public void Show()
        {
            Show(Timeout);
        }

        public void Show(int timeout)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(new Action(() => Show(timeout)));
                return;
            }
            Timeout = timeout;
            IsClosed = false;
            if (_closeWindow != null) return;
            _closeWindow = NotificationWindow.Open(this, () =>
            {
                _closeWindow = null;
                IsClosed = true;
            });
        }

        public void Close()
        {
            _closeWindow?.Invoke();
        }
    }
}
