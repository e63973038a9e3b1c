/*
 * Converts a GDI+ Icon into a WPF ImageSource through a GDI bitmap handle, then releases that
 * handle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dorvalin.DocMan.GUI
{
  internal static class IconUtilities
  {
    [DllImport("gdi32.dll", SetLastError = true)]
    private static extern bool DeleteObject(System.IntPtr hObject);

    public static ImageSource ToImageSource(this Icon icon)
    {
      IntPtr hBitmap = icon.ToBitmap().GetHbitmap();

      ImageSource returnSource = Imaging.CreateBitmapSourceFromHBitmap(
          hBitmap,
          IntPtr.Zero,
          Int32Rect.Empty,
          BitmapSizeOptions.FromEmptyOptions());

      // GetHbitmap creates a GDI object that the caller must free; a failed release throws with
      // the last Win32 error.
      if (!DeleteObject(hBitmap))
      {
        throw new Win32Exception();
      }

      return returnSource;
    }
  }
}
