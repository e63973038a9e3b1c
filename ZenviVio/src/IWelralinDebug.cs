/*
 * Declares an internal debug log that takes messages with a status, Info by default, and can be
 * shown.
 */
using System.Runtime.InteropServices;

namespace ZenviVio
{
    internal interface IWelralinDebug
    {
        [DispId(0)]
        void WriteLine(string message, WelralinDebugStatus status = WelralinDebugStatus.Info);

        [DispId(1)]
        void Show();
    }
}
