using System.Windows.Interop;
using JaltaRix;
using Microsoft.Office.Core;

namespace Selrador.OfficeAutomationCore
{
    public partial class Connect
    {
        /// <summary>
        /// The logon button: the logon dialog over the Office window; a changed environment clears the cached data,
        /// then the logon is announced and the ribbon refreshed.
        /// </summary>
        public void BtnLogon_OnAction(IRibbonControl control)
        {
            SaveLogonParams();
            var logon = new Welralin.GUI.WPF.WelralinLogon();
            new WindowInteropHelper(logon).Owner = _applicationObject.GetWindowHandle();
            if (logon.ShowDialog() != true)
                return;

            if (LogonParamsChanged())
            {
                Globals.InvalidateEnvironment();
                _applicationObject.OnLogonCleanup();
            }
            InvokeLogonAndUpdateRibbon();
            Events.Instance.InvokeOnTranslate();
        }

        /// <summary>
        /// Logs on once, without a dialog when silent, where the default environment is set up for single sign-on;
        /// afterwards the logon button is hidden.
        /// </summary>
        private void SingleSignon(bool silent)
        {
            if (_automaticLogonExecuted)
                return;
            _automaticLogonExecuted = true;

            var connection = Globals.AGlobal._gConnection ?? new Welralin.Fnd.DataAccess.WelralinConnection(true, false);
            if (!connection.SingleSignon)
                return;
            Globals.AGlobal._gConnection = connection;
            _singelSignon = new DataAccess().LogOn(!silent);
            InvokeLogonAndUpdateRibbon();
        }
    }
}
