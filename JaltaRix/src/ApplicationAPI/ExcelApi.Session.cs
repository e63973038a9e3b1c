using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace JaltaRix.ApplicationAPI
{
    // The Excel adapter's Get Info hooks and the registration of the workbook it works on.
    public partial class ExcelApi
    {
        public event Action PreGetDocumentInfo;
        public event Action PostGetDocumentInfo;

        private void OnPreGetDocumentInfo()
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null call.
            Action handler = PreGetDocumentInfo;
            if (handler != null) handler();
        }

        private void OnPostGetDocumentInfo()
        {
            Action handler = PostGetDocumentInfo;
            if (handler != null) handler();
        }

        /// <summary>
        /// Makes the workbook (the active one by default) the current document: a workbook with a known Welralin_DocID
        /// gets its tracked info back, any other one is registered with a new ID. True when the current document changed.
        /// </summary>
        private bool SetDocumentInfo(Workbook workbook = null)
        {
            Workbook wb = workbook ?? _appExcel?.ActiveWorkbook;
            if (wb == null) return false;
            object doc = wb;
            string id = _aDoc.ReadCustomDocumentProperty(wb, "Welralin_DocID");
            if (!string.IsNullOrEmpty(id) && _infoCurrent != null && _infoCurrent.Guid == id)
                return false;
            DocumentInfo known = string.IsNullOrEmpty(id) ? null : Globals.Instance.DocumentInfoList.FirstOrDefault(i => i.Guid == id);
            if (known == null)
            {
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString();
                    _aDoc.AddCustomProperty(ref doc, "Welralin_DocID", id);
                }
                known = new DocumentInfo(id, wb.FullName) { OriginalPath = wb.Path, DocumentObject = wb };
                known.PropertiesList = new Welralin.Fnd.Base.WelralinDocumentProperties(_appExcel, wb);
                known.SetProperties();
                Globals.Instance.DocumentInfoList.Add(known);
            }
            _infoCurrent = known;
            OriginalFileName = known.OriginalFileName;
            Globals.AGlobal._docProp = known.PropertiesList;
            return true;
        }
    }
}
