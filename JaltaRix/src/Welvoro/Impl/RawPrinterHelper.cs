/*
 * Copies a file's bytes into a Windows spooler job with the RAW data type, so the spooler passes
 * them to the printer without driver rendering. SendFileToPrinter reads the whole file first, then
 * opens the printer, starts a document and a page, writes once, and ends them in reverse order.
 * Nested finally blocks end the document and close the printer handle even when a step throws.
 * Every failure is reported as an IOException that carries the Win32 error code.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace JaltaRix.WELVORO.Impl
{
    /// <summary>Sends a file's bytes unchanged to a Windows printer queue (the printer renders the PDF itself).</summary>
    public static class RawPrinterHelper
    {
        /// <summary>
        /// A class rather than a struct, so it marshals by reference as the DOC_INFO_1 pointer that
        /// StartDocPrinter expects at level 1; the field order must stay as declared.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOCINFO
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string pDocName;
            /// <summary>
            /// Left null, so the job goes to the printer's own port rather than to a file.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPWStr)] public string pDataType;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)] private static extern bool OpenPrinter(string name, out IntPtr printer, IntPtr defaults);
        [DllImport("winspool.drv", SetLastError = true)] private static extern bool ClosePrinter(IntPtr printer);
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)] private static extern bool StartDocPrinter(IntPtr printer, int level, [In] DOCINFO docInfo);
        [DllImport("winspool.drv", SetLastError = true)] private static extern bool EndDocPrinter(IntPtr printer);
        [DllImport("winspool.drv", SetLastError = true)] private static extern bool StartPagePrinter(IntPtr printer);
        [DllImport("winspool.drv", SetLastError = true)] private static extern bool EndPagePrinter(IntPtr printer);
        [DllImport("winspool.drv", SetLastError = true)] private static extern bool WritePrinter(IntPtr printer, byte[] bytes, int count, out int written);

        public static void SendFileToPrinter(string printerName, string path, string documentName)
        {
            // The file is read before the printer is opened, so a missing file throws without
            // touching the spooler.
            byte[] bytes = File.ReadAllBytes(path);
            if (!OpenPrinter(printerName, out IntPtr printer, IntPtr.Zero))
                throw new IOException($"Cannot open printer \"{printerName}\" (error {Marshal.GetLastWin32Error()})");
            try
            {
                if (!StartDocPrinter(printer, 1, new DOCINFO { pDocName = documentName, pDataType = "RAW" }))
                    throw new IOException($"Cannot start a print job on \"{printerName}\" (error {Marshal.GetLastWin32Error()})");
                try
                {
                    StartPagePrinter(printer);
                    // A partial write counts as a failure: a 1000-byte file with 512 bytes written
                    // throws. GetLastWin32Error returns a meaningful code only because the imports
                    // set SetLastError.
                    if (!WritePrinter(printer, bytes, bytes.Length, out int written) || written != bytes.Length)
                        throw new IOException($"Writing \"{documentName}\" to \"{printerName}\" failed (error {Marshal.GetLastWin32Error()})");
                    EndPagePrinter(printer);
                }
                finally { EndDocPrinter(printer); }
            }
            finally { ClosePrinter(printer); }
        }
    }
}
