/*
 * Drives a running PowerPoint instance through COM interop for the add-in, relying on shared state
 * such as _appPowerPoint, _infoCurrent, _aDoc, _documentsCount and _showFieldCodes. Most methods
 * act on the presentation passed in, or on the active presentation when null is passed.
 * EnsureSaved picks a target path, often in a Powerpoint temp subfolder, and stores the file in
 * Open XML format; EnsureSavedAs and SaveCopy save straight to a given name. Document properties
 * are gathered into a Hashtable, and a Welralin_DocUpdated counter is kept both in a custom
 * property and in the global property collection. AddField and AddHyperLink place named, tagged
 * text shapes at the mouse position, so ToggleFieldCodes can later swap their text between field
 * names and values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Welralin.Fnd.Office;
using static WelralinFndWPF.Controls.WelralinDialog;
using JaltaRix.Properties;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using MessageBoxIcon = WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon;

namespace JaltaRix.ApplicationAPI
{
    public partial class PowerPointApi : WelralinBaseApi, IApplicationApi
    {
        /// <summary>
        ///     Helper function to return the FullName or Name
        /// </summary>
        /// <param name="active"></param>
        /// <param name="fullname"></param>
        /// <returns></returns>
        public string FileName(object active, bool fullname)
        {
            // The culture switch is scoped to the name lookup and is undone when the using block
            // disposes it, even if reading the name throws.
            using (new WelralinSwitchCulture())
            {
                // A null argument means the active presentation; any other object must be a
                // Presentation, or the cast throws InvalidCastException.
                Presentation activeDoc = (Presentation) (active != null ? active : _appPowerPoint.ActivePresentation);
                return fullname ? activeDoc.FullName : activeDoc.Name;
            }
        }

        /// <summary>
        ///     Method to Ensure Saved or SaveAs
        /// </summary>
        /// <param name="active"></param>
        /// <param name="saveReadonly"></param>
        /// <returns></returns>
        public bool EnsureSaved(object active, bool saveReadonly = true)
        {
            // EnsureSaved needs the current document info, because it reads IsSppDocument and sets
            // DoNotProcessBeforeSave further down.
            if (_infoCurrent == null)
            {
                throw new NoNullAllowedException("Document info");
            }

            Presentation activeDoc = (Presentation) (active != null ? active : _appPowerPoint.ActivePresentation);
            var retval = false;
            // A FullName with "https:" marks a presentation opened from a web location; this keeps
            // the method off the temp-title branch and the read-only keep-in-place branch.
            var replacedFilename = activeDoc.FullName.Contains("https:");
            // The temporary folder is Globals.IfsDocsTemp + "\\Powerpoint".
            var ifsDocsTempPP = Path.Combine(Globals.IfsDocsTemp, "Powerpoint");
            // The temp subfolder is created on demand so that any SaveAs into it below has an
            // existing directory.
            if (!Directory.Exists(ifsDocsTempPP))
            {
                Directory.CreateDirectory(ifsDocsTempPP);
            }

            // The chain below chooses the target: an unsaved new presentation gets a temp name, a
            // read-only file kept in place keeps its own path, a read-only file copied gets a temp
            // path, and anything else keeps its FullName.
            string saveFilename = null;
            // A FullName that is not a rooted path means the presentation was never saved to disk,
            // so it needs a generated file name, unless it is an SPP document.
            if (!replacedFilename && !Path.IsPathRooted(activeDoc.FullName) && _infoCurrent != null &&
                !_infoCurrent.IsSppDocument)
            {
                // Fix for Powerpoint to save properly
                try
                {
                    // COM collections are 1-based, so Slides[1].Shapes[1] is the first shape on
                    // the first slide, and its text becomes the file name when present.
                    if (activeDoc.Slides.Count > 0 &&
                        activeDoc.Slides[1].Shapes.Count > 0 &&
                        !string.IsNullOrEmpty(activeDoc.Slides[1].Shapes[1].TextFrame.TextRange.Text))
                    {
                        // Trailing dots are trimmed because a Windows file name cannot end with a
                        // dot; for example "Budget review..." becomes "Budget review".
                        string originalTitle = activeDoc.Slides[1].Shapes[1].TextFrame.TextRange.Text.TrimEnd('.');
                        // Titles longer than 120 characters are cut to 120, then trimmed of dots
                        // again in case the cut ends on a dot.
                        if (originalTitle.Length > 120)
                        {
                            // Using MaxPath in shell prevents file save.
                            originalTitle = originalTitle.Substring(0, 120).TrimEnd('.');
                        }

                        // The Welralin_OriginalFile (including extension) overrides the titlename
                        if (!string.IsNullOrWhiteSpace(OriginalFileName))
                        {
                            // On this path OriginalFileName still goes through MakeValidFileName
                            // and keeps its own extension; ".PPTX" is appended only when it has none.
                            saveFilename = Path.Combine(ifsDocsTempPP, Globals.MakeValidFileName(OriginalFileName)) + (Path.HasExtension(OriginalFileName) ? string.Empty : ".PPTX");
                        }
                        else
                        {
                            // For example, a title "Budget review" gives "<temp>\Powerpoint\Budget
                            // review.PPTX" once MakeValidFileName has cleaned the title.
                            saveFilename = Path.Combine(ifsDocsTempPP, Globals.MakeValidFileName(originalTitle)) + ".PPTX";
                        }
                    }
                    else
                    {
                        // With no usable title text, the presentation's own Name is the default,
                        // and a non-blank OriginalFileName replaces it unchanged.
                        string filename = activeDoc.Name;
                        if (!string.IsNullOrWhiteSpace(OriginalFileName))
                        {
                            filename = OriginalFileName;
                        }

                        saveFilename = Path.Combine(ifsDocsTempPP, filename);
                    }
                }
                catch (Exception ex)
                {
                    // Any COM failure while reading slides or shapes falls back to the
                    // presentation's Name in the temp folder.
                    saveFilename = Path.Combine(ifsDocsTempPP, activeDoc.Name);
                    WelralinDebug.Instance.WriteLine(
                        "Probably no text to work with, using default file name. Exception: " + ex.Message,
                        WELRALINTraceStatus.Warning);
                }
            }
            else if (!replacedFilename && activeDoc.ReadOnly == MsoTriState.msoTrue && !saveReadonly)
            {
                // A read-only file that should not be copied keeps its own path, so the name
                // comparison below matches and no SaveAs happens here.
                saveFilename = activeDoc.FullName;
            }
            else if (activeDoc.ReadOnly == MsoTriState.msoTrue & saveReadonly)
            {
                // A read-only file may be saved as a copy, so it goes to the temp folder under its
                // current name.
                saveFilename = Path.Combine(ifsDocsTempPP, activeDoc.Name);
            }
            else
            {
                // Any other document keeps its current path, which again skips the SaveAs step
                // below.
                saveFilename = activeDoc.FullName;
            }

            // Each branch above assigns saveFilename, so this block runs whenever a target was
            // chosen.
            if (saveFilename != null)
            {
                // SaveAs is skipped only for a read-only file that must not be copied and has no
                // unsaved changes.
                if (saveReadonly || activeDoc.ReadOnly != MsoTriState.msoTrue ||
                    activeDoc.Saved == MsoTriState.msoFalse)
                {
                    // SaveAs runs only when the target differs from the current path, compared
                    // without regard to case.
                    if (!activeDoc.FullName.Equals(saveFilename, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A writable presentation is first saved in place, so the file at its old
                        // path also gets the current content before the presentation switches to
                        // the new path.
                        if (activeDoc.ReadOnly != MsoTriState.msoTrue)
                        {
                            activeDoc.Save();
                        }

                        // Any existing file at the target is removed first, so SaveAs never meets
                        // an existing file at that path.
                        if (File.Exists(saveFilename))
                        {
                            File.Delete(saveFilename);
                        }

                        // DoNotProcessBeforeSave stays true only while the SaveAs call runs, and
                        // is cleared once it returns.
                        if (_infoCurrent != null)
                        {
                            _infoCurrent.DoNotProcessBeforeSave = true;
                        }

                        // After SaveAs the open presentation points at saveFilename, so later
                        // FullName reads return the new path.
                        activeDoc.SaveAs(saveFilename, PpSaveAsFileType.ppSaveAsOpenXMLPresentation);
                        retval = true;
                        if (_infoCurrent != null)
                        {
                            _infoCurrent.DoNotProcessBeforeSave = false;
                        }

                        // A successful SaveAs returns true at once and skips the dirty-state
                        // handling below.
                        return retval;
                    }
                }
            }

            // This point is reached when no SaveAs was needed; only a presentation with unsaved
            // changes is saved again here.
            if (activeDoc.Saved != MsoTriState.msoTrue)
            {
                try
                {
                    // A read-only presentation cannot be saved in place, so the user is asked
                    // whether to save it under another name.
                    if (activeDoc.ReadOnly == MsoTriState.msoTrue)
                    {
                        if (MessageBoxResult.Yes == OfficeDialog.ShowMessage(Resources.msgSaveAs, null,
                                MessageBoxButton.YesNo, null, null, MessageBoxIcon.Question))
                        {
                            // The dialog filter keeps the current extension, for example "*.pptx",
                            // and opens in the file's current folder.
                            string extension = Path.GetExtension(activeDoc.FullName) ?? ".*";
                            var dialog = new SaveFileDialog
                            {
                                InitialDirectory = Path.GetDirectoryName(activeDoc.FullName) ?? string.Empty,
                                Filter = @"PowerPoint document|*" + extension
                            };
                            // If the user cancels either the question or the dialog, retval stays
                            // false.
                            if (dialog.ShowDialog() == DialogResult.OK)
                            {
                                activeDoc.SaveAs(dialog.FileName, PpSaveAsFileType.ppSaveAsOpenXMLPresentation);
                                retval = true;
                            }
                        }
                    }
                    else
                    {
                        // A writable presentation is saved in place, and the method reports
                        // success.
                        activeDoc.Save();
                        retval = true;
                    }
                }
                catch (Exception ex)
                {
                    // Save errors are logged and shown to the user, not rethrown, so the caller
                    // sees only a false result.
                    WelralinDebug.Instance.WriteLine(Resources.msgErrorSave_PowerPoint + " " + ex.Message,
                        WELRALINTraceStatus.Error);
                    OfficeDialog.ShowMessage(string.Format(Resources.msgErrorSave_PowerPoint + " {0}", ex.Message),
                        null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error);
                }
            }
            else
            {
                // A presentation with no unsaved changes counts as saved without writing anything.
                retval = true; // The File was already saved
            }

            return retval;
        }

        /// <summary>
        ///     Method to save as a specific filename
        /// </summary>
        /// <param name="active"></param>
        /// <param name="filename"></param>
        public void EnsureSavedAs(object active, string filename)
        {
            // Unlike EnsureSaved, this saves to the exact name given, with no dirty-state checks
            // and no document info needed.
            Presentation activeDoc = (Presentation) (active != null ? active : _appPowerPoint.ActivePresentation);

            WelralinDebug.Instance.WriteLine("[EnsureSavedAs] current filename: " + activeDoc.FullName);
            WelralinDebug.Instance.WriteLine("[EnsureSavedAs] new filename: " + filename);

            // A file already at the target is deleted before SaveAs, so the new content replaces
            // it.
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            try
            {
                activeDoc.SaveAs(filename, PpSaveAsFileType.ppSaveAsOpenXMLPresentation);
            }
            catch (Exception exc)
            {
                // The failure is logged and then rethrown unchanged, so the caller still gets the
                // exception.
                WelralinDebug.Instance.WriteLine("[EnsureSavedAs] exception: " + exc);
                throw;
            }

            WelralinDebug.Instance.WriteLine("[EnsureSavedAs] finished.");
        }

        /// <summary>
        ///     Gets and optionally sets the saved state for the current document
        /// </summary>
        /// <param name="state">
        ///     the current document's saved state is restored (and not really saved!) to this
        ///     value.
        /// </param>
        /// <returns>The previously saved state of the document.</returns>
        public bool SetSavedState(bool state)
        {
            // Works only on the active presentation; setting Saved changes only PowerPoint's dirty
            // flag and writes no file.
            Presentation activeDoc = _appPowerPoint.ActivePresentation;
            var oldState = activeDoc.Saved == MsoTriState.msoTrue;
            // The property is written only when the requested state differs from the current one.
            if (oldState != state)
            {
                activeDoc.Saved = state ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            }

            // Callers can pass the returned value back in later to restore the flag they found.
            return oldState;
        }

        /// <summary>
        /// Saves the active presentation under filename in Open XML format; afterwards the
        /// presentation points at that file.
        /// </summary>
        public void SaveCopy(string filename)
        {
            _appPowerPoint.ActivePresentation.SaveAs(filename, PpSaveAsFileType.ppSaveAsOpenXMLPresentation);
        }

        /// <summary>
        ///     Determines if the file is supported by PowerPoint or not.
        /// </summary>
        /// <param name="fileName">File to check</param>
        /// <returns>True if supported else false.</returns>
        public bool IsSupportedFile(string fileName)
        {
            // A null or empty name is never supported.
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // in case the file does not exist, try determine the supported file format based on the extension
            string appName = Path.GetFileName(ImgConverter.GetApplicationByExtension(fileName));
            // The associated application path is reduced to its file name; with no associated
            // application the file counts as unsupported.
            if (string.IsNullOrEmpty(appName))
            {
                return false;
            }

            // Only an extension tied to POWERPNT.EXE counts as supported, matched without regard
            // to case; for example "C:\Program Files\...\POWERPNT.EXE" gives true.
            return appName.Equals("POWERPNT.EXE", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        ///     Method to Close the current active presentation
        /// </summary>
        /// <param name="active"></param>
        public void Close(object active)
        {
            // The document info is marked closed before the presentation count is checked, so the
            // flag is set even when nothing is open.
            if (_infoCurrent != null)
            {
                _infoCurrent.Closed = true;
            }

            // With no open presentations there is nothing to close, and ActivePresentation would
            // fail.
            if (_appPowerPoint.Presentations.Count == 0)
            {
                WelralinDebug.Instance.WriteLine("Number of active word workbooks is zero.", WELRALINTraceStatus.Warning);
                return;
            }

            Presentation presentation = (Presentation) (active != null
                ? active
                : _appPowerPoint.ActivePresentation);
            presentation.Close();
            // For Office version 14 and later, the first remaining presentation and its first
            // window (COM collections are 1-based) are activated after the close.
            if (_officeVersion >= 14 && _appPowerPoint.Presentations.Count > 0)
            {
                AppPowerPointWindowActivate(_appPowerPoint.Presentations[1], _appPowerPoint.Presentations[1].Windows[1]);
            }
        }

        /// <summary>
        ///     Method to return the Document File Format for current file
        /// </summary>
        /// <returns></returns>
        public string FileFormat()
        {
            // With no documents, or when the active file has no extension, the generic format
            // "POWERPOINT" is returned.
            if (_documentsCount == 0)
            {
                return "POWERPOINT";
            }

            if (!Path.HasExtension(_appPowerPoint.ActivePresentation.FullName))
            {
                return "POWERPOINT";
            }

            // Otherwise the format is looked up from the file's full path through DataAccess.
            var dataAccess = new DataAccess();
            return dataAccess.GetFileFormat(_appPowerPoint.ActivePresentation.FullName);
        }

        /// <summary>
        ///     Method to return an hash table with Built-in and Custom document properties
        /// </summary>
        /// <returns></returns>
        public Hashtable Properties()
        {
            // An empty table is returned when no document is open.
            var properties = new Hashtable();
            if (_documentsCount > 0)
            {
                Presentation presentation = _appPowerPoint.ActivePresentation;

                // Welralin document properties
                foreach (WelralinDocProperty welralinProp in Globals.AGlobal._docProp.PropertyCollection)
                {
                    // Each property is guarded on its own, so one failing value does not stop the
                    // others.
                    try
                    {
                        properties[welralinProp.Name] = welralinProp.Value;
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine("Ignoring possible exception: " + ex.Message,
                            WELRALINTraceStatus.Warning);
                    }
                }

                // Both property collections are copied into lists before iterating, so the loops
                // walk a fixed snapshot.
                foreach (DocumentProperty docProperty in ((DocumentProperties) presentation.BuiltInDocumentProperties)
                    .Cast<DocumentProperty>().ToList())
                {
                    try
                    {
                        properties[docProperty.Name] = docProperty.Value;
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine("Ignoring possible exception: " + ex.Message,
                            WELRALINTraceStatus.Warning);
                    }
                }

                foreach (DocumentProperty docProperty in ((DocumentProperties) presentation.CustomDocumentProperties)
                    .Cast<DocumentProperty>().ToList())
                {
                    try
                    {
                        properties[docProperty.Name] = docProperty.Value;
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine("Ignoring possible exception: " + ex.Message,
                            WELRALINTraceStatus.Warning);
                    }
                }
            }

            return properties;
        }

        /// <summary>
        ///     Function to return the window handle of the active window
        /// </summary>
        /// <returns></returns>
        public IntPtr GetWindowHandle()
        {
            try
            {
                // HWND is the active window's numeric handle, wrapped as a pointer.
                return new IntPtr(_appPowerPoint.ActiveWindow.HWND);
            }
            catch
            {
                // Any failure, such as having no active window, yields IntPtr.Zero and no
                // exception.
                return IntPtr.Zero;
            }
        }

        #region IApplicationAPI Implementation

        /// <summary>
        ///     Method that Opens another PowerPoint document
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="startprocess"></param>
        public object OpenDocument(string filename, bool startprocess)
        {
            WelralinDebug.Instance.WriteLine(string.Format("Opening PowerPoint document '{0}'", filename),
                WELRALINTraceStatus.Error);

            // With startprocess, a separate PowerPoint process is launched with the quoted path,
            // and null is returned because no Presentation object is available.
            if (startprocess) 
            {
                Process.Start("POWERPNT.EXE", string.Format("\"{0}\"", filename));
                return null;
            }
            else
            {
                // The arguments open the file for editing (ReadOnly false), with its own name
                // (Untitled false) and in a visible window (WithWindow true).
                return _appPowerPoint.Presentations.Open(filename, MsoTriState.msoFalse, MsoTriState.msoFalse,
                    MsoTriState.msoTrue);
            }
        }

        /// <summary>
        ///     Method to control the Office Clipboard for Clipboard Monitor
        /// </summary>
        public void Paste()
        {
        }

        /// <summary>
        ///     Macros are not run for PowerPoint presentations.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="showError"></param>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        /// <param name="arg3"></param>
        public void RunMacro(string name, bool showError, string arg1 = "", string arg2 = "", string arg3 = "")
        {
        }

        /// <summary>
        ///     Method to Clear the CustomXmlParts stored in the PPT document whose
        ///     namespace ends with "metadata/properties".
        /// </summary>
        public bool RibbonMinimized()
        {
            // As in Word and Excel: a bar named Ribbon under 100 high counts as minimized.
            foreach (CommandBar cmdBar in _appPowerPoint.CommandBars)
            {
                // The first bar named "Ribbon" decides the result; for example, a height of 60
                // counts as minimized and 140 does not.
                if (cmdBar.Name == "Ribbon")
                    return cmdBar.Height < 100;
            }
            // When no bar named "Ribbon" exists, the ribbon is reported as not minimized.
            return false;
        }

        /// <summary>
        /// Deletes the active presentation's custom XML parts whose namespace ends with
        /// "metadata/properties".
        /// </summary>
        public void ClearAllCustomXmlParts()
        {
            try
            {
                // The parts are copied into a list first, so deleting a part does not disturb the
                // enumeration.
                foreach (CustomXMLPart customXmlPart in _appPowerPoint.ActivePresentation.CustomXMLParts.Cast<CustomXMLPart>().ToList())
                {
                    // Each part has its own try, so a part that cannot be read or deleted is
                    // logged and the rest are still processed.
                    try
                    {
                        if (customXmlPart.NamespaceURI.EndsWith("metadata/properties"))
                        {
                            customXmlPart.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Warning);
            }
        }

        /// <summary>
        /// Both template fields are set to the same document info object.
        /// </summary>
        public void SetTemplateParameters(WelralinDocumentInfo docInfo)
        {
            _templateInfo = docInfo;
            _templateInfoList = docInfo;
        }

        /// <summary>
        ///     Method to return the last document updated sequence number/value
        /// </summary>
        /// <param name="active"></param>
        /// <returns></returns>
        public string GetDocumentUpdated(object active)
        {
            // The counter is read from the given presentation, or from the active one when null is
            // passed.
            Presentation activeDoc = (Presentation) (active != null ? active : _appPowerPoint.ActivePresentation);
            return _aDoc.GetCustomProperty(activeDoc, "Welralin_DocUpdated");
        }

        /// <summary>
        ///     Method to Increment the Welralin_DocUpdated sequence number on each Document Event
        /// </summary>
        /// <param name="value"></param>
        public void IncrementDocumentUpdated(string value)
        {
            // The text is parsed and increased by one: "41" becomes "42", a null value parses as 0
            // and gives "1", and non-numeric text throws FormatException.
            int number = Convert.ToInt32(value) + 1;
            SetDocumentUpdated(number.ToString());
        }

        /// <summary>
        ///     Method to Set the Welralin_DocUpdated sequence number on each Document Event
        /// </summary>
        /// <param name="value"></param>
        public void SetDocumentUpdated(string value)
        {
            // The value is written to the active presentation's custom property and then mirrored
            // into the global property collection, marked as an updated string.
            object docPresentation = _appPowerPoint.ActivePresentation;
            _aDoc.SetCustomProperty(ref docPresentation, "Welralin_DocUpdated", value);
            var welralinProperty = new WelralinDocProperty
            {
                Name = "Welralin_DocUpdated",
                Type = WELRALINDocPropType.String,
                Value = value,
                Updated = true
            };
            // UpdateWelralinProperty takes the global collection by ref, so it can change the
            // shared collection in place.
            _aDoc.UpdateWelralinProperty(ref Globals.AGlobal._docProp, welralinProperty);
        }

        /// <summary>
        ///     Method to return the Show Field Codes settings
        /// </summary>
        /// <returns></returns>
        public bool ShowFieldCodes()
        {
            // Returns the mode that ToggleFieldCodes flips and that AddField uses to choose
            // between a property's name and its value.
            return _showFieldCodes;
        }

        /// <summary>
        ///     Method to Toggle the Field Codes
        /// </summary>
        /// <param name="pressed"></param>
        public void ToggleFieldCodes(bool pressed)
        {
            // The mode flips whatever the pressed argument says, so each call reverses the
            // previous state.
            _showFieldCodes = !_showFieldCodes;
            foreach (Slide slide in _appPowerPoint.ActivePresentation.Slides)
            {
                foreach (Shape shape in slide.Shapes)
                {
                    // Field shapes named "WELRALIN" show the stored WelralinName tag in code mode
                    // and the WelralinValue tag otherwise.
                    if (shape.Name == "WELRALIN")
                    {
                        shape.TextFrame.TextRange.Text = _showFieldCodes
                            ? shape.Tags["WelralinName"]
                            : shape.Tags["WelralinValue"];
                    }

                    // Link shapes named "WELRALIN_LINK" show the raw link value in code mode and
                    // their stored link text otherwise.
                    if (shape.Name == "WELRALIN_LINK")
                    {
                        if (_showFieldCodes)
                        {
                            // A link value ending in "_EXTERNAL" is followed by the
                            // lnkToolTipsEmpty text when codes are shown.
                            if (shape.Tags["WelralinLinkValue"].EndsWith("_EXTERNAL"))
                            {
                                shape.TextFrame.TextRange.Text = shape.Tags["WelralinLinkValue"] + ", " +
                                                                 Resources.lnkToolTipsEmpty;
                            }
                            else
                            {
                                shape.TextFrame.TextRange.Text = shape.Tags["WelralinLinkValue"];
                            }
                        }
                        else
                        {
                            // When codes are hidden, the click hyperlink address is set again from
                            // the tag, because setting Text replaces the text range that held the
                            // link.
                            shape.TextFrame.TextRange.Text = shape.Tags["WelralinLinkText"];
                            shape.TextFrame.TextRange.ActionSettings[PpMouseActivation.ppMouseClick]
                                .Hyperlink.Address = shape.Tags["WelralinLinkValue"];
                            // External links get the lnkToolTipsEmpty screen tip; all others get
                            // the lnkToolTips screen tip.
                            if (shape.Tags["WelralinLinkValue"].EndsWith("_EXTERNAL"))
                            {
                                shape.TextFrame.TextRange.ActionSettings[PpMouseActivation.ppMouseClick]
                                    .Hyperlink.ScreenTip = Resources.lnkToolTipsEmpty;
                            }
                            else
                            {
                                shape.TextFrame.TextRange.ActionSettings[PpMouseActivation.ppMouseClick]
                                    .Hyperlink.ScreenTip = Resources.lnkToolTips;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Method to add Form Field at a specific location
        /// </summary>
        /// <param name="field"></param>
        public void AddField(object field)
        {
            // Nothing is inserted into a read-only document; _infoCurrent must be set here.
            if (_infoCurrent.IsReadOnly)
            {
                return;
            }

            // A list of property lists is ignored; only a single WelralinDocProperty is placed.
            if (field is List<List<WelralinDocProperty>>)
            {
                return;
            }

            var welralinProperty = (WelralinDocProperty) field;
            // In code mode the shape shows the property name; otherwise its string value, where an
            // empty value becomes a single space so the shape still receives text.
            string newValue = _showFieldCodes ? welralinProperty.Name :
                string.IsNullOrEmpty(welralinProperty.StringValue) ? " " : welralinProperty.StringValue;
            try
            {
                // When the active pane is not the normal slide view, the first normal-view pane is
                // activated so shapes can be placed on the slide.
                if (_appPowerPoint.ActiveWindow.ActivePane.ViewType != PpViewType.ppViewNormal)
                {
                    foreach (Pane pane in _appPowerPoint.ActiveWindow.Panes)
                    {
                        if (pane.ViewType == PpViewType.ppViewNormal)
                        {
                            pane.Activate();
                            break;
                        }
                    }
                }

                // 72 divided by the screen DPI gives points per pixel; at 96 DPI each pixel is
                // 0.75 points.
                float pixelsPerPtX, pixelsPerPtY;

                using (Graphics g = Graphics.FromHwnd(GetWindowHandle()))
                {
                    pixelsPerPtX = 72F / g.DpiX;
                    pixelsPerPtY = 72F / g.DpiY;
                }

                // Zoom is a percentage, so 50 becomes 0.5 and divides screen distances back into
                // slide points.
                float zm = _appPowerPoint.ActiveWindow.View.Zoom / 100F;
                float docPosX = Cursor.Position.X * pixelsPerPtX / zm;
                float docPosY = Cursor.Position.Y * pixelsPerPtY / zm;
                float docOrigWpX = _appPowerPoint.ActiveWindow.PointsToScreenPixelsX(0) * pixelsPerPtX / zm;
                float docOrigWpY = _appPowerPoint.ActiveWindow.PointsToScreenPixelsY(0) * pixelsPerPtY / zm;
                // Subtracting the window origin gives the cursor position on the slide; at 96 DPI
                // and 50 percent zoom, a cursor at x 800 with the origin at x 400 gives (800 -
                // 400) × 0.75 / 0.5 = 600 points.
                docPosX = docPosX - docOrigWpX;
                docPosY = docPosY - docOrigWpY;
                // The first text-capable shape that has no text and strictly contains the cursor
                // point receives the field.
                foreach (Shape shape in _appPowerPoint.ActiveWindow.Selection.SlideRange.Shapes)
                {
                    if (shape.HasTextFrame != MsoTriState.msoTrue)
                    {
                        continue;
                    }

                    TextFrame p = shape.TextFrame;
                    // Shapes that already hold text, or whose bounds do not contain the point
                    // (edges excluded), are skipped.
                    if (p.HasText != MsoTriState.msoFalse || shape.Left >= docPosX ||
                        shape.Left + shape.Width <= docPosX || shape.Top >= docPosY ||
                        shape.Top + shape.Height <= docPosY)
                    {
                        continue;
                    }

                    p.TextRange.InsertAfter(newValue);
                    shape.Name = "WELRALIN";
                    // Old tags are deleted before adding, so a re-used shape keeps exactly one
                    // name tag and one value tag.
                    shape.Tags.Delete("WelralinName");
                    shape.Tags.Delete("WelralinValue");
                    shape.Tags.Add("WelralinName", welralinProperty.Name);
                    shape.Tags.Add("WelralinValue", welralinProperty.StringValue);
                    // Only the first matching shape is used; no new text box is created after a
                    // match.
                    return;
                }

                // A new text box reaches from the cursor to the slide's right edge, but is never
                // narrower than 100 points; for example a 720-point slide with x 650 gives 70,
                // raised to 100.
                float boxWidth = _appPowerPoint.ActivePresentation.PageSetup.SlideWidth - docPosX;
                if (boxWidth < 100)
                {
                    boxWidth = 100;
                }

                // The new text box is 70 points high and is placed at the computed slide position
                // on the selected slide.
                Shape newShape = _appPowerPoint.ActiveWindow.Selection.SlideRange.Shapes.AddTextbox(
                    MsoTextOrientation.msoTextOrientationHorizontal,
                    docPosX, docPosY, boxWidth, 70);
                newShape.TextFrame.TextRange.InsertAfter(newValue);
                newShape.Name = "WELRALIN";
                newShape.Tags.Add("WelralinName", welralinProperty.Name);
                newShape.Tags.Add("WelralinValue", welralinProperty.StringValue);
            }
            catch (Exception ex)
            {
                // Any COM or positioning failure is logged, and the field is not placed.
                WelralinDebug.Instance.WriteLine("PowerPoint AddField exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Places a clickable link at the mouse position, using the same pane, position and
        /// empty-shape rules as AddField.
        /// </summary>
        public void AddHyperLink(string text, string url, string toolTip, bool isDynamic)
        {
            try
            {
                if (_appPowerPoint.ActiveWindow.ActivePane.ViewType != PpViewType.ppViewNormal)
                {
                    foreach (Pane pane in _appPowerPoint.ActiveWindow.Panes)
                    {
                        if (pane.ViewType == PpViewType.ppViewNormal)
                        {
                            pane.Activate();
                            break;
                        }
                    }
                }

                float pixelsPerPtX, pixelsPerPtY;

                using (Graphics g = Graphics.FromHwnd(GetWindowHandle()))
                {
                    pixelsPerPtX = 72F / g.DpiX;
                    pixelsPerPtY = 72F / g.DpiY;
                }

                float zm = _appPowerPoint.ActiveWindow.View.Zoom / 100F;
                float docPosX = Cursor.Position.X * pixelsPerPtX / zm;
                float docPosY = Cursor.Position.Y * pixelsPerPtY / zm;
                float docOrigWpX = _appPowerPoint.ActiveWindow.PointsToScreenPixelsX(0) * pixelsPerPtX / zm;
                float docOrigWpY = _appPowerPoint.ActiveWindow.PointsToScreenPixelsY(0) * pixelsPerPtY / zm;
                docPosX = docPosX - docOrigWpX;
                docPosY = docPosY - docOrigWpY;

                // The index counts every enumerated shape, text-capable or not, so it matches the
                // 1-based position of the current shape in the Shapes collection.
                var index = 0;
                foreach (Shape shape in _appPowerPoint.ActiveWindow.Selection.SlideRange.Shapes)
                {
                    index++;
                    if (shape.HasTextFrame != MsoTriState.msoTrue)
                    {
                        continue;
                    }

                    TextFrame p = shape.TextFrame;
                    if (p.HasText != MsoTriState.msoFalse || shape.Left >= docPosX ||
                        shape.Left + shape.Width <= docPosX || shape.Top >= docPosY ||
                        shape.Top + shape.Height <= docPosY)
                    {
                        continue;
                    }

                    // Setting Text replaces any content of the empty frame, and the click action
                    // then links that text to url with the given screen tip.
                    p.TextRange.Text = text;
                    p.TextRange.ActionSettings[PpMouseActivation.ppMouseClick]
                        .Hyperlink.Address = url;
                    p.TextRange.ActionSettings[PpMouseActivation.ppMouseClick]
                        .Hyperlink.ScreenTip = toolTip;
                    shape.Name = "WELRALIN_LINK";

                    // The same shape is addressed again through Shapes[index] to set its name and
                    // tags; tags are added without deleting earlier ones first.
                    _appPowerPoint.ActiveWindow.Selection.SlideRange.Shapes[index].Name = "WELRALIN_LINK";
                    _appPowerPoint.ActiveWindow.Selection.SlideRange.Shapes[index].Tags
                        .Add("WelralinLinkValue", url);
                    _appPowerPoint.ActiveWindow.Selection.SlideRange.Shapes[index].Tags
                        .Add("WelralinLinkText", text);
                    // A dynamic link is tagged "WELRALIN_SUPPORTED_HYPERLINK"; any other link gets
                    // an empty tag value.
                    _appPowerPoint.ActiveWindow.Selection.SlideRange.Shapes[index].Tags
                        .Add("WelralinIsSupported", isDynamic ? "WELRALIN_SUPPORTED_HYPERLINK" : string.Empty);
                    // Only the first empty shape under the cursor gets the link; no new text box
                    // is created after a match.
                    return;
                }

                // With no matching shape, a new text box is sized as in AddField: slide width
                // minus x, at least 100 points wide and 70 points high.
                float boxWidth = _appPowerPoint.ActivePresentation.PageSetup.SlideWidth - docPosX;
                if (boxWidth < 100)
                {
                    boxWidth = 100;
                }
                Shape newShape = _appPowerPoint.ActiveWindow.Selection.SlideRange.Shapes.AddTextbox(
                    MsoTextOrientation.msoTextOrientationHorizontal,
                    docPosX, docPosY, boxWidth, 70);

                // The new box gets the same text, hyperlink, screen tip, name and tags as an
                // existing shape would.
                newShape.TextFrame.TextRange.Text = text;
                newShape.TextFrame.TextRange.ActionSettings[PpMouseActivation.ppMouseClick]
                    .Hyperlink.Address = url;
                newShape.TextFrame.TextRange.ActionSettings[PpMouseActivation.ppMouseClick]
                    .Hyperlink.ScreenTip = toolTip;
                newShape.Name = "WELRALIN_LINK";
                newShape.Tags.Add("WelralinLinkValue", url);
                newShape.Tags.Add("WelralinLinkText", text);
                newShape.Tags.Add("WelralinIsSupported", isDynamic ? "WELRALIN_SUPPORTED_HYPERLINK" : string.Empty);
            }
            catch (Exception ex)
            {
                // Failures are logged only, and no link is placed.
                WelralinDebug.Instance.WriteLine("PowerPoint AddField exception: " + ex.Message);
            }
        }

        #endregion
    }
}
