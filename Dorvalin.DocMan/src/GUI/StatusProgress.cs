/*
 * Shows a caption and a smooth progress bar as native Win32 child windows placed inside a given
 * status-bar window. The constructor picks the caption colour from the Office theme in the current
 * user's registry, then creates the windows through WinMain and applies the initial position and
 * caption. WinMain registers a window class and creates a host window. Its window procedure builds
 * the progress bar and the static caption while handling WM_CREATE, and paints the caption
 * transparently in WM_CTLCOLORSTATIC. UpdateProgress and UpdateCaption act only while the handles
 * are non-zero, and DropProgressWindow destroys the windows, unregisters the class and zeroes the
 * handles.
 */
using System;
using System.Drawing;
using Microsoft.Win32;

namespace Dorvalin.DocMan.GUI
{
    public class StatusProgress
    {
        /// <summary>
        /// Layout in pixels: the host window is 10 high, the caption 16 high, and 5 pixels separate
        /// the caption from the bar.
        /// </summary>
        private const int DefaultProgressBarHeight = 10;
        private const int ProgressCaptionHeight = 16;
        private const int ControlsDelimiter = 5;

        private readonly IntPtr _statusBar = IntPtr.Zero;
        private readonly int _maxProgress;
        private readonly Point _location;
        private readonly Size _progressWinSize;
        private static readonly Color ProgressColor = Color.FromArgb(100, 149, 34);
        /// <summary>
        /// The bar is a fixed 100 by 12, two pixels taller than its host window, so it sits one
        /// pixel above the host's top edge.
        /// </summary>
        private static readonly Size ProgressBarSize = new Size(100, DefaultProgressBarHeight + 2);

        /// <summary>
        /// White only until the constructor replaces it with the theme colour.
        /// </summary>
        private WinApiRoutines.RGB _captionColor = WinApiRoutines.RGB.Create(255, 255, 255);
        private string _caption = string.Empty;

        private WinApiRoutines.WNDCLASS _windClass;
        private IntPtr _transparentCaption = IntPtr.Zero;
        private IntPtr _underlayeredCaption = IntPtr.Zero;
        private IntPtr _transparentWindow = IntPtr.Zero;
        private IntPtr _progressBar = IntPtr.Zero;

        public StatusProgress(IntPtr statusBar, Point location, int progressBarWidth, int initialProgress, int maxProgress, string initialCaption)
        {
            _statusBar = statusBar;
            _location = location;
            // Only the width comes from the caller; the height is always DefaultProgressBarHeight.
            _progressWinSize = new Size(progressBarWidth, DefaultProgressBarHeight);
            _maxProgress = maxProgress;
            _caption = initialCaption;

            // Any theme value other than Black, Blue or Silver gets black caption text.
            switch (GetOfficeColorTheme())
            {
                case OfficeColorScheme.Black:
                    _captionColor = WinApiRoutines.RGB.Create(226, 226, 226);
                    break;
                case OfficeColorScheme.Blue:
                    _captionColor = WinApiRoutines.RGB.Create(30, 57, 91);
                    break;
                case OfficeColorScheme.Silver:
                    _captionColor = WinApiRoutines.RGB.Create(59, 59, 59);
                    break;
                default:
                    _captionColor = WinApiRoutines.RGB.Create(0, 0, 0);
                    break;
            }

            // _caption must be set before this call because WM_CREATE, sent while the host window
            // is created, builds the caption from it; the two updates come after because they do
            // nothing while the handles are still zero.
            ShowProgressWindow();
            UpdateProgress(initialProgress);
            UpdateCaption(_caption);
        }

