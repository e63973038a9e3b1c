/*
 * Wraps a single framework notification for COM callers. Show first fills it through Change and
 * then opens it. Later calls to Change, ReportProgress and the timer methods edit that same
 * notification in place, and the getters read it back. IsToastOpen is true only after a Show and
 * until the notification reports itself closed.
 */
using System;
using System.Runtime.InteropServices;
using WelralinFndWPF.Notifications;

namespace ZenviVio.GUI
{
    /// <summary>
    /// The toast a workbook macro shows: the framework's notification, with the title as its
    /// heading, the header as its subheading and the details as its message. Timeouts are in
    /// milliseconds; -1 keeps it open.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("3E8C27A1-96D4-4B0F-8A5E-C71D2F4B9E36")]
    [ComVisible(true)]
    public class Toast : IToast
    {
        public enum ToastType
        {
            Info,
            Warning,
            Error
        }

        /// <summary>
        /// Created once with the object, so every Show reuses this notification rather than
        /// building a new toast.
        /// </summary>
        private readonly Notification _notification = new Notification(null, null);
        /// <summary>
        /// Set by Show and never reset; before any Show the toast counts as closed whatever
        /// IsClosed says.
        /// </summary>
        private bool _shown;

        public void Show(ToastType toastType, string title, string header, string details) =>
            Show(toastType, title, header, details, -1);

        public void Show(ToastType toastType, string title, string header, string details, int timeout)
        {
            Change(toastType, title, header, details);
            _notification.Show(timeout);
            _shown = true;
        }

        public void Close(bool fadeOut) => _notification.Close();

        public void Change(ToastType toastType, string title, string header, string details)
        {
            _notification.Heading = title;
            _notification.Subheading = header;
            _notification.Message = details;
            // The type only picks the progress state: Info shows as Running, while Warning and
            // Error show as their own states.
            _notification.ProgressInfo.State = toastType == ToastType.Info ? NotificationProgressState.Running
                : toastType == ToastType.Warning ? NotificationProgressState.Warning : NotificationProgressState.Error;
        }

        public void ReportProgress(Int16 percentage, string progressDescription)
        {
            _notification.ProgressInfo.Progress = percentage;
            _notification.StatusMessage = progressDescription;
        }

        public void SetBalloonCloseTimer(Int16 timeout) => _notification.Timeout = timeout;

        public string GetTitle() => _notification.Heading;

        public string GetHeader() => _notification.Subheading;

        public string GetDetails() => _notification.Message;

        public void ResetBalloonCloseTimer() => _notification.Timeout = -1;

        public bool IsToastOpen() => _shown && !_notification.IsClosed;
    }
}
