/*
 * Converts a System.Drawing icon into a WPF ImageSource by way of a GDI bitmap handle, then frees
 * that handle through the gdi32 DeleteObject import.
 */
using System;
using System.Windows.Media;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Windows;

namespace Jalveza.TemplateBuilder
{
    internal static class IconUtilities
    {
        [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "DeleteObject", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);
        public static System.Windows.Media.ImageSource ToImageSource(this System.Drawing.Icon icon)
        {
            // GetHbitmap allocates a GDI object that the caller owns, so it has to reach
            // DeleteObject below or it leaks.
            IntPtr sourceHandle = icon.ToBitmap().GetHbitmap();
            var imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                sourceHandle,
                IntPtr.Zero,
                System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            bool deleted = DeleteObject(sourceHandle);
            // A failed delete is raised as a Win32Exception that carries the last error, which
            // SetLastError on the import keeps.
            if (!deleted) { throw new System.ComponentModel.Win32Exception(); }
            return imageSource;
        }
    }
}
