/*
 * Reads and writes the document properties of the active Excel workbook: it blanks or deletes the
 * workbook names that hold property values, fills or resets the media picture shapes and
 * hyperlinks tied to connected objects, and turns SQL query results into custom properties. The
 * methods share state through `_infoCurrent` (connected objects, media items, read-only flag), the
 * global property collection `Globals.AGlobal._docProp`, and the `_aDoc`, `_aData`, `_appExcel`
 * and `_notification` helpers. Each query method runs its SQL through `_aData` and then calls
 * `CheckResult`, which reads the shared result object of that last query. `_silent` and
 * `_displayErrorMessage` carry state into `TerminateGetInfo`, which also resets `_silent`. The
 * fill passes scan first with a `HasAny...` check, so nothing changes when the workbook has
 * nothing to fill.
 */
namespace JaltaRix.ApplicationAPI
{
    using Welralin.Fnd.Base;
    using Welralin.Fnd.DataAccess;
    using DataAccess = JaltaRix.DataAccess;
    using Welralin.Fnd.Logic;
    using Welralin.Fnd.Office;
    using WelralinFndWPF.Notifications;
    using JaltaRix.Properties;
    using static Globals;

    using Microsoft.Office.Interop.Excel;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.IO.Packaging;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using IT = Microsoft.Office.Interop.Excel;

    using Name = Microsoft.Office.Interop.Excel.Name;
    using DataTable = System.Data.DataTable;
    using Office = Microsoft.Office.Core;

    /// <summary>
    /// The excel api.
    /// </summary>
    public partial class ExcelApi : WelralinBaseApi, IApplicationApi
    {
        /// <summary>
        /// Returns true when at least one row's ATTRIBUTE, prefixed with "UDA_", names a global
        /// property with a non-empty value. For example, ATTRIBUTE "COLOR" looks up "UDA_COLOR".
        /// </summary>
        private bool HasAnyUdaPropertyWithValue(DataTable udaTable)
        {
            // A null table and a table with no rows both count as having no values.
            if (udaTable == null || udaTable.Rows.Count == 0)
            {
                return false;
            }

            var hasValue = false;

            // Every row is visited, with no early exit. A row whose lookup throws is logged and
            // counts as empty, so one bad row cannot hide values found in other rows.
            foreach (var dr in udaTable.Rows)
            {
                try
                {
                    var udaAttr = ((DataRow)dr).Field<string>("ATTRIBUTE");

                    // Casting to object and calling ToString throws when the stored value is null.
                    // The catch below turns that into a logged miss for this row.
                    var udaValue = ((object)Globals.AGlobal._docProp.PropertyCollection.Value($"UDA_{udaAttr}")).ToString();

                    // Once any row sets this to true it stays true for the rest of the loop.
                    hasValue = hasValue || !string.IsNullOrEmpty(udaValue);
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine(ex.Message);
                }
            }

            return hasValue;
        }

        /// <summary>
        /// Rebuilds the custom property list from scratch. Every connected object that is
        /// unsupported or has a custom query gets its regular and then its custom properties
        /// written to the active workbook. The PERS and DOC objects are then handled on their own
        /// when they have a custom query, even if they are not in the connected objects list.
        /// </summary>
        private void AddUnSupportedAndCustomProperties()
        {
            // Cleared first so that entries from an earlier run are not kept alongside the new
            // ones.
            _infoCurrent.CustomPropertiesList.Clear();

            // An object qualifies if either test holds: it is not supported, or the service
            // reports a custom query for its Lu_Name.
            var notSupportedAndCustomLocations = _infoCurrent.ConnectedObjectsList.Where(o => !o.IsSupported || unSupportedObjectsService.HasCustomQuery(o.Lu_Name));

            foreach (WelralinConnectedObjects connection in notSupportedAndCustomLocations)
            {
                // Regular properties are written before custom ones for each object, in the same
                // order as for PERS and DOC below.
                unSupportedObjectsService.AddRegularProperties(connection, _appExcel.ActiveWorkbook, this._aDoc);
                unSupportedObjectsService.AddCustomProperties(connection, _appExcel.ActiveWorkbook, this._aDoc);
            }

            // The person and document-issue objects come from the global collection by prefix, not
            // from the current connected objects list.
            var personCo = ConnectedObjectCollection.GetConnectedObjectByPrefix("PERS");
            if (unSupportedObjectsService.HasCustomQuery(personCo.Lu_Name))
            {
                unSupportedObjectsService.AddRegularProperties(personCo, _appExcel.ActiveWorkbook, _aDoc);
                unSupportedObjectsService.AddCustomProperties(personCo, this._appExcel.ActiveWorkbook, _aDoc);
            }

            var docIssueCo = ConnectedObjectCollection.GetConnectedObjectByPrefix("DOC");
            if (unSupportedObjectsService.HasCustomQuery(docIssueCo.Lu_Name))
            {
                unSupportedObjectsService.AddRegularProperties(docIssueCo, _appExcel.ActiveWorkbook, _aDoc);
                unSupportedObjectsService.AddCustomProperties(docIssueCo, _appExcel.ActiveWorkbook, _aDoc);
            }
        }

