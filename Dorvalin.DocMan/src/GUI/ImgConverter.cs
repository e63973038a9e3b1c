/*
 * Converts images between System.Drawing and OLE IPictureDisp form, and finds a file icon for an
 * extension. ImgConverter derives from AxHost only to reach its protected static picture
 * conversion helper, and the private constructor keeps it from being created. GetImageByExtension
 * asks the shell which executable is associated with the extension and returns that executable's
 * icon as a bitmap, or null when any step fails.
 */
namespace Dorvalin.DocMan.GUI
{
  using System;
  using System.Drawing;
  using System.Runtime.InteropServices;  
  using System.Text;
  using System.Windows.Forms;
  using stdole;

  public class ImgConverter : AxHost
  {
    // Defined in https://github.com/microsoft/winfile/blob/460402b4d9719176ed12027c07135d614b2b70ef/src/winfile/inc/typedefs.h#L404C26-L481
    // Converted from C++
    [Flags]
    public enum AssocF
    {
      InitNoRemapClsid = 0x00000001,
      InitByExeName = 0x00000002,
      OpenByExeName = 0x00000002,
      InitDefaultToStar = 0x00000004,
      InitDefaultToFolder = 0x00000008,
      NoUserSettings = 0x00000010,
      NoTruncate = 0x00000020,
      Verify = 0x00000040,
      RemapRunDll = 0x00000080,
      NoFixUps = 0x00000100,
      IgnoreBaseClass = 0x00000200
    }

    // Defined in https://github.com/microsoft/winfile/blob/460402b4d9719176ed12027c07135d614b2b70ef/src/winfile/inc/typedefs.h#L484C1-L507
    // Converted from C++
    public enum AssocStr
    {
      Command = 0x00000001,
      /// <summary>
      /// Values after Command count up from 1, so Executable is 2.
      /// </summary>
      Executable,
      FriendlyDocName,
      FriendlyAppName,
      NoOpen,
      ShellNewValue,
      DdeCommand,
      DdeIfExec,
      DdeApplication,
      DdeTopic,
  }


    [DllImport("shlwapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern uint AssocQueryString(AssocF flags, AssocStr str, string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, [In][Out] ref uint pcchOut);

    /// <summary>
    /// Passes a null CLSID; the class is used only through its static members.
    /// </summary>
    private ImgConverter() : base(null)
    {
    }    

    public static IPictureDisp Convert(Image image)
    {
      return (IPictureDisp)GetIPictureDispFromPicture(image);
    }

    public static Image Convert(IPictureDisp image)
    {
      // Only bitmap pictures have an HBITMAP handle; icons, metafiles and empty pictures return
      // null.
      if (image.Type != (short)PICTYPE.PICTYPE_BITMAP)
      {
        return null;
      }

      return Image.FromHbitmap((IntPtr)image.Handle, (IntPtr)image.hPal);
    }

    /// <summary>
    /// Method returns an icon for the given file name, based on its extension.
    /// </summary>
    public static Image GetImageByExtension(string doctype)
    {
      try
      {
        uint pcchOut = 0;
        // The first call passes no buffer, so pcchOut receives the required length in characters,
        // which sizes the buffer for the second call.
        AssocQueryString(AssocF.Verify, AssocStr.Executable, doctype, null, null, ref pcchOut);

        StringBuilder pszOut = new StringBuilder((int)pcchOut);
        AssocQueryString(AssocF.Verify, AssocStr.Executable, doctype, null, pszOut, ref pcchOut);

        // The icon comes from the associated program's file, not from the document; any exception
        // here, such as having no usable path, ends in null.
        Icon icon = Icon.ExtractAssociatedIcon(pszOut.ToString());
        if (icon != null)
        {
          return icon.ToBitmap();
        }
      }
      catch
      {
        return null;
      }

      return null;
    }
  }
}

namespace Dorvalin.DocMan.GUI
{
    /// <summary>The OLE picture types (IPictureDisp.Type).</summary>
    internal enum PICTYPE : short
    {
        PICTYPE_UNINITIALIZED = -1,
        PICTYPE_NONE = 0,
        PICTYPE_BITMAP = 1,
        PICTYPE_METAFILE = 2,
        PICTYPE_ICON = 3,
        PICTYPE_ENHMETAFILE = 4
    }
}
