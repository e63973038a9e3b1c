/*
 * These methods save, close, open and describe an Excel workbook through Excel interop, and manage
 * workbook-level data such as document properties, custom XML parts, an update counter, fields,
 * hyperlinks and pictures. Most calls that touch a workbook run inside a WelralinSwitchCulture
 * scope. Several methods take the passed object as the workbook and fall back to the application's
 * ActiveWorkbook when it is null. EnsureSaved chooses between saving a copy into a temporary Excel
 * folder, a normal or user-chosen save, or doing nothing, based on the workbook path and the
 * shared _infoCurrent. The update counter lives in the "Welralin_DocUpdated" custom property and
 * is also mirrored into the global Welralin property collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Welralin.Fnd.Office;
using static WelralinFndWPF.Controls.WelralinDialog;
using JaltaRix.Properties;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Button = System.Windows.Controls.Button;
using MessageBoxIcon = WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon;

namespace JaltaRix.ApplicationAPI
{
    /// <summary>JaltaRix Excel API class.</summary>
    public partial class ExcelApi : WelralinBaseApi, IApplicationApi
    {
        /// <summary>Ensure saved.</summary>
        /// <returns>True of false.</returns>
        public bool EnsureSaved(object active, bool saveReadonly = true)
        {
            // EnsureSaved cannot run without current document info, so it throws
            // NoNullAllowedException before any workbook is touched.
            if (_infoCurrent == null)
            {
                throw new NoNullAllowedException("Document info");
            }

            using (new WelralinSwitchCulture())
            {
                // A null argument selects the active workbook; any non-null value must be a
                // Workbook or the cast throws InvalidCastException.
                Workbook awb = (Workbook)(active ?? _appExcel.ActiveWorkbook);
                bool successfullySaved = false;
                bool sppDoc = false;

                // A full name containing "https:" marks the workbook as web-hosted, which keeps it
                // out of the temporary-save branch unless it is read-only and saveReadonly is set.
                if ((awb).FullName.Contains("https:"))
                {
                    sppDoc = true;
                }

                // The temporary-save branch runs in two cases: a local workbook whose FullName is
                // not a rooted path (for example a new "Book1") and which _infoCurrent does not
                // flag as an Spp document, or any read-only workbook when saveReadonly is true.
                if ((!sppDoc && Path.IsPathRooted((awb).FullName) == false
                    && _infoCurrent.IsSppDocument == false) || ((awb).ReadOnly & saveReadonly))
                {
                    // Document en memoria
                    // Guardar en carpeta temporal
                    var tempDirectory = Path.Combine(Globals.IfsDocsTemp, "Excel");
                    // The temporary Excel folder is created on first use so the SaveAs below has a
                    // directory to write into.
                    if (!Directory.Exists(tempDirectory))
                    {
                        Directory.CreateDirectory(tempDirectory);
                    }

                    object docSave;
                    // The default target name comes from the workbook Name, passed through
                    // MakeValidFileName; OriginalFileName overrides it below when present.
                    docSave = Path.Combine(tempDirectory, Globals.MakeValidFileName((awb).Name));

                    // if we have unsaved templates they don't have docInfo.originalFileName
                    if (!string.IsNullOrWhiteSpace(OriginalFileName) && !OriginalFileName.Contains("/"))
                    {
                        // An OriginalFileName without slashes is used whole as the target file
                        // name.
                        docSave = Path.Combine(tempDirectory, Globals.MakeValidFileName(OriginalFileName));
                    }

                    // if we have unsaved templates they don't have docInfo.originalFileName
                    if (!string.IsNullOrWhiteSpace(OriginalFileName) && OriginalFileName.Contains("/"))
                    {
                        // Only the text after the last slash is kept; for example
                        // "folder/sub/Report.xlsx" gives "Report.xlsx" in the temporary folder.
                        docSave = Path.Combine(tempDirectory, Globals.MakeValidFileName(OriginalFileName.Split('/')[OriginalFileName.Split('/').Length - 1]));
                    }

                    // When the workbook already sits at the target path (compared
                    // case-insensitively) no SaveAs is done, yet the method still reports success.
                    if (!(awb).FullName.Equals((string)docSave, StringComparison.InvariantCultureIgnoreCase))
                    {
                        object file;

                        // Older files at the target are removed first so the save writes a fresh
                        // file.
                        try
                        {
                            if (File.Exists((string)docSave))
                            {
                                File.Delete((string)docSave);
                            }

                            // When the target has no extension, leftover files with the same base
                            // name and any of these six extensions are also removed.
                            if (string.IsNullOrEmpty(Path.GetExtension((string)docSave)))
                            {
                                if (File.Exists((string)docSave + ".xlsx"))
                                {
                                    File.Delete((string)docSave + ".xlsx");
                                }

                                if (File.Exists((string)docSave + ".xls"))
                                {
                                    File.Delete((string)docSave + ".xls");
                                }

                                if (File.Exists((string)docSave + ".xlsm"))
                                {
                                    File.Delete((string)docSave + ".xlsm");
                                }

                                if (File.Exists((string)docSave + ".xlst"))
                                {
                                    File.Delete((string)docSave + ".xlst");
                                }

                                if (File.Exists((string)docSave + ".xlsb"))
                                {
                                    File.Delete((string)docSave + ".xlsb");
                                }

                                if (File.Exists((string)docSave + ".csv"))
                                {
                                    File.Delete((string)docSave + ".csv");
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // If any deletion throws, for example because a file is locked, the
                            // target falls back to the workbook Name with "_checkin" before the
                            // extension: "Budget.xlsx" becomes "Budget_checkin.xlsx".
                            // OriginalFileName is not used in this fallback.
                            var nt = Globals.MakeValidFileName((awb).Name);
                            docSave = Path.Combine(
                                tempDirectory,
                                Path.GetFileNameWithoutExtension(nt) + "_checkin" + Path.GetExtension(nt));
                        }

                        // A workbook with a VB project is saved macro-enabled; any other workbook
                        // is saved as a plain Open XML workbook.
                        file = (awb).HasVBProject
                            ? XlFileFormat.xlOpenXMLWorkbookMacroEnabled
                            : XlFileFormat.xlOpenXMLWorkbook;

                        // A ".xlsx" target forces the plain format even when a VB project exists,
                        // so the written format agrees with the extension.
                        if (Path.GetExtension((string)docSave)?.ToLower() == ".xlsx")
                        {
                            file = XlFileFormat.xlOpenXMLWorkbook;
                        }

                        (awb).SaveAs(
                            docSave,
                            file,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing,
                            XlSaveAsAccessMode.xlNoChange,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing);
                    }

                    // Success is set whether or not SaveAs ran. A SaveAs failure in this branch is
                    // not caught and leaves the method as an exception.
                    successfullySaved = true;
                }
                else if (!(awb).Saved)
                {
                    // This branch handles workbooks outside the temporary-save branch that have
                    // unsaved changes. Any failure here is traced, shown to the user, and ends
                    // with a false return.
                    try
                    {
                        // A read-only workbook only gets here when saveReadonly is false, because
                        // read-only with saveReadonly true went to the temporary-save branch.
                        if ((awb).ReadOnly)
                        {
                            // Answering No leaves successfullySaved false, so the caller sees the
                            // workbook as not saved.
                            if (MessageBoxResult.Yes
                                == OfficeDialog.ShowMessage(
                                    Resources.msgSaveAs,
                                    null,
                                    MessageBoxButton.YesNo,
                                    null,
                                    null,
                                    MessageBoxIcon.Question,
                                    null,
                                    false,
                                    null))
                            {
                                // The dialog opens in the workbook's own folder and filters on its
                                // current extension, with ".*" used when no extension can be read.
                                var ext = Path.GetExtension((awb).FullName) ?? ".*";
                                var dlg = new SaveFileDialog
                                              {
                                                  InitialDirectory =
                                                      Path.GetDirectoryName((awb).FullName) ?? string.Empty,
                                                  Filter = @"Excel document|*" + ext
                                              };
                                // If the user cancels the dialog, nothing is saved and the result
                                // stays false.
                                if (dlg.ShowDialog() == DialogResult.OK)
                                {
                                    (awb).SaveAs(
                                        dlg.FileName,
                                        Type.Missing,
                                        Type.Missing,
                                        Type.Missing,
                                        Type.Missing,
                                        Type.Missing,
                                        XlSaveAsAccessMode.xlNoChange,
                                        Type.Missing,
                                        Type.Missing,
                                        Type.Missing,
                                        Type.Missing,
                                        Type.Missing);
                                    successfullySaved = true;
                                }
                            }
                        }
                        else
                        {
                            (awb).Save();
                            // A writable workbook is saved in place with Save, which keeps its
                            // current path and format.
                            successfullySaved = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error goes both to the trace, at Info level, and to a message box,
                        // and the method then returns false.
                        WelralinDebug.Instance.WriteLine(JaltaRix.Properties.Resources.msgErrorSave_Excel + " " + ex.Message, WELRALINTraceStatus.Info);
                        OfficeDialog.ShowMessage(
                            string.Format(
                                JaltaRix.Properties.Resources.msgErrorSave_Excel + " {0}",
                                ex.Message),
                            null,
                            MessageBoxButton.OK,
                            null,
                            null,
                            MessageBoxIcon.Error,
                            null,
                            false,
                            null);
                    }
                }
                else
                {
                    // A workbook that Excel already reports as saved needs no write and counts as
                    // success.
                    successfullySaved = true;
                }

                return successfullySaved;
            }
        }

        /// <summary>Ensure saved as.</summary>
        public void EnsureSavedAs(object active, string filename)
        {
            // Any failure, including the deletion, is traced with its full exception text and
            // rethrown to the caller.
            using (new WelralinSwitchCulture())
            {
                // As in EnsureSaved, a null argument falls back to the active workbook.
                Workbook activeWorkbook = (Workbook)(active ?? _appExcel.ActiveWorkbook);

                try
                {
                    if (File.Exists(filename))
                    {
                        // The existing file is removed first so SaveAs does not find a file at the
                        // target. Any failure here or in SaveAs is traced and rethrown to the caller.
                        File.Delete(filename);
                    }

                    // The format is always a plain Open XML workbook, whatever the extension of
                    // filename and whether or not the workbook has macros.
                    object fileFormat = XlFileFormat.xlOpenXMLWorkbook;
                    (activeWorkbook).SaveAs(
                        filename,
                        fileFormat,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        XlSaveAsAccessMode.xlNoChange,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing);
                }
                catch (Exception ex)
                {
                    ((TraceListener)WelralinDebug.Instance).WriteLine(ex.ToString());
                    throw;
                }
            }
        }

        /// <summary>Set saved state.</summary>
        /// <returns>State.</returns>
        public bool SetSavedState(bool state)
        {
            // The active workbook is always used; there is no parameter to choose another one.
            using (new WelralinSwitchCulture())
            {
                Workbook activeWorkbook = (_appExcel).ActiveWorkbook;
                // The previous flag is returned so a caller can restore it. For example, a
                // workbook with changes (Saved false) passed true is marked clean and the method
                // returns false; passing that false back marks it dirty again.
                bool saved = (activeWorkbook).Saved;

                // The flag is only written when it differs from the requested state.
                if (saved != state)
                {
                    (activeWorkbook).Saved = state;
                }

                return saved;
            }
        }

        /// <summary>Save copy.</summary>
        /// <param name="filename">File name.</param>
        public void SaveCopy(string filename)
        {
            // The active workbook is written to filename as a plain Open XML workbook. An existing
            // file at that path is not deleted first here, unlike EnsureSavedAs.
            using (new WelralinSwitchCulture())
            {
                object fileFormat = XlFileFormat.xlOpenXMLWorkbook;
                (_appExcel).ActiveWorkbook.SaveAs(
                    filename,
                    fileFormat,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    XlSaveAsAccessMode.xlNoChange,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing);
            }
        }

        /// <summary>Is supported file?</summary>
        /// <param name="fileName">File name.</param>
        /// <returns>True or false.</returns>
        public bool IsSupportedFile(string fileName)
        {
            // A null or empty name is never supported.
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // The associated application is looked up through
            // ImgConverter.GetApplicationByExtension, and only its file name is kept, without the
            // folder.
            var execApp = Path.GetFileName(ImgConverter.GetApplicationByExtension(fileName));

            if (string.IsNullOrEmpty(execApp))
            {
                return false;
            }

            // Only an exact, case-insensitive match on "EXCEL.EXE" counts; for example
            // "C:\Office\excel.exe" gives true, while any other program gives false.
            var result = execApp.Equals("EXCEL.EXE", StringComparison.InvariantCultureIgnoreCase);

            return result;
        }

        /// <summary>Close document.</summary>
        public void Close(object active)
        {
            // Check if we have an active Excel instance runing
            if (_appExcel == null)
            {
                // Each of these three guards logs a warning and returns without changing
                // _infoCurrent or any workbook.
                WelralinDebug.Instance.WriteLine(@"Excel application is null.", WELRALINTraceStatus.Warning);
                return;
            }

            if ((_appExcel).Workbooks == null)
            {
                WelralinDebug.Instance.WriteLine(@"Excel workbooks is null.", WELRALINTraceStatus.Warning);
                return;
            }

            // Check if the Excel instance is not empty
            if ((_appExcel).Workbooks.Count == 0)
            {
                WelralinDebug.Instance.WriteLine(@"Number of active word workbooks is zero.", WELRALINTraceStatus.Warning);
                return;
            }

            // _infoCurrent is flagged as closed before the workbook itself is closed.
            using (new WelralinSwitchCulture())
            {
                _infoCurrent.Closed = true;

                // Get the active document property
                Workbook activeWorkbook = (Workbook)(active ?? _appExcel.ActiveWorkbook);

                // Save it and close
                (activeWorkbook).Saved = true;
                (activeWorkbook).Close(false);

                // On an OS version with major 10 and a build from 10240 up to but not including
                // 22000, the Excel window is minimized and then maximized after the close.
                var vers = Environment.OSVersion.Version;
                if (vers.Major == 10 && vers.Build >= 10240 && vers.Build < 22000)
                {
                    _appExcel.WindowState = XlWindowState.xlMinimized;
                    _appExcel.WindowState = XlWindowState.xlMaximized;
                }
            }
        }

        /// <summary>Get file format.</summary>
        /// <returns>File format.</returns>
        public string FileFormat()
        {
            // With no documents counted, "EXCEL" is returned without touching Excel.
            if (_documentsCount == 0)
            {
                return "EXCEL";
            }

            using (new WelralinSwitchCulture())
            {
                string ret = "EXCEL";
                Workbook awb = _appExcel.ActiveWorkbook;

                // A workbook whose full name has no extension, such as an unsaved "Book1", keeps
                // the "EXCEL" default. Otherwise DataAccess.GetFileFormat decides the value from
                // the full name.
                if (Path.HasExtension((awb).FullName))
                {
                    DataAccess dal = new DataAccess();
                    ret = dal.GetFileFormat((awb).FullName);
                }

                return ret;
            }
        }

        /// <summary>Properties.</summary>
        /// <returns>Hash Table with the properties list.</returns>
        public Hashtable Properties()
        {
            // An empty table is returned when no documents are counted.
            Hashtable ret = new Hashtable();

            if (_documentsCount > 0)
            {
                // Sources are read in a fixed order: Welralin properties, then built-in, then
                // custom. A later source overwrites an earlier entry with the same name, so custom
                // properties win.
                Workbook activeWorkbook = _appExcel.ActiveWorkbook;

                // Get Welralin Properties
                foreach (WelralinDocProperty property in Globals.AGlobal._docProp.PropertyCollection)
                {
                    // Each property is read inside its own try, so a single failing entry is
                    // logged and skipped instead of stopping the rest. This applies to all three
                    // sources below.
                    try
                    {
                        ret[property.Name] = property.Value;
                    }
                    catch (Exception ex)
                    {
                        // The Welralin properties come from the global Globals.AGlobal._docProp
                        // collection, not from the workbook itself.
                        WelralinDebug.Instance.WriteLine(@"Ignoring possible exception: " + ex.Message, WELRALINTraceStatus.Warning);
                    }
                }

                // Get Builtin Properties
                foreach (DocumentProperty property in ((DocumentProperties)(activeWorkbook).BuiltinDocumentProperties).Cast
                    <DocumentProperty>().ToList())
                {
                    // The COM collection is copied with ToList before the loop. Reading some
                    // properties' Value can throw through COM, which the per-item catch absorbs.
                    try
                    {
                        ret[property.Name] = property.Value;
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(@"Ignoring possible exception: " + ex.Message, WELRALINTraceStatus.Warning);
                    }
                }

                // Get Custom Properties
                foreach (DocumentProperty property in ((DocumentProperties)(activeWorkbook).CustomDocumentProperties).Cast
                    <DocumentProperty>().ToList())
                {
                    try
                    {
                        // A custom property with the same name as an earlier Welralin or built-in
                        // entry replaces that entry in the table.
                        ret[property.Name] = property.Value;
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(@"Ignoring possible exception: " + ex.Message, WELRALINTraceStatus.Warning);
                    }
                }
            }

            // Return the properties
            return ret;
        }

        /// <summary>Get window handle.</summary>
        /// <returns>Pointer to the window.</returns>
        public IntPtr GetWindowHandle()
        {
            // Any failure reading Hwnd, including a missing Excel instance, is turned into
            // IntPtr.Zero instead of an exception.
            try
            {
                return new IntPtr(_appExcel.Hwnd);
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// With startprocess true, a separate Excel process opens the file and the method returns
        /// null. Otherwise the workbook is opened in _appExcel and returned. The quotes keep a path
        /// with spaces as one command-line argument.
        /// </summary>
        public object OpenDocument(string filename, bool startprocess)
        {
            WelralinDebug.Instance.WriteLine($"Opening Excel document '{filename}'", WELRALINTraceStatus.Info);
            object wb = null;

            if (startprocess)
            {
                Process.Start("EXCEL.EXE", $"\"{filename}\"");
            }
            else
            {
                using (new WelralinSwitchCulture())
                {
                    wb = _appExcel.Workbooks.Open(
                        filename,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing);
                }
            }

            return wb;
        }

        /// <summary>Paste from clipboard.</summary>
        public void Paste()
        {
            using (new WelralinSwitchCulture())
            {
                // The clipboard text is written as the value of the top-left cell of the active
                // cell. With no text on the clipboard, Clipboard.GetText yields an empty string.
                _appExcel.ActiveCell.Cells[1, 1] = System.Windows.Forms.Clipboard.GetText();
            }
        }

        ///<summary>Run macro</summary>
        ///<param name="name">Macro name.</param>
        ///<param name="showError">Option.</param>
        ///<param name="arg1">Argument1.</param>
        ///<param name="arg2">Argument2.</param>
        ///<param name="arg3">Argument3.</param>
        public void RunMacro(string name, bool showError, string arg1 = "", string arg2 = "", string arg3 = "")
        {
            // Application.Run takes the macro name plus thirty optional arguments, filled
            // positionally, so the supplied strings always go first and every unused slot gets
            // Type.Missing.
            try
            {
                // A branch is chosen by which arguments are non-empty. Only four patterns match:
                // none, arg1 only, arg1 and arg2, or all three. Any other pattern, such as arg2
                // set with arg1 empty, runs no macro, yet the success line below is still written.
                if (string.IsNullOrEmpty(arg1) && string.IsNullOrEmpty(arg2) && string.IsNullOrEmpty(arg3))
                {
                    _appExcel.Run(
                        name,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing);
                }
                else if (!string.IsNullOrEmpty(arg1) && string.IsNullOrEmpty(arg2) && string.IsNullOrEmpty(arg3))
                {
                    _appExcel.Run(
                        name,
                        arg1,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing);
                }
                else if (!string.IsNullOrEmpty(arg1) && !string.IsNullOrEmpty(arg2) && string.IsNullOrEmpty(arg3))
                {
                    _appExcel.Run(
                        name,
                        arg1,
                        arg2,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing);
                }
                else if (!string.IsNullOrEmpty(arg1) && !string.IsNullOrEmpty(arg2) && !string.IsNullOrEmpty(arg3))
                {
                    _appExcel.Run(
                        name,
                        arg1,
                        arg2,
                        arg3,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing,
                        Type.Missing);
                }

                // This line is reached after any of the branches above, or after none of them
                // matched.
                WelralinDebug.Instance.WriteLine($@"Macro '{name}' executed.", WELRALINTraceStatus.Info);
            }
            catch (Exception ex)
            {
                // Every failure is logged as a warning. It is shown in a dialog only when
                // showError is true and the message does not contain the text "0x800A9C68".
                var errMsg = $"Macro '{name}' cannot be executed. Error:\n{ex.Message}";
                WelralinDebug.Instance.WriteLine(errMsg, WELRALINTraceStatus.Warning);
                if (showError && (ex.Message.IndexOf(@"0x800A9C68", StringComparison.Ordinal) == -1))
                    OfficeDialog.ShowMessage(errMsg, null, MessageBoxButton.OK, null, null, MessageBoxIcon.Error, null, false, null);
            }
        }

        public void ClearAllCustomXmlParts()
        {
            try
            {
                // The parts are copied with ToList first, so deleting parts does not disturb the
                // enumeration. An error getting the collection itself is caught by the outer
                // handler.
                foreach (CustomXMLPart part in _appExcel.ActiveWorkbook.CustomXMLParts.Cast<CustomXMLPart>().ToList())
                {
                    try
                    {
                        // Only parts whose namespace URI ends with "metadata/properties" are
                        // deleted. A part that fails to delete is logged, and the loop goes on to
                        // the next part.
                        if (part.NamespaceURI.EndsWith("metadata/properties"))
                        {
                            part.Delete();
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

        public void SetTemplateParameters(WelralinDocumentInfo docInfo)
        {
            // The same object is stored in both template fields.
            _templateInfo = docInfo;
            _templateInfoList = docInfo;
        }

        /// <summary>
        /// The counter is read from the given workbook, or from the active one when active is null.
        /// The value comes back exactly as ReadCustomDocumentProperty returns it, which
        /// GetDocumentUpdated does not validate.
        /// </summary>
        public string GetDocumentUpdated(object active)
        {
            Workbook awb = (Workbook)(active ?? _appExcel.ActiveWorkbook);
            // The update counter is read from the workbook's "Welralin_DocUpdated" custom property.
            string val = _aDoc.ReadCustomDocumentProperty(awb, "Welralin_DocUpdated");
            return val;
        }

        public void IncrementDocumentUpdated(string value)
        {
            // A numeric value is increased by one, so "7" becomes "8". A null, empty or
            // non-numeric value restarts the counter at "1". In the default unchecked context,
            // "2147483647" wraps to "-2147483648".
            if (int.TryParse(value, out int intValue))
            {
                intValue += 1;
            }
            else
            {
                intValue = 1;
            }

            // The new value is always written to the active workbook, which may differ from the
            // workbook GetDocumentUpdated read.
            SetDocumentUpdated(intValue.ToString());
        }

        public void SetDocumentUpdated(string value)
        {
            // The workbook is held as an object because SetCustomProperty takes it by reference.
            object doc = _appExcel.ActiveWorkbook;

            //set the value
            _aDoc.SetCustomProperty(ref doc, "Welralin_DocUpdated", value, WELRALINDocPropType.Text);
            // A matching in-memory property, flagged Updated, is built so the global Welralin
            // collection carries the same value that was just written to the workbook.
            WelralinDocProperty tmpProp = new WelralinDocProperty
                                          {
                                              Name = "Welralin_DocUpdated",
                                              Type = WELRALINDocPropType.Text,
                                              Value = value,
                                              Updated = true
                                          };

            // After this merge, the Welralin source in Properties() reports the new counter value.
            _aDoc.UpdateWelralinProperty(ref Globals.AGlobal._docProp, tmpProp);
        }

        /// <summary>
        /// This returns whether the active window shows formulas instead of their values, and false
        /// when there is no active window.
        /// </summary>
        public bool ShowFieldCodes()
        {
            using (new WelralinSwitchCulture())
            {
                // Check if we have an active Excel worksheet runing
                if (_appExcel.ActiveWindow is null)
                {
                    return false;
                }
                else
                {
                    return _appExcel.ActiveWindow.DisplayFormulas;
                }
            }
        }

        public void ToggleFieldCodes(bool pressed)
        {
            using (new WelralinSwitchCulture())
            {
                // Unlike ShowFieldCodes, this setter does not check for a missing active window.
                _appExcel.ActiveWindow.DisplayFormulas = pressed;
            }
        }

        public void AddField(object field)
        {
            // A read-only document gets no field.
            if (!_infoCurrent.IsReadOnly)
            {
                CultureInfo culture;
                // The culture is captured before the WelralinSwitchCulture scope opens, so the
                // date pattern below comes from the thread culture as it was on entry.
                culture = Thread.CurrentThread.CurrentCulture;

                using (new WelralinSwitchCulture())
                {
                    // Nested lists of properties are ignored; only a single WelralinDocProperty is
                    // inserted.
                    if (field is List<List<WelralinDocProperty>> listoflists)
                    {
                        // A nested list of properties inserts nothing; any other non-property
                        // object makes the cast below throw.
                        return;
                    }

                    WelralinDocProperty pField = (WelralinDocProperty)field;
                    // The cell receives a formula made from the property name. For example,
                    // "Author" becomes "=Author", which Excel evaluates as a reference to a name
                    // called Author.
                    _appExcel.ActiveCell.Cells[1, 1] = string.Format("={0}", pField.Name);

                    if (pField.Type == WELRALINDocPropType.Date)
                    {
                        // The culture's short date pattern is used, for example "M/d/yyyy;@". The
                        // ";@" section shows text values unchanged.
                        _appExcel.ActiveCell.Cells.NumberFormat = $"{culture.DateTimeFormat.ShortDatePattern};@";
                    }

                    if (pField.Type == WELRALINDocPropType.Text)
                    {
                        // Text values containing a line break turn on wrapping, so every line
                        // stays visible in the cell.
                        if (pField.Value.ToString().Contains("\n"))
                        {
                            _appExcel.ActiveCell.Cells[1, 1].WrapText = true;
                        }
                    }
                }
            }
        }

        public void AddHyperLink(string text, string url, string toolTip, bool isDynamic)
        {
            // The public overload always targets the top-left cell of the active cell.
            AddHyperLink(_appExcel.ActiveCell.Cells[1, 1], text, url, toolTip, isDynamic);
        }

        private void AddHyperLink(object cell, string text, string url, string toolTip, bool isDynamic)
        {
            CultureInfo culture;
            culture = Thread.CurrentThread.CurrentCulture;

            // The link is added to the active sheet's Hyperlinks with anchor, address,
            // sub-address, screen tip and display text in that order.
            using (new WelralinSwitchCulture())
            {
                // For dynamic links, "WELRALIN_SUPPORTED_HYPERLINK" goes into the SubAddress
                // argument. Plain links leave it unset.
                _appExcel.ActiveSheet.Hyperlinks.Add(
                    cell,
                    url,
                    isDynamic ? "WELRALIN_SUPPORTED_HYPERLINK" : Type.Missing,
                    toolTip,
                    text);
            }
        }

        public void AddMediaItem(string picPath, ConnectedObject conObj)
        {
            // A read-only document gets no picture.
            if (_infoCurrent.IsReadOnly)
            {
                return;
            }

            // The sheet is taken from CurrentDocument() cast to a Workbook, while the position
            // comes from _appExcel's active cell.
            var sheet = (Worksheet)((Workbook)CurrentDocument()).ActiveSheet;

            try
            {
                // The picture's top-left corner is placed at the top-left of the active cell,
                // measured in points.
                var range = ((Range)_appExcel.ActiveCell.Cells[1, 1]);
                double left = range.Left;
                double top = range.Top;

                var imgRef = Image.FromFile(picPath);
                // The second load is only used to size a scratch bitmap, whose Graphics object
                // supplies the screen's vertical DPI.
                var bmap = (Bitmap)Image.FromFile(picPath);
                using (var g = Graphics.FromImage(new Bitmap(bmap.Width, bmap.Height)))
                {
                    // For example, at 144 DPI the factor is 1.5, so a 300 by 150 pixel image is
                    // inserted with a size of 200 by 100.
                    var conversion = g.DpiY / 96; /* 96 is the normal resolution for most people. */

                    // The picture is embedded and saved with the workbook rather than linked to
                    // the file on disk.
                    var resizedImg = sheet.Shapes.AddPicture(
                        picPath,
                        MsoTriState.msoFalse,
                        MsoTriState.msoTrue,
                        (float)left,
                        (float)top,
                        imgRef.Width / conversion,
                        imgRef.Height / conversion);

                    // The shape name joins the connected object's Lu_Name with ";ADDOMEDIA", and
                    // its title shows the display text.
                    resizedImg.Name = $"{conObj.Lu_Name};ADDOMEDIA";
                    resizedImg.Title = conObj.DisplayText;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreadable image file, is logged and shown as a warning;
                // nothing is rethrown.
                WelralinDebug.Instance.WriteLine($"Impossible to add media to content control.\n {ex.Message}", WELRALINTraceStatus.Warning);
                OfficeDialog.ShowMessage($"Impossible to add media to content control.\n {ex.Message}", null, MessageBoxButton.OK, null, null, MessageBoxIcon.Warning, null, false, null);
            }
        }

        public bool GetDocumentInfo()
        {
            // The overload without an argument always clears the shared _silent flag before the
            // active workbook is read.
            _silent = false;
            return GetDocumentInfo(_appExcel.ActiveWorkbook);
        }

        public bool GetDocumentInfo(bool silent)
        {
            // The shared _silent flag is set before delegating, so it stays in effect for any
            // later call that does not reset it.
            _silent = silent;
            return GetDocumentInfo(_appExcel.ActiveWorkbook);
        }

        public bool GetDocumentInfo(Workbook awb, bool silent)
        {
            // A null workbook falls back to the active workbook, after _silent has been set.
            _silent = silent;
            return GetDocumentInfo(awb ?? _appExcel.ActiveWorkbook);
        }
    }
}
