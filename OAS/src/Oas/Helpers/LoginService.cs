/*
 * Logs a user on through the given data-access object. The current environment name is read from
 * the current user's registry. If that environment's AutomaticLogon value reads as true, a fresh
 * global connection is made and a logon is tried with false. Otherwise da.LogOn(true) decides the
 * result.
 */
using System;
using System.Diagnostics;
using System.Windows;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Styles;
using static JaltaRix.Globals;
using Oas.Properties;
using Welralin.Fnd.Library;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using static JaltaRix.DataAccess;

namespace Oas.Helpers
{
    public static class LoginService
    {
        public static bool LogOn(JaltaRix.DataAccess da)
        {
            AppearanceManager.Sync();
            // CountLoginDlgPopup goes up on every call, whichever logon path follows.
            CountLoginDlgPopup++;
            string sCurrentEnv = WelralinRegistry.ReadCurrentUser("LogonInfo", "Environment", "", false);

            if (WelralinString.StrToBoolT(WelralinRegistry.ReadCurrentUser(@"Software\Telbera\Environment Configuration\", sCurrentEnv, "AutomaticLogon", "", false)))
                return  AutoLogon(da);

            return da.LogOn(true);
        }

        private static bool AutoLogon(JaltaRix.DataAccess da)
        {
            bool isLoggedOn = false;

            // The global connection is replaced before the logon attempt, so da.LogOn(false) runs
            // on a new connection.
            AGlobal._gConnection = new WelralinConnection(true, false);
            
            if (da.LogOn(false)) isLoggedOn = true;

            // After a failed auto logon, any answer other than Yes opens the getting-started web
            // page in the default browser; the method still returns false.
            if(!isLoggedOn && WelralinDialog.ShowMessage(Resources.msgLogonFailed_Text, null, MessageBoxButton.YesNoCancel, null, WelralinDialog.MessageBoxIcon.Error, null, false, IntPtr.Zero, null, null, true) != MessageBoxResult.Yes)
                Process.Start("https://www.vendor.example/getting-started-office-automation-suite-5-0/");

            return isLoggedOn;
        }
    }

}