        /// <summary>
        /// Shows the message on the notification only when not running silently. Silent runs report
        /// through the status bar in TerminateGetInfo instead.
        /// </summary>
        private void UpdateToastProgress(string msg, int pct)
        {
            if (!this._silent)
            {
                _notification.Message = msg;
            }
        }

        /// <summary>
        /// Ends an info run. It puts Excel and the thread back to the state the caller saved,
        /// reports the final message, and clears the silent flag. Because of that reset, it must be
        /// the last step of the run.
        /// </summary>
        private void TerminateGetInfo(Cursor cur, CultureInfo culture, IT.Application app, string msg)
        {
            // Screen updating is turned back on before messages are pumped, so Excel can repaint
            // during DoEvents.
            app.ScreenUpdating = true;
            _notification.Timeout = 5000;
            System.Windows.Forms.Application.DoEvents();
            // A stored error message takes priority over the normal message. Newlines are
            // flattened so the text fits on one line. For example, "Done\nRows: 3" becomes "Done -
            // Rows: 3".
            var msg1 = !string.IsNullOrEmpty(this._displayErrorMessage) ? this._displayErrorMessage : msg;
            msg1 = msg1.Replace("\n", " - ");
            if (this._silent)
            {
                // In silent mode only the first 255 characters reach the status bar. A
                // 300-character message loses its last 45 characters.
                app.StatusBar = msg1.Length > 255 ? msg1.Substring(0, 255) : msg1;
            }

            // Restores the cursor and culture that the caller captured before the run started.
            Cursor.Current = cur;
            Thread.CurrentThread.CurrentCulture = culture;
            if (this._aData != null)
            {
                if (!this._silent)
                {
                    // Globals.Msg gets the raw message with its newlines intact, not the flattened
                    // text. This happens only in non-silent runs where data access exists.
                    Globals.Msg = msg;
                    Globals.ErrorMessage = this._displayErrorMessage;
                }
            }

            // Resetting here means that every run defaults to non-silent unless the next caller
            // sets the flag again.
            _silent = false; //Reset value
        }

        /// <summary>
        /// Stamps the document with today's date as the "Welralin_Today" DATE property. It writes
        /// the property to the document and mirrors it, marked as updated, in the global
        /// collection. Any failure is logged as a warning and does not reach the caller.
        /// </summary>
        private void SetGeneralDocProperties(object doc)
        {
            try
            {
                // The date is written as an invariant-culture string, so the stored text does not
                // depend on the user's regional settings.
                this._aDoc.AddCustomProperty(ref doc, "Welralin_Today", DateTime.Today.ToString(CultureInfo.InvariantCulture), WELRALINDocPropType.DATE);
                var newProp = new WelralinDocProperty {
                    Name = "Welralin_Today",
                    Type = WELRALINDocPropType.DATE,
                    Value = Convert.ToDateTime(DateTime.Today),
                    Updated = true
                };
                // If the document write above throws, this add is skipped as well, so the
                // collection never gains a property the document lacks.
                Globals.AGlobal.DocProperties.PropertyCollection.Add(newProp);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Error setting Custom Property: " + ex.Message, WELRALINTraceStatus.WARNING);
            }
        }

