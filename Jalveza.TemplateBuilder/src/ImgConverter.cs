/*
 * Converts between System.Drawing images and OLE picture objects used by COM, and looks up the
 * icon of the program registered for a file extension. It derives from AxHost, whose protected
 * static GetIPictureDispFromPicture does the image-to-picture conversion. Its private constructor
 * means no instance can be created outside the class.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using stdole;

namespace Jalveza.TemplateBuilder.GUI
{
    public class ImgConverter : AxHost
    {
        #region Assoc Support

        [Flags]
        public enum AssocF
        {
            InitNoRemapClsid = 0x1,
            InitByExeName = 0x2,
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

        public enum AssocStr
        {
            Command = 0x1,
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

        [DllImport("shlwapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint AssocQueryString(AssocF flags, AssocStr str, string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, [In][Out] ref uint pcchOut);

        #endregion

        private const short PicTypeBitmap = 1;

        private ImgConverter() : base(null)
        {}

        public static stdole.IPictureDisp Convert(Image image)
        {
            return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
        }

        /// <summary>
        /// Only bitmap pictures (type 1) are converted, and any other picture type returns null.
        /// The picture's bitmap handle and palette handle are wrapped as pointers for
        /// Image.FromHbitmap.
        /// </summary>
        public static Image Convert(IPictureDisp image)
        {
            if (image.Type != PicTypeBitmap)
                return null;
            return Image.FromHbitmap(new IntPtr(image.Handle), new IntPtr(image.hPal));
        }

        public static Image GetImageByExtension(string doctype)
        {
            try
            {
                uint num = 0;
                // The first call passes no buffer, so AssocQueryString writes the needed length
                // into num. The second call then fills a buffer of that size with the path of the
                // executable.
                AssocQueryString(AssocF.Verify, AssocStr.Executable, doctype, null, null, ref num);
                var stringBuilder = new StringBuilder((int)num);
                AssocQueryString(AssocF.Verify, AssocStr.Executable, doctype, null, stringBuilder, ref num);
                Icon icon = Icon.ExtractAssociatedIcon(stringBuilder.ToString());
                if (icon != null)
                {
                    return icon.ToBitmap();
                }
            }
            catch
            {
                // Any exception during the lookup or the icon extraction gives null, the same
                // result as when no icon is found.
                return null;
            }
            return null;
        }
    }
}
