/*
 * Runs the steps that follow a finished document-state check on a PowerPoint presentation, links
 * named custom document properties to custom XML parts, swaps signature shapes for pictures, and
 * exports the presentation to PDF. After the check, a presentation created from a template first
 * gets its template and technical-characteristic properties. The current document info then drives
 * a revision comparison, the automatic property update and a read-only reopen. For presentations
 * of the Spp document type, a background worker then polls CanCheckIn and restarts itself after
 * each change. The fields _templateInfo, _infoCurrent, SaveOperation and the global property
 * collection in Globals.AGlobal._docProp are shared between these steps.
 */
#region Imports
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Xml.Serialization;
using Welralin.Fnd.Base;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Library;
using Welralin.Fnd.Office;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using JaltaRix.Result;
using JaltaRix.OfficeUI;
using JaltaRix.DocumentFactory;
using JaltaRix.Properties;
using ContentControl = System.Windows.Controls.ContentControl;
using CustomProperties = Microsoft.Office.Core.DocumentProperties;
using Office = Microsoft.Office.Core;
using Task = System.Threading.Tasks.Task;
using MessageBox = System.Windows.Forms.MessageBox;
using WelralinFndWPF.Notifications;
using System.Windows.Interop;
using JaltaRix.ApplicationAPI;
using System.Windows.Media.Effects;
using Drawing = System.Drawing;
#endregion

namespace JaltaRix.ApplicationAPI
{
    public partial class PowerPointApi : WelralinBaseApi, IApplicationApi
    {
        /// <summary>
        /// Reading e.Result rethrows if the worker ended with an error or was cancelled. The order
        /// matters: template properties are stamped first, then UpdateDocumentState runs, and only
        /// then the revision, auto-update, read-only and Spp steps run, each of which needs
        /// _infoCurrent.
        /// </summary>
        private void DocumentState_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var pres = (Microsoft.Office.Interop.PowerPoint.Presentation)e.Result;
            // A worker that ran out of attempts passes no presentation, and nothing is read then.
            if (pres == null)
                return;

            // _templateInfo is cleared below whether or not the names match, so template data is
            // applied to at most one completed presentation.
            if (_templateInfo != null)
            {
                // Only the file name is compared, ignoring case, so "Report.pptx" matches
                // "REPORT.PPTX"; a different presentation finishing first drops the template data
                // unused.
                if (String.Equals(_templateInfo.LocalFileName, pres.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    var oData = new DataAccess();
                    var aDoc = new WelralinDocument(Application());
                    object oDoc = pres;
                    using (DataTable dtTabCha = oData.GetTechnicalCharacteristics(_templateInfo.Class, _templateInfo.FormatSize))
                    {
                        // Properties are stamped and the notification is prepared only when the
                        // query returns at least one row; a null or empty table skips straight to
                        // the two entries added after the using block.
                        if (dtTabCha != null && dtTabCha.Rows.Count > 0)
                        {
                            // The timeout is 5000 ms, which is five seconds; the message
                            // placeholder receives the row count, so three rows give a message
                            // built with 3.
                            _notification.Timeout = 5000;
                            _notification.Heading = Resources.hdrToastGetInfo_Text.ToUpper();
                            _notification.Subheading = Resources.titleTechnicalCharacteristics;
                            _notification.Message = String.Format(Resources.msgTechnicalCharacteristicsNumber, dtTabCha.Rows.Count);

                            // set new document properties:
                            aDoc.SetCustomProperty(ref oDoc, "DocNo", _templateInfo.No);

                            aDoc.SetCustomProperty(ref oDoc, "DocClass", _templateInfo.Class);

                            aDoc.SetCustomProperty(ref oDoc, "DocSheet", _templateInfo.Sheet);

                            aDoc.SetCustomProperty(ref oDoc, "DocRevision", _templateInfo.Rev);

                            aDoc.SetCustomProperty(ref oDoc, "DocFormat", _templateInfo.FormatSize);

                            // FromTemplate is written into the file, while CreateNewDocument goes
                            // only into the in-memory global collection.
                            aDoc.SetCustomProperty(ref oDoc, "FromTemplate", "1");
                            Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty("CreateNewDocument", "1", WELRALINDocPropType.Text, false));

                            // FillCharacteristics runs inside the using block, while the table is
                            // still alive.
                            FillCharacteristics(dtTabCha);

                            // default documentclass and format (from templates)
                            aDoc.SetCustomProperty(ref oDoc, "Welralin_DocClass", _templateInfo.Class);
                            aDoc.SetCustomProperty(ref oDoc, "Welralin_DocFormatSize", _templateInfo.FormatSize);
                            aDoc.SetCustomProperty(ref oDoc, "Welralin_DocLanguage", _templateInfo.Language);

                            // These entries mirror the file properties just written into the
                            // global collection.
                            Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty("Welralin_DocClass", _templateInfo.Class, WELRALINDocPropType.Text, true, true));
                            Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty("Welralin_DocFormatSize", _templateInfo.FormatSize, WELRALINDocPropType.Text, true, true));
                            Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty("Welralin_DocLanguage", _templateInfo.Language, WELRALINDocPropType.Text, true, true));

                            // The info fetch runs only after every template property has been
                            // written to the file.
                            GetDocumentInfo(true);

                            Events.Instance.InvokeOnGetInfo();
                        }
                    }

