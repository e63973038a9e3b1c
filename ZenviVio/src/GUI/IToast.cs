/*
 * Controls a toast notification through dispatch-only COM. It can show the toast with or without a
 * timeout, change or close it, report progress, manage its close timer, and read back its title,
 * header and details. Change takes the same parameters as the shorter Show. Percentage and timeout
 * are Int16, the size of a VBA Integer.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenviVio.GUI
{
    [Guid("476537F3-B425-4FC3-AD54-3859D5965066")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IToast
    {
        void Show(Toast.ToastType toastType, string title
            , string header, string details);

        void Show(Toast.ToastType toastType, string title
            , string header, string details, int timeout);

        void Close(bool fadeOut);

        void Change(Toast.ToastType toastType, string title
            , string header, string details);

        void ReportProgress(Int16 percentage, string progressDescription);

        void SetBalloonCloseTimer(Int16 timeout);

        string GetTitle();

        string GetHeader();

        string GetDetails();
        void ResetBalloonCloseTimer();
        bool IsToastOpen();
    }
}
