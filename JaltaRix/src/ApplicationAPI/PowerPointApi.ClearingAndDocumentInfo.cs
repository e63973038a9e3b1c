/*
 * Clears, refreshes and registers Welralin data in PowerPoint presentations: field shapes, link
 * shapes, media placeholder pictures, custom document properties and user-defined attributes
 * (UDAs). Field shapes are named "WELRALIN" and carry the tags WelralinName and WelralinValue;
 * their text shows the name when _showFieldCodes is set and the value otherwise.
 * FillCharacteristics writes UDA values into both the presentation's custom properties and the
 * shared Globals.AGlobal._docProp collection, then calls RefreshMappedProperties to copy those
 * values back into the field shapes. SetDocumentInfo matches a presentation to a DocumentInfo by
 * its Welralin_DocID property, creating and registering one when none matches. For a new
 * DocumentInfo it also starts a background worker that runs the document-state check with retries.
 * GetTechnicalCharacteristics loads the UDA rows for the document class and caches them per class
 * and format size.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Welralin.Fnd.Base;


using Welralin.Fnd.DataAccess;

using Welralin.Fnd.Library;
using JaltaRix;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using PPTShape = Microsoft.Office.Interop.PowerPoint.Shape;
using Font = Microsoft.Office.Interop.PowerPoint.Font;
using Welralin.Fnd.Office;
using PPT = Microsoft.Office.Interop.PowerPoint;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Logic.Properties;
using JaltaRix.GUI;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using App = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using Clipboard = System.Windows.Clipboard;
using Clipboard2 = System.Windows.Clipboard;
using Exception = System.Exception;
using DBSQLParameter = Welralin.Fnd.DataAccess.DBSQLParameter;
using DataObject = System.Windows.DataObject;
using Dictionary = System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<string, string>>;

namespace JaltaRix.ApplicationAPI
{
    public partial class PowerPointApi : WelralinBaseApi, IApplicationApi
    {
        /// <summary>
        /// Resets the field shapes and the non-excluded properties of propCol to empty values.
        /// Shapes are read from the active presentation, while property values are written to doc
        /// through _aDoc. The exclusion test is a case-insensitive substring search in the
        /// exclude-list string, so a name that appears anywhere in it is kept. For example, with
        /// "Welralin_DocID" in the list, a property named "DocID" is also kept. Any failure outside
        /// the per-property try is logged as an exception and ends the method.
        /// </summary>
        private void ClearCustomProperties(ref dynamic doc, ref WelralinDocumentProperties propCol)
        {
            try
            {
                string excludeList = Globals.PropertiesExcludeList;
                foreach (Microsoft.Office.Interop.PowerPoint.Slide slide in _appPowerPoint.ActivePresentation.Slides)
                {
                    foreach (Microsoft.Office.Interop.PowerPoint.Shape oShape in slide.Shapes)
                    {

                        // string == is an ordinal, case-sensitive match, so only shapes named
                        // exactly "WELRALIN" are treated as fields.
                        if (oShape.Name == "WELRALIN")
                        {
                            if (excludeList.IndexOf(oShape.Tags["WelralinName"], StringComparison.InvariantCultureIgnoreCase) < 0)
                            {
                                // The tag is deleted and then re-added to replace its value. The
                                // text then shows the field name when field codes are on, or the
                                // new empty value when they are off.
                                oShape.Tags.Delete("WelralinValue");
                                oShape.Tags.Add("WelralinValue", string.Empty);
                                oShape.TextFrame.TextRange.Text = _showFieldCodes ? oShape.Tags["WelralinName"] : oShape.Tags["WelralinValue"];
                            }
                        }
                    }
                }

                //Reset documenttitle
                _infoCurrent.SetDocTitleInfo(string.Empty);
                _infoCurrent.DocTitleInfo = string.Empty;


                var propertiesParent = propCol.PropertyCollection;
                // Walks the collection by zero-based index from last to first, visiting each
                // property once.
                for (int i = propertiesParent.Count - 1; i >= 0; i--)
                {

                    WelralinDocProperty item = propertiesParent.Item(i);
                    //check all except exclude list
                    if (excludeList.IndexOf(item.Name, StringComparison.InvariantCultureIgnoreCase) < 0)
                    {
                        // The switch matches on the enum member's name. Boolean and any unlisted
                        // type keep their current value, but that value is still written back to
                        // the document at the SetCustomProperty call. A Date is reset to
                        // DateTime.MinValue, not to null.
                        string dataType = item.Type.ToString();
                        // This inner try isolates each property, so one failed write is logged
                        // with its name, type and value and the loop carries on with the rest.
                        try
                        {
                            switch (dataType)
                            {
                                case "String":
                                    item.Value = string.Empty;
                                    break;
                                case "Boolean":
                                    WelralinDebug.Instance.WriteLine("Ignoring booleans for now, needs implementing", WELRALINTraceStatus.Warning);
                                    break;
                                case "Number":
                                    item.Value = 0;
                                    break;
                                case "Float":
                                    item.Value = 0.0;
                                    break;
                                case "Date":
                                    item.Value = DateTime.MinValue;
                                    break;
                            }

                            // Writing each reset value back keeps the document's custom property
                            // in step with the in-memory item.
                            _aDoc.SetCustomProperty(ref doc, item.Name, item.Value);
                        }
                        catch (Exception ex)
                        {
                            WelralinDebug.Instance.WriteLine(string.Format("{0}. Name: {1}. Type: {2}. Value: {3}.", ex, item.Name, item.Type, item.Value));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Exception);
            }
        }

        /// <summary>
        /// Despite clearing nothing, this rewrites supported link shapes. Each shape named
        /// "WELRALIN_LINK" whose WelralinIsSupported tag equals "WELRALIN_SUPPORTED_HYPERLINK" has
        /// its stored link converted to a hyperlink id. The text and click action are then set from
        /// the tags. Any exception ends the whole pass and is logged.
        /// </summary>
        private void ClearHyperlinks()
        {
            try
            {
                foreach (Slide slide in _appPowerPoint.ActivePresentation.Slides)
                {

                    foreach (Microsoft.Office.Interop.PowerPoint.Shape oShape in slide.Shapes)
                    {

                        if (oShape.Name == "WELRALIN_LINK" && oShape.Tags["WelralinIsSupported"] != null)
                        {
                            if (oShape.Tags["WelralinIsSupported"] == "WELRALIN_SUPPORTED_HYPERLINK")
                            {
                                string psTaskPaneId = UrlConfig.CreateHyperlinkIdFromUrl(oShape.Tags["WelralinLinkValue"]);
                                // If UrlConfig returns null or an empty string, the original URL
                                // is kept. For example, a URL that yields "" is stored back
                                // unchanged.
                                string hyperlinkUrl = string.IsNullOrEmpty(psTaskPaneId) ? oShape.Tags["WelralinLinkValue"] : psTaskPaneId;

                                oShape.Tags.Delete("WelralinLinkValue");
                                oShape.Tags.Add("WelralinLinkValue", hyperlinkUrl);
                                // With field codes on, only the text changes, to the raw link
                                // value; the existing click hyperlink is left as it is.
                                if (_showFieldCodes == true)
                                {
                                    oShape.TextFrame.TextRange.Text = oShape.Tags["WelralinLinkValue"];
                                }
                                else
                                {
                                    oShape.TextFrame.TextRange.Text = oShape.Tags["WelralinLinkText"];
                                    oShape.TextFrame.TextRange.ActionSettings[PpMouseActivation.ppMouseClick].Hyperlink.Address = oShape.Tags["WelralinLinkValue"];

                                    // A link value ending in "_EXTERNAL" gets the empty tooltip
                                    // resource; every other value gets the standard link tooltip.
                                    if (oShape.Tags["WelralinLinkValue"].EndsWith("_EXTERNAL"))
                                    {
                                        oShape.TextFrame.TextRange.ActionSettings[PpMouseActivation.ppMouseClick].Hyperlink.ScreenTip = JaltaRix.Properties.Resources.lnkToolTipsEmpty;
                                    }
                                    else
                                    {
                                        oShape.TextFrame.TextRange.ActionSettings[PpMouseActivation.ppMouseClick].Hyperlink.ScreenTip = JaltaRix.Properties.Resources.lnkToolTips;
                                    }
                                }
                            }
                         }
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Exception);
            }
        }

        /// <summary>
        /// Replaces every shape whose name contains ";ADDOMEDIA" with a light-grey placeholder
        /// picture in the same box, then empties the current document's media library item list.
        /// ToList takes a snapshot first, so deleting shapes does not change the collection being
        /// enumerated. If one shape fails, a warning is logged and the next shape is processed; the
        /// list is still cleared at the end.
        /// </summary>
        private void ClearMediaTabImages()
        {
            foreach (Slide slide in CurrentDocument().Slides)
            {
                foreach (var shape in slide.Shapes.Cast<PPTShape>().Where(
                        c => c.Name.Contains(";ADDOMEDIA")).ToList())
                {
                    try
                    {
                        // remember shape position
                        var x = shape.Left;
                        var y = shape.Top;
                        var width = shape.Width;
                        var height = shape.Height;
                        var name = shape.Name;
                        var title = shape.Title;

                        // remove the old, unsuccessful content picture
                        shape.Delete();
                        // add a new content image picture
                        var picturePath = GetDefaultPicturePath();
                        // LinkToFile false and SaveWithDocument true embed the picture in the
                        // presentation, so it does not depend on the temp file afterwards.
                        var pptshape = slide.Shapes.AddPicture(picturePath, MsoTriState.msoFalse, MsoTriState.msoTrue, x, y, width, height);
                        pptshape.Name = name;
                        pptshape.Title = title;
                        // The alternative text is set to the shape name, so the ";ADDOMEDIA"
                        // marker stays visible to later name or alt-text checks.
                        pptshape.AlternativeText = name;
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine("Impossible to add image to content control.\n " + ex.Message,
                            WELRALINTraceStatus.Warning);
                    }
                }
            }
            _infoCurrent.ConnectedObjectsMediaLibraryItems.Clear();
        }

        /// <summary>
        /// Returns a temp-folder image path, creating a 20 by 20 light-grey bitmap there only if
        /// the file does not exist yet. Later calls reuse the existing file. Path.GetTempPath ends
        /// with a directory separator, so plain concatenation gives a valid path.
        /// </summary>
        private string GetDefaultPicturePath()
        {
            var filePath = Path.GetTempPath() + "addobackgound.jpg";
            if (!File.Exists(filePath))
            {
                using (var bm = new Bitmap(20, 20))
                {
                    var gr = Graphics.FromImage(bm);
                    gr.Clear(System.Drawing.Color.LightGray);
                    bm.Save(filePath);
                }
            }

            return filePath;
        }

        /// <summary>
        /// Delete document properties from the active documant.
        /// </summary>
        /// <param name="all"></param>
        public void DeleteDocumentProperties(bool all)
        {
            // Deletes custom properties, empties the shared in-memory properties, and blanks the
            // field shapes, all subject to the same exclude list. A failure at any step is logged
            // only as a warning, and changes made before it stay in place.
            try
            {
                var activePresentation = _appPowerPoint.ActivePresentation;
                string excludeList = Globals.PropertiesExcludeList;
                // The snapshot lets oProperty.Delete run without changing the live collection that
                // is being enumerated.
                foreach (DocumentProperty oProperty in ((System.Collections.IEnumerable)activePresentation.CustomDocumentProperties).Cast<DocumentProperty>().ToList())
                {
                    if (excludeList.IndexOf(oProperty.Name, StringComparison.InvariantCultureIgnoreCase) < 0)
                    {
                        // The "{0}" prefix is stripped, so the test is for "_XML_GUID": a property
                        // named "Welralin_XML_GUID" is kept, and every other non-excluded custom
                        // property is deleted.
                        if (!oProperty.Name.Contains("{0}_XML_GUID".Remove(0, "{0}".Length))) oProperty.Delete();
                    }
                }
                Globals.AGlobal._docProp.Empty(excludeList);

                // Field shapes are blanked exactly as in ClearCustomProperties: the value tag
                // becomes empty and the text shows the name or the empty value.
                foreach (Slide slide in _appPowerPoint.ActivePresentation.Slides)
                {
                    foreach (Microsoft.Office.Interop.PowerPoint.Shape oShape in slide.Shapes)
                    {
                        if (oShape.Name == "WELRALIN")
                        {
                            if (excludeList.IndexOf(oShape.Tags["WelralinName"], StringComparison.InvariantCultureIgnoreCase) < 0)
                            {
                                oShape.Tags.Delete("WelralinValue");
                                oShape.Tags.Add("WelralinValue", string.Empty);
                                oShape.TextFrame.TextRange.Text = _showFieldCodes ? oShape.Tags["WelralinName"] : oShape.Tags["WelralinValue"];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Ignoring possible exception: " + ex.Message, WELRALINTraceStatus.Warning);
            }
        }



        /// <summary>
        /// Copies values from Globals.AGlobal._docProp into every "WELRALIN" shape, looked up by
        /// the shape's WelralinName tag. A name that is not in the collection gets an empty value.
        /// There is no try/catch here, so an exception reaches the caller; FillCharacteristics
        /// catches it.
        /// </summary>
        private void RefreshMappedProperties()
        {
            foreach (Slide slide in _appPowerPoint.ActivePresentation.Slides)
            {
                foreach (Microsoft.Office.Interop.PowerPoint.Shape oShape in slide.Shapes)
                {
                    if (oShape.Name == "WELRALIN")
                    {
                        var aProp = Globals.AGlobal._docProp.PropertyCollection.Item(oShape.Tags["WelralinName"]);
                        if (aProp != null)
                        {
                            oShape.Tags.Delete("WelralinValue");
                            // Dates are stored as culture-dependent short date strings, and a null
                            // date becomes an empty string. All other types are stored with
                            // ToString.
                            if (aProp.Type == WELRALINDocPropType.Date)
                                oShape.Tags.Add("WelralinValue", aProp.IsNull ? string.Empty : ((DateTime)aProp.Value).ToShortDateString());
                            else
                                oShape.Tags.Add("WelralinValue", aProp.Value.ToString());
                        }
                        else
                        {
                            oShape.Tags.Delete("WelralinValue");
                            oShape.Tags.Add("WelralinValue", string.Empty);
                        }
                        oShape.TextFrame.TextRange.Text = _showFieldCodes ? oShape.Tags["WelralinName"] : oShape.Tags["WelralinValue"];
                    }
                }
            }
        }

        /// <summary>
        /// This PowerPoint implementation always reports that the name is not connected.
        /// </summary>
        public bool IsConnected(string name)
        {
            return false;
        }

        public void UnprotectDocument()
        {
        }

        public bool ScreenUpdating
        {
            get
            {
                //return _appPowerPoint.ScreenUpdating; no supported in powerpoint
                return true;
            }
            set
            {
                //  _appPowerPoint.ScreenUpdating = value; no supported in powerpoint
            }
        }

        /// <summary>
        /// Shows the UDA dialog for the given characteristic rows and, if the user confirms, saves
        /// the values. Each row adds one entry to the view model; a row that fails to read is
        /// logged and skipped. The dialog title comes from the first row's CLASS_DESC.
        /// </summary>
        public void FillCharacteristics(DataTable characteristics)
        {
            var chars = new UserDefinedAttributesViewModel();
            // Welralin_DocUpdated controls whether values come from the database rows or from the
            // properties already stored in the document.
            var isUDAupdated = _aDoc.GetCustomProperty(_appPowerPoint.ActivePresentation, "Welralin_DocUpdated") ?? "";

            // adding UDAs to be shown in GUI panel
            foreach (DataRow c in characteristics.Rows)
            {
                try
                {
                    var attribute = c.Field<string>("ATTRIBUTE");
                    var desc = c.Field<string>("ATTRIB_DESC");
                    var type = c.Field<string>("ROWTYPE");
                    string val;
                    // The row's own value is used when Welralin_DocUpdated is "0", empty or
                    // missing, or when no UDA_<attribute> property exists. Example: for attribute
                    // "X" with Welralin_DocUpdated "1" and a UDA_X property present, the stored
                    // UDA_X value is shown instead.
                    if (isUDAupdated == "0" || string.IsNullOrEmpty(isUDAupdated) || Globals.AGlobal._docProp.PropertyCollection.Item("UDA_" + attribute) == null)
                    {
                        // TechnicalSpecAlphanum rows take VALUE_TEXT. Other rows take VALUE_NO
                        // converted with ToString, or an empty string when VALUE_NO is null.
                        val = type == "TechnicalSpecAlphanum" ? c.Field<string>("VALUE_TEXT") : c.Field<double?>("VALUE_NO") == null ? string.Empty : c.Field<double>("VALUE_NO").ToString();
                    }
                    else
                    {
                        val = ((dynamic)Globals.AGlobal._docProp.PropertyCollection.Value("UDA_" + attribute)).ToString();
                    }

                    var lov = c.Field<string>("LOV_VALUES");
                    var info = c.Field<string>("INFO");

                    chars.AddUserDefinedAttributeToPanel(attribute, desc, val, lov, info, type, 180);
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine(ex.Message);
                }
            }

            // show GUI UDA panel
            var uda = new UserDefinedAttributesWindow(chars, characteristics.Rows.Cast<DataRow>().First().Field<string>("CLASS_DESC"));
            // Values are written only when the dialog returns true. Cancelling or closing it
            // leaves both the document and the in-memory properties untouched.
            if (uda.ShowDialog() == true)
            {
                try
                {
                    // loop over selected UDAs in GUI panel
                    var pres = _appPowerPoint.ActivePresentation;
                    var docProps = (DocumentProperties)pres.CustomDocumentProperties;
                    var currentDocProps = Globals.AGlobal._docProp;

                    // From the usage below, each entry's Key is the attribute name, Value.Key is
                    // the entered text, and Value.Value is the row type. The "UDA_" prefix is
                    // added only when the key does not already have it.
                    foreach (var c in chars.TechParameters)
                    {
                        // UDA already present in cust doc props
                        var propName = c.Key.StartsWith("UDA_") ? c.Key : "UDA_" + c.Key;
                        DocumentProperty pptProp;
                        // ReSharper disable once EmptyGeneralCatchClause
                        try { pptProp = docProps[propName]; }
                        catch { pptProp = null; }

                        var docProp = currentDocProps.PropertyCollection.Item(propName);

                        if (pptProp == null)
                        {
                            // A missing property is added through late-bound InvokeMember with
                            // (name, LinkToContent false, string type, value). The value is
                            // therefore always stored in the document as text. A failed add is
                            // logged and the loop continues.
                            var propL = (dynamic)docProps;
                            dynamic typeL = MsoDocProperties.msoPropertyTypeString;
                            try
                            {
                                var args = new object[] { propName, false, typeL, c.Value.Key };
                                propL.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, propL, args);
                            }
                            catch (Exception ex)
                            {

                                WelralinDebug.Instance.WriteLine("PowerPoint UDA exception: " + ex.Message, WELRALINTraceStatus.Exception);
                            }
                        }
                        else
                        {
                            pptProp.Value = c.Value.Key;
                        }

                        // create custom property of UDA
                        if (docProp == null)
                        {
                            // Alphanumeric UDAs become String properties holding the text. All
                            // others become Number properties: an empty string stays empty, and
                            // any other text goes through float.Parse in the current culture.
                            // Example: "12.5" becomes 12.5f. Non-numeric text throws
                            // FormatException, which ends the loop in the outer catch and also
                            // skips RefreshMappedProperties.
                            currentDocProps.PropertyCollection.Add(new Welralin.Fnd.Base.WelralinDocProperty(propName, c.Value.Value == "TechnicalSpecAlphanum" ? c.Value.Key : String.IsNullOrEmpty(c.Value.Key) ? string.Empty : (Object)float.Parse(c.Value.Key), c.Value.Value == "TechnicalSpecAlphanum" ? WELRALINDocPropType.String : WELRALINDocPropType.Number));
                        }
                        else
                        {
                            // An existing property gets its type and value recomputed by the same
                            // rules as a newly added one.
                            docProp.Type = c.Value.Value == "TechnicalSpecAlphanum" ? WELRALINDocPropType.String : WELRALINDocPropType.Number;
                            docProp.Value = c.Value.Value == "TechnicalSpecAlphanum" ? c.Value.Key : String.IsNullOrEmpty(c.Value.Key) ? string.Empty : (Object)float.Parse(c.Value.Key);
                        }

                        // updated prop
                        currentDocProps.PropertyCollection.Item(propName).Updated = true;

                    }

                    // refresh text tags
                    var pressentation = _appPowerPoint.ActivePresentation;
                    // Pushes the new values into the field shapes, so the slide text matches the
                    // saved properties.
                    RefreshMappedProperties();
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("UDA: " + ex.Message);
                }

            }
        }

        /// <summary>
        /// Returns null when the current document has no DocClass or the database is not connected.
        /// The class is passed as the docclass parameter, and {APPOWNER} in the query text is
        /// replaced with the connection's owner. Any exception is logged, and whatever table was
        /// built so far is returned without being cached.
        /// </summary>
        public DataTable GetTechnicalCharacteristics()
        {
            // if DocClass equals null the revision wasn't retrieved.
            if (CurrentDocumentInfo()?.DocClass == null)
                return null;

            var docClass = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass") ?? string.Empty;
            // Cast to string necessary to fill table as string
            string docFormatSize = Globals.AGlobal._docProp.PropertyCollection.Value("DOC_FORMAT_SIZE") ?? string.Empty;
            var appOwner = Globals.AGlobal._gConnection.AppOwner;

            DataTable table = null;
            try
            {
                if (_aData == null)
                {
                    _aData = Globals.AGlobal._gDbAccess;
                }

                if (!_aData.Connected())
                {
                    return null;
                }
                _aData.Parameters.Clear();
                _aData.Parameters.Add(new DBSQLParameter("docclass", docClass));

                // The cache is only consulted for a non-empty class, so an empty class always
                // queries the database. Cached tables are kept per class and FORMAT_SIZE.
                string cacheKey = docClass + "^" + docFormatSize;
                // Because this check precedes the query, a cache hit returns the earlier result,
                // even when that result was null.
                if (!String.IsNullOrEmpty(docClass) && docClassAndUdaCache.ContainsKey(cacheKey))
                {
                    return docClassAndUdaCache[cacheKey];
                }

                table = _aData.RunSQLQuery(Resources.SelectTechnicalCharacteristics.Replace("{APPOWNER}", appOwner), true);
                // With a non-empty document format size, rows whose FORMAT_SIZE differs are
                // removed. Quotes are doubled for the DataTable.Select expression, so "A'B"
                // becomes FORMAT_SIZE <> 'A''B'. Select returns an array, so removing rows while
                // looping over it is allowed.
                if (table != null && table.Rows.Count > 0 && !String.IsNullOrEmpty(docFormatSize))
                {
                    foreach (DataRow r in table.Select(String.Format("FORMAT_SIZE <> '{0}'", docFormatSize.Replace("'", "''")))) {
                        table.Rows.Remove(r);
                    }
                }
                // The filtered table, or null, is stored under the class^size key. For an empty
                // class the entry is written but never read back.
                docClassAndUdaCache[cacheKey] = table;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
            return table;
        }

        /// <summary>
        /// Forwards to InfoLookup, passing the shared _aData by reference and the document as an
        /// object.
        /// </summary>
        private void GetDocumentApproval(dynamic doc, string docClass, string docNo, string docRev, string docSheet) =>
            InfoLookup.GetDocumentApproval(ref _aData, _aDoc, (object)doc, docClass, docNo, docRev, docSheet);

        public bool IsInEditMode() { return false; }

        /// <summary>
        /// Brings the PowerPoint application that owns the given presentation to the front. The
        /// cast throws if the argument is not a Presentation.
        /// </summary>
        public void ActivateDocument(dynamic document)
        {
            // Presentation parent is Application
            var app = ((Microsoft.Office.Interop.PowerPoint._Application)((Presentation)document).Application);
            app.Activate();
        }

        /// <summary>
        /// Returns true after switching to a known DocumentInfo or registering a new one. Returns
        /// false when no document is open, the application or presentation is missing, the
        /// presentation is already current, or an exception occurs. Without an argument, the active
        /// presentation is used.
        /// </summary>
        private bool SetDocumentInfo(Presentation document = null)
        {

            // Early return if there are no documents open
            if (_documentsCount < 1)
                return false;

            if (_appPowerPoint == null)
            {
                WelralinDebug.Instance.WriteLine("PowerPoint application is null!", WELRALINTraceStatus.Exception);
                return false;
            }

            Presentation oDoc;
            try
            {
                oDoc = document ?? _appPowerPoint.ActivePresentation;
                if (oDoc == null)
                {
                    WelralinDebug.Instance.WriteLine("PowerPoint active presentation is null!", WELRALINTraceStatus.Exception);
                    return false;
                }
            }
            catch (Exception)
            {
                WelralinDebug.Instance.WriteLine("PowerPoint active presentation exception!", WELRALINTraceStatus.Exception);
                return false;
            }
            try
            {
                dynamic d = oDoc;
                var docId = _aDoc.ReadCustomDocumentProperty(d, "Welralin_DocID");
                // A presentation without Welralin_DocID gets a new GUID. It is marked saved so that
                // adding the ID alone does not trigger a save prompt.
                if (string.IsNullOrEmpty(docId))
                {
                    docId = Guid.NewGuid().ToString();
                    _aDoc.AddCustomProperty(ref d, "Welralin_DocID", docId);
                    oDoc.Saved = MsoTriState.msoTrue;
                }
                else
                {
                    // A document ID that is neither current nor found in DocumentInfoList falls
                    // through to the registration below, just like a new ID.
                    if (_infoCurrent == null || _infoCurrent.Guid != docId)
                    {
                        foreach (DocumentInfo li in Globals.Instance.DocumentInfoList)
                        {
                            if (li.Guid == docId)
                            {
                                // Switching makes the shared _docProp point to this document's own
                                // property list, so later edits go to that list.
                                _infoCurrent = li;
                                Globals.AGlobal._docProp = _infoCurrent.PropertiesList;
                                Globals.Instance.ApplicationApi.OriginalFileName = Path.Combine(_infoCurrent.OriginalPath, _infoCurrent.OriginalFileName);
                                return true;
                            }
                        }

                    }
                    else
                    {
                        // The already-current document is only marked as not closed; the false
                        // result tells the caller nothing was switched.
                        _infoCurrent.Closed = false;
                        return false;
                    }
                }

                // Get the Last Save Time (as displayed in the document properties dialog of MS Office apps)
                var systemDocProperties = oDoc.BuiltInDocumentProperties as DocumentProperties;
                // If the read below fails, lastSaveTime stays at default(DateTime).
                DateTime lastSaveTime = new DateTime();
                try
                {
                    if (systemDocProperties != null)
                    {
                        object lastSaveTimeValue = systemDocProperties["Last Save Time"].Value;
                        lastSaveTime = (DateTime)lastSaveTimeValue;

                    }

                }
                /* when document is being opened in read-only mode, the Last Save Time is equal to null, 
                 * an exception is thrown so we pass an initial date time */
                catch
                {

                }

                // UriToLocalFilePath converts the presentation's FullName to a local file path.
                // OriginalPath is taken from that path, or from FullName when the conversion
                // returns an empty string.
                _infoCurrent = new DocumentInfo(docId, WelralinRegistry.UriToLocalFilePath(oDoc.FullName, lastSaveTime), lastSaveTime);
                OriginalFileName = WelralinRegistry.UriToLocalFilePath(oDoc.FullName, lastSaveTime);
                _infoCurrent.OriginalPath = Path.GetDirectoryName(string.IsNullOrEmpty(OriginalFileName) ? oDoc.FullName : OriginalFileName);
                _infoCurrent.DocumentObject = oDoc;

                // The new info is added to the global list before its properties are filled.
                // _docProp then shares the same WelralinDocumentProperties instance.
                Globals.Instance.DocumentInfoList.Add(_infoCurrent);
                _infoCurrent.PropertiesList = new WelralinDocumentProperties { PropertyCollection = Globals.FillCustomProperties((DocumentProperties)oDoc.CustomDocumentProperties) };
                Globals.AGlobal._docProp = _infoCurrent.PropertiesList;

                // BackgroundWorker takes its synchronization context when RunWorkerAsync is
                // called. Setting a dispatcher context here posts RunWorkerCompleted to the
                // dispatcher thread, and the UI culture is saved for the worker thread to reuse.
                AsyncOperationManager.SynchronizationContext = new DispatcherSynchronizationContext();
                mainThreadCulture = Thread.CurrentThread.CurrentUICulture;
                using (BackgroundWorker bw = new BackgroundWorker())
                {
                    bw.DoWork += DocumentState_DoWork;
                    bw.RunWorkerCompleted += DocumentState_RunWorkerCompleted;
                    bw.RunWorkerAsync(_infoCurrent);
                }
                return true;
            }
            catch
            {
                WelralinDebug.Instance.WriteLine("PowerPoint SetDocumentInfo exception!", WELRALINTraceStatus.Exception);
                return false;
            }
        }

        #region BackgroudWorker
        /// <summary>
        /// Runs on a worker thread with the saved UI culture. It retries the document-state check
        /// for the DocumentInfo passed as the argument.
        /// </summary>
        private static void DocumentState_DoWork(object sender, DoWorkEventArgs e)
        {
            if (mainThreadCulture != null)
                Thread.CurrentThread.CurrentUICulture = mainThreadCulture;

            int numOfTries = 0;
            bool doLoop = false;
            // Up to 100 attempts with a 100 ms pause after each failure, as in Word, so a closed
            // presentation or a lasting failure ends the worker after about ten seconds with no
            // result. Every failed attempt is logged.
            while (!doLoop && numOfTries++ < 100)
            {
                try
                {
                    // The casts are inside the try, so an unexpected argument counts as a failed
                    // attempt and is retried.
                    var oDoc = (DocumentInfo)e.Argument;
                    Presentation document = (Presentation)oDoc.DocumentObject;

                    // A read-only presentation is marked saved, so PowerPoint treats it as having
                    // no unsaved changes.
                    if (document.ReadOnly == MsoTriState.msoTrue)
                    {
                        document.Saved = MsoTriState.msoTrue;
                    }

                    Globals.RunDocumentState(document.Name, oDoc.OriginalPath, false, null);

                    // The Presentation becomes the worker's Result for the completed handler. If
                    // every attempt fails, Result stays null.
                    e.Result = document;
                    doLoop = true;
                }
                catch (Exception ex)
                {
                    /* Note: PowerPoint is sometimes not available for gathering document props on opening of a new document
                     * so we retry until it succeeds or the attempts run out
                     * */
                    WelralinDebug.Instance.WriteLine("PowerPoint DocumentState_DoWork exception!  Reason: " + ex, WELRALINTraceStatus.Exception);
                    Thread.Sleep(100);
                }
            }
        }
        #endregion
    }
}