                    // These two entries are added even when no characteristics were found, so
                    // class and format reach the global collection for an empty table too; the
                    // language entry is added only in the branch above.
                    Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty("Welralin_DocClass", _templateInfo.Class, WELRALINDocPropType.Text, true, true));
                    Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty("Welralin_DocFormatSize", _templateInfo.FormatSize, WELRALINDocPropType.Text, true, true));
                }
                _templateInfo = null;
            }

            // This runs for every completion that carries a presentation, whether or not it came
            // from a template.
            UpdateDocumentState();

            // Without current document info, no revision check, auto-update, read-only reopen or
            // Spp polling happens.
            if (_infoCurrent == null)
                return;

            try
            {
                // A COM failure while reading DOC_REVISION is only logged, and the remaining steps
                // still run.
                var revProperty = (DocumentProperty)((Microsoft.Office.Core.DocumentProperties)(pres).CustomDocumentProperties)
                    .Cast<DocumentProperty>().FirstOrDefault(p => p.Name == "DOC_REVISION");

                // The revision is updated only when the file has DOC_REVISION and the info has a
                // revision that differs. For example, "B" in the file against "C" in the info sets
                // UpdateRevision and calls UpdateDocumentRevision. The comparison is ordinal and
                // case-sensitive.
                if (revProperty != null && !string.IsNullOrEmpty(_infoCurrent.DocRevision))
                {
                    string docRevision = revProperty.Value.ToString();

                    if (!string.IsNullOrEmpty(_infoCurrent.DocRevision))
                    {
                        if (docRevision != _infoCurrent.DocRevision)
                        {
                            _infoCurrent.UpdateRevision = true;
                            UpdateDocumentRevision();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("GetCustomProperty exception: " + ex);
            }

            if (!_infoCurrent.IsReadOnly)
            {
                // The automatic property update writes to the document, so it runs only for
                // documents that are not read-only.
                CheckAutomaticPropertyUpdate(pres);
            }

            try
            {
                // When the info marks an Ifs document as read-only but the presentation was opened
                // writable, it is closed and reopened from its full name with ReadOnly true,
                // Untitled false and WithWindow true.
                if (_infoCurrent.IsReadOnly && _infoCurrent.IsIfsDocument && pres.ReadOnly != MsoTriState.msoTrue)
                {
                    string fn = pres.FullName;
                    pres.Close();
                    _appPowerPoint.Presentations.Open(fn, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoTrue);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Set read-only exception: " + ex);
            }

            // Passes false here; the Spp completion handler passes true once the check-in state
            // has changed.
            InvokeOnWindowActivate(false);

            // DocType is tested as a bit flag, so a combined type that includes Spp also starts
            // the polling.
            if ((Globals.GetDocumentType() & DocType.Spp) == DocType.Spp)
            {
                WelralinDebug.Instance.WriteLine("[DocumentState_RunWorkerCompleted] running first BackgroundWorker");
                using (var bw = new BackgroundWorker())
                {
                    bw.DoWork += CheckSppState_DoWork;
                    bw.RunWorkerCompleted += CheckSppState_RunWorkerCompleted;
                    bw.RunWorkerAsync(pres);
                }
            }
        }

        /// <summary>
        /// This runs on the worker thread. It reads CanCheckIn once, then polls until the value
        /// changes, and then reruns the document state. Result is the presentation on success. It
        /// stays null when the first read fails with an error other than 0x80004005 or when any
        /// exception escapes, which stops the cycle in the completion handler.
        /// </summary>
        private void CheckSppState_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var wb = ((Microsoft.Office.Interop.PowerPoint.Presentation)e.Argument);

                bool canCheckin;
                try
                {
                    canCheckin = wb.CanCheckIn();
                    WelralinDebug.Instance.WriteLine("[CheckSppState_DoWork] CanCheckin: " + canCheckin, WELRALINTraceStatus.WelralinTraceMessage);
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("[CheckSppState_DoWork] CanCheckin exception: " + ex, WELRALINTraceStatus.WelralinTraceException);

                    // The HRESULT is found by searching the exception text, and that case counts
                    // as "cannot check in" rather than as a failure.
                    if (ex.ToString().Contains("0x80004005")) // unspecified problem
                    {
                        canCheckin = false;
                    }
                    else
                    {
                        e.Result = null;
                        return;
                    }
                }

                // The loop ends as soon as a poll returns a value different from the first
                // reading. For example, true at first and false after a checkout ends it after one
                // 1-second sleep. If the first reading was true, an 0x80004005 error sets
                // canCheckin to false and ends the loop when the last poll still held true. If the
                // first reading was false, that error keeps both values equal, so polling goes on.
                // Any other error adds a 2-second wait to the 1-second sleep.
                var canCurrent = canCheckin;
                while (canCheckin == canCurrent)
                {
                    try
                    {
                        Thread.Sleep(1000);
                        canCurrent = wb.CanCheckIn();
                    }
                    catch (Exception ex)
                    {
                        if (ex.ToString().Contains("0x80004005")) // unspecified problem
                        {
                            canCheckin = false;
                        }
                        else
                        {
                            WelralinDebug.Instance.WriteLine("[CheckSppState_DoWork] WAITING... " + ex, WELRALINTraceStatus.WelralinTraceWarning);
                            Thread.Sleep(2000);
                        }
                    }
                }
                WelralinDebug.Instance.WriteLine("[CheckSppState_DoWork] running DocumentState");
                Globals.RunDocumentState(wb.Name, wb.Path, false, null);
                // Result is set only after the state has changed and the document state has been
                // rerun, which tells the completion handler to restart the worker.
                e.Result = wb;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("[CheckSppState_DoWork] exception: " + ex, WELRALINTraceStatus.WelralinTraceException);
            }
        }

        /// <summary>
        /// A null result ends the polling cycle. Otherwise the state is refreshed, window
        /// activation is raised with true, and the same worker is restarted with the presentation,
        /// so polling repeats after each CanCheckIn change.
        /// </summary>
        private void CheckSppState_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                var pres = (Microsoft.Office.Interop.PowerPoint.Presentation)e.Result;
                if (pres == null)
                {
                    WelralinDebug.Instance.WriteLine("[CheckSppState_RunWorkerCompleted]: presentation is null", WELRALINTraceStatus.WelralinTraceException);
                    return;
                }

                UpdateDocumentState();

                InvokeOnWindowActivate(true);

                var bw = ((BackgroundWorker)sender);
                WelralinDebug.Instance.WriteLine("[CheckSppState_RunWorkerCompleted] running BackgroundWorker. IsBusy = " + bw.IsBusy);
                // RunWorkerAsync throws InvalidOperationException on a worker that is still busy,
                // so the restart happens only when it is idle.
                if (!bw.IsBusy)
                {
                    bw.RunWorkerAsync(pres);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("[CheckSppState_RunWorkerCompleted] exception: " + ex, WELRALINTraceStatus.WelralinTraceException);
            }
        }

        /// <summary>
        /// Only the value "0" in Welralin_DocUpdated triggers the update; a missing property reads
        /// as "" and only gets logged. If the connection is missing or down, the code waits up to 5
        /// × 200 ms = 1 s while a logon is in progress, then calls LogOn. After a successful fetch,
        /// the property is set to "1", so later activations skip the update.
        /// </summary>
        private void CheckAutomaticPropertyUpdate(Microsoft.Office.Interop.PowerPoint.Presentation pres)
        {
            bool autoSuccess = true;
            // This text is logged when the property is not "0" or the logon fails. For example, a
            // value of "1" logs "Auto-update (Welralin_DocUpdated = 1): Document info not
            // executed".
            string error = "Document info not executed";

            string autoUpdate = _aDoc.ReadCustomDocumentProperty(pres, "Welralin_DocUpdated") ?? "";
            if (autoUpdate == "0")
            {
                // fix for getting document info when the ActivePresentation event is called between closing and docking (MODE-188)
                if (Globals.AGlobal.Connection == null || !Globals.AGlobal.Connection.Connected)
                {
                    if (Globals.AGlobal.Connection != null)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            if (!Globals.AGlobal.Connection.LogonInProgress)
                                break;
                            Thread.Sleep(200);
                        }
                    }
                    var data = new DataAccess();
                    autoSuccess = data.LogOn(true);
                }

                if (autoSuccess)
                {
                    // The two macros surround the info fetch. The pre-grid macro and the GetInfo
                    // event run only after a successful fetch.
                    RunMacro("WelralinPreGetInfo", false);
                    if (GetDocumentInfo())
                    {
                        SetDocumentUpdated("1");
                        Events.Instance.InvokeOnRibbonUpdate();
                        error = "Document info fetched";

                        RunMacro("WelralinPreGridQuery", false);
                        Events.Instance.InvokeOnGetInfo();
                    }
                    else
                    {
                        error = "Error executing GetDocumentInfo";
                    }
                }
            }


            var msg = String.Format("Auto-update (Welralin_DocUpdated = {0}): {1}", autoUpdate, error);
            WelralinDebug.Instance.WriteLine(msg, WELRALINTraceStatus.WelralinTraceMessage);
        }

        /// <summary>
        /// Returns the named custom property of the active presentation as text. It returns an
        /// empty string when the property is absent or reading fails. The name match is ordinal and
        /// case-sensitive. The update and delete methods use this value as a custom XML part id.
        /// </summary>
        public string GetCustomXmlPartProperty(string name)
        {
            try
            {
                DocumentProperty docProperty = ((Microsoft.Office.Core.DocumentProperties)_appPowerPoint.ActivePresentation.CustomDocumentProperties).Cast<DocumentProperty>().FirstOrDefault(p => p.Name == name);
                return (docProperty != null) ? docProperty.Value.ToString() : String.Empty;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("GetCustomXmlPartProperty exception: " + ex.Message, WELRALINTraceStatus.WelralinTraceException);
            }
            return string.Empty;
        }

        /// <summary>
        /// Overwrites the value of an existing property. A missing property is added as a string
        /// property through late-bound Add on the COM collection. Only that Add is guarded; a
        /// failure in the lookup propagates to the caller.
        /// </summary>
        public void SetCustomXmlPartProperty(string name, string id)
        {
            CustomProperties docProperties = (Microsoft.Office.Core.DocumentProperties)_appPowerPoint.ActivePresentation.CustomDocumentProperties;
            DocumentProperty docProperty = ((Microsoft.Office.Core.DocumentProperties) docProperties).Cast<DocumentProperty>().FirstOrDefault(p => p.Name == name);

            if (docProperty != null)
            {
                docProperty.Value = id;
            }
            else
            {
                var typeName = (docProperties).GetType();
                object type = MsoDocProperties.msoPropertyTypeString;
                try
                {
                    // The arguments follow the order of DocumentProperties.Add: Name,
                    // LinkToContent false, Type, Value.
                    object[] args = { name, false, type, id };
                    typeName.InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, docProperties, args);
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("SetCustomXmlPartProperty exception: " + ex.Message, WELRALINTraceStatus.WelralinTraceException);
                }
            }
        }

        /// <summary>
        /// Searches the parts one by one for a matching Id, and returns null when none matches or
        /// access fails.
        /// </summary>
        public CustomXMLPart GetCustomXmlPart(string id)
        {
            try
            {
                return _appPowerPoint.ActivePresentation.CustomXMLParts.Cast<CustomXMLPart>()
                        .FirstOrDefault(cxp => cxp.Id == id);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("GetCustomXmlPart exception: " + ex.Message, WELRALINTraceStatus.WelralinTraceException);
            }
            return null;
        }

        /// <summary>
        /// The property called name holds the id of the current part. The old part is deleted, the
        /// xml is added as a new part, and the property is repointed to the new part's id. While
        /// SaveOperation is set and a part exists, the user is asked first. The name must contain
        /// "_XML_GUID" for the prompt text, since IndexOf returning -1 makes Remove throw. For
        /// example, "Sales_XML_GUID" is shown as "Sales".
        /// </summary>
        public void UpdateCustomXmlPart(string name, string xml)
        {
            Microsoft.Office.Interop.PowerPoint.Presentation pres = (Microsoft.Office.Interop.PowerPoint.Presentation)CurrentDocument();
            string id = GetCustomXmlPartProperty(name);

            // a CustomXmlPart must be deleted, and than the docproperty with the
            // connection must be written with the new xmlpart.id
            if (!String.IsNullOrEmpty(id))
            {
                CustomXMLPart oldXmlPart = ((Microsoft.Office.Core._CustomXMLParts)pres.CustomXMLParts).SelectByID(id);

                if (SaveOperation && oldXmlPart != null)
                {
                    // The busy indicator is cleared while the dialog is open and set again after
                    // either answer.
                    WelralinFndWPF.ViewHelpers.UiMouseState.IsBusy = false;

                    if (System.Windows.MessageBoxResult.Yes == OfficeDialog.ShowMessage(
                        String.Format("The Custom Query '{0}' already exists, do you want to replace it?",
                                      name.Remove(name.IndexOf("_XML_GUID"))), null, System.Windows.MessageBoxButton.YesNo))
                    {
                        // SaveOperation is reset after either answer, so one save prompts at most
                        // once.
                        SaveOperation = false;
                        WelralinFndWPF.ViewHelpers.UiMouseState.IsBusy = true;

                        if (oldXmlPart != null)
                            oldXmlPart.Delete();
                    }
                    else
                    {
                        // Answering No leaves both the old part and the property unchanged.
                        SaveOperation = false;
                        WelralinFndWPF.ViewHelpers.UiMouseState.IsBusy = true;
                        return;
                    }
                }
                else if (oldXmlPart != null)
                {
                    oldXmlPart.Delete();
                }
            }

            // The new part gets a new Id, so the property must be rewritten, or it would still
            // hold the id of the deleted part.
            CustomXMLPart newXmlPart = (pres.CustomXMLParts).Add(xml, System.Type.Missing);

            SetCustomXmlPartProperty(name, newXmlPart.Id);
        }

        /// <summary>
        /// Deletes the part whose id the named property holds; the property itself is left with its
        /// old value.
        /// </summary>
        public void DeleteCustomXmlPart(string name)
        {
            Microsoft.Office.Interop.PowerPoint.Presentation pres = (Microsoft.Office.Interop.PowerPoint.Presentation)CurrentDocument();
            string id = GetCustomXmlPartProperty(name);

            if (!String.IsNullOrEmpty(id))
            {
                CustomXMLPart oldXmlPart = ((Microsoft.Office.Core._CustomXMLParts)pres.CustomXMLParts).SelectByID(id);
                if (oldXmlPart != null)
                    oldXmlPart.Delete();
            }
        }

        public void ReplaceAllMappedPropertiesWithStub()
        {
            // Stubs the active presentation's properties and then refreshes the mapped properties.
            ReplaceAllMappedPropertiesWithStub(_appPowerPoint.ActivePresentation, _appPowerPoint.ActivePresentation.CustomDocumentProperties, _aDoc, _infoCurrent);
            RefreshMappedProperties();
        }

        /// <summary>Word and Excel stub their document's custom properties the same way.</summary>
        internal static void ReplaceAllMappedPropertiesWithStub(object xObj, object customDocumentProperties, WelralinDocument aDoc, DocumentInfo info)
        {
            // Every property in the file whose value in the info list is missing or empty gets the
            // stub "{Name N\A}" in the file and in the global collection. For example, "Author"
            // becomes "{Author N\A}". The global collection must already hold an entry of the same
            // name.
            foreach (DocumentProperty documentProperty in (DocumentProperties)customDocumentProperties)
            {
                if (string.IsNullOrEmpty(info.PropertiesList.PropertyCollection.Item(documentProperty.Name)?.Value?.ToString()))
                {
                    string stub = "{" + documentProperty.Name + " N\\A}";
                    aDoc.SetCustomProperty(ref xObj, documentProperty.Name, stub);
                    Globals.AGlobal._docProp.PropertyCollection.Item(documentProperty.Name).Value = stub;
                }
            }
        }

        /// <summary>
        /// Replaces each shape named SIGNATURE on every slide with the picture file, keeping its
        /// position and size. Each new picture is named SIGNATURE again, so a later call finds it.
        /// A failure on one shape is logged and the rest go on.
        /// </summary>
        public void InsertSignature(string filename)
        {
            foreach (Microsoft.Office.Interop.PowerPoint.Slide slide in ((Microsoft.Office.Interop.PowerPoint.Presentation)CurrentDocument()).Slides)
            {
                foreach (Microsoft.Office.Interop.PowerPoint.Shape shape in slide.Shapes.Cast<Microsoft.Office.Interop.PowerPoint.Shape>().Where(shape => shape.Name == "SIGNATURE"))
                {
                    try
                    {
                        var left = shape.Left;
                        var top = shape.Top;
                        var width = shape.Width;
                        var height = shape.Height;

                        shape.Delete();
                        // LinkToFile false and SaveWithDocument true embed a copy of the picture,
                        // so the file can change afterwards without affecting the slide.
                        slide.Shapes.AddPicture(filename, MsoTriState.msoFalse, MsoTriState.msoTrue, left, top, width, height).Name = "SIGNATURE";
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine("Impossible to add signature image to content control.\n " + ex.Message, WELRALINTraceStatus.WelralinTraceWarning);
                    }
                }
            }
        }

        public void ClearSignature()
        {
            // The template image goes to the Telbera\Signatures folder under the roaming
            // application data folder. Saving requires that folder to exist; this method does not
            // create it.
            string basePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Telbera"), "Signatures");
            string filename = Path.Combine(basePath, "ImageTemplate.jpg");

            SizeF size;
            float myX;

            var img = SignatureManager.CreateSignatureImage(out size, out myX);
            img.Save(filename);

            // This uses the same replacement as InsertSignature, with the freshly saved template
            // image as the picture.
            foreach (Microsoft.Office.Interop.PowerPoint.Slide slide in ((Microsoft.Office.Interop.PowerPoint.Presentation)CurrentDocument()).Slides)
            {
                foreach (Microsoft.Office.Interop.PowerPoint.Shape shape in slide.Shapes.Cast<Microsoft.Office.Interop.PowerPoint.Shape>().Where(shape => shape.Name == "SIGNATURE"))
                {
                    try
                    {
                        var left = shape.Left;
                        var top = shape.Top;
                        var width = shape.Width;
                        var height = shape.Height;

                        shape.Delete();
                        slide.Shapes.AddPicture(filename, MsoTriState.msoFalse, MsoTriState.msoTrue, left, top, width, height).Name = "SIGNATURE";
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine("ClearSignature exception:\n " + ex.Message, WELRALINTraceStatus.WelralinTraceWarning);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the PDF next to the presentation with the same base name. For example, Path
        /// "C:\Docs" and Name "Deck.pptx" give "C:\Docs\Deck.PDF". An https location is first
        /// mapped to a local path. It returns false if the export throws, and logs the reason.
        /// </summary>
        public bool SaveAsPdf(bool publishAll)
        {
            bool success = true;
            Microsoft.Office.Interop.PowerPoint.Presentation pres = (Microsoft.Office.Interop.PowerPoint.Presentation)CurrentDocument();
            string path = pres.Path;

            if (path.Contains("https:"))
            {
                path = WelralinRegistry.UriToLocalFilePath(Path.Combine(path, pres.Name));
                path = Path.ChangeExtension(path, "PDF");
            }
            else
            {
                // The separator is added only when the folder path lacks one, so "C:\Docs\" and
                // "C:\Docs" give the same result.
                if (!path.EndsWith("\\"))
                    path = path + "\\" + pres.Name;
                else
                    path += pres.Name;
                path = Path.ChangeExtension(path, "PDF");
            }

            try
            {
                // Arguments in order: publishAll picks print intent over screen intent, slides are
                // not framed, hidden slides are left out, all slides are printed, document
                // properties are not included, IRM settings, structure tags and bitmaps for
                // missing fonts are kept, and the output is not ISO 19005-1.
                pres.ExportAsFixedFormat(path, PpFixedFormatType.ppFixedFormatTypePDF,
                                         publishAll
                                             ? PpFixedFormatIntent.ppFixedFormatIntentPrint
                                             : PpFixedFormatIntent.ppFixedFormatIntentScreen, MsoTriState.msoFalse,
                                         PpPrintHandoutOrder.ppPrintHandoutVerticalFirst,
                                         PpPrintOutputType.ppPrintOutputSlides, MsoTriState.msoFalse, null,
                                         PpPrintRangeType.ppPrintAll, "", false, true, true, true, false, Type.Missing);
            }
            catch (Exception ex)
            {
                string msg = String.Format("Generating PDF failed. Reason: {0}", ex.Message);
                WelralinDebug.Instance.WriteLine(msg, WELRALINTraceStatus.WelralinTraceWarning);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Does the same as the overload above, but with a caller-given folder and file name. For
        /// example, "D:\Out\" and "Deck.pptx" give "D:\Out\Deck.PDF"; the file name's extension is
        /// always replaced with .PDF.
        /// </summary>
        public bool SaveAsPdf(bool publishAll, string path, string fileName)
        {
            bool success = true;
            Microsoft.Office.Interop.PowerPoint.Presentation pres = (Microsoft.Office.Interop.PowerPoint.Presentation)CurrentDocument();

            if (path.Contains("https:"))
            {
                path = WelralinRegistry.UriToLocalFilePath(Path.Combine(path, fileName));
                path = Path.ChangeExtension(path, "PDF");
            }
            else
            {
                if (!path.EndsWith("\\"))
                    path = path + "\\" + fileName;
                else
                    path += fileName;
                path = Path.ChangeExtension(path, "PDF");
            }

            try
            {
                pres.ExportAsFixedFormat(path, PpFixedFormatType.ppFixedFormatTypePDF,
                                         publishAll
                                             ? PpFixedFormatIntent.ppFixedFormatIntentPrint
                                             : PpFixedFormatIntent.ppFixedFormatIntentScreen, MsoTriState.msoFalse,
                                         PpPrintHandoutOrder.ppPrintHandoutVerticalFirst,
                                         PpPrintOutputType.ppPrintOutputSlides, MsoTriState.msoFalse, null,
                                         PpPrintRangeType.ppPrintAll, "", false, true, true, true, false, Type.Missing);
            }
            catch (Exception ex)
            {
                string msg = String.Format("Generating PDF failed. Reason: {0}", ex.Message);
                WelralinDebug.Instance.WriteLine(msg, WELRALINTraceStatus.WelralinTraceWarning);
                success = false;
            }

            return success;
        }

        public void UpdateDocumentApproval()
        {
            object oDoc = CurrentDocument();
            // Each of the four entries must exist in the global collection with a non-null value,
            // or ToString throws before the approval is fetched.
            string docClass = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass").ToString();
            string docNo = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocNo").ToString();
            string docRevision = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocRevision").ToString();
            string docSheet = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocSheet").ToString();

            GetDocumentApproval(oDoc, docClass, docNo, docRevision, docSheet);
            RefreshMappedProperties();
        }

        public void ShowWaitCursor()
        {
            // Sets the Windows Forms cursor for the current thread's UI.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
        }

        public void ShowNormalCursor()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        public event Action PreGetDocumentInfo;

        private void OnPreGetDocumentInfo()
        {
            // The delegate is copied before the null test, so another thread unsubscribing between
            // the test and the call cannot make it null.
            Action handler = PreGetDocumentInfo;
            if (handler != null) handler();
        }

        public event Action PostGetDocumentInfo;

        private void OnPostGetDocumentInfo()
        {
            Action handler = PostGetDocumentInfo;
            if (handler != null) handler();
        }

        /// <summary>
        /// Reports whether an exclusive read open fails with an IOException. FileNotFoundException
        /// derives from IOException, so a missing file also reports as locked. Other exception
        /// types propagate. The stream is closed in finally.
        /// </summary>
        private bool IsFileLocked(string fileName)
        {
            FileStream stream = null;

            try
            {
                FileInfo file = new FileInfo(fileName);
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            return false;
        }

        private byte[] ReadDataFromFile(string fileName)
        {
            if (!IsFileLocked(fileName))
                return File.ReadAllBytes(fileName);

            // A locked file is read through a temporary copy. GetTempFileName creates an empty
            // file, and File.Copy without overwrite throws when the target exists, so that file is
            // deleted before copying. The copy is deleted after its bytes are read.
            string tempFilename = Path.GetTempFileName();

            if (File.Exists(tempFilename))
                File.Delete(tempFilename);

            File.Copy(fileName, tempFilename);
            byte[] dat = File.ReadAllBytes(tempFilename);
            File.Delete(tempFilename);

            return dat;
        }
    }
}