        /// <summary>
        /// Create test progress
        /// </summary>
        public IntPtr WinMain(IntPtr hInstance, IntPtr hPrevInstance, string lpszCmdLine, int nCmdShow)
        {
            // Holding the class in a field keeps the MainWindowWindProc delegate referenced for as
            // long as this object lives, while native code may still call it; the null brush
            // leaves the background unpainted.
            _windClass = new WinApiRoutines.WNDCLASS
                        {
                            cbClsExtra = 0,
                            cbWndExtra = 0,
                            hbrBackground = WinApiRoutines.GetStockObject(WinApiRoutines.StockObjects.NULL_BRUSH),
                            hCursor = WinApiRoutines.LoadCursor(IntPtr.Zero, (int)WinApiRoutines.IDC_ARROW),
                            hIcon = WinApiRoutines.LoadIcon(IntPtr.Zero, (IntPtr)WinApiRoutines.IDC_ARROW),
                            hInstance = hInstance,
                            lpfnWndProc = MainWindowWindProc,
                            lpszClassName = "PB_TEST",
                            lpszMenuName = string.Empty,
                            style = (uint)(WinApiRoutines.ClassStyles.CS_HREDRAW | WinApiRoutines.ClassStyles.CS_VREDRAW)
                        };

            WinApiRoutines.RegisterClassW(ref _windClass);

            // The host is a child of the status bar at the given location, raised one pixel;
            // CreateWindowEx sends WM_CREATE before returning, so the bar and caption exist once
            // this call returns.
            _transparentWindow = WinApiRoutines.CreateWindowEx(WinApiRoutines.WindowStylesEx.WS_EX_TRANSPARENT,
               _windClass.lpszClassName, "TestWindow",
               WinApiRoutines.WindowStyles.WS_CHILD | WinApiRoutines.WindowStyles.WS_VISIBLE,
               _location.X, _location.Y - 1,
               _progressWinSize.Width, _progressWinSize.Height,
               _statusBar, IntPtr.Zero, hInstance, IntPtr.Zero);

            return IntPtr.Zero;
        }

        private IntPtr MainWindowWindProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            switch (msg)
            {
                case (int)WinApiRoutines.WM.CREATE:
                    {
                        WinApiRoutines.InitCommonControls();

                        // The bar is right-aligned in the host: for a 300-pixel host it starts at
                        // x 200 (300 - 100) and y -1 ((10 - 12) / 2).
                        _progressBar = WinApiRoutines.CreateWindowEx(WinApiRoutines.WindowStylesEx.WS_EX_TRANSPARENT,
                            "msctls_progress32", "Progress",
                            WinApiRoutines.WindowStyles.WS_CHILD | WinApiRoutines.WindowStyles.WS_VISIBLE | (WinApiRoutines.WindowStyles)WinApiRoutines.ProgressBarStyles.PBS_SMOOTH,
                            _progressWinSize.Width - ProgressBarSize.Width, (_progressWinSize.Height - ProgressBarSize.Height) / 2, ProgressBarSize.Width, ProgressBarSize.Height,
                            hWnd, IntPtr.Zero, WinApiRoutines.GetModuleHandle(null), IntPtr.Zero);

                        // MakeLParam packs the range into two 16-bit words, so _maxProgress must
                        // fit in 16 bits; positions are then set directly by UpdateProgress.
                        WinApiRoutines.SendMessage(_progressBar, WinApiRoutines.WM.PBM_SETRANGE, 0, WinApiRoutines.MakeLParam(0, _maxProgress));
                        WinApiRoutines.SendMessage(_progressBar, WinApiRoutines.WM.PBM_SETSTEP, 1, WinApiRoutines.MakeLParam(0, 0));
                        WinApiRoutines.SendMessage(_progressBar, WinApiRoutines.WM.PBM_SETBARCOLOR, 0, (IntPtr)ColorTranslator.ToOle(ProgressColor));
                        WinApiRoutines.SendMessage(_progressBar, WinApiRoutines.WM.PBM_SETBARCOLOR, 0, (IntPtr)ColorTranslator.ToOle(Color.FromArgb(7, 213, 41)));
                        WinApiRoutines.SendMessage(_progressBar, WinApiRoutines.WM.PBM_SETSTATE, 1, WinApiRoutines.MakeLParam(0, 0));

                        // The caption fills the space left of the bar minus the 5-pixel gap: for a
                        // 300-pixel host it is 195 wide, at y -3 ((10 - 16) / 2).
                        _transparentCaption = WinApiRoutines.CreateWindowEx(WinApiRoutines.WindowStylesEx.WS_EX_LEFT,
                            "STATIC", _caption,
                            WinApiRoutines.WindowStyles.WS_CHILD | WinApiRoutines.WindowStyles.WS_VISIBLE | (WinApiRoutines.WindowStyles)WinApiRoutines.StaticStyles.SS_SIMPLE,
                            0, (_progressWinSize.Height - ProgressCaptionHeight) / 2,
                            _progressWinSize.Width - ProgressBarSize.Width - ControlsDelimiter, ProgressCaptionHeight,
                            hWnd, IntPtr.Zero, WinApiRoutines.GetModuleHandle(null), IntPtr.Zero);

                        // The caption gets a 14-pixel Segoe UI font; the last SET_FONT argument
                        // asks the control to redraw.
                        var font = WinApiRoutines.CreateFont(14, 0, 0, 0, 0, 0, 0, 0, 0, 2, 0, 5, 0, "Segoe UI");
                        WinApiRoutines.SendMessage(_transparentCaption, WinApiRoutines.WM.SET_FONT, font, 1);
                    }

                    return IntPtr.Zero;

                // Only the caption gets a transparent background, the theme text colour and a null
                // brush, so the status bar shows through behind its text; other static controls
                // get zero.
                case (int)WinApiRoutines.WM.CTLCOLORSTATIC:
                    if (lParam == _transparentCaption)
                    {
                        WinApiRoutines.SetBkMode(wParam, 1); //TRANSPARENT
                        WinApiRoutines.SetTextColor(wParam, _captionColor.ToInt32());

                        return WinApiRoutines.GetStockObject(WinApiRoutines.StockObjects.NULL_BRUSH);
                    }

                    return IntPtr.Zero;

                case (int)WinApiRoutines.WM.DESTROY:
                    return IntPtr.Zero;

                default:
                    return WinApiRoutines.DefWindowProc(hWnd, (WinApiRoutines.WM)msg, wParam, lParam);
            }
        }

