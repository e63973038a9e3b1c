using System;
using System.Runtime.InteropServices;

namespace Jalveza.TemplateBuilder.GUI
{
    /// <summary>
    /// Clicks the left mouse button where the cursor is, so the host window under a finished
    /// drag takes the focus. Where there is no user32 (Mono on Linux) there is nothing to click.
    /// </summary>
    internal static class SendInputSimulator
    {
        private const uint LeftDown = 0x0002;
        private const uint LeftUp = 0x0004;

        [DllImport("user32.dll")]
        private static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint dwData, UIntPtr dwExtraInfo);

        public static void MouseLeftClick()
        {
            try
            {
                mouse_event(LeftDown, 0, 0, 0, UIntPtr.Zero);
                mouse_event(LeftUp, 0, 0, 0, UIntPtr.Zero);
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        }
    }
}
