namespace ZenviVio.GUI
{
    /// <summary>
    /// The kinds of toast IToast shows.
    /// </summary>
    public class Toast
    {
        public enum ToastType
        {
            Info,
            Warning,
            Error
        }
    }
}
