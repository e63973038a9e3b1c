/*
 * Declares the Win32 pieces a child progress window needs. These are a window class with its own
 * window procedure, the message and style constants for a common-controls progress bar and a
 * static label, and the user32, gdi32, comctl32 and kernel32 entry points. A caller registers a
 * WNDCLASS, creates the child windows with CreateWindowEx and then drives them with SendMessage.
 * MakeLParam and RGB pack the numeric arguments those messages take.
 */
using System;
using System.Runtime.InteropServices;

namespace Dorvalin.DocMan.GUI
{
    /// <summary>The Office colour schemes before Office 2013 (registry Common\Theme).</summary>
    public enum OfficeColorScheme
    {
        Blue = 1,
        Silver = 2,
        Black = 3
    }

    /// <summary>The Win32 window, GDI and common-control calls of the status-bar progress window.</summary>
    internal static class WinApiRoutines
    {
        public const int IDC_ARROW = 32512;

        /// <summary>
        /// An instance stored in WNDCLASS.lpfnWndProc is marshalled as a native function pointer.
        /// The garbage collector does not see that native copy, so the managed delegate must stay
        /// reachable while windows of the class exist.
        /// </summary>
        public delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public enum WM : uint
        {
            CREATE = 0x0001, DESTROY = 0x0002, SET_TEXT = 0x000C, SET_FONT = 0x0030, CTLCOLORSTATIC = 0x0138,
            /// <summary>
            /// The PBM_ values are progress-bar messages in the WM_USER range. They share this enum
            /// with the window messages so one set of SendMessage overloads serves both kinds.
            /// </summary>
            PBM_SETRANGE = 0x0401, PBM_SETPOS = 0x0402, PBM_SETSTEP = 0x0404, PBM_SETBARCOLOR = 0x0409, PBM_SETSTATE = 0x0410
        }

        [Flags]
        public enum WindowStyles : uint { WS_CHILD = 0x40000000, WS_VISIBLE = 0x10000000 }

        [Flags]
        public enum WindowStylesEx : uint { WS_EX_LEFT = 0x0, WS_EX_TRANSPARENT = 0x20 }

        public enum ProgressBarStyles : uint { PBS_SMOOTH = 0x01 }

        public enum StaticStyles : uint { SS_SIMPLE = 0x0B }

        [Flags]
        public enum ClassStyles : uint { CS_VREDRAW = 0x1, CS_HREDRAW = 0x2 }

        public enum StockObjects { NULL_BRUSH = 5 }

        /// <summary>
        /// The sequential Unicode layout marshals the two string fields as wide strings, matching
        /// RegisterClassW.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WNDCLASS
        {
            public uint style;
            public WndProc lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
        }

        /// <summary>A GDI colour (COLORREF: 0x00BBGGRR).</summary>
        public struct RGB
        {
            private int _value;

            /// <summary>
            /// Red goes in the low byte, green in the next and blue in the third. For example,
            /// Create(0x12, 0x34, 0x56) gives 0x00563412.
            /// </summary>
            public static RGB Create(byte r, byte g, byte b) => new RGB { _value = r | (g << 8) | (b << 16) };

            public int ToInt32() => _value;
        }

        /// <summary>
        /// High goes in the upper 16 bits and low, masked to 16 bits, in the lower, which is how
        /// PBM_SETRANGE takes a minimum and maximum. MakeLParam(0, 100) gives 0x00640000, and a
        /// negative low keeps only its lower 16 bits.
        /// </summary>
        public static IntPtr MakeLParam(int low, int high) => (IntPtr)((high << 16) | (low & 0xFFFF));

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern ushort RegisterClassW([In] ref WNDCLASS lpWndClass);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool UnregisterClass(string lpClassName, IntPtr hInstance);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateWindowEx(WindowStylesEx dwExStyle, string lpClassName, string lpWindowName, WindowStyles dwStyle,
            int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        [DllImport("user32.dll")]
        public static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool UpdateWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr DefWindowProc(IntPtr hWnd, WM msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The three overloads let callers pass an int or a handle in either parameter, or a string
        /// lParam. That string is marshalled as a Unicode pointer, as WM.SET_TEXT needs.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, WM msg, int wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, WM msg, IntPtr wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, WM msg, int wParam, string lParam);

        /// <summary>
        /// lpCursorName is an int so a predefined cursor id such as IDC_ARROW can be passed
        /// together with a null instance.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr LoadCursor(IntPtr hInstance, int lpCursorName);

        [DllImport("user32.dll")]
        public static extern IntPtr LoadIcon(IntPtr hInstance, IntPtr lpIconName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// This must run before CreateWindowEx makes a progress-bar control, so that comctl32 has
        /// registered its window classes.
        /// </summary>
        [DllImport("comctl32.dll")]
        public static extern void InitCommonControls();

        [DllImport("gdi32.dll")]
        public static extern IntPtr GetStockObject(StockObjects fnObject);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateFont(int nHeight, int nWidth, int nEscapement, int nOrientation, int fnWeight, uint fdwItalic,
            uint fdwUnderline, uint fdwStrikeOut, uint fdwCharSet, uint fdwOutputPrecision, uint fdwClipPrecision, uint fdwQuality,
            uint fdwPitchAndFamily, string lpszFace);

        [DllImport("gdi32.dll")]
        public static extern int SetBkMode(IntPtr hdc, int iBkMode);

        /// <summary>
        /// crColor is a COLORREF, the value RGB.ToInt32 produces.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int SetTextColor(IntPtr hdc, int crColor);
    }
}
