/*
 * Inserts an image file into the current PowerPoint slide at the mouse cursor and tags the new
 * picture with identifiers taken from a connected object. AddMediaItem exits early when the
 * current document info is marked read-only. Otherwise it switches to the slide pane, converts the
 * cursor's screen pixels into slide points, and removes empty object placeholders on the selected
 * slide before adding the picture. Failures are logged, not thrown. The GetDocumentInfo overloads
 * set the shared _silent field before delegating to the overload that takes the active
 * presentation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Welralin.Fnd.Office;
using P = DocumentFormat.OpenXml.Presentation;
using A = DocumentFormat.OpenXml.Drawing;
using Microsoft.Office.Interop.PowerPoint;

namespace JaltaRix.ApplicationAPI
{
    public partial class PowerPointApi : WelralinBaseApi, IApplicationApi
    {
        public void AddMediaItem(string picPath, ConnectedObject conObj)
        {
            //Check if the document is open in readonly mode
            if (_infoCurrent.IsReadOnly)
            {
                return;
            }
            var doc = (Microsoft.Office.Interop.PowerPoint.Presentation)CurrentDocument();
            
            float pointsToScreenFactorX;
            float pointsToScreenFactorY;
            float zoomFactor;
            float Left;
            float Top;
            float SlideOffsetX;
            float SlideOffsetY;
            float SlideRightMargin;


            // The zoom and PointsToScreenPixels calls below assume a slide view, so a slide pane
            // is activated first; if none exists, the active pane is left as it is.
            if (_appPowerPoint.ActiveWindow.ActivePane.ViewType != PpViewType.ppViewSlide)
            {
                foreach (Pane pane in _appPowerPoint.ActiveWindow.Panes)
                {
                    if (pane.ViewType == PpViewType.ppViewSlide)
                    {
                        pane.Activate();
                        break;
                    }
                }
            }


            using (Graphics grfx = Graphics.FromHwnd(this.GetWindowHandle()))
            {
                // A point is 1/72 inch, so 72 divided by DPI gives points per pixel; at 96 DPI
                // that is 0.75.
                pointsToScreenFactorX = 72.0F / grfx.DpiX;
                pointsToScreenFactorY = 72.0F / grfx.DpiY;
            }
            zoomFactor = _appPowerPoint.ActiveWindow.View.Zoom / 100f;

            // Dividing by zoom maps screen size back to slide size; cursor X of 800 px at 96 DPI
            // and 50% zoom gives 800 * 0.75 / 0.5 = 1200 before the origin is subtracted.
            Left = Cursor.Position.X * pointsToScreenFactorX / zoomFactor;
            Top = Cursor.Position.Y * pointsToScreenFactorY / zoomFactor;
            // The screen pixel of slide point 0 is converted the same way, so subtracting it
            // leaves the cursor's offset from the slide's top-left corner.
            SlideOffsetX = _appPowerPoint.ActiveWindow.PointsToScreenPixelsX(0) * pointsToScreenFactorX / zoomFactor;
            SlideOffsetY = _appPowerPoint.ActiveWindow.PointsToScreenPixelsY(0) * pointsToScreenFactorY / zoomFactor;

            Left -= SlideOffsetX;
            Top -= SlideOffsetY;
            SlideRightMargin = _appPowerPoint.ActivePresentation.PageSetup.SlideWidth - Left;

            try
            {
                using (Image image = Image.FromFile(picPath))
                using (Bitmap bitmap = (Bitmap)image)
                using (Bitmap scratch = new Bitmap(bitmap.Width, bitmap.Height))
                using (Graphics imgGraphics = Graphics.FromImage(scratch))
                {
                    foreach (Shape shape in _appPowerPoint.ActiveWindow.Selection.SlideRange.Shapes)
                    {
                        // Only object placeholders whose text is empty are deleted, so
                        // placeholders holding content stay.
                        if (shape.Type == Microsoft.Office.Core.MsoShapeType.msoPlaceholder &&
                            shape.PlaceholderFormat.Type == PpPlaceholderType.ppPlaceholderObject &&
                            shape.TextFrame.TextRange.Length == 0)
                        {
                            shape.Delete();
                        }
                    }
                    // The picture is embedded rather than linked, its top-left corner sits at the
                    // cursor, and its size is the pixel size in points at screen DPI, not scaled
                    // by zoom.
                    Microsoft.Office.Interop.PowerPoint.Shape pic = _appPowerPoint.ActiveWindow.Selection.SlideRange.Shapes.
                       AddPicture(picPath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, Left,
                        Top, image.Width * pointsToScreenFactorX,
                        image.Height * pointsToScreenFactorY);
                    string pictureName;
                    {
                        // The ";ADDOMEDIA" suffix after Lu_Name goes into both Name and
                        // AlternativeText, while Title shows the display text.
                        pictureName = string.Format("{0}{1}", conObj.Lu_Name, ";ADDOMEDIA");
                        pic.Name = pictureName;
                        pic.Title = conObj.DisplayText;
                        pic.AlternativeText = pictureName;
                    }
                }
            }
            catch (Exception ex)
            {

                // Any failure from loading the file or adding the shape is logged as adverse, and
                // the caller gets no error.
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Impossible to add image to content control.\n " + ex.Message,
                                                           WELRALINTraceStatus.Adverse);
            }

        }

        public bool GetDocumentInfo(bool silent)
        {
            // The flag is stored in shared state before delegating, so the presentation overload
            // sees it.
            _silent = silent;
            return this.GetDocumentInfo(_appPowerPoint.ActivePresentation);
        }

        public bool GetDocumentInfo()
        {
            // Resetting to false keeps a flag left by an earlier silent call from carrying over.
            _silent = false;
            return this.GetDocumentInfo(_appPowerPoint.ActivePresentation);
        }
    }
}
