/*
 * Checks the product license once, when Instance is first read, and keeps the result in
 * LicenseValid for the rest of the process.
 */
using Welralin.Fnd.Base;
using Welralin.Fnd.Globals;

namespace JaltaRix
{
    public class License
    {
        private License()
        {
            CheckLicense();
        }

        private static License _instance;
        private static readonly object Lock = new object();
        public static License Instance
        {
            // Double-checked locking: the second null test inside the lock stops two threads that
            // both saw null from each running CheckLicense.
            get
            {
                // multi-threaded singleton
                if (_instance == null)
                {
                    lock (Lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new License();
                        }
                    }
                }
                return _instance;
            }
        }

        public bool LicenseValid { get; private set; }

        /// <summary>
        /// Sets the grace and warning day counts before validating. The license is invalid when
        /// validation fails or its state is expired; any other state counts as valid. The state is
        /// also stored on the shared globals object.
        /// </summary>
        private void CheckLicense()
        {
            var welralinGlobal = WelralinGlobals.Instance(false);
            welralinGlobal.License.GraceDays = 10; // days
            welralinGlobal.License.WarningDays = 30; // days
            welralinGlobal.License.ActiveProduct = 0;
            if (!welralinGlobal.License.ValidateLicense("", false))
            {
                LicenseValid = false;
                return;
            }
            welralinGlobal.LicenseState = welralinGlobal.License.CheckLicenseState();
            if (welralinGlobal.LicenseState == WELRALINLicenseState.LicenseExpired)
            {
                LicenseValid = false;
                return;
            }
            LicenseValid = true;
        }
    }
}
