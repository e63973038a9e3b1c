/*
 * Connects the Excel adapter to the running Excel instance. It hooks the application events and
 * forwards property, characteristic and custom XML work to shared helpers such as HostHelper and
 * PowerPointApi. It also acts on the active workbook for PDF export and signature pictures. Nearly
 * every member reads _appExcel.ActiveWorkbook at call time, so results follow whichever workbook
 * the user has active rather than a stored document.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Welralin.Fnd.Base;

namespace JaltaRix.ApplicationAPI
{
    // The Excel adapter's host events, custom XML parts, characteristics, signatures and PDF export.
    public partial class ExcelApi
    {
        public void SubscribeApplicationEvents()
        {
            // Each call adds the handlers again, so calling this twice would make every event run
            // its handler twice.
            var events = (AppEvents_Event)_appExcel;
            events.WindowActivate += AppExcelWindowActivate;
            events.WorkbookDeactivate += AppExcelWorkbookDeactivate;
            events.WorkbookBeforeClose += AppExcelWorkbookBeforeClose;
            events.WorkbookBeforeSave += AppExcelWorkbookBeforeSave;
            events.SheetActivate += AppExcelSheetActivate;
            events.SheetDeactivate += AppExcelSheetDeactivate;
            events.SheetBeforeDoubleClick += AppExcel_SheetBeforeDoubleClick;
            events.SheetChange += AppEvents_SheetChange;
        }

        public void ActivateDocument(object document)
        {
            ((_Workbook)document).Activate();
        }

        /// <summary>Excel refuses to change Interactive while a cell is being edited.</summary>
        public bool IsInEditMode()
        {
            try
            {
                // Writing back the same value changes nothing, but the assignment throws while
                // Excel refuses the change. Any COMException from it is taken to mean edit mode.
                _appExcel.Interactive = _appExcel.Interactive;
                return false;
            }
            catch (COMException)
            {
                return true;
            }
        }

        /// <summary>As in a PDF: the workbook's own (not excluded) properties are dropped.</summary>
        public void RefreshDocXmlProperties() => DeleteDocumentProperties(false);

        public void DeleteCustomPropertiesByLuName(string connectedObjectName) =>
            PowerPointApi.DeleteCustomPropertiesByLuName(connectedObjectName, _appExcel.ActiveWorkbook.CustomDocumentProperties);

        public void ReplaceAllMappedPropertiesWithStub() =>
            PowerPointApi.ReplaceAllMappedPropertiesWithStub(_appExcel.ActiveWorkbook, _appExcel.ActiveWorkbook.CustomDocumentProperties, _aDoc, _infoCurrent);

        public DataTable GetTechnicalCharacteristics() => HostHelper.GetTechnicalCharacteristics(CurrentDocumentInfo());

        public void FillCharacteristics(DataTable characteristics)
        {
            object doc = CurrentDocument();
            if (doc == null || characteristics == null || characteristics.Rows.Count == 0) return;
            // Each name and value HostHelper yields is stored as a custom property on the current
            // document. The lambda captures doc so it can be passed by ref.
            HostHelper.EditCharacteristics(characteristics, (name, value) => _aDoc.SetCustomProperty(ref doc, name, value));
        }

        public string GetCustomXmlPartProperty(string name) => HostHelper.GetCustomXmlPartProperty(() => _appExcel.ActiveWorkbook.CustomDocumentProperties, name);

        public void SetCustomXmlPartProperty(string name, string id)
        {
            // SetCustomProperty takes the document by ref, so the workbook is held in an object
            // local.
            object doc = _appExcel.ActiveWorkbook;
            _aDoc.SetCustomProperty(ref doc, name, id);
        }

        public CustomXMLPart GetCustomXmlPart(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            // SelectByID looks the part up among the active workbook's parts only, so an id from
            // another workbook is not found there.
            return _appExcel.ActiveWorkbook.CustomXMLParts.SelectByID(id);
        }

        public void UpdateCustomXmlPart(string name, string xml) => HostHelper.UpdateCustomXmlPart(this, () => _appExcel.ActiveWorkbook.CustomXMLParts, name, xml);

        public void ShowWaitCursor() => System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
        public void ShowNormalCursor() => System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

        /// <summary>Exports the whole workbook (publishAll) or its active sheet next to the workbook as PDF.</summary>
        public bool SaveAsPdf(bool publishAll) => HostHelper.SaveAsPdf(() =>
        {
            Workbook wb = _appExcel.ActiveWorkbook;
            // The PDF goes to the path HostHelper derives from the workbook's folder and name. The
            // export runs inside HostHelper.SaveAsPdf, which produces the bool result.
            string path = HostHelper.PdfPathFor(wb.Path, wb.Name);
            if (publishAll)
                wb.ExportAsFixedFormat(XlFixedFormatType.xlTypePDF, path);
            else
                ((Worksheet)wb.ActiveSheet).ExportAsFixedFormat(XlFixedFormatType.xlTypePDF, path);
        });

        /// <summary>Replaces every shape named SIGNATURE with the picture, in the shape's bounds.</summary>
        public void InsertSignature(string filename)
        {
            foreach (Worksheet sheet in _appExcel.ActiveWorkbook.Worksheets)
            {
                // ToList snapshots the matching shapes first, because each one is deleted and a
                // new shape is added while the loop runs.
                foreach (Shape shape in sheet.Shapes.Cast<Shape>().Where(s => s.Name == "SIGNATURE").ToList())
                {
                    try
                    {
                        // The bounds are read before Delete, after which the shape can no longer
                        // be queried.
                        float left = shape.Left, top = shape.Top, width = shape.Width, height = shape.Height;
                        shape.Delete();
                        // The picture is embedded rather than linked and takes the old shape's
                        // position and size. Naming it SIGNATURE again lets a later call, such as
                        // ClearSignature, find and replace it.
                        sheet.Shapes.AddPicture(filename, MsoTriState.msoFalse, MsoTriState.msoTrue, left, top, width, height).Name = "SIGNATURE";
                    }
                    catch (Exception ex)
                    {
                        // A failure only skips that one shape; the other shapes and sheets are
                        // still processed.
                        WelralinDebug.Instance.WriteLine("Impossible to add signature image.\n " + ex.Message, WELRALINTraceStatus.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Clearing puts the blank picture from HostHelper in place of each signature shape.
        /// </summary>
        public void ClearSignature() => InsertSignature(HostHelper.BlankSignatureFile());
    }
}
