/*
 * Wires Word's application and document events to the adapter and keeps the shared
 * current-document state (_documentsCount, _infoCurrent, Globals.AGlobal._docProp) in step as
 * documents open, close and switch. A document seen for the first time is registered by
 * SetDocumentInfo, whose background read of its state ends in DocumentState_RunWorkerCompleted;
 * that handler refreshes the panes and, for SPP documents, starts a second worker that waits for a
 * check-in change. The remaining members clear or delete custom properties, store custom XML
 * parts, edit characteristics, export PDF and place signature pictures. HostHelper holds the
 * host-neutral parts, which reach the document only through callbacks or IApplicationApi.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using JaltaRix.GUI;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Welralin.Fnd.Base;

namespace JaltaRix.ApplicationAPI
{
    // The Word adapter's host events, custom XML parts, characteristics, signatures and PDF export.
    public partial class WordApi
    {
        public void SubscribeApplicationEvents()
        {
            // Word raises these application events only through the ApplicationEvents4_Event
            // interface of the COM object, hence the cast.
            var events = (ApplicationEvents4_Event)_appWord;
            events.DocumentChange += AppWordDocumentChange;
            events.DocumentBeforeSave += AppWordDocumentBeforeSave;
            events.WindowBeforeDoubleClick += AppWordWindowBeforeDoubleClick;
            events.WindowSelectionChange += AppWordWindowSelectionChange;
        }

        /// <summary>The active document changed: a lower count means one closed; a known document becomes current again, a new one is registered.</summary>
        private void AppWordDocumentChange()
        {
            // While events are off even the count is left alone, so a close during that time is
            // reported later: 3 open, one closed while disabled, then the next change sees 2
            // against 3 and calls InvokeOnDocumentClose.
            if (!EnableEvents) return;
            int previous = _documentsCount;
            _documentsCount = _appWord.Documents.Count;
            // A close is reported before the new active document is handled; a close and an open
            // between two events leave the count equal, so no close is reported.
            if (_documentsCount < previous)
                InvokeOnDocumentClose();
            // With no document open, Word's ActiveDocument would throw, so the method stops here.
            if (_documentsCount < 1) return;

            Document doc = _appWord.ActiveDocument;
            string id = _aDoc.GetCustomProperty(doc, "Welralin_DocID");
            // An empty ID matches no entry, so a document without Welralin_DocID always goes on to
            // registration.
            DocumentInfo known = Globals.Instance.DocumentInfoList.FirstOrDefault(i => !string.IsNullOrEmpty(id) && i.Guid == id);
            if (known != null)
            {
                _infoCurrent = known;
                // Panes read the global property set, so it is switched to the tracked document's
                // list along with _infoCurrent.
                Globals.AGlobal._docProp = known.PropertiesList;
                InvokeOnWindowActivate(false);
                return;
            }
            // _openedDocuments keeps the content-control handlers from being attached twice to the
            // same document.
            if (!_openedDocuments.Contains(doc))
            {
                var docEvents = (DocumentEvents2_Event)doc;
                docEvents.ContentControlOnEnter += Document_ContentControlOnEnter;
                docEvents.ContentControlOnExit += Document_ContentControlOnExit;
                docEvents.ContentControlBeforeDelete += Document_ContentControlBeforeDelete;
                _openedDocuments.Add(doc);
            }
            SetDocumentInfo(doc);
        }

        /// <summary>The document's ERP state has been read: a document made from the pending template gets its info, the panes are told, and an SPP document is watched until it can be checked in.</summary>
        private void DocumentState_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // DocumentState_DoWork leaves the result null when every attempt failed, and then
            // nothing is refreshed.
            if (!(e.Result is Document doc)) return;
            UpdateDocumentState();
            if (_templateInfo != null && string.Equals(_templateInfo.LocalFileName, doc.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                // Cleared before GetDocumentInfo, so only the first document whose name matches
                // the template's local file, ignoring case, is treated as made from it.
                _templateInfo = null;
                GetDocumentInfo(doc, true);
            }
            InvokeOnWindowActivate(false);
            if ((Globals.GetDocumentType() & DocType.Spp) == DocType.Spp)
            {
                var worker = new BackgroundWorker();
                worker.DoWork += CheckSppState_DoWork;
                // The worker disposes itself once done; the refresh also runs when
                // CheckSppState_DoWork ends with a null result.
                worker.RunWorkerCompleted += (s, a) => { UpdateDocumentState(); InvokeOnWindowActivate(true); worker.Dispose(); };
                worker.RunWorkerAsync(doc);
            }
        }

        public void ClearDocumentInfo()
        {
            object doc = CurrentDocument();
            if (doc == null) return;
            string exclude = Globals.PropertiesExcludeList;
            // The exclude list is one string searched with IndexOf, so a name that is any
            // substring of it is kept; _XML_GUID properties keep their values so stored XML parts
            // stay findable. Values are emptied, not deleted.
            foreach (DocumentProperty property in (DocumentProperties)((Document)doc).CustomDocumentProperties)
                if (exclude.IndexOf(property.Name, StringComparison.InvariantCultureIgnoreCase) < 0 && !property.Name.Contains("_XML_GUID"))
                    _aDoc.SetCustomProperty(ref doc, property.Name, string.Empty);
            SetDocumentUpdated("0");
            _aDoc.UpdateDocFieldCodes(doc);
            _infoCurrent?.CustomPropertiesList?.Clear();
        }

        public void DeleteDocumentProperties(bool all)
        {
            object doc = CurrentDocument();
            if (doc == null) return;
            if (all)
            {
                // The collection is copied first because deleting changes the live COM collection
                // being enumerated.
                foreach (DocumentProperty property in ((DocumentProperties)((Document)doc).CustomDocumentProperties).Cast<DocumentProperty>().ToList())
                    property.Delete();
            }
            else
                DeleteCustomPropertiesAll(ref doc);
            _infoCurrent?.ConnectedObjectsList.Clear();
            _aDoc.UpdateDocFieldCodes(doc);
        }

        /// <summary>As in a PDF: the document's own (not excluded) properties are dropped.</summary>
        public void RefreshDocXmlProperties() => DeleteDocumentProperties(false);

        public void DeleteCustomPropertiesByLuName(string connectedObjectName) =>
            PowerPointApi.DeleteCustomPropertiesByLuName(connectedObjectName, _appWord.ActiveDocument.CustomDocumentProperties);

        public void ReplaceAllMappedPropertiesWithStub()
        {
            object doc = _appWord.ActiveDocument;
            PowerPointApi.ReplaceAllMappedPropertiesWithStub(doc, _appWord.ActiveDocument.CustomDocumentProperties, _aDoc, _infoCurrent);
            _aDoc.UpdateDocFieldCodes(doc);
        }

        public DataTable GetTechnicalCharacteristics() => HostHelper.GetTechnicalCharacteristics(CurrentDocumentInfo());

        public void FillCharacteristics(DataTable characteristics)
        {
            object doc = CurrentDocument();
            // EditCharacteristics reads Rows[0], so an empty table must stop here.
            if (doc == null || characteristics == null || characteristics.Rows.Count == 0) return;
            // Field codes are refreshed only when the dialog was confirmed.
            if (HostHelper.EditCharacteristics(characteristics, (name, value) => _aDoc.SetCustomProperty(ref doc, name, value)))
                _aDoc.UpdateDocFieldCodes(doc);
        }

        public string GetCustomXmlPartProperty(string name) => HostHelper.GetCustomXmlPartProperty(() => _appWord.ActiveDocument.CustomDocumentProperties, name);

        public void SetCustomXmlPartProperty(string name, string id)
        {
            object doc = _appWord.ActiveDocument;
            _aDoc.SetCustomProperty(ref doc, name, id);
        }

        public CustomXMLPart GetCustomXmlPart(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            // An empty ID gives null without asking Word.
            return _appWord.ActiveDocument.CustomXMLParts.SelectByID(id);
        }

        public void UpdateCustomXmlPart(string name, string xml) => HostHelper.UpdateCustomXmlPart(this, () => _appWord.ActiveDocument.CustomXMLParts, name, xml);

        public void ShowWaitCursor() => System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
        public void ShowNormalCursor() => System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

        /// <summary>Exports the active document next to itself as PDF (for print when publishAll, else for screen).</summary>
        public bool SaveAsPdf(bool publishAll) => HostHelper.SaveAsPdf(() =>
        {
            Document doc = _appWord.ActiveDocument;
            string path = HostHelper.PdfPathFor(doc.Path, doc.Name);
            // The false argument keeps the PDF from being opened after export.
            doc.ExportAsFixedFormat(path, WdExportFormat.wdExportFormatPDF, false,
                publishAll ? WdExportOptimizeFor.wdExportOptimizeForPrint : WdExportOptimizeFor.wdExportOptimizeForOnScreen);
        });

        /// <summary>Puts the picture into every content control tagged SIGNATURE.</summary>
        public void InsertSignature(string filename)
        {
            // The tag comparison is exact and case-sensitive.
            foreach (ContentControl control in _appWord.ActiveDocument.ContentControls.Cast<ContentControl>().Where(c => c.Tag == "SIGNATURE"))
            {
                try
                {
                    // Earlier pictures are removed first so each control ends up holding one
                    // signature; the list is copied before deleting.
                    foreach (InlineShape shape in control.Range.InlineShapes.Cast<InlineShape>().ToList())
                        shape.Delete();
                    // The picture is embedded in the document rather than linked to the file.
                    control.Range.InlineShapes.AddPicture(filename, false, true);
                }
                catch (Exception ex)
                {
                    // A failure in one control is logged and the loop goes on with the next.
                    WelralinDebug.Instance.WriteLine("Impossible to add signature image to content control.\n " + ex.Message, WELRALINTraceStatus.Warning);
                }
            }
        }

        /// <summary>
        /// The blank image is written again on every call and put in place of the signature.
        /// </summary>
        public void ClearSignature() => InsertSignature(HostHelper.BlankSignatureFile());
    }

    /// <summary>What the Word and Excel adapters share for the jobs the PowerPoint adapter does on its own.</summary>
    internal static class HostHelper
    {
        public static DataTable GetTechnicalCharacteristics(DocumentInfo info)
        {
            // Null info or info without a class gives null; the class used in the query is read
            // from the global properties, not from info.
            if (info?.DocClass == null) return null;
            string docClass = Convert.ToString(Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass"));
            string formatSize = Convert.ToString(Globals.AGlobal._docProp.PropertyCollection.Value("DOC_FORMAT_SIZE"));
            return new DataAccess().GetTechnicalCharacteristics(docClass, formatSize);
        }

        public static string GetCustomXmlPartProperty(Func<dynamic> customDocumentProperties, string name)
        {
            try
            {
                // The first property whose name matches exactly, case included, is used.
                var property = ((DocumentProperties)customDocumentProperties()).Cast<DocumentProperty>().FirstOrDefault(p => p.Name == name);
                return property?.Value?.ToString() ?? string.Empty;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("GetCustomXmlPartProperty exception: " + ex.Message, WELRALINTraceStatus.Warning);
                return string.Empty;
            }
        }

        /// <summary>Replaces the part stored under name with a new part holding xml; the old part is deleted only after the add.</summary>
        public static void UpdateCustomXmlPart(IApplicationApi api, Func<CustomXMLParts> parts, string name, string xml)
        {
            // The old part is found through the ID stored in the property named name; an empty or
            // unknown ID gives no old part.
            CustomXMLPart old = api.GetCustomXmlPart(api.GetCustomXmlPartProperty(name));
            // Adding before deleting leaves the old part and its property in place when the add
            // throws.
            CustomXMLPart part = parts().Add(xml, Type.Missing);
            old?.Delete();
            api.SetCustomXmlPartProperty(name, part.Id);
        }

        /// <summary>Runs export; false, with the reason logged, where it fails.</summary>
        public static bool SaveAsPdf(Action export)
        {
            try
            {
                export();
                return true;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Generating PDF failed. Reason: " + ex.Message, WELRALINTraceStatus.Warning);
                return false;
            }
        }

        /// <summary>"C:\Docs" + "Book.xlsx" gives "C:\Docs\Book.PDF"; a document stored under https goes to its local copy's folder.</summary>
        public static string PdfPathFor(string folder, string name)
        {
            string path = folder.Contains("https:")
                ? Welralin.Fnd.Library.WelralinRegistry.UriToLocalFilePath(Path.Combine(folder, name))
                : Path.Combine(folder, name);
            // The extension is replaced or added: "C:\Docs" + "Notes" gives "C:\Docs\Notes.PDF".
            return Path.ChangeExtension(path, "PDF");
        }

        /// <summary>The blank signature field image, written to %APPDATA%\Telbera\Signatures\ImageTemplate.jpg.</summary>
        public static string BlankSignatureFile()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Telbera", "Signatures");
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(folder);
            string filename = Path.Combine(folder, "ImageTemplate.jpg");
            using (Image image = SignatureManager.CreateSignatureImage(out SizeF size, out float fontSize))
                image.Save(filename);
            return filename;
        }

        /// <summary>
        /// Lets the user edit the characteristics (UDA) of the document class; the entered values are written with
        /// setProperty as UDA_ properties and into the document's property list. False when cancelled.
        /// </summary>
        public static bool EditCharacteristics(DataTable characteristics, Action<string, object> setProperty)
        {
            var viewModel = new UserDefinedAttributesViewModel();
            foreach (DataRow row in characteristics.Rows)
            {
                string attribute = row.Field<string>("ATTRIBUTE");
                string type = row.Field<string>("ROWTYPE");
                var stored = Globals.AGlobal._docProp.PropertyCollection.Item("UDA_" + attribute);
                // A value already stored as UDA_ property wins over the database; otherwise
                // alphanumeric rows use VALUE_TEXT and others VALUE_NO, where a null gives an
                // empty string.
                string value = stored != null ? Convert.ToString(stored.Value)
                    : type == "TechnicalSpecAlphanum" ? row.Field<string>("VALUE_TEXT") : Convert.ToString(row["VALUE_NO"] == DBNull.Value ? null : row["VALUE_NO"]);
                viewModel.AddUserDefinedAttributeToPanel(attribute, row.Field<string>("ATTRIB_DESC"), value, row.Field<string>("LOV_VALUES"), row.Field<string>("INFO"), type);
            }
            // The dialog title comes from the first row's CLASS_DESC.
            var window = new UserDefinedAttributesWindow(viewModel, characteristics.Rows[0].Field<string>("CLASS_DESC"));
            // A null or false dialog result both count as cancelled, and nothing is written.
            if (window.ShowDialog() != true) return false;
            foreach (var parameter in viewModel.TechParameters)
            {
                // The prefix is added only when missing: "WEIGHT" becomes "UDA_WEIGHT".
                string name = parameter.Key.StartsWith("UDA_") ? parameter.Key : "UDA_" + parameter.Key;
                bool text = parameter.Value.Value == "TechnicalSpecAlphanum";
                // Key holds the entered text and Value the row type; non-text, non-empty entries
                // are parsed as float under the current culture, so "2,5" and "2.5" read
                // differently by locale.
                object value = text || string.IsNullOrEmpty(parameter.Value.Key) ? (object)parameter.Value.Key : float.Parse(parameter.Value.Key);
                setProperty(name, value);
                var property = Globals.AGlobal._docProp.PropertyCollection.Item(name);
                // A missing property is added to the list with the matching type; an existing one
                // has only its value replaced.
                if (property == null)
                    Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty(name, value, text ? WELRALINDocPropType.String : WELRALINDocPropType.Number, true));
                else
                    property.Value = value;
            }
            return true;
        }
    }
}
