/*
 * Writes timestamped lines to the console, and runs actions on the thread that owns a control.
 */
using System;
using System.Windows.Forms;

namespace Telbera.DynamicDialog.UI.Windows.Forms
{
    public static class Log
    {
        public static void WriteLine(string format, params object[] args)
        {
            // The arguments fill placeholders in format after the timestamp prefix has been joined
            // to it.
            Console.WriteLine(DateTime.Now.ToString() + " : " + format, args);
        }
    }

    public static class Helpers
    {
        public static void InvokeOnUIThread(Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                // Invoke blocks until the action has run on the control's thread.
                control.Invoke(action);
                return;
            }

            action();
        }
    }
}
