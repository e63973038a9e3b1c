/*
 * Finds the running Excel application object for tools that derive from this class, and keeps it
 * with the active workbook. The constructor calls GetApplication once. When the process has no
 * main window, GetApplication uses the application the host supplied through JaltaRix.Globals.
 * Otherwise it walks the Win32 window tree for an Excel workbook window and asks that window,
 * through AccessibleObjectFromWindow, for its Window object. Two enumeration callbacks match
 * windows by class name and pass the first hit back through the ref parameter.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace ZenviVio
{
    public class PowerToolsBaseExcel : PowerToolsBase
    {
        [DllImport("Oleacc.dll")]
        private static extern int AccessibleObjectFromWindow(int hwnd, uint dwObjectId,
                                            byte[] riid, ref Window ptr);

        [DllImport("User32.dll")]
        private static extern int GetClassName(int hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("User32.dll")]
        private static extern bool EnumChildWindows(int hWndParent, EnumChildCallback lpEnumFunc, ref int lParam);

        [DllImport("User32.dll")]
        private static extern int GetWindow(int hWnd, uint uCmd);

        private const uint GW_OWNER = 4;

        /// <summary>
        /// Matches the native callback signature: returning false stops the enumeration, and lParam
        /// is the ref slot where a found handle is written.
        /// </summary>
        private delegate bool EnumChildCallback(int hwnd, ref int lParam);

        /// <summary>
        /// Holds the delegate handed to native code, so this object keeps a reference to it while
        /// EnumChildWindows calls back into it.
        /// </summary>
        private EnumChildCallback cb;

        /// <summary>
        /// Stops at the first descendant whose class name is EXCEL7 and stores its handle in
        /// lParam; GetClassName cuts names at the 128-character buffer.
        /// </summary>
        static bool EnumChildProc(int hwndChild, ref int lParam)
        {
            var buf = new StringBuilder(128);
            GetClassName(hwndChild, buf, 128);
            if (buf.ToString() == "EXCEL7")
            {
                lParam = hwndChild;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same search as EnumChildProc, but for the class name XLMAIN.
        /// </summary>
        static bool EnumMainProc(int hwndChild, ref int lParam)
        {
            var buf = new StringBuilder(128);
            GetClassName(hwndChild, buf, 128);
            if (buf.ToString() == "XLMAIN")
            {
                lParam = hwndChild;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when MsExcelApplication has been set to a non-null application or an
        /// Excel window's Application.
        /// </summary>
        private bool GetApplication()
        {
            var hwnd = Process.GetCurrentProcess().MainWindowHandle.ToInt32();
            // Without a main window (no Win32 windows here) the tools take the Excel the add-in host handed to JaltaRix.
            if (hwnd == 0)
                return (MsExcelApplication = JaltaRix.Globals.ApplicationObject as Application) != null;
            var hwndChild = 0;
            cb = EnumChildProc;
            EnumChildWindows(hwnd, cb, ref hwndChild);
            // The IDispatch interface id is passed as bytes, so the accessibility call hands back
            // the window's automation object as an Excel Window.
            var IID_IDispatch = new Guid("{00020400-0000-0000-C000-000000000046}");
            if (hwndChild != 0)
            {
                Window excelWindow = null;
                var ret = AccessibleObjectFromWindow(hwndChild, 0xFFFFFFF0, IID_IDispatch.ToByteArray(), ref excelWindow);
                if (ret >= 0)
                {
                    MsExcelApplication = excelWindow.Application;
                    return true;
                }
            }

            // This fallback runs when no EXCEL7 child was found or the first accessibility call
            // failed. It moves to the window that owns the main window, looks for an XLMAIN window
            // beneath it, and then looks for an EXCEL7 window beneath that.
            int hwndMain = GetWindow(hwnd, GW_OWNER);
            var hwndXlMain = 0;
            cb = EnumMainProc;
            EnumChildWindows(hwndMain, cb, ref hwndXlMain);

            if (hwndXlMain != 0)
            {
                cb = EnumChildProc;
                EnumChildWindows(hwndXlMain, cb, ref hwndChild);
            }

            if (hwndChild != 0)
            {
                Window excelWindow = null;
                var ret = AccessibleObjectFromWindow(hwndChild, 0xFFFFFFF0, IID_IDispatch.ToByteArray(), ref excelWindow);
                if (ret >= 0)
                {
                    MsExcelApplication = excelWindow.Application;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Null until GetApplication succeeds; derived tools read it directly.
        /// </summary>
        [ComVisible(false)]
        protected Application MsExcelApplication;
        [ComVisible(false)]
        protected Workbook MsExcelDocument;

        /// <summary>
        /// When no application is found, MsExcelApplication and MsExcelDocument both stay null.
        /// </summary>
        protected PowerToolsBaseExcel()
        {
            if (GetApplication())
                MsExcelDocument = MsExcelApplication.ActiveWorkbook;
        }

        /// <summary>
        /// ComVisible(false) keeps these object overrides off the COM interface.
        /// </summary>
        [ComVisible(false)]
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [ComVisible(false)]
        public override int GetHashCode()
        {
            // The hash is taken from ToString, so it agrees with whatever string base.ToString
            // yields for this instance.
            return ToString().GetHashCode();
        }

        [ComVisible(false)]
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
