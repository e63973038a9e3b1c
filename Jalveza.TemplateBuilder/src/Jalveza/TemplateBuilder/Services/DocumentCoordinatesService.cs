using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using WelralinSwitchCulture = Welralin.Fnd.Base.WelralinSwitchCulture;
using PdfApplication = JaltaRix.ApplicationAPI.PdfApplication;
using Word = Microsoft.Office.Interop.Word;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Excel = Microsoft.Office.Interop.Excel;

namespace Jalveza.TemplateBuilder.Services
{
    /// <summary>
    /// Static helpers that report the cursor position and the active document window's bounds, all
    /// in points, and test whether the cursor lies over that window.
    /// </summary>
    public class DocumentCoordinatesService
    {
        /// <summary>
        /// Get the active document coordinates(Excel, Word, PowerPoint and Pdf)
        /// </summary>
        /// <param name="cursorX">cursor's x coordinates</param>
        /// <param name="cursorY">cursor's y coordinates</param>
        /// <param name="top">window's top coordinate</param>
        /// <param name="left">window's left coordinate</param>
        /// <param name="height">window's height value</param>
        /// <param name="width">window's width value</param>
        public static void GetDocumentAndCursorCoordinates(out double cursorX, out double cursorY, out double top, out double left,
            out double height, out double width)
        {
            float dpiX, dpiY = 0;
            // DPI is read from the host application's window handle; the Graphics object is
            // released as soon as both values are read.
            using (var graphicsObject = Graphics.FromHwnd(Globals.Instance.ApplicationApi.GetWindowHandle()))
            {
                dpiX = graphicsObject.DpiX;
                dpiY = graphicsObject.DpiY;
            }

            // Cursor.Position is in screen pixels, and 72/DPI turns it into points, the unit the
            // Office window properties use. For example, at 144 DPI pixel 288 becomes 144 points.
            cursorX = Cursor.Position.X * 72 / dpiX;
            cursorY = Cursor.Position.Y * 72 / dpiY;
            if (Globals.Instance.ApplicationApi is ExcelApi)
            {
                using (new WelralinSwitchCulture())
                {
                    var excelApplication = (Excel.Application)Globals.Instance.ApplicationApi.Application();
                    left = excelApplication.Left;
                    top = excelApplication.Top;
                    // Excel and Word take the width from UsableWidth but the height from the full
                    // Height, so the hit area is not the window's outer rectangle.
                    width = excelApplication.UsableWidth;
                    height = excelApplication.Height;
                }
            }
            else if (Globals.Instance.ApplicationApi is WordApi)
            {
                var wordApplication = (Word.Application)Globals.Instance.ApplicationApi.Application();
                left = wordApplication.ActiveWindow.Left;
                top = wordApplication.ActiveWindow.Top;
                width = wordApplication.ActiveWindow.UsableWidth;
                height = wordApplication.ActiveWindow.Height;
            }
            else if (Globals.Instance.ApplicationApi is PowerPointApi)
            {
                var powerPointApplication = (PowerPoint.Application)Globals.Instance.ApplicationApi.Application();
                left = powerPointApplication.ActiveWindow.Left;
                top = powerPointApplication.ActiveWindow.Top;
                width = powerPointApplication.ActiveWindow.Width;
                height = powerPointApplication.ActiveWindow.Height;
            }
            else
            {
                // Any other host, Pdf included, gets an all-zero rectangle. IsOnDocument ignores
                // it for Pdf, and for any other host no cursor can fall inside it.
                left = top = width = height = 0;
            }
        }

        /// <summary>
        /// Return true if x y coordinates are on the document
        /// </summary>
        /// <param name="cursorX">Cursor X coordinate</param>
        /// <param name="cursorY">Cursor Y coordinate</param>
        /// <param name="top">Document window's top coordinate</param>
        /// <param name="left">Document window's left coordinate</param>
        /// <param name="height">Document window's height value</param>
        /// <param name="width">Document window's width value</param>
        public static bool IsOnDocument(double cursorX, double cursorY, double top, double left, double height, double width)
        {
            bool isOnDocument;
            // Pdf uses the editor's own on-page flag, and every coordinate argument is ignored.
            if (Globals.Instance.ApplicationApi is PdfApi)
            {
                // For the Pdf editor it is important to return true if the mouse is on the active page
                var pdfApp = (PdfApplication)Globals.Instance.ApplicationApi.Application();
                isOnDocument = pdfApp.IsMouseOnPage;
            }
            else
            {
                // The bounds are exclusive, so a cursor exactly on an edge counts as outside. With
                // left 100 and width 500, x must lie strictly between 100 and 600.
                isOnDocument = cursorX > left && cursorX < (width + left) && cursorY < (height + top) && cursorY > top;
            }
            return isOnDocument;
        }
    }
}
