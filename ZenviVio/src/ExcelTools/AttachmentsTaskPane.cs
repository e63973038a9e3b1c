/*
 * Stores files inside an Excel workbook as OLE objects on a very hidden worksheet and keeps a
 * custom task pane that lists them in step with the active workbook. Each public entry point first
 * checks that the static Connect.AttTaskPane belongs to the workbook whose Welralin_DocID property
 * is current. If it does not, RefreshCustomTaskPane reuses or builds a pane, and the entry point
 * returns quietly when it still does not match. AttachObject picks a file, gzips spreadsheet and
 * document types into a temp file, embeds it and records it in the pane. ShowHide toggles the
 * pane, and RemoveAllAttachments clears the embedded objects, the pane lists and a custom XML
 * part.
 */
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.GUI;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using ZenviVio.Properties;
using WelralinExcelExtensions = JaltaRix.ExcelExtensions;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;

namespace ZenviVio.ExcelTools
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("34E64DA0-DD03-4a23-B315-7CE482ED513E")]
    [ComSourceInterfaces(typeof(IAttachmentsTaskPane))]
    public sealed partial class AttachmentsTaskPane : PowerToolsBaseExcel, IAttachmentsTaskPane, IComInterface
    {
        #region Class level declarations

        /// <summary>
        /// Set once in the constructor from Globals; every document-id comparison below reads the
        /// current document and the Welralin_DocID property through it.
        /// </summary>
        private readonly IApplicationApi _applicationObject;

        /// <summary>
        /// Name of the worksheet holding the embedded attachments; AttachObject creates it on first
        /// use and RemoveAllAttachments finds it again by this exact name.
        /// </summary>
        public const string AttachmentSheetName = "WELRALIN_ATTACHMENTS";

        /// <summary>
        /// The <see cref="Microsoft.Office.Core.ICTPFactory"/> used for creating Custom Task Panes.
        /// </summary>
        public static ICTPFactory CtpFactory { get; set; }

        /// <summary>
        /// The document
        /// </summary>
        public Workbook CurrentDocument { get; set; }
                        
        #endregion Class level declarations

        /// <summary>
        /// Fails with a WelralinException unless a fresh application API built from the Excel
        /// application is an ExcelApi.
        /// </summary>
        public AttachmentsTaskPane()
        {
            // Both branches call CreateApplicationApi; only the branch where an API already
            // existed also sets MsExcelDocument from that API's current document.
            if (Globals.Instance.ApplicationApi == null)
            {
                if (!(Globals.Instance.CreateApplicationApi(MsExcelApplication) is ExcelApi))
                {
                    throw new WelralinException("PowerTools can be used in Excel only.");
                }
            }
            else
            {
                if (!(Globals.Instance.CreateApplicationApi(MsExcelApplication) is ExcelApi))
                {
                    throw new WelralinException("PowerTools can be used in Excel only.");
                }
                MsExcelDocument = (Workbook)Globals.Instance.ApplicationApi.CurrentDocument();
            }
            // Takes whatever Globals holds once the branch above has run.
            this._applicationObject = Globals.Instance.ApplicationApi;
        }

        /// <summary>
        /// Lets the user pick one file, embeds it in the hidden sheet and adds an entry for it to
        /// the pane; Result.Success is set only when all of this completes.
        /// </summary>
        public void AttachObject()
        {
            try
            {
                // The pane is refreshed when none exists or when it belongs to another workbook,
                // judged by the Welralin_DocID document property.
                if (Connect.AttTaskPane == null || Connect.AttTaskPane.Context.DocumentId != ((ExcelApi)this._applicationObject).ReadDocProperty(this._applicationObject.CurrentDocument(), "Welralin_DocID"))
                {
                    RefreshCustomTaskPane();
                }

                // Checked again after the refresh: if no pane could be matched to this workbook,
                // the method returns before any dialog opens and Result stays cleared.
                if (Connect.AttTaskPane == null || Connect.AttTaskPane.Context.DocumentId != ((ExcelApi)this._applicationObject).ReadDocProperty(this._applicationObject.CurrentDocument(), "Welralin_DocID"))
                {
                    return;
                }

                Result.Clear();
                WelralinDebug.Instance.WriteLine("Attaching object to document.");
                // The culture switch covers the dialog and all Excel calls below and is undone
                // when the using block ends.
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        var dialog = new OpenFileDialog {Multiselect = false};
                        using (dialog)
                        {
                            // Wrapping Excel's window handle makes the dialog owned by Excel; the
                            // wrapper is disposed when the dialog closes.
                            using (var ownerWindow = new Win32Window(Globals.Instance.ApplicationApi.GetWindowHandle()))
                            {
                                if (dialog.ShowDialog(ownerWindow) != DialogResult.OK)
                                {
                                    // Cancelling the dialog returns without error and leaves
                                    // Result.Success false.
                                    return;
                                }

                                WelralinDebug.Instance.WriteLine("Object selected.");

                                Worksheet oSheet;
                                // All is true for a workbook that lacks the sheet, so the sheet is
                                // made once; very hidden keeps it out of Excel's Unhide list.
                                if (MsExcelDocument.SheetsToList().All(ws => ws.Name != AttachmentSheetName))
                                {
                                    oSheet = (Worksheet) MsExcelDocument.Sheets.Add(
                                        Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                                    oSheet.Visible = XlSheetVisibility.xlSheetVeryHidden;
                                    oSheet.Name = AttachmentSheetName;
                                }
                                else
                                {
                                    // Excel sheet names are unique, so Single finds exactly the
                                    // one sheet matched by the check above.
                                    oSheet = MsExcelDocument.SheetsToList().Single(ws => ws.Name == AttachmentSheetName);
                                }

                                var watch = Stopwatch.StartNew();

                                //File already exists, remove it.
                                var oleObjectName = string.Empty;
                                // ContainsOle fills oleObjectName through ref when the pane
                                // already lists this path, and the old embedded object is deleted
                                // so attaching again replaces it rather than adding a copy.
                                if (Connect.AttTaskPane.ContainsOle(dialog.FileName, ref oleObjectName))
                                {
                                    ((OLEObject)oSheet.OLEObjects(oleObjectName)).Delete();
                                }

                                // File got to be compressed.
                                long compressedSize = 0;
                                // Stays the source path unless the extension test below matches;
                                // in that case compressedSize stays 0 and the file is embedded
                                // unchanged.
                                string compressedFileName = dialog.FileName;

                                var ext = Path.GetExtension(dialog.FileName);
                                // StartsWith lets variants match too, for example ".xlsx", ".xlsm"
                                // and ".docx"; a ".pdf" falls through and is embedded as is.
                                if (ext.StartsWith(".xls", StringComparison.InvariantCultureIgnoreCase) ||
                                    ext.StartsWith(".csv", StringComparison.InvariantCultureIgnoreCase) ||
                                    ext.StartsWith(".doc", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    //We cannot save it as .gz, .gz is odd to Word2003, so we create a .zip, anyway it is not zip
                                    compressedFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), Path.ChangeExtension(Path.GetFileName(dialog.FileName), "zip"));
                                    // A new folder named by a GUID keeps two sources with the same
                                    // file name from writing to the same temp path.
                                    Directory.CreateDirectory(Path.GetDirectoryName(compressedFileName));

                                    // Despite the .zip extension the file holds a single GZip
                                    // stream, not a zip archive. It is written to a new folder under
                                    // the temp path, so no file beside the source is touched.
                                    using (FileStream infileToStream = File.OpenRead(dialog.FileName), outfileStream = File.Create(compressedFileName))
                                    using (var gzipStream = new GZipStream(outfileStream, CompressionMode.Compress))
                                    {
                                        // Copies the source one byte at a time into the GZip
                                        // stream until ReadByte returns -1 at end of file.
                                        var inByte = infileToStream.ReadByte();
                                        while (inByte != -1)
                                        {
                                            gzipStream.WriteByte((byte)inByte);
                                            inByte = infileToStream.ReadByte();
                                        }

                                        // The GZip stream is closed before the size is read so
                                        // that its last compressed block reaches the file; the
                                        // using blocks dispose the closed streams again
                                        // afterwards.
                                        gzipStream.Close();
                                        outfileStream.Close();
                                        infileToStream.Close();
                                        var compressedByteCount = new FileInfo(compressedFileName); //Open file as fileinfo
                                        // A nonzero compressedSize later signals that a temp file
                                        // and its folder exist and must be deleted.
                                        compressedSize = compressedByteCount.Length; //Get size of file in bytes
                                    }
                                }

                                //Attach object to worksheet
                                var oleObject = (OLEObject)((OLEObjects)oSheet.OLEObjects(Missing.Value)).Add(
                                    Missing.Value,
                                    compressedFileName,
                                    Missing.Value,
                                    Missing.Value,
                                    Missing.Value,
                                    Missing.Value,
                                    Missing.Value,
                                    Missing.Value,
                                    Missing.Value,
                                    Missing.Value,
                                    Missing.Value);

                                //Remove the zip (.gz) file
                                if (compressedSize > 0 && File.Exists(compressedFileName))
                                {
                                    // The embedded object already holds its own copy of the data,
                                    // so the temp file can be deleted; the folder is deleted after
                                    // it because Directory.Delete without the recursive flag needs
                                    // an empty folder.
                                    File.Delete(compressedFileName);
                                    Directory.Delete(Path.GetDirectoryName(compressedFileName));
                                }
                                watch.Stop();
                                var elapsedMs = watch.Elapsed.ToString();
                                WelralinDebug.Instance.WriteLine("Attaching oleObject takes " + elapsedMs);
                                // Reset followed by Start restarts the timer, so the second timing
                                // covers only the pane update.
                                watch.Reset();
                                watch.Start();

                                // Passes the display name, the full source path, the new OLE
                                // object and the compressed size, which is 0 for files that were
                                // not compressed.
                                Connect.AttTaskPane.Add(dialog.SafeFileName, dialog.FileName, oleObject, compressedSize);

                                watch.Stop();
                                elapsedMs = watch.Elapsed.ToString();
                                WelralinDebug.Instance.WriteLine("Attaching object to taskpane takes " + elapsedMs);
                                Result.Success = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The message is kept in Result before the rethrow; the outer handler then
                        // logs it, shows an error dialog and throws once more, so the caller still
                        // gets an exception after the user has seen it.
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in AttachObject: " + ex.Message);
                // The resource text is a format string that receives the exception message.
                OfficeDialog.ShowMessage(string.Format(Resources.msgFailedToAddAttachment_Text, ex.Message),
                                                null, MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Error, null, false, null);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Flips the pane's visibility for the current workbook after the same pane check as
        /// AttachObject.
        /// </summary>
        public void ShowHide()
        {
            try
            {

                if (Connect.AttTaskPane == null ||
                    Connect.AttTaskPane.Context.DocumentId != ((ExcelApi)this._applicationObject).ReadDocProperty(this._applicationObject.CurrentDocument(), "Welralin_DocID"))
                {
                    RefreshCustomTaskPane();
                }

                if (Connect.AttTaskPane == null ||
                    Connect.AttTaskPane.Context.DocumentId != ((ExcelApi)this._applicationObject).ReadDocProperty(this._applicationObject.CurrentDocument(), "Welralin_DocID"))
                {
                    return;
                }

                Connect.AttTaskPane.AttachmentsTaskPane.Visible = !Connect.AttTaskPane.AttachmentsTaskPane.Visible;
                // Context.Visible is copied from the pane so that both flags agree after the
                // toggle.
                Connect.AttTaskPane.Context.Visible = Connect.AttTaskPane.AttachmentsTaskPane.Visible;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in ShowHide: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Deletes every embedded attachment and clears the pane and the stored XML part, after the
        /// usual pane check.
        /// </summary>
        public void RemoveAllAttachments()
        {
            try
            {

                if (Connect.AttTaskPane == null ||
                    Connect.AttTaskPane.Context.DocumentId != ((ExcelApi)this._applicationObject).ReadDocProperty(this._applicationObject.CurrentDocument(), "Welralin_DocID"))
                {
                    RefreshCustomTaskPane();
                }

                if (Connect.AttTaskPane == null ||
                    Connect.AttTaskPane.Context.DocumentId != ((ExcelApi)this._applicationObject).ReadDocProperty(this._applicationObject.CurrentDocument(), "Welralin_DocID"))
                {
                    return;
                }

                // An empty pane list ends the method early, before the attachment sheet is looked
                // up.
                if (Connect.AttTaskPane.AttachmentsList.Items.Count == 0)
                {
                    return;
                }

                using (new WelralinSwitchCulture())
                {
                    // The sheet is looked up by name, which throws if the attachment sheet is
                    // missing; the outer handler turns that into a WelralinException.
                    Worksheet targetSheet = (Worksheet)MsExcelDocument.Sheets[AttachmentSheetName];
                    ((OLEObjects)targetSheet.OLEObjects(Missing.Value)).Delete();

                    // Both the context's record of attached files and the visible list are
                    // cleared, so the pane matches the now empty sheet.
                    Connect.AttTaskPane.Context.AttachedFiles.Clear();
                    Connect.AttTaskPane.AttachmentsList.Items.Clear();

                    // The property holds the id of a custom XML part; SelectByID gives null when
                    // no part has that id, which the null-conditional call allows for.
                    var customXmlPartProperty = ((ExcelApi)JaltaRix.Globals.Instance.ApplicationApi).GetCustomXmlPartProperty("PowerToolsAttachments");
                    if (!string.IsNullOrEmpty(customXmlPartProperty))
                    {
                        var customXmlPart = MsExcelDocument.CustomXMLParts.SelectByID(customXmlPartProperty);
                        customXmlPart?.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in RemoveAllAttachments: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Points Connect.AttTaskPane at a pane for the current document and tags it with that
        /// document's id, which is the value the public methods compare against.
        /// </summary>
        private void RefreshCustomTaskPane()
        {
            
            try
            {
                Result.Clear();
                // An empty document id throws, because a pane tagged with it could never match the
                // Welralin_DocID comparison.
                string docId = this._applicationObject.DocumentId();
                if (string.IsNullOrEmpty(docId))
                {
                    Result.Message = "docId is NULL or string.Empty";
                    throw new WelralinException(Result.Message);
                }

                if (this._applicationObject.OfficeVersion() > 14)
                {
                    // Above version 14 each document id keeps its own pane: an existing one with a
                    // matching id is reused, and otherwise AddCustomTaskPane supplies a new one.
                    Connect.AttTaskPane = Connect.TaskPanes.FirstOrDefault(pane => pane.DocumentId == docId) ?? AddCustomTaskPane();
                    Connect.AttTaskPane.SetContextId(docId);

                    // More panes than open documents means that at least one pane belongs to a
                    // closed workbook; with three panes and two open workbooks, the first pane
                    // whose id is not open is removed.
                    if (Connect.TaskPanes.Count > this._applicationObject.DocumentsCount())
                    {
                        var openDocIds = this._applicationObject.DocumentsIdList();
                        foreach (var taskPane in Connect.TaskPanes)
                        {
                            if (!openDocIds.Contains(taskPane.DocumentId))
                            {
                                Microsoft.Office.Core.CustomTaskPane ctp = taskPane.AttachmentsTaskPane;
                                if (ctp != null)
                                {
                                    ctp.Delete();
                                    // FinalReleaseComObject releases the runtime's hold on the
                                    // deleted pane so Office can free it.
                                    Marshal.FinalReleaseComObject(ctp);
                                }
                                Connect.TaskPanes.Remove(taskPane);
                                // Removing from the list inside foreach would break the
                                // enumeration, so the loop ends at once and at most one stale pane
                                // is removed per refresh.
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // At version 14 or below a single pane is shared: it is created once and then
                    // retargeted to whichever document is current.
                    if (Connect.AttTaskPane == null)
                    {
                        Connect.AttTaskPane = AddCustomTaskPane();
                    }
                    Connect.AttTaskPane.SetContextId(docId);
                }

                if (Connect.Ribbon != null)
                {
                    // Invalidate makes the ribbon query its callbacks again so its controls
                    // reflect the pane now in use.
                    Connect.Ribbon.Invalidate();
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in RefreshCustomTaskPane: " + ex.Message, WELRALINTraceStatus.Error);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Its parameter type matches a task pane visible-state-change handler; the argument is
        /// ignored and the ribbon is invalidated so its controls show the new pane state.
        /// </summary>
        private static void CtpVisibleStateChange(Microsoft.Office.Core.CustomTaskPane customTaskPaneInst)
        {
            Connect.Ribbon.Invalidate();
        }
    }
}
