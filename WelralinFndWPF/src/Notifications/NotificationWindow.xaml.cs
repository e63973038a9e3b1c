using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace WelralinFndWPF.Notifications
{
    /// <summary>
    /// The toast window of a Notification. Open toasts stack upwards from the bottom right of
    /// the work area; the timer closes the toast Timeout ms after it is shown or Timeout is set.
    /// </summary>
    public partial class NotificationWindow : Window
    {
        private static readonly List<NotificationWindow> _open = new List<NotificationWindow>();
        private readonly Notification _notification;
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        public NotificationWindow(Notification notification)
        {
            InitializeComponent();
            _notification = notification;
            DataContext = notification;
            _timer.Tick += (s, e) => Close();
            notification.PropertyChanged += OnNotificationChanged;
            SizeChanged += (s, e) => Arrange();
            Closed += (s, e) =>
            {
                _timer.Stop();
                notification.PropertyChanged -= OnNotificationChanged;
                _open.Remove(this);
                Arrange();
            };
            _open.Add(this);
            RestartTimer();
        }

        /// <summary>
        /// Shows the toast of a notification; onClosed runs when it closes. Returns the action
        /// that closes it from any thread.
        /// </summary>
        public static Action Open(Notification notification, Action onClosed)
        {
            var window = new NotificationWindow(notification);
            window.Closed += (s, e) => onClosed();
            window.Show();
            return () =>
            {
                if (window.Dispatcher.CheckAccess())
                    window.Close();
                else
                    window.Dispatcher.BeginInvoke(new Action(window.Close));
            };
        }

        private void OnNotificationChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Notification.Timeout))
                Dispatcher.BeginInvoke(new Action(RestartTimer));
        }

        private void RestartTimer()
        {
            _timer.Stop();
            if (_notification.Timeout < 0) return;
            _timer.Interval = TimeSpan.FromMilliseconds(Math.Max(1, _notification.Timeout));
            _timer.Start();
        }

        private static void Arrange()
        {
            var area = SystemParameters.WorkArea;
            var bottom = area.Bottom;
            foreach (var window in _open.ToList())
            {
                var height = double.IsNaN(window.ActualHeight) || window.ActualHeight <= 0 ? 100 : window.ActualHeight;
                window.Left = area.Right - window.Width - 8;
                window.Top = bottom - height - 8;
                bottom = window.Top;
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
