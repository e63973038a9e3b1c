using System.Windows.Input;

namespace WelralinFndWPF.ViewHelpers
{
    /// <summary>
    /// Static class to inform the mouse state of the user interface.
    /// </summary>
    public static class UiMouseState
    {
        private static bool _isBusy = false;

        /// <summary>
        /// Gets or sets a value telling if the user interface is busy or not. If the user interface is busy, the application is not responding and the mouse state should follow that.
        /// </summary>
        public static bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                // The override applies application-wide; null removes it, so clearing busy also
                // drops any cursor override set elsewhere.
                Mouse.OverrideCursor = value ? Cursors.Wait : null;
            }
        }

    }
}
