using System;
using System.Windows.Forms;
using Welralin.Fnd.Base;

namespace JaltaRix.Helpers
{
    public static class SafetyTools
    {
        /// <summary>Runs a clean-up step whose failure must not stop the steps after it; the failure is traced.</summary>
        public static void SafeDo(Action action)
        {
            try { action(); }
            catch (Exception ex) { WelralinDebug.Instance.WriteLine("SafeDo: " + ex.Message, WELRALINTraceStatus.Warning); }
        }

        /// <summary>Runs an action on a WinForms control on the control's own thread.</summary>
        public static void InvokeControlAction<T>(this T control, Action<T> action) where T : Control
        {
            if (control.InvokeRequired) control.Invoke(new Action(() => action(control)));
            else action(control);
        }
    }
}
