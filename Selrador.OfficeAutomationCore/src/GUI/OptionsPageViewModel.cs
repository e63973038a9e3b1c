using System;
using System.Security.Cryptography;
using System.Text;
using Welralin.Fnd.Library;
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

        /// <summary>The OAS admin password, kept as a SHA-256 hash under Configuration\AdminPassword (AdminPasswordWindow resets it).</summary>
        public static void SetAdminPassword(string password) =>
            WelralinRegistry.WriteCurrentUser("Configuration", "AdminPassword", Hash(password), false, "");

        /// <summary>Authorizes the page when the password is the admin password; none is set until one is reset.</summary>
        public bool Authorize(string password)
        {
            string stored = WelralinRegistry.ReadCurrentUser("Configuration", "AdminPassword");
            IsAuthorized = !string.IsNullOrEmpty(stored) && stored == Hash(password ?? string.Empty);
            RaisePropertyChanged(() => IsNotAuthorized);
            return IsAuthorized;
        }

        private static string Hash(string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
        }

        public abstract void Initialize();
        public abstract void Save();
    }
}
