using WelralinFndWPF.Styles;

namespace WelralinFndWPF.Globals
{
    /// <summary>
    /// The framework's process-wide WPF state. Taking Instance first makes sure the application
    /// object and the theme resources exist before a window loads.
    /// </summary>
    public sealed class GlobalParameters
    {
        private static GlobalParameters _instance;

        private GlobalParameters()
        {
            AppearanceManager.Sync();
        }

        public static GlobalParameters Instance => _instance ?? (_instance = new GlobalParameters());
    }
}
