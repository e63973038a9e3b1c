using WelralinFndWPF.Infrastructure;

namespace Selrador.OfficeAutomationCore.GUI
{
    /// <summary>
    /// A page of the Options window: initialised when first shown, saved when the window is closed with OK.
    /// IsUpdated is set by the page's setters; IsAuthorized by the admin password of the page.
    /// </summary>
    public abstract class OptionsPageViewModel : ViewModelBase
    {
        private bool _isAuthorized;
        private bool _isLoggedInToEnvironment;

        public abstract string Name { get; }
        public bool IsInitialized { get; protected set; }
        public bool IsUpdated { get; protected set; }

        public bool IsAuthorized
        {
            get { return _isAuthorized; }
            set { _isAuthorized = value; RaisePropertyChanged(() => IsAuthorized); }
        }

        public bool IsNotAuthorized => !IsAuthorized;

        public bool IsLoggedInToEnvironment
        {
            get { return _isLoggedInToEnvironment; }
            set { _isLoggedInToEnvironment = value; RaisePropertyChanged(() => IsLoggedInToEnvironment); }
        }

        public abstract void Initialize();
        public abstract void Save();
    }
}
