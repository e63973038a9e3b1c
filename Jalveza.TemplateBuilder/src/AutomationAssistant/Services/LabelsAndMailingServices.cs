/*
 * Keeps generated barcode images in Word content controls in step with mail merge. The constructor
 * hooks Word's record-merge and selection-change events, and Detach unhooks them. Both events lead
 * to Application_MailMergeBeforeRecordMerge, which takes each barcode control's tagged column from
 * the current DataTable row, encodes the value as a PNG and puts it in place of the control's
 * picture. currentRecordIndex is shared between calls: it is set from the active record on each
 * call and advanced by NEXT fields within one pass.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Linq;


using ZXing;
using ZXing.Common;
using ZXing.Rendering;

using IApplicationApi = JaltaRix.ApplicationAPI.IApplicationApi;

using Welralin.Fnd.Office;
using Welralin.Fnd.Library;
using Microsoft.Office.Interop.Word;

using Welralin.Fnd.Base;


namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services
{
  public class LabelsAndMailingServices
  {
    private DataTable _reportData;
    private readonly IApplicationApi _applicationObject = JaltaRix.Globals.Instance.ApplicationApi;
    /// <summary>
    /// Gets or sets the stored AutomationAssistantContext object.
    /// </summary>
    /// <value>
    /// The context.
    /// </value>
    private AutomationAssistantContext Context { get; set; }

    /// <summary>
    /// Gets or sets the stored Barcode Renderer.
    /// </summary>
    /// <value>
    /// The renderer.
    /// </value>
    private Type Renderer { get; set; }

    /// <summary>
    /// Zero-based row of _reportData for the next barcode. Each call's finally sets it to the
    /// 1-based active record, which is the zero-based index of the following record.
    /// </summary>
    private int currentRecordIndex;

    /// <summary>Follows Word's selection and mail merge for the document of the context, with the mailing query's rows.</summary>
    public LabelsAndMailingServices(AutomationAssistantContext context, DataTable reportData)
    {
      Context = context;
      _reportData = reportData;
      var events = (ApplicationEvents4_Event)_applicationObject.Application();
      events.WindowSelectionChange += Application_WindowSelectionChange;
      events.MailMergeBeforeRecordMerge += OnMailMergeBeforeRecordMerge;
    }

    /// <summary>
    /// Removes both handlers added by the constructor; until it is called, Word keeps raising the
    /// events into this instance.
    /// </summary>
    public void Detach()
    {
      var events = (ApplicationEvents4_Event)_applicationObject.Application();
      events.WindowSelectionChange -= Application_WindowSelectionChange;
      events.MailMergeBeforeRecordMerge -= OnMailMergeBeforeRecordMerge;
    }

    /// <summary>
    /// Adapts Word's event signature to the handler below, with isPreview left false.
    /// </summary>
    private void OnMailMergeBeforeRecordMerge(Document doc, ref bool cancel) => Application_MailMergeBeforeRecordMerge(doc, ref cancel);

    private void Application_WindowSelectionChange(Selection Sel)
    {
      try
      {
        _applicationObject.ScreenUpdating = false;
        WelralinDocument document = new WelralinDocument(_applicationObject.Application());
        object doc = this._applicationObject.CurrentDocument();
        // check if is a mailmerge
        string prop = document.ReadCustomDocumentProperty(doc, "WelralinIsMailMergeDoc");
        // Barcodes are redrawn on a selection change only in documents whose custom property marks
        // them for mail merge, and only while Word shows merged results rather than field codes.
        if (prop != null && WelralinString.StrToBoolT(prop) && ((Microsoft.Office.Interop.Word.Document)doc).MailMerge.ViewMailMergeFieldCodes == 0)
        {
          bool cancel = false;
          Application_MailMergeBeforeRecordMerge(doc as Microsoft.Office.Interop.Word.Document, ref cancel, true);
        }
      }
      catch
      {
        // ignored
      }
      finally
      {
        this._applicationObject.ScreenUpdating = true;
      }
    }

    private void Application_MailMergeBeforeRecordMerge(Microsoft.Office.Interop.Word.Document doc, ref bool Cancel, bool isPreview = false)
    {
      if (doc == null)
      {
        return;
      }

      if (_reportData == null)
      {
        return;
      }
      // ActiveRecord is 1-based, while _reportData rows are 0-based.
      int activeRecord = (int)doc.MailMerge.DataSource.ActiveRecord;

      try
      {
        if (Context.ImageControls != null)
        {
          WelralinDocument document = new WelralinDocument(_applicationObject.Application());
          object currentDocument = this._applicationObject.CurrentDocument();
          _applicationObject.ScreenUpdating = false;
          string barcodeFormat = document.GetCustomProperty(currentDocument, "WelralinBarcodeFormat");

          // Format, height and width come from custom document properties. An unknown format name
          // makes Enum.Parse throw, which lands in the catch below before any image is changed.
          Renderer = typeof(BitmapRenderer);
          BarcodeWriter writer = new BarcodeWriter()
          {
            Format = (ZXing.BarcodeFormat)Enum.Parse(typeof(ZXing.BarcodeFormat), barcodeFormat),
            Options = new EncodingOptions
            {
              Height = Convert.ToInt32(document.GetCustomProperty(currentDocument, "WelralinBarcodeHeight")),
              Width = Convert.ToInt32(document.GetCustomProperty(currentDocument, "WelralinBarcodeWidth")),
              PureBarcode = true,
            },
            Renderer = (IBarcodeRenderer<Bitmap>)Activator.CreateInstance(Renderer)
          };


          if (isPreview)
          {
            // In preview, record 3 shown maps to row 2. During a real merge the index carries over
            // from the previous call's finally instead.
            currentRecordIndex = activeRecord - 1;
          }

          ContentControl previousContentControl = null;

          foreach (ContentControl cc in doc.ContentControls)
          {
            // Barcode controls have a title starting with "Barcode" and a column name wrapped in «
            // » as their tag: «Sku» reads column Sku.
            if (cc.Title != null && cc.Tag != null && cc.Title.StartsWith("Barcode") && cc.Tag.StartsWith("«") && cc.Tag.EndsWith("»"))
            {
              string tag = cc.Tag.Substring(1, cc.Tag.Length - 2);

              // A tag that names no column ends the whole pass, leaving the remaining controls
              // untouched.
              if (!_reportData.Columns.Contains(tag))
              {
                return;
              }

              // The size of the control's current picture is reused for the new one; a control
              // with no picture throws here, and the error is logged.
              float width = cc.Range.InlineShapes[1].Width;
              float height = cc.Range.InlineShapes[1].Height;

              // remove the image in the control before set a new image
              foreach (InlineShape ils in cc.Range.InlineShapes)
              {
                ils.Delete();
              }

              // move to the next record when a NEXT field lies between the previous and the current content control
              if (previousContentControl != null)
              {
                // Each NEXT field between the previous filled control and this one moves to the
                // next row, so controls after it show the next record.
                if (doc.Range(previousContentControl.Range.End, cc.Range.Start).Fields.Cast<Microsoft.Office.Interop.Word.Field>().Any(f => f.Code.Text == " NEXT "))
                {
                  currentRecordIndex++;
                }
              }

              if (currentRecordIndex < _reportData.Rows.Count)
              {
                string tagValue = _reportData.Rows[currentRecordIndex][tag].ToString();

                string fileName = string.Empty;

                if (!string.IsNullOrEmpty(tagValue))
                {
                  // GetTempFileName creates an empty file; it is deleted and its name is reused
                  // with a .png extension for the barcode image.
                  fileName = Path.GetTempFileName();
                  File.Delete(fileName);
                  fileName = Path.ChangeExtension(fileName, "png");

                  try
                  {
                    var bitmap = writer.Write(tagValue);
                    bitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
                  }
                  catch (Exception exception)
                  {
                    WelralinDebug.Instance.WriteLine(exception.Message, WELRALINTraceStatus.Bug);

                    // An encoding failure falls back to the default picture, the same as an empty
                    // value.
                    fileName = BarCodeServices.GetDefaultPicturePath();
                  }
                }
                else
                {
                  fileName = BarCodeServices.GetDefaultPicturePath();
                }


                // add the images in the content controls

                InlineShape shape = cc.Range.InlineShapes.AddPicture(fileName);
                // Gives the new image the size of the picture it replaces.
                shape.Width = width;
                shape.Height = height;

                File.Delete(fileName);

                previousContentControl = cc;
              }
              else // EMPTY THE CONTENT CONTROLS
              {
                // Controls beyond the last data row are deleted together with their contents.
                cc.Delete(true);
              }
            }
          }
        }
      }
      catch (Exception exception)
      {
        WelralinDebug.Instance.WriteLine(exception.Message, WELRALINTraceStatus.Bug);
      }
      finally
      {
        // Runs on every path, including the early return, so the next merge call starts from row
        // activeRecord.
        currentRecordIndex = activeRecord;
        _applicationObject.ScreenUpdating = true;
      }
    }
  }
}
