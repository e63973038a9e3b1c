/*
 * Produces barcode images with ZXing and places them into the active Office document. EncodeString
 * renders a value to a GDI+ bitmap, and EncodeToBitmapSource turns that bitmap into a WPF image.
 * The GetBarcodeImagePath overloads write a bitmap to a temporary JPEG file. AddBarCodeImage takes
 * an image file path and inserts the picture into Excel, PowerPoint or Word, chosen by the host
 * application type, then writes the barcode width, height and format as custom document
 * properties. All members are static and share one application API object taken from Globals when
 * the type is initialized.
 */
using System;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using ZXing;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using WelralinFndWPF.Controls.Dialogs;
using Welralin.Fnd.Base;
using Welralin.Fnd.Office;
using JaltaRix.ApplicationAPI;
using JaltaRix;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services
{
    public class BarCodeServices
    {
        /// <summary>
        /// Frees the GDI bitmap handle that Bitmap.GetHbitmap hands to the caller, which .NET does
        /// not release on its own.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// The reference is captured once at type initialization, but the active application and
        /// document are still queried from it on each call.
        /// </summary>
        private static readonly IApplicationApi _applicationObject = Globals.Instance.ApplicationApi;

        public BarCodeServices()
        { }

        public static byte[] GetBarcodeBytesFrom()
        {
            return null;
        }

        public static Bitmap EncodeString(string valueToEncode, int width, int height, BarcodeFormat format)
        {
            // The renderer is built from its type at runtime and cast to the Bitmap renderer
            // interface, so writer.Write returns a System.Drawing.Bitmap.
            var renderer = typeof(ZXing.Rendering.BitmapRenderer);
            try
            {
                // PureBarcode leaves the human-readable text out of the image, and Width and
                // Height set the output size in pixels.
                var writer = new BarcodeWriter
                {
                    Format = format,
                    Options = new ZXing.Common.EncodingOptions
                    {
                        Height = height,
                        Width = width,
                        PureBarcode = true
                    },
                    Renderer = (ZXing.Rendering.IBarcodeRenderer<Bitmap>)Activator.CreateInstance(renderer)
                };
                // Null or empty input skips encoding and returns null. Content that the format
                // cannot encode makes Write throw, and that error is logged below before null is
                // returned.
                if (!string.IsNullOrEmpty(valueToEncode))
                {
                    return writer.Write(valueToEncode);
                }
            }
            catch (System.Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
            }
            return null;
        }

        public static BitmapSource EncodeToBitmapSource(string valueToEncode, int width, int height, BarcodeFormat format)
        {
            // A null bitmap, from empty input or a failed encoding, passes straight through as a
            // null result.
            Bitmap bmp = EncodeString(valueToEncode, width, height, format);

            if (bmp != null)
            {
                // GetHbitmap creates a new GDI handle, and the finally block deletes it even when
                // the conversion throws.
                IntPtr ptr = bmp.GetHbitmap();
                try
                {
                    return Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, Int32Rect.Empty,
                                                                 BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(ptr);
                }
            }

            return null;
        }

        // Returns the path of the generated BarCode
        public static string GetBarcodeImagePath(string propertyValue, BarcodeWriter writer)
        {
            // GetTempFileName creates an empty .tmp file to get a unique name. That file is
            // deleted and only the name is kept, with a .jpg extension, so tmpA1B2.tmp becomes
            // tmpA1B2.jpg.
            var imagePath = Path.GetTempFileName();
            File.Delete(imagePath);
            imagePath = Path.ChangeExtension(imagePath, "jpg");
            // The value is rendered with the caller's writer settings and saved as JPEG. The
            // caller owns the file and must remove it.
            writer.Write(propertyValue).Save(imagePath, ImageFormat.Jpeg);
            return imagePath;
        }

        /// <summary>
        /// The image must be a Bitmap, or the cast throws InvalidCastException. Nothing is caught
        /// here.
        /// </summary>
        public static string GetBarcodeImagePath(Image image)
        {
            var imagePath = Path.GetTempFileName();
            File.Delete(imagePath);
            imagePath = Path.ChangeExtension(imagePath, "jpg");
            ((Bitmap)image).Save(imagePath, ImageFormat.Jpeg);
            return imagePath;
        }

        public static string GetDefaultPicturePath()
        {
            // The placeholder has a fixed name in the temp folder, so it is created on the first
            // call and reused until the file is deleted.
            var randomImage = Path.GetTempPath() + "addobackgound.jpg";
            if (!File.Exists(randomImage))
            {
                // Generate a plain light gray placeholder image
                var size = new System.Drawing.Size(20, 20);
                using (var bitmap = new Bitmap(size.Width, size.Height))
                {
                    Graphics.FromImage(bitmap).Clear(System.Drawing.Color.LightGray);
                    bitmap.Save(randomImage);
                }
            }
            return randomImage;
        }

        public static void AddBarCodeImage(string filePath, string propertyName, int barcodeHeight, int barcodeWidth, object encodeType)
        {

            // A missing path, property name or format ends the call silently, with nothing
            // inserted.
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(propertyName) || encodeType == null)
                return;

            try
            {
                // Coordinates are read for every host, but only PowerPoint places the picture with
                // documentX and documentY, and only Word uses the full set to check that the
                // cursor is over the document.
                Jalveza.TemplateBuilder.Services.DocumentCoordinatesService.GetDocumentAndCursorCoordinates(out var documentX, out var documentY, out var cursorx, out var cursory, out var documentWidth, out var documentHeight);
                if (_applicationObject.ApplicationType == ADDOMSOType.Excel)
                {

                    if (_applicationObject.Application() is Microsoft.Office.Interop.Excel.Application application)
                    {
                        var xlWorkSheet = (Worksheet)((_Workbook)_applicationObject.CurrentDocument()).ActiveSheet;
                        // The picture is anchored at the active cell's top-left corner, and
                        // Convert.ToInt32 rounds the point values, so 14.25 becomes 14.
                        var topCoordinate = Convert.ToInt32(application.ActiveCell.Top);
                        var leftCoordinate = Convert.ToInt32(application.ActiveCell.Left);
                        // LinkToFile is false and SaveWithDocument is true, so the sheet keeps its
                        // own copy of the image. The shape is titled BarCode.
                        xlWorkSheet.Shapes.AddPicture(filePath, MsoTriState.msoFalse, MsoTriState.msoTrue, leftCoordinate, topCoordinate, barcodeWidth, barcodeHeight).Title = "BarCode";

                        var d = new WelralinDocument(_applicationObject.Application());
                        var doc = _applicationObject.CurrentDocument();
                        d.SetCustomProperty(ref doc, "WelralinBarcodeWidth", barcodeWidth.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        d.SetCustomProperty(ref doc, "WelralinBarcodeHeight", barcodeHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        d.SetCustomProperty(ref doc, "WelralinBarcodeFormat", encodeType);
                    }
                }
                else if (_applicationObject.ApplicationType == ADDOMSOType.PowerPoint)
                {

                    if (_applicationObject.Application() is Microsoft.Office.Interop.PowerPoint.Application application)
                    {
                        // Convert.ToInt16 throws OverflowException for coordinates outside the
                        // Int16 range, and the outer catch only logs it.
                        application.ActiveWindow.Selection.SlideRange.Shapes.AddPicture(filePath, MsoTriState.msoFalse, MsoTriState.msoTrue, Convert.ToInt16(documentX), Convert.ToInt16(documentY), barcodeWidth, barcodeHeight).Title = "BarCode";

                        var d = new WelralinDocument(_applicationObject.Application());
                        var doc = _applicationObject.CurrentDocument();
                        d.SetCustomProperty(ref doc, "WelralinBarcodeWidth", barcodeWidth.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        d.SetCustomProperty(ref doc, "WelralinBarcodeHeight", barcodeHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        d.SetCustomProperty(ref doc, "WelralinBarcodeFormat", encodeType);
                    }
                }
                else
                {
                    //Microsoft.Office.Interop.Word
                    if (!(_applicationObject.Application() is Microsoft.Office.Interop.Word.Application application))
                        return;

                    const WdContentControlType contentControlType = WdContentControlType.wdContentControlPicture;
                    // Only the Word branch casts encodeType, so here it must be a boxed
                    // BarcodeFormat, or the cast throws and is logged. Its name, such as QR_CODE,
                    // goes into the content control title.
                    var format = (BarcodeFormat)encodeType;
                    var barcodeType = format.ToString();


                    // Insertion stops without any message when the cursor is outside the document
                    // area, the document is read-only, or the current document is not a Word
                    // document.
                    if (!Jalveza.TemplateBuilder.Services.DocumentCoordinatesService.IsOnDocument(documentX, documentY, cursorx, cursory, documentWidth, documentHeight))
                        return;
                    if (_applicationObject.CurrentDocumentInfo().IsReadOnly)
                        return;
                    if (!(_applicationObject.CurrentDocument() is Microsoft.Office.Interop.Word.Document document))
                        return;

                    var rCurr = application.Selection.Range;
                    // Bounds are inclusive, so a control that merely touches the selection also
                    // blocks insertion: a control ending at position 10 conflicts with a selection
                    // starting at 10.
                    if (document.ContentControls.Cast<ContentControl>().Any(cc => cc.Range.Start <= rCurr.End && cc.Range.End >= rCurr.Start))
                    {
                        OfficeDialog.ShowMessage(Properties.Resources.msgMapPictureWarning);
                        return;
                    }

                    object rangeObject = rCurr;
                    var oCC = rCurr.ContentControls.Add(contentControlType, ref rangeObject);
                    oCC.Range.InlineShapes.AddPicture(filePath);
                    oCC.Tag = propertyName;
                    // Format QR_CODE and property InvoiceNo give the title
                    // Barcode;QR_CODE;InvoiceNo, while Tag holds the property name alone.
                    var cctitle = $"Barcode;{barcodeType};{propertyName}";
                    oCC.Title = cctitle;
                    // Word collections are 1-based, and index 1 is taken as the picture just
                    // added, which is then resized to the requested size.
                    var ics = oCC.Range.InlineShapes[1];
                    ics.Width = barcodeWidth;
                    ics.Height = barcodeHeight;



                    var d = new WelralinDocument(_applicationObject.Application());
                    var doc = _applicationObject.CurrentDocument();
                    // These writes come after insertion, so if one fails the picture stays in the
                    // document without the properties.
                    d.SetCustomProperty(ref doc, "WelralinBarcodeWidth", barcodeWidth.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    d.SetCustomProperty(ref doc, "WelralinBarcodeHeight", barcodeHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    d.SetCustomProperty(ref doc, "WelralinBarcodeFormat", encodeType);
                }
            }
            catch (Exception ex)
            {
                // Failures in every branch are only logged by message, so the caller cannot tell
                // whether anything was inserted.
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }
    }
}