        /// <summary>
        /// Returns the highest leading number among the Office subkeys under the current user, for
        /// example 16 from 14.0 and 16.0. Names not starting with a number are skipped, and 0 comes
        /// back when none parse or the registry read throws.
        /// </summary>
        public static int OfficeVersion()
        {
            int version = 0;

            try
            {
                using (RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office", false))
                {
                    if (baseKey != null)
                    {
                        foreach (string officePath in baseKey.GetSubKeyNames())
                        {
                            int tmpVersion;
                            if ((int.TryParse(officePath.Split('.')[0], out tmpVersion)) && (tmpVersion > version))
                            {
                                version = tmpVersion;
                            }
                        }
                    }
                }
            }
            catch
            {
                //Do nothing
            }

            return version;
        }

        public static OfficeColorScheme GetOfficeColorTheme()
        {
            int version = OfficeVersion();
            // The fallback before reading the registry is Blue for version 12 or when no version
            // was found, Silver otherwise.
            OfficeColorScheme scheme = version == 12 || version == 0
                                           ? OfficeColorScheme.Blue
                                           : OfficeColorScheme.Silver;

            string path = string.Format(@"Software\Microsoft\Office\{0}.0\Common", version);

            try
            {
                using (RegistryKey officeRegistryKey = Registry.CurrentUser.OpenSubKey(path, false))
                {
                    if (officeRegistryKey != null)
                    {
                        // A missing Theme value reads as Blue, and a value outside
                        // OfficeColorScheme also becomes Blue. A non-integer value throws in the
                        // cast and is caught, keeping the fallback.
                        int value = (int)officeRegistryKey.GetValue("Theme", (int)OfficeColorScheme.Blue);
                        scheme = (OfficeColorScheme)(Enum.IsDefined(typeof(OfficeColorScheme), value) ? value : (int)OfficeColorScheme.Blue);
                    }
                }
            }
            catch
            {
                //Do nothing
            }

            return scheme;
        }
        #region Window methods

        private void ShowProgressWindow()
        {
            WinMain(WinApiRoutines.GetModuleHandle(null), IntPtr.Zero, null, 5);
        }

        public void DropProgressWindow()
        {
            // Child windows are destroyed before the host window, then the status bar is redrawn
            // and the class unregistered so a later instance can register the same class name.
            WinApiRoutines.DestroyWindow(_transparentCaption);
            WinApiRoutines.DestroyWindow(_underlayeredCaption);
            WinApiRoutines.DestroyWindow(_progressBar);
            WinApiRoutines.DestroyWindow(_transparentWindow);

            WinApiRoutines.UpdateWindow(_statusBar);
            WinApiRoutines.UnregisterClass(_windClass.lpszClassName, WinApiRoutines.GetModuleHandle(null));

            // Zeroing the handles turns later UpdateProgress and UpdateCaption calls into no-ops.
            _transparentCaption = _underlayeredCaption = _progressBar = _transparentWindow = IntPtr.Zero;
        }

        public void UpdateProgress(int progress)
        {
            if (_progressBar != IntPtr.Zero)
            {
                WinApiRoutines.SendMessage(_progressBar, WinApiRoutines.WM.PBM_SETPOS, progress, WinApiRoutines.MakeLParam(0, 0));
            }
        }

        public void UpdateCaption(string caption)
        {
            if (_transparentCaption != IntPtr.Zero)
            {
                _caption = caption;

                WinApiRoutines.SendMessage(_transparentCaption, WinApiRoutines.WM.SET_TEXT, 0, caption);
            }
        }

        #endregion
    }
}