        /// <summary>
        /// Puts back a calculation mode saved earlier, forces one full recalculation, and
        /// re-enables screen updating. It is the closing step of ClearDocumentProperties, which
        /// switches calculation to manual and turns screen updating off.
        /// </summary>
        private static void ReturnCalculate(Microsoft.Office.Interop.Excel.Application app, XlCalculation calculation)
        {
            using (new WelralinSwitchCulture())
            {
                app.Calculation = calculation;
                app.Calculate();
                app.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Blanks property values but keeps their workbook names, marks the document as not
        /// updated, and reports this on the status bar. On any connection other than VERSION_7, it
        /// also resets the viewer hyperlinks and media pictures and empties the related lists.
        /// </summary>
        public void ClearDocumentInfo()
        {
            // delete=false, all=false: each matching name has its value set to a blank instead of
            // being removed.
            this.ClearDocumentProperties(false, false);
            this.SetDocumentUpdated("0");
            using (new WelralinSwitchCulture())
            {
                this._appExcel.ScreenUpdating = true;
                this._appExcel.StatusBar = Resources.msgDocumentCleared;
            }

            // Hyperlink and media handling runs only when the connection version is not VERSION_7.
            if (Globals.AGlobal.Connection.IFSVersion != ADDOIFSVersion.VERSION_7)
            {
                // Clear media tab images and udpates documentinfo-configuration
                this.ClearHyperlinks();
                this.ClearMediaTabImages();
                this._infoCurrent.CustomPropertiesList.Clear();
                this._infoCurrent.ConnectedObjectsMediaLibraryItems.Clear();

            }
        }

        /// <summary>
        /// Turns viewer hyperlinks on every worksheet back into their encoded form. Read-only
        /// documents are left untouched, and non-worksheet sheets such as chart sheets are skipped
        /// by the cast.
        /// </summary>
        private void ClearHyperlinks()
        {
            if (_infoCurrent.IsReadOnly)
            {
                return;
            }

            foreach (var item in this._appExcel.Sheets)
            {
                var currentWorksheet = item as Worksheet;
                if (currentWorksheet == null)
                {
                    continue;
                }

                foreach (Hyperlink link in currentWorksheet.Hyperlinks)
                {
                    this.ClearHyperlink(link);
                }
            }
        }

        /// <summary>
        /// Converts a viewer link back to the encoded id form that the fill pass can resolve again.
        /// </summary>
        private void ClearHyperlink(Hyperlink hyperlink)
        {
            // Only links whose sub-address is "WELRALIN_SUPPORTED_HYPERLINK" are turned back from
            // viewer links; all other links are left as they are.
            if (hyperlink.SubAddress == null || !hyperlink.SubAddress.Equals("WELRALIN_SUPPORTED_HYPERLINK"))
            {
                // Ignore native excel links ( links with IFS internal url )
                return;
            }
           
            // If the address cannot be turned into an id, the result is empty and the link keeps
            // its current address and tooltip.
            var encodedHyperlink = UrlConfig.CreateHyperlinkIdFromUrl(hyperlink.Address);

            if (!string.IsNullOrEmpty(encodedHyperlink))
            {
                hyperlink.Address = encodedHyperlink;
                hyperlink.ScreenTip = Resources.lnkToolTipsEmpty;
            }
        }

        /// <summary>
        /// Replaces each media placeholder shape on every worksheet with the picture of its
        /// connected object, showing progress and a wait cursor for each sheet. The up-front check
        /// avoids touching the notification and cursor when no sheet has a placeholder.
        /// </summary>
        private void FillShapeControls(string msg)
        {
            if (!this.HasAnyShapeControlsToFill())
            {
                return;
            }

            foreach (var item in this._appExcel.Sheets)
            {
                var currentWorksheet = item as Worksheet;
                if (currentWorksheet == null)
                {
                    continue;
                }

                // The message grows by one line for each worksheet visited, because msg is
                // reassigned from its own value each time.
                msg = msg + "\n" + Resources.msgFillingMediaItems;
                this._notification.Message = msg;
                Cursor.Current = Cursors.WaitCursor;

                // The shape list is copied with ToList because FillShapeControl deletes each shape
                // and adds a new one, which changes the Shapes collection. An exception ends the
                // current sheet only, and the next sheet is still processed.
                try
                {
                    // iterate image controls
                    foreach (var shape in currentWorksheet.Shapes.Cast<Shape>().Where(c => c.Name.Contains(";ADDOMEDIA")).ToList())
                    {
                        this.FillShapeControl(shape, currentWorksheet);
                    }
                }
                catch (Exception ex)
                {
                    // Ignore this. Can happen if Picture file is not found
                }

                // Media items recorded by GetMediaLibraryItem are dropped after each sheet, so
                // they do not carry over to the next sheet.
                this._infoCurrent.ConnectedObjectsMediaLibraryItems.Clear();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Reports whether any worksheet has a shape whose name contains ";ADDOMEDIA". After the
        /// first match, the || skips enumerating the shapes of the remaining sheets.
        /// </summary>
        private bool HasAnyShapeControlsToFill()
        {
            var hasControls = false;

            foreach (var item in this._appExcel.Sheets)
            {
                Worksheet currentWorksheet = item as Worksheet;
                if (currentWorksheet == null)
                {
                    continue;
                }

                try
                {
                    hasControls = hasControls || currentWorksheet.Shapes.Cast<Shape>().Any(c => c.Name.Contains(";ADDOMEDIA"));
                }
                catch (Exception ex)
                {
                    // Ignore this. Can happen if Picture file is not found
                }
            }
            return hasControls;
        }

        /// <summary>
        /// Swaps one placeholder shape for the connected object's image, at the same position and
        /// size. It returns without changes when no media item or image is found, and logs any
        /// failure as a warning.
        /// </summary>
        private void FillShapeControl(Shape ctrl, Worksheet ws)
        {
            try
            {
                string shapeName = ctrl.Name;
                string shapeTitle = ctrl.Title;

                // Strips the marker suffix to get the connected object name. For example,
                // "CompanyLogo;ADDOMEDIA" loses its last 10 characters and becomes "CompanyLogo".
                string controlName = shapeName.Substring(0, shapeName.Length - ";ADDOMEDIA".Length);

                MediaLibraryItem item = GetMediaLibraryItem(controlName);
                if (item == null)
                {
                    return;
                }

                var image = item.GetImage();
                if (image == null)
                {
                    return;
                }

                var path = item.GetTempFileName();
                image.Save(path);

                // Geometry, name and title are read before Delete, because the shape cannot be
                // queried once it has been removed.
                var left = ctrl.Left;
                var top = ctrl.Top;
                var width = ctrl.Width;
                var height = ctrl.Height;

                ctrl.Delete();

                // LinkToFile is false and SaveWithDocument is true, so the picture is embedded and
                // does not depend on the temp file later.
                Shape s = ws.Shapes.AddPicture(path, Office.MsoTriState.msoFalse, Office.MsoTriState.msoTrue, left, top, width, height);
                // The original name is kept so the ";ADDOMEDIA" marker stays and later fill or
                // clear passes can find the picture again.
                s.Name = shapeName;
                s.Title = shapeTitle;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Impossible to add image to content control.\n " + ex.Message, WELRALINTraceStatus.WARNING);
            }
        }

        /// <summary>
        /// Fetches the media library item for a connected object name and records it against that
        /// object in the current info.
        /// </summary>
        private MediaLibraryItem GetMediaLibraryItem(string conObjName)
        {
            DataAccess da = new DataAccess();
            MediaLibraryItem im = null;
            im = da.GetMediaLibraryItem(conObjName, this, true);

            ConnectedObject co;
            // This name gets a new standalone connected object with the same Lu_Name and display
            // text, instead of being looked up or added in the global collection.
            if (conObjName.Equals("Pers_Default_Company_Media_Id", StringComparison.OrdinalIgnoreCase))
            {
                co = new ConnectedObject
                {
                    Lu_Name = "Pers_Default_Company_Media_Id",
                    DisplayText = "Pers_Default_Company_Media_Id"
                };
            }
            else
            {
                co = ConnectedObjectCollection.GetOrAddConnectedObjectByName(conObjName);
            }
            // Without a connected object, nothing is recorded and null is returned, even if an
            // item was fetched.
            if (co == null)
            {
                return null;
            }

            this._infoCurrent.AddImageToConnectedObjectMediaLibList(co, im);
            return im;
        }

        /// <summary>
        /// Rewrites the supported hyperlinks on every worksheet to point to the external viewer. It
        /// does nothing for read-only documents or when no supported link exists.
        /// </summary>
        private void FillAllHyperlinks()
        {
            if (this._infoCurrent.IsReadOnly)
            {
                return;
            }

            if (!this.HasAnyHyperlinksToFill())
            {
                return;
            }

            foreach (var item in this._appExcel.Sheets)
            {
                var currentWorksheet = item as Worksheet;
                if (currentWorksheet == null)
                {
                    continue;
                }

                foreach (Hyperlink link in currentWorksheet.Hyperlinks)
                {
                    this.FillHyperlink(link);
                }
            }
        }

        /// <summary>
        /// True when any worksheet hyperlink has the sub-address "WELRALIN_SUPPORTED_HYPERLINK".
        /// The &amp;&amp; binds tighter than ||, so each link is tested as a null check plus an
        /// equality check.
        /// </summary>
        private bool HasAnyHyperlinksToFill()
        {
            var hasLinks = false;

            foreach (var item in this._appExcel.Sheets)
            {
                var currentWorksheet = item as Worksheet;
                if (currentWorksheet == null)
                {
                    continue;
                }

                foreach (Hyperlink link in currentWorksheet.Hyperlinks)
                {
                    hasLinks = hasLinks || link.SubAddress != null && link.SubAddress.Equals("WELRALIN_SUPPORTED_HYPERLINK");
                }
            }

            return hasLinks;
        }

        /// <summary>
        /// Resolves one supported hyperlink into a viewer URL and re-creates it on the same cell
        /// range with the viewer tooltip.
        /// </summary>
        private void FillHyperlink(Hyperlink hyperlink)
        {
            // Ignore native excel links ( links with IFS internal url )
            if (hyperlink.SubAddress == null || !hyperlink.SubAddress.Equals("WELRALIN_SUPPORTED_HYPERLINK"))
            {
                return;
            }

            // An empty address, or an address that yields no URL, leaves the link unchanged.
            string allString = hyperlink.Address;

            if (string.IsNullOrEmpty(allString))
            {
                return;
            }

            string url = UrlConfig.GetUrlToExternalView(allString, this._infoCurrent);
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            var text = hyperlink.TextToDisplay;

            // The original display text is reused, so only the target and the tooltip change.
            this.AddHyperLink(hyperlink.Range, text, url, Resources.lnkToolTips, true);
        }

        /// <summary>
        /// Resets media pictures on the active sheet only, unlike the fill pass, which visits every
        /// worksheet. The media item list is emptied even when the active sheet is not a worksheet.
        /// </summary>
        private void ClearMediaTabImages()
        {
            var currentWorksheet = ((Workbook)this.CurrentDocument()).ActiveSheet as Worksheet;
            if (currentWorksheet != null)
            {
                // iterate image controls
                var shapes = currentWorksheet.Shapes.Cast<Shape>().Where(c => c.Name.Contains(";ADDOMEDIA")).ToList();
                // The shapes were copied into a list first because ClearShapeControl deletes and
                // re-adds each one.
                foreach (var shape in shapes)
                {
                    ClearShapeControl(shape, currentWorksheet);
                }
            }

            _infoCurrent.ConnectedObjectsMediaLibraryItems.Clear();
        }

        /// <summary>
        /// Replaces one media picture with the grey placeholder, keeping its position, size, name
        /// and title so that a later fill can find it again. Failures are logged as warnings.
        /// </summary>
        private void ClearShapeControl(Shape contentControl, Worksheet ws)
        {
            try
            {
                var left = contentControl.Left;
                var top = contentControl.Top;
                var width = contentControl.Width;
                var height = contentControl.Height;
                var shapeName = contentControl.Name;
                var shapeTitle = contentControl.Title;

                contentControl.Delete();
                // The placeholder path is fetched after the delete. If this throws, the original
                // shape is already gone and the failure is only logged.
                string path = this.GetDefaultPicturePath();

                Shape s = ws.Shapes.AddPicture(path, Office.MsoTriState.msoFalse, Office.MsoTriState.msoTrue, left, top, width, height);
                s.Name = shapeName;
                s.Title = shapeTitle;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Impossible to add image to content control.\n " + ex.Message, WELRALINTraceStatus.WARNING);
            }
        }

        /// <summary>
        /// Returns the path of a shared placeholder image in the temp folder. The image is created
        /// only when the file is missing and is reused on every later call.
        /// </summary>
        private string GetDefaultPicturePath()
        {
            string path = Path.GetTempPath() + "addobackgound.jpg";
            if (!File.Exists(path))
            {
                // The placeholder is a 20 by 20 bitmap filled light grey. AddPicture then
                // stretches it to the size of the shape it replaces.
                using (Bitmap b = new Bitmap(20, 20))
                {
                    Graphics g = Graphics.FromImage(b);
                    g.Clear(Color.LightGray);
                    b.Save(path);
                }
            }
            return path;
        }

        /// <summary>
        /// Deletes tagged property names instead of blanking them. all=true removes every tagged
        /// name outside the exclude list, while all=false limits deletion to names that match a
        /// property in the global collection.
        /// </summary>
        public void DeleteDocumentProperties(bool all)
        {
            using (new WelralinSwitchCulture())
            {
                this.ClearDocumentProperties(true, all);
                this._appExcel.ScreenUpdating = true;
                this._appExcel.StatusBar = "Document properties deleted!";
            }
        }

        /// <summary>
        /// Walks all workbook names and blanks or deletes the ones that hold document properties,
        /// then empties or clears the global collection. Calculation is set to manual during the
        /// walk, and the saved mode is put back at the end by ReturnCalculate.
        /// </summary>
        private void ClearDocumentProperties(bool delete, bool all)
        {
            using (new WelralinSwitchCulture())
            {
                // Screen updating stays off until ReturnCalculate turns it back on after the loop.
                this._appExcel.ScreenUpdating = false;
                // Connected objects are dropped in every mode, before any name is touched.
                this._infoCurrent.ConnectedObjectsList.Clear();
                var excludeCell = Globals.PropertiesExcludeList;
                var currentWorkBook = this._appExcel.ActiveWorkbook;
                var cal = currentWorkBook.Application.Calculation;

                // Manual calculation stops each name change from triggering a recalculation. The
                // saved mode is restored once at the end.
                currentWorkBook.Application.Calculation = XlCalculation.xlCalculationManual;

                // Names is 1-based and deleting an item shifts the higher indexes down, so the
                // loop counts down from Count to 1. With 3 names, deleting index 3 leaves indexes
                // 1 and 2 valid for the next steps.
                for (var name = currentWorkBook.Names.Count; name > 0; name--)
                {
                    string currentName = string.Empty;
                    try
                    {
                        var nameItem = currentWorkBook.Names.Item(name);
                        currentName = nameItem.Name;
                        // "{0}_XML_GUID" with its first three characters removed is "_XML_GUID".
                        // Any name containing it is kept in every mode.
                        if (currentName.Contains("{0}_XML_GUID".Remove(0, "{0}".Length)))
                        {
                            // We don't want to delete this name
                            continue;
                        }

                        // Deleting everything removes only names tagged with the "WelralinOAS"
                        // comment that are not in the exclude list and not "_xlfn" names; names
                        // the add-in did not tag stay.
                        if (all && delete)
                        {
                            // Obs! We try to remove all but ingored EXCEL-properties)
                            if (
                                excludeCell.IndexOf(currentName, StringComparison.InvariantCultureIgnoreCase) < 0 &&
                                !currentName.StartsWith("_xlfn") &&
                                !currentName.Contains("{0}_XML_GUID".Remove(0, "{0}".Length))
                                 && nameItem.Comment == "WelralinOAS"
                                )
                            {
                                nameItem.Delete();
                            }
                        }
                        else
                        {
                            // Only names that match a property in the global collection are
                            // candidates in this branch. Other names are left alone.
                            WelralinDocProperty prop = Globals.AGlobal._docProp.PropertyCollection.Item(currentName);
                            bool updated = true;
                            // Only when the matched property has an empty Name does its Updated
                            // flag decide. Otherwise the name is treated as updated.
                            if (prop != null && string.IsNullOrEmpty(prop.Name))
                            {
                                // Remove xml properties unless they are updated (this means that they belong to the current info)
                                updated = prop.Updated;
                            }
                            else
                            {
                                updated = true;
                            }

                            // All conditions must hold: a matching property, not a named range,
                            // updated, not in the exclude list (case-insensitive), not an "_xlfn"
                            // name, and not an XML GUID name.
                            if (
                                prop != null &&
                                !nameItem.IsNamedRange() &
                                updated &&
                                excludeCell.IndexOf(currentName, StringComparison.InvariantCultureIgnoreCase) < 0 &&
                                !currentName.StartsWith("_xlfn") &&
                                !currentName.Contains("{0}_XML_GUID".Remove(0, "{0}".Length))
                                )
                            {
                                // A delete still requires the "WelralinOAS" tag; a clear does not.
                                if (delete)
                                {
                                    if (nameItem.Comment == "WelralinOAS")
                                    {
                                        nameItem.Delete();
                                    }
                                }
                                else
                                {
                                    // Clearing writes a single space, so the name stays defined
                                    // but shows no value.
                                    nameItem.Value = " ";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one name is logged with that name, and the loop continues
                        // with the next lower index.
                        string error = string.Format("Error clearing/deleting property '{0}': {1}", currentName, ex.Message);
                        WelralinDebug.Instance.WriteLine(error, WELRALINTraceStatus.ERROR);
                    }
                }

                // Deleting passes the exclude list to Empty. Clearing calls Clear with no
                // arguments.
                if (delete)
                {
                    Globals.AGlobal._docProp.Empty(excludeCell);
                }
                else
                {
                    Globals.AGlobal._docProp.Clear();
                }
                ReturnCalculate(currentWorkBook.Application, cal);
            }
        }

        /// <summary>
        /// The is connected.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <returns>
        /// The is connected.
        /// </returns>
        public bool IsConnected(string name)
        {
            // True when a connected object in the current info has exactly this Lu_Name. The ==
            // comparison is ordinal and case-sensitive.
            return this._infoCurrent.ConnectedObjectsList.Any(item => item.Lu_Name == name);
        }

        /// <summary>
        /// Removes protection from the current workbook and then from each of its worksheets,
        /// passing no password. Chart sheets are skipped, and nothing happens when there is no
        /// current document.
        /// </summary>
        public void UnprotectDocument()
        {
            if (this.CurrentDocument() == null)
            {
                return;
            }

            //The code below is needed for older Excel-documents to work 
            var doc = (Workbook)this.CurrentDocument();
            doc.Unprotect(Type.Missing);

            foreach (var item in doc.Sheets)
            {
                var ws = item as Worksheet;
                if (ws == null)
                {
                    continue;
                }

                ws.Unprotect(Type.Missing);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether screen updating.
        /// </summary>
        public bool ScreenUpdating
        {
            // Reads Excel's flag within a culture switch. Any failure of the call returns false.
            get
            {
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        return this._appExcel.ScreenUpdating;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            // Failures when setting the flag are swallowed, so callers cannot tell whether the
            // change took effect.
            set
            {
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        this._appExcel.ScreenUpdating = value;
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }

        /// <summary>
        /// The check result.
        /// </summary>
        /// <param name="tbl">
        /// The tbl.
        /// </param>
        private void CheckResult(DataTable tbl)
        {
            // Reads the shared result of the last query run through `_aData`, so it must be called
            // right after that query. On success it stores the row count, which is 0 for a null
            // table, and clears the error message. On failure, `_rowCount` keeps its previous
            // value.
            if (this._aData.DataAccess._result.Success)
            {
                this._rowCount = tbl != null ? tbl.Rows.Count : 0;
                this._displayErrorMessage = string.Empty;
            }
            else
            {
                // LastMessage2 is preferred. The last error message is used only when LastMessage2
                // is exactly the empty string.
                this._displayErrorMessage = this._aData.DataAccess._result.LastMessage2 == string.Empty
                                                ? this._aData.DataAccess._result.LastErrorMessage
                                                : this._aData.DataAccess._result.LastMessage2;
            }
        }

        /// <summary>
        /// The read doc property.
        /// </summary>
        /// <param name="doc">
        /// The doc.
        /// </param>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        /// <returns>
        /// The read doc property.
        /// </returns>
        public string ReadDocProperty(object doc, string propertyName)
        {
            // Delegates directly to the document helper for the given workbook object.
            return this._aDoc.ReadCustomDocumentProperty(doc, propertyName);
        }

        /// <summary>
        /// The insert doc property.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="propName">
        /// The prop name.
        /// </param>
        private void InsertDocProperty(string value, string propName)
        {
            // Replaces a string custom property on the active workbook and records it, marked as
            // updated, in the global collection.
            var prop = new WelralinDocProperty
            {
                Name = propName,
                Type = WELRALINDocPropType.STRING,
                Updated = true,
                Value = value
            };

            object doc = this._appExcel.ActiveWorkbook;
            try
            {
                // The old property is deleted first. A failed delete, for example when the
                // property does not exist yet, is only logged.
                this._aDoc.DeleteCustomProperty(ref doc, prop.Name);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Ignoring possible exception: " + ex.Message, WELRALINTraceStatus.WARNING);
            }
            finally
            {
                // Because this runs in finally, the new value is written whether or not the delete
                // succeeded.
                this._aDoc.AddCustomProperty(ref doc, prop.Name, (string)prop.Value);
                Globals.AGlobal._docProp.PropertyCollection.Add(prop);
            }
        }

        /// <summary>
        /// The set built in properties.
        /// </summary>
        /// <param name="wb">
        /// The wb.
        /// </param>
        private void SetBuiltInProperties(object wb)
        {
            // Copies values into the workbook's built-in properties: Company from configuration,
            // Title, Author (DOC_CREATED_BY), Category (DOC_CLASS_DESCRIPTION) and Comments. Each
            // one is set only when its source is non-empty, so existing built-in values are kept
            // otherwise.
            var company = Globals.AGlobal.Configuration.Company;
            if (!string.IsNullOrEmpty(company))
            {
                this._aDoc.SetBuiltInProperty(ref wb, "Company", company);
            }

            var title = (string)Globals.AGlobal._docProp.PropertyCollection.Value(DocTitleName);
            if (!string.IsNullOrEmpty(title))
            {
                this._aDoc.SetBuiltInProperty(ref wb, "Title", title);
            }

            var author = (string)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_CREATED_BY");
            if (!string.IsNullOrEmpty(author))
            {
                this._aDoc.SetBuiltInProperty(ref wb, "Author", author);
            }

            var category = (string)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_CLASS_DESCRIPTION");
            if (!string.IsNullOrEmpty(category))
            {
                this._aDoc.SetBuiltInProperty(ref wb, "Category", category);
            }

            // The document title info feeds the built-in Comments property.
            var docTitleInfo = (string)Globals.AGlobal._docProp.PropertyCollection.Value(DocTitleInfoName);
            if (!string.IsNullOrEmpty(docTitleInfo)) {
                this._aDoc.SetBuiltInProperty(ref wb, "Comments", docTitleInfo);
            }
        }

        /// <summary>
        /// The get connected object value.
        /// </summary>
        /// <param name="luName">
        /// The lu name.
        /// </param>
        /// <returns>
        /// The get connected object value.
        /// </returns>
        public string GetConnectedObjectValue(string luName)
        {
            // Returns an empty string when there is no current info.
            if (this._infoCurrent == null)
            {
                return string.Empty;
            }

            return this._infoCurrent.GetConnectedObjectValue(luName);
        }

        /// <summary>
        /// Escapes a value that is placed inside a quoted SQL literal.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The escaped value.
        /// </returns>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles each single quote so the value stays inside its quoted literal. For example,
            // O'Brien becomes O''Brien. Null stays null, and string.Replace with a null
            // replacement removes the placeholder entirely.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The get employee person.
        /// </summary>
        /// <param name="wb">
        /// The wb.
        /// </param>
        /// <param name="companyId">
        /// The company id.
        /// </param>
        /// <param name="empNo">
        /// The emp no.
        /// </param>
        private void GetEmployeePerson(object wb, string companyId, string empNo)
        {
            try
            {
                // Parameters are cleared because this query is built by text substitution and
                // passes no bind values.
                this._aData.Parameters.Clear();
                var appOwner = Globals.AGlobal._gConnection.AppOwner;

                // VERSION_7 and VERSION_8 connections use the SelectCompanyPerson template, and
                // all other versions use the Ifs9 template. The app owner is inserted unescaped,
                // while the company id and employee number are escaped.
                var empQuery = Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VERSION_7 || Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VERSION_8
                    ? Welralin.Fnd.Logic.Properties.Resources.SelectCompanyPerson.Replace("{APPOWNER}", appOwner).Replace("{COMP_ID}", EscapeSqlLiteral(companyId)).Replace("{EMP_NO}", EscapeSqlLiteral(empNo))
                    : Welralin.Fnd.Logic.Properties.Resources.SelectCompanyPersonIfs9.Replace("{APPOWNER}", appOwner).Replace("{COMP_ID}", EscapeSqlLiteral(companyId)).Replace("{EMP_NO}", EscapeSqlLiteral(empNo));
                // The result rows become custom properties in both the workbook and the global
                // collection. Exceptions in this method are logged and not rethrown.
                using (DataTable tbl = this._aData.RunSQLQuery(empQuery))
                {
                    this._aDoc.AddCustomPropertyColl(ref wb, tbl, ref Globals.AGlobal._docProp);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The get document issue.
        /// </summary>
        /// <param name="wb">
        /// The wb.
        /// </param>
        private void GetDocumentIssue(object wb)
        {
            // Looks up the document issue by class, number, revision and sheet taken from the
            // global collection, and adds the issue and letter data as custom properties. It has
            // no catch, so failures reach the caller.
            var appOwner = Globals.AGlobal._gConnection.AppOwner;

            // ToString throws when any of these four values is null, which stops the method before
            // any query runs.
            var docClass = EscapeSqlLiteral(((object)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_CLASS")).ToString());
            var docNumber = EscapeSqlLiteral(((object)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_NUMBER")).ToString());
            var docRevision = EscapeSqlLiteral(((object)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_REVISION")).ToString());
            var docSheet = EscapeSqlLiteral(((object)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_SHEET")).ToString());

            // Any version other than VERSION_7 uses the general template. These templates take
            // {IFSAPP} instead of {APPOWNER}.
            var docQuery = Globals.AGlobal.Connection.IFSVersion != ADDOIFSVersion.VERSION_7
                ? Welralin.Fnd.Logic.Properties.Resources.SelectDocumentIssue
                    .Replace("{IFSAPP}", appOwner)
                    .Replace("{DOC_CLASS}", docClass)
                    .Replace("{DOC_NUMBER}", docNumber)
                    .Replace("{DOC_REVISION}", docRevision)
                    .Replace("{DOC_SHEET}", docSheet)
                : Welralin.Fnd.Logic.Properties.Resources.SelectDocumentIssueIfs7
                    .Replace("{IFSAPP}", appOwner)
                    .Replace("{DOC_CLASS}", docClass)
                    .Replace("{DOC_NUMBER}", docNumber)
                    .Replace("{DOC_REVISION}", docRevision)
                    .Replace("{DOC_SHEET}", docSheet);
            using (DataTable tbl = this._aData.RunSQLQuery(docQuery))
            {
                this._aDoc.AddCustomPropertyColl(ref wb, tbl, ref Globals.AGlobal._docProp);

                // SingleOrDefault finds the title-info column by exact name. It throws only if two
                // columns share that name.
                var c = tbl.Columns.Cast<DataColumn>().SingleOrDefault(col => col.ColumnName == DocTitleInfoName);
                // When the first row's title info is longer than MaxLength, a note with the length
                // is written to the debug log.
                if (c != null && tbl.Rows.Count > 0 && tbl.Rows[0][c].ToString().Length > WelralinDocProperty.MaxLength)
                {
                    WelralinDebug.Instance.WriteLine("Property " + DocTitleInfoName + " was truncated. Length: " + tbl.Rows[0][c].ToString().Length + " characters");
                }

                CheckResult(tbl);
            }

            // Parameters are cleared again before the letter-data queries.
            this._aData.Parameters.Clear();
            // Only a VERSION_7 connection runs this extra letter-data query. Its second argument
            // is true, unlike the other queries in this method.
            if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VERSION_7)
                using (DataTable tbl = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectLetterDataIFS7.Replace("{APPOWNER}", appOwner), true))
                {
                    // An empty or null result adds nothing, so existing properties are not
                    // touched.
                    if (tbl != null && tbl.Rows.Count > 0)
                        this._aDoc.AddCustomPropertyColl(ref wb, tbl, ref Globals.AGlobal._docProp);
                }

            // Letter_Format is always the same for IFS7 and IFS8
            docQuery = Welralin.Fnd.Logic.Properties.Resources.SelectLetterDataCommon
                .Replace("{IFSAPP}", appOwner)
                .Replace("{DOC_CLASS}", docClass)
                .Replace("{DOC_NUMBER}", docNumber)
                .Replace("{DOC_REVISION}", docRevision)
                .Replace("{DOC_SHEET}", docSheet);
            using (DataTable tbl = this._aData.RunSQLQuery(docQuery))
            {
                if (tbl != null && tbl.Rows.Count > 0)
                    this._aDoc.AddCustomPropertyColl(ref wb, tbl, ref Globals.AGlobal._docProp);
            }

            // Adds excepted properties
            this._aDoc.AddCustomProperty(ref wb, "Welralin_DocClass", (string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass"));

            // Language and format size are always written to the document. A missing value becomes
            // an empty string, which keeps these property names present.
            var docLang = (string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocLanguage");
            var docSize = (string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocFormatSize");

            this._aDoc.AddCustomProperty(ref wb, "Welralin_DocLanguage", docLang ?? string.Empty);
            this._aDoc.AddCustomProperty(ref wb, "Welralin_DocFormatSize", docSize ?? string.Empty);
        }

        /// <summary>
        /// The get customer order line info.
        /// </summary>
        /// <param name="wb">
        /// The wb.
        /// </param>
        /// <param name="orderNo">
        /// The order no.
        /// </param>
        /// <param name="lineNo">
        /// The line no.
        /// </param>
        /// <param name="lineItemNo">
        /// The line item no.
        /// </param>
        /// <param name="relNo">
        /// The rel no.
        /// </param>
        private void GetCustomerOrderLineInfo(object wb, string orderNo, string lineNo, string lineItemNo, string relNo)
        {
            // Adds the properties of a single customer order line to the workbook and the global
            // collection, then records the query outcome.
            this._aData.Parameters.Clear();
            var appOwner = Globals.AGlobal._gConnection.AppOwner;
            // The four line keys are escaped before substitution, and the app owner is not. A null
            // key removes its placeholder from the query text.
            var custOrdLineQuery = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerOrderLine
                .Replace("{IFSAPP}", appOwner)
                .Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo))
                .Replace("{REL_NO}", EscapeSqlLiteral(relNo))
                .Replace("{LINE_NO}", EscapeSqlLiteral(lineNo))
                .Replace("{LINE_ITEM_NO}", EscapeSqlLiteral(lineItemNo));
            using (DataTable tbl = this._aData.RunSQLQuery(custOrdLineQuery))
            {
                this._aDoc.AddCustomPropertyColl(ref wb, tbl, ref Globals.AGlobal._docProp);
                CheckResult(tbl);
            }
        }
    }
}
