/*
 * The steps around the lookups share WordApi's state: _silent, _aDoc, _infoCurrent and the global
 * property list Globals.AGlobal._docProp. NotificationProgress pumps Windows messages and updates
 * the notification text unless the run is silent. TerminateGetInfo restores Word's cursor,
 * pagination, screen updating and status bar, and hands the final message to Globals. The
 * hyperlink, media and bar code fillers read values already set in the global property list, so
 * they belong after the properties have been written. The media and bar code fillers find
 * placeholder pictures by a title suffix and swap them through ReplacePicture.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using ZXing;
using Application = Microsoft.Office.Interop.Word.Application;

namespace JaltaRix.ApplicationAPI
{
    // The steps of the Word Get Info run around the lookups: progress, the end of the run, and filling the
    // hyperlinks, media pictures and bar codes from the properties just read.
    public partial class WordApi
    {
        public event Action PreGetDocumentInfo;
        /// <summary>
        /// Raised through OnPostGetDocumentInfo once a run has finished.
        /// </summary>
        public event Action PostGetDocumentInfo;

        private void SetGeneralDocProperties(object doc)
        {
            // A failure is logged only at message level and does not stop the run.
            try
            {
                // Uses today's date without a time part.
                _aDoc.SetCustomProperty(ref doc, "Welralin_Today", DateTime.Today, ref Globals.AGlobal._docProp);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Error setting Custom Property: " + ex.Message, WELRALINTraceStatus.MESSAGE);
            }
        }

        private void NotificationProgress(string msg, int pct)
        {
            // Silent runs neither pump messages nor touch the notification.
            if (_silent)
            {
                return;
            }

            // Lets the notification repaint while the run holds the UI thread.
            System.Windows.Forms.Application.DoEvents();
            _notification.Message = msg;

        }

        /// <summary>
        /// True when at least one attribute row of the table has a non-empty UDA_&lt;ATTRIBUTE&gt;
        /// value in the global property list; a null or empty table gives false.
        /// </summary>
        private bool HasAnyUdaPropertyWithValue(DataTable udaTable)
        {
            if (null == udaTable || udaTable.Rows.Count == 0)
            {
                return false;
            }

            var hasAnyValue = false;
         
            foreach (DataRow row in udaTable.Rows)
            {
                // A row that fails to read is logged and skipped, so one bad row does not stop the
                // check of the others.
                try
                {
                    var attribute = row.Field<string>("ATTRIBUTE");
                    var valueAsString = Globals.AGlobal._docProp.PropertyCollection.Value($"UDA_{attribute}").ToString();
                    // The OR keeps the result true once set, while the loop still visits every
                    // row.
                    hasAnyValue |= !string.IsNullOrEmpty(valueAsString);
                }
                catch (Exception exc)
                {
                    WelralinDebug.Instance.WriteLine(exc.Message);
                }
            }

            return hasAnyValue;
        }

        private void OnPostGetDocumentInfo()
        {
            // Copying the delegate first avoids a null call if the last handler is removed between
            // the check and the invoke.
            Action handler = PostGetDocumentInfo;
            if (handler != null) handler();
        }

        private void TerminateGetInfo(Cursor cur, Document doc, Application app, string msg)
        {
            // Keeps the notification open for its timeout of 5000 after the run.
            _notification.Timeout = 5000;
            System.Windows.Forms.Application.DoEvents();
            // Puts back the cursor that was current before the run.
            Cursor.Current = cur;
            try
            {
                app.Options.Pagination = true;
            }
            catch
            {
                // ignored, as when it was switched off
            }
            // Screen updating is turned back on and the status bar is emptied regardless of how
            // the run ended.
            app.ScreenUpdating = true;
            app.StatusBar = string.Empty;
            // Without _aData, field codes are not refreshed and no message or error is published.
            if (_aData != null)
            {
                _aDoc.UpdateDocFieldCodes(doc);
                if (!_silent)
                {
                    // Only non-silent runs pass the final message and error text on to Globals.
                    Globals.Msg = msg;
                    Globals.ErrorMessage = _displayErrorMessage;
                }
            }
            // Resetting here means the next run shows progress again unless it asks for silence
            // once more.
            _silent = false;
        }

        /// <summary>The letter date of the document revision becomes DOC_LETTER_DATE.</summary>
        private void GetLetterDate(object doc)
        {
            string docClass = _aDoc.GetCustomProperty(doc, "Welralin_DocClass");
            string docNo = _aDoc.GetCustomProperty(doc, "Welralin_DocNo");
            // Both class and number are required; sheet and revision are bound as read, even when
            // empty.
            if (string.IsNullOrEmpty(docClass) || string.IsNullOrEmpty(docNo)) return;
            _aData.Parameters.Clear();
            _aData.Parameters.Add(new DBSQLParameter("DOC_CLASS", docClass));
            _aData.Parameters.Add(new DBSQLParameter("DOC_NO", docNo));
            _aData.Parameters.Add(new DBSQLParameter("DOC_SHEET", _aDoc.GetCustomProperty(doc, "Welralin_DocSheet")));
            _aData.Parameters.Add(new DBSQLParameter("DOC_REV", _aDoc.GetCustomProperty(doc, "Welralin_DocRevision")));
            string sql = $"select letter_date from {Globals.AGlobal._gConnection.AppOwner}.doc_issue where doc_class = :DOC_CLASS and doc_no = :DOC_NO and doc_sheet = :DOC_SHEET and doc_rev = :DOC_REV";
            using (DataTable table = _aData.RunSQLQuery(sql, true))
            {
                // A missing row or a database null leaves DOC_LETTER_DATE unchanged.
                if (table != null && table.Rows.Count > 0 && table.Rows[0][0] != DBNull.Value)
                    _aDoc.SetCustomProperty(ref doc, DocLetterDate, Convert.ToDateTime(table.Rows[0][0]), ref Globals.AGlobal._docProp);
            }
        }

        private void AddUnSupportedAndCustomProperties()
        {
            // The list is cleared first so each run rebuilds it from the current lookups.
            _infoCurrent.CustomPropertiesList.Clear();
            Document doc = _appWord.ActiveDocument;
            // Unsupported objects get both passes. A supported object gets them too once it has a
            // custom query, so its view row is added as DocConn_ properties alongside the custom
            // columns.
            foreach (WelralinConnectedObjects connection in _infoCurrent.ConnectedObjectsList.Where(o => !o.IsSupported || unSupportedObjectsService.HasCustomQuery(o.Lu_Name)))
            {
                unSupportedObjectsService.AddRegularProperties(connection, doc, _aDoc);
                unSupportedObjectsService.AddCustomProperties(connection, doc, _aDoc);
            }
            // The objects registered under the PERS and DOC prefixes get both passes only when a
            // custom query is stored for them.
            foreach (string prefix in new[] { "PERS", "DOC" })
            {
                var co = ConnectedObjectCollection.GetConnectedObjectByPrefix(prefix);
                if (unSupportedObjectsService.HasCustomQuery(co.Lu_Name))
                {
                    unSupportedObjectsService.AddRegularProperties(co, doc, _aDoc);
                    unSupportedObjectsService.AddCustomProperties(co, doc, _aDoc);
                }
            }
        }

        /// <summary>Hyperlinks inserted as dynamic (sub-address WELRALIN_SUPPORTED_HYPERLINK) get the address of the connected object's view.</summary>
        private void FillAllHyperlinks()
        {
            try
            {
                // Only links marked with the dynamic sub-address are changed. Their current
                // address and the document info are passed to UrlConfig, and an empty result keeps
                // the old address.
                foreach (Hyperlink link in _appWord.ActiveDocument.Hyperlinks.Cast<Hyperlink>().Where(h => h.SubAddress == "WELRALIN_SUPPORTED_HYPERLINK"))
                {
                    string address = UrlConfig.GetUrlToExternalView(link.Address, _infoCurrent);
                    if (!string.IsNullOrEmpty(address))
                        link.Address = address;
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
            }
        }

        /// <summary>Pictures titled "&lt;LU&gt;;ADDOMEDIA" show the default media item of the object connected under that LU.</summary>
        private void FillAllMediaItems()
        {
            // ToList takes a snapshot first, because ReplacePicture deletes and adds inline shapes
            // while the loop runs. A missing title counts as empty.
            foreach (InlineShape shape in _appWord.ActiveDocument.InlineShapes.Cast<InlineShape>().Where(s => (s.Title ?? string.Empty).EndsWith(";ADDOMEDIA")).ToList())
            {
                try
                {
                    string title = shape.Title;
                    // The LU is the text before the first ';': "PROJECT;ADDOMEDIA" gives
                    // "PROJECT".
                    MediaLibraryItem item = new DataAccess().GetMediaLibraryItem(title.Substring(0, title.IndexOf(';')), this, true);
                    // Without an item or image bytes, the placeholder picture stays as it is.
                    if (item?.ImageBytes == null) continue;
                    ReplacePicture(shape, item.GetTempFileName(), item.ImageBytes, title);
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("FillAllMediaItems: " + ex.Message, WELRALINTraceStatus.Warning);
                }
            }
        }

        /// <summary>Pictures titled "&lt;property&gt;;ADDOBARCODE" show the property's value as a Code 128 bar code.</summary>
        private void FillAllBarCodeImages()
        {
            // Snapshot for the same reason as the media loop, since each match is replaced.
            foreach (InlineShape shape in _appWord.ActiveDocument.InlineShapes.Cast<InlineShape>().Where(s => (s.Title ?? string.Empty).EndsWith(";ADDOBARCODE")).ToList())
            {
                try
                {
                    string title = shape.Title;
                    // The property name is the text before the first ';': "DOC_NO;ADDOBARCODE"
                    // reads the value of DOC_NO.
                    string value = Convert.ToString(Globals.AGlobal._docProp.PropertyCollection.Value(title.Substring(0, title.IndexOf(';'))));
                    // An empty value leaves the placeholder unchanged.
                    if (string.IsNullOrEmpty(value)) continue;
                    // Draws a Code 128 image of 300 by 60 pixels with a margin of 2.
                    var writer = new BarcodeWriter { Format = BarcodeFormat.CODE_128, Options = { Height = 60, Width = 300, Margin = 2 } };
                    using (var bitmap = writer.Write(value))
                    using (var stream = new MemoryStream())
                    {
                        // The bitmap is turned into PNG bytes, which ReplacePicture writes to a
                        // uniquely named temp file.
                        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                        ReplacePicture(shape, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png"), stream.ToArray(), title);
                    }
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("FillAllBarCodeImages: " + ex.Message, WELRALINTraceStatus.Warning);
                }
            }
        }

        private static void ReplacePicture(InlineShape shape, string file, byte[] image, string title)
        {
            // AddPicture takes a file path, so the bytes are written to disk first.
            File.WriteAllBytes(file, image);
            try
            {
                // The range is taken before the delete, so the new picture lands where the old one
                // was.
                Range range = shape.Range;
                shape.Delete();
                // Not linked and saved with the document, so the picture is embedded. Restoring
                // the title lets the next run find the placeholder again.
                range.InlineShapes.AddPicture(file, false, true).Title = title;
            }
            finally
            {
                // The temp file is removed even when the insert fails.
                File.Delete(file);
            }
        }
    }
}
