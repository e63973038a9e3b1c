// Stand-in for the InputSimulator library (WindowsInput): sends key strokes to the active window through
// user32's keybd_event. Where there is no user32 (Mono on Linux), the keys have nowhere to go and are dropped.
using System;
using System.Runtime.InteropServices;

namespace WindowsInput
{
    public enum VirtualKeyCode : ushort
    {
        CONTROL = 0x11,
        MENU = 0x12,
        ESCAPE = 0x1B,
        VK_A = 0x41,
        VK_Y = 0x59,
        F1 = 0x70
    }

    public static class InputSimulator
    {
        private const uint KeyUp = 0x0002;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        public static void SimulateKeyDown(VirtualKeyCode key) => Send(key, 0);

        public static void SimulateKeyUp(VirtualKeyCode key) => Send(key, KeyUp);

        public static void SimulateKeyPress(VirtualKeyCode key)
        {
            SimulateKeyDown(key);
            SimulateKeyUp(key);
        }

        private static void Send(VirtualKeyCode key, uint flags)
        {
            try { keybd_event((byte)key, 0, flags, UIntPtr.Zero); }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        }
    }
}
