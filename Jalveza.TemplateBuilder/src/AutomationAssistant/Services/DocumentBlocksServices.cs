/*
 * Keeps a document's building-block definitions and their content in step with data from the
 * database. Block definitions (a name plus a query) move between an AutomationAssistantContext and
 * a custom XML part of the document through ReadBlocksFromDocument and WriteBlocksIntoDocument.
 * ReloadBuildingBlocks matches each definition to Word content controls that carry the
 * building-block tag and that block's title, runs the block's query with bind variables filled
 * from document properties, and downloads each returned file. It then puts the file into the
 * controls as pasted Word content, an embedded Excel sheet or rendered PDF page images.
 * ClearBuildingBlocks empties those controls again, and both operations re-lock the controls when
 * the Welralin_LockBlocks document property parses as true; PDF blocks also depend on a license
 * check whose result is cached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Notifications;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using WelralinSwitchCulture = Welralin.Fnd.Base.WelralinSwitchCulture;
using Microsoft.Office.Interop.Word;
using Welralin.Fnd.Base;
using Welralin.Fnd.Logic;
using Welralin.Fnd.Office;
using Jalveza.TemplateBuilder.Properties;
using O2S.Components.PDFView4NET;
using O2S.Components.PDFView4NET.WPF.Utils;
using UI = Welralin.Fnd.Office.WelralinDocument;
using Clipboard = System.Windows.Forms.Clipboard;
using Task = System.Threading.Tasks.Task;
using WordApiExcel = Microsoft.Office.Interop.Excel;
using WordApiPpt = Microsoft.Office.Interop.PowerPoint;
using Resources = Welralin.Fnd.Logic.Properties.Resources;
namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services
{
    public class DocumentBlocksServices
    {
        /// <summary>
        /// Captured once when the type is initialised and shared by every method here, so all calls
        /// work against the same application object for the life of the process.
        /// </summary>
        private static readonly IApplicationApi _applicationObject = Globals.Instance.ApplicationApi;

        /// <summary>
        /// Null until the first license check; after that it holds the cached answer for the rest
        /// of the process.
        /// </summary>
        private static bool? _licensePDFBuildingBlocksAvailable;

        /// <summary>
        /// Validates the license once, switches the active product to AutoPdf as a side effect, and
        /// treats Demo or Validated states as unavailable. Later calls return the cached value
        /// without re-checking, even if the license state changes meanwhile.
        /// </summary>
        public static bool LicensePDFBuildingBlocksAvailable()
        {
            if (!_licensePDFBuildingBlocksAvailable.HasValue)
            {
                var result = Globals.AGlobal.License.ValidateLicense();
                if (result)
                {
                    Globals.AGlobal.License.ActiveProduct = WELRALINProducts.AutoPdf;
                    WELRALINLicenseState state = Globals.AGlobal.License.CheckLicenseState();

                    // VALIDATED license is a license suspended on the license server (there is no more usage left),
                    // so PDF Building Blocks are considered as not available
                    if(state == WELRALINLicenseState.Demo || state == WELRALINLicenseState.Validated)
                    {
                        // A license that validated but is in one of these states is downgraded, so
                        // the cached value is false.
                        result = false;
                    }
                }
                _licensePDFBuildingBlocksAvailable = result;
            }
            return _licensePDFBuildingBlocksAvailable.Value;
        }

        /// <summary>
        /// Appends every DocumentBlock found in the document's custom XML part to
        /// context.DocumentBlocks without clearing the list first, so calling it twice duplicates
        /// entries. When the part is missing nothing is added; malformed XML is only logged.
        /// </summary>
        public static void ReadBlocksFromDocument(AutomationAssistantContext context)
        {
            // The part id is stored under the same key that WriteBlocksIntoDocument passes to
            // UpdateCustomXmlPart, which is how the two methods find the same part.
            string customXmlPartId = _applicationObject.GetCustomXmlPartProperty("Welralin_DocBlocksId");

            var customXmlPart = _applicationObject.GetCustomXmlPart(customXmlPartId);
            if (customXmlPart != null)
            {
                try
                {
                    XmlDocument xml = new XmlDocument();
                    xml.LoadXml(customXmlPart.XML);

                    XmlNodeList documentBlocks = xml.GetElementsByTagName("DocumentBlock");
                    foreach (XmlNode item in documentBlocks)
                    {
                        XmlElement xmlNodeBlockName = item["BlockName"];
                        XmlElement xmlNodeBlockQuery = item["BlockQuery"];

                        // Entries lacking either child element are skipped silently rather than
                        // added with empty values.
                        if (xmlNodeBlockName != null && xmlNodeBlockQuery != null)
                        {
                            // Values are unescaped here because WriteBlocksIntoDocument escapes
                            // them before building the XML text by hand.
                            var block = new DocumentBlock()
                            {
                                BlockName = Globals.UnescapeXmlValue(xmlNodeBlockName.InnerText),
                                BlockQuery = Globals.UnescapeXmlValue(xmlNodeBlockQuery.InnerText),
                            };

                            context.DocumentBlocks.Add(block);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("ReadBlocksFromDocument exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Serialises context.DocumentBlocks into the Root/DocumentBlock/BlockName/BlockQuery shape
        /// that ReadBlocksFromDocument parses and stores it in the document. It does nothing for
        /// non-Word hosts or a null context, and failures are logged and shown to the user instead
        /// of thrown.
        /// </summary>
        public static void WriteBlocksIntoDocument(AutomationAssistantContext context)
        {
            if (!(_applicationObject is WordApi))
            {
                return;
            }

            if (context == null)
            {
                return;
            }

            using (new WelralinSwitchCulture())
            {
                try
                {
                    // The XML is assembled as text, so each value must pass through EscapeXmlValue
                    // or characters such as '<' in a query would break the document.
                    StringBuilder strXml = new StringBuilder();
                    strXml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
                    strXml.Append("<Root>");
                    foreach (var block in context.DocumentBlocks)
                    {
                        string strBlockQuery = Globals.EscapeXmlValue(block.BlockQuery);

                        strXml.Append("<DocumentBlock>");
                        strXml.AppendFormat("<BlockName>{0}</BlockName>", Globals.EscapeXmlValue(block.BlockName));
                        strXml.AppendFormat("<BlockQuery>{0}</BlockQuery>", strBlockQuery);
                        strXml.Append("</DocumentBlock>");
                    }

                    strXml.Append("</Root>");

                    _applicationObject.UpdateCustomXmlPart("Welralin_DocBlocksId", strXml.ToString());
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("WriteBlocksIntoDocument exception: " + ex.Message);
                    OfficeDialog.ShowMessage("WriteBlocksIntoDocument exception: " + ex.Message, null);
                }
            }
        }

        /// <summary>
        /// Replaces each ':name' bind variable in a SQL text with the matching document property as
        /// a quoted string literal; null or empty input gives an empty string. Example: "WHERE no =
        /// :DocNo" with DocNo = O'Brien becomes "WHERE no =  'O''Brien'".
        /// </summary>
        public static string ParseBindVariables(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return string.Empty;
            }

            // The pattern allows whitespace after the colon and property names made of letters,
            // digits, underscores and dots; a missing property becomes an empty string literal.
            MatchCollection result = Regex.Matches(query, @":\s*(?<prop>[a-zA-Z0-9_.]+)", RegexOptions.IgnoreCase);
            foreach (Match match in result)
            {
                string propValue = (string) (Globals.AGlobal._docProp.PropertyCollection.Value(match.Groups["prop"].Value) ??
                                             string.Empty);
                // string.Replace swaps every occurrence of the matched text, so a variable used
                // twice is filled at once and later duplicate matches find nothing left to change.
                // Doubling single quotes keeps the value inside the literal.
                query = query.Replace(match.Value, " '" + propValue.Replace("'", "''") + "'");
            }

            return query;
        }

        /// <summary>
        /// Empties every titled building-block control in the current Word document, keeping the
        /// controls themselves, then re-locks them if the document asks for it. It returns silently
        /// when no Word document is active.
        /// </summary>
        public static void ClearBuildingBlocks()
        {
            if (!(_applicationObject.CurrentDocument() is Document doc))
            {
                return;
            }

            // Controls without a title are excluded, so untitled tagged controls keep their
            // content.
            var controls = doc.ContentControls.Cast<ContentControl>().Where(cc =>
                cc.Tag == "ADDOBUILDINGBLOCK" && !string.IsNullOrEmpty(cc.Title)).ToList();

            try
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    // The range is taken before CleanupContentControl removes nested child
                    // controls, and the same range is deleted afterwards.
                    var rng = controls[i].Range;

                    CleanupContentControl(controls[i]);

                    if (rng != null)
                    {
                        // Deleting through the selection and then the range removes the content
                        // inside the control.
                        rng.Select();
                        doc.Application.Selection.Delete();

                        rng.Delete();
                        
                        // Releases the runtime wrapper for the range so the Word COM reference
                        // does not linger for each control.
                        Marshal.ReleaseComObject(rng);
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("ClearBuildingBlocks: " + ex.Message + ";\n InnerException " + ex.InnerException, WELRALINTraceStatus.Error);
                // Rethrown after logging, so a failure while deleting also skips the re-locking
                // step below.
                throw;
            }

            try
            {
                var appDoc = new WelralinDocument(_applicationObject.Application());
                var lockBlocksStr = appDoc.GetCustomProperty(_applicationObject.CurrentDocument(), "Welralin_LockBlocks");
                // TryParse leaves lockBlocks false for a missing or non-boolean property value, so
                // controls stay unlocked in that case.
                bool.TryParse(lockBlocksStr, out var lockBlocks);
                if (lockBlocks)
                {
                    // The control list is read again from the document after the deletions instead
                    // of reusing the earlier list.
                    controls = doc.ContentControls.Cast<ContentControl>().Where(cc =>
                        cc.Tag == "ADDOBUILDINGBLOCK" && !string.IsNullOrEmpty(cc.Title)).ToList();
                    foreach (ContentControl cc in controls)
                    {
                        cc.LockContentControl = true;
                        cc.LockContents = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure to lock is only logged; the cleared content stays cleared.
                WelralinDebug.Instance.WriteLine("Locking building blocks failed. Reason:\n" + ex.Message, WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Unlocks the given control, then walks its direct children (those whose
        /// ParentContentControl has this control's ID) depth-first, cleaning each child's own
        /// children before deleting the child. Unlocking first is required because Word refuses to
        /// delete a control whose LockContentControl is set.
        /// </summary>
        public static void CleanupContentControl(ContentControl contentControl)
        {
            contentControl.LockContentControl = false;
            contentControl.LockContents = false;

            // ToList takes a snapshot before deleting, so removing children does not alter the
            // collection being enumerated.
            foreach (var cc in contentControl.Range.ContentControls.Cast<ContentControl>()
                         .Where(cc => cc.ParentContentControl != null && cc.ParentContentControl.ID == contentControl.ID)
                         .ToList())
            {
                CleanupContentControl(cc);
                cc.Delete();
            }
        }

        /// <summary>
        /// Refills every tagged content control from database documents, block by block. Word UI
        /// state (screen updating, pagination, cursor), the original file name and the retrieval
        /// flag are changed for the duration and always restored in the finally block, which also
        /// updates every table of contents.
        /// </summary>
        public static async Task ReloadBuildingBlocks(AutomationAssistantContext context, bool licenseAvailable)
        {
            if (context == null)
            {
                return;
            }

            // An empty definition list ends the call early; nothing is fetched.
            if (context.DocumentBlocks != null && !context.DocumentBlocks.Any())
            {
                return;
            }

            if (!(_applicationObject.CurrentDocument() is Document doc))
            {
                return;
            }

            if (!(_applicationObject is WordApi wordApi))
            {
                return;
            }

            var allBlockControls = doc.ContentControls.Cast<ContentControl>()
                .Where(cc => cc.Tag == "ADDOBUILDINGBLOCK").ToList();

            if (allBlockControls.Count == 0)
            {
                return;
            }

            // Without a license every tagged control, titled or not, has its text replaced by the
            // warning and no query is run.
            if (!licenseAvailable)
            {
                foreach (var ctrl in allBlockControls)
                {
                    ctrl.Range.Text = Jalveza.TemplateBuilder.Properties.Resources.licenseBuildingBlocksWarning;
                }

                return;
            }

            foreach (var ctrl in allBlockControls)
            {
                // A single-space placeholder is set so that emptied controls do not show Word's
                // default placeholder prompt.
                ctrl.SetPlaceholderText(Text: " ");                
            }
                   
            // The cast assumes a Word host, which the WordApi check above has already confirmed.
            var app = (Microsoft.Office.Interop.Word.Application)_applicationObject.Application();

            _applicationObject.ScreenUpdating = false;
            app.Options.Pagination = false;
            app.System.Cursor = WdCursorType.wdCursorWait;
            string storeOriginalFileName = Globals.Instance.ApplicationApi.OriginalFileName; //restore original file name after Task so that the file can be saved later

            try
            {
                // Stays true for the whole fetch and is reset in the finally block, so the flag is
                // cleared even when an exception escapes.
                wordApi.IsRetrievingDocumentContentForDocumentBlocks = true;
                var day = new DataAccess();
                Globals.GetInfoNotification.AddSubNotification("", Jalveza.TemplateBuilder.Properties.Resources.msgInsertingBlocks);

                // Kept as the live collection and re-filtered later when re-locking each block,
                // instead of reusing the per-block list.
                var allControls = doc.ContentControls;

                var docProps = Globals.AGlobal._docProp.PropertyCollection.OfType<WelralinDocProperty>().ToList();

                foreach (var block in context.DocumentBlocks)
                {
                    // A local copy of the loop variable is captured by the LINQ filters below.
                    var localBlock = block;

                    // Every control titled with the block name is filled with the same content, so
                    // one definition can feed several places in the document.
                    var controls =
                        doc.ContentControls.Cast<ContentControl>().Where(cc =>
                            cc.Tag == "ADDOBUILDINGBLOCK" && cc.Title == localBlock.BlockName).ToList();

                    if (controls.Count > 0)
                    {
                        // Controls and their nested children are unlocked before any text is
                        // cleared or pasted, because locked contents cannot be edited.
                        foreach (var control in controls)
                        {
                            control.LockContentControl = false;
                            control.LockContents = false;

                            foreach (var childControl in control.Range.ContentControls.Cast<ContentControl>().ToList())
                            {
                                childControl.LockContentControl = false;
                                childControl.LockContents = false;
                            }
                        }

                        string appOwner = Globals.AGlobal._gConnection.AppOwner;

                        var document_block_query = Resources.DocumentBlocks;
                        // The DocumentBlocks template receives the owner, user id and the block's
                        // own query. The block query has its bind variables resolved first and
                        // then its own {APPOWNER} placeholders replaced, because it is inserted
                        // after the template's first replacement.
                        var finalQuery = document_block_query
                            .Replace("{APPOWNER}", appOwner)
                            .Replace("{USER_ID}", Globals.AGlobal._gConnection.UserID)
                            .Replace("{WELRALIN_BUILDING_BLOCK}",
                                ParseBindVariables(localBlock.BlockQuery).Replace("{APPOWNER}", appOwner));
                        // The query runs on a thread-pool thread and the method resumes after the
                        // await, so the UI is not blocked during the database call.
                        DataTable dt = await Task.Run(() => { return day.RunSqlQuery(finalQuery); });
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // Old content is cleared only when rows came back; with no rows the
                            // controls keep their previous text.
                            for (int i = controls.Count - 1; i >= 0; i--)
                            {
                                if (controls[i].Range != null)
                                {
                                    controls[i].Range.Text =string.Empty;
                                }
                            }

                            // Counters are doubles so the percentage below is computed without
                            // integer division.
                            double totalRec = dt.Rows.Count;
                            double compRec = 0;

                            // The document number is used as the row label only when all four
                            // document key columns are present; otherwise a running position is
                            // used.
                            var docClassMarker = dt.Columns.Contains("DOC_CLASS") &&
                                                 dt.Columns.Contains("DOC_NO") &&
                                                 dt.Columns.Contains("DOC_REV") &&
                                                 dt.Columns.Contains("DOC_SHEET");
                            var bbdescrMarker = dt.Columns.Contains("BB_DESCRIPTION");

                            int pos = 1;
                            var notificationItem = Globals.GetInfoNotification.AddSubNotification();
                            var subNotif = Globals.GetInfoNotification.AddSubNotification();
                            var blockName = localBlock.BlockName;
                            double actPercent = 0;
                            // Each row raises the notification timeout to this value plus 20000
                            // ms, keeping the message visible while a download runs.
                            int getInfoTimeout = 10000;

                            foreach (DataRow row in dt.Rows)
                            {
                                byte[] buf = null;
                                // GetTempFileName creates an empty file, which is deleted and
                                // replaced by a name with the right extension, for example a
                                // FILE_TYPE of acrobat in any case gives .PDF and anything other
                                // than ACROBAT or EXCEL07 gives .DOCX.
                                var fileName = Path.GetTempFileName();
                                bool isPDF = (string.Compare(row["FILE_TYPE"].ToString(), "ACROBAT", StringComparison.InvariantCultureIgnoreCase) == 0);
                                bool isExcel = (string.Compare(row["FILE_TYPE"].ToString(), "EXCEL07", StringComparison.InvariantCultureIgnoreCase) == 0);
                                var fileExt = isPDF ? "PDF" : isExcel ? "XLSX" : "DOCX";
                                File.Delete(fileName);
                                fileName = Path.ChangeExtension(fileName, fileExt);
                                var docInfo = new WelralinDocumentInfo()
                                {
                                    Class = row["DOC_CLASS"].ToString(),
                                    No = row["DOC_NO"].ToString(),
                                    Sheet = row["DOC_SHEET"].ToString(),
                                    Rev = row["DOC_REV"].ToString(),
                                    Type = "ORIGINAL",

                                    FileExt = fileExt,

                                    LocalPath = Path.GetDirectoryName(fileName),
                                    LocalFileName = Path.GetFileName(fileName),
                                };
                                // Example: without the key columns, three rows are labelled 1, 2
                                // and 3 in turn.
                                var docClass =
                                    docClassMarker
                                        ? row["DOC_NO"].ToString()
                                        : pos.ToString(CultureInfo.InvariantCulture);

                                var docDescr = bbdescrMarker
                                    ? $"- {row["BB_DESCRIPTION"]}"
                                    : string.Empty;
                                pos++;

                                // Example: the first of three rows labelled D-100 with description
                                // Pump shows "D-100 - Pump, ( 1 / 3 )" under the block name.
                                var subItemName = $"\n      {docClass} {docDescr}, ( {compRec + 1} / {totalRec} )";
                                notificationItem.Message = "\n  " + blockName + subItemName;
                                Globals.GetInfoNotification.Timeout = getInfoTimeout + 20000;
                                
                                WelralinDebug.Instance.WriteLine("block data fetching:" + localBlock.BlockName + "; doc_no:" +
                                                                docInfo.No + "; doc_class:" + docInfo.Class + "; doc_rev:" +
                                                             docInfo.Rev);
                                // Because of the short-circuit, a PDF row is never fetched without
                                // the PDF license and ok stays false, which leads to the warning
                                // branch below.
                                bool ok = (!isPDF || LicensePDFBuildingBlocksAvailable()) && day.GetDocument(ref docInfo, out buf, false);
                                fileName = docInfo.FullFileName;     // since an actual DOCX/XLSX file may be used instead of the docInfo.LocalPath + '\' + docInfo.LocalFileName

                                if (!ok && isPDF)
                                {
                                    // With the license the row is retried as a VIEW: the old
                                    // extension moves into ViewExt and FileExt is cleared before
                                    // the second GetDocument call.
                                    if (LicensePDFBuildingBlocksAvailable())
                                    {
                                        //try to fetch pdf view instead of pdf file
                                        docInfo.Type = "VIEW";
                                        docInfo.ViewExt = docInfo.FileExt;
                                        docInfo.FileExt = string.Empty;
                                        ok = day.GetDocument(ref docInfo, out buf, false);
                                    }
                                    else
                                    {
                                        // not ok - warn PDF Building Block license is not available
                                        foreach (var ctrl in controls)
                                        {    
                                            // The warning is appended to each control once per
                                            // unlicensed PDF row, so several such rows repeat it.
                                            ctrl.Range.Text += Jalveza.TemplateBuilder.Properties.Resources.licensePdfBuildingBlocksWarning;
                                        }
                                    }
                                }
                                if (ok)
                                {
                                    // Only when DataStreamed is false are the returned bytes
                                    // written to fileName; any existing file there is replaced
                                    // first.
                                    if(!docInfo.DataStreamed)
                                    {
                                        if (File.Exists(fileName)) File.Delete(fileName);
                                        File.WriteAllBytes(fileName, buf);
                                    }
                                    List<string> pdfImagePaths = new List<string>();

                                    // Renders every page to a PNG at 96 dpi in the shared
                                    // temporary folder, which is created if missing. Conversion
                                    // errors are logged and leave pdfImagePaths with whatever
                                    // pages were done.
                                    if (isPDF && LicensePDFBuildingBlocksAvailable())
                                    {
                                        try
                                        {
                                            PDFDocument pdfDocument =
                                                new O2S.Components.PDFView4NET.PDFDocument();
                                            pdfDocument.SerialNumber =
                                                "PDFVIEW4NET-SERIAL-NUMBER";
                                            pdfDocument.Load(fileName);

                                            string path = JaltaRix.Globals.IfsDocsTemp;
                                            if (!Directory.Exists(path))
                                            {
                                                Directory.CreateDirectory(path);
                                            }

                                            // Pages are rendered from last to first, so
                                            // pdfImagePaths lists them in reverse order and
                                            // AddPicture is called in that order.
                                            for (int j = pdfDocument.PageCount - 1; j >= 0; j--)
                                            {
                                                Image image = System.Drawing.Image.FromStream(
                                                    pdfDocument.Pages[j].ConvertToImage(96, 96,
                                                        PDFOutputImageFormat.PNG));
                                                // Image names depend only on the page index, so
                                                // every PDF row reuses the same names; they are
                                                // deleted after each row.
                                                string fullPath = Path.Combine(path,
                                                    string.Format("pdfimage-{0}.png", j));

                                                image.Save(fullPath, System.Drawing.Imaging.ImageFormat.Png);
                                                pdfImagePaths.Add(fullPath);
                                            }

                                            pdfDocument.Close();
                                        }
                                        catch (Exception ex)
                                        {
                                            WelralinDebug.Instance.WriteLine(string.Format("Error while converting pdf building block {0}: {1};\nInnerException: {2}", fileName, ex.Message, ex.InnerException), WELRALINTraceStatus.Error);
                                        }
                                    }
                                    // Each matching control gets the content; a failure for one
                                    // control is logged and the loop moves on to the next.
                                    foreach (var control in controls)
                                    {
                                        try
                                        {
                                            if (isPDF && LicensePDFBuildingBlocksAvailable())
                                            {
                                                foreach (string it in pdfImagePaths)
                                                {
                                                    control.Range.InlineShapes.AddPicture(it);
                                                }
                                            }
                                            else if (isExcel)
                                            {
                                                // The downloaded workbook is embedded from the file
                                                // as an Excel.Sheet.12 OLE object.
                                                control.Range.InlineShapes.AddOLEObject("Excel.Sheet.12", fileName,
                                                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                                            }
                                            else
                                            {
                                                // The source document is opened with Visible set to
                                                // false (the twelfth argument), copied through the
                                                // clipboard and closed without saving.
                                                var docSource = ((Microsoft.Office.Interop.Word._Application) doc.Application).Documents.Open(fileName, Type.Missing, Type.Missing,
                                                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                    Type.Missing,
                                                    Type.Missing, Type.Missing, false, Type.Missing, Type.Missing,
                                                    Type.Missing, Type.Missing);
                                                //check if document has multiple columns set
                                                var rangeDocSourceContent = docSource.Content;
                                                int textColumnCount = rangeDocSourceContent.PageSetup.TextColumns.Count;
                                                // For a multi-column source, continuous section
                                                // breaks around the whole content make the copied
                                                // text its own section, so its column setting comes
                                                // along when pasted.
                                                if (textColumnCount > 1)
                                                {
                                                    rangeDocSourceContent.Words.First.InsertBreak(WdBreakType.wdSectionBreakContinuous);
                                                    rangeDocSourceContent.Words.Last.InsertBreak(WdBreakType.wdSectionBreakContinuous);
                                                }
                                                Marshal.ReleaseComObject(rangeDocSourceContent.Fields);

                                                object missingObj = Type.Missing;

                                                // The whole source content, from Start to End, is
                                                // copied.
                                                object start = docSource.Content.Start;
                                                object end = docSource.Content.End;
                                                docSource.Range(ref start, ref end).Copy();

                                                app.System.Cursor = WdCursorType.wdCursorWait;

                                                // Closing with saveOption false discards the section
                                                // breaks inserted above, so the downloaded file is
                                                // not changed.
                                                Object saveOption = false;
                                                Object originalFile = missingObj;
                                                Object routeDocument = missingObj;
                                                docSource.Close(ref saveOption, ref originalFile, ref routeDocument);
                                                var rangeDest = control.Range;
                                                // Collapsing the range to its end makes each row's
                                                // content follow what earlier rows already pasted
                                                // into this control.
                                                rangeDest.Start = rangeDest.End;
                                                rangeDest.Paste();
                                                Selection selDest = rangeDest.Application.Selection;
                                                routeDocument = missingObj;
                                                selDest.Collapse(ref routeDocument);
                                                if (textColumnCount > 1)
                                                {
                                                    // Clears page-break-before on the control's
                                                    // paragraphs after a multi-column paste.
                                                    control.Range.ParagraphFormat.PageBreakBefore = 0;
                                                }
                                                Marshal.ReleaseComObject(rangeDest);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            WelralinDebug.Instance.WriteLine(string.Format("Error while processing building block {0}: {1};\nInnerException: {2}", fileName, ex.Message, ex.InnerException), WELRALINTraceStatus.Error);
                                        }
                                    }
                                    // Page images and the downloaded file are removed after every
                                    // row, so temporary files do not build up across rows.
                                    if(isPDF)
                                    {
                                        foreach (string imagePath in pdfImagePaths)
                                        {
                                            if (File.Exists(imagePath))
                                                File.Delete(imagePath);
                                        }
                                    }
                                    if (File.Exists(fileName)) File.Delete(fileName);
                                }
                                // Example with three rows: progress shows 33, 67 and 100 percent,
                                // since Convert.ToInt32 rounds 33.33 and 66.67.
                                actPercent = ++compRec / totalRec * 100;
                                subNotif.Message = Jalveza.TemplateBuilder.Properties.Resources.msgExecutingProgress + " " + Convert.ToInt32(actPercent) + "%";
                                subNotif.ProgressInfo.Progress = Convert.ToInt32(actPercent);
                            }
                        }
                        else
                        {
                            // With no rows the data layer's last error is shown, if it reports
                            // one; an empty result without an error stays silent.
                            var err = day.GetLastError();
                            if (!string.IsNullOrEmpty(err))
                            {
                                OfficeDialog.ShowMessage(err, null);
                            }
                        }

                        // Re-locking uses a fresh filter of the live collection by this block's
                        // title and also locks nested controls; a failure is only logged so the
                        // remaining blocks still load.
                        try
                        {
                            var appDoc = new WelralinDocument(_applicationObject.Application());
                            var lockBlocksStr = appDoc.GetCustomProperty(_applicationObject.CurrentDocument(), "Welralin_LockBlocks");
                            bool.TryParse(lockBlocksStr, out var lockBlocks);
                            if (lockBlocks)
                            {
                                controls = allControls.Cast<ContentControl>().Where(cc =>
                                    cc.Tag == "ADDOBUILDINGBLOCK" && cc.Title == localBlock.BlockName).ToList();
                                foreach (ContentControl cc in controls)
                                {
                                    cc.LockContentControl = true;
                                    cc.LockContents = true;
                                    foreach (var icc in  cc.Range.ContentControls.Cast<ContentControl>().ToList())
                                    {
                                        icc.LockContentControl = true;
                                        icc.LockContents = true;
                                    }
                                }
                            }
                            
                        }
                        catch (Exception ex)
                        {
                            WelralinDebug.Instance.WriteLine("Locking building blocks failed. Reason:\n" + ex.Message, WELRALINTraceStatus.Error);
                        }
                    }

                    try
                    {
                        // Clears the clipboard after each block, retrying up to 10 times 500 ms
                        // apart, so copied source content is not left behind. Only
                        // ExternalException is caught and logged here.
                        Clipboard.SetDataObject("", false, 10, 500);
                    }
                    catch (ExternalException ex)
                    {
                        WelralinDebug.Instance.WriteLine(string.Format(Jalveza.TemplateBuilder.Properties.Resources.msgBuildingBlocksCopyingDataFailed, localBlock.BlockName) + "\n" + ex.Message + ";\n InnerException " + ex.InnerException, WELRALINTraceStatus.Error);
                    }
                }

            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Reloading building blocks: " + ex.Message + ";\n InnerException " + ex.InnerException, WELRALINTraceStatus.Error);
                // Rethrown after logging, but the finally block below still restores the Word
                // state.
                throw;
            }
            finally
            {
                // Restored here because document fetching during the task can change
                // OriginalFileName.
                Globals.Instance.ApplicationApi.OriginalFileName = storeOriginalFileName;
                wordApi.IsRetrievingDocumentContentForDocumentBlocks = false;
                Globals.GetInfoNotification.AddSubNotification("", Jalveza.TemplateBuilder.Properties.Resources.msgInsertingBlocksComplete);
                Globals.GetInfoNotification.Timeout = 2000;
                _applicationObject.ScreenUpdating = true;
                app.Options.Pagination = true;
                // Moves the selection to the first line of the document after the paste
                // operations.
                Selection selection = app.Selection;
                object document = WdGoToItem.wdGoToLine;
                object go_first = WdGoToDirection.wdGoToFirst;
                object missing = Type.Missing;
                object first = Type.Missing;
                selection.GoTo(ref document, ref go_first, ref missing, ref first);
                // Tables of contents are 1-based in Word COM, so the loop counts from Count down
                // to 1 and updates each one to reflect the inserted content.
                for (int i = doc.TablesOfContents.Count; i > 0; i--)
                {
                    doc.TablesOfContents[i].Update();
                }
                app.System.Cursor = WdCursorType.wdCursorNormal;
            }
        }
    }
}
