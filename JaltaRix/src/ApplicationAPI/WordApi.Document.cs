using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using static WelralinFndWPF.Controls.WelralinDialog;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Word = Microsoft.Office.Interop.Word;
using JaltaRix.Properties;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess.BLL.SubgenerusMetadata;
using Welralin.Fnd.Library;
using Welralin.Fnd.Office;
using Application = Microsoft.Office.Interop.Word.Application;
using DataAccess = Welralin.Fnd.DataAccess.DataAccess;
using MessageBox = System.Windows.MessageBox;
using Task = System.Threading.Tasks.Task;

namespace JaltaRix.ApplicationAPI {
    /// <summary>
    /// An extension API for Microsoft Word.  It allows Microsoft Word to be controlled by the application.
    /// </summary>
    public partial class WordApi : WelralinBaseApi, IApplicationApi {


        /// <summary>
        /// Ensure that the Word file is saved.  If the file is new, save it in the temporary folder as a DOCX, or as a DOCM when it has macros.
        /// </summary>
        /// <param name="active">Process only the active document.</param>
        public bool EnsureSaved(object active, bool saveReadonly = true) {
            if (_appWord == null)
            {
                WelralinDebug.Instance.WriteLine("Word application is null.",WELRALINTraceStatus.Warning);
                return false;
            }

            if (_infoCurrent == null) throw new NoNullAllowedException("Document info");
            // When active is null, the active document is used. Any non-null value must be a Word
            // Document or the cast throws.
            var cDoc = (Document)(active ?? _appWord.ActiveDocument);
            var bret = false;
            var isFromSppLibrary = false;
            if (cDoc.FullName.Contains("https:")) {
                isFromSppLibrary = true;
            }
            object oMissing = Type.Missing;
            object fileName = null;
            var tempDirectory = Path.Combine(Globals.IfsDocsTemp, "Word");
            if (!Directory.Exists(tempDirectory))  Directory.CreateDirectory(tempDirectory);
            // This branch handles a new, never-saved document, whose FullName is not a rooted
            // path. Documents with "https:" in the name, and documents the current info marks as
            // Spp, keep their own location.
            if (!isFromSppLibrary && !Path.IsPathRooted(cDoc.FullName) && _infoCurrent != null && !_infoCurrent.IsSppDocument) {
                // Word ends paragraphs with '\r', so splitting on both '\r' and '\n' and dropping
                // empty entries makes lines[0] the first line that is not blank.
                var lines = cDoc.Range(ref oMissing, ref oMissing).Text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                // For example, "Quarterly report..." becomes "Quarterly report", which gives
                // <IfsDocsTemp>\Word\Quarterly report.DOCX.
                var fileNameFromDoc = lines.Length != 0 ? lines[0].TrimEnd('.') : cDoc.Name;
                // The name is cut at 120 characters, and trailing periods are trimmed again
                // because the cut can end on one.
                if (fileNameFromDoc.Length > 120) {
                    fileNameFromDoc = fileNameFromDoc.Substring(0, 120).TrimEnd('.');
                }

                // A first line made only of spaces or tabs falls back to the document name.
                if (string.IsNullOrWhiteSpace(fileNameFromDoc)) {
                    fileNameFromDoc = cDoc.Name;
                }

                // A non-empty OriginalFileName takes priority over the name taken from the text.
                if (!string.IsNullOrWhiteSpace(this.OriginalFileName)) {
                    fileNameFromDoc = OriginalFileName;
                }

                fileName = Path.Combine(tempDirectory, Globals.MakeValidFileName(fileNameFromDoc)) + (cDoc.HasVBProject ? ".DOCM" : ".DOCX");
            }
            else if(cDoc.ReadOnly && saveReadonly){
                // A read-only document is copied into the temporary folder under its own name.
                // With saveReadonly false it falls through to the Save or prompt branches.
                fileName = Path.Combine(tempDirectory, cDoc.Name);
            }

            var doc = cDoc;
            var val = _aDoc.GetCustomProperty(doc, "WelralinIsMailMergeDoc");
            if (!string.IsNullOrEmpty(val) && WelralinString.StrToBoolF(val)) {
                // The merge type is stored in WelralinMainDocumentType before it is cleared,
                // because clearing it loses the value.
                _aDoc.SetCustomProperty(ref active, "WelralinMainDocumentType", cDoc.MailMerge.MainDocumentType.ToString());
                cDoc.MailMerge.MainDocumentType = Word.WdMailMergeMainDocType.wdNotAMergeDocument;
            }

            // A case-insensitive match with the current path sends the document to the plain Save
            // branch instead of SaveAs. The method returns true after SaveAs, after Save, after
            // the read-only prompt's save, or when nothing needed saving.
            if (fileName != null && !cDoc.FullName.Equals((string)fileName, StringComparison.InvariantCultureIgnoreCase)) {
                // Any file already at the target path is deleted first, so each save replaces it.
                if (File.Exists((string)fileName)) File.Delete((string)fileName);
                // A document with a VBA project is saved macro-enabled so its macros are kept. All
                // other documents use Word's default format.
                object iformat = cDoc.HasVBProject ? WdSaveFormat.wdFormatXMLDocumentMacroEnabled : WdSaveFormat.wdFormatDocumentDefault;
                cDoc.SaveAs(ref fileName, ref iformat, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                bret = true;
            }
            else if (!cDoc.Saved) {
                try {
                    if (cDoc.ReadOnly) { //This happens when prompting the user to save a protected document.
                        if (MessageBoxResult.Yes == OfficeDialog.ShowMessage(Resources.msgSaveAs, null, MessageBoxButton.YesNo, null, null, MessageBoxIcon.Question)) {
                            var ext = Path.GetExtension(cDoc.FullName) ?? string.Empty;
                            // The filter allows only the document's current extension.
                            var sfd = new System.Windows.Forms.SaveFileDialog { InitialDirectory = Path.GetDirectoryName(cDoc.FullName) ?? string.Empty, Filter = @"Word document|*" + ext };
                            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                                cDoc.SaveAs2(sfd.FileName);
                                bret = true;
                            }
                        }
                    }
                    else {
                        cDoc.Save();
                        bret = true;
                    }
                }
                catch (Exception ex) {
                    // A failed save is logged and shown to the user, and the method returns false.
                    WelralinDebug.Instance.WriteLine(Resources.msgErrorSave_Word + " " + ex.Message, WELRALINTraceStatus.Information);
                    OfficeDialog.ShowMessage(
                        string.Format(Resources.msgErrorSave_Word + @" {0}", ex.Message), null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error);
                }
            }
            else {
                bret = true;
            }

            return bret;
        }

