using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace JaltaRix
{
    /// <summary>
    /// Procedures for launching processes like the default browser with a specified url
    /// </summary>
    public static class ProcessTools
    {

        /// <summary>
        /// Launches the url with the default application associated to it.
        /// </summary>
        public static void LaunchUrl(String url, string preferredBrowser = "")
        {
            // A null or empty url is rejected before any process is started.
            if (String.IsNullOrEmpty(url))
            {
                throw new ArgumentException("url");
            }
            var startupInfo = new ProcessStartInfo(url) {ErrorDialog = false};
            Process p = null;
            try
            {
                // The "IFS_C" group starts the url as a plain string. Every other group uses
                // startupInfo, where ErrorDialog is off, so a failure throws an exception instead
                // of showing a Windows error dialog.
                switch (Globals.ReadUrlGroup())
                {
                    case "IFS_C":
                        p = Process.Start(url);
                        break;
                    default:
                        p = Process.Start(startupInfo);
                        break;
                }
            }
            catch
            {
                /* Error handler */
                if (p == null)
                {
                    // When the first start threw before a process object existed, the bare url is
                    // tried once more. An exception from this retry reaches the caller, and the
                    // finally block still runs.
                    Process.Start(url);
                }
            }
            finally
            {
                // Process.Start returns null when no new process is started, for example when an
                // existing one handles the url. That is why the dispose call is null-conditional.
                p?.Dispose();
            }

        }

    }

    /// <summary>
    /// Static helpers that look up the shell file association for an extension. The private
    /// constructor prevents callers from creating instances.
    /// </summary>
    public class ImgConverter : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// Looked up when the requested extension gives no icon. If this lookup also fails, the
        /// result is null, so the fallback recursion is at most one level deep.
        /// </summary>
        private const string FallbackExtension = ".{A3447146-345E-4C72-AE35-0E7D850260DC}";

        // Query flags
        [Flags]
        public enum AssocF
        {
            InitNoRemapClsid = 0x1,
            InitByExeName = 0x2,
            /// <summary>
            /// Shares the value 0x2 with InitByExeName, so both names set the same bit.
            /// </summary>
            OpenByExeName = 0x2,
            InitDefaultToStar = 0x4,
            InitDefaultToFolder = 0x8,
            NoUserSettings = 0x10,
            NoTruncate = 0x20,
            Verify = 0x40,
            RemapRunDll = 0x80,
            NoFixUps = 0x100,
            IgnoreBaseClass = 0x200
        }

        // Flags to tell use what to query
        public enum AssocStr
        {
            Command = 1,
            Executable,
            FriendlyDocName,
            FriendlyAppName,
            NoOpen,
            ShellNewValue,
            DdeCommand,
            DdeIfExec,
            DdeApplication,
            DdeTopic
        }


        /// <summary>
        /// Retrieve from the application that will be used for a specific type of file
        /// </summary>
        /// <param name="flags">See enum</param>
        /// <param name="str">What do you want the method to return</param>
        /// <param name="pszAssoc">File extension to look up</param>
        /// <param name="pszExtra">What application - not using for the moment</param>
        /// <param name="pszOut">Reference object string builder of the function wille be written inside</param>
        /// <param name="pcchOut">Lenght allocated for string builder object</param>
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint AssocQueryString(
            AssocF flags,
            AssocStr str,
            string pszAssoc,
            string pszExtra,
            [Out] System.Text.StringBuilder pszOut,
            [In][Out] ref uint pcchOut);

        /// <summary>
        /// Gets the executable associated with the specified type of file.
        /// </summary>
        /// <param name="doctype">Extesion of the file</param>
        public static string GetApplicationByExtension(string doctype)
        {
            try
            {
                // The first call passes a null buffer and a zero length, so pcchOut receives the
                // required size, including the terminator. The second call then fills a buffer of
                // exactly that size.
                uint pcchOut = 0;
                AssocQueryString(AssocF.Verify, AssocStr.Executable, doctype, null, null, ref pcchOut);
                var pszOut = new System.Text.StringBuilder((int)pcchOut);
                AssocQueryString(AssocF.Verify, AssocStr.Executable, doctype, null, pszOut, ref pcchOut);
                return pszOut.ToString();
            }
            catch
            {
                // Any failure that surfaces as an exception is returned as an empty string, not
                // passed on to the caller.
                return string.Empty;
            }
        }

        /// <summary>
        /// Get icon of software with this type of file is associated 
        /// </summary>
        /// <param name="doctype">Extesion of the file</param>
        public static System.Drawing.Image GetImageByExtension(string doctype)
        {
            try
            {
                {
                    uint pcchOut = 0;
                    AssocQueryString(AssocF.Verify, AssocStr.Executable, doctype, null, null, ref pcchOut);
                    var pszOut = new System.Text.StringBuilder((int)pcchOut);
                    AssocQueryString(AssocF.Verify, AssocStr.Executable, doctype, null, pszOut, ref pcchOut);
                    // ExtractAssociatedIcon throws for an empty path or a missing file. That lands
                    // in the catch block, which uses the fallback extension.
                    var icon = System.Drawing.Icon.ExtractAssociatedIcon(pszOut.ToString());
                    // A null icon is handled the same way as an exception: fall back once, and
                    // return null if the fallback itself was being looked up.
                    return icon?.ToBitmap() ?? (doctype == FallbackExtension ? null : GetImageByExtension(FallbackExtension));
                }
            }
            catch
            {
                //if the file type is not associated to any software, use the default image
                return doctype == FallbackExtension ? null : GetImageByExtension(FallbackExtension);
            }
        }

        public static stdole.IPictureDisp Convert(System.Drawing.Image image) => (stdole.IPictureDisp)GetIPictureDispFromPicture(image);

        /// <summary>
        /// Constructor for exposing methods without the need to create specific object
        /// </summary>
        private ImgConverter()
            : base(null)
        {
        }
    }
}