        /// <summary>
        /// Ensure that the Word file is saved.
        /// </summary>
        /// <param name="active"></param>
        /// <param name="filename"></param>
        public void EnsureSavedAs(object active, string filename) {
            if (_appWord == null) WelralinDebug.Instance.WriteLine(@"_appWord == null",WELRALINTraceStatus.Warning);
            var cDoc = (Document)(active ?? _appWord.ActiveDocument);
            // Any existing file at filename is deleted before the save.
            if (File.Exists(filename)) File.Delete(filename);
            object oMissing = Type.Missing;
            // The default format is always used here, even for documents that contain macros.
            object iformat = WdSaveFormat.wdFormatDocumentDefault;
            object opath = filename;
            cDoc.SaveAs(ref opath, ref iformat, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
        }

        /// <summary>
        /// Set the saved state of a Word document
        /// </summary>
        /// <param name="state">Last save state of a Word document</param>
        /// <returns></returns>
        public bool SetSavedState(bool state)
        {

            var doc = _appWord.ActiveDocument;
            var lastSave = doc.Saved;
            // Setting Saved to true marks the document unchanged, so Word does not ask to save it
            // on close. The previous flag is returned so the caller can restore it.
            if (lastSave != state) doc.Saved = state;
            return lastSave;
        }

        /// <summary>
        /// Save a copy of a Word document.
        /// </summary>
        /// <param name="filename"></param>
        public void SaveCopy(string filename) {
            if (_appWord == null) {
                WelralinDebug.Instance.WriteLine("Word application is null.", WELRALINTraceStatus.Warning);
                return;
            }
            object opath = filename;
            object oformat = WdSaveFormat.wdFormatDocumentDefault;
            object oMissing = Type.Missing;
            // After SaveAs, Word treats the active document as the file at filename. Later saves
            // go to the copy.
            _appWord.ActiveDocument.SaveAs(ref opath, ref oformat, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
        }

        /// <summary>
        /// Returns true if this is Word application.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool IsSupportedFile(string fileName) {
            if (string.IsNullOrEmpty(fileName)) return false;
            // The check is whether the executable linked to the file's extension is WINWORD.EXE,
            // not whether the extension itself is a Word one.
            var app = Path.GetFileName(ImgConverter.GetApplicationByExtension(fileName));
            if (string.IsNullOrEmpty(app)) return false;
            return app.Equals("WINWORD.EXE", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Close a Word document
        /// </summary>
        /// <param name="active">Active document.  If active is null, then the currently 
        /// active document is closed.</param>
        public void Close(object active) {
            if (_appWord == null) {
                WelralinDebug.Instance.WriteLine("Word application is null.", WELRALINTraceStatus.Error);
                return;
            }

            if (_appWord.Documents == null)
            {
                WelralinDebug.Instance.WriteLine("Word documents is null.", WELRALINTraceStatus.Error);
                return;
            }

            if (_appWord.Documents.Count == 0)
            {
                WelralinDebug.Instance.WriteLine("Number of active word documents is zero.", WELRALINTraceStatus.Error);
                return;
            }

            object missing = Type.Missing;
            object saveChanges = WdSaveOptions.wdDoNotSaveChanges;
            // The current info is marked closed before Word closes the document.
            if (_infoCurrent != null) _infoCurrent.Closed = true;
            var doc = (Document)(active ?? _appWord.ActiveDocument);
            using (new WelralinSwitchGlobalCursor(false))
                doc.Close (ref saveChanges, ref missing, ref missing);
            // The close event is raised only after Word has closed the document.
            InvokeOnDocumentClose();
        }


        /// <summary>
        /// Return the document format
        /// </summary>
        /// <returns></returns>
        public string FileFormat() {
            if (_appWord == null) {
                ((TraceListener)WelralinDebug.Instance).WriteLine("Word application is null.");
                // "WORD07" is returned when there is no document, or when the path has no
                // extension, as with a new unsaved document.
                return "WORD07";
            }
            if (_appWord.Documents == null) {
                ((TraceListener)WelralinDebug.Instance).WriteLine("Word documents is null.");
                return "WORD07";
            }
            if (_appWord.Documents.Count == 0) {
                ((TraceListener)WelralinDebug.Instance).WriteLine("Word Documents.Count == 0.");
                return "WORD07";
            }
            var doc = _appWord.ActiveDocument;
            if (!Path.HasExtension(doc.FullName)) {
                return "WORD07";
            }
            var pv = new DataAccess();
            return pv.GetFileFormat(doc.FullName);
        }

        /// <summary>
        /// Return a list of Word built in and custom properties
        /// </summary>
        /// <returns></returns>
        public Hashtable Properties() {
            var ht = new Hashtable();
            if (_appWord.Documents.Count > 0) {
                var doc = _appWord.ActiveDocument;
                var isDirty = doc.Saved;
                foreach (WelralinDocProperty prop in Globals.AGlobal._docProp.PropertyCollection) {
                    try {
                        ht[prop.Name] = prop.Value;
                    }
                    catch (Exception ex) {
                        WelralinDebug.Instance.WriteLine("Ignoring possible exception: " + ex.Message, WELRALINTraceStatus.Error);
                    }
                }

                //built-in properties
                var props = (DocumentProperties)doc.BuiltInDocumentProperties;
                // The collection is copied before reading. Each property is read in its own try
                // because Word throws on some built-in properties that have no value.
                foreach (DocumentProperty prop in props.Cast<DocumentProperty>().ToList()) {
                    try {
                        ht[prop.Name] = prop.Value;
                    }
                    catch (Exception ex) {
                        WelralinDebug.Instance.WriteLine("Ignoring possible exception: " + ex.Message, WELRALINTraceStatus.Error);
                    }
                }

                // Custom properties are read last, so when names match they overwrite built-in and
                // add-in values in the table.
                props = (DocumentProperties)doc.CustomDocumentProperties;
                foreach (DocumentProperty prop in props.Cast<DocumentProperty>().ToList()) {
                    try {
                        ht[prop.Name] = prop.Value;
                    }
                    catch (Exception ex) {
                        WelralinDebug.Instance.WriteLine("Ignoring possible exception: " + ex.Message, WELRALINTraceStatus.Error);
                    }
                }
                // Reading properties can mark the document as changed. The Saved flag taken before
                // the reads is put back here.
                doc.Saved = isDirty;
            }
            return ht;
        }

        /// <summary>
        /// Return the windows handle to the active document
        /// </summary>
        /// <returns></returns>
        public IntPtr GetWindowHandle() {
            try {
                var caption = _appWord.ActiveDocument.ActiveWindow.Caption;
                // "OpusApp" is the class of Word's main window. The title must match caption + " -
                // Word" exactly, otherwise IntPtr.Zero is returned.
                var intRet = FindWindowW("OpusApp", caption + @" - Word");
                return intRet;
            }
            catch {
                // Any failure, such as no open document, also gives IntPtr.Zero.
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Open a Word document.
        /// </summary>
        /// <param name="filename">Filename of the document to open.</param>
        /// <param name="startprocess">If true, use Process.Start to open the Word file.</param>
        /// <returns></returns>
        public object OpenDocument(string filename, bool startprocess) {
            WelralinDebug.Instance.WriteLine($"Opening Word document '{filename}'", WELRALINTraceStatus.Information);
            if (startprocess) {
                // The path is quoted so names with spaces reach Word as one argument. The new
                // process is not tracked, so null is returned.
                Process.Start("WINWORD.EXE", $"\"{filename}\"");
                return null;
            }
            object oPath = filename;
            object oMissing = Type.Missing;
            Document retDoc;
            try {
                retDoc = _appWord.Documents.Open (ref oPath, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
            }
            catch (Exception ex) {
                // A failed open is only logged, and the caller gets null.
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Warning);
                return null;
            }

            return retDoc;
        }

        /// <summary>
        /// Paste from the Windows clipboard
        /// </summary>
        public void Paste() {
            _appWord.Selection.Range.PasteAndFormat(WdRecoveryType.wdPasteDefault);
        }

        /// <summary>
        /// Execute a macro.
        /// </summary>
        /// <param name="name">Name of the macro</param>
        /// <param name="showError">Print to the trace log and potentially show an error.</param>
        /// <param name="arg1">Not used.</param>
        /// <param name="arg2">Not used.</param>
        /// <param name="arg3">Not used.</param>
        public void RunMacro(string name, bool showError,string arg1="",string arg2="",string arg3="") {
            try {
                // Run takes the macro name plus up to 30 optional arguments. arg1 to arg3 are
                // never passed on.
                _appWord.Run(name, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                WelralinDebug.Instance.WriteLine($"Macro '{name}' executed.", WELRALINTraceStatus.Information);
            }
            catch (Exception) {
                var txt = $"Macro '{name}' attempted executed. NOT EXECUTED.";
                WelralinDebug.Instance.WriteLine(txt, WELRALINTraceStatus.Information);
                // The failure is always logged, but it is shown to the user only when showError is
                // true.
                if (showError)
                    OfficeDialog.ShowMessage(txt, null, MessageBoxButton.OK, null, null, MessageBoxIcon.Information);
            }
        }

        public void ClearAllCustomXmlParts() {
            try {
                foreach (CustomXMLPart part in _appWord.ActiveDocument.CustomXMLParts.Cast<CustomXMLPart>().ToList()) {
                    try {
                        // Only parts whose namespace ends with "metadata/properties" are deleted.
                        // Each one is in its own try, so a part Word refuses to delete does not
                        // stop the rest.
                        if (part.NamespaceURI.EndsWith("metadata/properties"))
                            part.Delete();
                    }
                    catch (Exception ex) {
                        WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
                    }
                }
            }
            catch (Exception ex) {
                WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Set template parameters.
        /// </summary>
        /// <param name="docInfo"></param>
        public void SetTemplateParameters(WelralinDocumentInfo docInfo) {
            _templateInfo = docInfo;
            // Both fields hold the same reference.
            _templateInfoList = docInfo;
        }

        /// <summary>
        /// Return the updated value custom property
        /// </summary>
        /// <param name="active">Null or the active document</param>
        /// <returns>A value.</returns>
        public string GetDocumentUpdated(object active) {
            var doc = (Document)(active ?? _appWord.ActiveDocument);
            return _aDoc.GetCustomProperty(doc, "Welralin_DocUpdated");
        }

        /// <summary>
        /// Increments the 'Welralin_DocUpdated' custom property
        /// </summary>
        /// <param name="value">Current updated value.</param>
        public void IncrementDocumentUpdated(string value) {
            // Null, empty or non-numeric input restarts the count at 1, and "4" becomes "5". Under
            // default unchecked arithmetic, "2147483647" wraps to -2147483648.
            if (int.TryParse(value, out var val)) {
                val++;
            }
            else val = 1;
            SetDocumentUpdated(val.ToString());
        }

        /// <summary>
        /// Set the 'Welralin_DocUpdated' custom property
        /// </summary>
        /// <param name="value">A new value to set</param>
        public void SetDocumentUpdated(string value) {
            // With no document open, nothing is written.
            if (_appWord.Documents.Count == 0) return;
            object doc = _appWord.ActiveDocument;
            // The value is written both to the Word document and to the add-in's property
            // collection, where it is flagged Updated.
            _aDoc.SetCustomProperty(ref doc, "Welralin_DocUpdated", value);
            UpdateWelralinProperty(new WelralinDocProperty { Name = "Welralin_DocUpdated", Type = WELRALINDocPropType.User, Value = value, Updated = true });
        }

        /// <summary>
        /// Returns whether field codes are shown.
        /// </summary>
        /// <returns></returns>
        public bool ShowFieldCodes() {
            // With no document open, field codes are reported as not shown.
            if (_appWord.Documents.Count == 0) return false;
            var doc = (Document)_appWord.ActiveDocument;
            return doc.ActiveWindow.View.ShowFieldCodes;
        }

        /// <summary>
        /// Toggle showing field codes.
        /// </summary>
        /// <param name="pressed">True if show field codes, else false.</param>
        public void ToggleFieldCodes(bool pressed) {
            if (_appWord.Documents.Count == 0) return;
            var doc = (Document)_appWord.ActiveDocument;
            doc.ActiveWindow.View.ShowFieldCodes = pressed;
            // Content controls titled in EditableProperties or tagged EXCEEDLENGTH get gray shading
            // while codes are shown and white while they are hidden. The shading is recolored
            // rather than removed.
            foreach (ContentControl cc in doc.ContentControls.Cast<ContentControl>().Where(c => EditableProperties.Contains(c.Title) || c.Tag == "EXCEEDLENGTH")) {
                cc.Range.Shading.BackgroundPatternColor =
                    pressed ? WdColor.wdColorGray20 : WdColor.wdColorWhite;
            }

            // Only the primary header and footer of each section are covered. First-page and
            // even-page headers keep their shading.
            foreach (Section section in doc.Sections) {
                foreach (ContentControl cc in section.Headers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.ContentControls.Cast<ContentControl>().Where(c => EditableProperties.Contains(c.Title) || c.Tag == "EXCEEDLENGTH")) {
                    cc.Range.Shading.BackgroundPatternColor =
                        pressed ? WdColor.wdColorGray20 : WdColor.wdColorWhite;
                }

                foreach (ContentControl cc in section.Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.ContentControls.Cast<ContentControl>().Where(c => EditableProperties.Contains(c.Title) || c.Tag == "EXCEEDLENGTH")) {
                    cc.Range.Shading.BackgroundPatternColor =
                        pressed ? WdColor.wdColorGray20 : WdColor.wdColorWhite;
                }
            }
        }

        public static string GetDefaultTextForContentControl() {
            return Resources.AddFieldEditablePropertyDefaultText;
        }
    }

}
